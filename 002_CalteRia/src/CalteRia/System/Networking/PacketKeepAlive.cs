using System.IO;

namespace CalteRia.System.Networking
{
    // Does nothing. Just here to force a round trip when requested by the server.
    public class PacketKeepAlive : PacketBase
    {
        /// <summary>
        /// Allows at most one keep-alive per five seconds of Tick time; extra writes are dropped.
        /// </summary>
        protected override float DelayNextRequestTime => 5.0f;

        public override bool Read(BinaryReader packetReader)
        {
            return true;
        }
    }
}
