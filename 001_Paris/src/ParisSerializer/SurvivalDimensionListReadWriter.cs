/*
 * Serializes a SurvivalDimensionList as an Int32 count followed by that many SurvivalDimensionInfo
 * items, each handed to BinaryContentManager.Singleton for reading or saving, after the base
 * BinaryReadWriter data. Read adds the items to the existing Items list in the order they were
 * written.
 */
using CalteRia;
using System;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class SurvivalDimensionListReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.System.SurvivalDimensionList";
        }

        public override int VERSION
        {
            get { return 532209237; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.System.SurvivalDimensionList();
            base.Read(reader, ref obj);

            Paris.Game.System.SurvivalDimensionList instancedObj = (Paris.Game.System.SurvivalDimensionList)obj;
            // Each loop pass must leave the reader just past one item. A count of three, for
            // example, means three nested Read calls, each of which must return a
            // SurvivalDimensionInfo or the cast fails.
            int cap_Items = reader.ReadInt32();
            for (int i_Items = 0; i_Items < cap_Items; i_Items++)
            {
                Paris.Game.System.SurvivalDimensionInfo itemObj = (Paris.Game.System.SurvivalDimensionInfo)BinaryContentManager.Singleton.Read(reader);
                instancedObj.Items.Add(itemObj);
            }

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.System.SurvivalDimensionList instancedObj = (Paris.Game.System.SurvivalDimensionList)obj;
            // The count is taken from the live list, so it matches the number of Save calls that
            // follow.
            writer.Write(instancedObj.Items.Count);
            for (int i = 0; i < instancedObj.Items.Count; i++)
                BinaryContentManager.Singleton.Save(writer, instancedObj.Items[i]);

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.System.SurvivalDimensionList instancedObj = (Paris.Game.System.SurvivalDimensionList)obj;
            List<string> paths = base.GetDependencies(obj);
            paths.Add(typeof(SurvivalDimensionListReadWriter).AssemblyQualifiedName);
            return paths;
        }
    }
}
