using CalteRia.System.Leaderboards;
using Paris.Game;
using Xunit;
using FilterType = CalteRia.System.Leaderboards.LeaderboardManagerBase.FilterType;

namespace Paris.Tests
{
    /// <summary>
    /// Scores posted through the program's Leaderboard (to the GameKit stand-in) read back as
    /// ArcadeLeaderboard reads them: the Overall list, with the player's own row found.
    /// </summary>
    [Collection("Game")]
    public class LeaderboardTests
    {
        readonly GameFixture _game;

        public LeaderboardTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void PostedScoresReadBackOnThePlayersOwnRow()
        {
            // The board the arcade leaderboard opens on; GameOverMenu posts to it.
            var (board, index) = _game.Run(() =>
            {
                var lb = GameInfo.Singleton.GetLeaderboardByName("Arcade_All_All");
                return (lb, LeaderboardManagerBase.Singleton.Leaderboards.IndexOf(lb));
            });

            // The board keeps the player's best, so each post beats what it holds.
            int first = ReadOwnRow(board, index)?.value + 10 ?? 10;
            int second = first + 10;
            foreach (int score in new[] { first, second })
            {
                _game.Run(() => board.PostScore(score));
                Assert.True(_game.WaitUntil(() => !board.PostingScore), "The post of " + score + " never finished.");
                Assert.Equal(LeaderboardBase.PostResult.Success, _game.Run(() => board.LastPostResult));
                var row = ReadOwnRow(board, index);
                Assert.True(row.HasValue, "The player's own row was not found after posting " + score + ".");
                Assert.Equal(score, row.Value.value);
                Assert.Equal(1, row.Value.rank);
            }
        }

        /// <summary>Refreshes the Overall list as the leaderboard menu does and returns the player's row.</summary>
        LeaderboardBase.HighScoreInfo? ReadOwnRow(LeaderboardBase board, int index)
        {
            _game.Run(() =>
            {
                LeaderboardManagerBase.Singleton.CurrentFilter = FilterType.Overall;
                LeaderboardManagerBase.Singleton.Refresh(index);
            });
            Assert.True(_game.WaitUntil(() => !board.NeedsRefresh && !board.Refreshing), "The fetch never finished.");
            return _game.Run(() =>
            {
                int position = board.UserPositions[(int)FilterType.Overall];
                return position < 0 ? null : (LeaderboardBase.HighScoreInfo?)board.HighScores[(int)FilterType.Overall][position];
            });
        }
    }
}
