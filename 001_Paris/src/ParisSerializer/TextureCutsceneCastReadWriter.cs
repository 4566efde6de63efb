/*
 * Serialises a TextureCutsceneCast after the base cast data: an IsWrapped flag, a Vector3 position
 * set through CutsceneCast, and the TexturePath string. Read and Write share that order, and
 * GetDependencies adds this reader-writer's assembly-qualified name to the base list.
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
    public class TextureCutsceneCastReadWriter : CutsceneCastReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.TextureCutsceneCast";
        }

        public override int VERSION
        {
            get
            {
                return -766349255;
            }
        }

        /// <summary>
        /// A null obj is replaced with a new cast so that base.Read fills the inherited fields on
        /// it.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.TextureCutsceneCast();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.TextureCutsceneCast cast = (CalteRia.Cutscenes.TextureCutsceneCast)obj;
            // After the base data come 1 byte for the flag, 12 bytes of position, then the path.
            // For example, the path "a.png" costs one length byte plus 5 characters.
            cast.IsWrapped = reader.ReadBoolean();
            float Position_X_ = reader.ReadSingle();
            float Position_Y_ = reader.ReadSingle();
            float Position_Z_ = reader.ReadSingle();
            ((CalteRia.Cutscenes.CutsceneCast)cast).Position = new Microsoft.Xna.Framework.Vector3(Position_X_, Position_Y_, Position_Z_);
            cast.TexturePath = reader.ReadString();
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.TextureCutsceneCast cast = (CalteRia.Cutscenes.TextureCutsceneCast)obj;
            writer.Write(cast.IsWrapped);
            writer.Write(((CalteRia.Cutscenes.CutsceneCast)cast).Position.X);
            writer.Write(((CalteRia.Cutscenes.CutsceneCast)cast).Position.Y);
            writer.Write(((CalteRia.Cutscenes.CutsceneCast)cast).Position.Z);
            // A null TexturePath is written as "" because BinaryWriter rejects null strings, so a
            // round trip yields an empty path.
            if (cast.TexturePath != null)
            {
                writer.Write(cast.TexturePath);
            }
            else
            {
                writer.Write("");
            }
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.TextureCutsceneCast cast = (CalteRia.Cutscenes.TextureCutsceneCast)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.TextureCutsceneCastReadWriter).AssemblyQualifiedName);
            return retval;
        }
    }
}
