/*
 * Converts a SetAnimColorCutsceneAction to and from a binary stream, storing TargetColor as four
 * bytes after the base action fields.
 */
using System;
using System.IO;
using CalteRia;
using CalteRia.Cutscenes;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using CalteRia.Data;

namespace ParisSerializer
{
    public class SetAnimColorCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.SetAnimColorCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return 949513486;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new SetAnimColorCutsceneAction();

            // Base fields come first, so TargetColor starts right after whatever the base Write
            // emitted.
            base.Read(reader, ref obj);

            SetAnimColorCutsceneAction d = (SetAnimColorCutsceneAction)obj;

            // READ

            byte r = reader.ReadByte();
            byte g = reader.ReadByte();
            byte b = reader.ReadByte();
            byte a = reader.ReadByte();
            // The four bytes just read are the R, G, B, A channels in that order, rebuilt into an
            // XNA Color; semi-transparent red, for example, is stored as 255, 0, 0, 128.
            d.TargetColor = new Color(r, g, b, a);
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            // Write emits R, G, B, A as single bytes, the same order Read consumes them, adding 4
            // bytes after the base fields.
            SetAnimColorCutsceneAction d = (SetAnimColorCutsceneAction)obj;

            // WRITE

            writer.Write(d.TargetColor.R);
            writer.Write(d.TargetColor.G);
            writer.Write(d.TargetColor.B);
            writer.Write(d.TargetColor.A);
            // ENDWRITE

        }

        public override List<string> GetDependencies(object obj)
        {
            SetAnimColorCutsceneAction d = (SetAnimColorCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(SetAnimColorCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
