/*
 * Static bridge from the game to iOS services: Game Center sign-in, achievements and leaderboards,
 * the iCloud key-value store used for save and settings data, an install ID in user defaults, the
 * store review prompt and the local network permission prompt. Init has to run first, since the
 * cloud save and delete calls return early until it sets Initialized. Game saves are guarded by a
 * progress level that GetCloudFileData records and SaveCloudFile compares against. GameKit replies
 * arrive in callbacks, so achievement, leaderboard and post results are kept in static fields
 * rather than returned.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Foundation;

using GameKit;
using Network;

using ObjCRuntime;

using UIKit;
#endregion // using statements

public static class iOSServices
{
    /// <summary>
    /// Set only at the end of Init; SaveCloudFile and DeleteCloudFile do nothing while it is false,
    /// while GetCloudFileData does not check it.
    /// </summary>
    private static bool Initialized = false;

    /// <summary>
    /// Read on each use from the key window, so presenting a Game Center screen needs a key window
    /// with a root controller at that moment.
    /// </summary>
    public static UIViewController GameViewController { get { return UIApplication.SharedApplication.KeyWindow.RootViewController; } }
     
    /// <summary>
    /// Keyed by achievement identifier; null means not loaded, and once LoadAchievements answers it
    /// holds a dictionary even when the load returned nothing.
    /// </summary>
    private static Dictionary<string, GKAchievement> EarnedAchievementCache = null; // null = not yet init.

    public static iOSPurchaseManager PurchaseManager;

    /// <summary>
    /// Filled with the Game Center alias once authentication completes; null before that.
    /// </summary>
    public static string MyGamerDisplayName { get; private set; } = null;

    public static Action<string> acceptedJoinLobby = null;

    private static void Log(string message)
    {
        Console.WriteLine("[iOSServices] " + message);
    }

    //
    // Cloud Save
    //

    public const string DEFAULT_SAVE_KEY = "GameSave";
    public const string DEFAULT_SETTINGS_KEY = "Settings";
    public const string PROGRESS_KEY_SUFFIX = "_progress";
    const string INSTALLID_KEY = "TMNTInstallID";

    public static Func<byte[], int, int> GetProgressLevelForCloudResolution = null;
    /// <summary>
    /// Progress values last read from the cloud by GetCloudFileData; currentSaveProgress starts at
    /// 0 and is the bar SaveCloudFile compares a new game save against.
    /// </summary>
    static long currentSettingsProgress = 0, currentSaveProgress = 0;

    /// <summary>
    /// The function passed in maps a save payload and player index to a progress level and is kept
    /// for SaveCloudFile; a null function turns the progress comparison off.
    /// </summary>
    public static void Init(Func<byte[], int, int> getProgressLevelFunc)
    {
        // Assign Progress Getter
        //
        GetProgressLevelForCloudResolution = getProgressLevelFunc;

        // The sync result is only logged; Init continues either way.
        bool syncSuccess = NSUbiquitousKeyValueStore.DefaultStore.Synchronize();

        Console.WriteLine("iCloud sync {0}", syncSuccess ? "good" : "failed");
        
        if (IsSignedIn)
        {
            AuthPlayer();
        }

        iOSServices.PurchaseManager = new iOSPurchaseManager();

        Initialized = true;
    }


    /// <summary>
    /// Called from the authentication handler once the player is signed in: it stores the alias,
    /// syncs the key-value store again and loads the achievement cache.
    /// </summary>
    private static void OnAuthenticated()
    {
        MyGamerDisplayName = GKLocalPlayer.LocalPlayer.Alias;
        Log("Call onAuthenticated, display name: " + MyGamerDisplayName);

        // Sync key-value store from iCloud
        //
        NSUbiquitousKeyValueStore.DefaultStore.Synchronize();


        LoadAchievements();
    }


    public static bool IsSignedIn { get { return GKLocalPlayer.Local.Authenticated; } }
    /// <summary>
    /// Only signs up a handler when the player is not yet authenticated; GameKit then calls it with
    /// a sign-in view controller to show or, once sign-in is done, with none.
    /// </summary>
    public static void AuthPlayer() // May ask the user to log into their Game Center account, if necessary
    {
        Log("Call AuthPlayer");

        var localPlayer = GKLocalPlayer.Local;
        if (!IsSignedIn)
        {   
            localPlayer.AuthenticateHandler += (UIViewController ui, NSError error) =>
                                                {
                                                    Log("Auth result: " + error);
                                                    // A non-null controller is GameKit's sign-in screen
                                                    // and is presented over the game; a null one with
                                                    // the player authenticated means sign-in finished.
                                                    if (ui != null)
                                                    {
                                                        GameViewController.PresentViewController(ui, true, null);
                                                    }
                                                    else if (GKLocalPlayer.LocalPlayer.Authenticated)
                                                    {
                                                        OnAuthenticated();
                                                    }
                                                };
        }
    }

    /// <summary>
    /// The optional key is an unlock that arrived before the cache existed; it is replayed after
    /// the cache is set, when UnlockAchievement no longer defers.
    /// </summary>
    private static void LoadAchievements(string thenUnlockAchievementKey = null)
    {
        GKAchievement.LoadAchievements((achievements, error) => {
            Dictionary<string, GKAchievement> achievementsDict = new Dictionary<string, GKAchievement>();
            
            if (achievements != null)
            {
                // ToDictionary throws if two returned achievements share an identifier.
                achievementsDict = achievements.ToDictionary(item => item.Identifier, item => item);
            }

            EarnedAchievementCache = achievementsDict;
            
            if (thenUnlockAchievementKey != null)
            {
                UnlockAchievement(thenUnlockAchievementKey);
            }
        });
    }

    public static void UnlockAchievement(string key)
    {
        Console.WriteLine("Unlock achievement {0}", key);

        // The first call with no cache starts the load and returns; the same key is then unlocked
        // from the load callback.
        if (EarnedAchievementCache == null)
        {
            // hasn't loaded achievements list -- do so now
            LoadAchievements(key);
            return;
        }

        GKAchievement achievement = null;
        if (EarnedAchievementCache.TryGetValue(key, out achievement))
        {
            // Entries already at 100 percent return here; because the cached entry is set to 100
            // before reporting, a later call also returns here even when that report failed.
            if (achievement.PercentComplete >= 100.0f)
            {
                // Achievement already 100% unlocked.
                return;
            }
        }
        else
        {
            // Unknown identifiers get a new achievement, shown with a completion banner and cached
            // before reporting.
            achievement = new GKAchievement(key);
            achievement.ShowsCompletionBanner = true;
            EarnedAchievementCache[achievement.Identifier] = achievement;
        }

        achievement.PercentComplete = 100.0f;
        achievement.ReportAchievement(error => {
            
            if (error != null)
            {
                Log("Reporting achievement FAILED: " + error);
            }
        });  
    }

    /// <summary>
    /// Only asks GameKit to reset, with no callback; EarnedAchievementCache keeps its entries.
    /// </summary>
    public static void ResetAchievements()
    {
        GKAchievement.ResetAchivements(null);
    }

    /// <summary>
    /// Both Game Center screens are presented on the game's root controller and closed by
    /// DismissGameCenterWhenFinished.
    /// </summary>
    public static void OpenLeaderboardsController()
    {
        var gameCenterController = new GKGameCenterViewController(GKGameCenterViewControllerState.Leaderboards){
            ViewState = GKGameCenterViewControllerState.Leaderboards,
            Delegate = new DismissGameCenterWhenFinished()
        };

        GameViewController.PresentViewController(gameCenterController, true, null);
    }

    public static void OpenAchievementsController()
    {
        var gameCenterController = new GKGameCenterViewController(GKGameCenterViewControllerState.Achievements){
            ViewState = GKGameCenterViewControllerState.Achievements,
            Delegate = new DismissGameCenterWhenFinished()
        };

        GameViewController.PresentViewController(gameCenterController, true, null);
    }

    /// <summary>
    /// Removes the payload and its progress entry; the literal suffix matches PROGRESS_KEY_SUFFIX.
    /// </summary>
    public static void DeleteCloudFile(string key = DEFAULT_SAVE_KEY)
    {
        if (!Initialized)
        {
            return;
        }

        Log("Deleting CloudFile " + key);
        
        NSUbiquitousKeyValueStore.DefaultStore.Remove(key);
        NSUbiquitousKeyValueStore.DefaultStore.Remove(key + "_progress");
    }

    /// <summary>
    /// payload must not be null, since its length is read before the Initialized check.
    /// </summary>
    public static void SaveCloudFile(byte[] payload, string key = DEFAULT_SAVE_KEY, int playerIndex = 0, bool forceSave = false)
    {
        Console.WriteLine("Save cloud file {0}, payload size {1}", key, payload.Length);
        
        if (!Initialized)
        {
            return;
        }

        // Oversized data is only logged; the save still goes ahead.
        if (payload.Length >= 1 * 1024 * 1024)
        {
            Log($"Data exceeds 1MB ({payload.Length} bytes) -- NSUbiquitousKeyValueStore may fail!");
        }

        // Both values start at -1, so any key other than the game save, or the game save without a
        // progress function, always takes the write branch and stores a progress of -1.
        long currentProgress = -1, newProgress = -1;

        if (key == DEFAULT_SAVE_KEY && GetProgressLevelForCloudResolution != null)
        {
            newProgress = GetProgressLevelForCloudResolution(payload, playerIndex);
            currentProgress = currentSaveProgress;
        }

        // For example, with currentSaveProgress 5 from the last read, a game save whose payload
        // scores 3 is dropped unless forceSave is set, while one scoring 5 or more is written with
        // its level; currentSaveProgress itself is not raised here.
        if (forceSave || newProgress >= currentProgress)
        {
            Console.WriteLine("Progress {0}: {1}", key + PROGRESS_KEY_SUFFIX, newProgress);
            
            Console.WriteLine("Set data for {0}", key);
            NSUbiquitousKeyValueStore.DefaultStore.SetData(key, NSData.FromArray(payload));
            NSUbiquitousKeyValueStore.DefaultStore.SetLong(key + PROGRESS_KEY_SUFFIX, newProgress);
        }
        else
        {
            // only save this payload if it's not the game save
            if (key != DEFAULT_SAVE_KEY)
            {
                Console.WriteLine("Set data for {0}", key);
                NSUbiquitousKeyValueStore.DefaultStore.SetData(key, NSData.FromArray(payload));
            }
        }
    }

    // Progress value can be used to resolve a conflict if another console saved a save file in a less recent game context
    public static void GetCloudFileData(out byte[] payload, out long progressValue, string key = DEFAULT_SAVE_KEY)
    {
        // A missing key gives a null payload, and GetLong gives 0 for a missing progress key.
        payload = NSUbiquitousKeyValueStore.DefaultStore.GetData(key)?.ToArray();
        progressValue = NSUbiquitousKeyValueStore.DefaultStore.GetLong(key + PROGRESS_KEY_SUFFIX);
        
        Console.WriteLine("Get cloud file {0}, progress {1}", key, progressValue);
        
        // Recording the read progress is what arms the comparison in SaveCloudFile, so reading the
        // game save before saving it keeps lower-progress saves from replacing it.
        if (key == DEFAULT_SAVE_KEY) currentSaveProgress = progressValue;
        else if (key == DEFAULT_SETTINGS_KEY) currentSettingsProgress = progressValue;
    }

    // Asks for user review. Shows the review prompt if conditions permit. May not always show even if requested.
    // Call randomly! Not when the user does something.
    public static void RequestStoreReview()
    {
        StoreKit.SKStoreReviewController.RequestReview();
    }

    public static void PostScoreToLeaderboard(string identifier, long score)
    {   
        // Returns before any callback is set up, so neither flag changes while the player is
        // signed out.
        if (!IsSignedIn) return;
        
        Log("Posting score to leaderboard " + identifier + score);
        
        var idsarr = new string[] { identifier };
        // The score is passed as a native integer with context 0; the callback runs later and sets
        // LeaderboardPostSuccess, then LeaderboardPostOver.
        GKLeaderboard.SubmitScore(new IntPtr(score), 0, GKLocalPlayer.LocalPlayer, idsarr, (NSError error) => {
            
            if (error != null)
            {
                LeaderboardPostSuccess = false;
                Log("Error reporting score to leaderboard " + identifier + ": " + error.LocalizedFailureReason);
            }
            else
            {
                LeaderboardPostSuccess = true;
            }

            Log("Posting done");
            LeaderboardPostOver = true;
        });
    }

    /// <summary>
    /// Each fetch puts a new MetaLeaderboard here under the leaderboard identifier, replacing any
    /// earlier one for that identifier.
    /// </summary>
    public static Dictionary<string, MetaLeaderboard> GlobalLeaderboards = new Dictionary<string, MetaLeaderboard>();
    public static Dictionary<string, MetaLeaderboard> FriendsLeaderboards = new Dictionary<string, MetaLeaderboard>();
    /// <summary>
    /// Maps GamePlayerId to display name, filled only from fetched leaderboard entries.
    /// </summary>
    public static Dictionary<string, string> PlayerDisplayNamesCache = new Dictionary<string, string>();

    /// <summary>
    /// friendsOnly only picks which dictionary receives the result; the entries loaded use the
    /// leaderboard's own PlayerScope and Range, over all time.
    /// </summary>
    public static void FetchLeaderboard(string identifier, int count, bool friendsOnly = false, bool centeredAroundPlayer = false)
    {
        if (!IsSignedIn) return;
        
        Log("Fetching leaderboard " + identifier);
        // Registered before the async load, so IsReady stays false until Scores is filled. If no
        // leaderboard comes back, Scores becomes empty and Error is set.
        MetaLeaderboard metaboard = new MetaLeaderboard();
        if (friendsOnly) FriendsLeaderboards[identifier] = metaboard;
        else GlobalLeaderboards[identifier] = metaboard;
        
        GKLeaderboard.LoadLeaderboards(new string[] { identifier }, (GKLeaderboard[] leaderboards, NSError err) => {
        if (leaderboards != null && leaderboards.Length > 0)
        {
            var leaderboard = leaderboards[0];
            
            Console.WriteLine(leaderboard);

            // look up scores in the leaderboard's scope, all time
            
            leaderboard.LoadEntries(leaderboard.PlayerScope,

                                    GKLeaderboardTimeScope.AllTime,
                                    leaderboard.Range,

                                    (GKLeaderboardEntry localPlayerEntry, GKLeaderboardEntry[] entries, nint totalPlayerCount, NSError error) => {
                                        
                Log("LoadScores for " + leaderboard.Identifier);

                // No entries, whether from an error or an empty board, yields an empty Scores
                // array with Error set, which still counts as ready.
                if (entries == null || entries.Length == 0)
                {
                    metaboard.Error = true;
                    Log("Error: " + error);
                    metaboard.Scores = new GKLeaderboardEntry[0];
                }
                else
                {
                    // Scores starts with count slots; with count 10 and only 4 entries, slots 4 to
                    // 9 stay null.
                    metaboard.Scores = new GKLeaderboardEntry[count];
                    
                    if (centeredAroundPlayer)
                    {
                        if (localPlayerEntry != null && localPlayerEntry.Score != 0)
                        {
                            // get count scores around the player's ranking
                            
                            int scorecount = 0;
                            // The window starts half a count before the player's rank, floored at
                            // 0: rank 12 with count 10 gives entries 7 to 16, stopping early at
                            // the end of the array.
                            nint minrange = Math.Max(0, localPlayerEntry.Rank - (count / 2));
                            for (int i = 0; i < count; i++)
                            {
                                if (minrange + i >= entries.Length) break;
                                var score = entries[minrange + i];
                                metaboard.Scores[scorecount++] = score;
                                PlayerDisplayNamesCache[score.Player.GamePlayerId] = score.Player.DisplayName;
                            }
                        }
                        else
                        {
                            // Without a player entry or with a zero score, the centred view is
                            // empty but Error stays false.
                            metaboard.Scores = new GKLeaderboardEntry[0];
                        }
                    }
                    else
                    {
                        for (int i = 0; i < count && i < entries.Length; i++)
                        {
                            var score = entries[i];
                            metaboard.Scores[i] = score;
                            PlayerDisplayNamesCache[score.Player.GamePlayerId] = score.Player.DisplayName;
                        }
                    }
                }
            });
        }
        else
        {
            // Reached when no leaderboard came back for the identifier; the board is marked failed
            // and ready at once.
            metaboard.Error = true;
            Log("Error: " + err);
            metaboard.Scores = new GKLeaderboardEntry[0];
        }});
    }

    /// <summary>
    /// Returns null for players not seen in any fetched leaderboard.
    /// </summary>
    public static string GetCachedDisplayNameForPlayer(string playerIdentifier)
    {
        string name;
        if (PlayerDisplayNamesCache.TryGetValue(playerIdentifier, out name))
        {
            return name;
        }

        return null;
    }

    /// <summary>
    /// Generated once as a new UUID and kept in the local user defaults, so later calls return the
    /// same string until those defaults are cleared.
    /// </summary>
    public static string GetInstallID()
    {
        string installID = NSUserDefaults.StandardUserDefaults.StringForKey(INSTALLID_KEY);
        if (installID == null)
        {
            installID = new NSUuid().ToString();
            NSUserDefaults.StandardUserDefaults.SetString(installID, INSTALLID_KEY);
            NSUserDefaults.StandardUserDefaults.Synchronize();
        }

        return installID;
    }

    /// <summary>
    /// Result holder for one fetch; readiness is signalled by Scores being non-null, and Error only
    /// says why it may be empty.
    /// </summary>
    public class MetaLeaderboard
    {
        public bool Error;
        public GKLeaderboardEntry[] Scores;
        public bool IsReady {
            get { return Scores != null; }
        }
    }

    /// <summary>
    /// Neither flag is cleared when a post starts, so after the first completed post
    /// LeaderboardPostOver stays true.
    /// </summary>
    public static bool LeaderboardPostOver = false;
    public static bool LeaderboardPostSuccess = false;

    // Function to request access to the local network.  Needed to inform iOS
    // to pop up the local network permission dialog to ask the player to
    // allow access.  This permission is required to call Bonjour-based
    // networking, like Nearby Connections.
    public static void RequestLocalNetworkAccess(Action<bool> onCompletion)
    {
        // Broadcast a Bonjour service to inform iOS that this app uses Bonjour-based
        // networking; this is required to prompt user for Local Network permission.
        NSNetService netService = new NSNetService("local.",
                                                "_lnp._tcp.",
                                                "LocalNetworkPrivacy",
                                                1100);
        // Browse for a Bonjour service to prompt the Local Network Privacy.
        NWParameters parameters = new NWParameters();
        parameters.IncludePeerToPeer = true;
        NWBrowserDescriptor descriptor = NWBrowserDescriptor.CreateBonjourService("_bonjour._tcp");

        var browser = new NWBrowser(descriptor, parameters);

        // Helper to shut down the browser and clean up.
        void finish() {
            // finish clears onCompletion as well, so only whichever of the browser failure or the
            // publish event comes first reports, and later events invoke nothing.
            browser?.Cancel();
            browser = null;
            netService?.Stop();
            netService = null;
            onCompletion = null;
        }

        // Implement state change callback for browser.
        browser.SetStateChangesHandler((newState, error) =>
        {
            // Ready and cancelled states need no action; any other state means access failed.
            if (newState != NWBrowserState.Ready && newState != NWBrowserState.Cancelled)
            {
                Log(error.ToString());
                
                onCompletion?.Invoke(false);
                finish();
            }
        });

        // Register for notification that local network permission has been granted.
        netService.Published += (sender, e) =>
        {
            Log("Local network access has been granted");
            
            onCompletion?.Invoke(true);
            finish();
        };
        
        netService?.Publish();
        // Browser state changes are delivered on the main queue.
        browser?.SetDispatchQueue(CoreFoundation.DispatchQueue.MainQueue);
        browser?.Start();
    }

    #region - Game Center Delegates

    // handles all callbacks from GameCenter
    internal class DismissGameCenterWhenFinished : NSObject, IGKGameCenterControllerDelegate
    {
        /// <summary>
        /// Dismisses the Game Center screen, animated, once the player closes it.
        /// </summary>
        public void Finished (GKGameCenterViewController controller)
        {
            controller.DismissViewController(true, null);
        }
    }

    #endregion
}
