/*
 * Holds per-player state and rules for the player character: HUD popup tuning, timers and flags
 * for movement, grabs, revives, radical mode, mutations and bot control, plus one
 * PlayerAttackStats slot per move. Most counters (ninja power, stacks, lives, score, combo points
 * and the end-of-level statistics) live on the GamePlayerInfo in _pInfo, and their properties fall
 * back to fixed defaults while it is null. When a mutation is applied, height, spawn ID offset,
 * ninja power and character info are read from _mutation instead. Many state queries are answers
 * from the finite state machine _fsm. Score and lives are linked: an Arcade score crossing a
 * milestone calls IncreaseLifeCount, and a local life change is written as a PlayerInfo packet
 * and, on a loss, broadcast as PlayerLoseLife.
 */
using Syriren.Combat;
using System;
using System.ComponentModel;
using Foundation;
using Microsoft.Xna.Framework;
using Paris.Combat;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Controller;
using CalteRia.Cutscenes;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Save;
using CalteRia.System.Achievements;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game.Combat;
using Paris.Game.Controller;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.Game.Triggers;
using Paris.System.Input;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer, IObjectWithBodyComponent, IGameObject, IAnimatedGameObject, ITrigger3DActivator, IHealthBlink
    {
        private const string PLAYER_SPAWN_ID_ANIMATION_SET_PATH = "2d\\Animations\\HUD\\PlayerSpawnID\\PlayerSpawnID";
        /// <summary>
        /// Flash interval and total show time for the spawn ID marker; at these values the marker
        /// can toggle 15 times (3 / 0.2) before it hides.
        /// </summary>
        private const float PLAYER_SPAWN_ID_FLASH_INTERVAL = 0.2f;
        private const float PLAYER_SPAWN_ID_SHOW_DURATION = 3f;
        private bool DEBUG_REMOVEME_sentFreeze;
        private float _attackButtonHeldTimer;
        private const float GRAB_REACTION_FAILSAFE_TIME = 5f;
        protected float _specialAttackButtonHeldTimer;
        protected const RumbleLevel SUPER_RUMBLE_LEVEL = RumbleLevel.Big;
        private float _invulnerabilityTimer;
        private const string ONE_UP_ANIM_SET_PATH = "2d\\Animations\\HUD\\OneUp\\OneUp";
        private const float ONE_UP_SHOW_TIME = 0.8f;
        private const float ONE_UP_BLINK_TIME = 0.3f;
        private const float ONE_UP_BLINK_INTERVAL = 0.05f;
        private const float ONE_UP_SCROLL_MAX_HEIGHT = 16f;
        private const float ONE_UP_SCROLL_TIME = 0.3f;
        private const string BUTTON_MASH_ANIM_SET_PATH = "2d\\Animations\\HUD\\ButtonMash\\ButtonMash";
        private const string REVIVE_ANIM_SET_PATH = "2d\\Animations\\HUD\\Revive\\Revive";
        private const string REVIVE_INSTIGATOR_MENU = "Menu\\Project\\ReviveInstigator";
        private const string GRAB_REACTION_MENU = "Menu\\Project\\GrabReaction";
        private const string SPECIAL_ATTACK_REMINDER_MENU = "Menu\\Project\\SpecialAttackReminder";
        /// <summary>
        /// These static readonly fields get their values in the static constructor below rather
        /// than in initializers, so it runs before any Player member is used.
        /// </summary>
        private static readonly Color[] INFINITE_NINJA_POPUP_COLORS;
        private static readonly LocID INFINITE_NINJA_POPUP_LOC;
        private const float INFINITE_NINJA_POPUP_BLINK_INTERVAL = 0.05f;
        private const float INFINITE_NINJA_COUNTDOWN_BLINK_SLOW_START = 2f;
        private const float INFINITE_NINJA_COUNTDOWN_BLINK_SLOW_INTERVAL = 0.24f;
        private const float INFINITE_NINJA_COUNTDOWN_BLINK_FAST_START = 1f;
        private const float INFINITE_NINJA_COUNTDOWN_BLINK_FAST_INTERVAL = 0.05f;
        private static readonly SoundID RADICAL_MODE_ACTIVATE_SND;
        private static readonly SoundID KNOCKDOWN_STUNNED_SND;
        private static readonly SoundID SURVIVAL_GAME_OVER_LIGHTMOTE_START_SND;
        private static readonly Color[] SCORE_POPUP_COLORS;
        private bool _isSprintJump;
        private bool _isSuperJump;
        private bool _isFullJump;
        private bool _hasDoneAerialRisingKick;
        private bool _isDoubleJump;
        private bool _isWaitingToReleaseInputDir;
        private const float SCORE_POPUP_COLOR_CYCLE_RATE = 0.05f;
        private const float SCORE_POPUP_SCROLL_MAX_HEIGHT = 12f;
        private const float SCORE_POPUP_TEXT_LINE_HEIGHT = 12f;
        private const float SCORE_POPUP_SCROLL_TIME = 0.5f;
        private const float SCORE_POPUP_BLINK_DELAY = 0.1f;
        private const float SCORE_POPUP_SHOW_TIME = 0.8f;
        private const int SCORE_POPUP_WRAP_WIDTH = 65;
        private static readonly FontID SCORE_POPUP_FONT;
        private static readonly LocID SCORE_POPUP_FORMAT;
        /// <summary>
        /// Per-popup-type display settings, indexed by casting a ScorePopupType to int; the static
        /// constructor fills only the Score and InfiniteNinjaPower slots.
        /// </summary>
        private static readonly ScorePopupTypeInfo[] SCORE_POPUP_TYPES;
        private static readonly float SqrtTwoOverTwo;

        /// <summary>
        /// Sets the static readonly popup, sound and diagonal values the player code reads. A
        /// score popup cycles white and yellow; the infinite ninja power popup also blinks.
        /// </summary>
        static Player()
        {
            INFINITE_NINJA_POPUP_COLORS = new Color[] { Color.White, GameColors.Yellow };
            INFINITE_NINJA_POPUP_LOC = new LocID("hudInfiniteNinjaPower");
            RADICAL_MODE_ACTIVATE_SND = new SoundID();
            KNOCKDOWN_STUNNED_SND = new SoundID();
            SURVIVAL_GAME_OVER_LIGHTMOTE_START_SND = new SoundID();
            SCORE_POPUP_COLORS = new Color[] { Color.White, GameColors.Yellow };
            SCORE_POPUP_FONT = new FontID();
            SCORE_POPUP_FORMAT = new LocID("hudScorePopup");
            // Sized by the Count member, so each ScorePopupType value below Count has a slot; a
            // new popup type needs its own entry assigned here.
            SCORE_POPUP_TYPES = new ScorePopupTypeInfo[(int)ScorePopupType.Count];
            // Score popups take the white/yellow cycle and leave BlinkInterval at its default.
            SCORE_POPUP_TYPES[(int)ScorePopupType.Score] = new ScorePopupTypeInfo { Colors = SCORE_POPUP_COLORS };
            // The infinite ninja power popup uses the same two colours but also blinks every 0.05.
            SCORE_POPUP_TYPES[(int)ScorePopupType.InfiniteNinjaPower] = new ScorePopupTypeInfo { Colors = INFINITE_NINJA_POPUP_COLORS, BlinkInterval = INFINITE_NINJA_POPUP_BLINK_INTERVAL };
            // sqrt(2)/2 is about 0.7071, the cosine and sine of 45 degrees, computed once and kept
            // for the lifetime of the program.
            SqrtTwoOverTwo = (float)Math.Sqrt(2) / 2f;
        }
        /// <summary>
        /// Analog and digital sprint input each keep their own double-tap timer and check flag, so
        /// the two input paths do not share state.
        /// </summary>
        private float _sprintAnalogFlickTimer;
        private float _sprintAnalogDoubleTapTimer;
        private bool _sprintAnalogCheckDoubleTap;
        private float _sprintDigitalDoubleTapTimer;
        private bool _sprintDigitalCheckDoubleTap;
        private float _sprintDir;
        protected float _superJumpDoubleTapTimer;
        private CombatRing _combatRing;
        protected const string CATEGORY_CLASS_PLAYER = "Class - Player";
        /// <summary>
        /// 999999 is the largest value with six digits, matching MAX_SCORE_DIGITS; the Score setter
        /// clamps to it.
        /// </summary>
        public const int MAX_SCORE_DIGITS = 6;
        public const int MAX_SCORE = 999999;
        private float _crushedTimer;
        private ICutsceneController _currentCutscene;
        private float _idleWaitTimer;
        private int _idleWaitCount;
        private float _recurringDamageTimer;
        private float _recurringDamageDelay;
        private int _recurringDamageCount;
        /// <summary>
        /// Nullable, so having no count at all stays distinct from a count of zero.
        /// </summary>
        private int? _recurringDamageHitsBeforeCleared;
        private bool _frozenCanBeHurtFromOutside;
        private bool _frozenParadoxCrystal;
        private bool _frozenBrokeFree;
        private bool _replicateFrozen;
        private float _grabReactionDurationTimeRemoved;
        private float _grabReactionAlternateAnimTimer;
        private ISpecialGrabInstigator _specialGrabInstigator;
        private bool _damageOnLand;
        private float _landDamage;
        private float _dizzyDuration;
        private Player _cheerUpTarget;
        private int _cheerUpHPToGive;
        private Player _reviveTarget;
        private bool _replicateCheerUpTarget;
        private float _reviveEasingTimer;
        private bool _reviveSuccess;
        private int _cheerUpHPTransfered;
        private Vector2 _cheerUpInitialPosition;
        private float _cheerUpEaseInDuration;
        private bool _cheerUpFXHasPlayed;
        private float _grabRecoveryTimer;
        private float _grabReactionDuration;
        private float _grabReactionDurationMaxTimeRemoved;
        private bool _spawnDroppingIn;
        private bool _isInGrabRecovery;
        protected bool _radicalModeWaitingToActivate;
        protected bool _radicalModeTrailActive;
        private TintedFlashAnimation _radicalModeTintedFlashAnimation;
        private CalteRia.Effects.FX _heavySwingChargeFX;
        private float _heavyAttackTriggerTimer;
        private float _grabTriggerTimer;
        protected Character _grabAbortTarget;
        protected bool _replicateGrabAbortTarget;
        private Character _grabTriggerPotentialTarget;
        private int _somersaultAttackCount;
        private bool _somersaultLoopFinishedOnce;

        private AttackMovementType _attackMovementState;
        protected bool _forceHeavyAttackFullyCharged;
        private bool _isDoingQuickStand;
        private int _fallInHoleDamage;
        private bool _hasUnlockedSpecialAttackAir;
        private bool _hasUnlockedSpecialAttackDodge;
        private bool _hasUnlockedRadicalMode;
        private float _knockdownEscapeRollWindowTimer;
        private CalteRia.Effects.FX _specialSparkFX;
        protected bool _specialActivationFreezeFramePending;
        protected bool _specialActivationFreezeFrameActive;
        protected bool _specialActivationCanHoldFrame;
        protected float _specialActivationFreezeFrameTimer;
        protected bool _superDiveKickImpactActive;
        protected float _superDiveKickImpactTimer;
        protected bool _superDiveKickDunked;
        protected CalteRia.Effects.FX _superDiveKickSpeedlines;
        protected CalteRia.Effects.FX _superDiveKickImpact;
        protected CalteRia.Effects.FX _superDiveKickImpact2;
        protected bool _finishCelebration;
        private Vector3 _survivalGameOverLightmoteSpeed;
        private Vector3 _survivalGameOverLightmoteAnimatorPosition;
        private ParticleFX _survivalGameOverLightmoteFX;
        private float _survivalGameOverLightmoteFailsafeTimer;
        /// <summary>
        /// While this is non-null, IsDoingRoomExit reports true.
        /// </summary>
        private RoomExit _currentRoomExit;
        private float _roomExitStartTimer;
        private int _roomExitStep;
        private IHealthStat _defaultHealthStat;
        /// <summary>
        /// Backing store for most per-player properties below; each of them checks it for null and
        /// returns a default such as 0, 1 or false when it is missing.
        /// </summary>
        private global::Paris.Game.System.GamePlayerInfo _pInfo;
        private float _playerSpawnIDShowTimer;
        private float _oneUpTimer;
        private bool _reviveAnimWasPaused;
        private bool _howToPlayHopRestoreCollisions;
        private bool _lastMovementFlip;
        /// <summary>
        /// IsInRadicalMode is true only while this stays above zero.
        /// </summary>
        private float _radicalModeTimer;
        /// <summary>
        /// Cleared whenever FinishCelebration is set to true.
        /// </summary>
        private bool _shouldCelebrate;
        private bool _shouldCelebrateWithVO;
        private CalteRia.Effects.FX _ninjaPowerFlashFX;

        private SandwichAttackVictimInfo _currentSandwichAttackInfo;
        private SandwichAttackVictimInfo _otherPlayerSandwichAttackInfo;
        private float _sandwichAttackInitialPosX;
        private float _sandwichAttackDestinationPosX;
        private Player _tubularSpinPlayerToThrow;
        private bool _replicateTubularSpinPlayerToThrow;
        private Player _tubularSpinThrownPartner;
        private bool _replicateTubularSpinThrownPartner;
        private CalteRia.Effects.FX _whirlwindFX;
        private Character.GrabType _smallBiteGrabType;
        private float _smallBiteGrabTimer;
        /// <summary>
        /// The attack stats are protected, so derived player classes can read or assign their own
        /// move data.
        /// </summary>
        protected PlayerAttackStats _stationaryAttack;
        protected PlayerAttackStats _stationaryAttack2;
        protected PlayerAttackStats _stationaryAttack3;
        protected PlayerAttackStats _stationaryAttack4;
        protected PlayerAttackStats _stationaryAttackFinisher;
        protected PlayerAttackStats _movingAttack;
        protected PlayerAttackStats _movingAttack2;
        protected PlayerAttackStats _movingAttack3;
        protected PlayerAttackStats _movingAttack4;
        protected PlayerAttackStats _movingAttackFinisher;
        protected PlayerAttackStats _aerialAttack;
        protected PlayerAttackStats _aerialAttack2;
        protected PlayerAttackStats _aerialAttack3;
        protected PlayerAttackStats _aerialAttackFinisher;
        protected PlayerAttackStats _diveKickAttack;
        protected PlayerAttackStats _superDiveKickAttack;
        protected PlayerAttackStats _risingKickAttack;
        protected PlayerAttackStats _whirlwindAttack;
        protected PlayerAttackStats _flyingKickAttack;
        protected PlayerAttackStats _superFlyingKickAttack;
        protected PlayerAttackStats _flyingGuillotineAttack;
        protected PlayerAttackStats _somersaultAttack;
        protected PlayerAttackStats _shoulderThrowAttack;
        protected PlayerAttackStats _flingSlamAttack;
        protected PlayerAttackStats _flingTossAttack;
        protected PlayerAttackStats _suplexAttack;
        protected PlayerAttackStats _shoulderBashAttack;
        protected PlayerAttackStats _specialAttack;
        protected PlayerAttackStats _heavySwingAttack;
        protected PlayerAttackStats _heavySwingSecondAttack;
        protected PlayerAttackStats _heavySwingAttackCharged;
        protected PlayerAttackStats _heavySwingSecondAttackCharged;
        protected PlayerAttackStats _backKickAttack;
        protected PlayerAttackStats _homerunAttack;
        protected PlayerAttackStats _slidingKick;
        protected PlayerAttackStats _sandwichAttack;
        protected PlayerAttackStats _tubularSpin;
        /// <summary>
        /// Protected fields for bot-driven players, also open to derived classes; PlayerBotDir,
        /// PlayerBotTarget and PlayerBotDodged expose three of them read-only.
        /// </summary>
        protected NonPlayerCharacter _playerBotTarget;
        protected NonPlayerCharacter _playerBotAvoid;
        protected bool _playerBotCautious;
        protected Vector2 _playerBotDir;
        protected SurvivalPortal _playerBotPortalTarget;
        protected bool _playerBotDodged;
        protected Player _playerBotCheerUpReviveTarget;
        protected bool _isPlayerBotCheerUpReviveActionTriggered;
        protected float _playerBotTimer;
        protected bool _playerBotDoOneGrab;
        private bool _showReviveInstigatorHUD;
        private GameMenu _reviveInstigatorHUD;
        private GaugeBar _reviveInstigatorGauge;
        private MenuTextControl _reviveInstigatorButton;
        private float _reviveInstigatorTimer;
        private bool _isAcknowledgedReviveInstigator;
        private Player _myReviveInstigator;
        private bool _isMyReviveInstigatorAcknowledged;
        private bool _showGrabReactionHUD;
        private GameMenu _grabReactionHUD;
        private MenuTextControl _grabReactionButton;
        private bool _showSpecialAttackReminderHUD;
        private GameMenu _specialAttackReminderHUD;
        /// <summary>
        /// Reset to SpecialAttackReminderInitialDelay by the NinjaPowerStackCount setter when
        /// stacks drop or end at exactly one.
        /// </summary>
        private float _specialAttackReminderDelayTimer;
        private float _specialAttackReminderShowTimer;
        private bool _postBossInvincibility;
        private float _vampireHPLossTimer;
        /// <summary>
        /// While IsMutationApplied is true, CurrentHeight, CurrentPlayerSpawnIDOffset, NP,
        /// NinjaPowerStackCount, IsInDiveKick and CharacterCommonInfo read from this object.
        /// </summary>
        private PlayerMutation _mutation;
        private PlayerAttackStats _mutationNextAttack;
        private CalteRia.Effects.FX _mutationMorphFX;
        private float _mutationPostMorphDelay;
        private bool _replicateMutationNextAttack;
        private bool _mutationWasRecognizedState;
        private float _mutationQuickMorphCooldown;
        private Vector3 _portalSuckEnd;
        private SurvivalPortal _portalSucker;

        /// <summary>
        /// Class-scope editor properties; Category and Description come from System.ComponentModel
        /// and group and label the property in a property grid.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Attacks")]
		[Description("Uses Flying Guillotine or Somersault?")]
		public bool HasFlyingGuillotine { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Attacks")]
		[Description("Uses Suplex or Shoulder Throw?")]
		public bool HasSuplex { get; set; }

        /// <summary>
        /// A mutated player reports the mutation's height and spawn ID offset; otherwise the
        /// character's own values are used.
        /// </summary>
        public float CurrentHeight => IsMutationApplied ? _mutation.Info.Height : Height;
        public Vector2 CurrentPlayerSpawnIDOffset => IsMutationApplied ? _mutation.Info.PlayerSpawnIDOffset : PlayerSpawnIDOffset;

        /// <summary>
        /// Controller is null when PInfo is null, so this falls back to ParisInputType.None rather
        /// than throwing.
        /// </summary>
        protected ParisInputType ControllerType => ((BaseController)Controller)?.GetControllerType() ?? ParisInputType.None;
        /// <summary>
        /// Likewise yields handle 0 when there is no controller.
        /// </summary>
        protected ulong ControllerHandle => ((BaseController)Controller)?.InputHandle ?? 0;

        public bool IsLeavingGame { get; private set; }

        bool IsDoingRoomExit => (_currentRoomExit != null);

        /// <summary>
        /// Setting this to true also clears _shouldCelebrate; setting it to false leaves
        /// _shouldCelebrate as it was.
        /// </summary>
        public bool FinishCelebration
        {
            get
            {
                return this._finishCelebration;
            }
            set
            {
                this._finishCelebration = value;
                if (this._finishCelebration)
                    this._shouldCelebrate = false;
            }
        }
        /// <summary>
        /// Ninja power: writes are ignored during a mutation or without player info; a successful
        /// write recomputes the stack count through UpdateNinjaPowerStacks.
        /// </summary>
        public int NP
        {
            set
            {
                if (IsMutationApplied) return;

                if (this._pInfo != null)
                {
                    this._pInfo.NP = value;
                    this.UpdateNinjaPowerStacks();
                }
            }
            get
            {
                // A true MaxNP user default makes the getter report MaxNP. A mutated player
                // derives NP from SpecialRechargeTimer, rounded with Math.Round's default to-even
                // rule and clamped to 0..MaxNP, so 2.6 gives 3 and 2.5 gives 2.
                if (!NSUserDefaults.StandardUserDefaults.BoolForKey((NSString)"MaxNP"))
                    return IsMutationApplied ? (int)ParisMath.Clamp(Math.Round(_mutation.SpecialRechargeTimer), 0, MaxNP) : (this._pInfo == null ? 0 : this._pInfo.NP);

                return MaxNP;
            }
        }

        /// <summary>
        /// Read from GameSettings on every access, so changing the setting takes effect at once.
        /// </summary>
        public int MaxNP => (global::Paris.Game.Data.GameSettings.Singleton.MaxNP);

        /// <summary>
        /// Ninja power stacks; the setter is private and does nothing during a mutation.
        /// </summary>
        public int NinjaPowerStackCount
        {
            private set
            {
                if (IsMutationApplied) return;

                bool stacksDecreased = false;

                if (this._pInfo != null)
                {
                    var oldPInfoNP = this._pInfo.NPStacks;

                    // Infinite Ninja Power protects stacks from being spent. Only increases get
                    // through, unless the FSM is in RadicalModeStart, which may also lower them.
                    if (!this.HasStatusEffect(Player.StatusEffectTypes.InfiniteNinjaPower) || 
                        this._fsm.IsInState((byte)PlayerStates.RadicalModeStart) || 
                        this._pInfo.NPStacks < value)
                        this._pInfo.NPStacks = ParisMath.Clamp(value, 0, this.MaxNPStacks);

                    // Compares the stored count before the write with the getter after it. For
                    // example, 2 set to 1 counts as a decrease.
                    stacksDecreased = (oldPInfoNP > this.NinjaPowerStackCount);
                }

                // The reminder delay restarts on any decrease and whenever the count is 1,
                // including a rise from 0 to 1. Without player info the getter returns 1, so the
                // delay restarts then too.
                if ((stacksDecreased || this.NinjaPowerStackCount == 1))
                    this._specialAttackReminderDelayTimer = global::Paris.Game.Data.GameSettings.Singleton.SpecialAttackReminderInitialDelay;
            }
            get
            {
                // The MaxNP user default pins the count at 1. A mutation reports 1 only when NP
                // has reached MaxNP, else 0.
                if (NSUserDefaults.StandardUserDefaults.BoolForKey((NSString)"MaxNP"))
                    return 1;

                return IsMutationApplied ? (NP >= MaxNP ? 1 : 0) : (this._pInfo == null ? 1 : this._pInfo.NPStacks);
            }
        }

        /// <summary>
        /// Defaults to one stack without player info; the setter stores the value unclamped, and
        /// the stack setter clamps against it.
        /// </summary>
        public int MaxNPStacks
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.MaxNPStacks = value;
            }
            get
            {
                return this._pInfo == null ? 1 : this._pInfo.MaxNPStacks;
            }
        }

        /// <summary>
        /// Virtual, so subclasses may override it. The movement speed multiplier is recomputed on
        /// every write, even when there is no player info to store the value.
        /// </summary>
        public virtual int ComboPoints
        {
            set
            {
                if (this._pInfo != null)
                {
                    _pInfo.ComboPoints = value;

                    // The Cowabunga achievement is requested on every write at or above 250, not
                    // just when first crossing it.
                    if (_pInfo.ComboPoints >= 250)
                        AchievementManagerBase.Singleton.UnlockAchievement((int)AchievementID.Cowabunga, this.CurrentSave);
                }
                this.ComputeMovementSpeedMultiplier();
            }
            get
            {
                return this._pInfo == null ? 0 : this._pInfo.ComboPoints;
            }
        }

        /// <summary>
        /// Stored on player info; reads 0 and ignores writes when there is none.
        /// </summary>
        public float ComboPointsExpirationTimer
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.ComboPointsExpirationTimer = value;
            }
            get
            {
                return this._pInfo == null ? 0.0f : this._pInfo.ComboPointsExpirationTimer;
            }
        }

        /// <summary>
        /// Lives are held in 0..99; without player info, writes are ignored and reads return 1.
        /// </summary>
        public int LifeCount
        {
            set
            {
                if (this._pInfo == null)
                    return;

                // The old count and the change flag are taken before any write; they use the
                // unclamped value, so setting 120 on a stored 99 still counts as a change.
                int oldLives = this._pInfo.Lives;
                bool livesChanged = !(this._pInfo.Lives == value);

                // The Inf_lives cheat, Freeplay and Kids Mode survival keep the stored lives
                // untouched. The getter reports 99 in these modes, so nothing is saved or
                // replicated here.
                if (global::Paris.CheatManager.Singleton.IsActive((int)CheatType.Inf_lives) ||
                    CustomGameConfig.Singleton.IsActive(CustomGameSetting.Freeplay) ||
                    (GameInfo.Singleton.GameMode == GameMode.Survival && GameInfo.Singleton.SurvivalInfo.KidsMode))
                {
                    // A drop in lives is still broadcast as PlayerLoseLife carrying the old count,
                    // so listeners react to a lost life even though the count never changes.
                    if (this._pInfo.IsLocalPlayer & livesChanged && oldLives > value)
                        this.SendMessageAll((int)GameNetworkMessageType.PlayerLoseLife, new IntNetworkMessageExtraInfo(oldLives), true, true);
                }
                else
                {
                    // Clamped, so 120 is stored as 99 and -1 as 0.
                    this._pInfo.Lives = ParisMath.Clamp(value, 0, 99);

                    // The non-short-circuit & still evaluates both sides and gives the same result
                    // as && here; only the local player replicates its own lives.
                    if (this._pInfo.IsLocalPlayer & livesChanged)
                    {
                        NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.PlayerInfo, this._pInfo, true, null);

                        // PlayerLoseLife fires only on a decrease and carries the count before the
                        // loss. Gains from arcade milestones replicate through the packet alone.
                        if (oldLives > value)
                            this.SendMessageAll((int)GameNetworkMessageType.PlayerLoseLife, new IntNetworkMessageExtraInfo(oldLives), true, true);
                    }
                }
            }
            get
            {
                // Reports 99 whenever Inf_lives, Freeplay or Kids Mode survival is active,
                // matching the setter's rule that lives are then left unchanged.
                return !CheatManager.Singleton.IsActive((int)CheatType.Inf_lives) &&
                    !CustomGameConfig.Singleton.IsActive(CustomGameSetting.Freeplay) &&
                    (GameInfo.Singleton.GameMode != GameMode.Survival || !GameInfo.Singleton.SurvivalInfo.KidsMode) ?
                    this._pInfo == null ? 1 : this._pInfo.Lives : 99;
            }
        }

        /// <summary>
        /// Private setter. Nothing happens without a save or while HowToPlayActive is true, so
        /// those sessions earn no score.
        /// </summary>
        public int Score
        {
            private set
            {
                if (this.CurrentSave == null || this.HowToPlayActive)
                    return;
                // The pre-write score is kept for the Arcade milestone test below.
                int score = this.GamePInfo.Score;
                // Clamped to 0..999999 before storing.
                this.GamePInfo.Score = ParisMath.Clamp(value, 0, MAX_SCORE);
                // In Story mode, score feeds the power level instead of lives.
                if (GameInfo.Singleton.GameMode == GameMode.Story)
                {
                    this.UpdatePowerLevel();
                }
                else
                {
                    // Modes other than Story and Arcade only store the score.
                    if (GameInfo.Singleton.GameMode != GameMode.Arcade)
                        return;
                    // Milestones are the integer quotient of score by ArcadeScoreForLife. With
                    // 10000, going from 19500 (milestone 1) to 20100 (milestone 2) grants a life.
                    // A jump from 9000 to 31000 crosses three milestones but still calls
                    // IncreaseLifeCount once.
                    int oldLifeMilestone = (int)((float)score / (float)global::Paris.Game.Data.GameSettings.Singleton.ArcadeScoreForLife);
                    int newLifeMilestone = (int)((float)value / (float)global::Paris.Game.Data.GameSettings.Singleton.ArcadeScoreForLife);
                    if (newLifeMilestone <= oldLifeMilestone)
                        return;
                    this.IncreaseLifeCount();
                }
            }
            get
            {
                return this._pInfo == null ? 0 : this._pInfo.Score;
            }
        }

        public bool IsInRadicalMode => _radicalModeTimer > 0.0f;

        public float RadicalModeTimer => _radicalModeTimer;

        /// <summary>
        /// A KO player is always ready. Otherwise the player must be in a KO state, the level
        /// celebration, the cutscene state, or standing grounded and not jumping.
        /// </summary>
        public bool IsReadyForCutsceneLock
        {
            get
            {
                if (!this.IsKO)

                    return this.IsInStateKO || this._fsm.IsInState((byte)PlayerStates.LevelCelebration) || (this._fsm.IsInState((byte)PlayerStates.Cutscene) || this.OnGround && this.IsOnGround && !this.IsJumping);
                return true;
            }
        }

        /// <summary>
        /// Only death stops a player from taking part in cutscene actions.
        /// </summary>
        public bool CanDoCutsceneActions => !this.IsDead;

        public Vector2 PlayerBotDir => this._playerBotDir;

        public NonPlayerCharacter PlayerBotTarget => this._playerBotTarget;

        public bool PlayerBotDodged => this._playerBotDodged;

        /// <summary>
        /// This and the statistics properties that follow share one pattern: writes are dropped and
        /// reads give 0 (or false) when there is no player info. Only TotalDamageTaken clamps its
        /// value.
        /// </summary>
        public int TotalHitCount
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.TotalHitCount = value;
            }
            get
            {
                return this._pInfo == null ? 0 : this._pInfo.TotalHitCount;
            }
        }

        public int LongestStreak
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.LongestStreak = value;
            }
            get
            {
                return this._pInfo == null ? 0 : this._pInfo.LongestStreak;
            }
        }

        public int EnemiesDefeated
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.EnemiesDefeated = value;
            }
            get
            {
                return this._pInfo == null ? 0 : this._pInfo.EnemiesDefeated;
            }
        }
        public bool FinalHitOnBoss
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.FinalHitOnBoss = value;
            }
            get
            {
                return this._pInfo != null && this._pInfo.FinalHitOnBoss;
            }
        }

        public float TimeInAir
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.TimeInAir = value;
            }
            get
            {
                return this._pInfo == null ? 0.0f : this._pInfo.TimeInAir;
            }
        }

        public float TimeSprinting
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.TimeSprinting = value;
            }
            get
            {
                return this._pInfo == null ? 0.0f : this._pInfo.TimeSprinting;
            }
        }

        public float TimeDodging
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.TimeDodging = value;
            }
            get
            {
                return this._pInfo == null ? 0.0f : this._pInfo.TimeDodging;
            }
        }

        public int EnemiesThrown
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.EnemiesThrown = value;
            }
            get
            {
                return this._pInfo == null ? 0 : this._pInfo.EnemiesThrown;
            }
        }

        public int TotalDamageTaken
        {
            set
            {
                if (this._pInfo == null)
                    return;
                // Clamped to 0..999999, so a negative total stores as 0.
                this._pInfo.TotalDamageTaken = ParisMath.Clamp(value, 0, 999999);
            }
            get
            {
                return this._pInfo == null ? 0 : this._pInfo.TotalDamageTaken;
            }
        }

        public int TotalPickupsCollected
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.TotalPickupsCollected = value;
            }
            get
            {
                return this._pInfo == null ? 0 : this._pInfo.TotalPickupsCollected;
            }
        }

        public float TotalTimeIdle
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.TotalTimeIdle = value;
            }
            get
            {
                return this._pInfo == null ? 0.0f : this._pInfo.TotalTimeIdle;
            }
        }

        public int TotalDestroyedObjects
        {
            set
            {
                if (this._pInfo == null)
                    return;
                this._pInfo.TotalDestroyedObjects = value;
            }
            get
            {
                return this._pInfo == null ? 0 : this._pInfo.TotalDestroyedObjects;
            }
        }

        /// <summary>
        /// Class-scope editor tuning values for the special attack and double jump; their
        /// descriptions are empty.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Player")]
        [Description("")]
        public float SpecialAttackMoveAcceleration { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Player")]
        [Description("")]
        public float SpecialAttackMoveSpeed { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Player")]
        [Description("")]
        public bool SpecialAttackMoveSpeedOnlyOnInput { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Player")]
        [Description("")]
        public bool CanDoubleJump { get; set; }

        /// <summary>
        /// Null when PInfo is null; otherwise the player info's controller cast to
        /// GamePlayerController.
        /// </summary>
        protected GamePlayerController Controller =>  this.PInfo == null ? null : (GamePlayerController)this.PInfo.Controller;

        /// <summary>
        /// The same object as _pInfo, viewed as the engine's base PlayerInfo type.
        /// </summary>
        public CalteRia.System.PlayerInfo PInfo => (CalteRia.System.PlayerInfo)this._pInfo;

        public GamePlayerInfo GamePInfo => this._pInfo;

        /// <summary>
        /// Null without player info; the Score setter checks this and ignores writes while it is
        /// null.
        /// </summary>
        public SaveGame CurrentSave => this.PInfo == null ? null : (SaveGame)this.PInfo.Save;

        /// <summary>
        /// Overridable hooks with defaults for derived player classes: no custom slam, the slam
        /// throws an enemy, movement handles jumping, no aerial backflip, and the super dive kick
        /// hits the ground.
        /// </summary>
        protected virtual bool HasCustomSlam => false;

        protected virtual bool IsCustomSlamThrowingEnemy => true;

        protected virtual bool ShouldHandleMovementJump => true;

        protected virtual bool CanAerialBackflip => false;

        protected virtual bool HasSuperDiveKickGroundImpact => true;

        /// <summary>
        /// Sprint slows by the shared GameSettings value, while walking defaults to zero
        /// deceleration; both can be overridden.
        /// </summary>
        protected virtual float SprintDeceleration => global::Paris.Game.Data.GameSettings.Singleton.SprintDeceleration;

        protected virtual float WalkDeceleration => 0.0f;

        /// <summary>
        /// A mutation's info replaces the selected character's info while it is applied.
        /// </summary>
        public global::Paris.Game.Data.CharacterCommonInfo CharacterCommonInfo => IsMutationApplied ? _mutation.Info : CharacterInfo;

        public CharacterInfo CharacterInfo
        {
            get
            {
                if (this._pInfo == null)
                    return null;
                // byte.MaxValue marks no selected character and gives null; any other value
                // indexes CharacterManager's character list directly.
                byte selectedCharacter = this._pInfo.SelectedCharacter;
                CharacterInfo characterInfo = selectedCharacter == byte.MaxValue ? null : CharacterManager.Singleton.Characters[selectedCharacter];
                return characterInfo;
            }
        }

        /// <summary>
        /// The base class must allow targeting. A dead player then stays targeted only while
        /// knocked down or revivable.
        /// </summary>
        public override bool ShouldCameraTarget => base.ShouldCameraTarget && (!this.IsDead || this.IsInStateKnockdown || this.CanBeRevived);

        /// <summary>
        /// Only KO_BNO is revivable. IsInStateKO also covers KO, which is not.
        /// </summary>
        public bool CanBeRevived => this._fsm.IsInState((byte)PlayerStates.KO_BNO);

        /// <summary>
        /// A mutation may report its own dive kick even when the state machine is elsewhere.
        /// </summary>
        public bool IsInDiveKick => this._fsm.IsInState((byte)PlayerStates.DiveKick) || IsMutationApplied && _mutation.IsInDiveKick;

        public override bool IsInStateHurt => this._fsm.IsInState((byte)PlayerStates.Hurt);

        /// <summary>
        /// Covers both KO and KO_BNO; use CanBeRevived to tell them apart.
        /// </summary>
        public override bool IsInStateKO => this._fsm.IsInState((byte)PlayerStates.KO) || this._fsm.IsInState((byte)PlayerStates.KO_BNO);

        public bool IsInStateKO_BNO => this._fsm.IsInState((byte)PlayerStates.KO_BNO);

        /// <summary>
        /// True only for a player with a vehicle in the plain KO state, because KO_BNO is revivable
        /// and so excluded.
        /// </summary>
        public override bool IsVehicleDestroyed => VehicleType != VehicleType.None && IsInStateKO && !CanBeRevived;

        /// <summary>
        /// Knockdown is read from the KnockdownFall state alone.
        /// </summary>
        public override bool IsInStateKnockdown => this._fsm.IsInState((byte)PlayerStates.KnockdownFall);

        protected bool IsInAerialAttack => this._fsm.IsInState((byte)PlayerStates.AerialAttack) || this._fsm.IsInState((byte)PlayerStates.AerialAttack2) || this._fsm.IsInState((byte)PlayerStates.AerialAttack3) || this._fsm.IsInState((byte)PlayerStates.AerialAttackFinisher);

        /// <summary>
        /// Airborne covers Jump and Fall, both dive kicks, FlyingGuillotine, SomersaultAttack,
        /// RisingKick and the four aerial attack states.
        /// </summary>
        public override bool IsJumping => this._fsm.IsInState((byte)PlayerStates.Jump) || this._fsm.IsInState((byte)PlayerStates.Fall) || this._fsm.IsInState((byte)PlayerStates.DiveKick) || this._fsm.IsInState((byte)PlayerStates.SuperDiveKick) || this._fsm.IsInState((byte)PlayerStates.FlyingGuillotine) || this._fsm.IsInState((byte)PlayerStates.SomersaultAttack) || this._fsm.IsInState((byte)PlayerStates.RisingKick) || this.IsInAerialAttack;

        public bool IsInStateGrab => this._fsm.IsInState((byte)PlayerStates.Grab);

        public bool IsInCelebrationState => this._fsm.IsInState((byte)PlayerStates.LevelCelebration);

        /// <summary>
        /// Any state where the player is held or disabled by an enemy counts, including the frozen,
        /// burnt and electrocuted reactions and the end phases of the Rat King and Mouser grabs.
        /// </summary>
        private bool IsInStateGrabReaction => this._fsm.IsInState((byte)PlayerStates.GrabReaction) || this._fsm.IsInState((byte)PlayerStates.SmallBiteGrabReaction) || this._fsm.IsInState((byte)PlayerStates.BigBiteGrabReaction) || this._fsm.IsInState((byte)PlayerStates.PizzaMonsterBiteGrabReaction) || this._fsm.IsInState((byte)PlayerStates.LassoGrabReaction) || this._fsm.IsInState((byte)PlayerStates.FrozenReaction) || this._fsm.IsInState((byte)PlayerStates.BurntReaction) || this._fsm.IsInState((byte)PlayerStates.ElectrocutedReaction) || this._fsm.IsInState((byte)PlayerStates.WhipGrabReaction) || this._fsm.IsInState((byte)PlayerStates.RatKingGrabReaction) || this._fsm.IsInState((byte)PlayerStates.RatKingGrabReactionEnd) || this._fsm.IsInState((byte)PlayerStates.SuperShredderGrabReaction) || this._fsm.IsInState((byte)PlayerStates.MouserModel3GrabReaction) || this._fsm.IsInState((byte)PlayerStates.MouserModel3GrabReactionEnd);

        private bool IsInStateCheerUp => this._fsm.IsInState((byte)PlayerStates.CheerUp);

        private bool IsInStateDiveKick => this._fsm.IsInState((byte)PlayerStates.DiveKick);

        private bool IsInStateIdle => this._fsm.IsInState((byte)PlayerStates.Idle);
    }
}
