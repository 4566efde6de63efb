using CalteRia.Data;
using Paris.Game;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// Room-exit delays are drawn from a MersenneTwister seeded by the message, so every peer that
    /// gets the same seed computes the same delays. In the "Start" collection: it reads
    /// EngineSettings.Singleton, which the game sets.
    /// </summary>
    [Collection("Start")]
    public class PlayerDelayTests
    {
        [Fact]
        public void PlayerDelaysFollowTheMT19937SequenceOfTheSeed()
        {
            var settings = EngineSettings.Singleton;
            if (settings == null)
                EngineSettings.Singleton = new EngineSettings();
            try
            {
                float[] delays = RoomExitExtraInfo.GeneratePlayerDelays(5489);

                Assert.Equal(global::System.Math.Max(EngineSettings.Singleton.MaxPlayers, 1), delays.Length);
                // The first outputs of MT19937 for seed 5489: 3499211612, 581869302.
                Assert.Equal((float)(3499211612 / 4294967296.0), delays[0]);
                Assert.Equal((float)(581869302 / 4294967296.0), delays[1]);
                Assert.Equal(delays, RoomExitExtraInfo.GeneratePlayerDelays(5489));
            }
            finally
            {
                EngineSettings.Singleton = settings;
            }
        }
    }
}
