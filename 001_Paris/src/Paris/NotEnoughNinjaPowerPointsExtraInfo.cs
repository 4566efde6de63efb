/*
 * Message payload holding the PlayerInfo passed to the constructor in a public field that callers
 * can overwrite.
 */
using CalteRia.Messaging;
using CalteRia.System;

namespace Paris
{
    public class NotEnoughNinjaPowerPointsExtraInfo : MessageExtraInfo
    {
        public PlayerInfo PlayerInfo;

        public NotEnoughNinjaPowerPointsExtraInfo(PlayerInfo playerInfo)
        {
            PlayerInfo = playerInfo;
        }
    }
}
