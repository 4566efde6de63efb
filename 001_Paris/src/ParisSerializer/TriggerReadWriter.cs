/*
 * Serializes a Trigger after its GameObject2dReadWriter part, choosing fields by the static
 * ParisObject.SerializingScope. Instance writes InstanceZone and the target handles, Class writes
 * ClassZone, and All writes both with the instance part first. Read and Write test the same
 * static, so it must hold the same value when the data is read as when it was written, or the
 * reader consumes the wrong fields.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Gameplay;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class TriggerReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Gameplay.Trigger";
        }

        public override int VERSION { get { return -1599435862; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new Trigger(); }
            base.Read(reader, ref obj);

            Trigger data = (Trigger)obj;
            // Example: written under Instance with two targets, this block holds 16 bytes of
            // rectangle, a count of 2 and two GUID strings, and the Class block is skipped.
            // Reading the same bytes under Class would instead take the rectangle bytes as
            // ClassZone.
            if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
            {
                int _x = reader.ReadInt32();
                int _y = reader.ReadInt32();
                int _width = reader.ReadInt32();
                int _height = reader.ReadInt32();
                data.InstanceZone = new Rectangle(_x,_y,_width,_height);
                int count1_ = reader.ReadInt32();
                for(int i1_ = 0; i1_ < count1_; i1_++)
                {
                    CalteRia.GameObject.GameObjectHandle value1_ = new CalteRia.GameObject.GameObjectHandle();
                    // Targets are stored as GUID text. new Guid throws FormatException if the
                    // string does not parse, which stops the read.
                    value1_ = new CalteRia.GameObject.GameObjectHandle(new System.Guid(reader.ReadString()));
                    data.Targets.Add(value1_);
                }
            }

            // ClassZone is read last, so under All it follows the target list.
            if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {
                int _x = reader.ReadInt32();
                int _y = reader.ReadInt32();
                int _width = reader.ReadInt32();
                int _height = reader.ReadInt32();
                data.ClassZone = new Rectangle(_x,_y,_width,_height);
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            Trigger data = (Trigger)obj;
            if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
            {
                writer.Write(data.InstanceZone.X);
                writer.Write(data.InstanceZone.Y);
                writer.Write(data.InstanceZone.Width);
                writer.Write(data.InstanceZone.Height);
                writer.Write(data.Targets.Count);
                for(int i9_ = 0; i9_ < data.Targets.Count; i9_++)
                {
                    // Id.ToString() uses the default GUID format, which the Guid(string)
                    // constructor in Read accepts.
                    writer.Write(data.Targets[i9_].Id.ToString());
                }
            }
            if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Class)
            {
                writer.Write(data.ClassZone.X);
                writer.Write(data.ClassZone.Y);
                writer.Write(data.ClassZone.Width);
                writer.Write(data.ClassZone.Height);
            }

        }

        public override List<string> GetDependencies(object obj)
        {
            Trigger data = (Trigger)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(TriggerReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}
