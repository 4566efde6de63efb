/*
 * Serialises a TextCutsceneCast after the base cast data: alignment, drop-shadow flag, font,
 * outline colour, position, scale, text colour and text id. The enum goes as an Int32, each colour
 * as four bytes R, G, B, A, the font through BinaryContentManager.Singleton, and the text id as a
 * string. Write mirrors Read's order. GetDependencies lists both this reader-writer and the
 * Alignment enum type.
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
    public class TextCutsceneCastReadWriter : CutsceneCastReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.TextCutsceneCast";
        }

        public override int VERSION
        {
            get
            {
                return 2127476078;
            }
        }

        /// <summary>
        /// A null obj is replaced with a new cast before base.Read fills the inherited fields.
        /// </summary>
        public override void Read(System.IO.BinaryReader reader, ref System.Object obj)
        {
            if (obj == null)
            {
                obj = new CalteRia.Cutscenes.TextCutsceneCast();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.TextCutsceneCast cast = (CalteRia.Cutscenes.TextCutsceneCast)obj;
            // Alignment is stored as its int value. The value read back is cast without a range
            // check, so any int becomes an Alignment even when no named member matches it.
            cast.Alignment = (CalteRia.Graphics.Renderer.Alignment)(reader.ReadInt32());
            cast.DropShadow = reader.ReadBoolean();
            cast.Font = (CalteRia.Graphics.Font.FontID)(CalteRia.BinaryContentManager.Singleton.Read(reader));
            // Each Color takes 4 bytes. For example, opaque red is written as 255, 0, 0, 255 and
            // rebuilt through the four-byte Color constructor.
            byte OutlineColorR_ = reader.ReadByte();
            byte OutlineColorG_ = reader.ReadByte();
            byte OutlineColorB_ = reader.ReadByte();
            byte OutlineColorA_ = reader.ReadByte();
            cast.OutlineColor = new Microsoft.Xna.Framework.Color(OutlineColorR_, OutlineColorG_, OutlineColorB_, OutlineColorA_);
            // Position is set through the CutsceneCast view of the object, the same view Write
            // reads from.
            float Position_X_ = reader.ReadSingle();
            float Position_Y_ = reader.ReadSingle();
            float Position_Z_ = reader.ReadSingle();
            ((CalteRia.Cutscenes.CutsceneCast)cast).Position = new Microsoft.Xna.Framework.Vector3(Position_X_, Position_Y_, Position_Z_);
            cast.Scale = reader.ReadSingle();
            byte TextColorR_ = reader.ReadByte();
            byte TextColorG_ = reader.ReadByte();
            byte TextColorB_ = reader.ReadByte();
            byte TextColorA_ = reader.ReadByte();
            cast.TextColor = new Microsoft.Xna.Framework.Color(TextColorR_, TextColorG_, TextColorB_, TextColorA_);
            // A LocID is rebuilt from the string read here.
            cast.TextID = new CalteRia.System.Localisation.LocID(reader.ReadString());
        }

        public override void Write(System.IO.BinaryWriter writer, System.Object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.TextCutsceneCast cast = (CalteRia.Cutscenes.TextCutsceneCast)obj;
            writer.Write((int)(cast.Alignment));
            writer.Write(cast.DropShadow);
            CalteRia.BinaryContentManager.Singleton.Save(writer, cast.Font, null);
            writer.Write(cast.OutlineColor.R);
            writer.Write(cast.OutlineColor.G);
            writer.Write(cast.OutlineColor.B);
            writer.Write(cast.OutlineColor.A);
            writer.Write(((CalteRia.Cutscenes.CutsceneCast)cast).Position.X);
            writer.Write(((CalteRia.Cutscenes.CutsceneCast)cast).Position.Y);
            writer.Write(((CalteRia.Cutscenes.CutsceneCast)cast).Position.Z);
            writer.Write(cast.Scale);
            writer.Write(cast.TextColor.R);
            writer.Write(cast.TextColor.G);
            writer.Write(cast.TextColor.B);
            writer.Write(cast.TextColor.A);
            // Write takes the ID of TextID seen as a CollectionID, and Read passes that same
            // string to the LocID constructor, so these two calls form a pair.
            writer.Write(((CalteRia.System.CollectionID)cast.TextID).ID);
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Cutscenes.TextCutsceneCast cast = (CalteRia.Cutscenes.TextCutsceneCast)obj;
            List <string> retval = base.GetDependencies(obj);
            retval.Add(typeof(ParisSerializer.TextCutsceneCastReadWriter).AssemblyQualifiedName);
            // Alignment is the one type this class stores as a raw int, and it is listed next to
            // the reader-writer itself.
            retval.Add(typeof(CalteRia.Graphics.Renderer.Alignment).AssemblyQualifiedName);
            return retval;
        }
    }
}
