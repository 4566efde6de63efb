using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using CalteRia.Context;
using Microsoft.Xna.Framework;
using CalteRia.Data;
using CalteRia.Save;
using CalteRia.System.Achievements;
using CalteRia.System.Helper;

#if IOS
using Foundation;
using UIKit;

#if EPIC
using Epic.OnlineServices;
using Epic.OnlineServices.Achievements;
#endif
#endif
    
namespace CalteRia.System.Achievements
{
    public class AchievementInfo
    {
        

        public string ID { get; private set; } = "";
        public bool Hidden { get; protected set; } = false;
        public string StoreID { get; private set; } = "";
        public Localisation.LocID Title { get; private set; } = new Localisation.LocID();
        public Localisation.LocID Description { get; private set; } = new Localisation.LocID();
        public static readonly Localisation.LocID COMPLETED_LOC = new Localisation.LocID("mnuChallengeCompleted");

        public AchievementInfo(string id, bool hidden = false)
        {
            ID = id;
            Hidden = hidden;
            Title.ID = string.Format("achvTitle{0}", ID);
            Description.ID = string.Format("achvDesc{0}", ID);
        }

        public virtual void Init()
        {
        }

        public virtual bool DoCheck(StatsAchievementsSave save)
        { 
            return false;
        }

        public virtual string GetStateString(StatsAchievementsSave save)
        {
            if (save.AchievementLockState[ID] == LockState.Locked)
            {
                return "";
            }
            else            
                return COMPLETED_LOC.GetString();                
        }
        public virtual string EpicStatTresholds
        {
            get
            {
                return "";
            }
        }
    }
    
    public class AchievementManagerBase
    {
        

