/*
 * Serializes the base attack description field by field in a fixed order: strings, enums as 32-bit
 * ints, floats and booleans, vectors and depth ranges as two floats each, and Impulse values
 * delegated to BinaryContentManager.Singleton. The stream carries no field names, so Read and
 * Write must list the fields in exactly the same sequence. Inserting, removing or reordering a
 * field on only one side shifts every later value. The melee, enemy and player attack read-writers
 * derive from this class and append their own fields after these.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using Paris.Game;
using Paris.Game.Damage;
using Paris.Game.System;
using System.IO;

namespace ParisSerializer
{
    public class AttackStatsReadWriter : BinaryReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.System.AttackStats";
        }

        public override int VERSION
        {
            get { return 1548229252; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // The AttackStats is created only when this read-writer is called directly. When a
            // derived read-writer calls in through base.Read, obj already holds the derived
            // instance (for example EnemyAttackStats), so that object is kept and filled.
            if (obj == null) { obj = new AttackStats(); }
            base.Read(reader, ref obj);
            var newObj = (AttackStats)obj;
            // Strings come back as Write stored them, so an Anim that was null when saved reads
            // back as an empty string, not null.
            newObj.Anim = reader.ReadString();
            newObj.AnimLoop = reader.ReadString();
            newObj.AnimRecovery = reader.ReadString();
            // Enum values are stored as their underlying int, so renumbering the
            // AttackerEffectType members changes how saved data is read.
            newObj.AttackerEffect = (AttackerEffectType)reader.ReadInt32();
            newObj.AttackerHorizontalSpeedFactorOnHit = reader.ReadSingle();
            newObj.AttackerVerticalImpulseOnHit = reader.ReadSingle();
            // Right after this duration comes CameraShakeIntensity as two floats, X then Y, the
            // same order Write uses.
            newObj.CameraShakeDuration = reader.ReadSingle();
            { float x = reader.ReadSingle(); float y = reader.ReadSingle(); newObj.CameraShakeIntensity = new Microsoft.Xna.Framework.Vector2(x, y); }
            newObj.CanBeBlocked = reader.ReadBoolean();
            newObj.Damage = reader.ReadSingle();
            newObj.DamageMutationFallback = reader.ReadSingle();
            newObj.DamagePlayer = reader.ReadSingle();
            newObj.DamageProperties = (CalteRia.Damage.DamageFlag)reader.ReadInt32();
            // Depth follows as two floats that Write emits as Min then Max, and they are passed in
            // that order to the Range constructor.
            newObj.DamageType = (DamageType)reader.ReadInt32();
            { float x = reader.ReadSingle(); float y = reader.ReadSingle(); newObj.Depth = new CalteRia.Types.Range(x, y); }
            newObj.FreezeDuration = reader.ReadSingle();
            newObj.HitDirectionType = (HitDirectionReaction)reader.ReadInt32();
            newObj.HurtDuration = reader.ReadSingle();
            newObj.IsHeavyHit = reader.ReadBoolean();
            newObj.IsKnockdown = reader.ReadBoolean();
            newObj.IsKnockdownThrown = reader.ReadBoolean();
            newObj.IsLauncher = reader.ReadBoolean();
            newObj.IsShieldBreaker = reader.ReadBoolean();
            newObj.KnockdownGroundBounceFactor = reader.ReadSingle();
            // Impulse values are not inlined: the content manager reads each one with the
            // read-writer it resolves, so their byte length depends on that encoding.
            newObj.KnockdownGroundHorizontalBounceOverride = (CalteRia.Game.Data.Impulse)(object)BinaryContentManager.Singleton.Read(reader);
            newObj.KnockdownGroundVerticalBounceOverride = (CalteRia.Game.Data.Impulse)(object)BinaryContentManager.Singleton.Read(reader);
            newObj.KnockdownHorizontalImpulse = (CalteRia.Game.Data.Impulse)(object)BinaryContentManager.Singleton.Read(reader);
            newObj.KnockdownVerticalImpulse = (CalteRia.Game.Data.Impulse)(object)BinaryContentManager.Singleton.Read(reader);
            newObj.KnockdownVerticalRepositionHeight = reader.ReadSingle();
            newObj.MultiHitBossOnly = reader.ReadBoolean();
            newObj.MultiHitCount = reader.ReadInt32();
            newObj.MultiHitDelay = reader.ReadSingle();
            newObj.MultiHitInfinite = reader.ReadBoolean();
            newObj.Name = reader.ReadString();
            newObj.NextMovingAttackName = reader.ReadString();
            newObj.NextStationaryAttackName = reader.ReadString();
            newObj.PushbackImpulse = (CalteRia.Game.Data.Impulse)(object)BinaryContentManager.Singleton.Read(reader);
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            var newObj = (AttackStats)obj;
            // Null strings are written as empty strings because BinaryWriter.Write(string) throws
            // ArgumentNullException on null.
            writer.Write(newObj.Anim == null ? "" : newObj.Anim);
            writer.Write(newObj.AnimLoop == null ? "" : newObj.AnimLoop);
            writer.Write(newObj.AnimRecovery == null ? "" : newObj.AnimRecovery);
            writer.Write((int)newObj.AttackerEffect);
            writer.Write(newObj.AttackerHorizontalSpeedFactorOnHit);
            writer.Write(newObj.AttackerVerticalImpulseOnHit);
            writer.Write(newObj.CameraShakeDuration);
            // X is written before Y, and Read rebuilds the Vector2 from the same two floats.
            writer.Write(newObj.CameraShakeIntensity.X);
            writer.Write(newObj.CameraShakeIntensity.Y);
            writer.Write(newObj.CanBeBlocked);
            writer.Write(newObj.Damage);
            writer.Write(newObj.DamageMutationFallback);
            writer.Write(newObj.DamagePlayer);
            writer.Write((int)newObj.DamageProperties);
            writer.Write((int)newObj.DamageType);
            writer.Write(newObj.Depth.Min);
            writer.Write(newObj.Depth.Max);
            writer.Write(newObj.FreezeDuration);
            writer.Write((int)newObj.HitDirectionType);
            writer.Write(newObj.HurtDuration);
            writer.Write(newObj.IsHeavyHit);
            writer.Write(newObj.IsKnockdown);
            writer.Write(newObj.IsKnockdownThrown);
            writer.Write(newObj.IsLauncher);
            writer.Write(newObj.IsShieldBreaker);
            writer.Write(newObj.KnockdownGroundBounceFactor);
            // These four Impulse saves must match the four Read calls one for one and in the same
            // order.
            BinaryContentManager.Singleton.Save(writer, (object)newObj.KnockdownGroundHorizontalBounceOverride, null);
            BinaryContentManager.Singleton.Save(writer, (object)newObj.KnockdownGroundVerticalBounceOverride, null);
            BinaryContentManager.Singleton.Save(writer, (object)newObj.KnockdownHorizontalImpulse, null);
            BinaryContentManager.Singleton.Save(writer, (object)newObj.KnockdownVerticalImpulse, null);
            writer.Write(newObj.KnockdownVerticalRepositionHeight);
            writer.Write(newObj.MultiHitBossOnly);
            writer.Write(newObj.MultiHitCount);
            writer.Write(newObj.MultiHitDelay);
            writer.Write(newObj.MultiHitInfinite);
            writer.Write(newObj.Name == null ? "" : newObj.Name);
            writer.Write(newObj.NextMovingAttackName == null ? "" : newObj.NextMovingAttackName);
            writer.Write(newObj.NextStationaryAttackName == null ? "" : newObj.NextStationaryAttackName);
            // PushbackImpulse is the last value, after the three name strings, exactly as Read
            // expects it.
            BinaryContentManager.Singleton.Save(writer, (object)newObj.PushbackImpulse, null);
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (AttackStats)obj;
            var objkeys = base.GetDependencies(obj);
            objkeys.Add(typeof(AttackStatsReadWriter).AssemblyQualifiedName);
            // The list starts from the base entries, then adds this read-writer's own type name
            // and the four enum types whose int values it writes. Derived read-writers call this
            // method and add their own names after these.
            objkeys.Add(typeof(AttackerEffectType).AssemblyQualifiedName);
            objkeys.Add(typeof(CalteRia.Damage.DamageFlag).AssemblyQualifiedName);
            objkeys.Add(typeof(DamageType).AssemblyQualifiedName);
            objkeys.Add(typeof(HitDirectionReaction).AssemblyQualifiedName);
            return objkeys;
        }
    }
}
