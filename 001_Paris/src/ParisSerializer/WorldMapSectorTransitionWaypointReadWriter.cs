/*
 * Adds one handle, DestinationWaypoint, to the WorldMapWaypointReadWriter data of a
 * Paris.Game.Menu.WorldMapSectorTransitionWaypoint. The handle's Guid is stored as text and parsed
 * back into a new GameObjectHandle, only under the Instance or All serializing scope.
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
    public class WorldMapSectorTransitionWaypointReadWriter : WorldMapWaypointReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Menu.WorldMapSectorTransitionWaypoint";
        }

        public override int VERSION
        {
            get { return 15539444; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Paris.Game.Menu.WorldMapSectorTransitionWaypoint();
            }
            base.Read(reader, ref obj);
            Paris.Game.Menu.WorldMapSectorTransitionWaypoint worldMapSectorTransitionWaypoint = (Paris.Game.Menu.WorldMapSectorTransitionWaypoint)obj;
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                // The Guid text from Write is parsed with new Guid(string), which throws
                // FormatException for text that is not a Guid. A stream out of step with Write
                // therefore fails here.
                worldMapSectorTransitionWaypoint.DestinationWaypoint = new CalteRia.GameObject.GameObjectHandle(new Guid(reader.ReadString()));
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Menu.WorldMapSectorTransitionWaypoint worldMapSectorTransitionWaypoint = (Paris.Game.Menu.WorldMapSectorTransitionWaypoint)obj;
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                // Only the Id is stored; Read builds a new handle from it rather than restoring
                // any other state of the handle.
                writer.Write(worldMapSectorTransitionWaypoint.DestinationWaypoint.Id.ToString());
            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Menu.WorldMapSectorTransitionWaypoint worldMapSectorTransitionWaypoint = (Paris.Game.Menu.WorldMapSectorTransitionWaypoint)obj;
            List<string> dependencyList = base.GetDependencies(obj);
            // Base dependencies come first, then this read-writer's name.
            dependencyList.Add(typeof(WorldMapSectorTransitionWaypointReadWriter).AssemblyQualifiedName);
            return dependencyList;
        }
    }
}
