/*
 * Converts a ShakeCutsceneAction to and from a binary stream, placing its own fields after the
 * data the CutsceneActionReadWriter base handles. Read fills either the object it is given or a
 * new one, and Write emits the same fields in the same order. GetDependencies returns the base
 * list with this reader-writer's assembly-qualified name appended.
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
    public class ShakeCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.ShakeCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return 2139286361;
            }
        }

        /// <summary>
        /// When obj is null, a new action is created first so that base.Read fills the inherited
        /// fields on it. A non-null obj of another type fails at the cast that follows.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.ShakeCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.ShakeCutsceneAction act = (CalteRia.Cutscenes.ShakeCutsceneAction)obj;
            act.Duration = reader.ReadSingle();
            // Each Vector2 is stored as two 4-byte floats, X then Y. After the base data the
            // payload is therefore 4 + 8 + 8 + 4 = 24 bytes.
            float MaxShakeX_ = reader.ReadSingle();
            float MaxShakeY_ = reader.ReadSingle();
            act.MaxShake = new Microsoft.Xna.Framework.Vector2(MaxShakeX_, MaxShakeY_);
            float MinShakeX_ = reader.ReadSingle();
            float MinShakeY_ = reader.ReadSingle();
            act.MinShake = new Microsoft.Xna.Framework.Vector2(MinShakeX_, MinShakeY_);
            act.ShakeTime = reader.ReadSingle();
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            // Base fields are written first. The order of the fields below must match Read
            // exactly, or every later value is read from the wrong offset.
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.ShakeCutsceneAction act = (CalteRia.Cutscenes.ShakeCutsceneAction)obj;
            writer.Write(act.Duration);
            writer.Write(act.MaxShake.X);
            writer.Write(act.MaxShake.Y);
            writer.Write(act.MinShake.X);
            writer.Write(act.MinShake.Y);
            writer.Write(act.ShakeTime);
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.ShakeCutsceneAction act = (CalteRia.Cutscenes.ShakeCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.ShakeCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
