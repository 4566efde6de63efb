/*
 * Message payload that pairs a power level unlock type with a bonus unlock type, both set by the
 * constructor and writable afterwards.
 */
using System;
using CalteRia.Messaging;
using CalteRia.System;
using Paris.Game.System.Progression;

namespace Paris
{
    public class PowerLevelUpMessageExtraInfo : MessageExtraInfo
    {
        public PowerLevelUnlockType Type { get; set; }
        public BonusPowerLevelUnlockType BonusType { get; set; }

        /// <summary>
        /// The arguments follow the property order: the main unlock type first, then the bonus
        /// type.
        /// </summary>
        public PowerLevelUpMessageExtraInfo(PowerLevelUnlockType type, BonusPowerLevelUnlockType bonustype)
        {
            Type = type;
            BonusType = bonustype;
        }
    }
}
