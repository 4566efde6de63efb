/*
 * Holds one lobby as returned by the online lobby service: its name, slot counts, platform, game
 * type, DLC requirement flag, raw lobby details and owner. The player count comes from the two
 * slot counts. MissingDLCId passes the stored flag to the DLC manager. ToString prefixes the
 * owner's display name, or an empty string when there is no owner.
 */
using Epic.OnlineServices.Lobby;
using CalteRia.System.DLC;
using System;

namespace CalteRia.System.Networking
{
    public class LobbyInfo
    {
        public const int NO_DLC_REQUIREMENT = -1;

        public string Name { get; set; } = "";
        public uint AvailableSlots { get; set; } = 0;
        public uint MaxMembers { get; set; } = 0;

        /// <summary>
        /// Example: 4 max members with 1 available slot gives 3, the same figure ToString shows as
        /// "[3/4]".
        /// </summary>
        public uint PlayerCount { get { return MaxMembers - AvailableSlots; } }

        public Platforms Platform { get; set; }

        public DateTime FetchedTime { get; private set; } = DateTime.Now;
        public NetworkGameType GameType { get; set; } = NetworkGameType.Public;
        public int DLCRequirementsFlag { get; set; } = NO_DLC_REQUIREMENT;

        public int MissingDLCId()
        {
            return DLCManager.Singleton.GetFirstMissingDLCFromFlag(DLCRequirementsFlag);
        }

        public override string ToString()
        {
            string ownerName = "";
            if (Owner != null)
                ownerName = Owner.DisplayName;

            return $"{ownerName}-{Name} [{MaxMembers - AvailableSlots}/{MaxMembers}]";
        }

        public Epic.OnlineServices.Lobby.LobbyDetails Details { get; set; }
        public Epic.OnlineServices.Lobby.LobbyDetailsInfo Info { get; set; }

        public NetworkUserInfo Owner { get; set; } = null;
    }
}
