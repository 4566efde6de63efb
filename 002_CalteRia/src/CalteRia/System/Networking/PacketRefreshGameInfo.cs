/*
 * Carries game info written by the game info singleton. Only a non-host applies it, and Read
 * returns whether that parse succeeded.
 */
using CalteRia.Context;
using CalteRia.Data;
using System.IO;

namespace CalteRia.System.Networking
{
    public class PacketRefreshGameInfo : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
            GameInfoBase.Singleton.WriteRefreshGameInfo(packetWriter);
        }

        public override bool Read(BinaryReader packetReader)
        {
            if (NetworkManagerBase.Singleton.IsHost)
                return false;

            bool success = GameInfoBase.Singleton.ReadRefreshGameInfo(packetReader);
            return success;
        }
    }
}
