/*
 * Message payload types: an empty base class passed with messages, and two subclasses that each
 * carry a PlayerInfo, one for joining or leaving a game and one for a player spawning.
 */
using CalteRia.System;

namespace CalteRia.Messaging
{
    public class MessageExtraInfo 
    {
    }

    public class JoinLeaveGameExtraInfo : MessageExtraInfo
    {
        public PlayerInfo PlayerInfo = null;

        public JoinLeaveGameExtraInfo(PlayerInfo playerInfo)
        {
            PlayerInfo = playerInfo;
        }
    }

    public class PlayerSpawnedExtraInfo : MessageExtraInfo
    {
        public PlayerInfo PlayerInfo = null;

        public PlayerSpawnedExtraInfo(PlayerInfo playerInfo)
        {
            PlayerInfo = playerInfo;
        }
    }
}
