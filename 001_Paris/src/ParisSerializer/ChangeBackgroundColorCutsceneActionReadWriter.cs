/*
 * Serializes ChangeBackgroundColorCutsceneAction. After the CutsceneAction base data it stores
 * only the background color, as four bytes in R, G, B, A order. Read rebuilds the color from those
 * bytes, so both methods must keep the same channel order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia.Cutscenes;
namespace ParisSerializer
{
    public class ChangeBackgroundColorCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.ChangeBackgroundColorCutsceneAction";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return 34804463;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // A new instance is made only when obj is null; otherwise the passed object is
                // filled in place.
                obj = new CalteRia.Cutscenes.ChangeBackgroundColorCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.ChangeBackgroundColorCutsceneAction serObj = ((CalteRia.Cutscenes.ChangeBackgroundColorCutsceneAction)(obj));
            byte backgroundColorR = reader.ReadByte();
            byte backgroundColorG = reader.ReadByte();
            byte backgroundColorB = reader.ReadByte();
            byte backgroundColorA = reader.ReadByte();
            // Each channel is a full byte, so the stored color round-trips exactly, and 4 bytes
            // follow the base data.
            serObj.BackgroundColor = new Microsoft.Xna.Framework.Color(backgroundColorR, backgroundColorG, backgroundColorB, backgroundColorA);
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.ChangeBackgroundColorCutsceneAction serObj = ((CalteRia.Cutscenes.ChangeBackgroundColorCutsceneAction)(obj));
            // Each Write(byte) call emits exactly one byte, so the four channels take 4 bytes in
            // this order.
            writer.Write(serObj.BackgroundColor.R);
            writer.Write(serObj.BackgroundColor.G);
            writer.Write(serObj.BackgroundColor.B);
            writer.Write(serObj.BackgroundColor.A);
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Cutscenes.ChangeBackgroundColorCutsceneAction serObj = ((CalteRia.Cutscenes.ChangeBackgroundColorCutsceneAction)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.ChangeBackgroundColorCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
