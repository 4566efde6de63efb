/*
 * Drives one player's slot in the character-select menu, world map and in-game HUD through an
 * eight-state machine: waiting to join, picking a character, picking a palette, waiting for the
 * actor to spawn, ready, game over, continue prompt, and waiting for continue approval. The
 * constructor binds named child controls of the "Panel" group chosen by MapPlayerToPanel. Init
 * must register the state handlers before Reset picks a starting state from the player's saved
 * choices. Each Tick runs the machine and then refreshes layout, names, touch controls and HUD
 * animations. Selection and palette setters refresh the visuals and raise the owner's delegates
 * for local players. WriteNetworkGameSync and ReadNetworkGameSync mirror the selection,
 * remote-palette flags and state across the network.
 */
using CalteRia.Controller;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using Engine = CalteRia;
using CalteRia.Audio;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.Save;
using CalteRia.System;
using CalteRia.System.DLC;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using CalteRia.Scene;
using Paris.Game.Actor;
using Paris.Game.Controller;
using Paris.Game.Data;
using Paris.Game.HUD;
using Paris.Game.Menu.Control;
using Paris.Game.System;
using Paris.Game.System.Progression;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System.Utilities;

namespace Paris.Game.Menu
{
    /// <summary>
    /// One instance serves one player index and reports to a CharacterSelectionContainer. Its mode
    /// decides which child controls exist, so many fields stay null outside their mode: stars and
    /// portrait exist only in the character-select menu, touch controls only in Game and WorldMap,
    /// and gauges, lives, combo and continue controls only in Game.
    /// </summary>
    public class CharacterSelectionPanel
    {
        /// <summary>
        /// Callback shape for panel events; index is always this panel's player index (_index), so
        /// the owner can tell which slot raised it.
        /// </summary>
        public delegate void OnPanelAction(int index);
        /// <summary>
        /// Variant carrying a value: PaletteChange and ConfirmPalette pass a palette texture ID,
        /// while ConfirmCharacter passes 1 from the menu and the chosen palette texture ID
        /// elsewhere.
        /// </summary>
        public delegate void OnPanelActionEx(int index, int data);

        /// <summary>
        /// Each value is cast to byte and used as an FSM state ID. AddStates registers the handlers
        /// in this same order, WriteNetworkGameSync sends the byte, and ReadNetworkGameSync rejects
        /// any byte not defined here, so keep the order in step with AddStates when adding a state.
        /// </summary>
        private enum States
        {
            PressToJoin,
            SelectCharacter,
            SelectPalette,
            WaitForPlayerSpawn,
            Ready,
            GameOver,
            Continue,
            WaitForContinueApproval
        }

        /// <summary>
        /// Localisation keys for the combo label: the Ready tick uses the plural key when
        /// ComboPoints is above 1 and the singular key otherwise.
        /// </summary>
        protected const string LOCID_COMBO_SINGULAR = "hudHit";
        protected const string LOCID_COMBO_PLURAL = "hudHits";

        /// <summary>
        /// Flash length and total length passed to MenuTextSpecialEffect.Start when the ninja power
        /// stack count or the combo count rises.
        /// </summary>
        protected const float TEXT_ANIM_FLASH_DURATION = 0.03f;
        protected const float TEXT_ANIM_EFFECT_DURATION = 0.24f;

        /// <summary>
        /// Each stat row has this many star controls, Star0 up to Star2; star i is shown when the
        /// stat value is greater than i, so a stat of 2 lights Star0 and Star1.
        /// </summary>
        private const int MAX_STARS = 3;

        /// <summary>
        /// Played on every character or palette step, unless How To Play is active.
        /// </summary>
        private static readonly SoundID CHARACTERSELECT_MOVE = new SoundID("Menus\\CharacterSelection_Move");
        /// <summary>
        /// Played when Ready is entered straight from SelectPalette.
        /// </summary>
        private static readonly SoundID CHARACTERSELECT_SELECT = new SoundID("Menus\\CharacterSelection_Confirm");

        /// <summary>
        /// Holds the eight state handlers once Init has run; Tick and Render forward to it every
        /// frame.
        /// </summary>
        private FSM _fsm = new FSM();

        /// <summary>
        /// Root group named "Panel" plus the mapped panel index; it stays null only when the
        /// constructor returns early in editor mode, which is why Tick, Render helpers and the
        /// setters test it.
        /// </summary>
        private GroupControl _panel;
        private AnimatedObjectControl _characterPanel;
        private GroupControl _characterSelectGroup;
        private GroupControl _touchStuff;
        private AnimatedObjectControl _statsBg;
        private MenuTextControl _characterName;
        private MenuTextControl _onlineName;
        private AnimatedObjectControl _lock;
        private AnimatedObjectControl _powerLevel;
        private AnimatedObjectControl _powerLevelValue;
        private AnimatedObjectControl _portrait;
        private AnimatedObjectControl _palette;
        private AnimatedObjectControl _paletteArrows;
        private MenuObject _pressToJoin;
        private AnimatedObjectControl _ok;
        private AnimatedObjectControl _readyBorder;
        private AnimatedObjectControl _readyCheckmark;
        private AnimatedObjectControl _arrow;
        private AnimatedObjectControl _arrowLeft;
        private AnimatedObjectControl _panelPaletteArrows;
        private AnimatedObjectControl _panelPaletteSquare;
        private MenuTextControl _statRangeText;
        private MenuTextControl _statSpeedText;
        private MenuTextControl _statThrowText;

        private GamePlayerInfo _playerInfo;

        /// <summary>
        /// Index into CharacterManager.Characters, kept in range by the CurrentSelection setter.
        /// </summary>
        private int _currentCharacter;
        /// <summary>
        /// Palette texture ID; 1 is the value the code falls back to whenever no player or palette
        /// is known.
        /// </summary>
        private int _currentPalette = 1;

        /// <summary>
        /// Set by RequestSkipStatUpdateAnimations and consumed by Tick on the first frame that has
        /// a player actor.
        /// </summary>
        private bool _shouldSkipStatUpdateAnimations = false;

        private AnimatedGaugeBar _ninjaPowerBar1;
        private AnimatedGaugeBar _ninjaPowerBar2;
        private AnimatedGaugeBar _ninjaPowerBar3;
        private FloatTextControl _ninjaPowerCount;
        private AnimatedObjectControl _ninjaPowerInfinite;
        /// <summary>
        /// Stack count seen on the previous Ready tick; a difference starts the ninja power gain
        /// flash.
        /// </summary>
        private int _ninjaPowerLastCount;
        private FloatTextControl _livesValue;
        private AnimatedObjectControl _livesIcon;
        private FloatTextControl _livesLost;
        private AnimatedObjectControl _livesInfiniteOutline;
        private AnimatedObjectControl _livesInfinite;
        /// <summary>
        /// True while the lives-lost sequence runs; Tick animates the falling number until the
        /// sequence or the shake ends.
        /// </summary>
        private bool _livesLostActive;
        /// <summary>
        /// Vertical speed of the falling lives-lost number, increased by gravity each tick.
        /// </summary>
        private float _livesLostSpeed;
        /// <summary>
        /// Drives the fade-in of the lives value; first loaded with the fade-in delay, then
        /// reloaded with the fade-in time each time it runs out.
        /// </summary>
        private float _livesLostOldValueTimer;
        /// <summary>
        /// Countdown for the current colour phase of the lives-lost number: first the flash, then
        /// the fade-out.
        /// </summary>
        private float _livesLostNewValueTimer;
        /// <summary>
        /// Start and end colours of the current lives-lost phase; Tick lerps between them and,
        /// after the flash phase, moves the target into the start and sets a fully transparent
        /// target.
        /// </summary>
        private Color _livesLostInitialTextColor;
        private Color _livesLostInitialOutlineColor;
        private Color _livesLostTargetTextColor;
        private Color _livesLostTargetOutlineColor;
        /// <summary>
        /// Length of the current colour phase, the divisor of the lerp progress.
        /// </summary>
        private float _livesLostColorChangeDuration;

        private FloatTextControl _scoreValue;
        /// <summary>
        /// Star controls are only looked up for the full character-select pane, so these entries
        /// stay null in reduced panes and in other modes.
        /// </summary>
        private AnimatedObjectControl[] _statRangeStars = new AnimatedObjectControl[MAX_STARS];
        private AnimatedObjectControl[] _statSpeedStars = new AnimatedObjectControl[MAX_STARS];
        private AnimatedObjectControl[] _statThrowStars = new AnimatedObjectControl[MAX_STARS];
        /// <summary>
        /// When set, StateSelectCharacter treats it like a MenuAccept press and clears it. The
        /// accept touch button sets the owner's flag of the same name, not this one.
        /// </summary>
        public bool ValidateCharacter;

        /// <summary>
        /// Default-constructed sound played with the ninja power warning shake.
        /// </summary>
        private SoundID _ninjaPowerPointsWarningSound;
        /// <summary>
        /// Shake applied to the first ninja power gauge when a NotEnoughNinjaPowerPoints message
        /// names this player.
        /// </summary>
        private MenuObjectShake _ninjaPowerPointsWarningShake;

        private GroupControl _comboPoints;
        private MenuTextControl _comboPointsValue;
        private MenuTextControl _comboPointsText;
        /// <summary>
        /// Combo count seen on the previous Ready tick; changes start the gain effect and a drop to
        /// zero starts the loss effect.
        /// </summary>
        private int _comboLastCount;
        /// <summary>
        /// Gain and loss effects drive the same two combo text controls, so the Ready tick stops
        /// one before starting the other.
        /// </summary>
        private MenuTextSpecialEffect _comboGainAnim;
        private MenuTextSpecialEffect _comboLossAnim;
        private MenuTextSpecialEffect _ninjaPowerGainAnim;

        private MenuTextControl _radicalPrompt;

        private TouchButtonControl _cycleCharacterTouchButton;
        /// <summary>
        /// One-shot requests to step forward or back; the cycle touch button sets NextCharPalette,
        /// and the selection states clear each flag when they act on it.
        /// </summary>
        public bool NextCharPalette;
        public bool PrevCharPalette;

        private TouchButtonControl _acceptCharacterTouchButton;
        public bool AcceptTouchReceived;
        public bool CancelTouchReceived;

        private TouchButtonControl _paletteArrowUp;
        private TouchButtonControl _paletteArrowDown;

        /// <summary>
        /// Time gathered toward the next blink of the combo counter while the combo expiration
        /// warning applies.
        /// </summary>
        private float _blinkAccumulatedTime;

        private AnimatedObjectControl _continuePanel;
        private GroupControl _continueGamepadControls;
        private GroupControl _continueTouchControls;
        private MenuTextControl _continueRemainingText;
        private MenuTextControl _continueRemainingValue;
        private AnimatedObjectControl _continueYesArrow;
        private AnimatedObjectControl _continueNoArrow;
        private TouchButtonControl _continueYesTouchButton;
        private TouchButtonControl _continueNoTouchButton;

        private TouchButtonControl _changeCharacterArrowLeft;
        private TouchButtonControl _changeCharacterArrowRight;

        private AnimatedObjectControl _gameOverPanel;
        /// <summary>
        /// Score held across a continue: UseContinue stores the score here, and the next
        /// PlayerSpawned message writes it back to the player.
        /// </summary>
        private int _gameOverArcadeScoreToTransfer;
        /// <summary>
        /// Player actor found in the active scene; set when the panel reaches Ready in Game mode
        /// and cleared when the actor is gone.
        /// </summary>
        private global::Paris.Game.Actor.Player _player;

        /// <summary>
        /// Player ID this panel serves; it also selects the player from PlayerManager and is the
        /// index passed to every delegate.
        /// </summary>
        private int _index;

        /// <summary>
        /// True for every character-select menu panel other than panel 0; these panels have no
        /// stats block or arrow, and show the character through the power level control.
        /// </summary>
        private bool _isReducedPane;

        /// <summary>
        /// Touch confirmation runs in two steps: the first accept sets this and switches the cycle
        /// input to palettes, the second confirms the character.
        /// </summary>
        private bool _touchSelectingPalette;

        /// <summary>
        /// Colour the radical prompt had in the layout; each Ready tick derives the pulsing hue
        /// from it.
        /// </summary>
        private Color _radicalTextOriginalColor = Microsoft.Xna.Framework.Color.White;
        /// <summary>
        /// True means the continue prompt points at "yes".
        /// </summary>
        private bool _currentContinueSelection = true;
        private CharacterSelectMode _mode;
        private CharacterInfo _selectedCharacter;
        private CharacterSelectionContainer _owner;
        /// <summary>
        /// While the lock icon shows, a negative value makes UpdateLock run. The timer is only ever
        /// decreased, so starting at -1 it stays negative and the lock is rechecked on every
        /// SelectCharacter tick.
        /// </summary>
        private float _dlcCheckTimer = -1.0f;
        private ShakableMenuObject _comboLossShake = new ShakableMenuObject();
        /// <summary>
        /// Palettes already taken by other players with the same character, rebuilt when
        /// SelectPalette is entered.
        /// </summary>
        private List<int> _tempUsedPalettes = new List<int>();
        /// <summary>
        /// Two bars share the panel: one for the player's normal health and one for the mutation
        /// form.
        /// </summary>
        private CharacterLifeBar _lifeBar = new CharacterLifeBar();
        private CharacterLifeBar _lifeBarMutation = new CharacterLifeBar();
        private bool _howToPlayActive = false;
        /// <summary>
        /// Shakes the whole panel when a life is lost; ShakeOffset exposes its current offset.
        /// </summary>
        private ShakableMenuObject _shakable = new ShakableMenuObject();

        /// <summary>
        /// Panel position captured at construction, before any online layout shift in Tick.
        /// </summary>
        public Vector3 HomePosition { get; private set; }

        public bool IsGameOver { get { return _fsm.IsInState((byte)States.GameOver); } }
        public bool IsSelectingCharacter { get { return _fsm.IsInState((byte)States.SelectCharacter); } }
        public bool IsSelectingPalette { get { return _fsm.IsInState((byte)States.SelectPalette); } }
        public bool IsReady { get { return _fsm.IsInState((byte)States.Ready); } }
        public bool IsWaiting { get { return _fsm.IsInState((byte)States.PressToJoin); } }
        /// <summary>
        /// True when no player suits the current mode; during How To Play only a player with a
        /// character and a HowToPlayPlayerController counts.
        /// </summary>
        public bool IsOff { get { return !IsValidPlayerForMode(_playerInfo); } }
        public bool DisableInput { get; set; }
        /// <summary>
        /// Cleared at the start of every Tick and set when the player leaves, the palette changes
        /// or a continue is used, so readers see a change until the next Tick.
        /// </summary>
        public bool CharacterSelectDirty { get; private set; }

