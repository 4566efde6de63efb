using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Menu.Control;
using CalteRia.Save;
using CalteRia.System;
using Paris.Game;
using Paris.Game.Menu;
using Paris.System.Input;
using Xunit;

namespace Paris.Tests
{
    [Collection("Game")]
    public class SettingsSaveTests
    {
        readonly GameFixture _game;

        public SettingsSaveTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// A changed master volume is saved as Options saves it (SaveOptionChanges: the local
        /// settings save enabled, then RequestSave) into HOME/Documents/Settings.cfg, and a load
        /// through SaveSystem reads that file back.
        /// </summary>
        [Fact]
        public void SettingsAreWrittenUnderDocumentsAndReadBack()
        {
            string path = Path.Combine(_game.Home, "Documents", "Settings.cfg");
            float volume = _game.Run(() => AudioManager.Singleton.MasterVolume) > 0.5f ? 0.35f : 0.8f;

            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
            _game.Run(() =>
            {
                SettingsSaveGame settings = SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true).Single();
                Assert.Equal(path, SaveSystem.SavedGamePath(settings));
                settings.MasterVolume = volume;
                settings.SaveDisabled = false;
                SaveSystemBase.Singleton.RequestSave(typeof(SettingsSaveGame));
            });
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready && File.Exists(path)), "No settings file. Output:\n" + _game.Output);

            int logStart = _game.Output.Length;
            _game.Run(() =>
            {
                AudioManager.Singleton.MasterVolume = 1f - volume;
                SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true).Single().RequestLoad = true;
            });
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
            Assert.Equal(volume, _game.Run(() => AudioManager.Singleton.MasterVolume), 3);
            Assert.DoesNotContain("Error loading saved game", _game.Output.Substring(logStart));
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
