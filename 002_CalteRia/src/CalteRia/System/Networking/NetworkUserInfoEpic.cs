using System;
using Epic.OnlineServices;
using Epic.OnlineServices.Presence;
using Paris;

namespace CalteRia.System.Networking
{
    /// <summary>
    /// A user known through Epic Online Services: its product user ID (session members) and, for
    /// friends, its Epic account and presence.
    /// </summary>
    public class NetworkUserInfoEpic : NetworkUserInfo
    {
        public NetworkUserInfoEpic(bool local)
            : base(local)
        {
        }

        public ProductUserId UserID { get; set; }

        public EpicAccountId EpicAccount { get; set; }

        /// <summary>
        /// The friend's account ID as text, used to map it to a product user ID.
        /// </summary>
        public string FriendID { get; set; } = "";

        public Status Status { get; set; } = Status.Offline;

        public override bool Online
        {
            get { return Status != Status.Offline; }
        }

        /// <summary>
        /// The name the Epic user info gave for UserID, once known; until then the name set on
        /// this user.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (UserID != null && UserID.IsValid())
                {
                    string name = NetworkManager.Singleton.GetDisplayName(UserID);
                    if (!string.IsNullOrEmpty(name))
                    {
                        return name;
                    }
                }
                return base.DisplayName;
            }
            set { base.DisplayName = value; }
        }

        /// <summary>
        /// From the product user ID text and the guest bit, so every peer computes the same value.
        /// </summary>
        public override int GetUniqueID()
        {
            string id = UserID != null ? UserID.ToString() : FriendID;
            return (id ?? "").GetDeterministicHashCode() ^ ((int)Guest << 24);
        }
    }
}
