/*
 * Message extra info that adds no fields and only hands the given player to its base constructor.
 */
using CalteRia.Messaging;
using Paris.Game.Actor;

namespace Paris
{
    public class CombatRingSlotReleasedMessageInfo : PlayerLocalMessageExtraInfo
    {
        public CombatRingSlotReleasedMessageInfo(Player player) : base(player)
        {
        }
    }
}
