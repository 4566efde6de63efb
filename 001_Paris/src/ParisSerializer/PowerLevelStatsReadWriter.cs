/*
 * Serializes a PowerLevelStats as a fixed sequence that follows whatever the BinaryReadWriter base
 * handles: three plain Int32 values, two enums stored as Int32, and two length-prefixed strings.
 * Read and Write list the fields in the same order, and the format depends on that order because
 * nothing in the stream names a field. GetDependencies reports this read-writer and both enum
 * types it stores.
 */
using CalteRia;
using System;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class PowerLevelStatsReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.System.Progression.PowerLevelStats";
        }

        public override int VERSION
        {
            get { return -1803944762; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.System.Progression.PowerLevelStats();
            base.Read(reader, ref obj);

            Paris.Game.System.Progression.PowerLevelStats instancedObj = (Paris.Game.System.Progression.PowerLevelStats)obj;
            instancedObj.Amount = reader.ReadInt32();
            // The enum is rebuilt by casting the raw Int32, so a number with no matching named
            // member is kept as is rather than rejected.
            instancedObj.BonusType = (Paris.Game.System.Progression.BonusPowerLevelUnlockType)reader.ReadInt32();
            instancedObj.CharacterUnlock = (string)(reader.ReadString());
            instancedObj.PowerLevel = reader.ReadInt32();
            instancedObj.ScoreCost = reader.ReadInt32();
            instancedObj.Type = (Paris.Game.System.Progression.PowerLevelUnlockType)reader.ReadInt32();
            // Only the string ID is stored, and the LocID is rebuilt from it through its
            // constructor.
            instancedObj.Unlocks = new CalteRia.System.Localisation.LocID(reader.ReadString());


        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.System.Progression.PowerLevelStats instancedObj = (Paris.Game.System.Progression.PowerLevelStats)obj;
            writer.Write((System.Int32)instancedObj.Amount);
            writer.Write((System.Int32)instancedObj.BonusType);
            // A null CharacterUnlock is written as an empty string, so it reads back as "" rather
            // than null.
            writer.Write((System.String)(instancedObj.CharacterUnlock == null ? "" : instancedObj.CharacterUnlock));
            writer.Write((System.Int32)instancedObj.PowerLevel);
            writer.Write((System.Int32)instancedObj.ScoreCost);
            writer.Write((System.Int32)instancedObj.Type);
            writer.Write((System.String)((CalteRia.System.CollectionID)instancedObj.Unlocks).ID);

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.System.Progression.PowerLevelStats instancedObj = (Paris.Game.System.Progression.PowerLevelStats)obj;
            List<string> paths = base.GetDependencies(obj);
            paths.Add(typeof(PowerLevelStatsReadWriter).AssemblyQualifiedName);
            paths.Add(typeof(Paris.Game.System.Progression.BonusPowerLevelUnlockType).AssemblyQualifiedName);
            paths.Add(typeof(Paris.Game.System.Progression.PowerLevelUnlockType).AssemblyQualifiedName);
            return paths;
        }
    }
}
