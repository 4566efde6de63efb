/*
 * Serializes an AnimatedGaugeBar to and from a binary stream, building on MenuObjectReadWriter.
 * Read creates the control when none is passed in and lets the base class read its fields first.
 * It then reads the gauge's own fields, and Write emits those same fields in the same order after
 * the base has written its part. The gauge fields are only read or written when the static
 * ParisObject.SerializingScope is All or Instance, so that scope must match when a stream is
 * written and when it is read back. GetDependencies adds this read-writer's type name to the base
 * list.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using static CalteRia.Graphics.Renderer;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer
{
    public class AnimatedGaugeBarReadWriter : MenuObjectReadWriter
    {
        /// <summary>
        /// Full name of the type this read-writer handles; Read and Write cast to AnimatedGaugeBar,
        /// so the two must agree.
        /// </summary>
        public override string LinkedClass()
        {
            return "CalteRia.Menu.Control.AnimatedGaugeBar";
        }

        public override int VERSION
        {
            get { return -628803414; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A caller may pass an existing instance to fill. Only when it is null is a new
            // AnimatedGaugeBar created, and that reference goes back to the caller through the ref
            // parameter.
            if (obj == null)
            {
                obj = new AnimatedGaugeBar();
            }
            // Base fields come first in the stream because Write also calls the base before
            // writing its own fields.
            base.Read(reader, ref obj);

            AnimatedGaugeBar casted = (AnimatedGaugeBar)obj;
            // With any other scope nothing beyond the base data is read, which matches the same
            // check in Write.
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All
            || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {
                // A null path was written as an empty string, so after a round trip a null
                // AnimationPath comes back as "" rather than null.
                casted.AnimationPath = reader.ReadString();
                // Animation references are encoded by the shared BinaryContentManager. Each Read
                // here pairs with a Save at the same position in Write.
                casted.BackgroundLeftAnim = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                casted.BackgroundLeftEnabled = reader.ReadBoolean();
                casted.BackgroundMiddleAnim = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                casted.BackgroundRightAnim = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                casted.BackgroundRightEnabled = reader.ReadBoolean();
                casted.BackgroundStartVisible = reader.ReadBoolean();
                casted.BarAnim = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                casted.BarAnimHighlighted = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                casted.BarAnimHighlightSupported = reader.ReadBoolean();
                casted.BarDrawOffsetX = reader.ReadInt32();
                casted.BarDrawOffsetY = reader.ReadInt32();
                casted.BarLeftAnim = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                casted.BarLeftAnimHighlighted = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                casted.BarLeftEnabled = reader.ReadBoolean();
                casted.BarOffsetHeight = reader.ReadInt32();
                casted.BarOffsetWidth = reader.ReadInt32();
                casted.BarRightAnim = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                casted.BarRightAnimHighlighted = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                casted.BarRightEnabled = reader.ReadBoolean();
                casted.BarStartVisible = reader.ReadBoolean();
                casted.BarTipAnim = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                casted.BarTipAnimHighlighted = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                // EditorRatio is a 4-byte float, the offsets, Palette and Width are 4-byte ints,
                // and each flag is one byte; changing the type of any of these shifts every later
                // field.
                casted.EditorRatio = reader.ReadSingle();
                casted.IsHighlighted = reader.ReadBoolean();
                casted.Palette = reader.ReadInt32();
                casted.Width = reader.ReadInt32();
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            AnimatedGaugeBar casted = (AnimatedGaugeBar)obj;
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All
            || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {
                // These writes must follow Read field for field; the stream holds no field names,
                // so reordering or inserting a line on one side only makes every later value
                // misread.
                writer.Write(casted.AnimationPath == null ? "" : casted.AnimationPath);
                BinaryContentManager.Singleton.Save(writer, casted.BackgroundLeftAnim);
                writer.Write(casted.BackgroundLeftEnabled);
                BinaryContentManager.Singleton.Save(writer, casted.BackgroundMiddleAnim);
                BinaryContentManager.Singleton.Save(writer, casted.BackgroundRightAnim);
                writer.Write(casted.BackgroundRightEnabled);
                writer.Write(casted.BackgroundStartVisible);
                BinaryContentManager.Singleton.Save(writer, casted.BarAnim);
                BinaryContentManager.Singleton.Save(writer, casted.BarAnimHighlighted);
                writer.Write(casted.BarAnimHighlightSupported);
                writer.Write(casted.BarDrawOffsetX);
                writer.Write(casted.BarDrawOffsetY);
                BinaryContentManager.Singleton.Save(writer, casted.BarLeftAnim);
                BinaryContentManager.Singleton.Save(writer, casted.BarLeftAnimHighlighted);
                writer.Write(casted.BarLeftEnabled);
                writer.Write(casted.BarOffsetHeight);
                writer.Write(casted.BarOffsetWidth);
                BinaryContentManager.Singleton.Save(writer, casted.BarRightAnim);
                BinaryContentManager.Singleton.Save(writer, casted.BarRightAnimHighlighted);
                writer.Write(casted.BarRightEnabled);
                writer.Write(casted.BarStartVisible);
                BinaryContentManager.Singleton.Save(writer, casted.BarTipAnim);
                BinaryContentManager.Singleton.Save(writer, casted.BarTipAnimHighlighted);
                writer.Write(casted.EditorRatio);
                writer.Write(casted.IsHighlighted);
                writer.Write(casted.Palette);
                writer.Write(casted.Width);
            }

        }

        public override List<string> GetDependencies(object obj)
        {
            AnimatedGaugeBar casted = (AnimatedGaugeBar)obj;
            List<string> depList = base.GetDependencies(obj);
            // Appends this read-writer's assembly-qualified name to whatever the base class
            // listed, so entries add up along the inheritance chain.
            depList.Add(typeof(AnimatedGaugeBarReadWriter).AssemblyQualifiedName);
            return depList;
        }
    }
}
