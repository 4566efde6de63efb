using CalteRia.System.Networking;
using Xunit;

namespace Paris.Tests
{
    public class NetworkBufferTests
    {
        /// <summary>
        /// PacketData.SubmitPacket appends packets to the current stream and opens a new one when
        /// the next packet would bring it to PACKET_SPLIT_MAX_SIZE (1100): 1000 + 99 fits, one more
        /// byte splits.
        /// </summary>
        [Fact]
        public void SubmitPacketSplitsWhenTheStreamWouldReachTheLimit()
        {
            var data = new PacketData(true, null);
            data.Writer.Write(new byte[1000]);
            data.SubmitPacket();
            data.Writer.Write(new byte[99]);
            data.SubmitPacket();
            Assert.Single(data.UsedPacketStreams);
            Assert.Equal(1099, data.UsedPacketStreams[0].Length);

            data.Writer.Write(new byte[1]);
            data.SubmitPacket();
            Assert.Equal(2, data.UsedPacketStreams.Count);
            Assert.Equal(1, data.UsedPacketStreams[1].Length);
        }

        /// <summary>
        /// The lobby search quota (NetworkManagerBase's RateLimiter): at most MaxCount operations
        /// in any window of Period seconds; an operation leaves the window Period seconds later.
        /// </summary>
        [Fact]
        public void RateLimiterBlocksAtQuotaUntilTheOldestLeavesTheWindow()
        {
            var limiter = new RateLimiter(2, 60f);
            limiter.Increment();
            Assert.True(limiter.Tick(30f));
            limiter.Increment();
            Assert.False(limiter.Tick(29.5f));
            Assert.True(limiter.Tick(0.5f));
        }
    }
}
