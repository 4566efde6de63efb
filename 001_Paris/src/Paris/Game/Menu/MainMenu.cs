/*
 * Drives the game's front end as a finite-state machine. A title screen waits for input from any
 * device and makes that device the only player, then a main list leads to sub-pages for story,
 * arcade, survival, difficulty, options, control binding and custom-game dipswitches, plus two
 * full-screen overlays. Init looks up the controls placed in the menu file by name and fills each
 * selection list from enum names; each state's Constructor, Tick, Render and Destructor steps then
 * show, focus and hide its own list. Accept and Cancel switch on the current state to move between
 * pages or hand off to other game contexts, while FadeToSection fades out, swaps visible pages for
 * _nextState, fades back in and then enters it. Settings edits are tracked with change flags and
 * written by SaveOptionChanges, and GameInfo.MainMenuSaveState lets a later Reset jump straight
 * back to a sub-page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Controller;
using CalteRia.System;
using CalteRia.Context;
using CalteRia.System.Input;
using CalteRia.Menu.Control;
using CalteRia.System.Localisation;
using CalteRia.Audio;
using CalteRia.Data;
using Paris.System.Input;
using CalteRia.Menu;
using CalteRia.Game;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Game.Data;
using Paris.System.FSM;
using Paris.Game.Data;
using Paris.Game.Menu.Control;
using CalteRia.System.Achievements;
using Paris.Game.System;
using CalteRia.System.DLC;
using CalteRia.Save;

using static Paris.Game.System.CustomGameConfig;
using Paris.System;
using CalteRia.Graphics;
using Paris.Game.System.Achievements;
using CalteRia.Graphics.Font;
using System.Reflection.Metadata;
using CalteRia.System.AssetPacks;
using System.Globalization;
using Firebase.RemoteConfig;
using Foundation;
using UIKit;
using System.Runtime.InteropServices;


namespace Paris.Game.Menu
{
	public class MainMenu : MenuBase
	{
		/// <summary>
		/// Every state the menu FSM can be in. The numeric values serve as the state ids passed to
		/// ChangeState and IsInState and stored in GameInfo.MainMenuSaveState, and AddStates
		/// registers the handlers in this same order. Count is not a real state: it is the starting
		/// value of _nextState, meaning no section has been chosen yet.
		/// </summary>
		public enum MainMenuStates
		{
			FadeToSection = 0,
			TitleScreen,
			MainMenu,
			StartGame,
			ResetGame,
			ArcadeGame,
			SurvivalGame,
			Difficulty,
			Options,
			ButtonConfig,
			Achievements,
			WaitForPopup,
			CustomGameConfig,
			CrystalCollection,
			Count
		};

		/// <summary>
		/// Set to true at the end of Init; nothing in this class clears it, so other code can tell
		/// that the main menu has been initialised at least once during this run.
		/// </summary>
		public static bool Reached = false;

		/// <summary>
		/// Static, so the arcade explanation popup appears only on the first Arcade pick of the
		/// run, even across separate MainMenu instances.
		/// </summary>
		private static bool _showedArcadePopupThisSession = false;

		/// <summary>
		/// Static for the same reason, covering the survival explanation popup.
		/// </summary>
		private static bool _showedSurvivalPopupThisSession = false;

		/// <summary>
		/// The section FadeToSection enters once the screen has faded back in. Achievements,
		/// CrystalCollection and the title set it before starting the fade.
		/// </summary>
		private MainMenuStates _nextState = MainMenuStates.Count;
		private Options _options = new Options();
		/// <summary>
		/// Seconds the player has to press a button after starting to bind an action on the
		/// controls page.
		/// </summary>
		private const float BUTTON_CONFIG_COUNTDOWN_DURATION = 10f;

		/// <summary>
		/// Rows of the main list in display order. Init builds each row's localisation key as "mnu"
		/// plus the member name, and Accept compares the list's Selection index with these values.
		/// Renaming or reordering a member therefore changes both the row text and the action it
		/// triggers. Exit sits at index 6 and is hidden in Init.
		/// </summary>
		private enum MainMenuItems
		{
			StoryMode = 0,
			ArcadeMode,
			SurvivalMode,
			HowToPlay,
			Achievements,
			Options,
			Exit
		};

        /// <summary>
        /// Version label for the title screen, read from the app bundle's Info dictionary each time
        /// the property is read. A short version of 1.0.0 and a build number of 12 produce "1.0.0
        /// (12)".
        /// </summary>
        private static string VERSION_TEXT
        {
            get
            {
                // 1) Short version "1.0.0"
                string shortVer = (NSBundle.MainBundle.InfoDictionary[new NSString("CFBundleShortVersionString")]).ToString();

                // 2) Build number from CFBundleVersion
                string buildNumber = (NSBundle.MainBundle.InfoDictionary[new NSString("CFBundleVersion")]).ToString();

                return shortVer + " (" + buildNumber + ")";
            }
        }

		private AnimatedObjectControl _titleScreen;
		private AnimatedObjectControl _pressStartBanner;
		private MenuTextControl _pressStartLabel;
		/// <summary>
		/// Achievements overlay, ticked only in the Achievements state. _turtleLairVisible keeps it
		/// rendering while FadeToSection fades into or out of it.
		/// </summary>
		private TurtleLair _turtleLair;
		private bool _turtleLairVisible = false;

		/// <summary>
		/// Dirty flags for controller rebinding and for the on-screen pad layout. Together with
		/// Options.HaveChanged, they decide whether SaveOptionChanges writes the settings save, and
		/// SaveOptionChanges clears all three.
		/// </summary>
		private bool _buttonConfigChanged = false;
		private bool _touchConfigChanged = false;

		/// <summary>
		/// The button caught first during a binding countdown, or -1 while none is held. A second
		/// button pressed while this one is still down forms a two-button combo.
		/// </summary>
		private int _buttonConfigHeldButton = -1;
		private static readonly Microsoft.Xna.Framework.Color PRESS_START_OUTLINE_COLOR = new Microsoft.Xna.Framework.Color(91, 53, 140);

		/// <summary>
		/// Gamepad binding list, rebuilt from the Player action set on each fresh entry to the
		/// controls page. The two lists below hold the touch pad and action-button layout sliders
		/// instead.
		/// </summary>
		private SelectionMenuControl _buttonConfigSelection;
		private SelectionMenuControl _dpadConfigSelection;
		private SelectionMenuControl _actionsConfigSelection;
		public static readonly FontID MENU_SELECTED_FONT = new FontID("BigAppleEmboss");
		public static readonly FontID MENU_DISABLED_FONT = new FontID("BigAppleOutline");
		public static readonly FontID MENU_UNSELECTED_FONT = new FontID("BigAppleOutline");

		public static readonly FontID RESET_SELECTED_FONT = new FontID("NutshellNewsEmboss");
		public static readonly FontID RESET_DISABLED_FONT = new FontID("NutshellNewsOutline");
		public static readonly FontID RESET_UNSELECTED_FONT = new FontID("NutshellNewsOutline");

		/// <summary>
		/// Seconds left in the binding window and whether that window is running. While it runs,
		/// Accept and Cancel pass straight to the base menu and the X reset prompt is ignored.
		/// </summary>
		private float _buttonConfigCountdownTimer = 0f;
		private bool _buttonConfigCountdownActive = false;
		private ParisInputType? _previousControllerType = null;

		/// <summary>
		/// Text and voice-over language captured when Options is opened fresh. Cancel compares the
		/// current languages against these values to decide whether language asset packs must be
		/// swapped.
		/// </summary>
		private int _optionsPreviousLanguageID = -1;
		private string _optionsPreviousVOLanguageName = null;
		/// <summary>
		/// Slides one portrait layer in from x = -300 to x = 0. Each layer starts after its own
		/// random 0.1–0.2 s delay, so the layers arrive slightly out of step.
		/// </summary>
		private class PortraitAnim
		{
			MenuObject _object;
			float _timer;
			float _totalDuration;
			float _delayStart;
			float PORTRAIT_SLIDE_IN_DURATION = 0.2f;

			public PortraitAnim(MenuObject obj)
			{
				_object = obj;
				_delayStart = ParisMath.GetRandom(0.1f, 0.2f);
				_object.Position = _object.Position.WithX(-300f);
				_totalDuration = PORTRAIT_SLIDE_IN_DURATION;
				_timer = _totalDuration;
			}

			/// <summary>
			/// Returns false while the delay runs, then eases X with a cubic ease-out over 0.2 s,
			/// and returns true once finished. Example: with deltaTime 0.1 after the delay, _timer
			/// drops to 0.1, ratio = 1 - 0.1/0.2 = 0.5, and the position becomes EaseOut(-300, 0,
			/// 0.5). Time left over when the delay runs out is not carried into the slide.
			/// </summary>
			public bool Tick(float deltaTime)
			{
				if (_delayStart > 0f)
				{
					_delayStart -= deltaTime;
					return false;
				}

				_timer -= deltaTime;
				// Clamped so the ratio never passes 1 and the layer stops exactly at x = 0.
				if (_timer < 0f) _timer = 0f;
				float ratio = 1f - (_timer / PORTRAIT_SLIDE_IN_DURATION);
				_object.Position = _object.Position.WithX(global::Paris.System.Helper.Easing.EaseOut(-300f, 0f, ratio, global::Paris.System.Helper.EasingType.Cubic));

				return _timer <= 0f;
			}
		}
		/// <summary>
		/// Slide-ins in progress. Tick advances them every frame and drops each one that reports it
		/// is done.
		/// </summary>
		private List<PortraitAnim> _portraitAnim = new List<PortraitAnim>();

		/// <summary>
		/// Shared by the title screen, where it drives the press-start pulse, and by FadeToSection,
		/// where it drives the blink when leaving the title. Each of those states' Constructors
		/// resets it to 0.
		/// </summary>
		private float _localTimer = 0f;
		private bool _playedTitleScreenVO = false;

		/// <summary>
		/// Blocks menu input while something else owns the screen. That covers the purchase menu,
		/// the DLC manager, a focused MultiDash panel and any visible popup, as well as the
		/// Achievements, CrystalCollection and FadeToSection states.
		/// </summary>
		public override bool DisableInput
		{
			get
			{
				return base.DisableInput || GameContextManager.Singleton.BuyIAPMenu.IsShowing || DLCManager.Singleton.HasFocus || GameContextManager.Singleton.MultiDash.HasFocus || _fsm.IsInState((int)MainMenuStates.Achievements) || _fsm.IsInState((int)MainMenuStates.CrystalCollection) || _fsm.IsInState((int)MainMenuStates.FadeToSection) || ContextManager.Singleton.Popup.Visible;
			}
		}

		/// <summary>
		/// Row order of the difficulty list. Accept maps rows 0, 1 and 2 to Easy, Normal and Hard,
		/// and several callers preselect Normal by this value.
		/// </summary>
		private enum DifficultyItems
		{
			Easy = 0,
			Normal,
			Hard
		};


		/// <summary>
		/// Rows of the story list when the full game is unlocked. Accept always reads the story
		/// list through this enum, so rows built from the trial names below map by position: the
		/// first behaves as Continue and the second as NewGame.
		/// </summary>
		private enum StartGameItems
		{
			Continue,
			NewGame
		};

		/// <summary>
		/// Supplies only the row text while the purchase is not unlocked; what each row does comes
		/// from the StartGameItems member at the same position.
		/// </summary>
		private enum TrialGameItems
		{
			ContinueTrial,
			TryGame
		}

		/// <summary>
		/// Rows of the reset page; each one opens its own confirmation popup before anything is
		/// erased.
		/// </summary>
		private enum ResetGameItems
		{
			ResetStory,
			ResetStoryAndCharacters
		};

		/// <summary>
		/// Arcade rows. CustomGame is left out when custom game mode is disabled, which shifts the
		/// later rows up. Each row therefore carries its enum value in Tag, and Accept switches on
		/// Tag rather than on the row index.
		/// </summary>
		private enum ArcadeItems
		{
			StartGame,
			CustomGame,
			Leaderboards
		};

		/// <summary>
		/// Survival rows, also matched through Tag. Only StartGame is locked without the purchase.
		/// </summary>
		private enum SurvivalItems
		{
			StartGame,
			CrystalCollection,
			Leaderboards
		};

		private MenuTitleHeader _mainTitle = null;
		private AnimatedObjectControl _portrait = null;
		private SelectionMenuControl _mainMenuSelection = null;
		private AnimatedObjectControl _mainMenuBackground = null;
		private FloatTextControl _versionNumber = null;

		/// <summary>
		/// Web view for the other-games page. DisplayMoreGames creates it and adds it over the
		/// whole root view.
		/// </summary>
		private UIWebView _moreGamesWebView = null;

		private SelectionMenuControl _startGameSelection = null;
		private SelectionMenuControl _resetGameSelection = null;
		private SelectionMenuControl _arcadeGameSelection = null;
		private SelectionMenuControl _survivalGameSelection = null;
		private SelectionMenuControl _difficultySelection = null;
		private SelectionMenuControl _optionsSelection = null;

		/// <summary>
		/// Header alignment saved when Options switches the title to left alignment. It is restored
		/// when Options closes to anything other than its own sub-pages.
		/// </summary>
		private CalteRia.Graphics.Renderer.Alignment _prevAlignment;

		private TouchButtonControl _optionArrowUpTouchButton = null;
		private TouchButtonControl _optionArrowDownTouchButton = null;
		private TouchButtonControl _menusBackTouchButton = null;
		private TouchButtonControl _servicesSignInTouchButton = null;
		private TouchButtonControl _resetCustomTouchToDefault = null;
		private TouchButtonControl _customGameAcceptTouch = null;
		private TouchButtonControl _customGameLock = null;
		private TouchButtonControl _moreGamesTouchButton = null;
		private TouchButtonControl _moreGamesNotification = null;
		private GroupControl _moreGamesGroup = null;
		private MenuTextControl _moreGamesText = null;

		private GroupControl _unlockFullGameGroup = null;
		private MenuTextControl _unlockFullGameText = null;
		private TouchButtonControl _unlockFullGameTouchButton = null;

		private Texture2D _arrowLeftTexture = null;
		private Texture2D _arrowRightTexture = null;
		private Texture2D _arrowLeftTextureTouch = null;
		private Texture2D _arrowRightTextureTouch = null;

		private Texture2D _lockTexture = null;

		private VirtualButtonRenderer _virtualButtonRenderer = null;

		/// <summary>
		/// Layout sliders for the on-screen pad and action buttons. Each item's Value is an option
		/// index, not the stored setting: axis items move 5 units per index, while scale and
		/// spacing move 1. RefreshCustomTouchValues and the *Changed handlers convert between the
		/// two.
		/// </summary>
		private OptionSelectionItem _padXAxis = null;
		private OptionSelectionItem _padYAxis = null;
		private OptionSelectionItem _padScale = null;
		private OptionSelectionItem _buttonsXAxis = null;
		private OptionSelectionItem _buttonsYAxis = null;
		private OptionSelectionItem _buttonsScale = null;
		private OptionSelectionItem _buttonsSpacing = null;

		private SelectionMenuControl _customGameConfigSelection = null;
		private CustomGameConfigMenu _customGameConfigMenu = new CustomGameConfigMenu();
		private DialogControl _customGameConfigDescription = null;

		private bool _skipDifficulty = false;

		private CrystalCollectionMenu _crystalCollection;
		private bool _crystalCollectionVisible = false;

		/// <summary>
		/// Loads the layout from the MainMenu menu file and starts with no button prompts;
		/// ToggleMenuActions and the states set the prompts later.
		/// </summary>
		public MainMenu()
			: base(
				MenuButtons.None,
				"Menu\\Project\\MainMenu"
			)
		{ }

		/// <summary>
		/// Runs before the first Reset. It clears local character choices, creates the two
		/// overlays, looks up every control placed in the menu file by name and fills each
		/// selection list. All sub-page lists are left hidden until their state shows them.
		/// </summary>
		public override void Init()
		{
			base.Init();

			ConfirmSound.ID = "Menus\\MainMenu_Confirm";
			CancelSound.ID = "Menus\\MainMenu_Back";

			// Only local players are cleared, back to no character and palette 1, so character
			// select starts fresh.
			foreach (PlayerInfo lPlayerInfo in PlayerManager.Singleton.Players)
			{
				if (lPlayerInfo.IsLocalPlayer)
				{
					((GamePlayerInfo)lPlayerInfo).SelectedCharacter = GamePlayerInfo.INVALID_CHARACTER;
					((GamePlayerInfo)lPlayerInfo).SelectedPalette = (byte)1;
				}
			}
			// Stays off while this menu is loaded; Uninit turns game creation back on.
			GameContextManager.Singleton.MultiDash.DisableGameCreation = true;

			_turtleLair = new TurtleLair();
			_turtleLair.Init();
			// The lair is opened from the Achievements row with its dojo locked.
			_turtleLair.LockDojo();

			_crystalCollection = new CrystalCollectionMenu();
			_crystalCollection.Init();

			_mainTitle = (MenuTitleHeader)_menu.GetMenuObjectByName("MenuTitle");
			_mainTitle.Visible = false;
			_portrait = (AnimatedObjectControl)_menu.GetMenuObjectByName("Portrait");
			_titleScreen = (AnimatedObjectControl)_menu.GetMenuObjectByName("TitleScreen");
			_titleScreen.Visible = false;
			_pressStartBanner = (AnimatedObjectControl)_menu.GetMenuObjectByName("StartBanner");
			_pressStartLabel = (MenuTextControl)_menu.GetMenuObjectByName("PressAnyButton");
			// Asks iOSServices to authenticate when the player is not signed in; this runs on
			// every Init.
			if (!iOSServices.IsSignedIn)
			{
				iOSServices.AuthPlayer();
			}
			// On a first start no controller exists yet, so the touch wording is the default. The
			// gamepad wording is used only when a non-touch controller is already set.
			if (Controller != null && Controller.GetControllerType() != ParisInputType.Touch)
			{
				_pressStartLabel.Text = new LocID("mnuPressAnyButton");
			}
			else
			{
				_pressStartLabel.Text = new LocID("mnuPressAnyButtonTouch");
			}

			_mainMenuSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("MainMenuSelection");
			_mainMenuSelection.RenderAsActiveWhenNotInFocus = true;

			_mainMenuBackground = (AnimatedObjectControl)_menu.GetMenuObjectByName("MainMenuBackground");
			_versionNumber = (FloatTextControl)_menu.GetMenuObjectByName("VersionNumber");

			_lockTexture = GameContextManager.Singleton.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>("HUD\\Mobile\\Lock");

			_versionNumber.Visible = false;

			int i = 0;
			// Builds one row per MainMenuItems name; for example, StoryMode reads the key
			// mnuStoryMode. Every row sends its selection to MenuAcceptCallback, which checks the
			// purchase lock before running Accept.
			foreach (string menuItem in Enum.GetNames(typeof(MainMenuItems)))
			{
				TextSelectionItem item = new TextSelectionItem(new LocID("mnu" + menuItem), MENU_SELECTED_FONT, GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled, false) { LockTexture = _lockTexture };
				item.UnselectedFont = MENU_UNSELECTED_FONT;
				item.DisabledFont = MENU_DISABLED_FONT;
				item.OutlineSelectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineUnselectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineDisabledColor = Microsoft.Xna.Framework.Color.Black;
				item.SelectCallback = new SelectionItem.SelectionCallback(MenuAcceptCallback);
				_mainMenuSelection.Add(item, -1);
				i++;
			}

			_startGameSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("StartGameSelection");

			int j = 0;
			// The purchase state at Init time decides which names the rows get. Because the rows
			// are built only here, a purchase made later changes them only after Init runs again.
			foreach (string menuItem in BuyIAP.HasUnlockedIAP() ? Enum.GetNames(typeof(StartGameItems)) : Enum.GetNames(typeof(TrialGameItems)))
			{
				TextSelectionItem item = new TextSelectionItem(new LocID("mnu" + menuItem), MENU_SELECTED_FONT, GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled, false) { LockTexture = _lockTexture };
				item.UnselectedFont = MENU_UNSELECTED_FONT;
				item.DisabledFont = MENU_DISABLED_FONT;
				item.OutlineSelectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineUnselectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineDisabledColor = Microsoft.Xna.Framework.Color.Black;
				item.SelectCallback = new SelectionItem.SelectionCallback(MenuAcceptCallback);
				_startGameSelection.Add(item, -1);
				j++;
			}

			_resetGameSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("ResetGameSelection");

			int k = 0;
			foreach (string menuItem in Enum.GetNames(typeof(ResetGameItems)))
			{
				TextSelectionItem item = new TextSelectionItem(new LocID("mnu" + menuItem), RESET_SELECTED_FONT, GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled, false) { LockTexture = _lockTexture };
				item.UnselectedFont = RESET_UNSELECTED_FONT;
				item.DisabledFont = RESET_DISABLED_FONT;
				item.OutlineSelectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineUnselectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineDisabledColor = Microsoft.Xna.Framework.Color.Black;
				item.SelectCallback = new SelectionItem.SelectionCallback(MenuAcceptCallback);
				_resetGameSelection.Add(item, -1);
				k++;
			}

			_arcadeGameSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("ArcadeMenuSelection");
			_arcadeGameSelection.Visible = true;
			foreach (object v in Enum.GetValues(typeof(ArcadeItems)))
			{
				if ((ArcadeItems)v == ArcadeItems.CustomGame && !GameSettings.Singleton.CustomGameModeEnabled) continue;
				// Arcade keys are "mnuArcade" plus the member name. Only the StartGame row is
				// locked without the purchase; the lock test compares names as strings, which
				// picks out the same member.
				TextSelectionItem item = new TextSelectionItem(new LocID("mnuArcade" + v.ToString()), MENU_SELECTED_FONT, GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled, false) { LockTexture = _lockTexture, Locked = !BuyIAP.HasUnlockedIAP() && v.ToString() == ArcadeItems.StartGame.ToString() } ;
				item.Tag = v;
				item.UnselectedFont = MENU_UNSELECTED_FONT;
				item.DisabledFont = MENU_DISABLED_FONT;
				item.OutlineSelectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineUnselectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineDisabledColor = Microsoft.Xna.Framework.Color.Black;
				item.SelectCallback = new SelectionItem.SelectionCallback(MenuAcceptCallback);
				_arcadeGameSelection.Add(item, -1);
			}

			_survivalGameSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("SurvivalMenuSelection");
			_survivalGameSelection.Visible = true;
			foreach (object v in Enum.GetValues(typeof(SurvivalItems)))
			{
				// Survival keys are "mnu" plus the member name, and only StartGame is locked
				// without the purchase.
				TextSelectionItem item = new TextSelectionItem(new LocID("mnu" + v.ToString()), MENU_SELECTED_FONT, GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled, false) { LockTexture = _lockTexture, Locked = !BuyIAP.HasUnlockedIAP() && v.ToString() == SurvivalItems.StartGame.ToString() };
				item.Tag = v;
				item.UnselectedFont = MENU_UNSELECTED_FONT;
				item.DisabledFont = MENU_DISABLED_FONT;
				item.OutlineSelectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineUnselectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineDisabledColor = Microsoft.Xna.Framework.Color.Black;
				item.SelectCallback = new SelectionItem.SelectionCallback(MenuAcceptCallback);
				_survivalGameSelection.Add(item, -1);
			}

			_difficultySelection = (SelectionMenuControl)_menu.GetMenuObjectByName("DifficultySelection");

			_optionsSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("OptionsSelection");

			// Options fills the options list itself. Its three callbacks route the button-config,
			// reset-to-defaults and back rows into this menu's states.
			_options.Init();
			_options.SetupOptions(Options.MenuSchemes.MainMenu, _optionsSelection);
			_options.ButtonConfigSelected = ButtonConfigSelected;
			_options.ResetToDefaultsSelected = ResetToDefaultsSelected;
			_options.BackToMainSelected = BackFromOptionsSelected;
			_options.UpdateUIValues();

			// The three controls-page lists start hidden. StateButtonConfig shows either the
			// gamepad list or the two touch lists, depending on the controller.
			_buttonConfigSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("ControlsSelection");
			_buttonConfigSelection.Visible = false;

			_dpadConfigSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("DPadSelection");
			_dpadConfigSelection.Visible = false;
			// Both touch lists are on screen together while focus sits on only one of them, so
			// each is set to draw as active even when unfocused.
			_dpadConfigSelection.RenderAsActiveWhenNotInFocus = true;

			_actionsConfigSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("ActionButtonsSelection");
			_actionsConfigSelection.Visible = false;
			_actionsConfigSelection.RenderAsActiveWhenNotInFocus = true;

			_arrowLeftTexture = GameContextManager.Singleton.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>("HUD\\ArrowLeft");
			_arrowRightTexture = GameContextManager.Singleton.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>("HUD\\ArrowRight");
			_arrowLeftTextureTouch = GameContextManager.Singleton.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>("HUD\\Mobile\\OptionLeftS");
			_arrowRightTextureTouch = GameContextManager.Singleton.LoadContent<Microsoft.Xna.Framework.Graphics.Texture2D>("HUD\\Mobile\\OptionRightS");

			// touch controler settings
			_resetCustomTouchToDefault = (TouchButtonControl)_menu.GetMenuObjectByName("ResetTouchControls");
			// Returns the on-screen layout to zero offsets at once, with no confirmation popup.
			_resetCustomTouchToDefault.PressCallback += control => ResetTouchControlsSelected();

			_padXAxis = AddControlCustomizationItem(new LocID("mnuXAxis"));
			_padYAxis = AddControlCustomizationItem(new LocID("mnuYAxis"));
			_padScale = AddControlCustomizationItem(new LocID("mnuScale"));
			_buttonsXAxis = AddControlCustomizationItem(new LocID("mnuXAxis"));
			_buttonsYAxis = AddControlCustomizationItem(new LocID("mnuYAxis"));
			_buttonsScale = AddControlCustomizationItem(new LocID("mnuScale"));
			_buttonsSpacing = AddControlCustomizationItem(new LocID("mnuSpacing"));

			// Axis options run from AxisMinValue to AxisMaxValue in steps of 5, so option index 0
			// means the minimum. For instance, a range of -50..50 would give 21 options. The
			// maximum is included only when the range is a multiple of 5.
			for (int val = InputData.AxisMinValue; val <= InputData.AxisMaxValue; val += 5)
			{
				_padXAxis.AddOption(val.ToString());
				_padYAxis.AddOption(val.ToString());
				_buttonsXAxis.AddOption(val.ToString());
				_buttonsYAxis.AddOption(val.ToString());
			}

			// Scale and spacing options step by 1, so an option's index equals its value minus the
			// minimum.
			for (int val = InputData.ScaleMinValue; val <= InputData.ScaleMaxValue; val++)
			{
				_padScale.AddOption(val.ToString());
				_buttonsScale.AddOption(val.ToString());
			}

			for (int val = InputData.SpacingMinValue; val <= InputData.SpacingMaxValue; val++)
			{
				_buttonsSpacing.AddOption(val.ToString());
			}
			// Initial values are set before the change handlers below are attached, so this sync
			// cannot set _touchConfigChanged.
			RefreshCustomTouchValues();

			_padXAxis.OptionChangedCallback += PadXAxisChanged;
			_padYAxis.OptionChangedCallback += PadYAxisChanged;
			_padScale.OptionChangedCallback += PadScaleChanged;
			_buttonsXAxis.OptionChangedCallback += ButtonsXAxisChanged;
			_buttonsYAxis.OptionChangedCallback += ButtonsYAxisChanged;
			_buttonsScale.OptionChangedCallback += ButtonsScaleChanged;
			_buttonsSpacing.OptionChangedCallback += ButtonsSpacingChanged;

			_customGameConfigSelection = (SelectionMenuControl)_menu.GetMenuObjectByName("CustomGameOptionSelection");
			// CustomGameConfigMenu builds the dipswitch rows into this list. MenuActionY and
			// MenuActionStart later index those rows by CustomGameSetting value.
			_customGameConfigMenu.Init(_customGameConfigSelection);
			_customGameConfigMenu.SetupSettings();

			_customGameAcceptTouch = (TouchButtonControl)_menu.GetMenuObjectByName("CustomGameAcceptTouch");
			// Touch shortcut for MenuActionStart, shown only to touch controllers on the custom
			// game page.
			_customGameAcceptTouch.PressCallback += control => MenuActionStart();
			_customGameLock = (TouchButtonControl)_menu.GetMenuObjectByName("CustomGameLock");

			// more games button control setup
			_moreGamesTouchButton = (TouchButtonControl)_menu.GetMenuObjectByName("MoreGamesButton");
			_moreGamesNotification = (TouchButtonControl)_menu.GetMenuObjectByName("MoreGamesNotification");
			_moreGamesTouchButton.PressCallback += control => DisplayMoreGames();

			_moreGamesText = (MenuTextControl)_menu.GetMenuObjectByName("MoreGamesText");
			_moreGamesGroup = (GroupControl)_menu.GetMenuObjectByName("MoreGames");
			_customGameConfigDescription = (DialogControl)_menu.GetMenuObjectByName("CustomGameInfoText");

			_optionArrowUpTouchButton = (TouchButtonControl)_menu.GetMenuObjectByName("ArrowUpTouchButtonControl");
			_optionArrowDownTouchButton = (TouchButtonControl)_menu.GetMenuObjectByName("ArrowDownTouchButtonControl");
			// The touch arrows scroll the options list one row and reset its touchable status
			// after each move.
			_optionArrowUpTouchButton.PressCallback += OptionArrowUp;
			_optionArrowDownTouchButton.PressCallback += OptionArrowDown;

			_menusBackTouchButton = (TouchButtonControl)_menu.GetMenuObjectByName("MenusBackButtonTouch");
			// One back button is shared by every page. Each state's Tick either shows it at (435,
			// 225) or hides it.
			_menusBackTouchButton.PressCallback += MenuBackTouch;

			_servicesSignInTouchButton = (TouchButtonControl)_menu.GetMenuObjectByName("ServicesSignInButtonTouch");

			// unlock full game button control setup
			_unlockFullGameGroup = (GroupControl)_menu.GetMenuObjectByName("UnlockFullGame");
			_unlockFullGameText = (MenuTextControl)_menu.GetMenuObjectByName("UnlockFullGameText");
			_unlockFullGameTouchButton = (TouchButtonControl)_menu.GetMenuObjectByName("UnlockFullGameTouch");
			// Opens the purchase menu. Tick makes this button interactable only on the main list.
			_unlockFullGameTouchButton.PressCallback += control => GameContextManager.Singleton.BuyIAPMenu.Show(false);

			_servicesSignInTouchButton.Visible = false;

			int m = 0;

			foreach (string menuItem in Enum.GetNames(typeof(DifficultyItems)))
			{
				TextSelectionItem item = new TextSelectionItem(new LocID("mnu" + menuItem), MENU_SELECTED_FONT, GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled, false) { LockTexture = _lockTexture };
				item.UnselectedFont = MENU_UNSELECTED_FONT;
				item.DisabledFont = MENU_DISABLED_FONT;
				item.OutlineSelectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineUnselectedColor = Microsoft.Xna.Framework.Color.Black;
				item.OutlineDisabledColor = Microsoft.Xna.Framework.Color.Black;
				item.SelectCallback = new SelectionItem.SelectionCallback(MenuAcceptCallback);

				_difficultySelection.Add(item, -1);
				m++;
			}

			// Every sub-page container starts hidden; the state Constructors show them.
			_startGameSelection.Parent.Visible = false;
			_resetGameSelection.Parent.Visible = false;
			_arcadeGameSelection.Parent.Visible = false;
			_survivalGameSelection.Parent.Visible = false;
			_difficultySelection.Parent.Visible = false;
			_optionsSelection.Parent.Visible = false;
			_customGameConfigSelection.Parent.Visible = false;

			// Index 6 is MainMenuItems.Exit, so the exit row is never shown.
			_mainMenuSelection.Items[6].Hidden = true;

			// Shared prompt-bar styling: the icon set, the Accept and Back icons, the outline font
			// and colour, and upper-case labels.
			ButtonDisplay.Icons.AnimationSetPath = "2d\\Animations\\Menu\\Common\\Icons\\Icons";
			ButtonDisplay.Icons.Init();
			ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");
			ButtonDisplay.SetIcon(MenuButtons.Back, "BackWhite");
			ButtonDisplay.Font.ID = "NutshellNewsOutline";
			ButtonDisplay.TextOutlineColor = new Microsoft.Xna.Framework.Color(0, 0x50, 0xD0);
			ButtonDisplay.TextCase = CalteRia.Menu.TextCase.Uppercase;

			GameContextManager.Singleton.MultiDash.Reset();

			Reached = true;
		}

		/// <summary>
		/// Undoes Init's effects on shared objects: it clears the controller's prioritized accept
		/// action, uninitialises both overlays, and hides the MultiDash panel while letting it
		/// create games again.
		/// </summary>
		public override void Uninit()
		{
			base.Uninit();
			if (Controller != null)
				Controller.MenuAccept.Action.PrioritizedAction = null;

			_turtleLair.Uninit();
			_crystalCollection.Uninit();
			GameContextManager.Singleton.MultiDash.Visible = false;
			GameContextManager.Singleton.MultiDash.DisableGameCreation = false;
		}

		/// <summary>
		/// Registers one handler per MainMenuStates member, in enum order, after base.AddStates.
		/// Keep the enum and this list in step when adding a state.
		/// </summary>
		protected override void AddStates()
		{
			base.AddStates();
			_fsm.AddState(new FSM.State(StateFadeToSection));
			_fsm.AddState(new FSM.State(StateTitleScreen));
			_fsm.AddState(new FSM.State(StateMainMenu));
			_fsm.AddState(new FSM.State(StateStartGame));
			_fsm.AddState(new FSM.State(StateResetGame));
			_fsm.AddState(new FSM.State(StateArcadeGame));
			_fsm.AddState(new FSM.State(StateSurvivalGame));
			_fsm.AddState(new FSM.State(StateDifficulty));
			_fsm.AddState(new FSM.State(StateOptions));
			_fsm.AddState(new FSM.State(StateButtonConfig));
			_fsm.AddState(new FSM.State(StateAchievements));
			_fsm.AddState(new FSM.State(StateWaitForPopup));
			_fsm.AddState(new FSM.State(StateCustomGameConfig));
			_fsm.AddState(new FSM.State(StateCrystalCollection));
		}

		/// <summary>
		/// Touch back button. Achievements and WaitForPopup ignore it, and the sub-pages go through
		/// Cancel. Options goes through BackFromOptionsSelected, which adds the same-frame
		/// transition guard before calling Cancel. States without a case, such as TitleScreen and
		/// MainMenu, do nothing.
		/// </summary>
		public void MenuBackTouch(TouchButtonControl control)
		{
			if (!DisableInput)
				switch (_fsm.CurrentState)
				{
					case (byte)MainMenuStates.Achievements:
					case (byte)MainMenuStates.WaitForPopup:
						break;
					case (byte)MainMenuStates.StartGame:
					case (byte)MainMenuStates.ResetGame:
					case (byte)MainMenuStates.ArcadeGame:
					case (byte)MainMenuStates.SurvivalGame:
					case (byte)MainMenuStates.Difficulty:
					case (byte)MainMenuStates.ButtonConfig:
					case (byte)MainMenuStates.CustomGameConfig:
						Cancel();
						break;
					case (byte)MainMenuStates.Options:
						BackFromOptionsSelected(null);
						break;
				}
		}

		/// <summary>
		/// Moves the options cursor one row, then resets the list's touchable status; nothing
		/// happens before Init has found the list.
		/// </summary>
		public void OptionArrowUp(TouchButtonControl control)
		{
			if (_optionsSelection != null)
			{
				_optionsSelection.MoveUp();
				_optionsSelection.ResetTouchableStatus();
			}
		}

		public void OptionArrowDown(TouchButtonControl control)
		{
			if (_optionsSelection != null)
			{
				_optionsSelection.MoveDown();
				_optionsSelection.ResetTouchableStatus();
			}

		}

		/// <summary>
		/// Runs each time the menu is entered. It re-enables achievements and stats, which a custom
		/// game start turns off, and refreshes the version label. It also clears the per-visit
		/// flags, stage data and custom-mode flag, and then picks the first state.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			AchievementManagerBase.Singleton.CanUnlockAchievements = true;
			StatsManagerBase.Singleton.CanUpdateStats = true;
			_versionNumber.StringValue = VERSION_TEXT;
			_buttonConfigChanged = false;
			_turtleLairVisible = false;
			_turtleLair.Reset();
			_crystalCollectionVisible = false;
			GameInfo.Singleton.CurrentStageData = null;
			GameInfo.Singleton.IsCustomGameMode = false;
			// Restores the player cap to the engine maximum.
			GameInfo.Singleton.CurrentMaxPlayerAllowed = EngineSettings.Singleton.MaxPlayers;

			// A saved state means the player is returning from another context, such as a
			// leaderboard or a language reload. In that case the title is skipped: prompts and
			// menu music are restored and that state is entered directly. The saved value is then
			// cleared so the next Reset starts at the title again.
			if (GameInfo.Singleton.MainMenuSaveState != FSM.NO_STATE)
			{
				ToggleMenuActions(true);
				_titleScreen.Visible = false;
				_fsm.ChangeState(GameInfo.Singleton.MainMenuSaveState);
				GameInfo.Singleton.MainMenuSaveState = FSM.NO_STATE;
				AudioManager.Singleton.PlayMusic("MISC_Menu_Loop", "MISC_Menu_Intro", true, true, 1f);
			}
			else
			{
				_fsm.SetState((int)MainMenuStates.TitleScreen);
			}
		}

		/// <summary>
		/// Shows or hides the Accept/Back prompts and the MultiDash panel together. Tick later
		/// overrides the panel's visibility every frame according to the state.
		/// </summary>
		private void ToggleMenuActions(bool visible)
		{
			if (visible)
			{
				ButtonDisplay.ActiveButtons = MenuButtons.Accept | MenuButtons.Back;
			}
			else
			{
				ButtonDisplay.ActiveButtons = MenuButtons.None;
			}
			GameContextManager.Singleton.MultiDash.Visible = visible;

		}

        private static bool _didTryLogin = false;

        /// <summary>
        /// Ignored when the FSM has already changed state this frame, so one press cannot start two
        /// transitions.
        /// </summary>
        private void ButtonConfigSelected(SelectionItem selection)
		{
			if (_fsm.HasChanged) return;
			_fsm.ChangeState((byte)MainMenuStates.ButtonConfig);
		}

		/// <summary>
		/// Per-frame work shared by all states. It recolours any list whose cursor moved and sets
		/// MultiDash visibility by state. It also advances the portrait slides and updates the
		/// more-games and purchase buttons.
		/// </summary>
		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);

			// The cursor colour follows the selected row index, as given by GameColors.
			if (_mainMenuSelection.HasChanged)
				_mainMenuSelection.CursorColor = GameColors.GetMenuSelectionColor(_mainMenuSelection.Selection);

			if (_difficultySelection.HasChanged)
				_difficultySelection.CursorColor = GameColors.GetMenuSelectionColor(_difficultySelection.Selection);

			if (_startGameSelection.HasChanged)
				_startGameSelection.CursorColor = GameColors.GetMenuSelectionColor(_startGameSelection.Selection);

			if (_resetGameSelection.HasChanged)
				_resetGameSelection.CursorColor = GameColors.GetMenuSelectionColor(_resetGameSelection.Selection);

			if (_arcadeGameSelection.HasChanged)
				_arcadeGameSelection.CursorColor = GameColors.GetMenuSelectionColor(_arcadeGameSelection.Selection);

			if (_survivalGameSelection.HasChanged)
				_survivalGameSelection.CursorColor = GameColors.GetMenuSelectionColor(_survivalGameSelection.Selection);

			if (_optionsSelection.HasChanged)
				_optionsSelection.CursorColor = GameColors.GetMenuSelectionColor(_optionsSelection.Selection);

			if (_customGameConfigSelection.HasChanged)
				_customGameConfigSelection.CursorColor = GameColors.GetMenuSelectionColor(_customGameConfigSelection.Selection);

			// The panel is hidden on the title, during fades, on the controls page and on the
			// custom game page, and shown in every other state.
			GameContextManager.Singleton.MultiDash.Visible = _fsm.CurrentState != (byte)MainMenuStates.ButtonConfig && _fsm.CurrentState != (byte)MainMenuStates.TitleScreen && _fsm.CurrentState != (byte)MainMenuStates.FadeToSection && _fsm.CurrentState != (byte)MainMenuStates.CustomGameConfig;

			// Walks backwards so that RemoveAt does not skip the entry after a removed one.
			for (int i = _portraitAnim.Count - 1; i >= 0; i--)
			{
				if (_portraitAnim[i].Tick(deltaTime))
				{
					_portraitAnim.RemoveAt(i);
				}
			}

			// font color logic for "More Games" text
			_moreGamesGroup.Visible = !_menusBackTouchButton.Visible && !GameContextManager.Singleton.Popup.Visible;

			// The group set just above hides whenever the back button or a popup is visible, which
			// means on every sub-page. The text and its pressed-grey colour follow the button. The
			// button is interactable only on the main list while MultiDash has no focus, and the
			// badge is hidden whenever the button is not interactable.
			_moreGamesText.Visible = _moreGamesTouchButton.Interactable;
			_moreGamesText.TextColor = _moreGamesTouchButton.IsBeingPressed ? Microsoft.Xna.Framework.Color.Gray : Microsoft.Xna.Framework.Color.White;

			// more games button and text only display on main menu
			_moreGamesTouchButton.Interactable = _fsm.IsInState((byte)MainMenuStates.MainMenu) && !GameContextManager.Singleton.MultiDash.HasFocus;
			if (!_moreGamesTouchButton.Interactable)
			{
				// always hide when touch button is hidden
				_moreGamesNotification.Visible = false;
			}

			// visibility logic for "Unlock Full Game" text
			_unlockFullGameGroup.Visible = !BuyIAP.HasUnlockedIAP() && !_menusBackTouchButton.Visible && !GameContextManager.Singleton.Popup.Visible;
			// The purchase group set above appears only while the full game is not unlocked. Its
			// button and text, like the more-games ones, are live only on the main list.
			_unlockFullGameTouchButton.Interactable = _fsm.IsInState((byte)MainMenuStates.MainMenu) && !GameContextManager.Singleton.MultiDash.HasFocus;
			_unlockFullGameText.Visible = _unlockFullGameTouchButton.Interactable;

			// Non-touch controllers never see the touch back or sign-in buttons, whatever the
			// current state set.
			if (Controller != null && Controller.GetControllerType() != ParisInputType.Touch)
			{
				_menusBackTouchButton.Visible = false;
				_servicesSignInTouchButton.Visible = false;
			}

		}

		/// <summary>
		/// Handles every row selection. A locked row opens the purchase menu while the purchase is
		/// missing; any other row runs Accept for the current state.
		/// </summary>
		public void MenuAcceptCallback(SelectionItem selectionItem)
		{
			if (selectionItem != null && selectionItem.Locked && !BuyIAP.HasUnlockedIAP())
			{
				GameContextManager.Singleton.BuyIAPMenu.Show(false);
			}
			else
			{
				Accept(true);
			}
		}

		/// <summary>
		/// X on the controls page asks to reset every binding, but not during a countdown, where X
		/// may be the very button being bound.
		/// </summary>
		public override void MenuActionX()
		{
			base.MenuActionX();
			// don't activate if we're transitioning between states via a menu option
			if (_fsm.HasChanged) return;
			MainMenuStates fsmState = (MainMenuStates)_fsm.CurrentState;
			if (fsmState == MainMenuStates.ButtonConfig)
			{
				// if we are not in countdown mode reset all controls
				if (!_buttonConfigCountdownActive)
				{
					ResetAllControlsSelected();
				}
			}
		}

		/// <summary>
		/// Used for internal testing - randomize the values of all the dipswitches
		/// </summary>
		public override void MenuActionY()
		{
			base.MenuActionY();
			if (_fsm.HasChanged) return;
			MainMenuStates fsmState = (MainMenuStates)_fsm.CurrentState;
			switch (fsmState)
			{
				case MainMenuStates.MainMenu:
					break;
				case MainMenuStates.CustomGameConfig:
					// Loops over each CustomGameSetting and casts the row at the same index, so
					// the custom-game list's rows must be in CustomGameSetting order.
					for (CustomGameSetting setting = CustomGameSetting.Freeplay; setting < CustomGameSetting.Count; ++setting)
					{
						var selectionItem = (CustomGameDipswitchSelectionItem)_customGameConfigSelection.Items[(int)setting];
						bool oldValue = selectionItem.Value;
						// randomize the selection
						bool newValue = ParisMath.GetRandom() < 0.5f;
						// if we are setting the value to TRUE, check incompatibilities
						if (newValue)
						{
							// Checks against the current value of every row. Earlier rows already
							// hold this pass's random values, while later rows still hold their
							// previous ones, so the outcome depends on setting order. Example: if
							// row 2 was on and row 5 is incompatible with it, row 5 can roll true
							// but stays off unless row 2 was itself rolled off earlier in this
							// pass.
							for (CustomGameSetting setting2 = CustomGameSetting.Freeplay; setting2 < CustomGameSetting.Count; ++setting2)
							{
								var selectionItem2 = (CustomGameDipswitchSelectionItem)_customGameConfigSelection.Items[(int)setting2];
								if (selectionItem2.Value && IsIncompatibleSetting(setting, setting2))
								{
									newValue = false;
									break;
								}
							}
						}
						selectionItem.Value = newValue;
						// Animates the switch only when its value actually flipped.
						selectionItem.ApplySwitchAnimation(oldValue != newValue);
					}
					// Marks the config dirty so that MenuActionStart writes it to the local
					// profile.
					_customGameConfigMenu.HasChanged = true;
					AudioManager.Singleton.PlaySound(ConfirmSound, -1);
					break;
				default:
					break;
			}

		}

		/// <summary>
		/// Acts on the focused list for the current state, then ends with base.Accept. There are
		/// two exceptions: HowToPlay with no controller returns false, and a running binding
		/// countdown returns base.Accept straight away.
		/// </summary>
		public override bool Accept(bool mouseClick)
		{
			MainMenuStates fsmState = (MainMenuStates)_fsm.CurrentState;
			switch (fsmState)
			{
				case MainMenuStates.MainMenu:
					{
						int selection = _mainMenuSelection.Selection;
						switch (selection)
						{
							case (int)MainMenuItems.StoryMode:
								GameInfo.Singleton.GameMode = GameMode.Story;
								GameInfo.Singleton.IsCustomGameMode = false;
								_fsm.ChangeState((byte)MainMenuStates.StartGame);
								break;
							case (int)MainMenuItems.ArcadeMode:
								// The first Arcade pick of the run shows an explanation popup
								// instead, and arcade mode starts only when ConfirmArcadeTutorial
								// receives Accept. Later picks go straight in.
								if (!_showedArcadePopupThisSession)
								{
									ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
									ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Microsoft.Xna.Framework.Point(0, 2), new Microsoft.Xna.Framework.Point(0, -1));
									ContextManager.Singleton.Popup.Show(CalteRia.System.Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuArcadeTutorialTitle"), LocManager.Singleton.GetString("mnuArcadeTutorial"), CalteRia.System.Popup.PopupType.OkBack, _menu.Controller, new CalteRia.System.Popup.PopupChoiceCallback(ConfirmArcadeTutorial), true, false, true);
									_showedArcadePopupThisSession = true;
								}
								else
								{
									GameInfo.Singleton.GameMode = GameMode.Arcade;
									GameInfo.Singleton.IsCustomGameMode = false;
									_fsm.ChangeState((byte)MainMenuStates.ArcadeGame);
								}
								break;
							case (int)MainMenuItems.SurvivalMode:
								// Survival needs the DimensionShellshock DLC; without it, this row
								// does nothing here.
								if (DLCManager.Singleton.IsUnlocked((int)DLCIds.DimensionShellshock))
								{
									if (!_showedSurvivalPopupThisSession)
									{
										ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
										ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Microsoft.Xna.Framework.Point(0, 2), new Microsoft.Xna.Framework.Point(0, -1));
										ContextManager.Singleton.Popup.Show(CalteRia.System.Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuSurvivalTitle"), LocManager.Singleton.GetString("mnuSurvivalTutorial"), CalteRia.System.Popup.PopupType.OkBack, _menu.Controller, new CalteRia.System.Popup.PopupChoiceCallback(ConfirmSurvivalTutorial), true, false, true);
										_showedSurvivalPopupThisSession = true;
									}
									else
									{
										GameInfo.Singleton.GameMode = GameMode.Survival;
										GameInfo.Singleton.IsCustomGameMode = false;
										_fsm.ChangeState((byte)MainMenuStates.SurvivalGame);
									}
								}
								break;
							case (int)MainMenuItems.HowToPlay:
								// Tells the how-to-play context to come back to this menu and sets
								// story mode. Nothing happens without a controller.
								global::Paris.Game.HUD.HowToPlay.ReturnToMainMenu = true;
								GameInfo.Singleton.GameMode = GameMode.Story;
								GameInfo.Singleton.IsCustomGameMode = false;
								if (Controller == null) return false;
								ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextHowToPlay, 1f, Color.Black, false, true);
								break;
							case (int)MainMenuItems.Achievements:
								// The lair is shown now and renders through the fade;
								// FadeToSection enters Achievements once the screen has faded back
								// in.
								_turtleLair.Show();
								_nextState = MainMenuStates.Achievements;
								_fsm.ChangeState((byte)MainMenuStates.FadeToSection);
								break;
							case (int)MainMenuItems.Options:
								_fsm.ChangeState((byte)MainMenuStates.Options);
								break;
							case (int)MainMenuItems.Exit:
								ContextManager.Singleton.Exit(1f, Color.Black);
								break;
						}
						break;
					}
				case MainMenuStates.StartGame:
					{
						var selection = (StartGameItems)_startGameSelection.Selection;
						switch (selection)
						{
							// Continue takes the difficulty stored in the save and goes to the
							// how-to-play context, skipping the difficulty page.
							case StartGameItems.Continue:
								{
									SaveGame save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
									_skipDifficulty = true;
									GameInfo.Singleton.DifficultySetting = save.StoryDifficulty;
									ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextHowToPlay, 1f, Color.Black, false, true);
								}
								break;
							// A save with no level records has no story to lose, so it goes
							// straight to the difficulty page. Otherwise the reset page first asks
							// which progress to erase.
							case StartGameItems.NewGame:
								{
									SaveGame save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
									if (save == null || save.LevelsInfo.Count == 0)
									{
										_skipDifficulty = false;
										_fsm.ChangeState((byte)MainMenuStates.Difficulty);
									}
									else
									{
										_fsm.ChangeState((byte)MainMenuStates.ResetGame);
									}
								}
								break;
							default:
								break;
						}
						break;
					}
				case MainMenuStates.ResetGame:
					{
						var selection = ((ResetGameItems)_resetGameSelection.Selection);
						switch (selection)
						{
							case ResetGameItems.ResetStory:
								ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
								ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Microsoft.Xna.Framework.Point(0, 2), new Microsoft.Xna.Framework.Point(0, -1));
								ContextManager.Singleton.Popup.Show(CalteRia.System.Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuResetStoryPrompt"), CalteRia.System.Popup.PopupType.OkBack, Controller, new CalteRia.System.Popup.PopupChoiceCallback(ConfirmedResetGamePopup), true, true, true);
								break;
							case ResetGameItems.ResetStoryAndCharacters:
								ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
								ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Microsoft.Xna.Framework.Point(0, 2), new Microsoft.Xna.Framework.Point(0, -1));
								ContextManager.Singleton.Popup.Show(CalteRia.System.Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuResetPowerLevelsPrompt"), CalteRia.System.Popup.PopupType.OkBack, Controller, new CalteRia.System.Popup.PopupChoiceCallback(ConfirmedResetHeroProgressionPopup), true, true, true);
								break;
							default:
								break;
						}
						break;
					}
				case MainMenuStates.ArcadeGame:
					{
						// Rows are identified by the enum stored in Tag, because the CustomGame
						// row may be missing.
						if (_arcadeGameSelection.SelectedItem != null)
						{
							var data = _arcadeGameSelection.SelectedItem.Tag;
							if (data is ArcadeItems)
								switch ((ArcadeItems)data)
								{
									case ArcadeItems.StartGame:
										{
											GameInfo.Singleton.IsCustomGameMode = false;
											// Preselects Normal. StateDifficulty's Constructor
											// does not reset the cursor, so the page opens on this
											// row.
											_fsm.ChangeState((byte)MainMenuStates.Difficulty);
											_difficultySelection.Selection = (int)DifficultyItems.Normal;
											break;
										}
									case ArcadeItems.CustomGame:
										// Custom games always use Normal and go to the dipswitch
										// page instead of the difficulty page.
										GameInfo.Singleton.IsCustomGameMode = true;
										GameInfo.Singleton.DifficultySetting = CalteRia.Game.Data.Difficulty.Normal;
										_fsm.ChangeState((byte)MainMenuStates.CustomGameConfig);
										break;
									case ArcadeItems.Leaderboards:
										{
											// Saved so that Reset reopens the arcade page on
											// return from the leaderboard context.
											GameInfo.Singleton.MainMenuSaveState = (byte)MainMenuStates.ArcadeGame;
											ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextArcadeLeaderboard, 1f, Color.Black, false, true);
											break;
										}
								}

						}
						break;
					}
				case MainMenuStates.SurvivalGame:
					if (_survivalGameSelection.SelectedItem != null)
					{
						var data = _survivalGameSelection.SelectedItem.Tag;
						if (data is SurvivalItems)
							switch ((SurvivalItems)data)
							{
								// Survival starts from fresh survival data at Normal with kids
								// mode off, and goes straight to character select.
								case SurvivalItems.StartGame:
									GameInfo.Singleton.IsCustomGameMode = false;
									GameInfo.Singleton.ResetSurvival();
									GameInfo.Singleton.SurvivalInfo.KidsMode = false;
									GameInfo.Singleton.DifficultySetting = CalteRia.Game.Data.Difficulty.Normal;
									ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextCharacterSelect, 1f, Color.Black, false, true);
									break;
								case SurvivalItems.CrystalCollection:
									// Reset before Show so the collection opens in its initial
									// state; the fade then enters CrystalCollection.
									_crystalCollection.Reset();
									_crystalCollection.Show();
									_nextState = MainMenuStates.CrystalCollection;
									_fsm.ChangeState((byte)MainMenuStates.FadeToSection);
									break;
								case SurvivalItems.Leaderboards:
									{
										GameInfo.Singleton.MainMenuSaveState = (byte)MainMenuStates.SurvivalGame;
										ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextSurvivalLeaderboard, 1f, Color.Black, false, true);
										break;
									}
							}
					}
					break;
				case MainMenuStates.ButtonConfig:
					{
						// During a countdown, Accept is simply passed on, because
						// TickButtonConfigCountdown reads the pressed button itself. Otherwise
						// Accept starts binding the selected action and still reaches base.Accept
						// below.
						if (_buttonConfigCountdownActive)
						{
							return base.Accept(mouseClick);
						}
						StartButtonConfigCountdown();
					}
					break;
				case MainMenuStates.Difficulty:
					{
						// Rows 0, 1 and 2 map to Easy, Normal and Hard; any other index keeps the
						// current setting.
						switch (_difficultySelection.Selection)
						{
							case 0: GameInfo.Singleton.DifficultySetting = CalteRia.Game.Data.Difficulty.Easy; break;
							case 1: GameInfo.Singleton.DifficultySetting = CalteRia.Game.Data.Difficulty.Normal; break;
							case 2: GameInfo.Singleton.DifficultySetting = CalteRia.Game.Data.Difficulty.Hard; break;
						}

						SaveGame save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
						// store difficulty
						if (GameInfo.Singleton.GameMode == GameMode.Story && save != null)
						{
							save.StoryDifficulty = GameInfo.Singleton.DifficultySetting;
						}

						if (GameInfo.Singleton.IsCustomGameMode)
						{
							_fsm.ChangeState((byte)MainMenuStates.CustomGameConfig);
						}
						else
						{
							// How-to-play is shown once per save for story and once for arcade.
							// The seen flag is set as soon as the page is chosen, before the
							// context switch. Other modes, and a missing save, go straight to
							// character select.
							bool showHowToPlay = false;
							if (GameInfo.Singleton.GameMode == GameMode.Story && save != null && !save.HasSeenHowToPlayStory)
							{
								if (save != null && !save.HasSeenHowToPlayStory)
								{
									showHowToPlay = true;
									save.HasSeenHowToPlayStory = true;
								}
							}
							else if (GameInfo.Singleton.GameMode == GameMode.Arcade && save != null && !save.HasSeenHowToPlayArcade)
							{
								showHowToPlay = true;
								save.HasSeenHowToPlayArcade = true;
							}

							var context = showHowToPlay ? GameSettings.Singleton.GameContextHowToPlay : GameSettings.Singleton.GameContextCharacterSelect;

							// Arcade data is reset on this path for every mode before the context
							// switch.
							GameInfo.Singleton.ResetArcade();
							ContextManager.Singleton.SwitchToContext(context, 1f, Color.Black, false, true);
						}
					}
					break;
				default:
					break;
			}
			return base.Accept(mouseClick);
		}

		/// <summary>
		/// Back handling per state, where each handled case returns true. The main list switches to
		/// the main-menu context again; states without a case defer to base.Cancel.
		/// </summary>
		public override bool Cancel()
		{
			switch ((MainMenuStates)_fsm.CurrentState)
			{
				case MainMenuStates.MainMenu:
					ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 1f, Color.Black, false, true);
					return true;
				case MainMenuStates.Options:
					// Compares against the languages recorded when Options was opened fresh.
					if (_optionsPreviousLanguageID != LocManager.Singleton.CurrentLanguage || _optionsPreviousVOLanguageName != LocManager.Singleton.VoiceOverLanguageName)
					{
						// we need to re-enable the proper audio asset pack given the updated language setting
						AssetPackManager.Singleton.DisableActiveLanguagePacks();
						// Text and sound come from the pack for the text language, while voice
						// comes from the pack for the voice-over language, which can be a
						// different one.
						AssetPackManager.Singleton.EnablePack(AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.LanguageCodeName), AssetPackEnableFlags.Content | AssetPackEnableFlags.Sound);
						AssetPackManager.Singleton.EnablePack(AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.VoiceOverLanguageName), AssetPackEnableFlags.Voice);
						// If the new packs need a reload, settings are saved now and the whole
						// main-menu context is reloaded. MainMenuSaveState makes Reset return to
						// the main list rather than the title.
						if (AssetPackManager.Singleton.ShouldReload)
						{
							SaveOptionChanges();
							GameInfo.Singleton.MainMenuSaveState = (byte)MainMenuStates.MainMenu;
							ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, 1f, Color.Black, false, true);
							return true;
						}
					}
					_fsm.ChangeState((int)MainMenuStates.MainMenu);
					return true;
				case MainMenuStates.StartGame:
				case MainMenuStates.ResetGame:
					_fsm.ChangeState((int)MainMenuStates.MainMenu);
					return true;
				// During a countdown, Back goes to the base menu instead of leaving. Otherwise the
				// controls page returns to Options, whose Constructor keeps its cursor because the
				// previous state is ButtonConfig.
				case MainMenuStates.ButtonConfig:
					{
						if (_buttonConfigCountdownActive)
						{
							return base.Cancel();
						}
						_fsm.ChangeState((int)MainMenuStates.Options);
					}
					return true;
				case MainMenuStates.ArcadeGame:
				case MainMenuStates.SurvivalGame:
					_fsm.ChangeState((int)MainMenuStates.MainMenu);
					return true;
				// Back from the difficulty page returns to whichever page opened it, chosen by
				// game mode. In any other mode the state stays put, though true is still returned.
				case MainMenuStates.Difficulty:
					if (GameInfo.Singleton.GameMode == GameMode.Story)
					{
						_fsm.ChangeState((int)MainMenuStates.StartGame);
					}
					else if (GameInfo.Singleton.GameMode == GameMode.Arcade)
					{
						_fsm.ChangeState((int)MainMenuStates.ArcadeGame);
					}
					return true;
				case MainMenuStates.CustomGameConfig:
					_fsm.ChangeState((int)MainMenuStates.ArcadeGame);
					return true;
				default:
					return base.Cancel();
			}
		}

		/// <summary>
		/// Start on the custom game page launches the custom game. base.MenuActionStart runs
		/// afterwards in every state, except when the purchase menu is opened instead.
		/// </summary>
		public override void MenuActionStart()
		{
			MainMenuStates fsmState = (MainMenuStates)_fsm.CurrentState;
			if (fsmState == MainMenuStates.CustomGameConfig)
			{
				if (!BuyIAP.HasUnlockedIAP())
				{
					GameContextManager.Singleton.BuyIAPMenu.Show(false);
					return;
				}
				GameInfo.Singleton.GameMode = GameMode.Arcade;
				// save the changes to the loca profile AND the save file
				var save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
				if (save != null)
				{
					// Rows are copied into the local profile only when something changed on this
					// visit; the save is then re-enabled and flagged for writing.
					if (_customGameConfigMenu.HasChanged)
					{
						for (CustomGameSetting setting = CustomGameSetting.Freeplay; setting < CustomGameSetting.Count; ++setting)
						{
							var selectionItem = (CustomGameDipswitchSelectionItem)_customGameConfigSelection.Items[(int)setting];
							CustomGameConfig.Singleton.LocalProfile.SetValue(setting, selectionItem.Value);
						}
						save.SaveDisabled = false;
						save.RequestSave = true;
					}
				}
				// The game runs on the active profile, which is copied from the local one whether
				// or not anything changed.
				CustomGameConfig.Singleton.ActiveProfile.CopyFrom(CustomGameConfig.Singleton.LocalProfile);
				GameInfo.Singleton.ResetArcade();
				// Custom games earn no achievements and update no stats; Reset turns both back on
				// when the menu is entered again.
				AchievementManagerBase.Singleton.CanUnlockAchievements = false;
				StatsManagerBase.Singleton.CanUpdateStats = false;
				ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextCharacterSelect, 1f, Color.Black, false, true);
			}
			base.MenuActionStart();
		}

		/// <summary>
		/// Choice from the first-arcade popup: Accept enters arcade mode, and any other button
		/// leaves the state unchanged.
		/// </summary>
		private void ConfirmArcadeTutorial(MenuButtons button)
		{
			if (button == MenuButtons.Accept)
			{
				GameInfo.Singleton.GameMode = GameMode.Arcade;
				GameInfo.Singleton.IsCustomGameMode = false;
				_fsm.ChangeState((int)MainMenuStates.ArcadeGame);
			}
		}

		private void ConfirmSurvivalTutorial(MenuButtons button)
		{
			if (button == MenuButtons.Accept)
			{
				GameInfo.Singleton.GameMode = GameMode.Survival;
				GameInfo.Singleton.IsCustomGameMode = false;
				_fsm.ChangeState((int)MainMenuStates.SurvivalGame);
			}
		}

		/// <summary>
		/// Choice from the reset-story popup. Accept clears story progress and opens the difficulty
		/// page on Normal. Any other button reopens the reset page on its first row.
		/// </summary>
		private void ConfirmedResetGamePopup(MenuButtons button)
		{
			if (button == MenuButtons.Accept)
			{
				SaveGame save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
				save?.ResetStory();
				_skipDifficulty = false;
				_fsm.ChangeState((int)MainMenuStates.Difficulty);
				_difficultySelection.Selection = (int)DifficultyItems.Normal;
			}
			else
			{
				_fsm.ChangeState((int)MainMenuStates.ResetGame);
				_resetGameSelection.Selection = (int)ResetGameItems.ResetStory;
			}
		}

		private void PopupQuitGame(MenuButtons button)
		{
			if (button == MenuButtons.Accept)
			{
				ContextManager.Singleton.Exit(1f, Color.Black);
			}
			else
			{
				_fsm.ChangeState((int)MainMenuStates.MainMenu);
			}
		}

		/// <summary>
		/// Accept clears both story and hero progression, re-enables saving, requests a write and
		/// opens the difficulty page on Normal. Any other button reopens the reset page on its
		/// second row.
		/// </summary>
		private void ConfirmedResetHeroProgressionPopup(MenuButtons button)
		{
			if (button == MenuButtons.Accept)
			{
				SaveGame save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
				if (save != null)
				{
					save.ResetStory();
					save.ResetHeroProgression(true);
					save.SaveDisabled = false;
					save.RequestSave = true;
				}
				_skipDifficulty = false;
				_fsm.ChangeState((int)MainMenuStates.Difficulty);
				_difficultySelection.Selection = (int)DifficultyItems.Normal;
			}
			else
			{
				_fsm.ChangeState((int)MainMenuStates.ResetGame);
				_resetGameSelection.Selection = (int)ResetGameItems.ResetStoryAndCharacters;
			}
		}

		/// <summary>
		/// Asks before resetting options. WaitForPopup holds input until ConfirmResetToDefaults
		/// returns to Options, which keeps its cursor because it comes from WaitForPopup.
		/// </summary>
		private void ResetToDefaultsSelected(SelectionItem selection)
		{
			if (_fsm.HasChanged) return;
			ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
			ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Microsoft.Xna.Framework.Point(0, 3), new Microsoft.Xna.Framework.Point(0, -2));
			ContextManager.Singleton.Popup.Show(CalteRia.System.Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuConfirmResetToDefaults"), CalteRia.System.Popup.PopupType.OkBack, _menu.Controller, new CalteRia.System.Popup.PopupChoiceCallback(ConfirmResetToDefaults), true, false, true);
			_fsm.ChangeState((byte)MainMenuStates.WaitForPopup);
		}


		private void BackFromOptionsTouch(TouchButtonControl control)
		{
			BackFromOptionsSelected(null);
		}

		private void BackFromOptionsSelected(SelectionItem selection)
		{
			if (_fsm.HasChanged) return;
			// Leaves as Cancel does (as the pause menu's Options do), so a changed language swaps
			// its packs.
			Cancel();
		}



		/// <summary>
		/// Either choice returns to Options. Only Accept resets the options, and it saves them at
		/// once rather than waiting for Options to close.
		/// </summary>
		public void ConfirmResetToDefaults(MenuButtons button)
		{
			if (button == MenuButtons.Accept)
			{
				_options.ResetToDefaults();
				SaveOptionChanges();
			}
			_fsm.ChangeState((int)MainMenuStates.Options);
		}

		/// <summary>
		/// Converts the stored layout values into option indexes. Axis values use (value -
		/// AxisMinValue) / 5; for example, with a minimum of -50, a value of 10 becomes index 12.
		/// Scale and spacing use value - minimum. Integer division puts any value that falls
		/// between two steps of 5 on the lower option.
		/// </summary>
		public void RefreshCustomTouchValues()
		{
			_padXAxis.Value = (InputData.PadXAxis - InputData.AxisMinValue) / 5;
			_padYAxis.Value = (InputData.PadYAxis - InputData.AxisMinValue) / 5;
			_padScale.Value = InputData.PadScale - InputData.ScaleMinValue;
			_buttonsXAxis.Value = (InputData.ButtonsXAxis - InputData.AxisMinValue) / 5;
			_buttonsYAxis.Value = (InputData.ButtonsYAxis - InputData.AxisMinValue) / 5;
			_buttonsScale.Value = InputData.ButtonsScale - InputData.ScaleMinValue;
			_buttonsSpacing.Value = InputData.ButtonsSpacing - InputData.SpacingMinValue;
		}

		/// <summary>
		/// Zeroes every layout value and moves each slider to the index that means zero, using the
		/// same formulas as RefreshCustomTouchValues. Saving waits until Options closes.
		/// </summary>
		private void ResetTouchControlsSelected()
		{
			InputData.PadXAxis = 0;
			InputData.PadYAxis = 0;
			InputData.PadScale = 0;
			InputData.ButtonsXAxis = 0;
			InputData.ButtonsYAxis = 0;
			InputData.ButtonsScale = 0;
			InputData.ButtonsSpacing = 0;
			_padXAxis.Value = (0 - InputData.AxisMinValue) / 5;
			_padYAxis.Value = (0 - InputData.AxisMinValue) / 5;
			_padScale.Value = 0 - InputData.ScaleMinValue;
			_buttonsXAxis.Value = (0 - InputData.AxisMinValue) / 5;
			_buttonsYAxis.Value = (0 - InputData.AxisMinValue) / 5;
			_buttonsScale.Value = 0 - InputData.ScaleMinValue;
			_buttonsSpacing.Value = 0 - InputData.SpacingMinValue;

			_touchConfigChanged = true;
		}

		/// <summary>
		/// Confirmation for clearing every binding. On return, the controls page keeps its list,
		/// because ButtonConfig does not rebuild it after WaitForPopup.
		/// </summary>
		private void ResetAllControlsSelected()
		{
			ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
			ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Microsoft.Xna.Framework.Point(0, 2), new Microsoft.Xna.Framework.Point(0, -1));
			ContextManager.Singleton.Popup.Show(CalteRia.System.Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuConfirmControlsResetAll"), CalteRia.System.Popup.PopupType.OkBack, _menu.Controller, new CalteRia.System.Popup.PopupChoiceCallback(ConfirmResetAllControls), true, false, true);
			_fsm.ChangeState((int)MainMenuStates.WaitForPopup);
		}
		/// <summary>
		/// Accept drops all custom bindings of the Player action set; either choice returns to the
		/// controls page.
		/// </summary>
		public void ConfirmResetAllControls(MenuButtons button)
		{
			if (button == MenuButtons.Accept)
			{
				var actionSet = InputActionManager.Singleton.GetActionSet("Player");
				actionSet.ClearAllCustomizations();
				_buttonConfigChanged = true;
			}
			_fsm.ChangeState((int)MainMenuStates.ButtonConfig);
		}

		/// <summary>
		/// Takes focus away from the list so that it does not move while buttons are being read. It
		/// then starts the 10 s window, forgets any held button, and hides the prompts and the
		/// MultiDash panel.
		/// </summary>
		private void StartButtonConfigCountdown()
		{
			_menu.Focus = null;
			_buttonConfigCountdownTimer = BUTTON_CONFIG_COUNTDOWN_DURATION;
			_buttonConfigCountdownActive = true;
			_buttonConfigHeldButton = -1;
			ActiveButtons = MenuButtons.None;
			GameContextManager.Singleton.MultiDash.Visible = false;
		}
		/// <summary>
		/// Undoes StartButtonConfigCountdown. It clears the row's timer display, gives focus back
		/// to the list, resets the input action manager and restores the Accept, Back and X
		/// prompts. It runs on timeout, after a binding, and when the state is left mid-countdown.
		/// </summary>
		private void StopButtonConfigCountdown()
		{
			var item = (InputActionSelectionItem)_buttonConfigSelection.SelectedItem;
			item.CountdownTimer = 0f;
			_menu.Focus = _buttonConfigSelection;
			_buttonConfigCountdownTimer = 0f;
			_buttonConfigCountdownActive = false;
			_buttonConfigHeldButton = -1;
			global::Paris.System.Input.InputActionManager.Singleton.Reset();
			GameContextManager.Singleton.MultiDash.Visible = true;
			ActiveButtons = MenuButtons.Accept | MenuButtons.Back | MenuButtons.MenuActionX;
		}

		/// <summary>
		/// Opens the other-games page in a full-screen web view over the game, unless input is
		/// blocked. Opening it clears the badge and records the time in UTC under
		/// more_games_last_open, which MoreGamesNotificationUpdate compares with the remote-config
		/// value.
		/// </summary>
		private void DisplayMoreGames()
		{
			if (DisableInput) return;

			// remove notification badge
			if (_moreGamesNotification != null && _moreGamesNotification.Visible)
			{
				_moreGamesNotification.Visible = false;
			}

			// update last opened
			DateTime now = DateTime.UtcNow; // utc
			// Uses the same format that MoreGamesNotificationUpdate parses back.
			string nowString = now.ToString("dd/MM/yyyy HH:mm:ss");
			NSUserDefaults.StandardUserDefaults.SetString(nowString, "more_games_last_open");
			NSUserDefaults.StandardUserDefaults.Synchronize();

			// log event
			Firebase.Analytics.Analytics.LogEvent("MoreGamesButton", null);

			// ui setup
			UIViewController rootViewController = UIApplication.SharedApplication.KeyWindow.RootViewController;
			string moreGamesURL = "https://studio.example/more-games/?platform=ios&sourcegame=tmnt&paid=true";
			MoreGamesCloseButton closeButton = new MoreGamesCloseButton();

			_moreGamesWebView = new UIWebView(rootViewController.View.Bounds);
			_moreGamesWebView.LoadRequest(new NSUrlRequest(new NSUrl(moreGamesURL)));
			rootViewController.View.AddSubview(_moreGamesWebView);
			_moreGamesWebView.AddSubview(closeButton);
		}

		/// <summary>
		/// Close button placed in the web view's top-left corner. Tapping it removes its superview,
		/// the web view, from the screen.
		/// </summary>
		internal sealed class MoreGamesCloseButton : UIButton
		{
			public MoreGamesCloseButton()
			{
				Frame = new CoreGraphics.CGRect(20, 20, 40, 40);

				SetTitle("X", UIControlState.Normal); // Add a label to the button
				SetTitleColor(UIColor.Black, UIControlState.Normal); // Set color for the label text

				BackgroundColor = UIColor.White;

				AddTarget(this, new ObjCRuntime.Selector("ButtonCloseMoreGames:"), UIControlEvent.TouchUpInside);
			}

			[Export("ButtonCloseMoreGames:")]
			public void ButtonCloseMoreGames(UIButton sender)
			{
				Superview.RemoveFromSuperview();
			}
		}

		/// <summary>
		/// Decides whether the badge shows, and runs on each entry to the main list. The remote
		/// value MoreGamesButtonNotification holds a display-until time in dd/MM/yyyy HH:mm:ss
		/// format. If the page was never opened, the badge shows; if it was opened at or after that
		/// time, the badge hides; if it was opened earlier, the badge shows. An empty or
		/// unparseable remote value, or an unparseable stored time, leaves the badge as it was.
		/// </summary>
		private void MoreGamesNotificationUpdate()
		{
			// check for notification badge
			string lastOpenedDefaultsKey = "more_games_last_open";
			string notifyDisplayUntilDate = Firebase.RemoteConfig.RemoteConfig.SharedInstance.GetConfigValue("MoreGamesButtonNotification").StringValue;
			string dateFormat = "dd/MM/yyyy HH:mm:ss";

			string lastOpenedStr = NSUserDefaults.StandardUserDefaults.StringForKey(lastOpenedDefaultsKey);
			if (lastOpenedStr == null)
			{
				lastOpenedStr = "";
			}

			// With a null format provider, TryParseExact uses the current culture, so '/' and ':'
			// in the format match that culture's date and time separators.
			if (!string.IsNullOrWhiteSpace(notifyDisplayUntilDate) &&
				DateTime.TryParseExact(notifyDisplayUntilDate, dateFormat, null, DateTimeStyles.AllowWhiteSpaces, out DateTime displayUntil))
			{
				if (string.IsNullOrWhiteSpace(lastOpenedStr))
				{
					// if more games was never opened
					if (!_moreGamesNotification.Visible)
					{
						_moreGamesNotification.Visible = true;
					}
				}
				else if (DateTime.TryParseExact(lastOpenedStr, dateFormat, null, DateTimeStyles.AllowWhiteSpaces, out DateTime lastOpened))
				{
					// if more games was opened
					if (DateTime.Compare(lastOpened, displayUntil) >= 0)
					{
						// hide because last opened is greater than display until
						if (_moreGamesNotification.Visible)
						{
							_moreGamesNotification.Visible = false;
						}
					}
					else
					{
						// if last opened is older
						if (!_moreGamesNotification.Visible)
						{
							_moreGamesNotification.Visible = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds one binding for the given button. A touch controller marks it as a touch source;
		/// otherwise the source is derived from the button. Combo members share ComboGroup1, and
		/// single bindings use None.
		/// </summary>
		private void AddInputBindingToList(List<InputData> inputs, int button, InputData.ComboGroup comboGroup)
		{
			inputs.Add(new InputData()
			{
				Source = (Controller.GetControllerType() == ParisInputType.Touch) ? InputSource.Touch :InputData.GetInputSourceFromParisButton((ParisButton)button),
				ComboGroupIndex = comboGroup,
				InputID = button
			});
		}

		/// <summary>
		/// Rebuilds the gamepad list from the Player action set. It leaves out the victory cheat,
		/// every action whose name contains Digital, and the jump attack.
		/// </summary>
		private void SetupButtonConfigSelection()
		{
			var actionSet = InputActionManager.Singleton.GetActionSet("Player");
			_buttonConfigSelection.Clear();
			foreach (var action in actionSet.Actions)
			{
				if (action.Name == "PlayerVictoryCheat") continue;
				if (action.Name.Contains("Digital")) continue;
				if (action.Name == "PlayerJumpAttack") continue;
				_buttonConfigSelection.Add(new InputActionSelectionItem(new InputActionID(action.Name), MENU_SELECTED_FONT
					, 354f
					, 368f)
				, -1);
			}
		}

		/// <summary>
		/// Re-adds the same seven slider items to the two touch lists; each item keeps its current
		/// Value.
		/// </summary>
		private void SetupTouchConfigSelection()
		{
			// touch configuration
			_dpadConfigSelection.Clear();
			_actionsConfigSelection.Clear();

			_dpadConfigSelection.Add(_padXAxis, -1);
			_dpadConfigSelection.Add(_padYAxis, -1);
			_dpadConfigSelection.Add(_padScale, -1);

			_actionsConfigSelection.Add(_buttonsXAxis, -1);
			_actionsConfigSelection.Add(_buttonsYAxis, -1);
			_actionsConfigSelection.Add(_buttonsScale, -1);
			_actionsConfigSelection.Add(_buttonsSpacing, -1);
		}

		/// <summary>
		/// Plays the description of the selected dipswitch row, found through the CustomGameSetting
		/// stored in its Tag.
		/// </summary>
		private void RefreshCustomGameConfigDescription()
		{
			CustomGameDipswitchSelectionItem selectionItem = ((CustomGameDipswitchSelectionItem)_customGameConfigSelection.SelectedItem);
			_customGameConfigDescription.Dlg.Play(CustomGameConfig.GetSettingDescription((CustomGameSetting)selectionItem.Tag), null);
		}

		/// <summary>
		/// Writes settings only if options, bindings or touch layout changed. In that case every
		/// local SettingsSaveGame is re-enabled and a save of that type is requested. All three
		/// flags are cleared either way.
		/// </summary>
		private void SaveOptionChanges()
		{
			if (_options.HaveChanged || _buttonConfigChanged || _touchConfigChanged)
			{
				var allSettingSaves = SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true);

				foreach (SettingsSaveGame save in allSettingSaves)
				{
					if (save != null && save.IsLocal)
					{
						save.SaveDisabled = false;
					}
				}
				SaveSystemBase.Singleton.RequestSave(typeof(SettingsSaveGame));
			}

			_touchConfigChanged = false;
			_buttonConfigChanged = false;
			_options.HaveChanged = false;
		}

		/// <summary>
		/// Resets the option values only; nothing is saved here.
		/// </summary>
		public override void ResetOptions()
		{
			_options.ResetToDefaults();
		}

		/// <summary>
		/// Builds a slider row for a touch layout value, with arrows on both sides, separate arrow
		/// textures for touch, and CanAccept turned off.
		/// </summary>
		private OptionSelectionItem AddControlCustomizationItem(LocID locID)
		{
			// for the savegame customizations
			return new OptionSelectionItem(
					locID,
					MENU_SELECTED_FONT,
					150,
					GameColors.TextSelected,
					GameColors.TextDeselected,
					GameColors.TextDisabled
				)
			{
				UnselectedFont = MENU_UNSELECTED_FONT,
				DisabledFont = MENU_DISABLED_FONT,
				ArrowLeftTexture = _arrowLeftTexture,
				ArrowRightTexture = _arrowRightTexture,
				ArrowLeftColor = GameColors.ArrowLeftColor,
				ArrowRightColor = GameColors.ArrowRightColor,
				ArrowLeftTextureTouch = _arrowLeftTextureTouch,
				ArrowRightTextureTouch = _arrowRightTextureTouch,
				MinArrowButtonSpacing = 50,
				OutlineSelectedColor = Microsoft.Xna.Framework.Color.Black,
				OutlineUnselectedColor = Microsoft.Xna.Framework.Color.Black,
				OutlineDisabledColor = Microsoft.Xna.Framework.Color.Black,
				ShowArrows = true,
				CanAccept = false,
			};
		}

		/// <summary>
		/// Transition state. It fades out, switches the visible pages for _nextState while the
		/// screen is black, fades back in, and then enters _nextState. The overlays keep rendering
		/// during the fade, so they fade with the screen.
		/// </summary>
		public void StateFadeToSection(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					ContextManager.Singleton.RequestFadeOut(0.5f, Color.Black);
					_localTimer = 0f;
					break;
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					_menusBackTouchButton.Visible = false;

					//the press any button is moving only on the title screen
					if (_titleScreen.Visible && _nextState == MainMenuStates.MainMenu)
					{
						// Runs only when leaving the title. The label is visible while _localTimer
						// % 0.048 < 0.024 and _localTimer < 0.24, so it flashes five times, 0.024
						// s on and 0.024 s off, and then stays hidden.
						_localTimer += deltaTime;
						_pressStartLabel.Visible = _localTimer % (1.2f * 0.04f) < (1.2f * 0.02f) && _localTimer < (1.2f * 0.2f);
						_pressStartBanner.Visible = _pressStartLabel.Visible;
					}
					// Once the screen is faded out, pages are switched while it is black and a
					// fade-in is requested. When the fade reports FadedIn, the target state is
					// entered.
					if (ContextManager.Singleton.Fadestate == FadeState.FadedOut)
					{
						_titleScreen.Visible = _nextState == MainMenuStates.TitleScreen;
						_mainMenuSelection.Parent.Visible = _nextState == MainMenuStates.MainMenu;
						_turtleLairVisible = _nextState == MainMenuStates.Achievements;
						_crystalCollectionVisible = _nextState == MainMenuStates.CrystalCollection;
						// Returning to the main list replays the slide-in for each portrait child
						// and for the portrait itself, and preloads the menu music.
						if (_nextState == MainMenuStates.MainMenu)
						{
							_portraitAnim.Clear();

							foreach (MenuObject child in _portrait.Children)
							{
								_portraitAnim.Add(new PortraitAnim(child));
							}
							_portraitAnim.Add(new PortraitAnim(_portrait));

							AudioManager.Singleton.PreloadMusic("MISC_Menu_Loop", "MISC_Menu_Intro");
						}
						ContextManager.Singleton.RequestFadeIn(0.5f);
					}
					else if (ContextManager.Singleton.Fadestate == FadeState.FadedIn)
					{
						_fsm.ChangeState((byte)_nextState);
					}
					break;
				case global::Paris.System.FSM.FSM.StateStep.Render:
					if (_turtleLairVisible)
					{
						_turtleLair.Render();
					}
					if (_crystalCollectionVisible)
					{
						_crystalCollection.Render();
					}
					break;
			}
		}

		/// <summary>
		/// Title screen: pulses the press-start label and banner, plays the title voice once, and
		/// waits for input from any device.
		/// </summary>
		public void StateTitleScreen(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					ToggleMenuActions(false);
					_titleScreen.Visible = true;
					_pressStartLabel.Visible = true;
					_pressStartBanner.Visible = true;
					_versionNumber.Visible = true;
					// The alpha for time 0 is applied at once so the first frame matches the
					// pulse. Label alpha is cos(4t)*0.5+0.6 clamped to 0..1, so it is 1 at t = 0
					// and bottoms out at 0.1. Banner alpha is cos(2t)*0.3+0.6 clamped to 0.6..1,
					// so it is 0.9 at t = 0 and floors at 0.6. Both values pass through
					// SnapToFraction with 32.
					_localTimer = 0f;
					{
						// "press start" visibility animation (flicker + fade in/out)
						float labelAlpha = (float)(ParisMath.SnapToFraction(ParisMath.Clamp(Math.Cos(_localTimer * 4f) * .5f + .6f, 0, 1), 32));
						float bannerAlpha = (float)(ParisMath.SnapToFraction(ParisMath.Clamp(Math.Cos(_localTimer * 2f) * .3f + .6f, 0.6f, 1), 32));

						_pressStartLabel.TextColor = _pressStartLabel.TextColor.WithAlpha(labelAlpha);
						_pressStartLabel.OutlineColor = PRESS_START_OUTLINE_COLOR.WithAlpha(labelAlpha);
						_pressStartBanner.Animator.AnimColor = Microsoft.Xna.Framework.Color.White.WithAlpha(bannerAlpha);
					}
					AudioManager.Singleton.StopMusic(0.2f);
					_playedTitleScreenVO = false;
					// Re-evaluates CompleteCastAchievementInfo every time the title opens.
					AchievementManagerBase.Singleton.UpdateAchievements(typeof(CompleteCastAchievementInfo));
					break;
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					_menusBackTouchButton.Visible = false;
					if (!_playedTitleScreenVO)
					{
						AudioManager.Singleton.PlaySound(AudioManager.Singleton.GetSFXIDByName("VO\\TitleScreen"), -1);
						_playedTitleScreenVO = true;
					}
					{
						// "press start" visibility animation (flicker + fade in/out)
						float labelAlpha = (float)(ParisMath.SnapToFraction(ParisMath.Clamp(Math.Cos(_localTimer * 4f) * .5f + .6f, 0, 1), 32));
						float bannerAlpha = (float)(ParisMath.SnapToFraction(ParisMath.Clamp(Math.Cos(_localTimer * 2f) * .3f + .6f, .6f, 1), 32));

						_pressStartLabel.TextColor = _pressStartLabel.TextColor.WithAlpha(labelAlpha);
						_pressStartLabel.OutlineColor = PRESS_START_OUTLINE_COLOR.WithAlpha(labelAlpha);
						_pressStartBanner.Animator.AnimColor = Microsoft.Xna.Framework.Color.White.WithAlpha(bannerAlpha);
					}


					_localTimer += deltaTime;

					{
						ulong any;
						// On any button from any device, that device becomes the only player and
						// the menu's controller, and both overlays pick up the new controller.
						ParisInputType type = InputManagerBase.Singleton.SomeonePressedSomething(false, false, out any);

						if ((!DisableInput) && (type != ParisInputType.None))
						{
							PlayerManager.Singleton.RemoveAllPlayers();

							PlayerInfo player = PlayerManager.Singleton.AddPlayer(type, any, false);
							Controller = (player != null) ? player.Controller as MenuController : null;
							_turtleLair.ResetController();
							_crystalCollection.ResetController();


							// restore "press start" visibility to fully visible (e.g. after fade back to title screen from other menu)
							_pressStartLabel.TextColor = _pressStartLabel.TextColor.WithAlpha(1);
							// Alpha is restored to full before leaving, so the blink in
							// FadeToSection starts from a fully visible label.
							_pressStartLabel.OutlineColor = _pressStartLabel.OutlineColor.WithAlpha(1);
							_pressStartBanner.Animator.AnimColor = Microsoft.Xna.Framework.Color.White;
							_pressStartLabel.Visible = true;
							_pressStartBanner.Visible = true;
							_nextState = MainMenuStates.MainMenu;
							AudioManager.Singleton.PlaySound(ConfirmSound, -1);
							AudioManager.Singleton.StopSound(AudioManager.Singleton.GetSFXIDByName("VO\\TitleScreen"), true);
							AudioManager.Singleton.PlaySound(AudioManager.Singleton.GetSFXIDByName("VO\\TitlePressStart"), -1);
							_fsm.ChangeState((int)MainMenuStates.FadeToSection);
						}
					}
					break;
				case global::Paris.System.FSM.FSM.StateStep.Render:
					break;
				case global::Paris.System.FSM.FSM.StateStep.Destructor:
					_versionNumber.Visible = false;
					break;
			}
		}

		/// <summary>
		/// Main list: keeps the menu music running, shows the prompts with the left shift,
		/// refreshes the more-games badge, clears the header title and focuses the list.
		/// </summary>
		public void StateMainMenu(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					// Music starts only when another track is current, so coming back from a
					// sub-page does not restart it.
					if (AudioManager.Singleton.CurrentMusicName != "MISC_Menu_Loop")
					{
						AudioManager.Singleton.PlayMusic("MISC_Menu_Loop", "MISC_Menu_Intro", true, true, 1f);
					}

					ToggleMenuActions(true);
					ButtonDisplay.ApplyShiftLeftOffset = true;
					ButtonDisplay.RefreshLayout();

					MoreGamesNotificationUpdate();

					_mainTitle.Title.ID = "";

					_menu.Focus = _mainMenuSelection;
					_mainMenuSelection.Parent.Visible = true;
					_mainMenuSelection.CursorColor = GameColors.GetMenuSelectionColor(_mainMenuSelection.Selection);
					break;
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					_menusBackTouchButton.Visible = false;
					if (AudioManager.Singleton.CurrentMusicName != "MISC_Menu_Loop")
					{
						AudioManager.Singleton.PlayMusic("MISC_Menu_Loop", "MISC_Menu_Intro", true, true, 1f);
					}
					break;
				case global::Paris.System.FSM.FSM.StateStep.Destructor:
					_mainMenuSelection.Parent.Visible = false;
					_menu.Focus = null;
					ButtonDisplay.ApplyShiftLeftOffset = false;
					ButtonDisplay.RefreshLayout();
					break;
			}
		}

		/// <summary>
		/// Story page. The first row is disabled when there is no save or no level record, and the
		/// cursor resets on every entry.
		/// </summary>
		public void StateStartGame(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					_mainTitle.Title.ID = "mnuStoryMode";
					_menu.Focus = _startGameSelection;
					_startGameSelection.Parent.Visible = true;
					SaveGame save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;

					// Row 0 is Continue, or the trial row that stands in its place.
					_startGameSelection.Items[0].Disabled = save == null || save.LevelsInfo.Count == 0;

					_startGameSelection.ResetSelection();
					_startGameSelection.CursorColor = GameColors.GetMenuSelectionColor(_startGameSelection.Selection);
					break;
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					// Back button at the shared position, unusable while MultiDash has focus; the
					// other sub-pages repeat this.
					_menusBackTouchButton.Visible = true;
					_menusBackTouchButton.Position2D = new Microsoft.Xna.Framework.Vector2(435, 225);
					_menusBackTouchButton.Interactable = !GameContextManager.Singleton.MultiDash.HasFocus;
					break;
				case global::Paris.System.FSM.FSM.StateStep.Destructor:
					_startGameSelection.Parent.Visible = false;
					_menu.Focus = null;
					break;

			}
		}
		/// <summary>
		/// Reset page. It has no Tick step, so the back button stays as the previous state left it.
		/// </summary>
		public void StateResetGame(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					_mainTitle.Title.ID = "mnuResetGane";
					_menu.Focus = _resetGameSelection;
					_resetGameSelection.Parent.Visible = true;
					_resetGameSelection.ResetSelection();
					_resetGameSelection.CursorColor = GameColors.GetMenuSelectionColor(_resetGameSelection.Selection);
					break;
				case global::Paris.System.FSM.FSM.StateStep.Destructor:
					_resetGameSelection.Parent.Visible = false;
					_menu.Focus = null;
					break;

			}
		}

		/// <summary>
		/// Arcade page. The cursor resets on each entry, and the main list container is hidden.
		/// </summary>
		public void StateArcadeGame(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					_mainTitle.Title.ID = "mnuArcadeMode";
					_menu.Focus = _arcadeGameSelection;
					_arcadeGameSelection.Parent.Visible = true;
					_arcadeGameSelection.ResetSelection();
					_arcadeGameSelection.CursorColor = GameColors.GetMenuSelectionColor(_arcadeGameSelection.Selection);
					_mainMenuSelection.Parent.Visible = false;
					break;
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					_menusBackTouchButton.Visible = true;
					_menusBackTouchButton.Position2D = new Microsoft.Xna.Framework.Vector2(435, 225);
					_menusBackTouchButton.Interactable = !GameContextManager.Singleton.MultiDash.HasFocus;
					break;
				case global::Paris.System.FSM.FSM.StateStep.Destructor:
					_arcadeGameSelection.Parent.Visible = false;
					_menu.Focus = null;
					break;
			}
		}

		/// <summary>
		/// Survival page, built the same way as the arcade page.
		/// </summary>
		public void StateSurvivalGame(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					_mainTitle.Title.ID = "mnuSurvivalMode";
					_menu.Focus = _survivalGameSelection;
					_survivalGameSelection.Parent.Visible = true;
					_survivalGameSelection.ResetSelection();
					_survivalGameSelection.CursorColor = GameColors.GetMenuSelectionColor(_survivalGameSelection.Selection);
					_mainMenuSelection.Parent.Visible = false;
					break;
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					_menusBackTouchButton.Visible = true;
					_menusBackTouchButton.Position2D = new Microsoft.Xna.Framework.Vector2(435, 225);
					_menusBackTouchButton.Interactable = !GameContextManager.Singleton.MultiDash.HasFocus;
					break;
				case global::Paris.System.FSM.FSM.StateStep.Destructor:
					_survivalGameSelection.Parent.Visible = false;
					_menu.Focus = null;
					break;
			}
		}

		/// <summary>
		/// Difficulty page. Unlike the other pages, it keeps whatever cursor a caller preset.
		/// </summary>
		public void StateDifficulty(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					_mainTitle.Title.ID = "mnuDifficulty";
					_menu.Focus = _difficultySelection;
					_difficultySelection.Parent.Visible = true;
					_difficultySelection.CursorColor = GameColors.GetMenuSelectionColor(_difficultySelection.Selection);
					break;
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					_menusBackTouchButton.Visible = true;
					_menusBackTouchButton.Position2D = new Microsoft.Xna.Framework.Vector2(435, 225);
					_menusBackTouchButton.Interactable = !GameContextManager.Singleton.MultiDash.HasFocus;
					break;
				case global::Paris.System.FSM.FSM.StateStep.Destructor:
					_difficultySelection.Parent.Visible = false;
					_menu.Focus = null;
					break;
			}
		}

		/// <summary>
		/// Options page. Entries from ButtonConfig or WaitForPopup are returns from its own
		/// sub-pages, so the cursor, change flag and language baseline are kept; any other entry
		/// resets all three.
		/// </summary>
		public void StateOptions(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					_portrait.Visible = false;
					ButtonDisplay.ActiveButtons = MenuButtons.Back;
					_menu.Focus = _optionsSelection;
					_mainTitle.Title.ID = "mnuOptions";
					_prevAlignment = _mainTitle.Alignment;
					_mainTitle.Alignment = Renderer.Alignment.Left;
					_optionsSelection.Parent.Visible = true;
					if (_fsm.PreviousState != (int)MainMenuStates.ButtonConfig && _fsm.PreviousState != (int)MainMenuStates.WaitForPopup)
					{
						_optionsSelection.ResetSelection();
					}
					_optionsSelection.CursorColor = GameColors.GetMenuSelectionColor(_optionsSelection.Selection);
					if (_fsm.PreviousState != (int)MainMenuStates.ButtonConfig && _fsm.PreviousState != (int)MainMenuStates.WaitForPopup)
					{
						_options.HaveChanged = false;
					}
					_options.UpdateUIValues();
					// Values are refreshed before the options are shown, so they reflect the
					// current settings.
					_options.Show(Controller, _optionsSelection);

					if (_fsm.PreviousState != (int)MainMenuStates.ButtonConfig && _fsm.PreviousState != (int)MainMenuStates.WaitForPopup)
					{
						_optionsPreviousLanguageID = LocManager.Singleton.CurrentLanguage;
						_optionsPreviousVOLanguageName = LocManager.Singleton.VoiceOverLanguageName;
					}
					break;
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					_menusBackTouchButton.Visible = true;
					_menusBackTouchButton.Position2D = new Microsoft.Xna.Framework.Vector2(435, 225);
					_menusBackTouchButton.Interactable = !GameContextManager.Singleton.MultiDash.HasFocus;
					_options.Tick(deltaTime);
					// The Accept prompt appears only for rows that have a select callback; slider
					// rows show Back alone.
					if (_optionsSelection.HasChanged)
					{
						if (_optionsSelection.SelectedItem.SelectCallback != null)
						{
							ButtonDisplay.ActiveButtons = MenuButtons.Accept | MenuButtons.Back;
						}
						else
						{
							ButtonDisplay.ActiveButtons = MenuButtons.Back;
						}
					}
					break;
				case global::Paris.System.FSM.FSM.StateStep.Destructor:
					// Leaving for its own sub-pages keeps Options on screen. Any other exit saves
					// changes and restores the portrait, the header alignment and the prompts.
					if (_fsm.NextState != (int)MainMenuStates.ButtonConfig && _fsm.NextState != (int)MainMenuStates.WaitForPopup)
					{
						SaveOptionChanges();
						_optionsSelection.Parent.Visible = false;
						ButtonDisplay.ActiveButtons = MenuButtons.Accept | MenuButtons.Back;
						_portrait.Visible = true;
						_mainTitle.Alignment = _prevAlignment;
					}
					break;
			}
		}

		/// <summary>
		/// Inverse of RefreshCustomTouchValues: the stored value is index * 5 + AxisMinValue. For
		/// example, index 12 with a minimum of -50 stores 10. The other axis handlers below use the
		/// same formula.
		/// </summary>
		public void PadXAxisChanged(SelectionItem selection)
		{
			OptionSelectionItem selectionItem = (OptionSelectionItem)selection;
			InputData.PadXAxis = (selectionItem.Value * 5) + InputData.AxisMinValue;
			_touchConfigChanged = true;
		}

		public void PadYAxisChanged(SelectionItem selection)
		{
			OptionSelectionItem selectionItem = (OptionSelectionItem)selection;
			InputData.PadYAxis = (selectionItem.Value * 5) + InputData.AxisMinValue;
			_touchConfigChanged = true;
		}

		public void ButtonsXAxisChanged(SelectionItem selection)
		{
			OptionSelectionItem selectionItem = (OptionSelectionItem)selection;
			InputData.ButtonsXAxis = (selectionItem.Value * 5) + InputData.AxisMinValue;
			_touchConfigChanged = true;
		}
		public void ButtonsYAxisChanged(SelectionItem selection)
		{
			OptionSelectionItem selectionItem = (OptionSelectionItem)selection;
			InputData.ButtonsYAxis = (selectionItem.Value * 5) + InputData.AxisMinValue;
			_touchConfigChanged = true;
		}

		/// <summary>
		/// Scale handlers store index + ScaleMinValue, and spacing stores index + SpacingMinValue.
		/// </summary>
		public void PadScaleChanged(SelectionItem selection)
		{
			OptionSelectionItem selectionItem = (OptionSelectionItem)selection;
			InputData.PadScale = selectionItem.Value + InputData.ScaleMinValue;
			_touchConfigChanged = true;
		}

		public void ButtonsScaleChanged(SelectionItem selection)
		{
			OptionSelectionItem selectionItem = (OptionSelectionItem)selection;
			InputData.ButtonsScale = selectionItem.Value + InputData.ScaleMinValue;
			_touchConfigChanged = true;
		}

		public void ButtonsSpacingChanged(SelectionItem selection)
		{
			OptionSelectionItem selectionItem = (OptionSelectionItem)selection;
			InputData.ButtonsSpacing = selectionItem.Value + InputData.SpacingMinValue;
			_touchConfigChanged = true;
		}

		/// <summary>
		/// Draws the touch bindings of the Player actions into the virtual-button render target, so
		/// the controls page previews the on-screen layout.
		/// </summary>
		private void RenderVirtualInputs()
		{
			if (GameContextManager.Singleton.VirtualButtonRender == null) return;

			// Nothing is drawn without that target, or when the VirtualButtons cheat value is Off
			// or higher.
			if (CheatManager.Singleton.GetValue((int)CheatType.VirtualButtons) >= (int)VirtualButtonsCheatValues.Off)
				return;

			Renderer renderer = Renderer.Singleton;

			// Need to make a pass first for background...
			renderer.ClearColor = Microsoft.Xna.Framework.Color.Transparent;

			// Renders into the virtual-button target with a transparent clear colour, paired with
			// the Pop at the end.
			renderer.Push(true, Vector2.Zero, GameContextManager.Singleton.VirtualButtonRender.Viewport, 1, false, GameContextManager.Singleton.VirtualButtonRender.Target, GameContextManager.Singleton.VirtualButtonRender.Projection);

			// Walks PlayerActions by enum value from PlayerJump to PlayerJumpAttack inclusive, so
			// the range depends on that enum's order.
			for (var action = global::Paris.System.Input.PlayerActions.PlayerJump; action <= global::Paris.System.Input.PlayerActions.PlayerJumpAttack; ++action)
			{
				IEnumerable<InputData> inputs;
				if (InputActionManager.Singleton.GetInputsForAction(PlayerManager.Singleton.GetLocalHost()?.Controller, new InputActionID(action.ToString()), out inputs))
				{
					foreach (var input in inputs)
					{
						// Only inputs whose source is Touch are drawn; gamepad bindings of the
						// same action are skipped.
						if (input.Source == InputSource.Touch)
						{
							GameContextManager.Singleton.VirtualButtonRender?.Render(input, 0);
						}
					}
				}
			}

			renderer.Pop();
		}

		/// <summary>
		/// Parks the menu while a popup is open: no focus, no prompts, and the back button hidden.
		/// The popup's callback picks the next state.
		/// </summary>
		public void StateWaitForPopup(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					_menu.Focus = null;
					ActiveButtons = MenuButtons.None;
					ButtonDisplay.RefreshLayout();
					break;
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					_menusBackTouchButton.Visible = false;
					break;
				case global::Paris.System.FSM.FSM.StateStep.Destructor:
					ButtonDisplay.RefreshLayout();
					break;
			}
		}

		/// <summary>
		/// Ticks and renders the lair; when the lair hides itself, the menu fades back to the main
		/// list.
		/// </summary>
		public void StateAchievements(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					_turtleLair.Tick(deltaTime);
					if (_turtleLair.Hidden)
					{
						_nextState = MainMenuStates.MainMenu;
						_fsm.ChangeState((int)MainMenuStates.FadeToSection);
					}
					break;
				case global::Paris.System.FSM.FSM.StateStep.Render:
					_turtleLair.Render();
					break;
			}
		}

		/// <summary>
		/// The controls page opened from Options. A touch controller edits the on-screen pad and
		/// buttons; any other controller lists the Player actions, and Accept starts a countdown
		/// during which the next button (or two buttons together, as a combo) is bound to the
		/// selected action. Returning from a popup keeps the lists as they were.
		/// </summary>
		public void StateButtonConfig(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			// The controller type is read on every step, deciding both which lists to show and
			// whether to draw the virtual buttons.
			bool isTouch = Controller != null && Controller.GetControllerType() == ParisInputType.Touch;
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					_optionsSelection.Visible = false;
					if (isTouch)
					{
						// The lists are rebuilt only on a fresh entry; after a popup they are kept
						// as they were.
						if (_fsm.PreviousState != (int)MainMenuStates.WaitForPopup)
						{
							SetupTouchConfigSelection();
							RefreshCustomTouchValues();
						}
						_dpadConfigSelection.Visible = true;
						_actionsConfigSelection.Visible = true;
						_resetCustomTouchToDefault.Visible = true;
						_menu.Focus = _dpadConfigSelection;
						ActiveButtons = MenuButtons.Back;
					}
					else
					{
						if (_fsm.PreviousState != (int)MainMenuStates.WaitForPopup)
						{
							SetupButtonConfigSelection();
						}
						_buttonConfigSelection.Visible = true;
						_menu.Focus = _buttonConfigSelection;
						ActiveButtons = MenuButtons.Accept | MenuButtons.Back | MenuButtons.MenuActionX;
					}
					break;
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					// The back button is hidden while a countdown runs.
					_menusBackTouchButton.Visible = !_buttonConfigCountdownActive;
					_menusBackTouchButton.Position2D = new Microsoft.Xna.Framework.Vector2(435, 225);
					_menusBackTouchButton.Interactable = !GameContextManager.Singleton.MultiDash.HasFocus;
					if (_buttonConfigCountdownActive)
					{
						TickButtonConfigCountdown(deltaTime);
					}
					break;
				case global::Paris.System.FSM.FSM.StateStep.Render:
					if (isTouch)
					{
						RenderVirtualInputs();
					}
					break;
				case global::Paris.System.FSM.FSM.StateStep.Destructor:
					// A countdown cut short by leaving the state is stopped, so focus and prompts
					// come back.
					if (_buttonConfigCountdownActive)
					{
						StopButtonConfigCountdown();
					}
					// Going to a popup leaves the lists on screen; any other exit hides them and
					// shows the options list again.
					if (_fsm.NextState != (int)MainMenuStates.WaitForPopup)
					{
						_buttonConfigSelection.Visible = false;
						_dpadConfigSelection.Visible = false;
						_actionsConfigSelection.Visible = false;
						_resetCustomTouchToDefault.Visible = false;
						_optionsSelection.Visible = true;
					}
					break;
			}
		}

		/// <summary>
		/// Counts down the binding window. The first button pressed is held; a second button
		/// pressed while it is held binds both as a combo, and releasing it alone binds it by
		/// itself. Nothing is bound if the countdown runs out.
		/// </summary>
		private void TickButtonConfigCountdown(float deltaTime)
		{
			// The row's timer is clamped at 0 for display, and reaching 0 stops the countdown with
			// nothing bound.
			var item = (InputActionSelectionItem)_buttonConfigSelection.SelectedItem;
			_buttonConfigCountdownTimer -= deltaTime;
			item.CountdownTimer = Math.Max(_buttonConfigCountdownTimer, 0f);
			if (_buttonConfigCountdownTimer <= 0f)
			{
				StopButtonConfigCountdown();
				return;
			}

			ParisInputType inputType = Controller.GetControllerType();
			List<InputData> inputs = null;
			// Scans every button except the held one and takes only the first just-pressed button
			// each frame. Example: press A and it becomes held; press B while A is down and A+B is
			// bound in ComboGroup1; release A first and A is bound alone. If two buttons go down
			// in the same frame, only the lower-numbered one is taken.
			for (int button = 0; button < (int)ParisButton.Count; ++button)
			{
				if (button == _buttonConfigHeldButton
					|| !InputManagerBase.Singleton.IsButtonJustPressed(inputType, (ParisButton)button))
				{
					continue;
				}
				if (_buttonConfigHeldButton < 0)
				{
					_buttonConfigHeldButton = button;
				}
				else
				{
					inputs = new List<InputData>();
					AddInputBindingToList(inputs, _buttonConfigHeldButton, InputData.ComboGroup.ComboGroup1);
					AddInputBindingToList(inputs, button, InputData.ComboGroup.ComboGroup1);
				}
				break;
			}

			// Once released, the held button becomes a single binding, provided no combo formed
			// this frame.
			if (inputs == null && _buttonConfigHeldButton >= 0
				&& !InputManagerBase.Singleton.IsButtonPressed(inputType, (ParisButton)_buttonConfigHeldButton))
			{
				inputs = new List<InputData>();
				AddInputBindingToList(inputs, _buttonConfigHeldButton, InputData.ComboGroup.None);
			}

			if (inputs != null)
			{
				// Replaces the action's custom inputs with the new list and marks the bindings
				// changed, so they are saved when Options closes.
				item.Action.ReplaceCustomization(inputs);
				_buttonConfigChanged = true;
				StopButtonConfigCountdown();
			}
		}

		/// <summary>
		/// The custom game dipswitches, shown with the local profile's values. MenuActionStart saves
		/// them and starts the game; Back returns to the arcade menu.
		/// </summary>
		public void StateCustomGameConfig(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Constructor:
					_customGameConfigSelection.Parent.Visible = true;
					// Rows are refreshed from the stored profile and the dirty flag is cleared, so
					// only edits made on this visit are saved.
					_customGameConfigMenu.RefreshSettingValues(_customGameConfigSelection);
					_customGameConfigMenu.HasChanged = false;
					_customGameConfigSelection.ResetSelection();
					_customGameConfigSelection.CursorColor = GameColors.GetMenuSelectionColor(_customGameConfigSelection.Selection);
					_customGameConfigMenu.Show(Controller, _customGameConfigSelection);
					_menu.Focus = _customGameConfigSelection;
					RefreshCustomGameConfigDescription();
					ActiveButtons = MenuButtons.Accept | MenuButtons.Back | MenuButtons.MenuStart;
					break;
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					_menusBackTouchButton.Visible = true;
					_menusBackTouchButton.Position2D = new Microsoft.Xna.Framework.Vector2(435, 225);
					_menusBackTouchButton.Interactable = !GameContextManager.Singleton.MultiDash.HasFocus;
					// Touch users get an accept button. The lock shows while the purchase is
					// missing, and in that case MenuActionStart opens the purchase menu.
					_customGameAcceptTouch.Visible = Controller != null && Controller.GetControllerType() == ParisInputType.Touch;
					_customGameLock.Visible = !BuyIAP.HasUnlockedIAP();
					if (_customGameConfigSelection.HasChanged)
					{
						RefreshCustomGameConfigDescription();
					}
					break;
				case global::Paris.System.FSM.FSM.StateStep.Destructor:
					_customGameConfigSelection.Parent.Visible = false;
					_customGameAcceptTouch.Visible = false;
					_customGameLock.Visible = false;
					ActiveButtons = MenuButtons.Accept | MenuButtons.Back;
					_menu.Focus = null;
					break;
			}
		}

		/// <summary>
		/// Ticks and renders the crystal collection overlay; when it hides itself, the menu fades
		/// back to the main list.
		/// </summary>
		public void StateCrystalCollection(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case global::Paris.System.FSM.FSM.StateStep.Tick:
					_crystalCollection.Tick(deltaTime);
					if (_crystalCollection.Hidden)
					{
						_nextState = MainMenuStates.MainMenu;
						_fsm.ChangeState((int)MainMenuStates.FadeToSection);
					}
					break;
				case global::Paris.System.FSM.FSM.StateStep.Render:
					_crystalCollection.Render();
					break;
			}
		}
	}
}
