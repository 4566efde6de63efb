using CalteRia.Game.Data;

using Microsoft.Xna.Framework;

using System;
using Range = CalteRia.Types.Range;
using CalteRia.Game;
using CalteRia.Types;

namespace CalteRia.Damage
{
    // # DAMAGE INFO #
    //
    // Holds all the information about an attack's source. For each attack, an instance
    //  is given to the victim as an "AttackResult".
    //
    // By default, DamageInfo contains:
    //  > The Attack ID (for uniqueness - used by Components to conclude such things as
    //    whether a sword already hit once with a swing).
    //  > The amount of damage.
    //  > Various properties in the enum ("HitStun", "AttackIsStunningOnHit", etc).
    public class DamageInfo
    {
        /// <summary>
        /// Zero marks a nullified or default-constructed attack, and IsValid tests against it.
        /// </summary>
        public const int INVALID_ATTACKID = 0;
        public const int FIRST_VALID_ATTACKID = 1;
        /// <summary>
        /// GetAttackID never returns a negative value, so this ID cannot collide with a generated
        /// one. RefreshAttack keeps it unless a new ID is forced.
        /// </summary>
        public const int MULTIHIT_ATTACKID = int.MinValue;        // This flag ensures an attack hits infinite amount of times
        public const float INSTANT_KILL_DAMAGE = 9999f;
        /// <summary>
        /// Create builds this type through Activator with one owner argument. A replacement type
        /// needs a public constructor taking a GameObject2d.
        /// </summary>
        public static Type DamageInfoType { get; set; } = typeof(DamageInfo);

        // Fields
        private static int _nextAttackID = FIRST_VALID_ATTACKID;

        // Attack ID: Ensures uniqueness of an attack.
        // Ex: A sword swing should always have the same ID until next synced swing,
        //  even if it hits 3 times - but it should have a different ID for each
        //  such thing.

        #region Properties

        // Basic properties - these are ALWAYS present in the class, and not seen by the developer.

        // !!!! DON'T FORGET TO READ/WRITE THIS IN READ/WRITE PACKET !!!!!!

        public float Damage { get; protected set; }
        public GameObject2d Owner { get; protected set; }
        public int AttackID { get; set; }
        public DamageFlag DamageProperties { get; set; }
        public float HurtDuration { get; set; }          // How long will the hurt state of the victim, if he goes into the hurt state, last.
        public Impulse PushbackImpulse { get; set; }     // How much the enemy gets pushed off if the atk connects
        public float FreezeDuration { get; set; }        // How long both victim and attacker will freeze, if atk hits
        public bool MultiHitInfinite
        {
            get => AttackID == MULTIHIT_ATTACKID;
        }
        public int MultiHitCount { get; set; }           // How many times the attacker will be able to hit the same victim for optimized multi hit attacks
        public float MultiHitDelay { get; set; }        // How much delay in between the same victim being able to be hit again

        public bool IsValid { get => AttackID != INVALID_ATTACKID; }

        #endregion

        // ============================================
        //  Construct Methods
        // ============================================
        public DamageInfo()
        {
            // Parameterless construction leaves the attack invalid and takes no ID from the
            // counter.
            AttackID = INVALID_ATTACKID;
        }

        public DamageInfo(GameObject2d owner)
        {
            Owner = owner;
            // Every construction with an owner consumes a new ID.
            AttackID = GetAttackID();
        }

        public static DamageInfo Create(GameObject2d owner)
        {
            return (DamageInfo)Activator.CreateInstance(DamageInfoType, owner);
        }

        // Retrieves the next ID value.
        private static int GetAttackID()
        {
            // IDs count up from 1. When the counter reaches int.MaxValue - 1 it returns to 1, so
            // the largest ID ever handed out is int.MaxValue - 2.
            int retID = _nextAttackID;

            _nextAttackID++;

            // This just avoids the situation of reaching the super big max value.
            if( _nextAttackID == int.MaxValue - 1 )
                _nextAttackID = FIRST_VALID_ATTACKID;

            return retID;
        }

        // Resets state
        public virtual void Reset()
        {
        }

        // Call to refresh the attack's data. Used when the attack is
        //  persistent, such as melee attacks (sword swings). But should
        //  NOT be called when there's suddenly another enemy. In such
        //  case, a new DamageInfo instance should be constructed.
        public virtual void RefreshAttack(bool forceNewAttackID = false)
        {
            Reset();

            // logic: Not multiattack AtkID or force flag enabled ( Hammer RECOVERY for example )
            if( AttackID != MULTIHIT_ATTACKID || forceNewAttackID )
                AttackID = GetAttackID();
        }

        // Nullifies the attack.
        public virtual void NullifyAttack()
        {
            Reset();
            AttackID = INVALID_ATTACKID;
        }


        #region Network Packets
        // Writes a network packet for this DamageInfo.
        public virtual void WritePacket(global::System.IO.BinaryWriter writer)
        {
            // The order must match ReadPacket. AttackID is not sent.
            writer.Write(Damage);
            NetworkHelper.WriteGORef(writer, Owner);
            // The flags are narrowed to a byte, so only the low 8 bits of DamageFlag survive the
            // round trip.
            writer.Write((byte)DamageProperties);
            writer.Write(HurtDuration);
            writer.Write(PushbackImpulse.Speed);
            writer.Write(PushbackImpulse.Deceleration);
            writer.Write(FreezeDuration);
            writer.Write(MultiHitCount);
            writer.Write(MultiHitDelay);
        }

        // Reads a network packet for this DamageInfo.
        public virtual bool ReadPacket(global::System.IO.BinaryReader reader)
        {
            Damage = reader.ReadSingle();
            Owner = NetworkHelper.ReadGORef(reader, null);
            DamageProperties = (DamageFlag)reader.ReadByte();
            HurtDuration = reader.ReadSingle();
            PushbackImpulse = new Impulse();
            PushbackImpulse.Speed = reader.ReadSingle();
            PushbackImpulse.Deceleration = reader.ReadSingle();
            FreezeDuration = reader.ReadSingle();
            MultiHitCount = reader.ReadInt32();
            MultiHitDelay = reader.ReadSingle();
            return true;
        }
        #endregion
    }

    // # DAMAGE INFO 3D OVERRIDE #
    // Adds extra information to a DamageInfo, such as depth.
    //

    public class DamageInfo3d : DamageInfo
    {
        // This attack's Hitbox Z Min to Max depth.
        public Range Depth { get; set; }
        /// <summary>
        /// Depth is not written by WritePacket, so it does not travel over the network.
        /// </summary>
        public DamageInfo3d(GameObject2d owner) : base(owner) { }
    }
}
