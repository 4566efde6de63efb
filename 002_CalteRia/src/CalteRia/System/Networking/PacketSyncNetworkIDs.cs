/*
 * Carries the player manager's network ID data: Write serializes it and Read applies it. When the
 * packet has no body, so the reader is already at its end, the host sends a GameStart message and
 * Read returns false.
 */
using CalteRia.Messaging;
using System.IO;

namespace CalteRia.System.Networking
{
    public class PacketSyncNetworkIDs : PacketBase
    {
        public override void Write(BinaryWriter i_packetWriter, object i_data)
        {
            base.Write(i_packetWriter, i_data);
            PlayerManager.Singleton.WritePacket(i_packetWriter);
        }

        public override bool Read(BinaryReader i_packetReader)
        {
            if (i_packetReader.BaseStream.Position >= _dataEndPos)
            {
                if (NetworkManagerBase.Singleton.IsHost)
                {
                    MessageSystem.Singleton.SendMessage(null, (int)MessageType.GameStart);
                }

                return false;
            }

            PlayerManager.Singleton.ReadPacket(i_packetReader);
            return true;
        }
    }
}
