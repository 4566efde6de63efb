using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
namespace ParisSerializer
{
    /// <summary>
    /// Serializes CalteRia.Audio.SoundID as the collection ID fields plus one ID string, the
    /// same layout as DLCIdReadWriter.
    /// </summary>
    public class SoundIDReadWriter : CollectionIDReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Audio.SoundID";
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
                obj = new CalteRia.Audio.SoundID();
            }
            base.Read(reader, ref obj);
            CalteRia.Audio.SoundID serObj = ((CalteRia.Audio.SoundID)(obj));
            serObj.ID = reader.ReadString();
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Audio.SoundID serObj = ((CalteRia.Audio.SoundID)(obj));
            // A null ID is written as an empty string because BinaryWriter.Write(string) throws on
            // null. ReadString never returns null, so a loaded ID is never null.
            writer.Write((serObj.ID == null ? "" : serObj.ID));
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Audio.SoundID serObj = ((CalteRia.Audio.SoundID)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.SoundIDReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
