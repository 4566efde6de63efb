/*
 * Serializes a StageList as an Int32 item count followed by each StageData written through
 * BinaryContentManager.Singleton, after the base BinaryReadWriter data. Read appends the items to
 * the Items list already on the object in stream order, so item order survives a round trip.
 */
using CalteRia;
using System;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class StageListReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.System.StageList";
        }

        public override int VERSION
        {
            get { return 532209237; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.System.StageList();
            base.Read(reader, ref obj);

            Paris.Game.System.StageList instancedObj = (Paris.Game.System.StageList)obj;
            // A count of zero leaves Items untouched, and items read here are added after any
            // already present.
            int cap_Items = reader.ReadInt32();
            for (int i_Items = 0; i_Items < cap_Items; i_Items++)
            {
                Paris.Game.System.StageData itemObj = (Paris.Game.System.StageData)BinaryContentManager.Singleton.Read(reader);
                instancedObj.Items.Add(itemObj);
            }

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.System.StageList instancedObj = (Paris.Game.System.StageList)obj;
            writer.Write(instancedObj.Items.Count);
            for (int i = 0; i < instancedObj.Items.Count; i++)
                BinaryContentManager.Singleton.Save(writer, instancedObj.Items[i]);

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.System.StageList instancedObj = (Paris.Game.System.StageList)obj;
            List<string> paths = base.GetDependencies(obj);
            paths.Add(typeof(StageListReadWriter).AssemblyQualifiedName);
            return paths;
        }
    }
}
