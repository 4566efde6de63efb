/*
 * Serializes a ButtonControl's action, alignment, text case, colours, drop-shadow offset, override
 * text, localised text key and font on top of MenuObjectReadWriter. Read fills a given or new
 * instance after the base has read its fields. Write emits the same fields in the same order after
 * the base writes its own. Both skip the button fields unless ParisObject.SerializingScope is All
 * or Instance. GetDependencies also reports the three enum types whose integer values are stored
 * in the stream.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Graphics.Font;
using static CalteRia.Graphics.Renderer;
using CalteRia.System.Localisation;
using Paris.System.Input;
using System;
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer
{
    public class ButtonControlReadWriter : MenuObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Menu.Control.ButtonControl";
        }

        public override int VERSION
        {
            get { return -1189794129; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new ButtonControl();
            }
            // Base fields come first, matching the order in Write.
            base.Read(reader, ref obj);

            ButtonControl casted = (ButtonControl)obj;
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All
            || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {
                // Enums are stored as their Int32 values and cast back with no range check, so
                // renumbering a MenuAction, Alignment or TextCase member changes what stored data
                // decodes to.
                casted.Action = (MenuAction)reader.ReadInt32();
                casted.Alignement = (Alignment)reader.ReadInt32();
                casted.Case = (TextCase)reader.ReadInt32();
                // Each colour is four bytes in R, G, B, A order. There are four colours in the
                // button data, taking 16 bytes in all.
                byte dropShadowColorR = reader.ReadByte();
                byte dropShadowColorG = reader.ReadByte();
                byte dropShadowColorB = reader.ReadByte();
                byte dropShadowColorA = reader.ReadByte();
                casted.DropShadowColor = new Color(dropShadowColorR, dropShadowColorG, dropShadowColorB, dropShadowColorA);
                // The drop-shadow offset is two 4-byte floats, X then Y, rebuilt into a Vector2.
                float dropShadowOffsetX = reader.ReadSingle();
                float dropShadowOffsetY = reader.ReadSingle();
                casted.DropShadowOffset = new Vector2(dropShadowOffsetX, dropShadowOffsetY);
                byte dropShadowOutlineColorR = reader.ReadByte();
                byte dropShadowOutlineColorG = reader.ReadByte();
                byte dropShadowOutlineColorB = reader.ReadByte();
                byte dropShadowOutlineColorA = reader.ReadByte();
                casted.DropShadowOutlineColor = new Color(dropShadowOutlineColorR, dropShadowOutlineColorG, dropShadowOutlineColorB, dropShadowOutlineColorA);
                byte outlineColorR = reader.ReadByte();
                byte outlineColorG = reader.ReadByte();
                byte outlineColorB = reader.ReadByte();
                byte outlineColorA = reader.ReadByte();
                casted.OutlineColor = new Color(outlineColorR, outlineColorG, outlineColorB, outlineColorA);
                // OverrideString was written as "" when null, so it reads back as an empty string.
                casted.OverrideString = reader.ReadString();
                // The localised text is stored as the ID string of its CollectionID and rebuilt
                // through the LocID string constructor.
                casted.Text = new LocID(reader.ReadString());
                byte textColorR = reader.ReadByte();
                byte textColorG = reader.ReadByte();
                byte textColorB = reader.ReadByte();
                byte textColorA = reader.ReadByte();
                casted.TextColor = new Color(textColorR, textColorG, textColorB, textColorA);
                // The font reference is decoded by the shared BinaryContentManager, pairing with
                // the Save that is the last button field in Write.
                casted.TextFont = (FontID)BinaryContentManager.Singleton.Read(reader);
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            ButtonControl casted = (ButtonControl)obj;
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All
            || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {
                // The writes below must stay in the same order as the reads above. The stream
                // carries no field names, so one mismatch misreads every later field.
                writer.Write((Int32)casted.Action);
                writer.Write((Int32)casted.Alignement);
                writer.Write((Int32)casted.Case);
                writer.Write(casted.DropShadowColor.R);
                writer.Write(casted.DropShadowColor.G);
                writer.Write(casted.DropShadowColor.B);
                writer.Write(casted.DropShadowColor.A);
                writer.Write(casted.DropShadowOffset.X);
                writer.Write(casted.DropShadowOffset.Y);
                writer.Write(casted.DropShadowOutlineColor.R);
                writer.Write(casted.DropShadowOutlineColor.G);
                writer.Write(casted.DropShadowOutlineColor.B);
                writer.Write(casted.DropShadowOutlineColor.A);
                writer.Write(casted.OutlineColor.R);
                writer.Write(casted.OutlineColor.G);
                writer.Write(casted.OutlineColor.B);
                writer.Write(casted.OutlineColor.A);
                writer.Write(casted.OverrideString == null ? "" : casted.OverrideString);
                // Text is cast to CollectionID to get its ID string, which Read passes back to new
                // LocID.
                writer.Write(((CalteRia.System.CollectionID)casted.Text).ID);
                writer.Write(casted.TextColor.R);
                writer.Write(casted.TextColor.G);
                writer.Write(casted.TextColor.B);
                writer.Write(casted.TextColor.A);
                BinaryContentManager.Singleton.Save(writer, casted.TextFont);
            }

        }

        public override List<string> GetDependencies(object obj)
        {
            ButtonControl casted = (ButtonControl)obj;
            List<string> depList = base.GetDependencies(obj);
            depList.Add(typeof(ButtonControlReadWriter).AssemblyQualifiedName);
            // The three enum types cast to Int32 above are listed as dependencies alongside this
            // read-writer.
            depList.Add(typeof(MenuAction).AssemblyQualifiedName);
            depList.Add(typeof(Alignment).AssemblyQualifiedName);
            depList.Add(typeof(TextCase).AssemblyQualifiedName);
            return depList;
        }
    }
}
