/*
 * Keeps a list of stat definitions, builds per-player stat lists from it, and applies increments
 * to player saves, sending a StatUpdate message for each change. One shared instance is created on
 * first use, and its constructor registers the built-in stat table. Increments go through
 * IncrementStatForSave, for either one player's save or every stats save the save system returns.
 * Save writes a count followed by ID-prefixed records. Load reads either the position-based
 * version 1 layout or the later ID-keyed layout.
 */
using System;
using System.Collections.Generic;

using CalteRia.Messaging;
using CalteRia.Save;
using CalteRia.System;

namespace CalteRia
{
    public class StatsManager : StatsManagerBase
    {
        public StatsManager()
        : base()
        {
        }
    }



    /// <summary>
    /// Payload sent with every StatUpdate message, so receivers know which save changed and which
    /// stat in it.
    /// </summary>
    public class StatUpdatedMessageExtraInfo : MessageExtraInfo
    {
        public StatUpdatedMessageExtraInfo(StatsAchievementsSave save, StatID stat)
        {
            Save = save;
            Stat = stat;
        }
        public StatsAchievementsSave Save { get; private set; }
        public StatID Stat { get; private set; }
    }




    public class StatsManagerBase
    {
        /// <summary>
        /// The base constructor assigns this on every construction, so building another
        /// StatsManager replaces the shared instance.
        /// </summary>
        private static StatsManager _singleton = null;

        private List<StatInfo> _statInfo = new List<StatInfo>();
        /// <summary>
        /// Version 2 records whose ID matches no registered stat are loaded into this throwaway
        /// stat, which reads their bytes so the following records stay aligned.
        /// </summary>
        private Stat _dummyStat = new Stat("DUMMY", StatType.Float);

        /// <summary>
        /// While false, every increment method returns without touching saves or sending messages,
        /// and IncrementStatForSave returns 0.
        /// </summary>
        public bool CanUpdateStats
        {
            get;
            set;
        } = true;

        public bool Initialized
        {
            get;
            private set;
        } = false;

        public StatsManagerBase()
        {
            // Registers itself before the stats are added, so the Singleton getter returns this
            // object even while construction is still under way.
            _singleton = (StatsManager)this;

            // Copy over stats
            AddStats(StatsData.STAT_INFO);
        }

        public static StatsManager Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    // The result of new is not kept here because the constructor has already
                    // stored the instance in _singleton.
                    new StatsManager();
                }

                return _singleton;
            }
        }

        public List<StatInfo> StatInfo
        {
            get { return _statInfo; }
        }

        public virtual bool Ready
        {
            get { return Initialized; }
        }

        public void AddStats(StatInfo[] i_newStats)
        {
            foreach (StatInfo nstat in i_newStats)
                _statInfo.Add(nstat);
        }

        /// <summary>
        /// Creates a fresh Stat for each registered definition, in registration order. Version 1
        /// loading and Merge both pair stats by index, so they depend on this order.
        /// </summary>
        public List<Stat> GenerateStatList()
        {
            List<Stat> ret = new List<Stat>();

            foreach (StatInfo info in _statInfo)
            {
                ret.Add(new Stat(info.ID, info.SType));
            }

            return ret;
        }

        public virtual void Init()
        {
            Initialized = true;
        }

        public void RenderDebug()
        {
        }

        private void StoreEpic(StatsAchievementsSave save)
        {
        }

        public virtual void Store(StatsAchievementsSave save)
        {
            StoreEpic(save);
        }

        /// <summary>
        /// Every player whose PlayerID matches receives the increment. If no player matches,
        /// nothing happens.
        /// </summary>
        public void IncrementStat(int playerID, int statID, float increment)
        {
            if (!CanUpdateStats)
                return;

            foreach (PlayerInfo pi in PlayerManager.Singleton.Players)
            {
                if (pi.PlayerID == playerID)
                    IncrementStatForSave(pi.Save, statID, increment);
            }
        }

        /// <summary>
        /// Returns the stat's value after the increment, or 0 when updates are disabled or the save
        /// is null. statID is used directly as an index into the save's Stats, and the message is
        /// sent with a null sender.
        /// </summary>
        public float IncrementStatForSave(StatsAchievementsSave playerSave, int statID, float increment)
        {
            if (!CanUpdateStats)
                return 0;

            if (playerSave != null)
            {
                playerSave.Stats[statID].Increment(increment);
                MessageSystem.Singleton.SendMessage(null, (int)MessageType.StatUpdate, new StatUpdatedMessageExtraInfo(playerSave, (StatID)statID));

                return playerSave.Stats[statID].GetValue();
            }

			return 0;
        }

        public void IncrementStatAll(int statID, float increment)
        {
            if (!CanUpdateStats)
                return;

            // Fetch all saves of this type, limited to the first saved player for cloud saves.
            List<StatsAchievementsSave> saveList = SaveSystemBase.Singleton.GetSavesOfType<StatsAchievementsSave>(true);
            // Each returned save is incremented separately and sends its own StatUpdate message.
            for(int i=0;i<saveList.Count;i++)
            {
                IncrementStatForSave(saveList[i], statID, increment);
            }
        }

        private Stat GetStatByID(List<Stat> stats, string ID)
        {
            foreach (Stat s in stats)
            {
                if (s.ID == ID)
                    return s;
            }

            return null;
        }

        /// <summary>
        /// Layout is an Int32 count, then for each stat its ID string followed by whatever
        /// Stat.Save writes. The version 2 branch of Load reads this layout back.
        /// </summary>
        public virtual void Save(List<Stat> stats, global::System.IO.BinaryWriter writer)
        {
            writer.Write(stats.Count);
            foreach (Stat a in stats)
            {
                writer.Write(a.ID);
                a.Save(writer);
            }
        }

        public virtual void Load(List<Stat> stats, global::System.IO.BinaryReader reader, int version)
        {
            // Read back our Stats.
            int entries = reader.ReadInt32();

            //  STATS VERSION 1 START
            if (version == 1)
            {
                // Version 1 records carry no ID, so record i loads into stats[i]. Records at
                // positions past the end of stats are not read.
                for (int i = 0; i < entries; i++)
                {
                    if (i < stats.Count)
                    {
                        stats[i].Load(reader, version);
                    }
                }
            }
            //  STATS VERSION 1 END
            //  STATS VERSION 2 START
            else
            {
                // Read back our Stats: COLLAPSED STATS SAVING
                for (int i = 0; i < entries; i++)
                {
                    string key = reader.ReadString();
                    // Linear search that returns the first stat with an equal ID, or null.
                    Stat s = GetStatByID(stats, key);

                    if(s == null)
                        s = _dummyStat;

                    s.Load(reader, version);
                }
            }
            //  STATS VERSION 2 END
        }

        /// <summary>
        /// Pairs stats by index, so both lists must share one ordering, as GenerateStatList
        /// produces. localStats must also be at least as long as fromCloudStats.
        /// </summary>
        public virtual void Merge(List<Stat> fromCloudStats, List<Stat> localStats)
        {
            for (int i=0;i<fromCloudStats.Count;i++)
            {
                localStats[i].Merge(fromCloudStats[i]);
            }
        }

        
        private void EpicStatIngestComplete(Epic.OnlineServices.Stats.IngestStatCompleteCallbackInfo data)
        {
            if (data.ResultCode != Epic.OnlineServices.Result.Success)
            {
            }
            else
            {
            }
        }
    }
}
