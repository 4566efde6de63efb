using System;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// StoreReview (Program.cs) must not ask for a review within a full day of the last request,
    /// and a refused request changes nothing. In the "Start" collection: the stamp is a static the
    /// game's settings save reads and writes.
    /// </summary>
    [Collection("Start")]
    public class StoreReviewTests
    {
        [Fact]
        public void RequestWithinADayOfTheLastIsRefusedAndKeepsTheStamp()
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
        }
    }
}
