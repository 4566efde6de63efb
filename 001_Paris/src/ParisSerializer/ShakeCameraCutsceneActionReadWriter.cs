/*
 * Converts a ShakeCameraCutsceneAction to and from a binary stream. It writes the base action
 * fields, then Duration as a float, then Shake as two floats.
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
    public class ShakeCameraCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.ShakeCameraCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return 2099567978;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new ShakeCameraCutsceneAction();

            // Base fields come first so that Duration starts where Write put it.
            base.Read(reader, ref obj);

            ShakeCameraCutsceneAction d = (ShakeCameraCutsceneAction)obj;

            // READ

            d.Duration = reader.ReadSingle();
            // Shake is read as X then Y, 4 bytes each, and rebuilt as a Vector2; a shake of (2, 1)
            // is stored as the float 2 followed by the float 1.
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            d.Shake = new Vector2(x, y);
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            ShakeCameraCutsceneAction d = (ShakeCameraCutsceneAction)obj;

            // WRITE

            writer.Write(d.Duration);
            // Duration plus the two Shake components make 12 bytes after the base fields, in the
            // order Read expects.
            writer.Write(d.Shake.X);
            writer.Write(d.Shake.Y);
            // ENDWRITE

        }

        public override List<string> GetDependencies(object obj)
        {
            ShakeCameraCutsceneAction d = (ShakeCameraCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ShakeCameraCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
