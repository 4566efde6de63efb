using System;
using System.Collections.Generic;


namespace CalteRia.System.Leaderboards
{
    /// <summary>
    /// Owns every leaderboard, drives their Tick and allows at most one refresh at a time across
    /// all of them.
    /// </summary>
    public class LeaderboardManagerBase
    {
        public enum FilterType
        {
            /// <summary>
            /// Count is not a filter; it sizes the per-filter arrays and lists in LeaderboardBase.
            /// </summary>
            MyScore, Overall, Count
        };

        /// <summary>
        /// Needs to be known for all platforms using this class
        /// </summary>
        public const int LEADERBOARDMANAGER_NB_RANKS = 10;
        public const int LEADERBOARDMANAGER_NB_RANKS_TO_RETRIEVE = 10;
        const float LEADERBOARDMANAGER_MIN_REFRESH_TIME = 45.0f;
        protected static LeaderboardManagerBase singleton;

        /// <summary>
        /// does not need to be known, even across all platforms, just local to each platform implementation
        /// </summary>
        List<LeaderboardBase> leaderboards = new List<LeaderboardBase>();

        FilterType currentFilter = FilterType.MyScore;

        public virtual string Username
        {
            get
            {
                return string.Empty;
            }

            set
            {
            }
        }

        public virtual string DefaultUsername { get { return string.Empty; } }
        public virtual string UserUniqueID { get { return string.Empty; } }

        public virtual bool LeaderboardImplemented
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasNetworkConnection
        {
            get
            {
                return true;
            }
        }
        public virtual bool HasError
        {
            get
            {
                return false;
            }
            set
            {

            }
        }
        public virtual bool CanRefresh
        {
            get
            {
                return true;
            }
        }
        public virtual Networking.ParisNetworkErrorMessage ErrorMessage
        {
            get
            {
                return Networking.ParisNetworkErrorMessage.None;
            }
            set
            {

            }
        }

        public LeaderboardManagerBase()
        {
            // The static Singleton is always the most recently constructed manager.
            singleton = this;
        }

        public static LeaderboardManagerBase Singleton
        {
            get
            {
                return singleton;
            }
        }
        
        public List<LeaderboardBase> Leaderboards { get { return leaderboards; } }

        /// <summary>
        /// Called before any leaderboard operations are done.
        /// Don't finish initialising LeaderboardManager before the end of this call.
        /// </summary>
        public virtual void Init()
        {
            leaderboards.Clear();
        }

        public virtual void Uninit()
        {
            
        }

        public virtual int Add(LeaderboardBase newLeaderboard)
        {
            leaderboards.Add(newLeaderboard);

            // The returned index is the ID expected by Refresh(int).
            return leaderboards.Count - 1;
        }

        /// <summary>
        /// Queues a personal score refresh for all leaderboards
        /// </summary>
        public virtual void Refresh()
        {
            // Always queues MyScore for every leaderboard, whatever CurrentFilter is.
            for (int i = 0; i < leaderboards.Count; ++i)
                leaderboards[i].QueueQuery(new LeaderboardBase.QueryInfo(FilterType.MyScore));
        }

        public virtual void Refresh(int leaderboardID)
        {
            // IDs outside the list are ignored.
            if (leaderboardID < 0 || leaderboardID >= leaderboards.Count) return;
            leaderboards[leaderboardID].QueueQuery(new LeaderboardBase.QueryInfo(CurrentFilter));
        }

        public FilterType CurrentFilter
        {
            get
            {
                return currentFilter;
            }
            set
            {
                currentFilter = value;
                // Any value outside the real filters falls back to MyScore, so the value is always
                // usable as an array index.
                if (currentFilter >= FilterType.Count) currentFilter = FilterType.MyScore;
                else if ((int)currentFilter < 0) currentFilter = FilterType.MyScore;
            }
        }

        /// <summary>
        /// Called when requesting a new username for instance
        /// </summary>
        public void ResetRefreshTime()
        {
            for (int i = 0; i < leaderboards.Count; ++i)
            {
                leaderboards[i].ResetRefreshTime();
            }
        }

        /// <summary>
        /// Check for events/information from other threads
        /// </summary>
        public virtual void Tick()
        {
            // Leaderboards tick first, so a fetch finishing this frame clears its Refreshing flag
            // before the check below.
            foreach (LeaderboardBase leaderboard in leaderboards)
            {
                leaderboard.Tick();
            }

            //Refreshing logic
            if (CanRefresh)
            {
                //check if any leaderboard are refreshing it this instant
                bool thereAreOneRefreshing = false;
                // Only the first leaderboard in list order with a pending query is chosen, and at
                // most one DoRefresh runs per tick.
                LeaderboardBase leaderboardToRefresh = null;
                foreach (LeaderboardBase leaderboard in leaderboards)
                {
                    //As we go, we count the number of "Refreshing" leaderboard,
                    //We allow only ONE refresh at a time.
                    if (leaderboard.Refreshing)
                        thereAreOneRefreshing = true;

                    //We also find the first refreshable leaderboard
                    else if (leaderboardToRefresh == null && leaderboard.NeedsRefresh && leaderboard.CanRefresh)
                        leaderboardToRefresh = leaderboard;
                }
                if (!thereAreOneRefreshing && leaderboardToRefresh != null)
                {
                    leaderboardToRefresh.DoRefresh();
                }
            }
        }

        public string ValidateUsername(string username)
        {
            return username;
        }
    }
}
