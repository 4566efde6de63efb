/*
 * Adds five player-only values, three bools and two floats, after the melee and base attack layout
 * handled by MeleeAttackStatsReadWriter. Read creates a PlayerAttackStats before calling the base,
 * so the whole chain fills the same object.
 */
using CalteRia;
using Paris.Game;
using Paris.Game.System;
using System.IO;

namespace ParisSerializer
{
    public class PlayerAttackStatsReadWriter : MeleeAttackStatsReadWriter
    {

        public override string LinkedClass()
        {
            return "Paris.Game.System.PlayerAttackStats";
        }

        public override int VERSION
        {
            get { return 459554638; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new PlayerAttackStats(); }
            base.Read(reader, ref obj);
            var newObj = (PlayerAttackStats)obj;
            // The order here mirrors Write: IsCancelable, IsJumpCancellable, IsUsingNinjaPower,
            // then the two vacuum floats.
            newObj.IsCancelable = reader.ReadBoolean();
            newObj.IsJumpCancellable = reader.ReadBoolean();
            newObj.IsUsingNinjaPower = reader.ReadBoolean();
            newObj.VacuumForce = reader.ReadSingle();
            newObj.VacuumRadius = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            var newObj = (PlayerAttackStats)obj;
            writer.Write(newObj.IsCancelable);
            writer.Write(newObj.IsJumpCancellable);
            writer.Write(newObj.IsUsingNinjaPower);
            writer.Write(newObj.VacuumForce);
            writer.Write(newObj.VacuumRadius);
        }

        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            var newObj = (PlayerAttackStats)obj;
            // Adds this type's name to the melee and attack-stats entries that the base has
            // already collected.
            var objkeys = base.GetDependencies(obj);
            objkeys.Add(typeof(PlayerAttackStatsReadWriter).AssemblyQualifiedName);
            return objkeys;
        }
    }
}
