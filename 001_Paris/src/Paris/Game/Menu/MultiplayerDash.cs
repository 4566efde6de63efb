/*
 * Drives a slide-in multiplayer panel as a state machine over the States enum. Init binds named
 * controls from the menu layout and builds the main-menu, lobby-mode and player-list entries.
 * Reset parks the panel off-screen in Hidden. Show slides it in and then routes to Login,
 * JoinGame, Online, Joining, Creating or Main, based on network state and the jump flags set by
 * StartSearch or ShowLoginChoice; Hide slides it back out. Accept, Cancel and MenuActionX branch
 * on the current state to host, join, search, kick or back out, while each state's Tick polls
 * NetworkManagerBase.Singleton to move on and the per-frame Tick keeps the status label, touch
 * buttons and invite badge current.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Paris;
using CalteRia;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.Input;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using static CalteRia.System.Popup;
using Paris.Game.Controller;
using Paris.Game.Menu.Control;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Helper;
using Paris.System.Input;
using Foundation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UIKit;

namespace Paris.Game.Menu
{
	public class MultiplayerDash : MenuBase
	{
		/// <summary>
		/// Every value except Count gets a handler in AddStates, and states are changed by casting
		/// these values to byte.
		/// </summary>
		enum States { Hidden, Show, Main, SelectMode, Online, JoinGame, Joining, Creating, LobbyCodeInput, Login, Hide, Count };
		/// <summary>
		/// The order must match the items Init adds to _mainMenuSelection, because Selection and
		/// Items indices are read directly as these values: RefreshMainMenu uses 0 to 2 and
		/// UpdateMainMenuSelection treats Selection 2 as JoinWithLobbyCode.
		/// </summary>
		enum MainMenuItems { CreateLobby, FindPlayers, JoinWithLobbyCode, LoginOut };
		/// <summary>
		/// Init adds one _lobbyMode entry per value, in this order, so Accept can cast
		/// _lobbyMode.Selection straight to this enum.
		/// </summary>
		enum OnlineModes { Public, Private };
		/// <summary>
		/// The order sets the indices of _statusIds, so UpdateStatus's literal _statusIds[0] and
		/// _statusIds[1] are Offline and Online.
		/// </summary>
		enum OnlineState { Offline, Online, Joining, CreatingGame };

		/// <summary>
		/// Fonts for the player rows in _playerList and the lobby rows in _joinGameList.
		/// </summary>
		public static readonly FontID DISPLAYNAME_SELECTED_FONT = new FontID("NutshellNewsEmboss");
		public static readonly FontID DISPLAYNAME_UNSELECTED_FONT = new FontID("NutshellNewsOutline");
		public static readonly FontID DISPLAYNAME_DISABLED_FONT = new FontID("NutshellNewsOutline");

		/// <summary>
		/// Fonts and LocIDs shared by the main-menu, lobby-mode and disconnect entries and by the
		/// status and tooltip texts.
		/// </summary>
		public static readonly FontID MENU_SELECTED_FONT = new FontID("BigAppleEmboss");
		public static readonly FontID MENU_DISABLED_FONT = new FontID("BigAppleOutline");
		public static readonly FontID MENU_UNSELECTED_FONT = new FontID("BigAppleOutline");
		public static readonly LocID KICK_LOC = new LocID("mnuNetworkKick");
		public static readonly LocID CREATE_GAME_DISABLED_LOC = new LocID("mnuTipDisabledCreateGame");
		public static readonly LocID CREATE_GAME_DISABLED_SURVIVAL_LOC = new LocID("mnuNetworkGameLocked");
		public static readonly LocID INVITE_DISABLED_LOC = new LocID("mnuTipNoInvites");
		public static readonly LocID LINK_EPIC_TIP_LOC = new LocID("mnuTipLinkEpic");
		public static readonly LocID ENABLE_CROSSPLAY_TIP_LOC = new LocID("mnuTipCrossPlay");
		public static readonly LocID ENABLE_LOBBYCODE_TIP_LOC = new LocID("mnuLobbyCodeTooltip");
		public static readonly LocID JOINLOBBYCODE_TIP_LOC = new LocID("mnuJoinLobbyCodeTooltip");
		public static readonly LocID PARTY_CODE_LOC = new LocID("mnuLobbyCode");

		static bool _showedEpicLinkingOnceThisRun = false;

		/// <summary>
		/// Static, so it is shared by every instance. The first Init fills it once with one LocID
		/// per OnlineState value, for example "mnuNetStateOffline", and later Inits skip the fill
		/// so no duplicates are added.
		/// </summary>
		static List<LocID> _statusIds = new();

		/// <summary>
		/// Seconds used both by the slide-in in StateShow and by the slide-out in StateHide.
		/// </summary>
		const float SLIDE_IN_DURATION = 0.3f;
		const float JOINING_TIMEOUT = 60.0f;

		/// <summary>
		/// UpdateStatus reads this together with the touch button's Interactable flag to decide
		/// whether the extra status text beside the touch button is shown.
		/// </summary>
		public bool ShowDetailedStatusTextNextToTouchButton { get; set; } = true;

		/// <summary>
		/// Set when a cross-play or lobby-code option changes and when Login is left. It is
		/// consumed only when the panel reaches Hidden, which then requests one settings save.
		/// </summary>
		bool _needSaveSettings;

		Texture2D? _lockTexture;
		Vector3 _dashStartPos = Vector3.Zero;
		ButtonControl? _onlineState = null;
		AnimatedObjectControl? _inviteAvailableNotif = null;
		AnimatedObjectControl? _dash = null;
		AnimatedObjectControl? _fade = null;
		SelectionMenuControl? _playerList = null;
		TextSelectionItem? _disconnect = null;
		SelectionMenuControl? _mainMenuSelection = null;
		SelectionMenuControl? _lobbyMode = null;
		SelectionMenuControl? _joinGameList = null;
		SelectionMenuControl? _friendsList = null;
		SelectionMenuControl? _loginMode = null;
		GroupControl? _mainMenuToolTip = null;
		DialogControl? _mainMenuTipDlg = null;
		DialogControl? _loginModeDesc = null;
		AnimatedObjectControl? _searchingIcon = null;
		MenuTextControl? _noGamesFound = null;
		MenuTextControl? _noFriendsFound = null;
		SelectionMenuControl? _invitesList = null;
		MenuTextControl? _noInvitesFound = null;
		/// <summary>
		/// While false, the JoinGame Tick calls StartSearchGame each frame. StartSearchGame sets it
		/// once a search really starts, and RefreshGames clears it to run a new search.
		/// </summary>
		bool _startedSearch = false;
		GroupControl? _lobbyCodeGroup = null;
		MenuTextControl[]? _lobbyCodeInputVisual = null;
		AnimatedObjectControl? _lobbyCodeArrows = null;
		AnimatedObjectControl? _lobbyCodeIndicator = null;
		/// <summary>
		/// Assigned in Init. Reset and every lobby-code path read it without a null check, so Init
		/// must run first.
		/// </summary>
		TextEditControl _lobbyCodeInput = null!;
		MenuTextControl? _onlineLobbyCode = null;
		OptionSelectionItem? _lobbyCodeItem = null;
		/// <summary>
		/// When set, the next JoinGame Tick redraws the custom-game overview for the selected lobby
		/// once and then clears it.
		/// </summary>
		bool _customGameShouldRefresh = false;
		GroupControl? _customGameOverview = null;
		MenuTextControl? _customGameTitle = null;
		AnimatedObjectControl? _customGameBadge = null;
		NinePatchControl? _customGameBackground = null;
		CustomGameSummary? _customGameSummary = null;
		ButtonControl? _refreshButton = null;
		TouchButtonControl? _onlineStateButtonTouch = null;
		MenuTextControl? _onlinePartyStatusTouch = null;
		MenuTextControl? _onlinePartyExtraTextTouch = null;
		TouchButtonControl? _backButtonTouch = null;
		TouchButtonControl? _validateCodeTouch = null;
		TouchButtonControl? _keyboardButtonTouch = null;
		TouchButtonControl? _refreshButton_Touch = null;
		TouchButtonControl? _gameListUpTouch = null;
		TouchButtonControl? _gameListDownTouch = null;
		TouchButtonControl? _kickButtonTouch = null;
		/// <summary>
		/// Captured in Init before any slide has run, so both StateShow and StateHide ease the
		/// touch button relative to this fixed spot instead of its current, moving position.
		/// </summary>
		Vector2 _onlineStateButtonTouchHomePosition;
		/// <summary>
		/// Written at the end of Tick from Popup.Visible and read by DisableInput, so input stays
		/// blocked for one more frame after a popup closes.
		/// </summary>
		bool _popupWasVisible = false;
		MenuTextControl? _statusMessage = null;
		/// <summary>
		/// Holds the slide countdown in Show and Hide and the refresh cooldown in JoinGame. The two
		/// uses never overlap because they belong to different states.
		/// </summary>
		float _localTimer = 0;
		/// <summary>
		/// Gates Render, and StartSearch and RequestOpen slide the panel in from Hidden only when
		/// it is true.
		/// </summary>
		bool _visible = false;
		/// <summary>
		/// Set in Init when networking is unsupported. It makes RequestOpen refuse to open the
		/// panel.
		/// </summary>
		bool _disabled = false;
		/// <summary>
		/// Both jump flags are read once the slide-in of StateShow ends, to pick the state that
		/// follows.
		/// </summary>
		bool _jumpToSearchWindow = false;
		bool _jumpToLoginWindow = false;
		/// <summary>
		/// Cached status strings. Emptying them, as a language change does, forces UpdateStatus to
		/// rebuild them.
		/// </summary>
		string _onlineString = "";
		string _onlineStringTouch = "";
		/// <summary>
		/// Party size used when the cached strings were built. It is 0 while disconnected.
		/// </summary>
		int _lastOnlineStringCount = 0;
		/// <summary>
		/// Set when the player confirms abandoning a join. It stops StateJoining's Tick from
		/// leaving on its own, and it is reset each time Joining is entered.
		/// </summary>
		bool _cancelledJoining = false;
		/// <summary>
		/// The search source chosen in StartSearchGame: a rule list, non-null even if empty, means
		/// a game search with those rules. A lobby id means a search for that code. Both null means
		/// a friends search.
		/// </summary>
		List<NetworkFindRules>? _searchRules = null;
		string? _searchLobbyId = null;
		/// <summary>
		/// Last code written into the lobby-code label, so UpdateLobbyCode rebuilds the label only
		/// when the code changes.
		/// </summary>
		string _lastLobbyCode = "";
		/// <summary>
		/// Holds the player picked in MenuActionX while the kick confirmation is open, because the
		/// popup callback receives only the pressed button.
		/// </summary>
		NetworkUserInfo? _targetKick = null;

		/// <summary>
		/// Enables Accept and Cancel on the base menu and names the layout asset that Init looks
		/// its controls up in.
		/// </summary>
		public MultiplayerDash()
			: base(MenuButtons.Accept | MenuButtons.Cancel, "Menu\\Project\\MultiplayerDash") { }

		public override Color ClearColor { get { return Color.Transparent; } }

		/// <summary>
		/// True in every state other than Hidden, including Show and Hide while the panel is still
		/// sliding.
		/// </summary>
		public bool HasFocus { get { return !_fsm.IsInState((byte)States.Hidden); } }
		public bool DisableGameCreation { get; set; } = false;

		public override bool DisableInput
		{
			get
			{
				// Besides the base flag, input is blocked while a popup shows or showed last
				// frame, while the panel is not Visible, and during any network join.
				return base.DisableInput || ContextManager.Singleton.Popup.Visible || _popupWasVisible || !Visible
					|| NetworkManagerBase.Singleton.Joining;
			}
			set { base.DisableInput = value; }
		}

		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; }
		}

		/// <summary>
		/// base.Init must run first so that _menu exists for the lookups. Each lookup result is
		/// cast directly, so a layout object of a different type throws InvalidCastException at its
		/// cast.
		/// </summary>
		public override void Init()
		{
			base.Init();

			GameLobbySelectionItem.PreloadAssets();

			CancelSound.ID = "Menus\\MainMenu_Back";

			ButtonDisplay.Icons.AnimationSetPath = "2d\\Animations\\Menu\\Common\\Icons\\Icons";
			ButtonDisplay.Icons.Init();

			ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");
			ButtonDisplay.SetIcon(MenuButtons.Cancel, "BackWhite");
			ButtonDisplay.Font.ID = "NutshellNewsOutline";
			ButtonDisplay.TextOutlineColor = new Color(0, 80, 208, 255);
			ButtonDisplay.TextCase = TextCase.Uppercase;

			_refreshButton = (ButtonControl)_menu.GetMenuObjectByName("ButtonRefresh");
			_refreshButton.Visible = false;

			_lockTexture = GameContextManager.Singleton.LoadContent<Texture2D>("HUD\\Mobile\\Lock");

			_onlineState = (ButtonControl)_menu.GetMenuObjectByName("OnlineState");
			_onlineStateButtonTouch = (TouchButtonControl)_menu.GetMenuObjectByName("OnlineStateButtonTouch");
			_onlinePartyStatusTouch = (MenuTextControl)_menu.GetMenuObjectByName("PartyStatusTouch");
			_onlinePartyExtraTextTouch = (MenuTextControl)_menu.GetMenuObjectByName("PartyExtraTextTouch");
			_backButtonTouch = (TouchButtonControl)_menu.GetMenuObjectByName("BackButtonTouch");
			// The touch buttons call the same handlers as the pad buttons, so touch and pad input
			// share every state transition.
			_backButtonTouch.PressCallback += (TouchButtonControl control) => { Cancel(); };
			_validateCodeTouch = (TouchButtonControl)_menu.GetMenuObjectByName("ValidateCodeButton");
			_validateCodeTouch.PressCallback += (TouchButtonControl control) => { Accept(true); };

			_onlineStateButtonTouch.PressCallback += (TouchButtonControl control) => { RequestOpen(); };
			// Stored before any slide has moved the button, to serve as the home position for both
			// slide animations.
			_onlineStateButtonTouchHomePosition = _onlineStateButtonTouch.Position2D;
			_gameListUpTouch = (TouchButtonControl)_menu.GetMenuObjectByName("GameListUpTouch");
			// The lambda reads _joinGameList when it is pressed, not when it is created, so it
			// does not matter that the field is assigned a few lines below.
			_gameListUpTouch.PressCallback += (TouchButtonControl control) => {_joinGameList.MoveUp(); };
			_gameListUpTouch.Visible = false;
			_gameListDownTouch = (TouchButtonControl)_menu.GetMenuObjectByName("GameListDownTouch");
			_gameListDownTouch.PressCallback += (TouchButtonControl control) => {_joinGameList.MoveDown(); };
			_gameListDownTouch.Visible = false;
			_refreshButton_Touch = (TouchButtonControl)_menu.GetMenuObjectByName("RefreshTouch");
			_refreshButton_Touch.PressCallback += (TouchButtonControl control) => {RefreshGames(true); };
			_refreshButton_Touch.Visible = false;
			_kickButtonTouch = (TouchButtonControl)_menu.GetMenuObjectByName("KickButtonTouch");
			_kickButtonTouch.PressCallback += (TouchButtonControl control) => {MenuActionX(); };
			_kickButtonTouch.Visible = false;
			_onlinePartyStatusTouch.Visible = false;
			_onlinePartyExtraTextTouch.Visible = false;
			_keyboardButtonTouch = (TouchButtonControl)_menu.GetMenuObjectByName("KeyboardTouchButton");
			_keyboardButtonTouch.PressCallback += (TouchButtonControl control) => { ShowKeyboardInputBox(); };

			_inviteAvailableNotif = (AnimatedObjectControl)_menu.GetMenuObjectByName("InviteNotif");
			_dash = (AnimatedObjectControl)_menu.GetMenuObjectByName("Dash");
			_fade = (AnimatedObjectControl)_menu.GetMenuObjectByName("GrayFade");
			_playerList = (SelectionMenuControl)_menu.GetMenuObjectByName("PlayerList");
			_mainMenuSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("MainMenu");
			_mainMenuToolTip = (GroupControl)_menu.GetMenuObjectByName("MainMenuToolTip");
			_mainMenuToolTip.Visible = false;
			_mainMenuTipDlg = (DialogControl)_menu.GetMenuObjectByName("MainMenuTip");
			_lobbyMode = (SelectionMenuControl)_menu.GetMenuObjectByName("LobbyMode");
			_joinGameList = (SelectionMenuControl)_menu.GetMenuObjectByName("GameList");
			_searchingIcon = (AnimatedObjectControl)_menu.GetMenuObjectByName("Searching");
			_searchingIcon.Visible = false;
			_noGamesFound = (MenuTextControl)_menu.GetMenuObjectByName("NoGamesFound");
			_friendsList = (SelectionMenuControl)_menu.GetMenuObjectByName("FriendsList");
			_friendsList.Visible = false;
			_noFriendsFound = (MenuTextControl)_menu.GetMenuObjectByName("NoFriends");
			_statusMessage = (MenuTextControl)_menu.GetMenuObjectByName("StatusMessage");
			_invitesList = (SelectionMenuControl)_menu.GetMenuObjectByName("InviteList");
			_noInvitesFound = (MenuTextControl)_menu.GetMenuObjectByName("NoInvites");
			_invitesList.Visible = false;

			// Five slots, one per code character. Five is also the code length that Accept, the
			// touch validate button and both keyboards enforce.
			_lobbyCodeInputVisual = new MenuTextControl[5];

			for (int i = 0; i < 5; i++)
			{
				_lobbyCodeInputVisual[i] = (MenuTextControl)_menu.GetMenuObjectByName("Code" + i);
				// A dash marks an empty slot. StateLobbyCodeInput puts the dash back for every
				// slot past the entered text.
				_lobbyCodeInputVisual[i].OverrideString = "-";
			}

			_lobbyCodeGroup = (GroupControl)_menu.GetMenuObjectByName("LobbyCodeInputGroup");
			_lobbyCodeInput = (TextEditControl)_menu.GetMenuObjectByName("LobbyCodeInput");
			_lobbyCodeArrows = (AnimatedObjectControl)_menu.GetMenuObjectByName("LobbyCodeArrows");
			_lobbyCodeIndicator = (AnimatedObjectControl)_menu.GetMenuObjectByName("LobbyCodeIndicator");

			_lobbyCodeInput.Visible = false;
			_lobbyCodeGroup.Visible = false;

			_onlineLobbyCode = (MenuTextControl)_menu.GetMenuObjectByName("LobbyCode");
			_onlineLobbyCode.Visible = false;

			_loginMode = (SelectionMenuControl)_menu.GetMenuObjectByName("LoginMode");
			_loginModeDesc = (DialogControl)_menu.GetMenuObjectByName("LoginModeDesc");
			_loginMode.Visible = false;

			_customGameOverview = (GroupControl)_menu.GetMenuObjectByName("CustomGameOverview");
			_customGameTitle = (MenuTextControl)_menu.GetMenuObjectByName("CustomGameTitle");
			_customGameBadge = (AnimatedObjectControl)_menu.GetMenuObjectByName("CustomGameBadge");
			_customGameBackground = (NinePatchControl)_menu.GetMenuObjectByName("CustomGameBackground");
			_customGameSummary = (CustomGameSummary)_menu.GetMenuObjectByName("CustomGameSummary");
			_customGameOverview.Visible = false;

			// Loops over MainMenuItems in enum order, so each item lands at the index of its
			// value. FindPlayers has its own loc key, and the other items build theirs from the
			// name, for example "mnuOnlineModeCreateLobby".
			foreach (MainMenuItems t in Enum.GetValues(typeof(MainMenuItems)))
			{
				TextSelectionItem? item = null;

				switch (t)
				{
					case MainMenuItems.FindPlayers:
						{
							item = new TextSelectionItem(
								  new LocID("mnuFindPlayers")
								, MENU_SELECTED_FONT
								, GameColors.TextSelected
								, GameColors.TextDeselected
								, GameColors.TextDisabled)
							{
								LockTexture = _lockTexture
							};

							break;
						}
					default:
						{
							item = new TextSelectionItem(
								  new LocID("mnuOnlineMode" + t.ToString())
								, MENU_SELECTED_FONT
								, GameColors.TextSelected
								, GameColors.TextDeselected
								, GameColors.TextDisabled)
							{
								LockTexture = _lockTexture
							};
							break;
						}
				}

				_mainMenuSelection.Add(item);

				item.UnselectedFont = MENU_UNSELECTED_FONT;
				item.DisabledFont = MENU_DISABLED_FONT;
				item.OutlineSelectedColor = Color.Black;
				item.OutlineUnselectedColor = Color.Black;
				item.OutlineDisabledColor = Color.Black;

				// Each loop pass declares its own item, so each closure sees its own entry. A
				// locked entry opens the purchase menu instead of acting.
				item.SelectCallback = selectedItem =>
				{
					if (!item.Locked)
					{
						Accept(true);
					}
					else
					{
						GameContextManager.Singleton.BuyIAPMenu.Show();
					}
				};
			}

			// Builds the Public and Private entries with the keys "mnuOnlineModePublic" and
			// "mnuOnlineModePrivate", in enum order.
			foreach (OnlineModes t in Enum.GetValues(typeof(OnlineModes)))
			{
				TextSelectionItem? item = null;

				switch (t)
				{
					default:
						{
							item = new TextSelectionItem(
								  new LocID("mnuOnlineMode" + t.ToString())
								, MENU_SELECTED_FONT
								, GameColors.TextSelected
								, GameColors.TextDeselected
								, GameColors.TextDisabled);
							break;
						}
				}

				_lobbyMode.Add(item);

				item.UnselectedFont = MENU_UNSELECTED_FONT;
				item.DisabledFont = MENU_DISABLED_FONT;
				item.OutlineSelectedColor = Color.Black;
				item.OutlineUnselectedColor = Color.Black;
				item.OutlineDisabledColor = Color.Black;

				item.SelectCallback = selectedItem => { Accept(true); };
			}

			_dash.Visible = false;
			_fade.Visible = false;

			// Only the first Init of the run fills the shared list, because it is static.
			if (_statusIds.Count == 0)
			{
				foreach (OnlineState t in Enum.GetValues(typeof(OnlineState)))
				{
					_statusIds.Add(new LocID("mnuNetState" + t.ToString()));
				}
			}

			// The disconnect entry is the first item in _playerList. UpdateLobbyInfo inserts
			// player rows ahead of it, so it stays the last row.
			_disconnect = new TextSelectionItem(new LocID("mnuDisconnect"), MENU_SELECTED_FONT,
				GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled, false);
			_disconnect.SelectCallback = DisconnectSelected;
			_disconnect.OutlineSelectedColor = Color.Black;
			_disconnect.OutlineUnselectedColor = Color.Black;
			_disconnect.OutlineDisabledColor = Color.Black;
			_playerList.Add(_disconnect);

			_disabled = !NetworkManagerBase.Singleton.IsSupported;
		}

		/// <summary>
		/// Clears the static join block that Cancel sets during Joining, so a block left by a
		/// torn-down panel does not stop later joins.
		/// </summary>
		public override void Uninit()
		{
			base.Uninit();

			PacketPrepareJoinGame.JoinDisabled = false;
		}

		/// <summary>
		/// Registered in the same order as the States enum. AddState takes no id, while ChangeState
		/// takes the enum value as a byte, so keep both orders in step.
		/// </summary>
		protected override void AddStates()
		{
			base.AddStates();

			_fsm.AddState(new FSM.State(StateHidden));
			_fsm.AddState(new FSM.State(StateShow));
			_fsm.AddState(new FSM.State(StateMain));
			_fsm.AddState(new FSM.State(StateSelectMode));
			_fsm.AddState(new FSM.State(StateOnline));
			_fsm.AddState(new FSM.State(StateJoinGame));
			_fsm.AddState(new FSM.State(StateJoining));
			_fsm.AddState(new FSM.State(StateCreating));
			_fsm.AddState(new FSM.State(StateLobbyCodeInput));
			_fsm.AddState(new FSM.State(StateLogin));
			_fsm.AddState(new FSM.State(StateHide));
		}

		/// <summary>
		/// Returns the panel to its closed starting point. Any lobby code already typed keeps its
		/// length, but its first character is replaced by the string form of
		/// PlatformLobbyCodeRangeStart(); for example, "KQXZA" with a range start of 'B' becomes
		/// "BQXZA".
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			if (_lobbyCodeInput.Value.Length > 0)
			{
				_lobbyCodeInput.Value = _lobbyCodeInput.Value.Remove(0, 1);
				_lobbyCodeInput.Value = _lobbyCodeInput.Value.Insert(0, NetworkManagerBase.Singleton.PlatformLobbyCodeRangeStart().ToString());
			}

			// Makes the first custom-game overview redraw after the reset.
			_customGameShouldRefresh = true;

			// Moves the dash left by its own frame width, fully off-screen. StateShow slides it in
			// from this x.
			_dash.Position = new Vector3((float)-_dash.Animator.GetCurrentFrameRect(true).Width, 0, 0);
			// Refreshes the status label before the panel is first shown.
			UpdateStatus();

			_fsm.SetState((byte)States.Hidden);
		}

		public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo? param)
		{
			base.ProcessMessage(sender, messageType, param);

			// On a language change the cached strings are emptied, so UpdateStatus and
			// UpdateLobbyCode rebuild them with the new localisation.
			if (messageType == (int)MessageType.LanguageChange)
			{
				_onlineString = "";
				_lastLobbyCode = "";
				_menu.OnLanguageChanged();
			}
		}

		/// <summary>
		/// Has the popup-callback signature. Any pressed button starts the slide-out.
		/// </summary>
		void ConfirmClose(MenuButtons buttons)
		{
			_fsm.ChangeState((byte)States.Hide);
		}

		/// <summary>
		/// Hides every state-dependent panel first and then shows only the panel of the current
		/// state. States not listed in the switch, such as Login, Hide and Hidden, leave all of
		/// them hidden.
		/// </summary>
		void UpdateVisibility()
		{
			_playerList.Visible = false;
			_kickButtonTouch.Visible = false;
			_joinGameList.Visible = false;
			_mainMenuSelection.Visible = false;
			_statusMessage.Visible = false;
			_invitesList.Visible = false;
			_lobbyMode.Visible = false;
			_onlineLobbyCode.Visible = false;
			_lobbyCodeGroup.Visible = false;

			switch ((States)_fsm.CurrentState)
			{
				case States.JoinGame:
					{
						_joinGameList.Visible = true;
						break;
					}
				case States.LobbyCodeInput:
					{
						_lobbyCodeGroup.Visible = true;
						break;
					}
				case States.Main:
					{
						_mainMenuSelection.Visible = true;
						break;
					}
				case States.SelectMode:
					{
						_lobbyMode.Visible = true;
						break;
					}
				case States.Online:
					{
						_playerList.Visible = true;
						// The lobby-code label appears only while the network layer reports a
						// non-empty code.
						_onlineLobbyCode.Visible = !string.IsNullOrEmpty(NetworkManagerBase.Singleton.LobbyCode);
						break;
					}
				case States.Joining:
				case States.Creating:
					{
						_statusMessage.Visible = true;
						break;
					}
			}
		}

		/// <summary>
		/// Option value 0 means on. The change is saved only when the panel next reaches Hidden.
		/// </summary>
		void EnableCrossPlayOptionChanged(SelectionItem selection)
		{
			NetworkManagerBase.CrossPlayEnabled = ((OptionSelectionItem)selection).Value == 0;
			_needSaveSettings = true;
		}

		void EnableLobbyCodeChanged(SelectionItem selection)
		{
			NetworkManagerBase.LobbyCodesEnabled = ((OptionSelectionItem)selection).Value == 0;
			_needSaveSettings = true;
		}

		/// <summary>
		/// Does nothing while the game context is loading. If the panel is Visible but closed, it
		/// slides in first and opens the search once Show ends; Show still sends a logged-out
		/// player to Login first. In any other case it switches straight to JoinGame, which runs
		/// the search with the stored parameters.
		/// </summary>
		public void StartSearch(List<NetworkFindRules>? rules = null, string? lobbyId = null)
		{
			if (GameContextManager.Singleton.Loading)
			{
				return;
			}

			_searchRules = rules;
			_searchLobbyId = lobbyId;

			if (Visible && _fsm.IsInState((byte)States.Hidden))
			{
				_jumpToSearchWindow = true;
				_fsm.ChangeState((byte)States.Show);
			}
			else
			{
				_fsm.ChangeState((byte)States.JoinGame);
			}
		}

		void UpdateLoginModeDescription()
		{
		}

		/// <summary>
		/// Forces a slide-in from whatever state is current. When the slide ends, the flag sends
		/// the panel to Login, and StateLogin clears it again.
		/// </summary>
		public void ShowLoginChoice()
		{
			_jumpToLoginWindow = true;
			_fsm.ChangeState((byte)States.Show);
		}

		/// <summary>
		/// A disabled selection turns the cursor blue and shows a tooltip. For CreateLobby, the
		/// tooltip text depends on whether the current context is SurvivalContext. An enabled
		/// JoinWithLobbyCode entry, at index 2, shows its own hint. Any other enabled entry hides
		/// the tooltip.
		/// </summary>
		void UpdateMainMenuSelection()
		{
			if (_mainMenuSelection.SelectedItem.AppearDisabled)
			{
				_mainMenuSelection.Cursor.CurrentAnimationName = "Leftblue";
				_mainMenuToolTip.Visible = true;
				MainMenuItems main_menu_item = (MainMenuItems)_mainMenuSelection.Selection;
				switch (main_menu_item)
				{
					case MainMenuItems.CreateLobby:
					{
						if (CalteRia.Context.ContextManager.Singleton.CurrentContext is global::Paris.Game.System.SurvivalContext)
						{
							_mainMenuTipDlg.Text = CREATE_GAME_DISABLED_SURVIVAL_LOC;
						}
						else
						{
							_mainMenuTipDlg.Text = CREATE_GAME_DISABLED_LOC;
						}
						break;
					}
					default:
					{
						_mainMenuToolTip.Visible = true;
						break;
					}
				}
			}
			else if (_mainMenuSelection.Selection == 2)
			{
				_mainMenuTipDlg.Text = JOINLOBBYCODE_TIP_LOC;
				_mainMenuToolTip.Visible = true;
			}
			else
			{
				_mainMenuSelection.Cursor.CurrentAnimationName = "Left";
				_mainMenuToolTip.Visible = false;
			}

			// When every entry is locked or disabled, no tooltip is shown, whatever the branches
			// above chose.
			if (_mainMenuSelection.AllLockedOrDisabled())
			{
				_mainMenuToolTip.Visible = false;
			}

			if (_mainMenuToolTip.Visible)
			{
				// Places the tooltip 110 units right of the selected entry: the item's local
				// position plus the list position.
				_mainMenuToolTip.Position = (_mainMenuSelection.SelectedItem.Position2D.ToVector3() + _mainMenuSelection.Position)
					+ new Vector3(110, 0, 0);
			}
		}

		/// <summary>
		/// Runs each Tick in Main and SelectMode, so logging in or out, or a change to
		/// DisableGameCreation, shows at once. Indices 0 to 2 follow the MainMenuItems order, and
		/// the LoginOut entry is always hidden.
		/// </summary>
		void RefreshMainMenu()
		{
			bool signedOn = NetworkManagerBase.Singleton.IsLoggedIn;

			_mainMenuSelection.Items[0].Disabled = !signedOn || DisableGameCreation;
			_mainMenuSelection.Items[1].Disabled = !signedOn;
			_mainMenuSelection.Items[2].Disabled = !signedOn;
			TextSelectionItem item = (TextSelectionItem)_mainMenuSelection.Items[(byte)MainMenuItems.LoginOut];
			item.Hidden = true;
		}

		/// <summary>
		/// In Online, opens a kick confirmation for the selected player when that player can be
		/// kicked. In LobbyCodeInput, opens the virtual keyboard with a five-character limit and
		/// passes its result through LobbyCodeVirtualKeyboardInputValidation.
		/// </summary>
		public override void MenuActionX()
		{
			base.MenuActionX();

			States current_state = (States)_fsm.CurrentState;
			switch (current_state)
			{
				case States.Online:
				{
					if (_playerList.SelectedItem is NetworkUserSelectionItem nusi && nusi.User.CanKick)
					{
						_targetKick = nusi.User;
						ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
						ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Point(0, 2), new Point(0, -1));
						ContextManager.Singleton.Popup.Show(PopupPriority.Urgent,
								string.Format(LocManager.Singleton.GetString("mnuNetworkKickWarning"), _targetKick.DisplayName)
								, PopupType.OkBack, _menu.Controller, ConfirmedKickMemberPopup, true, false, true);
					}
					break;
				}
				case States.LobbyCodeInput:
				{
					if (VirtualKeyboard.IsSupported)
					{
						VirtualKeyboard.ShowKeyboard(_lobbyCodeInput.Value, 5, LobbyCodeVirtualKeyboardInputValidation, LocManager.Singleton.GetString("mnuLobbyCode"));
					}
					break;
				}
			}
		}

		/// <summary>
		/// Acts according to the current state and then passes on to base.Accept. The one exception
		/// is LobbyCodeInput, which returns early and never reaches base.Accept.
		/// </summary>
		public override bool Accept(bool mouseClick)
		{
			States current_state = (States)_fsm.CurrentState;

			switch (current_state)
			{
				case States.LobbyCodeInput:
				{
					// Only a full five-character code is acted on. A shorter code returns false
					// and does nothing.
					if (_lobbyCodeInput.Value.Length == 5)
					{
						if (NetworkManagerBase.Singleton.ValidateLobbyCode(_lobbyCodeInput.Value))
						{
							// With no rules and a lobby id, the search in JoinGame looks up that
							// one code.
							StartSearch(null, _lobbyCodeInput.Value);
						}
						else
						{
							ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
							ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Point(0, 2), new Point(0, -1));
							ContextManager.Singleton.Popup.Show(PopupPriority.Urgent,
									LocManager.Singleton.GetString("mnuLobbyCodeUnsupported")
									, PopupType.Ok, _menu.Controller, null, true, false, true);
						}
						return true;
					}
					return false;
				}
				case States.JoinGame:
				{
					// Nothing happens while the list is empty, for example while the search is
					// still running.
					if (_joinGameList.SelectedItem != null)
					{
						NetworkManagerBase.Singleton.JoinGame(((GameLobbySelectionItem)_joinGameList.SelectedItem).Lobby);
						_fsm.ChangeState((byte)States.Joining);
					}
					break;
				}

				case States.Main:
				{
					// Main-menu actions run only once BuyIAP.HasUnlockedIAP() is true. Otherwise
					// the entries are locked by StateMain, and their select callback opens the
					// purchase menu instead.
					if (BuyIAP.HasUnlockedIAP())
					{
						MainMenuItems main_menu_item = (MainMenuItems)_mainMenuSelection.Selection;
						switch (main_menu_item)
						{
							case MainMenuItems.CreateLobby:
							{
								if (!_mainMenuSelection.SelectedItem.Disabled)
								{
									_fsm.ChangeState((byte)States.SelectMode);
								}
								break;
							}
							case MainMenuItems.FindPlayers:
							{
								if (!_mainMenuSelection.SelectedItem.Disabled)
								{
									// This empty list is still non-null. StartSearchGame therefore
									// takes the rules branch and calls FindGames with no extra
									// rules, and Cancel from JoinGame closes the panel rather than
									// returning to Main.
									List<NetworkFindRules> rules = new()
									{
									};

									StartSearch(rules);
								}
								break;
							}
							case MainMenuItems.JoinWithLobbyCode:
							{
								_fsm.ChangeState((byte)States.LobbyCodeInput);
								break;
							}
							case MainMenuItems.LoginOut:
							{
								NetworkManagerBase.Singleton.LogOut();
								_fsm.ChangeState((byte)States.Login);
								break;
							}
						}
					}
					break;
				}
				case States.SelectMode:
				{
					if (!_mainMenuSelection.SelectedItem.Disabled)
					{
						switch ((OnlineModes)_lobbyMode.Selection)
						{
							case OnlineModes.Public:
							{
								// Hosts with the player limit from EngineSettings. StateCreating
								// then waits for the network layer to finish.
								NetworkManagerBase.Singleton.HostGame(NetworkGameType.Public, (uint)EngineSettings.Singleton.MaxPlayers);
								_fsm.ChangeState((byte)States.Creating);
								break;
							}
							case OnlineModes.Private:
							{
								NetworkManagerBase.Singleton.HostGame(NetworkGameType.Private, (uint)EngineSettings.Singleton.MaxPlayers);
								_fsm.ChangeState((byte)States.Creating);
								break;
							}
						}
					}
					break;
				}
				case States.Login:
				{
					break;
				}
			}

			return base.Accept(mouseClick);
		}

		/// <summary>
		/// Shows a native UIKit text prompt on the main thread for touch lobby-code entry. Its
		/// field accepts only uppercase A to Z, up to five characters, and closing it copies the
		/// field into _lobbyCodeInput.
		/// </summary>
		private void ShowKeyboardInputBox()
		{
			UIApplication.SharedApplication.InvokeOnMainThread(() =>
			{
				var alert = new UIAlertView
				{
					Title = LocManager.Singleton.GetString("mnuEnterLobbyCode"),
					Message = "",
					AlertViewStyle = UIAlertViewStyle.PlainTextInput,
				};

				var back = alert.AddButton(LocManager.Singleton.GetString("mnuBack"));
				// AddButton returns the index of the button it adds. The Dismissed handler
				// compares against the stored back index to tell the two buttons apart.
				alert.AddButton("Ok");

				UITextField alertTextField = alert.GetTextField(0);
				alertTextField.KeyboardType = UIKeyboardType.ASCIICapable;
				alertTextField.AutocorrectionType = UITextAutocorrectionType.No;
				alertTextField.AutocapitalizationType = UITextAutocapitalizationType.AllCharacters;
				alertTextField.Text = "";

				alertTextField.ShouldChangeCharacters = (textField, range, replacementString) =>
				{
					// Length after the edit: current text plus inserted text minus the replaced
					// range. For example, typing "D" after "ABC" gives 3 + 1 - 0 = 4.
					var newLength = textField.Text.Length + replacementString.Length - range.Length;
					var newCandidate = new NSString(textField.Text).Replace(range, new NSString(replacementString)).ToString();
					// The whole candidate must be A to Z only. "ABCD" passes, while typing "1" or
					// a lowercase letter is refused.
					bool isNumber = Regex.IsMatch(newCandidate, @"^[A-Z]*$");
					// A paste that would make six or more characters is refused whole, for example
					// "ABCDEF" into an empty field.
					return newLength <= 5 && isNumber;
				};

				alert.Dismissed += delegate(object sender, UIButtonEventArgs e) {
					// Is this the cancel button?
					if (e.ButtonIndex == back)
					{
						// Just leave it as it is.
						_lobbyCodeInput.Value = _lobbyCodeInput.Value;
					}
					else
					{
						// Just accept it.
						_lobbyCodeInput.Value = alert.GetTextField(0).Text;
					}

					// Cuts the code to five characters in case the field held more than the edit
					// filter allows.
					if (_lobbyCodeInput.Value.Length > 5)
					{
						_lobbyCodeInput.Value = _lobbyCodeInput.Value.Remove(5);
					}
				};

				// The select-all on present is attached only on iOS 8.0 or later.
				if (UIDevice.CurrentDevice.CheckSystemVersion(8, 0))
				{
					alert.Presented += delegate(object sender, EventArgs args)
					{
						alertTextField.SelectAll(alert);
					};
				}
				alert.Show();
			});
		}

		/// <summary>
		/// Uppercases the text, then swaps every character outside A to Z for 'A', so the length is
		/// kept. For example, "ab3d" becomes "AB3D" and then "ABAD". No length limit is applied
		/// here; the keyboard was opened with a limit of five.
		/// </summary>
		public void LobbyCodeVirtualKeyboardInputValidation(string text)
		{
			var verificationTextField = text.ToUpper();

			for(int i = 0; i < verificationTextField.Length; i++)
			{
				char ch = verificationTextField[i];
				
				if(ch < 'A' || ch > 'Z')
				{
					// Removing and inserting at the same index keeps the string length, so the
					// loop index stays lined up with the next character.
					verificationTextField = verificationTextField.Remove(i, 1);
					verificationTextField = verificationTextField.Insert(i, "A");
				}
			}

			this._lobbyCodeInput.Value = verificationTextField;
		}

		/// <summary>
		/// The result depends on the current state. SelectMode and LobbyCodeInput go back to Main;
		/// Login closes the panel; JoinGame closes the panel when the search came from a rule list,
		/// and otherwise returns to Main. Joining asks for confirmation first. Any other open state
		/// slides out. LobbyCodeInput, and states that change nothing, also run base.Cancel.
		/// </summary>
		public override bool Cancel()
		{
			States current_state = (States)_fsm.CurrentState;

			switch (current_state)
			{
				case States.SelectMode:
				{
					_fsm.ChangeState((byte)States.Main);
					return true;
				}
				case States.Login:
				{
					_fsm.ChangeState((byte)States.Hide);
					return true;
				}
				case States.JoinGame:
				{
					if (_searchRules != null)
					{
						_fsm.ChangeState((byte)States.Hide);
					}
					else
					{
						_fsm.ChangeState((byte)States.Main);
					}
					return true;
				}
				case States.Joining:
				{
					// Blocks the join handshake while the confirmation is open.
					// HandleCancelJoiningConfirmation lifts the block whichever button is pressed.
					PacketPrepareJoinGame.JoinDisabled = true;

					ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
					ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Point(0, 2), new Point(0, -1));
					ContextManager.Singleton.Popup.Show(PopupPriority.Urgent,
							LocManager.Singleton.GetString("mnuSurvivalQuitRunWarning")
							, PopupType.OkBack, _menu.Controller, HandleCancelJoiningConfirmation, false, false, true);

					return true;
				}
				case States.LobbyCodeInput:
				{
					_fsm.ChangeState((byte)States.Main);
					break;
				}
				default:
				{
					if (!_fsm.IsInState((byte)States.Hidden) && !_fsm.IsInState((byte)States.Hide))
					{
						_fsm.ChangeState((byte)States.Hide);
						return true;
					}

					break;
				}
			}

			return base.Cancel();
		}

		/// <summary>
		/// Rebuilds the label only when the code differs from the last one written. Clearing
		/// _lastLobbyCode, as a language change does, forces a rebuild in the new language, for
		/// example the localised "mnuLobbyCode" text followed by "ABCDE".
		/// </summary>
		void UpdateLobbyCode()
		{
			_onlineLobbyCode.Visible = !string.IsNullOrEmpty(NetworkManagerBase.Singleton.LobbyCode);
			if (_onlineLobbyCode.Visible && NetworkManagerBase.Singleton.LobbyCode != _lastLobbyCode)
			{
				_lastLobbyCode = NetworkManagerBase.Singleton.LobbyCode!;
				_onlineLobbyCode.OverrideString = PARTY_CODE_LOC.GetString() + NetworkManagerBase.Singleton.LobbyCode;
			}
		}

		/// <summary>
		/// Removes player rows whose user the network layer no longer counts as in the game.
		/// Removing a row at or above the selection, and after the first row, lowers the selection
		/// by one; for example, with the selection on row 3, removing row 1 moves it to row 2, so
		/// the same entry stays selected.
		/// </summary>
		void CleanUpLobby()
		{
			for (int i = 0; i < _playerList.Items.Count; i++)
			{
				SelectionItem item = _playerList.Items[i];

				if (item is NetworkUserSelectionItem nusi)
				{
					if (!NetworkManagerBase.Singleton.IsPlayerStillInGame(nusi.User))
					{
						if (i > 0 && i <= _playerList.Selection)
						{
							_playerList.Selection--;
						}
						_playerList.Items.Remove(item);
					}
				}
			}
		}

		/// <summary>
		/// Once players are synched, adds a row for each network member with a PlayerInfo that is
		/// not listed yet. The row goes in front of the first row with a higher PlayerID, or in
		/// front of the first non-player row, so rows stay sorted by PlayerID with Disconnect last.
		/// </summary>
		void UpdateLobbyInfo()
		{
			NetworkManager nm = NetworkManagerBase.Singleton;

			if (nm.IsConnected)
			{
				if (PlayerManager.Singleton.Synched)
				{
					CleanUpLobby();

					uint count = nm.GetMemberCount();
					for (uint ki = 0; ki < count; ki++)
					{
						NetworkUserInfo user = nm.GetMemberInfo(ki);
						PlayerInfo? player_info = PlayerManager.Singleton.GetPlayerByNetInfo(user.GetUniqueID());

						if (player_info != null)
						{
							bool found = false;

							foreach (SelectionItem item in _playerList.Items)
							{
								if (item is NetworkUserSelectionItem nusi)
								{
									// A member counts as listed when a row's User compares equal
									// with == to this member.
									if (nusi.User == user)
									{
										found = true;
									}
								}
							}

							if (!found)
							{
								CharacterNetworkUserSelectionItem item = new CharacterNetworkUserSelectionItem(user
										, DISPLAYNAME_SELECTED_FONT
										, GameColors.TextSelected
										, GameColors.TextDeselected
										, GameColors.TextDisabled);

								item.UnselectedFont = DISPLAYNAME_UNSELECTED_FONT;
								item.DisabledFont = DISPLAYNAME_DISABLED_FONT;
								item.OutlineSelectedColor = Color.Black;
								item.OutlineUnselectedColor = Color.Black;
								item.OutlineDisabledColor = Color.Black;

								item.SelectCallback += selectedItem => { Accept(true); };

								bool added = false;
								for (int x = 0; x < _playerList.Items.Count && !added; x++)
								{
									bool insert = false;

									if (_playerList.Items[x] is NetworkUserSelectionItem nu)
									{
										PlayerInfo? player_info2 = PlayerManager.Singleton.GetPlayerByNetInfo(nu.User.GetUniqueID());
										if (player_info2 != null && player_info2.PlayerID > player_info.PlayerID)
										{
											insert = true;
										}
									}
									else
									{
										insert = true;
									}

									if (insert)
									{
										int selection = _playerList.Selection;

										if (item != null)
										{
											_playerList.Add(item, x);

											// Moves the selection down when the row is inserted at
											// or above it. For example, with Disconnect selected
											// at index 2, inserting at 2 sets the selection to 3,
											// so Disconnect stays selected.
											if (x >= selection)
											{
												_playerList.Selection = selection + 1;
											}
											added = true;
										}
									}
								}
							}
						}
					}

					_playerList.RefreshPositioning();
				}

				// Puts Disconnect below room for MaxPlayers rows plus two row steps. For example,
				// an offset of 20 with 4 players gives y 120. The touch zone is moved with it,
				// offset by the list origin.
				_disconnect.Position2D = _disconnect.Position2D.WithY(_playerList.Offset.Y * (EngineSettings.Singleton.MaxPlayers + 2));
				_disconnect.TouchSelectionZone = new Rectangle(_disconnect.Position2D.ToPoint() + _playerList.Offset.ToPoint(), _disconnect.TouchSelectionZone.Size);
			}

			UpdateLobbyCode();

			if (_fsm.IsInState((byte)States.Online))
			{
				// In Online, Accept and X are cleared every call. A kickable player then gets the
				// touch kick button or an X labelled with the kick text. A non-player selection,
				// such as Disconnect, brings Accept back.
				ButtonDisplay.ActiveButtons &= ~(MenuButtons.Accept | MenuButtons.MenuActionX);

				if (_playerList.SelectedItem is NetworkUserSelectionItem nus)
				{
					if (nus.User.CanKick && (Controller != null))
					{
						if( Controller.GetControllerType() == ParisInputType.Touch)
						{
							_kickButtonTouch.Visible = true;
						}
						else
						{
							ButtonDisplay.ActiveButtons |= MenuButtons.MenuActionX;
							ButtonDisplay.SetLocID(MenuButtons.MenuActionX, KICK_LOC);
							ButtonDisplay.SetIcon(MenuButtons.MenuActionX, "");
							_kickButtonTouch.Visible = false;
						}
					}
				} 
				else
				{
					ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");
					ButtonDisplay.ActiveButtons |= MenuButtons.Accept;
				}
			}
		}

		/// <summary>
		/// Kicks only on Accept. The stored target is cleared on every answer.
		/// </summary>
		void ConfirmedKickMemberPopup(MenuButtons button)
		{
			if (button == MenuButtons.Accept)
			{
				NetworkManagerBase.Singleton.KickPlayer(_targetKick);
			}

			_targetKick = null;
		}

		/// <summary>
		/// The join block set by Cancel is always lifted. On Accept, the connection attempt is
		/// dropped, the panel returns to Main, and _cancelledJoining stops the Joining Tick from
		/// moving on by itself.
		/// </summary>
		void HandleCancelJoiningConfirmation(MenuButtons button)
		{
			PacketPrepareJoinGame.JoinDisabled = false;

			if (button == MenuButtons.Accept)
			{
				NetworkManagerBase.Singleton.Disconnect(false);
				_fsm.ChangeState((byte)States.Main);
				_cancelledJoining = true;
			}
		}

		/// <summary>
		/// Relabels the popup buttons to accept and reject text with no icons. The popup is routed
		/// to the local host player's controller. AcceptInvitePopup restores the usual icons.
		/// </summary>
		void SelectInvitation(SelectionItem item)
		{
			InviteSelectionItem iit = (InviteSelectionItem)item;

			ContextManager.Singleton.Popup.SetButtonDisplayIcon(MenuButtons.Accept, "");
			ContextManager.Singleton.Popup.SetButtonDisplayIcon(MenuButtons.Cancel, "");
			ContextManager.Singleton.Popup.SetButtonDisplayText(MenuButtons.Accept, new LocID("mnuAccept"));
			ContextManager.Singleton.Popup.SetButtonDisplayText(MenuButtons.Cancel, new LocID("mnuReject"));

			ContextManager.Singleton.Popup.Show(PopupPriority.Urgent,
					string.Format(LocManager.Singleton.GetString("mnuAcceptInvitePopup"), iit.Invite.User.DisplayName)
					, PopupType.OkBack
					, (MenuController?)PlayerManager.Singleton.LocalHostPlayer?.Controller
					, AcceptInvitePopup, true, true, true);
		}

		/// <summary>
		/// Accepting joins the selected invite and moves to Joining, with the spinner shown.
		/// Rejecting removes the invite from the network layer and from the list, and returns to
		/// Main once no invites are left.
		/// </summary>
		void AcceptInvitePopup(MenuButtons button)
		{
			ContextManager.Singleton.Popup.SetButtonDisplayIcon(MenuButtons.Accept, "OkWhite");
			ContextManager.Singleton.Popup.SetButtonDisplayIcon(MenuButtons.Cancel, "BackWhite");

			if (button == MenuButtons.Accept)
			{
				_menu.Focus = null;
				_invitesList.Visible = false;
				_noInvitesFound.Visible = (NetworkManagerBase.Singleton.Invites.Count == 0);
				_searchingIcon.Visible = true;
				InviteSelectionItem iit = (InviteSelectionItem)_invitesList.SelectedItem;
				NetworkManagerBase.Singleton.JoinInvite(iit.Invite);

				_fsm.ChangeState((byte)States.Joining);
			}
			else if (button == MenuButtons.Cancel)
			{
				InviteSelectionItem iit = (InviteSelectionItem)_invitesList.SelectedItem;
				if (iit != null)
				{
					NetworkManagerBase.Singleton.RemoveInvite(iit.Invite);
				}

				_invitesList.Remove(_invitesList.SelectedItem);
				if (_invitesList.Items.Count == 0)
				{
					_fsm.ChangeState((byte)States.Main);
				}
			}
		}

		/// <summary>
		/// Disconnects only when connected, but always returns to Main.
		/// </summary>
		void DisconnectSelected(SelectionItem item)
		{
			if (NetworkManagerBase.Singleton.IsConnected)
			{
				NetworkManagerBase.Singleton.Disconnect(false);
			}

			_fsm.ChangeState((byte)States.Main);
		}

		/// <summary>
		/// While connected, builds the status text once per change in party size. For example, with
		/// three players and a localised text of "Online", it shows "ONLINE
		/// ([icon=Menu/Icons/Party]3)". Otherwise it picks a fixed LocID, checking creating first,
		/// then joining, and then offline.
		/// </summary>
		void UpdateStatus()
		{
			LocID? loc_id = null;

			// Compares against the count stored on the previous call, before it is overwritten
			// below. Because a disconnect stores 0, reconnecting with players present forces a
			// rebuild.
			bool same_size = _lastOnlineStringCount == PlayerManager.Singleton.Players.Count;

			if (NetworkManagerBase.Singleton.IsConnected)
			{
				_lastOnlineStringCount = PlayerManager.Singleton.Players.Count;
			} else
			{
				_lastOnlineStringCount = 0;
			}

			if (NetworkManagerBase.Singleton.IsConnected)
			{
				_onlineState.Case = TextCase.Normal;
				if (string.IsNullOrEmpty(_onlineString) || !same_size)
				{
					_onlineState.OverrideString = "";
					_onlineState.Text = _statusIds[1];
					_lastOnlineStringCount = PlayerManager.Singleton.Players.Count;
					_onlineString = _onlineState.DisplayText.ToUpper() + " (" + "[icon=Menu/Icons/Party]" + _lastOnlineStringCount + ")";
				}
				_onlineState.OverrideString = _onlineString;
			}
			else if (NetworkManagerBase.Singleton.Creating)
			{
				loc_id = _statusIds[(byte)OnlineState.CreatingGame];
			}
			else if (NetworkManagerBase.Singleton.Joining)
			{
				loc_id = _statusIds[(byte)OnlineState.Joining];
			}
			else
			{
				loc_id = _statusIds[(byte)OnlineState.Offline];
			}

			if (loc_id != null)
			{
				_onlineState.Case = TextCase.Uppercase;
				_onlineState.OverrideString = "";
				_onlineState.Text = loc_id;
			}

			if (NetworkManagerBase.Singleton.IsConnected)
			{
				if(string.IsNullOrEmpty(_onlineStringTouch) || !same_size)
				{
					// The touch version shows only the count and an icon, for example
					// "3[icon=Menu/Icons/PartyTouch]". The Online LocID goes to the extra text
					// beside it.
					_onlineStringTouch = "" + _lastOnlineStringCount + "[icon=Menu/Icons/PartyTouch]";
					_onlinePartyExtraTextTouch.Text = _statusIds[1];
				}
				_onlinePartyStatusTouch.OverrideString = _onlineStringTouch;
				_onlinePartyStatusTouch.Visible = true;
			}
			else
			{
				_onlinePartyStatusTouch.Visible = false;
				_onlinePartyExtraTextTouch.Text = _statusIds[0];
			}

			_onlinePartyExtraTextTouch.Visible = _onlineStateButtonTouch.Interactable && ShowDetailedStatusTextNextToTouchButton;

			// The invite badge appears while any invite is pending, placed 5 units right of the
			// status button's selection zone.
			_inviteAvailableNotif.Visible = NetworkManagerBase.Singleton.Invites.Count > 0;
			if (_inviteAvailableNotif.Visible)
			{
				var selection_zone = _onlineState.GetSelectionZone();
				_inviteAvailableNotif.Position = _inviteAvailableNotif.Position.WithX(selection_zone.Right + 5);
			}
		}

		/// <summary>
		/// Does nothing, base included, while the context is frozen. When loading starts, it slides
		/// out any open interactive state. It then refreshes the status and chooses between the pad
		/// label and the touch button from the controller type.
		/// </summary>
		public override void Tick(float deltaTime)
		{
			if (ContextManager.Singleton.FreezeContext)
			{
				return;
			}

			base.Tick(deltaTime);

			if (Visible)
			{
				if (ContextManager.Singleton.Loading && (!_fsm.IsInState((byte)States.Show) && !_fsm.IsInState((byte)States.Hidden) && !_fsm.IsInState((byte)States.Hide)))
				{
					_fsm.ChangeState((byte)States.Hide);
				}
			}

			UpdateStatus();

			_onlineState.Visible = !(Controller?.GetControllerType() == ParisInputType.Touch);
			_onlineStateButtonTouch.Parent.Visible = Controller?.GetControllerType() == ParisInputType.Touch && ! ContextManager.Singleton.ShouldRenderLoading;
			_onlineStateButtonTouch.Interactable = !DisableInput;

			// The touch back button is hidden while closed, while sliding, and during Joining,
			// where leaving goes through the confirmation popup in Cancel.
			_backButtonTouch.Visible = Controller?.GetControllerType() == ParisInputType.Touch
				&& _fsm.CurrentState != (byte)States.Hidden
				&& _fsm.CurrentState != (byte)States.Show
				&& _fsm.CurrentState != (byte)States.Hide
				&& _fsm.CurrentState != (byte)States.Joining;

			_backButtonTouch.Interactable = Controller?.GetControllerType() == ParisInputType.Touch
				&& _fsm.CurrentState != (byte)States.Hidden
				&& ! DisableInput;

			_validateCodeTouch.Visible = Controller?.GetControllerType() == ParisInputType.Touch && _fsm.CurrentState == (byte)States.LobbyCodeInput;
			// Validate works only in LobbyCodeInput with exactly five characters, matching the
			// length check in Accept.
			_validateCodeTouch.Interactable = Controller?.GetControllerType() == ParisInputType.Touch && _fsm.CurrentState == (byte)States.LobbyCodeInput && _lobbyCodeInput.Value.Length == 5 && !DisableInput;

			// Recorded after DisableInput has been read above, so DisableInput sees the popup's
			// visibility from the previous frame.
			_popupWasVisible = ContextManager.Singleton.Popup.Visible;

			if (_playerList.SelectedItem is NetworkUserSelectionItem nus)
			{
				_kickButtonTouch.Visible = nus.User.CanKick;
				// Aligns the kick button with the selected row: the row y plus the list offset
				// plus 3.
				_kickButtonTouch.Position2D = new Vector2(_kickButtonTouch.Position.X, _playerList.SelectedItem != null ? _playerList.SelectedItem.Position2D.Y + _playerList.Offset.Y + 3 : 0);
			}
			else
			{
				_kickButtonTouch.Visible = false;
			}
		}

		/// <summary>
		/// Skips drawing while not Visible, while the state machine keeps ticking.
		/// </summary>
		public override void Render()
		{
			if (Visible)
			{
				base.Render();
			}
		}

		public void LinkEpicAccountCallback(bool accept)
		{
			if (accept && EpicHelper.CanLinkAccount)
			{
				EpicHelper.DoLinkAccount();
			}
		}

		public override void MenuActionY()
		{
			base.MenuActionY();

			RequestOpen();
		}

		/// <summary>
		/// Returns true whenever the panel is not disabled and nothing is loading, even when it is
		/// already open. It slides in only from Hidden, and only while Visible.
		/// </summary>
		bool RequestOpen()
		{
			bool success = false;
			if (!_disabled && !GameContextManager.Singleton.Loading)
			{
				success = true;
				if (Visible && _fsm.IsInState((byte)States.Hidden))
				{
					_fsm.ChangeState((byte)States.Show);
				}
			}

			return success;
		}

		void TryRefreshGames(float deltaTime)
		{
			// Puts the pad refresh button at x 240 on each call.
			_refreshButton.Position = _refreshButton.InitialPosition.WithX(240);
			_localTimer -= deltaTime;
			// Once the cooldown set by RefreshGames has run out, shows the refresh control that
			// matches the current input type.
			if (_localTimer <= 0 && Controller != null)
			{
				bool touch = Controller.GetControllerType() == ParisInputType.Touch;
				_refreshButton_Touch.Visible = touch;
				_refreshButton.Visible = !touch;
			}
		}

		/// <summary>
		/// Starts a five-second cooldown before refresh is offered again, and clears _startedSearch
		/// so that the next JoinGame Tick runs StartSearchGame again.
		/// </summary>
		void RefreshGames(bool fetchNewGames = false)
		{
			_localTimer = 5;
			_startedSearch = false;
			_refreshButton.Visible = false;
			_refreshButton_Touch.Visible = false;
		}

		void ShowEpicWarning()
		{
		}

		/// <summary>
		/// While a find is already running, nothing starts and _startedSearch stays false, so the
		/// next Tick tries again. Otherwise it picks rules, a lobby id or friends, then marks the
		/// search started and empties the list for new results.
		/// </summary>
		void StartSearchGame()
		{
			_searchingIcon.Visible = true;
			_noGamesFound.Visible = false;

			if (!NetworkManagerBase.Singleton.FindingGames)
			{
				if (_searchRules != null)
				{
					foreach (var rule in _searchRules)
					{
						NetworkManagerBase.Singleton.AddRule(rule);
					}

					NetworkManagerBase.Singleton.FindGames(false);
				}
				else if (!string.IsNullOrEmpty(_searchLobbyId))
				{
					NetworkManagerBase.Singleton.FindGames(false, _searchLobbyId);
				}
				else
				{
					NetworkManagerBase.Singleton.FetchFriends();
				}

				_startedSearch = true;
				_joinGameList.Clear();
			}
		}

		/// <summary>
		/// The overview is hidden first and shown again only for an item with both a lobby and a
		/// custom-game profile. The badge is placed 3 units right of the title's measured width.
		/// </summary>
		void RefreshCustomGameInfo(GameLobbySelectionItem? selectedItem)
		{
			_customGameOverview.Visible = false;

			if( selectedItem == null ) 
			{ 
				return; 
			}

			LobbyInfo? li = selectedItem.Lobby;
			if (li == null)
			{
				return;
			}

			var cgp = selectedItem.CustomGameProfile;
			if (cgp == null)
			{
				return;
			}

			_customGameSummary.Profile = cgp;
			_customGameSummary.ResizeContainer(_customGameBackground); // Do this manually, because this is not updated in general.
			_customGameBadge.Position2D = new Vector2(
				  _customGameTitle.Position.X + (_customGameTitle.GetSize().X + 3)
				, _customGameBadge.InitialPosition.Y
			);
			_customGameOverview.Visible = true;
		}

		/// <summary>
		/// Search results pass a lobby, and the friends path passes the friend's user info with a
		/// null lobby.
		/// </summary>
		void AddLobbyFound(LobbyInfo? lobby, NetworkUserInfo? user)
		{
			GameLobbySelectionItem item = new GameLobbySelectionItem(lobby, user, DISPLAYNAME_SELECTED_FONT);
			item.UnselectedFont = DISPLAYNAME_UNSELECTED_FONT;
			item.DisabledFont = DISPLAYNAME_DISABLED_FONT;
			item.OutlineSelectedColor = Color.Black;
			item.OutlineUnselectedColor = Color.Black;
			item.OutlineDisabledColor = Color.Black;

			item.SelectCallback += selectedItem => { Accept(true); };

			_joinGameList.Add(item);
		}

		/// <summary>
		/// Entering Hidden drops all buttons, visuals and focus. If settings changed while the
		/// panel was open, saving is re-enabled on every local settings save and one save of that
		/// type is requested.
		/// </summary>
		public void StateHidden(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						ActiveButtons = 0;

						_dash.Visible = false;
						_fade.Visible = false;
						_menu.Focus = null;

						if (_needSaveSettings)
						{
							List<SettingsSaveGame> settings_saves = SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true);
							foreach (SettingsSaveGame settings_save in settings_saves)
							{
								if ((settings_save != null) && (settings_save.IsLocal))
								{
									settings_save.SaveDisabled = false;
								}
							}
							SaveSystemBase.Singleton.RequestSave(typeof(SettingsSaveGame));
							_needSaveSettings = false;
						}

						UpdateVisibility();
						break;
					}
			}
		}

		/// <summary>
		/// The constructor resets the player selection, refreshes lobby rows, and starts a slide
		/// from the current x to 0. On finishing, it enables Accept and Cancel and routes by
		/// priority: not logged in, search jump, login jump, connected, joining, creating, and
		/// otherwise Main.
		/// </summary>
		public void StateShow(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
				{
					_playerList.Selection = 0;
					UpdateLobbyInfo();

					_localTimer = SLIDE_IN_DURATION;
					_dashStartPos = _dash.Position;
					_dash.Visible = true;
					_fade.Visible = true;
					UpdateVisibility();
					break;
				}
				case FSM.StateStep.Tick:
				{
					_localTimer -= deltaTime;

					float target = 0f;
					// Maps the countdown to 0 to 1. For example, 0.15 of 0.3 seconds left gives
					// 0.5, which puts the dash halfway from its start to 0 and the touch button 25
					// units left of home.
					float time = 1 - (_localTimer / SLIDE_IN_DURATION);
					time = time.Clamp(0, 1);
					float pos = Easing.EaseInOut(_dashStartPos.X, target, time, EasingType.Linear, EasingType.Linear);
					_dash.Position = new Vector3(pos, 0, 0);

					float online_state_start_x = _onlineStateButtonTouchHomePosition.X;
					float online_state_end_x = online_state_start_x - 50;
					float online_state_x = Easing.EaseInOut(online_state_start_x, online_state_end_x, time, EasingType.Linear, EasingType.Linear);
					_onlineStateButtonTouch.Position2D = _onlineStateButtonTouchHomePosition.WithX(online_state_x);

					if (_localTimer <= 0)
					{
						ActiveButtons = MenuButtons.Accept | MenuButtons.Cancel;
						if (!NetworkManagerBase.Singleton.IsLoggedIn)
						{
							_fsm.ChangeState((byte)States.Login);
						}
						else if (_jumpToSearchWindow)
						{
							_jumpToSearchWindow = false;
							_fsm.ChangeState((byte)States.JoinGame);
						}
						else if (_jumpToLoginWindow)
						{
							_jumpToLoginWindow = false;
							_fsm.ChangeState((byte)States.Login);
						}
						else if (NetworkManagerBase.Singleton.IsConnected)
						{
							_fsm.ChangeState((byte)States.Online);
						}
						else if (NetworkManagerBase.Singleton.Joining)
						{
							_fsm.ChangeState((byte)States.Joining);
						}
						else if (NetworkManagerBase.Singleton.Creating)
						{
							_fsm.ChangeState((byte)States.Creating);
						}
						else
						{
							_fsm.ChangeState((byte)States.Main);
						}
					}
					break;
				}
			}
		}

		public void StateMain(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				// Locks every entry while BuyIAP.HasUnlockedIAP() is false. Only when arriving
				// from Show does it move the selection to the first enabled entry, so returning
				// from a sub-state keeps the previous choice.
				case FSM.StateStep.Constructor:
				{
					for( int i = 0; i < _mainMenuSelection.Items.Count; i++) 
					{
						SelectionItem menu_item = _mainMenuSelection.Items[i];

						if (!BuyIAP.HasUnlockedIAP())
						{
							menu_item.Locked = true;
						}
					}

					UpdateVisibility();
					_menu.Focus = _mainMenuSelection;
					RefreshMainMenu();
					if (_fsm.PreviousState == (byte)States.Show)	// Only when opening first
					{
						for (int i = 0; i < _mainMenuSelection.Items.Count; i++)
						{
							if (!_mainMenuSelection.Items[i].Disabled)
							{
								_mainMenuSelection.Selection = i;
								break;
							}
						}
					}
					UpdateMainMenuSelection();
					ShowEpicWarning();
					break;
				}
				case FSM.StateStep.Tick:
				{
					RefreshMainMenu();

					if (_mainMenuSelection.HasChanged)
					{
						UpdateMainMenuSelection();
					}

					// A join started from outside this menu, such as from an invite, moves the
					// panel into Joining.
					if (NetworkManagerBase.Singleton.Joining)
					{
						_fsm.ChangeState((byte)States.Joining);
					}
					break;
				}
				case FSM.StateStep.Destructor:
				{
					_mainMenuToolTip.Visible = false;
					break;
				}
			}
		}

		/// <summary>
		/// Shows the Public and Private choice and keeps the main-menu enable flags current while
		/// it is open.
		/// </summary>
		public void StateSelectMode(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
				{
					RefreshMainMenu();
					UpdateVisibility();
					_menu.Focus = _lobbyMode;
					break;
				}
				case FSM.StateStep.Tick:
				{
					RefreshMainMenu();
					break;
				}
				case FSM.StateStep.Destructor:
				{
					_mainMenuToolTip.Visible = false;
					break;
				}
			}
		}

		/// <summary>
		/// The player list shows only once PlayerManager is synched, with the spinner shown until
		/// then. Losing the connection returns to Main, and leaving the state restores the default
		/// Accept icon and buttons that UpdateLobbyInfo changes.
		/// </summary>
		public void StateOnline(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
				{
					UpdateVisibility();
					_menu.Focus = _playerList;
					UpdateLobbyInfo();
					_playerList.Selection = 0;
					_playerList.Visible = PlayerManager.Singleton.Synched;
					_searchingIcon.Visible = !_playerList.Visible;
					break;
				}
				case FSM.StateStep.Tick:
				{
					_playerList.Visible = PlayerManager.Singleton.Synched;
					_searchingIcon.Visible = !_playerList.Visible;
					UpdateLobbyInfo();
					if (!NetworkManagerBase.Singleton.IsConnected)
					{
						_fsm.ChangeState((byte)States.Main);
					}
					break;
				}
				case FSM.StateStep.Destructor:
				{
					_playerList.Visible = false;
					_searchingIcon.Visible = false;
					ButtonDisplay.ActiveButtons = MenuButtons.Accept | MenuButtons.Cancel;
					ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");
					break;
				}
			}
		}

		public void StateJoinGame(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				// RefreshGames here clears _startedSearch, so the first Tick starts the search and
				// the five-second refresh cooldown begins at once.
				case FSM.StateStep.Constructor:
				{
					UpdateVisibility();
					_joinGameList.Clear();
					_searchingIcon.Visible = true;
					_noGamesFound.Visible = false;
					_menu.Focus = null; // Nothing to focus on yet.
					ShowEpicWarning();

					RefreshGames();
					_customGameShouldRefresh = true;

					break;
				}
				case FSM.StateStep.Tick:
				{
					if (!_startedSearch)
					{
						StartSearchGame();
					}
					else
					{
						// With results listed, the overview is redrawn once after each selection
						// change, and the refresh cooldown keeps counting.
						if (_joinGameList.Items.Count > 0)
						{
							if (_customGameShouldRefresh)
							{
								GameLobbySelectionItem selected_item = (GameLobbySelectionItem)_joinGameList.SelectedItem;
								if (selected_item != null)
								{
									RefreshCustomGameInfo(selected_item);
									_customGameShouldRefresh = false;
								}
							}

							if (_joinGameList.HasChanged)
							{
								_customGameShouldRefresh = true;
							}

							TryRefreshGames(deltaTime);
						}

						if (_searchingIcon.Visible)
						{
							// Friends path: it waits until neither the friend list nor the
							// friends' lobbies are refreshing, then lists each friend in a lobby
							// whose type is not Private.
							if (_searchRules == null && string.IsNullOrEmpty(_searchLobbyId))
							{
								if (!NetworkManagerBase.Singleton.RefreshingFriendsLobbies && !NetworkManagerBase.Singleton.RefreshingFriendList)
								{
									_searchingIcon.Visible = false;
									foreach (var friendInfo in NetworkManagerBase.Singleton.Friends)
									{
										if (friendInfo.Lobby != null && friendInfo.Lobby.GameType != NetworkGameType.Private)
										{
											AddLobbyFound(null, friendInfo);
										}
									}

									if (_joinGameList.Items.Count == 0)
									{
										_noGamesFound.Visible = true;
									}
									else
									{
										_menu.Focus = _joinGameList;
										_customGameShouldRefresh = true;
									}
								}
							}
							else
							{
								if (NetworkManagerBase.Singleton.IsLobbyListReady())
								{
									_searchingIcon.Visible = false;

									if (NetworkManagerBase.Singleton.Lobbies.Count > 0)
									{
										foreach (var lobby in NetworkManagerBase.Singleton.Lobbies)
										{
											AddLobbyFound(lobby, null);

											_menu.Focus = _joinGameList;
											_customGameShouldRefresh = true;
										}
									}
									else
									{
										_noGamesFound.Visible = true;
									}
									// More than five lobbies, for example six, shows the touch
									// scroll arrows, which step through _joinGameList.
									if (NetworkManagerBase.Singleton.Lobbies.Count > 5)
									{
										_gameListUpTouch.Visible = true;
										_gameListDownTouch.Visible = true;
									}
								}
							}
						} 
						else 
						{
							if (_noGamesFound.Visible && string.IsNullOrEmpty(_searchLobbyId))
							{
								TryRefreshGames(deltaTime);
							}
						}

						// The LB shortcut refreshes only while the pad refresh button is showing,
						// that is, once the cooldown has ended.
						if (_menu.Controller != null && _menu.Controller.IsJustTriggered(_menu.Controller.MenuActionLB))
						{
							if (_refreshButton.Visible)
							{
								RefreshGames(true);
							}
						}
					}
					break;
				}
				case FSM.StateStep.Destructor:
				{
					_menu.Focus = null;
					_searchingIcon.Visible = false;
					_customGameOverview.Visible = false;
					_refreshButton.Visible = false;
					_refreshButton_Touch.Visible = false;
					ButtonDisplay.ActiveButtons &= ~MenuButtons.MenuActionY;
					_gameListUpTouch.Visible = false;
					_gameListDownTouch.Visible = false;
					break;
				}
			}
		}

		/// <summary>
		/// The Tick leaves only when the join has ended, no popup is open, the player did not
		/// cancel, and PacketPrepareJoinGame reports ready and not blocked. It goes to Online if
		/// connected and to Main otherwise.
		/// </summary>
		public void StateJoining(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
				{
					UpdateVisibility();
					_menu.Focus = null; // Nothing to focus on yet.
					_statusMessage.Text = new LocID("mnuNetStateJoining");
					_cancelledJoining = false;
					break;
				}
				case FSM.StateStep.Tick:
				{
					if (!NetworkManagerBase.Singleton.Joining
						&& !ContextManager.Singleton.Popup.Visible
						&& !_cancelledJoining
						&& PacketPrepareJoinGame.JoinReady
						&& !PacketPrepareJoinGame.JoinDisabled)
					{
						if (NetworkManagerBase.Singleton.IsConnected)
						{
							_fsm.ChangeState((byte)States.Online);
						}
						else
						{
							_fsm.ChangeState((byte)States.Main);
						}
					}

					break;
				}
			}
		}

		/// <summary>
		/// Waits for hosting to end, then goes to Online if a connection was made and to Main
		/// otherwise.
		/// </summary>
		public void StateCreating(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
				{
					UpdateVisibility();
					_menu.Focus = null; // Nothing to focus on yet.
					_statusMessage.Text = new LocID("mnuNetStateCreatingGame");
					break;
				}
				case FSM.StateStep.Tick:
				{
					if (!NetworkManagerBase.Singleton.Creating)
					{
						if (NetworkManagerBase.Singleton.IsConnected)
						{
							_fsm.ChangeState((byte)States.Online);
						}
						else
						{
							_fsm.ChangeState((byte)States.Main);
						}
					}
					break;
				}
			}
		}

		public void StateLobbyCodeInput(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				// Touch input clears the code and opens the native prompt. Pad input shows arrows
				// under the current slot. Each slot shows its character or a dash; for example,
				// "AB" gives A, B, -, -, -.
				case FSM.StateStep.Constructor:
				{
					UpdateVisibility();
					_lobbyCodeGroup.Visible = true;
					_menu.Focus = _lobbyCodeInput;

					_lobbyCodeIndicator.Visible = false;
					_lobbyCodeArrows.Visible = Controller?.GetControllerType() != ParisInputType.Touch;

					if(Controller?.GetControllerType() == ParisInputType.Touch)
					{
						_lobbyCodeInput.Value = "";

						ShowKeyboardInputBox();
					}

					_lobbyCodeInput.CurrentSelection = 0;

					for (int i = 0; i < 5; i++)
					{
						if (i < _lobbyCodeInput.Value.Length)
						{
							_lobbyCodeInputVisual[i].OverrideString = _lobbyCodeInput.Value[i].ToString();
						}
						else
						{
							_lobbyCodeInputVisual[i].OverrideString = "-";
						}
					}

					// The arrows and indicator sit 1 unit left of the selected slot. Math.Max
					// keeps a negative selection on slot 0.
					_lobbyCodeArrows.Position = _lobbyCodeArrows.Position.WithX(_lobbyCodeInputVisual[Math.Max(0, _lobbyCodeInput.CurrentSelection)].Position.X - 1);
					_lobbyCodeIndicator.Position = _lobbyCodeIndicator.Position.WithX(_lobbyCodeInputVisual[Math.Max(0, _lobbyCodeInput.CurrentSelection)].Position.X - 1);

					// X, labelled with the keyboard icon, is offered only where a virtual keyboard
					// is supported.
					ButtonDisplay.SetIcon(MenuButtons.MenuActionX, "Keyboard");
					ButtonDisplay.ActiveButtons = MenuButtons.Accept | MenuButtons.Cancel;

					if (VirtualKeyboard.IsSupported)
					{
						ButtonDisplay.ActiveButtons |= MenuButtons.MenuActionX;
					}

					break;
				}
				case FSM.StateStep.Tick:
				{
					for (int i = 0; i < 5; i++)
					{
						if (i < _lobbyCodeInput.Value.Length)
						{
							_lobbyCodeInputVisual[i].OverrideString = _lobbyCodeInput.Value[i].ToString();
						}
						else
						{
							_lobbyCodeInputVisual[i].OverrideString = "-";
						}
					}

					_lobbyCodeIndicator.Visible = false;
					_lobbyCodeArrows.Visible = Controller?.GetControllerType() != ParisInputType.Touch;
					_lobbyCodeArrows.Position = _lobbyCodeArrows.Position.WithX(_lobbyCodeInputVisual[Math.Max(0, _lobbyCodeInput.CurrentSelection)].Position.X - 1);
					_lobbyCodeIndicator.Position = _lobbyCodeIndicator.Position.WithX(_lobbyCodeInputVisual[Math.Max(0, _lobbyCodeInput.CurrentSelection)].Position.X - 1);

					break;
				}
				case FSM.StateStep.Destructor:
				{
					ButtonDisplay.SetIcon(MenuButtons.MenuActionX, "");
					ButtonDisplay.ActiveButtons = MenuButtons.Accept | MenuButtons.Cancel;
					_menu.Focus = null;
					_lobbyCodeInput.Visible = false;
					break;
				}
			}
		}

		/// <summary>
		/// Reverses StateShow: the dash eases over 0.3 seconds to minus its frame width, and the
		/// touch button eases from 50 units left of home back to home. At the end, the state
		/// switches to Hidden.
		/// </summary>
		public void StateHide(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
				{
					ActiveButtons = 0;
					_localTimer = SLIDE_IN_DURATION;
					_dashStartPos = _dash.Position;
					UpdateVisibility();
					break;
				}
				case FSM.StateStep.Tick:
				{
					_localTimer -= deltaTime;

					float target = -_dash.Animator.GetCurrentFrameRect(true).Width;
					float time = 1 - (_localTimer / SLIDE_IN_DURATION);
					time = time.Clamp(0, 1);
					float pos = Easing.EaseInOut(_dashStartPos.X, target, time, EasingType.Linear, EasingType.Linear);
					_dash.Position = new Vector3(pos, 0, 0);

					float online_state_start_x = _onlineStateButtonTouchHomePosition.X;
					float online_state_end_x = online_state_start_x - 50;
					float online_state_x = Easing.EaseInOut(online_state_end_x, online_state_start_x, time, EasingType.Linear, EasingType.Linear);
					_onlineStateButtonTouch.Position2D = _onlineStateButtonTouchHomePosition.WithX(online_state_x);

					if (_localTimer <= 0)
					{
						_fsm.ChangeState((byte)States.Hidden);
					}

					break;
				}
			}
		}

		public void StateLogin(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
				{
					// Starts a login unless one is already in progress, and shows the logging-in
					// text with the login choices. The Tick moves to Main as soon as the login
					// succeeds.
					_jumpToLoginWindow = false;
					if (!NetworkManagerBase.Singleton.IsLoggingIn)
					{
						NetworkManagerBase.Singleton.LogIn(true);
					}
					_statusMessage.Text = new LocID("mnuLoggingIn");
					_statusMessage.Visible = true;
					_loginMode.Visible = true;
					_mainMenuSelection.Visible = false;
					int selection = 0;
					_loginMode.Selection = selection;
					_loginMode.Visible = true;
					UpdateLoginModeDescription();
					break;
				}
				case FSM.StateStep.Tick:
				{
					if (_loginMode.Visible && _loginMode.HasChanged)
					{
						UpdateLoginModeDescription();
					}

					if (NetworkManagerBase.Singleton.IsLoggedIn)
					{
						_fsm.ChangeState((byte)States.Main);
					}
					break;
				}
				case FSM.StateStep.Destructor:
				{
					// Flags a settings save, which is written when the panel reaches Hidden.
					_needSaveSettings = true;
					break;
				}
			}
		}
	}
}
