/*
 * Extends the group-control serialization of GroupControlReadWriter with a border made of four int
 * widths and an RGBA colour. Read and Write each call the base first and then handle the border
 * fields in the same order. They do so only when ParisObject.SerializingScope is All or Instance.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Graphics;
using static CalteRia.Graphics.Renderer;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer
{
    public class BorderedGroupControlReadWriter : GroupControlReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Menu.Control.BorderedGroupControl";
        }

        public override int VERSION
        {
            get { return -86444204; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new BorderedGroupControl();
            }
            // The base reads its part of the stream first, so the border fields follow it, just as
            // Write lays them out.
            base.Read(reader, ref obj);

            BorderedGroupControl casted = (BorderedGroupControl)obj;
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All
            || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {
                // Border fields are stored in the order Bottom, Color, Left, Right, Top, not in
                // screen order; Write uses the same sequence, so any change must be made on both
                // sides.
                casted.BorderBottom = reader.ReadInt32();
                // The colour takes four bytes, R then G then B then A, between BorderBottom and
                // BorderLeft.
                byte borderColorR = reader.ReadByte();
                byte borderColorG = reader.ReadByte();
                byte borderColorB = reader.ReadByte();
                byte borderColorA = reader.ReadByte();
                casted.BorderColor = new Color(borderColorR, borderColorG, borderColorB, borderColorA);
                casted.BorderLeft = reader.ReadInt32();
                casted.BorderRight = reader.ReadInt32();
                casted.BorderTop = reader.ReadInt32();
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            BorderedGroupControl casted = (BorderedGroupControl)obj;
            if (ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All
            || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance)
            {
                writer.Write(casted.BorderBottom);
                writer.Write(casted.BorderColor.R);
                writer.Write(casted.BorderColor.G);
                writer.Write(casted.BorderColor.B);
                writer.Write(casted.BorderColor.A);
                writer.Write(casted.BorderLeft);
                writer.Write(casted.BorderRight);
                writer.Write(casted.BorderTop);
            }

        }

        public override List<string> GetDependencies(object obj)
        {
            BorderedGroupControl casted = (BorderedGroupControl)obj;
            List<string> depList = base.GetDependencies(obj);
            // Extends the base dependency list with this read-writer's assembly-qualified name.
            depList.Add(typeof(BorderedGroupControlReadWriter).AssemblyQualifiedName);
            return depList;
        }
    }
}
