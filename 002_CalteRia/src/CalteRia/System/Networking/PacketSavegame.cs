/*
 * Transfers one player's save data. Write puts the player's network unique ID first and then the
 * save's packet data. Read finds that player, lets its save read the rest and marks the player as
 * network updated.
 */
using Paris.System.Utilities;
using System.IO;

namespace CalteRia.System.Networking
{
    internal class PacketSavegame : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            // Determine the ID of the player.
            PlayerInfo playerInfo = (PlayerInfo)data;
            Assert.Throw(playerInfo != null && playerInfo.NetInfo != null, "Bad player info or net info.");
            // The -1 fallback is used only if the assertion above lets a missing player or net
            // info through.
            packetWriter.Write(playerInfo?.NetInfo?.GetUniqueID() ?? -1);

            Assert.Throw(playerInfo != null && playerInfo.Save != null, "Bad player info or save info.");
            playerInfo?.Save?.WritePacket(packetWriter, playerInfo);
        }

        public override bool Read(BinaryReader packetReader)
        {
            int id = packetReader.ReadInt32();

            // Find the specified player.
            PlayerInfo playerInfo = PlayerManager.Singleton.GetPlayerByNetInfo(id);
            // The packet is rejected when the player is unknown, has no save or is local, and the
            // save bytes are then left unread.
            if (playerInfo == null || playerInfo.Save == null || (playerInfo.IsLocalPlayer))
                return false;

            // Update the player save info.
            playerInfo.Save.ReadPacket(packetReader);
            playerInfo.NetworkUpdated = true;

            return true;
        }
    }
}
