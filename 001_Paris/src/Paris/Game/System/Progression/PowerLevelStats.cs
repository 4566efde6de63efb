using CalteRia;
using CalteRia.System.Localisation;

namespace Paris.Game.System.Progression
{
    /// <summary>
    /// One story mode power level: its score cost and what it unlocks.
    /// </summary>
    [ParisSerializable]
    public class PowerLevelStats
    {
        public int PowerLevel { get; set; }
        public int ScoreCost { get; set; }
        public PowerLevelUnlockType Type { get; set; } = PowerLevelUnlockType.None;
        /// <summary>
        /// How much HP, NP or lives the unlock gives.
        /// </summary>
        public int Amount { get; set; }
        public BonusPowerLevelUnlockType BonusType { get; set; } = BonusPowerLevelUnlockType.None;
        /// <summary>
        /// Internal name of the character unlocked, for a CharacterUnlock level.
        /// </summary>
        public string CharacterUnlock { get; set; } = "";
        /// <summary>
        /// Text describing the unlock.
        /// </summary>
        public LocID Unlocks { get; set; } = new LocID();
    }
}
