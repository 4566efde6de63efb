using System;
using System.Collections.Generic;
using CalteRia;
using CalteRia.Context;
using CalteRia.System.Networking;
using CalteRia.System.Localisation;
using Microsoft.Xna.Framework;
using Paris.Game.Actor;

namespace Paris.Game.System
{
    /// <summary>
    /// The list of the game's stages, loaded once at start. Also gathers, from every stage, the
    /// cameo pickups and side mission collectibles placed in it, so menus can count and show them.
    /// </summary>
    [ParisSerializable]
    public class StageList
    {
        /// <summary>
        /// A collectible or cameo type with every pickup of that type placed in the stages.
        /// </summary>
        public class CollectionInfo
        {
            /// <summary>
            /// Type name, also the name of its animation in the library carousel.
            /// </summary>
            public string Name;
            public LocID LocName;
            public LocID LocDescription;
            /// <summary>
            /// Ids of the pickups of this type, in stage order.
            /// </summary>
            public List<Guid> IDs = new List<Guid>();
            /// <summary>
            /// Index of each stage that holds one of them, each stage once.
            /// </summary>
            public List<int> FoundInStages = new List<int>();

            public int Count => IDs.Count;

            public CollectionInfo(string name)
            {
                Name = name;
                LocName = new LocID("mnu" + name + "Name");
                LocDescription = new LocID("mnu" + name + "Desc");
            }

            public void Add(Guid id, int stageIndex)
            {
                IDs.Add(id);
                if (!FoundInStages.Contains(stageIndex))
                {
                    FoundInStages.Add(stageIndex);
                }
            }
        }

        public static string PROJECT_PATH = "Stages";

        private static StageList _singleton;

        private Dictionary<SideMissionCollectible.SideMissionCollectibleType, CollectionInfo> _collectibleList = new Dictionary<SideMissionCollectible.SideMissionCollectibleType, CollectionInfo>();
        private Dictionary<CameoPickup.CameoType, CollectionInfo> _cameoList = new Dictionary<CameoPickup.CameoType, CollectionInfo>();

        public static StageList Singleton => _singleton;

        public List<StageData> Items { get; set; } = new List<StageData>();

        /// <summary>
        /// Side mission collectibles of all stages, by type.
        /// </summary>
        public Dictionary<SideMissionCollectible.SideMissionCollectibleType, CollectionInfo> CollectibleList => _collectibleList;

        /// <summary>
        /// Cameo pickups of all stages, by type.
        /// </summary>
        public Dictionary<CameoPickup.CameoType, CollectionInfo> CameoList => _cameoList;

        public static void Load()
        {
            _singleton = ContextManager.Singleton.LoadContent<StageList>(PROJECT_PATH, true, false);
            _singleton.BuildCollections();
        }

        private void BuildCollections()
        {
            _collectibleList.Clear();
            _cameoList.Clear();
            foreach (StageData stage in Items)
            {
                foreach (CollectiblePickupInfo collectible in stage.SideMissionCollectibles)
                {
                    if (!_collectibleList.TryGetValue(collectible.Collectible, out CollectionInfo info))
                    {
                        info = new CollectionInfo(collectible.Collectible.ToString());
                        _collectibleList.Add(collectible.Collectible, info);
                    }
                    info.Add(collectible.ID, stage.Index);
                }
                foreach (CameoPickupInfo cameo in stage.CameoPickups)
                {
                    if (!_cameoList.TryGetValue(cameo.Cameo, out CollectionInfo info))
                    {
                        info = new CollectionInfo(cameo.Cameo.ToString());
                        _cameoList.Add(cameo.Cameo, info);
                    }
                    info.Add(cameo.ID, stage.Index);
                }
            }
        }

        public StageData GetStageDataByName(string name)
        {
            foreach (StageData stage in Items)
            {
                if (stage.Name == name)
                {
                    return stage;
                }
            }
            return null;
        }

        public StageData GetStageDataByIndex(int index)
        {
            foreach (StageData stage in Items)
            {
                if (stage.Index == index)
                {
                    return stage;
                }
            }
            return null;
        }

        /// <summary>
        /// The stage whose scene paths hold this scene, or null.
        /// </summary>
        public StageData GetStageDataByScenePath(string scenePath)
        {
            if (string.IsNullOrEmpty(scenePath))
            {
                return null;
            }
            foreach (StageData stage in Items)
            {
                foreach (string path in stage.ScenePaths)
                {
                    if (string.Equals(path, scenePath, StringComparison.OrdinalIgnoreCase))
                    {
                        return stage;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The Index of the named stage, or -1 if no stage has that name.
        /// </summary>
        public int GetStageIndexByName(string name)
        {
            StageData stage = GetStageDataByName(name);
            return stage != null ? stage.Index : -1;
        }

        public CameoPickup.CameoType GetTypeOfCameo(Guid id)
        {
            foreach (var pair in _cameoList)
            {
                if (pair.Value.IDs.Contains(id))
                {
                    return pair.Key;
                }
            }
            return CameoPickup.CameoType.Invalid;
        }

        public SideMissionCollectible.SideMissionCollectibleType GetTypeOfCollectible(Guid id)
        {
            foreach (var pair in _collectibleList)
            {
                if (pair.Value.IDs.Contains(id))
                {
                    return pair.Key;
                }
            }
            return SideMissionCollectible.SideMissionCollectibleType.Invalid;
        }

        /// <summary>
        /// Makes the stage current and switches to the stage context, which starts its first scene.
        /// The host sends the switch on, so the clients start the same stage.
        /// </summary>
        public void SwitchToStage(StageData stage)
        {
            GameInfo.Singleton.CurrentStageData = stage;
            ContextManager.Singleton.SwitchToContext(typeof(Stage).AssemblyQualifiedName, 1f, Color.Black, false, true);
            if (NetworkManagerBase.Singleton.IsHost)
            {
                NetworkManagerBase.Singleton.PacketMan.Write((byte)GamePacketType.SwitchToStage, stage, true);
            }
        }
    }
}
