/*
 * Base for enemies that enter a level through a configurable entrance and then fight around a
 * player's combat ring. Two state machines run side by side. _fsmSpawn tracks the entrance:
 * waiting for a camera block, waiting for a trigger, spawning, combat and despawning. The
 * inherited _fsm holds the combat states, and each spawn state mostly decides which combat state
 * to start. Init resolves animations and attack data, Reset rebuilds an optional
 * AnimatedSpawnCoordinator and calls InitState, and the tick methods advance _fsmSpawn after the
 * base machine. In combat, Idle, Roaming and Seeking get a ring slot and token from the target
 * player, move to the slot or a buzz position, and pick an attack, grab or counter. The authority
 * drives transitions, and the packet methods replicate the spawn state and a seek-position flag.
 */
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Playfield;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Types;
using Paris.Game;
using Paris.Game.Combat;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using CalteRia.System.Networking;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using CalteRia.Game.Data;
using Paris.System.Input;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor;

/// <summary>
/// Abstract. _defaultAttack, _attack2, _attackFinisher, _meleeAttack and _counterPunchAttack are
/// never assigned in this class, yet the combat states read them. A subclass must fill the ones its
/// reachable states use. The virtual capability properties (CanCharge, CanCounterPunch, CanFall,
/// CanStepJump and others) let subclasses opt into or out of behaviour without touching the states.
/// </summary>
public abstract class EnemySpawn : Enemy
{
    /// <summary>
    /// Entrance lifecycle held by _fsmSpawn. InitState starts in WaitForCamBlock only for the
    /// CamBlockTrigger trigger, and an Activate message moves it on through StartCamBlock.
    /// WaitingToSpawn poses the enemy and waits for its trigger. Spawning hands control to the
    /// combat state chosen by Strategy. Combat is the steady state, and Despawning ends the
    /// instance.
    /// </summary>
    protected enum EnemySpawnState
    {
        WaitForCamBlock,
        StartCamBlock,
        WaitingToSpawn,
        Spawning,
        Combat,
        Despawning,
        Count,
    }
    /// <summary>
    /// Combat states added to the same _fsm as the base EnemyState values (the code switches
    /// between both with byte casts), so the two sets of numbers must not overlap.
    /// </summary>
    protected enum EnemySpawnCombatState
    {
        /// <summary>
        /// Numbering starts at 18. Any EnemyState value of 18 or above would share a number with
        /// these states in _fsm.
        /// </summary>
        Inactive = 18,
        RunIn,
        WalkInDownwards,
        JumpKick,
        GroundPound,
        Pending,
        Roaming,
        Seeking,
        Scatter,
        Grab,
        GrabRemote,
        KnockdownFallNoHit,
        AttackDefault,
        Attack2,
        AttackFinisher,
        CounterAttack,
        QuickMeleeAttack,
        Blocking,
        Retreating,
        JumpToPosition,
        Appear,
        FallBlimp,
        Custom
    }
    /// <summary>
    /// Retreat makes OnAttackEnd hop away after an attack chain when fully on screen. Jumper makes
    /// Idle and Pending start a jump on every tick the enemy is on the ground.
    /// </summary>
    public enum SpecificBehaviorType
    {
        None,
        Retreat,
        Jumper
    }
    /// <summary>
    /// Chosen per instance. SpawnStateWaitingToSpawn sets up the pose for it, that state's Tick
    /// decides when the trigger fires, and SpawnStateSpawning maps the strategy to a combat state.
    /// KatanaDownStab, MouserHopIn and KunaiJumpThrow call into specific subclasses and fall back
    /// to RunIn for any other class. RunInDynamite and RunInBlockAndWait fall back to Pending.
    /// </summary>
    public enum SpawnStrategy
    {
        None = 0,
        Wait,
        Fall,
        FallInPlace,
        FallInPlaceBlimp,
        KnockdownInPlace,
        RunIn,
        RunInJumpKick,
        GroundPound,
        KatanaDownStab,
        MouserHooked,
        RunInDynamite,
        RunInCharge,
        Jump,
        RunInAttack,
        RunInShoot,
        RunInWait,
        WaitAndWalkInDownwards,
        JumpToPosition,
        JumpToPositionAndAttack,
        JumpThroughToPosition,
        WaitAndAttack,
        WaitAndWalkInDownwardsAndAttack,
        RunInUpward,
        RunInBlockAndWait,
        Appear,
        MouserHopIn,
        KunaiJumpThrow,
        KunaiJumpToPositionThrow,
        Billboard,
        KiteIn,
        StoneWarriorJumpFromPit,
        SpawnAnimWithCoordinator,
        ChargeImmediateFromSpawn,
    }
    /// <summary>
    /// None deactivates the enemy at once when Despawning starts. JumpAway plays the fall animation
    /// with the body disabled and rises until off screen.
    /// </summary>
    public enum DespawnStrategy
    {
        None,
        JumpAway
    }

    /// <summary>
    /// CameraView: the authority spawns once the strategy's reference point is in the camera zone.
    /// PlayedAnimationInView: the spawn animation stays paused until the enemy is on screen, and
    /// spawning follows when it finishes. CamBlockTrigger: waits for an Activate message. Custom:
    /// nothing in WaitingToSpawn advances the enemy, so outside code such as ForceSpawn must.
    /// </summary>
    public enum SpawnTrigger
    {
        CameraView,
        PlayedAnimationInView,
        CamBlockTrigger,
        Custom
    }

    /// <summary>
    /// Seconds between slot requests in CheckCombatRingSlot. The timer is zeroed early when a slot
    /// on our target's ring is released, and every tick while a seeking enemy's collision box is
    /// not fully inside the camera zone.
    /// </summary>
    private const float COMBAT_SLOT_CHECK_DELAY = 1.0f;
    /// <summary>
    /// Minimum horizontal gap before Idle, Blocking and Seeking turn toward the target, so an enemy
    /// nearly on top of the target does not flip its facing on every small crossing.
    /// </summary>
    protected const float MIN_DISTANCE_BEFORE_FACE_CHANGE = 8.0f;
    /// <summary>
    /// Besides Seeking, SpawnStateDespawning uses this as the ramp-up time for the JumpAway rise
    /// speed.
    /// </summary>
    private const float SEEK_ANGLE_THRESHOLD_PERIOD = 0.3f; // seconds; used to prevent jitter when chasing enemy is too close to goal (falling back or jittering)
    /// <summary>
    /// Property grid categories for class-wide and per-instance spawn settings.
    /// </summary>
    protected const string CATEGORY_CLASS_SPAWN = "Class - Spawn";
    protected const string CATEGORY_INSTANCE_SPAWN = "Instance - Spawn";

    /// <summary>
    /// Used while HowToPlayMagnetized: a random 0.05 to 0.15 s caps the Idle distance-check timer,
    /// replacing the longer DistanceCheckTime wait when smaller, so a tutorial enemy re-evaluates
    /// quickly.
    /// </summary>
    protected static readonly Range HOW_TO_PLAY_MAGNETIZED_DISTANCE_CHECK_TIME = new Range(0.05f, 0.15f);

    /// <summary>
    /// Attack data used by the combat states. Init looks up the jump kick and ground pound attacks
    /// outside editor mode, and _kiteAttack only for KiteIn. StateAttackDefault, StateAttack2,
    /// StateAttackFinisher, StateCounterAttack and StateQuickMeleeAttack each install one of the
    /// others as the current attack.
    /// </summary>
    protected EnemyAttackStats _defaultAttack;
    protected EnemyAttackStats _attack2;
    protected EnemyAttackStats _attackFinisher;
    protected EnemyAttackStats _jumpKickAttack;
    protected EnemyAttackStats _groundPoundAttack;
    protected EnemyAttackStats _counterPunchAttack;
    protected EnemyAttackStats _meleeAttack;
    protected ProjectileAttackStats _kiteAttack;

    /// <summary>
    /// Ticked after the base machine in PreTick, Tick and PostTick. AddStates registers its states,
    /// and WritePacketInternal sends its current state whenever it has changed.
    /// </summary>
    protected FSM _fsmSpawn = new FSM();
    /// <summary>
    /// Read only by Reset. It becomes the data path 2d\Actor2d\ plus this value, and an empty value
    /// means no coordinator is created.
    /// </summary>
    protected string _spawnCoordinatorPath = "";

    /// <summary>
    /// Read by InitState to pick the first spawn state, and by SpawnStateWaitingToSpawn's Tick to
    /// decide what ends the wait.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("")]
    public SpawnTrigger Trigger { get; set; } = SpawnTrigger.CameraView;

    /// <summary>
    /// With the default Wait, the enemy stays where it is placed until its trigger fires.
    /// SpawnStateCombat then starts it in Pending.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("Strategy when spawned")]
    public SpawnStrategy Strategy { get; set; } = SpawnStrategy.Wait;

    /// <summary>
    /// Consulted only while InSpawnProcess; see CanCurrentlyBeGrabbed.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("Can be grabbed while spawning")]
    public bool CanBeGrabbedWhenSpawning { get; set; } = true;

    /// <summary>
    /// When set, StateRunIn moves with WalkSpeed and WalkAcceleration instead of RunSpeed and
    /// RunAcceleration. The run animation still comes from GetRunAnim.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("Run in strategy use walk speed")]
    public bool RunInUseWalkSpeed { get; set; } = false;

    /// <summary>
    /// GetRunAnim returns it only while the RunIn combat state is active and the ID is not empty.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("Run in animation override when spawned")]
    public AnimationID RunInAnimOverride { get; set; } = new();

    /// <summary>
    /// GetIdleAnim returns it only for the RunInWait strategy while still in RunIn, which covers
    /// the wait after reaching the run-in destination.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("Run in wait animation override when spawned")]
    public AnimationID RunInWaitAnimOverride { get; set; } = new();

    /// <summary>
    /// Copied into OverrideRenderPriority while in WaitForCamBlock, and in WaitingToSpawn outside
    /// the editor. Both destructors clear the override.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("Spawn render priority. Overrides class render priority.")]
    public RenderPriorityID SpawnInstanceRenderPriority { get; set; } = new();

    /// <summary>
    /// Played in WaitForCamBlock and for the Wait family of strategies. With CamBlockTrigger,
    /// editor-mode InitState checks its first frame width. The Activate handler looks for the
    /// current animation name with Start appended.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("Animation to be played while inactive.")]
    public AnimationID SpawnAnimation { get; set; } = new();

    /// <summary>
    /// Only used when IsValid. On arrival StateWalkInDownwards plays it once and hands over to
    /// combat only after it finishes.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("Animation to be played after reaching the downwards destination with the spawn strategy Wait And Walk In Downwards.")]
    public AnimationID PostWalkInDownwardsAnimation { get; set; } = new();

    /// <summary>
    /// Played in WaitingToSpawn for JumpThroughToPosition, and kept during the whole airborne part
    /// of the jump.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_SPAWN)]
    [DescriptionAttribute("For JumpThroughToPosition spawn strategy")]
    public AnimationID JumpThroughJumpAnimation { get; set; } = new("SpawnfrontwindowJump");

    /// <summary>
    /// Played on landing by StateJumpToPosition; Idle follows when it finishes.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_SPAWN)]
    [DescriptionAttribute("For JumpThroughToPosition spawn strategy")]
    public AnimationID JumpThroughLandAnimation { get; set; } = new("SpawnfrontwindowLand");

