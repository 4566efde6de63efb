/*
 * Converts a ScrollTextureCutsceneAction to and from a binary stream. It writes the base action
 * fields, then Duration as a float, then ScrollSpeed as three floats.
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
    public class ScrollTextureCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.ScrollTextureCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return -661690172;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new ScrollTextureCutsceneAction();

            // Base fields come first so that Duration is read at the same offset Write put it.
            base.Read(reader, ref obj);

            ScrollTextureCutsceneAction d = (ScrollTextureCutsceneAction)obj;

            // READ

            d.Duration = reader.ReadSingle();
            // ScrollSpeed is read as X, Y, Z single-precision floats, 4 bytes each, and rebuilt
            // into a Vector3; this order must match Write's X, Y, Z.
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            d.ScrollSpeed = new Vector3(x, y, z);
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            ScrollTextureCutsceneAction d = (ScrollTextureCutsceneAction)obj;

            // WRITE

            writer.Write(d.Duration);
            // Together with Duration this appends 16 bytes after the base fields; for a speed of
            // (0.5, 0, 0), the bytes after Duration are the float 0.5 followed by two zero floats.
            writer.Write(d.ScrollSpeed.X);
            writer.Write(d.ScrollSpeed.Y);
            writer.Write(d.ScrollSpeed.Z);
            // ENDWRITE

        }

        public override List<string> GetDependencies(object obj)
        {
            ScrollTextureCutsceneAction d = (ScrollTextureCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ScrollTextureCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
