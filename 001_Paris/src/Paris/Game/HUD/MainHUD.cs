/*
 * Drives the in-game heads-up display and pause layer. Init loads one HUD menu layout and pulls
 * every control out of it by name, Reset returns them to a level-start state, and Tick and Render
 * run them every frame. A finite state machine moves between idle play, the pause menu with its
 * options and move-list screens, a popup wait, the level completion screen and a post-credit
 * cutscene; the Paused setter, Cancel and the menu callbacks choose the transitions. Game messages
 * feed timed popups (challenge updates, power-level rewards, survival perks), boss health gauges
 * and the completion flow, and challenge and power-level popups that arrive while one is on screen
 * wait in queues. On the host the class also decides game over and leaving the stage, sending
 * context messages that clients replay through ReadContextMessage, and boss gauges reach clients
 * through the network game sync.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using CalteRia;
using Engine = CalteRia;
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.System;
using CalteRia.System.Input;
using CalteRia.Controller;
using CalteRia.Scene;
using CalteRia.Context;
using CalteRia.Cutscenes;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.Scene.HUD;
using CalteRia.System.AssetPacks;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using static CalteRia.System.Popup;
using CalteRia.Save;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using Paris.Game.Data;
using Paris.Game.Actor;
using Paris.Game.Actor.Camera;
using Paris.Game.System;
using Paris.Game.System.Progression;
using Paris.Game.Menu;
using Paris.Game.Menu.Control;
using Paris.Game.Controller;
using CalteRia.Gameplay;
using Paris.System.FSM;
using Paris.System;
using Paris.System.Helper;
using Paris.System.Input;
using Paris.System.Utilities;

namespace Paris.Game.HUD
{
    /// <summary>
    /// Implements IHUDWithRadicalModeHUD by exposing the RadicalModeHUD it creates in its field
    /// initializer. Tick advances that HUD only while it is open and no freeze frame is running,
    /// and Render draws it only while it is open.
    /// </summary>
    public class MainHUD : GameHUD, IHUDWithRadicalModeHUD
    {
        /// <summary>
        /// Seconds between detecting game over and switching context outside Survival. In Survival,
        /// Tick sets the delay to zero and waits for the survival game-over sequence to report it
        /// is done instead.
        /// </summary>
        public const float DELAY_GAMEOVER       = 2.0f;
        
        /// <summary>
        /// Size of both challenge label arrays. Init looks up controls named Challenge1 to
        /// Challenge3 plus their Value siblings, and the pause screen fills at most this many rows
        /// even if a stage defines more challenges.
        /// </summary>
        const int   CHALLENGE_MAX_COUNT         = 3;
        /// <summary>
        /// Seconds the title-only reminder stays up when ShowChallengeUpdate is called with null at
        /// level start; real challenge updates use CHALLENGE_UPDATE_SHOWN_TIME instead.
        /// </summary>
        const float CHALLENGE_LEVEL_START_REMINDER_SHOWN_TIME   = 8.0f;
        const float CHALLENGE_UPDATE_SHOWN_TIME = 5.0f;
        /// <summary>
        /// Compile-time switch for badge placement. While it is true, PlaceChallengeUpdateBadge
        /// always takes its bottom branch and the description text is pushed right by
        /// CHALLENGE_BADGE_BOTTOM_DESC_PADDING_X; the beside-the-title branch runs only if this is
        /// set to false.
        /// </summary>
        const bool  CHALLENGE_HUD_BOTTOM_BADGE  = true;
        const float CHALLENGE_BADGE_BOTTOM_DESC_PADDING_X   = 20.0f;
        /// <summary>
        /// Animation names played on the challenge badge: notification for plain updates, and
        /// completed or failed when the update info carries those flags.
        /// </summary>
        const string CHALLENGE_BADGE_ANIM_NOTIFICATION      = "Notification";
        const string CHALLENGE_BADGE_ANIM_COMPLETED         = "Completed";
        const string CHALLENGE_BADGE_ANIM_FAILED            = "Failed";

        /// <summary>
        /// Status strings for the pause-screen challenge rows, picked by GetChallengeStatusString
        /// when a challenge has no counted progress to show.
        /// </summary>
        static readonly LocID LOCID_CHALLENGE_INPROGRESS    = new LocID("mnuChallengeInProgress");
        static readonly LocID LOCID_CHALLENGE_COMPLETED     = new LocID("mnuChallengeCompleted");
        static readonly LocID LOCID_CHALLENGE_FAILED        = new LocID("mnuChallengeFailed");
        /// <summary>
        /// Badge offsets for the two placements chosen by CHALLENGE_HUD_BOTTOM_BADGE; the
        /// beside-title offset is added after the measured title width.
        /// </summary>
        static readonly Vector2 CHALLENGE_BADGE_OFFSET_BESIDE_TITLE = new Vector2(8, -10);
        static readonly Vector2 CHALLENGE_BADGE_BOTTOM_OFFSET = new Vector2(8, -4);

        /// <summary>
        /// Challenge popup motion: it starts 8 units along +Y from its rest position and eases back
        /// over 0.3 s, while its alpha ramps up over the first 0.24 s and down over the last 0.16 s
        /// of its shown time.
        /// </summary>
        const float CHALLENGE_MOVE_DURATION     = 0.3f;
        const float CHALLENGE_MOVE_OFFSET_Y     = 8.0f;
        const float CHALLENGE_PRESS_BUTTON_REMINDER_TIME    = 1.0f;
        const float CHALLENGE_FADE_IN_DURATION  = 0.24f;
        const float CHALLENGE_FADE_OUT_DURATION = 0.16f;

        /// <summary>
        /// Sound cues for the survival crystal effects: a shard spawning, a crystal acquired for
        /// the first time, the start of the crystal spiral, and the portal collapse at survival
        /// game over.
        /// </summary>
        static readonly SoundID CRYSTAL_SHARD_PORTAL_SPAWN_SOUND    = new SoundID("CrystalShard_PortalSpawn");
        static readonly SoundID CRYSTAL_ACQUIRED_SOUND              = new SoundID("CrystalShard_Complete");
        static readonly SoundID CRYSTAL_SPIRAL_START_SOUND          = new SoundID("CrystalSpiral");
        static readonly SoundID SURVIVAL_GAME_OVER_COLLAPSE_SOUND   = new SoundID("SurvivalGameOver");

        /// <summary>
        /// Power-level popup lengths picked by GetCurrentPowerLevelUpShownTime from how many popups
        /// are still queued, so a backlog is shown faster.
        /// </summary>
        const float POWER_LEVEL_UP_SHOWN_TIME   = 5.0f;
        const float POWER_LEVEL_UP_MORE_ITEMS_SHOWN_TIME    = 2.5f;
        const float POWER_LEVEL_UP_MANY_ITEMS_SHOWN_TIME    = 1.0f;

        /// <summary>
        /// Slide and fade timings shared by the power-level popup, the survival perk popup and the
        /// dimension name slide.
        /// </summary>
        const float POWER_LEVEL_UP_MOVE_DURATION    = 0.3f;
        const float POWER_LEVEL_UP_MOVE_OFFSET_Y    = 8.0f;

        const float POWER_LEVEL_UP_FADE_IN_DURATION = 0.24f;
        const float POWER_LEVEL_UP_FADE_OUT_DURATION    = 0.16f;

        /// <summary>
        /// Go-arrow nag timings: 0.35 s after the arrow unlocks, 3.5 s after the camera last moved,
        /// then flashes 0.7 s apart; after every third flash the gap becomes 3 s before the cycle
        /// restarts.
        /// </summary>
        const float GO_ARROW_UNLOCK_NAG_DELAY           = 0.35f;
        const float GO_ARROW_INITIAL_NAG_DELAY          = 3.5f;
        const float GO_ARROW_REPEAT_NAG_DELAY           = 0.7f;
        const int   GO_ARROW_REPEAT_NAG_COUNT           = 3;
        const float GO_ARROW_REPEAT_NAG_EXTRA_DELAY     = 3.0f;
        /// <summary>
        /// Voice line played with the go arrow, at most once per unlock because m_GoPlayedVO is
        /// reset only when the arrow becomes unlocked again.
        /// </summary>
        static readonly SoundID GO_VO_SOUND             = new SoundID(@"VO\GoMessage");

        /// <summary>
        /// Vote timer pulse parameters passed to MenuTextSpecialEffect.Start. The scale is base
        /// plus (1 - ratio) times the add value, so a ratio of 1 gives 1.5 and a ratio of 0 gives
        /// 2.5.
        /// </summary>
        const float TEXT_ANIM_FLASH_DURATION            = 0.03f;
        const float TEXT_ANIM_EFFECT_DURATION           = 0.24f;
        const float TEXT_ANIM_EFFECT_SCALE_BASE         = 1.5f;
        const float TEXT_ANIM_EFFECT_SCALE_ADD          = 1.0f;

        /// <summary>
        /// Latch set the first time ShouldGameOver returns true and cleared only by Reset; while
        /// set, ShouldGameOver returns false so the game-over path starts once per level.
        /// </summary>
        bool m_CalledGameOver = false;

        /// <summary>
        /// Survival and the other modes each own a separate pair of gauge controls. The mode is
        /// read on every access, so Reset, network sync, layout and boss messages all work on the
        /// pair for the current mode only.
        /// </summary>
        List<BossGauge> CurrentBossGauges => GameInfo.Singleton.GameMode == GameMode.Survival ? m_SurvivalBossGauges : m_BossGauges;

        /// <summary>
        /// The loaded HUD menu layout. Every control field below is a child fetched from it by name
        /// in Init, and Uninit sets it to null.
        /// </summary>
        GameMenu m_Hud;
        /// <summary>
        /// Character-selection panels in game mode. It gets the first look at every context message
        /// and every processed message, it owns the panels whose last slot moves the pause button,
        /// and it decides whether everyone is game over.
        /// </summary>
        CharacterSelectionContainer m_CharContainer;

        /// <summary>
        /// Group of in-play HUD elements hidden while the pause screen is shown and shown again
        /// when leaving pause for Idle or entering the completion HUD.
        /// </summary>
        GroupControl m_UnpausedGroup;
        SelectionMenuControl m_PauseMenuSelection;
        SelectionMenuControl m_OptionsSelection;

        MenuObject m_PauseTitle;
        MenuObject m_OptionsTitle;
        MenuObject m_MoveListTitle;

        SelectionMenuControl m_MovesListSelection;
        /// <summary>
        /// Options screen logic bound to m_OptionsSelection in Init; its HaveChanged flag decides
        /// whether leaving the options state requests a settings save.
        /// </summary>
        Options m_Options = new Options();
        ColoredBoxControl m_PauseMenu;
        GroupControl m_ChallengesOverview;
        /// <summary>
        /// Parallel arrays indexed by challenge slot: a title control and a status control for each
        /// of the first CHALLENGE_MAX_COUNT challenges of the stage.
        /// </summary>
        DialogControl[] m_ChallengeTitleLabels = new DialogControl[CHALLENGE_MAX_COUNT];
        MenuTextControl[] m_ChallengeValueLabels = new MenuTextControl[CHALLENGE_MAX_COUNT];

        /// <summary>
        /// Set once the level-start challenge reminder has been shown; Reset clears it so each
        /// level shows the reminder once.
        /// </summary>
        bool m_ChallengeLevelStartReminderShown = false;
        /// <summary>
        /// Set when a LevelCompleted message arrives and cleared by FinishLevelComplete; while set,
        /// CanMenuPause is false.
        /// </summary>
        bool m_LevelCompleted = false;

        MenuTextControl m_SecretsValue;

        GroupControl m_CustomGameOverview;
        AnimatedObjectControl m_CustomGameBadge;
        NinePatchControl m_CustomGameBackground;
        MenuTextControl m_CustomGameTitle;
        global::Paris.Game.Menu.Control.CustomGameSummary m_CustomGameSummary;

        GroupControl m_ChallengeUpdateGroup;
        MenuTextControl m_ChallengeUpdateTitle;
        TouchButtonControl m_PauseIndicator;
        MenuTextControl m_ChallengeUpdateText;
        AnimatedObjectControl m_ChallengeUpdateBadge;
        /// <summary>
        /// m_ChallengeUpdateTimer counts down the remaining shown time and
        /// m_ChallengeUpdateAnimateTimer counts up from zero since the popup appeared; together
        /// they drive the slide and the fade.
        /// </summary>
        float m_ChallengeUpdateTimer;
        float m_ChallengeUpdateAnimateTimer;
        /// <summary>
        /// Challenge updates received while a popup is still on screen; TickChallengeUpdate shows
        /// the next one when the current popup's timer runs out.
        /// </summary>
        Queue<ChallengeUpdateMessageExtraInfo> m_ChallengeUpdateQueue = new();

        /// <summary>
        /// Same countdown and count-up pair as the challenge popup, used for the power-level popup.
        /// </summary>
        float m_PowerLevelUpTimer;
        float m_PowerLevelUpAnimateTimer;

        AnimatedObjectControl m_Timer;
        MenuTextControl m_TimerText;
        /// <summary>
        /// Rest position of the timer label, kept so UpdateTimerTime can shift it left for times of
        /// an hour or more and restore it otherwise.
        /// </summary>
        Vector2 m_TimerTextStartPos = Vector2.Zero;
        MenuTextControl m_TimerTime;
        MenuTextControl m_DifficultyArcade;
        MenuTextControl m_DifficultyValueArcade;
        MenuTextControl m_DifficultyStory;
        MenuTextControl m_DifficultyValueStory;
        /// <summary>
        /// One power-level portrait and one value sprite per possible player, filled in Init from
        /// controls named PowerLevel0 upward.
        /// </summary>
        List<AnimatedObjectControl> m_PowerLevel = new List<AnimatedObjectControl>();
        List<AnimatedObjectControl> m_PowerLevelValue = new List<AnimatedObjectControl>();
        MenuTextControl m_PowerLevelTitle;
        AnimatedObjectControl m_PowerLevelBar;
        /// <summary>
        /// Stage time shown by the last timer refresh; it starts at -1 so a stage time of exactly 0
        /// still differs and the first refresh is not skipped.
        /// </summary>
        float m_LastTimerUpdate = -1f;

        CompletionHUD m_CompletionHUD = new CompletionHUD();
        /// <summary>
        /// Request flag set by ShowCompletionHUD; Tick enters the completion state once
        /// CanShowCompletionHUD allows it, then clears the flag.
        /// </summary>
        bool m_ShowCompletionHUD;

        RadicalModeHUD m_RadicalModeHUD = new RadicalModeHUD();

        /// <summary>
        /// Reads m_VoteTimer, which is assigned in Init, so this must not be used before Init.
        /// </summary>
        public bool IsVoteTimerVisible => m_VoteTimer.Visible;

        public RadicalModeHUD RadicalModeHUD => m_RadicalModeHUD;

        /// <summary>
        /// Set from outside while the survival fade runs; while true, CanMenuPause is false. Reset
        /// clears it.
        /// </summary>
        public bool IsInSurvivalFade { get; set; }

        /// <summary>
        /// Set from outside during the survival game-over sequence; while true, CanMenuPause is
        /// false. Reset does not clear it.
        /// </summary>
        public bool IsInSurvivalGameOver { get; set; }

        /// <summary>
        /// Mirrors the owner into m_Hud.Controller so the HUD menu reads input from the player who
        /// paused; the null check covers calls before Init or after Uninit.
        /// </summary>
        public override MenuController PauseOwner
        { get => base.PauseOwner; set { base.PauseOwner = value; if (m_Hud != null) m_Hud.Controller = value; } }

        public override bool DisableInput
        {
            // Input is also blocked while the multi-dash overlay has focus or a popup is visible,
            // so the pause menu and the join check in Tick ignore presses made for those overlays.
            get => 
                base.DisableInput || 
                GameContextManager.Singleton != null && GameContextManager.Singleton.MultiDash != null && GameContextManager.Singleton.MultiDash.HasFocus ||
                ContextManager.Singleton != null && ContextManager.Singleton.Popup != null && ContextManager.Singleton.Popup.Visible;
        }

        public override bool Paused
        {
            get => base.Paused;
            // Every change of the pause flag goes through here and moves the FSM: true enters
            // Paused, false enters Idle.
            set
            {
                base.Paused = value;

                // An owner is chosen only when none is set, so a player who paused keeps control
                // of the menu; with no owner and no local host player, PauseOwner stays null.
                if (value)
                {
                    // Find an owner
                    if (PauseOwner == null && PlayerManager.Singleton.LocalHostPlayer != null)
                        PauseOwner = (MenuController)PlayerManager.Singleton.LocalHostPlayer.Controller;

                    // Clears each scene player's menu-pause back buffer before the state change,
                    // on the way into pause and again on the way out.
                    ClearAllMenuPauseBackBuffers();
                    _fsm.ChangeState((byte)States.Paused);
                }
                else
                {
                    ClearAllMenuPauseBackBuffers();
                    // Unpausing drops the owner, so the next pause picks an owner again.
                    PauseOwner = null;
                    _fsm.ChangeState((byte)States.Idle);
                }
            }
        }

        /// <summary>
        /// The completion screen counts as being in a menu even though it is not a pause state.
        /// </summary>
        public override bool InMenu => base.InMenu || _fsm.IsInState((byte)States.CompletionHUD);

        /// <summary>
        /// Pausing is refused while the radical mode HUD is open, while already paused, during the
        /// completion screen or post-credit cutscene, after a level completes, and during the
        /// survival fade or game over.
        /// </summary>
        public override bool CanMenuPause =>
            base.CanMenuPause &&
            !m_RadicalModeHUD.IsOpen &&
            !_fsm.IsInState((byte)States.Paused) &&
            !_fsm.IsInState((byte)States.CompletionHUD) &&
            !_fsm.IsInState((byte)States.PostCreditCutscene) &&
            !m_LevelCompleted &&
            !IsInSurvivalFade && !IsInSurvivalGameOver;


        // PostCreditCutscene
        public string PostCreditCutscene { get; set; } = "";

        /// <summary>
        /// FSM state IDs, cast to byte for every FSM call, so values must stay below 256. AddStates
        /// registers one handler per value in this same order.
        /// </summary>
        enum States : int
        {
            Idle = 0,
            Paused,
            Options,
            MovesList,
            CompletionHUD,
            PostCreditCutscene,
            WaitForPopup
        }

        /// <summary>
        /// Context message IDs this HUD adds on top of the character container's own messages. They
        /// are cast to CharacterSelectionContextMessage when sent, and ReadContextMessage only sees
        /// them if m_CharContainer does not claim the value first, so they must not collide with
        /// values that container handles.
        /// </summary>
        enum ContextMessages
        {
            ConfirmedCompletionHUD = 9,
            ReturnToMap = 10,
            GameOver = 11
        };

        /// <summary>
        /// Pause menu entries. Init adds one item per value in enum order, so each value equals its
        /// item's index in m_PauseMenuSelection.Items, which StatePaused relies on to hide entries.
        /// </summary>
        enum PauseMenuSelection : int
        {
            Resume = 0,
            Options,
            MoveList,
            Leave,
            ReturnToMap,
            ReturnToMainMenu,
            Helpshift
        }


        /// <summary>
        /// Builds the whole HUD from one layout. Each lookup uses an explicit cast, so a control
        /// with a different type in the layout throws here. Run once before Reset, which assumes
        /// every field below is set.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Load and init the layout first; every lookup below searches inside it.
            m_Hud = ContextManager.Singleton.LoadContent<GameMenu>(@"Menu\Project\HUD");
            m_Hud.Init();

            m_CharContainer = new CharacterSelectionContainer(m_Hud, CharacterSelectMode.Game);

            m_UnpausedGroup = (GroupControl)m_Hud.GetMenuObjectByName("UnpausedGroup");
            m_PauseMenu = (ColoredBoxControl)m_Hud.GetMenuObjectByName("PauseMenu");
            m_PauseMenu.Visible = false;

            m_PauseTitle = m_Hud.GetMenuObjectByName("PauseTitle");
            m_PauseMenuSelection = (SelectionMenuControl)m_Hud.GetMenuObjectByName("PauseSelection");

            m_OptionsTitle = m_Hud.GetMenuObjectByName("OptionsTitle");
            m_OptionsTitle.Visible = false;

            m_OptionsSelection = (SelectionMenuControl)m_Hud.GetMenuObjectByName("OptionsSelection");

            // The options list is filled for the pause-menu scheme, and its back entry routes to
            // Cancel, which in the Options state checks for language changes before returning to
            // the pause menu.
            m_Options.Init();
            m_Options.SetupOptions(Options.MenuSchemes.PauseMenu, m_OptionsSelection);
            m_Options.BackToMainSelected += BackFromOptionsSelected;

            m_MovesListSelection = (SelectionMenuControl)m_Hud.GetMenuObjectByName("MoveListSelection");
            // One move-list entry per MovesTypes name, in enum order.
            foreach (string s in Enum.GetNames(typeof(MovesTypes)))
                m_MovesListSelection.Add(new MoveListSelectionItem(s));

            m_MoveListTitle = m_Hud.GetMenuObjectByName("MoveListTitle");
            m_MoveListTitle.Visible = false;

            // Populate the pause menu selection object
            foreach (PauseMenuSelection option in Enum.GetValues(typeof(PauseMenuSelection)))
            {
                string menuBase = option.ToString();
                LocID itemLocID = null;

                // In Survival the main menu entry is relabelled as quitting the run; every other
                // entry uses the loc key "mnu" plus its enum name, for example "mnuResume".
                if (option == PauseMenuSelection.ReturnToMainMenu && GameInfo.Singleton.GameMode == GameMode.Survival)
                    itemLocID = new LocID("mnuSurvivalQuitRun");
                else
                    itemLocID = new LocID("mnu" + menuBase);

                // Pause items use the main menu fonts and colours, with black outlines for both
                // selected and unselected text.
                TextSelectionItem item = new TextSelectionItem(itemLocID, 
                                            MainMenu.MENU_SELECTED_FONT, 
                                            GameColors.TextSelected,    
                                            GameColors.TextDeselected,
                                            GameColors.TextDisabled, false);

                item.UnselectedFont = MainMenu.MENU_UNSELECTED_FONT;
                item.DisabledFont = MainMenu.MENU_DISABLED_FONT;
                item.OutlineSelectedColor = Color.Black;
                item.OutlineUnselectedColor = Color.Black;

                // Wires each entry to its handler; values not listed here would get no callback.
                switch (option)
                {
                    case PauseMenuSelection.Resume:
                        item.SelectCallback = OnPauseResume;
                        break;
                    case PauseMenuSelection.Options:
                        item.SelectCallback = OnPauseOptions;
                        break;
                    case PauseMenuSelection.MoveList:
                        item.SelectCallback = OnShowMoveList;
                        break;
                    case PauseMenuSelection.Leave:
                        item.SelectCallback = OnPauseLeave;
                        break;
                    case PauseMenuSelection.ReturnToMap:
                        item.SelectCallback = OnReturnToMap;
                        break;
                    case PauseMenuSelection.ReturnToMainMenu:
                        item.SelectCallback = OnReturnToMainMenu;   
                        break;
                    case PauseMenuSelection.Helpshift:
                        item.SelectCallback = OnShowHelpshitFAQ;
                        break;
                }
                    
                m_PauseMenuSelection.Add(item);
            }

            // The challenge update popup starts hidden and is shown by ShowChallengeUpdate.
            m_ChallengeUpdateGroup = (GroupControl)m_Hud.GetMenuObjectByName("ChallengeUpdateGroup");
            m_ChallengeUpdateGroup.Visible = false;
            m_ChallengeUpdateTitle = (MenuTextControl)m_Hud.GetMenuObjectByName("ChallengeUpdateTitle");
            m_PauseIndicator = (TouchButtonControl)m_Hud.GetMenuObjectByName("PauseIndicator");
            m_ChallengeUpdateText   = (MenuTextControl)m_Hud.GetMenuObjectByName("ChallengeUpdateText");
            m_ChallengeUpdateBadge  = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("ChallengeUpdateBadge");

            m_ChallengesOverview = (GroupControl)m_Hud.GetMenuObjectByName("ChallengesOverview");

            // Control names are 1-based while array slots are 0-based: slot 0 reads Challenge1 and
            // Challenge1Value.
            for (int i = 0; i < CHALLENGE_MAX_COUNT; ++i)
            {
                m_ChallengeTitleLabels[i] = (DialogControl)m_Hud.GetMenuObjectByName("Challenge" + (i + 1));
                m_ChallengeValueLabels[i] = (MenuTextControl)m_Hud.GetMenuObjectByName("Challenge" + (i + 1) + "Value");
            }

            m_CustomGameOverview = (GroupControl)m_Hud.GetMenuObjectByName("CustomGameOverview");
            m_CustomGameBadge    = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("CustomGameBadge");
            m_CustomGameBackground = (NinePatchControl)m_Hud.GetMenuObjectByName("CustomGameBackground");
            m_CustomGameTitle    = (MenuTextControl)m_Hud.GetMenuObjectByName("CustomGameTitle");
            m_CustomGameSummary  = (global::Paris.Game.Menu.Control.CustomGameSummary)m_Hud.GetMenuObjectByName("CustomGameSummary");
            // The custom game summary is bound to the profile active at Init and sized to fit its
            // background here; the overview is shown only from StatePaused in custom arcade games.
            m_CustomGameSummary.Profile = CustomGameConfig.Singleton.ActiveProfile;
            m_CustomGameSummary.ResizeContainer(m_CustomGameBackground);
            m_CustomGameOverview.Visible = false;
            
            m_Timer = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("Timer");

            m_TimerTime = (MenuTextControl)m_Hud.GetMenuObjectByName("TimerTime");

            m_TimerText = (MenuTextControl)m_Hud.GetMenuObjectByName("TimerText");
            // Keep the label's layout position before any hours shift is applied.
            m_TimerTextStartPos = m_TimerText.Position2D;

            m_DifficultyArcade = (MenuTextControl)m_Hud.GetMenuObjectByName("DifficultyArcade");
            m_DifficultyValueArcade = (MenuTextControl)m_Hud.GetMenuObjectByName("DifficultyValueArcade");
            m_DifficultyStory = (MenuTextControl)m_Hud.GetMenuObjectByName("DifficultyStory");
            m_DifficultyValueStory = (MenuTextControl)m_Hud.GetMenuObjectByName("DifficultyValueStory");

            // Survival shows no difficulty; UpdateDifficulty also returns early in that mode.
            if (GameInfo.Singleton.GameMode == GameMode.Survival)
            {
                m_DifficultyArcade.Visible = false;
                m_DifficultyValueArcade.Visible = false;
                m_DifficultyStory.Visible = false;
                m_DifficultyValueStory.Visible = false;
            }

            m_PowerLevelTitle = (MenuTextControl)m_Hud.GetMenuObjectByName("PowerLevelTitle");
            m_PowerLevelBar = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("PowerLevelBar");

            // Each power-level slot has a PowerLevelValue child whose frame shows that player's
            // level.
            for (int i = 0; i < EngineSettings.Singleton.MaxPlayers; ++i)
            {
                m_PowerLevel.Add((AnimatedObjectControl)m_Hud.GetMenuObjectByName("PowerLevel" + i));
                m_PowerLevelValue.Add((AnimatedObjectControl)m_PowerLevel[i].GetChildObject("PowerLevelValue"));
            }

            m_SecretsValue = (MenuTextControl)m_Hud.GetMenuObjectByName("SecretsValue");

            m_GoArrowAnim      = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("GoArrow");

            m_GoMessage        = (MenuTitleHeader)m_Hud.GetMenuObjectByName("GoMessage");
            m_AwesomeMessage   = (MenuTitleHeader)m_Hud.GetMenuObjectByName("AwesomeMessage");
            m_DimensionsMessage = (MenuTitleHeader)m_Hud.GetMenuObjectByName("DimensionsMessage");
            m_CrystalAcquiredMessage   = (MenuTitleHeader)m_Hud.GetMenuObjectByName("CrystalAcquiredMessage");
            m_CrystalAcquiredMessage.Visible = false;
            m_ChallengeLevelIncreasedMessage = (MenuTitleHeader)m_Hud.GetMenuObjectByName("ChallengeLevelIncreasedMessage");
            m_ChallengeLevelIncreasedMessage.Visible = false;


            m_CrystalShardsGroup = (GroupControl)m_Hud.GetMenuObjectByName("SurvivalShardsGroup");
            m_CrystalShardsLeftSideGroup = (GroupControl)m_Hud.GetMenuObjectByName("SurvivalShardsLeftSide");
            m_CrystalShardsCount = (MenuTextControl)m_Hud.GetMenuObjectByName("SurvivalShardsCount");
            // Width of the count text as laid out, used by SetCrystalShardsCount as the baseline
            // for shifting the left side group.
            m_CrystalShardsCountDefaultTextSize = m_CrystalShardsCount.GetSize().X;
            m_CrystalShardsIcon  = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("SurvivalShardsIcon");
            m_CrystalShardsGauge = (AnimatedGaugeBar)m_Hud.GetMenuObjectByName("SurvivalShardsGaugeBar");
            m_PerkDurationGauge  = (AnimatedGaugeBar)m_Hud.GetMenuObjectByName("SurvivalPerkGaugeBar");
            m_PerkIcon           = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("SurvivalPerkIcon");
            m_PerkGroup          = (GroupControl)m_Hud.GetMenuObjectByName("SurvivalPerkGroup");

            // The vote timer pulses through a text effect attached to it; Tick advances the effect
            // only while the timer is visible.
            m_VoteTimer          = (MenuTitleHeader)m_Hud.GetMenuObjectByName("VoteTimer");
            m_VoteTimerEffect    = new MenuTextSpecialEffect();
            m_VoteTimerEffect.Add(m_VoteTimer);

            // The four shard lists are index-aligned and presized to the pool size, so slot i of
            // controls, speeds, VFX controls and timers belong to the same shard.
            m_CrystalShardRewardControls.Capacity = GameSettings.Singleton.SurvivalCrystalShardsLarge;
            m_CrystalShardRewardSpeeds.Capacity = m_CrystalShardRewardControls.Capacity;
            m_CrystalShardRewardVFXControls.Capacity = m_CrystalShardRewardControls.Capacity;
            m_CrystalShardRewardTimers.Capacity = m_CrystalShardRewardControls.Capacity;

            // Builds a fixed pool of SurvivalCrystalShardsLarge shard sprites, each with a
            // matching VFX sprite, speed and palette timer; all start hidden and are added to the
            // HUD so it draws them. SpawnCrystalShardReward cycles through this pool.
            for (int i = 0; i < GameSettings.Singleton.SurvivalCrystalShardsLarge; ++i)
            {
                m_CrystalShardRewardControls.Add(new AnimatedObjectControl());
                m_CrystalShardRewardControls[i].AnimationPath = @"2d\Animations\HUD\SurvivalRewards\Crystal\Crystal";
                m_CrystalShardRewardControls[i].StartAnim = new Engine.Graphics.Animations.AnimationID("Crystalshard");
                m_CrystalShardRewardControls[i].Init();
                m_CrystalShardRewardControls[i].Reset();
                m_CrystalShardRewardControls[i].Visible = false;
                m_CrystalShardRewardSpeeds.Add(Vector2.Zero);

                m_CrystalShardRewardVFXControls.Add(new AnimatedObjectControl());
                m_CrystalShardRewardVFXControls[i].AnimationPath = @"2d\Animations\FX\Revive\Revive";
                m_CrystalShardRewardVFXControls[i].Init();
                m_CrystalShardRewardVFXControls[i].Reset();
                m_CrystalShardRewardVFXControls[i].Visible = false;

                m_Hud.Add(m_CrystalShardRewardControls[i]);
                m_Hud.Add(m_CrystalShardRewardVFXControls[i]);

                m_CrystalShardRewardTimers.Add(0.0f);
            }

            // The spin trail pool used by StartCrystalSpin is created only outside the editor.
            if (!ContextManager.Singleton.EditorMode)
                GameObjectPoolManager.Singleton.AddPool(@"FX\SurvivalCrystalSpinTrail", 1, true);

            m_ReturnHomeFrame   = (NinePatchControl)m_Hud.GetMenuObjectByName("SurvivalReturnHome");
            m_ReturnHomeFrame.Visible = false;

            m_TravelDeeperFrame = (NinePatchControl)m_Hud.GetMenuObjectByName("SurvivalTravelDeeper");
            m_TravelDeeperFrame.Visible = false;

            m_ReturnHomeText    = (MenuTextControl)m_Hud.GetMenuObjectByName("SurvivalReturnHomeText");
            m_ReturnHomeText.Visible = false;

            m_TravelDeeperText  = (MenuTextControl)m_Hud.GetMenuObjectByName("SurvivalTravelDeeperText");
            m_TravelDeeperText.Visible = false;

            // Button prompts are anchored 9 units in from the far corner of the game resolution,
            // with uppercase labels.
            SetupButtonDisplay(
                EngineSettings.Singleton.GameResolution + new Vector2(-9, -9),
                Engine.Menu.TextCase.Uppercase);

            ButtonDisplay.Icons.AnimationSetPath = @"2d\Animations\Menu\Common\Icons\Icons";
            ButtonDisplay.Icons.Init();

            // Accept and cancel prompts are set up only when the local host uses a non-touch
            // controller; touch players get on-screen buttons instead.
            if (PlayerManager.Singleton.LocalHostPlayer != null && 
                PlayerManager.Singleton.LocalHostPlayer.Controller != null && 
                PlayerManager.Singleton.LocalHostPlayer.Controller.GetControllerType() != ParisInputType.Touch)
            {
                ButtonDisplay.ActiveButtons = MenuButtons.Accept | MenuButtons.Cancel;
                ButtonDisplay.SetIcon(MenuButtons.Accept, "OkWhite");
                ButtonDisplay.SetIcon(MenuButtons.Cancel, "BackWhite");
            }

            // Two standard boss gauges, BossName1 and BossName2, each with its background, tip and
            // front and back bars as children of the name control; they start empty and hidden.
            for (int i = 0; i < 2; ++i)
            {
                BossGauge g = new BossGauge();
                g.Name = (MenuTextControl)m_Hud.GetMenuObjectByName("BossName" + (i + 1));
                g.NameBackground = (TiledAnimatedObjectControl)g.Name.GetChildObject("BossNameBackground");
                g.NameBackgroundTip = (AnimatedObjectControl)g.Name.GetChildObject("BossNameBackgroundTip");
                g.BackGauge = (AnimatedGaugeBar)g.Name.GetChildObject("BossBackGaugeBar");
                g.Gauge = (AnimatedGaugeBar)g.Name.GetChildObject("BossGaugeBar");
                g.Name.Text = null;
                g.Name.Visible = false;

                m_BossGauges.Add(g);
            }

            // Two survival boss gauges with the same parts plus rank stars, used instead of the
            // standard pair when the mode is Survival.
            for (int i = 0; i < 2; ++i)
            {
                BossGauge g = new BossGauge();
                g.Name = (MenuTextControl)m_Hud.GetMenuObjectByName("SurvivalBossName" + (i + 1));
                g.NameBackground = (TiledAnimatedObjectControl)g.Name.GetChildObject("SurvivalBossNameBackground");
                g.NameBackgroundTip = (AnimatedObjectControl)g.Name.GetChildObject("SurvivalBossNameBackgroundTip");
                g.Rank2Star = (AnimatedObjectControl)g.Name.GetChildObject("SurvivalBossNameRank2Star");
                g.Rank3Star = (AnimatedObjectControl)g.Name.GetChildObject("SurvivalBossNameRank3Star");
                g.BackGauge = (AnimatedGaugeBar)g.Name.GetChildObject("SurvivalBossBackGaugeBar");
                g.Gauge = (AnimatedGaugeBar)g.Name.GetChildObject("SurvivalBossGaugeBar");
                g.Name.Text = null;
                g.Name.Visible = false;

                m_SurvivalBossGauges.Add(g);
            }

            m_PowerLevelUpTitle         = (MenuTextControl)m_Hud.GetMenuObjectByName("PowerLevelUpTitle");
            m_PowerLevelUpStripe        = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("PowerLevelUpStripe");
            m_PowerLevelUpDescription   = (MenuTextControl)m_Hud.GetMenuObjectByName("PowerLevelUpDesc");
            m_PowerLevelUpPlayer        = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("PowerLevelPlayer");
            m_PowerLevelUpDetails       = (DialogControl)m_Hud.GetMenuObjectByName("PowerLevelUpDetails");

            m_SurvivalPerkTitle         = (MenuTextControl)m_Hud.GetMenuObjectByName("SurvivalPerkTitle");
            m_SurvivalPerkStripe        = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("SurvivalPerkStripe");
            m_SurvivalPerkDescription   = (MenuTextControl)m_Hud.GetMenuObjectByName("SurvivalPerkDesc");
            m_SurvivalPerkDetails       = (DialogControl)m_Hud.GetMenuObjectByName("SurvivalPerkDetails");

            m_SurvivalPortalCollapseHole    = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("SurvivalPortalCollapseHole");
            m_SurvivalPortalCollapseOverlay = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("SurvivalPortalCollapseOverlay");

            m_SurvivalArenaModifierGroup = (GroupControl)m_Hud.GetMenuObjectByName("ArenaModifierGroup");
            m_SurvivalArenaModifierName = (MenuTextControl)m_Hud.GetMenuObjectByName("ArenaModifierName");
            m_SurvivalArenaModifierBG = (TiledAnimatedObjectControl)m_Hud.GetMenuObjectByName("ArenaModifierBG");
            m_SurvivalArenaModifierBGLeft = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("ArenaModifierBGLeft");
            m_SurvivalArenaModifierBGRight = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("ArenaModifierBGRight");
            m_SurvivalArenaModifierWarningLeft = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("ArenaModifierWarningLeft");
            m_SurvivalArenaModifierWarningRight = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("ArenaModifierWarningRight");

            // The completion HUD and radical mode HUD are set up after the main layout because the
            // radical mode HUD is given m_Hud to attach to.
            m_CompletionHUD.Init();

            m_RadicalModeHUD.Setup(m_Hud);
            m_RadicalModeHUD.Init();

            m_BalloonMiniGameTitle = (AnimatedObjectControl)m_Hud.GetMenuObjectByName("BalloonMiniGameTitle");
            m_BalloonMiniGameCountDown = (MenuTitleHeader)m_Hud.GetMenuObjectByName("BalloonMiniGameCountdown");
            m_BalloonMiniGameTitle.Visible = false;

            // The touch pause button pauses through the context manager with the current owner;
            // the 35-unit offset is applied by Tick when the last character panel is in use in a
            // networked game.
            m_PauseButton = (TouchButtonControl)m_Hud.GetMenuObjectByName("PauseButton");
            m_PauseButton.PressCallback += PauseButtonTouch;
            m_PauseButtonOffset = new Vector3(0, 35, 0);

            // On-screen arrow and back buttons for touch play; options arrows also reset the
            // list's touch state after moving.
            m_OptionArrowUpTouchButton = (TouchButtonControl)m_Hud.GetMenuObjectByName("ArrowUpTouchButtonControl");
            m_OptionArrowDownTouchButton = (TouchButtonControl)m_Hud.GetMenuObjectByName("ArrowDownTouchButtonControl");
            m_OptionArrowUpTouchButton.PressCallback += OptionArrowUp;
            m_OptionArrowDownTouchButton.PressCallback += OptionArrowDown;
            m_MoveListArrowUpTouchButton = (TouchButtonControl)m_Hud.GetMenuObjectByName("MoveListArrowUp");
            m_MoveListArrowDownTouchButton = (TouchButtonControl)m_Hud.GetMenuObjectByName("MoveListArrowDown");
            m_MoveListBackTouchButton = (TouchButtonControl)m_Hud.GetMenuObjectByName("MoveListBackButton");
            m_OptionsBackTouchButton = (TouchButtonControl)m_Hud.GetMenuObjectByName("OptionsBackButton");
            m_MoveListArrowUpTouchButton.PressCallback += MoveListArrowUp;
            m_MoveListArrowDownTouchButton.PressCallback += MoveListArrowDown;
            m_MoveListBackTouchButton.PressCallback += MoveListBack;
            m_OptionsBackTouchButton.PressCallback += OptionsBackTouch;

            // Cleared so the completion HUD's rendered flag starts false for this HUD.
            ContextManager.Singleton.CompletionHUDRendered = false;
        }

        /// <summary>
        /// Touch back from the move list; Cancel in the MovesList state returns to the pause menu.
        /// </summary>
        public void MoveListBack(TouchButtonControl control)
        {
            Cancel();
        }
        public void OptionArrowUp(TouchButtonControl control)
        {
            if (m_OptionsSelection != null)
            {
                m_OptionsSelection.MoveUp();
                m_OptionsSelection.ResetTouchableStatus();
            }
        }
        public void OptionArrowDown(TouchButtonControl control)
        {
            if (m_OptionsSelection != null)
            {
                m_OptionsSelection.MoveDown();
                m_OptionsSelection.ResetTouchableStatus();
            }
        }
        public void MoveListArrowUp(TouchButtonControl control)
        {
            if (m_MovesListSelection != null)
            {
                m_MovesListSelection.MoveUp();
            }
        }
        public void MoveListArrowDown(TouchButtonControl control)
        {
            if (m_MovesListSelection != null)
            {
                m_MovesListSelection.MoveDown();
            }
        }

        /// <summary>
        /// Pauses the current context on behalf of the current owner, which may still be null at
        /// that point.
        /// </summary>
        private void PauseButtonTouch(TouchButtonControl control)
        {
            ContextManager.PauseCurrentContext(PauseOwner);
        }

        /// <summary>
        /// Releases the layout, the shard pools, the radical mode HUD and the character panels.
        /// After this, m_Hud and m_RadicalModeHUD are null, so the HUD cannot be reset or ticked
        /// again.
        /// </summary>
        public override void Uninit()
        {
            base.Uninit();

            // The multi-dash overlay is hidden when the HUD goes away, except in the editor.
            if (!ContextManager.Singleton.EditorMode && GameContextManager.Singleton.MultiDash != null)
                GameContextManager.Singleton.MultiDash.Visible = false;

            // Pooled shard and VFX controls are uninitialised and the lists emptied, so their
            // indices no longer match the speeds list until Init rebuilds the pool.
            foreach (AnimatedObjectControl c in m_CrystalShardRewardControls)
                c.Uninit();
            m_CrystalShardRewardControls.Clear();

            foreach (AnimatedObjectControl c in m_CrystalShardRewardVFXControls)
                c.Uninit();
            m_CrystalShardRewardVFXControls.Clear();

            m_CrystalShardRewardTimers.Clear();

            if (m_RadicalModeHUD != null)
            {
                m_RadicalModeHUD.Uninit();
                m_RadicalModeHUD = null;
            }

            if (m_Hud != null)
            {
                m_Hud.Uninit();
                m_Hud = null;
            }

            if (m_CharContainer != null)
            {
                m_CharContainer.Uninit();
                m_CharContainer = null;
            }
        }

        /// <summary>
        /// Returns every element to its level-start state. It runs after Init and dereferences
        /// controls found there, so calling it first throws.
        /// </summary>
        public override void Reset()
        {
            if (GameContextManager.Singleton.MultiDash != null)
                GameContextManager.Singleton.MultiDash.Reset();

            base.Reset();

            m_Hud.Reset();
            // Pending challenge updates from the previous level are dropped.
            m_ChallengeUpdateQueue.Clear();

            // No shard is in flight at level start; UpdateCrystalShardReward skips its loop until
            // a new spawn sets this again.
            IsCrystalShardRewardActive = false;

            m_UnpausedGroup.Visible = true;
            // The number of panels follows the current player limit each time the level resets.
            m_CharContainer.MaxPlayerAllowed = GameInfo.Singleton.CurrentMaxPlayerAllowed;
            m_CharContainer.Reset();
            m_CompletionHUD.Reset();
            m_RadicalModeHUD.Reset();

            ButtonDisplay.RefreshLayout();

            m_CutsceneActive = false;
            m_ChallengeLevelStartReminderShown = false;
            m_LevelCompleted = false;
            m_GoArrowFoundPlayer = false;
            // The go arrow starts unlocked with the full 3.5 s initial delay; UpdateGoArrow
            // recomputes the lock each tick.
            m_GoArrowUnlocked = true;
            m_GoArrowCameraPosition = null;
            m_GoArrowInitialNagTimer = GO_ARROW_INITIAL_NAG_DELAY;
            m_GoArrowRepeatNagTimer = 0;
            m_GoArrowRepeatNagCount = 0;
            m_GoArrowAnim.Visible = false;
            // Decided once per reset from the scene: the go arrow appears only in levels without
            // an auto-scroll controller, with at least one waypoint container, and outside
            // Survival.
            m_GoArrowCanBeDisplayed = !Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().Any() && Scene2d.Active.GetGameObjectsOfType<WaypointContainer>().Any() && !GameInfo.Singleton.GameMode.Equals(GameMode.Survival);
            m_GoMessage.Visible = false;
            m_AwesomeMessage.Visible = false;
            m_DimensionsMessage.Visible = false;
            m_CrystalAcquiredMessage.Visible = false;
            m_ChallengeLevelIncreasedMessage.Visible = false;

            m_CrystalShardsGroup.Visible = false;
            m_PerkGroup.Visible = false;
            m_VoteTimer.Visible = false;
            m_LastVoteTimerValue = null;
            // Stops both collapse animations and clears their shake offsets.
            StopSurvivalPortalCollapse();

            m_ShowCompletionHUD = false;

            m_PostCreditCutsceneStarted = false;

            m_BalloonMiniGameTitle.Visible = false;

            m_PowerLevelUpQueue.Clear();

            m_CalledGameOver = false;

            // No post-credit cutscene until one is set for the new level.
            PostCreditCutscene = "";

            m_PowerLevelUpStripe.Visible = false;
            m_SurvivalPerkStripe.Visible = false;

            m_SurvivalArenaModifierGroup.Visible = false;

            // Only the gauge pair for the current mode is cleared; the other pair keeps its state.
            foreach (BossGauge g in CurrentBossGauges)
            {
                g.Name.Text = null;
                g.Name.Visible = false;
                g.ShakeTimer = 0;
                g.ShakeDirection = false;
                g.FlashTimer = 0;
            }

            // IsInSurvivalGameOver is left as it is; only the fade flag is cleared here.
            IsInSurvivalFade = false;

            _fsm.SetState((byte)States.Idle);
        }

        /// <summary>
        /// Text controls are asked to refresh after a language change; the object lists are copied
        /// first so the loops walk a fixed list.
        /// </summary>
        public override void OnLanguageChanged()
        {
            base.OnLanguageChanged();

            if (m_Hud != null)
            {
                List<GameObject2d> objects = m_Hud.RecursiveObjectList.ToList();

                for (int i = 0; i < objects.Count; ++i)
                    objects[i].OnLanguageChanged();
            }

            // The pause menu's children are refreshed as a separate pass from the layout's
            // recursive list.
            if (m_PauseMenu != null)
            {
                List<GameObject2d> objects = m_PauseMenu.RecursiveChildren.ToList();

                for (int i = 0; i < objects.Count; ++i)
                    objects[i].OnLanguageChanged();
            }
        }

        /// <summary>
        /// Clears the level-completed block on pausing set by the LevelCompleted message.
        /// </summary>
        public void FinishLevelComplete()
        {
            m_LevelCompleted = false;
        }

        /// <summary>
        /// Refreshes the timer text only when it is visible and stage time has changed since the
        /// last refresh.
        /// </summary>
        protected void UpdateTimerTime()
        {
            if (m_Timer.Visible && GameInfo.Singleton.TimeInStage != m_LastTimerUpdate)
            {
                float time = GameInfo.Singleton.TimeInStage;
                // Arcade shows the whole session: the time of earlier stages is added to this
                // stage's time.
                if (GameInfo.Singleton.GameMode == GameMode.Arcade)
                {
                    time += GameInfo.Singleton.ArcadeSessionTime;
                }
                TimeSpan span = TimeSpan.FromSeconds(time);
                // Times of an hour or more need the longer format, and the label moves 20 units
                // left to make room; for example 3725.5 s shows as 01:02:05.50, while 65.25 s
                // shows as 01:05.25 with the label at its rest position.
                if (span.Hours > 0)
                {
                    m_TimerText.Position2D = m_TimerTextStartPos - new Vector2(20, 0);
                    m_TimerTime.OverrideString = string.Format(@"{0:hh\:mm\:ss\.ff}", span);
                }
                else
                {
                    m_TimerText.Position2D = m_TimerTextStartPos;
                    m_TimerTime.OverrideString = string.Format(@"{0:mm\:ss\.ff}", span);
                }
                // The cache stores stage time alone, so in Arcade a change of session time without
                // a change of stage time does not refresh the text.
                m_LastTimerUpdate = GameInfo.Singleton.TimeInStage;
            }
        }

        /// <summary>
        /// Shows the difficulty label matching the mode: Story uses its own pair, other modes use
        /// the arcade pair, and custom arcade games hide both.
        /// </summary>
        protected void UpdateDifficulty()
        {
            if (GameInfo.Singleton.GameMode == GameMode.Survival)
                return;
                
            MenuTextControl difficulty;
            MenuTextControl difficultyValue;

            if (GameInfo.Singleton.GameMode == GameMode.Story)
            {
                difficulty = m_DifficultyStory;
                difficultyValue = m_DifficultyValueStory;
                m_DifficultyArcade.Visible = false;
                m_DifficultyValueArcade.Visible = false;
            }
            else
            {
                difficulty = m_DifficultyArcade;
                difficultyValue = m_DifficultyValueArcade;
                m_DifficultyStory.Visible = false;
                m_DifficultyValueStory.Visible = false;

                if (GameInfo.Singleton.IsCustomGameMode)
                {
                    m_DifficultyArcade.Visible = false;
                    m_DifficultyValueArcade.Visible = false;
                    return;
                }
            }
            
            difficulty.Visible = true;
            difficultyValue.Visible = true;

            // Settings other than easy, normal and hard clear the value text.
            switch (GameInfo.Singleton.DifficultySetting)
            {
                case Difficulty.Easy:
                    difficultyValue.Text = new LocID("mnuEasy"); 
                    break;

                case Difficulty.Normal:
                    difficultyValue.Text = new LocID("mnuNormal");
                    break;

                case Difficulty.Hard:
                    difficultyValue.Text = new LocID("mnuHard");
                    break;

                default:
                    difficultyValue.Text = null;
                    break;
            }                      
            // The value is placed 2 units right of the label's measured width on the same line.
            difficultyValue.Position = new Vector3(difficulty.Position.X + difficulty.GetSize().X + 2, difficulty.Position.Y, 0);
        }

        private void OptionsBackTouch(TouchButtonControl control)
        {
            Cancel();
        }

        /// <summary>
        /// The options list's back entry behaves like pressing cancel.
        /// </summary>
        private void BackFromOptionsSelected(SelectionItem selection)
        {
            Cancel();
        }

        /// <summary>
        /// Registers one handler per States value, after the base class has added its own.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(StateIdle);
            _fsm.AddState(StatePaused);
            _fsm.AddState(StateOptions);
            _fsm.AddState(StateMoveList);
            _fsm.AddState(StateCompletionHUD);
            _fsm.AddState(StatePostCreditCutscene);
            _fsm.AddState(StateWaitForPopup);
        }

        /// <summary>
        /// Subscribes to the message types handled in ProcessMessage; the base class and
        /// m_CharContainer also see every message that arrives.
        /// </summary>
        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            LinkMessage((int)MessageType.CutsceneStart);
            LinkMessage((int)MessageType.CutsceneStop);
            LinkMessage((int)MessageType.Cheat);
            LinkMessage((int)GameNetworkMessageType.BossHUD);
            LinkMessage((int)GameNetworkMessageType.LevelCompleted);
            LinkMessage((int)GameMessageType.UpdateBalloonMiniGame);
            LinkMessage((int)GameNetworkMessageType.EndStage);
            LinkMessage((int)GameMessageType.ChallengeUpdate);
            LinkMessage((int)GameMessageType.PowerLevelUp);
            LinkMessage((int)GameMessageType.SurvivalShowPerkReward);
            LinkMessage((int)GameMessageType.PlayerMutationStart);
            LinkMessage((int)GameMessageType.PlayerMutationEnd);
            LinkMessage((int)GameNetworkMessageType.PlayerLoseLife);
            LinkMessage((int)GameMessageType.NotEnoughNinjaPowerPoints);
            LinkMessage((int)MessageType.PlayerSpawned);
        }

        /// <summary>
        /// Reads the message ID, lets the character container try it first, then handles this HUD's
        /// own IDs. The base reader runs at the end whether or not this HUD handled the message.
        /// </summary>
        public override bool ReadContextMessage(BinaryReader reader)
        {
            int message = reader.ReadInt32();

            // If the container consumes the message, the base reader is skipped.
            if (m_CharContainer.ReadContextMessage(reader, (CharacterSelectionContextMessage)message))
                return true;

            switch (message)
            {
                // On clients, a confirm either confirms the completion screen or, if that screen
                // is already gone, moves straight to the post-credit state unless already there.
                case (int)ContextMessages.ConfirmedCompletionHUD:
                    if (_fsm.IsInState((byte)States.CompletionHUD))
                        m_CompletionHUD.Confirm();
                    else if (!_fsm.IsInState((byte)States.PostCreditCutscene))
                        _fsm.ChangeState((byte)States.PostCreditCutscene);
                    break;

                // Clients follow the host back to the world map, clearing the current stage the
                // same way OnReturnToMap does.
                case (int)ContextMessages.ReturnToMap:
                    GameInfo.Singleton.CurrentStageData = null;
                    ContextManager.Singleton.SwitchToContext(
                        GameSettings.Singleton.GameContextWorldMap,
                        1.0f,
                        Color.Black,
                        false,
                        true);
                    break;

                // Clients reach OnGameOver here; since they are not host, OnGameOver does not send
                // the message again.
                case (int)ContextMessages.GameOver:
                    OnGameOver();
                    break;
            }

            return base.ReadContextMessage(reader);
        }

        /// <summary>
        /// Only requests the completion screen; Tick shows it once players are settled. On the
        /// host, the local host player's controller becomes the owner so that player confirms it.
        /// </summary>
        public void ShowCompletionHUD()
        {
            if (NetworkManagerBase.Singleton.IsHost && PlayerManager.Singleton.LocalHostPlayer != null)
                PauseOwner = (MenuController)PlayerManager.Singleton.LocalHostPlayer.Controller;

            m_ShowCompletionHUD = true;
        }

        public void ToggleGoMessage(bool toggle)
        {
            if (m_GoMessage != null)
            {
                m_GoMessage.Visible = toggle;
            }
        }

        public void ToggleAwesomeMessage(bool toggle)
        {
            if (m_AwesomeMessage != null)
            {
                m_AwesomeMessage.Visible = toggle;
            }
        }

        /// <summary>
        /// Showing the dimension name restarts its slide and sets its alpha to 0, so the text stays
        /// invisible until FadeDimensionName fades it in.
        /// </summary>
        public void ToggleDimensionMessage(bool toggle)
        {
            m_DimensionsMessage.Visible = toggle;
            if (toggle)
            {
                m_SurvivalDimensionNameTimer = 0.0f;
                m_DimensionsMessage.TextColor = m_DimensionsMessage.TextColor.WithAlpha(0.0f);
            }
        }
        public void ToggleCrystalAcquiredMessage(bool toggle)
        {
            if (m_CrystalAcquiredMessage != null)
            {
                m_CrystalAcquiredMessage.Visible = toggle;
            }
        }

        public void FadeCrystalAcquiredMessage(bool fadeIn)
        {
            if (m_CrystalAcquiredMessage != null)
            {
                if (fadeIn)
                    m_CrystalAcquiredMessage.FadeIn(0.5f);
                else
                    m_CrystalAcquiredMessage.FadeOut(0.5f);
            }
        }
        
        public void ToggleChallengeLevelIncreasedMessage(bool toggle)
        {
            if (m_ChallengeLevelIncreasedMessage != null)
            {
                m_ChallengeLevelIncreasedMessage.Visible = toggle;
            }
        }

        public void FadeChallengeLevelIncreasedMessage(bool fadeIn)
        {
            if (m_ChallengeLevelIncreasedMessage != null)
            {
                if (fadeIn)
                    m_ChallengeLevelIncreasedMessage.FadeIn(0.5f);
                else
                    m_ChallengeLevelIncreasedMessage.FadeOut(0.5f);
            }
        }

        /// <summary>
        /// When the shard group is shown, the icon and gauge switch to the current dimension's
        /// crystal palette.
        /// </summary>
        public void ToggleSurvivalInfo(bool toggleShards, bool togglePerk)
        {
            m_CrystalShardsGroup.Visible = toggleShards;
            if (toggleShards)
            {
                int cp = GameInfo.Singleton.SurvivalInfo.GetCurrentDimensionCrystalPalette();
                m_CrystalShardsIcon.Animator.CurrentAnimationTextureID = cp;
                m_CrystalShardsGauge.AnimatorBar.CurrentAnimationTextureID = cp;
            }
            m_PerkGroup.Visible = togglePerk;
        }

        /// <summary>
        /// Launches one shard from pos with the given speed, reusing the pool slot after the last
        /// one used. With a pool of 3, spawns use slots 0, 1, 2, 0, so a fourth spawn takes over a
        /// shard that may still be in flight.
        /// </summary>
        public void SpawnCrystalShardReward(Vector2 pos, Vector2 initialSpeed)
        {
            m_CrystalShardRewardSpeeds[m_CrystalShardRewardSpawnIndex] = initialSpeed;
            m_CrystalShardRewardControls[m_CrystalShardRewardSpawnIndex].Reset();
            m_CrystalShardRewardControls[m_CrystalShardRewardSpawnIndex].Position = pos.ToVector3();
            m_CrystalShardRewardControls[m_CrystalShardRewardSpawnIndex].Visible = true;
            // The shard first shows the last texture of its animator; after 0.15 s
            // UpdateCrystalShardReward switches it to the dimension palette.
            m_CrystalShardRewardControls[m_CrystalShardRewardSpawnIndex].Animator.CurrentAnimationTextureID = m_CrystalShardRewardControls[m_CrystalShardRewardSpawnIndex].Animator.AnimationTextureIDMax;

            m_CrystalShardRewardTimers[m_CrystalShardRewardSpawnIndex] = 0.15f;

            if (++m_CrystalShardRewardSpawnIndex >= m_CrystalShardRewardControls.Count)
                m_CrystalShardRewardSpawnIndex = 0;

            AudioManager.Singleton.PlaySound(CRYSTAL_SHARD_PORTAL_SPAWN_SOUND);

            // Makes UpdateCrystalShardReward move the shards again on the next tick.
            IsCrystalShardRewardActive = true;
        }

        public void HideAllCrystalShardSpawns()
        {
            foreach (AnimatedObjectControl c in m_CrystalShardRewardControls)
                c.Visible = false;
            foreach (AnimatedObjectControl c in m_CrystalShardRewardVFXControls)
                c.Visible = false;
        }

        /// <summary>
        /// Stops any pulse and forgets the last shown number, so the next SetVoteTimer call pulses
        /// again.
        /// </summary>
        public void ToggleVoteTimer(bool toggle)
        {
            m_VoteTimerEffect.Stop();
            m_VoteTimer.Visible = toggle;
            m_LastVoteTimerValue = null;
        }

        /// <summary>
        /// Sets the title shown by the dimension message; visibility and fading are handled by
        /// ToggleDimensionMessage and FadeDimensionName.
        /// </summary>
        public void SetDimensionName(LocID dimensionsName)
        {
            m_DimensionsMessage.Title = dimensionsName;
        }

        public void FadeDimensionName(bool fadeIn)
        {
            if (fadeIn)
                m_DimensionsMessage.FadeIn(0.5f);
            else
                m_DimensionsMessage.FadeOut(0.5f);
        }

        /// <summary>
        /// Slides the dimension name from 8 units along +Y back to its rest position over 0.3 s
        /// while it is visible, using the power-level motion constants.
        /// </summary>
        void TickDimensionName(float deltaTime)
        {
            if (m_DimensionsMessage.Visible)
            {
                m_SurvivalDimensionNameTimer += deltaTime;
                Vector3 offset = (float)Easing.Sine.EaseInOut(1 - ParisMath.Clamp(m_SurvivalDimensionNameTimer / POWER_LEVEL_UP_MOVE_DURATION, 0.0f, 1.0f)) * Vector3.UnitY * POWER_LEVEL_UP_MOVE_OFFSET_Y;

                m_DimensionsMessage.Position = m_DimensionsMessage.InitialPosition + offset;
            }
        }

        /// <summary>
        /// Shows the timer rounded up and pulses the text each time the shown number changes.
        /// Adding 0.99 before truncation rounds up: 2.3 shows 3, 2.0 shows 2 and 0.005 shows 0.
        /// </summary>
        public void SetVoteTimer(float timer, float ratio)
        {
            float t = timer + 0.99f;
            int tInt = (int)t;

            if (tInt >= 0)
            {
                m_VoteTimer.TitleOverride = tInt.ToString();
            }
            else
            {
                // The cast truncates toward zero, so tInt first goes negative once the timer
                // reaches -1.99 or below, and only then is the timer hidden.
                m_VoteTimer.Visible = false;
            }

            if (!m_LastVoteTimerValue.HasValue || tInt != m_LastVoteTimerValue.Value)
            {
                // The pulse grows larger as ratio falls: ratio 0.5 gives a scale of 2.0.
                m_VoteTimerEffect.Start(
                    TEXT_ANIM_EFFECT_DURATION,
                    Color.White, Color.Black,
                    TEXT_ANIM_FLASH_DURATION,
                    Color.White, Color.Black,
                    TEXT_ANIM_EFFECT_SCALE_BASE + (1.0f - ParisMath.Clamp(ratio, 0.0f, 1.0f)) * TEXT_ANIM_EFFECT_SCALE_ADD,
                    Color.White, Color.Black,
                    1.0f);

                m_LastVoteTimerValue = tInt;
            }
        }

        /// <summary>
        /// Shifts the left side group so the count keeps its layout as digits are added. A
        /// placeholder with the same leading digits and a final 9 is measured first: count 23
        /// measures "29/max", count 5 measures "9/max". The group moves by the baseline width minus
        /// that width, then the real text replaces the placeholder.
        /// </summary>
        public void SetCrystalShardsCount(int count, int max)
        {
            int tens = count / 10;
            string shards = count > 9 ? $"{tens}9/{max}" : $"9/{max}";
            m_CrystalShardsCount.OverrideString = shards;
            float placeholderWidth = m_CrystalShardsCount.GetSize().X;
            float hideOffset = m_CrystalShardsCountDefaultTextSize - placeholderWidth;
            // The shift depends only on count / 10, so the group does not move while the last
            // digit ticks from 0 to 9.
            m_CrystalShardsLeftSideGroup.Position = m_CrystalShardsLeftSideGroup.InitialPosition + Vector3.UnitX * hideOffset;
            m_CrystalShardsCount.OverrideString = $"{count}/{max}";
            // The gauge ratio is count / max, or 0 when max is 0, set instantly with no animation
            // time.
            m_CrystalShardsGauge.SetRatio(max > 0 ? count / (float)max : 0.0f, 0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
        }

        /// <summary>
        /// Shows the dimension's crystal animation when acquired, with a sound only the first time,
        /// and falls back to the plain shard animation otherwise.
        /// </summary>
        public void SetCrystalAcquired(bool toggle, string dimensionName, bool isAcquiredForFirstTime = false)
        {
            if (toggle)
            {
                m_CrystalShardsIcon.PlayAnimation(SurvivalInfo.GetCrystalAnimation(dimensionName));
                if (isAcquiredForFirstTime)
                {
                    AudioManager.Singleton.PlaySound(CRYSTAL_ACQUIRED_SOUND);
                }
            }
            else
            {
                m_CrystalShardsIcon.PlayAnimation("Crystalshard");
            }
        }

        /// <summary>
        /// Spawns a pooled revive effect in world space relative to the camera: index 0 appears 40
        /// units right of the camera position and each next index 80 units further.
        /// </summary>
        public void PlayReviveVFXOnPlayerHUD(int index)
        {
            ParticleFX vfx = (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(@"FX\Revive", Vector3.Zero, false, false, true);
            vfx.Position = Scene2d.Active.CurrentCamera.Position + new Vector3(40 + index * 80, 20, 0.0f);
        }

        /// <summary>
        /// Starts the crystal icon spiralling toward a portal. The spin center starts on the icon's
        /// column at the portal's height, and the radius is the icon's distance from that center.
        /// UpdateCrystalSpin must then be called every frame until IsCrystalSpinFinished.
        /// </summary>
        public void StartCrystalSpin(Vector2 portalPosition)
        {
            m_CrystalShardsIcon.Position2D = m_CrystalShardsIcon.InitialPosition.ToVector2();
            m_CrystalSpinPortalPosition = portalPosition;
            m_CrystalSpinCenter = m_CrystalSpinPortalPosition.WithX(m_CrystalShardsIcon.InitialPosition.X);
            m_CrystalSpinCenter = m_CrystalSpinPortalPosition.WithX(m_CrystalShardsIcon.InitialPosition.X);
            m_CrystalSpinCircleSize = (m_CrystalSpinCenter - m_CrystalShardsIcon.Position2D).Length();
            m_CrystalSpinSpinSpeed = GameSettings.Singleton.SurvivalHUDCrystalSpinSpeed;
            m_CrystalSpinAccumulatedTime = 0.0f;
            m_CrystalSpinStartingAngle = 0;
            // The trail effect comes from the pool created in Init, and UpdateCrystalSpin moves it
            // with the icon.
            m_CrystalShardRewardSpinParticleFX = (ParticleFX)GameObjectPoolManager.Singleton.SpawnObject(@"FX\SurvivalCrystalSpinTrail", Vector3.Zero, false, false, true);
            // Places the icon and trail on their first orbit point before any time has passed.
            UpdateCrystalSpin(0);

            m_CrystalSpinFlashTimer = 0.0f;

            AudioManager.Singleton.PlaySound(CRYSTAL_SPIRAL_START_SOUND);
        }

        /// <summary>
        /// True while any spawned shard is still flying; UpdateCrystalShardReward clears it each
        /// tick and sets it again while a shard has not arrived.
        /// </summary>
        public bool IsCrystalShardRewardActive { get; private set; }
        float m_CrystalSpinCircleSize = 0;
        float m_CrystalSpinAccumulatedTime = 0;
        float m_CrystalSpinSpinSpeed = 0;
        float m_CrystalSpinCircleGrowSpeed = 0;
        float m_CrystalSpinStartingAngle = 0;
        /// <summary>
        /// Becomes true when UpdateCrystalSpin hides the icon at the end of the flash.
        /// </summary>
        public bool IsCrystalSpinFinished => !m_CrystalShardsIcon.Visible;
        Vector2 m_CrystalSpinCenter = Vector2.Zero;
        Vector2 m_CrystalSpinPortalPosition = Vector2.Zero;

        /// <summary>
        /// Runs the spiral in three phases: orbit while the icon is more than 2 units from the
        /// center (squared distance over 4), then a single step that snaps it to the center with a
        /// flash texture, then a 0.15 s countdown after which the icon is hidden.
        /// </summary>
        public void UpdateCrystalSpin(float deltaTime)
        {
            if (Vector2.DistanceSquared(m_CrystalShardsIcon.Position2D, m_CrystalSpinCenter) > 4.0f)
            {
                // While the center is still right of the portal, it slides from the icon's column
                // to the portal's column with a squared ease-out over
                // SurvivalHUDCrystalSpinCenterShiftFactor seconds; once it is not right of the
                // portal it sits on the portal.
                if (m_CrystalSpinCenter.X > m_CrystalSpinPortalPosition.X)
                {
                    float centerMoveFactor = ParisMath.Clamp(m_CrystalSpinAccumulatedTime / GameSettings.Singleton.SurvivalHUDCrystalSpinCenterShiftFactor, 0, 1);
                    centerMoveFactor = Easing.Power.EaseOut(centerMoveFactor, 2);

                    m_CrystalSpinCenter = m_CrystalSpinCenter.WithX(
                        m_CrystalShardsIcon.InitialPosition.X - 
                        (m_CrystalShardsIcon.InitialPosition.X - m_CrystalSpinPortalPosition.X) * centerMoveFactor);
                }
                else
                {
                    m_CrystalSpinCenter = m_CrystalSpinPortalPosition;
                }

                m_CrystalSpinAccumulatedTime += deltaTime;
                // Spin speed compounds each call by a factor that grows with elapsed time, so the
                // orbit speeds up faster the longer it runs.
                m_CrystalSpinSpinSpeed *= 1 + m_CrystalSpinAccumulatedTime * GameSettings.Singleton.SurvivalHUDCrystalSpinSpeedIncrease;
                // Position on the circle uses sine for X and cosine for Y, so at angle 0 the icon
                // sits directly along +Y from the center at full radius.
                m_CrystalShardsIcon.Position2D = m_CrystalSpinCenter + 
                    new Vector2(
                            (float)Math.Sin(m_CrystalSpinStartingAngle + m_CrystalSpinAccumulatedTime * m_CrystalSpinSpinSpeed),
                            (float)Math.Cos(m_CrystalSpinStartingAngle + m_CrystalSpinAccumulatedTime * m_CrystalSpinSpinSpeed))
                    * m_CrystalSpinCircleSize;
                // The radius shrinks by a fixed amount per call, scaled up by half the elapsed
                // seconds, so at 2 s each step removes twice the base shrink.
                m_CrystalSpinCircleSize -= GameSettings.Singleton.SurvivalHUDCrystalSpinCircleShrinkSpeed * (1 + m_CrystalSpinAccumulatedTime * 0.5f);

                // The trail follows the icon in world space by adding the camera position to the
                // icon's HUD position.
                m_CrystalShardRewardSpinParticleFX.Position = Scene2d.Active.CurrentCamera.Position + m_CrystalShardsIcon.Position;
            }
            else if (m_CrystalSpinFlashTimer <= 0.0f && m_CrystalShardsIcon.Visible)
            {           
                m_CrystalShardsIcon.Position2D = m_CrystalSpinCenter;
                m_CrystalShardsIcon.Animator.CurrentAnimationTextureID = m_CrystalShardsIcon.Animator.AnimationTextureIDMax;              
                m_CrystalSpinFlashTimer = 0.15f;               
                m_CrystalShardRewardSpinParticleFX.StopEmitters();
            }
            else if (m_CrystalSpinFlashTimer > 0.0f)
            {
                m_CrystalSpinFlashTimer -= deltaTime;
                if (m_CrystalSpinFlashTimer <= 0.0f)
                {
                    m_CrystalShardsIcon.Visible = false;
                }
            }
        }

        /// <summary>
        /// Restores the icon's palette and position and stops and releases the trail effect; the
        /// icon's visibility is left as it is.
        /// </summary>
        public void ResetCrystalSpin()
        {
            int cp = GameInfo.Singleton.SurvivalInfo.GetCurrentDimensionCrystalPalette();
            m_CrystalShardsIcon.Animator.CurrentAnimationTextureID = cp;  
            m_CrystalShardsIcon.Position2D = m_CrystalShardsIcon.InitialPosition.ToVector2();         
            m_CrystalShardRewardSpinParticleFX?.StopEmitters();
            m_CrystalShardRewardSpinParticleFX = null;
        }

        /// <summary>
        /// After the base pass, draws the crystal-acquired and challenge-level messages again in
        /// this pass when they are visible.
        /// </summary>
        public override void RenderOverFade()
        {
            base.RenderOverFade();

            if (m_CrystalAcquiredMessage?.Visible ?? false)
            {
                m_CrystalAcquiredMessage.Render();
            }
            if (m_ChallengeLevelIncreasedMessage?.Visible ?? false)
            {
                m_ChallengeLevelIncreasedMessage.Render();
            }
        }

        /// <summary>
        /// Shows the perk icon and gauge: the gauge first jumps to prevRatio, then animates to
        /// ratio over 0.25 s. The icon animation is "Perk" plus the lowercased status effect name.
        /// </summary>
        public void SetPerk(Player.StatusEffectTypes perk, float ratio, float prevRatio)
        {
            m_PerkGroup.Visible = true;
            m_PerkIcon.PlayAnimation("Perk" + perk.ToString().ToLower());
            m_PerkDurationGauge.SetRatio(prevRatio, 0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
            m_PerkDurationGauge.SetRatio(ratio, 0.25f, AnimatedGaugeBar.AnimationMethod.Linear);
        }

        public void HidePerk()
        {
            m_PerkGroup.Visible = false;
        }

        /// <summary>
        /// Empties the gauge instantly before hiding the perk group.
        /// </summary>
        public void UnsetPerk()
        {
            m_PerkDurationGauge.SetRatio(0.0f, 0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
            HidePerk();
        }

        /// <summary>
        /// Lays out one portrait per player with a selected character, centred under the power
        /// level title; outside Story, or with no such player, the bar is hidden.
        /// </summary>
        private void UpdatePowerLevelBar()
        {
            if (GameInfo.Singleton.GameMode == GameMode.Story)
            {
                int playerCount = 0;
                foreach (GamePlayerInfo info in PlayerManager.Singleton.Players)
                {
                    if (info.SelectedCharacter != GamePlayerInfo.INVALID_CHARACTER)
                        ++playerCount;
                }

                if (playerCount == 0)
                {
                    m_PowerLevelBar.Visible = false;
                    return;
                }
            
                m_PowerLevelBar.Visible = true;

                foreach (AnimatedObjectControl control in m_PowerLevel)
                    control.Visible = false;

                // Slots are spaced 4 units apart and all take the width of the first slot. With
                // width 30 and 3 players the total is 98, so x starts 34 left of the title and
                // slots land at -34, 0 and +34.
                float offsetX = 4.0f;
                float elemWidth = m_PowerLevel[0].GetSelectionZone().Width;
                float totalWidth = elemWidth * playerCount + offsetX * (playerCount - 1);
                float x = m_PowerLevelTitle.Position.X - (int)((totalWidth - elemWidth) * 0.5f);

                int i = 0;
                foreach (GamePlayerInfo info in PlayerManager.Singleton.Players)
                {
                    GamePlayerInfo plInfo = (GamePlayerInfo)info;
                    if (plInfo.SelectedCharacter != GamePlayerInfo.INVALID_CHARACTER)
                    {
                        CharacterInfo c = CharacterManager.Singleton.Characters[plInfo.SelectedCharacter];

                        m_PowerLevel[i].Visible = true;

                        // The portrait path is built from the character's internal name and uses
                        // backslashes; the path and start animation are reassigned only when the
                        // character changed.
                        string animPath = Path.Combine(@"2d\Animations\Menu\Pause\PowerLevel", c.InternalName, c.InternalName).Replace("/", "\\");
                        if (m_PowerLevel[i].AnimationPath != animPath)
                        {
                            m_PowerLevel[i].AnimationPath = animPath;
                            m_PowerLevel[i].StartAnim.ID = c.InternalName;
                        }

                        // The portrait uses the player's palette and the value sprite is paused on
                        // the frame whose index is the player's power level.
                        m_PowerLevel[i].Animator.CurrentAnimationTextureID = plInfo.SelectedPalette;
                        m_PowerLevelValue[i].Animator.CurrentFrameID = plInfo.PowerLevel;
                        m_PowerLevelValue[i].Animator.Paused = true;

                        m_PowerLevel[i].Position = m_PowerLevel[i].Position.WithX(x);
                        x += elemWidth + offsetX;

                        ++i;
                    }
                }
            }
            else
            {
                m_PowerLevelBar.Visible = false;
            }
        }

        /// <summary>
        /// The completion screen waits while any local, active player is in the air and not
        /// celebrating, or is knocked out with lives left, and while a power-level popup is still
        /// on screen.
        /// </summary>
        private bool CanShowCompletionHUD()
        {
            foreach (GamePlayerInfo info in PlayerManager.Singleton.Players)
            {
                Player player = (Player)Scene2d.Active.GetPlayer(info);

                if (player != null && !info.IsNetworkPlayer && player.Active &&
                    ((!player.IsOnGround && !player.IsInCelebrationState) ||
                    (player.IsInStateKO && player.LifeCount > 0)))
                    return false;
            }

            if (m_PowerLevelUpStripe.Visible)
                return false;

            return true;
        }

        /// <summary>
        /// Host-only check, run each tick until it first returns true. Outside Survival, a player
        /// who is absent from the scene but can still spawn keeps the game going; in every mode,
        /// any player object that is not knocked out, or still has lives, keeps it going.
        /// </summary>
        private bool ShouldGameOver()
        {
            if (m_CalledGameOver || !NetworkManagerBase.Singleton.IsHost)
                return false;

            bool update = false;

            foreach (GamePlayerInfo info in PlayerManager.Singleton.Players)
            {
                if (GameInfo.Singleton.GameMode == GameMode.Survival)
                {
                    // In Survival a player flagged for survival game over makes the result true,
                    // provided no player is still alive.
                    if (info.ShouldBeGameOverSurvival)
                        update = true;
                }
                else if (!Scene2d.Active.HasPlayer(info) && info.CanCurrentlySpawn)
                {
                    return false;
                }
                
                Player player = (Player)Scene2d.Active.GetPlayer(info);
                if (player != null && (!player.IsInStateKO || player.LifeCount > 0))
                    return false;
            }

            // Arcade ends when every panel is game over, when no continues are left, or when there
            // is at most one player.
            if (GameInfo.Singleton.GameMode == GameMode.Arcade)
            {
                if (m_CharContainer.EveryoneGameOver())
                {
                    return true;
                }

                return GameInfo.Singleton.ArcadeContinuesLeft <= 0 || PlayerManager.Singleton.Players.Count <= 1;
            }
            else if (GameInfo.Singleton.GameMode == GameMode.Survival)
            {
                // Both sides are evaluated with a non-short-circuit or; either everyone being game
                // over or a flagged player ends the run.
                return m_CharContainer.EveryoneGameOver() | update;
            }

            // Other modes end as soon as every player is down with no lives.
            return true;
        }

        /// <summary>
        /// Seconds left before OnGameOver; -1 until game over is detected.
        /// </summary>
        float m_DelayGameOver = -1f;

        /// <summary>
        /// Per-frame update. Panels, pause ownership and game over run first; if the multi-dash
        /// overlay has focus the rest is skipped, including the base tick and the HUD layout. Popup
        /// timers and boss bars keep ticking while paused.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            m_CharContainer.Tick(deltaTime);

            // The owner always reads the menu input set. If the owner's controller is no longer
            // used by any player, ownership passes to the local host player.
            if (PauseOwner != null)
            {
                PauseOwner.ActiveSet = "Menu";

                if (!PlayerManager.Singleton.ControllerAlreadyUsed(PauseOwner.GetControllerType(), PauseOwner.InputHandle) && 
                        PlayerManager.Singleton.LocalHostPlayer != null)
                {
                    PauseOwner = (MenuController)PlayerManager.Singleton.LocalHostPlayer.Controller;
                 
                    // Changes the FSM to the state it is already in, so a pause, options or
                    // move-list screen reacts to the new owner.
                    if (_fsm.CurrentState == (byte)States.Paused || _fsm.CurrentState == (byte)States.Options || _fsm.CurrentState == (byte)States.MovesList)
                        _fsm.ChangeState(_fsm.CurrentState);

                }
            }


            // Survival starts its own game-over sequence and uses no delay; other modes wait
            // DELAY_GAMEOVER seconds. With DELAY_GAMEOVER at 2, OnGameOver runs on the first tick
            // where 2 s of deltaTime have been used up.
            if (ShouldGameOver())
            {
                if (GameInfo.Singleton.GameMode == GameMode.Survival)
                {
                    SurvivalContext ctx = ContextManager.Singleton.CurrentContext as SurvivalContext;
                    if (ctx != null)
                        ctx.Manager.StartGameOver();

                    m_DelayGameOver = 0.0f;
                } else
                {
                    m_DelayGameOver = DELAY_GAMEOVER;
                }
                m_CalledGameOver = true;
            }

            if (m_CalledGameOver && m_DelayGameOver > 0.0f)
            {
                m_DelayGameOver -= deltaTime;
                if (m_DelayGameOver <= 0.0f)
                {
                    OnGameOver();
                }
            }
            else if (NetworkManagerBase.Singleton.IsHost && GameInfo.Singleton.GameMode == GameMode.Survival && GameInfo.Singleton.SurvivalInfo.IsGameOverDone)
            {
                OnGameOver();
            }

            // Touch back buttons are disabled while the multi-dash overlay has focus, and the
            // pause button follows the virtual button fade.
            m_MoveListBackTouchButton.Interactable = !GameContextManager.Singleton.MultiDash.HasFocus;
            m_OptionsBackTouchButton.Interactable = !GameContextManager.Singleton.MultiDash.HasFocus;
            m_PauseButton.Interactable = GameContextManager.Singleton.VirtualButtonRender.ShouldRender;
            m_PauseButton.TextureColor = Color.White * GameContextManager.Singleton.VirtualButtonRender.FadeInPercent;

            // In a networked game, when the last character panel is in use, the pause button moves
            // 35 units along +Y once; it moves back when that panel turns off. The flag stops the
            // offset being added twice.
            if (NetworkManagerBase.Singleton.IsConnected && !m_CharContainer.Panels[EngineSettings.Singleton.MaxPlayers - 1].IsOff && !m_AppliedPauseButtonOffset)
            {
                m_PauseButton.Position += m_PauseButtonOffset;
                m_AppliedPauseButtonOffset = true;
            }
            else if (m_CharContainer.Panels[EngineSettings.Singleton.MaxPlayers - 1].IsOff && m_AppliedPauseButtonOffset)
            {
                m_PauseButton.Position -= m_PauseButtonOffset;
                m_AppliedPauseButtonOffset = false;
            }

            // Touch-only controls are shown only when the local host plays with touch; the pause
            // indicator also needs the challenge popup to be visible.
            m_PauseButton.Visible = PlayerManager.Singleton.LocalHostPlayer?.Controller?.GetControllerType() == ParisInputType.Touch && GameContextManager.Singleton.VirtualButtonRender.ShouldRender;
            m_PauseIndicator.Visible = m_ChallengeUpdateGroup.Visible && PlayerManager.Singleton.LocalHostPlayer?.Controller?.GetControllerType() == ParisInputType.Touch;
            m_OptionsBackTouchButton.Visible = m_OptionsSelection.Visible && PlayerManager.Singleton.LocalHostPlayer?.Controller?.GetControllerType() == ParisInputType.Touch;
            m_MoveListBackTouchButton.Visible = m_MovesListSelection.Visible && PlayerManager.Singleton.LocalHostPlayer?.Controller?.GetControllerType() == ParisInputType.Touch;

            if (GameContextManager.Singleton.MultiDash.HasFocus)
                return; 

            base.Tick(deltaTime);

            // Check if someone wanna join the party
            if (PlayerManager.Singleton.Players.Count < EngineSettings.Singleton.MaxPlayers && !DisableInput)
            {
                ulong inputHandle = 0;
                ParisInputType type = InputManagerBase.Singleton.SomeonePressedStart(false, out inputHandle);

                if (type != ParisInputType.None && !PlayerManager.Singleton.ControllerAlreadyUsed(type, inputHandle) && PlayerManager.Singleton.GetPlayerCount() < m_CharContainer.MaxPlayerAllowed)
                {
                    if (GameInfo.Singleton.GameMode != GameMode.Survival || !GameInfo.Singleton.SurvivalInfo.IsLocked)
                        PlayerManager.Singleton.AddPlayer(type, inputHandle, false);
                }
            }

            // The HUD layout gets this frame's input block state before ticking.
            m_Hud.DisableInput = DisableInput;
            m_Hud.Tick(deltaTime);

            if (m_RadicalModeHUD.IsOpen && Scene2d.Active.FreezeFrameDuration <= 0.0f)
                m_RadicalModeHUD.Tick(deltaTime);

            if (Paused)
            {
                // see if anyone is trying to unpause
                foreach (PlayerInfo info in PlayerManager.Singleton.Players)
                {
                    MenuController controller = (MenuController)info.Controller;
                    // This is to make sure this is a real press and not auto repeat
                    if (controller.IsJustTriggered(controller.MenuPause) && !DisableInput)
                    {
                        Paused = false;
                        break;
                    }
                }
            }
            else
            {
                // The go arrow updates only while not paused.
                UpdateGoArrow(deltaTime);
            }

            UpdateCrystalShardReward(deltaTime);

            // Show Challenge reminder
            if (GameInfo.Singleton.TimeInStage >= 0.5f && !m_CutsceneActive && !m_ChallengeLevelStartReminderShown)
            {
                ShowChallengeUpdate(null);
                m_ChallengeLevelStartReminderShown = true;
            }

            // These popup and boss bar timers run whether or not the game is paused.
            TickChallengeUpdate(deltaTime);
            TickPowerLevelUp(deltaTime);
            TickSurvivalPerk(deltaTime);
            TickDimensionName(deltaTime);
            TickBossBar(deltaTime);

            if (m_VoteTimer.Visible)
                m_VoteTimerEffect.Tick(deltaTime);

            // Check if everyone's on the ground
            if (m_ShowCompletionHUD && CanShowCompletionHUD())
            {
                // Entering the completion state is requested once; the request flag is then
                // cleared even if the state was already active.
                if (!_fsm.IsInState((byte)States.CompletionHUD))
                    _fsm.ChangeState((byte)States.CompletionHUD);

                m_ShowCompletionHUD = false;
            }

            // Virtual buttons are hidden while the local host has no character selected; otherwise
            // they show only for touch play outside the completion screen, the post-credit
            // cutscene, cutscenes and blocked input.
            if (PlayerManager.Singleton.LocalHostPlayer is GamePlayerInfo gameInfo && gameInfo.SelectedCharacter == GamePlayerInfo.INVALID_CHARACTER)
            {
                GameContextManager.Singleton.VirtualButtonRender.ShouldRender = false;
            }
            else
            {
                GameContextManager.Singleton.VirtualButtonRender.ShouldRender = PlayerManager.Singleton.LocalHostPlayer?.Controller?.GetControllerType() == ParisInputType.Touch && !_fsm.IsInState((byte)States.CompletionHUD) && !_fsm.IsInState((byte)States.PostCreditCutscene) && !m_CutsceneActive && !DisableInput;
            }
        }

        /// <summary>
        /// Records game over in GameInfo and switches context: normally to the game over menu; in
        /// Survival to the results menu, or through the ending cutscene first when the final boss
        /// was defeated. The host then tells clients to do the same.
        /// </summary>
        private void OnGameOver()
        {
            GameInfo.Singleton.OnGameOver();

            string state = typeof(GameOverMenu).AssemblyQualifiedName;
            if (GameInfo.Singleton.GameMode == GameMode.Survival)
            {
                if (GameInfo.Singleton.SurvivalInfo.HasDefeatedFinalBoss)
                {
                    state = typeof(CutsceneContext).AssemblyQualifiedName;
                    CutsceneContext.NextContext = typeof(SurvivalResultsMenu).AssemblyQualifiedName;
                    CutsceneContext.CutscenesToLoad = new string[] { @"Cutscenes\SurvivalGameOverEnding" };
                }
                else
                {
                    state = typeof(SurvivalResultsMenu).AssemblyQualifiedName;
                }
            }

            ContextManager.Singleton.SwitchToContext(
                state,
                1.0f,
                Color.Black,
                false,
                true);

            if (NetworkManagerBase.Singleton.IsHost)
            {
                BinaryWriter writer = m_CharContainer.CreateContextMessage((CharacterSelectionContextMessage)ContextMessages.GameOver);
                NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true, null);
            }
        }

        /// <summary>
        /// True when the active scene has at least one Player with control; false without an active
        /// scene.
        /// </summary>
        bool IsAnyPlayerInControl()
        {
            var s = Scene2d.Active;
            if (s == null) return false;
            foreach (var player in Scene2d.Active.Players.Values)
                if (player is Player p && p.HasControl) return true;
            return false;
        }

        /// <summary>
        /// Clears each scene player's menu-pause back buffer; returns false in both paths, and the
        /// Paused setter ignores the result.
        /// </summary>
        bool ClearAllMenuPauseBackBuffers()
        {
            var s = Scene2d.Active;
            if (s == null) return false;
            foreach (var player in Scene2d.Active.Players.Values)
                if (player is Player p) p.ClearMenuPauseBackBuffer();
            return false;
        }

        /// <summary>
        /// Decides when to nag players to move on. The arrow is active only when the camera is not
        /// blocked, a player has control, at least one enemy has been defeated, and no cutscene or
        /// completion is pending; camera movement restarts the delay.
        /// </summary>
        void UpdateGoArrow(float deltaTime)
        {
            if (!m_GoArrowCanBeDisplayed) return;
            bool findPlayerOld = m_GoArrowFoundPlayer;
            bool unlockedOld = m_GoArrowUnlocked;
            Vector2? positionOld = m_GoArrowCameraPosition;
            BeatEmUpCamera beatEm = Scene2d.Active.CurrentCamera as BeatEmUpCamera;
            m_GoArrowFoundPlayer = IsAnyPlayerInControl();
            // Latches for the rest of the level as soon as any player has defeated an enemy; Reset
            // does not clear it.
            if (!m_KilledOneEnemy)
            {
                var s = Scene2d.Active;
                if (s != null)
                    foreach (var player in Scene2d.Active.Players.Values)
                        if (player is Player p && p.EnemiesDefeated > 0) m_KilledOneEnemy = true;
            }
            if (beatEm != null)
            {
                m_GoArrowUnlocked = beatEm.CameraBlock == null;
                m_GoArrowCameraPosition = beatEm.Position2D;
                // On the tick a player first gains control with an enemy already defeated, the old
                // camera position is replaced by the current one, so taking control is not
                // mistaken for camera movement.
                if (!findPlayerOld && m_GoArrowFoundPlayer && m_KilledOneEnemy)
                    positionOld = m_GoArrowCameraPosition;
            }
            if (m_CutsceneActive || m_ShowCompletionHUD || _fsm.IsInState((byte)States.CompletionHUD))
            {
                m_GoArrowUnlocked = false;
            }
            if (m_GoArrowUnlocked && m_GoArrowFoundPlayer && m_KilledOneEnemy)
            {
                // A fresh unlock shortens the first delay to 0.35 s and lets the voice line play
                // again.
                if (!unlockedOld)
                {
                    m_GoArrowInitialNagTimer = GO_ARROW_UNLOCK_NAG_DELAY;
                    m_GoArrowRepeatNagTimer = 0;
                    m_GoPlayedVO = false;
                }
                // Any camera movement since the last tick restarts the full 3.5 s delay and the
                // flash count.
                if (m_GoArrowCameraPosition != null && positionOld != null && (m_GoArrowCameraPosition != positionOld))
                {
                    m_GoArrowInitialNagTimer = GO_ARROW_INITIAL_NAG_DELAY;
                    m_GoArrowRepeatNagTimer = 0;
                    m_GoArrowRepeatNagCount = 0;
                } else
                {
                    m_GoArrowInitialNagTimer -= deltaTime;
                }

                // After the initial delay the repeat timer counts down only while the arrow is
                // hidden, so each gap starts after the previous flash has finished.
                if (m_GoArrowInitialNagTimer <= 0.0f && !m_GoArrowAnim.Visible)
                {
                    m_GoArrowRepeatNagTimer -= deltaTime;

                    if (m_GoArrowRepeatNagTimer <= 0)
                    {
						if (!m_GoPlayedVO)
						{
							AudioManager.Singleton.PlaySound(GO_VO_SOUND);
							m_GoPlayedVO = true;
						}
						m_GoArrowAnim.Visible = true;
                        m_GoArrowAnim.Animator.Replay();
                        m_GoArrowRepeatNagTimer = GO_ARROW_REPEAT_NAG_DELAY;

                        if (Scene2d.Active.CurrentCamera is BeatEmUpCamera cam)
                        {
                            if (cam.Waypoints != null){
                                
                                string animation = "Go";
                                Rectangle cameraWiew = cam.GetScreenZone();
                                // Picks the direction from the waypoint segments that overlap the
                                // camera view; later overlapping segments overwrite earlier ones.
                                // A segment running mostly upward gives "Goup", mostly downward
                                // gives "Godown" if that animation exists, and anything else gives
                                // "Go".
                                for (int i = 1; i < cam.Waypoints.Waypoints.Count; i++)
                                {
                                    Vector2 curDiff = cam.Waypoints.Waypoints[i].Position - cam.Waypoints.Waypoints[i-1].Position;
                                    Rectangle waypointSegment = Rectangle.Empty;
                                    // Segments going up are turned into a rectangle whose top is
                                    // the later waypoint, so the height stays positive.
                                    if (curDiff.Y < 0)
                                    {
                                        waypointSegment = new Rectangle(
                                        (int)cam.Waypoints.Waypoints[i - 1].X, (int)(cam.Waypoints.Waypoints[i - 1].Y + curDiff.Y),
                                        (int)curDiff.X, (int)Math.Abs(curDiff.Y)
                                        );
                                    }
                                    else
                                    {
                                        waypointSegment = new Rectangle(
                                        (int)cam.Waypoints.Waypoints[i - 1].X, (int)cam.Waypoints.Waypoints[i - 1].Y,
                                        (int)curDiff.X, (int)curDiff.Y
                                        );
                                    }
                                    if (cameraWiew.Intersects(waypointSegment))
                                    {
                                        animation = "Go";
                                        curDiff = curDiff.NormalizedOrZero();
                                        if (Math.Abs(curDiff.Y) >= Math.Abs(curDiff.X))
                                        {
                                            if (curDiff.Y < 0)
                                            {
                                                animation = "Goup";
                                            }else
                                            {
                                                if (m_GoArrowAnim.Animator.TryGetAnimationByName("Godown", out int godown))
                                                {
                                                    animation = "Godown";
                                                }
                                            }
                                        }
                                    }
                                    
                                }
                                
                                m_GoArrowAnim.Animator.Play(animation);
                            }
                        }

                        // After GO_ARROW_REPEAT_NAG_COUNT flashes the next gap is the 3 s extra
                        // delay and the count restarts; with the current values the pattern is
                        // three flashes 0.7 s apart, then a 3 s pause.
                        m_GoArrowRepeatNagCount++;
                        if (m_GoArrowRepeatNagCount >= GO_ARROW_REPEAT_NAG_COUNT)
                        {
                            m_GoArrowRepeatNagTimer = GO_ARROW_REPEAT_NAG_EXTRA_DELAY;
                            m_GoArrowRepeatNagCount = 0;
                        }
                    }
                }
            }
            else
            {
                // While locked, the arrow is hidden and the delay and count are reset, ready for
                // the next unlock.
                m_GoArrowInitialNagTimer = GO_ARROW_INITIAL_NAG_DELAY;
                m_GoArrowRepeatNagCount = 0;
                m_GoArrowAnim.Visible = false;
            }
            // The arrow hides itself once its animation has played through.
            if (m_GoArrowAnim.Visible && m_GoArrowAnim.Animator.Finished)
            {
                m_GoArrowAnim.Visible = false;
            }
        }

        /// <summary>
        /// Moves in-flight shards toward the shard icon and counts each one that arrives. Speed
        /// grows by the configured increase every tick, and the heading is blended toward the icon
        /// by the orientation factor. A shard arrives once it passes the icon's X or Y; it then
        /// spawns a VFX sprite near the icon and, on the host, adds one shard to the run.
        /// </summary>
        void UpdateCrystalShardReward(float deltaTime)
        {
            if (IsCrystalShardRewardActive)
            {
                IsCrystalShardRewardActive = false;

                for (int i = 0; i < m_CrystalShardRewardControls.Count; ++i)
                {
                    if (m_CrystalShardRewardTimers[i] > 0)
                    {
                        m_CrystalShardRewardTimers[i] -= deltaTime;

                        // When a shard's 0.15 s timer runs out, it switches from its initial
                        // texture to the current dimension's palette.
                        if (m_CrystalShardRewardTimers[i] <= 0.0f)
                        {
                            int cp = GameInfo.Singleton.SurvivalInfo.GetCurrentDimensionCrystalPalette();
                            m_CrystalShardRewardControls[i].Animator.CurrentAnimationTextureID = cp;
                        }
                    }

                    if (m_CrystalShardRewardControls[i].Visible)
                    {
                        Vector2 direction = (m_CrystalShardsIcon.Position2D - m_CrystalShardRewardControls[i].Position2D).NormalizedOrZero();
                        float speedMagnitude = m_CrystalShardRewardSpeeds[i].Length() * (1.0f + GameSettings.Singleton.SurvivalHUDSpawnCrystalShardSpeedIncrease);
                        Vector2 speedDir = m_CrystalShardRewardSpeeds[i].NormalizedOrZero();
                        float orientationFactor = GameSettings.Singleton.SurvivalHUDSpawnCrystalShardOrientationFactor;
                        float finalSpeedFactor = 1.0f - orientationFactor;

                        m_CrystalShardRewardSpeeds[i] = (speedDir * finalSpeedFactor + direction * orientationFactor).NormalizedOrZero() * speedMagnitude;

                        m_CrystalShardRewardControls[i].Position2D += m_CrystalShardRewardSpeeds[i] * deltaTime;
                        
                        if (m_CrystalShardRewardControls[i].Position.X > m_CrystalShardsIcon.Position.X ||
                            m_CrystalShardRewardControls[i].Position.Y > m_CrystalShardsIcon.Position.Y)
                        {
                            m_CrystalShardRewardControls[i].Visible = false;
                            m_CrystalShardRewardVFXControls[i].Reset();

                            // The random pick covers cases 0 through 4; case 0 uses the small VFX
                            // within 3 units of the icon, cases 1 and 2 one particle within 8
                            // units, and cases 3 and 4 another within 9 units.
                            switch (ParisMath.GetRandom(0, 4))
                            {
                                case 0:
                                    m_CrystalShardRewardVFXControls[i].StartAnim = new Engine.Graphics.Animations.AnimationID("VFX");
                                    m_CrystalShardRewardVFXControls[i].Position2D = m_CrystalShardsIcon.Position2D + ParisMath.GetRandom(-Vector2.One * 3, Vector2.One * 3);
                                    break;
                                case 1:
                                case 2:
                                    m_CrystalShardRewardVFXControls[i].StartAnim = new Engine.Graphics.Animations.AnimationID("Particle");
                                    m_CrystalShardRewardVFXControls[i].Position2D = m_CrystalShardsIcon.Position2D + ParisMath.GetRandom(-Vector2.One * 8, Vector2.One * 8);
                                    break;
                                case 3:
                                case 4:
                                    m_CrystalShardRewardVFXControls[i].StartAnim = new Engine.Graphics.Animations.AnimationID("Particle2");
                                    m_CrystalShardRewardVFXControls[i].Position2D = m_CrystalShardsIcon.Position2D + ParisMath.GetRandom(-Vector2.One * 9, Vector2.One * 9);
                                    break;
                            }
                            m_CrystalShardRewardVFXControls[i].Visible = true;

                            // Only the host adds shards, so a networked run counts each arrival
                            // once.
                            if (NetworkManagerBase.Singleton.IsHost)
                            {
                                GameInfo.Singleton.SurvivalInfo.AddCrystalShards(1, true);
                            }
                        }
                        else
                        {
                            IsCrystalShardRewardActive = true;
                        }
                    }
                }
            }

            // VFX sprites are hidden once their animation finishes, whether or not any shard is
            // still flying.
            foreach (AnimatedObjectControl c in m_CrystalShardRewardVFXControls)
            {
                if (c.Visible && c.Animator.Finished)
                {
                    c.Visible = false;
                }
            }
        }

        /// <summary>
        /// Resumes by unpausing the active scene.
        /// </summary>
        private void OnPauseResume(SelectionItem selection)
        {
            Scene2d.Active.Paused = false;
        }

        private void OnPauseOptions(SelectionItem selection)
        {
            _fsm.ChangeState((byte)States.Options);
        }

        private void OnShowMoveList(SelectionItem selection)
        {
            _fsm.ChangeState((byte)States.MovesList);
        }

        /// <summary>
        /// The host sends ReturnToMap to clients before leaving, so clients clear their stage and
        /// switch to the map the same way.
        /// </summary>
        private void OnReturnToMap(SelectionItem selection)
        {
            if (NetworkManagerBase.Singleton.IsHost)
            {
                BinaryWriter writer = m_CharContainer.CreateContextMessage((CharacterSelectionContextMessage)ContextMessages.ReturnToMap);
                NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true, null);
            }

            GameInfo.Singleton.CurrentStageData = null;
            ContextManager.Singleton.SwitchToContext(
                GameSettings.Singleton.GameContextWorldMap, 1.0f, Color.Black, false, true);
        }

        /// <summary>
        /// Moves to WaitForPopup, which dims the screen, and asks the pause owner to confirm
        /// leaving; Survival uses its quit-run warning text. The answer arrives in
        /// ConfirmedReturnToMainMenu.
        /// </summary>
        private void OnReturnToMainMenu(SelectionItem selection)
        {
            _fsm.ChangeState((byte)States.WaitForPopup);
            ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
            ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Point(0, +2), new Point(0, -1));
            string text = GameInfo.Singleton.GameMode == GameMode.Survival ?
                    LocManager.Singleton.GetString("mnuSurvivalQuitRunWarning") :
                    LocManager.Singleton.GetString("mnuReturnToMainMenuWarning");
            ContextManager.Singleton.Popup.Show(PopupPriority.Regular, text,
                PopupType.OkBack, PauseOwner, ConfirmedReturnToMainMenu, true, false, true);
        }

        private void OnShowHelpshitFAQ(SelectionItem selection)
        {
            Paris.ShowHelpshiftFAQ(false);
        }

        /// <summary>
        /// Accept disconnects, resets the survival run and kids mode, then switches to the main
        /// menu; cancel returns to the pause menu. Any other button leaves the HUD in WaitForPopup.
        /// </summary>
        private void ConfirmedReturnToMainMenu(MenuButtons button)
        {
            if (button == MenuButtons.Accept)
            {
                NetworkManagerBase.Singleton.Disconnect(false);
                // Reset endless
                GameInfo.Singleton.ResetSurvival();
                GameInfo.Singleton.SurvivalInfo.KidsMode = false;
                // Switch to main menu
                ContextManager.Singleton.SwitchToContext(
                    GameSettings.Singleton.GameContextMainMenu,
                    1.0f,
                    Color.Black,
                    false,
                    true);
            }
            else if (button == MenuButtons.Cancel)
            {
                _fsm.ChangeState((byte)States.Paused);
            }
        }

        /// <summary>
        /// Tells the player that the language change needs the session to end; confirming returns
        /// to the pause menu with the reload flag already set by Cancel.
        /// </summary>
        private void OpenExitGameToApplyNotice()
        {
            _fsm.ChangeState((byte)States.WaitForPopup);
            ContextManager.Singleton.Popup.SetButtonDisplayOrigin(ButtonDisplay.Origin);
            ContextManager.Singleton.Popup.SetupButtonDisplayBackground(ButtonDisplay.Background, new Point(0, +2), new Point(0, -1));
            ContextManager.Singleton.Popup.Show(PopupPriority.Regular,
                LocManager.Singleton.GetString("mnuExitSessionToApply"),
                PopupType.Ok, PauseOwner, ConfirmedExitGameToApplyNotice, true, false, true);
        }

        private void ConfirmedExitGameToApplyNotice(MenuButtons button)
        {
            _fsm.ChangeState((byte)States.Paused);
        }

        /// <summary>
        /// Removes every player whose controller is the pause owner, then unpauses the scene.
        /// StatePaused hides this entry when the owner is the local host.
        /// </summary>
        private void OnPauseLeave(SelectionItem selection)
        {
            for (int i = 0; i < PlayerManager.Singleton.Players.Count; ++i)
            {
                PlayerInfo info = PlayerManager.Singleton.Players[i];

                if (info.Controller == PauseOwner)
                {
                    PlayerManager.Singleton.RemovePlayer(info.PlayerID);
                }
            }

            Scene2d.Active.Paused = false;
        }

        /// <summary>
        /// Uses the number of popups still waiting: more than 3 gives 1.0 s, 2 or 3 give 2.5 s, and
        /// 0 or 1 give the full 5 s.
        /// </summary>
        private float GetCurrentPowerLevelUpShownTime()
        {
            int c = m_PowerLevelUpQueue.Count;

            if (c > 3)
                return POWER_LEVEL_UP_MANY_ITEMS_SHOWN_TIME;
            else if (c > 1)
                return POWER_LEVEL_UP_MORE_ITEMS_SHOWN_TIME;
            else
                return POWER_LEVEL_UP_SHOWN_TIME;
        }

        /// <summary>
        /// Slides the power-level popup into place and fades it in and out, then hides it and shows
        /// the next queued popup when its time runs out.
        /// </summary>
        void TickPowerLevelUp(float deltaTime)
        {
            if (m_PowerLevelUpTimer > 0.0f)
            {
                m_PowerLevelUpTimer -= deltaTime;
                m_PowerLevelUpAnimateTimer += deltaTime;

                Vector3 offsetY = (float)Easing.Sine.EaseInOut(1 - ParisMath.Clamp(m_PowerLevelUpAnimateTimer / POWER_LEVEL_UP_MOVE_DURATION, 0.0f, 1.0f)) * Vector3.UnitY * POWER_LEVEL_UP_MOVE_OFFSET_Y;

                m_PowerLevelUpTitle.Position = m_PowerLevelUpTitle.InitialPosition + offsetY;
                m_PowerLevelUpDescription.Position = m_PowerLevelUpDescription.InitialPosition + offsetY;
                m_PowerLevelUpDetails.Position = m_PowerLevelUpDetails.InitialPosition + offsetY;
                m_PowerLevelUpPlayer.Position = m_PowerLevelUpPlayer.InitialPosition + offsetY;
                m_PowerLevelUpStripe.Position = m_PowerLevelUpStripe.InitialPosition + offsetY;

                // Alpha is the fade-in ramp times the fade-out ramp: at 0.12 s after showing it is
                // 0.5, and with 0.08 s left it is also 0.5.
                float alphaFactor = ParisMath.Clamp(m_PowerLevelUpAnimateTimer / POWER_LEVEL_UP_FADE_IN_DURATION, 0.0f, 1.0f) * ParisMath.Clamp(m_PowerLevelUpTimer / POWER_LEVEL_UP_FADE_OUT_DURATION, 0.0f, 1.0f);

                m_PowerLevelUpTitle.TextColor = m_PowerLevelUpTitle.TextColor.WithAlpha(alphaFactor);
                m_PowerLevelUpDescription.TextColor = m_PowerLevelUpDetails.TextColor.WithAlpha(alphaFactor);
                m_PowerLevelUpDetails.TextColor = m_PowerLevelUpDetails.TextColor.WithAlpha(alphaFactor);

                m_PowerLevelUpPlayer.Animator.AnimColor = m_PowerLevelUpPlayer.Animator.AnimColor.WithAlpha(alphaFactor);
                m_PowerLevelUpStripe.Animator.AnimColor = m_PowerLevelUpStripe.Animator.AnimColor.WithAlpha(alphaFactor);

                if (m_PowerLevelUpTimer <= 0.0f)
                {
                    m_PowerLevelUpStripe.Visible = false;
                    
                    if (m_PowerLevelUpQueue.Count > 0)
                    {
                        ShowPowerLevelUp(m_PowerLevelUpQueue.Dequeue());
                    }
                }
            }
        }

        float m_SurvivalPerkTimer = 0;
        float m_SurvivalPerkAnimateTimer = 0;

        /// <summary>
        /// Same slide and fade as the power-level popup, but with nothing queued behind it.
        /// </summary>
        void TickSurvivalPerk(float deltaTime)
        {
            if (m_SurvivalPerkTimer > 0.0f)
            {
                m_SurvivalPerkTimer -= deltaTime;
                m_SurvivalPerkAnimateTimer += deltaTime;

                Vector3 offsetY = (float)Easing.Sine.EaseInOut(1 - ParisMath.Clamp(m_SurvivalPerkAnimateTimer / POWER_LEVEL_UP_MOVE_DURATION, 0.0f, 1.0f)) * Vector3.UnitY * POWER_LEVEL_UP_MOVE_OFFSET_Y;

                m_SurvivalPerkTitle.Position = m_SurvivalPerkTitle.InitialPosition + offsetY;
                m_SurvivalPerkDescription.Position = m_SurvivalPerkDescription.InitialPosition + offsetY;
                m_SurvivalPerkDetails.Position = m_SurvivalPerkDetails.InitialPosition + offsetY;
                m_SurvivalPerkStripe.Position = m_SurvivalPerkStripe.InitialPosition + offsetY;

                float alphaFactor = ParisMath.Clamp(m_SurvivalPerkAnimateTimer / POWER_LEVEL_UP_FADE_IN_DURATION, 0.0f, 1.0f) * ParisMath.Clamp(m_SurvivalPerkTimer / POWER_LEVEL_UP_FADE_OUT_DURATION, 0.0f, 1.0f);

                m_SurvivalPerkTitle.TextColor = m_SurvivalPerkTitle.TextColor.WithAlpha(alphaFactor);
                m_SurvivalPerkDescription.TextColor = m_SurvivalPerkDetails.TextColor.WithAlpha(alphaFactor);
                m_SurvivalPerkDetails.TextColor = m_SurvivalPerkDetails.TextColor.WithAlpha(alphaFactor);

                m_SurvivalPerkStripe.Animator.AnimColor = m_SurvivalPerkStripe.Animator.AnimColor.WithAlpha(alphaFactor);

                if (m_SurvivalPerkTimer <= 0.0f)
                {
                    m_SurvivalPerkStripe.Visible = false;
                }
            }
        }

        /// <summary>
        /// Shows a power-level popup, or queues it while the stripe is still visible. Only
        /// PowerLevel popup info is accepted. A character value of 0xFF hides the portrait;
        /// otherwise the portrait uses the character's level-complete art and palette.
        /// </summary>
        void ShowPowerLevelUp(PowerLevelPopupInfo info)
        {
            if (m_PowerLevelUpStripe.Visible)
            {
                m_PowerLevelUpQueue.Enqueue(info);
                return;
            }

            m_PowerLevelUpStripe.Visible = true;
            Assert.Throw(info.Type == PowerLevelPopupInfoType.PowerLevel, "Wrong popup info.");
            m_PowerLevelUpTitle.Text = new LocID("mnuPowerLevelUp");

            if (info.Character == 0xFF)
            {
                m_PowerLevelUpPlayer.Visible = false;
            }
            else
            {
                m_PowerLevelUpPlayer.Visible = true;

                CharacterInfo ci = CharacterManager.Singleton.Characters[info.Character];
                m_PowerLevelUpPlayer.AnimationPath = Path.Combine(@"2d\Animations\Menu\LevelComplete", ci.InternalName, ci.InternalName).Replace("/", "\\");
                m_PowerLevelUpPlayer.StartAnim.ID = ci.InternalName + "portrait";
                // The classic palette setting forces palette 1 on the portrait.
                m_PowerLevelUpPlayer.Animator.CurrentAnimationTextureID = (SettingsSaveGame.StaticForceClassicPalette ? 1 : info.Palette);
            }

            if (info.Description != null)
            {
                m_PowerLevelUpDescription.Visible = true;
                // When a number is supplied, the localized description is used as a format string
                // with that number as its argument.
                if (info.DescriptionNumber.HasValue)
                {
                    m_PowerLevelUpDescription.OverrideString = string.Format(info.Description.GetString(), info.DescriptionNumber.Value);
                }
                else
                {
                    m_PowerLevelUpDescription.OverrideString = null;
                    m_PowerLevelUpDescription.Text = info.Description;
                }
            }
            else
            {
                m_PowerLevelUpDescription.Visible = false;
            }

            if (info.Details != null)
            {
                m_PowerLevelUpDetails.Visible = true;

                if (info.DetailsNumber.HasValue)
                {
                    m_PowerLevelUpDetails.OverrideString = string.Format(info.Details.GetString(), info.DetailsNumber.Value);
                }
                else
                {
                    m_PowerLevelUpDetails.OverrideString = null;
                    m_PowerLevelUpDetails.Text = info.Details;
                }
            }
            else
            {
                m_PowerLevelUpDetails.Visible = false;
            }

            m_PowerLevelUpDescription.Visible = true;

            // Its shown time is chosen after the caller has dequeued it, so it reflects how many
            // popups still wait.
            m_PowerLevelUpTimer = GetCurrentPowerLevelUpShownTime();
            m_PowerLevelUpAnimateTimer = 0.0f;

            // Every part starts fully transparent; TickPowerLevelUp fades them in.
            m_PowerLevelUpTitle.TextColor = m_PowerLevelUpTitle.TextColor.WithAlpha(0.0f);
            m_PowerLevelUpDescription.TextColor = m_PowerLevelUpDescription.TextColor.WithAlpha(0.0f);
            m_PowerLevelUpDetails.TextColor = m_PowerLevelUpDetails.TextColor.WithAlpha(0.0f);

            m_PowerLevelUpPlayer.Animator.AnimColor = m_PowerLevelUpPlayer.Animator.AnimColor.WithAlpha(0.0f);
            m_PowerLevelUpStripe.Animator.AnimColor = m_PowerLevelUpStripe.Animator.AnimColor.WithAlpha(0.0f);
            AudioManager.Singleton.PlaySound(PowerLevelUpSound);
        }

        /// <summary>
        /// Shows a perk reward for the full 5 s. A new perk popup replaces one already on screen
        /// rather than waiting.
        /// </summary>
        void ShowSurvivalPerk(PowerLevelPopupInfo info)
        {
            m_SurvivalPerkStripe.Visible = true;
            Assert.Throw(info.Type == PowerLevelPopupInfoType.SurvivalPerkReward, "Wrong popup info.");
            m_SurvivalPerkTitle.Text = new LocID("mnuPerkReward");

            if (info.Description != null)
            {
                m_SurvivalPerkDescription.Visible = true;
                if (info.DescriptionNumber.HasValue)
                {
                    m_SurvivalPerkDescription.OverrideString = string.Format(info.Description.GetString(), info.DescriptionNumber.Value);
                }
                else
                {
                    m_SurvivalPerkDescription.OverrideString = null;
                    m_SurvivalPerkDescription.Text = info.Description;
                }
            }
            else
            {
                m_SurvivalPerkDescription.Visible = false;
            }

            if (info.Details != null)
            {
                m_SurvivalPerkDetails.Visible = true;

                if (info.DetailsNumber.HasValue)
                {
                    m_SurvivalPerkDetails.OverrideString = string.Format(info.Details.GetString(), info.DetailsNumber.Value);
                }
                else
                {
                    m_SurvivalPerkDetails.OverrideString = null;
                    m_SurvivalPerkDetails.Text = info.Details;
                }
            }
            else
            {
                m_SurvivalPerkDetails.Visible = false;
            }

            m_SurvivalPerkDescription.Visible = true;

            m_SurvivalPerkTimer = POWER_LEVEL_UP_SHOWN_TIME;
            m_SurvivalPerkAnimateTimer = 0.0f;

            m_SurvivalPerkTitle.TextColor = m_SurvivalPerkTitle.TextColor.WithAlpha(0.0f);
            m_SurvivalPerkDescription.TextColor = m_SurvivalPerkDescription.TextColor.WithAlpha(0.0f);
            m_SurvivalPerkDetails.TextColor = m_SurvivalPerkDetails.TextColor.WithAlpha(0.0f);

            m_SurvivalPerkStripe.Animator.AnimColor = m_SurvivalPerkStripe.Animator.AnimColor.WithAlpha(0.0f);
            AudioManager.Singleton.PlaySound(SurvivalPerkSound);
        }

        /// <summary>
        /// Shows the arena modifier banner with its loc key "mnu" plus the modifier name; None
        /// leaves the banner as it is. The tiled background is sized to the name width plus 2 and
        /// centred on screen, caps sit at each end, and warning icons sit 10 units left and 14
        /// units right of them.
        /// </summary>
        public void ShowSurvivalArenaModifier(SurvivalInfo.ArenaModifier mod)
        {
            if (mod != SurvivalInfo.ArenaModifier.None)
            {
                m_SurvivalArenaModifierGroup.Visible = true;
                m_SurvivalArenaModifierName.Text = new LocID("mnu" + mod.ToString());

                float nameWidth = m_SurvivalArenaModifierName.GetSize().X;
                
                m_SurvivalArenaModifierBG.Repeat = new Vector2(nameWidth + 2, 1);
                m_SurvivalArenaModifierBG.Position = m_SurvivalArenaModifierBG.Position.WithX((int)((EngineSettings.Singleton.GameResolution.X - m_SurvivalArenaModifierBG.Repeat.X) / 2.0f));
                m_SurvivalArenaModifierBGLeft.Position = m_SurvivalArenaModifierBGLeft.Position.WithX(m_SurvivalArenaModifierBG.Position.X - m_SurvivalArenaModifierBGLeft.Animator.GetCurrentFrameRect(false).Width);
                m_SurvivalArenaModifierBGRight.Position = m_SurvivalArenaModifierBGLeft.Position.WithX(m_SurvivalArenaModifierBG.Position.X + m_SurvivalArenaModifierBG.Repeat.X);
                m_SurvivalArenaModifierWarningLeft.Position = m_SurvivalArenaModifierWarningLeft.Position.WithX(m_SurvivalArenaModifierBGLeft.Position.X - 10);
                m_SurvivalArenaModifierWarningLeft.Animator.Replay(false);
                m_SurvivalArenaModifierWarningRight.Position = m_SurvivalArenaModifierWarningRight.Position.WithX(m_SurvivalArenaModifierBGRight.Position.X + 14);
                m_SurvivalArenaModifierWarningRight.Animator.Replay(false);
            }
        }

        public void HideSurvivalArenaModifier()
        {
            m_SurvivalArenaModifierGroup.Visible = false;
        }

        /// <summary>
        /// Restarts both collapse animations and plays the collapse sound.
        /// </summary>
        public void StartSurvivalPortalCollapse()
        {
            m_SurvivalPortalCollapseHole.Replay();
            m_SurvivalPortalCollapseOverlay.Replay();
            AudioManager.Singleton.PlaySound(SURVIVAL_GAME_OVER_COLLAPSE_SOUND);
        }
        /// <summary>
        /// Must be called each frame while the collapse plays, so both layers follow the camera
        /// shake.
        /// </summary>
        public void UpdateSurvivalPortalCollapse()
        {
            m_SurvivalPortalCollapseHole.RenderOffset = Scene2d.Active.CurrentCamera.ShakeOffset;
            m_SurvivalPortalCollapseOverlay.RenderOffset = Scene2d.Active.CurrentCamera.ShakeOffset;
        }
        public void StopSurvivalPortalCollapse()
        {
            m_SurvivalPortalCollapseHole.Stop();
            m_SurvivalPortalCollapseOverlay.Stop();
            m_SurvivalPortalCollapseHole.RenderOffset = Vector2.Zero;
            m_SurvivalPortalCollapseOverlay.RenderOffset = Vector2.Zero;
        }
        /// <summary>
        /// True once both collapse animations have finished.
        /// </summary>
        public bool IsSurvivalPortalCollapseDone => m_SurvivalPortalCollapseHole.Finished && m_SurvivalPortalCollapseOverlay.Finished;

        /// <summary>
        /// Shows or hides both portal labels. When showing, each frame is resized to its text width
        /// plus 16 and centred on its text; both frames take the return-home frame's height.
        /// </summary>
        public void ToggleDimensionalPortals(bool show)
        {
            if (show)
            {
                int returnWidth = (int)m_ReturnHomeText.GetSize().X;
                int travelDeeperWidth = (int)m_TravelDeeperText.GetSize().X;

                m_ReturnHomeFrame.Size = new Rectangle(0, 0, returnWidth + 16, m_ReturnHomeFrame.Size.Height); 
                m_ReturnHomeFrame.Position = m_ReturnHomeFrame.Position.WithX(m_ReturnHomeText.Position.X - m_ReturnHomeFrame.Size.Width * 0.5f);

                m_TravelDeeperFrame.Size = new Rectangle(0, 0, travelDeeperWidth + 16, m_ReturnHomeFrame.Size.Height); 
                m_TravelDeeperFrame.Position = m_TravelDeeperFrame.Position.WithX(m_TravelDeeperText.Position.X - m_TravelDeeperFrame.Size.Width * 0.5f);
            }

            m_ReturnHomeText.Visible = show;
            m_TravelDeeperText.Visible = show;
            m_ReturnHomeFrame.Visible = show;
            m_TravelDeeperFrame.Visible = show;
        }

        /// <summary>
        /// These initializers read GameSettings.Singleton when the HUD object is constructed, so
        /// the settings must already exist then.
        /// </summary>
        private Engine.Audio.SoundID PowerLevelUpSound = new Engine.Audio.SoundID(GameSettings.Singleton.PowerLevelUpSound);
        private Engine.Audio.SoundID SurvivalPerkSound = new Engine.Audio.SoundID(GameSettings.Singleton.SurvivalPerkSound);

        /// <summary>
        /// Confirms the completion screen when it is showing; the host also sends a Custom context
        /// message to clients.
        /// </summary>
        public override void Accept()
        {
            base.Accept();

            if (_fsm.IsInState((byte)States.CompletionHUD))
            {
                m_CompletionHUD.Confirm();

                if (NetworkManagerBase.Singleton.IsHost)
                {
                    BinaryWriter writer = m_CharContainer.CreateContextMessage(CharacterSelectionContextMessage.Custom);
                    NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.ContextMessage, writer, true, null);
                }
            }
        }

        /// <summary>
        /// Cancel steps back through the pause screens: from the pause menu it unpauses, and from
        /// options or the move list it returns to the pause menu.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();

            if (Paused)
            {
                switch ((States)_fsm.CurrentState)
                {
                    case States.Paused:
                        Paused = false;
                        break;
                    case States.Options:
                        // A language change needs a restart when asset packs are enabled and
                        // either the old or the new language has a pack; the previous ID is
                        // checked for -1 before indexing the language list.
                        if (m_OptionsPreviousLanguageID != LocManager.Singleton.CurrentLanguage && AssetPackManager.Enabled)
                        {
						    bool requireRestart = false;
                            if (m_OptionsPreviousLanguageID >= 0 && AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.LanguageList[m_OptionsPreviousLanguageID].Codename) != null)
                                requireRestart = true;
                            if (AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.LanguageCodeName) != null)
                                requireRestart = true;

                            if (requireRestart) {
                                // The reload flag is set and the notice is shown instead of
                                // returning to the pause menu.
                                GameInfo.Singleton.ReloadAssetPacksOnReturnToTitle = true;
                                OpenExitGameToApplyNotice();
                                return;
                            }
                        }
                        // Voice-over language changes go through the same pack check, comparing
                        // the old and new voice-over language names.
                        if (m_OptionsPreviousVOLanguageName != LocManager.Singleton.VoiceOverLanguageName && AssetPackManager.Enabled)
                        {
                            bool requireRestart = false;
                            if (m_OptionsPreviousVOLanguageName != null && AssetPackManager.Singleton.FindPackByLanguage(m_OptionsPreviousVOLanguageName) != null)
                                requireRestart = true;
                            if (AssetPackManager.Singleton.FindPackByLanguage(LocManager.Singleton.VoiceOverLanguageName) != null)
                                requireRestart = true;

                            if (requireRestart) {
                                GameInfo.Singleton.ReloadAssetPacksOnReturnToTitle = true;
                                OpenExitGameToApplyNotice();
                                return;
                            }
                        }
                        _fsm.ChangeState((byte)States.Paused);
                        break;
                    case States.MovesList:
                        _fsm.ChangeState((byte)States.Paused);
                        break;
                }
            }
        }

        #region FSM

        /// <summary>
        /// Idle hides the pause menu, prompts and multi-dash overlay on entry; each tick the pause
        /// button shows only for touch play with virtual buttons on.
        /// </summary>
        private void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    ButtonDisplay.ActiveButtons = 0;

                    if (GameContextManager.Singleton.MultiDash != null)
                        GameContextManager.Singleton.MultiDash.Visible = false;

                    m_PauseMenu.Visible = false;
                    break;

                case FSM.StateStep.Tick:
                    if (PlayerManager.Singleton.LocalHostPlayer != null && PlayerManager.Singleton.LocalHostPlayer.Controller != null && PlayerManager.Singleton.LocalHostPlayer.Controller.GetControllerType() != ParisInputType.Touch)
                    {
                        m_PauseButton.Visible = false;
                    }
                    else
                    {
                        m_PauseButton.Visible = GameContextManager.Singleton.VirtualButtonRender.ShouldRender;
                    }
                    break;
            }
        }

        /// <summary>
        /// Pause screen: its constructor sets up the menu for the owner and the mode, fills
        /// challenges and secrets in Story, and keeps the cursor position when coming back from a
        /// sub-screen or popup. Tick refreshes the power bar, timer and cursor colour; the
        /// destructor hides per-visit elements.
        /// </summary>
        private void StatePaused(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:

                    // A challenge popup with more than 0.5 s left is cut to 0.5 s, and its animate
                    // timer is advanced by the same amount: 4.0 s left becomes 0.5 s, with 3.5 s
                    // added to the animate timer.
                    if (m_ChallengeUpdateTimer > 0.5f)
                    {
                        m_ChallengeUpdateAnimateTimer += m_ChallengeUpdateTimer - 0.5f;
                        m_ChallengeUpdateTimer = 0.5f;
                    }

                    m_PauseTitle.Visible = true;
                    
                    UpdatePowerLevelBar();
                    m_UnpausedGroup.Visible = false;
                    m_Timer.Visible = GameInfo.Singleton.GameMode != GameMode.Survival;
                    UpdateTimerTime();
                    UpdateDifficulty();

                    // Prompts show only for a non-touch owner.
                    if (PauseOwner != null && PauseOwner.GetControllerType() != ParisInputType.Touch)
                        ButtonDisplay.ActiveButtons = MenuButtons.Accept | MenuButtons.Cancel;

                    // The multi-dash overlay is shown only when the local host owns the pause, and
                    // that owner cannot pick Leave.
                    bool isLocalHostOwner = false;
                    if (PlayerManager.Singleton.LocalHostPlayer != null)
                        isLocalHostOwner = PauseOwner == PlayerManager.Singleton.LocalHostPlayer.Controller;

                    GameContextManager.Singleton.MultiDash.Visible = isLocalHostOwner;
                    m_PauseMenuSelection.Items[(int)PauseMenuSelection.Leave].Hidden = isLocalHostOwner;

                    m_PauseMenu.Visible = true;
                    m_OptionsSelection.Visible = false;
                    m_MovesListSelection.Visible = false;
                    m_PauseMenuSelection.Visible = true;
                    m_Hud.Focus = m_PauseMenuSelection;

                    // In Story, return-to-map is offered only to the local host when it is also
                    // the network host; every mode offers return-to-main-menu only to the local
                    // host owner.
                    if ((int)GameInfo.Singleton.GameMode == (int)GameMode.Story)
                    {
                        m_ChallengesOverview.Visible = true;
                        m_CustomGameOverview.Visible = false;

                        bool isHost = NetworkManagerBase.Singleton.IsHost;

                        m_PauseMenuSelection.Items[(int)PauseMenuSelection.ReturnToMap].Hidden = !isHost || !isLocalHostOwner;
                        m_PauseMenuSelection.Items[(int)PauseMenuSelection.ReturnToMainMenu].Hidden = !isLocalHostOwner;  
                    }
                    else
                    {
                        m_ChallengesOverview.Visible = false;
                        if (GameInfo.Singleton.GameMode.Equals(GameMode.Arcade) && GameInfo.Singleton.IsCustomGameMode)
                        {
                            // Places the custom game badge 3 units right of the measured title.
                            m_CustomGameBadge.Position2D = new Vector2(m_CustomGameTitle.Position.X + (m_CustomGameTitle.GetSize().X + 3), m_CustomGameBadge.InitialPosition.Y);
                            m_CustomGameOverview.Visible = true;
                        }
                        else
                        {
                            m_CustomGameOverview.Visible = false;
                        }

                        m_PauseMenuSelection.Items[(int)PauseMenuSelection.ReturnToMap].Hidden = true;
                        m_PauseMenuSelection.Items[(int)PauseMenuSelection.ReturnToMainMenu].Hidden = !isLocalHostOwner;
                    }

                    // The cursor goes back to the first entry only on a fresh pause, not when
                    // returning from a popup, the move list or options.
                    if (_fsm.PreviousState != (byte)States.WaitForPopup
                         && _fsm.PreviousState != (byte)States.MovesList
                         && _fsm.PreviousState != (byte)States.Options)
                    {
                        m_PauseMenuSelection.Reset();
                    }
                    // The cursor colour follows the selected entry.
                    m_PauseMenuSelection.CursorColor = GameColors.GetMenuSelectionColor(m_PauseMenuSelection.Selection);

                    // Center the menu for arcade mode
                    if (GameInfo.Singleton.GameMode == GameMode.Arcade && !GameInfo.Singleton.IsCustomGameMode)
                    {
                        // The menu is centred horizontally at half the game resolution, with
                        // centre cursor animations and offsets; this runs only for non-custom
                        // arcade games.
                        m_PauseMenuSelection.Position = m_PauseMenuSelection.Position.WithX(EngineSettings.Singleton.GameResolution.X / 2);
                        m_PauseMenuSelection.Cursor.CurrentAnimationName = "Center";
                        m_PauseMenuSelection.CursorOffset = new Vector2(0, -6);
                        m_PauseMenuSelection.OffCursor.CurrentAnimationName = "Center";
                        m_PauseMenuSelection.OffCursorOffset = new Vector2(0, -7);
                    }

                    StageData data = GameInfo.Singleton.CurrentStageData;
                    if (data != null && (int)GameInfo.Singleton.GameMode == (int)GameMode.Story)
                    {
                        // Each challenge row shows its title with a colon and its status string.
                        List<ChallengeInfo> challenges = data.GetChallenges();

                        // Display them all
                        for (int i = 0; i < Math.Min(challenges.Count, CHALLENGE_MAX_COUNT); ++i)
                        {
                            m_ChallengeTitleLabels[i].OverrideString = challenges[i].GetChallengeTitle() + ":";
                            m_ChallengeValueLabels[i].OverrideString = GetChallengeStatusString(challenges[i]);
                        }

                        // Retrieve & show progress
                        int s = 0;
                        // Secrets are cameos plus side-mission collectibles; the found count comes
                        // from the local host's save for this stage, for example 3 cameos and 2
                        // collectibles found out of 8 shows "5/8".
                        int maxS = data.CameoPickups.Count + data.SideMissionCollectibles.Count;

                        // Reads LocalHostPlayer without a null check, so this path needs a local
                        // host player in Story.
                        SaveGame save = PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame;
                        if (save != null && GameInfo.Singleton.CurrentStageData != null)
                        {
                            SaveGameLevelInfo levelInfo = save.GetOrCreateLevelInfo(GameInfo.Singleton.CurrentStageData.Name);

                            if (levelInfo != null)
                            {
                                s += levelInfo.CameosPickedUp.Count;
                                s += levelInfo.CollectiblesPickedUp.Count;
                            }
                        }

                        m_SecretsValue.OverrideString = s.ToString() + "/" + maxS.ToString();
                    }

                    ButtonDisplay.RefreshLayout();
                    break;

                case FSM.StateStep.Tick:
                    UpdatePowerLevelBar();
                    UpdateTimerTime();

                    if (m_PauseMenuSelection.HasChanged)
                        m_PauseMenuSelection.CursorColor = GameColors.GetMenuSelectionColor(m_PauseMenuSelection.Selection);
                    break;

                case FSM.StateStep.Render:
                    break;

                // Elements shown per visit are hidden again. The unpaused group returns only when
                // heading to Idle, and the power bar and timer stay visible while a popup covers
                // the pause screen.
                case FSM.StateStep.Destructor:
                    m_CustomGameOverview.Visible = false;
                    m_DifficultyArcade.Visible = false;
                    m_DifficultyValueArcade.Visible = false;
                    m_DifficultyStory.Visible = false;
                    m_DifficultyValueStory.Visible = false;

                    if (_fsm.NextState == (byte)States.Idle) // Are we unpausing?
                        m_UnpausedGroup.Visible = true;

                    if (_fsm.NextState != (byte)States.WaitForPopup)
                    {
                        m_PowerLevelBar.Visible = false;
                        m_Timer.Visible = false;
                    }

                    m_Hud.Focus = null;
                    break;
            }
        }

        /// <summary>
        /// Options screen: on entry it shows and resets the options list, shows the options for the
        /// current controller, and records the current text and voice-over languages so Cancel can
        /// detect changes.
        /// </summary>
        private void StateOptions(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    m_PauseMenuSelection.Visible = false;
                    m_ChallengesOverview.Visible = false;
                    m_OptionsSelection.Visible = true;
                    m_Hud.Focus = m_OptionsSelection;
                    m_OptionsSelection.Reset();
                    m_OptionsSelection.CursorColor = GameColors.GetMenuSelectionColor(m_OptionsSelection.Selection);

                    m_PauseTitle.Visible = false;
                    m_OptionsTitle.Visible = true;

                    m_Options.HaveChanged = false;
                    m_Options.Show(_controller, m_OptionsSelection);

                    m_OptionsPreviousLanguageID = LocManager.Singleton.CurrentLanguage;
                    m_OptionsPreviousVOLanguageName = LocManager.Singleton.VoiceOverLanguageName;
                    break;

                case FSM.StateStep.Tick:
                    if (m_OptionsSelection.HasChanged)
                        m_OptionsSelection.CursorColor = GameColors.GetMenuSelectionColor(m_OptionsSelection.Selection);
                    break;

                case FSM.StateStep.Render:
                    break;

                case FSM.StateStep.Destructor:
                    
                    // Save settings ?
                    if (m_Options.HaveChanged)
                    {
                        // Changed settings re-enable saving on local settings saves and request
                        // one save of that type.
                        foreach (SettingsSaveGame save in SaveSystemBase.Singleton.GetSavesOfType<SettingsSaveGame>(true))
                        {
                            if (save != null && save.IsLocal)
                                save.SaveDisabled = false;
                        }

                        SaveSystemBase.Singleton.RequestSave(typeof(SettingsSaveGame));
                    }

                    m_OptionsTitle.Visible = false;
                    m_OptionsSelection.Visible = false;
                    m_Hud.Focus = null;
                    break;
            }
        }

        /// <summary>
        /// Move list screen: hides the pause entries, focuses and resets the move list, and shows
        /// only the cancel prompt for a non-touch owner.
        /// </summary>
        public void StateMoveList(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    m_PauseTitle.Visible = false;
                    m_MoveListTitle.Visible = true;

                    m_PauseMenuSelection.Visible = false;
                    m_ChallengesOverview.Visible = false;
                    m_Hud.Focus = m_MovesListSelection;
                    m_MovesListSelection.ResetSelection();
                    m_MovesListSelection.Visible = true;

                    if (PauseOwner != null && PauseOwner.GetControllerType() != ParisInputType.Touch)
                        ButtonDisplay.ActiveButtons = MenuButtons.Cancel;
                    break;

                case FSM.StateStep.Destructor:
                    m_MoveListTitle.Visible = false;
                    m_MovesListSelection.Visible = false;
                    break;
            }

        }

        /// <summary>
        /// Status order is completed, then counted progress, then in progress, then failed; a
        /// counted challenge at 2 of 5 shows "2/5" until it completes.
        /// </summary>
        private string GetChallengeStatusString(ChallengeInfo challenge)
        {
            if (challenge.Completed)
                return LOCID_CHALLENGE_COMPLETED.GetString();

            if (challenge.Count > 0)
                return challenge.ProgressCount.ToString() + "/" + challenge.Count.ToString();

            if (challenge.Failed == false)
                return LOCID_CHALLENGE_INPROGRESS.GetString();

            return LOCID_CHALLENGE_FAILED.GetString();
        }

        /// <summary>
        /// Width of the update title up to and including its first "]", or 0 when it has none; the
        /// description is placed after that width.
        /// </summary>
        private float GetChallengeTitlePrefixWidth()
        {
            int bracketIndex = m_ChallengeUpdateTitle.RawDisplayText.IndexOf("]");
            if (bracketIndex < 0)
                return 0.0f;

            return Renderer.Singleton.MeasureString(m_ChallengeUpdateTitle.TextFont.GetFontIndex(), m_ChallengeUpdateTitle.DisplayText, 0, bracketIndex + 1).X;
        }

        /// <summary>
        /// Places the badge below and left of the description, or beside the title's measured width
        /// when the bottom placement is off.
        /// </summary>
        private void PlaceChallengeUpdateBadge()
        {
            if (CHALLENGE_HUD_BOTTOM_BADGE)
            {
                m_ChallengeUpdateBadge.Position = m_ChallengeUpdateText.Position + CHALLENGE_BADGE_BOTTOM_OFFSET.ToVector3() - CHALLENGE_BADGE_BOTTOM_DESC_PADDING_X * Vector3.UnitX;
            }
            else
            {
                float titleWidth = Renderer.Singleton.MeasureString(m_ChallengeUpdateTitle.TextFont.GetFontIndex(), m_ChallengeUpdateTitle.DisplayText).X;
                m_ChallengeUpdateBadge.Position = m_ChallengeUpdateTitle.Position + titleWidth * Vector3.UnitX + CHALLENGE_BADGE_OFFSET_BESIDE_TITLE.ToVector3();
            }
        }

        /// <summary>
        /// Shows a challenge popup in Story unless the challenge updates cheat is on. Null info
        /// gives the title-only level-start reminder for 8 s; real updates show the description and
        /// a badge coloured by completed or failed state for 5 s.
        /// </summary>
        private void ShowChallengeUpdate(ChallengeUpdateMessageExtraInfo info)
        {
            if (CheatManager.Singleton.IsActive((int)CheatType.ChallengeUpdatesOff) || GameInfo.Singleton.GameMode != GameMode.Story)
                return;

            Color titleColor = GameSettings.Singleton.ChallengeTitleColorUpdate;
            Color titleOutlineColor = GameSettings.Singleton.ChallengeTitleOutlineColorUpdate;
            Color descriptionColor = GameSettings.Singleton.ChallengeDescriptionColorUpdate;
            Color descriptionOutlineColor = GameSettings.Singleton.ChallengeDescriptionOutlineColorUpdate;
            string badgeAnimation = CHALLENGE_BADGE_ANIM_NOTIFICATION;

            if (info != null)
            {
                if (info.IsCompleted)
                {
                    titleColor = GameSettings.Singleton.ChallengeTitleColorCompleted;
                    titleOutlineColor = GameSettings.Singleton.ChallengeTitleOutlineColorCompleted;
                    descriptionColor = GameSettings.Singleton.ChallengeDescriptionColorCompleted;
                    descriptionOutlineColor = GameSettings.Singleton.ChallengeDescriptionOutlineColorCompleted;
                    badgeAnimation = CHALLENGE_BADGE_ANIM_COMPLETED;
                }
                else if (info.IsFailed)
                {
                    titleColor = GameSettings.Singleton.ChallengeTitleColorFailed;
                    titleOutlineColor = GameSettings.Singleton.ChallengeTitleOutlineColorFailed;
                    descriptionColor = GameSettings.Singleton.ChallengeDescriptionColorFailed;
                    descriptionOutlineColor = GameSettings.Singleton.ChallengeDescriptionOutlineColorFailed;
                    badgeAnimation = CHALLENGE_BADGE_ANIM_FAILED;
                }
            }

            m_ChallengeUpdateGroup.Visible = true;
            m_ChallengeUpdateTitle.TextColor = titleColor;
            m_ChallengeUpdateTitle.OutlineColor = titleOutlineColor;
            m_ChallengeUpdateText.Visible = false;
            m_ChallengeUpdateBadge.Visible = false;

            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.ChallengeText))
                {
                    m_ChallengeUpdateText.OverrideString = info.ChallengeText;
                    // The description starts after the title's bracket prefix and, with the bottom
                    // badge, 20 units further right.
                    m_ChallengeUpdateText.Position = new Vector3(m_ChallengeUpdateTitle.Position.X + GetChallengeTitlePrefixWidth(), m_ChallengeUpdateText.InitialPosition.Y, 0);

                    if (CHALLENGE_HUD_BOTTOM_BADGE)
                        m_ChallengeUpdateText.Position += CHALLENGE_BADGE_BOTTOM_DESC_PADDING_X * Vector3.UnitX;

                    m_ChallengeUpdateText.TextColor = descriptionColor;
                    m_ChallengeUpdateText.OutlineColor = descriptionOutlineColor;
                    m_ChallengeUpdateText.Visible = true;
                }

                m_ChallengeUpdateBadge.Animator.CurrentAnimationName = badgeAnimation;
                PlaceChallengeUpdateBadge();
                m_ChallengeUpdateBadge.Visible = true;
            }

            m_ChallengeUpdateTimer = info != null ? CHALLENGE_UPDATE_SHOWN_TIME : CHALLENGE_LEVEL_START_REMINDER_SHOWN_TIME;
            m_ChallengeUpdateAnimateTimer = 0.0f;
        }

        /// <summary>
        /// Slides and fades the challenge popup, hides it when time runs out and shows the next
        /// queued update; it does nothing outside Story or with the challenge updates cheat on.
        /// </summary>
        void TickChallengeUpdate(float deltaTime)
        {
            if (CheatManager.Singleton.IsActive((int)CheatType.ChallengeUpdatesOff) || GameInfo.Singleton.GameMode != GameMode.Story)
                return;

            if (m_ChallengeUpdateTimer > 0.0f)
            {
                m_ChallengeUpdateTimer -= deltaTime;
                m_ChallengeUpdateAnimateTimer += deltaTime;

                Vector3 offsetY = (float)Easing.Sine.EaseInOut(1 - ParisMath.Clamp(m_ChallengeUpdateAnimateTimer / CHALLENGE_MOVE_DURATION, 0.0f, 1.0f)) * Vector3.UnitY * CHALLENGE_MOVE_OFFSET_Y;

                m_ChallengeUpdateTitle.Position = m_ChallengeUpdateTitle.InitialPosition + offsetY;

                if (m_ChallengeUpdateText.Visible)
                {
                    // The description follows the title's slide while keeping its bracket offset
                    // and badge padding.
                    m_ChallengeUpdateText.Position = new Vector3(m_ChallengeUpdateTitle.Position.X + GetChallengeTitlePrefixWidth(), m_ChallengeUpdateText.InitialPosition.Y, 0) + offsetY;

                    if (CHALLENGE_HUD_BOTTOM_BADGE)
                        m_ChallengeUpdateText.Position += CHALLENGE_BADGE_BOTTOM_DESC_PADDING_X * Vector3.UnitX;
                }

                if (m_ChallengeUpdateBadge.Visible)
                    PlaceChallengeUpdateBadge();

                float alphaFactor = ParisMath.Clamp(m_ChallengeUpdateAnimateTimer / CHALLENGE_FADE_IN_DURATION, 0.0f, 1.0f) * ParisMath.Clamp(m_ChallengeUpdateTimer / CHALLENGE_FADE_OUT_DURATION, 0.0f, 1.0f);

                m_ChallengeUpdateTitle.TextColor = m_ChallengeUpdateTitle.TextColor.WithAlpha(alphaFactor);
                m_ChallengeUpdateTitle.OutlineColor = m_ChallengeUpdateTitle.OutlineColor.WithAlpha(alphaFactor);
                m_ChallengeUpdateTitle.DropShadowColor = m_ChallengeUpdateTitle.DropShadowColor.WithAlpha(alphaFactor);
                m_ChallengeUpdateText.TextColor = m_ChallengeUpdateText.TextColor.WithAlpha(alphaFactor);
                m_ChallengeUpdateText.OutlineColor = m_ChallengeUpdateText.OutlineColor.WithAlpha(alphaFactor);
                m_ChallengeUpdateText.DropShadowColor = m_ChallengeUpdateText.DropShadowColor.WithAlpha(alphaFactor);
                m_ChallengeUpdateBadge.Animator.AnimColor = m_ChallengeUpdateBadge.Animator.AnimColor.WithAlpha(alphaFactor);
                // The touch pause indicator fades with the popup.
                m_PauseIndicator.TextureColor = m_PauseIndicator.TextureColor.WithAlpha(alphaFactor);

                if (m_ChallengeUpdateTimer <= 0.0f)
                {
                    m_ChallengeUpdateGroup.Visible = false;

                    if (m_ChallengeUpdateQueue.Count > 0)
                        ShowChallengeUpdate(m_ChallengeUpdateQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Completion screen: on entry it hides the pause menu and clears the base paused flag
        /// directly, so the Paused setter's change to Idle does not run. Each tick advances the
        /// completion HUD, and it moves on to the post-credit state once that HUD starts
        /// disappearing.
        /// </summary>
        private void StateCompletionHUD(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    m_PauseMenu.Visible = false;
                    _paused = false;
                    m_UnpausedGroup.Visible = true;
                    GameContextManager.Singleton.MultiDash.Visible = false;
                    ButtonDisplay.ActiveButtons = 0;
                    m_CompletionHUD.Show();
                    break;

                case FSM.StateStep.Tick:
                    m_CompletionHUD.Tick(deltaTime);

                    // The host keeps a local owner for confirming, even if none was set.
                    if (PauseOwner == null && NetworkManagerBase.Singleton.IsHost && PlayerManager.Singleton.LocalHostPlayer != null)
                        PauseOwner = (MenuController)PlayerManager.Singleton.LocalHostPlayer.Controller;

                    if (m_CompletionHUD.IsDisappearing)
                        _fsm.ChangeState((byte)States.PostCreditCutscene);
                    break;

                case FSM.StateStep.Render:
                    m_CompletionHUD.Render();
                    break;

                case FSM.StateStep.Destructor:
                    ButtonDisplay.ActiveButtons = 0;
                    m_CompletionHUD.Reset();
                    break;
            }
        }

        /// <summary>
        /// After the completion HUD leaves the screen, starts the cutscene object named by
        /// PostCreditCutscene once, then waits for it to finish. When there is no such object, or
        /// it is done or inactive, the host sends EndStage and every peer stops waiting.
        /// </summary>
        private void StatePostCreditCutscene(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    m_PostCreditCutsceneStarted = false;
                    m_SentEndStageRequest = false;
                    break;

                case FSM.StateStep.Tick:
                    m_CompletionHUD.Tick(deltaTime);

                    if (m_CompletionHUD.OnScreen)
                        break;

                    // An empty or unknown cutscene name yields null, which skips straight to the
                    // end-stage step on the next tick.
                    CutscenePlayer player = Scene2d.Active.GetGameObject2dByName(PostCreditCutscene) as CutscenePlayer;

                    if (!m_PostCreditCutsceneStarted)
                    {
                        if (player != null)
                            player.Active = true;

                        m_PostCreditCutsceneStarted = true;
                    }
                    else if (m_SentEndStageRequest || (player != null && !player.IsDone && player.Active))
                    {
                        break;
                    }
                    else
                    {
                        if (NetworkManagerBase.Singleton.IsHost)
                            MessageSystem.Singleton.SendMessage(null, (int)GameNetworkMessageType.EndStage, null, true, true);

                        m_SentEndStageRequest = true;
                        break;
                    }
                    break;

                case FSM.StateStep.Render:
                    m_CompletionHUD.Render();
                    break;
            }
        }

        /// <summary>
        /// While a popup is open, the power bar keeps updating and the whole screen is dimmed with
        /// black at alpha 128 of 255.
        /// </summary>
        public void StateWaitForPopup(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    UpdatePowerLevelBar();
                    break;

                case FSM.StateStep.Render:
                    EngineSettings settings = EngineSettings.Singleton;
                    Renderer.Singleton.DrawBox(new Rectangle(0, 0, (int)settings.GameResolution.X, (int)settings.GameResolution.Y), new Color(0, 0, 0, 128), 0.0f);
                    break;
            }
        }

        #endregion // FSM

        /// <summary>
        /// Sync format: a byte count of gauges, then for each a visibility flag, and for visible
        /// ones the name's loc ID string, front ratio and back ratio. ReadNetworkGameSync must read
        /// the same fields in the same order.
        /// </summary>
        public override void WriteNetworkGameSync(BinaryWriter writer)
        {
            writer.Write((byte)CurrentBossGauges.Count);
            foreach (BossGauge g in CurrentBossGauges)
            {
                writer.Write(g.Name.Visible);
                if (g.Name.Visible)
                {
                    writer.Write(g.Name.Text.ID);
                    writer.Write(g.Gauge.CurrentRatio);
                    writer.Write(g.BackGauge.CurrentRatio);
                    UpdateBossBarPosition();
                }
            }
            base.WriteNetworkGameSync(writer);
        }
        /// <summary>
        /// Reads every entry even when it has more gauges than this peer, so the stream stays
        /// aligned for the base reader; extra entries are dropped.
        /// </summary>
        public override bool ReadNetworkGameSync(BinaryReader reader)
        {
            int count = reader.ReadByte();
            for (int i = 0; i < count;  i++)
            {
                LocID name = null;
                float health = 0, backHealth = 0;
                bool visible = reader.ReadBoolean();
                if (visible)
                {
                    name = new LocID(reader.ReadString());
                    health = reader.ReadSingle();
                    backHealth = reader.ReadSingle();
                }
                if (i < CurrentBossGauges.Count)
                {
                    BossGauge g = CurrentBossGauges[i];
                    // Visible gauges take the host's name and ratios instantly and are laid out
                    // again.
                    g.Name.Visible = visible;
                    if (visible)
                    {
                        g.Name.Text = name;
                        g.Gauge.SetRatio(health, 0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
                        g.BackGauge.SetRatio(backHealth, 0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
                        UpdateBossBarPosition();
                    }
                }
            }
                
            return base.ReadNetworkGameSync(reader);
        }

        /// <summary>
        /// Counts down each gauge's shake and flash timers and refreshes the layout.
        /// </summary>
        private void TickBossBar(float deltaTime)
        {
            foreach (BossGauge g in CurrentBossGauges)
            {
                if (g.ShakeTimer > 0)
                    g.ShakeTimer -= deltaTime;
                if (g.FlashTimer > 0)
                    g.FlashTimer -= deltaTime;
                UpdateBossBarPosition();
            }
            
        }

        /// <summary>
        /// Lays out visible gauges: name backgrounds are sized to the text plus rank stars and 6
        /// units, one gauge alone is centred on screen, and with two the even slot and odd slot
        /// mirror each other. In Survival both gauges share the position of the widest.
        /// </summary>
        private void UpdateBossBarPosition()
        {
            var gauges = CurrentBossGauges;
            for (int i = 0; i < gauges.Count; i++)
            {
                BossGauge g = gauges[i];
                if (g.Name.Visible)
                {
                    int textWidth = (int)g.Name.GetSize().X;

                    g.RankWidth = 0;
                    if (GameInfo.Singleton.GameMode == GameMode.Survival)
                    {
                        g.Rank2Star.Visible = false;
                        if (g.Rank >= 2)
                        {
                            // Each shown rank star adds its frame width plus 1 to RankWidth; rank
                            // 3 shows both stars.
                            g.RankWidth += (g.Rank2Star.Animator.GetCurrentFrameRect(false).Width + 1);
                            g.Rank2Star.Visible = true;
                        }
                        g.Rank3Star.Visible = false;
                        if (g.Rank >= 3)
                        {
                            g.RankWidth += (g.Rank3Star.Animator.GetCurrentFrameRect(false).Width + 1);
                            g.Rank3Star.Visible = true;
                        }
                    }

                    int tipWidth = g.NameBackgroundTip.Animator.GetCurrentFrameRect(false).Width;

                    // While flashing, the gauge shows its background instead of its bar.
                    bool flash = g.FlashTimer > 0;
                    g.Gauge.BarVisible = !flash;
                    g.Gauge.BackgroundVisible = flash;

                    // Reads gauges[1], so each gauge list needs at least two entries, as Init
                    // creates.
                    bool singleBar = !gauges[1].Name.Visible;
                    if (singleBar)
                    {
                        // Centres the strip of tip, background and gauge: with a 480 resolution,
                        // tip 8, background 60 and gauge 200 the total is 268, so the name sits at
                        // 8 + 60 + 106 - 2 = 172.
                        int totalWidth = tipWidth + (int)g.NameBackground.Repeat.X + g.Gauge.Width;
                        Vector3 pos = g.Name.InitialPosition.WithX(tipWidth + g.NameBackground.Repeat.X + (int)((EngineSettings.Singleton.GameResolution.X - totalWidth) / 2.0f) - 2);
                        g.Name.Position = pos + g.ShakeOffset;
                    } 
                    else
                    {
                        g.Name.Position = g.Name.InitialPosition + g.ShakeOffset;
                    }

                    // Sets the name's own position RankWidth further left than Position, leaving
                    // room for the rank stars.
                    g.Name.NonRecursivePosition = g.Name.Position - Vector3.UnitX * g.RankWidth;

                    g.NameBackground.Repeat = new Vector2(textWidth + g.RankWidth + 6, 1);

                    // Even slots and all survival gauges put the bar right of the name with the
                    // background and tip to its left; odd slots put the bar to the left and the
                    // tip at the background's right end.
                    if (i % 2 == 0 || GameInfo.Singleton.GameMode == GameMode.Survival)
                    {
                        g.Gauge.Position = g.Gauge.Position.WithX(g.Name.Position.X - 4);
                        g.BackGauge.Position = g.Gauge.Position.WithX(g.Name.Position.X - 4);
                        g.NameBackground.Position = g.NameBackground.Position.WithX(g.Name.Position.X - (textWidth + g.RankWidth) - 1);
                        g.NameBackgroundTip.Position = g.NameBackground.Position - Vector3.UnitX * tipWidth;
                        if (GameInfo.Singleton.GameMode == GameMode.Survival)
                        {
                            g.Rank2Star.Position = g.Rank2Star.InitialPosition.WithX(g.Name.Position.X - (g.Rank2Star.Animator.GetCurrentFrameRect(false).Width * 0.5f + 1));
                            g.Rank3Star.Position = g.Rank3Star.InitialPosition.WithX(g.Rank2Star.Position.X - (g.Rank3Star.Animator.GetCurrentFrameRect(false).Width + 1));
                        }
                    } else
                    {
                        g.Gauge.Position = g.Gauge.Position.WithX(g.Name.Position.X - g.Gauge.Width - 6);
                        g.BackGauge.Position = g.Gauge.Position.WithX(g.Name.Position.X - g.Gauge.Width - 6);
                        g.NameBackground.Position = g.NameBackground.Position.WithX(g.Name.Position.X - 4);
                        g.NameBackgroundTip.Position = g.NameBackground.Position + Vector3.UnitX * (g.NameBackground.Repeat.X - 2);
                    }
                }
            }

            // In Survival the widest visible gauge is centred with a 16-unit shift, and every
            // other gauge takes the same X plus its own shake.
            if (GameInfo.Singleton.GameMode == GameMode.Survival)
            {
                int max = int.MinValue;
                int maxIndex = -1;

                for (int i = 0; i < gauges.Count; i++)
                {
                    BossGauge g = gauges[i];
                    if (g.Name.Visible)
                    {
                        int tipWidth = g.NameBackgroundTip.Animator.GetCurrentFrameRect(false).Width;
                        int totalWidth = tipWidth + (int)g.NameBackground.Repeat.X + g.RankWidth + g.Gauge.Width;
                        if (totalWidth > max)
                        {
                            max = totalWidth;
                            maxIndex = i;
                        }
                    }
                }

                if (maxIndex >= 0)
                {
                    BossGauge g = gauges[maxIndex];
                    int tipWidth = g.NameBackgroundTip.Animator.GetCurrentFrameRect(false).Width;
                    Vector3 pos = g.Name.InitialPosition.WithX(tipWidth + g.NameBackground.Repeat.X + (int)((EngineSettings.Singleton.GameResolution.X - max) / 2.0f) - 16);
                    g.Name.Position = pos + g.ShakeOffset;
                    g.Name.NonRecursivePosition = g.Name.Position - Vector3.UnitX * g.RankWidth;
                    for (int i = 0; i < gauges.Count; i++)
                    {
                        if (i != maxIndex)
                        {
                            BossGauge h = gauges[i];
                            h.Name.Position = h.Name.Position.WithX(pos.X) + h.ShakeOffset;
                            h.Name.NonRecursivePosition = h.Name.Position - Vector3.UnitX * h.RankWidth;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles linked game messages after the base class and character container have seen
        /// them.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);
            
            m_CharContainer?.ProcessMessage(sender, messageType, param);

            switch (messageType)
            {
                case (int)MessageType.Cheat:
                    {
                        if (param is CheatMessageExtraInfo info)
                        {
                            switch (info.ID)
                            {
                                // Adds a debug co-op player on the first debug controller handle
                                // not in use, when there is room.
                                case (int)CheatType.AddCoopPlayer:
                                    if (PlayerManager.Singleton.Players.Count >= EngineSettings.Singleton.MaxPlayers)
                                        return;
                                    ulong an0 = 0;
                                    for (; an0 < (ulong)EngineSettings.Singleton.MaxPlayers; an0++)
                                        if (!PlayerManager.Singleton.ControllerAlreadyUsed(ParisInputType.Debug, an0))
                                            break;
                                    PlayerManager.DebugControllerType = typeof(DebugPlayerController);
                                    PlayerManager.Singleton.AddPlayer(ParisInputType.Debug, an0, false);
                                    break;
                                // Removes the last debug-controlled player, clearing its character
                                // and setting palette 1 first; only one player is removed per
                                // cheat.
                                case (int)CheatType.RemoveCoopPlayer:
                                    for (int i = PlayerManager.Singleton.Players.Count - 1; i >= 0; i--)
                                    {
                                        PlayerInfo pInfo = PlayerManager.Singleton.Players[i];
                                        if (pInfo != null && pInfo.Controller is DebugPlayerController)
                                        {
                                            (pInfo.Controller as DebugPlayerController).Deactivate();
                                            ((GamePlayerInfo)pInfo).SelectedCharacter = GamePlayerInfo.INVALID_CHARACTER;
                                            ((GamePlayerInfo)pInfo).SelectedPalette = 1;
                                            PlayerManager.Singleton.RemovePlayer(pInfo.PlayerID);
                                            return;
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    }
                case (int)GameNetworkMessageType.BossHUD:
                    {
                        BossHUDMessageExtraInfo info = param as BossHUDMessageExtraInfo;
                        // Skips when the settings flag equals the cheat state: with the boss HUD
                        // enabled the cheat turns bars off, and with it disabled the cheat turns
                        // them on.
                        if (GameSettings.Singleton.BossHUDEnabled == CheatManager.Singleton.IsActive((int)CheatType.BossHealthBarOff)) break;
                        var gauges = CurrentBossGauges;
                        switch (info.MsgType)
                        {
                            case BossMessageType.Started:
                                // A new boss first frees any named gauge whose bar is empty, then
                                // is ignored if a gauge already shows the same name ID.
                                for (int i = 0; i < gauges.Count; i++)
                                {
                                    BossGauge x = gauges[i];
                                    if (x.Name.Text != null && x.Gauge.CurrentRatio <= 0.0f)
                                    {
                                        x.Name.Text = null;
                                        x.Name.Visible = false;
                                    }
                                }
                                if (gauges.Find(x => x.Name.Text != null && x.Name.Text.ID == info.Name.ID) != null) return;
                                // Takes the first gauge with no name; with both in use it reports
                                // a failure and shows nothing.
                                int foundIndex = gauges.FindIndex((BossGauge x) => x.Name.Text == null);
                                if (foundIndex == -1)
                                {
                                    Fail.Throw("No free boss health gauge for boss with name LocID=" + info.Name.ID);
                                    break;
                                }
                                BossGauge bossGauge = gauges[foundIndex];
                                {
                                    bossGauge.Name.Text = info.Name;
                                    bossGauge.Rank = info.Rank;
                                    bossGauge.Name.Visible = true;
                                    // The gauge is laid out before both bars are set to the
                                    // starting ratio instantly.
                                    UpdateBossBarPosition();
                                    bossGauge.BackGauge.SetRatio(info.HealthRatio, 0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
                                    bossGauge.Gauge.SetRatio(info.HealthRatio, 0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
                                }
                                break;

                            case BossMessageType.Update:
                                int foundIndex2 = gauges.FindIndex((BossGauge x) => x.Name.Text != null && x.Name.Text.ID == info.Name.ID);
                                if (foundIndex2 == -1) break;
                                var bossGauge2 = gauges[foundIndex2];
                                {
                                    // A health drop compared with the previous target starts a
                                    // 0.35 s shake that alternates direction and a 0.04 s flash;
                                    // the back bar trails over 0.5 s while the front bar moves in
                                    // 0.1 s.
                                    float previous = bossGauge2.Gauge.TargetRatio;
                                    
                                    bossGauge2.Name.Visible = true;
                                    bossGauge2.BackGauge.SetRatio(info.HealthRatio, 0.5f, AnimatedGaugeBar.AnimationMethod.Linear);
                                    bossGauge2.Gauge.SetRatio(info.HealthRatio, 0.1f, AnimatedGaugeBar.AnimationMethod.Linear);
                                    if (previous > info.HealthRatio)
                                    {
                                        bossGauge2.ShakeTimer = GO_ARROW_UNLOCK_NAG_DELAY;
                                        bossGauge2.ShakeDirection = !bossGauge2.ShakeDirection;
                                        bossGauge2.FlashTimer = 0.04f;
                                    }
                                }
                                break;

                            // Hiding frees the gauge for the next boss.
                            case BossMessageType.GaugeHide:
                                int foundIndex3 = gauges.FindIndex((BossGauge x) => x.Name.Text != null && x.Name.Text.ID == info.Name.ID);
                                if (foundIndex3 == -1) break;
                                BossGauge bossGauge3 = gauges[foundIndex3];
                                {
                                    bossGauge3.Name.Visible = false;
                                    bossGauge3.Name.Text = null;
                                }
                                break;
                        }
                    }
                    break;
                case (int)GameMessageType.ChallengeUpdate:
                    {
                        ChallengeUpdateMessageExtraInfo updateInfo = param as ChallengeUpdateMessageExtraInfo;

                        // An update arriving while a popup is still on screen waits in the queue.
                        if (m_ChallengeUpdateTimer > 0.0f)
                            m_ChallengeUpdateQueue.Enqueue(updateInfo);
                        else
                            ShowChallengeUpdate(updateInfo);
                    }
                    break;

                // A power-level message can produce two popups, one for the base reward and one
                // for a bonus unlock; the second queues behind the first. Without a sending
                // player, the portrait is hidden and palette 0 is used.
                case (int)GameMessageType.PowerLevelUp:
                    {
                        LocID description = null;
                        LocID details = null;

                        Player actor = sender as Player;

                        byte charID = GamePlayerInfo.INVALID_CHARACTER;
                        if (actor != null)
                            charID = actor.GamePInfo.SelectedCharacter;

                        PowerLevelUpMessageExtraInfo info = param as PowerLevelUpMessageExtraInfo;


                        switch (info.Type)
                        {
                            case PowerLevelUnlockType.ExtraHP:
                                description = new LocID("mnuPowerLevelUpHPreward");
                                break;

                            case PowerLevelUnlockType.ExtraNP:
                                description = new LocID("mnuPowerLevelUpNinjaPowerreward");
                                break;

                            case PowerLevelUnlockType.ExtraLife:
                                description = new LocID("mnuPowerLevelUpLifereward");
                                break;
                        }

                        LocID bonusDescription = null;
                        LocID bonusDetails = null;

                        switch (info.BonusType)
                        {
                            case BonusPowerLevelUnlockType.SpecialAttackAir:
                                bonusDescription = new LocID("mnuPowerLevelUpAirSpecial");
                                bonusDetails = new LocID("mnuPowerLevelUpAirSpecialDesc");
                                break;
                    
                            case BonusPowerLevelUnlockType.SpecialAttackDodge:
                                bonusDescription = new LocID("mnuPowerLevelUpBackflipSpecial");
                                bonusDetails = new LocID("mnuPowerLevelUpBackflipSpecialDesc");
                                break;

                            case BonusPowerLevelUnlockType.RadicalMode:
                                bonusDescription = new LocID("mnuPowerLevelUpRadicalMode");
                                bonusDetails = new LocID("mnuPowerLevelUpRadicalModeDesc");
                                break;
                        }

                        if (description != null)
                        {
                            PowerLevelPopupInfo popupInfo = new PowerLevelPopupInfo(PowerLevelPopupInfoType.PowerLevel, charID, actor?.GamePInfo.SelectedPalette ?? 0, description, details);
                            ShowPowerLevelUp(popupInfo);
                        }

                        if (bonusDescription != null)
                        {
                            PowerLevelPopupInfo popupInfo = new PowerLevelPopupInfo(PowerLevelPopupInfoType.PowerLevel, charID, actor?.GamePInfo.SelectedPalette ?? 0, bonusDescription, bonusDetails);
                            ShowPowerLevelUp(popupInfo);
                        }
                    }
                    break;
                // Perk rewards build their loc keys from the perk type name, for example "mnuPerk"
                // plus the name and that plus "Desc", and pass the reward number for formatting.
                case (int)GameMessageType.SurvivalShowPerkReward:
                    {
                        SurvivalPerkRewardMessageExtraInfo info = param as SurvivalPerkRewardMessageExtraInfo;

                        LocID description = new LocID("mnuPerk" + info.Type.ToString());
                        LocID details = new LocID("mnuPerk" + info.Type.ToString() + "Desc");

                        if (description != null)
                        {
                            PowerLevelPopupInfo popupInfo = new PowerLevelPopupInfo(PowerLevelPopupInfoType.SurvivalPerkReward, GamePlayerInfo.INVALID_CHARACTER, 0, description, null, details, info.Number);
                            ShowSurvivalPerk(popupInfo);
                        }
                        break;
                    }
                // Marks the level complete, which blocks pausing, stores the results for the
                // completion HUD and plays the completion music.
                case (int)GameNetworkMessageType.LevelCompleted:
                    m_LevelCompleted = true;

                    m_CompletionHUD.CompletionInfo = (LevelCompletedExtraInfo)param;
                    AudioManager.Singleton.PlayMusic(GameSettings.Singleton.CompletionMusic, false, false, 1.0f);

                    if ((int)GameInfo.Singleton.GameMode == (int)GameMode.Story)
                    {
                        List<SaveGame> saves = PlayerManager.Singleton.GetUniquePlayerSaves<SaveGame>();
                        // In Story, each unique save records one more completion and keeps the
                        // lower of its best time and this time, unless the stage time is invalid.
                        float ct = m_CompletionHUD.CompletionInfo.TimeInStage;

                        if (GameInfo.Singleton.CurrentStageData != null && ct != SaveGame.INVALID_TIME)
                        {
                            foreach (SaveGame save in saves)
                            {
                                Assert.Throw(save != null, "Invalid player info save.");

                                if (save == null)
                                    continue;

                                SaveGameLevelInfo info = save.GetOrCreateLevelInfo(GameInfo.Singleton.CurrentStageData.Name);

                                info.CompletionCount++;

                                if (info.BestTime == SaveGame.INVALID_TIME || info.BestTime > ct)
                                    info.BestTime = ct;

                                save.SaveDisabled = false;
                                save.RequestSave = true;
                            }
                        }
                    }

                    // Unlock the co-op achievement
                    if ((int)GameInfo.Singleton.GameMode != (int)GameMode.Survival && PlayerManager.Singleton.Players.Count > 1)
                    {
                        Engine.System.Achievements.AchievementManagerBase.Singleton.UnlockAchievementAll(
                            (int)global::Paris.Game.Data.AchievementID.ClassicCouch);
                    }
                    break;

                // Balloon values: negative hides the title, 4 or more shows only the title, 1 to 3
                // show that number, and 0 shows "GO!".
                case (int)GameMessageType.UpdateBalloonMiniGame:
                    IntNetworkMessageExtraInfo IM = (IntNetworkMessageExtraInfo)param;

                    if (IM.Value < 0)
                    {
                        m_BalloonMiniGameTitle.Visible = false;
                    }
                    else
                    {
                        m_BalloonMiniGameTitle.Visible = true;
                        if (IM.Value >= 4)
                        {
                            m_BalloonMiniGameCountDown.Visible = false;
                        }
                        else
                        {
                            m_BalloonMiniGameCountDown.Visible = true;
                            if (IM.Value == 0) m_BalloonMiniGameCountDown.TitleOverride = "GO!"; else m_BalloonMiniGameCountDown.TitleOverride = "" + IM.Value;
                        }
                    }
                    break;

                // Every peer that receives EndStage ends the stage through GameInfo.
                case (int)GameNetworkMessageType.EndStage:
                    GameInfo.Singleton.OnEndStage();
                    break;

                // Cutscene flags block the challenge reminder, the go arrow and the virtual
                // buttons.
                case (int)MessageType.CutsceneStart:
                    m_CutsceneActive = true;
                    break;
                case (int)MessageType.CutsceneStop:
                    m_CutsceneActive = false;
                    break;
            }
        }

        /// <summary>
        /// Skips all HUD drawing when the HideUI cheat value is 2 or more. Otherwise button prompts
        /// draw with the pause owner's controller, and the radical mode HUD is drawn before the
        /// layout.
        /// </summary>
        public override void Render()
        {
            if (CheatManager.Singleton.GetValue(Syriren.Cheats.HideUI) >= 2)
                return;

            Renderer renderer = Renderer.Singleton;

            RenderGameObjectForHUD();

            m_CharContainer.Render();

            // Force render with authority
            MenuController controllerBackup = renderer.ButtonRender.CurrentController;
            if (PauseOwner != null)
                renderer.ButtonRender.CurrentController = PauseOwner;

            if (m_RadicalModeHUD.IsOpen)
                m_RadicalModeHUD.Render();
            
            // Button prompts are kept in view while the layout renders, then the previous setting
            // is restored.
            bool backupDisplayPausedButtons = renderer.ButtonRender.KeepInView;
            renderer.ButtonRender.KeepInView = true;
            m_Hud.Render();
            renderer.ButtonRender.KeepInView = backupDisplayPausedButtons;

            // The base HUD renders while the owner's controller is still active; the previous
            // controller is restored afterwards.
            base.Render();
            renderer.ButtonRender.CurrentController = controllerBackup;
        }

        AnimatedObjectControl m_CrystalShardsIcon;
        /// <summary>
        /// Countdown for the flash at the end of the crystal spin; the icon hides when it reaches
        /// zero.
        /// </summary>
        float m_CrystalSpinFlashTimer = 0;
        MenuTextControl m_CrystalShardsCount;
        float m_CrystalShardsCountDefaultTextSize;
        AnimatedGaugeBar m_CrystalShardsGauge;
        /// <summary>
        /// Parallel per-slot pool lists, index-aligned with each other as built in Init.
        /// </summary>
        List<AnimatedObjectControl> m_CrystalShardRewardControls = new List<AnimatedObjectControl>();
        List<float> m_CrystalShardRewardTimers = new List<float>();
        List<AnimatedObjectControl> m_CrystalShardRewardVFXControls = new List<AnimatedObjectControl>();
        List<Vector2> m_CrystalShardRewardSpeeds = new List<Vector2>();
        /// <summary>
        /// Next pool slot to reuse; it wraps to 0 after the last slot.
        /// </summary>
        int m_CrystalShardRewardSpawnIndex = 0;
        /// <summary>
        /// Trail effect of the running crystal spin, cleared by ResetCrystalSpin.
        /// </summary>
        ParticleFX m_CrystalShardRewardSpinParticleFX;
        AnimatedGaugeBar m_PerkDurationGauge;
        AnimatedObjectControl m_PerkIcon;

        MenuTitleHeader m_VoteTimer;
        /// <summary>
        /// Last whole number shown on the vote timer; null forces a pulse on the next change.
        /// </summary>
        int? m_LastVoteTimerValue;
        MenuTextSpecialEffect m_VoteTimerEffect;

        NinePatchControl m_ReturnHomeFrame;
        NinePatchControl m_TravelDeeperFrame;
        MenuTextControl m_ReturnHomeText;
        MenuTextControl m_TravelDeeperText;

        MenuTextControl m_PowerLevelUpTitle;
        AnimatedObjectControl m_PowerLevelUpStripe;
        AnimatedObjectControl m_PowerLevelUpPlayer;
        MenuTextControl m_PowerLevelUpDescription;
        DialogControl m_PowerLevelUpDetails;
        /// <summary>
        /// Power-level popups waiting for the stripe to hide.
        /// </summary>
        Queue<PowerLevelPopupInfo> m_PowerLevelUpQueue = new Queue<PowerLevelPopupInfo>();
        GroupControl m_CrystalShardsGroup;
        GroupControl m_CrystalShardsLeftSideGroup;
        GroupControl m_PerkGroup;

        MenuTextControl m_SurvivalPerkTitle;
        AnimatedObjectControl m_SurvivalPerkStripe;
        MenuTextControl m_SurvivalPerkDescription;
        DialogControl m_SurvivalPerkDetails;
        /// <summary>
        /// True while the perk popup's timer is running.
        /// </summary>
        public bool HasActiveSurvivalPerkPopup => m_SurvivalPerkTimer > 0;

        /// <summary>
        /// Time since the dimension name was shown, driving its slide.
        /// </summary>
        float m_SurvivalDimensionNameTimer;

        AnimatedObjectControl m_SurvivalPortalCollapseHole;
        AnimatedObjectControl m_SurvivalPortalCollapseOverlay;

        GroupControl m_SurvivalArenaModifierGroup;
        MenuTextControl m_SurvivalArenaModifierName;
        TiledAnimatedObjectControl m_SurvivalArenaModifierBG;
        AnimatedObjectControl m_SurvivalArenaModifierBGLeft;
        AnimatedObjectControl m_SurvivalArenaModifierBGRight;
        AnimatedObjectControl m_SurvivalArenaModifierWarningLeft;
        AnimatedObjectControl m_SurvivalArenaModifierWarningRight;

        List<BossGauge> m_BossGauges = new List<BossGauge>();
        List<BossGauge> m_SurvivalBossGauges = new List<BossGauge>();

        bool m_CutsceneActive                       = false;
        /// <summary>
        /// Go-arrow state kept between ticks: who has control, whether the camera is unblocked, the
        /// last camera position, the two nag timers and the flash count.
        /// </summary>
        bool m_GoArrowFoundPlayer                   = false;
        bool m_GoArrowUnlocked                      = false;
        bool m_KilledOneEnemy                       = false;
		bool m_GoPlayedVO                           = false;
        Vector2? m_GoArrowCameraPosition            = null;
        float m_GoArrowInitialNagTimer              = 0;
        float m_GoArrowRepeatNagTimer               = 0;
        int m_GoArrowRepeatNagCount                 = 0;
        AnimatedObjectControl m_GoArrowAnim;
        /// <summary>
        /// Set by Reset from the scene contents.
        /// </summary>
        bool m_GoArrowCanBeDisplayed;

        MenuTitleHeader m_GoMessage;
        MenuTitleHeader m_AwesomeMessage;
        MenuTitleHeader m_DimensionsMessage;
        MenuTitleHeader m_CrystalAcquiredMessage;
        MenuTitleHeader m_ChallengeLevelIncreasedMessage;

        AnimatedObjectControl m_BalloonMiniGameTitle;
        MenuTitleHeader m_BalloonMiniGameCountDown;

        // Custom completion flow
        bool m_PostCreditCutsceneStarted = false;
        /// <summary>
        /// Set once the end-stage step has run, so the host sends EndStage once.
        /// </summary>
        bool m_SentEndStageRequest = false;

        TouchButtonControl m_PauseButton;
        /// <summary>
        /// Offset applied to the pause button while the last character panel is in use in a
        /// networked game.
        /// </summary>
        Vector3 m_PauseButtonOffset;
        bool m_AppliedPauseButtonOffset = false;

        TouchButtonControl m_OptionArrowUpTouchButton;
        TouchButtonControl m_OptionArrowDownTouchButton;
        TouchButtonControl m_MoveListArrowUpTouchButton;
        TouchButtonControl m_MoveListArrowDownTouchButton;
        TouchButtonControl m_MoveListBackTouchButton;
        TouchButtonControl m_OptionsBackTouchButton;

        /// <summary>
        /// -1 until the options screen records the current language; Cancel's restart check skips
        /// the old language while it is -1.
        /// </summary>
        int m_OptionsPreviousLanguageID = -1;
		string m_OptionsPreviousVOLanguageName = null;
    }
}
