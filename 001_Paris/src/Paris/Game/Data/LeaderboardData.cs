using CalteRia.System.Leaderboards;

namespace Paris.Game.Data
{
    /// <summary>
    /// The game's two leaderboard kinds and how their scores sort and show. GameInfo registers one
    /// board per player-count (and, for arcade, difficulty) filter with these settings.
    /// </summary>
    public static class LeaderboardData
    {
        public enum LeaderboardType
        {
            Arcade,
            Survival,
        }

        public class LeaderboardInfo
        {
            public LeaderboardType Type { get; }
            public LeaderboardBase.SortMode SortMode { get; }
            public LeaderboardBase.DisplayType DisplayType { get; }

            public LeaderboardInfo(LeaderboardType type, LeaderboardBase.SortMode sortMode, LeaderboardBase.DisplayType displayType)
            {
                Type = type;
                SortMode = sortMode;
                DisplayType = displayType;
            }
        }

        /// <summary>
        /// Indexed by LeaderboardType. Higher scores rank first; a survival score also carries the
        /// dimension count in its last three digits (SurvivalManager.EncodeLeaderboardScore).
        /// </summary>
        public static readonly LeaderboardInfo[] LEADERBOADS =
        {
            new LeaderboardInfo(LeaderboardType.Arcade, LeaderboardBase.SortMode.Descending, LeaderboardBase.DisplayType.Numeric),
            new LeaderboardInfo(LeaderboardType.Survival, LeaderboardBase.SortMode.Descending, LeaderboardBase.DisplayType.Numeric),
        };
    }
}
