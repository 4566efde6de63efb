/*
 * Extends the melee attack layout with four enemy-only values, appended after everything
 * MeleeAttackStatsReadWriter, and through it AttackStatsReadWriter, reads or writes. Read creates
 * an EnemyAttackStats first, so the whole base chain fills that object.
 */
using CalteRia;
using Paris.Game.System;
using System.IO;

namespace ParisSerializer
{
    public class EnemyAttackStatsReadWriter : MeleeAttackStatsReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.System.EnemyAttackStats";
        }

        public override int VERSION
        {
            get { return -1306938855; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new EnemyAttackStats(); }
            base.Read(reader, ref obj);
            var newObj = (EnemyAttackStats)obj;
            // These four values are read in Write's order: a bool, a float, then two bools.
            newObj.CanInitiateGrab = reader.ReadBoolean();
            newObj.DizzyDuration = reader.ReadSingle();
            newObj.ShouldChangeTargetOnStart = reader.ReadBoolean();
            newObj.ShouldFaceTarget = reader.ReadBoolean();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            var newObj = (EnemyAttackStats)obj;
            writer.Write(newObj.CanInitiateGrab);
            writer.Write(newObj.DizzyDuration);
            writer.Write(newObj.ShouldChangeTargetOnStart);
            writer.Write(newObj.ShouldFaceTarget);
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (EnemyAttackStats)obj;
            // The resulting list holds the attack-stats read-writer, its four enum types and the
            // melee read-writer, then this type's name.
            var objkeys = base.GetDependencies(obj);
            objkeys.Add(typeof(EnemyAttackStatsReadWriter).AssemblyQualifiedName);
            return objkeys;
        }
    }
}
