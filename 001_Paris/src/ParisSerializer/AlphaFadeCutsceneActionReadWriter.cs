/*
 * Serializes AlphaFadeCutsceneAction as the CutsceneAction fields followed by the fade type and
 * duration. The enum is stored as its Int32 value, so Read casts the integer straight back, and C#
 * does not check that the number names a defined FadeType member.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia.Cutscenes;
namespace ParisSerializer
{
    public class AlphaFadeCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.AlphaFadeCutsceneAction";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return -1890318008;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // Created only when the caller passes null; otherwise the passed instance is
                // filled in place.
                obj = new CalteRia.Cutscenes.AlphaFadeCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.AlphaFadeCutsceneAction serObj = ((CalteRia.Cutscenes.AlphaFadeCutsceneAction)(obj));
            // Four bytes for the enum, then four for the float Duration; Write uses the same
            // order.
            serObj.AlphaFadeType = ((CalteRia.Cutscenes.FadeType)(reader.ReadInt32()));
            serObj.Duration = reader.ReadSingle();
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.AlphaFadeCutsceneAction serObj = ((CalteRia.Cutscenes.AlphaFadeCutsceneAction)(obj));
            writer.Write(((System.Int32)(serObj.AlphaFadeType)));
            writer.Write(serObj.Duration);
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Cutscenes.AlphaFadeCutsceneAction serObj = ((CalteRia.Cutscenes.AlphaFadeCutsceneAction)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.AlphaFadeCutsceneActionReadWriter).AssemblyQualifiedName);
            // FadeType is listed because the stream holds its numeric values.
            dependencies.Add(typeof(CalteRia.Cutscenes.FadeType).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
