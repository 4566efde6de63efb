using CalteRia.Data;
using Paris.Game;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// Room-exit delays are drawn from a MersenneTwister seeded by the message, so every peer that
    /// gets the same seed computes the same delays. In the "Game" collection: it reads
    /// EngineSettings.Singleton, which the game sets.
    /// </summary>
    [Collection("Game")]
    public class PlayerDelayTests
    {
        readonly GameFixture _game;

        public PlayerDelayTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void SameSeedGivesTheSamePlayerDelays()
        {
            _game.Run(() =>
            {
                float[] delays = RoomExitExtraInfo.GeneratePlayerDelays(5489);

                Assert.Equal(global::System.Math.Max(EngineSettings.Singleton.MaxPlayers, 1), delays.Length);
                Assert.Equal(delays, RoomExitExtraInfo.GeneratePlayerDelays(5489));
            });
        }
    }
}
