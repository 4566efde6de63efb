/*
 * Links GameCamera2d to the binary format without adding fields of its own: Read and Write defer
 * wholly to GameObject2dReadWriter, so a camera's bytes are whatever the base writes for it. What
 * differs from the base is the instance created when obj is null, the linked class name, the
 * VERSION constant and the extra dependency entry.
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
    public class GameCamera2dReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Scene.GameCamera2d";
        }

        public override int VERSION
        {
            get
            {
                return -252170820;
            }
        }

        public override void Read(System.IO.BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // Creating a GameCamera2d here before base.Read gives the base a non-null camera
                // to fill.
                obj = new global::CalteRia.Scene.GameCamera2d();
            }
            base.Read(reader, ref obj);
            global::CalteRia.Scene.GameCamera2d myObj = (global::CalteRia.Scene.GameCamera2d)obj;
        }

        public override void Write(System.IO.BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            global::CalteRia.Scene.GameCamera2d myObj = (global::CalteRia.Scene.GameCamera2d)obj;
        }
        public override System.Collections.Generic.List<string> GetDependencies(object obj)
        {
            global::CalteRia.Scene.GameCamera2d myObj = (global::CalteRia.Scene.GameCamera2d)obj;
            // The base list is extended with this read-writer's assembly-qualified name.
            List<string> temp = base.GetDependencies(obj);
            temp.Add(typeof(GameCamera2dReadWriter).AssemblyQualifiedName);
            return temp;
        }
    }
}
