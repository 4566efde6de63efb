/*
 * Has the same shape as AnimationAudioMessageReadWriter, adding only the Data string after the
 * AnimationMessage fields.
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
    /// Serializes CalteRia.AnimationStringMessage: the AnimationMessage fields followed by the
    /// Data string.
    /// </summary>
    public class AnimationStringMessageReadWriter : AnimationMessageReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.AnimationStringMessage";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return 1016266979;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // The concrete type must exist before base.Read, because
                // AnimationMessageReadWriter creates no instance.
                obj = new CalteRia.AnimationStringMessage();
            }
            base.Read(reader, ref obj);
            CalteRia.AnimationStringMessage serObj = ((CalteRia.AnimationStringMessage)(obj));
            // Reads the length-prefixed string that Write stored. Data that was null when written
            // comes back as an empty string.
            serObj.Data = reader.ReadString();
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.AnimationStringMessage serObj = ((CalteRia.AnimationStringMessage)(obj));
            // Null is written as an empty string because BinaryWriter.Write(string) throws
            // ArgumentNullException on null.
            writer.Write((serObj.Data == null ? "" : serObj.Data));
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.AnimationStringMessage serObj = ((CalteRia.AnimationStringMessage)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.AnimationStringMessageReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
