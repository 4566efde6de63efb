/*
 * Sets up the iOS app: the app delegate configures Firebase crash reporting and remote config,
 * then creates and runs the game. It pauses and resumes the game and the local host player as the
 * app moves between background and foreground. StoreReview decides when to show a store review
 * prompt. RequestStoreReview first checks CanRequestStoreReview, then records the time as UTC
 * ticks and asks the save system to save SettingsSaveGame before showing the system prompt.
 * Project holds constant names.
 */
using System;
using System.Runtime.Versioning;
using Foundation;
using Helpshift;
using Paris.Game;
using UIKit;
namespace Paris
{
    public static class StoreReview
    {
        /// <summary>
        /// We store this as a long, and convert to a DateTime.
        /// </summary>
        public static long LastStoreReviewRequestTimestamp = 0;
        public static bool CanRequestStoreReview()
        {
            // Don't ask for a review too often
            var last = new DateTime(LastStoreReviewRequestTimestamp);
            var timeSinceLast = DateTime.UtcNow.Subtract(last);
            // For example, a request at 10:00 yesterday checked at 09:00 today gives about 0.96
            // days, so this returns false.
            if (timeSinceLast.TotalDays < 1)
            {
                return false;
            }
            // We bought the full game
            if (!global::Paris.Game.Menu.BuyIAP.HasUnlockedIAP())
            {
                return false;
            }
            // Standard mode
            if (global::Paris.Game.GameInfo.Singleton.GameMode != GameMode.Story)
            {
                return false;
            }
            // Solo play
            if (global::CalteRia.System.Networking.NetworkManagerBase.Singleton.IsConnected)
            {
                return false;
            }
            // Exactly one player is required, so zero or several local players both block the
            // prompt.
            if (global::CalteRia.System.PlayerManager.Singleton.Players.Count != 1)
            {
                return false;
            }
            // We've made some progress
            if (global::Paris.Game.GameInfo.Singleton.CurrentStageData.Index < 2)
            {
                return false;
            }
            return true;
        }
        public static bool RequestStoreReview()
        {
            if (!CanRequestStoreReview())
            {
                return false;
            }
            // The time is recorded before the prompt is requested. A second call within a day then
            // returns false even if the system chose not to show anything.
            LastStoreReviewRequestTimestamp = DateTime.UtcNow.Ticks;
            global::CalteRia.Save.SaveSystemBase.Singleton.RequestSave(typeof(SettingsSaveGame));
            // StoreKit decides whether the prompt actually appears, so true only means a request
            // was made.
            StoreKit.SKStoreReviewController.RequestReview();
            return true;
        }
    }

    [Register("AppDelegate")]
    class ProgramIOS : UIApplicationDelegate
    {
        private static Paris _game;
        public override bool FinishedLaunching(UIApplication app, NSDictionary options)
        {
            // Setup Firebase
            Firebase.Core.App.Configure();
            Firebase.Crashlytics.Crashlytics.SharedInstance.Init();
            Firebase.Crashlytics.Crashlytics.SharedInstance.SetCrashlyticsCollectionEnabled(true);
            // Send off reports once game has been restarted, this means we don't send them while the game is running, which then gets cached
            Firebase.Crashlytics.Crashlytics.SharedInstance.SendUnsentReports();
            // Fetch any new remote configs
            Firebase.RemoteConfig.RemoteConfig.SharedInstance.Fetch((status, error) =>
            {
                switch (status)
                {
                    case Firebase.RemoteConfig.RemoteConfigFetchStatus.Success:
                        Console.WriteLine("Config Fetched!");
                        Firebase.RemoteConfig.RemoteConfig.SharedInstance.Activate();
                        break;
                    case Firebase.RemoteConfig.RemoteConfigFetchStatus.NoFetchYet:
                    case Firebase.RemoteConfig.RemoteConfigFetchStatus.Failure:
                    case Firebase.RemoteConfig.RemoteConfigFetchStatus.Throttled:
                        Console.WriteLine("Config not fetched...");
                        break;
                }
            });
            _game = new Paris();
            // Helpshift is initialised after the game object exists but before Run starts the game
            // loop.
            Paris.InitHelpshift();
            _game.Run();

            return true;
        }

        public override void DidEnterBackground(UIApplication application)
        {
            // The app can be backgrounded before PlayerManager exists, so SingletonCreated is
            // checked before Singleton is read.
            if (global::CalteRia.System.PlayerManager.SingletonCreated && global::CalteRia.System.PlayerManager.Singleton != null)
            {
                if (global::CalteRia.System.PlayerManager.Singleton.LocalHostPlayer != null)
                {
                    global::CalteRia.System.PlayerManager.Singleton.LocalHostPlayer.SentToBackground();
                }
            }
            // _game is set in FinishedLaunching, which runs before any background event.
            _game.Pause();
            GC.Collect();
        }

        /// <summary>
        /// -1 means no background task is active. WillEnterForeground ends any other value and then
        /// resets it to -1.
        /// </summary>
        nint _backgroundTask = -1;
        public override void WillEnterForeground(UIApplication application)
        {
            if (_backgroundTask != -1)
            {
                application.EndBackgroundTask(_backgroundTask);
                _backgroundTask = -1;
            }
            GC.Collect();
            if (global::CalteRia.System.PlayerManager.SingletonCreated && global::CalteRia.System.PlayerManager.Singleton.LocalHostPlayer != null)
            {
                global::CalteRia.System.PlayerManager.Singleton.LocalHostPlayer.BackFromBackground();
            }
            _game.Resume();
        }

        static void Main(string[] args)
        {
            try
            {
                // Runs the app loop with ProgramIOS as the delegate. An exception that escapes it
                // is written to the console, and then Main returns.
                UIApplication.Main(args, null, typeof(ProgramIOS));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + ex.StackTrace);
            }
            // if you want to use a different Application Delegate class from "ProgramIOS"
            // you can specify it here.
        }
    }

    /// <summary>
    /// Class for assigned values to the project.
    /// </summary>
	public sealed class Project
    {
        public const string ProjectName = "TMNT";
        public const string ProjectTitle = "TMNT";
    }
}
