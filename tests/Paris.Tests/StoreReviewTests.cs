using System;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// StoreReview (Program.cs) must not ask for a review within a full day of the last request,
    /// and a refused request changes nothing. In the "Game" collection, on the game's thread: the
    /// stamp is a static the game's settings save reads and writes.
    /// </summary>
    [Collection("Game")]
    public class StoreReviewTests
    {
        readonly GameFixture _game;

        public StoreReviewTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void RequestWithinADayOfTheLastIsRefusedAndKeepsTheStamp()
        {
            _game.Run(() =>
            {
                long saved = StoreReview.LastStoreReviewRequestTimestamp;
                try
                {
                    long stamp = DateTime.UtcNow.AddHours(-23.9).Ticks;
                    StoreReview.LastStoreReviewRequestTimestamp = stamp;

                    Assert.False(StoreReview.CanRequestStoreReview());
                    Assert.False(StoreReview.RequestStoreReview());
                    Assert.Equal(stamp, StoreReview.LastStoreReviewRequestTimestamp);
                }
                finally
                {
                    StoreReview.LastStoreReviewRequestTimestamp = saved;
                }
            });
        }
    }
}
