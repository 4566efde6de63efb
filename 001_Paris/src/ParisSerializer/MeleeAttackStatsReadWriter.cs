/*
 * Serializes MeleeAttackStats as the full AttackStats layout followed by six melee fields. The
 * first of these, Displacement, is delegated to BinaryContentManager.Singleton. This class sits
 * between AttackStatsReadWriter and the enemy and player read-writers, which call its Read and
 * Write before adding their own fields.
 */
using CalteRia;
using Paris.Game.System;
using System.IO;

namespace ParisSerializer
{
    public class MeleeAttackStatsReadWriter : AttackStatsReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.System.MeleeAttackStats";
        }

        public override int VERSION
        {
            get { return -2078550486; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // When an enemy or player read-writer calls in, obj is already non-null, so no
            // MeleeAttackStats replaces their instance.
            if (obj == null) { obj = new MeleeAttackStats(); }
            base.Read(reader, ref obj);
            var newObj = (MeleeAttackStats)obj;
            // Displacement is read through the content manager, mirroring the Save call in Write.
            newObj.Displacement = (CalteRia.Game.Data.Impulse)(object)BinaryContentManager.Singleton.Read(reader);
            newObj.DisplacementStopOnImpact = reader.ReadBoolean();
            newObj.HomingLength = reader.ReadSingle();
            newObj.HomingRadius = reader.ReadSingle();
            newObj.KeepCurrentSpeedDuringAntic = reader.ReadBoolean();
            newObj.ProjectileAttackName = reader.ReadString();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            var newObj = (MeleeAttackStats)obj;
            BinaryContentManager.Singleton.Save(writer, (object)newObj.Displacement, null);
            writer.Write(newObj.DisplacementStopOnImpact);
            writer.Write(newObj.HomingLength);
            writer.Write(newObj.HomingRadius);
            writer.Write(newObj.KeepCurrentSpeedDuringAntic);
            // Like the other strings, ProjectileAttackName is written as empty when null, so it
            // reads back as an empty string.
            writer.Write(newObj.ProjectileAttackName == null ? "" : newObj.ProjectileAttackName);
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (MeleeAttackStats)obj;
            var objkeys = base.GetDependencies(obj);
            objkeys.Add(typeof(MeleeAttackStatsReadWriter).AssemblyQualifiedName);
            return objkeys;
        }
    }
}
