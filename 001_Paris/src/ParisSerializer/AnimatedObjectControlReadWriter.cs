/*
 * Reads and writes an AnimatedObjectControl as binary on top of MenuObjectReadWriter, with the
 * base class handling its fields before this one does. The control's own fields, including a
 * colour stored as four bytes, are only touched when ParisObject.SerializingScope is All or
 * Instance. Read must consume them in exactly the order Write emits them.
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
    public class AnimatedObjectControlReadWriter : MenuObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Menu.Control.AnimatedObjectControl";
        }

        public override int VERSION
        {
            get { return -954415919; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new AnimatedObjectControl();
            }
            // Base data comes before the control's fields, because Write also calls the base
            // first.
            base.Read(reader, ref obj);

            AnimatedObjectControl casted = (AnimatedObjectControl)obj;
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All
            || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {
                casted.AnimationPath = reader.ReadString();
                casted.LeftRight = reader.ReadBoolean();
                casted.MobileScale = reader.ReadBoolean();
                casted.Palette = reader.ReadInt32();
                casted.Scale = reader.ReadSingle();
                casted.StartAnim = (AnimationID)BinaryContentManager.Singleton.Read(reader);
                // StartAnimColor is stored as four single bytes in R, G, B, A order. For example,
                // (255, 0, 0, 128) becomes the bytes FF 00 00 80 and is rebuilt with the same byte
                // constructor.
                byte startAnimColorR = reader.ReadByte();
                byte startAnimColorG = reader.ReadByte();
                byte startAnimColorB = reader.ReadByte();
                byte startAnimColorA = reader.ReadByte();
                casted.StartAnimColor = new Color(startAnimColorR, startAnimColorG, startAnimColorB, startAnimColorA);
                casted.StartAnimFrame = reader.ReadInt32();
                casted.StartHorizontalFlipped = reader.ReadBoolean();
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            AnimatedObjectControl casted = (AnimatedObjectControl)obj;
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All
            || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {
                // A null AnimationPath is written as an empty string because BinaryWriter cannot
                // write a null string, so it reads back as "".
                writer.Write(casted.AnimationPath == null ? "" : casted.AnimationPath);
                writer.Write(casted.LeftRight);
                writer.Write(casted.MobileScale);
                writer.Write(casted.Palette);
                writer.Write(casted.Scale);
                // The animation reference is encoded by the shared BinaryContentManager and must
                // be read back with its Read at the same position.
                BinaryContentManager.Singleton.Save(writer, casted.StartAnim);
                writer.Write(casted.StartAnimColor.R);
                writer.Write(casted.StartAnimColor.G);
                writer.Write(casted.StartAnimColor.B);
                writer.Write(casted.StartAnimColor.A);
                writer.Write(casted.StartAnimFrame);
                writer.Write(casted.StartHorizontalFlipped);
            }

        }

        public override List<string> GetDependencies(object obj)
        {
            AnimatedObjectControl casted = (AnimatedObjectControl)obj;
            List<string> depList = base.GetDependencies(obj);
            // Adds this read-writer's type name to the list gathered by the base class.
            depList.Add(typeof(AnimatedObjectControlReadWriter).AssemblyQualifiedName);
            return depList;
        }
    }
}
