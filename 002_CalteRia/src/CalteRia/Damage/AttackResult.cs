using CalteRia.Game;
using CalteRia.Game.Data;

using System;
using System.IO;
using CalteRia.Scene;
using Microsoft.Xna.Framework;

namespace CalteRia.Damage
{
    // # ATTACK RESULT #
    //
    // Holds all the information about an attack's result. In other words, it's 
    //  what the victim sees when he's been attacked.
    // NOTE: AttackResult.Create(...) should be used to create an instance. A static 
    //  member in the game's "AttackResult" class points to the game-specific child
    //  class.
    // By default, AttackResult contains:
    //  > The victim (GameObject2d)
    //  > The result (success, blocked, stunned, etc)
    //  > Whether it's instantaneous (ko'd in on hit)
    //  > Whether victim was on the ground or above it
    //  > Whether victim has just died (when engine plays death anims, etc)
    public class AttackResult
    {
        /// <summary>
        /// Shared instance with no victim and no DamageInfo. Its Result is Unaffected, so DidDamage
        /// is false and Instigator is null.
        /// </summary>
        public static AttackResult Unaffected
        {
            get { return _unaffected; }
        }

        public int Result { get; set; }
        public bool WasOnGround { get; set; }
        public bool VictimHasJustDied { get; set; }
        public GameObject2d Victim
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by the constructor or by ReadPacket. Instigator reads its Owner, so a null
        /// DamageInfo means no instigator.
        /// </summary>
        public DamageInfo DamageInfo { get; private set; } = null;
        public GameObject2d Instigator { get => DamageInfo == null ? null : DamageInfo.Owner; }

        public virtual bool DidDamage
        {
            get { return Result == (int)AttackResultType.Hit; }
        }
        

        public Vector3 Normal
        {
            get;
            set;
        }

        public Rectangle Overlap
        {
            get;
            set;
        }

        public bool IsInstantaneous
        {
            get;
            set;
        }

        /// <summary>
        /// Create builds this type through Activator with a BinaryReader argument. Any type
        /// assigned here needs a public constructor taking a BinaryReader.
        /// </summary>
        public static Type AttackResultClass { get; set; } = typeof(AttackResult);
        
        

        private static readonly AttackResult _unaffected = new AttackResult(null, null, (int)AttackResultType.Unaffected);


        // Default CTOR.
        public AttackResult(GameObject2d victim, DamageInfo dmg)
            : this(victim, dmg, (int)AttackResultType.Unaffected) { }
        
        public AttackResult(GameObject2d victim, DamageInfo dmg, int result)
        {
            Victim = victim;
            Result = result;
            DamageInfo = dmg;
        }


        public AttackResult(BinaryReader reader)
        {
            ReadPacket(reader);
        }
        
        
        public static AttackResult Create(BinaryReader packetReader)
        {
            return (AttackResult)Activator.CreateInstance(AttackResultClass, packetReader);
        }

        // Writes a network packet for this attackResult
       public virtual void WritePacket(BinaryWriter packetWriter)
        {
            // The field order here must match ReadPacket exactly. A subclass that overrides both
            // should call base first and append its own fields after.
            packetWriter.Write(Result);
            packetWriter.Write(WasOnGround);
            packetWriter.Write(VictimHasJustDied);
            packetWriter.Write(IsInstantaneous);
            NetworkHelper.WriteGORef(packetWriter, Victim);
            NetworkHelper.Write(packetWriter, Normal);
            NetworkHelper.Write(packetWriter, Overlap);

            // A presence flag comes first so the reader knows whether a DamageInfo block follows.
            packetWriter.Write(DamageInfo != null);
            if( DamageInfo != null )
                DamageInfo.WritePacket(packetWriter);

        }

        // Reads a network packet for this attackResult
        public virtual bool ReadPacket(BinaryReader packetReader)
        {
            Result = packetReader.ReadInt32();
            WasOnGround = packetReader.ReadBoolean();
            VictimHasJustDied = packetReader.ReadBoolean();
            IsInstantaneous = packetReader.ReadBoolean();
            Victim = NetworkHelper.ReadGORef(packetReader, null);
            Normal = NetworkHelper.ReadVector3(packetReader);
            Overlap = NetworkHelper.ReadRectangle(packetReader);

            bool hasDmgInfo = packetReader.ReadBoolean();
            if( hasDmgInfo )
            {
                // Created with a null owner, which takes a fresh local AttackID because AttackID
                // is not in the packet. ReadPacket then fills in Owner and the remaining fields.
                DamageInfo = DamageInfo.Create(null);
                DamageInfo.ReadPacket(packetReader);
            }

            return true;
        }

        public virtual string GetResultName( int result )
        {
            // Values at or above UserDefinedStart are game-specific results. A subclass can
            // override this method to name them.
            if( result < (int)AttackResultType.Custom )
                return Enum.GetName(typeof(AttackResultType), (AttackResultType) result);
            else
                return "UNDEFINED";
        }

        // for debugging purposes...
        public override string ToString()
        {
            return string.Format( "Victim={0} Attacker={3} Result={1} Damage={2} Instantaneous={4} VictimHasJustDied={5} WasOnGround={6}", 
                            Victim?.Name ?? "NULL", GetResultName(Result), DamageInfo == null ? "NULL" : (DamageInfo.IsValid ? "OK" : "INVALID"), DamageInfo?.Owner?.Name ?? "NULL",
                            IsInstantaneous, 
                            VictimHasJustDied,
                            WasOnGround );
        }
        
    } // AttackResult
} // namespace
