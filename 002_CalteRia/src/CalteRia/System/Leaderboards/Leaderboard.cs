/*
 * Drives one iOS-backed leaderboard through a per-frame Tick. Refresh asks iOSServices to fetch
 * the board named Key plus "_Leaderboard". Tick then polls the global leaderboard table until that
 * entry is ready and hands it to ProcessScores, which fills the base class's score list for the
 * current filter. PostScore sends at most one score at a time, and Tick watches
 * LeaderboardPostOver to close the post and record its result. A fetch in progress takes priority
 * in Tick, so a finished post or a queued score waits until the fetch has been processed.
 */
using System;
using System.Linq;
using CalteRia.System.Localisation;
namespace CalteRia.System.Leaderboards
{
    public class Leaderboard : LeaderboardBase
    {
        const int TIME_BEFORE_TIMEOUT = 10;//Seconds

        const string SUFFIX_STAT_NAME = "_Score";
        const string SUFFIX_LEADERBOARD_NAME = "_Leaderboard";

        private readonly LocID UNNAMED_PLAYER_LOC_ID = new LocID("mnuUnnamedPlayer");

        bool _refreshing = false;
        bool _uploadingScore = false;

        /// <summary>
        /// -1 means no score is waiting. PostScore stores a score here while another post is in
        /// flight, and only the latest one is kept.
        /// </summary>
        int _scoreToPost = -1;
        int _scorePosting = -1;
        int _currentFetchType = -1;
        public Leaderboard(LocID name, string key, SortMode sortMode, DisplayType displayType)
            : base(name, key, sortMode, displayType)
        {
        }

        /// <summary>
        /// Stays true from Refresh until ProcessScores runs, so the manager's Tick, which allows
        /// one refresh at a time, starts no other leaderboard's refresh meanwhile.
        /// </summary>
        public override bool Refreshing
        {
            get
            {
                return base.Refreshing || _refreshing;
            }
        }

        public override void Tick()
        {
            base.Tick();
            if (_refreshing)
            {
                iOSServices.MetaLeaderboard metaLeaderboard = new iOSServices.MetaLeaderboard();
                if (iOSServices.GlobalLeaderboards.TryGetValue(Key + SUFFIX_LEADERBOARD_NAME, out metaLeaderboard)
                    && metaLeaderboard.IsReady)
                {
                    ProcessScores(metaLeaderboard);
                }
            }
            else if (_uploadingScore)
            {
                if (iOSServices.LeaderboardPostOver)
                {
                    _uploadingScore = false;
                    // A score queued meanwhile is posted on the next tick, so posting goes on.
                    PostingScore = _scoreToPost >= 0;
                    // The result comes from LeaderboardPostSuccess as iOSServices left it when the
                    // post ended.
                    LastPostResult = iOSServices.LeaderboardPostSuccess ? LeaderboardBase.PostResult.Success : LeaderboardBase.PostResult.FailedToPost;
                }
            }
            else if (_scoreToPost >= 0)
            {
                int scoreToPost = _scoreToPost;
                PostScore(scoreToPost);
            }
        }

        /// <summary>
        /// Calls base first so this filter's list is cleared and FetchType and FetchedBaseRank are
        /// set before the fetch begins. Only MyScore passes the extra true flag; every other value,
        /// Count included, takes the global fetch.
        /// </summary>
        protected override void Refresh(int baseRank, LeaderboardManagerBase.FilterType fetchType)
        {
            base.Refresh(baseRank, fetchType);
            _currentFetchType = (int)fetchType;
            switch (fetchType)
            {
                case LeaderboardManagerBase.FilterType.MyScore://Personal
                    iOSServices.FetchLeaderboard(Key + SUFFIX_LEADERBOARD_NAME, TIME_BEFORE_TIMEOUT, false, true);
                    break;
                case LeaderboardManagerBase.FilterType.Overall://Global
                default:
                    iOSServices.FetchLeaderboard(Key + SUFFIX_LEADERBOARD_NAME, TIME_BEFORE_TIMEOUT, false);
                    break;
            }
            _refreshing = true;
        }

