using System.Linq;
using System.Reflection;
using CalteRia.Context;
using CalteRia.Menu.Control;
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

        /// <summary>
        /// A language picked in the pause menu's Options needs a new session: MainHUD flags the packs
        /// to reload at the title (GameInfo.ReloadAssetPacksOnReturnToTitle), and the switch back to
        /// the main menu (GameContextManager.SwitchToContext) enables that language's pack and clears
        /// the flag.
        /// </summary>
        [Fact]
        public void LanguagePickedInPauseTakesItsPackAtTheTitle()
        {
            MainMenu ReturnToTitle(int language) => _game.Run(() =>
            {
                LocManager.Singleton.CurrentLanguage = language;
                GameInfo.Singleton.ReloadAssetPacksOnReturnToTitle = true;
                var old = ContextManager.Singleton.CurrentContext as MainMenu;
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black, false, true);
                return old;
            });

            var title = ReturnToTitle((LocManager.Singleton.DefaultLanguage + 1) % LocManager.Singleton.LanguageList.Count);
            string picked = _game.Run(() => LocManager.Singleton.LanguageCodeName);
            try
            {
                Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu m && m != title && !ContextManager.Singleton.Loading),
                    "The main menu did not open. Output:\n" + _game.Output);
                Assert.False(_game.Run(() => GameInfo.Singleton.ReloadAssetPacksOnReturnToTitle), "The packs were not reloaded at the title.");
                Assert.Equal(picked, ContentPackLanguage());
            }
            finally
            {
                // Back to the language the other tests started with.
                title = ReturnToTitle(LocManager.Singleton.DefaultLanguage);
                Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu m && m != title && !ContextManager.Singleton.Loading));
            }
        }

        string ContentPackLanguage() => _game.Run(() =>
            AssetPackManager.Singleton.EnabledPacks.Single(p => (p.Flags & AssetPackEnableFlags.Content) != 0).Pack.Language.ID);
    }
}
