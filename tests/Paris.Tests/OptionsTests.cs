using System.Linq;
using System.Reflection;
using CalteRia.Context;
using CalteRia.Menu.Control;
using CalteRia.Save;
using CalteRia.System.AssetPacks;
using CalteRia.System;
using CalteRia.System.Localisation;
using Microsoft.Xna.Framework;
using Paris.Game;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.System.Input;
using Xunit;

namespace Paris.Tests
{
    [Collection("Game")]
    public class OptionsTests
    {
        readonly GameFixture _game;

        public OptionsTests(GameFixture game)
        {
            _game = game;
        }

        static T Field<T>(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            return default;
        }

        /// <summary>
        /// Opens the main menu on its Options screen, the way a language reload reopens it
        /// (GameInfo.MainMenuSaveState), and returns it once the screen is up.
        /// </summary>
        MainMenu OpenOptions()
        {
            _game.Run(() =>
            {
                // The player that the title screen's press adds, if none has pressed yet.
                if (PlayerManager.Singleton.LocalHostPlayer == null)
                    PlayerManager.Singleton.AddPlayer(ParisInputType.Touch, 0, false);
                GameInfo.Singleton.MainMenuSaveState = (byte)MainMenu.MainMenuStates.Options;
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black, false, true);
            });
            MainMenu menu = null;
            Assert.True(_game.WaitUntil(() =>
            {
                menu = ContextManager.Singleton.CurrentContext as MainMenu;
                return menu != null && !ContextManager.Singleton.Loading
                    && Field<global::Paris.System.FSM.FSM>(menu, "_fsm").CurrentState == (int)MainMenu.MainMenuStates.Options && !Field<global::Paris.System.FSM.FSM>(menu, "_fsm").HasChanged;
            }), "The Options screen did not open. Output:\n" + _game.Output);
            return menu;
        }

        /// <summary>
        /// The language item offers LocManager's languages; moving it on calls Options.LanguageChanged,
        /// and leaving Options by its touch back button swaps the language packs (MainMenu.Cancel):
        /// the new language's pack is the one enabled for content, and the menu reloads.
        /// </summary>
        [Fact]
        public void LanguagePickedInOptionsEnablesItsPack()
        {
            var menu = OpenOptions();
            string picked = _game.Run(() =>
            {
                var language = (Game.Menu.Control.OptionSelectionItem)Field<SelectionMenuControl>(menu, "_optionsSelection").Items[0];
                Assert.Equal(LocManager.Singleton.LanguageList.Count, language.Count);
                language.PressedRight();
                // The touch back button leaves Options.
                var back = Field<CalteRia.GameMenu>(menu, "_menu").GetMenuObjectByName("MenusBackButtonTouch") as TouchButtonControl;
                back.PressCallback(back);
                return LocManager.Singleton.LanguageCodeName;
            });

            try
            {
                Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu m && m != menu && !ContextManager.Singleton.Loading),
                    "The main menu did not reload. Output:\n" + _game.Output);
                Assert.Equal(picked, ContentPackLanguage());
            }
            finally
            {
                // Back to the language the other tests started with.
                var options = OpenOptions();
                _game.Run(() =>
                {
                    var language = (Game.Menu.Control.OptionSelectionItem)Field<SelectionMenuControl>(options, "_optionsSelection").Items[0];
                    language.Value = LocManager.Singleton.DefaultLanguage;
                    language.OptionChangedCallback(language);
                    options.Cancel();
                });
            }
        }

        string ContentPackLanguage() => _game.Run(() =>
            AssetPackManager.Singleton.EnabledPacks.Single(p => (p.Flags & AssetPackEnableFlags.Content) != 0).Pack.Language.ID);

        /// <summary>
        /// Saves the settings with the language in force, then puts back the given one and reads
        /// the settings through SaveSystem, as the next start does after it has enabled its packs.
        /// </summary>
        void SaveThenReadSettingsUnder(string languageAtRead)
        {
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
            _game.Run(() =>
            {
                SettingsSaveGame settings = SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true).Single();
                settings.SaveDisabled = false;
                SaveSystemBase.Singleton.RequestSave(typeof(SettingsSaveGame));
            });
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
            _game.Run(() =>
            {
                LocManager.Singleton.SetLanguage(languageAtRead);
                SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true).Single().RequestLoad = true;
            });
            Assert.True(_game.WaitUntil(() => SaveSystemBase.Singleton.Ready));
        }

        /// <summary>
        /// The start enables the packs of the language in force before it reads the settings; the
        /// language read back brings its own pack in.
        /// </summary>
        [Fact]
        public void LanguageReadBackWithTheSettingsEnablesItsPack()
        {
            string before = _game.Run(() => LocManager.Singleton.LanguageCodeName);
            string saved = _game.Run(() =>
            {
                LocManager.Singleton.CurrentLanguage = (LocManager.Singleton.CurrentLanguage + 1) % LocManager.Singleton.LanguageList.Count;
                return LocManager.Singleton.LanguageCodeName;
            });
            try
            {
                SaveThenReadSettingsUnder(before);
                Assert.Equal(saved, _game.Run(() => LocManager.Singleton.LanguageCodeName));
                Assert.Equal(saved, ContentPackLanguage());
            }
            finally
            {
                _game.Run(() => LocManager.Singleton.SetLanguage(before));
                SaveThenReadSettingsUnder(before);
            }
            Assert.Equal(before, ContentPackLanguage());
        }
    }
}
