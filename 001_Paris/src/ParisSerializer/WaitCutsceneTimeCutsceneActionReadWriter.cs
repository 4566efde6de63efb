/*
 * Serialises a WaitCutsceneTimeCutsceneAction as the base action data plus a single CutsceneTime
 * float. Read and Write share that order, and GetDependencies appends this reader-writer's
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
    public class WaitCutsceneTimeCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.WaitCutsceneTimeCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return -1481517821;
            }
        }

        /// <summary>
        /// When obj is null, a new action is created first so base.Read fills the inherited fields
        /// on it.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.WaitCutsceneTimeCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.WaitCutsceneTimeCutsceneAction act = (CalteRia.Cutscenes.WaitCutsceneTimeCutsceneAction)obj;
            // One 4-byte float follows the base data. Any value is taken as read, with no range
            // check.
            act.CutsceneTime = reader.ReadSingle();
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.WaitCutsceneTimeCutsceneAction act = (CalteRia.Cutscenes.WaitCutsceneTimeCutsceneAction)obj;
            // This is written after the base fields so it lines up with the single read in Read.
            writer.Write(act.CutsceneTime);
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.WaitCutsceneTimeCutsceneAction act = (CalteRia.Cutscenes.WaitCutsceneTimeCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.WaitCutsceneTimeCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
