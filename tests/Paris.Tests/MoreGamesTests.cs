/*
 * Drives the main menu's More Games button on the running game: it clears the stored last-open
 * key, reopens the main menu, waits until the button has a selection zone, then taps the zone's
 * centre and waits for the key to come back. Setup runs through the fixture's Run, and WaitUntil
 * polls each condition.
 */
using System.Reflection;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Menu;
using Foundation;
using Microsoft.Xna.Framework;
using Paris.Game;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.System.FSM;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// The main menu's More Games button (MainMenu.DisplayMoreGames): a tap where it shows stamps the
    /// last open in NSUserDefaults, the date MoreGamesNotificationUpdate compares, and hands the page
    /// to the host's web view.
    /// </summary>
    [Collection("Game")]
    public class MoreGamesTests
    {
        readonly GameFixture _game;

        public MoreGamesTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void TapOnMoreGamesStampsItsLastOpen()
        {
            _game.Run(() =>
            {
                // Removing the key first makes the final wait show that this tap wrote it, not an
                // earlier run.
                NSUserDefaults.StandardUserDefaults.RemoveObject("more_games_last_open");
                GameInfo.Singleton.MainMenuSaveState = (byte)MainMenu.MainMenuStates.MainMenu;
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black, false, true);
            });
            // _fsm is private on MenuBase, so reflection reads the menu's current state.
            var fsm = typeof(MenuBase).GetField("_fsm", BindingFlags.Instance | BindingFlags.NonPublic);
            Rectangle zone = Rectangle.Empty;
            Assert.True(_game.WaitUntil(() =>
            {
                // Only a loaded MainMenu in its MainMenu state with input enabled is ready for the
                // tap.
                if (ContextManager.Singleton.Loading || ContextManager.Singleton.CurrentContext is not MainMenu menu
                    || ((FSM)fsm.GetValue(menu)).CurrentState != (int)MainMenu.MainMenuStates.MainMenu || menu.DisableInput)
                    return false;
                zone = GameFixture.Control<CalteRia.MenuObject>(menu, "MoreGamesButton").GetSelectionZone();
                // An empty zone means the button is not shown yet, so polling goes on.
                return !zone.IsEmpty;
            }), "More Games is not shown on the main menu. Output:\n" + _game.Output);
            Assert.True(new Rectangle(Point.Zero, EngineSettings.Singleton.GameResolution.ToPoint()).Contains(zone), "More Games is off the screen: " + zone);

            _game.Tap(zone.Center.ToVector2());
            Assert.True(_game.WaitUntil(() => NSUserDefaults.StandardUserDefaults.StringForKey("more_games_last_open") != null, 30),
                "A tap on More Games did not open it. Output:\n" + _game.Output);
        }
    }
}
