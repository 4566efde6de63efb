/*
 * Handles UnpauseAnimationCutsceneAction, which has no fields of its own. Read and Write only
 * delegate to the CutsceneActionReadWriter base, and GetDependencies appends this reader-writer's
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
    public class UnpauseAnimationCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.UnpauseAnimationCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return -1203452969;
            }
        }

        /// <summary>
        /// Creating the instance here when obj is null makes base.Read populate an
        /// UnpauseAnimationCutsceneAction. The cast afterwards throws InvalidCastException for any
        /// other type.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.UnpauseAnimationCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.UnpauseAnimationCutsceneAction act = (CalteRia.Cutscenes.UnpauseAnimationCutsceneAction)obj;
        }

        /// <summary>
        /// Nothing follows the base data, so the bytes written are exactly the base layout.
        /// </summary>
        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.UnpauseAnimationCutsceneAction act = (CalteRia.Cutscenes.UnpauseAnimationCutsceneAction)obj;
        }

        /// <summary>
        /// The base list is returned with one extra entry at its end.
        /// </summary>
        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.UnpauseAnimationCutsceneAction act = (CalteRia.Cutscenes.UnpauseAnimationCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.UnpauseAnimationCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
