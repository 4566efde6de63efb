/*
 * Serializes BlockForeverCutsceneAction: the CutsceneAction base data, then IsBlocking again as a
 * single boolean byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia.Cutscenes;
namespace ParisSerializer
{
    public class BlockForeverCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.BlockForeverCutsceneAction";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return 1276645750;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // An instance is created only when none is passed in.
                obj = new CalteRia.Cutscenes.BlockForeverCutsceneAction();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.BlockForeverCutsceneAction serObj = ((CalteRia.Cutscenes.BlockForeverCutsceneAction)(obj));
            // The base Read has already set IsBlocking from its own byte. This second value, read
            // after it, is the one the object keeps.
            serObj.IsBlocking = reader.ReadBoolean();
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.BlockForeverCutsceneAction serObj = ((CalteRia.Cutscenes.BlockForeverCutsceneAction)(obj));
            // IsBlocking is therefore written twice, once by the base and once here, and Read must
            // consume both bytes to stay aligned.
            writer.Write(serObj.IsBlocking);
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Cutscenes.BlockForeverCutsceneAction serObj = ((CalteRia.Cutscenes.BlockForeverCutsceneAction)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.BlockForeverCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