    /// <summary>
    /// Played by StateAppear on entry; on authority, Pending follows when it finishes.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_SPAWN)]
    [DescriptionAttribute("For Appear spawn strategy")]
    public AnimationID AppearAnimation { get; set; } = new();

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_SPAWN)]
    [DescriptionAttribute("")]
    public bool CanAcquireGrabSlot { get; set; } = true;

    /// <summary>
    /// Set by Despawn(DespawnStrategy) just before Despawn, because the Despawning constructor
    /// reads it. Reset puts it back to None.
    /// </summary>
    public DespawnStrategy CurrentDespawnStrategy { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("")]
    public SpecificBehaviorType SpecificBehavior { get; set; }

    /// <summary>
    /// With WeightGrab, sets the chance that Idle's constructor sets _preferGrabSlot: WeightGrab /
    /// (WeightAttack + WeightGrab). Weights 1 and 1 give 0.5, and weights 3 and 1 give 0.25. A
    /// total of 0 never prefers grabbing.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("Weight of the Normal attack when selecting the next attack to do.")]
    public int WeightAttack { get; set; } = 1;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("Weight of the Grab attack when selecting the next attack to do.")]
    public int WeightGrab { get; set; } = 1;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("")]
    public float GrabDuration { get; set; } = 2.0f;

    /// <summary>
    /// StateRetreating applies Speed against the facing direction on X and sets Deceleration as the
    /// X acceleration. RetreatVerticalSpeed is the starting Z speed.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("")]
    public Impulse RetreatHorizontalImpulse { get; set; } = new(200f, 10f);
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("")]
    public float RetreatVerticalSpeed { get; set; } = 200f;

    /// <summary>
    /// Zero disables the jump kick check in Seeking entirely.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("Chance to do a jump kick when seeking a target that is too far. Tested once when target is in reach to the jump kick, and reset after a normal melee attack is made.")]
    public float JumpKickChance { get; set; }

    /// <summary>
    /// Idle draws a new wait from this range on entry and each time a distance check passes.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("Range of time to wait between checks to see if this enemy should stay put or move.")]
    public Range DistanceCheckTime { get; set; } = new Range(0.5f, 1f);

    /// <summary>
    /// OnAttackEnd chains into NextStationaryAttack only while _consecutiveAttackCount is below
    /// this. The AttackDefault and QuickMeleeAttack constructors raise the count, Attack2 and
    /// AttackFinisher do not, and it returns to 0 when a chain ends.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("")]
    public int MaxConsecutiveAttacks { get; set; } = 3;

    /// <summary>
    /// StateRunIn uses RunInDistanceInstance when positive, otherwise RunInJumpKickDistance for
    /// RunInJumpKick, otherwise this value.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("When using the Run In spawn strategy, the distance from the edge of the screen the enemy will run inside the screen. See also RunInDistanceInstance.")]
    public float RunInDistance { get; set; } = 160f;
    /// <summary>
    /// Zero or less means the class values apply.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("Instance-specific value for RunInDistance or RunInJumpKickDistance.")]
    public float RunInDistanceInstance { get; set; } = 0f;
    /// <summary>
    /// RepositionForRunIn places the pivot this far beyond the camera edge when positive.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("Run in strategy's starting offset offscreen (distance from screen edge & pivot). 0 means using frame rect to position just outside view.")]
    public float RunInOffscreenDistance { get; set; } = 0f;

    /// <summary>
    /// Per-difficulty delay, picked with GameInfo's DifficultySetting, that StateBlocking waits
    /// before turning to a target that moved behind it.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("Time to wait when the enemy is blocking and wants to turn around to face its target.")]
    public DifficultyFloat BlockingWaitToFaceDuration { get; set; } = new DifficultyFloat(1f, 0.75f, 0.5f);

    /// <summary>
    /// StateRunIn loads this into _localTimer on entry, but counts it down only after the
    /// destination is reached.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("When using the Run In Wait spawn strategy, the amount of time to wait.")]
    public float RunInWaitTime { get; set; } = 3f;

    /// <summary>
    /// StateWalkInDownwards adds this to the current Y to get its seek destination; Billboard
    /// spawns use it too.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("When using the Wait And Walk In Downwards spawn strategy, the distance to walk.")]
    public float WaitAndWalkInDownwardsDistance { get; set; } = 100f;

    // Refer to JumpToPositionAngleHorizontal.
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("When using the Jump To Position spawn strategy, the angle, in degrees, at which the speed impulse is applied, vertically. 0 is straight in front, with 90 being directly up. See JumpToPositionSpeed.")]
    public float JumpToPositionAngleVertical { get; set; } = 45f;
    /// <summary>
    /// StateJumpToPosition combines this with JumpToPositionAngleVertical into the launch
    /// direction; the arithmetic is traced there.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("When using the Jump To Position spawn strategy, the angle, in degrees, at which the speed impulse is applied, horizontally. 0 is straight in front (X axis), 90 is only in Y, straight down. See JumpToPositionSpeed.")]
    public float JumpToPositionAngleHorizontal { get; set; } = 0f;
    /// <summary>
    /// Length of the launch velocity; StateJumpToPosition also keeps its horizontal parts as the
    /// horizontal speed cap.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("When using the Jump To Position spawn strategy, the speed applied to the enemy at the angle specified in JumpToPositionAngleVertical & JumpToPositionAngleHorizontal.")]
    public float JumpToPositionSpeed { get; set; } = 250f;

    /// <summary>
    /// StateGroundPound sets Z speed to the negated GroundPoundInitialSpeed, Z acceleration to
    /// GroundPoundAcceleration and Z max speed to the negated GroundPoundMaxSpeed when the attack
    /// reaches Delivery.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("Initial falling speed of the Ground Pound spawning strategy.")]
    public float GroundPoundInitialSpeed { get; set; } = 500f;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("Acceleration of Ground Pound spawning strategy.")]
    public float GroundPoundAcceleration { get; set; } = 2000f;
    /// <summary>
    /// Added to Z in WaitingToSpawn outside the editor, so the enemy starts this far above its
    /// placed position.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("Initial height of the Ground Pound spawning strategy.")]
    public float GroundPoundInitialHeight { get; set; } = 106f;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("Max falling speed of the Ground Pound spawning strategy.")]
    public float GroundPoundMaxSpeed { get; set; } = 1500f;
    /// <summary>
    /// Offset by Position before use and drawn in yellow in the editor when selected. The default
    /// is 240 by 120 centred on the enemy, covering X from -120 to 120 and Y from -60 to 60 around
    /// it.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("Instance-specific 2d zone (no height) into which the enemy will check for a Player and do a Ground Pound at that Player's position; if no player found, does the Ground Pound at the initial position.")]
    public Rectangle GroundPoundZone { get; set; } = new Rectangle(-120, -60, 240, 120);

    /// <summary>
    /// Used instead of RunInDistance for RunInJumpKick unless RunInDistanceInstance is positive.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("When using the Run In Jump Kick spawn strategy, the distance from the edge of the screen the enemy will run inside the screen.")]
    public float RunInJumpKickDistance { get; set; } = 50f;

    /// <summary>
    /// When Deceleration is 0, StateJumpKick caps horizontal speed at the launch speed. Otherwise
    /// the horizontal max speed is 0 and Deceleration becomes the X and Y acceleration.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("The horizontal speed + deceleration used when doing a Jump Kick.")]
    public Impulse JumpKickHorizontalImpulse { get; set; } = new(300f, 0);
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("The vertical speed used when doing a Jump Kick. Gravity is used for deceleration.")]
    public float JumpKickVerticalSpeed { get; set; } = 240;

    /// <summary>
    /// Rolled in Idle or Seeking when FindCounterPunchVictim finds a diving player, at most once
    /// until _hasTriedToCounterAttack is cleared by the AttackDefault or JumpKick destructor.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("")]
    public float CounterAttackChance { get; set; } = 0.25f;
    /// <summary>
    /// Rolled in Seeking only after TryQuickMeleeAttack has already taken a token; a failed roll
    /// hands the token back.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_AI)]
    [DescriptionAttribute("Change to attack when any player passes nearby while enemy is Seeking.")]
    public DifficultyFloat OpportunityAttackChance { get; set; } = new DifficultyFloat(0.25f, 0.5f, 0.75f);
    /// <summary>
    /// On arriving at a buzz position, Seeking raises the attack cooldown to at least a random
    /// value in this range times CurrentAttackCooldownFactor, unless HowToPlayMagnetized.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_COMBAT)]
    [DescriptionAttribute("Minimum delay (in sec) before the enemy can move to attack after buzz.")]
    public Range AttackCooldownMinAfterBuzz { get; set; } = new Range(0.5f, 1.5f);
    /// <summary>
    /// Init resolves these animation IDs against Animator. StartGrab plays GrabOverlayAnim at
    /// GrabOverlayOffset only when its ID resolves to a non-negative index.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_ANIMATION)]
    [DescriptionAttribute("")]
    public AnimationID GrabAnim { get; set; } = new("Hold");
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_ANIMATION)]
    [DescriptionAttribute("")]
    public AnimationID GrabOverlayAnim { get; set; } = new("HoldArms");
    /// <summary>
    /// StateKO plays this only when GameSettings enables enemy death animations and the animator
    /// has it; otherwise the enemy blinks before despawning.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_ANIMATION)]
    [DescriptionAttribute("")]
    public AnimationID DeathAnim { get; set; } = new("Death");
    /// <summary>
    /// StateBlocking plays Start, then Loop, then End. Any of the three may be empty, and the state
    /// then skips the missing steps.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_ANIMATION)]
    [DescriptionAttribute("")]
    public AnimationID BlockStartAnim { get; set; } = new();
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_ANIMATION)]
    [DescriptionAttribute("")]
    public AnimationID BlockLoopAnim { get; set; } = new();
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_ANIMATION)]
    [DescriptionAttribute("")]
    public AnimationID BlockEndAnim { get; set; } = new();

    /// <summary>
    /// Editor-facing wrapper over _spawnCoordinatorPath. Changing it has no effect until the next
    /// Reset, and even then an existing, undisposed coordinator is kept.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [CategoryAttribute(CATEGORY_INSTANCE_SPAWN)]
    [DescriptionAttribute("")]
    [ActorPath("Enemy\\SpawnCoordinator", typeof(AnimatedSpawnCoordinator))]
    public string AnimatedSpawnCoordinatorPath
    {
        get => _spawnCoordinatorPath;
        set => _spawnCoordinatorPath = value;
    }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [CategoryAttribute(CATEGORY_CLASS_ANIMATION)]
    [DescriptionAttribute("")]
    public Vector3 GrabOverlayOffset { get; set; } = new(0f, 0.2f, 0.2f);

    /// <summary>
    /// False in a tutorial that forbids moving or with the IgnoreCombatRing cheat on.
    /// CheckCombatRingSlot then reports success without requesting a slot, and Pending goes to Idle
    /// instead of Roaming.
    /// </summary>
    protected virtual bool CanAcquireCombatRingSlot => (!HowToPlayActive || HowToPlayCanMove) && !CheatManager.Singleton.IsActive((int)CheatType.IgnoreCombatRing);
    /// <summary>
    /// When false, Seeking skips its check that aborts to Idle on a sharp change of direction.
    /// </summary>
    protected virtual bool UseSeekDestinationAngleThresholdAbort => true;
    public override bool CanBeCheatKilled => _fsmSpawn.IsInState((byte)EnemySpawnState.Combat);
    public override bool CanDespawnOutsideAutoScroll => base.CanDespawnOutsideAutoScroll && _fsmSpawn.IsInState((byte)EnemySpawnState.Combat);
    protected override bool CanWallSplat => true;
    protected virtual bool CanFall => true;
    protected virtual bool CanStepJump => true;
    protected virtual bool CanCounterPunch => false;
    protected bool IsInCounterAttack => _fsm.IsInState((byte)EnemySpawnCombatState.CounterAttack);
    /// <summary>
    /// Counter attacks and the run-in attack skip the token request in TryStartAttack.
    /// </summary>
    protected override bool NeedsTokenToAttack => !IsInCounterAttack && !_isRunInAttack;
    /// <summary>
    /// True only when the current slot is a Grab slot, which CheckCombatRingSlot can get only while
    /// _preferGrabSlot is set or the subclass's slot types include Grab.
    /// </summary>
    protected bool WantsToGrab => CombatRingSlot != null && CombatRingSlot.Type == CombatRingSlotType.Grab;
    protected override bool IsNextStateAnAttackState => _fsm.NextState == (byte)EnemySpawnCombatState.AttackDefault || _fsm.NextState == (byte)EnemySpawnCombatState.Attack2 || _fsm.NextState == (byte)EnemySpawnCombatState.AttackFinisher;
    /// <summary>
    /// A KiteIn enemy starts below the ground (Z -120) and rises, so it cannot die in pits until it
    /// reaches Combat.
    /// </summary>
    public override bool CanDieInPits => base.CanDieInPits && (Strategy != SpawnStrategy.KiteIn || _fsmSpawn.IsInState((byte)EnemySpawnState.Combat));
    protected virtual bool BuzzOnAttackNotReady => true;
    /// <summary>
    /// Blocking may end once the enemy can attack again and the target is not in the middle of an
    /// attack; only the authority decides this.
    /// </summary>
    protected virtual bool ShouldFinishBlock => HasAuthority && IsReadyToAttack && (Target == null || Target.CurrentAttack == null);
    protected override bool IgnoreReplicatedAnimator => base.IgnoreReplicatedAnimator || _fsmSpawn.IsInState((byte)EnemySpawnState.Combat);
    public override bool ShouldNotifyDespawn => false;
    /// <summary>
    /// &amp;&amp; binds tighter than ||: a spawn state change counts only when replication is
    /// allowed, while a pending seek-position flag or a base reason counts on its own.
    /// </summary>
    public override bool ShouldUpdateNetwork => CanReplicate && _fsmSpawn.HasChanged || _replicateClientGetLocalSeekPosition || base.ShouldUpdateNetwork;
    /// <summary>
    /// Every spawn state except Combat and Despawning.
    /// </summary>
    private bool InSpawnProcess => _fsmSpawn.IsInState((byte)EnemySpawnState.WaitForCamBlock) || _fsmSpawn.IsInState((byte)EnemySpawnState.StartCamBlock) || _fsmSpawn.IsInState((byte)EnemySpawnState.Spawning) || _fsmSpawn.IsInState((byte)EnemySpawnState.WaitingToSpawn);
    /// <summary>
    /// During the entrance, grabs are allowed only when CanBeGrabbedWhenSpawning is set.
    /// </summary>
    public override bool CanCurrentlyBeGrabbed => base.CanCurrentlyBeGrabbed && (!InSpawnProcess || CanBeGrabbedWhenSpawning);
    public override bool CanBeTargeted => base.CanBeTargeted && !_fsm.IsInState((byte)EnemySpawnCombatState.Inactive);
    /// <summary>
    /// Ground pound and jump-to-position count as jumps for callers, besides the base jump states.
    /// </summary>
    public override bool IsJumping => base.IsJumping || _fsm.IsInState((byte)EnemySpawnCombatState.GroundPound) || _fsm.IsInState((byte)EnemySpawnCombatState.JumpToPosition);
    protected virtual bool CanFaceTarget => Target != null;
    protected virtual bool CanReachSeekDestination => true;
    protected virtual bool ShouldFaceSeekMovement => true;
    protected override bool CanStepHop => true;
    protected virtual bool CanCharge => false;
    public override bool IsDespawning => _fsmSpawn.IsInState((byte)EnemySpawnState.Despawning);
    public override bool IgnoreReplicatedPosition => base.IgnoreReplicatedPosition || _fsm.IsInState((byte)EnemySpawnCombatState.JumpToPosition);

    /// <summary>
    /// In the editor the coordinator is dragged along, kept at Position plus its Offset. At runtime
    /// moving the enemy leaves the coordinator where it is.
    /// </summary>
    public override Vector3 Position
    {
        get => base.Position;
        set
        {
            base.Position = value;
            if (ContextManager.Singleton.EditorMode && _spawnCoordinator != null)
            {
                _spawnCoordinator.Position = Position + _spawnCoordinator.Offset;
            }
        }
    }

    public override string Name
    {
        get => base.Name;
        set => base.Name = value;
    }

    /// <summary>
    /// Ranks 2 and 3 replace the caller's priority flag with Rank2IsAggressive or
    /// Rank3IsAggressive, and other ranks keep the argument. For example, a Rank 3 enemy with
    /// Rank3IsAggressive false turns a priority grab request from TryStartGrabTarget into a normal
    /// one. Returns false with no slot, so no token is asked for without a ring to return it to.
    /// </summary>
    protected virtual bool RequestSlotToken(bool isPriorityRequest = false)
    {
        if (CombatRingSlot == null)
        {
            return false;
        }

        switch (Rank)
        {
            case 2:
                isPriorityRequest = Rank2IsAggressive;
                break;
            case 3:
                isPriorityRequest = Rank3IsAggressive;
                break;
        }

        return CombatRingSlot.Ring.RequestToken(this, isPriorityRequest);
    }
    /// <summary>
    /// Same rank override as RequestSlotToken, but asks the given player's own ring and needs no
    /// slot.
    /// </summary>
    protected virtual bool RequestPlayerToken(Player player, bool isPriorityRequest = false)
    {
        if (player == null)
        {
            return false;
        }
        switch (Rank)
        {
            case 2:
                isPriorityRequest = Rank2IsAggressive;
                break;
            case 3:
                isPriorityRequest = Rank3IsAggressive;
                break;
        }

        return player.CombatRing.RequestToken(this, isPriorityRequest);
    }

    /// <summary>
    /// Neither vacuuming nor dive-kick ground hits reach an enemy that is Inactive or still in its
    /// entrance.
    /// </summary>
    public override bool CanBeVacuumTarget => base.CanBeVacuumTarget && !_fsm.IsInState((byte)EnemySpawnCombatState.Inactive) && !InSpawnProcess;
    public override bool CanBeGroundHitByDiveKick => base.CanBeGroundHitByDiveKick && !_fsm.IsInState((byte)EnemySpawnCombatState.Inactive) && !InSpawnProcess;

    /// <summary>
    /// While Inactive, the enemy can be hurt only if its body collides with the playfield and the
    /// strategy is not one of the two walk-in-downwards ones. StateInactive applies this on entry
    /// and restores true on exit.
    /// </summary>
    protected virtual bool CanBeHurtInactive => (BodyComponent.CollisionMask & CollisionFlag.PLAYFIELD) != 0 && Strategy != SpawnStrategy.WaitAndWalkInDownwards && Strategy != SpawnStrategy.WaitAndWalkInDownwardsAndAttack;
    /// <summary>
    /// The token request comes last, so every other check must pass before a token is asked for. An
    /// enemy needing no token (counter or run-in attack) starts once the other checks pass.
    /// </summary>
    protected virtual bool TryStartAttack(bool isPriorityRequest) => IsReadyToAttack && Target != null && CombatRingSlot != null && CombatRingSlot.Type == CombatRingSlotType.Attack && (!NeedsTokenToAttack || RequestSlotToken(isPriorityRequest));
    /// <summary>
    /// Grabs are asked for as priority requests, subject to the rank override in RequestSlotToken.
    /// On success the target is stored and marked for replication before Seeking enters Grab or
    /// GrabRemote.
    /// </summary>
    protected virtual bool TryStartGrabTarget()
    {
        if (IsReadyToAttack && IsFullyOnScreen && CombatRingSlot != null && Target != null && Target.CanCurrentlyBeGrabbed && !HowToPlayActive && CombatRingSlot.Type == CombatRingSlotType.Grab && IsGrabVictimInRange(Target) && RequestSlotToken(true))
        {
            _grabTarget = Target;
            _replicateGrabTarget = true;
            return true;
        }

        return false;
    }
    /// <summary>
    /// Inactive enemies block the camera only through a coordinator that blocks wave completion.
    /// </summary>
    public override bool CanBlockCameraWhenInactive => _spawnCoordinator != null && _spawnCoordinator.IsBlockingWaveCompletion;

    public override bool IsBlockingWaveCompletion => base.IsBlockingWaveCompletion || _spawnCoordinator != null && _spawnCoordinator.IsBlockingWaveCompletion;

    protected override void StartAttack(AttackStats attack, HomingDataType dataType = HomingDataType.Normal, bool checkHoming = true)
    {
        base.StartAttack(attack, dataType, checkHoming);
    }

    /// <summary>
    /// A continued chain keeps the token. Otherwise the authority releases it on the target's ring.
    /// _isRunInAttack is cleared either way, so NeedsTokenToAttack goes back to normal after the
    /// run-in attack.
    /// </summary>
    protected override void StopAttack(bool isContinuingAttack = false)
    {
        base.StopAttack(isContinuingAttack);
        if (!isContinuingAttack && Target != null && HasAuthority)
        {
            Target.CombatRing.ReleaseToken(this, true);
        }

        _isRunInAttack = false;
    }

    /// <summary>
    /// Before grabbing, the ring's token is released, its token cooldowns are cancelled, and both
    /// attack-slot occupants get an attack cooldown of 0.2 s. The overlay plays only when
    /// GrabOverlayAnim is named and resolves to a non-negative ID. The result is true whether or
    /// not there was a slot.
    /// </summary>
    protected override bool StartGrab()
    {
        if (CombatRingSlot != null)
        {
            CombatRingSlot.Ring.ReleaseToken(this, true);
            CombatRingSlot.Ring.CancelTokenCooldowns();
            CombatRingSlot.Ring.AttackSlotLeft.Occupant?.SetAttackCooldown(0.2f);
            CombatRingSlot.Ring.AttackSlotRight.Occupant?.SetAttackCooldown(0.2f);
        }

        base.StartGrab();
        if (!GrabOverlayAnim.IsEmpty && GrabOverlayAnim.GetAnimID() >= 0)
        {
            OverlayAnimationOffset = GrabOverlayOffset;
            PlayOverlayAnimation(GrabOverlayAnim.ID, false, 1f);
        }

        return true;
    }

    /// <summary>
    /// Does nothing outside Grab and GrabRemote. The authority applies the normal attack cooldown,
    /// and an interruption by the victim sends the enemy back to Idle.
    /// </summary>
    public override void StopGrab(StopGrabReason reason)
    {
        if (_fsm.IsInState((byte)EnemySpawnCombatState.Grab) || _fsm.IsInState((byte)EnemySpawnCombatState.GrabRemote))
        {
            base.StopGrab(reason);
            if (HasAuthority)
            {
                ApplyNormalAttackCooldown();
            }

            if (reason == StopGrabReason.VictimInterrupted)
            {
                _fsm.ChangeState((byte)EnemyState.Idle);
            }
        }
    }

    /// <summary>
    /// Being grabbed mid-entrance ends the entrance: the spawn machine jumps to Combat before the
    /// base reaction runs.
    /// </summary>
    public override void StartGrabReaction(Character attacker)
    {
        if (!_fsmSpawn.IsInState((byte)EnemySpawnState.Combat))
        {
            _fsmSpawn.ChangeState((byte)EnemySpawnState.Combat);
        }

        base.StartGrabReaction(attacker);
    }

    /// <summary>
    /// Probes 32 units ahead on X and 16 on Y in the direction of travel; Math.Sign(0) is 0, so a
    /// zero component probes the current spot. A pit ahead on X locks a Y override, and a pit ahead
    /// on Y locks an X override. The override is the sign of that axis when fully on screen, else
    /// 0, and it stays until the probe is clear. Example: heading right and down toward a pit on
    /// the right sets Y override 1, and HandleSeekMovement then moves straight down.
    /// </summary>
    protected void SeekAvoidPits()
    {
        Vector2 moveDir = ParisMath.NormalizedOrZero(_seekDestination.Value - Position2D);

        HeightmapInfo horizontal = Scene.Playfield.GetHeightAtPos(Position2D + Vector2.UnitX * 32f * Math.Sign(moveDir.X), true);
        if (horizontal != null && (horizontal.Flag & PlayfieldFlag.PIT) != 0)
        {
            if (_seekDestinationDirOverrideY == null)
            {
                if (IsFullyOnScreen)
                {
                    _seekDestinationDirOverrideY = Math.Sign(moveDir.Y);
                }
                else
                {
                    _seekDestinationDirOverrideY = 0;
                }
            }
        }
        else
        {
            _seekDestinationDirOverrideY = null;
        }

        HeightmapInfo vertical = Scene.Playfield.GetHeightAtPos(Position2D + Vector2.UnitY * 16f * Math.Sign(moveDir.Y), true);
        if (vertical != null && (vertical.Flag & PlayfieldFlag.PIT) != 0)
        {
            if (_seekDestinationDirOverrideX == null)
            {
                if (IsFullyOnScreen)
                {
                    _seekDestinationDirOverrideX = Math.Sign(moveDir.X);
                }
                else
                {
                    _seekDestinationDirOverrideX = 0;
                }
            }
        }
        else
        {
            _seekDestinationDirOverrideX = null;
        }
    }

    /// <summary>
    /// Slot types asked for every COMBAT_SLOT_CHECK_DELAY; Grab is added while _preferGrabSlot is
    /// set.
    /// </summary>
    protected virtual CombatRingSlotType GetSlotTypesToRequest() => CombatRingSlotType.Attack | CombatRingSlotType.Wait | CombatRingSlotType.Crowd;
    /// <summary>
    /// None means no second request when the first fails.
    /// </summary>
    protected virtual CombatRingSlotType GetSlotTypesToRequestWhenFails() => CombatRingSlotType.None;

    /// <summary>
    /// When false, arriving at the seek destination in Seeking leads to Idle instead of an attack.
    /// Reset sets it true, and nothing in this class clears it.
    /// </summary>
    protected bool _shouldTryToAttackAtSeekDestination = true;

    /// <summary>
    /// Returns true when nothing needs doing (no authority, slots not allowed, no target) and on
    /// ticks between checks. It returns false only when the normal request and then the fallback
    /// request both fail on the tick the timer expires. Idle and Seeking read CombatRingSlot
    /// afterwards and ignore the result; Roaming uses false to teleport an off-screen enemy. With
    /// the 1.0 s delay at 60 ticks per second, a request goes out about every 60 ticks unless
    /// something zeroes the timer.
    /// </summary>
    protected bool CheckCombatRingSlot(float deltaTime)
    {
        if (!HasAuthority || !CanAcquireCombatRingSlot || Target == null)
        {
            return true;
        }

        _combatRingUpdateTimer -= deltaTime;
        if (_combatRingUpdateTimer <= 0f)
        {
            _combatRingUpdateTimer = COMBAT_SLOT_CHECK_DELAY;
            CombatRingSlotType typesToRequest = GetSlotTypesToRequest();
            if (_preferGrabSlot)
            {
                typesToRequest |= CombatRingSlotType.Grab;
            }

            bool success = Target.CombatRing.TryAcquireBestSlot(this, typesToRequest);
            if (!success)
            {
                CombatRingSlotType fallbackSlotTypes = GetSlotTypesToRequestWhenFails();
                if (fallbackSlotTypes == CombatRingSlotType.None)
                {
                    return false;
                }

                return Target.CombatRing.TryAcquireBestSlot(this, fallbackSlotTypes);
            }
        }

        return true;
    }

    /// <summary>
    /// In a tutorial that forbids attacking, any held token is released along with the slot and the
    /// enemy goes Roaming. Otherwise it enters AttackDefault. Subclasses override this to pick
    /// other attacks.
    /// </summary>
    protected virtual void SelectDefaultAttackState()
    {
        if (HowToPlayActive && !HowToPlayCanAttack)
        {
            if (CombatRingSlot != null && CombatRingSlot.Ring.HasToken(this))
            {
                CombatRingSlot.Ring.ReleaseToken(this, true);
                ReleaseCurrentSlot();
            }

            _fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
            return;
        }

        _fsm.ChangeState((byte)EnemySpawnCombatState.AttackDefault);
    }

    /// <summary>
    /// The base class has no shooting attack. The RunInShoot strategy reaches this, so an enemy
    /// using it needs an override.
    /// </summary>
    protected virtual void SelectDefaultShootState()
    {
        Fail.Throw("Not implemented.");
    }

    /// <summary>
    /// Needs every listed condition, including a melee reach computed by Reset. It then sizes the
    /// check with the quick-melee reach.
    /// </summary>
    protected bool TryQuickMeleeAttack(Player player)
    {
        if (IsReadyToAttack && CombatRingSlot != null && _meleeAttack != null && player != null && player.IsOnGround && !ShouldAvoidCounter(player, GetAttackReach(_meleeAttack).Width, _meleeAttack) && _quickMeleeReach != null && IsOnGround && !HowToPlayActive)
        {
            // _currentAttackReach and _wantsToQuickMelee are swapped in only for the slot-position
            // and reach calculations below, and both are restored before the token request, so
            // later code sees the normal reach again.
            Rectangle prev = _currentAttackReach;
            _currentAttackReach = _quickMeleeReach.Value;
            _wantsToQuickMelee = true;
            bool wantsQuickMelee = false;
            Vector2 pos = ParisMath.ToVector2(player.CombatRing.AttackSlotLeft.GetPosition(this));
            Vector2 pos2 = ParisMath.ToVector2(player.CombatRing.AttackSlotRight.GetPosition(this));
            float distLeftSqr = Vector2.DistanceSquared(Position2D, pos);
            float distRightSqr = Vector2.DistanceSquared(Position2D, pos2);
            float distToPlayerSqr = Vector2.DistanceSquared(Position2D, player.Position2D);
            // Reach distance is the player's vulnerability reach plus ours. A side qualifies if we
            // are within 5 units of its slot (25 is 5 squared), or nearer to it than to the other
            // side while within reach distance of the player, and the slot is free or already
            // ours. Example: 16 squared units from a free left slot qualifies at once.
            float minDist = player.VulnerabilityReachX + CurrentAttackReachX;
            float minDistSqr = minDist * minDist;
            if ((distLeftSqr < 25f || distLeftSqr < distRightSqr && distToPlayerSqr < minDistSqr) && (player.CombatRing.AttackSlotLeft.IsFree || player.CombatRing.AttackSlotLeft.Occupant == this) || (distRightSqr < 25f || distRightSqr < distLeftSqr && distToPlayerSqr < minDistSqr) && (player.CombatRing.AttackSlotRight.IsFree || player.CombatRing.AttackSlotRight.Occupant == this))
            {
                wantsQuickMelee = true;
            }

            _currentAttackReach = prev;
            _wantsToQuickMelee = false;
            // Success leaves a non-priority token held on the player's ring. The caller must use
            // it or release it, as Seeking does after a failed opportunity roll.
            if (wantsQuickMelee && player.CombatRing.RequestToken(this, false))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A knockout during the entrance pushes the spawn machine into Combat, so a KO body does not
    /// keep running its strategy.
    /// </summary>
    protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
    {
        base.ProcessAttackResult(attackResult, processType);

        if (IsKO && !_fsmSpawn.IsInState((byte)EnemySpawnState.Combat))
        {
            _fsmSpawn.ChangeState((byte)EnemySpawnState.Combat);
        }
    }

    /// <summary>
    /// A client or a targetless enemy takes the base handling, and an enemy with no slot goes
    /// Roaming. Within 5 units of the seek destination it attacks if it can, or else goes Idle;
    /// farther away it returns to Seeking.
    /// </summary>
    protected override void OnHurtEnd()
    {
        if (Target == null || !HasAuthority)
        {
            base.OnHurtEnd();
            return;
        }
        if (CombatRingSlot == null)
        {
            _fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
            return;
        }

        if (_seekDestination != null)
        {
            float distToDestSqr = Vector2.DistanceSquared(Position2D, _seekDestination.Value);
            if (distToDestSqr < 25f)
            {
                if (!ShouldAvoidCounter(Target, GetAttackReach(_defaultAttack).Width, _defaultAttack) && TryStartAttack(isPriorityRequest: false))
                {
                    SelectDefaultAttackState();
                    return;
                }
                else
                {
                    _fsm.ChangeState((byte)EnemyState.Idle);
                    return;
                }
            }
        }
        _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
    }

    /// <summary>
    /// Clients take the base handling. On the authority, a chain continues into
    /// NextStationaryAttack while the count allows it and the enemy is close enough to its slot.
    /// </summary>
    protected override void OnAttackEnd()
    {
        if (!HasAuthority)
        {
            base.OnAttackEnd();
            return;
        }

        if (CombatRingSlot != null && _consecutiveAttackCount < MaxConsecutiveAttacks && CurrentEnemyAttack != null && CurrentEnemyAttack.NextStationaryAttack != null)
        {
            Vector2 targetPos = ParisMath.ToVector2(CombatRingSlot.GetPosition(this));
            float distSqr = Vector2.DistanceSquared(Position2D, targetPos);
            // More than 5 units from the slot still counts as close when the target is within the
            // next attack's Y depth and our X lies between the slot and the target. Example: slot
            // X 100, target X 140, enemy X 120 gives the range 100 to 140, which contains 120, so
            // the chain goes on.
            bool isTooFar = distSqr > 25f;
            if (isTooFar && Target != null)
            {
                Vector3 enemyToTarget = Target.Position - Position;
                bool isToRight = Target.Position.X > targetPos.X;
                Range xRange = new Range(isToRight ? targetPos.X : Target.Position.X, isToRight ? Target.Position.X : targetPos.X);
                isTooFar = !CurrentEnemyAttack.NextStationaryAttack.Depth.IsWithin(enemyToTarget.Y) || !xRange.IsWithin(Position.X);
            }

            if (!isTooFar)
            {
                // The next attack is matched to a state by name. A name matching neither Attack2
                // nor AttackFinisher goes to the base handling with the count left as it is.
                EnemyAttackStats next = CurrentEnemyAttack.NextStationaryAttack;
                if (_attack2 != null && next.Name == _attack2.Name)
                {
                    _fsm.ChangeState((byte)EnemySpawnCombatState.Attack2);
                    return;
                }
                else if (_attackFinisher != null && next.Name == _attackFinisher.Name)
                {
                    _fsm.ChangeState((byte)EnemySpawnCombatState.AttackFinisher);
                    return;
                }

                base.OnAttackEnd();
                return;
            }
        }

        // Chain over: the count resets, then Retreat behaviour, Seeking or the base handling
        // follows.
        _consecutiveAttackCount = 0;
        switch (SpecificBehavior)
        {
            case SpecificBehaviorType.Retreat:
                if (HasAuthority && IsFullyOnScreen)
                {
                    _fsm.ChangeState((byte)EnemySpawnCombatState.Retreating);
                    return;
                }

                base.OnAttackEnd();
                return;
        }

        if (Target != null && CombatRingSlot != null)
        {
            _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
            return;
        }

        base.OnAttackEnd();
    }

    /// <summary>
    /// While running in, a Bumper contact is answered with false and the base collision code is not
    /// run.
    /// </summary>
    public override bool OnCollision(RigidBody childBody, RigidBody otherBody)
    {
        if (otherBody.Owner is Bumper)
        {
            if (_fsm.IsInState((byte)EnemySpawnCombatState.RunIn))
            {
                return false;
            }
        }

        return base.OnCollision(childBody, otherBody);
    }

    /// <summary>
    /// Places the enemy just outside the camera zone on the side it faces away from: left of the
    /// zone when facing right. With RunInOffscreenDistance positive, the pivot goes that far past
    /// the edge. Otherwise the current frame rect, widened by a visible equipment frame, is used.
    /// If that rect is measured from the pivot, a rect from -20 to 24 with the zone's left edge at
    /// 1000 gives X 976, and the sprite ends exactly at the edge.
    /// </summary>
    protected void RepositionForRunIn()
    {
        GameCamera2d cam = Scene.CurrentCamera;
        Assert.Throw(cam != null, "No cam for reposition.");
        if (cam != null)
        {
            Rectangle camRect = cam.GetScreenZone();

            if (RunInOffscreenDistance > 0f)
            {
                Position = Position.WithX(IsFacingRight ? camRect.Left - RunInOffscreenDistance : camRect.Right + RunInOffscreenDistance);
            }
            else
            {
                Rectangle frameRect = Animator.GetCurrentFrameRect();
                if (_equipmentAnimator != null && _equipmentAnimator.Visible)
                {
                    Rectangle equipFrameRect = _equipmentAnimator.GetCurrentFrameRect();
                    frameRect = Rectangle.Union(frameRect, equipFrameRect);
                }

                Position = Position.WithX(IsFacingRight ? camRect.Left - frameRect.Right : camRect.Right - frameRect.Left);
            }
        }
    }

    /// <summary>
    /// Does nothing unless CanCharge. It moves the enemy off screen and turns the body, visibility
    /// and shadow back on, but changes no state; an overriding subclass starts the charge itself.
    /// </summary>
    public virtual void DoRunInCharge()
    {
        if (!CanCharge)
        {
            return;
        }

        RepositionForRunIn();
        BodyComponent.Enabled = true;
        Visible = true;
        ToggleShadow(HasShadow);
    }
    /// <summary>
    /// Same as DoRunInCharge without moving off screen; used by ChargeImmediateFromSpawn right
    /// where the enemy stands.
    /// </summary>
    protected virtual void DoCharge()
    {
        if (!CanCharge)
        {
            return;
        }

        BodyComponent.Enabled = true;
        Visible = true;
        ToggleShadow(HasShadow);
    }

    /// <summary>
    /// Only the authority picks targets. Switching from one player to another releases the slot
    /// held on the old player's ring, so the enemy does not hold two slots.
    /// </summary>
    public override void UpdateTarget()
    {
        if (!HasAuthority)
        {
            return;
        }
        Player prevTarget = Target;
        base.UpdateTarget();
        if (prevTarget != null && Target != prevTarget)
        {
            ReleaseCurrentSlot();
        }
    }

    /// <summary>
    /// With both pit overrides set, the direction is their negation normalized: X 1 and Y 1 give
    /// about (-0.707, -0.707). With one override, movement is along that axis only. Returns zero
    /// when there is no destination, the enemy is turning, or it cannot move, and Seeking then
    /// skips its direction-change check.
    /// </summary>
    protected virtual Vector2 HandleSeekMovement(float deltaTime)
    {
        if (_seekDestination != null && !IsTurningAround && CanMove)
        {
            Vector2 moveDir = ParisMath.NormalizedOrZero(_seekDestination.Value - Position2D);
            if (_seekDestinationDirOverrideX != null && _seekDestinationDirOverrideY == null)
            {
                moveDir = Vector2.UnitX * _seekDestinationDirOverrideX.Value;
            }
            else if (_seekDestinationDirOverrideY != null && _seekDestinationDirOverrideX == null)
            {
                moveDir = Vector2.UnitY * _seekDestinationDirOverrideY.Value;
            }
            else if (_seekDestinationDirOverrideX != null && _seekDestinationDirOverrideY != null)
            {
                moveDir = ParisMath.NormalizedOrZero(new Vector2(-_seekDestinationDirOverrideX.Value, -_seekDestinationDirOverrideY.Value));
            }
            WalkInDirection(moveDir, WalkSpeed * CurrentMovementSpeedFactor, WalkAcceleration * CurrentMovementSpeedFactor, ShouldFaceSeekMovement && TurnAnim.IsEmpty);
            // With a turn animation, WalkInDirection does not flip the enemy. Instead, a turn to
            // the side of the horizontal max speed starts whenever that side differs from
            // HorizontalValue.
            if (ShouldFaceSeekMovement && !TurnAnim.IsEmpty && BodyComponent.Displacement.MaxSpeed.X != 0)
            {
                int targetHorzValue = Math.Sign(BodyComponent.Displacement.MaxSpeed.X);
                if (targetHorzValue != HorizontalValue)
                {
                    TurnToFacePosition(Position + Vector3.UnitX * targetHorzValue);
                    SetAnimationSpeed(1f);
                }
            }
            return moveDir;
        }
        return Vector2.Zero;
    }

    /// <summary>
    /// Each animation ID gets Animator as its source so its name resolves against this enemy's
    /// animation set. Attack lookups are skipped in the editor.
    /// </summary>
    public override void Init()
    {
        base.Init();
        GrabAnim.Source = Animator;
        GrabOverlayAnim.Source = Animator;
        DeathAnim.Source = Animator;
        BlockStartAnim.Source = Animator;
        BlockLoopAnim.Source = Animator;
        BlockEndAnim.Source = Animator;
        if (Strategy == SpawnStrategy.KiteIn && !ContextManager.Singleton.EditorMode)
        {
            _kiteAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack("KiteProjectile");
        }
        _fsmSpawn.Init();
        SpawnAnimation.Source = Animator;
        RunInAnimOverride.Source = Animator;
        RunInWaitAnimOverride.Source = Animator;
        PostWalkInDownwardsAnimation.Source = Animator;
        JumpThroughJumpAnimation.Source = Animator;
        JumpThroughLandAnimation.Source = Animator;
        AppearAnimation.Source = Animator;
        if (!ContextManager.Singleton.EditorMode)
        {
            _thrownAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("EnemyThrownOnOthers");
            _jumpKickAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootJumpKick");
            _groundPoundAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootGroundPound");
        }
    }

    /// <summary>
    /// Clears per-life combat fields and restarts the entrance. A disposed coordinator is removed
    /// from the scene and dropped, and a missing one is rebuilt from _spawnCoordinatorPath.
    /// InitState runs last, after the coordinator is ready.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        CurrentDespawnStrategy = DespawnStrategy.None;
        if (_meleeAttack != null)
        {
            // Melee reach is computed once per Reset; TryQuickMeleeAttack does nothing while it is
            // null.
            _quickMeleeReach = GetAttackReach(_meleeAttack);
        }

        _combatRingUpdateTimer = 0.0f;
        _preferGrabSlot = false;
        _consecutiveAttackCount = 0;
        _wantsToQuickMelee = false;
        _shouldTryToAttackAtSeekDestination = true;
        _isSeekingBuzzPosition = false;
        _isSeekingBuzzPositionToAttack = false;
        _clientGetLocalSeekPosition = true;
        _replicateClientGetLocalSeekPosition = false;
        _isRunInAttack = false;
        if (!string.IsNullOrEmpty(_spawnCoordinatorPath))
        {
            if (_spawnCoordinator != null && _spawnCoordinator.Disposed)
            {
                Scene.RemoveGameObject(_spawnCoordinator, true);
                _spawnCoordinator = null;
                _spawnCoordinatorData = null;
            }

            if (_spawnCoordinator == null)
            {
                // create new spawn coordinator
                Guid newGuid = GetUniqueGuidForSpawn();
                // If the data has no GameObject, _spawnCoordinator stays null and the setup below
                // is skipped.
                _spawnCoordinatorData = new GameObjectData($"2d\\Actor2d\\{_spawnCoordinatorPath}");
                if (_spawnCoordinatorData.GameObject != null)
                {
                    _spawnCoordinatorData.Saveable = false;
                    _spawnCoordinator = (AnimatedSpawnCoordinator)_spawnCoordinatorData.GameObject;
                    if (string.IsNullOrEmpty(_spawnCoordinator.Name))
                    {
                        _spawnCoordinator.Name = Scene.Playfield.GOLayer.GenerateObjectName(_spawnCoordinatorData.GameObject);
                    }
                    _spawnCoordinator.Init();
                    // The Guid comes from GetUniqueGuidForSpawn, so it is the same each time this
                    // enemy rebuilds its coordinator.
                    _spawnCoordinator.Id = newGuid;
                }
            }

            if (_spawnCoordinator != null)
            {
                _spawnCoordinator.Reset();
                // Setup receives this enemy's own scene data, looked up by Id.
                _spawnCoordinator.Setup(Scene?.GetGameObjectDataByID(Id));
                // In the editor the coordinator only shares the scene reference. At runtime it is
                // added to the scene unless its data is already there, so repeated Resets do not
                // add it twice.
                if (ContextManager.Singleton.EditorMode)
                {
                    _spawnCoordinator.Scene = Scene;
                }
                else if (!Scene.GameObject2dList.Contains(_spawnCoordinatorData))
                {
                    Scene.AddGameObject(_spawnCoordinatorData, true);
                }
            }
        }

        InitState();
    }

    /// <summary>
    /// Each of the 16 bytes is drawn from a MersenneTwister seeded with a hash of the Id text
    /// rather than from a shared random source. The Guid therefore depends only on Id and that
    /// hash.
    /// </summary>
    protected Guid GetUniqueGuidForSpawn()
    {
        MersenneTwister randSeeded = new MersenneTwister(ParisMath.GetDeterministicHashCode(Id.ToString()));
        byte[] bytes = new byte[16];
        for (int i = 0; i < bytes.Length; ++i)
        {
            bytes[i] = (byte)ParisMath.GetRandom(randSeeded, 0, 255);
        }
        return new Guid(bytes);
    }

    /// <summary>
    /// At runtime an enemy with a coordinator starts inactive and is kept from pool removal.
    /// Despawning with DespawnStrategy.None clears that flag again.
    /// </summary>
    public override void PostReset()
    {
        base.PostReset();
        if (!ContextManager.Singleton.EditorMode && _spawnCoordinator != null)
        {
            Active = false;
            KeepFromPoolRemoval = true;
        }
    }

    /// <summary>
    /// Regaining focus restarts the whole enemy through Reset, coordinator and entrance included.
    /// </summary>
    public override void RegainFocus()
    {
        base.RegainFocus();
        Reset();
    }

    /// <summary>
    /// Puts the combat machine in Inactive and picks the first spawn state. CamBlockTrigger starts
    /// in WaitForCamBlock; every other trigger starts in WaitingToSpawn.
    /// </summary>
    public void InitState()
    {
        _fsm.SetState((byte)EnemySpawnCombatState.Inactive);
        bool isBoundsZeroWidth = false;
        // Editor only: with CamBlockTrigger, a spawn animation whose first frame is at most 1
        // pixel wide starts in WaitingToSpawn instead.
        if (ContextManager.Singleton.EditorMode && Trigger == SpawnTrigger.CamBlockTrigger)
        {
            if (Animator.TryGetAnimationByName(SpawnAnimation.ID, out int spawnAnimID))
            {
                if (Animator.AnimationData.Animations[spawnAnimID].Frames[0].Rect.Width <= 1)
                {
                    isBoundsZeroWidth = true;
                }
            }
        }

        if (Trigger == SpawnTrigger.CamBlockTrigger && !isBoundsZeroWidth)
        {
            _fsmSpawn.SetState((byte)EnemySpawnState.WaitForCamBlock);
        }
        else
        {
            _fsmSpawn.SetState((byte)EnemySpawnState.WaitingToSpawn);
        }
    }

    /// <summary>
    /// The coordinator is uninitialised and dropped with the enemy; Reset rebuilds it when needed.
    /// </summary>
    public override void Uninit()
    {
        base.Uninit();
        _fsmSpawn.Uninit();
        _spawnCoordinator?.Uninit();
        _spawnCoordinator = null;
    }

    /// <summary>
    /// The base machine steps first and the spawn machine second, here and in Tick and PostTick.
    /// </summary>
    public override void PreTick()
    {
        base.PreTick();
        _fsmSpawn.PreTick();
    }

    protected override string GetRunAnim()
    {
        if (_fsm.IsInState((byte)EnemySpawnCombatState.RunIn) && !RunInAnimOverride.IsEmpty)
        {
            return RunInAnimOverride.ID;
        }
        return base.GetRunAnim();
    }

    public override string GetIdleAnim()
    {
        if (Strategy == SpawnStrategy.RunInWait && _fsm.IsInState((byte)EnemySpawnCombatState.RunIn) && !RunInWaitAnimOverride.IsEmpty)
        {
            return RunInWaitAnimOverride.ID;
        }
        return base.GetIdleAnim();
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);
        _fsmSpawn.Tick(deltaTime);
    }

    public override void PostTick(float deltaTime)
    {
        base.PostTick(deltaTime);
        _fsmSpawn.PostTick(deltaTime);
    }

    /// <summary>
    /// Handlers are added in exactly the order of EnemySpawnCombatState and EnemySpawnState; Custom
    /// and Count have none. Nothing else here ties a handler to its number, so keep this order when
    /// adding states.
    /// </summary>
    protected override void AddStates()
    {
        base.AddStates();
        _fsm.AddState(new FSM.State(StateInactive));
        _fsm.AddState(new FSM.State(StateRunIn));
        _fsm.AddState(new FSM.State(StateWalkInDownwards));
        _fsm.AddState(new FSM.State(StateJumpKick));
        _fsm.AddState(new FSM.State(StateGroundPound));
        _fsm.AddState(new FSM.State(StatePending));
        _fsm.AddState(new FSM.State(StateRoaming));
        _fsm.AddState(new FSM.State(StateSeeking));
        _fsm.AddState(new FSM.State(StateScatter));
        _fsm.AddState(new FSM.State(StateGrab));
        _fsm.AddState(new FSM.State(StateGrabRemote));
        _fsm.AddState(new FSM.State(StateKnockdownFallNoHit));
        _fsm.AddState(new FSM.State(StateAttackDefault));
        _fsm.AddState(new FSM.State(StateAttack2));
        _fsm.AddState(new FSM.State(StateAttackFinisher));
        _fsm.AddState(new FSM.State(StateCounterAttack));
        _fsm.AddState(new FSM.State(StateQuickMeleeAttack));
        _fsm.AddState(new FSM.State(StateBlocking));
        _fsm.AddState(new FSM.State(StateRetreating));
        _fsm.AddState(new FSM.State(StateJumpToPosition));
        _fsm.AddState(new FSM.State(StateAppear));
        _fsm.AddState(new FSM.State(StateFallBlimp));
        _fsmSpawn.AddState(new FSM.State(SpawnStateWaitForCamBlock));
        _fsmSpawn.AddState(new FSM.State(SpawnStateStartCamBlock));
        _fsmSpawn.AddState(new FSM.State(SpawnStateWaitingToSpawn));
        _fsmSpawn.AddState(new FSM.State(SpawnStateSpawning));
        _fsmSpawn.AddState(new FSM.State(SpawnStateCombat));
        _fsmSpawn.AddState(new FSM.State(SpawnStateDespawning));
    }

    /// <summary>
    /// Besides these two links, ProcessMessage handles EnemySpawningAnimUnpaused and
    /// EnemyForceSpawn, which this class sends to itself.
    /// </summary>
    protected override void AddMessageLinks()
    {
        base.AddMessageLinks();
        LinkMessage((int)GameMessageType.CombatRingSlotReleased);
        LinkMessage((int)CalteRia.Messaging.MessageType.Activate);
    }

    /// <summary>
    /// Base handling runs first, then this enemy's own message types.
    /// </summary>
    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);
        switch (messageType)
        {
            case (int)GameMessageType.CombatRingSlotReleased:
                {
                    CombatRingSlotReleasedMessageInfo info = (CombatRingSlotReleasedMessageInfo)param;
                    // A slot freed on our own target's ring zeroes the timer, so the next
                    // CheckCombatRingSlot requests a slot on that tick.
                    if (CanAcquireCombatRingSlot && Target == info.Player)
                    {
                        _combatRingUpdateTimer = 0f;
                    }
                }
                break;
            case (int)CalteRia.Messaging.MessageType.Activate:
                // Only a cam-block enemy still in WaitForCamBlock reacts. If an animation named
                // after the current one with Start appended exists, it plays and StartCamBlock
                // waits for it. Otherwise the enemy goes straight to WaitingToSpawn.
                if (_fsmSpawn.IsInState((byte)EnemySpawnState.WaitForCamBlock) && Trigger == SpawnTrigger.CamBlockTrigger)
                {
                    string startAnim = Animator.CurrentAnimationName + "Start";
                    if (Animator.HasAnimationByName(startAnim))
                    {
                        PlayAnimation(startAnim, false, 1f);
                        _fsmSpawn.ChangeState((byte)EnemySpawnState.StartCamBlock);
                    }
                    else
                    {
                        _fsmSpawn.ChangeState((byte)EnemySpawnState.WaitingToSpawn);
                    }
                }
                // The coordinator is started on every Activate, whatever the spawn state.
                _spawnCoordinator?.StartSpawning();
                break;
            case (int)GameNetworkMessageType.EnemySpawningAnimUnpaused:
                // Clears the pause set for PlayedAnimationInView, but only while still in
                // WaitingToSpawn.
                if (_fsmSpawn.IsInState((byte)EnemySpawnState.WaitingToSpawn))
                {
                    Paused = false;
                }
                break;
            case (int)GameNetworkMessageType.EnemyForceSpawn:
                // Runs only when RemoteRole is Authority. ForceSpawn's own state change and resend
                // are gated on HasAuthority.
                if (RemoteRole == NetworkRole.Authority)
                {
                    ForceSpawn();
                }
                break;
        }
    }

    public override void RenderEditor()
    {
        // The coordinator is drawn before the enemy in the editor, and its own editor overlay only
        // when the enemy is selected.
        _spawnCoordinator?.Render();
        base.RenderEditor();
        if (Selected)
        {
            if (Strategy == SpawnStrategy.GroundPound)
            {
                Renderer.Singleton.DrawRectangle(ParisMath.OffsetExt(GroundPoundZone, Position), Color.Yellow, 0f, false);
            }
            _spawnCoordinator?.RenderEditor();
        }
    }

    public override void RenderDebug()
    {
        base.RenderDebug();
    }

    /// <summary>
    /// Grab is never entered from a replicated state; ReplicateStartGrab enters it with the grab
    /// target set.
    /// </summary>
    public override bool CanNetworkChangeToState(byte newState)
    {
        if (newState == (byte)EnemySpawnCombatState.Grab)
        {
            return false;
        }
        return base.CanNetworkChangeToState(newState);
    }

    /// <summary>
    /// Once in Combat, replication cannot send the enemy back to Spawning or the cam-block states.
    /// Before that, any state other than the current one is accepted. Example: a local Combat enemy
    /// ignores a packet saying Spawning, while a local WaitingToSpawn enemy accepts Combat.
    /// </summary>
    public bool CanNetworkChangeToSpawnState(byte newSpawnState)
    {
        if (_fsmSpawn.IsInState((byte)EnemySpawnState.Combat))
        {
            return newSpawnState != (byte)EnemySpawnState.Spawning && newSpawnState != (byte)EnemySpawnState.WaitForCamBlock && newSpawnState != (byte)EnemySpawnState.StartCamBlock;
        }
        return newSpawnState != _fsmSpawn.CurrentState;
    }

    /// <summary>
    /// While ground pounding, the attack box also carries the PROJECTILE flag.
    /// </summary>
    public override CollisionFlag GetAttackBoxDefaultType()
    {
        if (_fsm.IsInState((byte)EnemySpawnCombatState.GroundPound))
        {
            return base.GetAttackBoxDefaultType() | CollisionFlag.PROJECTILE;
        }
        return base.GetAttackBoxDefaultType();
    }

    /// <summary>
    /// Notifies first, then parks the combat machine in Inactive before Despawning runs its
    /// constructor, which reads CurrentDespawnStrategy.
    /// </summary>
    public override void Despawn()
    {
        NotifyDespawn();
        _fsm.ChangeState((byte)EnemySpawnCombatState.Inactive);
        _fsmSpawn.ChangeState((byte)EnemySpawnState.Despawning);
    }

    public void Despawn(DespawnStrategy strategy)
    {
        CurrentDespawnStrategy = strategy;
        Despawn();
    }

    /// <summary>
    /// The animator is also replicated during StartCamBlock and Spawning, where the entrance
    /// animation matters to peers.
    /// </summary>
    protected override bool ShouldReplicateAnimator(bool forGameSync)
    {
        return base.ShouldReplicateAnimator(forGameSync) || _fsmSpawn.IsInState((byte)EnemySpawnState.StartCamBlock) || _fsmSpawn.IsInState((byte)EnemySpawnState.Spawning);
    }

    /// <summary>
    /// Displacement is turned on for every caller. Only the authority moves the enemy, and only
    /// from WaitingToSpawn, then tells peers when connected.
    /// </summary>
    public virtual void ForceSpawn()
    {
        BodyComponent.Displacement.Enabled = true;
        if (HasAuthority)
        {
            if (_fsmSpawn.IsInState((byte)EnemySpawnState.WaitingToSpawn))
            {
                _fsmSpawn.ChangeState((byte)EnemySpawnState.Spawning);
            }
            if (NetworkManagerBase.Singleton.IsConnected)
            {
                SendMessage(this, (int)GameNetworkMessageType.EnemyForceSpawn, null, true, true);
            }
        }
    }

    /// <summary>
    /// Custom trigger so nothing in WaitingToSpawn advances it; something else must start the
    /// spawn, for example ForceSpawn. Displacement stays off until StateFallBlimp's destructor
    /// turns it back on, and the vehicle animator stays stopped until that state resumes it.
    /// </summary>
    public void SetupFromBlimp()
    {
        Trigger = SpawnTrigger.Custom;
        Strategy = SpawnStrategy.FallInPlaceBlimp;
        VehicleType = VehicleType.HoverCheapskateFoot;
        _vehicleAnimator.Stop();
        BodyComponent.Displacement.Enabled = false;
    }

    /// <summary>
    /// Clears every attack cooldown and shortens the next distance check, so a tutorial enemy acts
    /// almost immediately.
    /// </summary>
    public void MagnetizeForHowToPlay()
    {
        HowToPlayMagnetized = true;
        SetAttackCooldown(0f);
        AttackCooldownInitialOverride = 0f;
        AttackCooldownOverride = 0f;
        _distanceCheckTimer = Math.Min(_distanceCheckTimer, HOW_TO_PLAY_MAGNETIZED_DISTANCE_CHECK_TIME.GetRandomFloat());
    }

    public override void LogDump()
    {
        base.LogDump();
    }

    /// <summary>
    /// Shows the spawn animation (or idle if none) with the instance render priority while waiting
    /// for Activate. The pause applies only to PlayedAnimationInView.
    /// </summary>
    protected virtual void SpawnStateWaitForCamBlock(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    OverrideRenderPriority.ID = SpawnInstanceRenderPriority.ID;
                    if (!SpawnAnimation.IsEmpty)
                    {
                        PlayAnimation(SpawnAnimation.ID, false, 1f);
                        ToggleShadow(HasShadow);
                        Paused = Trigger == SpawnTrigger.PlayedAnimationInView;
                    }
                    else
                    {
                        PlayAnimation(GetIdleAnim(), false, 1f);
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                {
                    OverrideRenderPriority.Clear();
                }
                break;
        }
    }

    /// <summary>
    /// The authority waits for the Start animation to finish, or for a pause, then goes to
    /// WaitingToSpawn. Clients receive the state change, and ShouldReplicateAnimator sends the
    /// animation during this state.
    /// </summary>
    protected void SpawnStateStartCamBlock(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                {
                    if (HasAuthority)
                    {
                        if (Animator.Finished || Paused)
                        {
                            _fsmSpawn.ChangeState((byte)EnemySpawnState.WaitingToSpawn);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The constructor poses the enemy for its strategy. Tick waits for the trigger, and the
    /// destructor drops the render priority override.
    /// </summary>
    protected virtual void SpawnStateWaitingToSpawn(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    if (!GameContextManager.Singleton.EditorMode)
                    {
                        // The shadow is hidden by default outside the editor; the Wait family
                        // turns it back on below.
                        ToggleShadow(false);
                        OverrideRenderPriority.ID = SpawnInstanceRenderPriority.ID;
                    }

                    switch (Strategy)
                    {
                        case SpawnStrategy.Wait:
                        case SpawnStrategy.WaitAndWalkInDownwards:
                        case SpawnStrategy.WaitAndAttack:
                        case SpawnStrategy.WaitAndWalkInDownwardsAndAttack:
                            {
                                if (!GameContextManager.Singleton.EditorMode)
                                {
                                    ToggleShadow(HasShadow);
                                }

                                // If the cam-block Start variant of the spawn animation is current
                                // (compared ignoring case), the idle animation is played instead
                                // of restarting the spawn animation.
                                if (!SpawnAnimation.IsEmpty && !Animator.CurrentAnimationName.Equals(SpawnAnimation.ID + "Start", StringComparison.OrdinalIgnoreCase))
                                {
                                    PlayAnimation(SpawnAnimation.ID, false, 1f);
                                    Paused = Trigger == SpawnTrigger.PlayedAnimationInView;
                                }
                                else
                                {
                                    PlayAnimation(GetIdleAnim(), false, 1f);
                                }
                                break;
                            }
                        case SpawnStrategy.Fall:
                            {
                                if (!GameContextManager.Singleton.EditorMode)
                                {
                                    PlayAnimation(JumpFallAnim.ID, false, 1f);
                                    BodyComponent.Displacement.Enabled = false;
                                    // Displacement is off while the enemy waits above the screen
                                    // at game resolution height plus 20 on Z; a height of 360
                                    // gives Z 380. Tick turns displacement back on when the floor
                                    // point comes into view.
                                    Position = Position.WithZ(EngineSettings.Singleton.GameResolution.Y + 20);
                                }
                            }
                            break;
                        case SpawnStrategy.FallInPlace:
                        case SpawnStrategy.FallInPlaceBlimp:
                        case SpawnStrategy.MouserHooked:
                            {
                                if (!GameContextManager.Singleton.EditorMode)
                                {
                                    PlayAnimation(JumpFallAnim.ID, false, 1f);
                                    if (Strategy == SpawnStrategy.FallInPlaceBlimp)
                                    {
                                        _vehicleAnimator.Stop();
                                    }
                                }
                            }
                            break;
                        case SpawnStrategy.Jump:
                            {
                                if (!GameContextManager.Singleton.EditorMode)
                                {
                                    PlayAnimation(JumpUpAnim.ID, false, 1f);
                                }
                            }
                            break;
                        case SpawnStrategy.KiteIn:
                            {
                                // The placed Z becomes the target height. The enemy then drops to
                                // Z -120 and rises at a constant 450 with no acceleration, max
                                // speed pinned to that speed. Tick switches to gravity once it
                                // passes the target.
                                PlayAnimation("KiteAscend", false, 1f);
                                _desiredKiteHeight = Position.Z;
                                if (!GameContextManager.Singleton.EditorMode)
                                {
                                    BodyComponent.Displacement.Acceleration = Vector3.Zero;
                                    BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(450f);
                                    BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed;
                                    Position = Position.WithZ(-120f);
                                }
                            }
                            break;
                        // Coordinator-driven strategies start the coordinator's spawning here;
                        // without a coordinator nothing extra happens.
                        case SpawnStrategy.JumpToPosition:
                        case SpawnStrategy.JumpToPositionAndAttack:
                            PlayAnimation(GetJumpPeakAnim(), false, 1f);
                            if (!GameContextManager.Singleton.EditorMode)
                            {
                                _spawnCoordinator?.InitializeSpawning();
                            }
                            break;
                        case SpawnStrategy.KunaiJumpToPositionThrow:
                            PlayAnimation(JumpUpAnim.ID, false, 1f);
                            if (!GameContextManager.Singleton.EditorMode)
                            {
                                _spawnCoordinator?.InitializeSpawning();
                            }
                            break;
                        case SpawnStrategy.StoneWarriorJumpFromPit:
                            PlayAnimation(GetJumpPeakAnim(), false, 1f);
                            break;
                        case SpawnStrategy.JumpThroughToPosition:
                            PlayAnimation(JumpThroughJumpAnimation.ID, false, 1f);
                            if (!GameContextManager.Singleton.EditorMode)
                            {
                                _spawnCoordinator?.InitializeSpawning();
                            }
                            break;
                        case SpawnStrategy.SpawnAnimWithCoordinator:
                            PlayAnimation(SpawnAnimation.ID, false, 1f);
                            if (!GameContextManager.Singleton.EditorMode)
                            {
                                _spawnCoordinator?.InitializeSpawning();
                            }
                            break;
                        case SpawnStrategy.GroundPound:
                            if (!GameContextManager.Singleton.EditorMode)
                            {
                                // Body off, animation stopped and lifted by
                                // GroundPoundInitialHeight until the trigger; the editor just
                                // shows idle in place.
                                BodyComponent.Enabled = false;
                                StopAnimation();
                                Position = Position.WithZ(Position.Z + GroundPoundInitialHeight);
                            }
                            else
                            {
                                PlayAnimation(GetIdleAnim(), false, 1f);
                            }
                            break;
                        case SpawnStrategy.RunIn:
                        case SpawnStrategy.RunInJumpKick:
                        case SpawnStrategy.KatanaDownStab:
                        case SpawnStrategy.RunInDynamite:
                        case SpawnStrategy.RunInCharge:
                        case SpawnStrategy.RunInAttack:
                        case SpawnStrategy.RunInShoot:
                        case SpawnStrategy.RunInWait:
                        case SpawnStrategy.RunInUpward:
                        case SpawnStrategy.RunInBlockAndWait:
                        case SpawnStrategy.Appear:
                        case SpawnStrategy.MouserHopIn:
                        case SpawnStrategy.KunaiJumpThrow:
                        case SpawnStrategy.Billboard:
                            // Run-in style strategies stay invisible to physics with no animation
                            // until spawning; StateRunIn or the subclass handlers turn the body
                            // back on.
                            if (!GameContextManager.Singleton.EditorMode)
                            {
                                BodyComponent.Enabled = false;
                                StopAnimation();
                            }
                            else
                            {
                                PlayAnimation(GetIdleAnim(), false, 1f);
                            }
                            break;
                        case SpawnStrategy.ChargeImmediateFromSpawn:
                            // Skips Spawning altogether from inside this constructor, then charges
                            // in place if the class can, otherwise starts Idle.
                            _fsmSpawn.ChangeState((byte)EnemySpawnState.Combat);
                            if (CanCharge)
                            {
                                DoCharge();
                            }
                            else
                            {
                                _fsm.ChangeState((byte)EnemyState.Idle);
                            }
                            break;
                    }
                }
                break;
            case FSM.StateStep.Tick:
                {
                    switch (Trigger)
                    {
                        // Custom: nothing here moves the enemy on.
                        case SpawnTrigger.Custom:
                            break;
                        case SpawnTrigger.CameraView:
                            if (HasAuthority)
                            {
                                switch (Strategy)
                                {
                                    case SpawnStrategy.KiteIn:
                                        // Once above the recorded height, gravity takes over and
                                        // spawning begins.
                                        if (Position.Z > _desiredKiteHeight)
                                        {
                                            BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GameSettings.Singleton.GravityMaxSpeed);
                                            BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GameSettings.Singleton.GravityAcceleration);
                                            _fsmSpawn.ChangeState((byte)EnemySpawnState.Spawning);
                                        }
                                        break;
                                    case SpawnStrategy.Fall:
                                    case SpawnStrategy.GroundPound:
                                        {
                                            Vector2 pos = Position2D;
                                            // Y is reduced by the playfield height at that spot,
                                            // so the view test uses the floor point under the
                                            // enemy rather than its raised position.
                                            pos.Y -= Scene2d.Active.Playfield.GetHeightAtPos(pos, true).Height;
                                            GameCamera2d cam = Scene2d.Active.CurrentCamera;
                                            if (cam != null)
                                            {
                                                Rectangle camRect = cam.GetScreenZone();
                                                if (camRect.Contains((int)pos.X, (int)pos.Y))
                                                {
                                                    BodyComponent.Displacement.Enabled = true;
                                                    _fsmSpawn.ChangeState((byte)EnemySpawnState.Spawning);
                                                }
                                            }
                                        }
                                        break;
                                    case SpawnStrategy.FallInPlace:
                                    case SpawnStrategy.FallInPlaceBlimp:
                                    case SpawnStrategy.KnockdownInPlace:
                                    case SpawnStrategy.Jump:
                                        _fsmSpawn.ChangeState((byte)EnemySpawnState.Spawning);
                                        break;
                                    case SpawnStrategy.RunIn:
                                    case SpawnStrategy.RunInJumpKick:
                                    case SpawnStrategy.KatanaDownStab:
                                    case SpawnStrategy.RunInDynamite:
                                    case SpawnStrategy.RunInCharge:
                                    case SpawnStrategy.RunInAttack:
                                    case SpawnStrategy.RunInShoot:
                                    case SpawnStrategy.RunInWait:
                                    case SpawnStrategy.RunInUpward:
                                    case SpawnStrategy.RunInBlockAndWait:
                                    case SpawnStrategy.Appear:
                                    case SpawnStrategy.MouserHopIn:
                                    case SpawnStrategy.KunaiJumpThrow:
                                        {
                                            // These strategies are invisible and bodiless here, so
                                            // the placed position alone decides when the camera
                                            // has reached the spawn.
                                            Vector2 runInEntryPos = ParisMath.To2D(Position);
                                            GameCamera2d cam = Scene2d.Active.CurrentCamera;
                                            if (cam != null)
                                            {
                                                Rectangle camRect = cam.GetScreenZone();
                                                if (camRect.Contains((int)runInEntryPos.X, (int)runInEntryPos.Y))
                                                {
                                                    _fsmSpawn.ChangeState((byte)EnemySpawnState.Spawning);
                                                }
                                            }
                                            break;
                                        }
                                    default:
                                        if (IsVisibleOnScreen)
                                        {
                                            _fsmSpawn.ChangeState((byte)EnemySpawnState.Spawning);
                                        }
                                        break;
                                }
                            }
                            break;
                        case SpawnTrigger.PlayedAnimationInView:
                            {
                                if (HasAuthority)
                                {
                                    // The unpause message goes to this enemy and to peers on every
                                    // tick while paused and visible, and the receiver clears
                                    // Paused. The finished animation then starts the spawn.
                                    if (Paused && IsVisibleOnScreen)
                                    {
                                        SendMessage(this, (int)GameNetworkMessageType.EnemySpawningAnimUnpaused, null, true, true);
                                    }

                                    if (!Paused && Animator.Finished)
                                    {
                                        _fsmSpawn.ChangeState((byte)EnemySpawnState.Spawning);
                                    }

                                    if (!Paused && (Strategy == SpawnStrategy.WaitAndWalkInDownwards || Strategy == SpawnStrategy.WaitAndWalkInDownwardsAndAttack))
                                    {
                                        // While the walk-in-downwards spawn animation plays
                                        // unpaused, speed and max speed are set to 1 on Y.
                                        BodyComponent.Displacement.Speed = new Vector3(0, 1, 0);
                                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed;
                                    }
                                }
                            }
                            break;
                        case SpawnTrigger.CamBlockTrigger:
                            {
                                // Reaching WaitingToSpawn is itself the cam-block trigger, so the
                                // authority moves on at once.
                                if (HasAuthority)
                                {
                                    _fsmSpawn.ChangeState((byte)EnemySpawnState.Spawning);
                                }
                            }
                            break;
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                {
                    OverrideRenderPriority.Clear();
                }
                break;
        }
    }

    protected virtual void SpawnStateSpawning(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    switch (Strategy)
                    {
                        case SpawnStrategy.Billboard:
                            {
                                // Every active, visible billboard that can fall is knocked down as
                                // this enemy appears.
                                PlayAnimation("Spawnbillboard", false, 1f);
                                foreach (GameObject2d billboard in Scene.GetGameObjectsOfType<Billboard>())
                                {
                                    Billboard b = (Billboard)billboard;
                                    if (b != null && b.Active && b.IsVisibleOnScreen && b.CanFall)
                                    {
                                        b.Fall();
                                    }
                                }
                                break;
                            }
                        case SpawnStrategy.KiteIn:
                            {
                                PlayAnimation("Kitedetach", false, 1f);
                            }
                            break;
                        default:
                            break;
                    }
                }
                break;
            case FSM.StateStep.Tick:
                {
                    // Most strategies go to Combat on the first Tick. The walk-in-downwards,
                    // Billboard and KiteIn strategies wait for a pause, a finished animation or a
                    // KO. SpawnAnimWithCoordinator goes to Combat only from its own case below.
                    // The strategy switch still runs on this same tick and picks the combat state.
                    if (HasAuthority && Strategy != SpawnStrategy.SpawnAnimWithCoordinator &&
                        ((Strategy != SpawnStrategy.WaitAndWalkInDownwards &&
                        Strategy != SpawnStrategy.WaitAndWalkInDownwardsAndAttack &&
                        Strategy != SpawnStrategy.Billboard &&
                        Strategy != SpawnStrategy.KiteIn) || Paused || Animator.Finished || IsKO))
                    {
                        _fsmSpawn.ChangeState((byte)EnemySpawnState.Combat);
                    }
                    if (!HasAuthority)
                    {
                        return;
                    }
                    switch (Strategy)
                    {
                        case SpawnStrategy.Wait:
                        case SpawnStrategy.WaitAndAttack:
                            break;
                        case SpawnStrategy.Fall:
                        case SpawnStrategy.FallInPlace:
                        case SpawnStrategy.MouserHooked:
                            {
                                BodyComponent.Displacement.Enabled = true;
                                _fsm.ChangeState((byte)EnemyState.Fall);
                            }
                            break;
                        case SpawnStrategy.FallInPlaceBlimp:
                            _fsm.ChangeState((byte)EnemySpawnCombatState.FallBlimp);
                            break;
                        case SpawnStrategy.GroundPound:
                            {
                                _fsm.ChangeState((byte)EnemySpawnCombatState.GroundPound);
                            }
                            break;
                        case SpawnStrategy.KnockdownInPlace:
                            _fsm.ChangeState((byte)EnemySpawnCombatState.KnockdownFallNoHit);
                            break;
                        case SpawnStrategy.KiteIn:
                            // The kite projectile is fired once the detach animation finishes;
                            // FootKunai then jump-throws, and other classes fall.
                            if (Animator.Finished)
                            {
                                ShootProjectileAttack(_kiteAttack, 0);
                                if (this is FootKunai)
                                {
                                    (this as FootKunai).DoRunInJumpThrow();
                                }
                                else
                                {
                                    _fsm.ChangeState((byte)EnemyState.Fall);
                                }
                            }
                            break;
                        case SpawnStrategy.Jump:
                            // Jump direction is horizontal, toward the facing side.
                            JumpDir = Vector2.UnitX * HorizontalValue;
                            _fsm.ChangeState((byte)EnemyState.Jump);
                            break;
                        case SpawnStrategy.JumpToPosition:
                        case SpawnStrategy.JumpToPositionAndAttack:
                        case SpawnStrategy.JumpThroughToPosition:
                        case SpawnStrategy.KunaiJumpToPositionThrow:
                        case SpawnStrategy.StoneWarriorJumpFromPit:
                            _fsm.ChangeState((byte)EnemySpawnCombatState.JumpToPosition);
                            break;
                        case SpawnStrategy.SpawnAnimWithCoordinator:
                            if (Animator.Finished)
                            {
                                _fsmSpawn.ChangeState((byte)EnemySpawnState.Combat);
                                _fsm.ChangeState((byte)EnemyState.Idle);
                            }
                            break;
                        case SpawnStrategy.WaitAndWalkInDownwards:
                        case SpawnStrategy.WaitAndWalkInDownwardsAndAttack:
                            if (Animator.Finished)
                            {
                                _fsm.ChangeState((byte)EnemySpawnCombatState.WalkInDownwards);
                            }
                            break;
                        case SpawnStrategy.Billboard:
                            if (Animator.Finished)
                            {
                                // The body comes back with playfield collision off for the walk
                                // down; StateWalkInDownwards' destructor adds it back for
                                // Billboard.
                                BodyComponent.Enabled = true;
                                BodyComponent.CollisionMask &= ~CollisionFlag.PLAYFIELD;
                                BodyComponent.Displacement.ResetSpeed();
                                _fsm.ChangeState((byte)EnemySpawnCombatState.WalkInDownwards);
                            }
                            break;
                        case SpawnStrategy.RunIn:
                        case SpawnStrategy.RunInJumpKick:
                        case SpawnStrategy.RunInDynamite:
                        case SpawnStrategy.RunInAttack:
                        case SpawnStrategy.RunInShoot:
                        case SpawnStrategy.RunInWait:
                        case SpawnStrategy.RunInUpward:
                        case SpawnStrategy.RunInBlockAndWait:
                            _fsm.ChangeState((byte)EnemySpawnCombatState.RunIn);
                            break;
                        case SpawnStrategy.RunInCharge:
                            // Without CanCharge, RunInCharge behaves like RunIn.
                            if (CanCharge)
                            {
                                DoRunInCharge();
                            }
                            else
                            {
                                _fsm.ChangeState((byte)EnemySpawnCombatState.RunIn);
                            }
                            break;
                        case SpawnStrategy.KatanaDownStab:
                            if (this is FootKatana)
                            {
                                (this as FootKatana).DoKatanaDownStab();
                            }
                            else
                            {
                                _fsm.ChangeState((byte)EnemySpawnCombatState.RunIn);
                            }
                            break;
                        case SpawnStrategy.Appear:
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Appear);
                            break;
                        case SpawnStrategy.MouserHopIn:
                            if (this is Mouser)
                            {
                                (this as Mouser).DoHopIn();
                            }
                            else
                            {
                                _fsm.ChangeState((byte)EnemySpawnCombatState.RunIn);
                            }
                            break;
                        case SpawnStrategy.KunaiJumpThrow:
                            if (this is FootKunai)
                            {
                                (this as FootKunai).DoRunInJumpThrow();
                            }
                            else
                            {
                                _fsm.ChangeState((byte)EnemySpawnCombatState.RunIn);
                            }
                            break;
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                {
                    // The shadow hidden in WaitingToSpawn is restored when Spawning ends.
                    ToggleShadow(HasShadow);
                }
                break;
        }
    }

    /// <summary>
    /// Enters combat, and only Wait and WaitAndAttack pick a combat state here; the other
    /// strategies already chose one in Spawning. A KO enemy is left to the KO states.
    /// </summary>
    protected virtual void SpawnStateCombat(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    EnterCombat();
                    if (!IsKO)
                    {
                        if (Strategy == SpawnStrategy.Wait)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Pending);
                        }
                        else if (Strategy == SpawnStrategy.WaitAndAttack)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.AttackDefault);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// JumpAway's rise speed ramps from 0 to 500 over SEEK_ANGLE_THRESHOLD_PERIOD (0.3 s). At 0.15
    /// s the factor is 0.5, so Z grows by 250 per second. The enemy goes inactive once off screen.
    /// </summary>
    protected void SpawnStateDespawning(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                _localTimer = 0.0f;
                switch (CurrentDespawnStrategy)
                {
                    // None ends the instance immediately and lets the pool remove it again.
                    case DespawnStrategy.None:
                        Active = false;
                        KeepFromPoolRemoval = false;
                        break;
                    case DespawnStrategy.JumpAway:
                        PlayAnimation(JumpFallAnim.ID, false, 1f);
                        BodyComponent.Enabled = false;
                        break;
                }
                break;
            case FSM.StateStep.Tick:
                _localTimer += deltaTime;
                switch (CurrentDespawnStrategy)
                {
                    case DespawnStrategy.JumpAway:
                        float start = SEEK_ANGLE_THRESHOLD_PERIOD;
                        float percent = ParisMath.Clamp(_localTimer / start, 0f, 1f);
                        Position += Vector3.UnitZ * percent * 500 * deltaTime;
                        if (!IsVisibleOnScreen)
                        {
                            Active = false;
                        }
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// Idle is where an enemy with a slot waits, faces the target and decides between attacking,
    /// seeking and counter-attacking. Tick paths that return skip the base Idle handling at the
    /// end.
    /// </summary>
    protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    float total = WeightAttack + WeightGrab;
                    // Grab preference is rolled once per Idle entry. With WeightAttack 1 and
                    // WeightGrab 1 the total is 2, and a random value below 0.5 sets it. A total
                    // of 0 never prefers grabbing.
                    _preferGrabSlot = total > 0 && ParisMath.GetRandom() < WeightGrab / total;
                    _distanceCheckTimer = DistanceCheckTime.GetRandomFloat();
                    if (HowToPlayMagnetized)
                    {
                        _distanceCheckTimer = Math.Min(_distanceCheckTimer, HOW_TO_PLAY_MAGNETIZED_DISTANCE_CHECK_TIME.GetRandomFloat());
                    }
                }
                break;
            case FSM.StateStep.Tick:
                {
                    // While the run-to-idle transition reports true, the rest of Idle waits.
                    if (UpdateHandleRunToIdle())
                    {
                        return;
                    }

                    UpdateTarget();
                    if (Target == null)
                    {
                        if (HasAuthority)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Pending);
                        }
                        return;
                    }

                    // Slot upkeep runs on every Idle tick; losing the slot sends the authority to
                    // Roaming.
                    CheckCombatRingSlot(deltaTime);
                    if (CombatRingSlot == null)
                    {
                        if (HasAuthority)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
                        }
                        return;
                    }

                    // At most one counter roll until _hasTriedToCounterAttack is cleared by the
                    // AttackDefault or JumpKick destructor.
                    if (HasAuthority && !_hasTriedToCounterAttack)
                    {
                        Player victim = FindCounterPunchVictim();
                        if (victim != null)
                        {
                            _hasTriedToCounterAttack = true;
                            if (ParisMath.GetRandom() < CounterAttackChance)
                            {
                                SetTarget(victim, true);
                                _fsm.ChangeState((byte)EnemySpawnCombatState.CounterAttack);
                                return;
                            }
                        }
                    }

                    if (CanFaceTarget)
                    {
                        if (Math.Abs(Target.Position.X - Position.X) >= MIN_DISTANCE_BEFORE_FACE_CHANGE)
                        {
                            TurnToFace(Target);
                        }
                    }

                    if (HasAuthority)
                    {
                        // The slot position is recomputed on every tick, so the destination
                        // follows the moving player.
                        SetSeekDestination(ParisMath.ToVector2(CombatRingSlot.GetPosition(this)));
                    }

                    if (!_seekDestination.HasValue)
                    {
                        return;
                    }

                    _distanceCheckTimer -= deltaTime;
                    // After reaching a buzz position, an attack or grab slot holder waits until
                    // the timer expires. It then returns to Seeking only if ready to attack, and
                    // otherwise stays put.
                    if (HasAuthority && _distanceCheckTimer <= 0f && CombatRingSlot != null && _hasReachedBuzzPosition)
                    {
                        if (CombatRingSlot.Type == CombatRingSlotType.Attack || CombatRingSlot.Type == CombatRingSlotType.Grab)
                        {
                            if (IsReadyToAttack)
                            {
                                _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
                            }
                            return;
                        }
                    }
                    if (HasAuthority)
                    {
                        // Evaluating this requests a token as a side effect. If the enemy turns
                        // out to be too far, that token is released below.
                        bool wantsToStartAttack = !ShouldAvoidCounter(Target, GetAttackReach(_defaultAttack).Width, _defaultAttack) && TryStartAttack(isPriorityRequest: false);
                        if (_distanceCheckTimer <= 0f || wantsToStartAttack)
                        {
                            float distSqrToSeekDest = Vector2.DistanceSquared(Position2D, _seekDestination.Value);
                            // Too far means more than 5 units from the destination. An attack slot
                            // without AttackReachXMin still counts as close when the target is
                            // within the default attack's Y depth and our X lies between the
                            // destination and the target.
                            bool isTooFar = distSqrToSeekDest > 25f;
                            if (isTooFar)
                            {
                                if (CombatRingSlot.Type == CombatRingSlotType.Attack)
                                {
                                    if (AttackReachXMin == null)
                                    {
                                        Vector3 enemyToTarget = Target.Position - Position;
                                        bool isToRight = Target.Position.X > _seekDestination.Value.X;
                                        Range xRange = new Range(isToRight ? _seekDestination.Value.X : Target.Position.X, isToRight ? Target.Position.X : _seekDestination.Value.X);
                                        isTooFar = !_defaultAttack.Depth.IsWithin(enemyToTarget.Y) || !xRange.IsWithin(Position.X);
                                    }
                                }
                                if (isTooFar)
                                {
                                    if (wantsToStartAttack)
                                    {
                                        CombatRingSlot.Ring.ReleaseToken(this, false);
                                    }
                                    // After Seeking's direction abort set
                                    // _strictlyWaitToSeekAgain, only an expired timer sends the
                                    // enemy back to Seeking, not a wish to attack.
                                    if (!_strictlyWaitToSeekAgain || _distanceCheckTimer <= 0f)
                                    {
                                        _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
                                    }
                                    return;
                                }
                            }

                            // The timer is renewed only after a check that found the enemy close
                            // enough.
                            _distanceCheckTimer = DistanceCheckTime.GetRandomFloat();
                            if (HowToPlayMagnetized)
                            {
                                _distanceCheckTimer = Math.Min(_distanceCheckTimer, HOW_TO_PLAY_MAGNETIZED_DISTANCE_CHECK_TIME.GetRandomFloat());
                            }
                        }

                        if (wantsToStartAttack)
                        {
                            SelectDefaultAttackState();
                            return;
                        }
                    }

                    if (OnGround && SpecificBehavior == SpecificBehaviorType.Jumper)
                    {
                        StartJump(GameSettings.Singleton.JumpImpulse, true);
                    }

                    // In a tutorial, drifting more than 5 units from the destination sends the
                    // enemy back to Seeking.
                    if (HowToPlayActive)
                    {
                        float distSqrToSeekDest = Vector2.DistanceSquared(Position2D, _seekDestination.Value);
                        if (distSqrToSeekDest > 25f)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
                        }
                        return;
                    }
                }
                break;

            case FSM.StateStep.Destructor:
                {
                    _strictlyWaitToSeekAgain = false;
                }
                break;
        }

        // Reached after Constructor, Destructor and any Tick that did not return early.
        base.StateIdle(stateStep, deltaTime);
    }


    /// <summary>
    /// Set by StateKO when the enemy must blink before despawning.
    /// </summary>
    protected bool _isWaitingToBlink;
    protected float _combatRingUpdateTimer;
    protected bool _preferGrabSlot;
    protected float _distanceCheckTimer;
    protected int _consecutiveAttackCount;
    /// <summary>
    /// Seeking compares each movement direction with this sample, which is refreshed every
    /// SEEK_ANGLE_THRESHOLD_PERIOD.
    /// </summary>
    protected Vector2? _lastMovementDir;
    /// <summary>
    /// Reset at Seeking entry only.
    /// </summary>
    protected float _accumulatedMovementDirDeltaAngle;
    /// <summary>
    /// Set when Seeking aborts on a sharp turn; cleared when Idle exits.
    /// </summary>
    protected bool _strictlyWaitToSeekAgain;
    /// <summary>
    /// Melee reach cached by Reset; null blocks quick melee attacks.
    /// </summary>
    protected Rectangle? _quickMeleeReach;
    protected bool _wantsToQuickMelee;
    /// <summary>
    /// Set when a jump kick chance is rolled in Seeking, so at most one roll happens until
    /// AttackDefault or CounterAttack ends.
    /// </summary>
    protected bool _hasTriedToJumpKick;
    /// <summary>
    /// Cleared when RunInJumpKick starts its kick and set when any jump kick ends, so homing is
    /// reset only for the run-in kick.
    /// </summary>
    protected bool _hasFinishedRunInJumpKick;
    protected bool _hasTriedToCounterAttack;
    /// <summary>
    /// Limits opportunity attacks to one roll per stay in Seeking; the Seeking destructor clears
    /// it.
    /// </summary>
    protected bool _hasTriedOpportunityAttack;
    /// <summary>
    /// Heading to a buzz position to wait out the cooldown.
    /// </summary>
    protected bool _isSeekingBuzzPosition;
    /// <summary>
    /// Heading to a buzz position first because the direct path to the attack slot failed the
    /// ring's angle check.
    /// </summary>
    protected bool _isSeekingBuzzPositionToAttack;
    /// <summary>
    /// Set on reaching a buzz position; Idle then waits for readiness before seeking the slot.
    /// </summary>
    protected bool _hasReachedBuzzPosition;
    protected bool _isRunInAttack;
    protected GameObjectData _spawnCoordinatorData;
    /// <summary>
    /// Owned by this enemy: Reset creates it and Uninit uninitialises and drops it.
    /// </summary>
    protected AnimatedSpawnCoordinator _spawnCoordinator;
    /// <summary>
    /// Target Z for a KiteIn entrance, taken from the placed position.
    /// </summary>
    protected float _desiredKiteHeight;
    /// <summary>
    /// True while a client may compute the slot position itself. The host clears it while steering
    /// to a host-chosen buzz position.
    /// </summary>
    protected bool _clientGetLocalSeekPosition;
    /// <summary>
    /// Pending-send flag for the above; WritePacketInternal clears it once written.
    /// </summary>
    protected bool _replicateClientGetLocalSeekPosition;

    /// <summary>
    /// Holds a block pose with idle movement and a normal attack cooldown. Facing the target is
    /// delayed, and the state ends through the end animation or ShouldFinishBlock.
    /// </summary>
    protected virtual void StateBlocking(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    if (!BlockStartAnim.IsEmpty)
                    {
                        PlayAnimation(BlockStartAnim.ID, false, 1f);
                    }
                    else if (!BlockLoopAnim.IsEmpty)
                    {
                        PlayAnimation(BlockLoopAnim.ID, false, 1f);
                    }
                    else
                    {
                        PlayAnimation(GetIdleAnim(), false, 1f);
                    }

                    StartIdleMovement();
                    ApplyNormalAttackCooldown();
                    _localTimer = 0f;
                    break;
                }
            case FSM.StateStep.Tick:
                {
                    TickIdleMovement(deltaTime);
                    if (CanFaceTarget)
                    {
                        // The wait starts only when no wait is running. If the target has moved to
                        // the other side, it is armed with the difficulty duration; if the enemy
                        // already faces the target, it stays 0.
                        if (Math.Abs(Target.Position.X - Position.X) >= MIN_DISTANCE_BEFORE_FACE_CHANGE && !IsTurningAround && _localTimer <= 0f)
                        {
                            bool isFaceTargetFlipped = ParisMath.GetFlipToTarget(Position, Target.Position);
                            if (isFaceTargetFlipped != HorizontalFlipped)
                            {
                                _localTimer = BlockingWaitToFaceDuration.Get(GameInfo.Singleton.DifficultySetting);
                            }
                            else
                            {
                                _localTimer = 0f;
                            }
                        }
                    }

                    if (_localTimer > 0f)
                    {
                        _localTimer -= deltaTime;
                        if (_localTimer <= 0f)
                        {
                            TurnToFace(Target);
                        }
                    }

                    bool returnIdle = false;
                    if (Animator.Finished)
                    {
                        // Start moves on to Loop only when both are named; finishing End is what
                        // returns the enemy to Idle.
                        if (!BlockStartAnim.IsEmpty && !BlockLoopAnim.IsEmpty && Animator.CurrentAnimationName == BlockStartAnim.ID)
                        {
                            PlayAnimation(BlockLoopAnim.ID, false, 1f);
                        }
                        else if (!BlockEndAnim.IsEmpty && Animator.CurrentAnimationName == BlockEndAnim.ID)
                        {
                            returnIdle = true;
                        }
                    }
                    if (ShouldFinishBlock)
                    {
                        // Without Loop or End animations, ShouldFinishBlock ends the block at
                        // once; otherwise End is played first.
                        if (BlockLoopAnim.IsEmpty || BlockEndAnim.IsEmpty)
                        {
                            returnIdle = true;
                        }
                        else if (Animator.CurrentAnimationName != BlockEndAnim.ID)
                        {
                            PlayAnimation(BlockEndAnim.ID, false, 1f);
                        }
                    }
                    if (_localTimer > 0f) // don't return idle until local timer is done
                    {
                        returnIdle = false;
                    }
                    if (returnIdle)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                {
                    StopIdleMovement();
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// Inactive sets hurtability from CanBeHurtInactive. Outside Survival mode it lets playfield
    /// passive speed move the body. Leaving the state makes the enemy hurtable and restores the
    /// class setting.
    /// </summary>
    protected void StateInactive(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CanBeHurt = CanBeHurtInactive;
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = GameInfo.Singleton.GameMode != GameMode.Survival;
                break;
            case FSM.StateStep.Destructor:
                CanBeHurt = true;
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
                break;
        }
    }

    /// <summary>
    /// Enters from off screen, or from below for RunInUpward, and runs to a destination. On arrival
    /// the authority acts according to the strategy, while clients idle until the replicated state
    /// arrives.
    /// </summary>
    protected void StateRunIn(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                StartRunning();
                ToggleShadow(HasShadow);
                GameCamera2d cam = Scene2d.Active.CurrentCamera;
                if (cam != null)
                {
                    Rectangle camRect = cam.GetScreenZone();
                    if (Strategy == SpawnStrategy.RunInUpward)
                    {
                        // RunInUpward starts below the camera zone by one frame height and seeks
                        // its placed Y with boundary Y collision off.
                        Position = Position.WithY(camRect.Bottom + Animator.GetCurrentFrameRect().Height); // start offscreen by frame height
                    }
                    else
                    {
                        RepositionForRunIn();
                    }
                    // RunInAttack, RunInShoot and a tutorial enemy that may not move run back to
                    // their placed X.
                    if (Strategy == SpawnStrategy.RunInAttack || Strategy == SpawnStrategy.RunInShoot || (HowToPlayActive && !HowToPlayCanMove))
                    {
                        SetSeekDestination(ParisMath.ToVector2(Position.WithX(InitialPosition.X)));
                    }
                    else if (Strategy == SpawnStrategy.RunInUpward)
                    {
                        SetSeekDestination(ParisMath.ToVector2(Position.WithY(InitialPosition.Y)));
                        BodyComponent.CollideWithBoundaryY = false;
                    }
                    else
                    {
                        // The destination is the chosen distance inside the camera edge the enemy
                        // came in from. Facing right with the zone's left edge at 1000 and the
                        // default 160, the seek destination X is 1160.
                        float offsetFromCamEdge = RunInDistanceInstance > 0f ? RunInDistanceInstance : (Strategy == SpawnStrategy.RunInJumpKick ? RunInJumpKickDistance : RunInDistance);
                        SetSeekDestination(ParisMath.ToVector2(Position.WithX(IsFacingRight ? camRect.Left + offsetFromCamEdge : camRect.Right - offsetFromCamEdge)));
                    }
                }
                // The body returns with only gravity and no crossing limit on X, so the enemy can
                // enter past the screen edge. Passive playfield speed is off meanwhile.
                BodyComponent.Enabled = true;
                BodyComponent.Displacement.Speed = Vector3.Zero;
                BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                BodyComponent.CollideWithBoundaryX = false;
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
                if (HasAuthority)
                {
                    // Clearing the target on the authority means arrival handlers that need one
                    // call UpdateTarget afresh.
                    SetTarget(null);
                }

                if (Strategy == SpawnStrategy.RunInWait)
                {
                    _localTimer = RunInWaitTime;
                }
                break;
            case FSM.StateStep.Tick:
                {
                    UpdateRunning();
                    if (!_seekDestination.HasValue)
                    {
                        return;
                    }
                    if (!HasReachedSeekDestination)
                    {
                        Vector2 moveDir = ParisMath.NormalizedOrZero(_seekDestination.Value - Position2D);
                        RunInDirection(moveDir, (RunInUseWalkSpeed ? WalkSpeed : RunSpeed) * CurrentMovementSpeedFactor, (RunInUseWalkSpeed ? WalkAcceleration : RunAcceleration) * CurrentMovementSpeedFactor);
                    }
                    else
                    {
                        if (HasAuthority)
                        {
                            switch (Strategy)
                            {
                                case SpawnStrategy.RunInJumpKick:
                                    _hasFinishedRunInJumpKick = false;
                                    _fsm.ChangeState((byte)EnemySpawnCombatState.JumpKick);
                                    break;
                                case SpawnStrategy.RunInDynamite:
                                    UpdateTarget();
                                    if (this is FootDynamite && Target != null)
                                    {
                                        (this as FootDynamite).OnRunInDynamite();
                                    }
                                    else
                                    {
                                        _fsm.ChangeState((byte)EnemySpawnCombatState.Pending);
                                    }
                                    break;
                                case SpawnStrategy.RunInAttack:
                                    // Set before choosing the attack so it needs no token;
                                    // StopAttack clears it.
                                    _isRunInAttack = true;
                                    UpdateTarget();
                                    SelectDefaultAttackState();
                                    break;
                                case SpawnStrategy.RunInShoot:
                                    _isRunInAttack = true;
                                    UpdateTarget();
                                    SelectDefaultShootState();
                                    break;
                                case SpawnStrategy.RunInWait:
                                    if (Animator.CurrentAnimationName != GetIdleAnim())
                                    {
                                        StartIdleMovement();
                                        PlayAnimation(GetIdleAnim(), false, 1f);
                                    }
                                    // The RunInWait timer runs only after arrival; when it ends
                                    // the enemy goes Pending.
                                    _localTimer -= deltaTime;
                                    if (_localTimer <= 0f)
                                    {
                                        _fsm.ChangeState((byte)EnemySpawnCombatState.Pending);
                                    }
                                    break;
                                case SpawnStrategy.RunInBlockAndWait:
                                    if (this is FootBlocking)
                                    {
                                        (this as FootBlocking).DoBlockAndWait();
                                    }
                                    else
                                    {
                                        _fsm.ChangeState((byte)EnemySpawnCombatState.Pending);
                                    }
                                    break;
                                default:
                                    _fsm.ChangeState((byte)EnemySpawnCombatState.Pending);
                                    break;
                            }
                        }
                        else
                        {
                            StartIdleMovement();
                            if (Animator.CurrentAnimationName != GetIdleAnim())
                            {
                                PlayAnimation(GetIdleAnim(), false, 1f);
                            }
                        }
                    }
                }
                break;
            // Restores the boundary and passive-speed settings and, in Survival mode, adds camera
            // collision for the rest of its life.
            case FSM.StateStep.Destructor:
                BodyComponent.CollideWithBoundaryX = true;
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
                if (GameInfo.Singleton.GameMode == GameMode.Survival)
                {
                    BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                }
                if (Strategy == SpawnStrategy.RunInUpward)
                {
                    BodyComponent.CollideWithBoundaryY = true;
                }
                EndRunning();
                break;
        }
    }

    /// <summary>
    /// Turns the body on and plays the appear animation. When it finishes, the authority goes
    /// Pending and clients play idle while waiting for replication.
    /// </summary>
    protected void StateAppear(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                BodyComponent.Enabled = true;
                PlayAnimation(AppearAnimation.ID, false, 1f);
                break;
            case FSM.StateStep.Tick:
                if (Animator.Finished)
                {
                    if (HasAuthority)
                    {
                        _fsm.ChangeState((byte)EnemySpawnCombatState.Pending);
                    }
                    else
                    {
                        StartIdleMovement();
                        PlayAnimation(GetIdleAnim(), false, 1f);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Walks straight down by WaitAndWalkInDownwardsDistance, plays the optional post animation,
    /// then attacks for the AndAttack strategy or goes Pending. Passive playfield speed is off
    /// during the walk.
    /// </summary>
    protected virtual void StateWalkInDownwards(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
                    SetSeekDestination(ParisMath.ToVector2(Position.WithY(Position.Y + WaitAndWalkInDownwardsDistance)));
                    PlayAnimation(GetWalkAnim(), false, 1f);
                    // Set on entry and cleared only when the transition completes.
                    _wasStateInterrupted = true;
                }
                break;
            case FSM.StateStep.Tick:
                {
                    if (!HasReachedSeekDestination)
                    {
                        Vector2 moveDir = ParisMath.NormalizedOrZero(_seekDestination.Value - Position2D);
                        WalkInDirection(moveDir, WalkSpeed * CurrentMovementSpeedFactor, WalkAcceleration * CurrentMovementSpeedFactor, true);
                    }
                    else
                    {
                        bool isTransitionComplete = true;
                        if (PostWalkInDownwardsAnimation.IsValid) // if not valid, play no animation and go into combat
                        {
                            isTransitionComplete = false;
                            if (Animator.CurrentAnimationName != PostWalkInDownwardsAnimation.ID)
                            {
                                StartIdleMovement();
                                PlayAnimation(PostWalkInDownwardsAnimation.ID, false, 1f);
                            }
                            else if (Animator.Finished)
                            {
                                isTransitionComplete = true;
                            }
                        }

                        if (isTransitionComplete)
                        {
                            _wasStateInterrupted = false;
                            if (HasAuthority)
                            {
                                if (Strategy == SpawnStrategy.WaitAndWalkInDownwardsAndAttack)
                                {
                                    SelectDefaultAttackState();
                                }
                                else
                                {
                                    _fsm.ChangeState((byte)EnemySpawnCombatState.Pending);
                                }
                            }
                            else
                            {
                                StartIdleMovement();
                                PlayAnimation(GetIdleAnim(), false, 1f);
                            }
                        }
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                {
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
                    if (Strategy == SpawnStrategy.Billboard)
                    {
                        BodyComponent.CollisionMask |= CollisionFlag.PLAYFIELD;
                    }
                    // On exit, Billboard regains playfield collision and the enemy is moved out of
                    // any wall it ended inside.
                    RepositionOutsideWalls(null);
                }
                break;
        }
    }

    /// <summary>
    /// A jump kick in three phases: the constructor starts the attack, the switch from Antic to
    /// Delivery launches it, and landing or losing horizontal speed ends the flight.
    /// </summary>
    protected void StateJumpKick(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    CurrentAttack = _jumpKickAttack;
                    StartAttack(CurrentAttack);
                    BodyComponent.Displacement.ResetSpeed();
                    // Only the first kick of a RunInJumpKick entrance clears both homing slots.
                    if (Strategy == SpawnStrategy.RunInJumpKick && !_hasFinishedRunInJumpKick)
                    {
                        for (int i = 0; i < 2; ++i)
                        {
                            _homingTimer[i] = 0f;
                            _homingTarget[i] = null;
                        }
                    }
                }
                break;
            case FSM.StateStep.Tick:
                {
                    // Camera collision is added once the enemy is fully on screen; the destructor
                    // removes it outside Survival.
                    if ((BodyComponent.CollisionMask & CollisionFlag.CAMERA) == 0 && IsFullyOnScreen)
                    {
                        BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                    }
                    AttackStates prevAttackState = _currentAttackState;
                    UpdateAttack(deltaTime);
                    // Launch happens on the tick the attack moves from Antic to Delivery:
                    // horizontal speed toward the facing side plus JumpKickVerticalSpeed.
                    if (prevAttackState == AttackStates.Antic && _currentAttackState == AttackStates.Delivery)
                    {
                        Vector2 horzDir = Vector2.UnitX * HorizontalValue;
                        BodyComponent.Displacement.Speed = new Vector3(horzDir * JumpKickHorizontalImpulse.Speed, JumpKickVerticalSpeed);
                        if (JumpKickHorizontalImpulse.Deceleration == 0f)
                        {
                            BodyComponent.Displacement.MaxSpeed = new Vector3(ParisMath.ToVector2(BodyComponent.Displacement.Speed), GravityMaxSpeed);
                        }
                        else
                        {
                            BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                        }
                        BodyComponent.Displacement.Acceleration = new Vector3(JumpKickHorizontalImpulse.Deceleration, JumpKickHorizontalImpulse.Deceleration, GravityAcceleration);
                        FX dustfx = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z));
                        dustfx.PlayAnimation("DustJump", false, 1f);
                        dustfx.HorizontalFlipped = HorizontalFlipped;

                        // The next Tick returns early, so ground checks do not run before physics
                        // has updated collisions after the launch.
                        _isWaitingForCollisionUpdate = true;
                    }
                    if (_isWaitingForCollisionUpdate)
                    {
                        _isWaitingForCollisionUpdate = false;
                        return;
                    }
                    // Landing ends Delivery with a recovery on the ground. Zero horizontal speed
                    // in the air hands the authority to Fall. The finished recovery animation goes
                    // to Pending.
                    if (((BodyComponent.Displacement.Speed.X == 0 || IsOnGround) && _currentAttackState != AttackStates.Antic))
                    {
                        if (_currentAttackState == AttackStates.Delivery && !IsFrozen) // don't count time in hit freeze towards attack active frames
                        {
                            if (IsOnGround)
                            {
                                OnAttackRecoveryStart();
                                BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                                PlayAttackAnimation(CurrentAttack, CurrentAttack.AnimRecovery);
                                SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters", -0.1f, true);
                            }
                            else if (HasAuthority)
                            {
                                _fsm.ChangeState((byte)EnemyState.Fall);
                            }
                        }
                        if (Animator.Finished && _currentAttackState == AttackStates.Recovery)
                        {
                            if (HasAuthority)
                            {
                                _fsm.ChangeState((byte)EnemySpawnCombatState.Pending);
                            }
                            else
                            {
                                StartIdleMovement();
                                PlayAnimation(GetIdleAnim(), false, 1f);
                            }
                        }
                    }
                    return;
                }
            // Ends the attack, drops the extra camera collision outside Survival, marks a run-in
            // kick as done and allows counter rolls again.
            case FSM.StateStep.Destructor:
                StopAttack(false);
                if (GameInfo.Singleton.GameMode != GameMode.Survival)
                {
                    BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
                }
                if (Strategy == SpawnStrategy.RunInJumpKick)
                {
                    _hasFinishedRunInJumpKick = true;
                }
                _hasTriedToCounterAttack = false;
                break;
        }
    }

    /// <summary>
    /// Falls from above onto a target inside GroundPoundZone, or straight down at its own spot when
    /// no target is there. The enemy cannot be hurt during the fall.
    /// </summary>
    protected void StateGroundPound(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    CurrentAttack = _groundPoundAttack;
                    StartAttack(CurrentAttack);
                    _attackLoopTimer = null;
                    BodyComponent.Displacement.ResetSpeed();
                    ToggleShadow(HasShadow);
                    if (HasAuthority)
                    {
                        UpdateTarget();
                        // A target inside the zone pulls the enemy over it, keeping the raised Z.
                        // Otherwise the target is cleared and the pound lands in place.
                        if (Target != null && ParisMath.OffsetExt(GroundPoundZone, Position).Contains(Target.Position2D))
                        {
                            Position = Target.Position.WithZ(Position.Z);
                        }
                        else
                        {
                            SetTarget(null);
                        }
                    }
                    CanBeHurt = false;
                }
                break;
            case FSM.StateStep.Tick:
                {
                    UpdateAttack(deltaTime);
                    // A zero max speed marks the fall as not yet launched. Launching sets a
                    // non-zero max, so this block runs once, when Delivery begins.
                    if (BodyComponent.Displacement.MaxSpeed == Vector3.Zero && _currentAttackState == AttackStates.Delivery)
                    {
                        BodyComponent.Enabled = true;
                        BodyComponent.Displacement.Speed = new Vector3(0, 0, -GroundPoundInitialSpeed);
                        BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GroundPoundAcceleration);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, -GroundPoundMaxSpeed);
                        FX fx = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HitVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z));
                        fx.PlayAnimation("Verticalslicefx", false, 1f);
                    }
                    // Landing during Delivery starts recovery, makes the enemy hurtable again,
                    // shakes the camera and spawns impact effects.
                    if (IsOnGround && _currentAttackState == AttackStates.Delivery && !IsFrozen)
                    {
                        OnAttackRecoveryStart();
                        PlayAttackAnimation(CurrentAttack, CurrentAttack.AnimRecovery);
                        CanBeHurt = true;
                        Scene.ApplyGeneralCameraShake(Vector2.UnitY * 2f, 0.2f, RumbleLevel.Mid, ParisInputType.All, 0ul);
                        FX impactfx = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HitVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z));
                        impactfx.PlayAnimation("Hitsparkoverhead", false, 1f);
                        impactfx.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0f;
                        FX dustfx = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z));
                        dustfx.PlayAnimation("Dustimpactground2", false, 1f);
                    }
                    if (Animator.Finished && _currentAttackState == AttackStates.Recovery)
                    {
                        if (HasAuthority)
                        {
                            SetTarget(null);
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Pending);
                        }
                        else
                        {
                            StartIdleMovement();
                            PlayAnimation(GetIdleAnim(), false, 1f);
                        }
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                {
                    CanBeHurt = true;
                    SetTarget(null, false);
                    StopAttack(false);
                }
                break;
        }
    }

    /// <summary>
    /// Waits in idle movement with no target. The authority moves to Roaming (or Idle when slots
    /// are not allowed) as soon as UpdateTarget finds a player.
    /// </summary>
    protected virtual void StatePending(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    StartHandleRunToIdle();
                    // Clearing the target on entry makes the next UpdateTarget choose afresh.
                    SetTarget(null);
                    StartIdleMovement();
                }
                break;
            case FSM.StateStep.Tick:
                {
                    if (UpdateHandleRunToIdle())
                    {
                        return;
                    }
                    TickIdleMovement(deltaTime);
                    if (HasAuthority)
                    {
                        UpdateTarget();
                        if (Target != null)
                        {
                            if (CanAcquireCombatRingSlot)
                            {
                                _fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
                            }
                            else
                            {
                                _fsm.ChangeState((byte)EnemyState.Idle);
                            }
                            return;
                        }
                    }
                    if (OnGround && SpecificBehavior == SpecificBehaviorType.Jumper)
                    {
                        StartJump(GameSettings.Singleton.JumpImpulse, true);
                        return;
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                {
                    StopIdleMovement();
                    EndHandleRunToIdle();
                }
                break;
        }
    }

    /// <summary>
    /// Waits for a ring slot on the target. Leaving Roaming needs a slot; losing the target sends
    /// the enemy back to Pending.
    /// </summary>
    protected virtual void StateRoaming(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    TurnToFace(Target);
                    StartIdleMovement();
                    PlayAnimation(GetIdleAnim(), false, 1f);
                }
                break;
            case FSM.StateStep.Tick:
                {
                    TickIdleMovement(deltaTime);
                    if (HasAuthority)
                    {
                        if (Target == null)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Pending);
                            break;
                        }
                        // If both slot requests fail while the enemy is off screen and not inside
                        // a pit, it teleports onto the target's position to rejoin the fight.
                        if (!CheckCombatRingSlot(deltaTime) && !IsVisibleOnScreen)
                        {
                            if (BodyComponent == null || !BodyComponent.IsInsidePit)
                            {
                                TeleportTo(Target.Position);
                            }
                        }
                        if (CombatRingSlot != null)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
                        }
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                {
                    StopIdleMovement();
                }
                break;
        }
    }

    /// <summary>
    /// Seeking moves toward the ring slot, or to a buzz position while the enemy cannot attack or
    /// the direct angle is refused. Along the way it tries counters, opportunity attacks and jump
    /// kicks, and on arrival it grabs, attacks or idles.
    /// </summary>
    protected virtual void StateSeeking(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                StartWalking();
                _seekDestination = null;
                _lastMovementDir = null;
                _accumulatedMovementDirDeltaAngle = 0f;
                _localTimer = SEEK_ANGLE_THRESHOLD_PERIOD;
                _hasReachedBuzzPosition = false;
                break;
            case FSM.StateStep.Tick:
                {
                    UpdateWalking();
                    if (HasAuthority)
                    {

                        // Leaving the ground while not frozen hands a falling-capable enemy to
                        // Fall.
                        if (!IsFrozen && !OnGround && CanFall)
                        {
                            _fsm.ChangeState((byte)EnemyState.Fall);
                            break;
                        }

                        if (!_hasTriedToCounterAttack)
                        {
                            Player victim = FindCounterPunchVictim();
                            if (victim != null)
                            {
                                _hasTriedToCounterAttack = true;
                                if (ParisMath.GetRandom() < CounterAttackChance)
                                {
                                    SetTarget(victim, true);
                                    _fsm.ChangeState((byte)EnemySpawnCombatState.CounterAttack);
                                    return;
                                }
                            }
                        }

                        GameCamera2d cam = Scene2d.Active.CurrentCamera;
                        Rectangle collision = BodyComponent.GetCollisionAtWorldPos();
                        if (cam != null)
                        {
                            Rectangle camRect = cam.GetScreenZone();
                            // If the collision box is not fully inside the camera zone, the slot
                            // timer is zeroed, so a slot is requested on every tick until it is.
                            if (!camRect.Contains(collision))
                            {
                                _combatRingUpdateTimer = 0f;
                            }
                        }
                        CheckCombatRingSlot(deltaTime);
                        if (CombatRingSlot == null)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
                            break;
                        }
                    }

                    // A client without a slot just waits for the authority's state.
                    if (CombatRingSlot == null)
                    {
                        break;
                    }

                    if (HasAuthority && !_hasTriedOpportunityAttack)
                    {
                        // Tries players in turn. The first one whose quick melee check succeeds
                        // (leaving a token held) is rolled against the difficulty chance; a failed
                        // roll releases the token and the loop goes on to the remaining players.
                        foreach (Player player in Scene.Players.Values)
                        {
                            if (!player.Active || !player.CanBeAttacked || !IsFacing(player) || !TryQuickMeleeAttack(player))
                            {
                                continue;
                            }

                            _hasTriedOpportunityAttack = true;
                            if (ParisMath.GetRandom() < OpportunityAttackChance.Get(GameInfo.Singleton.DifficultySetting))
                            {
                                SetTarget(player, true);
                                _fsm.ChangeState((byte)EnemySpawnCombatState.QuickMeleeAttack);
                                return;
                            }
                            else
                            {
                                player.CombatRing.ReleaseToken(this, false);
                            }
                        }
                    }

                    // Three cases: heading to a buzz position on the way to an attack stays fixed;
                    // waiting at a buzz position switches back to the slot once ready; and normal
                    // seeking follows the slot each tick.
                    if (!_isSeekingBuzzPositionToAttack)
                    {
                        if (_isSeekingBuzzPosition)
                        {
                            // Once ready with an attack or grab slot, the enemy heads for the
                            // slot. If the ring refuses that angle, it detours through a priority
                            // buzz position first.
                            if (HasAuthority && IsReadyToAttack && CombatRingSlot != null && (CombatRingSlot.Type == CombatRingSlotType.Attack || CombatRingSlot.Type == CombatRingSlotType.Grab))
                            {
                                SetSeekDestination(ParisMath.ToVector2(CombatRingSlot.GetPosition(this)), true);
                                _isSeekingBuzzPosition = false;
                                if (_seekDestination.HasValue && !CombatRingSlot.Ring.ValidateSeekDestinationAngle(this, _seekDestination.Value))
                                {
                                    Vector2? buzzPos = Target.CombatRing.GetBuzzPosition(this, true);
                                    if (buzzPos != null)
                                    {
                                        SetSeekDestination(buzzPos, true);
                                        _isSeekingBuzzPositionToAttack = true;
                                    }
                                }
                                // if this was the host computing the position, remote client must also compute the destination locally
                                _clientGetLocalSeekPosition = false;
                                _replicateClientGetLocalSeekPosition = true;
                                _lastMovementDir = null;
                            }
                        }
                        else
                        {
                            // The slot position is computed locally on the authority, and on a
                            // client while allowed.
                            if (HasAuthority || _clientGetLocalSeekPosition)
                            {
                                SetSeekDestination(ParisMath.ToVector2(CombatRingSlot.GetPosition(this)));
                                if (HasAuthority)
                                {
                                    // The send flag is raised only when the client flag goes from
                                    // false back to true; a flag that was already true sends
                                    // nothing.
                                    _replicateClientGetLocalSeekPosition = !_clientGetLocalSeekPosition;
                                    _clientGetLocalSeekPosition = true;
                                }
                            }
                            if (!_seekDestination.HasValue)
                            {
                                return;
                            }
                            if (HasAuthority)
                            {
                                // A refused approach angle diverts the authority to a buzz
                                // position. The client flag is cleared and a send is queued only
                                // if the flag was true.
                                if (!CombatRingSlot.Ring.ValidateSeekDestinationAngle(this, _seekDestination.Value))
                                {
                                    if (Target != null)
                                    {
                                        Vector2? buzzPos = Target.CombatRing.GetBuzzPosition(this, true);
                                        if (buzzPos != null)
                                        {
                                            SetSeekDestination(buzzPos, true);
                                            _replicateClientGetLocalSeekPosition = _clientGetLocalSeekPosition;
                                            _clientGetLocalSeekPosition = false;
                                            _isSeekingBuzzPosition = true;
                                            _lastMovementDir = null;
                                            break;
                                        }
                                    }
                                }

                                // An enemy not yet ready to attack waits at a non-priority buzz
                                // position instead of crowding its attack or grab slot.
                                if (BuzzOnAttackNotReady && !IsReadyToAttack && Target != null && CombatRingSlot != null)
                                {
                                    if (CombatRingSlot.Type == CombatRingSlotType.Attack || CombatRingSlot.Type == CombatRingSlotType.Grab)
                                    {
                                        Vector2? buzzPos = Target.CombatRing.GetBuzzPosition(this, false);
                                        if (buzzPos != null)
                                        {
                                            SetSeekDestination(buzzPos, true);
                                            _replicateClientGetLocalSeekPosition = _clientGetLocalSeekPosition;
                                            _clientGetLocalSeekPosition = false;
                                            _isSeekingBuzzPosition = true;
                                            _lastMovementDir = null;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Pit avoidance applies only on foot.
                    if (_seekDestination.HasValue && !HasFlyingVehicle && !IsFlying)
                    {
                        SeekAvoidPits();
                    }
                    Vector2 movementDir = HandleSeekMovement(deltaTime);
                    if (CanFaceTarget)
                    {
                        float dist = Vector2.DistanceSquared(Position2D, Target.Position2D);
                        // A negative AlwaysFaceTargetDist means always face the target. Otherwise
                        // the enemy faces it only inside that distance and at least 8 units away
                        // horizontally.
                        if (AlwaysFaceTargetDist < 0f || (dist < _alwaysFaceTargetDistSqr && Math.Abs(Target.Position.X - Position.X) >= MIN_DISTANCE_BEFORE_FACE_CHANGE))
                        {
                            TurnToFace(Target);
                        }
                    }
                    if (Target != null && JumpKickChance > 0f && !_hasTriedToJumpKick && IsReadyToAttack)
                    {
                        // The probe is half the homing length wide and twice the homing radius
                        // tall. Facing right it spans from X plus half the homing length to X plus
                        // the full length; facing left, from X minus the length minus 1 to X minus
                        // half the length. With length 100, radius 20 and position (500, 300),
                        // facing right covers X 550 to 600 and Y 280 to 320.
                        var jumpKickRect = new Rectangle((int)(HorizontalFlipped ? Position.X - _jumpKickAttack.HomingLength - 1 : Position.X + _jumpKickAttack.HomingLength / 2), (int)(Position.Y - _jumpKickAttack.HomingRadius), (int)_jumpKickAttack.HomingLength / 2, (int)_jumpKickAttack.HomingRadius * 2);

                        if (jumpKickRect.Contains(Target.Position2D) && !ShouldAvoidCounter(Target, GetAttackReach(_jumpKickAttack).Width, _jumpKickAttack))
                        {
                            Range yRange = _jumpKickAttack.Depth;
                            yRange = yRange.Offset(Position.Y);
                            // The attack's depth, offset to our Y, must overlap the target's
                            // vulnerability depth, and the target must not be higher than us.
                            if (yRange.Intersects(Target.Get3DVulnerabilityBoxDepth(0)))
                            {
                                if (Target.Active && Target.BodyComponent.Enabled && !Target.IsDead && Target.Position.Z <= Position.Z)
                                {
                                    // The roll is marked as used before it is made, so a miss
                                    // waits until AttackDefault or CounterAttack ends for another
                                    // try.
                                    _hasTriedToJumpKick = true;
                                    if (ParisMath.GetRandom() < JumpKickChance && TryStartAttack(false) && !HowToPlayActive)
                                    {
                                        _fsm.ChangeState((byte)EnemySpawnCombatState.JumpKick);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    if (_seekDestination.HasValue && CanReachSeekDestination && IsOnGround && HasReachedSeekDestination)
                    {
                        if (WantsToGrab)
                        {
                            if (TryStartGrabTarget())
                            {
                                // A victim owned by this peer is grabbed at once; a victim owned
                                // by another peer first goes through GrabRemote.
                                if (Target.HasAuthority)
                                {
                                    _fsm.ChangeState((byte)EnemySpawnCombatState.Grab);
                                }
                                else if (Target != null && Target.RemoteRole == NetworkRole.Authority)
                                {
                                    _fsm.ChangeState((byte)EnemySpawnCombatState.GrabRemote);
                                }
                                return;
                            }
                        }
                        else
                        {
                            if (_shouldTryToAttackAtSeekDestination && !_isSeekingBuzzPositionToAttack && !ShouldAvoidCounter(Target, GetAttackReach(_defaultAttack).Width, _defaultAttack) && TryStartAttack(false))
                            {
                                SelectDefaultAttackState();
                                return;
                            }
                            else if (HasAuthority)
                            {
                                // Reaching the detour buzz point resumes seeking the slot without
                                // leaving Seeking.
                                if (_isSeekingBuzzPositionToAttack)
                                {
                                    _isSeekingBuzzPositionToAttack = false;
                                    _lastMovementDir = null; // reset calculation for when switching back to attack slot position
                                    return;
                                }
                                else if (_isSeekingBuzzPosition)
                                {
                                    // Reaching a cooldown buzz point sets a minimum cooldown and
                                    // marks the point reached, which Idle then waits on.
                                    if (!HowToPlayMagnetized)
                                    {
                                        _attackCooldownTimer = Math.Max(_attackCooldownTimer, AttackCooldownMinAfterBuzz.GetRandomFloat() * CurrentAttackCooldownFactor);
                                    }
                                    _hasReachedBuzzPosition = true;
                                }
                                _fsm.ChangeState((byte)EnemyState.Idle);
                                return;
                            }
                            else
                            {
                                _fsm.ChangeState((byte)EnemyState.Idle);
                                return;
                            }
                        }
                    }
                    // Compares the current direction with one sampled up to 0.3 s earlier. A turn
                    // wider than ParisMath.EighthTau (45° if Tau is the full circle) aborts to
                    // Idle with a strict wait. Example: a sample of (1, 0) and a current direction
                    // of (0.6, 0.8) differ by about 53°, so the enemy stops. Pit overrides disable
                    // the check.
                    if (HasAuthority && movementDir != Vector2.Zero && UseSeekDestinationAngleThresholdAbort)
                    {
                        if (_lastMovementDir != null && _seekDestinationDirOverrideX == null && _seekDestinationDirOverrideY == null)
                        {
                            float deltaAngle = ParisMath.AngleBetween(_lastMovementDir.Value, movementDir);
                            if (Math.Abs(deltaAngle) > ParisMath.EighthTau)
                            {
                                _strictlyWaitToSeekAgain = true;
                                _fsm.ChangeState((byte)EnemyState.Idle);
                            }
                            else
                            {
                                _localTimer -= deltaTime;
                                if (_localTimer <= 0f)
                                {
                                    _lastMovementDir = movementDir;
                                    _localTimer += SEEK_ANGLE_THRESHOLD_PERIOD;
                                }
                            }
                        }
                        else
                        {
                            _lastMovementDir = movementDir;
                        }
                    }
                }
                break;
            case FSM.StateStep.PostTick:
                {
                    // After a collision with the playfield, a step higher than MaxHopStepSize but
                    // within EnemyReachableHeight above our Z makes the authority jump toward the
                    // destination.
                    if (HasAuthority && _seekDestination.HasValue && CanStepJump && (BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.HasCollidedWithPlayfieldOnY))
                    {
                        Vector2 dir = ParisMath.NormalizedOrZero(_seekDestination.Value - Position2D);
                        if (dir != Vector2.Zero && !IsFlying && DetectStep(out float height) && height > GameSettings.Singleton.MaxHopStepSize && (Position.Z + GameSettings.Singleton.EnemyReachableHeight) >= height)
                        {
                            JumpDir = dir;
                            _fsm.ChangeState((byte)EnemyState.Jump);
                            return;
                        }
                    }
                }
                break;
            // Clears buzz, opportunity and pit-override state, so the next stay in Seeking starts
            // fresh.
            case FSM.StateStep.Destructor:
                StopWalk();
                EndWalking();
                _isSeekingBuzzPosition = false;
                _isSeekingBuzzPositionToAttack = false;
                _hasTriedOpportunityAttack = false;
                _seekDestinationDirOverrideX = null;
                _seekDestinationDirOverrideY = null;
                break;
        }
    }

    /// <summary>
    /// Installs the counter attack, adds the target's first attack-box damage info to the processed
    /// hits, and runs the shared attack logic. Leaving allows another jump kick roll.
    /// </summary>
    protected virtual void StateCounterAttack(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CurrentEnemyAttack = _counterPunchAttack;
                if (Target != null)
                {
                    DamageInfo dmgInfo = Target.GetAttackBoxDamageInfo(0);
                    AddHitToProcessed(dmgInfo);
                }
                break;
            case FSM.StateStep.Destructor:
                _hasTriedToJumpKick = false;
                break;
        }
        BaseStateAttack(stateStep, deltaTime);
    }

    /// <summary>
    /// Counts toward MaxConsecutiveAttacks. Leaving clears both the jump kick and counter flags.
    /// </summary>
    protected virtual void StateAttackDefault(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CurrentEnemyAttack = _defaultAttack;
                _consecutiveAttackCount++;
                break;
            case FSM.StateStep.Destructor:
                _hasTriedToJumpKick = false;
                _hasTriedToCounterAttack = false;
                break;
        }
        BaseStateAttack(stateStep, deltaTime);
    }

    /// <summary>
    /// Chained from OnAttackEnd; it does not add to the consecutive count.
    /// </summary>
    protected void StateAttack2(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CurrentEnemyAttack = _attack2;
                break;
        }
        BaseStateAttack(stateStep, deltaTime);
    }

    protected void StateAttackFinisher(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CurrentEnemyAttack = _attackFinisher;
                break;
        }
        BaseStateAttack(stateStep, deltaTime);
    }

    /// <summary>
    /// A knockdown releases the slot. When the pre-death timer runs out, the authority despawns,
    /// while a client keeps only vertical motion until the despawn arrives.
    /// </summary>
    protected override void StateKnockdownFall(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateKnockdownFall(stateStep, deltaTime);
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    if (HasAuthority)
                    {
                        _wantsToReleaseCurrentSlot = true;
                    }
                    break;
                }
            case FSM.StateStep.Tick:
                {
                    if (_preDeathTimer != null && _preDeathTimer <= 0f)
                    {
                        if (HasAuthority)
                        {
                            Despawn();
                        }
                        else
                        {
                            // Multiplying by UnitZ keeps only Z: a speed of (120, -40, 80) becomes
                            // (0, 0, 80).
                            BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                            BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                            BodyComponent.Displacement.Acceleration *= Vector3.UnitZ;
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Scattering releases the slot on the authority and does nothing else here.
    /// </summary>
    protected void StateScatter(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                if (HasAuthority)
                {
                    _wantsToReleaseCurrentSlot = true;
                }
                break;
        }
    }

    /// <summary>
    /// Holds a grab started in Seeking or by replication. A lost or inactive victim ends it.
    /// </summary>
    protected void StateGrab(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    if (StartGrab())
                    {
                        BodyComponent.Displacement.Speed = Vector3.Zero;
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                        PlayAnimation(GrabAnim.ID, false, 1f);
                    }
                    break;
                }
            case FSM.StateStep.Tick:
                {
                    if (_grabTarget == null || !_grabTarget.Active)
                    {
                        StopGrab(StopGrabReason.VictimInterrupted);
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                {
                    // Which stop reason is used depends on who owns the decision: the authority
                    // with its token, a victim this peer controls, or plain replication on a
                    // client.
                    if (HasAuthority && (CombatRingSlot == null || CombatRingSlot.Ring.HasToken(this)))
                    {
                        StopGrab(StopGrabReason.AttackerInterrupted);
                    }
                    else if (HasReactionAuthority && _grabTarget != null && _grabTarget.HasAuthority)
                    {
                        StopGrab(StopGrabReason.AttackerInterrupted);
                    }
                    else if (!HasAuthority)
                    {
                        StopGrab(StopGrabReason.AuthoritativeReplication);
                    }
                    StopOverlayAnimation();
                    break;
                }
        }
    }

    /// <summary>
    /// The authority idles for up to 1 s waiting for the victim's peer. A client that owns the
    /// victim switches to Grab once the victim is within grab range.
    /// </summary>
    protected void StateGrabRemote(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                    PlayAnimation(IdleAnim.ID, false, 1f);
                    if (HasAuthority)
                    {
                        _localTimer = 1f;
                    }
                    break;
                }
            case FSM.StateStep.Tick:
                {
                    if (HasAuthority)
                    {
                        _localTimer -= deltaTime;
                        if (Target == null || _localTimer <= 0f)
                        {
                            _fsm.ChangeState((byte)EnemyState.Idle);
                            break;
                        }
                    }
                    else if (Target != null && !HasAuthority && Target.HasAuthority && IsGrabVictimInRange(Target))
                    {
                        _fsm.ChangeState((byte)EnemySpawnCombatState.Grab);
                        break;
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                {
                    // Leaving for anything but Grab while still holding a token cancels the grab
                    // on the authority.
                    if (_fsm.NextState != (byte)EnemySpawnCombatState.Grab && HasAuthority && CombatRingSlot != null && CombatRingSlot.Ring.HasToken(this))
                    {
                        StopGrab(StopGrabReason.AttackerInterrupted);
                    }
                    StopOverlayAnimation();
                    break;
                }
        }
    }

    /// <summary>
    /// Uses CurrentAttack rather than CurrentEnemyAttack and counts toward consecutive attacks.
    /// </summary>
    protected void StateQuickMeleeAttack(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CurrentAttack = _meleeAttack;
                _consecutiveAttackCount++;
                break;
        }
        BaseStateAttack(stateStep, deltaTime);
    }

    /// <summary>
    /// A knockdown arc with no hit, used by KnockdownInPlace: ascending then descending animation,
    /// and on landing either the KO state or GetUp.
    /// </summary>
    protected void StateKnockdownFallNoHit(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    PlayAnimation(KnockdownAscendingAnim.ID, false, 1f);
                    _isWaitingForCollisionUpdate = true;
                    EnableFallOffBottomIfKO();
                    break;
                }
            case FSM.StateStep.Tick:
                {
                    // The first Tick after entry is skipped so ground checks use updated
                    // collisions.
                    if (_isWaitingForCollisionUpdate)
                    {
                        _isWaitingForCollisionUpdate = false;
                        return;
                    }

                    if (IsOnGround)
                    {
                        if (IsKO)
                        {
                            _fsm.ChangeState((byte)KOState);
                        }
                        else
                        {
                            _fsm.ChangeState((byte)EnemyState.GetUp);
                        }
                        break;
                    }

                    if (BodyComponent.Displacement.Speed.Z <= 0f && Animator.CurrentAnimationName == KnockdownAscendingAnim.ID)
                    {
                        PlayAnimation(KnockdownDescendingAnim.ID, false, 1f);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Hops backwards after an attack chain. It releases the slot, jumps with gravity, plays Start,
    /// Midair, MidairEnd and Landing, then returns to Idle.
    /// </summary>
    protected void StateRetreating(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                if (CombatRingSlot != null)
                {
                    _wantsToReleaseCurrentSlot = true;
                }
                // Horizontal speed is against the facing direction: facing right (HorizontalValue
                // 1) with Speed 200 gives X speed -200.
                BodyComponent.Displacement.Speed = new Vector3(RetreatHorizontalImpulse.Speed * -HorizontalValue, 0, RetreatVerticalSpeed);
                BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                BodyComponent.Displacement.Acceleration = new Vector3(RetreatHorizontalImpulse.Deceleration, 0, GravityAcceleration);
                PlayAnimation("RetreatStart", false, 1f);
                FX dustFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z));
                dustFX.PlayAnimation("DustSliding", false, 1f);
                dustFX.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0f;
                _isWaitingForCollisionUpdate = true; // wait to raycast, because midair raycast can delay a frame and result in wrong immediate anims played
                BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                break;
            case FSM.StateStep.Tick:
                if (Animator.Finished && Animator.CurrentAnimationName == "RetreatStart")
                {
                    PlayAnimation("RetreatMidair", false, 1f);
                }
                else
                {
                    if (_isWaitingForCollisionUpdate)
                    {
                        _isWaitingForCollisionUpdate = false;
                        return;
                    }

                    // Within 8 units above the floor while descending, the end-of-air animation
                    // starts.
                    if (BodyComponent.Displacement.Speed.Z < 0f && Animator.CurrentAnimationName == "RetreatMidair" && Position.Z - Scene.Playfield.GetHeightAtPos(Position2D, true).Height < 8f)
                    {
                        PlayAnimation("RetreatMidairEnd", false, 1f);
                    }
                    else if (IsOnGround)
                    {
                        BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                        if (Animator.CurrentAnimationName != "RetreatLanding")
                        {
                            PlayAnimation("RetreatLanding", false, 1f);
                            SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters", -0.1f, true);
                        }
                        else if (Animator.Finished && Animator.CurrentAnimationName == "RetreatLanding")
                        {
                            _fsm.ChangeState((byte)EnemyState.Idle);
                        }
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                if (GameInfo.Singleton.GameMode != GameMode.Survival)
                {
                    BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
                }
                break;
        }
    }

    /// <summary>
    /// Launches along two angles at JumpToPositionSpeed with gravity and lands into Idle, Land or
    /// an attack depending on Strategy.
    /// </summary>
    protected virtual void StateJumpToPosition(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    if (Scene == null)
                    {
                        return;
                    }
                    _isWaitingForCollisionUpdate = true;
                    float angle = ParisMath.DegreeToRadian(JumpToPositionAngleHorizontal);
                    Vector2 wings = ParisMath.Vector2FromAngle(angle);
                    float spirit = ParisMath.DegreeToRadian(JumpToPositionAngleVertical);
                    Vector2 carotte = ParisMath.Vector2FromAngle(spirit);
                    // Direction is the vertical angle's X part times the horizontal angle's
                    // vector, with the vertical angle's Y part on Z. If Vector2FromAngle returns
                    // (cos, sin), the defaults of 45° vertical, 0° horizontal and speed 250 give
                    // about (177, 0, 177) before InvertFacing adjusts it for facing.
                    Vector3 dir = new Vector3(carotte.X * wings.X, carotte.X * wings.Y, carotte.Y);
                    dir = ParisMath.InvertFacing(dir, IsFacingRight);
                    BodyComponent.Displacement.Speed = dir * JumpToPositionSpeed;
                    // Horizontal speed is capped at its launch value, and Z falls under gravity.
                    BodyComponent.Displacement.MaxSpeed = new Vector3(BodyComponent.Displacement.Speed.X, BodyComponent.Displacement.Speed.Y, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
                    CanBeMovedByClientAttack = false;
                    break;
                }
            case FSM.StateStep.Tick:
                {
                    // Nothing happens while displacement is off.
                    if (!BodyComponent.Displacement.Enabled)
                    {
                        return;
                    }
                    if (_isWaitingForCollisionUpdate)
                    {
                        _isWaitingForCollisionUpdate = false;
                        return;
                    }
                    if (IsOnGround)
                    {
                        switch (Strategy)
                        {
                            case SpawnStrategy.JumpToPositionAndAttack:
                                SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters", -0.1f, true);
                                SelectDefaultAttackState();
                                break;

                            case SpawnStrategy.JumpThroughToPosition:
                                if (Animator.CurrentAnimationName == JumpThroughLandAnimation.ID)
                                {
                                    if (Animator.Finished)
                                    {
                                        _fsm.ChangeState((byte)EnemyState.Idle);
                                    }
                                }
                                else
                                {
                                    SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters", -0.1f, true);
                                    StartIdleMovement();
                                    PlayAnimation(JumpThroughLandAnimation.ID, false, 1f);
                                }
                                break;

                            default:
                                _fsm.ChangeState((byte)EnemyState.Land);
                                break;
                        }
                        return;
                    }
                    else
                    {
                        if (Strategy == SpawnStrategy.JumpThroughToPosition)
                        {
                            break;
                        }

                        // For the other strategies, peak is followed by up or fall depending on Z
                        // speed, and up switches to fall once descending. JumpThroughToPosition
                        // keeps its jump animation in the air.
                        if (Animator.CurrentAnimationName == GetJumpPeakAnim())
                        {
                            if (Animator.Finished)
                            {
                                if (BodyComponent.Displacement.Speed.Z > 0f)
                                {
                                    PlayAnimation(JumpUpAnim.ID, false, 1f);
                                }
                                else
                                {
                                    PlayAnimation(JumpFallAnim.ID, false, 1f);
                                }
                            }
                        }
                        else if (BodyComponent.Displacement.Speed.Z < 0f && Animator.CurrentAnimationName == JumpUpAnim.ID)
                        {
                            PlayAnimation(JumpFallAnim.ID, false, 1f);
                        }
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
                CanBeMovedByClientAttack = true;
                if (GameInfo.Singleton.GameMode == GameMode.Survival)
                {
                    BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                }
                break;
        }
    }

    /// <summary>
    /// The vehicle slides in from 100 units above at 300 per second, then the enemy falls. At 60
    /// ticks per second that is 5 units per tick, reaching 0 after 20 ticks.
    /// </summary>
    protected void StateFallBlimp(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    PlayAnimation(JumpFallAnim.ID, false, 1f);
                    _vehicleAnimator.Resume();
                    _vehicleOffset = Vector2.UnitY * -100f;
                    break;
                }
            case FSM.StateStep.Tick:
                {
                    float answer = Math.Min(_vehicleOffset.Y + deltaTime * 300f, 0f);
                    _vehicleOffset = _vehicleOffset.WithY(answer);
                    if (answer == 0f)
                    {
                        _fsm.ChangeState((byte)EnemyState.Fall);
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                // Restores the offset and the displacement turned off by SetupFromBlimp.
                _vehicleOffset = _vehicleOffset.WithY(0f);
                BodyComponent.Displacement.Enabled = true;
                break;
        }
    }

    /// <summary>
    /// With no death effect path, the enemy waits EnemyDeathBlinkDelay and then blinks for
    /// EnemyDeathBlinkDuration, unless a death animation is used. With a death animation, it plays
    /// once and the enemy despawns when it finishes.
    /// </summary>
    protected override void StateKO(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateKO(stateStep, deltaTime);
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    _localTimer = 0f;
                    _isWaitingToBlink = false;
                    if (string.IsNullOrEmpty(DeathFXPath))
                    {
                        _isWaitingToBlink = !GameSettings.Singleton.UseEnemyDeathAnim || DeathAnim.IsEmpty || !DeathAnim.IsValid;
                        if (_isWaitingToBlink)
                        {
                            _localTimer = GameSettings.Singleton.EnemyDeathBlinkDelay;
                        }
                    }
                    break;
                }
            case FSM.StateStep.Tick:
                {
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0)
                    {
                        if (_isWaitingToBlink)
                        {
                            Animator.BlinkType = AnimatedObject2d.BlinkTypes.ColorSwap;
                            Animator.BlinkTime = 0.1f;
                            _localTimer = GameSettings.Singleton.EnemyDeathBlinkDuration;
                            _isWaitingToBlink = false;
                        }
                        else
                        {
                            if (GameSettings.Singleton.UseEnemyDeathAnim && !DeathAnim.IsEmpty && Animator.HasAnimationByName(DeathAnim.ID) && Animator.CurrentAnimationName != DeathAnim.ID)
                            {
                                PlayAnimation(DeathAnim.ID, false, 1f);
                            }
                            else if (GameSettings.Singleton.UseEnemyDeathAnim && !DeathAnim.IsEmpty && Animator.HasAnimationByName(DeathAnim.ID) && !Animator.Finished)
                            {
                                // Death animation still playing; wait.
                                ;
                            }
                            else
                            {
                                Despawn();
                            }
                        }
                    }
                    break;
                }
            case FSM.StateStep.Destructor:
                Animator.BlinkType = AnimatedObject2d.BlinkTypes.None;
                break;
        }
    }

    protected EnemySpawn()
    {
    }

    /// <summary>
    /// Write order must match ReadPacketInternal: a flag and the spawn state, a flag and the client
    /// seek flag, then the base data. A full sync always sends both.
    /// </summary>
    protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
    {
        bool shouldReplicateFsm = forGameSync || _fsmSpawn.HasChanged;
        packetWriter.Write(shouldReplicateFsm);
        if (shouldReplicateFsm)
        {
            packetWriter.Write(_fsmSpawn.CurrentState);
        }

        bool shouldReplicateClientGetLocalSeekPosition = forGameSync || _replicateClientGetLocalSeekPosition;
        packetWriter.Write(shouldReplicateClientGetLocalSeekPosition);
        if (shouldReplicateClientGetLocalSeekPosition)
        {
            packetWriter.Write(_clientGetLocalSeekPosition);
            _replicateClientGetLocalSeekPosition = false;
        }
        base.WritePacketInternal(packetWriter, forGameSync);
    }

    /// <summary>
    /// The spawn state byte is always read, to keep the stream aligned, but applied only when
    /// CanNetworkChangeToSpawnState allows it.
    /// </summary>
    protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
    {
        bool wantsToReplicateFSM = packetReader.ReadBoolean();
        if (wantsToReplicateFSM)
        {
            byte fsmState = packetReader.ReadByte();
            if (CanNetworkChangeToSpawnState(fsmState))
            {
                _fsmSpawn.ChangeState(fsmState);
            }
        }

        bool replicateClientGetLocalSeekPosition = packetReader.ReadBoolean();
        if (replicateClientGetLocalSeekPosition)
        {
            _clientGetLocalSeekPosition = packetReader.ReadBoolean();
        }

        base.ReadPacketInternal(packetReader, forGameSync);
    }

    /// <summary>
    /// Replication path into Grab, the one way in since CanNetworkChangeToState refuses it.
    /// </summary>
    protected override void ReplicateStartGrab(Character victim)
    {
        _grabTarget = victim;
        _fsm.ChangeState((byte)EnemySpawnCombatState.Grab);
    }

    /// <summary>
    /// Looks for a player in a dive kick, facing us while we face them, whose predicted
    /// vulnerability box would meet our counter reach. Returns the first match, or null.
    /// </summary>
    private Player FindCounterPunchVictim()
    {
        if (CanCounterPunch && !HowToPlayActive)
        {
            float timeLeftInJumpKick = ENEMY_KO_LANDING_SHAKE_DURATION;
            Rectangle attackReach = GetAttackReach(_counterPunchAttack).OffsetExt(this);
            foreach (IPlayer iplayer in Scene.Players.Values)
            {
                Player target = (Player)iplayer;
                if (target.Active && target.IsInDiveKick && target.IsFacing(this) && IsFacing(target))
                {
                    // Prediction uses p + v·t + ½·a·t² with Z acceleration negated, t being
                    // ENEMY_KO_LANDING_SHAKE_DURATION. With t 0.2, v (100, 0, -200) and a flipped
                    // to (0, 0, 500), the displacement is (20, 0, -30).
                    Vector3 targetAcceleration = target.BodyComponent.Displacement.Acceleration * new Vector3(1, 1, -1);
                    Vector3 predictedTargetAttackBoxPosition = target.Position + target.BodyComponent.Displacement.Speed * timeLeftInJumpKick + 0.5f * targetAcceleration * timeLeftInJumpKick * timeLeftInJumpKick;
                    for (int i = 0; i < target.GetVulnerabilityBoxCount(); ++i)
                    {
                        Rectangle vulArea = target.GetVulnerabilityBox(i, true);
                        // Each vulnerability box is shifted by the 2D projection of the predicted
                        // displacement before testing against our counter reach.
                        if (vulArea.OffsetExt(ParisMath.To2D(predictedTargetAttackBoxPosition - target.Position)).Intersects(attackReach) && !ShouldAvoidCounter(target, GetAttackReach(_counterPunchAttack).Width, _counterPunchAttack))
                        {
                            return target;
                        }
                    }
                }
            }
        }

        return null;
    }
}
