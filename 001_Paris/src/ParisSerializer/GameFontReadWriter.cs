/*
 * Serializes a GameFont: two Int32 settings, then the glyph table as a count followed by
 * key-and-glyph records, then SpaceSize and the texture file name. Read rebuilds each
 * FontGlyphInfo from its fields and adds it to Glyphs under its Int32 key. Write walks Glyphs in
 * enumeration order, and Read does not depend on that order.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics.Font;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class GameFontReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Graphics.Font.GameFont";
        }

        public override int VERSION { get { return 608383812; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new GameFont(); }
            base.Read(reader, ref obj);

            GameFont data = (GameFont)obj;
            data.CharacterSpacing = reader.ReadInt32();
            data.FontSize = reader.ReadInt32();
            int count2_ = reader.ReadInt32();
            for(int i2_ = 0; i2_ < count2_; i2_++)
            {
                // Each glyph record is 18 Int32 values, 72 bytes: the key, Kerning, MainTextureID,
                // OffsetY, OutlineTextureID, four OutlineZone values, ShaderTextureID, and four
                // values each for ShaderZone and Zone. For example, a table of 3 glyphs takes 4
                // bytes of count plus 216 bytes of records.
                int value2_ = 0;
                value2_ = reader.ReadInt32();
                var value3_ = new FontGlyphInfo();
                value3_.Kerning = reader.ReadInt32();
                value3_.MainTextureID = reader.ReadInt32();
                value3_.OffsetY = reader.ReadInt32();
                value3_.OutlineTextureID = reader.ReadInt32();
                int _x = reader.ReadInt32();
                int _y = reader.ReadInt32();
                int _width = reader.ReadInt32();
                int _height = reader.ReadInt32();
                value3_.OutlineZone = new Rectangle(_x,_y,_width,_height);
                value3_.ShaderTextureID = reader.ReadInt32();
                int _x_6_ = reader.ReadInt32();
                int _y_7_ = reader.ReadInt32();
                int _width_8_ = reader.ReadInt32();
                int _height_9_ = reader.ReadInt32();
                value3_.ShaderZone = new Rectangle(_x_6_,_y_7_,_width_8_,_height_9_);
                int _x_10_ = reader.ReadInt32();
                int _y_11_ = reader.ReadInt32();
                int _width_12_ = reader.ReadInt32();
                int _height_13_ = reader.ReadInt32();
                value3_.Zone = new Rectangle(_x_10_,_y_11_,_width_12_,_height_13_);
                // Each entry is added under the key read just before its glyph fields. A key
                // already present in Glyphs, from a passed-in font or a repeated key, is left to
                // whatever Glyphs.Add does with duplicates.
                data.Glyphs.Add(value2_, value3_);
            }
            data.SpaceSize = reader.ReadInt32();
            data.TextureFilename = reader.ReadString();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            GameFont data = (GameFont)obj;
            writer.Write(data.CharacterSpacing);
            writer.Write(data.FontSize);
            writer.Write(data.Glyphs.Count);
            // Fields are written in the same order Read takes them, with rectangles as X, Y,
            // Width, Height. The count written just above must equal the entries emitted here, so
            // Glyphs must not change during Write.
            foreach(var kvp_5_ in data.Glyphs)
            {
                writer.Write(kvp_5_.Key);
                writer.Write(kvp_5_.Value.Kerning);
                writer.Write(kvp_5_.Value.MainTextureID);
                writer.Write(kvp_5_.Value.OffsetY);
                writer.Write(kvp_5_.Value.OutlineTextureID);
                writer.Write(kvp_5_.Value.OutlineZone.X);
                writer.Write(kvp_5_.Value.OutlineZone.Y);
                writer.Write(kvp_5_.Value.OutlineZone.Width);
                writer.Write(kvp_5_.Value.OutlineZone.Height);
                writer.Write(kvp_5_.Value.ShaderTextureID);
                writer.Write(kvp_5_.Value.ShaderZone.X);
                writer.Write(kvp_5_.Value.ShaderZone.Y);
                writer.Write(kvp_5_.Value.ShaderZone.Width);
                writer.Write(kvp_5_.Value.ShaderZone.Height);
                writer.Write(kvp_5_.Value.Zone.X);
                writer.Write(kvp_5_.Value.Zone.Y);
                writer.Write(kvp_5_.Value.Zone.Width);
                writer.Write(kvp_5_.Value.Zone.Height);
            }
            writer.Write(data.SpaceSize);
            // A null TextureFilename is written as "" and reads back as an empty string.
            writer.Write(data.TextureFilename??"");
        }

        public override List<string> GetDependencies(object obj)
        {
            GameFont data = (GameFont)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(GameFontReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}