        public GamePlayerInfo PlayerInfo { get { return _playerInfo; } }
        /// <summary>
        /// Null when no player is bound; UpdatePowerLevel, palette stepping and unlock checks read
        /// the hero data from it.
        /// </summary>
        public SaveGame Save { get { return (SaveGame)((_playerInfo != null) ? _playerInfo.Save : null); } }
        protected bool IsTouchController
        { 
            get
            {
                // Only the local host player can own the on-screen touch controls, so remote or
                // secondary players never count as touch users here.
                return _playerInfo != null && _playerInfo == PlayerManager.Singleton.LocalHostPlayer && _playerInfo.Controller.GetControllerType() == ParisInputType.Touch;
            }
        }

        public int CurrentSelection
        {
            get
            {
                return _currentCharacter;
            }
            set
            {
                // Wraps the index into the roster. With 4 characters, 5 becomes 1 and -1 gives
                // remainder -1, which is replaced by the last index, 3; any negative remainder,
                // such as -6 giving -2, also becomes 3.
                _currentCharacter = value % CharacterManager.Singleton.Characters.Count;

                if (_currentCharacter < 0)
                {
                    _currentCharacter = CharacterManager.Singleton.Characters.Count - 1;
                }

                // Visuals are refreshed before the owner is told, so the callback sees the new
                // character applied.
                UpdateCharacterSelection();

                // Only local players raise the callback, so a selection applied from a network
                // packet for a remote player is not sent back out.
                if ((_playerInfo != null) && (_playerInfo.IsLocalPlayer) && (SelectionChange != null))
                    SelectionChange(_index);
            }
        }

        public int CurrentPalette
        {
            get
            {
                return _currentPalette;
            }
            set
            {
                // Not range checked; the value is pushed straight to the portrait or character
                // panel texture ID by UpdatePaletteSelection.
                _currentPalette = value;
                UpdatePaletteSelection();

                if ((_playerInfo != null) && (_playerInfo.IsLocalPlayer) && (PaletteChange != null))
                    PaletteChange(_index, _currentPalette);
            }
        }
        public bool IsRemotePaletteSelected { get; set; }
        public bool IsRemotePaletteSkipped { get; set; }

        public bool ContinueSelection
        {
            get
            {
                return _currentContinueSelection;
            }
            set
            {
                _currentContinueSelection = value;
                // Exactly one of the two arrows is visible, marking the current choice.
                _continueYesArrow.Visible = _currentContinueSelection;
                _continueNoArrow.Visible = !_currentContinueSelection;

                // The owner is only told while the continue prompt is open, so Reset and the
                // Continue constructor can set the default without raising it.
                if (_fsm.IsInState((byte)States.Continue))
                    ContinueSelectionChange(_index);
            }
        }

        public Vector3 Position
        {
            get
            {
                // Null-safe proxies so callers can move or hide the panel even when it was never
                // bound.
                return _panel?.Position ?? Vector3.Zero;
            }
            set
            {
                if (_panel != null)
                    _panel.Position = value;
            }
        }

        public bool Visible
        {
            get
            {
                return _panel?.Visible ?? false;
            }
            set
            {
                if (_panel != null)
                    _panel.Visible = value;
            }
        }

        public AnimatedObject2d CharacterPanelAnimator
        {
            get
            {
                // _characterPanel is looked up in every mode, so this needs a "CharacterPanel"
                // child in the layout.
                return _characterPanel.Animator;
            }
        }

        public Vector2 ShakeOffset
        {
            get
            {
                // Offset of the lives-lost shake applied to the whole panel.
                return _shakable.Offset;
            }
        }
        public bool HowToPlayActive
        {
            get
            {
                return _howToPlayActive;
            }
        }

        /// <summary>
        /// Set by the owner. Most are raised only for a local player and only when non-null;
        /// ContinueSelectionChange, ConfirmContinue and CancelContinue are raised from the continue
        /// prompt without a null test.
        /// </summary>
        public OnPanelAction SelectionChange { get; set; }
        public OnPanelActionEx PaletteChange { get; set; }
        public OnPanelAction ContinueSelectionChange { get; set; }
        public OnPanelActionEx ConfirmCharacter { get; set; }
        public OnPanelActionEx ConfirmPalette { get; set; }
        public OnPanelAction CancelCharacter { get; set; }
        public OnPanelAction CancelPalette { get; set; }
        public OnPanelAction ConfirmContinue { get; set; }
        public OnPanelAction CancelContinue { get; set; }

        /// <summary>
        /// Binds the layout controls for the mapped panel. In editor mode it returns at once,
        /// leaving every control null and the selection untouched.
        /// </summary>
        public CharacterSelectionPanel(GameMenu menu, int index, CharacterSelectMode mode, CharacterSelectionContainer owner)
        {
            if (Engine.Context.ContextManager.Singleton.EditorMode)
            {
                return;
            }

            _mode = mode;
            _owner = owner;
            _index = index;


            // Online, the local host always takes panel 0; see MapPlayerToPanel.
            int panelIndex = MapPlayerToPanel(index, mode);

            _panel = (GroupControl)menu.GetMenuObjectByName("Panel" + panelIndex);
            HomePosition = _panel.Position;

            // Only the character-select menu has reduced panes, and panel 0 is always full size.
            _isReducedPane = (_mode == CharacterSelectMode.CharacterSelectMenu) && panelIndex != 0;

            if (_panel != null)
            {
                _pressToJoin = (MenuObject)_panel.GetChildObject("PressToJoin");
                _characterSelectGroup = (GroupControl)_panel.GetChildObject("CharacterSelectGroup");
                _characterSelectGroup.Visible = false;

                // Looked up in every mode; UpdatePowerLevel treats its visibility as a "value
                // already shown" marker.
                _powerLevelValue = (AnimatedObjectControl)_characterSelectGroup.GetChildObject("PowerValue");

                if (_mode == CharacterSelectMode.CharacterSelectMenu)
                {
                    _ok = (AnimatedObjectControl)menu.GetMenuObjectByName("Ok" + panelIndex);
                    _readyCheckmark = (AnimatedObjectControl)_characterSelectGroup.GetChildObject(_panel, "ReadyCheckmark");
                    _readyBorder = (AnimatedObjectControl)_characterSelectGroup.GetChildObject(_panel, "ReadyBorder");
                    // Ready graphics start hidden; StateReady turns them on.
                    SetReadyGraphicsVisibility(false);

                    _arrow = (AnimatedObjectControl)_characterSelectGroup.GetChildObject("ArrowUp");

                    _portrait = (AnimatedObjectControl)_characterSelectGroup.GetChildObject(_characterSelectGroup, "Portrait");
                    _palette = (AnimatedObjectControl)_characterSelectGroup.GetChildObject("Palette");
                    _paletteArrows = (AnimatedObjectControl)_characterSelectGroup.GetChildObject("PaletteArrows");

                    _lock = (AnimatedObjectControl)_characterSelectGroup.GetChildObject("Lock");
                    _lock.Visible = false;
                    _powerLevel = (AnimatedObjectControl)_characterSelectGroup.GetChildObject(_characterSelectGroup, "PowerLevel");

                    // Stats background, stat texts and their star children exist only on the full
                    // pane.
                    if (!_isReducedPane)
                    {

                        _statsBg = (AnimatedObjectControl)_characterSelectGroup.GetChildObject(_characterSelectGroup, "StatsBG");

                        _statRangeText = (MenuTextControl)_characterSelectGroup.GetChildObject(_characterSelectGroup, "Range");
                        _statSpeedText = (MenuTextControl)_characterSelectGroup.GetChildObject(_characterSelectGroup, "Speed");
                        _statThrowText = (MenuTextControl)_characterSelectGroup.GetChildObject(_characterSelectGroup, "Throw");

                        for (int i = 0; i < MAX_STARS; i++)
                        {
                            _statRangeStars[i] =
                                (AnimatedObjectControl)_statRangeText.GetChildObject("Star" + i);
                            _statSpeedStars[i] =
                                (AnimatedObjectControl)_statSpeedText.GetChildObject("Star" + i);
                            _statThrowStars[i] =
                                (AnimatedObjectControl)_statThrowText.GetChildObject("Star" + i);
                        }
                    }

                }
                else
                {
                    // Outside the menu the character shows in the CharacterPanel control; the same
                    // name is looked up again below for every mode.
                    _characterPanel = (AnimatedObjectControl)_panel.GetChildObject("CharacterPanel");
                }

                _arrowLeft = (AnimatedObjectControl)_panel.GetChildObject("ArrowLeft");
                _panelPaletteArrows = (AnimatedObjectControl)_panel.GetChildObject("ArrowsPalette");
                _panelPaletteSquare = (AnimatedObjectControl)_panel.GetChildObject("PaletteSquare");
                _characterPanel = (AnimatedObjectControl)_panel.GetChildObject("CharacterPanel");

                // Attaches the lives-lost shake to the panel root.
                _shakable.Setup(_panel);

                // Touch buttons exist only on the world map and in game; Tick shows their group
                // only while a touch player is choosing a character.
                if (_mode == CharacterSelectMode.Game || _mode == CharacterSelectMode.WorldMap)
                {
                    _touchStuff = (GroupControl)_panel.GetChildObject("TouchStuff");
                    if (_touchStuff != null)
                    {
                        _cycleCharacterTouchButton = (TouchButtonControl)_touchStuff.GetChildObject("CycleCharacterTouchButton");
                        _acceptCharacterTouchButton = (TouchButtonControl)_touchStuff.GetChildObject("AcceptCharacterTouchButton");

                        if (_cycleCharacterTouchButton != null)
                        {
                            // The cycle button only raises NextCharPalette; StateSelectCharacter
                            // decides whether that steps the character or the palette.
                            _cycleCharacterTouchButton.PressCallback = delegate (TouchButtonControl tbc) {
                                Console.WriteLine(_playerInfo?.PlayerID);
                                NextCharPalette = true;
                            };
                        }

                        if (_acceptCharacterTouchButton != null)
                        {
                            // Accepting through touch goes through the owner's ValidateCharacter
                            // flag rather than this panel's.
                            _acceptCharacterTouchButton.PressCallback = delegate (TouchButtonControl tbc) {
                                Console.WriteLine("panel {0} character left, controller {1} index {2}", _index, _playerInfo.Controller.GetControllerType(), ((MenuController)_playerInfo.Controller).GetControllerIndex());
                                _owner.ValidateCharacter = true;
                            };
                        }
                    }
                }

                // In-game HUD: health gauges, ninja power, lives, score, game over, continue
                // prompt, combo counter and radical prompt.
                if (_mode == CharacterSelectMode.Game)
                {
                    AnimatedGaugeBar hp = (AnimatedGaugeBar)_panel.GetChildObject("HP");
                    AnimatedGaugeBar hpLow = (AnimatedGaugeBar)_panel.GetChildObject("HPLow");
                    // Both life bars get the same setup call with their own gauges and type, so
                    // mutation health is drawn on the same panel.
                    _lifeBar.BarType = CharacterLifeBar.LifeBarType.Player;
                    _lifeBar.Setup(this, _panel, hp, hpLow);

                    AnimatedGaugeBar mutationHP = (AnimatedGaugeBar)_panel.GetChildObject("MutationHP");
                    AnimatedGaugeBar mutationHpLow = (AnimatedGaugeBar)_panel.GetChildObject("MutationHPLow");
                    _lifeBarMutation.BarType = CharacterLifeBar.LifeBarType.Mutation;
                    _lifeBarMutation.Setup(this, _panel, mutationHP, mutationHpLow);

                    _ninjaPowerBar1 = (AnimatedGaugeBar)_panel.GetChildObject("SpecialBar1");
                    _ninjaPowerBar2 = (AnimatedGaugeBar)_panel.GetChildObject("SpecialBar2");
                    _ninjaPowerBar3 = (AnimatedGaugeBar)_panel.GetChildObject("SpecialBar3");
                    _ninjaPowerCount = (FloatTextControl)_panel.GetChildObject("SpecialBarCount");
                    // Count text starts in the stack 0 colour.
                    _ninjaPowerCount.TextColor = GetNinjaPowerCountColor(0);

                    _ninjaPowerInfinite = (AnimatedObjectControl)_panel.GetChildObject("SpecialInfinite");

                    _livesValue = (FloatTextControl)_panel.GetChildObject("Lives");
                    _livesIcon = (AnimatedObjectControl)_panel.GetChildObject("LivesIcon");
                    _livesLost = (FloatTextControl)_panel.GetChildObject("LivesLost");
                    _livesInfiniteOutline = (AnimatedObjectControl)_panel.GetChildObject("LivesInfiniteOutline");
                    _livesInfinite = (AnimatedObjectControl)_panel.GetChildObject("LivesInfinite");

                    _scoreValue = (FloatTextControl)_panel.GetChildObject("Score");

                    // Lives are treated as infinite under the infinite-lives cheat, Freeplay, or
                    // Survival in kids mode; the PlayerLoseLife handler and Tick repeat the same
                    // three-way test, so keep all three in step.
                    if (CheatManager.Singleton.IsActive((int)CheatType.Inf_lives)
                        || CustomGameConfig.Singleton.IsActive(CustomGameSetting.Freeplay)
                        || (GameInfo.Singleton.GameMode == GameMode.Survival && GameInfo.Singleton.SurvivalInfo.KidsMode))
                    {
                        _livesInfiniteOutline.Visible = true;
                        _livesInfinite.Visible = true;
                        // The infinite icons are shown and the lives format string is set to a
                        // single space instead of empty.
                        _livesValue.FormatString = " ";
                    }
                    else
                    {
                        _livesInfiniteOutline.Visible = false;
                        _livesInfinite.Visible = false;
                        _livesValue.FormatString = "";
                    }   

                    _gameOverPanel = (AnimatedObjectControl)_panel.GetChildObject("GameOver");

                    _continuePanel = (AnimatedObjectControl)_panel.GetChildObject("Continue");
                    _continueGamepadControls = (GroupControl)_panel.GetChildObject("ContinueGamepadControls");
                    _continueTouchControls = (GroupControl)_panel.GetChildObject("ContinueTouchControls");
                    _continueRemainingText = (MenuTextControl)_panel.GetChildObject("RemainingText");
                    _continueRemainingValue = (MenuTextControl)_panel.GetChildObject("RemainingTextValue");
                    _continueYesArrow = (AnimatedObjectControl)_panel.GetChildObject("ContinueYesArrow");
                    _continueNoArrow = (AnimatedObjectControl)_panel.GetChildObject("ContinueNoArrow");
                    _continueYesTouchButton = (TouchButtonControl)_panel.GetChildObject("ContinueYesTouchButton");
                    _continueNoTouchButton = (TouchButtonControl)_panel.GetChildObject("ContinueNoTouchButton");

                    _comboPoints = (GroupControl)_panel.GetChildObject("ComboPoints");
                    _comboPointsValue = (MenuTextControl)_panel.GetChildObject("ComboPointsValue");
                    _comboPointsText = (MenuTextControl)_panel.GetChildObject("ComboPointsText");
                    _radicalPrompt = (MenuTextControl)_panel.GetChildObject("RadicalPrompt");
                    // Captured before any pulse so the Ready tick always derives the hue from the
                    // layout colour.
                    _radicalTextOriginalColor = _radicalPrompt.TextColor;

                    // Warning shake moves the first gauge only.
                    _ninjaPowerPointsWarningShake = new MenuObjectShake(_ninjaPowerBar1);
                    _ninjaPowerPointsWarningSound = new SoundID();

                    _shakable.Setup(_panel);

                    // Flash effect applied to the stack count text when the stack count changes.
                    _ninjaPowerGainAnim = new MenuTextSpecialEffect();
                    _ninjaPowerGainAnim.Add(_ninjaPowerCount);

                    _comboGainAnim = new MenuTextSpecialEffect();
                    _comboGainAnim.Add(_comboPointsValue);
                    _comboGainAnim.Add(_comboPointsText);

                    // Loss effect drives the same two texts as the gain effect; the combo group
                    // shake runs with it.
                    _comboLossAnim = new MenuTextSpecialEffect();
                    _comboLossAnim.Add(_comboPointsValue);
                    _comboLossAnim.Add(_comboPointsText);
                    _comboLossShake.Setup(_comboPoints);
                }

                // Both name controls come from the character select group in every mode, including
                // Game.
                _characterName = (MenuTextControl)_characterSelectGroup.GetChildObject("CharacterName");
                _onlineName = (MenuTextControl)_characterSelectGroup.GetChildObject("OnlineName");
                if (_mode == CharacterSelectMode.CharacterSelectMenu)
                {
                    // Keeps the online display name inside the safe frame on the menu.
                    _onlineName.KeepInSafeFrame = true;
                }
            }

            // Initial selection of the first character; no player is bound yet, so no
            // SelectionChange is raised.
            CurrentSelection = 0;
        }

