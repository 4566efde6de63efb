/*
 * Extends the GameObject2d format for MenuObject with four anchor flags, stored as booleans in the
 * order bottom, center horizontal, center vertical, right. The flags are present only when
 * ParisObject.SerializingScope is All or Instance, so the scope in effect during Read has to match
 * the one used during Write or every byte after this point is misread. EndRead also lets the
 * MenuObject run its own EndRead on the reader after the base's.
 */
using System.IO;
using CalteRia;
using CalteRia.System.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ParisSerializer
{
    public class MenuObjectReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.MenuObject";
        }

        public override int VERSION
        {
            get
            {
                return -247550215;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Created before base.Read so GameObject2dReadWriter fills a MenuObject.
                obj = new global::CalteRia.MenuObject();
            }
            base.Read(reader, ref obj);
            global::CalteRia.MenuObject myObj = (global::CalteRia.MenuObject)obj;
            // Under any other scope the four booleans were not written, so none are read and the
            // anchors keep whatever values the object already has.
            if (global::CalteRia.ParisObject.SerializingScope == global::CalteRia.GameObjectAttributes.PropertyScope.All || global::CalteRia.ParisObject.SerializingScope == global::CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                myObj.AnchorBottom = reader.ReadBoolean();
                myObj.AnchorCenterHorizontal = reader.ReadBoolean();
                myObj.AnchorCenterVertical = reader.ReadBoolean();
                myObj.AnchorRight = reader.ReadBoolean();
            }
        }
        public override void EndRead(System.IO.BinaryReader reader, ref object obj)
        {
            // The base's EndRead runs first; only then does the menu object run its own EndRead.
            base.EndRead(reader, ref obj);
            global::CalteRia.MenuObject myObj = (global::CalteRia.MenuObject)obj;
            myObj.EndRead(reader);
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.MenuObject myObj = (global::CalteRia.MenuObject)obj;
            // Same scope test as in Read; both have to change together to keep the layout matched.
            if (global::CalteRia.ParisObject.SerializingScope == global::CalteRia.GameObjectAttributes.PropertyScope.All || global::CalteRia.ParisObject.SerializingScope == global::CalteRia.GameObjectAttributes.PropertyScope.Instance)
            {
                writer.Write(myObj.AnchorBottom);
                writer.Write(myObj.AnchorCenterHorizontal);
                writer.Write(myObj.AnchorCenterVertical);
                writer.Write(myObj.AnchorRight);
            }
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.MenuObject myObj = (global::CalteRia.MenuObject)obj;
            List<string> temp = base.GetDependencies(obj);
            temp.Add(typeof(MenuObjectReadWriter).AssemblyQualifiedName);
            return temp;
        }
    }
}
