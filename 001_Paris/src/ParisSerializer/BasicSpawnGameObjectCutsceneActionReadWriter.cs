/*
 * Serializes BasicSpawnGameObjectCutsceneAction after the CutsceneAction base: the target cast ID
 * as a GUID string, then the spawn position as three floats. Unlike most read-writers here it
 * creates no instance, so Read needs obj to be set already.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia.Cutscenes;
namespace ParisSerializer
{
    public class BasicSpawnGameObjectCutsceneActionReadWriter : CutsceneActionReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.BasicSpawnGameObjectCutsceneAction";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return -1287595185;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.BasicSpawnGameObjectCutsceneAction serObj = ((CalteRia.Cutscenes.BasicSpawnGameObjectCutsceneAction)(obj));
            // The GUID travels as text. new Guid(string) throws FormatException if the stored
            // string does not parse, for example if it is empty.
            serObj.SpawnTargetCastID = new System.Guid(reader.ReadString());
            float spawntargetpositionX = reader.ReadSingle();
            float spawntargetpositionY = reader.ReadSingle();
            float spawntargetpositionZ = reader.ReadSingle();
            serObj.SpawnTargetPosition = new Microsoft.Xna.Framework.Vector3(spawntargetpositionX, spawntargetpositionY, spawntargetpositionZ);
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.BasicSpawnGameObjectCutsceneAction serObj = ((CalteRia.Cutscenes.BasicSpawnGameObjectCutsceneAction)(obj));
            // Guid.ToString() gives the 36-character hyphenated form, which the Guid constructor
            // above parses back to the same value.
            writer.Write(serObj.SpawnTargetCastID.ToString());
            // Three floats, X, Y, Z, 12 bytes, in the order Read expects.
            writer.Write(serObj.SpawnTargetPosition.X);
            writer.Write(serObj.SpawnTargetPosition.Y);
            writer.Write(serObj.SpawnTargetPosition.Z);
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Cutscenes.BasicSpawnGameObjectCutsceneAction serObj = ((CalteRia.Cutscenes.BasicSpawnGameObjectCutsceneAction)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.BasicSpawnGameObjectCutsceneActionReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
