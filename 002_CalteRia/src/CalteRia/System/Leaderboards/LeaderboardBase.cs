/*
 * Holds the platform-neutral state of one leaderboard. For each FilterType except Count it keeps a
 * list of fetched entries, the player's position in that list and the time of the last refresh,
 * all indexed by the filter's integer value. Requests arrive as QueryInfo values through
 * QueueQuery, which skips duplicates. The manager's Tick calls DoRefresh on one leaderboard at a
 * time; DoRefresh dequeues one query and runs the overridable Refresh. The UGC helpers read
 * FetchType and Selection to find the chosen entry, or the personal item when nothing is selected.
 */
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using CalteRia.System.Localisation;
using System;
using System.IO;

namespace CalteRia.System.Leaderboards
{
	public class LeaderboardBase
    {
		public const string GHOST_FILENAME = "recording.dat";
		#region enums
		public enum DisplayType
        {
            None, Numeric, TimeSeconds, TimeMilliseconds, TimeMinutes
        };
        public enum SortMode
        {
            None, Ascending, Descending
        };
        public enum UGCStates
        {
            None, NetWorking, ResultOK, ResultFail
        }
        public enum PostResult
        {
            Success, FailedToPost, FailedLogin,
            None // no post result yet
        };
        #endregion
        LocID _name = null;

        protected SortMode _sortMode = SortMode.Ascending;
        protected DisplayType _displayType = DisplayType.Numeric;

        /// <summary>
        /// One inner list per filter is created in the constructor, so highScores[(int)filter] is
        /// valid for MyScore and Overall.
        /// </summary>
        protected List<List<HighScoreInfo>> highScores = new List<List<HighScoreInfo>>();
        protected Queue<QueryInfo> queryQueue = new Queue<QueryInfo>();

        /// <summary>
        /// DateTime.MinValue marks a filter as never refreshed.
        /// </summary>
        protected DateTime[] lastRefreshs = new DateTime[(int)LeaderboardManagerBase.FilterType.Count];

        /// <summary>
        /// -1 means the player is not in that filter's list; otherwise the value is an index into
        /// it.
        /// </summary>
        int[] userPositions = new int[(int)LeaderboardManagerBase.FilterType.Count];
        int fetchedBaseRank = 0;
        LeaderboardManagerBase.FilterType fetchType = LeaderboardManagerBase.FilterType.MyScore;

        public LeaderboardBase(LocID name, string key, SortMode sortMode, DisplayType displayType)
		{

			Key = key;
			_name = name;

            _sortMode = sortMode;
            _displayType = displayType;

            for (int i = 0; i < (int)LeaderboardManagerBase.FilterType.Count; ++i)
            {
                highScores.Add(new List<HighScoreInfo>());
                userPositions[i] = -1;
                lastRefreshs[i] = DateTime.MinValue;
            }

            // With 10 ranks, integer division gives a MinRange of -5 and a MaxRange of 6.
            MinRange = -LeaderboardManagerBase.LEADERBOARDMANAGER_NB_RANKS / 2;
            MaxRange = 1 + LeaderboardManagerBase.LEADERBOARDMANAGER_NB_RANKS / 2;
        }

        public string Key { get; protected set; }

        public struct HighScoreInfo
        {
            public string name;
            public string escapedName;
            public int value;
            public int rank;
            public string ugcItemID;
            public object image;

            /// <summary>
            /// The name passes through the manager's ValidateUsername, which returns it unchanged.
            /// Replace is then called on it, so a null name throws here. escapedName doubles every
            /// pipe, so "a|b" becomes "a||b".
            /// </summary>
            public HighScoreInfo(string name, int value, int rank = -1, string ugcItemID = "", object image = null)
            {
                name = LeaderboardManagerBase.Singleton != null ? LeaderboardManagerBase.Singleton.ValidateUsername(name) : name;
                this.name = name;
                this.escapedName = name.Replace("|", "||") ;
                this.value = value;
                this.rank = rank;
                this.ugcItemID = ugcItemID;
                this.image = image;
            }
        }

        /// <summary>
        /// The base class never reports a refresh in progress. Subclasses override this to hold the
        /// manager's single refresh slot.
        /// </summary>
        public virtual bool Refreshing { get { return false; } }
        /// <summary>
        /// True while queued queries remain. The manager only picks a leaderboard that needs a
        /// refresh and is not already refreshing.
        /// </summary>
        public bool NeedsRefresh { get { return queryQueue.Count > 0; } }
		public virtual bool CanAutoRefresh(LeaderboardManagerBase.FilterType filterType) { return true; }

