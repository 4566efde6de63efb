using System;
using System.Collections.Generic;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.Game.System.Progression;
using Paris.System.Helper;

namespace Paris
{
    /// <summary>
    /// Global assets that ContextManager loads on its loading thread at start-up: the game's data
    /// lists, so their Load calls in Paris.StartInit find them already loaded. Keys are normalised
    /// the way ContextManager.LoadContent normalises a path, so they match its lookups.
    /// </summary>
    public static class ParisPreloadedGlobalAssets
    {
        public static readonly Dictionary<string, Type> Assets = new Dictionary<string, Type>
        {
            { PathManager.NormalizePath(StageList.PROJECT_PATH), typeof(StageList) },
            { PathManager.NormalizePath(PowerLevelList.PROJECT_PATH), typeof(PowerLevelList) },
            { PathManager.NormalizePath(PlayerMutationList.PROJECT_PATH), typeof(PlayerMutationList) },
            { PathManager.NormalizePath(SurvivalDimensionList.PROJECT_PATH), typeof(SurvivalDimensionList) },
            { PathManager.NormalizePath(SurvivalWaveList.PROJECT_PATH), typeof(SurvivalWaveList) },
            { PathManager.NormalizePath(SurvivalPowerLevelList.PROJECT_PATH), typeof(SurvivalPowerLevelList) },
        };
    }
}
