using System;

namespace CalteRia.System.Networking
{
    /// <summary>
    /// One user of a network session or of the friends list: the platform user and, for a
    /// local guest sharing that user's device, which guest it is. The platform's subclass knows
    /// the user's ID and name.
    /// </summary>
    public abstract class NetworkUserInfo
    {
        /// <summary>
        /// Name shown while the platform has given no name.
        /// </summary>
        public const string UNNAMED_PLAYER = "Player";

        /// <summary>
        /// A remote user with no packet for this many seconds counts as gone.
        /// </summary>
        public const float TIMEOUT_DELAY = 15f;

        /// <summary>
        /// Names longer than this are cut, with "...", in menus.
        /// </summary>
        public const int CROPPED_NAME_LENGTH = 16;

        private string _displayName = "";

        protected NetworkUserInfo(bool local)
        {
            IsLocal = local;
        }

        /// <summary>
        /// The user plays on this device.
        /// </summary>
        public bool IsLocal { get; private set; }

        public GuestID Guest { get; set; } = GuestID.Main;

        /// <summary>
        /// A second (or later) player on the device of a platform user.
        /// </summary>
        public bool IsGuest
        {
            get { return Guest != GuestID.Main; }
        }

        public Platforms Platform { get; set; }

        public string PlatformIconName
        {
            get { return PlatformsExtraInfo.GetPlatformIcon(Platform); }
        }

        public virtual string DisplayName
        {
            get { return string.IsNullOrEmpty(_displayName) ? UNNAMED_PLAYER : _displayName; }
            set { _displayName = value; }
        }

        public string CroppedDisplayName
        {
            get
            {
                string name = DisplayName;
                if (name.Length > CROPPED_NAME_LENGTH)
                {
                    return name.Substring(0, CROPPED_NAME_LENGTH - 3) + "...";
                }
                return name;
            }
        }

        /// <summary>
        /// Lobby a friend is in; "" when none.
        /// </summary>
        public string LobbyID { get; set; } = "";

        /// <summary>
        /// The friend lobby fetched for LobbyID, or null.
        /// </summary>
        public LobbyInfo Lobby
        {
            get { return NetworkManagerBase.Singleton.GetFriendLobby(LobbyID); }
        }

        /// <summary>
        /// Presence comes from the platform; without it a user is not known to be online.
        /// </summary>
        public virtual bool Online
        {
            get { return false; }
        }

        /// <summary>
        /// The host has to send this user the player sync.
        /// </summary>
        public bool NeedsSync { get; set; }

        public bool P2PConnected { get; set; }

        public bool UsingNetworkRelay { get; set; }

        private byte _channel = NetworkManagerBase.INVALID_CHANNEL;

        /// <summary>
        /// A local user is on the manager's own channel (SetChannel); a remote one on the channel
        /// its lobby member attribute gives.
        /// </summary>
        public byte Channel
        {
            get { return IsLocal ? NetworkManagerBase.Singleton.Channel : _channel; }
            set { _channel = value; }
        }

        /// <summary>
        /// Seconds since the last packet from this user.
        /// </summary>
        public float LastPlayerUpdate { get; set; }

        public bool IsTimedOut
        {
            get { return LastPlayerUpdate > TIMEOUT_DELAY; }
        }

        public void ResetTimeout()
        {
            LastPlayerUpdate = 0f;
        }

        /// <summary>
        /// Only the host kicks, and only users of other devices.
        /// </summary>
        public bool CanKick
        {
            get { return !IsLocal && NetworkManagerBase.Singleton.IsConnected && NetworkManagerBase.Singleton.IsHost; }
        }

        /// <summary>
        /// Same value on every peer for the same user and guest.
        /// </summary>
        public abstract int GetUniqueID();

        /// <summary>
        /// Invites the user to the lobby; platforms without invites ignore it.
        /// </summary>
        public virtual void Invite(string lobbyId)
        {
        }

        public virtual string GetDebugDisplayName()
        {
            return string.Format("{0} [{1}] {2} ch:{3}{4}", DisplayName, Guest, IsLocal ? "local" : "remote", Channel, P2PConnected ? " p2p" : "");
        }
    }
}
