/*
 * Serializes AnimationCutsceneCast. After the CutsceneCast base fields it writes the alpha, the
 * animation set name, two flip flags, a Vector3 position, the flash-texture flag and the start
 * animation. The start animation goes through BinaryContentManager.Singleton, which writes and
 * reads that value in its own format, so its byte length is not fixed here. Every other field has
 * a fixed width except the string, and Read must consume them in exactly Write's order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia.Cutscenes;
namespace ParisSerializer
{
    public class AnimationCutsceneCastReadWriter : CutsceneCastReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.AnimationCutsceneCast";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return -449503879;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // Created only when no instance is passed in, before base.Read fills the inherited
                // fields.
                obj = new CalteRia.Cutscenes.AnimationCutsceneCast();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.AnimationCutsceneCast serObj = ((CalteRia.Cutscenes.AnimationCutsceneCast)(obj));
            serObj.Alpha = reader.ReadSingle();
            serObj.AnimationSet = reader.ReadString();
            serObj.HorizontalFlipped = reader.ReadBoolean();
            // Position is stored as three floats, X, Y, Z, 12 bytes in all, and rebuilt as a new
            // Vector3.
            float positionX = reader.ReadSingle();
            float positionY = reader.ReadSingle();
            float positionZ = reader.ReadSingle();
            serObj.Position = new Microsoft.Xna.Framework.Vector3(positionX, positionY, positionZ);
            serObj.RenderFlashTexture = reader.ReadBoolean();
            // The content manager returns an object, which is cast here to AnimationID. The cast
            // throws InvalidCastException if the manager returns some other type at this point.
            serObj.StartAnimation = ((CalteRia.Graphics.Animations.AnimationID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            serObj.StartHorizontalFlipped = reader.ReadBoolean();
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.AnimationCutsceneCast serObj = ((CalteRia.Cutscenes.AnimationCutsceneCast)(obj));
            writer.Write(serObj.Alpha);
            // A null AnimationSet is written as an empty string and reads back as empty.
            writer.Write((serObj.AnimationSet == null ? "" : serObj.AnimationSet));
            writer.Write(serObj.HorizontalFlipped);
            writer.Write(serObj.Position.X);
            writer.Write(serObj.Position.Y);
            writer.Write(serObj.Position.Z);
            writer.Write(serObj.RenderFlashTexture);
            CalteRia.BinaryContentManager.Singleton.Save(writer, serObj.StartAnimation, null);
            writer.Write(serObj.StartHorizontalFlipped);
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Cutscenes.AnimationCutsceneCast serObj = ((CalteRia.Cutscenes.AnimationCutsceneCast)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.AnimationCutsceneCastReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
