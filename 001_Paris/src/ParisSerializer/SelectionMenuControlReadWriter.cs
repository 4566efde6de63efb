/*
 * Converts a SelectionMenuControl's own settings to and from a binary stream, layered over the
 * MenuObject read-writer. Read and Write each delegate to the base for inherited data first. Then,
 * only while the static ParisObject.SerializingScope is All or Instance, they handle the control's
 * fields in one fixed order. Plain values go straight through BinaryReader and BinaryWriter, while
 * sound and animation references pass through the shared BinaryContentManager. GetDependencies
 * extends the base list with this read-writer and with the TextCase enum whose values appear in
 * the stream.
 */
using System.Collections.Generic;
using System.IO;
using CalteRia.Menu.Control;

namespace ParisSerializer
{
    /// <summary>
    /// Used to read/write SelectionMenuControl
    /// </summary>
    public class SelectionMenuControlReadWriter : MenuObjectReadWriter
    {
        /// <summary>
        /// Returns the full name of the runtime type that this read-writer is bound to.
        /// </summary>
        public override string LinkedClass()
        {
            return "CalteRia.Menu.Control.SelectionMenuControl";
        }

        /// <summary>
        /// A literal constant reported as this read-writer's VERSION; it is not derived from the
        /// fields below.
        /// </summary>
        public override int VERSION { get { return 48330757; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A null target is replaced by a new control before base.Read, so inherited and own
            // fields fill the same object returned through ref.
            if (obj == null)
                obj = new CalteRia.Menu.Control.SelectionMenuControl();
            base.Read(reader, ref obj);
            CalteRia.Menu.Control.SelectionMenuControl paris_selectionMenuControl = ((CalteRia.Menu.Control.SelectionMenuControl)obj);


            // The scope is read from static state, so it must hold the same value while reading as
            // it did while writing. Otherwise one side skips this block and every later byte is
            // misread. With any other scope, only the base data is present.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                paris_selectionMenuControl.@AllowSelectingDisabled = reader.ReadBoolean();
                // C# evaluates arguments left to right, so the first float becomes X and the
                // second Y, which matches the X-then-Y order in Write.
                paris_selectionMenuControl.@ArrowOffset = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
                // The enum is stored as its 32-bit integer value, and the cast back accepts any
                // integer, including one with no named member.
                paris_selectionMenuControl.@Case = (CalteRia.Menu.TextCase)reader.ReadInt32();
                paris_selectionMenuControl.@Centered = reader.ReadBoolean();
                // The content manager reads an entry written by its own Save and returns an
                // object, which is cast here to SoundID. The size of that entry is set by the
                // manager, and the following string read depends on it being consumed exactly.
                paris_selectionMenuControl.@ConfirmSound = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                // Write substitutes empty text for null, so a null CursorAnim comes back as an
                // empty string rather than null.
                paris_selectionMenuControl.@CursorAnim = (string)reader.ReadString();
                paris_selectionMenuControl.@CursorAnimID = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                // The four bytes are taken in R, G, B, A order by left-to-right evaluation,
                // matching the four channel writes in Write.
                paris_selectionMenuControl.@CursorColor = new Microsoft.Xna.Framework.Color(reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte());
                paris_selectionMenuControl.@CursorDrawnOver = reader.ReadBoolean();
                paris_selectionMenuControl.@CursorIsConfirmButton = reader.ReadBoolean();
                paris_selectionMenuControl.@CursorOffset = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
                paris_selectionMenuControl.@DropdownMode = reader.ReadBoolean();
                paris_selectionMenuControl.@MaxShownItems = (int)reader.ReadInt32();
                paris_selectionMenuControl.@MoveSound = (CalteRia.Audio.SoundID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                paris_selectionMenuControl.@OffCursorAnim = (string)reader.ReadString();
                paris_selectionMenuControl.@OffCursorAnimID = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                paris_selectionMenuControl.@OffCursorColor = new Microsoft.Xna.Framework.Color(reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte(), (byte)reader.ReadByte());
                paris_selectionMenuControl.@OffCursorOffset = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
                paris_selectionMenuControl.@Offset = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
                paris_selectionMenuControl.@ScrollArrowPath = (string)reader.ReadString();
                paris_selectionMenuControl.@ScrollThumbPath = (string)reader.ReadString();
                paris_selectionMenuControl.@ScrollThumbVerticalSizeOffset = (float)reader.ReadSingle();
                paris_selectionMenuControl.@ShowSelection = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Mirror of Read. The stream carries no field names or lengths, so any field that is
        /// added, removed or reordered must change in both methods together.
        /// </summary>
        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Menu.Control.SelectionMenuControl paris_selectionMenuControl = ((CalteRia.Menu.Control.SelectionMenuControl)obj);


            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                writer.Write(paris_selectionMenuControl.@AllowSelectingDisabled);
                writer.Write(paris_selectionMenuControl.@ArrowOffset.X);
                writer.Write(paris_selectionMenuControl.@ArrowOffset.Y);
                writer.Write((int)paris_selectionMenuControl.@Case);
                writer.Write(paris_selectionMenuControl.@Centered);
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_selectionMenuControl.@ConfirmSound, null);
                // BinaryWriter.Write(string) throws on null, so an empty string is written
                // instead. The same pattern is used for each string field below.
                writer.Write(paris_selectionMenuControl.@CursorAnim != null ? paris_selectionMenuControl.@CursorAnim : "");
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_selectionMenuControl.@CursorAnimID, null);
                writer.Write(paris_selectionMenuControl.@CursorColor.R);
                writer.Write(paris_selectionMenuControl.@CursorColor.G);
                writer.Write(paris_selectionMenuControl.@CursorColor.B);
                writer.Write(paris_selectionMenuControl.@CursorColor.A);
                writer.Write(paris_selectionMenuControl.@CursorDrawnOver);
                writer.Write(paris_selectionMenuControl.@CursorIsConfirmButton);
                writer.Write(paris_selectionMenuControl.@CursorOffset.X);
                writer.Write(paris_selectionMenuControl.@CursorOffset.Y);
                writer.Write(paris_selectionMenuControl.@DropdownMode);
                writer.Write(paris_selectionMenuControl.@MaxShownItems);
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_selectionMenuControl.@MoveSound, null);
                writer.Write(paris_selectionMenuControl.@OffCursorAnim != null ? paris_selectionMenuControl.@OffCursorAnim : "");
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_selectionMenuControl.@OffCursorAnimID, null);
                writer.Write(paris_selectionMenuControl.@OffCursorColor.R);
                writer.Write(paris_selectionMenuControl.@OffCursorColor.G);
                writer.Write(paris_selectionMenuControl.@OffCursorColor.B);
                writer.Write(paris_selectionMenuControl.@OffCursorColor.A);
                writer.Write(paris_selectionMenuControl.@OffCursorOffset.X);
                writer.Write(paris_selectionMenuControl.@OffCursorOffset.Y);
                writer.Write(paris_selectionMenuControl.@Offset.X);
                writer.Write(paris_selectionMenuControl.@Offset.Y);
                writer.Write(paris_selectionMenuControl.@ScrollArrowPath != null ? paris_selectionMenuControl.@ScrollArrowPath : "");
                writer.Write(paris_selectionMenuControl.@ScrollThumbPath != null ? paris_selectionMenuControl.@ScrollThumbPath : "");
                writer.Write(paris_selectionMenuControl.@ScrollThumbVerticalSizeOffset);
                writer.Write(paris_selectionMenuControl.@ShowSelection);

            }
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Menu.Control.SelectionMenuControl paris_selectionMenuControl = ((CalteRia.Menu.Control.SelectionMenuControl)obj);
            List<string> dependencies = base.GetDependencies(obj);
            
            // Adds this read-writer, then the TextCase enum, because Case is stored as that enum's
            // integer value.
            dependencies.Add(typeof(SelectionMenuControlReadWriter).AssemblyQualifiedName);
            dependencies.Add(typeof(CalteRia.Menu.TextCase).AssemblyQualifiedName);

            return dependencies;
        }
    }

}
