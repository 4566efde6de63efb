/*
 * Stores a StopMultipleSFXCutsceneAction as base action data, an Immediate flag, and then a
 * count-prefixed list of SoundIDs. Each sound passes through BinaryContentManager.Singleton. Read
 * and Write follow the same order, and GetDependencies adds this reader-writer's
 * assembly-qualified name to the base list.
 */
using System;

using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Cutscenes;
using CalteRia.Game;
using CalteRia.Graphics;

namespace ParisSerializer
{
    public class StopMultipleSFXCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.StopMultipleSFXCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return 1427711249;
            }
        }

        /// <summary>
        /// A null obj becomes a new action before base.Read, so the inherited fields are filled on
        /// it.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.StopMultipleSFXCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.StopMultipleSFXCutsceneAction act = (CalteRia.Cutscenes.StopMultipleSFXCutsceneAction)obj;
            act.Immediate = reader.ReadBoolean();
            // Elements are appended to act.SoundIDs, which Read does not clear, so an object
            // passed in keeps any entries it already had. A count of 0 or below leaves the loop
            // unentered and adds nothing.
            int SoundIDs_Length_1_ = reader.ReadInt32();
            for (int Count_1_ = 0; Count_1_ < SoundIDs_Length_1_; Count_1_++)
            {
                CalteRia.Audio.SoundID elem_SndData = (CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader));
                act.SoundIDs.Add(elem_SndData);
            }
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.StopMultipleSFXCutsceneAction act = (CalteRia.Cutscenes.StopMultipleSFXCutsceneAction)obj;
            writer.Write(act.Immediate);
            // The count goes before the items. For example, three sounds give the Int32 3 (4
            // bytes) followed by three manager Save calls, in list order.
            writer.Write(act.SoundIDs.Count);
            for (int Count_1_ = 0; Count_1_ < act.SoundIDs.Count; Count_1_++)
            {
                CalteRia.BinaryContentManager.Singleton.Save(writer, act.SoundIDs[Count_1_], null);
            }
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.StopMultipleSFXCutsceneAction act = (CalteRia.Cutscenes.StopMultipleSFXCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.StopMultipleSFXCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
