/*
 * Serializes the arrow settings of a SelectionTextArrowsControl, building on the MenuTextControl
 * read-writer. Base data always comes first. The control's six own fields follow only while
 * ParisObject.SerializingScope is All or Instance, in the same order on both sides. The two
 * animation references go through BinaryContentManager, the offsets are written as pairs of
 * floats, and the path is written as a string.
 */
using System.Collections.Generic;
using System.IO;
using CalteRia.Menu.Control;

namespace ParisSerializer
{
    /// <summary>
    /// Used to read/write SelectionTextArrowsControl
    /// </summary>
    public class SelectionTextArrowsControlReadWriter : MenuTextControlReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Menu.Control.SelectionTextArrowsControl";
        }

        public override int VERSION { get { return -1480674263; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // When no object is supplied a new control is created, so base.Read and the reads
            // below all populate the instance returned through ref.
            if (obj == null)
                obj = new CalteRia.Menu.Control.SelectionTextArrowsControl();
            base.Read(reader, ref obj);
            CalteRia.Menu.Control.SelectionTextArrowsControl paris_selectionTextArrowsControl = ((CalteRia.Menu.Control.SelectionTextArrowsControl)obj);


            // Reading and writing must see the same scope value; otherwise one side skips these
            // fields and the rest of the stream falls out of step.
            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                // Each animation entry is read by the content manager and then cast. Because it
                // sits between offsets, it must consume exactly what Save wrote for the following
                // floats to line up.
                paris_selectionTextArrowsControl.@ArrowLeftUpAnim = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                // The first float becomes X and the second Y, matching the X-then-Y writes.
                paris_selectionTextArrowsControl.@ArrowLeftUpOffset = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
                paris_selectionTextArrowsControl.@ArrowRightDownAnim = (CalteRia.Graphics.Animations.AnimationID)CalteRia.BinaryContentManager.Singleton.Read(reader);
                paris_selectionTextArrowsControl.@ArrowRightDownOffset = new Microsoft.Xna.Framework.Vector2((float)reader.ReadSingle(), (float)reader.ReadSingle());
                // A null path was saved as empty text, so it reads back as an empty string.
                paris_selectionTextArrowsControl.@ArrowsAnimPath = (string)reader.ReadString();
                paris_selectionTextArrowsControl.@IsHorizontal = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Writes the base data, then the block below in exactly the order Read consumes it.
        /// </summary>
        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            CalteRia.Menu.Control.SelectionTextArrowsControl paris_selectionTextArrowsControl = ((CalteRia.Menu.Control.SelectionTextArrowsControl)obj);


            if (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All || CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_selectionTextArrowsControl.@ArrowLeftUpAnim, null);
                writer.Write(paris_selectionTextArrowsControl.@ArrowLeftUpOffset.X);
                writer.Write(paris_selectionTextArrowsControl.@ArrowLeftUpOffset.Y);
                CalteRia.BinaryContentManager.Singleton.Save(writer, paris_selectionTextArrowsControl.@ArrowRightDownAnim, null);
                writer.Write(paris_selectionTextArrowsControl.@ArrowRightDownOffset.X);
                writer.Write(paris_selectionTextArrowsControl.@ArrowRightDownOffset.Y);
                // Empty text replaces null because BinaryWriter cannot write a null string.
                writer.Write(paris_selectionTextArrowsControl.@ArrowsAnimPath != null ? paris_selectionTextArrowsControl.@ArrowsAnimPath : "");
                writer.Write(paris_selectionTextArrowsControl.@IsHorizontal);

            }
        }

        public override List<string> GetDependencies(object obj)
        {
            CalteRia.Menu.Control.SelectionTextArrowsControl paris_selectionTextArrowsControl = ((CalteRia.Menu.Control.SelectionTextArrowsControl)obj);
            List<string> dependencies = base.GetDependencies(obj);
            
            // Appends this read-writer's assembly-qualified name to the dependencies gathered by
            // MenuTextControlReadWriter.
            dependencies.Add(typeof(SelectionTextArrowsControlReadWriter).AssemblyQualifiedName);

            return dependencies;
        }
    }

}
