using System.Reflection;
using CalteRia.Data;
using CalteRia.Context;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using Microsoft.Xna.Framework;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.System.FSM;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// The phone's menus are driven by touch. A tap on MainMenu's title screen (any press claims the
    /// game) brings it to its selection; a tap on an item of the selection accepts that item.
    /// </summary>
    [Collection("Game")]
    public class TouchTests
    {
        static readonly FieldInfo FsmField = typeof(MenuBase).GetField("_fsm", BindingFlags.Instance | BindingFlags.NonPublic);

        readonly GameFixture _game;

        public TouchTests(GameFixture game)
        {
            _game = game;
        }

        static MainMenu.MainMenuStates? State(Context context)
        {
            if (ContextManager.Singleton.Loading || context != ContextManager.Singleton.CurrentContext || context is not MainMenu)
                return null;
            return (MainMenu.MainMenuStates)((FSM)FsmField.GetValue(context)).CurrentState;
        }

        [Fact]
        public void TapOnTitleScreenBringsMainMenuToItsSelectionAndTapOnStoryOpensIt()
        {
            // A fresh main menu context: it starts on its title screen.
            Context old = _game.Run(() => ContextManager.Singleton.CurrentContext);
            _game.Run(() => ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black));
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext != old && State(ContextManager.Singleton.CurrentContext) == MainMenu.MainMenuStates.TitleScreen),
                "The main menu's title screen was not reached. Output:\n" + _game.Output);
            var menu = _game.Run(() => ContextManager.Singleton.CurrentContext);

            _game.Tap(EngineSettings.Singleton.GameResolution / 2);
            Assert.True(_game.WaitUntil(() => State(menu) == MainMenu.MainMenuStates.MainMenu, 30), "A tap left the title screen elsewhere than the selection: " + _game.Run(() => State(menu)));

            var story = _game.Run(() =>
            {
                var selection = GameFixture.Control<SelectionMenuControl>((MenuBase)menu, "MainMenuSelection");
                return selection.Items[0].GetSelectionZone(selection.AnchoredPosition2D, selection.Centered);
            });
            // Where a finger can touch it: on the screen.
            Assert.True(new Rectangle(Point.Zero, EngineSettings.Singleton.GameResolution.ToPoint()).Contains(story), "Story is off the screen: " + story);
            _game.Tap(story.Center.ToVector2());
            Assert.True(_game.WaitUntil(() => State(menu) == MainMenu.MainMenuStates.StartGame, 30), "A tap on Story did not open it: " + _game.Run(() => State(menu)));
        }
    }
}
