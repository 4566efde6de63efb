/*
 * Converts a StopSFXCutsceneAction: base action data, an Immediate boolean, then one SoundID that
 * BinaryContentManager.Singleton reads and saves. GetDependencies extends the base list with this
 * reader-writer's assembly-qualified name.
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
    public class StopSFXCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.StopSFXCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return -1772627961;
            }
        }

        /// <summary>
        /// A null obj is replaced by a new action so that base.Read fills the inherited fields on
        /// it.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.StopSFXCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.StopSFXCutsceneAction act = (CalteRia.Cutscenes.StopSFXCutsceneAction)obj;
            // The 1-byte boolean precedes the sound, matching Write. Swapping the two would make
            // the manager start reading at the flag's byte.
            act.Immediate = reader.ReadBoolean();
            // The manager's result is cast to SoundID and throws InvalidCastException if another
            // type is returned.
            act.SndID = (CalteRia.Audio.SoundID)(CalteRia.BinaryContentManager.Singleton.Read(reader));
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.StopSFXCutsceneAction act = (CalteRia.Cutscenes.StopSFXCutsceneAction)obj;
            writer.Write(act.Immediate);
            CalteRia.BinaryContentManager.Singleton.Save(writer, act.SndID, null);
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.StopSFXCutsceneAction act = (CalteRia.Cutscenes.StopSFXCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.StopSFXCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
