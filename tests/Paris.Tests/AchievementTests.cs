using System;
using System.Reflection;
using CalteRia;
using CalteRia.Context;
using CalteRia.Menu.Control;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.Achievements;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.System.Input;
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

        /// <summary>
        /// On a fresh profile the achievements screen (the main menu's TurtleLair, as its
        /// Achievements item shows it) opens on the dojo with the touch player's save, shows its
        /// touch back button, and a press on it goes back.
        /// </summary>
        [Fact]
        public void AchievementsOpenAndGoBackOnAFreshProfile()
        {
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu && !ContextManager.Singleton.Loading));
            _game.Run(() =>
            {
                object lair = typeof(MainMenu).GetField("_turtleLair", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ContextManager.Singleton.CurrentContext);
                Type type = lair.GetType();
                // As a press on the title screen does: the presser becomes the player and the lair's controller.
                if (PlayerManager.Singleton.LocalHostPlayer == null)
                    PlayerManager.Singleton.AddPlayer(ParisInputType.Touch, 0);
                type.GetMethod("ResetController").Invoke(lair, null);

                type.GetMethod("Show").Invoke(lair, null);
                type.GetMethod("Tick").Invoke(lair, new object[] { 0f });
                Assert.False((bool)type.GetProperty("Hidden").GetValue(lair));

                var back = (TouchButtonControl)type.GetField("_backButtonTouch", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lair);
                Assert.True(back.Visible);
                back.PressCallback(back);
                Assert.True((bool)type.GetProperty("Hidden").GetValue(lair));
            });
        }
    }
}
