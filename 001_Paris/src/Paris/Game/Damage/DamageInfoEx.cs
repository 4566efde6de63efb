using System.Collections.Generic;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Game.Data;
using Paris.Game.Actor;
using Paris.Game.System;

namespace Paris.Game.Damage
{
    /// <summary>
    /// The damage of one delivery of an AttackStats. Setup copies the attack's numbers in; a
    /// damage set with SetDamage replaces the attack's damage, for one victim or (victim null)
    /// for all of them.
    /// </summary>
    public class DamageInfoEx : DamageInfo3d
    {
        private Dictionary<GameObject2d, float> _victimDamage = new Dictionary<GameObject2d, float>();
        private bool _isDamageSet;

        public AttackStats Attack { get; private set; }

        public DamageType DamageType { get; set; }

        /// <summary>
        /// Set once the attack has landed on something.
        /// </summary>
        public bool HasHit { get; set; }

        /// <summary>
        /// When false the victim keeps its facing on the hit.
        /// </summary>
        public bool FaceInstigatorOnHit { get; set; } = true;

        /// <summary>
        /// Characters that blocked this attack.
        /// </summary>
        public List<GameObject2d> WasBlockedBy { get; private set; } = new List<GameObject2d>();

        public DamageInfoEx(GameObject2d owner) : base(owner) { }

        /// <summary>
        /// Starts as the attack's IsKnockdown; a multi-hit attack may turn it off for the hits
        /// before its last one.
        /// </summary>
        public bool IsKnockdown { get; set; }
        public bool IsKnockdownThrown => Attack != null && Attack.IsKnockdownThrown;
        public bool IsShieldBreaker => Attack != null && Attack.IsShieldBreaker;
        public bool CanBeBlocked => Attack == null || Attack.CanBeBlocked;
        public bool MultiHitBossOnly => Attack != null && Attack.MultiHitBossOnly;
        public float KnockdownGroundBounceFactor => Attack?.KnockdownGroundBounceFactor ?? 0.0f;
        public Impulse KnockdownGroundHorizontalBounceOverride => Attack?.KnockdownGroundHorizontalBounceOverride ?? new Impulse();
        public Impulse KnockdownGroundVerticalBounceOverride => Attack?.KnockdownGroundVerticalBounceOverride ?? new Impulse();
        public Impulse KnockdownHorizontalImpulse => Attack?.KnockdownHorizontalImpulse ?? new Impulse();
        public Impulse KnockdownVerticalImpulse => Attack?.KnockdownVerticalImpulse ?? new Impulse();
        public float KnockdownVerticalRepositionHeight => Attack?.KnockdownVerticalRepositionHeight ?? 0.0f;

        /// <summary>
        /// Only enemy attacks carry a dizzy duration; other attacks give 0.
        /// </summary>
        public float DizzyDuration => (Attack as EnemyAttackStats)?.DizzyDuration ?? 0.0f;

        /// <summary>
        /// Copies the attack's numbers in and forgets any damage set before.
        /// </summary>
        public void Setup(AttackStats attack)
        {
            Attack = attack;
            _victimDamage.Clear();
            _isDamageSet = false;
            HasHit = false;
            WasBlockedBy.Clear();

            IsKnockdown = attack != null && attack.IsKnockdown;

            if (attack == null)
                return;

            Damage = attack.Damage;
            DamageType = attack.DamageType;
            DamageProperties = attack.DamageProperties;
            HurtDuration = attack.HurtDuration;
            PushbackImpulse = attack.PushbackImpulse;
            FreezeDuration = attack.FreezeDuration;
            MultiHitCount = attack.MultiHitCount;
            MultiHitDelay = attack.MultiHitDelay;
            Depth = attack.Depth;

            if (attack.MultiHitInfinite)
                AttackID = MULTIHIT_ATTACKID;
        }

        /// <summary>
        /// The damage this victim takes: a damage set for it alone wins, then players take the
        /// attack's player damage when it has one, and everyone else takes Damage.
        /// </summary>
        public float GetDamage(GameObject2d victim)
        {
            float damage;
            if (victim != null && _victimDamage.TryGetValue(victim, out damage))
                return damage;

            if (!_isDamageSet && victim is Player && Attack != null && Attack.DamagePlayer > 0.0f)
                return Attack.DamagePlayer;

            return Damage;
        }

        /// <summary>
        /// A null victim sets the damage for every victim.
        /// </summary>
        public void SetDamage(GameObject2d victim, float damage)
        {
            if (victim == null)
            {
                Damage = damage;
                _isDamageSet = true;
                _victimDamage.Clear();
            }
            else
            {
                _victimDamage[victim] = damage;
            }
        }

        /// <summary>
        /// An AlwaysHurt attack deals its damage at once when that damage takes the victim's
        /// last hit points.
        /// </summary>
        public bool CanForceImmediateDamage(GameObject2d victim)
        {
            if ((DamageProperties & DamageFlag.AlwaysHurt) == 0)
                return false;

            Character character = victim as Character;
            return character != null && GetDamage(victim) >= character.HP;
        }

        /// <summary>
        /// The id of the attack this damage comes from (0 without an attack), so that two
        /// damages of the same attack compare equal.
        /// </summary>
        public int GetAttackID()
        {
            return Attack?.ID ?? 0;
        }

        public DamageInfoEx Clone()
        {
            DamageInfoEx clone = (DamageInfoEx)MemberwiseClone();
            clone._victimDamage = new Dictionary<GameObject2d, float>(_victimDamage);
            clone.WasBlockedBy = new List<GameObject2d>(WasBlockedBy);
            return clone;
        }

        /// <summary>
        /// After the base fields: the attack (by ID, 0 for none), the damage type and the two
        /// reaction flags, so a remote peer reacts to the same attack. Depth is not sent, as in
        /// DamageInfo3d.
        /// </summary>
        public override void WritePacket(global::System.IO.BinaryWriter writer)
        {
            base.WritePacket(writer);
            writer.Write(GetAttackID());
            writer.Write((int)DamageType);
            writer.Write(IsKnockdown);
            writer.Write(FaceInstigatorOnHit);
        }

        public override bool ReadPacket(global::System.IO.BinaryReader reader)
        {
            base.ReadPacket(reader);
            int attackID = reader.ReadInt32();
            Attack = attackID != 0 ? AttackList.Singleton?.GetAttack(attackID) : null;
            DamageType = (DamageType)reader.ReadInt32();
            IsKnockdown = reader.ReadBoolean();
            FaceInstigatorOnHit = reader.ReadBoolean();
            return true;
        }

        public override void Reset()
        {
            base.Reset();
            HasHit = false;
            WasBlockedBy.Clear();
        }
    }
}
