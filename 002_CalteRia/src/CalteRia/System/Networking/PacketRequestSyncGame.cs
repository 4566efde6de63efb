/*
 * Has an empty body and asks the host for a game sync. Only the host acts on it: it finds the
 * sending player and records the request through AddSyncGameRequest, and Read returns that result.
 */
using System.IO;

namespace CalteRia.System.Networking
{
    public class PacketRequestSyncGame : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);
        }

        public override bool Read(BinaryReader packetReader)
        {
            if (!NetworkManagerBase.Singleton.IsHost)
                return false;

            NetworkUserInfo senderInfo = NetworkManagerBase.Singleton.CurrentSender;
            int id = senderInfo.GetUniqueID();
            PlayerInfo senderPlayerInfo = PlayerManager.Singleton.GetPlayerByNetInfo(id);
            // Check if the player has been removed from the player list.
            if (senderPlayerInfo == null)
                return false;

            NetworkUserInfo sender = senderPlayerInfo.NetInfo;
            // A sender whose network info is marked guest or local is refused, so a request is
            // recorded only for a remote user that isn't a guest.
            if (sender.IsGuest || sender.IsLocal)
                return false;

            bool flagSuccess = NetworkManagerBase.Singleton.AddSyncGameRequest(senderPlayerInfo);

            return flagSuccess;
        }
    }
}
