using CalteRia;
using CalteRia.System.Localisation;

namespace Paris.Game.System.Progression
{
    /// <summary>
    /// One survival power level: the crystal total it needs and what it unlocks.
    /// </summary>
    [ParisSerializable]
    public class SurvivalPowerLevelStats
    {
        public int CrystalRequirement { get; set; }
        public SurvivalPowerLevelUnlockType Type { get; set; } = SurvivalPowerLevelUnlockType.None;
        /// <summary>
        /// How much HP or lives the unlock gives, or the palette number for a PaletteUnlock.
        /// </summary>
        public int Amount { get; set; }
        /// <summary>
        /// Text describing the unlock.
        /// </summary>
        public LocID Unlocks { get; set; } = new LocID();
    }
}
