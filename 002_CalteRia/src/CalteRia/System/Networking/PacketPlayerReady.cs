using CalteRia.Context;
using System.IO;

namespace CalteRia.System.Networking
{
    public class PacketPlayerReady : PacketBase
    {
        /// <summary>
        /// Layout is a bool host flag. If the flag is false, an int player ID and the context name
        /// follow.
        /// </summary>
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            // Make sure this is a host.
            if (data == null)
            {
                // Null data is the host signal, and nothing follows the flag.
                packetWriter.Write(true);
                return;
            }

            packetWriter.Write(false);

            // Determine the ID of the player that is ready.
            PlayerInfo playerInfo = (PlayerInfo)data;
            Paris.System.Utilities.Assert.Throw(playerInfo != null && playerInfo.NetInfo != null, "Bad player info or net info.");
            packetWriter.Write(playerInfo?.NetInfo?.GetUniqueID() ?? -1);

            // Send the name of the current context.
            string fileName = ContextManager.Singleton.CurrentContextNameStripped;
            packetWriter.Write(fileName);
        }

        public override bool Read(BinaryReader packetReader)
        {
            bool isHost = packetReader.ReadBoolean();

            if (isHost)
            {
                PlayerInfo playerInfo = PlayerManager.Singleton.GetLocalHost();
                // The host signal only readies up if the local host is already marked ready.
                if (playerInfo != null && playerInfo.Ready)
                {
                    PlayerManager.Singleton.ReadyUp();
                }

                return true;
            }

            // Determine the ID of the player that is ready.
            int id = packetReader.ReadInt32();

            // Find the specified player.
            PlayerInfo info = PlayerManager.Singleton.GetPlayerByNetInfo(id);

            // The name is read before the checks, so the whole packet is consumed even when it is
            // rejected.
            string fileName = packetReader.ReadString();

            if (info == null || info.NetInfo == null || (info.IsLocalPlayer)) return false;

            // Set the player as ready.
            info.SetReady(fileName);

            return true;
        }
    }
}
