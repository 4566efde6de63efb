/*
 * Serializes the AnimationMessage layer, which adds no fields of its own. Read and Write only pass
 * through to BinaryReadWriter, and GetDependencies appends this read-writer's name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
namespace ParisSerializer
{
    public class AnimationMessageReadWriter : BinaryReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.AnimationMessage";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return 1192917332;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            // No instance is created here, so obj must already hold an AnimationMessage. The
            // subclass read-writers arrange this before they call this method.
            base.Read(reader, ref obj);
            // The cast throws InvalidCastException if obj is of some other type.
            CalteRia.AnimationMessage serObj = ((CalteRia.AnimationMessage)(obj));
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.AnimationMessage serObj = ((CalteRia.AnimationMessage)(obj));
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.AnimationMessage serObj = ((CalteRia.AnimationMessage)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            dependencies.Add(typeof(ParisSerializer.AnimationMessageReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
