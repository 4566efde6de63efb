/*
 * Sends one player's state. Write puts the player's network unique ID first and then the player's
 * own packet data. Read looks up that ID, lets the player read the rest and marks the player as
 * network updated.
 */
using Paris.System.Utilities;
using System.IO;

namespace CalteRia.System.Networking
{
    public class PacketPlayerInfo : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            PlayerInfo playerInfo = (PlayerInfo)data;
            Assert.Throw(playerInfo != null && playerInfo.NetInfo != null, "Bad player info or net info.");
            packetWriter.Write(playerInfo?.NetInfo?.GetUniqueID() ?? -1);
            playerInfo.WritePacket(packetWriter);
        }

        public override bool Read(BinaryReader packetReader)
        {
            int id = packetReader.ReadInt32();

            // Find the specified player.
            PlayerInfo playerInfo = PlayerManager.Singleton.GetPlayerByNetInfo(id);
            // Unknown and local players are rejected before their bytes are read, so a remote copy
            // never overwrites a local player's state.
            if ((playerInfo == null) || (playerInfo.IsLocalPlayer)) return false;

            // Update the player info.
            playerInfo.ReadPacket(packetReader);
            playerInfo.NetworkUpdated = true;

            return true;
        }
    }
}
