/*
 * Serializes CreditsCutsceneCast after the CutsceneCast base: the font, handled by
 * BinaryContentManager.Singleton, then two Vector3 values, LastPosition and Position, as three
 * floats each. Both vectors use the same X, Y, Z layout, so only their relative order tells them
 * apart in the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia.Cutscenes;
namespace ParisSerializer
{
    public class CreditsCutsceneCastReadWriter : CutsceneCastReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Cutscenes.CreditsCutsceneCast";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return 1155683778;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // Created only when the caller passes no instance.
                obj = new CalteRia.Cutscenes.CreditsCutsceneCast();
            }
            base.Read(reader, ref obj);
            CalteRia.Cutscenes.CreditsCutsceneCast serObj = ((CalteRia.Cutscenes.CreditsCutsceneCast)(obj));
            // The content manager reads the font in whatever format its Save wrote, and the result
            // is cast to FontID.
            serObj.Font = ((CalteRia.Graphics.Font.FontID)(CalteRia.BinaryContentManager.Singleton.Read(reader)));
            // LastPosition is read first, 12 bytes, then Position, 12 bytes, matching Write.
            float lastPositionX = reader.ReadSingle();
            float lastPositionY = reader.ReadSingle();
            float lastPositionZ = reader.ReadSingle();
            serObj.LastPosition = new Microsoft.Xna.Framework.Vector3(lastPositionX, lastPositionY, lastPositionZ);
            float positionX = reader.ReadSingle();
            float positionY = reader.ReadSingle();
            float positionZ = reader.ReadSingle();
            serObj.Position = new Microsoft.Xna.Framework.Vector3(positionX, positionY, positionZ);
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Cutscenes.CreditsCutsceneCast serObj = ((CalteRia.Cutscenes.CreditsCutsceneCast)(obj));
            // The font goes first, ahead of both vectors, so Read hands the stream to the content
            // manager before it reads any floats.
            CalteRia.BinaryContentManager.Singleton.Save(writer, serObj.Font, null);
            writer.Write(serObj.LastPosition.X);
            writer.Write(serObj.LastPosition.Y);
            writer.Write(serObj.LastPosition.Z);
            writer.Write(serObj.Position.X);
            writer.Write(serObj.Position.Y);
            writer.Write(serObj.Position.Z);
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Cutscenes.CreditsCutsceneCast serObj = ((CalteRia.Cutscenes.CreditsCutsceneCast)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.CreditsCutsceneCastReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
