/*
 * Reads and writes the Actor2d layer of a serialized object: the base AnimatedGameObject fields go
 * first through the base class, then the collision box and two camera-bounds offsets. Read and
 * Write must visit fields in the same order and under the same scope test, because the stream
 * carries no field tags. GetDependencies adds this read-writer's type name to the base list.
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
    /// Serializes CalteRia.Actor2d. Its collision data is stored only when the serializing
    /// scope is Global or Scene.
    /// </summary>
    public class Actor2dReadWriter : AnimatedGameObjectReadWriter
    {
        // Called to get the name of the class handled
        public override string LinkedClass()
        {
            return "CalteRia.Actor2d";
        }
        // Class serializer version. Changes should update this value.
        public override int VERSION
        {
            get
            {
                return 975414185;
            }
        }
        public override void Read(BinaryReader reader, ref System.Object obj)
        { //WriteCodeReadMethod
            if (obj == null)
            {
                // When no instance is supplied, an Actor2d is created here before base.Read runs,
                // so the base class fills inherited fields on the concrete type.
                obj = new CalteRia.Actor2d();
            }
            base.Read(reader, ref obj);
            CalteRia.Actor2d serObj = ((CalteRia.Actor2d)(obj));
            // The scope is a static setting read at call time. If it differs between Write and
            // Read, the six Int32 values are either left unread or read out of the next object's
            // bytes.
            if (((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) 
                        || (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)))
            {
                int collisionboxX = reader.ReadInt32();
                int collisionboxY = reader.ReadInt32();
                int collisionboxWidth = reader.ReadInt32();
                int collisionboxHeight = reader.ReadInt32();
                // Rectangle takes X, Y, Width, Height in that order, which matches the write order
                // below.
                serObj.CollisionBox = new Microsoft.Xna.Framework.Rectangle(collisionboxX, collisionboxY, collisionboxWidth, collisionboxHeight);
                serObj.CollisionCameraBoundsOffsetHorizontal = reader.ReadInt32();
                serObj.CollisionCameraBoundsOffsetVertical = reader.ReadInt32();
            }
        }
        public override void Write(BinaryWriter writer, System.Object obj, bool writeType)
        { //WriteCodeWriteMethod
            base.Write(writer, obj, writeType);
            CalteRia.Actor2d serObj = ((CalteRia.Actor2d)(obj));
            if (((CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.All) 
                        || (CalteRia.ParisObject.SerializingScope == CalteRia.GameObjectAttributes.PropertyScope.Class)))
            {
                // Six Int32 values, 24 bytes, are appended only under scope All or Class.
                // Otherwise the Actor2d part adds nothing after the base data.
                writer.Write(serObj.CollisionBox.X);
                writer.Write(serObj.CollisionBox.Y);
                writer.Write(serObj.CollisionBox.Width);
                writer.Write(serObj.CollisionBox.Height);
                writer.Write(serObj.CollisionCameraBoundsOffsetHorizontal);
                writer.Write(serObj.CollisionCameraBoundsOffsetVertical);
            }
        }
        public override List<string> GetDependencies(System.Object obj)
        { //WriteDependencies
            CalteRia.Actor2d serObj = ((CalteRia.Actor2d)(obj));
            List<string> dependencies = base.GetDependencies(obj);
            // Adds this read-writer's assembly-qualified name to whatever the base chain returned.
            dependencies.Add(typeof(ParisSerializer.Actor2dReadWriter).AssemblyQualifiedName);
            return dependencies;
        }
    }
}
