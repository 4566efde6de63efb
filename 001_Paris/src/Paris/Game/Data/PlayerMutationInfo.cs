/*
 * Holds one survival mutation's tuning as settable properties, which the content loader fills when
 * PlayerMutationList loads its list; each entry's Init runs after that. Apart from naming itself
 * through InternalName, the class has no logic of its own. Entries are referred to by their
 * position in that list, so reordering the data changes which mutation a stored index points to.
 */
using Microsoft.Xna.Framework;
using CalteRia;

namespace Paris.Game.Data
{
    /// <summary>
    /// A mutation a player can take in survival: the animations, attacks and movement that replace
    /// the character's own while it lasts. Sounds come from CharacterCommonInfo.
    /// </summary>
    [ParisSerializable]
    public class PlayerMutationInfo : CharacterCommonInfo
    {
        /// <summary>
        /// String properties start as empty strings, so a name or animation that the data leaves
        /// out reads as "" rather than null.
        /// </summary>
        public string AnimationSetPath { get; set; } = "";
        public string CelebrationAnimation { get; set; } = "";
        /// <summary>
        /// Flags, numbers and vectors that the data leaves out keep their defaults: false, zero or
        /// the zero vector.
        /// </summary>
        public bool CelebrationReturnToIdle { get; set; }
        public string DiveAttack { get; set; } = "";
        public string DiveBounceAnimation { get; set; } = "";
        public float DiveKickBounceAccel { get; set; }
        public float DiveKickBounceImpulse { get; set; }
        public float DiveKickMinDuration { get; set; }
        public bool DiveKickNoBounce { get; set; }
        public bool DiveKickNoDive { get; set; }
        public string DownAnimation { get; set; } = "";
        public string FallAnimation { get; set; } = "";
        public string GetUpAnimation { get; set; } = "";
        public string HeavySwingAttackChargedName { get; set; } = "";
        public string HeavySwingAttackName { get; set; } = "";
        public string HeavySwingAttackTimeoutAnimation { get; set; } = "";
        public Vector3 HeavySwingChargeFXOffset { get; set; }
        public Vector3 HeavySwingChargeSparkFXOffset { get; set; }
        public string HeavySwingChargingAnimation { get; set; } = "";
        public float HeavySwingChargingDuration { get; set; }
        public float HeavySwingLungeDeceleration { get; set; }
        public bool HeavySwingLungeEnabled { get; set; }
        public float HeavySwingLungeSpeed { get; set; }
        public float HeavySwingTimeoutTimeLimit { get; set; }
        public float Height { get; set; }
        public string HitWallAnimation { get; set; } = "";
        public string HitWallRecoveryAnimation { get; set; } = "";
        public string HurtAnimation { get; set; } = "";
        public string IdleAnimation { get; set; } = "";
        /// <summary>
        /// Overrides the base class's name property and is also what ToString returns.
        /// </summary>
        public override string InternalName { get; set; } = "";
        public string JumpAnimation { get; set; } = "";
        public string KnockdownAscendingAnimation { get; set; } = "";
        public string KnockdownDescendingAnimation { get; set; } = "";
        public string LandAnimation { get; set; } = "";
        public int MaxHP { get; set; }
        public Vector2 PlayerSpawnIDOffset { get; set; }
        public float RunAcceleration { get; set; }
        public float RunSpeed { get; set; }
        public float RunStartSpeed { get; set; }
        public bool RunStartSpeedUsed { get; set; }
        public float SpecialAttackDurationOverride { get; set; }
        public string SpecialAttackName { get; set; } = "";
        public float SpecialAttackRechargeSpeed { get; set; }
        public string SpecialCounterChargeTimeoutAnimation { get; set; } = "";
        public string SpecialCounterChargingAnimation { get; set; } = "";
        public float SpecialCounterTimeoutTimeLimit { get; set; }
        public bool SpecialIsCounter { get; set; }
        public string SprintAnimation { get; set; } = "";
        public string SprintAttackName { get; set; } = "";
        public bool SprintCanHover { get; set; }
        public float SprintHoverIntensity { get; set; }
        public Vector3 SprintHoverOffset { get; set; }
        public float SprintHoverSpeed { get; set; }
        public float SprintMaximumDuration { get; set; }
        public float SprintMinimumDuration { get; set; }
        public string StandardAirAttackName { get; set; } = "";
        public string StandardAttackFinisherName { get; set; } = "";
        public float StandardAttackFinisherVOChance { get; set; }
        public string StandardAttackName { get; set; } = "";
        public string StandardMovingAttackFinisherName { get; set; } = "";
        public string StandardMovingAttackName { get; set; } = "";
        public float WalkAcceleration { get; set; }
        public string WalkAnimation { get; set; } = "";
        public float WalkSpeed { get; set; }

        public override string ToString()
        {
            // An entry with no name set prints as an empty string.
            return InternalName;
        }
    }
}
