/*
 * Links ReloadableTexture to the binary serializer without adding fields of its own. Read creates
 * an instance when none is given and leaves the whole stream to ParisObjectReadWriter, and Write
 * only calls the base.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using static CalteRia.Graphics.Renderer;
using System.Collections.Generic;
using System.IO;

namespace ParisSerializer
{
    public class ReloadableTextureReadWriter : ParisObjectReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Graphics.ReloadableTexture";
        }

        public override int VERSION
        {
            get { return 755591663; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new ReloadableTexture();
            }
            base.Read(reader, ref obj);

            // The cast stores nothing, but it throws InvalidCastException if an object of another
            // type was passed in.
            ReloadableTexture casted = (ReloadableTexture)obj;
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            ReloadableTexture casted = (ReloadableTexture)obj;
        }

        public override List<string> GetDependencies(object obj)
        {
            ReloadableTexture casted = (ReloadableTexture)obj;
            List<string> depList = base.GetDependencies(obj);
            // Appends this read-writer's type name to the base dependency list.
            depList.Add(typeof(ReloadableTextureReadWriter).AssemblyQualifiedName);
            return depList;
        }
    }
}
