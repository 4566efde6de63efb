/*
 * Serializes CameraFadeCutsceneAction after the CutsceneAction base: the duration as a float, the
 * fade color as four bytes, and the fade type as an Int32. GetDependencies also lists FadeType,
 * because the stream holds its numeric values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia.Cutscenes;
namespace ParisSerializer
{
    public class CameraFadeCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.CameraFadeCutsceneAction";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return -1206759377;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // Created only when the caller supplies no instance.
                obj = new CalteRia.Cutscenes.CameraFadeCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.CameraFadeCutsceneAction serObj = ((CalteRia.Cutscenes.CameraFadeCutsceneAction)(obj));
            serObj.Duration = reader.ReadSingle();
            // The color is read one byte per channel in R, G, B, A order, matching Write. For
            // example, bytes 255, 0, 0, 255 give opaque red.
            byte fadeColorR = reader.ReadByte();
            byte fadeColorG = reader.ReadByte();
            byte fadeColorB = reader.ReadByte();
            byte fadeColorA = reader.ReadByte();
            serObj.FadeColor = new Microsoft.Xna.Framework.Color(fadeColorR, fadeColorG, fadeColorB, fadeColorA);
            // The integer is cast to FadeType without any range check.
            serObj.FadeType = ((CalteRia.Cutscenes.FadeType)(reader.ReadInt32()));
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.CameraFadeCutsceneAction serObj = ((CalteRia.Cutscenes.CameraFadeCutsceneAction)(obj));
            writer.Write(serObj.Duration);
            writer.Write(serObj.FadeColor.R);
            writer.Write(serObj.FadeColor.G);
            writer.Write(serObj.FadeColor.B);
            writer.Write(serObj.FadeColor.A);
            // The enum is written as its underlying Int32, 4 bytes, after the color.
            writer.Write(((System.Int32)(serObj.FadeType)));
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Cutscenes.CameraFadeCutsceneAction serObj = ((CalteRia.Cutscenes.CameraFadeCutsceneAction)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.CameraFadeCutsceneActionReadWriter).AssemblyQualifiedName);
            dependencies.Add(typeof(CalteRia.Cutscenes.FadeType).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
