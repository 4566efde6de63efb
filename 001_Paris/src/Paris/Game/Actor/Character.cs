/*
 * Declares the abstract base for fighting actors: the names of hit boxes, animation messages and
 * editor categories, and the per-character combat state that subclasses build on. That state
 * covers the current attack and its damage infos, three slots for received hit results, two-way
 * grab links, two homing slots, thrown and knockdown impulses, shadows, equipment and vehicle
 * animators, and flags that mark which values to replicate. Class-scope properties carry tuning
 * values that are shared per character class, and instance-scope properties carry per-placement
 * rewards. Subclasses must supply the state queries (hurt, KO, knockdown, jumping) and the
 * wall-splat pair. The constructor narrows HP to 0..1 and turns off the damage taker's hurt
 * invulnerability and blinking.
 */
using Syriren.Combat;
using Engine = CalteRia;
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Paris.Combat;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Types;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;


namespace Paris.Game.Actor
{
	public abstract partial class Character : Engine.Actor2d, IDamageTaker, IHealthStat, IFreezable, IPushback, IShakable, IAutoScrollObject
	{
		#region Defines
		/// <summary>
		/// The byte id that means "no character" (or "no player" for a character): 255, the value
		/// GamePlayerInfo.SelectedCharacter holds when nothing is selected.
		/// </summary>
		public const byte ID_Error = 255;

		/// <summary>
		/// Hit boxes are identified by these exact strings, so renaming one means every box that
		/// carries the old name no longer matches.
		/// </summary>
		public const string ATTACK_BOX_NAME_BODY = "BodyAttackBox";

		/// <summary>
		/// The poke trigger box and the poke attack box each have their own damage info field
		/// (_currentPokeTriggerDamageInfo and _currentPokeAttackDamageInfo).
		/// </summary>
		public const string ATTACK_BOX_NAME_POKE_TRIGGER = "PokeTriggerBox";
		public const string ATTACK_BOX_NAME_POKE = "PokeAttackBox";

		/// <summary>
		/// There are two shield names, a plain shield box and a body shield box, kept as separate
		/// keys.
		/// </summary>
		public const string VULNERABILITY_BOX_NAME_SHIELD = "ShieldBox";
		public const string VULNERABILITY_BOX_NAME_BODYSHIELD = "BodyShieldBox";

		/// <summary>
		/// In C# the "\\" is one backslash, so these are folder-relative asset paths. Each particle
		/// path is paired with the anchor name just after it.
		/// </summary>
		public const string VEHICLE_IDLE_PARTICLE_PATH = "FX\\CheapskateParticlesEnemy";
		public const string VEHICLE_IDLE_PARTICLE_ANCHOR = "DustParticle";
		public const string VEHICLE_SPARK_PARTICLE_PATH = "FX\\CheapskateParticles";
		public const string VEHICLE_SPARK_PARTICLE_ANCHOR = "SparkParticle";
		/// <summary>
		/// The lower bound, in the same units as _vehicleSparkParticleTimer, for how long a spark
		/// particle runs once started.
		/// </summary>
		public const float VEHICLE_SPARK_PARTICLE_MIN_DURATION = 0.5f;

		/// <summary>
		/// The id used to tag a link as a vehicle link.
		/// </summary>
		public const int LINK_TYPE_VEHICLE = 1;

		/// <summary>
		/// Message names that animations can send. They are compared as plain strings, so they must
		/// match the animation data exactly.
		/// </summary>
		protected const string ANIMATION_MESSAGE_ENDOFANTIC = "EndOfAntic";
		protected const string ANIMATION_MESSAGE_STARTOFRECOVERY = "StartOfRecovery";
		protected const string ANIMATION_MESSAGE_SHOOT = "Shoot";
		protected const string ANIMATION_MESSAGE_SLAM = "Slam";
		protected const string ANIMATION_MESSAGE_SLAMMED = "Slammed";
		protected const string ANIMATION_MESSAGE_SUPLEX = "Suplex";
		protected const string ANIMATION_MESSAGE_SUPLEXED = "Suplexed";
		protected const string ANIMATION_MESSAGE_HURT = "Hurt";
		protected const string ANIMATION_MESSAGE_ARMOR_OFF = "ArmorOff";

