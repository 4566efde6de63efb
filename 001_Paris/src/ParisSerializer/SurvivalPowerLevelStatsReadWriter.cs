/*
 * Serializes a SurvivalPowerLevelStats as two Int32 values, an unlock type enum stored as Int32,
 * and a localisation ID stored as its string, all following the BinaryReadWriter base data. Read
 * and Write share one field order, and GetDependencies adds the enum type alongside this
 * read-writer.
 */
using CalteRia;
using System;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class SurvivalPowerLevelStatsReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.System.Progression.SurvivalPowerLevelStats";
        }

        public override int VERSION
        {
            get { return -1659430367; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.System.Progression.SurvivalPowerLevelStats();
            base.Read(reader, ref obj);

            Paris.Game.System.Progression.SurvivalPowerLevelStats instancedObj = (Paris.Game.System.Progression.SurvivalPowerLevelStats)obj;
            instancedObj.Amount = reader.ReadInt32();
            instancedObj.CrystalRequirement = reader.ReadInt32();
            // The enum comes from a raw Int32 cast, so an undefined number is kept rather than
            // rejected.
            instancedObj.Type = (Paris.Game.System.Progression.SurvivalPowerLevelUnlockType)reader.ReadInt32();
            // Only the ID string is stored, and the LocID is rebuilt from it through its
            // constructor.
            instancedObj.Unlocks = new CalteRia.System.Localisation.LocID(reader.ReadString());


        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.System.Progression.SurvivalPowerLevelStats instancedObj = (Paris.Game.System.Progression.SurvivalPowerLevelStats)obj;
            writer.Write((System.Int32)instancedObj.Amount);
            writer.Write((System.Int32)instancedObj.CrystalRequirement);
            writer.Write((System.Int32)instancedObj.Type);
            // The LocID is converted to CollectionID to reach its ID string, which Read later
            // passes to the LocID constructor.
            writer.Write((System.String)((CalteRia.System.CollectionID)instancedObj.Unlocks).ID);

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.System.Progression.SurvivalPowerLevelStats instancedObj = (Paris.Game.System.Progression.SurvivalPowerLevelStats)obj;
            List<string> paths = base.GetDependencies(obj);
            paths.Add(typeof(SurvivalPowerLevelStatsReadWriter).AssemblyQualifiedName);
            paths.Add(typeof(Paris.Game.System.Progression.SurvivalPowerLevelUnlockType).AssemblyQualifiedName);
            return paths;
        }
    }
}
