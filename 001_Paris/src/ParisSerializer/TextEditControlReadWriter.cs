/*
 * Saves and restores a TextEditControl's input rules, cursor geometry, sounds, colours, font and
 * watermark after the MenuObject read-writer's data. Both Read and Write process the inherited
 * fields first. The control's own fields are handled only when ParisObject.SerializingScope is All
 * or Instance. Sounds and the font are delegated to BinaryContentManager, and the watermark is
 * stored as its localisation ID string. The field order in Read must match Write exactly, because
 * nothing in the stream marks where one value ends.
 */
using System.Collections.Generic;
using System.IO;
using CalteRia.Menu.Control;

namespace ParisSerializer
{
    /// <summary>
    /// Used to read/write TextEditControl
    /// </summary>
    public class TextEditControlReadWriter : MenuObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Menu.Control.TextEditControl";
        }

        public override int VERSION { get { return 954410305; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A missing object is created here so the base read and the reads below share one
            // instance.
            if (obj == null)
                obj = new CalteRia.Menu.Control.TextEditControl();
            base.Read(reader, ref obj);
            CalteRia.Menu.Control.TextEditControl paris_textEditControl = ((CalteRia.Menu.Control.TextEditControl)obj);


            // The scope must be the same during reading as it was during writing; otherwise this
            // block is consumed on one side only.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                paris_textEditControl.@AddSound = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                paris_textEditControl.@AllowCancelToRemoveCharacter = reader.ReadBoolean();
                paris_textEditControl.@AllowNumbers = reader.ReadBoolean();
                paris_textEditControl.@AllowSpaces = reader.ReadBoolean();
                // Two vectors in a row, CursorOffset then CursorSize, each taken as X then Y, for
                // four floats in total.
                paris_textEditControl.@CursorOffset = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
                paris_textEditControl.@CursorSize = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
                paris_textEditControl.@DeleteSound = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                // These are raw 32-bit integers read in Max, then Min order; swapping them in only
                // one method would exchange the limits silently.
                paris_textEditControl.@MaxCharacters = (int)reader.ReadInt32();
                paris_textEditControl.@MinCharacters = (int)reader.ReadInt32();
                paris_textEditControl.@MoveSound = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                paris_textEditControl.@OnlyUppercase = reader.ReadBoolean();
                // Colour bytes are taken in R, G, B, A order, matching the channel writes.
                paris_textEditControl.@TextColor = new Microsoft.Xna.Framework.Color(reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte());
                // The font reference is read by the content manager and cast to FontID; its layout
                // belongs to that manager.
                paris_textEditControl.@TextFont = (CalteRia.Graphics.Font.FontID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                // The localisation key round-trips as its ID string and is rebuilt through the
                // LocID constructor.
                paris_textEditControl.@Watermark = new CalteRia.System.Localisation.LocID(reader.ReadString());
                paris_textEditControl.@WatermarkColor = new Microsoft.Xna.Framework.Color(reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte());
            }
        }

        /// <summary>
        /// Mirror of Read: base data first, then the same fields in the same order under the same
        /// scope test.
        /// </summary>
        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Menu.Control.TextEditControl paris_textEditControl = ((CalteRia.Menu.Control.TextEditControl)obj);


            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_textEditControl.@AddSound, null);
                writer.Write(paris_textEditControl.@AllowCancelToRemoveCharacter);
                writer.Write(paris_textEditControl.@AllowNumbers);
                writer.Write(paris_textEditControl.@AllowSpaces);
                writer.Write(paris_textEditControl.@CursorOffset.X);
                writer.Write(paris_textEditControl.@CursorOffset.Y);
                writer.Write(paris_textEditControl.@CursorSize.X);
                writer.Write(paris_textEditControl.@CursorSize.Y);
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_textEditControl.@DeleteSound, null);
                writer.Write(paris_textEditControl.@MaxCharacters);
                writer.Write(paris_textEditControl.@MinCharacters);
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_textEditControl.@MoveSound, null);
                writer.Write(paris_textEditControl.@OnlyUppercase);
                writer.Write(paris_textEditControl.@TextColor.R);
                writer.Write(paris_textEditControl.@TextColor.G);
                writer.Write(paris_textEditControl.@TextColor.B);
                writer.Write(paris_textEditControl.@TextColor.A);
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_textEditControl.@TextFont, null);
                // Only the LocID's ID text is written, which is all Read needs to rebuild it.
                writer.Write(paris_textEditControl.@Watermark.ID);
                writer.Write(paris_textEditControl.@WatermarkColor.R);
                writer.Write(paris_textEditControl.@WatermarkColor.G);
                writer.Write(paris_textEditControl.@WatermarkColor.B);
                writer.Write(paris_textEditControl.@WatermarkColor.A);

            }
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Menu.Control.TextEditControl paris_textEditControl = ((CalteRia.Menu.Control.TextEditControl)obj);
            List<string> dependencies = base.GetDependencies(obj);
            
            // Adds this read-writer's assembly-qualified name to the list built by
            // MenuObjectReadWriter.
            dependencies.Add(typeof(TextEditControlReadWriter).AssemblyQualifiedName);

            return dependencies;
        }
    }

}
