/*
 * Records a received invite with its sender and its invite and lobby IDs, and stamps the local
 * receipt time so it can report expiry.
 */
using System;

namespace CalteRia.System.Networking;

public class NetworkInviteInfo
{
    public NetworkUserInfo User { get; private set; }
    public string InviteID { get; private set; }
    public string LobbyID { get; private set; }
    public DateTime ReceivedTime { get; private set; }
    public string PlatformIcon { get => User.PlatformIconName; }
    public bool Expired 
    { 
        // Expires strictly after 120 seconds on the local clock, so an invite received at 10:00:00
        // is still valid at exactly 10:02:00.
        get { return (DateTime.Now - ReceivedTime).TotalSeconds > 120; } 
    }

    public NetworkInviteInfo(NetworkUserInfo user, string inviteid, string lobbyid)
    {
        User = user;
        InviteID = inviteid;
        LobbyID = lobbyid;
        ReceivedTime = DateTime.Now;
    }
}
