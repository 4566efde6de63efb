/*
 * Message payload pairing a Player.StatusEffectTypes value with an integer Number, both set by the
 * constructor and writable afterwards.
 */
using CalteRia.Messaging;
using Paris.Game.Actor;

namespace Paris
{
    public class SurvivalPerkRewardMessageExtraInfo : MessageExtraInfo
    {
        public Player.StatusEffectTypes Type { get; set; }
        public int Number { get; set; }

        public SurvivalPerkRewardMessageExtraInfo(Player.StatusEffectTypes type, int number)
        {
            Type = type;
            Number = number;
        }
    }
}
