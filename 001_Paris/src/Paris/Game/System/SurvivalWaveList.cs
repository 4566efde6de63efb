using System.Collections.Generic;
using CalteRia;
using CalteRia.Context;

namespace Paris.Game.System
{
    /// <summary>
    /// Every survival wave, each tied to the dimension it is played in.
    /// </summary>
    [ParisSerializable]
    public class SurvivalWaveList
    {
        public static string PROJECT_PATH = "Survival\\Waves";

        private static SurvivalWaveList _singleton;

        public static SurvivalWaveList Singleton => _singleton;

        public List<SurvivalWaveInfo> Items { get; set; } = new List<SurvivalWaveInfo>();

        public static void Load()
        {
            _singleton = ContextManager.Singleton.LoadContent<SurvivalWaveList>(PROJECT_PATH, true, false);
        }

        /// <summary>
        /// The wave of this scene path (waves are named by it over the network), or null.
        /// </summary>
        public SurvivalWaveInfo GetWaveByScenePath(string scenePath)
        {
            foreach (SurvivalWaveInfo wave in Items)
            {
                if (wave.ScenePath == scenePath)
                {
                    return wave;
                }
            }
            return null;
        }

        /// <summary>
        /// The waves of the named dimension, in list order.
        /// </summary>
        public IEnumerable<SurvivalWaveInfo> GetWavesByDimensionID(string dimensionID)
        {
            foreach (SurvivalWaveInfo wave in Items)
            {
                if (wave.DimensionID == dimensionID)
                {
                    yield return wave;
                }
            }
        }
    }
}