        /// <summary>
        /// Informs whether the last PostScore call was successful or not.
        /// </summary>
        public PostResult LastPostResult { get; protected set; } = PostResult.Success;

        public bool PostingScore { get; protected set; } = false;

        /// <summary>
        /// Returns true if the previous page can be displayed
        /// </summary>
        public virtual bool HasPreviousPage
        { 
            get
            {
                // A base rank above 0 means higher-ranked entries exist before the ones shown. For
                // example, base 24 shows entries from rank 25.
                return FetchedBaseRank > 0; 
            }
        }

        /// <summary>
        /// Returns true if the next page can be displayed
        /// </summary>
        public virtual bool HasNextPage 
        { 
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Leaderboards title
        /// Used to autofetch inside generic ugc bank
        /// </summary>
        public string Name { get { return _name.GetString(); } }

        [XmlIgnore]
        public List<List<HighScoreInfo>> HighScores { get { return highScores; } }
        [XmlIgnore]
        public DateTime[] LastRefreshs { get { return lastRefreshs; } }

        /// <summary>
        /// -1 means no entry is selected, and the UGC helpers then fall back to the personal item.
        /// </summary>
        public int Selection { get; set; } = -1;
        public int[] UserPositions { get { return userPositions; } }

        /// <summary>
        /// Every leaderboard entry is 1-indexed
        /// </summary>
        public int FetchedBaseRank
        { 
            get { return fetchedBaseRank; } 
            // Negative values are clamped to 0, so a first rank of 1 minus one, or any lower
            // result, gives 0.
            protected set 
            { 
                fetchedBaseRank = value;
                if (fetchedBaseRank < 0) fetchedBaseRank = 0;
            }
        }

        public LeaderboardManagerBase.FilterType FetchType { get { return fetchType; } protected set { fetchType = value; } }

        public DisplayType Display { get { return _displayType; } }

        public int MinRange { get; set; } 
        public int MaxRange { get; set; }

        public UGCItem PersonalUGCItem = null;

        public virtual UGCStates UGCStateFlag { get; protected set; }

        public string GhostType { get; set; } = string.Empty;

        public virtual bool CanRefresh
        {
            get { return true; }
        }

        /// <summary>
        /// Runs at most one queued query per call, oldest first.
        /// </summary>
        public void DoRefresh()
        {
            if (queryQueue.Count > 0)
            {
                QueryInfo info = queryQueue.Dequeue();
                Refresh(info.BaseRank, info.Filter);
            }
        }

        /// <summary>
        /// Overrides call this first. It empties the filter's list and resets the player's position
        /// before new entries arrive. It also records the base rank and filter that subclasses read
        /// back while filling the list.
        /// </summary>
        protected virtual void Refresh(int baseRank, LeaderboardManagerBase.FilterType fetchType)
        {
            highScores[(int)fetchType].Clear();
            userPositions[(int)fetchType] = -1;
            FetchedBaseRank = baseRank;
            FetchType = fetchType;
        }

        public struct QueryInfo
        {
            public QueryInfo(LeaderboardManagerBase.FilterType filter)
            {
                // Assigning a fresh default value first zeroes every field, so the auto-properties
                // can be set inside the struct constructor.
                this = new QueryInfo();
                BaseRank = 0;
                Filter = filter;
            }

            public QueryInfo(int baseRank, LeaderboardManagerBase.FilterType filter)
            {
                this = new QueryInfo();
                BaseRank = baseRank;
                Filter = filter;
            }

            public int BaseRank { get; private set; }
            public LeaderboardManagerBase.FilterType Filter { get; private set; }

            /// <summary>
            /// Two queries match when both base rank and filter match. QueueQuery relies on this
            /// through Queue.Contains.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is QueryInfo)
                {
                    QueryInfo info = (QueryInfo)obj;
                    return BaseRank == info.BaseRank && Filter == info.Filter;
                }

                return false;
            }

            public override int GetHashCode()
            {
                // XOR of the two hashes keeps equal queries on equal hash codes, as Equals
                // requires.
                return BaseRank.GetHashCode() ^ Filter.GetHashCode();
            }
        }

        /// <summary>
        /// Dropping duplicates stops repeated requests for the same page and filter from piling up,
        /// and first-arrival order is kept.
        /// </summary>
        public void QueueQuery(QueryInfo queryInfo)
        {
            if (!queryQueue.Contains(queryInfo))
            {
                queryQueue.Enqueue(queryInfo);
            }
        }

        public virtual void GetNextPage()
        {

        }

