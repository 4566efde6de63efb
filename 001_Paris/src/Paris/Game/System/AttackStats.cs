using CalteRia;
using CalteRia.Damage;
using CalteRia.Game.Data;
using CalteRia.Types;
using Microsoft.Xna.Framework;
using Paris.Game.Damage;

namespace Paris.Game.System
{
    /// <summary>
    /// One attack as tuned in the attack list. The melee, player, enemy and projectile attacks add
    /// their own fields; AttackStatsReadWriter lists the fields that are saved.
    /// </summary>
    [CalteRia.ParisSerializable]
    public class AttackStats
    {
        public string Name { get; set; } = "";

        public string Anim { get; set; } = "";
        public string AnimLoop { get; set; } = "";
        public string AnimRecovery { get; set; } = "";

        public AttackerEffectType AttackerEffect { get; set; }
        public float AttackerHorizontalSpeedFactorOnHit { get; set; }
        public float AttackerVerticalImpulseOnHit { get; set; }

        public float CameraShakeDuration { get; set; }
        public Vector2 CameraShakeIntensity { get; set; }

        public bool CanBeBlocked { get; set; }

        public float Damage { get; set; }
        public float DamageMutationFallback { get; set; }
        public float DamagePlayer { get; set; }
        public DamageFlag DamageProperties { get; set; }
        public DamageType DamageType { get; set; }

        public Range Depth { get; set; }

        public float FreezeDuration { get; set; }
        public HitDirectionReaction HitDirectionType { get; set; }
        public float HurtDuration { get; set; }

        public bool IsHeavyHit { get; set; }
        public bool IsKnockdown { get; set; }
        public bool IsKnockdownThrown { get; set; }
        public bool IsLauncher { get; set; }
        public bool IsShieldBreaker { get; set; }

        public float KnockdownGroundBounceFactor { get; set; }
        public Impulse KnockdownGroundHorizontalBounceOverride { get; set; } = new Impulse();
        public Impulse KnockdownGroundVerticalBounceOverride { get; set; } = new Impulse();
        public Impulse KnockdownHorizontalImpulse { get; set; } = new Impulse();
        public Impulse KnockdownVerticalImpulse { get; set; } = new Impulse();
        public float KnockdownVerticalRepositionHeight { get; set; }

        public bool MultiHitBossOnly { get; set; }
        public int MultiHitCount { get; set; }
        public float MultiHitDelay { get; set; }
        public bool MultiHitInfinite { get; set; }

        public string NextMovingAttackName { get; set; } = "";
        public string NextStationaryAttackName { get; set; } = "";

        public Impulse PushbackImpulse { get; set; } = new Impulse();

        /// <summary>
        /// Armor on the attacker while the attack runs; IsArmorNoKO is armor as well.
        /// </summary>
        public bool IsArmor => AttackerEffect == AttackerEffectType.IsArmor || AttackerEffect == AttackerEffectType.IsArmorNoKO;

        public bool IsInvincible => AttackerEffect == AttackerEffectType.IsInvincible;

        /// <summary>
        /// The deterministic hash of the name: the same on every machine, so it can stand for the
        /// attack in network packets (see AttackList.GetAttack(int)).
        /// </summary>
        public int ID => string.IsNullOrEmpty(Name) ? 0 : Name.GetDeterministicHashCode();

        /// <summary>
        /// A fresh damage of this attack, dealt by owner.
        /// </summary>
        public DamageInfoEx GenerateDamageInfo(GameObject2d owner)
        {
            DamageInfoEx damageInfo = new DamageInfoEx(owner);
            damageInfo.Setup(this);
            return damageInfo;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