		/// <summary>
		/// Used as [Category] values below. System.ComponentModel uses them to group properties,
		/// and "Class" versus "Instance" matches the PropertyScope given in each
		/// GameObjectAttributes.
		/// </summary>
		protected const string CATEGORY_CLASS_MOVEMENT = "Class - Movement";
		protected const string CATEGORY_CLASS_HEALTH = "Class - Health";
		protected const string CATEGORY_CLASS_COMBAT = "Class - Combat";
		protected const string CATEGORY_CLASS_VFX = "Class - VFX";
		protected const string CATEGORY_CLASS_ATTACKS = "Class - Attacks";
		protected const string CATEGORY_CLASS_SOUND = "Class - Sound";
		protected const string CATEGORY_CLASS_HUD = "Class - HUD";
		protected const string CATEGORY_CLASS_ANIMATION = "Class - Animation";
		protected const string CATEGORY_CLASS_REWARD = "Class - Reward";

		protected const string CATEGORY_INSTANCE_MOVEMENT = "Instance - Movement";
		protected const string CATEGORY_INSTANCE_REWARD = "Instance - Reward";

		#endregion

		#region Variables
		private AnimationID _idleAnimation = new AnimationID("Idle");
		/// <summary>
		/// The attack in progress, with separate damage infos for its main hit and for the poke
		/// trigger and poke attack boxes.
		/// </summary>
		private MeleeAttackStats _currentAttack;
		protected DamageInfoEx _currentAttackDamageInfo;
		protected DamageInfoEx _currentPokeTriggerDamageInfo;
		protected DamageInfoEx _currentPokeAttackDamageInfo;

		protected AttackStats _currentBodyAttack;
		protected DamageInfoEx _currentBodyAttackDamageInfo;

		/// <summary>
		/// Helper objects behind the IDamageTaker, IPushback, IFreezable and IShakable roles. They
		/// are created per instance, so each character gets its own.
		/// </summary>
		protected DamageTaker _damageTaker = new DamageTaker();
		protected Pushback _pushback = new Pushback();
		protected Freezable _freezable = new Freezable();
		protected ShakableSimple _shakable = new ShakableSimple();

		protected AttackStates _currentAttackState;

		/// <summary>
		/// Three separate slots for received hits: one waiting to be applied, one being reacted to,
		/// and one that lasts a single moment. Each of the last two has its own replicate flag
		/// further down.
		/// </summary>
		protected AttackResultEx _pendingHitReceivedResult;
		protected AttackResultEx _currentHitReceivedResult;
		protected AttackResultEx _instantaneousHitReceivedResult;

		/// <summary>
		/// Grab links run both ways. _grabInstigator is the character that grabbed this one, and
		/// _grabTarget is the character this one holds.
		/// </summary>
		protected Character _grabInstigator;
		protected GrabType _grabReactionType;
		protected Character _grabTarget;
		protected bool _canCurrentlyBeFrozen;

		/// <summary>
		/// Parallel arrays with two slots each, indexed the same way. Index 0 or 1 chooses target,
		/// vertical speed and timer together, and _replicateHomingData uses the same two slots. A
		/// null timer can be told apart from a zero timer.
		/// </summary>
		protected Character[] _homingTarget = new Character[2];
		protected float[] _homingSpeedY = new float[2];
		protected float?[] _homingTimer = new float?[2];

		protected MeleeAttackStats _thrownAttack;
		protected MeleeAttackStats _slammedAttack;
		protected MeleeAttackStats _suplexedAttack;

		protected DamageInfoEx _reactionDamage;

		/// <summary>
		/// The thrown reaction keeps separate vertical, horizontal and depth impulses, plus a
		/// Vector2 of factors.
		/// </summary>
		protected Engine.Game.Data.Impulse _thrownVerticalImpulse;
		protected Engine.Game.Data.Impulse _thrownHorizontalImpulse;
		protected Vector2 _thrownImpulseFactors;
		protected Engine.Game.Data.Impulse _thrownDepthImpulse;

		protected bool _hasBounced;
		protected bool _hasFinishedLargeBounce;

		protected float _hurtDuration;
		protected bool _hasStartedHitReaction;
		protected bool _isKnockdownHitPaused;
		/// <summary>
		/// Nullable, so "no value saved" can be told apart from a saved false.
		/// </summary>
		protected bool? _cameraCollisionsEnabledBeforeHit;

