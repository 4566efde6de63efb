using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.GameObject;
using Paris.System.Utilities;
using Syriren.Combat;

namespace Paris.Combat
{
    /// <summary>
    /// Represents a component that manages health, damage handling, and invulnerability for an animated game object,
    /// providing methods to heal, hurt, and control damage-taking behavior.
    /// </summary>
    public class DamageTaker : IDamageTaker
    {
        /// <summary>
        /// Gets or sets the health state for the player.
        /// </summary>
        public IHealthStat HealthStat { get; set; } = new HealthStat();

        /// <summary>
        /// Gets a value indicating whether the current instance is in an invulnerable state.
        /// </summary>
        private bool _isInvulnerable = false;

        /// <summary>
        /// Gets a value indicating whether the object can be hurt (receive damage).
        /// </summary>
        public bool CanBeHurt { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the character becomes invulnerable after being hurt.
        /// </summary>
        public bool InvulnerableOnHurt { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the character blinks when temporarily invulnerable.
        /// </summary>
        public bool BlinkWhenInvulnerable { get; set; } = true;

        /// <summary>
        /// Seconds left of timed invulnerability. It only counts down while _isInvulnerable is
        /// true.
        /// </summary>
        private float _invulnerabilityTimer = 0.0f;
        private float _blinkAccumulatedTime = 0.0f;
        private AnimatedGameObject _owner = null;

        /// <summary>
        /// Initializes a new instance of the DamageTaker class. Sets up default values for health statistics,
        /// allows the character to be hurt, enables invulnerability after being hurt, and allows blinking
        /// during invulnerability. The class manages a countdown for invulnerability and blinking effects during Tick.
        /// </summary>
        public DamageTaker()
        {
        }

        /// <summary>
        /// Gets or sets the current health points (HP) for the object.
        /// </summary>
        public int HP
        {
            get { return HealthStat.HP; }
            set { HealthStat.HP = value; }
        }

        /// <summary>
        /// Gets or sets the minimum health points (HP) for the object.
        /// </summary>
        public int MinHP
        {
            get { return HealthStat.MinHP; }
            set { HealthStat.MinHP = value; }
        }

        /// <summary>
        /// Gets or sets the maximum health points (HP) for the object.
        /// </summary>
        public int MaxHP
        {
            get { return HealthStat.MaxHP; }
            set { HealthStat.MaxHP = value; }

        }

        /// <summary>
        /// Gets the ratio of hit points (HP) to maximum hit points (HP) as a floating-point value.
        /// </summary>
        public float HPRatio { get => (MaxHP != 0) ? (float)HP / MaxHP : 0; }

        /// <summary>
        /// Gets a value indicating whether the object is dead.
        /// </summary>
        public bool IsDead { get => HP <= 0; }

        /// <summary>
        /// Gets or sets a value indicating whether the character is currently invulnerable.
        /// </summary>
        public bool IsInvulnerable
        {
            get { return _isInvulnerable; }
            set { _isInvulnerable = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the object is currently invulnerable by internal timer.
        /// </summary>
        public bool IsInvulnerableByInternalTimer { get => (_invulnerabilityTimer > 0.0f); }

        /// <summary>
        /// Prepares the damage taker component for interaction with the specified animated game object.
        /// </summary>
        /// <param name="owner">The animated game object that will be associated with this damage taker. Cannot be null.</param>
        public void Setup(AnimatedGameObject owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Resets the character to its starting state, including health points and invulnerability flags.
        /// </summary>
        public void Reset()
        {
            // MinHP is lowered before HP is refilled, so a raised floor does not survive a Reset.
            // The invulnerability timer is not cleared, but Tick ignores it while _isInvulnerable
            // is false.
            MinHP = 0;
            HP = MaxHP;
            CanBeHurt = true;

            _isInvulnerable = false;
            _blinkAccumulatedTime = 0.0f;
            if (_owner != null)
                _owner.InvisibleFromBlinking = false;
        }

        /// <summary>
        /// Advances the state of the object by the specified elapsed time, updating invulnerability and blinking effects.
        /// </summary>
        /// <param name="deltaTime">The elapsed time, in seconds, since the last tick. Used to update timers and effects.</param>
        public void Tick(float deltaTime)
        {
            // Invulnerability switched on through IsInvulnerable with no time on the timer never
            // expires by itself. Clearing the flag in the middle of a timer freezes the remaining
            // time, so IsInvulnerableByInternalTimer can still read true.
            if (_isInvulnerable && _invulnerabilityTimer > 0.0f)
            {
                _invulnerabilityTimer -= deltaTime;
                if (_invulnerabilityTimer <= 0.0f)
                {
                    _isInvulnerable = false;
                    // Blink invisibility is cleared when the timer runs out, so the owner is never
                    // left hidden.
                    _owner.InvisibleFromBlinking = false;
                }
                else
                {
                    if (BlinkWhenInvulnerable)
                    {
                        _blinkAccumulatedTime += deltaTime;
                        // The accumulated time is reduced rather than reset, so leftover time
                        // carries into the next period. With a setting of 0.1, visibility toggles
                        // about every 0.1 s, which gives a full blink roughly every 0.2 s.
                        if (_blinkAccumulatedTime > EngineSettings.Singleton.DamageTakerInvulnerabilityBlinkFrequency)
                        {
                            _blinkAccumulatedTime -= EngineSettings.Singleton.DamageTakerInvulnerabilityBlinkFrequency;
                            _owner.InvisibleFromBlinking = !_owner.InvisibleFromBlinking;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the specified amount of damage to the damage taker, reducing health and triggering invulnerability if configured.
        /// </summary>
        /// <remarks>If the damage taker is invulnerable or cannot be hurt, the method returns without
        /// applying damage or triggering any effects. If the damage results in the damage taker's death, no invulnerability
        /// is triggered. Invulnerability is only triggered if damage does not result in death and if the appropriate flag is
        /// set.</remarks>
        /// <param name="damage">The amount of damage to inflict. Must be a non-negative integer.</param>
        /// <returns><see langword="true"/> if the hurt was successful, otherwise <see langword="false"/>.</returns>
        public bool Hurt(int damage)
        {
            // A refused hit leaves HP unchanged and returns false.
            if (_isInvulnerable || !CanBeHurt)
                return false;

            // HealthStat clamps HP to [MinHP, MaxHP], so a MinHP above 0 makes this hit unable to
            // kill. A negative damage value raises HP.
            HP -= damage;
            // Death means HP <= 0. A killing hit never starts invulnerability.
            if (IsDead)
            {
                // no invulnerability after death
            }
            else if (InvulnerableOnHurt)
            {
                StartInvulnerability();
            }

            return true;
        }

        /// <summary>
        /// Applies the specified amount of damage directly to the health points of the target.
        /// </summary>
        /// <param name="damage">The amount of damage to inflict on the target's health points. Must be a non-negative integer representing
        /// the damage value.</param>
        public void HurtDirect(int damage)
        {
            // This ignores invulnerability and CanBeHurt, and it never starts invulnerability.
            HP -= damage;
        }

        /// <summary>
        /// Activates invulnerability for the character, preventing damage and optionally triggering blinking for a configured duration.
        /// </summary>
        public void StartInvulnerability()
        {
            _isInvulnerable = true;
            // Calling this again restarts the full duration. Remaining time is replaced, not added
            // to.
            _invulnerabilityTimer = EngineSettings.Singleton.DamageTakerInvulnerabilityDuration;

            // The blink phase restarts, but the owner's current InvisibleFromBlinking value is
            // kept.
            _blinkAccumulatedTime = 0;
        }

        /// <summary>
        /// Increases the current hit points by the specified amount, up to the maximum allowed value.
        /// </summary>
        /// <param name="amount">The amount to heal. Must be zero or a positive integer.</param>
        /// <returns><see langword="true"/> if the healing was effective, otherwise <see langword="false"/>.</returns>
        public bool Heal(int amount)
        {
            int health = amount;
            // Healing is capped by the room left below MaxHP. Example: HP 7, MaxHP 10, heal 5 adds
            // 3 and returns true. At full HP it adds 0 and returns false. A negative amount lowers
            // HP and returns false.
            int maxHealthDelta = MaxHP - HP;
            if (health > maxHealthDelta)
                health = maxHealthDelta;

            HP += health;

            if (health > 0)
            {
                return true;
            }

            return false;
        }
    }
}
