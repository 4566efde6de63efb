using System;
using System.Collections.Generic;
using System.Linq;
using CalteRia;

namespace Paris.Game.Data
{
    /// <summary>
    /// The game's stats, added after the engine's own (TimePlayed, index 0). A stat's index in the
    /// stats list is its id: GameStatsID 1-12 first, then the StatID counters from 13 on.
    /// </summary>
    public static class GameStats
    {
        public static readonly StatInfo[] GAMESTAT_INFO = BuildStatInfo();

        private static StatInfo[] BuildStatInfo()
        {
            List<StatInfo> stats = new List<StatInfo>();
            foreach (GameStatsID id in Enum.GetValues(typeof(GameStatsID)).Cast<GameStatsID>().Where(x => x != GameStatsID.Count).OrderBy(x => (int)x))
            {
                stats.Add(new StatInfo(StatName(id.ToString()), StatType.Int));
            }
            foreach (StatID id in Enum.GetValues(typeof(StatID)).Cast<StatID>().Where(x => (int)x >= (int)GameStatsID.Count).OrderBy(x => (int)x))
            {
                stats.Add(new StatInfo(StatName(id.ToString()), StatType.Int));
            }
            return stats.ToArray();
        }

        /// <summary>
        /// Stat names follow the engine's: "STAT_" and the name in capitals (STAT_PLAYERDEATHS).
        /// </summary>
        private static string StatName(string name)
        {
            return "STAT_" + name.ToUpperInvariant();
        }
    }
}
