using System;
using System.Collections.Generic;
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
    public class AchievementManager : AchievementManagerBase
    {
        private readonly Dictionary<iOSAchievements, string> achievementToiOSAchievementKey;

        public enum iOSAchievements
        {
            CompleteSeason = 5,
            CompleteCast = 6,
            ClassicCouch = 7,
            LikeTheOldDays = 8,
            MasterOfOne = 9,
            MostFearsome = 10,
            Teamwork = 11,
            KindBrother = 12,
            SharingIsCaring = 13,
            BiggestFan = 14,
            Multitasker = 15,
            Elephant = 17,
            Cowabunga = 22,
            PizzaTime = 25,
            AntiqueStore = 26,
            NoNeedMutagen = 27,
            ReturnSender = 29,
        }

        public string GetIOSAchievementID(iOSAchievements type)
        {
            if (!achievementToiOSAchievementKey.TryGetValue(type, out string ret))
            {
                Console.WriteLine($"No iOS Achievement for {type}");
                return string.Empty;
            }

            return ret;
        }

        public bool Ready
        {
            get
            {
                return true;
            }
        }

		public void InitPlatform()
		{
		}

        public bool AlreadyUnlocked(string i_achievementID)
        {
            return UserSave.Singleton.AchievementLockState[i_achievementID] != LockState.Locked;
        }

		protected override void DoUnlock(StatsAchievementsSave save, int achievementID)
        {
            //we want to save the local stats for iOS achievements even though we will still get
            //the achievements from the store.
            base.DoUnlock(save, achievementID);

            //ensuring call is on the ui thread to prevent visual stutter
            UIDevice.CurrentDevice.InvokeOnMainThread(() =>
            {
                iOSServices.UnlockAchievement(GetIOSAchievementID((iOSAchievements) achievementID));
            });
        }


        public void ShowSystemMenu()
        {
        }

        public AchievementManager():base()
        {
            Dictionary<iOSAchievements, string> tempDictioniOS = new Dictionary<iOSAchievements, string>();
            tempDictioniOS.Add(iOSAchievements.CompleteSeason, "achvTitleCompleteSeason");
            tempDictioniOS.Add(iOSAchievements.CompleteCast, "achvTitleCompleteCast");
            tempDictioniOS.Add(iOSAchievements.ClassicCouch, "achvDescClassicCouch");
            tempDictioniOS.Add(iOSAchievements.LikeTheOldDays, "achvTitleLikeTheOldDays");
            tempDictioniOS.Add(iOSAchievements.MasterOfOne, "achvTitleMasterOfOne");
            tempDictioniOS.Add(iOSAchievements.MostFearsome, "achvTitleMostFearsome");
            tempDictioniOS.Add(iOSAchievements.Teamwork, "achvTitleTeamwork");
            tempDictioniOS.Add(iOSAchievements.KindBrother, "achvTitleKindBrother");
            tempDictioniOS.Add(iOSAchievements.SharingIsCaring, "achvTitleSharingIsCaring");
            tempDictioniOS.Add(iOSAchievements.BiggestFan, "achvTitleBiggestFan");
            tempDictioniOS.Add(iOSAchievements.Multitasker, "achvTitleMultitasker");
            tempDictioniOS.Add(iOSAchievements.Elephant, "achvTitleElephant");
            tempDictioniOS.Add(iOSAchievements.Cowabunga, "achvTitleCowabunga");
            tempDictioniOS.Add(iOSAchievements.PizzaTime, "achvTitlePizzaTime");
            tempDictioniOS.Add(iOSAchievements.AntiqueStore, "achvTitleAntiqueStore");
            tempDictioniOS.Add(iOSAchievements.NoNeedMutagen, "achvTitleNoNeedMutagen");
            tempDictioniOS.Add(iOSAchievements.ReturnSender, "achvTitleReturnSender");

            achievementToiOSAchievementKey = tempDictioniOS;
        }
	}
}
