/*
 * Stores a WaypointInfo as its base data followed by three Single values: Position.X, Position.Y
 * and Tolerance, 12 bytes in all.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Gameplay;
using System.IO;
using System.Collections.Generic;

namespace ParisSerializer
{
    public class WaypointInfoReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.Gameplay.WaypointInfo";
        }

        public override int VERSION { get { return 1130365235; } }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // A new WaypointInfo is made only when obj is null; otherwise the passed instance is
            // overwritten field by field.
            if (obj == null) { obj = new WaypointInfo(); }
            base.Read(reader, ref obj);

            WaypointInfo data = (WaypointInfo)obj;
            // Example: a waypoint at (10.5, 4) with tolerance 2 is read as 10.5, 4 and 2 in that
            // order, the same order Write emits them.
            float _x = reader.ReadSingle();
            float _y = reader.ReadSingle();
            data.Position = new Vector2(_x,_y);
            data.Tolerance = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);

            WaypointInfo data = (WaypointInfo)obj;
            writer.Write(data.Position.X);
            writer.Write(data.Position.Y);
            writer.Write(data.Tolerance);
        }

        public override List<string> GetDependencies(object obj)
        {
            WaypointInfo data = (WaypointInfo)obj;
            var results = base.GetDependencies(obj);
            results.Add(typeof(WaypointInfoReadWriter).AssemblyQualifiedName);
            return results;
        }
    }
}
