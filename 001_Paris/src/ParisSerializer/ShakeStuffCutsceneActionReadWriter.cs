/*
 * Serialises a ShakeStuffCutsceneAction after the base action fields: duration, two Vector3 shake
 * ranges, the SecondCast Guid as text, then the shake time. Read and Write walk these fields in
 * the same order. GetDependencies extends the base list with this reader-writer's
 * assembly-qualified name.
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
    public class ShakeStuffCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.ShakeStuffCutsceneAction";
        }

        public override int VERSION
        {
            get
            {
                return -1415766484;
            }
        }

        /// <summary>
        /// A null obj is replaced with a new action before base.Read, so the inherited fields land
        /// on that instance.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.ShakeStuffCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.ShakeStuffCutsceneAction act = (CalteRia.Cutscenes.ShakeStuffCutsceneAction)obj;
            act.Duration = reader.ReadSingle();
            // Each Vector3 takes three floats, X, Y and Z, which is 12 bytes per vector.
            float MaxShakeX_ = reader.ReadSingle();
            float MaxShakeY_ = reader.ReadSingle();
            float MaxShakeZ_ = reader.ReadSingle();
            act.MaxShake = new Microsoft.Xna.Framework.Vector3(MaxShakeX_, MaxShakeY_, MaxShakeZ_);
            float MinShakeX_ = reader.ReadSingle();
            float MinShakeY_ = reader.ReadSingle();
            float MinShakeZ_ = reader.ReadSingle();
            act.MinShake = new Microsoft.Xna.Framework.Vector3(MinShakeX_, MinShakeY_, MinShakeZ_);
            // The Guid is stored as a length-prefixed string. Guid's string constructor throws
            // FormatException on an empty or malformed value, so the stream must hold parseable
            // text at this point.
            act.SecondCast = new System.Guid(reader.ReadString());
            act.ShakeTime = reader.ReadSingle();
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.ShakeStuffCutsceneAction act = (CalteRia.Cutscenes.ShakeStuffCutsceneAction)obj;
            writer.Write(act.Duration);
            writer.Write(act.MaxShake.X);
            writer.Write(act.MaxShake.Y);
            writer.Write(act.MaxShake.Z);
            writer.Write(act.MinShake.X);
            writer.Write(act.MinShake.Y);
            writer.Write(act.MinShake.Z);
            // Guid.ToString() produces the 36-character hyphenated form. BinaryWriter stores it as
            // one length byte plus 36 characters, 37 bytes in total.
            writer.Write(act.SecondCast.ToString());
            writer.Write(act.ShakeTime);
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.ShakeStuffCutsceneAction act = (CalteRia.Cutscenes.ShakeStuffCutsceneAction)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.ShakeStuffCutsceneActionReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
