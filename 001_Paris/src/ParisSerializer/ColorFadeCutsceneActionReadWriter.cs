/*
 * Serializes ColorFadeCutsceneAction after the CutsceneAction base: a float duration followed by
 * the target color as four bytes. The layout matches the first two fields of
 * CameraFadeCutsceneActionReadWriter but has no fade type after the color.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia.Cutscenes;
namespace ParisSerializer
{
    public class ColorFadeCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.ColorFadeCutsceneAction";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return 491393147;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // An instance is created only when obj is null.
                obj = new CalteRia.Cutscenes.ColorFadeCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.ColorFadeCutsceneAction serObj = ((CalteRia.Cutscenes.ColorFadeCutsceneAction)(obj));
            // Duration is read before the color because Write stores it first. That is a 4-byte
            // float, then bytes R, G, B, A, 8 bytes in all after the base data.
            serObj.Duration = reader.ReadSingle();
            byte targetColorR = reader.ReadByte();
            byte targetColorG = reader.ReadByte();
            byte targetColorB = reader.ReadByte();
            byte targetColorA = reader.ReadByte();
            // The four channel bytes are combined into a new Color, which is assigned as a whole.
            serObj.TargetColor = new Microsoft.Xna.Framework.Color(targetColorR, targetColorG, targetColorB, targetColorA);
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.ColorFadeCutsceneAction serObj = ((CalteRia.Cutscenes.ColorFadeCutsceneAction)(obj));
            writer.Write(serObj.Duration);
            writer.Write(serObj.TargetColor.R);
            writer.Write(serObj.TargetColor.G);
            writer.Write(serObj.TargetColor.B);
            writer.Write(serObj.TargetColor.A);
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Cutscenes.ColorFadeCutsceneAction serObj = ((CalteRia.Cutscenes.ColorFadeCutsceneAction)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.ColorFadeCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
