using System.Collections.Generic;
using CalteRia;
using CalteRia.Context;

namespace Paris.Game.System.Progression
{
    /// <summary>
    /// The story mode power levels, each bought with score and unlocking one bonus.
    /// </summary>
    [ParisSerializable]
    public class PowerLevelList
    {
        public static string PROJECT_PATH = "Global\\PowerLevelList";

        private static PowerLevelList _singleton;

        public static PowerLevelList Singleton => _singleton;

        public List<PowerLevelStats> Items { get; set; } = new List<PowerLevelStats>();

        public static void Load()
        {
            _singleton = ContextManager.Singleton.LoadContent<PowerLevelList>(PROJECT_PATH, true, false);
        }

        /// <summary>
        /// The entry of this power level, or null when the list has none (past the last level).
        /// </summary>
        public PowerLevelStats GetPowerLevel(int powerLevel)
        {
            foreach (PowerLevelStats stats in Items)
            {
                if (stats.PowerLevel == powerLevel)
                {
                    return stats;
                }
            }
            return null;
        }
    }
}
