/*
 * Carries the name of a player action as extra data attached to a message.
 */
using CalteRia.Messaging;
using CalteRia;

namespace Paris.Game.Actor
{
    public class PlayerActionMessageExtraInfo : MessageExtraInfo
    {
        public string ActionName;

        public PlayerActionMessageExtraInfo(string actionName)
        {
            ActionName = actionName;
        }
    }
}
