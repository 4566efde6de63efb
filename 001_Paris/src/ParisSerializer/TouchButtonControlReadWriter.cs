/*
 * Converts a TouchButtonControl's textures, text, layout, colours and sounds to and from a binary
 * stream, after the MenuObject read-writer's data. Read and Write both call the base first. The
 * control's own fields follow only while ParisObject.SerializingScope is All or Instance. Strings
 * and floats go directly through the reader and writer, enums are stored as integers, sounds and
 * the font go through BinaryContentManager, and the text is stored as its localisation ID.
 * GetDependencies lists this read-writer along with the two enum types that appear in the stream.
 */
using System.Collections.Generic;
using System.IO;
using CalteRia.Menu.Control;

namespace ParisSerializer
{
    /// <summary>
    /// Used to read/write TouchButtonControl
    /// </summary>
    public class TouchButtonControlReadWriter : MenuObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Menu.Control.TouchButtonControl";
        }

        public override int VERSION { get { return 1219845027; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A null target is replaced by a new control before base.Read, so the ref parameter
            // returns the filled instance.
            if (obj == null)
                obj = new CalteRia.Menu.Control.TouchButtonControl();
            base.Read(reader, ref obj);
            CalteRia.Menu.Control.TouchButtonControl paris_touchButtonControl = ((CalteRia.Menu.Control.TouchButtonControl)obj);


            // Both sides must see the same static scope; if they differ, the button's fields are
            // written but not read, or read but not written, and everything after them is misread.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // Paths that were null were saved as empty text, so they come back as empty
                // strings.
                paris_touchButtonControl.@BackgroundPressedTexturePath = (string)reader.ReadString();
                paris_touchButtonControl.@BackgroundTexturePath = (string)reader.ReadString();
                // Case is stored as a 32-bit integer and cast back to TextCase.
                paris_touchButtonControl.@Case = (CalteRia.Menu.TextCase)reader.ReadInt32();
                // DefaultHeight precedes DefaultWidth. Both are floats, so reordering them in only
                // one method would swap the sizes without any error.
                paris_touchButtonControl.@DefaultHeight = (float)reader.ReadSingle();
                paris_touchButtonControl.@DefaultWidth = (float)reader.ReadSingle();
                paris_touchButtonControl.@DimWhenNotInteractable = reader.ReadBoolean();
                paris_touchButtonControl.@DropShadowOffset = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
                // The four bytes are read as R, G, B, A by left-to-right evaluation.
                paris_touchButtonControl.@OutlineColor = new Microsoft.Xna.Framework.Color(reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte());
                paris_touchButtonControl.@Scale = (float)reader.ReadSingle();
                // Each sound reference, read through the content manager, is followed by its quiet
                // flag, first for SoundSkim and then for SoundTrigger.
                paris_touchButtonControl.@SoundSkim = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                paris_touchButtonControl.@SoundSkimQuiet = reader.ReadBoolean();
                paris_touchButtonControl.@SoundTrigger = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                paris_touchButtonControl.@SoundTriggerQuiet = reader.ReadBoolean();
                // The localisation key is rebuilt from the ID string that Write stored.
                paris_touchButtonControl.@Text = new CalteRia.System.Localisation.LocID(reader.ReadString());
                // Alignment is stored as its integer value and cast back here.
                paris_touchButtonControl.@TextAlignment = (CalteRia.Graphics.Renderer.Alignment)reader.ReadInt32();
                paris_touchButtonControl.@TextColor = new Microsoft.Xna.Framework.Color(reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte());
                paris_touchButtonControl.@TextFont = (CalteRia.Graphics.Font.FontID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                paris_touchButtonControl.@TextureColor = new Microsoft.Xna.Framework.Color(reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte());
            }
        }

        /// <summary>
        /// Mirror of Read: base data first, then the same fields in the same order under the same
        /// scope test.
        /// </summary>
        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Menu.Control.TouchButtonControl paris_touchButtonControl = ((CalteRia.Menu.Control.TouchButtonControl)obj);


            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // BinaryWriter throws on a null string, so empty text is written for a null path.
                writer.Write(paris_touchButtonControl.@BackgroundPressedTexturePath != null ? paris_touchButtonControl.@BackgroundPressedTexturePath : "");
                writer.Write(paris_touchButtonControl.@BackgroundTexturePath != null ? paris_touchButtonControl.@BackgroundTexturePath : "");
                writer.Write((int)paris_touchButtonControl.@Case);
                writer.Write(paris_touchButtonControl.@DefaultHeight);
                writer.Write(paris_touchButtonControl.@DefaultWidth);
                writer.Write(paris_touchButtonControl.@DimWhenNotInteractable);
                writer.Write(paris_touchButtonControl.@DropShadowOffset.X);
                writer.Write(paris_touchButtonControl.@DropShadowOffset.Y);
                writer.Write(paris_touchButtonControl.@OutlineColor.R);
                writer.Write(paris_touchButtonControl.@OutlineColor.G);
                writer.Write(paris_touchButtonControl.@OutlineColor.B);
                writer.Write(paris_touchButtonControl.@OutlineColor.A);
                writer.Write(paris_touchButtonControl.@Scale);
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_touchButtonControl.@SoundSkim, null);
                writer.Write(paris_touchButtonControl.@SoundSkimQuiet);
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_touchButtonControl.@SoundTrigger, null);
                writer.Write(paris_touchButtonControl.@SoundTriggerQuiet);
                writer.Write(paris_touchButtonControl.@Text.ID);
                writer.Write((int)paris_touchButtonControl.@TextAlignment);
                writer.Write(paris_touchButtonControl.@TextColor.R);
                writer.Write(paris_touchButtonControl.@TextColor.G);
                writer.Write(paris_touchButtonControl.@TextColor.B);
                writer.Write(paris_touchButtonControl.@TextColor.A);
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_touchButtonControl.@TextFont, null);
                writer.Write(paris_touchButtonControl.@TextureColor.R);
                writer.Write(paris_touchButtonControl.@TextureColor.G);
                writer.Write(paris_touchButtonControl.@TextureColor.B);
                writer.Write(paris_touchButtonControl.@TextureColor.A);

            }
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Menu.Control.TouchButtonControl paris_touchButtonControl = ((CalteRia.Menu.Control.TouchButtonControl)obj);
            List<string> dependencies = base.GetDependencies(obj);
            
            // Adds this read-writer plus TextCase and Alignment, the two enums whose integer
            // values this control stores.
            dependencies.Add(typeof(TouchButtonControlReadWriter).AssemblyQualifiedName);
            dependencies.Add(typeof(CalteRia.Menu.TextCase).AssemblyQualifiedName);
            dependencies.Add(typeof(CalteRia.Graphics.Renderer.Alignment).AssemblyQualifiedName);

            return dependencies;
        }
    }

}
