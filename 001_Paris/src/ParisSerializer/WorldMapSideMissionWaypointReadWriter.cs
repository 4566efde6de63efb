/*
 * Serialises a Paris.Game.Menu.WorldMapSideMissionWaypoint after its WorldMapWaypointReadWriter
 * base data. It stores which collectible type and which cameo NPC types the mission needs, the
 * icon and reveal animation settings, and the reward points. Enums go to the stream as Int32
 * values, null strings become empty, and the NPC list is a count followed by one Int32 per entry.
 * All of this is present only under the Instance or All serializing scope, in the same order on
 * both sides.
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
    public class WorldMapSideMissionWaypointReadWriter : WorldMapWaypointReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.Menu.WorldMapSideMissionWaypoint";
        }

        public override int VERSION
        {
            get { return 1116080724; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
            {
                obj = new Paris.Game.Menu.WorldMapSideMissionWaypoint();
            }
            base.Read(reader, ref obj);
            Paris.Game.Menu.WorldMapSideMissionWaypoint worldMapSideMissionWaypoint = (Paris.Game.Menu.WorldMapSideMissionWaypoint)obj;
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                // The collectible type is cast back from Int32 without a range check.
                worldMapSideMissionWaypoint.CollectiblesTypeNeeded = (Paris.Game.Actor.SideMissionCollectible.SideMissionCollectibleType)reader.ReadInt32();
                worldMapSideMissionWaypoint.IconCompleteButNotClaimedAnimationSet = reader.ReadString();
                float pX = reader.ReadSingle();
                float pY = reader.ReadSingle();
                // The icon offset is two floats, X then Y.
                worldMapSideMissionWaypoint.IconCompleteButNotClaimedOffset = new Vector2(pX, pY);
                // The NPC list is an Int32 count then one Int32 per CameoType, so a list of two
                // types takes 4 + 2 × 4 = 12 bytes.
                int npcTypeNeededCount = reader.ReadInt32();
                for (int i = 0; i < npcTypeNeededCount; ++i)
                {
                    Paris.Game.Actor.CameoPickup.CameoType npcTypeNeededListValue = Paris.Game.Actor.CameoPickup.CameoType.Burne;
                    npcTypeNeededListValue = (Paris.Game.Actor.CameoPickup.CameoType)reader.ReadInt32();
                    // Values are appended to the existing NPCTypeNeeded list; nothing here clears
                    // it.
                    worldMapSideMissionWaypoint.NPCTypeNeeded.Add(npcTypeNeededListValue);
                }
                worldMapSideMissionWaypoint.RevealAnimationPath = reader.ReadString();
                worldMapSideMissionWaypoint.RewardPoints = reader.ReadInt32();
            }
        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.Menu.WorldMapSideMissionWaypoint worldMapSideMissionWaypoint = (Paris.Game.Menu.WorldMapSideMissionWaypoint)obj;
            if (ParisObject.SerializingScope == PropertyScope.Instance || ParisObject.SerializingScope == PropertyScope.All)
            {
                writer.Write((int)worldMapSideMissionWaypoint.CollectiblesTypeNeeded);
                writer.Write(worldMapSideMissionWaypoint.IconCompleteButNotClaimedAnimationSet == null ? "" : worldMapSideMissionWaypoint.IconCompleteButNotClaimedAnimationSet);
                writer.Write(worldMapSideMissionWaypoint.IconCompleteButNotClaimedOffset.X);
                writer.Write(worldMapSideMissionWaypoint.IconCompleteButNotClaimedOffset.Y);
                // The count comes first so Read knows how many enum values follow.
                writer.Write(worldMapSideMissionWaypoint.NPCTypeNeeded.Count);
                for (int i = 0; i < worldMapSideMissionWaypoint.NPCTypeNeeded.Count; ++i)
                {
                    // Each CameoType is stored as its underlying integer.
                    writer.Write((int)worldMapSideMissionWaypoint.NPCTypeNeeded[i]);
                }
                // Null strings are written as empty because BinaryWriter.Write(string) throws on
                // null.
                writer.Write(worldMapSideMissionWaypoint.RevealAnimationPath == null ? "" : worldMapSideMissionWaypoint.RevealAnimationPath);
                writer.Write(worldMapSideMissionWaypoint.RewardPoints);
            }
        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.Menu.WorldMapSideMissionWaypoint worldMapSideMissionWaypoint = (Paris.Game.Menu.WorldMapSideMissionWaypoint)obj;
            List<string> dependencyList = base.GetDependencies(obj);
            dependencyList.Add(typeof(WorldMapSideMissionWaypointReadWriter).AssemblyQualifiedName);
            // Both enum types whose values are written into the stream are listed alongside this
            // read-writer.
            dependencyList.Add(typeof(Paris.Game.Actor.SideMissionCollectible.SideMissionCollectibleType).AssemblyQualifiedName);
            dependencyList.Add(typeof(Paris.Game.Actor.CameoPickup.CameoType).AssemblyQualifiedName);
            return dependencyList;
        }
    }
}
