/*
 * Carries one player index byte. On read it looks up that player through PlayerManager and returns
 * true, so PacketManager treats the packet as fully consumed.
 */
using System.IO;

namespace CalteRia.System.Networking
{
    public class PacketKickPlayer : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            // The data must be a boxed byte; a boxed int would fail this unboxing cast with
            // InvalidCastException.
            var userIndex = (byte)data;
            packetWriter.Write(userIndex);
        }

        public override bool Read(BinaryReader _packetReader)
        {
            var outUserIndex = _packetReader.ReadByte();
            PlayerInfo u = PlayerManager.Singleton.GetPlayerByID(outUserIndex);

            return true;
        }
    }
}
