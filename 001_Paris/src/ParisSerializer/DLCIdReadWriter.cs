/*
 * Serializes Paris.DLCId as the CollectionID base data followed by one ID string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
namespace ParisSerializer
{
    public class DLCIdReadWriter : CollectionIDReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "Paris.DLCId";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return 541258669;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // Created only when no instance is supplied, so base.Read fills the concrete
                // DLCId.
                obj = new Paris.DLCId();
            }
            base.Read(reader, ref obj);
            Paris.DLCId serObj = ((Paris.DLCId)(obj));
            // ReadString consumes the length-prefixed string from Write. An ID that was null when
            // saved loads as an empty string.
            serObj.ID = reader.ReadString();
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            Paris.DLCId serObj = ((Paris.DLCId)(obj));
            // BinaryWriter.Write(string) rejects null, so a null ID is stored as an empty string.
            writer.Write((serObj.ID == null ? "" : serObj.ID));
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            Paris.DLCId serObj = ((Paris.DLCId)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.DLCIdReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
