/*
 * Links Paris.Game.Menu.WorldMapVehicleTransitionWaypoint to WorldMapWaypointReadWriter with no
 * fields of its own. Read creates the object when none is passed and lets the base fill it, Write
 * defers to the base, and GetDependencies adds this read-writer's name.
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
    public class WorldMapVehicleTransitionWaypointReadWriter : WorldMapWaypointReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Menu.WorldMapVehicleTransitionWaypoint";
        }

        public override int VERSION
        {
            get { return -1833768498; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                // A null target gets a new WorldMapVehicleTransitionWaypoint, so base.Read
                // receives an object of this derived type.
                obj = new Paris.Game.Menu.WorldMapVehicleTransitionWaypoint();
            }
            base.Read(reader, ref obj);
            Paris.Game.Menu.WorldMapVehicleTransitionWaypoint worldMapVehicleTransitionWaypoint = (Paris.Game.Menu.WorldMapVehicleTransitionWaypoint)obj;
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Menu.WorldMapVehicleTransitionWaypoint worldMapVehicleTransitionWaypoint = (Paris.Game.Menu.WorldMapVehicleTransitionWaypoint)obj;
        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Menu.WorldMapVehicleTransitionWaypoint worldMapVehicleTransitionWaypoint = (Paris.Game.Menu.WorldMapVehicleTransitionWaypoint)obj;
            List<string> dependencyList = base.GetDependencies(obj);
            // The list grows by one entry, this read-writer's assembly-qualified name.
            dependencyList.Add(typeof(WorldMapVehicleTransitionWaypointReadWriter).AssemblyQualifiedName);
            return dependencyList;
        }
    }
}
