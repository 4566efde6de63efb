/*
 * Serializes a SurvivalPowerLevelList as an Int32 count followed by each SurvivalPowerLevelStats
 * item, read and saved through BinaryContentManager.Singleton after the base BinaryReadWriter
 * data. The content manager decides each item's layout, so this class only fixes the count and the
 * item order.
 */
using CalteRia;
using System;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class SurvivalPowerLevelListReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.System.Progression.SurvivalPowerLevelList";
        }

        public override int VERSION
        {
            get { return 532209237; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.System.Progression.SurvivalPowerLevelList();
            base.Read(reader, ref obj);

            Paris.Game.System.Progression.SurvivalPowerLevelList instancedObj = (Paris.Game.System.Progression.SurvivalPowerLevelList)obj;
            // Items are appended in stream order to the list already on the object, and a zero
            // count adds nothing. Any item the manager returns that is not a
            // SurvivalPowerLevelStats makes the cast throw.
            int cap_Items = reader.ReadInt32();
            for (int i_Items = 0; i_Items < cap_Items; i_Items++)
            {
                Paris.Game.System.Progression.SurvivalPowerLevelStats itemObj = (Paris.Game.System.Progression.SurvivalPowerLevelStats)BinaryContentManager.Singleton.Read(reader);
                instancedObj.Items.Add(itemObj);
            }

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.System.Progression.SurvivalPowerLevelList instancedObj = (Paris.Game.System.Progression.SurvivalPowerLevelList)obj;
            // The count precedes the items so that Read knows when to stop.
            writer.Write(instancedObj.Items.Count);
            for (int i = 0; i < instancedObj.Items.Count; i++)
                BinaryContentManager.Singleton.Save(writer, instancedObj.Items[i]);

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.System.Progression.SurvivalPowerLevelList instancedObj = (Paris.Game.System.Progression.SurvivalPowerLevelList)obj;
            List<string> paths = base.GetDependencies(obj);
            paths.Add(typeof(SurvivalPowerLevelListReadWriter).AssemblyQualifiedName);
            return paths;
        }
    }
}
