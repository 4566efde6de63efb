/*
 * Serializes a SurvivalWaveList as an Int32 count followed by each SurvivalWaveInfo, with each
 * item read or saved through BinaryContentManager.Singleton after the base BinaryReadWriter data.
 * Read appends to the Items list already on the object, so the list keeps its stream order.
 */
using CalteRia;
using System;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class SurvivalWaveListReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.System.SurvivalWaveList";
        }

        public override int VERSION
        {
            get { return 532209237; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.System.SurvivalWaveList();
            base.Read(reader, ref obj);

            Paris.Game.System.SurvivalWaveList instancedObj = (Paris.Game.System.SurvivalWaveList)obj;
            // A count of zero reads no items. Otherwise the loop makes one content-manager read
            // per item and casts each result to SurvivalWaveInfo.
            int cap_Items = reader.ReadInt32();
            for (int i_Items = 0; i_Items < cap_Items; i_Items++)
            {
                Paris.Game.System.SurvivalWaveInfo itemObj = (Paris.Game.System.SurvivalWaveInfo)BinaryContentManager.Singleton.Read(reader);
                instancedObj.Items.Add(itemObj);
            }

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.System.SurvivalWaveList instancedObj = (Paris.Game.System.SurvivalWaveList)obj;
            // The count written here is the number of passes Read's loop makes.
            writer.Write(instancedObj.Items.Count);
            for (int i = 0; i < instancedObj.Items.Count; i++)
                BinaryContentManager.Singleton.Save(writer, instancedObj.Items[i]);

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.System.SurvivalWaveList instancedObj = (Paris.Game.System.SurvivalWaveList)obj;
            List<string> paths = base.GetDependencies(obj);
            paths.Add(typeof(SurvivalWaveListReadWriter).AssemblyQualifiedName);
            return paths;
        }
    }
}