        public virtual void GetPreviousPage()
        {

        }

        /// <summary>
        /// Empty here. The iOS subclass calls it before sending its score.
        /// </summary>
        public virtual void PostScore(int score)
        {

        }

        public virtual void Tick()
        {
        }

        /// <summary>
        /// Called when requesting a new username for instance
        /// </summary>
        public void ResetRefreshTime()
        {
            // Setting every time to MinValue makes each filter look never refreshed.
            for (int i = 0; i < LastRefreshs.Length; ++i)
            {
                LastRefreshs[i] = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Will post an item tagged to this leaderboard
        /// </summary>
        /// <param name="score"></param>
        /// <param name="filename"></param>
        /// <param name="data"></param>
        /// <returns>false if failed immediatly, otherwise check <see cref="UGCStateFlag"/></returns>
        public virtual bool PostScoreUGCFile(int score, string filename, byte[] data)
        {
            // The base class returns false, the immediate-failure result.
            return false;
        }

        /// <summary>
        /// Returns the last selected item OR personal ugc item if no selection
        /// </summary>
        /// <returns></returns>
        UGCItem GetUGCItemForSelection()
        {
            // A selection counts only when it indexes into the current filter's list. A selection
            // of -1 with a personal item set returns that item, and any other out-of-range
            // selection returns null.
            int type = (int)FetchType;
            int index = Selection;
            if (type >= 0 && type < highScores.Count //picked a leaderboard
                && index >= 0 && index < highScores[type].Count)//picked an entry in said leaderboard
            {
                HighScoreInfo info = highScores[type][index];
                UGCItem item = null;
                return item;
            }
            else if (index == -1 && PersonalUGCItem != null)
            {
                return PersonalUGCItem;
            }
            return null;
        }

        /// <summary>
        /// Returns the last selected leaderboard entry filename
        /// </summary>
        /// <returns></returns>
        public virtual string GetUGCFileName()
        {
            UGCItem item = GetUGCItemForSelection();
            if (item != null
                && !string.IsNullOrEmpty(item.InstallPath))
            {
                // The install folder is joined with recording.dat. No item or an empty path gives
                // an empty string.
                return Path.Combine(item.InstallPath, LeaderboardBase.GHOST_FILENAME);
            }
            return "";
        }

        /// <summary>
        /// Returns the last selected leaderboard entry file data
        /// </summary>
        /// <returns></returns>
        public virtual byte[] GetUGCFileData()
        {
            UGCItem item = GetUGCItemForSelection();
            // Only the first file is used. The result is null when there is no item, no file, or
            // the first file has no data.
            if (item != null && item.Files.Count > 0 && item.Files[0].File != null)
            {
                return item.Files[0].File;
            }
            return null;
        }

        /// <summary>
        /// Will trigger a ugc download for the selected leaderboard entry, or the personal one if none is selected
        /// </summary>
        /// <returns>false if failed</returns>
        public virtual bool DownloadUGCFile()
        {
            // Cases are checked in order. If data is already loaded, it returns true with no
            // download. A valid selection downloads by that entry's ID. Anything else, including
            // an out-of-range selection, starts a personal UGC fetch tagged with GhostType and
            // Name and returns true at once.
            int type = (int)FetchType;
            int index = Selection;
            if (GetUGCFileData() != null)
            {
                return true;
            }
            else if (type >= 0 && type < highScores.Count //picked a leaderboard
                && index >= 0 && index < highScores[type].Count)//picked an entry in said leaderboard
            {
                HighScoreInfo info = highScores[type][index];
                return DownloadUGCByID(info.ugcItemID);
            }
            else
            {
                UGC.UGCManager.Singleton.FetchUGC(new List<string>() { GhostType, Name }, UGC.UGCManager.FetchType.Personal, "");
                return true;
            }
        }

        protected virtual bool DownloadUGCByID(string ugcItemID)
        {
            // An entry without an item ID can't be downloaded. Otherwise the base version does
            // nothing more and reports success.
            if (string.IsNullOrEmpty(ugcItemID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Display infos about a player reaching a particular position in the current leaderboard
        /// </summary>
        /// <returns></returns>
        public virtual string GetLeaderboardPlayerInfo()
        {
            int type = (int)FetchType;
            int index = Selection;
			// Only the selection is range-checked; FetchType indexes highScores directly. The
			// escaped name is returned, so pipes stay doubled.
			if (index < 0 || index >= highScores[type].Count)
				return string.Empty;
			return highScores[type][index].escapedName;
        }
    }
}
