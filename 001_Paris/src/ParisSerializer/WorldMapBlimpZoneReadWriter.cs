/*
 * Serialises a Paris.Game.Menu.WorldMapBlimpZone after its GameObject2dReadWriter base data: a
 * dimension flag, a list of waypoint handles and an integer Rectangle zone. These fields exist in
 * the stream only when ParisObject.SerializingScope is Instance or All. Read consumes them in
 * exactly the order Write emits them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Paris;
using CalteRia;
using CalteRia.System;
using static CalteRia.GameObjectAttributes;
using Paris.Game;
using Microsoft.Xna.Framework;

namespace ParisSerializer
{
    public class WorldMapBlimpZoneReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Menu.WorldMapBlimpZone";
        }

        public override int VERSION
        {
            get { return 828379102; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Paris.Game.Menu.WorldMapBlimpZone();
            }
            base.Read(reader, ref obj);
            Paris.Game.Menu.WorldMapBlimpZone worldMapBlimpZone = (Paris.Game.Menu.WorldMapBlimpZone)obj;
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                worldMapBlimpZone.IsOnDimensionX = reader.ReadBoolean();
                {
                    // The waypoint list is an Int32 count followed by one Guid string per handle.
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; ++i)
                    {
                        CalteRia.GameObject.GameObjectHandle obj2 = new CalteRia.GameObject.GameObjectHandle();
                        // Each handle is rebuilt from the Guid text Write produced with
                        // Id.ToString(). Text that is not a valid Guid makes the Guid constructor
                        // throw FormatException.
                        obj2 = new CalteRia.GameObject.GameObjectHandle(new Guid(reader.ReadString()));
                        // New handles are appended to the existing TransitionWaypoints list.
                        worldMapBlimpZone.TransitionWaypoints.Add(obj2);
                    }
                }
                // The zone is four Int32 values in X, Y, Width, Height order, so Rectangle(10, 20,
                // 30, 40) takes 16 bytes.
                int pX = reader.ReadInt32();
                int pY = reader.ReadInt32();
                int pWidth = reader.ReadInt32();
                int pHeight = reader.ReadInt32();
                worldMapBlimpZone.Zone = new Rectangle(pX, pY, pWidth, pHeight);
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Menu.WorldMapBlimpZone worldMapBlimpZone = (Paris.Game.Menu.WorldMapBlimpZone)obj;
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                writer.Write(worldMapBlimpZone.IsOnDimensionX);
                // The count comes first so Read knows how many handles follow.
                writer.Write(worldMapBlimpZone.TransitionWaypoints.Count);
                for (int i = 0; i < worldMapBlimpZone.TransitionWaypoints.Count; ++i)
                {
                    // In the default Guid format this text is 36 characters, written with a length
                    // prefix.
                    writer.Write(worldMapBlimpZone.TransitionWaypoints[i].Id.ToString());
                }
                writer.Write(worldMapBlimpZone.Zone.X);
                writer.Write(worldMapBlimpZone.Zone.Y);
                writer.Write(worldMapBlimpZone.Zone.Width);
                writer.Write(worldMapBlimpZone.Zone.Height);
            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Menu.WorldMapBlimpZone worldMapBlimpZone = (Paris.Game.Menu.WorldMapBlimpZone)obj;
            List<string> dependencyList = base.GetDependencies(obj);
            dependencyList.Add(typeof(WorldMapBlimpZoneReadWriter).AssemblyQualifiedName);
            return dependencyList;
        }
    }
}
