/*
 * Adds one string, SoundFilename, after the AnimationMessage data, and Read and Write must keep
 * that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
namespace ParisSerializer
{
    /// <summary>
    /// Serializes CalteRia.AnimationAudioMessage: the AnimationMessage fields, then the sound
    /// file name.
    /// </summary>
    public class AnimationAudioMessageReadWriter : AnimationMessageReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.AnimationAudioMessage";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return -1916871297;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // The concrete type is created before base.Read, so AnimationMessageReadWriter,
                // which creates nothing itself, can cast obj.
                obj = new CalteRia.AnimationAudioMessage();
            }
            base.Read(reader, ref obj);
            CalteRia.AnimationAudioMessage serObj = ((CalteRia.AnimationAudioMessage)(obj));
            // ReadString reads the length-prefixed string written below. A name that was null when
            // written comes back as an empty string, not null.
            serObj.SoundFilename = reader.ReadString();
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.AnimationAudioMessage serObj = ((CalteRia.AnimationAudioMessage)(obj));
            // BinaryWriter.Write(string) throws on null, so a null name is replaced by an empty
            // string.
            writer.Write((serObj.SoundFilename == null ? "" : serObj.SoundFilename));
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.AnimationAudioMessage serObj = ((CalteRia.AnimationAudioMessage)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.AnimationAudioMessageReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
