/*
 * Serializes StageData, which mixes scalar fields with six counted collections. Each collection is
 * written as an Int32 count followed by its items. Cameo and collectible entries are stored inline
 * as an enum Int32 plus a Guid string, scene paths are plain strings, and challenge entries and
 * the TitleCardVO sound go through BinaryContentManager.Singleton. Read mirrors Write field for
 * field and appends each item to the collection already on the object, so it relies on those
 * collections being non-null.
 */
using CalteRia;
using System;
using System.Collections.Generic;
using System.IO;
namespace ParisSerializer
{
    public class StageDataReadWriter : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "Paris.Game.System.StageData";
        }

        public override int VERSION
        {
            get { return -1575755988; }
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new Paris.Game.System.StageData();
            base.Read(reader, ref obj);

            Paris.Game.System.StageData instancedObj = (Paris.Game.System.StageData)obj;
            instancedObj.ArcadeNextScenePath = (string)(reader.ReadString());
            // The count comes first, and a count of zero reads no entries. Entries are appended to
            // whatever CameoPickups already holds, so an object passed in with existing items
            // keeps them ahead of the new ones.
            int cap_CameoPickups = reader.ReadInt32();
            for (int i_CameoPickups = 0; i_CameoPickups < cap_CameoPickups; i_CameoPickups++)
            {
                Paris.Game.System.CameoPickupInfo obj_CameoPickups = new Paris.Game.System.CameoPickupInfo();
                obj_CameoPickups.Cameo = (Paris.Game.Actor.CameoPickup.CameoType)reader.ReadInt32();
                // The ID is stored as Guid.ToString() text, the 36-character hyphenated form, and
                // parsed back here. Text that is not a valid Guid makes the Guid constructor
                // throw.
                obj_CameoPickups.ID = new Guid(reader.ReadString());
                instancedObj.CameoPickups.Add(obj_CameoPickups);
            }

            int cap_ChallengesEasy = reader.ReadInt32();
            for (int i_ChallengesEasy = 0; i_ChallengesEasy < cap_ChallengesEasy; i_ChallengesEasy++)
            {
                // Each challenge is read through the content manager, which must consume exactly
                // what Save wrote for that item so that the next count lands in the right place.
                Paris.Game.Actor.ChallengeInfo obj_ChallengesEasy = (Paris.Game.Actor.ChallengeInfo)BinaryContentManager.Singleton.Read(reader);
                instancedObj.ChallengesEasy.Add(obj_ChallengesEasy);
            }

            // The hard list comes before the medium list in the stream, matching the order Write
            // uses rather than difficulty order.
            int cap_ChallengesHard = reader.ReadInt32();
            for (int i_ChallengesHard = 0; i_ChallengesHard < cap_ChallengesHard; i_ChallengesHard++)
            {
                Paris.Game.Actor.ChallengeInfo obj_ChallengesHard = (Paris.Game.Actor.ChallengeInfo)BinaryContentManager.Singleton.Read(reader);
                instancedObj.ChallengesHard.Add(obj_ChallengesHard);
            }

            int cap_ChallengesMedium = reader.ReadInt32();
            for (int i_ChallengesMedium = 0; i_ChallengesMedium < cap_ChallengesMedium; i_ChallengesMedium++)
            {
                Paris.Game.Actor.ChallengeInfo obj_ChallengesMedium = (Paris.Game.Actor.ChallengeInfo)BinaryContentManager.Singleton.Read(reader);
                instancedObj.ChallengesMedium.Add(obj_ChallengesMedium);
            }

            instancedObj.GeneralEnding = (string)(reader.ReadString());
            instancedObj.HasCharacterSpecificEnding = reader.ReadBoolean();
            instancedObj.Index = reader.ReadInt32();
            instancedObj.IsLastLevel = reader.ReadBoolean();
            instancedObj.Name = (string)(reader.ReadString());
            // Scene paths are plain length-prefixed strings, and a null entry was written as an
            // empty string, so it comes back as one.
            int cap_ScenePaths = reader.ReadInt32();
            for (int i_ScenePaths = 0; i_ScenePaths < cap_ScenePaths; i_ScenePaths++)
            {
                string obj_ScenePaths = (string)(reader.ReadString());
                instancedObj.ScenePaths.Add(obj_ScenePaths);
            }

            int cap_SideMissionCollectibles = reader.ReadInt32();
            for (int i_SideMissionCollectibles = 0; i_SideMissionCollectibles < cap_SideMissionCollectibles; i_SideMissionCollectibles++)
            {
                Paris.Game.System.CollectiblePickupInfo obj_SideMissionCollectibles = new Paris.Game.System.CollectiblePickupInfo();
                obj_SideMissionCollectibles.Collectible = (Paris.Game.Actor.SideMissionCollectible.SideMissionCollectibleType)reader.ReadInt32();
                obj_SideMissionCollectibles.ID = new Guid(reader.ReadString());
                instancedObj.SideMissionCollectibles.Add(obj_SideMissionCollectibles);
            }

            instancedObj.SkipGenericIntroVO = reader.ReadBoolean();
            // The title card sound is the last value, and it is read through the content manager
            // to mirror the Save call at the end of Write.
            instancedObj.TitleCardVO = (CalteRia.Audio.SoundID)BinaryContentManager.Singleton.Read(reader);


        }

        public override void Write(BinaryWriter writer, object obj, bool writeType)
        {
            base.Write(writer, obj, writeType);
            Paris.Game.System.StageData instancedObj = (Paris.Game.System.StageData)obj;
            writer.Write((System.String)(instancedObj.ArcadeNextScenePath == null ? "" : instancedObj.ArcadeNextScenePath));
            // Writing the count before the entries is what tells Read how many items follow. For
            // example, two pickups give the Int32 2, then an Int32 and a Guid string for each
            // pickup.
            writer.Write(instancedObj.CameoPickups.Count);
            for (int i = 0; i < instancedObj.CameoPickups.Count; i++)
            {
                writer.Write((System.Int32)instancedObj.CameoPickups[i].Cameo);
                writer.Write(instancedObj.CameoPickups[i].ID.ToString());
            }

            writer.Write(instancedObj.ChallengesEasy.Count);
            for (int i = 0; i < instancedObj.ChallengesEasy.Count; i++)
                BinaryContentManager.Singleton.Save(writer, instancedObj.ChallengesEasy[i]);

            writer.Write(instancedObj.ChallengesHard.Count);
            for (int i = 0; i < instancedObj.ChallengesHard.Count; i++)
                BinaryContentManager.Singleton.Save(writer, instancedObj.ChallengesHard[i]);

            writer.Write(instancedObj.ChallengesMedium.Count);
            for (int i = 0; i < instancedObj.ChallengesMedium.Count; i++)
                BinaryContentManager.Singleton.Save(writer, instancedObj.ChallengesMedium[i]);

            writer.Write((System.String)(instancedObj.GeneralEnding == null ? "" : instancedObj.GeneralEnding));
            writer.Write((System.Boolean)instancedObj.HasCharacterSpecificEnding);
            writer.Write((System.Int32)instancedObj.Index);
            writer.Write((System.Boolean)instancedObj.IsLastLevel);
            writer.Write((System.String)(instancedObj.Name == null ? "" : instancedObj.Name));
            writer.Write(instancedObj.ScenePaths.Count);
            for (int i = 0; i < instancedObj.ScenePaths.Count; i++)
                writer.Write((System.String)(instancedObj.ScenePaths[i] == null ? "" : instancedObj.ScenePaths[i]));

            writer.Write(instancedObj.SideMissionCollectibles.Count);
            for (int i = 0; i < instancedObj.SideMissionCollectibles.Count; i++)
            {
                writer.Write((System.Int32)instancedObj.SideMissionCollectibles[i].Collectible);
                writer.Write(instancedObj.SideMissionCollectibles[i].ID.ToString());
            }

            writer.Write((System.Boolean)instancedObj.SkipGenericIntroVO);
            BinaryContentManager.Singleton.Save(writer, instancedObj.TitleCardVO);

        }

        public override List<string> GetDependencies(object obj)
        {
            Paris.Game.System.StageData instancedObj = (Paris.Game.System.StageData)obj;
            List<string> paths = base.GetDependencies(obj);
            paths.Add(typeof(StageDataReadWriter).AssemblyQualifiedName);
            // Both enum types that are stored inline as Int32 are reported, while the challenge
            // and sound types, which go through the content manager, are not added here.
            paths.Add(typeof(Paris.Game.Actor.CameoPickup.CameoType).AssemblyQualifiedName);
            paths.Add(typeof(Paris.Game.Actor.SideMissionCollectible.SideMissionCollectibleType).AssemblyQualifiedName);
            return paths;
        }
    }
}
