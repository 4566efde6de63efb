/*
 * Runs the how-to-play tutorial screen. Init switches off achievements, stats, custom game mode
 * and every player's save for the duration. Reset collects the scene's HowToPlaySequence objects
 * in name order, and the FSM starts them one at a time, giving each one this object so it can show
 * character panels and flash controls. The controls dialog text is parsed into DisplayedAction
 * entries, and action flashes address those entries by index. Tick drives the menus, the note
 * delay reveal and the flash countdown, while Render layers the foreground menu, hints, the
 * radical mode HUD and the flashes. Exit switches to the main menu or to character select, and
 * Uninit hands back the saves and the suspended settings.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.Achievements;
using CalteRia.System.Localisation;
using Paris.Game.Actor;
using Paris.Game.Controller;
using Paris.Game.Data;
using Paris.Game.Menu;
using Paris.Game.Menu.Control;
using Paris.Game.System;
using CalteRia.Scene.HUD;
using CalteRia.Scene;
using System.Collections.Generic;
using Paris.System.FSM;
using Paris.System.Input;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using System;

namespace Paris.Game.HUD;

public class HowToPlay : GameHUD, IHUDWithRadicalModeHUD
{
    /// <summary>
    /// Initializing lasts one tick and then hands over to HowToPlay; these byte values are what
    /// Reset and the state methods pass to the FSM.
    /// </summary>
    public enum States : int
    {
        Initializing = 0,
        HowToPlay,

        Count
    }

    /// <summary>
    /// Count doubles as the length of _controllerButtonPressed.
    /// </summary>
    public enum ControllerButton : int
    {
        X = 0,
        O,
        Square,
        Triangle,

        Count
    }

    /// <summary>
    /// Count is the value Reset stores in _controllerDirection, outside the four real directions.
    /// </summary>
    public enum ControllerDirection : int
    {
        Left,
        Right,
        Up,
        Down,

        Count
    }

    /// <summary>
    /// One action code found in the controls dialog by RefreshDisplayedActions: where it sits in
    /// its line, the text before it, and the offsets RenderActionFlashes uses to redraw its button
    /// combo with one arrow per button.
    /// </summary>
    private class DisplayedAction
    {
        public InputActionID ActionID;
        /// <summary>
        /// Character index of the code within its line.
        /// </summary>
        public int SourcePosition;
        public string SourceSubstring;
        public string SourceFullString;
        public Vector2 DrawOffset;
        /// <summary>
        /// Horizontal offset of each button of the combo, filled by GetButtonComboOffsets with
        /// centred alignment.
        /// </summary>
        public List<int> ButtonOffsets;
    }

    /// <summary>
    /// A timed highlight of one DisplayedAction, addressed by its index in _displayedActions;
    /// UpdateActionFlashes counts Duration down and drops the entry at zero or below.
    /// </summary>
    private class ActionFlash
    {
        public int DisplayedActionIndex;
        public float Duration;
    }

    /// <summary>
    /// A player's save and its prior SaveDisabled flag, held from Init until Uninit hands them back
    /// by PlayerID.
    /// </summary>
    private class PreservedSave
    {
        public byte PlayerID;
        public PlayerSave Save;
        public bool WasDisabled;
    }

    private static readonly LocID TEXT_CONSUMES_NINJA_POWER = new LocID("mnuHowToConsumesNinjaPower");
    private static readonly LocID TEXT_REPLENISHES_NINJA_POWER = new LocID("mnuHowToReplenishesNinjaPower");
    private static readonly LocID FORMAT_HOW_TO_PROGRESS = new LocID("mnuHowToProgress");
    private static readonly LocID FORMAT_COSTS_HEALTH_POINTS = new LocID("mnuHowToCostsHealthPoints");
    private static readonly LocID FORMAT_RECEIVES_HEALTH_POINTS = new LocID("mnuHowToReceivesHealthPoints");
    private static readonly LocID FORMAT_REQUIRES_NINJA_POWER = new LocID("mnuHowToRequiresNinjaPower");

    /// <summary>
    /// Panel positions for ShowCharacterPanels: the 1P spot for a lone player, the two 2P spots for
    /// a pair or for the radical mode tutorial.
    /// </summary>
    private static readonly Vector2 PLAYER_HUD_POSITION_1P = new Vector2(23, 97);
    private static readonly Vector2 PLAYER_HUD_POSITION_2P_1 = new Vector2(101, 76);
    private static readonly Vector2 PLAYER_HUD_POSITION_2P_2 = new Vector2(298, 76);

    public const float HURT_REACTION_DELAY = 0.15f;

    /// <summary>
    /// Both arrow paths name the same animation set; the flash arrow plays its Buttonarrow
    /// animation, while the hint arrows use ArrowLeft and ArrowUp.
    /// </summary>
    private const string ACTION_FLASH_ARROW_ANIMATION_SET_PATH = "2d\\Animations\\Menu\\HowToPlay\\HowToPlay";

    private const string ARROW_ANIMATION_SET_PATH = "2d\\Animations\\Menu\\HowToPlay\\HowToPlay";

    private static readonly FontID _HINT_FONT = new FontID("AverageJoe");

    /// <summary>
    /// Read by Exit to choose the main menu over character select, then cleared there, so the next
    /// run goes to character select unless it is set again.
    /// </summary>
    public static bool ReturnToMainMenu { get; set; } = false;

    /// <summary>
    /// Resolved on every access rather than cached.
    /// </summary>
    private static int _hintFontID => _HINT_FONT.GetFontIndex();


    private GameMenu _menuBG;
    private GameMenu _menuFG;
    private GameMenu _hud;

    private List<HowToPlaySequence> _sequences = new List<HowToPlaySequence>();
    private int _sequenceIndex = 0;
    private HowToPlaySequence _currentSequence = null;

    private MenuTitleHeader _howToPlayHeader;
    private MenuTextControl _howToProgressLabel;
    private DialogControl _howToControlsDlg;
    private MenuTextControl _howToExtraNoteLabel;
    private MenuTextControl _howToUnlockedAtLabel;
    private HoldToSkipControl _howToSkipControl;

    private AnimatedObjectControl _arrowLeft;
    private AnimatedObjectControl _arrowRight;

    private TouchButtonControl _touchButtonArrowLeft;
    private TouchButtonControl _touchButtonArrowRight;

    private bool _consumesNinjaPower = false;
    private bool _replenishesNinjaPower = false;
    private bool _requiresFullNinjaPower = false;
    private int _consumedHPValue = 0;
    private int _restoredHPToOtherPlayer = 0;
    private int _powerLevelRequirement = 0;
    private float _noteTextDelayTimer = 0f;
    private float _noteTextDelayDuration = 0f;
    private bool _noteTextDelayFinished = false;

    /// <summary>
    /// Converted to HSV on each Reset into the three fields below.
    /// </summary>
    private Color HEADER_COLOR = new Color(255, 251, 63);
    private int _headerColorH;
    private int _headerColorS;
    private int _headerColorV;
    /// <summary>
    /// Accumulates time for the header bob in Tick.
    /// </summary>
    private float _headerTimer;

    private AnimatedObjectControl _bracketHeader;

    private CharacterSelectionContainer _charContainer;

    private bool[] _controllerButtonPressed = new bool[(int)ControllerButton.Count];
    private ControllerDirection _controllerDirection = ControllerDirection.Count;
    /// <summary>
    /// Controller type seen on the previous Tick; null before the first Tick, so the first frame
    /// does not count as a change.
    /// </summary>
    private ParisInputType? _previousControllerType;

    float _stateTimer;
    /// <summary>
    /// Filled by RefreshDisplayedActions in reading order, line by line and then left to right, so
    /// an index names the n-th action code of the dialog.
    /// </summary>
    private List<DisplayedAction> _displayedActions = new List<DisplayedAction>();

    private List<ActionFlash> _actionFlashes = new List<ActionFlash>();
    private AnimatedObject2d _actionFlashArrowAnim = new AnimatedObject2d();
    /// <summary>
    /// Full-resolution offscreen layer that RenderActionFlashes clears, draws into, and then
    /// composites scaled by GameScale.
    /// </summary>
    private RenderTarget2D _actionFlashArrowTarget;
    private Viewport _actionFlashArrowViewport;

    /// <summary>
    /// Scratch list reused by both GetDefaultButtonsForAction calls; its contents only hold until
    /// the next such call.
    /// </summary>
    private List<int> _tempButtonList = new List<int>();

    // Outlined movement arrow animation
    private AnimatedObject2d _arrowLeftAnim = new AnimatedObject2d();
    private AnimationID _arrowLeftAnimID = new AnimationID("ArrowLeft");

    // Outlined special arrow animation
    private AnimatedObject2d _arrowUpAnim = new AnimatedObject2d();
    private AnimationID _arrowUpAnimID = new AnimationID("ArrowUp");

    private RadicalModeHUD _radicalModeHUD = new RadicalModeHUD();
    public RadicalModeHUD RadicalModeHUD => _radicalModeHUD;

    /// <summary>
    /// Set in Init to an orthographic projection over the game resolution.
    /// </summary>
    private Matrix _actionFlashArrowProjection = Matrix.Identity;

    private List<PreservedSave> _preservedSaves = new List<PreservedSave>();

    /// <summary>
    /// Values captured in Init and written back in Uninit.
    /// </summary>
    private bool _wasCustomGame;
    private bool _wasAchievementsUnlocked;
    private bool _wasStatsUnlocked;

    public override void Init()
    {
        base.Init();

        // The current switches are remembered before they are turned off, so Uninit can restore
        // them; achievements and stats stay off for the whole tutorial.
        _wasAchievementsUnlocked     = AchievementManager.Singleton.CanUnlockAchievements;
        _wasStatsUnlocked            = StatsManager.Singleton.CanUpdateStats;
        Renderer   renderer          = Renderer.Singleton;
        EngineSettings engineSettings = EngineSettings.Singleton;
        AchievementManager.Singleton.CanUnlockAchievements = false;
        StatsManager.Singleton.CanUpdateStats              = false;

        AudioManager.Singleton.PlayMusic("MISC_How_To_Play_Loop", "MISC_How_To_Play_Intro", true);

        // Iterates backwards because removing a player shifts the later entries down. This clears
        // demo players left over from an earlier run.
        for (int i = PlayerManager.Singleton.Players.Count - 1; i >= 0; i--)
        {
            PlayerInfo playerInfo = PlayerManager.Singleton.Players[i];

            if (playerInfo.Controller is HowToPlayPlayerController)
            {
                PlayerManager.Singleton.RemovePlayer(playerInfo.PlayerID);
            }
        }

        _preservedSaves.Clear();

        // Each remaining real player has its save detached and flagged disabled; a null save is
        // recorded too, so Uninit puts back exactly what each player had.
        foreach (PlayerInfo playerInfo in PlayerManager.Singleton.Players)
        {
            var save = playerInfo.Save;

            _preservedSaves.Add(new PreservedSave()
            {
                PlayerID = playerInfo.PlayerID,
                Save = save,
                WasDisabled = save?.SaveDisabled == true
            });

            // With Save null and the save object flagged disabled, the player carries no active
            // save while the tutorial runs.
            playerInfo.Save = null;
            if (save != null) save.SaveDisabled = true;
        }

        // Background, foreground and HUD menus; the background is drawn under the game in
        // RenderUnderGame, the other two in Render.
        _menuBG = ContextManager.Singleton.LoadContent<GameMenu>("Menu\\Project\\HowToPlayBG");
        _menuFG = ContextManager.Singleton.LoadContent<GameMenu>("Menu\\Project\\HowToPlayFG");
        _hud = ContextManager.Singleton.LoadContent<GameMenu>("Menu\\Project\\HUD");

        _menuBG.Init();
        _menuFG.Init();
        _hud.Init();

        _howToPlayHeader = (MenuTitleHeader)_menuFG.GetMenuObjectByName("HowToHeader");

        _howToProgressLabel = (MenuTextControl)_menuFG.GetMenuObjectByName("HowToProgress");
        _howToControlsDlg = (DialogControl)_menuFG.GetMenuObjectByName("HowToControls");
        _howToExtraNoteLabel = (MenuTextControl)_menuFG.GetMenuObjectByName("HowToExtraNote");
        _howToUnlockedAtLabel = (MenuTextControl)_menuFG.GetMenuObjectByName("UnlockedAtLabel");
        _howToSkipControl = (HoldToSkipControl)_menuFG.GetMenuObjectByName("HowToSkip");
        _arrowLeft = (AnimatedObjectControl)_menuFG.GetMenuObjectByName("LeftArrow");
        _arrowRight = (AnimatedObjectControl)_menuFG.GetMenuObjectByName("RightArrow");

        _touchButtonArrowLeft = (TouchButtonControl)_menuFG.GetMenuObjectByName("TouchLeftArrow");
        // The touch arrows only raise flip requests on the current sequence; StateHowToPlay acts
        // on them once that sequence goes inactive.
        _touchButtonArrowLeft.PressCallback += PreviousSequenceTouch;

        _touchButtonArrowRight = (TouchButtonControl)_menuFG.GetMenuObjectByName("TouchRightArrow");
        _touchButtonArrowRight.PressCallback += NextSequenceTouch;

        _bracketHeader = (AnimatedObjectControl)_menuBG.GetMenuObjectByName("Header");

        // Panels come from the HUD menu; ShowCharacterPanels and HideCharacterPanels toggle them
        // per sequence.
        _charContainer = new CharacterSelectionContainer(_hud, CharacterSelectMode.Game);

        _radicalModeHUD.Setup(_hud);
        _radicalModeHUD.Init();

        //  Action flash arrow

        _actionFlashArrowAnim.AnimationSetPath = ACTION_FLASH_ARROW_ANIMATION_SET_PATH;
        _actionFlashArrowAnim.Init();

        // PreserveContents keeps the target between frames, so RenderActionFlashes clears it
        // itself at the start of each draw.
        _actionFlashArrowTarget = new RenderTarget2D(
            renderer.GraphicsDevice,
            (int)engineSettings.GameResolution.X,
            (int)engineSettings.GameResolution.Y,
            false,
            SurfaceFormat.Color,
            DepthFormat.None,
            0,
            RenderTargetUsage.PreserveContents
        );

        _actionFlashArrowViewport = new Viewport(
            0, 0,
            (int)engineSettings.GameResolution.X,
            (int)engineSettings.GameResolution.Y
        );

        // Left 0 to the width and top 0 to the height put the origin at the top left with Y
        // growing down; the Z scale of -1 flips depth.
        _actionFlashArrowProjection = Matrix.CreateOrthographicOffCenter(
            0,
            engineSettings.GameResolution.X,
            engineSettings.GameResolution.Y,
            0,
            0,
            1
        ) * Matrix.CreateScale(1f, 1f, -1f);

        // Both hint arrows load the same set; the AnimationIDs bound here as their source are what
        // Reset uses to pick ArrowLeft and ArrowUp.
        _arrowLeftAnim.AnimationSetPath = ARROW_ANIMATION_SET_PATH;
        _arrowLeftAnim.Init();
        _arrowLeftAnimID.Source = _arrowLeftAnim;

        _arrowUpAnim.AnimationSetPath = ARROW_ANIMATION_SET_PATH;
        _arrowUpAnim.Init();
        _arrowUpAnimID.Source = _arrowUpAnim;

        // Button flash rendering is disabled while this screen runs; RegainFocus sets it again.
        renderer.ButtonRender.DisableButtonFlashRendering = true;

        // Custom game mode is switched off for the tutorial and restored in Uninit.
        _wasCustomGame = GameInfo.Singleton.IsCustomGameMode;
        GameInfo.Singleton.IsCustomGameMode = false;
    }

    public override void RegainFocus()
    {
        base.RegainFocus();

        // Not the cleanest way, but it was done last minute
        _currentSequence.InterruptSequence();
        // The running sequence is stopped and rewound. Stepping _sequenceIndex back by one points
        // it at that same sequence again, because StateHowToPlay advances the index right after
        // starting one. This needs a started sequence, as _currentSequence is used without a null
        // check.
        _currentSequence.HandleCleanup();
        _currentSequence.Reset();
        _sequenceIndex--;

        Renderer.Singleton.ButtonRender.DisableButtonFlashRendering = true;
    }

    public override void LoseFocus()
    {
        base.LoseFocus();

        Renderer.Singleton.ButtonRender.DisableButtonFlashDetection = false;
    }

    public override void Uninit()
    {
        base.Uninit();

        AchievementManager.Singleton.CanUnlockAchievements = _wasAchievementsUnlocked;
        StatsManager.Singleton.CanUpdateStats = _wasStatsUnlocked;

        //important to do the  restore first - otherwise the savedata is used for itself
        for (int i = PlayerManager.Singleton.Players.Count - 1; i >= 0; i--)
        {
            PlayerInfo playerInfo = PlayerManager.Singleton.Players[i];

            if (playerInfo.Controller is HowToPlayPlayerController)
            {
                PlayerManager.Singleton.RemovePlayer(playerInfo.PlayerID);
            }
        }

        // Saves are matched to players by PlayerID; a player who was not present in Init gets
        // nothing here, and each preserved save gets back the SaveDisabled value it had before
        // Init.
        var playerList = PlayerManager.Singleton.Players;

        for (int i = 0; i < playerList.Count; i++)
        {
            var playerInfo = playerList[i];

            for (int j = 0; j < _preservedSaves.Count; j++)
            {
                var preservedSave = _preservedSaves[j];

                if (preservedSave.PlayerID == playerInfo.PlayerID)
                {
                    playerInfo.Save = preservedSave.Save;

                    if (preservedSave.Save != null)
                    {
                        preservedSave.Save.SaveDisabled = preservedSave.WasDisabled;
                    }
                }
            }
        }

        PlayerManager.Singleton.RestoreMarkSaveAsUsed();


        GameInfo.Singleton.IsCustomGameMode = _wasCustomGame;

        Renderer.Singleton.ButtonRender.DisableButtonFlashDetection = false;

        _actionFlashArrowAnim.Uninit();

        // The null-conditionals let Uninit run even when a menu was never loaded.
        _menuBG?.Uninit();
        _menuFG?.Uninit();
        _hud?.Uninit();
    }

    protected override void AddStates()
    {
        base.AddStates();

        // Added in the same order as the States enum, whose byte values SetState and ChangeState
        // use.
        _fsm.AddState(new FSM.State(StateInitializing));
        _fsm.AddState(new FSM.State(StateHowToPlay));
    }

    public override void Reset()
    {
        base.Reset();

        // Pausing is blocked while the tutorial scene is active.
        if (Scene2d.Active != null)
        {
            Scene2d.Active.PauseDisabled = true;
        }

        // Demo players from a previous run are removed before the panels and sequences are
        // rebuilt.
        for (int i = PlayerManager.Singleton.Players.Count - 1; i >= 0; i--)
        {
            PlayerInfo playerInfo = PlayerManager.Singleton.Players[i];

            if (playerInfo.Controller is HowToPlayPlayerController)
            {
                PlayerManager.Singleton.RemovePlayer(playerInfo.PlayerID);
            }
        }

        // Lets this HUD keep ticking the current sequence during a freeze frame; see Tick.
        IgnoreFreezeFrame = true;

        _stateTimer = 0f;

        _menuBG.Reset();
        // Controllers are cleared here and only reassigned below if a local host exists, so
        // without one the menus get no controller.
        _menuBG.Controller = null;
        _menuFG.Reset();
        _menuFG.Controller = null;
        _hud.Reset();
        _hud.Controller = null;

        // All HUD objects start hidden; ShowCharacterPanels reveals the needed panels per
        // sequence.
        for (int i = 0; i < _hud.ObjectList.Count; i++)
        {
            MenuObject menuObject = _hud.ObjectList[i];

            menuObject.Visible = false;
        }

        _charContainer.Reset();
        _charContainer.SetupHowToPlay();

        _radicalModeHUD.Reset();

        _actionFlashArrowAnim.Reset();
        _actionFlashArrowAnim.Visible = false;

        for (int i = 0; i < (int)ControllerButton.Count; i++)
        {
            _controllerButtonPressed[i] = false;
        }

        _controllerDirection = ControllerDirection.Count;

        _displayedActions.Clear();;

        _actionFlashes.Clear();

        _arrowLeftAnim.Reset();
        // Each hint arrow is set to its own animation and hidden until a sequence's note delay
        // elapses.
        _arrowLeftAnim.CurrentAnimationID = _arrowLeftAnimID.GetAnimID();
        _arrowLeftAnim.Visible = false;

        _arrowUpAnim.Reset();
        _arrowUpAnim.CurrentAnimationID = _arrowUpAnimID.GetAnimID();
        _arrowUpAnim.Visible = false;

        _howToProgressLabel.Visible = false;
        _howToControlsDlg.Visible = false;
        _howToExtraNoteLabel.Visible = false;
        _howToUnlockedAtLabel.Visible = false;

        _consumesNinjaPower = false;
        _replenishesNinjaPower = false;
        _requiresFullNinjaPower = false;
        _consumedHPValue = 0;
        _restoredHPToOtherPlayer = 0;
        _powerLevelRequirement = 0;
        _noteTextDelayTimer = 0f;
        _noteTextDelayDuration = 0f;
        _noteTextDelayFinished = false;

        // Converts HEADER_COLOR into the H, S and V fields.
        ColorHelper.ToHSV(HEADER_COLOR, out _headerColorH, out _headerColorS, out _headerColorV);
        _headerTimer = 0f;

        var host = PlayerManager.Singleton.GetLocalHost();
        if (host != null)
        {
            _menuBG.Controller = host.Controller;
            _menuFG.Controller = host.Controller;
            _hud.Controller = host.Controller;
        }

        // Outside editor mode the sequence list is rebuilt from the active scene; in editor mode
        // it stays empty.
        _sequences.Clear();
        _currentSequence = null;

        if (!ContextManager.Singleton.EditorMode)
        {
            List<HowToPlaySequence> candidates = new List<HowToPlaySequence>();

            foreach (GameObject2d gameObject in Scene2d.Active.GetGameObjectsOfType<HowToPlaySequence>())
            {
                candidates.Add((HowToPlaySequence)gameObject);
            }

            // Sorting by Name fixes the play order, e.g. sequences named A1 and A2 play in that
            // order whatever their order in the scene; string.CompareTo compares culture-aware.
            candidates.Sort(delegate (HowToPlaySequence a, HowToPlaySequence b)
                { return a.Name.CompareTo(b.Name); });

            // Removing invalid or fake sequences by checking if we are in Arcade Mode
            for (int i = candidates.Count - 1; i >= 0; i--)
            {
                var candidate = candidates[i];

                bool notValidForArcade = candidate.HideInArcadeMode && GameInfo.Singleton.GameMode == GameMode.Arcade;

                // Flip permissions are reset on every candidate, removed ones included, before the
                // ends are marked below.
                candidate.CanFlipBack = true;
                candidate.CanFlipForward = true;

                if (notValidForArcade)
                {
                    candidates.RemoveAt(i);
                }
            }


            // Setting the prev/next state here
            if (candidates.Count > 0)
            {
                // The first kept sequence cannot flip back and the last cannot flip forward; with
                // a single sequence both directions are blocked.
                candidates[0].CanFlipBack = false;
                candidates[^1].CanFlipForward = false;
            }

            foreach (HowToPlaySequence hp in candidates)
            {
                // Sequences start inactive; StateHowToPlay activates them one at a time.
                hp.StartActive = false;
                hp.Active = false;
                _sequences.Add(hp);
            }

            _sequenceIndex = 0;
        }

        _fsm.SetState((byte)States.Initializing);
    }

    private void PreviousSequenceTouch(TouchButtonControl control) => _currentSequence.TryFlipBackTouch();
    private void NextSequenceTouch(TouchButtonControl control) => _currentSequence.TryFlipNextTouch();

    private void Exit()
    {
        // _sequenceIndex - 1 is the sequence started last, because the index is advanced after
        // each start; if the player skipped it, the transition gets 0.3 instead of 1.
        if (ReturnToMainMenu)
        {
            ReturnToMainMenu = false;
            GameInfo.Singleton.MainMenuSaveState = (byte)MainMenu.MainMenuStates.MainMenu;
            ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextMainMenu, _sequences[_sequenceIndex - 1].Skipped ? 0.3f : 1f, Color.Black, false, true);
        }
        else
        {
            ContextManager.Singleton.SwitchToContext(GameSettings.Singleton.GameContextCharacterSelect, _sequences[_sequenceIndex - 1].Skipped ? 0.3f : 1f, Color.Black, false, true);
        }

    }

    public void HideCharacterPanels()
    {
        foreach (CharacterSelectionPanel panel in _charContainer.Panels)
        {
            panel.Visible = false;
        }
    }

    public void ShowCharacterPanels(GamePlayerInfo playerInfo, GamePlayerInfo secondPlayerInfo, bool radicalModeTutorial)
    {
        // Panels are matched by PlayerInfo. One player without the radical mode tutorial lands at
        // (23, 97); two players put the first at (101, 76) and the second at (298, 76); the
        // radical mode tutorial uses (101, 76) even for one player. A null first player shows only
        // the second panel.
        bool isTwoPlayers = playerInfo != null && secondPlayerInfo != null;
        foreach (CharacterSelectionPanel panel in _charContainer.Panels)
        {
            if (playerInfo != null && panel.PlayerInfo == playerInfo)
            {
                panel.Position = ((isTwoPlayers || radicalModeTutorial) ? PLAYER_HUD_POSITION_2P_1 : PLAYER_HUD_POSITION_1P).ToVector3();
                panel.RequestSkipStatUpdateAnimations();
                panel.Visible = true;
            }

            // If rendered properly, the second player will replace the first player's position by its own
            if (secondPlayerInfo != null && panel.PlayerInfo == secondPlayerInfo)
            {
                panel.Position = PLAYER_HUD_POSITION_2P_2.ToVector3();
                panel.RequestSkipStatUpdateAnimations();
                panel.Visible = true;
            }
        }
    }

    /// <summary>
    /// Scans the controls dialog's lines for action codes and records where each one's button combo
    /// is drawn, so RenderActionFlashes can redraw the same combo on top; it is called whenever the
    /// dialog text changes.
    /// </summary>
    private void RefreshDisplayedActions()
    {
        Renderer renderer = Renderer.Singleton;
        ButtonRender buttonRender = renderer.ButtonRender;

        int fontIndex = _howToControlsDlg.TextFont.GetFontIndex();
        List<string> lines = _howToControlsDlg.Dlg.Lines;

        Color colorReplacement = Color.White;

        _displayedActions.Clear();

        Vector2 offset = _howToControlsDlg.Dlg.TextOffset + _howToControlsDlg.Dlg.Offset;
        if (_howToControlsDlg.CenterTextVertical)
        {
            // Centres the block of lines in the box, e.g. a box 60 tall with a line step of 12 and
            // 3 lines adds 30 - 18 = 12.
            offset.Y += _howToControlsDlg.Dlg.BoxSize.Y / 2 - (_howToControlsDlg.Dlg.LineOffset.Y * lines.Count) / 2;
        }

        for (int line = 0; line < lines.Count; line++)
        {
            string lineStr = lines[line];
            int lineWidth = (int)renderer.MeasureString(fontIndex, lineStr).X;

            // The loop index is moved past each code it recognises, so the text inside action,
            // colour and icon codes is not scanned again; the three checks run in turn within the
            // same iteration.
            for (int cIndex = 0; cIndex < lineStr.Length; cIndex++)
            {
                int charsToSkip;

                // Test if we are currently at an action
                if ((charsToSkip = GameFont.FindActionCode(cIndex, lineStr, out string action)) >= 0)
                {
                    string substring = lineStr.Substring(0, cIndex);
                    int substringWidth = (int)renderer.MeasureString(fontIndex, substring).X;

                    InputActionID actionID = new InputActionID(action);

                    var controller = buttonRender.CurrentController;

                    // Last character before the code; an empty prefix yields ']', which the test
                    // below treats the same as a real ']'.
                    var firstCharOfSubstring = substring.Length > 0 ? substring.Substring(substring.Length - 1)[0] : ']';
                    int lastCharAdvance = 0;

                    var fontInfo = (renderer.FontManager.GetFontInfo(fontIndex) as GameFontInfo);
                    if (fontInfo != null)
                    {
                        //Weird hack for space at the end of the text
                        if (firstCharOfSubstring != ' ' || firstCharOfSubstring == '\u00A0')
                        {
                            // The spacing plus the kerning of that last character is added unless
                            // it is a plain space or ']'; a non-breaking space does get the
                            // advance.
                            if (firstCharOfSubstring != ']')
                            {
                                lastCharAdvance = fontInfo.Font.CharacterSpacing;

                                if (fontInfo.Font.Glyphs.ContainsKey(firstCharOfSubstring))
                                    lastCharAdvance += fontInfo.Font.Glyphs[firstCharOfSubstring].Kerning;
                            }
                        }
                    }

                    // Falls back to the menu's default controller when ButtonRender has none, and
                    // fills _tempButtonList with the action's buttons.
                    BaseController.GetDefaultButtonsForAction(controller ?? MenuController.DefaultController, actionID, out GamePadButtonType buttonType, _tempButtonList);

                    List<int> comboOffsets = new List<int>();
                    buttonRender.GetButtonComboOffsets(buttonType, _tempButtonList, fontIndex, Renderer.Alignment.Centered, comboOffsets);

                    // DrawOffset.X adds half the box width because RenderActionFlashes subtracts
                    // half the full line width from the dialog position; Y sits one unit above the
                    // current line offset.
                    DisplayedAction displayedAction = new DisplayedAction()
                    {
                        ActionID = actionID,
                        SourcePosition = cIndex,
                        SourceSubstring = substring,
                        SourceFullString = lineStr,
                        DrawOffset = new Vector2(substringWidth + (int)(_howToControlsDlg.BoxSize.X * 0.5f) + lastCharAdvance, offset.Y - 1),
                        ButtonOffsets = comboOffsets
                    };

                    _displayedActions.Add(displayedAction);

                    cIndex += charsToSkip;
                }

                // Test if the color needs to be changed
                if ((charsToSkip = GameFont.FindColorCode(cIndex, lineStr, colorReplacement, out colorReplacement)) >= 0)
                {
                    cIndex += charsToSkip;
                }

                // Test if any icon needs to be displayed
                if ((charsToSkip = GameFont.FindIconCode(cIndex, lineStr, out string iconCode)) >= 0)
                {
                    cIndex += charsToSkip;
                }
            }

            // Each line moves down by LineOffset.Y.
            offset.Y += _howToControlsDlg.Dlg.LineOffset.Y;
        }
    }

    public void ClearActionFlashes()
    {
        _actionFlashes.Clear();
    }

    public void AddActionFlash(int displayedActionIndex, float duration)
    {
        // Any flash already on this index is removed first, so a repeat call restarts its duration
        // instead of stacking a second entry.
        RemoveActionFlashes(displayedActionIndex);

        _actionFlashes.Add(new ActionFlash()
        {
            DisplayedActionIndex = displayedActionIndex,
            Duration = duration
        });

        _actionFlashArrowAnim.Visible = true;
        _actionFlashArrowAnim.CurrentAnimationName = "Buttonarrow";
        // There is one shared arrow animation, so replaying it restarts the arrows of every active
        // flash together.
        _actionFlashArrowAnim.Replay();
    }

    public void RemoveActionFlashes(int displayedActionIndex)
    {
        for (int i = _actionFlashes.Count - 1; i >= 0; i--)
        {
            ActionFlash actionFlash = _actionFlashes[i];

            if (actionFlash.DisplayedActionIndex == displayedActionIndex)
            {
                _actionFlashes.RemoveAt(i);
            }
        }
    }

    public void UpdateActionFlashes(float deltaTime)
    {
        // The emptiness check runs before this tick's expiries, so the arrow hides on the tick
        // after the last flash runs out.
        if (_actionFlashes.Count == 0)
        {
            _actionFlashArrowAnim.Visible = false;
        }

        if (_actionFlashArrowAnim.Visible)
        {
            _actionFlashArrowAnim.Tick(deltaTime);
        }

        // Iterates backwards so RemoveAt skips nothing; e.g. a Duration of 0.5 with deltaTime 1/60
        // expires after about 30 ticks.
        for (int i = _actionFlashes.Count - 1; i >= 0; i--)
        {
            ActionFlash actionFlash = _actionFlashes[i];

            actionFlash.Duration -= deltaTime;

            if (actionFlash.Duration <= 0f)
            {
                _actionFlashes.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Redraws each flashed action's button combo with flash rendering forced on, plus an arrow
    /// over every button, into the offscreen target, then composites that target over the screen.
    /// </summary>
    public void RenderActionFlashes()
    {
        Renderer renderer = Renderer.Singleton;
        ButtonRender buttonRender = renderer.ButtonRender;
        InputActionManager inputActionManager = InputActionManager.Singleton;

        int fontIndex = _howToControlsDlg.TextFont.GetFontIndex();

        renderer.ClearRenderTarget(_actionFlashArrowTarget, Color.Transparent);
        renderer.Push(false, Vector2.Zero, _actionFlashArrowViewport, 1f, false, _actionFlashArrowTarget, _actionFlashArrowProjection);

        foreach (ActionFlash actionFlash in _actionFlashes)
        {
            // Flashes whose index lies outside the current list are skipped.
            if (actionFlash.DisplayedActionIndex >= 0 && actionFlash.DisplayedActionIndex < _displayedActions.Count)
            {
                DisplayedAction displayedAction = _displayedActions[actionFlash.DisplayedActionIndex];
                InputActionID actionID = displayedAction.ActionID;
                InputAction action = actionID.Action;

                if (action != null)
                {
                    var controller = renderer.ButtonRender.CurrentController;

                    // Buttons are looked up again at draw time, so the glyphs follow the
                    // controller in use now.
                    BaseController.GetDefaultButtonsForAction(controller ?? MenuController.DefaultController, actionID, out GamePadButtonType buttonType, _tempButtonList);

                    // Flash rendering is forced only for this combo and switched off right after,
                    // so other button drawing is not affected.
                    buttonRender.ForceButtonFlashRendering = true;

                    // Width comes from the whole line and height from a single "A", i.e. one text
                    // line.
                    Vector2 sourceString = renderer.MeasureString(fontIndex, displayedAction.SourceFullString);
                    sourceString.Y = renderer.MeasureString(fontIndex, "A").Y;
                    Vector2 combo = renderer.ButtonRender.MeasureButtonCombo(buttonType, _tempButtonList, fontIndex);

                    Vector2 offsetVert = ((int)(sourceString.Y - combo.Y) / 2 - 1) * Vector2.UnitY;

                    // The dialog position minus half the line width, floored, is the left edge of
                    // the centred line; DrawOffset then steps across to the code's place.
                    Vector2 center = _howToControlsDlg.Position2D - (float)Math.Floor(sourceString.X / 2f) * Vector2.UnitX + displayedAction.DrawOffset - offsetVert;
                    buttonRender.RenderButtonCombo(buttonType, _tempButtonList, fontIndex, center, Renderer.Alignment.Left, Color.White, 0f);

                    buttonRender.ForceButtonFlashRendering = false;

                    for (int i = 0; i < displayedAction.ButtonOffsets.Count; i++)
                    {
                        // Each arrow sits over its button: at the button's X offset, 1 to the left
                        // and 24 above.
                        _actionFlashArrowAnim.SetPosition(center + displayedAction.ButtonOffsets[i] * Vector2.UnitX + new Vector2(-1f, -24f));
                        _actionFlashArrowAnim.Render();
                    }
                }
            }
        }

        renderer.Pop();

        // The target is drawn in the touch-control layer at GameScale, over what was rendered
        // before it.
        renderer.PushTouchControl();
        Renderer.Singleton.DrawTexture(_actionFlashArrowTarget, new Rectangle(0, 0, _actionFlashArrowTarget.Width, _actionFlashArrowTarget.Height),
            Vector2.Zero, Vector2.Zero, 0f, renderer.GameScale, SpriteEffects.None, Color.White, 0f);
        renderer.Pop();
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        // Needs a local host player; a missing controller gives a null input type.
        var inputType = PlayerManager.Singleton.LocalHostPlayer.Controller?.GetControllerType();

        // The controls text and action positions are rebuilt when the controller type differs from
        // the previous tick's, or when the hardware back button was just pressed.
        if ((_previousControllerType.HasValue && _previousControllerType != inputType) || InputManager.Singleton.JustPressedBackHardware)
        {
            _howToControlsDlg.Text = GetCurrentControlsText();
            RefreshDisplayedActions();
        }
        _previousControllerType = inputType;

        // With IgnoreFreezeFrame set in Reset, the current sequence is ticked from here while a
        // freeze frame runs.
        if (IgnoreFreezeFrame && Scene2d.Active.FreezeFrameDuration > 0f)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Tick(deltaTime);
            }
        }

        // The on-screen arrows show only for touch input.
        bool isMobile = inputType == ParisInputType.Touch;
        _arrowLeft.Visible = isMobile;
        _arrowRight.Visible = isMobile;

        _menuBG.Tick(deltaTime);
        _menuFG.Tick(deltaTime);
        _hud.Tick(deltaTime);

        // The radical mode HUD is held still while a freeze frame runs.
        if (_radicalModeHUD.IsOpen && Scene2d.Active.FreezeFrameDuration <= 0f)
        {
            _radicalModeHUD.Tick(deltaTime);
        }

        _charContainer.Tick(deltaTime);

        if (_arrowLeftAnim.Visible)
        {
            _arrowLeftAnim.Tick(deltaTime);
        }

        if (_arrowUpAnim.Visible)
        {
            _arrowUpAnim.Tick(deltaTime);
        }

        _headerTimer += deltaTime;
        // Bobs the header by up to 3 units around its initial position; sin of 3t repeats about
        // every 2.09 seconds.
        _howToPlayHeader.Position = _howToPlayHeader.InitialPosition + (Vector3.UnitY * (float)Math.Sin(_headerTimer * 3f)) * 3f;

        UpdateActionFlashes(deltaTime);

        // Counts down from the sequence's NoteTextDelay. At zero the note and hint arrows are
        // revealed once, and _noteTextDelayFinished also lets Render draw the hint texts.
        _noteTextDelayTimer -= deltaTime;
        if (_noteTextDelayTimer <= 0f && !_noteTextDelayFinished)
        {
            if (!_howToExtraNoteLabel.Text.IsEmpty)
            {
                _howToExtraNoteLabel.Visible = true;
            }
            else
            {
                _howToExtraNoteLabel.Visible = false;
            }

            // Each hint arrow replays only when its hint applies to this sequence; otherwise it is
            // hidden.
            if (_consumesNinjaPower || _replenishesNinjaPower || _requiresFullNinjaPower)
            {
                _arrowLeftAnim.Replay();
            }
            else
            {
                _arrowLeftAnim.Visible = false;
            }

            if (_consumedHPValue > 0 || _restoredHPToOtherPlayer > 0)
            {
                _arrowUpAnim.Replay();
            }
            else
            {
                _arrowUpAnim.Visible = false;
            }

            _noteTextDelayFinished = true;
        }
    }

    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);

        // The null-conditional covers calls made before Init creates the container.
        _charContainer?.ProcessMessage(sender, messageType, param);
    }

    public override void RenderUnderGame()
    {
        base.RenderUnderGame();

        // Only the background menu is drawn beneath the game world; everything else comes in
        // Render.
        _menuBG.Render();
    }

    /// <summary>
    /// Centres text on position.X, then keeps it 8 units inside both screen edges; Y is left as
    /// given. The right clamp runs last and wins when the text is wider than the space between the
    /// margins. E.g. a 100-wide text at X 30 starts at 30 - 50 = -20 and is pushed to 8.
    /// </summary>
    public void DrawTextCenterClamped(int fontIndex, Vector2 position, string text, Color color, Color outline)
    {
        Renderer renderer = Renderer.Singleton;

        var size = renderer.MeasureString(fontIndex, text);
        position.X -= (int)Math.Ceiling(size.X * 0.5f);

        float margin = 8;
        float right = EngineSettings.Singleton.GameResolution.X - margin;

        if (position.X < margin)
        {
            position.X = margin;
        }

        if (position.X + size.X > right)
        {
            float diff = (position.X + size.X) - right;
            position.X -= diff;
        }

        renderer.DrawText(fontIndex, position, text, color, outline);
    }

    public override void Render()
    {
        base.Render();

        _menuFG.Render();
        _charContainer.Render();
        _hud.Render();

        // Hints are drawn only for visible panels of demo players and only after the note delay;
        // player index 0 gets the ninja power and HP cost hints, index 1 the HP it receives.
        foreach (CharacterSelectionPanel panel in _charContainer.Panels)
        {
            if (!_noteTextDelayFinished) continue;
            if (!panel.Visible) continue;
            if (panel.PlayerInfo == null) continue;
            if (panel.PlayerInfo.Controller is not HowToPlayPlayerController p) continue;

            if (p.HowToPlayerIndex == 0)
            {
                var charPanelZone = panel.GetCharacterPanelZone();

                if (_consumesNinjaPower || _replenishesNinjaPower || _requiresFullNinjaPower)
                {
                    if (_consumesNinjaPower)
                    {
                        // Ninja power hints sit 16 below the panel and HP hints 30 below, with the
                        // up arrow 4 below; all are centred on the panel.
                        DrawTextCenterClamped(_hintFontID, new Vector2((int)(charPanelZone.X + charPanelZone.Width / 2), charPanelZone.Bottom + 16), TEXT_CONSUMES_NINJA_POWER.GetString(), Color.White, Color.Black);
                    }

                    if (_replenishesNinjaPower)
                    {
                        DrawTextCenterClamped(_hintFontID, new Vector2((int)(charPanelZone.X + charPanelZone.Width / 2), charPanelZone.Bottom + 16), TEXT_REPLENISHES_NINJA_POWER.GetString(), Color.White, Color.Black);
                    }

                    if (_requiresFullNinjaPower)
                    {
                        // The format argument is the maximum number of ninja power stacks.
                        DrawTextCenterClamped(_hintFontID, new Vector2((int)(charPanelZone.X + charPanelZone.Width / 2), charPanelZone.Bottom + 16), string.Format(FORMAT_REQUIRES_NINJA_POWER.GetString(), GameSettings.Singleton.MaxNinjaPowerStacks), Color.White, Color.Black);
                    }

                    // The left arrow is placed just right of the panel, 2 below its vertical
                    // middle.
                    _arrowLeftAnim.SetPosition(new Vector2(charPanelZone.Right + 2 , charPanelZone.Y + charPanelZone.Height / 2 + 2));
                    _arrowLeftAnim.Render();
                }

                if (_consumedHPValue > 0)
                {
                    DrawTextCenterClamped(_hintFontID, new Vector2((int)(charPanelZone.X + charPanelZone.Width / 2), charPanelZone.Bottom + 30), string.Format(FORMAT_COSTS_HEALTH_POINTS.GetString(), _consumedHPValue), Color.White, Color.Black);
                    _arrowUpAnim.SetPosition(new Vector2((int)(charPanelZone.X + charPanelZone.Width / 2), charPanelZone.Bottom + 4));
                    _arrowUpAnim.Render();
                }
            }
            else if (p.HowToPlayerIndex == 1)
            {
                var charPanelZone = panel.GetCharacterPanelZone();

                if (_restoredHPToOtherPlayer > 0)
                {
                    DrawTextCenterClamped(_hintFontID, new Vector2((int)(charPanelZone.X + charPanelZone.Width / 2), charPanelZone.Bottom + 30), string.Format(FORMAT_RECEIVES_HEALTH_POINTS.GetString(), _restoredHPToOtherPlayer), Color.White, Color.Black);
                    _arrowUpAnim.SetPosition(new Vector2((int)(charPanelZone.X + charPanelZone.Width / 2), charPanelZone.Bottom + 4));
                    _arrowUpAnim.Render();
                }
            }
        }

        if (_radicalModeHUD.IsOpen)
        {
            _radicalModeHUD.Render();
        }
        // Action flashes are drawn last, so they sit above the menus, panels and radical mode HUD.
        RenderActionFlashes();
    }

    /// <summary>
    /// Draws the touch-sourced inputs of the player actions into the virtual button renderer's own
    /// target, unless that renderer is missing or the cheat value is Off or higher.
    /// </summary>
    private void RenderVirtualInputs()
    {
        VirtualButtonRenderer buttonRenderer = GameContextManager.Singleton.VirtualButtonRender;

        if (buttonRenderer == null) return;

        if (CheatManager.Singleton.GetValue((int)CheatType.VirtualButtons) >= (int)VirtualButtonsCheatValues.Off) //No visual
        {
            return;
        }

        Renderer renderer = Renderer.Singleton;
        renderer.ClearColor = Color.Transparent;
        renderer.Push(true, Vector2.Zero, buttonRenderer.Viewport,
            1f, false, buttonRenderer.Target, buttonRenderer.Projection);

        //Render the virtual buttons from the inputs
        for (int i = (int)PlayerActions.PlayerJump; i < (int)PlayerActions.Count; i++)
        {
            // Each PlayerActions name from PlayerJump up to Count is used as an input action ID,
            // so those names have to match the configured actions.
            var buttonName = ((PlayerActions)i).ToString();

            if (InputActionManager.Singleton.GetInputsForAction(PlayerManager.Singleton.GetLocalHost()?.Controller, new InputActionID(buttonName), out var inputDataList))
            {
                foreach (var inputData in inputDataList)
                {
                    if (inputData.Source != InputSource.Touch) continue;

                    GameContextManager.Singleton.VirtualButtonRender?.Render(inputData, 0f);
                }
            }
        }

        renderer.Pop();
    }

    #region States

    public void StateInitializing(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
            {
                // Moves on at the first tick, so the FSM spends exactly one tick here.
                _fsm.ChangeState((byte)States.HowToPlay);
            }
            break;
        }
    }

    /// <summary>
    /// Starts sequences one at a time. While one is active only the skip control is checked; when
    /// it goes inactive, the next, previous or same sequence is started according to its flip
    /// requests, or the screen exits.
    /// </summary>
    public void StateHowToPlay(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
            {
                _currentSequence = null;
            }
            break;

            case FSM.StateStep.Tick:
            {
                bool flippedBackByRequest = false;
                bool flippedForwardByRequest = false;

                if (_currentSequence != null)
                {
                    // Flip requests are read before the finished sequence is dropped, since they
                    // come from it.
                    flippedBackByRequest = _currentSequence.FlipBackRequested;
                    flippedForwardByRequest = _currentSequence.FlipNextRequested;

                    if (!_currentSequence.Active)
                    {
                        _currentSequence = null;
                    }
                }

                if (_currentSequence == null)
                {
                    // _sequenceIndex is one past the sequence that just ended, so going back
                    // subtracts 2; e.g. after sequence 3 the index is 4 and sequence 2 starts. The
                    // clamp to 2 makes flipping back from sequence 0 restart sequence 0.
                    if (flippedBackByRequest)
                    {
                        if (_sequenceIndex < 2)
                        {
                            _sequenceIndex = 2;
                        }

                        _sequenceIndex -= 2;
                    }
                    else if (flippedForwardByRequest && _sequenceIndex > _sequences.Count - 1)
                    {
                        _sequenceIndex = _sequences.Count - 1;
                    }


                    if (_sequenceIndex < _sequences.Count)
                    {
                        // A skipped previous sequence ends the tutorial here instead of starting
                        // the next one.
                        if (_sequenceIndex == 0 || _sequences[_sequenceIndex - 1].Skipped == false)
                        {
                            HowToPlaySequence sequence = _sequences[_sequenceIndex];
                            //Setting the Visibility of the player character container to false and deactivating the 
                            HideCharacterPanels(); // because at the beginning of Reset the player hist are removed - the visibility needs to be set before
                            // Reused players are carried across Reset only on normal progression;
                            // a flip starts the sequence with none.
                            Player tempHistoricActor = sequence.ReusedPlayer;
                            Player tempHistoricActor2 = sequence.ReusedSecondPlayer;
                            sequence.Reset();
                            sequence.StartedFromInterruption = flippedBackByRequest || flippedForwardByRequest;
                            if (sequence.StartedFromInterruption)
                            {
                                sequence.ReusedPlayer = null;
                                sequence.ReusedSecondPlayer = null;
                            }
                            else
                            {
                                sequence.ReusedPlayer = tempHistoricActor;
                                sequence.ReusedSecondPlayer = tempHistoricActor2;
                            }

                            // Gives the sequence this object, whose public panel and action flash
                            // methods it can call.
                            sequence.HowToPlay = this;
                            sequence.Active = true;

                            if (_sequenceIndex > 0)
                            {
                                HowToPlaySequence prevSequence = _sequences[_sequenceIndex - 1];
                                sequence.PreviousSequence = prevSequence;
                            }

                            if (_sequenceIndex < _sequences.Count - 1)
                            {
                                HowToPlaySequence nextSequence = _sequences[_sequenceIndex + 1];
                                sequence.NextSequence = nextSequence;
                            }

                            _currentSequence = sequence;


                            _howToProgressLabel.Visible = true;
                            // Progress is 1-based, e.g. the third of eight sequences formats with
                            // 3 and 8.
                            _howToProgressLabel.OverrideString = string.Format(FORMAT_HOW_TO_PROGRESS.GetString(), _sequenceIndex + 1, _sequences.Count);
                            _howToControlsDlg.Visible = true;
                            // RefreshDisplayedActions below measures the dialog's lines, so it
                            // runs after the new text is assigned.
                            _howToControlsDlg.Text = GetCurrentControlsText();

                            _howToExtraNoteLabel.Visible = false;
                            _howToExtraNoteLabel.Text = sequence.ExtraNoteText;

                            _howToUnlockedAtLabel.Visible = false;

                            _arrowLeftAnim.Visible = false;
                            _arrowUpAnim.Visible = false;

                            // Copied from the sequence so Tick and Render can show the hints once
                            // the note delay ends.
                            _consumesNinjaPower = sequence.ConsumesNinjaPower;
                            _replenishesNinjaPower = sequence.ReplenishesNinjaPower;
                            _requiresFullNinjaPower = sequence.RequiresFullNinjaPower;
                            _consumedHPValue = sequence.ConsumedHP;
                            _restoredHPToOtherPlayer = sequence.RestoredHPToOtherPlayer;
                            _powerLevelRequirement = sequence.PowerLevelRequirement;
                            _noteTextDelayTimer = sequence.NoteTextDelay;
                            _noteTextDelayDuration = sequence.NoteTextDelay;
                            _noteTextDelayFinished = false;

                            // In Arcade mode a power level requirement appends an icon code built
                            // from the level, e.g. level 3 gives PwrLvl3.
                            if (_powerLevelRequirement > 0 && GameInfo.Singleton.GameMode == GameMode.Arcade)
                            {
                                _howToUnlockedAtLabel.OverrideString = _howToUnlockedAtLabel.Text.GetString() + $" [icon=Menu/Icons/PwrLvl{_powerLevelRequirement}]";

                                _howToUnlockedAtLabel.Visible = true;
                            }
                            else
                            {
                                _howToUnlockedAtLabel.Visible = false;
                            }

                            RefreshDisplayedActions();

                            // Old flashes refer to action indices of the previous text, so they
                            // are dropped.
                            ClearActionFlashes();

                            // Advanced after starting, so between sequences the index points one
                            // past the sequence just started.
                            _sequenceIndex++;
                        }
                        else
                        {
                            Exit();
                            return;
                        }
                    }
                    else
                    {
                        // Reached once the index has moved past the last sequence.
                        Exit();
                        return;
                    }
                }

                // Checked on every tick, including a tick that has just started a sequence.
                if (_howToSkipControl.Triggered)
                {
                    Exit();
                }
            }
            break;
        }
    }

    /// <summary>
    /// Returns the current sequence's controls text. For touch input it uses a variant with
    /// "Mobile" appended to the ID when that string exists; e.g. an ID Foo becomes FooMobile if
    /// present, else Foo is kept. Needs _currentSequence to be set.
    /// </summary>
    private LocID GetCurrentControlsText()
    {
        var loc = _currentSequence.ControlsText;
        var inputType = PlayerManager.Singleton.LocalHostPlayer.Controller?.GetControllerType();

        if (inputType == ParisInputType.Touch)
        {
            var mobileID = new LocID(loc.ID + "Mobile");
            if (LocManager.Singleton.GetStringIndex(mobileID.ID) >= 0)
            {
                return mobileID;
            }
        }

        return loc;
    }

    #endregion
}
