using System.Linq;
using System.Reflection;
using CalteRia;
using CalteRia.Context;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Networking;
using Microsoft.Xna.Framework;
using Paris.Game;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.Game.System;
using Paris.System.Input;
using Xunit;

namespace Paris.Tests
{
    /// <summary>
    /// Online play through MultiplayerDash, as its touch buttons and items drive it, over the Epic
    /// stand-in (stubs/Epic), which keeps lobbies in this process.
    /// </summary>
    [Collection("Game")]
    public class MultiplayerTests
    {
        static readonly FieldInfo FsmField = typeof(MenuBase).GetField("_fsm", BindingFlags.Instance | BindingFlags.NonPublic);

        // MultiplayerDash's states, in the order of its States enum.
        const int Hidden = 0, Main = 2, SelectMode = 3, Online = 4, JoinGame = 5;

        readonly GameFixture _game;

        public MultiplayerTests(GameFixture game)
        {
            _game = game;
        }

        static int State(MultiplayerDash dash) => ((global::Paris.System.FSM.FSM)FsmField.GetValue(dash)).CurrentState;

        /// <summary>As a tap on a list's item does: the item is selected, then its callback runs.</summary>
        static void Tap(SelectionMenuControl list, int index)
        {
            list.Selection = index;
            list.Items[index].SelectCallback(list.Items[index]);
        }

        static void Press(TouchButtonControl button) => button.PressCallback(button);

        /// <summary>
        /// From the main menu's selection, the dash opens; Create lobby -> Public hosts a lobby
        /// (NetworkManager.HostGame, login and CreateLobbyInternal through the stand-in) whose player
        /// list shows its one member, the local user; a search lists none of the player's own
        /// lobbies; Disconnect leaves it, Find players finds none, and Back closes the dash.
        /// </summary>
        [Fact]
        public void DashHostsALobbyOfTheLocalUserFindsNoneOtherAndLeaves()
        {
            var dash = _game.Run(() =>
            {
                // The player that the title screen's press adds, if none has pressed yet.
                if (PlayerManager.Singleton.LocalHostPlayer == null)
                    PlayerManager.Singleton.AddPlayer(ParisInputType.Touch, 0, false);
                GameInfo.Singleton.MainMenuSaveState = (byte)MainMenu.MainMenuStates.MainMenu;
                ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black, false, true);
                return GameContextManager.Singleton.MultiDash;
            });
            Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu && !ContextManager.Singleton.Loading && dash.Visible && State(dash) == Hidden));
            try
            {
                // Game creation is the main menu's to forbid; the dash offers it everywhere else.
                _game.Run(() => dash.DisableGameCreation = false);
                _game.Run(() => Press(GameFixture.Control<TouchButtonControl>(dash, "OnlineStateButtonTouch")));
                Assert.True(_game.WaitUntil(() => State(dash) == Main && NetworkManagerBase.Singleton.IsLoggedIn), "The dash did not open. Output:\n" + _game.Output);

                _game.Run(() => Tap(GameFixture.Control<SelectionMenuControl>(dash, "MainMenu"), 0));
                Assert.True(_game.WaitUntil(() => State(dash) == SelectMode));
                _game.Run(() => Tap(GameFixture.Control<SelectionMenuControl>(dash, "LobbyMode"), 0));
                var players = GameFixture.Control<SelectionMenuControl>(dash, "PlayerList");
                Assert.True(_game.WaitUntil(() => State(dash) == Online && players.Items.OfType<NetworkUserSelectionItem>().Any()),
                    "No lobby shown. Output:\n" + _game.Output);
                _game.Run(() =>
                {
                    Assert.Equal(1u, NetworkManagerBase.Singleton.GetMemberCount());
                    Assert.True(players.Items.OfType<NetworkUserSelectionItem>().Single().User.IsLocal);
                    NetworkManagerBase.Singleton.FindGames(false);
                });
                Assert.True(_game.WaitUntil(() => NetworkManagerBase.Singleton.IsLobbyListReady()));
                Assert.Empty(_game.Run(() => NetworkManagerBase.Singleton.Lobbies));

                _game.Run(() => Tap(players, players.Items.Count - 1));
                Assert.True(_game.WaitUntil(() => State(dash) == Main && !NetworkManagerBase.Singleton.IsConnected));
                _game.Run(() => Tap(GameFixture.Control<SelectionMenuControl>(dash, "MainMenu"), 1));
                Assert.True(_game.WaitUntil(() => State(dash) == JoinGame && GameFixture.Control<MenuTextControl>(dash, "NoGamesFound").Visible));
                Assert.Empty(_game.Run(() => GameFixture.Control<SelectionMenuControl>(dash, "GameList").Items));

                _game.Run(() => Press(GameFixture.Control<TouchButtonControl>(dash, "BackButtonTouch")));
                Assert.True(_game.WaitUntil(() => State(dash) == Hidden));
            }
            finally
            {
                _game.Run(() =>
                {
                    if (NetworkManagerBase.Singleton.IsConnected)
                        NetworkManagerBase.Singleton.Disconnect(false);
                    dash.DisableGameCreation = true;
                });
            }
        }

        /// <summary>
        /// Character select's dash hosts a public lobby and closes; Accept, tapped, starts the game,
        /// and its loads (StoryIntro, then the first stage) end, every player being on the host's
        /// channel.
        /// </summary>
        [Fact]
        public void GameStartedWhileHostingALobbyLoadsTheFirstStage()
        {
            _game.EnterStoryCharacterSelect();
            var select = _game.Run(() => (CharacterSelect)ContextManager.Singleton.CurrentContext);
            var dash = _game.Run(() => GameContextManager.Singleton.MultiDash);
            try
            {
                _game.Run(() => ((SaveGame)PlayerManager.Singleton.LocalHostPlayer.Save).ResetStory());
                _game.Run(() => Press(GameFixture.Control<TouchButtonControl>(dash, "OnlineStateButtonTouch")));
                Assert.True(_game.WaitUntil(() => State(dash) == Main && NetworkManagerBase.Singleton.IsLoggedIn));
                _game.Run(() => Tap(GameFixture.Control<SelectionMenuControl>(dash, "MainMenu"), 0));
                Assert.True(_game.WaitUntil(() => State(dash) == SelectMode));
                _game.Run(() => Tap(GameFixture.Control<SelectionMenuControl>(dash, "LobbyMode"), 0));
                Assert.True(_game.WaitUntil(() => State(dash) == Online && NetworkManagerBase.Singleton.IsHost));
                _game.Run(() => Press(GameFixture.Control<TouchButtonControl>(dash, "BackButtonTouch")));
                Assert.True(_game.WaitUntil(() => State(dash) == Hidden));

                Assert.True(_game.WaitUntil(() => !select.DisableInput && GameFixture.HostPanel(select).IsSelectingCharacter, 30), "Character select's intro never ended.");
                _game.AcceptHeroAndStart(select);
                Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is Stage stage && !ContextManager.Singleton.Loading
                    && stage.Data.Name == GameSettings.Singleton.FirstStageName, 90),
                    "The first stage did not load. Output:\n" + _game.Output);
                Assert.True(_game.Run(() => NetworkManagerBase.Singleton.IsHost));
            }
            finally
            {
                _game.Run(() =>
                {
                    if (NetworkManagerBase.Singleton.IsConnected)
                        NetworkManagerBase.Singleton.Disconnect(false);
                    ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 0f, Color.Black);
                });
                Assert.True(_game.WaitUntil(() => ContextManager.Singleton.CurrentContext is MainMenu && !ContextManager.Singleton.Loading, 60));
            }
        }
    }
}
