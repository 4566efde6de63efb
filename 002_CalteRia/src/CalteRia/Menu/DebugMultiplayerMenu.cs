/*
 * Shows a debug overlay for network play. While not in a session it lists lobbies found by the
 * network manager; while playing it lists the session's members instead. Becoming visible starts a
 * lobby search, Tick collects the results once the lobby list is ready and turns each lobby into a
 * selectable row, and Accept joins the chosen lobby. The X action hosts a public game or
 * disconnects, depending on the session state, and Cancel hides the menu. Tick toggles visibility
 * with F4, but only while cheat debug mode is on.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.System;
using CalteRia.System.Networking;
using Paris.System.Input;
using Paris;

namespace CalteRia.Menu
{
    public class DebugMultiplayerMenu : GameMenu
    {
        #region Singleton
        private static DebugMultiplayerMenu _singleton;
        public static DebugMultiplayerMenu Singleton { get { return _singleton; } }
        #endregion

        #region Properties
        public int HeadingFont { get; set; }
        public int MainFont { get; set; }
        /// <summary>
        /// Only a change from false to true has side effects. The selection is reset, input goes to
        /// the local host's controller (null when there is no local host), and a lobby search
        /// starts.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            protected set
            {
                bool oldVisible = _visible;
                _visible = value;
                if (_visible && _visible != oldVisible)
                {
                    _selection.ResetSelection();
                    PlayerInfo local_host = PlayerManager.Singleton.GetLocalHost();
                    Controller = local_host == null ? null : local_host.Controller;
                    if (_visible)
                        RefreshGames();
                }
            }
        }
        /// <summary>
        /// Returns false while connected with remote players, whatever the visibility; otherwise
        /// the game pauses exactly when the menu is visible.
        /// </summary>
        public bool PauseGame
        {
            get
            {
                if (NetworkManagerBase.Singleton.IsConnected && NetworkManagerBase.Singleton.HasRemotePlayers)
                    return false;
                else
                    return Visible;
            }
        }
        #endregion

        #region Member Variables
        protected bool _visible = false;
        protected Control.SelectionMenuControl _selection = new Control.SelectionMenuControl();
        /// <summary>
        /// True from the start of a lobby search until its results have been added; Tick polls the
        /// lobby list only while this flag is set.
        /// </summary>
        private bool _findingGames = false;
        #endregion

        #region Public
        public static void Create<T>() where T : DebugMultiplayerMenu, new()
        {
            _singleton = new T();
        }

        public override void Init()
        {
            HeadingFont = Renderer.Singleton.DebugFontID;
            MainFont = Renderer.Singleton.DebugFontID;

            Focus = _selection;
            _selection.Position2D = new Vector2(18f, 50f);
            _selection.Offset = new Vector2(0f, 12f);
            // Uses the same ceiling division as the level select: the number of 12-pixel rows that
            // fit between y = 50 and the bottom of the screen, rounded up.
            _selection.MaxShownItems = ((int)EngineSettings.Singleton.GameResolution.Y - (int)_selection.Position2D.Y + (int)_selection.Offset.Y - 1) / (int)_selection.Offset.Y;

            Add(_selection, -1);

            base.Init();
        }

        private void RefreshGames()
        {
            // During a session the existing list is left as it is; Render hides the list and draws
            // the members instead.
            if (NetworkManagerBase.Singleton.CurrentState == NetworkSessionState.Playing)
            {
                // don't do anything
            }
            else
            {
                // The old entries are cleared before the search, so rows from an earlier search do
                // not remain next to the new ones.
                _selection.Items.Clear();
                NetworkManagerBase.Singleton.FindGames(false, null);
                _findingGames = true;
            }
        }

        /// <summary>
        /// The base update runs only while visible. The cheat check, lobby polling and F4 toggle
        /// run on every tick, so F4 can open the menu while it is hidden. Lobby results are
        /// collected only while cheat debug mode is enabled.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            if (Visible)
                base.Tick(deltaTime);

            if (CheatManager.Singleton.IsCheatDebugEnabled())
            {
                if (_findingGames && NetworkManagerBase.Singleton.IsLobbyListReady())
                {
                    foreach (LobbyInfo lobbyInfo in NetworkManagerBase.Singleton.Lobbies)
                    {
                        // Each lobby becomes a LobbySelectionItem with no user info. Accept later
                        // casts the selected row back to this type; the lobby is also stored in
                        // Tag.
                        Control.TextSelectionItem item = new Control.LobbySelectionItem(lobbyInfo, (NetworkUserInfo)null);
                        item.Tag = lobbyInfo;
                        _selection.Add(item, -1);
                    }

                    // The cursor is reset after all lobbies are added. Clearing the flag stops the
                    // same list from being added again on the next tick.
                    _selection.ResetSelection();
                    _findingGames = false;
                }

                if (InputManagerBase.Singleton.IsKeyJustPressed(Keys.F4, false))
                {
                    Visible = !Visible;
                }
            }
        }

        public override void Render()
        {
            if (Visible)
            {
                Renderer renderer = Renderer.Singleton;
                NetworkManager networkMan = NetworkManagerBase.Singleton;

                // Background
                renderer.DrawBox(new Rectangle(0, 0, (int)EngineSettings.Singleton.GameResolution.X, (int)EngineSettings.Singleton.GameResolution.Y), new Color(0, 0, 0, 192), 0f);

                if (networkMan.CurrentState == NetworkSessionState.Playing)
                {
                    // During a session the lobby list is hidden and member names are drawn
                    // directly: a header at y = 48, then one line every 12 pixels starting 16
                    // pixels below it.
                    _selection.Visible = false;

                    Vector2 pos = new Vector2(32f, 48f);

                    renderer.DrawText(MainFont, pos, "Lobby Members:", new Color(240, 209, 136), Color.Transparent);
                    pos.Y += 16;
                    uint gamerCount = networkMan.GetMemberCount();
                    for (uint i = 0; i < gamerCount; i++)
                    {
                        NetworkUserInfo gamer = networkMan.GetMemberInfo(i);
                        // Members whose info is null are skipped without leaving a gap.
                        if (gamer != null)
                        {
                            renderer.DrawText(MainFont, pos, gamer.GetDebugDisplayName(), new Color(240, 209, 136), Color.Transparent);
                            pos.Y += 12;
                        }
                    }
                }
                else
                {
                    _selection.Visible = true;
                    if (_selection.Items.Count > 0 && _selection.Items.Count > _selection.MaxShownItems)
                    {
                        // This is the same scroll-bar arithmetic as the level select. With 10 rows
                        // (120 pixels) and 40 lobbies, the thumb is 10 * 120 / 40 = 30 pixels
                        // tall.
                        int totaldisplayheight = _selection.MaxShownItems * (int)_selection.Offset.Y;
                        int barCenterY = ((int)_selection.Position.Y - 11);
                        int barSize = (_selection.MaxShownItems * totaldisplayheight / _selection.Items.Count);
                        int barY = barCenterY + (_selection.BasePosition * totaldisplayheight / _selection.Items.Count);
                        renderer.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, barCenterY + 1, 6, totaldisplayheight), Color.Black, 0);
                        renderer.DrawBox(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, barY, 6, barSize), new Color(216, 109, 125), 0);
                        renderer.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, barY, 6, barSize + 1), new Color(255, 199, 215), 0);
                        renderer.DrawRectangle(new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, barCenterY, 6, totaldisplayheight), new Color(255, 199, 215), 0);
                    }
                }

                // Heading
                renderer.DrawText(HeadingFont, new Vector2(18f, 22f), "Multiplayer Menu", Color.Black, Color.Transparent);
                renderer.DrawText(HeadingFont, new Vector2(18f, 20f), "Multiplayer Menu", new Color(240, 209, 136), Color.Transparent);

                // A search in progress shows a centred notice. Otherwise, once the manager is
                // Ready, the bottom-right label names the X action that fits the current state.
                // Any other state shows no label.
                if (networkMan.FindingGames)
                    renderer.DrawTextAligned(HeadingFont, EngineSettings.Singleton.GameResolution * 0.5f, "Looking for games", new Color(240, 209, 136), Color.Transparent, Renderer.Alignment.Centered);
                else if (networkMan.Ready)
                {
                    if (networkMan.CurrentState == NetworkSessionState.Playing)
                        renderer.DrawTextAligned(HeadingFont, EngineSettings.Singleton.GameResolution - new Vector2(4f, 16f), "[action=MenuActionX]Disconnect", new Color(240, 209, 136), Color.Transparent, Renderer.Alignment.Right);
                    else if (networkMan.CurrentState == NetworkSessionState.Disconnected)
                        renderer.DrawTextAligned(HeadingFont, EngineSettings.Singleton.GameResolution - new Vector2(4f, 16f), "[action=MenuActionX]Create Game", new Color(240, 209, 136), Color.Transparent, Renderer.Alignment.Right);
                }

                base.Render();
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Does nothing unless the network manager is Ready. In the Playing state it disconnects,
        /// and in the Disconnected state it hosts a public game sized by EngineSettings.MaxPlayers;
        /// other states are ignored. The branches match the labels drawn in Render.
        /// </summary>
        protected override void MenuActionX()
        {
            base.MenuActionX();

            if (NetworkManagerBase.Singleton.Ready)
            {
                if (NetworkManagerBase.Singleton.CurrentState == NetworkSessionState.Playing)
                    NetworkManagerBase.Singleton.Disconnect(false);
                else if (NetworkManagerBase.Singleton.CurrentState == NetworkSessionState.Disconnected)
                    NetworkManagerBase.Singleton.HostGame(NetworkGameType.Public, (uint)EngineSettings.Singleton.MaxPlayers);
            }
        }

        protected override void Accept()
        {
            base.Accept();

            // The null check covers an empty list. The cast relies on every row being a
            // LobbySelectionItem, which holds for the rows Tick adds.
            if (_selection.SelectedItem != null)
            {
                NetworkManagerBase.Singleton.JoinGame(((Control.LobbySelectionItem)_selection.SelectedItem).Lobby);
            }
        }

        protected override void Cancel()
        {
            base.Cancel();
            // Hiding the menu here means that reopening it passes through the Visible setter again
            // and starts a fresh lobby search.
            Visible = false;
        }
        #endregion
    }
}
