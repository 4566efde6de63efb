namespace Paris.Game.System
{
    /// <summary>
    /// The settings an arena modifier turns on: the custom game settings it shares with custom
    /// games (faster or exploding enemies), plus the survival-only modifiers.
    /// </summary>
    public class SurvivalModifierProfile : CustomGameProfile
    {
        private bool[] _modifierValues = new bool[(int)SurvivalModifier.Count];

        public override void Reset()
        {
            base.Reset();
            for (int i = 0; i < _modifierValues.Length; ++i)
            {
                _modifierValues[i] = false;
            }
        }

        public bool IsActive(SurvivalModifier modifier)
        {
            return _modifierValues[(int)modifier];
        }

        public void SetValue(SurvivalModifier modifier, bool value)
        {
            _modifierValues[(int)modifier] = value;
        }
    }
}
