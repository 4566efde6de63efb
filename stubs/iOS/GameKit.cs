// Stand-in for the GameKit framework (Game Center) of the iOS host. The local player signs in as a
// local stand-in player (the user of this machine); the achievements and leaderboard scores that
// the game reports are kept in memory for the run and load back from there.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using UIKit;

namespace GameKit
{
    public class GKPlayer : NSObject
    {
        internal GKPlayer(string gamePlayerId, string displayName)
        {
            GamePlayerId = gamePlayerId;
            DisplayName = displayName;
        }

        public string GamePlayerId { get; }
        public string DisplayName { get; }
    }

    public class GKLocalPlayer : GKPlayer
    {
        static readonly GKLocalPlayer local = new GKLocalPlayer();

        Action<UIViewController, NSError> authenticateHandler;

        GKLocalPlayer() : base("L:" + Environment.UserName, Environment.UserName)
        {
        }

        public static GKLocalPlayer Local => local;
        public static GKLocalPlayer LocalPlayer => local;

        public string Alias => DisplayName;

        public bool Authenticated { get; private set; }

        /// <summary>Setting the handler starts the sign-in; the stand-in player is signed in at
        /// once, and the handler is told (no sign-in screen, no error).</summary>
        public Action<UIViewController, NSError> AuthenticateHandler
        {
            get { return authenticateHandler; }
            set
            {
                authenticateHandler = value;
                Authenticated = true;
                value?.Invoke(null, null);
            }
        }
    }

    public class GKAchievement : NSObject
    {
        /// <summary>Reported progress by achievement identifier.</summary>
        static readonly Dictionary<string, double> reported = new Dictionary<string, double>();

        public GKAchievement(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }
        public double PercentComplete { get; set; }
        public bool ShowsCompletionBanner { get; set; }

        /// <summary>Records the progress; Game Center never lowers progress already reported.</summary>
        public void ReportAchievement(Action<NSError> completionHandler)
        {
            lock (reported)
            {
                reported.TryGetValue(Identifier, out var previous);
                reported[Identifier] = Math.Max(previous, Math.Min(PercentComplete, 100.0));
            }
            completionHandler?.Invoke(null);
        }

        /// <summary>The achievements the player has progress on.</summary>
        public static void LoadAchievements(Action<GKAchievement[], NSError> completionHandler)
        {
            GKAchievement[] achievements;
            lock (reported)
                achievements = reported.Select(pair => new GKAchievement(pair.Key) { PercentComplete = pair.Value }).ToArray();
            completionHandler?.Invoke(achievements, null);
        }

        public static void ResetAchivements(Action<NSError> completionHandler)
        {
            lock (reported)
                reported.Clear();
            completionHandler?.Invoke(null);
        }
    }

    public enum GKLeaderboardPlayerScope : long
    {
        Global = 0,
        FriendsOnly = 1,
    }

    public enum GKLeaderboardTimeScope : long
    {
        Today = 0,
        Week = 1,
        AllTime = 2,
    }

    public class GKLeaderboardEntry : NSObject
    {
        internal GKLeaderboardEntry(GKPlayer player, nint rank, nint score)
        {
            Player = player;
            Rank = rank;
            Score = score;
        }

        public GKPlayer Player { get; }
        public nint Rank { get; }
        public nint Score { get; }

        /// <summary>The entry's description, as Game Center's gives it: player, rank and score.</summary>
        public override string ToString()
        {
            return $"<GKLeaderboardEntry player:{Player?.DisplayName} rank:{Rank} score:{Score}>";
        }
    }

    public class GKLeaderboard : NSObject
    {
        /// <summary>Best score of each player, by leaderboard identifier.</summary>
        static readonly Dictionary<string, Dictionary<GKPlayer, nint>> scores = new Dictionary<string, Dictionary<GKPlayer, nint>>();

        GKLeaderboard(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }

        public GKLeaderboardPlayerScope PlayerScope { get; set; } = GKLeaderboardPlayerScope.Global;

        /// <summary>Ranks to load: 1 to 25 unless set.</summary>
        public NSRange Range { get; set; } = new NSRange(1, 25);

        /// <summary>Submits a score for the player to each leaderboard; each keeps the player's best.</summary>
        public static void SubmitScore(nint score, nuint context, GKPlayer player, string[] leaderboardIds, Action<NSError> completionHandler)
        {
            lock (scores)
            {
                foreach (var id in leaderboardIds)
                {
                    if (!scores.TryGetValue(id, out var board))
                        scores[id] = board = new Dictionary<GKPlayer, nint>();
                    if (!board.TryGetValue(player, out var best) || score > best)
                        board[player] = score;
                }
            }
            completionHandler?.Invoke(null);
        }

        /// <summary>The leaderboards with the given identifiers.</summary>
        public static void LoadLeaderboards(string[] leaderboardIds, Action<GKLeaderboard[], NSError> completionHandler)
        {
            completionHandler?.Invoke(leaderboardIds.Select(id => new GKLeaderboard(id)).ToArray(), null);
        }

        /// <summary>
        /// The entries ranked range.Location to range.Location + range.Length - 1 (best score first,
        /// rank 1), the local player's entry (null if the player has no score), and the count of
        /// players with a score. Only the stand-in's own players are on the boards, so the time
        /// scope and the friends scope change nothing.
        /// </summary>
        public void LoadEntries(GKLeaderboardPlayerScope playerScope, GKLeaderboardTimeScope timeScope, NSRange range,
            Action<GKLeaderboardEntry, GKLeaderboardEntry[], nint, NSError> completionHandler)
        {
            List<GKLeaderboardEntry> ranked;
            lock (scores)
            {
                scores.TryGetValue(Identifier, out var board);
                ranked = (board ?? new Dictionary<GKPlayer, nint>())
                    .OrderByDescending(pair => pair.Value)
                    .Select((pair, index) => new GKLeaderboardEntry(pair.Key, index + 1, pair.Value))
                    .ToList();
            }
            var local = ranked.FirstOrDefault(e => e.Player == GKLocalPlayer.LocalPlayer);
            var entries = ranked.Where(e => e.Rank >= range.Location && e.Rank < range.Location + range.Length).ToArray();
            completionHandler?.Invoke(local, entries, ranked.Count, null);
        }
    }

    public enum GKGameCenterViewControllerState : long
    {
        Default = -1,
        Leaderboards = 0,
        Achievements = 1,
    }

    public interface IGKGameCenterControllerDelegate
    {
        void Finished(GKGameCenterViewController controller);
    }

    public class GKGameCenterViewController : UIViewController
    {
        public GKGameCenterViewController(GKGameCenterViewControllerState state)
        {
            ViewState = state;
        }

        public GKGameCenterViewControllerState ViewState { get; set; }

        public IGKGameCenterControllerDelegate Delegate { get; set; }
    }
}
