/*
 * Handles WaitAnimationFinishCutsceneAction, which adds no fields. Read and Write pass everything
 * to the CutsceneActionReadWriter base, and GetDependencies appends this reader-writer's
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
    public class WaitAnimationFinishCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.WaitAnimationFinishCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return 1324906649;
            }
        }

        /// <summary>
        /// A null obj is replaced with a new WaitAnimationFinishCutsceneAction so base.Read fills
        /// the right type. The cast only confirms the type and throws for anything else.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.WaitAnimationFinishCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.WaitAnimationFinishCutsceneAction act = (CalteRia.Cutscenes.WaitAnimationFinishCutsceneAction)obj;
        }

        /// <summary>
        /// No bytes are added after the base data.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.WaitAnimationFinishCutsceneAction act = (CalteRia.Cutscenes.WaitAnimationFinishCutsceneAction)obj;
        }

        /// <summary>
        /// The returned list is the base list with this reader-writer's name added last.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.WaitAnimationFinishCutsceneAction act = (CalteRia.Cutscenes.WaitAnimationFinishCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.WaitAnimationFinishCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