        /// <summary>
        /// Must run before Reset or Tick, since the state changes they make need the handlers
        /// registered.
        /// </summary>
        public void Init()
        {
            AddStates();
        }

        /// <summary>
        /// Drops the actor reference; a player still choosing a character is given palette 1 again.
        /// </summary>
        public void Uninit()
        {
            _player = null;
            if (_fsm.IsInState((byte)(States.SelectCharacter)))
            {
                _playerInfo.SelectedPalette = 1;
            }
        }

        /// <summary>
        /// Rebinds the player for this index and picks the state from the player's choices.
        /// SetupHowToPlay must be called after this, since it clears the How To Play flag.
        /// </summary>
        public void Reset()
        {
            // In Game mode every HUD element starts hidden and the animations and shakes stop; the
            // state constructors show what each state needs.
            if (_mode == CharacterSelectMode.Game)
            {
                if (_panel != null)
                {
                    _panel.Visible = false;
                    _gameOverPanel.Visible = false;
                    _continuePanel.Visible = false;
                    _ninjaPowerBar1.Visible = false;
                    _ninjaPowerBar2.Visible = false;
                    _ninjaPowerBar3.Visible = false;
                    _ninjaPowerCount.Visible = false;
                    _ninjaPowerInfinite.Visible = false;
                    _lifeBar.Visible = false;
                    _lifeBarMutation.Visible = false;
                    _lifeBar.Reset();
                    _lifeBarMutation.Reset();
                    _scoreValue.Visible = false;
                    _comboPoints.Visible = false;
                    _radicalPrompt.Visible = false;

                    ContinueSelection = true;

                    _ninjaPowerPointsWarningShake.Reset();
                    _shakable.Reset();
                    _comboLossShake.Reset();

                }
            }

            _howToPlayActive = false;

            _playerInfo = (GamePlayerInfo)PlayerManager.Singleton.GetPlayerByID(_index);
            // Palette comes from the player's saved choice, or 1 when no player is bound.
            CurrentPalette = ((_playerInfo != null)
                ? _playerInfo.SelectedPalette
                : 1);
            // Both remote palette flags start clear; the non-game branch below sets them for
            // remote players.
            IsRemotePaletteSelected = false;
            IsRemotePaletteSkipped = false;
            bool playerInGame = PlayerInGame();
            if (playerInGame)
            { 
                _playerInfo = (GamePlayerInfo)PlayerManager.Singleton.GetPlayerByID(_index);
                if (_playerInfo != null)
                {
                    int selectedCharacter = _playerInfo.SelectedCharacter;
                    // A selected character of 255 means nothing has been chosen yet, so the panel
                    // starts in SelectCharacter.
                    if (selectedCharacter != 255)
                    {
                        CurrentSelection = selectedCharacter;
                        CurrentPalette = _playerInfo.SelectedPalette;
                        if (_mode == CharacterSelectMode.Game)
                        {
                            // Game mode decides the start state from lives and mode. For example,
                            // Arcade with 0 lives and 2 continues left goes to Continue; with 0
                            // continues left it goes to GameOver.
                            if (GameInfo.Singleton.GameMode == GameMode.Arcade
                                && _playerInfo.Lives <= 0)
                            {
                                if (GameInfo.Singleton.ArcadeContinuesLeft <= 0)
                                {
                                    _fsm.ChangeState((byte)(States.GameOver));
                                }
                                else
                                {
                                    _fsm.ChangeState((byte)(States.Continue));
                                }
                            }
                            else if (GameInfo.Singleton.GameMode == GameMode.Survival
                                && _playerInfo.Lives <= 0)
                            {
                                _fsm.ChangeState((byte)(States.GameOver));
                            }
                            else if ((_playerInfo.SelectedCharacter != GamePlayerInfo.INVALID_CHARACTER)
                                && (Scene2d.Active != null) && Scene2d.Active.HasPlayer(_playerInfo))
                            {
                                _fsm.ChangeState((byte)(States.Ready));
                            }
                            else
                            {
                                _fsm.ChangeState((byte)(States.WaitForPlayerSpawn));
                            }

                        }
                        else
                        {
                            // Remote players arrive with their palette already chosen; marking it
                            // selected stops the Ready tick from sending them back to
                            // SelectPalette.
                            if (!_playerInfo.IsLocalPlayer)
                            {
                                IsRemotePaletteSelected = true;
                                IsRemotePaletteSkipped = false;
                            }
                            _fsm.ChangeState((byte)(States.Ready));
                        }
                    }
                    else
                    {
                        _fsm.SetState((byte)(States.SelectCharacter));
                    }
                }
            }
            else
            {
                _fsm.SetState((byte)(States.PressToJoin));
            }
        }

        public void SetEnabled(bool enable)
        {
        }

        /// <summary>
        /// Affects IsValidPlayerForMode, mutes selection sounds and the warning sound, and hides
        /// the combo counter.
        /// </summary>
        public void SetupHowToPlay()
        {
            _howToPlayActive = true;
        }

        public void GoToGameOver()
        {
            _fsm.ChangeState((byte)(States.GameOver));
        }

        /// <summary>
        /// Spends a continue (not in Freeplay), moves the score aside, removes the actor, clears
        /// the character, refills lives for the difficulty and reopens character selection.
        /// </summary>
        public void UseContinue()
        {
            if (!CustomGameConfig.Singleton.IsActive(CustomGameSetting.Freeplay))
            {
                GameInfo.Singleton.ArcadeContinuesLeft--;
            }
            // Score is stored here so the PlayerSpawned message can give it back. For example,
            // 12000 is kept while the new character is picked, then restored on spawn.
            _gameOverArcadeScoreToTransfer = (PlayerInfo != null) ? PlayerInfo.Score : 0;
            PlayerInfo.Score = 0;
            Scene2d.Active.RemovePlayer(PlayerInfo);
            // Clearing the character makes the selection states treat the player as not yet
            // chosen.
            PlayerInfo.SelectedCharacter = GamePlayerInfo.INVALID_CHARACTER;
            PlayerInfo.SelectedPalette   = 1;
            CharacterSelectDirty = true;
            // Lives come from the arcade starting count for the current difficulty setting.
            PlayerInfo.Lives = GameSettings.Singleton.ArcadeStartingLifeCount.Get(GameInfo.Singleton.DifficultySetting);
            _fsm.ChangeState((byte)(States.SelectCharacter));
        }

        /// <summary>
        /// Forwards to both life bars so normal and mutation health stay in step.
        /// </summary>
        private void UpdateLifeBar(bool updateVisibility, bool updateSize)
        {
            _lifeBar.UpdateLifeBar(updateVisibility, updateSize);
            _lifeBarMutation.UpdateLifeBar(updateVisibility, updateSize);
        }

