/*
 * Serializes a WaypointContainer after its GameObject2dReadWriter part. Its waypoint list is
 * stored only when ParisObject.SerializingScope is Instance or All, as a count followed by each
 * WaypointInfo saved through BinaryContentManager.Singleton. Under Class scope nothing beyond the
 * base data is read or written, and Waypoints is left as it was.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Gameplay;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class WaypointContainerReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Gameplay.WaypointContainer";
        }

        public override int VERSION { get { return 1219685438; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) { obj = new WaypointContainer(); }
            base.Read(reader, ref obj);

            WaypointContainer data = (WaypointContainer)obj;
            if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
            {
                int count3_ = reader.ReadInt32();
                for(int i3_ = 0; i3_ < count3_; i3_++)
                {
                    // Waypoints are appended to the existing list. The cast throws
                    // InvalidCastException if the manager returns another type.
                    WaypointInfo value3_ = (WaypointInfo)BinaryContentManager.Singleton.Read( reader);
                    data.Waypoints.Add(value3_);
                }
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            WaypointContainer data = (WaypointContainer)obj;
            // This condition must stay identical to the one in Read, since the stream carries no
            // marker telling the reader whether the list was written.
            if(ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.Instance || ParisObject.SerializingScope == GameObjectAttributes.PropertyScope.All)
            {
                writer.Write(data.Waypoints.Count);
                for(int i12_ = 0; i12_ < data.Waypoints.Count; i12_++)
                {
                    BinaryContentManager.Singleton.Save( writer, data.Waypoints[i12_]);
                }
            }
        }

        public override List<string> GetDependencies(object obj)
        {
            WaypointContainer data = (WaypointContainer)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(WaypointContainerReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}
