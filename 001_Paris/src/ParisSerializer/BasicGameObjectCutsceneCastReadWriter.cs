/*
 * Serializes BasicGameObjectCutsceneCast after the CutsceneCast base: the alpha as a float, the
 * flip and visibility flags as one byte each, then the position as three floats. That gives 4 + 1
 * + 1 + 12 = 18 bytes after the base data. Read pulls the same fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia.Cutscenes;
namespace ParisSerializer
{
    public class BasicGameObjectCutsceneCastReadWriter : CutsceneCastReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.BasicGameObjectCutsceneCast";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return -1378857064;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            // This Read creates no instance. obj must already be set by the caller or a subclass;
            // otherwise the field assignments below fail on a null reference.
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.BasicGameObjectCutsceneCast serObj = ((CalteRia.Cutscenes.BasicGameObjectCutsceneCast)(obj));
            serObj.Alpha = reader.ReadSingle();
            serObj.HorizontalFlipped = reader.ReadBoolean();
            serObj.IsVisible = reader.ReadBoolean();
            float positionX = reader.ReadSingle();
            float positionY = reader.ReadSingle();
            float positionZ = reader.ReadSingle();
            // The three floats are rebuilt into a new Vector3, which is assigned as a whole.
            serObj.Position = new Microsoft.Xna.Framework.Vector3(positionX, positionY, positionZ);
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.BasicGameObjectCutsceneCast serObj = ((CalteRia.Cutscenes.BasicGameObjectCutsceneCast)(obj));
            writer.Write(serObj.Alpha);
            writer.Write(serObj.HorizontalFlipped);
            writer.Write(serObj.IsVisible);
            // Written X, Y, Z to match the read order above.
            writer.Write(serObj.Position.X);
            writer.Write(serObj.Position.Y);
            writer.Write(serObj.Position.Z);
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Cutscenes.BasicGameObjectCutsceneCast serObj = ((CalteRia.Cutscenes.BasicGameObjectCutsceneCast)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.BasicGameObjectCutsceneCastReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