        public static AchievementManager Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new AchievementManager();
                }
                return _singleton;
            }
        }

        public List<AchievementInfo> Achievements { get { return _achievementList;} }

        public virtual bool Ready
        {
            get
            {
                return true;
            }
        }

        public bool CanUnlockAchievements { get; set; } = true;

        public static bool FetchingAchievements
        {
            get
            {
                return _fetchingAchievements;
            }
        }

        //we do not want to be able to show the native sys menu in-game.
        public bool CanShowInStartMenu
        {
            get
            {
                return false;
            }
        }

        public object ThreadLock { get { return _threadLock; } }
        private List<AchievementInfo> _achievementList = new List<AchievementInfo>();
        private Thread _thread = null;
        private bool _stop = false;
        private object _threadLock = new object();

        private static readonly string AM_PROJECT = "Menu\\Project\\AchievementToast";

        private static AchievementManager _singleton = null;
        private static bool _fetchingAchievements = false;
        private static List<string> _completedAchievements = new List<string>();

        public void Add(AchievementInfo ach)
        {
            _achievementList.Add(ach);
        }

        public virtual void ResetAllAchievements()
        {
        }

        public void UnlockAchievement(int achievementID, StatsAchievementsSave save)
        {
            lock (ThreadLock)
            {
                if (!CanUnlockAchievements)
                    return;

                if (save != null && save.IsLocal && achievementID < _achievementList.Count)
                {
                    AchievementInfo info = _achievementList[achievementID];
                    if (save.AchievementLockState[info.ID] == LockState.Locked)
                    {
                        save.AchievementLockState[info.ID] = LockState.JustUnlocked;
                        save.RequestSave = true;
                    }
                }
            }
        }

        // Synchronizes achievements on all locally available profiles.
        public void UnlockAchievementAll(int achivementID)
        {
            if (!CanUnlockAchievements)
                return;

            if (EngineSettings.Singleton.SaveSlots > 1)
            {
                List<UserSave> userSaves = SaveSystemBase.Singleton.GetSavesOfType<UserSave>(true);
                foreach (UserSave saveInfo in userSaves)
                    if (saveInfo.IsLocal)
                        UnlockAchievement(achivementID, saveInfo);
            }
            else
            {
                List<PlayerSave> playerSaves = SaveSystemBase.Singleton.GetSavesOfType<PlayerSave>(true);
                foreach (PlayerSave saveInfo in playerSaves)
                    if (saveInfo.IsLocal)
                        UnlockAchievement(achivementID, saveInfo);
            }
        }

        public virtual void Init()
        {
            lock (SaveSystemBase.Singleton.ThreadLock)
            {
                List<StatsAchievementsSave> statsAchievementsSaves = SaveSystemBase.Singleton.GetSavesOfType<StatsAchievementsSave>(false);
                foreach (StatsAchievementsSave saveInfo in statsAchievementsSaves)
                {
                    saveInfo.InitAchievements();
                }
            }
            foreach (AchievementInfo achievement in Achievements)
                achievement.Init();

            _thread = new Thread(BackgroundUpdate);
            _thread.IsBackground = true;
            _thread.Name = "Achievement Thread";
            _thread.Start();
        }

        public void Uninit()
        {
            _stop = true;
        }

        public void Tick(float deltaTime)
        {
        }

        protected virtual void DoUnlock(StatsAchievementsSave save, int achievementID)
        {
            if (save.IsLocal)
            {
                DoEpicUnlock(achievementID);

                AchievementInfo info = _achievementList[achievementID];
                save.AchievementLockState[info.ID] = LockState.Unlocked;
                SaveSystemBase.Singleton.RequestSave(typeof(UserSave));
            }
        }

        private void DoEpicUnlock(int achievementID)
        {
            
        }

        public void ProcessMessage(ParisObject sender, int messageType, Messaging.MessageExtraInfo param)
        {
            switch (messageType)
            {
                case (int)Messaging.MessageType.PlayerCompletedZone:
                    {
                        UpdateAchievements(typeof(StatAchievementInfo));
                        break;
                    }
                default:
                    break;
            }
        }

        public void Render()
        {
        }

        public void UpdateAchievements(Type achievementType)
        {
            lock (SaveSystemBase.Singleton.ThreadLock)
            {
                lock (ThreadLock)
                {
                    if (!CanUnlockAchievements)
                        return;

                    List<StatsAchievementsSave> statsAchievementsSaves = SaveSystemBase.Singleton.GetSavesOfType<StatsAchievementsSave>(true);
                    foreach (var achievement in Achievements)
                    {
                        if (achievementType.IsAssignableFrom(achievement.GetType()))
                        {
                            foreach (StatsAchievementsSave saveInfo in statsAchievementsSaves)
                            {
                                bool stored = false;
                                if (saveInfo.Used && saveInfo.IsLocal
                                    && saveInfo.AchievementLockState[achievement.ID] == LockState.Locked)
                                {
                                    if (achievement.DoCheck(saveInfo))
                                    {
                                        saveInfo.AchievementLockState[achievement.ID] = LockState.JustUnlocked;
                                        stored = true;

                                        //ensuring call is on the ui thread to prevent visual stutter
                                        UIDevice.CurrentDevice.InvokeOnMainThread(() =>
                                        {
                                            if (Enum.TryParse(achievement.ID, out AchievementManager.iOSAchievements parsedEnum))
                                            {
                                                iOSServices.UnlockAchievement(AchievementManager.Singleton.GetIOSAchievementID(parsedEnum));
                                            }
                                        });
                                    }
                                }

                                if (stored)
                                {
                                    StatsManagerBase.Singleton.Store(saveInfo);
                                    saveInfo.RequestSave = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        protected virtual bool AlreadyUnlocked(StatsAchievementsSave save, int achievementID)
        {
            bool ret = false;
            lock (ThreadLock)
            {
                AchievementInfo info = Achievements[achievementID];
                ret = save.AchievementLockState[info.ID] == LockState.Unlocked;
            }
            return ret;
        }

        protected virtual void StoreAchievements()
        {
            
        }
        
        private bool CheckUnlocks(StatsAchievementsSave save)
        {
            bool stored = false;
            if (save.IsLocal)
            {
                for (int i = 0; i < _achievementList.Count; i++)
                {
                    AchievementInfo achievement = _achievementList[i];

                    if (save.AchievementLockState[achievement.ID] == LockState.JustUnlocked)
                    {
                        if (AlreadyUnlocked(save, i))
                        {
                            save.AchievementLockState[achievement.ID] = LockState.Unlocked;
                            SaveSystemBase.Singleton.RequestSave(typeof(UserSave));
                        }
                        else
                        {
                            DoUnlock(save, i);
                            stored = true;
                        }
                    }
                }
            }
            return stored;
        }

        private void BackgroundUpdate()
        {
            Threading.SetThreadType(Threading.Type.Other);
            bool first = true;
            while (!_stop)
            {
                Thread.Sleep(500);
                if (!Ready)
                {
                    continue;
                }
                if (first)
                {
                    first = false;
                }

                lock (SaveSystemBase.Singleton.ThreadLock)
                {
                    lock (ThreadLock)
                    {
                        List<StatsAchievementsSave> statsAchievementsSaves = SaveSystemBase.Singleton.GetSavesOfType<StatsAchievementsSave>(true);
                        bool changesDone = false;
                        for (int i = statsAchievementsSaves.Count - 1; i >= 0; i--)
                        {
                            StatsAchievementsSave saveInfo = statsAchievementsSaves[i];
                            if (!saveInfo.StatsAndAchievementEnabled)
                            {
                                continue;
                            }
                            if (!saveInfo.Used || saveInfo.AchievementLockState == null)
                                continue;

                            if (saveInfo.ValidateAchievements)
                            {
                                for (int j = 0; j < saveInfo.AchievementLockState.Count; j++)
                                {
                                    AchievementInfo info = Achievements[j];
                                    if (saveInfo.AchievementLockState[info.ID] == LockState.Unlocked && !AlreadyUnlocked(saveInfo, j))
                                        saveInfo.AchievementLockState[info.ID] = LockState.JustUnlocked;
                                }
                                saveInfo.ValidateAchievements = false;
                            }

                            if (CheckUnlocks(saveInfo))
                                changesDone = true;
                        }

                        if (changesDone)
                            StoreAchievements();
                    }
                }
            }
        }

        public void FetchAchievements()
        {
            if (_fetchingAchievements)
                return;
        }

        public static void UnlockAchievement(string achievementId)
        {
            
        }

        private static void OnQueryPlayerAchievements(Epic.OnlineServices.Achievements.OnQueryPlayerAchievementsCompleteCallbackInfo data)
        {
            _completedAchievements.Clear();
            if (data.ResultCode == Result.Success)
            {
                AchievementsInterface achievementsInterface = EpicHelper.Interface.GetAchievementsInterface();

                var getPlayerAchievementCountOptions = new GetPlayerAchievementCountOptions() { UserId = EpicHelper.LocalUserId };

                uint achievementCount = achievementsInterface.GetPlayerAchievementCount(ref getPlayerAchievementCountOptions);

                for (uint i = 0; i < achievementCount; i++)
                {
                    var copyPlayerAchievementByIndexOptions = new CopyPlayerAchievementByIndexOptions()
                    {
                        LocalUserId = EpicHelper.LocalUserId,
                        TargetUserId = EpicHelper.LocalUserId,
                        AchievementIndex = i,
                    };

                    PlayerAchievement? achievement = null;

                    if (achievementsInterface.CopyPlayerAchievementByIndex(ref copyPlayerAchievementByIndexOptions, out achievement) == Result.Success && achievement != null)
                    {
                        if (achievement.Value.Progress >= 1.0)
                            _completedAchievements.Add(achievement.Value.AchievementId);
                    }
                }
            }
            else
                _fetchingAchievements = false;
        }

        public static bool GetAchievementState(string achievementId)
        {
            if (EpicHelper.IsLoggedIn && !_fetchingAchievements)
            {
                return _completedAchievements.Contains(achievementId);
            }

            return false;
        }

        private static void OnUnlockAchievementCallback(Epic.OnlineServices.Achievements.OnUnlockAchievementsCompleteCallbackInfo data)
        {
            if (data.ResultCode != Result.Success)
            {
            }
        }
	}

    public class AllTrophiesAchievementInfo : AchievementInfo
    {
        public AllTrophiesAchievementInfo(string id) : base(id, true)
        {
            
        }
    }
}
