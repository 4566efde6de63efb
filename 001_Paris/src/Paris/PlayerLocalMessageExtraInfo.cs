/*
 * Base message payload that stores a Player, which stays settable; subclasses pass their player
 * through this constructor.
 */
using CalteRia.Messaging;
using Paris.Game.Actor;

namespace Paris
{
    public class PlayerLocalMessageExtraInfo : MessageExtraInfo
    {
        public Player Player{ get; set; }
        public PlayerLocalMessageExtraInfo(Player player)
        {
            Player = player;
        }
    }
}
