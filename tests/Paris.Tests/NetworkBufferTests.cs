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
    }
}
