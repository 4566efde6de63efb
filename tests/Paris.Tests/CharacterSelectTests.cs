using System.Reflection;
using CalteRia.Context;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Scene;
using CalteRia.System;
using Microsoft.Xna.Framework;
using Paris.Game;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.Game.System;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// Story's character select by touch: the Next button cycles the host's panel to the hero after
    /// Leo, Accept (tapped until the screen moves on) picks it, readies it and starts the game, and
    /// the first stage spawns that hero through its own class.
    /// </summary>
    [Collection("Game")]
    public class CharacterSelectTests
    {
        static readonly FieldInfo MenuField = typeof(MenuBase).GetField("_menu", BindingFlags.Instance | BindingFlags.NonPublic);

        readonly GameFixture _game;

        public CharacterSelectTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>A finger taps the middle of the character select's touch button of that name.</summary>
        void TapButton(Context characterSelect, string name)
        {
            var zone = _game.Run(() =>
            {
                var button = (TouchButtonControl)((CalteRia.GameMenu)MenuField.GetValue(characterSelect)).GetMenuObjectByName(name);
                Assert.True(button.Visible, name + " is not shown.");
                return button.GetSelectionZone();
            });
            _game.Tap(zone.Center.ToVector2());
        }

        [Fact]
        public void HeroCycledToByTapsSpawnsInTheFirstStageAsItsOwnClass()
        {
            _game.EnterStoryCharacterSelect();
            var select = _game.Run(() => ContextManager.Singleton.CurrentContext);
            var host = _game.Run(() =>
            {
                // A new story, as New Game leaves the save, so that Start opens the first stage.
                var player = (GamePlayerInfo)PlayerManager.Singleton.LocalHostPlayer;
                ((SaveGame)player.Save).ResetStory();
                return player;
            });

            // The panel opens on the first hero (Leo); Next shows the one after it.
            Assert.True(_game.WaitUntil(() => ((TouchButtonControl)((CalteRia.GameMenu)MenuField.GetValue(select)).GetMenuObjectByName("AcceptButtonTouch")).Visible, 30),
                "Character select's touch buttons never showed.");
            TapButton(select, "ChangeCharacterArrowRight");
            _game.WaitUntil(() => false, 1);
            for (int i = 0; i < 6 && _game.Run(() => ContextManager.Singleton.CurrentContext == select); i++)
            {
                TapButton(select, "AcceptButtonTouch");
                _game.WaitUntil(() => ContextManager.Singleton.CurrentContext != select, 2);
            }

            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is Stage && !ContextManager.Singleton.Loading && Scene2d.Active?.GetPlayer(host) != null, 90),
                "No hero spawned in the first stage: " + _game.Run(() => ContextManager.Singleton.CurrentContext) + ". Output:\n" + _game.Output);
            _game.Run(() =>
            {
                var hero = (Player)Scene2d.Active.GetPlayer(host);
                Assert.Equal("Raphael", CharacterManager.Singleton.Characters[host.SelectedCharacter].InternalName);
                Assert.IsType<Raphael>(hero);
                Assert.Equal("Raphael", hero.CharacterInfo.InternalName);
            });

            // Back to the main menu, where the game's other tests start.
            _game.Run(() => ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black));
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu && !ContextManager.Singleton.Loading, 60));
        }
    }
}
