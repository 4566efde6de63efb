/*
 * Serializes Paris.CheatManager on top of the GameMenu base layout, adding the heading and main
 * font settings as two Int32 values, 8 bytes in all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
namespace ParisSerializer
{
    public class CheatManagerReadWriter : GameMenuReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "Paris.CheatManager";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return -1100162993;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // Created only when no instance is passed, before the GameMenu base reads its
                // fields into it.
                obj = new Paris.CheatManager();
            }
            base.Read(reader, ref obj);
            Paris.CheatManager serObj = ((Paris.CheatManager)(obj));
            // The heading font comes first, then the main font, and Write uses the same order.
            // Swapping the order on only one side would load each font into the other's field.
            serObj.CheatMenuHeadingFont = reader.ReadInt32();
            serObj.CheatMenuMainFont = reader.ReadInt32();
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            Paris.CheatManager serObj = ((Paris.CheatManager)(obj));
            writer.Write(serObj.CheatMenuHeadingFont);
            writer.Write(serObj.CheatMenuMainFont);
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            Paris.CheatManager serObj = ((Paris.CheatManager)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.CheatManagerReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