        public void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {   
            switch (messageType)
            {
                // Puts back the score stored by UseContinue; a stored value of zero is left alone.
                case (int)MessageType.PlayerSpawned:
                    if (PlayerInfo != null
                        && _gameOverArcadeScoreToTransfer > 0)
                    {
                        PlayerInfo.Score = _gameOverArcadeScoreToTransfer;
                        _gameOverArcadeScoreToTransfer = 0;
                    }
                    break;
                case (int)GameMessageType.NotEnoughNinjaPowerPoints:
                    // Messages that name another player's info are ignored, so only the panel of
                    // the player who lacked points shakes.
                    if ((param == null)
                        || (PlayerInfo != (param as NotEnoughNinjaPowerPointsExtraInfo).PlayerInfo))
                        break;
                    // Duration 0.25, frequency 12 and amplitude 2, in the same argument order as
                    // the lives-lost shake below.
                    _ninjaPowerPointsWarningShake.StartShake(0.25f, 12.0f, 2.0f);
                    if (!_howToPlayActive)
                        AudioManager.Singleton.PlaySound(_ninjaPowerPointsWarningSound);
                    break;
                case (int)GameMessageType.PowerLevelUp:
                case (int)GameMessageType.PlayerMutationStart:
                case (int)GameMessageType.PlayerMutationEnd:
                    if ((_playerInfo == null)
                        || (_player == null))
                        break;
                    // Power level-ups only resize the bars when the unlock type is ExtraHP;
                    // mutation start and end always do.
                    if ((messageType == (int)GameMessageType.PowerLevelUp)
                        && ((param == null)
                            || ((param as PowerLevelUpMessageExtraInfo).Type != PowerLevelUnlockType.ExtraHP)))
                        break;
                    UpdateLifeBar(true, true);
                    break;
                case (int)GameNetworkMessageType.PlayerLoseLife:
                    {

                        // A sender that is not a Player leaves ID at 255. The effect runs only
                        // when the sender's player ID equals this panel's index.
                        byte ID = 255;

                        Actor.Player p = sender as Actor.Player;
                        if (p != null)
                            ID = (byte)p.GamePInfo.PlayerID;

                        // Only the panel whose index matches the sender's player ID plays the
                        // effect.
                        if (_index == ID)
                        {
                            IntNetworkMessageExtraInfo iMsg = param as IntNetworkMessageExtraInfo;

                            if (!(CheatManager.Singleton.IsActive((int)CheatType.Inf_lives) || CustomGameConfig.Singleton.IsActive(CustomGameSetting.Freeplay) || (GameInfo.Singleton.GameMode == GameMode.Survival && GameInfo.Singleton.SurvivalInfo.KidsMode)))
                            {
                                // The falling number starts where the lives value sits, and the
                                // value itself goes transparent until the fade-in timer brings it
                                // back.
                                _livesLost.Position = _livesValue.Position;
                                _livesValue.TextColor = ColorHelper.WithAlpha(_livesValue.TextColor, 0);
                                _livesValue.OutlineColor = ColorHelper.WithAlpha(_livesValue.OutlineColor, 0);
                                _livesLostOldValueTimer = GameSettings.Singleton.PlayerLifeLostFadeInDelay;
                                // The falling text shows the value carried by the message.
                                _livesLost.Value = iMsg.Value;
                                _livesLost.Visible = true;
                                _livesLostSpeed = GameSettings.Singleton.PlayerLifeLostInitialSpeed;
                                // The first colour phase flashes toward the flash colour over the
                                // flash time; Tick then starts a fade-out phase.
                                _livesLostNewValueTimer = GameSettings.Singleton.PlayerLifeLostFlashTime;
                                _livesLostInitialTextColor = _livesLost.TextColor;
                                _livesLostInitialOutlineColor = _livesLost.OutlineColor;
                                _livesLostTargetTextColor = GameSettings.Singleton.PlayerLifeLostFlashColor;
                                _livesLostTargetOutlineColor = GameSettings.Singleton.PlayerLifeLostFlashColor;
                                _livesLostColorChangeDuration = GameSettings.Singleton.PlayerLifeLostFlashTime;
                            }
                            // Set even with infinite lives so the shake still ticks; in that case
                            // Tick ends the sequence when the shake stops.
                            _livesLostActive = true;
                            _shakable.StartShake(GameSettings.Singleton.PlayerLifeLostShakeDuration,
                            GameSettings.Singleton.PlayerLifeLostShakeFrequency,
                            GameSettings.Singleton.PlayerLifeLostShakeAmplitude);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Ninja power gauges and count show unless OldSchoolSuper is on or the actor has
        /// InfiniteNinjaPower; with the status effect the infinite icon replaces them.
        /// </summary>
        private void ApplyNinjaPowerHUDVisibility()
        {
            bool infinitePower = false;
            bool showNinjaPower = true;

            if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.OldSchoolSuper))
            {
                showNinjaPower = false;
            }

            if (_player != null)
            {
                infinitePower = _player.HasStatusEffect(Actor.Player.StatusEffectTypes.InfiniteNinjaPower);
            }

            _ninjaPowerInfinite.Visible = infinitePower;

            if (infinitePower)
                showNinjaPower = false;

            _ninjaPowerBar1.Visible = showNinjaPower;
            _ninjaPowerBar2.Visible = showNinjaPower;
            _ninjaPowerBar3.Visible = showNinjaPower;

            _ninjaPowerCount.Visible = showNinjaPower;
        }

        private void SetupLifeBarSize()
        {
            _lifeBar.SetupLifeBarSize();
        }

        private bool PlayerInGame()
        {
            // Looks the player up fresh rather than using _playerInfo, so a join or leave is seen
            // in the same frame.
            GamePlayerInfo info = (GamePlayerInfo)PlayerManager.Singleton.GetPlayerByID(_index);
            return IsValidPlayerForMode(info);
        }

        private bool IsValidPlayerForMode(GamePlayerInfo info)
        {
            // Outside How To Play any bound player is valid; during it only a player with a chosen
            // character and a HowToPlayPlayerController is.
            return info != null
                && (!_howToPlayActive
                    || (_howToPlayActive
                        && info.SelectedCharacter != GamePlayerInfo.INVALID_CHARACTER
                        && (info.Controller is HowToPlayPlayerController)));
        }

        /// <summary>
        /// Registration order matches the States enum order, which the rest of the class casts to
        /// byte as state IDs.
        /// </summary>
        private void AddStates()
        {
            _fsm.AddState(new FSM.State(StatePressToJoin));
            _fsm.AddState(new FSM.State(StateSelectCharacter));
            _fsm.AddState(new FSM.State(StateSelectPalette));
            _fsm.AddState(new FSM.State(StateWaitForPlayerSpawn));
            _fsm.AddState(new FSM.State(StateReady));
            _fsm.AddState(new FSM.State(StateGameOver));
            _fsm.AddState(new FSM.State(StateContinue));
            _fsm.AddState(new FSM.State(StateWaitForContinueApproval));
        }

        /// <summary>
        /// Shifts the base hue by one hue step per combo point and uses 80 percent of the base
        /// value as saturation, whatever the base saturation is. For example, with base value 200
        /// the saturation is 160, and 3 points with a step of 10 add 30 to the hue.
        /// </summary>
        private Color GetComboColor(int comboCount)
        {
            int h, s, v;
            ColorHelper.ToHSV(GameSettings.Singleton.ComboColorBase, out h, out s, out v);
            return ColorHelper.FromHSV(h + comboCount * GameSettings.Singleton.ComboColorHueStep, (int)(v * 0.8f), v);
        }

        /// <summary>
        /// Stack counts 0 to 3 map to configured colours; any other count is white.
        /// </summary>
        private Color GetNinjaPowerCountColor(int value)
        {
            switch (value)
            {
                case 0:
                    return GameSettings.Singleton.NinjaPowerColorStack0;
                case 1:
                    return GameSettings.Singleton.NinjaPowerColorStack1;
                case 2:
                    return GameSettings.Singleton.NinjaPowerColorStack2;
                case 3:
                    return GameSettings.Singleton.NinjaPowerColorStack3;
                default:
                    return Microsoft.Xna.Framework.Color.White;
            }
        }

        /// <summary>
        /// Used when stats jump at once, so the next Tick syncs the counts without playing gain,
        /// loss or gauge animations.
        /// </summary>
        public void RequestSkipStatUpdateAnimations()
        {
            _shouldSkipStatUpdateAnimations = true;
        }

        public void Tick(float deltaTime)
        {
            // Cleared before the FSM tick, so any change made by a state this frame stays visible
            // to readers until the next Tick.
            CharacterSelectDirty = false;
            
            // The state machine runs even when the panel is unbound, before the early return.
            _fsm.Tick(deltaTime);

            if (_panel == null)
            {
                return;
            }

            // Power level is not shown in Arcade; elsewhere it is refreshed every tick, but
            // UpdatePowerLevel returns early once the value is visible.
            if (GameInfo.Singleton.GameMode != GameMode.Arcade)
            {
                if (Save != null)
                    UpdatePowerLevel();
            }

            if (_mode == CharacterSelectMode.CharacterSelectMenu)
            {
                // Full pane slides to x 120 when connected and 220 otherwise.
                if (!_isReducedPane)
                    Position = Position.WithX(NetworkManagerBase.Singleton.IsConnected ? 120 : 220);
                else
                {
                    // Reduced panes mirror their Y across zero so that Y is positive while
                    // connected and not positive while offline. For example, Y -50 while connected
                    // gives true XOR false, so Y becomes 50.
                    bool wantsPos = Position.Y > 0.0f;
                    if (NetworkManagerBase.Singleton.IsConnected ^ wantsPos)
                    {
                        Position = Position.WithY(-Position.Y);
                    }
                }
            }

            if (_onlineName != null)
            {
                // Online display name shows only when connected and the player has network info.
                if (NetworkManagerBase.Singleton.IsConnected
                    && _playerInfo != null
                    && _playerInfo.NetInfo != null)
                {
                    _onlineName.Visible = true;
                    _onlineName.OverrideString = _playerInfo.NetInfo.DisplayName;
                }
                else
                {
                    _onlineName.Visible = false;
                }
            }

            // A player may join after Reset; the first tick that finds one adopts its saved
            // character if it is not 255.
            if (_playerInfo == null)
            {
                _playerInfo = (GamePlayerInfo)PlayerManager.Singleton.GetPlayerByID(_index);
                if (_playerInfo != null)
                {
                    byte selected = _playerInfo.SelectedCharacter;

                    if (selected != 255)
                        CurrentSelection = selected;
                }

            }

            if ((_mode == CharacterSelectMode.Game) || (_mode == CharacterSelectMode.WorldMap))
            {
                // Touch buttons show only for the local touch host while choosing a character,
                // with input enabled, not game over, and the HUD not paused.
                bool enableTouchStuff = _playerInfo != null && IsTouchController && IsSelectingCharacter && !DisableInput && !IsGameOver && ((Scene2d.Active == null) || !Scene2d.Active.HUD.Paused) ? true : false;
                if (_touchStuff != null)
                    _touchStuff.Visible = enableTouchStuff;
            }

            if (_mode == CharacterSelectMode.Game)
            {
                // Both life bars tick against the character panel and name controls.
                _lifeBar.Tick(deltaTime, _characterPanel, _characterName);
                _lifeBarMutation.Tick(deltaTime, _characterPanel, _characterName);

                // In Ready, GameOver and WaitForPlayerSpawn the panel handles the pause input
                // itself, through either the menu pause or the game pause binding.
                if (IsReady || IsGameOver || _fsm.IsInState((byte)States.WaitForPlayerSpawn))
                {
                    if (_playerInfo != null && _playerInfo.Controller != null
                        && (_playerInfo.Controller.IsJustTriggered(_playerInfo.Controller.MenuPause) ||
                        (_playerInfo.Controller is GamePlayerController) && _playerInfo.Controller.IsJustTriggered((_playerInfo.Controller as GamePlayerController).GamePause)))
                    {
                        // Pausing is skipped unless the active scene's HUD currently allows a menu
                        // pause.
                        if ((Scene2d.Active != null)
                            && (Scene2d.Active.HUD != null)
                            && Scene2d.Active.HUD.CanMenuPause)
                        {
                            Engine.Context.ContextManager.PauseCurrentContext(_playerInfo.Controller);
                        }
                    }
                }

                if (_livesLostActive)
                {
                    _shakable.Tick(deltaTime);
                    // With infinite lives only the shake plays, so the sequence ends when the
                    // shake stops.
                    if (CheatManager.Singleton.IsActive((int)CheatType.Inf_lives)
                        || CustomGameConfig.Singleton.IsActive(CustomGameSetting.Freeplay)
                        || (GameInfo.Singleton.GameMode == GameMode.Survival && GameInfo.Singleton.SurvivalInfo.KidsMode))
                    {
                        if (!_shakable.IsShaking)
                        {
                            _livesLostActive = false;
                        }
                    }
                    else
                    {
                        // The fade-in timer runs first from the fade-in delay and is then reloaded
                        // with the fade-in time, with the same alpha formula in both passes. For
                        // example, with a fade-in time of 0.5 and 0.25 left, alpha is (1 - 0.5) ×
                        // 255 = 127.5. Each time it runs out it is reloaded, so the ramp repeats
                        // until the sequence ends.
                        if (_livesLostOldValueTimer > 0.0f)
                        {
                            _livesLostOldValueTimer -= deltaTime;

                            float alpha = (1.0f - Math.Max(0.0f, _livesLostOldValueTimer) / GameSettings.Singleton.PlayerLifeLostFadeInTime) * 255;
                            _livesValue.TextColor = ColorHelper.WithAlpha(_livesValue.TextColor, alpha);
                            _livesValue.OutlineColor = ColorHelper.WithAlpha(_livesValue.OutlineColor, alpha);
                            if (_livesLostOldValueTimer <= 0.0f)
                            {
                                _livesLostOldValueTimer = GameSettings.Singleton.PlayerLifeLostFadeInTime;
                                _livesValue.TextColor = ColorHelper.WithAlpha(_livesValue.TextColor, 1);
                                _livesValue.OutlineColor = ColorHelper.WithAlpha(_livesValue.OutlineColor, 1);
                            }
                        }
                        // Simple gravity step: speed grows by gravity times dt, then Y moves by
                        // speed times dt. For example, speed 0, gravity 600 and dt 0.016 give
                        // speed 9.6 and a move of about 0.15.
                        _livesLostSpeed += GameSettings.Singleton.PlayerLifeLostGravity * deltaTime;
                        _livesLost.Position = _livesLost.Position.WithY(_livesLost.Position.Y + _livesLostSpeed * deltaTime);
                        _livesLostNewValueTimer -= deltaTime;

                        // Progress runs from 0 to 1 as the phase timer counts down; clamping the
                        // timer at zero holds the end colour on the last frame.
                        float progress = 1.0f - Math.Max(0.0f, _livesLostNewValueTimer) / _livesLostColorChangeDuration;
                        _livesLost.TextColor = Color.Lerp(_livesLostInitialTextColor, _livesLostTargetTextColor, progress);
                        _livesLost.OutlineColor = Color.Lerp(_livesLostInitialOutlineColor, _livesLostTargetOutlineColor, progress);
                        if (_livesLostNewValueTimer <= 0.0f)
                        {
                            // After the flash phase the target becomes transparent and a fade-out
                            // phase starts; the sequence ends once a phase with a fully
                            // transparent target runs out. A flash colour with zero alpha
                            // therefore ends it after the first phase.
                            if (_livesLostTargetTextColor.A == 0)
                            {
                                _livesLostActive = false;
                            }
                            else
                            {
                                _livesLostInitialTextColor = _livesLostTargetTextColor;
                                _livesLostInitialOutlineColor = _livesLostTargetOutlineColor;
                                _livesLostTargetTextColor = ColorHelper.WithAlpha(_livesLostInitialTextColor, 0);
                                _livesLostTargetOutlineColor = ColorHelper.WithAlpha(_livesLostInitialOutlineColor, 0);
                                _livesLostNewValueTimer = GameSettings.Singleton.PlayerLifeLostFadeOutTime;
                                _livesLostColorChangeDuration = GameSettings.Singleton.PlayerLifeLostFadeOutTime;
                            }
                        }
                    }
                }
                else
                {
                    _livesValue.TextColor = ColorHelper.WithAlpha(_livesValue.TextColor, 1);
                    _livesValue.OutlineColor = ColorHelper.WithAlpha(_livesValue.OutlineColor, 1);
                }
            }

            // Syncing the last counts to the actor's current values means the next Ready tick sees
            // no change and starts no flash; the running effects and gauge animations are stopped
            // too.
            if (_shouldSkipStatUpdateAnimations && _player != null)
            {
                _ninjaPowerLastCount = _player.NinjaPowerStackCount;
                _ninjaPowerGainAnim.Stop();
                _comboLastCount = _player.ComboPoints;
                _comboLossAnim.Stop();
                _comboGainAnim.Stop();
                _lifeBar.StopAnimation();
                _lifeBarMutation.StopAnimation();
                _ninjaPowerBar1.StopAnimation();
                _ninjaPowerBar2.StopAnimation();
                _ninjaPowerBar3.StopAnimation();

                _shouldSkipStatUpdateAnimations = false;
            }
        }

        public void Render()
        {
            // The HideUI cheat hides the panel everywhere except the character-select menu.
            if ((_mode != CharacterSelectMode.CharacterSelectMenu) && CheatManager.Singleton.GetValue(Syriren.Cheats.HideUI) >= 1)
            {
                return;
            }
            _fsm.Render();
        }

        public Microsoft.Xna.Framework.Rectangle GetCharacterPanelZone()
        {
            // An unbound character panel gives an empty rectangle rather than null.
            return _characterPanel?.GetSelectionZone() ?? Microsoft.Xna.Framework.Rectangle.Empty;
        }

        #region Network
        #region Write
        /// <summary>
        /// Four fields in the order ReadNetworkGameSync reads them: selection as a byte, the two
        /// remote palette flags, then the state byte. The cast limits the selection to 0–255.
        /// </summary>
        public void WriteNetworkGameSync(BinaryWriter writer)
        {
            writer.Write((byte)CurrentSelection);
            writer.Write(IsRemotePaletteSelected);
            writer.Write(IsRemotePaletteSkipped);
            writer.Write(_fsm.CurrentState);
        }
        #endregion

        #region Read
        public bool ReadNetworkGameSync(BinaryReader packetReader)
        {
            byte characterSelection = packetReader.ReadByte();
            // Applied before the state change so the new state's constructor sees the synced
            // character.
            CurrentSelection = characterSelection;
            IsRemotePaletteSelected = packetReader.ReadBoolean();
            IsRemotePaletteSkipped = packetReader.ReadBoolean();

            byte state = packetReader.ReadByte();
            // An unknown state byte makes the read return false, but the selection and flags above
            // have already been applied.
            if (!Enum.IsDefined((States)state))
            {
                return false;
            }

            _fsm.ChangeState(state);

            // Applied again because entering SelectCharacter from states such as PressToJoin picks
            // the next available character, which would override the synced one.
            CurrentSelection = characterSelection;

            return true;
        }
        #endregion
        #endregion

        #region Selection Display
        private void UpdateCharacterSelection()
        {
            if (_panel == null)
            {
                return;
            }

            // Caches the chosen CharacterInfo; palette stepping and the stats, lives and lock code
            // all read it.
            _selectedCharacter = CharacterManager.Singleton.Characters[CurrentSelection];

            // The override string is cleared before setting the name; menu and world map show the
            // full name, the game HUD the short one.
            _characterName.OverrideString = "";
            if ((_mode == CharacterSelectMode.CharacterSelectMenu) || (_mode == CharacterSelectMode.WorldMap))
            {
                _characterName.Text = _selectedCharacter.FullName;
            }
            else
            {
                _characterName.Text = _selectedCharacter.ShortName;
            }
            if ((_mode == CharacterSelectMode.CharacterSelectMenu)
                && _isReducedPane)
            {
                // Builds the animation path from the internal name and turns forward slashes into
                // backslashes. For an internal name X it gives
                // 2d\Animations\Menu\CharacterSelect\X\X.
                _powerLevel.AnimationPath = Path.Combine("2d\\Animations\\Menu\\CharacterSelect", _selectedCharacter.InternalName, _selectedCharacter.InternalName).Replace("/", "\\");
                if (GameInfo.Singleton.GameMode == GameMode.Arcade)
                {
                    // The reduced pane plays "Mini" plus the lowercase internal name in Arcade,
                    // with "shield" appended in other modes, where it is hidden until
                    // UpdatePowerLevel shows it.
                    _powerLevel.Animator.Play("Mini" + _selectedCharacter.InternalName.ToLowerInvariant());
                    if (_powerLevel != null)
                        _powerLevel.Visible = true;
                }
                else
                {
                    _powerLevel.Animator.Play("Mini" + _selectedCharacter.InternalName.ToLowerInvariant() + "shield");
                    if (_powerLevel != null)
                        _powerLevel.Visible = false;
                }
            }

            // Hiding the value re-arms UpdatePowerLevel, which returns early while the value is
            // visible.
            if (_powerLevelValue != null)
                _powerLevelValue.Visible = false;
            
            if (GameInfo.Singleton.GameMode != GameMode.Arcade)
            {
                if (Save != null)
                    UpdatePowerLevel();
            }
            
            if ((_mode == CharacterSelectMode.CharacterSelectMenu) && !_isReducedPane)
            {
                // The lock and portrait tint depend on the selected character's DLC requirement,
                // so they are rechecked on every selection.
                UpdateLock();

                if (GameInfo.Singleton.GameMode == GameMode.Arcade && _powerLevel != null)
                    _powerLevel.Visible = false;

                // The portrait is only reloaded when the character changes, so palette and flash
                // animations survive repeated refreshes of the same character.
                if (_portrait.StartAnim.ID != _selectedCharacter.InternalName)
                {
                    _portrait.AnimationPath = Path.Combine("2d\\Animations\\Menu\\CharacterSelect", _selectedCharacter.InternalName, _selectedCharacter.InternalName).Replace("/", "\\");
                    _portrait.StartAnim.ID = _selectedCharacter.InternalName;
                    // A newly loaded portrait takes the player's saved palette, or 1 with no
                    // player; the palette preview copies both the path and the texture.
                    _portrait.Animator.CurrentAnimationTextureID = ((_playerInfo != null) ? _playerInfo.SelectedPalette : 1);

                    _palette.AnimationPath = _portrait.AnimationPath;
                    _palette.Animator.CurrentAnimationTextureID = _portrait.Animator.CurrentAnimationTextureID;
                }

                _statsBg.Animator.AnimColor = _selectedCharacter.MenuColor;

                // Star 0 of each row uses colour A and star 1 colour B; star 2 keeps its layout
                // colour.
                _statRangeStars[0].Animator.AnimColor = _selectedCharacter.MenuStarAColor;
                _statSpeedStars[0].Animator.AnimColor = _selectedCharacter.MenuStarAColor;
                _statThrowStars[0].Animator.AnimColor = _selectedCharacter.MenuStarAColor;

                _statRangeStars[1].Animator.AnimColor = _selectedCharacter.MenuStarBColor;
                _statSpeedStars[1].Animator.AnimColor = _selectedCharacter.MenuStarBColor;
                _statThrowStars[1].Animator.AnimColor = _selectedCharacter.MenuStarBColor;

                for (int i = 0; i < MAX_STARS; i++)
                {
                    _statRangeStars[i].Visible = _selectedCharacter.StatRange > i;
                    _statSpeedStars[i].Visible = _selectedCharacter.StatSpeed > i;
                    _statThrowStars[i].Visible = _selectedCharacter.StatThrow > i;
                }

                _characterName.TextColor = _selectedCharacter.MenuColor;
            }
            else if ((_mode == CharacterSelectMode.CharacterSelectMenu) && _isReducedPane)
            {
                _characterName.TextColor = _selectedCharacter.MenuColor;
                _powerLevel.AnimationPath = Path.Combine("2d\\Animations\\Menu\\CharacterSelect", _selectedCharacter.InternalName, _selectedCharacter.InternalName).Replace("/", "\\");
                _powerLevel.Animator.Play("Mini" + _selectedCharacter.InternalName.ToLowerInvariant()
                    + ((GameInfo.Singleton.GameMode == GameMode.Arcade) ? "" : "shield"));
                _powerLevel.Animator.CurrentAnimationTextureID = ((_playerInfo != null) ? _playerInfo.SelectedPalette : 1);

                _palette.AnimationPath = _powerLevel.AnimationPath;
                _palette.Animator.CurrentAnimationTextureID = _powerLevel.Animator.CurrentAnimationTextureID;
            }
            else
            {
                // World map uses its own panel art with the HUD art for the palette square; in
                // game both use the HUD art.
                if (_mode == CharacterSelectMode.WorldMap)
                {
                    _characterPanel.AnimationPath = Path.Combine("2d\\Animations\\Menu\\WorldMap\\PlayerPanels", _selectedCharacter.InternalName, _selectedCharacter.InternalName).Replace("/", "\\");
                    _panelPaletteSquare.AnimationPath = Path.Combine("2d\\Animations\\HUD\\PlayerHUD", _selectedCharacter.InternalName, _selectedCharacter.InternalName).Replace("/", "\\");
                }
                else
                {
                    _characterPanel.AnimationPath = Path.Combine("2d\\Animations\\HUD\\PlayerHUD", _selectedCharacter.InternalName, _selectedCharacter.InternalName).Replace("/", "\\");
                    _panelPaletteSquare.AnimationPath = _characterPanel.AnimationPath;
                }
                // The start animation is "Panel" plus the lowercase internal name.
                _characterPanel.StartAnim.ID = "Panel" + _selectedCharacter.InternalName.ToLower();
                _characterPanel.Animator.CurrentAnimationTextureID = ((_playerInfo != null) ? _playerInfo.SelectedPalette : 1);
                _panelPaletteSquare.Animator.CurrentAnimationTextureID = _characterPanel.Animator.CurrentAnimationTextureID;
            }

            // In game the lives icon and lives colours follow the character's star A colour.
            if (_mode == CharacterSelectMode.Game)
            {
                _livesIcon.PlayAnimation("IconLife" + _selectedCharacter.InternalName.ToLower());
                _livesValue.TextColor = _selectedCharacter.MenuStarAColor;
                _livesLost.TextColor = _selectedCharacter.MenuStarAColor;
                _livesInfinite.Animator.AnimColor = _selectedCharacter.MenuStarAColor;
            }
        }

        private void UpdateLock()
        {
            // A character counts as unlocked when it has no DLC requirement or the in-app purchase
            // is owned; locked portraits are tinted mid-grey, 128 out of 255.
            bool iapUnlocked = _selectedCharacter.DLCRequirement.IsEmpty || BuyIAP.HasUnlockedIAP();
            if (_lock != null)
            {
                _lock.Visible = !iapUnlocked;
            }
            if (_portrait != null)
            {
                _portrait.StartAnimColor = iapUnlocked ? Color.White : new Color(128, 128, 128, 255);
            }
        }

        private void UpdatePowerLevel()
        {
            // Runs once per character change: it returns while the value is visible, and the
            // refresh below makes it visible. In Survival kids mode the value is hidden again, so
            // the refresh repeats each tick.
            if (_powerLevelValue == null || _powerLevelValue.Visible)
                return;

            // Waits while the power level's parent group is hidden.
            if ((_powerLevel != null) && !_powerLevel.Parent.Visible)
                return;

            // For a network save the power level is shown only once the save has been updated.
            if (!Save.NetworkSave || Save.SaveUpdated)
            {
                if (_powerLevel != null)
                {
                    _powerLevel.Visible = true;

                    if (!_isReducedPane)
                    {
                        // Survival shows a crystal badge, hidden in kids mode; other modes show a
                        // shield.
                        if (GameInfo.Singleton.GameMode == GameMode.Survival)
                        {
                            _powerLevel.PlayAnimation("Crystalshadow");
                            _powerLevel.Visible = !GameInfo.Singleton.SurvivalInfo.KidsMode;
                        }
                        else
                        {
                            _powerLevel.PlayAnimation("Shieldshadow");
                        }
                        _powerLevel.Animator.AnimColor = _selectedCharacter.MenuColor;

                        // In the menu, a character whose DLC requirement is not met hides the
                        // badge.
                        if (_powerLevel.Visible && _mode == CharacterSelectMode.CharacterSelectMenu)
                        {
                            bool dlcUnlocked = _selectedCharacter.DLCRequirement.IsUnlocked();
                            _powerLevel.Visible = dlcUnlocked;
                        }

                    }
                    else
                    {
                        _powerLevel.AnimationPath = Path.Combine("2d\\Animations\\Menu\\CharacterSelect", _selectedCharacter.InternalName, _selectedCharacter.InternalName).Replace("/", "\\");
                        _powerLevel.Animator.Play("Mini" + _selectedCharacter.InternalName.ToLowerInvariant() + "shield");
                    }
                }

                if (_powerLevelValue != null)
                {
                    _powerLevelValue.Visible = true;
                    // The value is a paused animation whose frame ID is the level itself, so level
                    // 3 shows frame 3.
                    _powerLevelValue.Animator.Paused = true;

                    if (GameInfo.Singleton.GameMode == GameMode.Survival)
                    {
                        // Survival reads the hero's current survival power level, other modes the
                        // stored PowerLevel, both indexed by the current selection.
                        _powerLevelValue.Animator.CurrentFrameID = Save.Heroes[CurrentSelection].GetCurrentSurvivalPowerLevel();
                        _powerLevelValue.Visible = !GameInfo.Singleton.SurvivalInfo.KidsMode;
                    }
                    else
                    {
                        _powerLevelValue.Animator.CurrentFrameID = Save.Heroes[CurrentSelection].PowerLevel;
                    }
                }
            }
        }

        private void UpdatePaletteSelection()
        {
            if (_panel == null)
            {
                return;
            }

            // The menu recolours the portrait and palette preview; other modes recolour the
            // character panel and copy its texture to the palette square.
            if (_mode == CharacterSelectMode.CharacterSelectMenu)
            {
                if (_portrait != null)
                {
                    _portrait.Animator.CurrentAnimationTextureID = CurrentPalette;
                }

                if (_palette != null)
                {
                    _palette.Animator.CurrentAnimationTextureID = CurrentPalette;
                }
            }
            else
            {
                if (_characterPanel != null)
                {
                    _characterPanel.Animator.CurrentAnimationTextureID = CurrentPalette;
                }

                if (_panelPaletteSquare != null)
                {
                    _panelPaletteSquare.Animator.CurrentAnimationTextureID = _characterPanel.Animator.CurrentAnimationTextureID;
                }
            }

            // Every palette change, including Reset and network updates, marks the selection
            // dirty.
            CharacterSelectDirty = true;
        }
        #endregion

        private void SetReadyGraphicsVisibility(bool visible)
        {
            if (_ok != null)
            {
                _ok.Visible = visible;

                // The OK bubble plays "Okbubble" plus the character's lowercase name and restarts
                // from its first frame each time it is shown.
                if (visible)
                {
                    CharacterInfo character = CharacterManager.Singleton.Characters[CurrentSelection];
                    _ok.PlayAnimation("Okbubble" + character.InternalName.ToLowerInvariant());
                    _ok.Animator.Reset();
                }
            }

            if (_readyCheckmark != null)
            {
                _readyCheckmark.Visible = visible;
            }

            if (_readyBorder != null)
            {
                _readyBorder.Visible = visible;
            }
        }

        /// <summary>
        /// Offline, panels follow player IDs. Online, the local host takes panel 0, lower IDs shift
        /// up by one and higher IDs keep theirs. With the host at ID 2, player 2 goes to 0, 0 to 1,
        /// 1 to 2 and 3 stays 3.
        /// </summary>
        private static int MapPlayerToPanel(int index, CharacterSelectMode mode)
        {
            if (!NetworkManagerBase.Singleton.IsConnected)
            {
                return index;
            }

            int localhostPlayerID = PlayerManager.Singleton.LocalHostPlayer.PlayerID;
            if (index == localhostPlayerID)
            {
                return 0;
            }

            if (index < localhostPlayerID)
            {
                return index + 1;
            }

            return index;
        }

        #region States
        public void StatePressToJoin(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        if (_panel != null)
                        {
                            _panel.DisableButtonFlashing = true;
                            // The "press to join" prompt exists only on the menu; the world map
                            // and game keep the slot silent.
                            if (_mode == CharacterSelectMode.CharacterSelectMenu)
                            {
                                _pressToJoin.Visible = true;
                            }
                            else
                            {
                                _pressToJoin.Visible = false;
                            }

                            _characterSelectGroup.Visible = false;
                            SetReadyGraphicsVisibility(false);
                            if (_ok != null)
                            {
                                _ok.Visible = false;
                            }
                            if (_portrait != null)
                            {
                                // Palette textures return to 1 so a new player does not inherit
                                // the previous palette.
                                _portrait.Animator.CurrentAnimationTextureID = 1;
                            }
                            if (_palette != null)
                            {
                                _palette.Animator.CurrentAnimationTextureID = 1;
                            }
                            if (_characterPanel != null) _characterPanel.Animator.CurrentAnimationTextureID = 1;
                            if (_panelPaletteSquare != null) _panelPaletteSquare.Animator.CurrentAnimationTextureID = 1;
                        }

                        // The owner may not exist, so it is called through a null test here; other
                        // states call it directly.
                        _owner?.AdjustPanelsEnabled();
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        // Moves on as soon as a player valid for the mode holds this index.
                        if (PlayerInGame())
                        {
                            _fsm.ChangeState((byte)(States.SelectCharacter));
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        if (_pressToJoin != null)
                        {
                            _pressToJoin.Visible = false;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        public void StateSelectCharacter(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        if (_panel != null)
                        {
                            // A player that joined since the last lookup is bound here.
                            if (_playerInfo == null)
                            {
                                _playerInfo = (GamePlayerInfo)PlayerManager.Singleton.GetPlayerByID(_index);
                            }

                            // New unlocks are checked against the player's save before choosing.
                            CharacterManager.Singleton.CheckNewUnlocks(Save);

                            _owner.AdjustPanelsEnabled();

                            _pressToJoin.Visible = false;
                            _characterSelectGroup.Visible = true;
                            if (_mode == CharacterSelectMode.CharacterSelectMenu)
                            {
                                CharacterInfo character = CharacterManager.Singleton.Characters[CurrentSelection];
                                if (_portrait != null)
                                {
                                    _portrait.PlayAnimation(character.InternalName);
                                }

                                SetReadyGraphicsVisibility(false);

                                _ok.Visible = false;
                                if (!_isReducedPane)
                                {
                                    _arrow.Visible = true;
                                    _paletteArrows.Visible = false;
                                }
                                _palette.Visible = false;
                            }
                            else
                            {
                                _arrowLeft.Visible = true;
                                // With the classic palette forced, the palette arrows and square
                                // stay hidden.
                                _panelPaletteArrows.Visible = !SettingsSaveGame.StaticForceClassicPalette;
                                _panelPaletteSquare.Visible = !SettingsSaveGame.StaticForceClassicPalette;
                            }

                            // In game every stat element hides while the character is chosen
                            // again.
                            if (_mode == CharacterSelectMode.Game)
                            {
                                _lifeBar.Visible = false;
                                _lifeBarMutation.Visible = false;
                                _scoreValue.Visible = false;

                                _livesValue.Visible = false;
                                _livesLost.Visible = false;
                                _livesLostActive = false;
                                _livesIcon.Visible = false;

                                _ninjaPowerInfinite.Visible = false;
                                _ninjaPowerBar1.Visible = false;
                                _ninjaPowerBar2.Visible = false;
                                _ninjaPowerBar3.Visible = false;
                                _ninjaPowerCount.Visible = false;
                            }
                        }
                    }

                    // Coming back from Ready, SelectPalette, Continue or WaitForContinueApproval
                    // keeps the current character; any other entry moves to the next available
                    // character, starting from _index - 1.
                    if (_fsm.PreviousState != (byte)(States.Ready)
                        && _fsm.PreviousState != (byte)(States.SelectPalette)
                        && _fsm.PreviousState != (byte)States.Continue
                        && _fsm.PreviousState != (byte)States.WaitForContinueApproval)
                    {
                        CurrentSelection = CharacterManager.Singleton.GetNextAvailableCharacterIndex(_index - 1, Save, true);
                    }

                    break;
                case FSM.StateStep.Tick:
                    {
                        // While the lock shows, the unlock state is rechecked; see _dlcCheckTimer
                        // for how often.
                        if ((_mode == CharacterSelectMode.CharacterSelectMenu) && (_lock != null) && _lock.Visible)
                        {
                            if (!DLCManager.Singleton.HasFocus
                            && _dlcCheckTimer >= 0.0f)
                            {
                                _dlcCheckTimer -= deltaTime;
                            }

                            if (_dlcCheckTimer < 0.0f)
                            {
                                UpdateLock();

                                if (DLCManager.Singleton.HasFocus)
                                {
                                    _dlcCheckTimer -= deltaTime;
                                }
                            }
                        }

                        if (IsTouchController && _mode != CharacterSelectMode.CharacterSelectMenu)
                        {
                            // Online, only the local host's panel shows touch arrows; the left
                            // arrow and the palette arrows swap with the touch palette step.
                            bool showArrows = (_playerInfo != null) && (!NetworkManagerBase.Singleton.IsConnected || _index == PlayerManager.Singleton.LocalHostPlayer.PlayerID);
                            _arrowLeft.Visible = showArrows && !_touchSelectingPalette;
                            _panelPaletteArrows.Visible = showArrows && _touchSelectingPalette;
                        }


                        // The player left: its controller goes back to the menu set, its choices
                        // are cleared, and the panel returns to PressToJoin.
                        if (PlayerManager.Singleton.GetPlayerByID(_index) == null)
                        {
                            if (_playerInfo != null)
                            {
                                _playerInfo.Controller.ActiveSet = "Menu";
                                _playerInfo.SelectedCharacter = GamePlayerInfo.INVALID_CHARACTER;
                                _playerInfo.SelectedPalette = 1;
                            }
                            CharacterSelectDirty = true;
                            _playerInfo = null;
                            _fsm.ChangeState((byte)(States.PressToJoin));
                        }
                        else
                        {
                            if (_playerInfo != null)
                            {
                                // A character already stored on the player, whether set through
                                // ConfirmCharacter or over the network, moves the panel on without
                                // local input.
                                if (_playerInfo.SelectedCharacter != GamePlayerInfo.INVALID_CHARACTER)
                                {
                                    CurrentSelection = _playerInfo.SelectedCharacter;

                                    // In game the panel goes to Ready if the actor is already in
                                    // the scene, otherwise it waits for the spawn; the menu goes
                                    // to SelectPalette and the world map to Ready.
                                    if (_mode == CharacterSelectMode.Game)
                                    {
                                        if ((_playerInfo != null)
                                            && _playerInfo.SelectedCharacter != GamePlayerInfo.INVALID_CHARACTER
                                            && Scene2d.Active?.HasPlayer(_playerInfo) == true)
                                        {
                                            _fsm.ChangeState((byte)(States.Ready));
                                        }
                                        else
                                        {
                                            _fsm.ChangeState((byte)(States.WaitForPlayerSpawn));
                                        }
                                    }
                                    else if (_mode == CharacterSelectMode.CharacterSelectMenu)
                                    {
                                        _fsm.ChangeState((byte)(States.SelectPalette));
                                    }
                                    else
                                    {
                                        _fsm.ChangeState((byte)(States.Ready));
                                    }
                                }
                                else
                                {
                                    // In a locked Survival run a player without a character is
                                    // removed rather than allowed to choose.
                                    if ((_mode == CharacterSelectMode.Game)
                                        && (GameInfo.Singleton.GameMode == GameMode.Survival)
                                        && GameInfo.Singleton.SurvivalInfo.IsLocked)
                                    {
                                        PlayerManager.Singleton.RemovePlayer(_playerInfo.PlayerID);
                                    }
                                    else
                                    {
                                        if (_playerInfo.Controller != null)
                                        {
                                            // Input is ignored while the multi-dash menu or the
                                            // DLC manager has focus, input is disabled, or the
                                            // panel is hidden.
                                            if (!GameContextManager.Singleton.MultiDash.HasFocus
                                            && !DisableInput
                                            && !DLCManager.Singleton.HasFocus
                                            && _panel.Visible)
                                            {
                                                Vector2 moveDirection = _playerInfo.Controller.GetDirection(_playerInfo.Controller.MenuMove, true, false);
                                                // In the menu, touch flags and vertical input step
                                                // the character: up (Y below 0) and NextCharPalette
                                                // go forward, down and PrevCharPalette go back. Each
                                                // branch returns, so one step happens per tick and
                                                // accept is not checked that frame.
                                                if (_mode == CharacterSelectMode.CharacterSelectMenu)
                                                {
                                                    if (PrevCharPalette)
                                                    {
                                                        PrevCharPalette = false;
                                                        CurrentSelection = CharacterManager.Singleton.GetPreviousAvailableCharacterIndex(CurrentSelection, Save, true);

                                                        if (!_howToPlayActive)
                                                        {
                                                            AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                                        }
                                                        return;
                                                    }
                                                    else if (NextCharPalette)
                                                    {
                                                        NextCharPalette = false;

                                                        CurrentSelection = CharacterManager.Singleton.GetNextAvailableCharacterIndex(CurrentSelection, Save, true);

                                                        if (!_howToPlayActive)
                                                        {
                                                            AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                                        }
                                                        return;
                                                    }
                                                    else if (moveDirection.Y > 0)
                                                    {
                                                        CurrentSelection = CharacterManager.Singleton.GetPreviousAvailableCharacterIndex(CurrentSelection, Save, true);

                                                        if (!_howToPlayActive)
                                                        {
                                                            AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                                        }
                                                        return;
                                                    }
                                                    else if (moveDirection.Y < 0)
                                                    {
                                                        CurrentSelection = CharacterManager.Singleton.GetNextAvailableCharacterIndex(CurrentSelection, Save, true);

                                                        if (!_howToPlayActive)
                                                        {
                                                            AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                                        }
                                                        return;
                                                    }
                                                }
                                                else
                                                {
                                                    if ((NextCharPalette))
                                                    {
                                                        NextCharPalette = false;
                                                        // In touch palette mode the cycle request steps the
                                                        // palette on the character panel and copies it to
                                                        // the palette square; otherwise it steps the
                                                        // character.
                                                        if (!_touchSelectingPalette)
                                                        {
                                                            CurrentSelection = CharacterManager.Singleton.GetNextAvailableCharacterIndex(CurrentSelection, Save, true);
                                                            
                                                            if (!_howToPlayActive)
                                                            {
                                                                AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            _selectedCharacter.ApplyNextValidPalette(_characterPanel.Animator, Save.Heroes[CurrentSelection]);
                                                            CurrentPalette = _characterPanel.Animator.CurrentAnimationTextureID;
                                                            _panelPaletteSquare.Animator.CurrentAnimationTextureID = _characterPanel.Animator.CurrentAnimationTextureID;
                                                            if (!_howToPlayActive)
                                                            {
                                                                AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                                            }
                                                        }
                                                        return;
                                                    }
                                                    else if (moveDirection.X < 0)
                                                    {
                                                        PrevCharPalette = false;
                                                        CurrentSelection = CharacterManager.Singleton.GetPreviousAvailableCharacterIndex(CurrentSelection, Save, false);
                                                        CurrentPalette = _characterPanel.Animator.AnimationTextureIDMin;

                                                        if (!_howToPlayActive)
                                                        {
                                                            AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                                        }
                                                        return;
                                                    }
                                                    else if (moveDirection.X > 0)
                                                    {
                                                        NextCharPalette = false;
                                                        CurrentSelection = CharacterManager.Singleton.GetNextAvailableCharacterIndex(CurrentSelection, Save, false);
                                                        CurrentPalette = _characterPanel.Animator.AnimationTextureIDMin;
                                                        if (!_howToPlayActive)
                                                        {
                                                            AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                                        }
                                                        return;
                                                    }
                                                    else if (!SettingsSaveGame.StaticForceClassicPalette)
                                                    {
                                                        if (moveDirection.Y < 0)
                                                        {
                                                            _selectedCharacter.ApplyNextValidPalette(_characterPanel.Animator, Save.Heroes[CurrentSelection]);
                                                            CurrentPalette = _characterPanel.Animator.CurrentAnimationTextureID;
                                                            _panelPaletteSquare.Animator.CurrentAnimationTextureID = _characterPanel.Animator.CurrentAnimationTextureID;
                                                            if (!_howToPlayActive)
                                                            {
                                                                AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                                            }
                                                            return;
                                                        } 
                                                        else if (moveDirection.Y > 0)
                                                        {
                                                            _selectedCharacter.ApplyPrevValidPalette(_characterPanel.Animator, Save.Heroes[CurrentSelection]);
                                                            CurrentPalette = _characterPanel.Animator.CurrentAnimationTextureID;
                                                            _panelPaletteSquare.Animator.CurrentAnimationTextureID = _characterPanel.Animator.CurrentAnimationTextureID;
                                                            if (!_howToPlayActive)
                                                            {
                                                                AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                                            }
                                                            return;
                                                        }
                                                    }
                                                }

                                                // Accept comes from MenuAccept, the
                                                // ValidateCharacter flag, or any Debug controller,
                                                // which confirms at once.
                                                if (_playerInfo.Controller.IsJustTriggered(_playerInfo.Controller.MenuAccept)
                                                    || ValidateCharacter
                                                    || _playerInfo.Controller.GetControllerType() == ParisInputType.Debug)
                                                {
                                                    ValidateCharacter = false;
                                                    if ((_playerInfo != null) && _playerInfo.IsLocalPlayer && (ConfirmCharacter != null))
                                                    {
                                                        // Menu confirmation first checks the purchase
                                                        // (opening the buy menu if needed), then the DLC
                                                        // requirement. It passes 1 as the value, since the
                                                        // palette is chosen next in SelectPalette.
                                                        if (_mode == CharacterSelectMode.CharacterSelectMenu)
                                                        {

                                                            bool iapUnlocked = _selectedCharacter.DLCRequirement.IsEmpty || BuyIAP.HasUnlockedIAP();
                                                            if (!iapUnlocked)
                                                            {
                                                                GameContextManager.Singleton.BuyIAPMenu.Show(false);
                                                            }
                                                            else
                                                            {
                                                                CharacterInfo character = CharacterManager.Singleton.Characters[CurrentSelection];
                                                                if (character.DLCRequirement.IsUnlocked())
                                                                {
                                                                    _fsm.ChangeState((byte)(States.SelectPalette));
                                                                    ConfirmCharacter(_index, 1);
                                                                }
                                                                else
                                                                {
                                                                    DLCManager.Singleton.ShowMissingRequirement((int)character.DLCRequirement.GetDLC());
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if ((_playerInfo != null) && (_playerInfo.Controller.GetControllerType() == ParisInputType.Touch))
                                                            {
                                                                // The first touch accept only switches to palette
                                                                // mode; the second confirms, and only if the
                                                                // character's DLC requirement is met.
                                                                if (!_touchSelectingPalette)
                                                                {
                                                                    _touchSelectingPalette = true;
                                                                }
                                                                else
                                                                {
                                                                    CharacterInfo character = CharacterManager.Singleton.Characters[CurrentSelection];
                                                                    if (character.DLCRequirement.IsUnlocked())
                                                                    {
                                                                        int paletteIndex = _characterPanel == null ? 1 : _characterPanel.Animator.CurrentAnimationTextureID;
                                                                        ConfirmCharacter(_index, paletteIndex);
                                                                        // After confirming, a player that has not started
                                                                        // the game starts it; otherwise only the level
                                                                        // starts.
                                                                        if (!_playerInfo.StartedGame)
                                                                        {
                                                                            _playerInfo.StartGame();
                                                                        }
                                                                        else
                                                                        {
                                                                            _playerInfo.StartLevel();
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Gamepad confirmation rumbles and confirms with the
                                                                // character panel's current texture, or 1 when there
                                                                // is no panel.
                                                                _playerInfo.Controller.SetRumble(RumbleLevel.Mid, 0.15f);
                                                                int paletteIndex = _characterPanel == null ? 1 : _characterPanel.Animator.CurrentAnimationTextureID;
                                                                ConfirmCharacter(_index, paletteIndex);
                                                                if (!_playerInfo.StartedGame)
                                                                {
                                                                    _playerInfo.StartGame();
                                                                }
                                                                else
                                                                {
                                                                    _playerInfo.StartLevel();
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    break;
                default:
                    break;
            }
        }

        public void StateSelectPalette(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Only the character-select menu uses this state.
                        Assert.Throw(_mode == CharacterSelectMode.CharacterSelectMenu, "State exlusive to CharacterSelectMenu");

                        _ok.Visible = false;

                        if (!_isReducedPane)
                        {
                            _arrow.Visible = false;
                        }
                        
                        if (!SettingsSaveGame.StaticForceClassicPalette)
                        {
                            _palette.Visible = true;

                            if (!_isReducedPane)
                            {
                                _paletteArrows.Visible = true;
                            }
                        }

                        // With SameCharacterPicks or Survival kids mode, palettes held by other
                        // players on the same character are collected so the local player starts
                        // on a free one.
                        if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.SameCharacterPicks)
                            || (GameInfo.Singleton.GameMode == GameMode.Survival && GameInfo.Singleton.SurvivalInfo.KidsMode))
                        {
                            if (_playerInfo != null && _playerInfo.IsLocalPlayer)
                            {
                                _tempUsedPalettes.Clear();
                                foreach (PlayerInfo pi in PlayerManager.Singleton.Players)
                                {
                                    if (pi.PlayerID != _playerInfo.PlayerID)
                                    {
                                        GamePlayerInfo gpi = (GamePlayerInfo)pi;
                                        if (gpi.SelectedCharacter == CurrentSelection)
                                        {
                                            _tempUsedPalettes.Add(gpi.SelectedPalette);
                                        }
                                    }
                                }
                                if (_isReducedPane)
                                {
                                    // Reduced panes step the portrait texture ID until it is free,
                                    // at most 30 times, jumping from 0 to 1. For example, with
                                    // palettes 1 and 2 taken, texture 1 becomes 3.
                                    for (int i = 30; i > 0 && _tempUsedPalettes.Contains(_portrait.Animator.CurrentAnimationTextureID); --i)
                                    {
                                        ++_portrait.Animator.CurrentAnimationTextureID;

                                        if (_portrait.Animator.CurrentAnimationTextureID == 0)
                                        {
                                            _portrait.Animator.CurrentAnimationTextureID = 1;
                                        }
                                    }
                                }
                                CurrentPalette = _portrait.Animator.CurrentAnimationTextureID;
                            }
                        }

                        // The remote palette flag is cleared on entry unless the remote player
                        // skipped the palette step.
                        IsRemotePaletteSelected = IsRemotePaletteSkipped;

                        // Coming from SelectCharacter plays the character's select sound and the
                        // portrait flash.
                        if (_fsm.PreviousState == (byte)(States.SelectCharacter))
                        {
                            CharacterInfo character = CharacterManager.Singleton.Characters[CurrentSelection];

                            if (!_howToPlayActive && (_mode == CharacterSelectMode.CharacterSelectMenu))
                            {
                                AudioManager.Singleton.PlaySound(character.SelectCharacterSound);
                            }

                            if ((_mode == CharacterSelectMode.CharacterSelectMenu) && _portrait != null)
                            {
                                _portrait.PlayAnimation(character.InternalName + "flash");
                                _portrait.Animator.Reset();
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        if (_mode == CharacterSelectMode.CharacterSelectMenu)
                        {
                            // Ready graphics are forced off every tick while choosing.
                            SetReadyGraphicsVisibility(false);
                        }

                        if (PlayerManager.Singleton.GetPlayerByID(_index) == null)
                        {
                            if (_playerInfo != null)
                            {
                                _playerInfo.Controller.ActiveSet = "Menu";
                                _playerInfo.SelectedCharacter = GamePlayerInfo.INVALID_CHARACTER;
                                _playerInfo.SelectedPalette = 1;
                            }
                            _playerInfo = null;
                            CharacterSelectDirty = true;
                            _fsm.ChangeState((byte)(States.PressToJoin));
                        }
                        else
                        {
                            if (_playerInfo != null)
                            {
                                // For a remote player the palette mirrors their saved choice, and
                                // the panel moves to Ready once their palette is flagged as
                                // selected.
                                if (!_playerInfo.IsLocalPlayer && _playerInfo.SelectedCharacter != GamePlayerInfo.INVALID_CHARACTER)
                                {
                                    CurrentPalette = _playerInfo.SelectedPalette;
                                    if (IsRemotePaletteSelected)
                                    {
                                        _fsm.ChangeState((byte)(States.Ready));
                                        break;
                                    }
                                }

                                if ((_mode == CharacterSelectMode.Game)
                                    && (GameInfo.Singleton.GameMode == GameMode.Survival)
                                    && GameInfo.Singleton.SurvivalInfo.IsLocked)
                                {
                                    PlayerManager.Singleton.RemovePlayer(_playerInfo.PlayerID);
                                }
                                else if (_playerInfo.SelectedCharacter == GamePlayerInfo.INVALID_CHARACTER)
                                {
                                    _fsm.ChangeState((byte)(States.SelectCharacter));
                                }
                                else
                                {
                                    if (_playerInfo.Controller != null && !GameContextManager.Singleton.MultiDash.HasFocus && !DisableInput)
                                    {
                                        Vector2 moveDirection = _playerInfo.Controller.GetDirection(_playerInfo.Controller.MenuMove, true, false);

                                        // Horizontal input steps the palette on the control that
                                        // shows the character: the power level control on reduced
                                        // panes, the portrait on the full pane. The touch flags
                                        // always step the portrait.
                                        if (moveDirection.X > 0)
                                        {
                                            if (_isReducedPane)
                                            {
                                                _selectedCharacter.ApplyNextValidPalette(_powerLevel.Animator, Save.Heroes[CurrentSelection]);
                                                CurrentPalette = _powerLevel.Animator.CurrentAnimationTextureID;
                                            }
                                            else
                                            {
                                                _selectedCharacter.ApplyNextValidPalette(_portrait.Animator, Save.Heroes[CurrentSelection]);
                                                CurrentPalette = _portrait.Animator.CurrentAnimationTextureID;
                                            }

                                            if (!_howToPlayActive)
                                            {
                                                AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                            }
                                        }
                                        else if (moveDirection.X < 0)
                                        {
                                            if (_isReducedPane)
                                            {
                                                _selectedCharacter.ApplyPrevValidPalette(_powerLevel.Animator, Save.Heroes[CurrentSelection]);
                                                CurrentPalette = _powerLevel.Animator.CurrentAnimationTextureID;
                                            }
                                            else
                                            {
                                                _selectedCharacter.ApplyPrevValidPalette(_portrait.Animator, Save.Heroes[CurrentSelection]);
                                                CurrentPalette = _portrait.Animator.CurrentAnimationTextureID;
                                            }

                                            if (!_howToPlayActive)
                                            {
                                                AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                            }
                                        }
                                        else if (NextCharPalette)
                                        {
                                            NextCharPalette = false;

                                            _selectedCharacter.ApplyNextValidPalette(_portrait.Animator, Save.Heroes[CurrentSelection]);

                                            CurrentPalette = _portrait.Animator.CurrentAnimationTextureID;

                                            if (!_howToPlayActive)
                                            {
                                                AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                            }
                                        }
                                        else if (PrevCharPalette)
                                        {
                                            PrevCharPalette = false;

                                            _selectedCharacter.ApplyPrevValidPalette(_portrait.Animator, Save.Heroes[CurrentSelection]);

                                            CurrentPalette = _portrait.Animator.CurrentAnimationTextureID;

                                            if (!_howToPlayActive)
                                            {
                                                AudioManager.Singleton.PlaySound(CHARACTERSELECT_MOVE);
                                            }
                                        }

                                        // Accept, a Debug controller, or a forced classic palette
                                        // confirms; with the classic palette this happens on the
                                        // first tick, so no choice is shown.
                                        if (_playerInfo.Controller.IsJustTriggered(_playerInfo.Controller.MenuAccept)
                                            || _playerInfo.Controller.GetControllerType() == ParisInputType.Debug
                                            || SettingsSaveGame.StaticForceClassicPalette)
                                        {
                                            if ((_playerInfo != null) && _playerInfo.IsLocalPlayer && (ConfirmPalette != null))
                                            {
                                                _playerInfo.Controller.SetRumble(RumbleLevel.Mid, 0.15f);
                                                // The confirmed palette is read from the portrait,
                                                // or 1 when there is no portrait.
                                                int paletteIndex = _portrait == null ? 1 : _portrait.Animator.CurrentAnimationTextureID;
                                                ConfirmPalette(_index, paletteIndex);
                                                _playerInfo.StartGame();
                                                _fsm.ChangeState((byte)(States.Ready));
                                            }
                                        }

                                        // Cancel only raises CancelCharacter; the panel goes back
                                        // once the player's character becomes INVALID_CHARACTER.
                                        if (_playerInfo.Controller.IsJustTriggered(_playerInfo.Controller.MenuCancel))
                                        {
                                            if ((_playerInfo != null) && _playerInfo.IsLocalPlayer && (CancelCharacter != null))
                                            {
                                                CancelCharacter(_index);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    break;
                default:
                    break;
            }
        }

        public void StateWaitForPlayerSpawn(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        _pressToJoin.Visible = false;
                        _characterSelectGroup.Visible = true;

                        if ((_mode == CharacterSelectMode.Game))
                        {
                            _lifeBar.Visible = false;
                            _lifeBarMutation.Visible = false;
                            _scoreValue.Visible = false;

                            _livesValue.Visible = false;
                            _livesLost.Visible = false;
                            _livesLostActive = false;
                            _livesIcon.Visible = false;
                        }
                        _arrowLeft.Visible = false;
                        if (!_isReducedPane)
                        {
                            _panelPaletteArrows.Visible = false;
                        }
                        _panelPaletteSquare.Visible = false;

                        // In game the panel's visibility is left as it was; other modes make the
                        // panel visible.
                        if (_mode == CharacterSelectMode.Game)
                        {
                            break;
                        }

                        _panel.Visible = true;
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        if ((_playerInfo != null)
                            && (_playerInfo.Controller != null)
                            && (Scene2d.Active != null))
                        {
                            // Parsed as (scene paused || (HUD exists && HUD paused)) ? "Menu" :
                            // "Player", so a paused HUD routes the controller to menu input.
                            _playerInfo.Controller.ActiveSet = Scene2d.Active.Paused
                                || (Scene2d.Active.HUD != null)
                                && Scene2d.Active.HUD.Paused
                                    ? "Menu"
                                    : "Player";
                        }

                        // The player is looked up fresh each tick, so one that left is seen at
                        // once.
                        _playerInfo = (GamePlayerInfo)PlayerManager.Singleton.GetPlayerByID(_index);

                        // Once the actor exists in the scene, the panel binds it, refreshes the
                        // art and moves to Ready.
                        if ((_playerInfo != null) && (_playerInfo.SelectedCharacter != GamePlayerInfo.INVALID_CHARACTER) && Scene2d.Active.HasPlayer(_playerInfo))
                        {
                            _player = (Actor.Player)Scene2d.Active.GetPlayer(PlayerInfo);

                            int selected = _playerInfo.SelectedCharacter;

                            CurrentSelection = selected;

                            UpdateCharacterSelection();

                            _fsm.ChangeState((byte)(States.Ready));
                        }

                        if (PlayerManager.Singleton.GetPlayerByID(_index) == null)
                        {
                            _playerInfo = null;
                            CharacterSelectDirty = true;
                            _fsm.ChangeState((byte)(States.PressToJoin));
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    break;
                default:
                    break;
            }
        }

        public void StateReady(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        _pressToJoin.Visible = false;
                        _characterSelectGroup.Visible = true;

                        // Arriving from SelectPalette plays the confirm sound and, on the full
                        // menu pane, the portrait flash.
                        if (_fsm.PreviousState == (byte)(States.SelectPalette))
                        {
                            CharacterInfo character = CharacterManager.Singleton.Characters[CurrentSelection];

                            if (!_howToPlayActive)
                            {
                                    AudioManager.Singleton.PlaySound(CHARACTERSELECT_SELECT);
                            }

                            if ((_mode == CharacterSelectMode.CharacterSelectMenu) && !_isReducedPane)
                            {
                                _portrait.PlayAnimation(character.InternalName + "flash");
                                _portrait.Animator.Reset();
                            }
                        }

                        if (PlayerManager.Singleton.GetPlayerByID(_index) == null)
                        {
                            _playerInfo = null;
                            CharacterSelectDirty = true;
                            _fsm.ChangeState((byte)(States.PressToJoin));
                        }
                        else
                        {
                            // The menu shows the ready bubble and border; other modes hide the
                            // selection arrows and palette square.
                            if (_mode == CharacterSelectMode.CharacterSelectMenu)
                            {
                                SetReadyGraphicsVisibility(true);
                                if (!_isReducedPane)
                                {
                                    _arrow.Visible = false;
                                    _paletteArrows.Visible = false;
                                }
                            }
                            else
                            {
                                _arrowLeft.Visible = false;
                                if (!_isReducedPane)
                                {
                                    _panelPaletteArrows.Visible = false;
                                }
                                _panelPaletteSquare.Visible = false;
                            }

                            if (_mode == CharacterSelectMode.Game)
                            {
                                if (Scene2d.Active.HasPlayer(_playerInfo))
                                {
                                    _player = (Actor.Player)Scene2d.Active.GetPlayer(PlayerInfo);
                                }

                                // A debug controller is started and given the actor to drive.
                                if ((_player != null) && (_playerInfo.Controller is DebugPlayerController))
                                {
                                    DebugPlayerController controller = _playerInfo.Controller as DebugPlayerController;
                                    controller.Start();
                                    controller.Owner = _player;
                                }

                                // Bars are sized and ninja power visibility set before the HUD
                                // shows, and the health bars refresh once an actor exists.
                                SetupLifeBarSize();
                                ApplyNinjaPowerHUDVisibility();

                                _scoreValue.Visible = true;

                                _livesValue.Visible = true;
                                _livesLost.Visible = false;
                                _livesLostActive = false;
                                _livesIcon.Visible = true;

                                if (_player != null)
                                {
                                    UpdateLifeBar(true, true);
                                }

                                // Keeps the combo counter at its layout offset from the panel,
                                // whose position may have moved since load. For example, panel
                                // initial (100,0), combo initial (140,20) and panel now (300,0)
                                // give (340,20).
                                _comboPoints.Position2D = _panel.Position.ToVector2() + (_comboPoints.InitialPosition.ToVector2() - _panel.InitialPosition.ToVector2());
                                _comboLossShake.Setup(_comboPoints);
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        // Checks in priority order: player gone, character cleared, remote palette
                        // pending, then cancel input.
                        if (PlayerManager.Singleton.GetPlayerByID(_index) == null)
                        {
                            _playerInfo = null;
                            CharacterSelectDirty = true;
                            _fsm.ChangeState((byte)(States.PressToJoin));
                        }
                        else if ((_playerInfo != null) && _playerInfo.SelectedCharacter == GamePlayerInfo.INVALID_CHARACTER)
                        {
                            _fsm.ChangeState((byte)(States.SelectCharacter));
                        }
                        else if ((_playerInfo != null) && !_playerInfo.IsLocalPlayer && (_mode == CharacterSelectMode.CharacterSelectMenu)
                            && (!IsRemotePaletteSelected))
                        {
                            _fsm.ChangeState((byte)(States.SelectPalette));
                        }
                        else if (!GameContextManager.Singleton.MultiDash.HasFocus && (_mode != CharacterSelectMode.Game) && !DisableInput && (_playerInfo != null) && _playerInfo.Controller.IsJustTriggered(_playerInfo.Controller.MenuCancel))
                        {
                            if (_mode == CharacterSelectMode.CharacterSelectMenu)
                            {
                                if (SettingsSaveGame.StaticForceClassicPalette)
                                {
                                    _fsm.ChangeState((byte)(States.SelectCharacter));
                                    if ((_playerInfo != null) && _playerInfo.IsLocalPlayer && (CancelCharacter != null))
                                        CancelCharacter(_index);
                                }
                                else
                                {
                                    _fsm.ChangeState((byte)(States.SelectPalette));
                                    if ((_playerInfo != null) && _playerInfo.IsLocalPlayer && (CancelPalette != null))
                                        CancelPalette(_index);

                                }
                            }
                            else if (_fsm.CurrentState == (byte)(States.SelectCharacter))
                            {
                                if ((_playerInfo != null) && _playerInfo.IsLocalPlayer && (CancelCharacter != null))
                                    CancelCharacter(_index);
                            }
                        }

                        if (_mode == CharacterSelectMode.Game)
                        {
                            if (_playerInfo != null)
                            {
                                // Unlike WaitForPlayerSpawn, which tests HUD.Paused, this routes
                                // input to "Menu" while the HUD is in a menu.
                                _playerInfo.Controller.ActiveSet = Scene2d.Active.Paused
                                    || (Scene2d.Active.HUD != null)
                                    && Scene2d.Active.HUD.InMenu
                                        ? "Menu"
                                        : "Player";
                            }

                            _comboGainAnim.Tick(deltaTime);
                            _comboLossAnim.Tick(deltaTime);
                            // The shake's rest position follows the panel, so the shake stays
                            // attached when the panel moves.
                            _comboLossShake.OwnerInitialPosition2D = _panel.Position.ToVector2() + (_comboPoints.InitialPosition.ToVector2() - _panel.InitialPosition.ToVector2());
                            _comboLossShake.Tick(deltaTime);

                            _ninjaPowerGainAnim.Tick(deltaTime);

                            ApplyNinjaPowerHUDVisibility();

                            if (_player != null)
                            {

                                // In radical mode the three gauges are emptied and the remaining
                                // radical time flickers between gauges 2 and 3. Every 0.15 seconds
                                // gauge 2 shows for the first half: a timer of 0.2 gives 0.2 %
                                // 0.15 = 0.05, below 0.075, so gauge 2 shows 0.2 divided by
                                // RadicalModeTime.
                                if ((_player.RadicalModeTimer > 0.0f)
                                     || ((Scene2d.Active.HUD is MainHUD mainHUD) && (mainHUD.RadicalModeHUD.Instigator == _player)))
                                {
                                    _ninjaPowerBar1.SetRatio(0.0f,
                                        0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
                                    _ninjaPowerBar2.SetRatio(0.0f,
                                        0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
                                    _ninjaPowerBar3.SetRatio(0.0f,
                                        0.0f, AnimatedGaugeBar.AnimationMethod.Linear);


                                    const float period = 0.15f;
                                    AnimatedGaugeBar radicalGaugeBar = null;

                                    if (_player.RadicalModeTimer % period < period / 2.0f)
                                    {
                                        radicalGaugeBar = _ninjaPowerBar2;
                                    }
                                    else
                                    {
                                        radicalGaugeBar = _ninjaPowerBar3;
                                    }

                                    if (radicalGaugeBar != null)
                                    {
                                        radicalGaugeBar.SetRatio(ParisMath.Clamp(_player.RadicalModeTimer / GameSettings.Singleton.RadicalModeTime, 0.0f, 1.0f), 0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
                                    }

                                    _ninjaPowerCount.Visible = false;
                                }
                                else
                                {
                                    // Gauges fill by stack: a gauge below the stack count is full,
                                    // the one at it shows NP over MaxNP, and those above are
                                    // empty. With 1 stack and NP 30 of 100, gauge 1 is full, gauge
                                    // 2 shows 0.3 and gauge 3 is empty.
                                    _ninjaPowerBar1.SetRatio(((_player.NinjaPowerStackCount == 0)
                                        ? ((float)_player.NP) / ((float)_player.MaxNP) : 1.0f),
                                        0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
                                    _ninjaPowerBar2.SetRatio(((_player.NinjaPowerStackCount < 1)
                                        ? 0.0f : ((_player.NinjaPowerStackCount > 1) ? 1.0f : ((float)_player.NP) / ((float)_player.MaxNP))),
                                        0.0f, AnimatedGaugeBar.AnimationMethod.Linear);
                                    _ninjaPowerBar3.SetRatio(((_player.NinjaPowerStackCount < 2)
                                        ? 0.0f : ((_player.NinjaPowerStackCount > 2) ? 1.0f : ((float)_player.NP) / ((float)_player.MaxNP))),
                                        0.0f, AnimatedGaugeBar.AnimationMethod.Linear);

                                    _ninjaPowerCount.Visible = true;
                                }

                                _ninjaPowerCount.Value = _player.NinjaPowerStackCount;
                                // A stack change flashes the count, starting 32 brighter per
                                // channel than the new stack colour and settling on it.
                                if (_player.NinjaPowerStackCount != _ninjaPowerLastCount)
                                {
                                    _ninjaPowerGainAnim.Start(TEXT_ANIM_EFFECT_DURATION, Color.White, Color.Black, TEXT_ANIM_FLASH_DURATION,
                                        (GetNinjaPowerCountColor(_player.NinjaPowerStackCount).AddRGB(new Color(32, 32, 32))),
                                        Color.Black, 2.0f, GetNinjaPowerCountColor(_player.NinjaPowerStackCount), Color.Black, 1.0f);
                                }
                                _ninjaPowerLastCount = _player.NinjaPowerStackCount;
                                UpdateLifeBar(false, false);
                                // If the cached actor went inactive it is fetched again; if none
                                // is active the panel returns to PressToJoin.
                                if (!_player.Active)
                                {
                                    if ((Scene2d.Active != null) && (_playerInfo != null))
                                    {
                                        _player = (Actor.Player)Scene2d.Active.GetPlayer(_playerInfo);
                                    }

                                    if ((_player == null) || !_player.Active)
                                    {
                                        _player = null;
                                        CharacterSelectDirty = true;
                                        _fsm.ChangeState((byte)(States.PressToJoin));
                                        break;
                                    }
                                }
                            }

                            if (_playerInfo == null)
                            {
                                break;
                            }

                            _livesValue.Value = PlayerInfo.Lives;

                            // An out-of-lives, zero-HP player in Story, Survival, single-player
                            // Arcade, or multiplayer Arcade with no continues left gets GameOver.
                            // Multiplayer Arcade with continues gets the prompt; for example, 2
                            // players and 1 continue left go to Continue.
                            if (PlayerInfo.Lives <= 0 && PlayerInfo.HP == 0)
                            {
                                if ((GameInfo.Singleton.GameMode == GameMode.Story)
                                     || GameInfo.Singleton.GameMode == GameMode.Survival
                                    || (GameInfo.Singleton.GameMode == GameMode.Arcade
                                        && (PlayerManager.Singleton.Players.Count == 1))
                                    || (GameInfo.Singleton.GameMode == GameMode.Arcade
                                        && (PlayerManager.Singleton.Players.Count > 1)
                                        && (GameInfo.Singleton.ArcadeContinuesLeft <= 0)))
                                {
                                    _fsm.ChangeState((byte)(States.GameOver));
                                }
                                else if (GameInfo.Singleton.GameMode == GameMode.Arcade
                                    && (PlayerManager.Singleton.Players.Count > 1)
                                    && GameInfo.Singleton.ArcadeContinuesLeft > 0)
                                {
                                    _fsm.ChangeState((byte)(States.Continue));
                                }
                            }

                            _scoreValue.Value = _player.Score;

                            if (_howToPlayActive)
                            {
                                _comboPoints.Visible = false;
                            }
                            else if (_player.ComboPoints > 0)
                            {
                                _comboPointsText.TextColor = GetComboColor(_player.ComboPoints);
                                _comboPointsText.OutlineColor = Color.Black;
                                if (_player.ComboPoints != _comboLastCount)
                                {
                                    _comboLossAnim.Stop();
                                    _comboGainAnim.Start(TEXT_ANIM_EFFECT_DURATION, Color.White, Color.Black, TEXT_ANIM_FLASH_DURATION,
                                        (GetComboColor(_player.ComboPoints - 1).AddRGB(new Color(32, 32, 32))), Color.Black, 2.0f, GetComboColor(_player.ComboPoints), Color.Black, 1.0f);

                                    _comboLossShake.OwnerInitialPosition2D = _panel.Position.ToVector2() + (_comboPoints.InitialPosition.ToVector2() - _panel.InitialPosition.ToVector2());
                                    _comboLossShake.StopShake();
                                    _comboLastCount = _player.ComboPoints;
                                }

                                // Once ComboExpirationTime minus the player's expiration timer
                                // exceeds the warning time, the counter blinks. The remainder is
                                // kept, so with a period of 0.1 an accumulated 0.13 toggles and
                                // leaves 0.03.
                                if (((GameSettings.Singleton.ComboExpirationTime - _player.ComboPointsExpirationTimer) > GameSettings.Singleton.ComboExpirationWarningTime))
                                {
                                    _blinkAccumulatedTime += deltaTime;
                                    if (_blinkAccumulatedTime > GameSettings.Singleton.ComboExpirationWarningBlinkFrequency)
                                    {
                                        _blinkAccumulatedTime -= GameSettings.Singleton.ComboExpirationWarningBlinkFrequency;
                                        _comboPoints.Visible = !_comboPoints.Visible;
                                    }
                                }
                                else
                                {
                                    _comboPoints.Visible = true;
                                }

                                _comboPointsValue.OverrideString = _player.ComboPoints.ToString();
                                // The label switches to the plural key above one hit.
                                if (_player.ComboPoints > 1)
                                {
                                    _comboPointsText.Text = new LocID(LOCID_COMBO_PLURAL);
                                }
                                else
                                {
                                    _comboPointsText.Text = new LocID(LOCID_COMBO_SINGULAR);
                                }
                            }
                            else if (_comboLastCount > 0)
                            {
                                _comboPoints.Visible = true;
                                Color c = GetComboColor(_player.ComboPoints);
                                int h, s, v;
                                ColorHelper.ToHSV(c, out h, out s, out v);

                                _comboGainAnim.Stop();
                                _comboLossAnim.Start(1.5f, Color.White, Color.White, 0.0f,
                                    ColorHelper.FromHSV(h, (int)(s * GameSettings.Singleton.ComboLossSaturationScaleStart), (int)(v * GameSettings.Singleton.ComboLossSaturationScaleStart)), Color.Black, 1.2f, ColorHelper.FromHSV(h, (int)(s * GameSettings.Singleton.ComboLossSaturationScaleEnd), (int)(v * GameSettings.Singleton.ComboLossSaturationScaleEnd), 0), Color.Transparent, 1.0f);

                                _comboLossShake.StartShake(GameSettings.Singleton.ComboLossShakeDuration, GameSettings.Singleton.ComboLossShakeFrequency, GameSettings.Singleton.ComboLossShakeAmplitude);

                                _comboLastCount = _player.ComboPoints;
                            }
                            else if (_comboLossAnim.IsFinished)
                            {
                                _comboPoints.Visible = false;
                            }

                            if (!_howToPlayActive && _player.IsInRadicalMode)
                            {
                                // The hue is scaled by 0.7 + 0.3·sin(timer × 10), which runs from
                                // 0.4 to 1.0 of the original hue.
                                _radicalPrompt.TextColor = _radicalTextOriginalColor.WithHue((int)((0.7 + 0.3 * Math.Sin(_player.RadicalModeTimer * 10.0f)) * _radicalTextOriginalColor.GetHue()));
                                // Hidden under UltraRad. Otherwise it shows steadily from 5
                                // seconds of radical time upward, blinks 0.3 on and 0.3 off from
                                // 0.35 seconds, and flickers every 0.024 seconds below 0.35.
                                _radicalPrompt.Visible = !_player.HasStatusEffect(Actor.Player.StatusEffectTypes.UltraRad)
                                    && ((_player.RadicalModeTimer >= 5.0f)
                                        || ((_player.RadicalModeTimer >= 0.35f) && ((_player.RadicalModeTimer % 0.6f) < 0.3f))
                                        || ((_player.RadicalModeTimer < 0.35f) && ((_player.RadicalModeTimer % 0.048f) < 0.024f)));
                            }
                            else
                            {
                                _radicalPrompt.Visible = false;
                            }

                            // The warning shake advances only in Ready, so a shake started in
                            // another state waits until Ready.
                            _ninjaPowerPointsWarningShake.Tick(deltaTime);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        if (_radicalPrompt != null)
                        {
                            // The prompt is hidden on leaving Ready, since only the Ready tick
                            // controls it.
                            _radicalPrompt.Visible = false;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        public void StateGameOver(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        _pressToJoin.Visible = false;

                        // The game over art replaces the character panel; the destructor swaps
                        // them back.
                        _characterPanel.Visible = false;
                        _gameOverPanel.Visible = true;
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        if (PlayerManager.Singleton.GetPlayerByID(_index) == null)
                        {
                            _playerInfo = null;
                            CharacterSelectDirty = true;
                            _fsm.ChangeState((byte)(States.PressToJoin));
                        }
                        else
                        {
                            // In Survival the panel returns to Ready once the player has lives
                            // again.
                            if ((GameInfo.Singleton.GameMode == GameMode.Survival)
                                && (_playerInfo.Lives > 0))
                            {
                                _fsm.ChangeState((byte)(States.Ready));
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        _characterPanel.Visible = true;
                        _gameOverPanel.Visible = false;
                    }
                    break;
                default:
                    break;
            }
        }

        public void StateContinue(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        _pressToJoin.Visible = false;

                        _characterPanel.Visible = false;
                        // The continue prompt replaces the character panel, defaults to "yes", and
                        // hides the remaining count in Freeplay.
                        _continuePanel.Visible = true;

                        ContinueSelection = true;
                        _continueTouchControls.Visible = false;
                        _continueGamepadControls.Visible = false;
                        if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.Freeplay))
                        {
                            _continueRemainingText.Visible = false;
                            _continueRemainingValue.Visible = false;
                        }
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        // Remote players see the prompt without input controls; locally the touch
                        // or gamepad controls show to match the controller.
                        if (PlayerInfo != null
                            && !PlayerInfo.IsLocalPlayer)
                        {
                            _continueGamepadControls.Visible = false;
                            _continueTouchControls.Visible = false;
                        }
                        else
                        {
                            _continueTouchControls.Visible = IsTouchController;
                            _continueGamepadControls.Visible = !IsTouchController;
                        }
                        if (PlayerManager.Singleton.GetPlayerByID(_index) == null)
                        {
                            _playerInfo = null;
                            CharacterSelectDirty = true;
                            _fsm.ChangeState((byte)(States.PressToJoin));
                        }
                        else
                        {
                            // If no continues remain, for example after another player used the
                            // last one, the prompt gives way to GameOver.
                            if (GameInfo.Singleton.ArcadeContinuesLeft <= 0)
                            {
                                _fsm.ChangeState((byte)(States.GameOver));
                                break;
                            }
                            _continueRemainingValue.OverrideString = GameInfo.Singleton.ArcadeContinuesLeft.ToString();
                            if ((PlayerInfo != null) && PlayerInfo.IsLocalPlayer)
                            {
                                var controller = PlayerInfo.Controller;
                                controller.ActiveSet = "Menu";
                                Vector2 moveDirection = controller.GetDirection(controller.MenuMove, true, false);

                                // Any horizontal input flips between yes and no.
                                if (moveDirection.X != 0)
                                {
                                    ContinueSelection = !ContinueSelection;
                                }

                                bool approved = false;
                                bool denied = false;
                                // Touch players answer with the yes and no buttons; others confirm
                                // the highlighted choice with MenuAccept.
                                if (IsTouchController)
                                {
                                    if (_continueYesTouchButton != null
                                        && _continueYesTouchButton.IsJustTriggered)
                                    {
                                        approved = true;
                                    }
                                    else if (_continueNoTouchButton != null
                                        && _continueNoTouchButton.IsJustTriggered)
                                    {
                                        denied = true;
                                    }
                                }
                                else if (controller.IsJustTriggered(controller.MenuAccept))
                                {
                                    if (ContinueSelection)
                                    {
                                        approved = true;
                                    }
                                    else
                                    {
                                        denied = true;
                                    }
                                }

                                if (approved)
                                {
                                    // The host spends the continue at once; a client waits in
                                    // WaitForContinueApproval. Either way the owner is told
                                    // through ConfirmContinue.
                                    if (NetworkManagerBase.Singleton.IsHost)
                                    {
                                        UseContinue();
                                    }
                                    else
                                    {
                                        _fsm.ChangeState((byte)States.WaitForContinueApproval);
                                    }
                                    ConfirmContinue(_index);
                                }
                                else if (denied)
                                {
                                    // Declining tells the owner and goes to GameOver.
                                    CancelContinue(_index);
                                    _fsm.ChangeState((byte)(States.GameOver));
                                }
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        _characterPanel.Visible = true;
                        _continuePanel.Visible = false;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This handler has no Tick step, so the panel leaves the state only through outside calls
        /// such as UseContinue, ReadNetworkGameSync, GoToGameOver or Reset.
        /// </summary>
        public void StateWaitForContinueApproval(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        _characterPanel.Visible = false;
                        _continuePanel.Visible = true;
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        _characterPanel.Visible = true;
                        _continuePanel.Visible = false;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
