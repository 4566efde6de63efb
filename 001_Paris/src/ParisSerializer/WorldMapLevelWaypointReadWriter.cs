/*
 * Adds one string, StageName, to the data WorldMapWaypointReadWriter already stores for a
 * Paris.Game.Menu.WorldMapLevelWaypoint. The field is present only under the Instance or All
 * serializing scope. Base data always comes before it, so the reader and the writer must each call
 * their base method first.
 */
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
    public class WorldMapLevelWaypointReadWriter : WorldMapWaypointReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Menu.WorldMapLevelWaypoint";
        }

        public override int VERSION
        {
            get { return -1904142669; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Paris.Game.Menu.WorldMapLevelWaypoint();
            }
            base.Read(reader, ref obj);
            Paris.Game.Menu.WorldMapLevelWaypoint worldMapLevelWaypoint = (Paris.Game.Menu.WorldMapLevelWaypoint)obj;
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                // A stage name stored from null comes back as an empty string, so code reading it
                // cannot tell the two apart.
                worldMapLevelWaypoint.StageName = reader.ReadString();
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Menu.WorldMapLevelWaypoint worldMapLevelWaypoint = (Paris.Game.Menu.WorldMapLevelWaypoint)obj;
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                // The null check avoids BinaryWriter.Write(string) throwing ArgumentNullException.
                writer.Write(worldMapLevelWaypoint.StageName == null ? "" : worldMapLevelWaypoint.StageName);
            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Menu.WorldMapLevelWaypoint worldMapLevelWaypoint = (Paris.Game.Menu.WorldMapLevelWaypoint)obj;
            List<string> dependencyList = base.GetDependencies(obj);
            // The dependency list is the base list plus this read-writer's assembly-qualified
            // name.
            dependencyList.Add(typeof(WorldMapLevelWaypointReadWriter).AssemblyQualifiedName);
            return dependencyList;
        }
    }
}
