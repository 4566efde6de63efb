using System.Collections.Generic;
using CalteRia;
using CalteRia.Context;

namespace Paris.Game.System.Progression
{
    /// <summary>
    /// The survival power levels in order. Level n (1-based) is reached when a hero's crystal
    /// total gets to the CrystalRequirement of entry n - 1; requirements are cumulative totals.
    /// </summary>
    [ParisSerializable]
    public class SurvivalPowerLevelList
    {
        public static string PROJECT_PATH = "Survival\\PowerLevels";

        private static SurvivalPowerLevelList _singleton;

        public static SurvivalPowerLevelList Singleton => _singleton;

        public List<SurvivalPowerLevelStats> Items { get; set; } = new List<SurvivalPowerLevelStats>();

        public static void Load()
        {
            _singleton = ContextManager.Singleton.LoadContent<SurvivalPowerLevelList>(PROJECT_PATH, true, false);
        }

        /// <summary>
        /// The level reached at exactly this crystal total, or null when no level requires it.
        /// </summary>
        public SurvivalPowerLevelStats GetSurvivalPowerLevel(int crystalTotal)
        {
            foreach (SurvivalPowerLevelStats stats in Items)
            {
                if (stats.CrystalRequirement == crystalTotal)
                {
                    return stats;
                }
            }
            return null;
        }

        /// <summary>
        /// The crystal total needed to go from this power level to the next one. Past the last
        /// level this is the last level's requirement, so the span left to go is 0.
        /// </summary>
        public int GetCrystalRequirement(int powerLevel)
        {
            if (Items.Count == 0 || powerLevel < 0)
            {
                return 0;
            }
            if (powerLevel >= Items.Count)
            {
                return Items[Items.Count - 1].CrystalRequirement;
            }
            return Items[powerLevel].CrystalRequirement;
        }
    }
}
