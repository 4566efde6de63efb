using System;
using CalteRia;
using CalteRia.Save;
using CalteRia.System.Achievements;
using Paris.Game.Data;
using Xunit;

namespace Paris.Tests
{
    [Collection("Game")]
    public class AchievementTests
    {
        readonly GameFixture _game;

        public AchievementTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// The game unlocks by AchievementID (RatKing, the balloon mini-game, Casey's pick, a hit
        /// while frozen...), and the manager finds the row at that index of the table that the start
        /// registered (AchievementData.ACHIEVEMENTS). Every id has to reach its own row: an id past
        /// the table is dropped, one off by a row unlocks another achievement.
        /// </summary>
        [Fact]
        public void EveryAchievementIdUnlocksItsOwnRow()
        {
            _game.Run(() =>
            {
                var manager = AchievementManagerBase.Singleton;
                bool couldUnlock = manager.CanUnlockAchievements;
                manager.CanUnlockAchievements = true;
                try
                {
                    var save = new StatsAchievementsSave();
                    save.InitAchievements();
                    for (int id = 0; id < (int)AchievementID.Count; id++)
                    {
                        manager.UnlockAchievement(id, save);
                        string name = ((AchievementID)id).ToString();
                        Assert.True(save.AchievementLockState.TryGetValue(name, out var state), name + " has no row");
                        Assert.Equal(LockState.JustUnlocked, state);
                    }
                }
                finally
                {
                    manager.CanUnlockAchievements = couldUnlock;
                }
            });
        }
    }
}