        /// <summary>
        /// PostingScore is raised at once and is lowered only by Tick, once a post ends with
        /// nothing queued. Example: PostScore(100) sends 100; PostScore(120) then PostScore(130)
        /// during that post leave 130 queued, and 120 is never sent. A negative score given during
        /// a post is stored but never sent, since Tick treats values below zero as empty.
        /// </summary>
        public override void PostScore(int score)
        {
            PostingScore = true;
            // While a post is in flight the score waits in _scoreToPost; Tick posts it once that
            // post is over.
            if (_uploadingScore)
            {
                _scoreToPost = score;
                return;
            }
            // Clearing the pending slot here means the score Tick hands back is not posted a
            // second time.
            _scoreToPost = -1;
            base.PostScore(score);
            // iOSServices only ever sets the flag, so each post clears it first.
            iOSServices.LeaderboardPostOver = false;
            iOSServices.PostScoreToLeaderboard(Key + SUFFIX_LEADERBOARD_NAME, score);
            _uploadingScore = true;
        }

        public override void GetNextPage()
        {

        }

        public override void GetPreviousPage()
        {

        }

        /// <summary>
        /// Fetched entries arrive in rank order. For MyScore, reading may go past the kept count
        /// until the player is found, and the list is then trimmed from the front. Example: 15
        /// entries fetched and the player at index 12; the loop stops after index 12 with 13
        /// entries, and 3 are dropped. The base rank becomes Scores[3].Rank - 1 and the player's
        /// position becomes 9.
        /// </summary>
        void ProcessScores(iOSServices.MetaLeaderboard metaLeaderboard)
        {
            Console.WriteLine("Processing scores " + metaLeaderboard);
            if (metaLeaderboard != null)
            {
                int scoresFetched = metaLeaderboard.Scores.Length;
                // At most 10 entries are kept per refresh. For Overall, only these first entries
                // are read.
                int nbScores = Math.Min(scoresFetched, TIME_BEFORE_TIMEOUT);
                Console.WriteLine("ScoresFetched {0}, NbScores {1}", scoresFetched, nbScores);
                string myDisplayName = iOSServices.MyGamerDisplayName;
                Console.WriteLine("Playerid: {0}", myDisplayName);
                if (nbScores > 0)
                {
                    GameKit.GKLeaderboardEntry gamerScore;
                    int backupBaseRank = nbScores;
                    if (FetchType == LeaderboardManagerBase.FilterType.MyScore)
                    {
                        gamerScore = metaLeaderboard.Scores[0];
                        int temp = (int)gamerScore.Rank;
                        // Ranks are 1-based, so a first entry of rank 25 gives base rank 24. The
                        // setter clamps anything below zero to 0.
                        FetchedBaseRank = temp - 1;
                        backupBaseRank = scoresFetched;
                    }

                    for (int index = 0; index < backupBaseRank; index++)
                    {
                        gamerScore = metaLeaderboard.Scores[index];
                        Console.WriteLine(metaLeaderboard.Scores[index]);
                        if (gamerScore != null)
                        {
                            string name = gamerScore.Player?.DisplayName;
                            int score = (int)gamerScore.Score;
                            if (myDisplayName == name)
                            {
                                UserPositions[(int)FetchType] = index;
                                // Once the player is seen, the loop bound drops back to the kept
                                // count, so reading ends right after the player when they lie
                                // beyond it.
                                backupBaseRank = nbScores;
                            }
                            HighScoreInfo info = new HighScoreInfo(name, score, (int)gamerScore.Rank);
                            highScores[(int)FetchType].Add(info);
                        }
                    }
                    if (highScores[(int)FetchType].Count > nbScores)
                    {
                        // The surplus is removed from the front, so the list ends at the kept
                        // count and the player's index shifts down by the same amount.
                        int rankToRemove = highScores[(int)FetchType].Count - nbScores;
                        gamerScore = metaLeaderboard.Scores[rankToRemove];
                        FetchedBaseRank = (int)gamerScore.Rank - 1;
                        UserPositions[(int)FetchType] -= rankToRemove;
                        while (rankToRemove > 0)
                        {
                            highScores[(int)FetchType].RemoveAt(0);
                            --rankToRemove;
                        }
                    }
                    // The time is stamped only when at least one entry arrived, so an empty fetch
                    // leaves the previous refresh time.
                    LastRefreshs[(int)FetchType] = DateTime.Now;
                }
            }
            // Cleared even for a null or empty result. This ends Refreshing and lets the manager
            // run the next queued query.
            _refreshing = false;
            _currentFetchType = -1;
        }
    }
}
