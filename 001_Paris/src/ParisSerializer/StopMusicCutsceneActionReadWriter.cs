/*
 * Serialises a StopMusicCutsceneAction as the base action data plus a single Duration float. Read
 * and Write use the same order, and GetDependencies adds this reader-writer's assembly-qualified
 * name.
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
    public class StopMusicCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.StopMusicCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return -1631777751;
            }
        }

        /// <summary>
        /// A null obj becomes a new action before base.Read, so the inherited fields are filled on
        /// that instance.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.StopMusicCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.StopMusicCutsceneAction act = (CalteRia.Cutscenes.StopMusicCutsceneAction)obj;
            // Exactly 4 bytes follow the base data: the float Duration.
            act.Duration = reader.ReadSingle();
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.StopMusicCutsceneAction act = (CalteRia.Cutscenes.StopMusicCutsceneAction)obj;
            writer.Write(act.Duration);
        }

        /// <summary>
        /// The base list is extended and returned, so this reader-writer's name comes after the
        /// base entries.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.StopMusicCutsceneAction act = (CalteRia.Cutscenes.StopMusicCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.StopMusicCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