		protected int _hitsTowardKnockdown;

		protected int _juggleHitCount;

		protected bool _isWaitingForCollisionUpdate, _wasStateInterrupted;

		/// <summary>
		/// Null can be told apart from a timer that has run down to zero.
		/// </summary>
		protected float? _attackLoopTimer;

		/// <summary>
		/// The main shadow is created with the object, but the equipment shadow and equipment
		/// animator start null until assigned. The overlay animator is created up front.
		/// </summary>
		protected ShadowRenderer _shadow = new ShadowRenderer();
		protected ShadowRenderer _shadowEquipment;

		protected float _startingJumpHeight;

		protected AnimatedObject2d _equipmentAnimator;
		protected TintedFlashFX _equipmentTintedFlashFX;
		protected AnimatedObject2d _overlayAnimator = new AnimatedObject2d();
		protected string _equipmentAnimationSet = "";

		protected TintedFlashFX _tintedFlashFX;
		protected Trail _trail;

		/// <summary>
		/// Both start true. _hasShadow is the backing field for HasShadow.
		/// </summary>
		private bool _previouslyOnGround = true;
		private bool _hasShadow = true;

		protected float _tossScaleTimer, _tossScaleStepCount;

		/// <summary>
		/// Nullable like _attackLoopTimer, so an unset timer differs from a zero one.
		/// </summary>
		protected float? _preDeathTimer;

		private ShadowRenderer.ShadowTypes _classShadowType;

		/// <summary>
		/// _knockdownHasDirection says whether _knockdownDirection holds a usable value. The
		/// direction starts as Vector2.Zero.
		/// </summary>
		protected bool _knockdownHasDirection;
		protected Vector2 _knockdownDirection = Vector2.Zero;
		protected float _knockdownPostRecoveryIgnoreTimer;
		protected bool _checkKnockdownPushbackMirror, _waitFrameForKnockdownPushbackMirror;

		protected bool _isArmorActive;

		/// <summary>
		/// A queue, so delayed messages come out in the order they were added.
		/// </summary>
		protected Queue<DelayedMessageInfo> _delayedOutgoingMessages = new Queue<DelayedMessageInfo>();

		protected Impulse _customKnockdownHorizontalImpulse;
		protected Impulse _customKnockdownVerticalImpulse;

		protected bool _hasSpawnedLandingDust;

		/// <summary>
		/// Extra behaviour pieces attached per character. The list starts empty and is never null.
		/// </summary>
		protected List<CharacterComponent> _components = new List<CharacterComponent>();

		private bool _syncReactionInstigatorAnim;
		private GameObject2d _lastAttacker;

		/// <summary>
		/// One flag per piece of state that can be replicated. The homing flags have two slots to
		/// match the homing arrays.
		/// </summary>
		protected bool _replicateCurrentHitReceivedResult;
		protected bool _replicateInstantaneousHitReceivedResult;
		protected bool _replicateGrabTarget;
		protected bool _replicateGrabInstigator;
		protected bool _replicateHorizontalFlip;
		protected bool _replicateLastAttacker;
		protected bool[] _replicateHomingData = new bool[2];

		/// <summary>
		/// Vehicle state. The starting type and current type are kept apart, so the current one can
		/// change while the starting one stays as it was.
		/// </summary>
		protected AnimatedObject2d _vehicleAnimator;
		protected Vector2 _vehicleOffset;
		protected VehicleType _vehicleStartingType;
		protected VehicleType _vehicleType;
		protected VehicleAnimationState _vehicleAnimationState;
		protected float _vehicleBrakeTime;
		protected bool _canSpawnVehicleFX;
		protected bool _vehiclePreviousFacing;
		protected Vector3 _vehiclePreviousSpeed = Vector3.Zero;
		/// <summary>
		/// Front and back spark effects are separate handles, and the spark particle has its own
		/// active, stopping and timer fields.
		/// </summary>
		protected Engine.Effects.FX _vehicleSparkFXFront;
		protected Engine.Effects.FX _vehicleSparkFXBack;
		protected float _vehicleDeathTimer;
		protected bool _vehicleIdleParticleActive;
		protected Engine.Graphics.ParticleFX _vehicleIdleParticleFX;
		protected bool _vehicleSparkParticleActive;
		protected bool _vehicleSparkParticleStopping;
		protected float _vehicleSparkParticleTimer;
		protected Engine.Graphics.ParticleFX _vehicleSparkParticleFX;
		protected bool _isCustomVehicleAnimatorAnim;

