/*
 * Holds a stat as a fixed base value plus a list of modifiers, and recomputes Current after every
 * construction, add, remove or reset. Update first applies every Add and Subtract modifier to the
 * base. It then sums every Multiply value onto a factor that starts at 1 and scales the result by
 * that factor. CharacterStatModifier is a value/type pair that cannot be changed after
 * construction.
 */
using Paris;
using CalteRia;
using System;
using System.Collections.Generic;

namespace CalteRia.Data
{
    public class CharacterStat
    {
        /// <summary>
        /// Set only by the constructor; Reset clears modifiers but keeps this base.
        /// </summary>
        private Single _base = 0.0f;
        private List<CharacterStatModifier> _modifiers = new List<CharacterStatModifier>();

        public CharacterStat(Single initialValue)
        {
            _base = initialValue;
            // Without this call Current would stay 0 until the first modifier change.
            Update();
        }

        public Single Current
        {
            get;
            private set;
        }

        //
        // Add an attribute modifier.
        //
        public void AddModifier(CharacterStatModifier mod)
        {
            if (mod != null)
            {
                _modifiers.Add(mod);
                Update();
            }
        }

        //
        // Remove an attribute modifier.
        //
        public void RemoveModifier(CharacterStatModifier mod)
        {
            if (mod != null)
            {
                // List.Remove drops only the first reference-equal entry, so a modifier added
                // twice needs two removals; Update runs even when nothing was removed.
                _modifiers.Remove(mod);
                Update();
            }
        }

        //
        // Reset stat back to default.
        //       
        public void Reset()
        {
            _modifiers.Clear();
            Update();
        }

        //
        // Update modifier value stacking.
        //
        private void Update()
        {
            Current = _base;

            //
            // Calculate adds.
            //
            foreach (CharacterStatModifier mod in _modifiers)
            {
                if (mod == null)
                    continue;

                // Example: base 10 with Add 5, Subtract 2, Multiply 0.5 and Multiply 0.25 gives
                // (10 + 5 - 2) * (1 + 0.5 + 0.25) = 13 * 1.75 = 22.75.
                switch (mod.Type)
                {
                    case CharacterStatModifier.ModifierType.Add:

                        Current += mod.Value;
                        break;

                    case CharacterStatModifier.ModifierType.Subtract:

                        Current -= mod.Value;
                        break;
                }
            }

            //
            // Calculate multiplicaitons.
            //
            Single mult = 1.0f;

            foreach (CharacterStatModifier mod in _modifiers)
            {
                if (mod == null)
                    continue;

                switch (mod.Type)
                {
                    case CharacterStatModifier.ModifierType.Multiply:

                        // Multiply values add to the factor rather than compounding, so two
                        // Multiply 0.5 modifiers give 2.0, not 2.25, and a single -1 makes Current
                        // zero.
                        mult += mod.Value;
                        break;
                }
            }

            Current *= mult;
        }
    }

    //
    // Character stat modifier.
    //
    public class CharacterStatModifier
    {
        public enum ModifierType
        {
            Add,
            Subtract,
            Multiply,
        };

        public CharacterStatModifier(Single val, ModifierType type)
        {
            Value = val;
            Type = type;
        }

        public Single Value { get; private set; }
        public ModifierType Type { get; private set; }
    }
    
}
