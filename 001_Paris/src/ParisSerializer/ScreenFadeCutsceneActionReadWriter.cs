/*
 * Converts a ScreenFadeCutsceneAction to and from a binary stream. After the base action fields it
 * stores Duration, FadeColor and FadeType, and Read must consume them in exactly the order Write
 * emits them.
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
    public class ScreenFadeCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.ScreenFadeCutsceneAction";
        }

        /* Version to signify if the object has been changed */
        public override int VERSION
        {
            get
            {
                return -1206759377;
            }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if(obj == null)
                obj = new ScreenFadeCutsceneAction();

            base.Read(reader, ref obj);

            ScreenFadeCutsceneAction d = (ScreenFadeCutsceneAction)obj;

            // READ

            d.Duration = reader.ReadSingle();
            // The colour is four single bytes in R, G, B, A order, rebuilt into an XNA Color;
            // opaque black is stored as 0, 0, 0, 255.
            byte r = reader.ReadByte();
            byte g = reader.ReadByte();
            byte b = reader.ReadByte();
            byte a = reader.ReadByte();
            d.FadeColor = new Color(r, g, b, a);
            // FadeType is stored as a 4-byte integer and cast back with no range check, so an
            // unlisted number still yields a FadeType value.
            d.FadeType = (FadeType)reader.ReadInt32();
            // ENDREAD

        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            // After the base fields the payload is 12 bytes: 4 for the float Duration, 4 colour
            // bytes and 4 for FadeType.
            ScreenFadeCutsceneAction d = (ScreenFadeCutsceneAction)obj;

            // WRITE

            writer.Write(d.Duration);
            writer.Write(d.FadeColor.R);
            writer.Write(d.FadeColor.G);
            writer.Write(d.FadeColor.B);
            writer.Write(d.FadeColor.A);
            writer.Write((int)(d.FadeType));
            // ENDWRITE

        }

        public override List<string> GetDependencies(object obj)
        {
            ScreenFadeCutsceneAction d = (ScreenFadeCutsceneAction)obj;
            var dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ScreenFadeCutsceneActionReadWriter).AssemblyQualifiedName);
            // FadeType's name is listed too, since Read casts stored integers to that enum.
            dependencies.Add(typeof(FadeType).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