		/// <summary>
		/// Class-scope tuning. Hurt reactions shake by default but do not flash.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("")]
		public bool FlashOnHurt { get; set; } = false;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("")]
		public bool ShakeOnHurt { get; set; } = true;

		/// <summary>
		/// A count of hits rather than damage. The -1 default turns the limit off.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("Number of received hits before a knockdown. -1 means no threshold (never knocked down with hit count)")]
		public int KnockdownThreshold { get; set; } = -1;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("Amount to scale knockdown impulses by. 1.0 = normal speed, 0.5 = half speed, 2.0 = double speed, etc.")]
		public float KnockdownImpulseScale { get; set; } = 1.0f;

		/// <summary>
		/// Uses the same -1 convention as KnockdownThreshold.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("Maximum number of hits before a juggle. -1 means no juggle limit (can juggle infinitely)")]
		public int JuggleHitLimit { get; set; } = -1;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("If invulnerability is applied during knockdown/back")]
		public bool KnockdownGrantInvulnerability { get; set; } = false;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("Can be knocked down?")]
		public bool CanKnockdown { get; set; } = true;

		/// <summary>
		/// The default of 0 gives no ignore window after recovery.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("Duration to ignore knockdown after being knocked down.")]
		public float KnockdownPostRecoveryIgnoreDuration { get; set; } = 0.0f;

		/// <summary>
		/// GrabReach on one character is tested against GrabZone on another. Both default to zero,
		/// so any class that grabs or is grabbed must set them.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("The two axis of the ellipse that must touch another Character's GrabZone to perform an auto grab.")]
		public Vector2 GrabReach { get; set; } = Vector2.Zero;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("The two axis of the ellipse that must be touched by another Character's GrabReach for that Character to perform an auto grab on this.")]
		public Vector2 GrabZone { get; set; } = Vector2.Zero;

		/// <summary>
		/// Default spacing of 37 units along X and -0.1 along the second axis between grabber and
		/// victim pivots.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("Pivot to pivot distance between Grabber and Victim.")]
		public Vector2 GrabVictimOffset { get; set; } = new Vector2(37.0f, -0.1f);

		/// <summary>
		/// Unlike its neighbours, this has no GameObjectAttributes.
		/// </summary>
		protected bool IsEquipmentVulnerable { get; set; } = true;

		/// <summary>
		/// A runtime switch. HasPermanentArmor below is the class-scope setting.
		/// </summary>
		public bool HasArmor { get; set; } = false;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Combat")]
		[Description("Does this character take all hits as if they have armor? Useful for heavily armored vehicles or characters that shouldn't have knockdown/hurt reactions/etc.")]
		public bool HasPermanentArmor { get; set; } = false;

		public bool HasArmorNoKO { get; set; } = false;

		/// <summary>
		/// Both sides of grabbing default to off, so a class must turn them on explicitly.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("")]
		public bool CanGrab { get; set; } = false;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("")]
		public bool CanBeGrabbed { get; set; } = false;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("")]
		public Vector2 TossedScalePivotOffset { get; set; } = Vector2.Zero;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("")]
		public bool ApplyPushbackOnKO { get; set; } = false;

		/// <summary>
		/// The initializer reads GameSettings.Singleton each time a Character is built, so the
		/// singleton must exist before the first character is constructed.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("")]
		public Engine.Types.Range VulnerabilityBoxDepth { get; set; } = GameSettings.Singleton.DefaultVulnerabilityDepth;

		/// <summary>
		/// Four bounce impulses: ground and thrown, each split into horizontal and vertical.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("")]
		public Impulse GroundHorizontalBounce { get; set; } = new Impulse(100.0f, 200.0f);

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("")]
		public Impulse GroundVerticalBounce { get; set; } = new Impulse(100.0f, 0.0f);

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("")]
		public Impulse ThrownBounceHorizontalBounce { get; set; } = new Impulse(250.0f, 100.0f);

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("")]
		public Impulse ThrownBounceVerticalBounce { get; set; } = new Impulse(200.0f, 0.0f);

		/// <summary>
		/// Both factors default to 1.0, which leaves pushback speed and hurt duration unchanged.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("Multiplier for the speed of the pushback applied to this Character when hurt.")]
		public float PushbackSpeedFactor { get; set; } = 1.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_COMBAT)]
		[Description("Multiplier for the duration of the hurt/hitstun applied to this Character when hurt.")]
		public float HurtDurationFactor { get; set; } = 1.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VFX)]
		[Description("")]
		public float HitSparkWallOffsetZ { get; set; } = 38.0f;

		/// <summary>
		/// ActorPath restricts the path to ParticleFX assets under FX. The same applies to
		/// DeathFXPath.
		/// </summary>
		[ActorPath("FX", typeof(Engine.Graphics.ParticleFX))]
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VFX)]
		[Description("The effect to spawn when this character dies, before the death animation and death fx.")]
		public string PreDeathFXPath { get; set; } = "";

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VFX)]
		[Description("Should the particle effect adhere to the dying actor's flip? (for directional deaths)")]
		public bool PreDeathFXInheritFlip { get; set; } = false;

		/// <summary>
		/// With no initializer this starts at 0.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VFX)]
		[Description("Duration that the pre-death effect takes before death happens.")]
		public float PreDeathDuration { get; set; }

		[ActorPath("FX", typeof(Engine.Graphics.ParticleFX))]
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VFX)]
		[Description("The effect to spawn when this character dies.")]
		public string DeathFXPath { get; set; } = "";

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VFX)]
		[Description("Should the particle effect adhere to the dying actor's flip? (for directional deaths)")]
		public bool DeathFXInheritFlip { get; set; } = false;

		/// <summary>
		/// RunAnim defaults to "Run". TurnAnim and VehicleRunStartAnim are default-constructed
		/// AnimationIDs with no name given.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_ANIMATION)]
		[Description("")]
		public AnimationID RunAnim { get; set; } = new AnimationID("Run");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_ANIMATION)]
		[Description("")]
		public AnimationID TurnAnim { get; set; } = new AnimationID();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_ANIMATION)]
		[Description("")]
		public AnimationID VehicleRunStartAnim { get; set; } = new AnimationID();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_ANIMATION)]
		[Description("")]
		public AnimationID VehicleRunAnim { get; set; } = new AnimationID("CheapskaterunLoop");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_ANIMATION)]
		[Description("")]
		public AnimationID VehicleRunToIdleAnim { get; set; } = new AnimationID("CheapskaterunEnd");

		/// <summary>
		/// If acceleration is applied per second, walking reaches 90 after 90/1440 = 0.0625 s, and
		/// running reaches 180 after 180/1440 = 0.125 s.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_MOVEMENT)]
		[Description("Maximum walk speed.")]
		public float WalkSpeed { get; set; } = 90.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_MOVEMENT)]
		[Description("Walk acceleration to reach maximum walk speed.")]
		public float WalkAcceleration { get; set; } = 1440.0f;

		/// <summary>
		/// A class-wide permission. _cameraCollisionsEnabledBeforeHit is separate per-instance
		/// state.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_MOVEMENT)]
		[Description("Can ever collide with camera")]
		public bool CanCollideWithCamera { get; set; } = true;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_MOVEMENT)]
		[Description("Maximum run/sprint speed.")]
		public float RunSpeed { get; set; } = 180.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_MOVEMENT)]
		[Description("Run/sprint acceleration to reach maximum run speed.")]
		public float RunAcceleration { get; set; } = 1440.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_SOUND)]
		[Description("")]
		public SoundID HurtSound { get; set; } = new SoundID("");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_SOUND)]
		[Description("")]
		public SoundID KnockdownSound { get; set; } = new SoundID("");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_SOUND)]
		[Description("")]
		public SoundID BounceSound { get; set; } = new SoundID("");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_SOUND)]
		[Description("The sound to play when the character is hit, and that hit takes it from Alive to KO")]
		public SoundID DeathSound { get; set; } = new SoundID("");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_SOUND)]
		[Description("")]
		public SoundID BlockSound { get; set; } = new SoundID("");

		/// <summary>
		/// Each instance starts with its own empty list, so adding pairs to one character does not
		/// affect another.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_ANIMATION)]
		[Description("Character animation pairing with Equipment animation")]
		public List<StringPair> EquipmentAnimationPairs { get; set; } = new List<StringPair>();

		/// <summary>
		/// Plain runtime switches with no editor attributes. Both default to true.
		/// </summary>
		public bool CanDoDamage { get; set; } = true;

		public bool CanBeExplodingEnemy { get; set; } = true;

		/// <summary>
		/// Static and shared by every character. They are assigned once in the static constructor
		/// with default SoundIDs.
		/// </summary>
		private static readonly SoundID CHEAPSKATE_ROLL_SND;
		private static readonly SoundID FLYING_CHEAPSKATE_ROLL_SND;

		/// <summary>
		/// readonly fixes only the reference. The dictionary is public and shared by every
		/// Character, so any code that adds entries changes the result for all vehicles of that
		/// type.
		/// </summary>
		public static readonly Dictionary<VehicleType, VehicleAnimationInfo> VEHICILE_ANIM_INFOS;

		/// <summary>
		/// The vehicle table starts empty: a vehicle type with no entry gets no vehicle animations
		/// or sparks, as the lookups allow.
		/// </summary>
		static Character()
		{
			// The runtime runs the static constructor once, before any Character is created or
			// these statics are first read.
			CHEAPSKATE_ROLL_SND = new SoundID();
			FLYING_CHEAPSKATE_ROLL_SND = new SoundID();
			VEHICILE_ANIM_INFOS = new Dictionary<VehicleType, VehicleAnimationInfo>();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Subclasses define what counts as each state.
		/// </summary>
		public abstract bool IsInStateHurt { get; }

		public abstract bool IsInStateKO { get; }

		public abstract bool IsInStateKnockdown { get; }

		public abstract bool IsJumping { get; }

		/// <summary>
		/// Paired with WallSplat: the query says whether a wall splat may happen, and WallSplat
		/// carries it out.
		/// </summary>
		protected abstract bool CanWallSplat { get; }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VFX)]
		[Description("Whether this class has a shadow or not.")]
		public bool HasShadow
		{
			// Reads only the stored flag.
			get { return _hasShadow; }
			set
			{
				// Store first, then call ToggleShadow with the same value. Writing _hasShadow
				// directly would skip that call.
				_hasShadow = value;
				ToggleShadow(value);
			}
		}

		/// <summary>
		/// Instance-scope handles, set per placed object: a pickup to drop and an object to trigger
		/// when this character dies.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_REWARD)]
		[Description("Instanciated Pickup to drop when this Object dies/breaks")]
		public CalteRia.GameObject.GameObjectHandle PickupToDropHandle { get; set; } = new CalteRia.GameObject.GameObjectHandle();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_REWARD)]
		[Description("Instanciated object to trigger when this Object dies/breaks")]
		public CalteRia.GameObject.GameObjectHandle DeathTriggerHandle { get; set; } = new CalteRia.GameObject.GameObjectHandle();

		/// <summary>
		/// A per-instance offset for reward placement, starting at zero.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_REWARD)]
		[Description("If snapping is enabled, allow offsetting")]
		public Vector3 SnapRewardOffset { get; set; } = Vector3.Zero;
		#endregion

		#region Constructors
		/// <summary>
		/// Field and property initializers run before this body, so HP bounds set here replace any
		/// base values. With MaxHP 1, a single point of HP is the default until a subclass raises
		/// it.
		/// </summary>
		public Character()
		{
			MinHP = 0;
			MaxHP = 1;

			// Hurt does not grant invulnerability or blinking by default.
			// KnockdownGrantInvulnerability is the separate class-scope setting for knockdowns.
			_damageTaker.InvulnerableOnHurt = false;
			_damageTaker.BlinkWhenInvulnerable = false;
		}
		#endregion

		#region Import/Export
		#endregion

		#region Methods
		/// <summary>
		/// Abstract, so each concrete character must provide its own wall-splat behaviour.
		/// </summary>
		protected abstract void WallSplat();
		#endregion
	}
}
