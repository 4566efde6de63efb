using System;
using Syriren.Combat;

namespace Paris.Combat
{
    /// <summary>
    /// Provides properties and logic for managing health statistics, including current health, minimum health, and
    /// maximum health values.
    /// </summary>
    /// <remarks>The HealthStat class ensures that health values remain within defined boundaries and
    /// provides mechanisms to query and update health status. All properties enforce clamping between minimum and
    /// maximum health, ensuring consistency of health states throughout gameplay. This class is suitable for use in any
    /// system where character or object health needs to be tracked and constrained within limits.</remarks>
    public class HealthStat : IHealthStat
    {
        /// <summary>
        /// The defaults make a new stat alive and at full health: HP 1, range 0 to 1.
        /// </summary>
        private int _hp = 1; // current hp
        private int _minHP = 0; // min hp (hard limit for decrement)
        private int _maxHP = 1; // max hp (hard limit for increment)

        /// <summary>
        /// Gets or sets the current health points of the character.
        /// </summary>
        public int HP
        {
            get { return _hp; }
            // Every assignment is clamped into [MinHP, MaxHP], so callers can add or subtract
            // without checking bounds.
            set { _hp = ParisMath.Clamp(value, _minHP, _maxHP); }
        }

        /// <summary>
        /// Gets or sets the minimum hit points (HP) value. Ensures the minimum HP is at least zero and adjusts the
        /// current HP if it falls below the new minimum.
        /// </summary>
        public int MinHP
        {
            get { return _minHP; }
            set
            {
                // A negative floor becomes 0, and the current HP is pulled up to the new floor.
                // Example: HP 2 with MinHP set to 5 and MaxHP 10 gives HP 5.
                _minHP = Math.Max(0, value);
                _hp = ParisMath.Clamp(_hp, _minHP, _maxHP);
            }

        }

        /// <summary>
        /// Gets or sets the maximum health points allowed for this instance. Ensures the value is not negative and
        /// clamps the current HP to within the new maximum.
        /// </summary>
        public int MaxHP
        {
            get { return _maxHP; }
            set
            {
                // Lowering the cap truncates HP, so HP 8 with MaxHP set to 5 becomes 5. Raising
                // the cap never raises HP.
                _maxHP = Math.Max(0, value);
                _hp = ParisMath.Clamp(_hp, _minHP, _maxHP);
            }
        }
    }
}
