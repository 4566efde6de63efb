/*
 * Abstract enemy built on NonPlayerCharacter. It runs a state machine of movement and hit
 * reactions: idle, land, fall, jump, hurt, knockdown, get-up, wall splat, slip, reactions to being
 * grabbed (thrown, slammed, tossed, suplexed), KO and being sucked into a portal. Around that
 * machine it manages the chosen player target, the combat-ring slot and attack token, attack
 * cooldowns scaled by difficulty, custom-game settings and survival rank, a death flash sequence,
 * and a rank overlay animator kept in step with the main one. The authority peer makes the
 * decisions and tells mirror peers through linked network messages and the packet hooks; mirrors
 * apply those messages without sending them back. Each frame Tick handles any deferred slot
 * release before base.Tick. Hit results from ProcessAttackResult pick the next state. Each state
 * method is called with Constructor, Tick, optional PostTick and Destructor steps.
 */
using CalteRia.System;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Save;
using CalteRia.Scene;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Actor.Components;
using Paris.Game.Actor.ExoticGameplay;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.Game.Triggers;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System.Utilities;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Abstract base for enemies. AddStates registers every movement and reaction state here, but
    /// not BaseStateAttack or EnemyState.Custom, so any attack or custom behaviour state has to be
    /// added elsewhere. As an ICameraBlockWaveObject, IsBlockingWaveCompletion and
    /// CanBlockCameraWhenInactive decide whether this enemy holds up its wave.
    /// </summary>
    public abstract class Enemy : NonPlayerCharacter, ICameraBlockWaveObject
    {
        /// <summary>
        /// Editor category name for AI-tuning properties. It is kept as a constant so derived
        /// classes can group their own properties with the ones declared here.
        /// </summary>
        protected const string CATEGORY_CLASS_AI = "Class - AI";
        protected const string CATEGORY_CLASS_RANK = "Class - Rank";
        /// <summary>
        /// Animation message that makes AnimationMessageReceived spawn the exploding-enemy blast
        /// projectile, when exploding enemies are enabled by custom game or by the survival
        /// modifier profile.
        /// </summary>
        protected const string ANIMATION_MESSAGE_DEATH_EXPLODE = "DeathExplode";
        /// <summary>
        /// Animation message that makes AnimationMessageReceived roll for a survival crystal shard
        /// drop. Only the host acts on it, so one peer spawns the pickup.
        /// </summary>
        protected const string ANIMATION_MESSAGE_SPAWN_DROP = "SpawnDrop";

        /// <summary>
        /// Added to the far edge of the attack reach in CurrentAttackReachX. Because that value
        /// feeds IsTargetInAttackRange, a larger extension lets the enemy start attacking from
        /// further away.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("This enemy's reach (taken from attack animation) is increased, horizontally, by this value.")]
        public float AttackReachExtensionX
        { get; set; } = 0.0f;

        /// <summary>
        /// Read together with ShouldKnockdownBounce in StateKnockdownFall. When false, the first
        /// ground contact of a knockdown ends the fall, going to KO or get-up, instead of starting
        /// another bounce.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Allow knock down to bounce more than once before getting up.")]
        public bool CanKnockdownBounce
        { get; set; } = true;

        /// <summary>
        /// Squared only once, into _alwaysFaceTargetDistSqr, when Init runs. A value changed after
        /// Init has no effect on the squared copy until Init runs again.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Distance from target under which we always face it; -1 for always face target.")]
        public float AlwaysFaceTargetDist
        { get; set; } = 96.0f;

        /// <summary>
        /// One of the three difficulty values is picked with DifficultySetting in
        /// ApplyInitialAttackCooldown, and EnterCombat calls that only the first time. The value is
        /// multiplied by CurrentAttackCooldownFactor unless AttackCooldownInitialOverride is set.
        /// With a picked value of 2.0 and a rank-2 factor of 0.75, the first attack token can be
        /// requested after 1.5 seconds.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Set the first time an enemy enters combat (ex.: reaches combat ring slot). Delay (in sec) before " +
                     "the enemy can request an attack token.")]
        public DifficultyFloat AttackCooldownInitial
        { get; set; } = new(2.0f, 1.0f, 0.0f);

        /// <summary>
        /// Applied by StopAttack through ApplyNormalAttackCooldown whenever an attack ends without
        /// chaining into another attack. With a picked value of 3.0, a rank-3 factor of 0.5 and no
        /// aggressive-enemies setting, the next token waits 1.5 seconds.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Delay (in sec) before the enemy can request another attack token.")]
        public DifficultyFloat AttackCooldown
        { get; set; } = new(3.0f, 2.0f, 1.0f);

        /// <summary>
        /// In ProcessAttackResult, a Juggle result that does not knock down replaces only the Z
        /// component of the current speed with this value. The horizontal speed is left as it was.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Upward Z impulse to apply when juggled.")]
        public float JuggleImpulseZ
        { get; set; } = 150.0f;

        /// <summary>
        /// Added to Position in StateThrown when the shoulder-thrown animation finishes, with X
        /// mirrored through InvertFacing for the current facing. RepositionOutsideWalls then pushes
        /// the enemy back out if the move put it inside a wall.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Displacement to apply when shoulder-thrown.")]
        public Vector3 ShoulderThrownDisplacement
        { get; set; } = new(-68.0f, 1.0f, 38.0f);

        /// <summary>
        /// Used when a fling slam completes. The authority adds it after flipping the facing. A
        /// mirror peer adds it in the Slammed and Suplexed destructors when the enemy is KO, so it
        /// lands on the same spot.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Displacement to apply when fling-slammed.")]
        public Vector3 FlingSlammedDisplacement
        { get; set; } = new(72.0f, 1.0f, 0.0f);

        /// <summary>
        /// Also offsets the ground-impact effect spawned on the suplexed animation message. After
        /// the suplex ends, the authority adds it with the facing inverted.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Displacement to apply when suplexed.")]
        public Vector3 SuplexedDisplacement
        { get; set; } = new(77.0f, 1.0f, 0.0f);

        /// <summary>
        /// StateGetUp holds DownAnim for this many seconds and then plays GetUpAnim. At zero or
        /// below, the first Tick skips the timer branch and calls OnHurtEnd at once, so GetUpAnim
        /// never plays.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Time between the end of knockdown/thrown/slammed/slip/wallsplat and getting up," +
                     " during which Down is played.")]
        public float GetUpDelay
        { get; set; } = 0.4f;

        /// <summary>
        /// IsWeakEnoughToBeGrabbed is HP at or below this value. Example: with HP 4 the enemy
        /// counts as weak, with HP 5 as strong. Being weak also selects the weak grab duration and
        /// prevents the push-away at the end of a grab.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("If enemy's HP is equal or below this value, it can be grabbed.")]
        public int GrabWeaknessHPThreshold
        { get; set; } = 4;

        /// <summary>
        /// The default comes from GameSettings when the instance is constructed.
        /// CurrentMovementSpeedFactor uses it when FasterEnemies is active in the custom game
        /// config or in the survival modifier profile.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Speed factor of movement when faster enemies custom mode is enabled.")]
        public float CustomModeFasterEnemiesSpeedFactor
        { get; set; } = GameSettings.Singleton.CustomGameFasterEnemiesDefaultMoveSpeedFactor;

        /// <summary>
        /// CurrentAttackCooldownFactor uses it only when AggressiveEnemies is active in the custom
        /// game config. Unlike the speed factor, the survival modifier profile is not checked for
        /// this setting.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Combat")]
        [Description("Cooldown factor of movement when aggressive enemies custom mode is enabled.")]
        public float CustomModeAggressiveEnemiesAttackCooldownFactor
        { get; set; } = GameSettings.Singleton.CustomGameAggressiveEnemiesDefaultAttackCooldownFactor;

        /// <summary>
        /// Initial upward Z speed that StateJump sets in its Constructor step. The body's Z maximum
        /// speed is then set to GravityMaxSpeed so the jump falls back down.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - AI")]
        [Description("")]
        public float JumpVerticalSpeed { get; set; } = 400.0f;

        /// <summary>
        /// Its Speed is multiplied by each component of JumpDir to give the horizontal and depth
        /// launch speed in StateJump.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - AI")]
        [Description("")]
        public Impulse JumpHorizontalImpulse { get; set; } = new(150.0f, 0.0f);
        /// <summary>
        /// Zero by default, which makes StateJump go straight up. Whatever starts a jump sets this
        /// direction before changing to the Jump state.
        /// </summary>
        protected Vector2 JumpDir { get; set; } = Vector2.Zero;

        /// <summary>
        /// A random value from this range is drawn into AvoidCounterNoticeDelay on every Reset and
        /// after every StopAttack. ShouldAvoidCounter only reacts once the player's counter threat
        /// timer has reached that value.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - AI")]
        [Description("")]
        public Range AvoidCounterNoticeDelayRange { get; set; } = new(0.8f, 1.5f);

        /// <summary>
        /// Drawn into AvoidCounterIgnoreDelay at the same moments as the notice delay. Once the
        /// counter threat timer reaches it, ShouldAvoidCounter stops avoiding again.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - AI")]
        [Description("")]
        public Range AvoidCounterIgnoreDelayRange { get; set; } = new(2.5f, 3.5f);

        /// <summary>
        /// In ShouldAvoidCounter, an armored attack goes ahead when HP plus this value is at or
        /// below the player's counter damage hint. Example: HP 3, threshold 1 and hint 4 gives 4
        /// &lt;= 4, so the enemy does not hold back.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - AI")]
        [Description("")]
        public float AvoidCounterVsArmoredIgnoreDamageThreshold { get; set; } = 1.0f;

        /// <summary>
        /// ShouldAvoidCounter never avoids with an attack whose horizontal reach is this value or
        /// more. Long reaches are assumed to hit from outside the counter's range.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - AI")]
        [Description("")]
        public float AvoidCounterIgnoreRangeMinDistanceX { get; set; } = 56.0f;

        /// <summary>
        /// Each AnimationID below gets the Animator as its Source in Init. ID and IsValid are then
        /// resolved against the enemy's own animation set.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID WalkAnim { get; set; } = new("Walk");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID JumpAnticAnim { get; set; } = new("JumpAntic");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID JumpUpAnim { get; set; } = new("JumpUp");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID JumpPeakAnim { get; set; } = new("JumpPeak");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID JumpFallAnim { get; set; } = new("JumpFall");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID LandAnim { get; set; } = new("Land");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID ShoulderThrownAnim { get; set; } = new("ShoulderThrown");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID KnockdownAscendingAnim { get; set; } = new("KnockdownAscending");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID KnockdownDescendingAnim { get; set; } = new("KnockdownDescending");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID KnockdownBounceAnim { get; set; } = new("KnockdownBounce");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID FlingSlammedAnim { get; set; } = new("FlingSlammed");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID FlingTossedAnim { get; set; } = new("FlingTossed");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID SuplexedAnim { get; set; } = new("Supplexed");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID HeldAnim { get; set; } = new("Held");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID HitstunAnim { get; set; } = new("Hitstun");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID WallSplatAnim { get; set; } = new("Wallsplat");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID GetUpAnim { get; set; } = new("Getup");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID DownAnim { get; set; } = new("Down");

        /// <summary>
        /// The default name is the same as DownAnim, so without an override the KO state and the
        /// get-up pause show the same animation.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID KOAnim { get; set; } = new("Down");

        /// <summary>
        /// StateSlip plays it and ProcessAttackResult checks IsValid on it. If the set has no such
        /// animation, a Slipped result is ignored.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID SlipAnim { get; set; } = new("Slipcomplete");

        /// <summary>
        /// SpawnDustFX picks the large dust animation when this is set and the small one otherwise.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public bool HasBigDust
        { get; set; } = false;

        /// <summary>
        /// Passed to IncrementScore by RewardPlayerKO, either to the instigator alone or to every
        /// player in the scene, depending on ScoreRewardType.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Reward")]
        [Description("Score given to the player(s) as reward when KO'ed.")]
        public int ScoreReward
        { get; set; } = 1;

        /// <summary>
        /// With no initializer, this starts at the enum's default value. RewardPlayerKO handles
        /// NoReward, InstigatorOnly and AllPlayers, and any other value gives nothing.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Reward")]
        [Description("")]
        public RewardType ScoreRewardType
        { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Sound")]
        [Description("")]
        public SoundID WallSplatSound
        { get; set; } = new("");

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Sound")]
        [Description("")]
        public SoundID DownSound
        { get; set; } = new("");

        /// <summary>
        /// Played in the Constructor step of StateLand, together with the landing dust.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Sound")]
        [Description("")]
        public SoundID LandSound
        { get; set; } = new();

        /// <summary>
        /// Empty by default, which makes CanSuckInPortal false, so an enemy cannot be sucked into a
        /// portal unless its class names an animation here.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID SuckInPortalAnim { get; set; } = new();

        /// <summary>
        /// Played by StateGrabReactionPushAway, which stays in that state until the animation
        /// finishes and then returns to Idle.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public AnimationID GrabReactionPushAwayAnim { get; set; } = new("Pushback");

        /// <summary>
        /// Backing value for ShaderPaletteIndex. Reset and SetRank for rank 1 or lower push it to
        /// the Animator, but only when the animation data uses an indexed shader.
        /// </summary>
        protected int _animatorShaderPaletteIndex = 1;

        /// <summary>
        /// The setter also applies the palette to the running Animator when one exists with an
        /// indexed shader. Before Init, only the stored value changes.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Animation")]
        [Description("")]
        public int ShaderPaletteIndex
        {
            get
            {
                return _animatorShaderPaletteIndex;
            }
            set
            {
                _animatorShaderPaletteIndex = value;
                if (Animator != null && Animator.AnimationData != null && Animator.AnimationData.HasIndexedShader)
                {
                    Animator.CurrentAnimationTextureID = _animatorShaderPaletteIndex;
                }
            }
        }

        /// <summary>
        /// Not exposed as an editor property; SetRank writes it. Speed and cooldown factors treat 1
        /// or less as base, 2 as rank 2 and anything above 2 as rank 3. SetupMaxHP only switches on
        /// exactly 2 or 3, so a higher rank keeps the original MaxHP.
        /// </summary>
        public int Rank
        { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Survival")]
        public bool Rank2IsAggressive
        { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Survival")]
        public bool Rank3IsAggressive
        { get; set; } = true;

        /// <summary>
        /// SetupMaxHP only replaces the original MaxHP when this is greater than zero, so the
        /// default 0 keeps the class's own MaxHP at rank 2.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Survival; 0 means use default.")]
        public int Rank2MaxHP
        { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Survival; 0 means use default.")]
        public int Rank3MaxHP
        { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Survival")]
        public float Rank2DamageMulti
        { get; set; } = 2.0f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Survival")]
        public float Rank3DamageMulti
        { get; set; } = 3.0f;

        /// <summary>
        /// Multiplied with the custom-mode factor in CurrentMovementSpeedFactor. Example:
        /// FasterEnemies off and rank 3 gives 1.0 × 1.5 = 1.5.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Survival")]
        public float Rank2SpeedFactor
        { get; set; } = 1.25f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Survival")]
        public float Rank3SpeedFactor
        { get; set; } = 1.5f;

        /// <summary>
        /// Multiplied with the custom-mode factor in CurrentAttackCooldownFactor, so values below 1
        /// shorten the wait between attack tokens.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Survival")]
        public float Rank2CooldownFactor
        { get; set; } = 0.75f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Survival")]
        public float Rank3CooldownFactor
        { get; set; } = 0.5f;

        /// <summary>
        /// SetRank writes this to the Animator's texture ID at rank 2, but only for animation data
        /// with an indexed shader.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("")]
        public int Rank2ShaderPaletteIndex { get; set; } = 1;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("")]
        public int Rank3ShaderPaletteIndex { get; set; } = 1;

        /// <summary>
        /// SetRank applies this to the rank overlay animator after it is initialised, again only
        /// when the overlay data uses an indexed shader.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("")]
        public int Rank2OverlayShaderPaletteIndex { get; set; } = 1;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("")]
        public int Rank3OverlayShaderPaletteIndex { get; set; } = 1;

        /// <summary>
        /// A non-empty path makes SetRank create or reuse the rank overlay component for rank 2. In
        /// Survival, Init loads this set beforehand.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Rank 2 Overlay Animation Set")]
        [AnimationPath]
        public string Rank2OverlayAnimationSet { get; set; } = "";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class - Rank")]
        [Description("Rank 3 Overlay Animation Set")]
        [AnimationPath]
        public string Rank3OverlayAnimationSet { get; set; } = "";

        /// <summary>
        /// Duration of the camera shake played when a KO'd enemy lands from a throw, wall splat or
        /// knockdown.
        /// </summary>
        protected const float ENEMY_KO_LANDING_SHAKE_DURATION = 0.04f;
        /// <summary>
        /// Static and not read-only, so a change made through any enemy applies to every enemy's
        /// landing shake.
        /// </summary>
        protected static Vector2 ENEMY_KO_LANDING_SHAKE_INTENSITY = new(1f, 1f);

        /// <summary>
        /// Cleared on death when DeactivateInWaveWhenDead is true, in StateKO and in the knockdown
        /// destructor. IsBlockingWaveCompletion returns it by default.
        /// </summary>
        public bool IsActiveInWave { get; protected set; } = true;
        /// <summary>
        /// Hides the base Target with a Player-typed one. The authority sets it through SetTarget.
        /// Mirror peers write it directly when EnemyTargetChanged arrives.
        /// </summary>
        public new Player Target { get; private set; }

        /// <summary>
        /// Distance in world units under which a seek destination or combat-ring slot counts as
        /// reached. Comparisons use the squared constant below, 25, so no square root is needed.
        /// </summary>
        public const float MOVE_DESTINATION_REACHED = 5.0f;
        public const float MOVE_DESTINATION_REACHED_SQR = MOVE_DESTINATION_REACHED * MOVE_DESTINATION_REACHED;
        /// <summary>
        /// Largest depth (Y) gap to the target that IsTargetInAttackRange still accepts when
        /// checking the horizontal reach.
        /// </summary>
        public const float TARGET_IN_ATTACK_RANGE_DEPTH_Y = 12.0f;
        public Vector2? SeekDestination
        {
            get
            {
                return _seekDestination;
            }
        }
        /// <summary>
        /// Reading this has a side effect: it stores the current distance for the next read. The
        /// destination counts as reached within 5 units. It also counts as reached when the speed
        /// signs match the max-speed signs and the distance has grown since the last read, which
        /// means the enemy overshot. Example: last read 30, now 36 while still moving as commanded
        /// gives true. No destination gives false.
        /// </summary>
        public bool HasReachedSeekDestination
        {
            get
            {
                if (_seekDestination == null)
                {
                    return false;
                }

                var distToSeekDestSqr = Vector2.DistanceSquared(Position2D, _seekDestination.Value);

                var destinationReached = distToSeekDestSqr < MOVE_DESTINATION_REACHED_SQR;
                destinationReached = destinationReached
                    || (ParisMath.Sign(BodyComponent.Displacement.Speed) == ParisMath.Sign(BodyComponent.Displacement.MaxSpeed)
                        && distToSeekDestSqr > _lastDistToSeekDestSqr);

                // Storing the distance here makes the overshoot test compare two reads. Reading
                // the property twice in one frame therefore sees no growth on the second read.
                _lastDistToSeekDestSqr = distToSeekDestSqr;

                return destinationReached;
            }
        }
        /// <summary>
        /// Null means the enemy has no destination. SetSeekDestination and ReadPacketInternal are
        /// the only writers in this class.
        /// </summary>
        protected Vector2? _seekDestination = null;
        /// <summary>
        /// Optional direction overrides for seeking. SetSeekDestination clears both whenever a new
        /// destination is set.
        /// </summary>
        protected float? _seekDestinationDirOverrideX = null;
        protected float? _seekDestinationDirOverrideY = null;

        /// <summary>
        /// Distance used for the overshoot test. SetSeekDestination, ReadPacketInternal and
        /// OnPositionChangedExternally set it to float.MaxValue, so the first read after a change
        /// or a teleport cannot look like an overshoot.
        /// </summary>
        private float _lastDistToSeekDestSqr = 0.0f;
        /// <summary>
        /// Progress along a path. Reset sets both the index and the count back to zero.
        /// </summary>
        protected int _pathStepIndex = 0;
        protected int _pathStepCount = 0;

        protected float _alwaysFaceTargetDistSqr = 0.0f;
        /// <summary>
        /// Counts down each Tick on the authority while CanProcessAttackCooldown allows it. It can
        /// go negative. IsReadyToAttack only needs it to be at or below zero.
        /// </summary>
        protected float _attackCooldownTimer = 0.0f;

        private CombatRingSlot _combatRingSlot = null;
        /// <summary>
        /// The setter only acts on a real change. While connected it then sends
        /// EnemyCombatRingSlotChanged with the ring owner, slot ID and slot type.
        /// </summary>
        public CombatRingSlot CombatRingSlot
        {
            get
            {
                return _combatRingSlot;
            }
            protected set
            {
                if (value != _combatRingSlot)
                {
                    _combatRingSlot = value;

                    if (NetworkManagerBase.Singleton.IsConnected)
                    {
                        // A null slot is sent as no owner and slot ID 255, which receivers read as no slot.
                        SendMessage(this, (int)GameNetworkMessageType.EnemyCombatRingSlotChanged, new CombatRingSlotExtraInfo
                        {
                            GameObject = _combatRingSlot?.Ring.Owner,
                            SlotID = _combatRingSlot?.ID ?? 255,
                            SlotType = _combatRingSlot?.Type ?? CombatRingSlotType.None,
                        }, true, true);
                    }
                }
            }
        }
        /// <summary>
        /// Set by the reaction and KO states so the slot and token are released at the start of the
        /// next Tick, before base.Tick, rather than in the middle of a state change. AcquireSlot
        /// clears it.
        /// </summary>
        protected bool _wantsToReleaseCurrentSlot = false;

        /// <summary>
        /// The getter casts with as, so it returns null when the current attack is not an
        /// EnemyAttackStats.
        /// </summary>
        protected EnemyAttackStats CurrentEnemyAttack
        {
            get
            {
                return CurrentAttack as EnemyAttackStats;
            }
            set
            {
                CurrentAttack = value;
            }
        }
        protected Rectangle _currentAttackReach = Rectangle.Empty;
        /// <summary>
        /// Far edge of the attack reach: X + Width + AttackReachExtensionX. Example: reach X 10,
        /// width 30 and extension 4 give 44.
        /// </summary>
        public virtual float CurrentAttackReachX
        {
            get
            {
                return _currentAttackReach.Width + _currentAttackReach.X + AttackReachExtensionX;
            }
        }
        public virtual float? AttackReachXMin
        {
            get
            {
                return null;
            }
        }
        public virtual bool UseAttackReachFurthestInsideCombatBounds
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// All four conditions must hold: this peer has authority, the cooldown has run out,
        /// CanAttack is set, and the DisableEnemyCombat cheat is off.
        /// </summary>
        protected virtual bool IsReadyToAttack
        {
            get
            {
                return HasAuthority && _attackCooldownTimer <= 0.0f && CanAttack && !CheatManager.Singleton.IsActive((int)CheatType.DisableEnemyCombat);
            }
        }

        /// <summary>
        /// Hold the random values drawn from the avoid-counter ranges. Reset and StopAttack draw
        /// them again, so they change after every attack.
        /// </summary>
        public float AvoidCounterNoticeDelay { get; set; }
        public float AvoidCounterIgnoreDelay { get; set; }
        /// <summary>
        /// When set, these replace the whole difficulty calculation. Because ?? has lower
        /// precedence than *, an override is not multiplied by CurrentAttackCooldownFactor.
        /// Example: an override of 0.5 gives 0.5 at any rank. Reset clears both.
        /// </summary>
        public float? AttackCooldownInitialOverride { get; set; }
        public float? AttackCooldownOverride { get; set; }

        /// <summary>
        /// Overlay component drawn on top of the enemy for ranks above 1. Created the first time it
        /// is needed and removed again when the rank drops to 1 or lower.
        /// </summary>
        protected OverlayComponent? _rankOverlay = null;

        /// <summary>
        /// The class MaxHP is captured here the first time Init runs and is the baseline SetupMaxHP
        /// starts from. SetupMaxHP reads .Value, so it must not run before this is set.
        /// </summary>
        protected global::System.Nullable<int> _originalMaxHP = null;
        
        /// <summary>
        /// Flags Reset clears for each new spawn.
        /// </summary>
        public bool HowToPlayActive { get; set; } = false;
        public bool HowToPlayCanAttack { get; set; } = false;
        public bool HowToPlayMagnetized { get; set; } = false;
        public bool HowToPlayCanMove { get; set; } = false;

        /// <summary>
        /// Set when a new seek destination should go out. It keeps ShouldUpdateNetwork true until
        /// WritePacketInternal writes the destination and clears the flag.
        /// </summary>
        protected bool _replicateSeekDestination = false;

        /// <summary>
        /// Set on a mirror peer when EnemyKO arrives during a knockdown, thrown or slammed
        /// reaction. It lets that peer take the KO branch itself when the reaction lands, instead
        /// of waiting for a replicated state.
        /// </summary>
        protected bool _replicatedShouldKO = false;

        /// <summary>
        /// Bumper the enemy has entered. OnCollision ignores further collisions with it until Reset
        /// clears it.
        /// </summary>
        protected Bumper? _insideBumper = null;
        /// <summary>
        /// Portal that StateSuckInPortal moves the enemy toward. Set by SuckInPortal and cleared on
        /// Reset.
        /// </summary>
        private VacuumPortal? _vaccuumPortal = null;

        /// <summary>
        /// First player credited with the KO. RewardPlayerKO returns early once it is set, so a KO
        /// is rewarded only once per life. LeaveGame clears it when that player leaves.
        /// </summary>
        protected Player? _koInstigator = null;

        /// <summary>
        /// Looked up in Init, and only outside editor mode. The DeathExplode handler uses it with
        /// the null-forgiving operator.
        /// </summary>
        protected ProjectileAttackStats? _explodingEnemyBlastAttack = null;

        /// <summary>
        /// Frame of the fling-slam animation on which the death flash starts if the slam kills.
        /// StateSlammed picks it at random.
        /// </summary>
        private int _slamDeathFrameID = 0;

        // Flash
        private EnemyDeathFlashState _enemyDeathFlashState = EnemyDeathFlashState.NotStarted;

        /// <summary>
        /// Death flash steps: NotStarted, Flash, DimStart, DimLoop (restarted each time it
        /// elapses), DimStopping, Finished. TickEnemyDeathFlash moves from one to the next,
        /// EndEnemyDeathFlash jumps to DimStopping or Finished, and the KO destructor sets
        /// NotStarted again.
        /// </summary>
        protected enum EnemyDeathFlashState
        {
            NotStarted,
            Flash,
            DimStart,
            DimLoop,
            DimStopping,
            Finished
        }

        /// <summary>
        /// Cast to byte as FSM state IDs. AddStates adds the handlers in this order from Idle to
        /// GrabReactionPushAway; Custom has no handler added here.
        /// </summary>
        protected enum EnemyState
        {
            Idle,
            KnockdownFall,
            GetUp,
            Land,
            Fall,
            Thrown,
            Slammed,
            CustomSlammed,
            Tossed,
            Suplexed,
            GrabReaction,
            Hurt,
            WallSplat,
            Slip,
            Jump,
            KO,
            SuckInPortal,
            GrabReactionPushAway,
            Custom
        }

        public override bool IsInStateHurt
        {
            get { return _fsm.IsInState((byte)EnemyState.Hurt); }
        }

        /// <summary>
        /// The portal state counts as KO too, so anything that checks IsInStateKO treats an enemy
        /// being sucked in as already out.
        /// </summary>
        public override bool IsInStateKO
        {
            get
            {
                return _fsm.IsInState(KOState) || _fsm.IsInState((byte)EnemyState.SuckInPortal);
            }
        }

        /// <summary>
        /// Wall splat counts as knockdown, which among other things lets a KO message received
        /// during a wall splat wait for the landing.
        /// </summary>
        public override bool IsInStateKnockdown
        {
            get
            {
                return _fsm.IsInState((byte)EnemyState.KnockdownFall) || _fsm.IsInState((byte)EnemyState.WallSplat);
            }
        }
        
        /// <summary>
        /// Falling counts as jumping as well as the jump itself.
        /// </summary>
        public override bool IsJumping
        {
            get { return _fsm.IsInState((byte)EnemyState.Jump) || _fsm.IsInState((byte)EnemyState.Fall); }
        }
        public bool IsInStateTossed
        {
            get { return _fsm.IsInState((byte)EnemyState.Tossed); }
        }
        public override bool IsTossedByOpponent
        {
            get
            {
                return IsInStateTossed;
            }
        }
        /// <summary>
        /// Adds one rule to the base check: no grab while slipping.
        /// </summary>
        public override bool CanCurrentlyBeGrabbed
        {
            get
            {
                return base.CanCurrentlyBeGrabbed && !_fsm.IsInState((byte)EnemyState.Slip);
            }
        }
        public virtual bool CanBeCheatKilled
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// All of these must hold: the enemy is active and hurtable, can be pushed back, is not the
        /// victim of a synchronized attack, and is not in wall splat, portal or tossed states.
        /// </summary>
        public virtual bool CanBeVacuumTarget
        {
            get
            {
                return Active
                    && !IsInvulnerable
                    && CanBeHurt
                    && _pushback.CanBePushedBack
                    && !IsInSynchronizedAttackAsVictim
                    && !_fsm.IsInState((byte)EnemyState.WallSplat)
                    && !_fsm.IsInState((byte)EnemyState.SuckInPortal)
                    && !_fsm.IsInState((byte)EnemyState.Tossed);
            }
        }

        /// <summary>
        /// Same idea as CanBeVacuumTarget, but it also requires the enemy to be alive, have its
        /// body enabled, be visible on screen and not be knocked down.
        /// </summary>
        public virtual bool CanBeGroundHitByDiveKick
        {
            get
            {
                return Active
                    && !IsInvulnerable
                    && CanBeHurt
                    && !IsInSynchronizedAttackAsVictim
                    && !IsDead
                    && BodyComponent.Enabled
                    && IsVisibleOnScreen
                    && !IsInStateKnockdown
                    && !_fsm.IsInState((byte)EnemyState.WallSplat)
                    && !_fsm.IsInState((byte)EnemyState.SuckInPortal)
                    && !_fsm.IsInState((byte)EnemyState.Tossed);
            }
        }

        /// <summary>
        /// Slammed, custom-slammed and suplexed states count as being the victim of a synchronized
        /// attack, on top of whatever the base already reports.
        /// </summary>
        public override bool IsInSynchronizedAttackAsVictim
        {
            get
            {
                return base.IsInSynchronizedAttackAsVictim
                    || _fsm.IsInState((byte)EnemyState.Slammed)
                    || _fsm.IsInState((byte)EnemyState.CustomSlammed)
                    || _fsm.IsInState((byte)EnemyState.Suplexed);
            }
        }
        /// <summary>
        /// Virtual switches that derived enemies can override. The defaults here are: a token is
        /// needed to attack, the next state is not treated as an attack, face the instigator on
        /// hit, count down the cooldown, use KO hit effects.
        /// </summary>
        protected virtual bool NeedsTokenToAttack
        {
            get
            {
                return true;
            }
        }
        protected virtual bool IsNextStateAnAttackState
        {
            get
            {
                return false;
            }
        }
        public virtual bool FaceInstigatorOnHit
        {
            get
            {
                return true;
            }
        }
        protected virtual bool CanProcessAttackCooldown
        {
            get
            {
                return true;
            }
        }
        public virtual bool CanUseKOHitVFX
        {
            get
            {
                return true;
            }
        }

        public override bool CanIncreasePlayerCombo
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Checked by CheckSpawnEnemyPickup before the survival crystal shard roll. True by
        /// default.
        /// </summary>
        protected virtual bool ShouldCheckSurvivalPickupDrop
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// ProcessAttackResult treats a flying enemy like a grounded one, so a plain Hit sends it
        /// to Hurt instead of a knockdown.
        /// </summary>
        protected bool IsFlying
        { get; set; } = false;
        /// <summary>
        /// Set by EnterCombat. Only the first call applies the initial cooldown. Reset clears it.
        /// </summary>
        public bool HasEnteredCombat { get; protected set; } = false;
        /// <summary>
        /// Set from outside while StateCustomSlammed is running; the state's Constructor clears
        /// both. Knockdown takes priority over done on each tick.
        /// </summary>
        public bool IsCustomSlammedDone
        { get; set; } = false;
        public bool ShouldCustomSlammedDoKnockdown
        { get; set; } = false;

        /// <summary>
        /// When set, the next ground contact during a knockdown applies _reactionDamage once, on
        /// the authority, and shakes the camera. It is cleared after use, on Reset and in the
        /// knockdown destructor.
        /// </summary>
        public bool ApplyRactionDamageOnKnockdownBounce
        { get; set; } = false;
        
        /// <summary>
        /// Reset copies this to the body, and the Tossed and SuckInPortal destructors restore it
        /// after those states switch the effect off.
        /// </summary>
        protected virtual bool CanBeAffectedByPlayfieldPassiveSpeed
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// State entered when a Knockdown result arrives on an enemy that is already KO. By default
        /// this is the normal knockdown fall, which then leads to KOState on landing.
        /// </summary>
        protected virtual byte KnockdownKOState
        {
            get { return (byte)EnemyState.KnockdownFall; }
        }
        /// <summary>
        /// Every KO transition in this class goes through this property, so a derived class can
        /// send KO to a different state.
        /// </summary>
        protected virtual byte KOState
        {
            get { return (byte)EnemyState.KO; }
        }

        /// <summary>
        /// Needs a non-empty SuckInPortalAnim, plus one of two cases: knocked down with the hit
        /// reaction started and not hit-paused, or thrown once the shoulder-thrown animation has
        /// been replaced.
        /// </summary>
        public bool CanSuckInPortal
        {
            get
            {
                return !SuckInPortalAnim.IsEmpty && ((IsInStateKnockdown && _hasStartedHitReaction && !_isKnockdownHitPaused)
                    || (_fsm.IsInState((byte)EnemyState.Thrown) && Animator.CurrentAnimationID != ShoulderThrownAnim.GetAnimID()));
            }
        }

        protected virtual bool CanReenterKOState
        {
            get
            {
                return true;
            }
        }
        public virtual bool DeactivateInWaveWhenDead
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Both defaults mean an enemy blocks wave completion for as long as IsActiveInWave holds,
        /// and does not block the camera while inactive.
        /// </summary>
        public virtual bool CanBlockCameraWhenInactive
        {
            get
            {
                return false;
            }
        }
        public virtual bool IsBlockingWaveCompletion
        {
            get
            {
                return IsActiveInWave;
            }
        }

        /// <summary>
        /// CanMove only gates WalkInDirection and RunInDirection. MoveInDirection and the reaction
        /// states move the body without checking it.
        /// </summary>
        public bool CanAttack { get; set; } = true;
        public bool CanMove { get; set; } = true;

        /// <summary>
        /// Deactivating releases everything the enemy holds: the attack token (authority only), the
        /// target and the combat-ring slot. That way a pooled or vanished enemy does not keep a
        /// place around a player.
        /// </summary>
        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
                base.Active = value;

                if (!value)
                {
                    if (HasAuthority && Target != null && Target.CombatRing.HasToken(this))
                    {
                        Target.CombatRing.ReleaseToken(this, true);
                    }

                    // replicate false lets this run on every peer, authority or not, without
                    // sending EnemyTargetChanged.
                    SetTarget(null, false);
                    ReleaseCurrentSlot();
                }
            }
        }

        /// <summary>
        /// The rigid body is replicated during a knockdown fall on top of whatever the base
        /// replicates.
        /// </summary>
        protected override bool ReplicateRigidBody
        {
            get
            {
                return base.ReplicateRigidBody || _fsm.IsInState((byte)EnemyState.KnockdownFall);
            }
        }
        /// <summary>
        /// True while a seek destination is waiting to be written, so the next packet carries it.
        /// </summary>
        public override bool ShouldUpdateNetwork
        {
            get
            {
                return _replicateSeekDestination || base.ShouldUpdateNetwork;
            }
        }
        /// <summary>
        /// In KO and custom-slammed states the peer ignores replicated positions and keeps its own.
        /// </summary>
        public override bool IgnoreReplicatedPosition
        {
            get
            {
                return base.IgnoreReplicatedPosition || _fsm.IsInState(KOState) || _fsm.IsInState((byte)EnemyState.CustomSlammed);
            }
        }
        /// <summary>
        /// Only the HoverCheapskateFoot vehicle type ignores the height in path finding by default.
        /// </summary>
        public virtual bool IgnorePathFindingHeight
        {
            get
            {
                return VehicleType == VehicleType.HoverCheapskateFoot;
            }
        }
        /// <summary>
        /// Example: threshold 4 and HP 3 give true. A strong enemy gets the longer grab duration
        /// and can push the grabber away.
        /// </summary>
        public override bool IsWeakEnoughToBeGrabbed
        {
            get
            {
                return HP <= GrabWeaknessHPThreshold;
            }
        }

        /// <summary>
        /// Product of the custom-mode factor, which applies when FasterEnemies is on in the custom
        /// config or in the survival profile, and the rank factor. Example: FasterEnemies factor
        /// 1.2 at rank 2 with 1.25 gives 1.5.
        /// </summary>
        public virtual float CurrentMovementSpeedFactor
        {
            get
            {
                var customModeMovementSpeedFactor = CustomGameConfig.Singleton.IsActive(CustomGameSetting.FasterEnemies)
                    || (GameInfo.Singleton.GameMode == GameMode.Survival
                        && ((CustomGameProfile)GameInfo.Singleton.SurvivalInfo.ModifierProfile).IsActive(CustomGameSetting.FasterEnemies))
                    ? CustomModeFasterEnemiesSpeedFactor : 1.0f;

                var rankMovementSpeedFactor = Rank <= 1 ? 1.0f : Rank == 2 ? Rank2SpeedFactor : Rank3SpeedFactor;

                return customModeMovementSpeedFactor * rankMovementSpeedFactor;
            }
        }
        /// <summary>
        /// Product of the aggressive-enemies factor and the rank factor. Example: aggressive factor
        /// 0.5 at rank 2 with 0.75 gives 0.375, so a cooldown of 3 seconds becomes 1.125.
        /// </summary>
        public virtual float CurrentAttackCooldownFactor
        {
            get
            {
                var customModeAttackCooldownFactor = CustomGameConfig.Singleton.IsActive(CustomGameSetting.AggressiveEnemies)
                    ? CustomModeAggressiveEnemiesAttackCooldownFactor : 1.0f;

                var rankAttackCooldownFactor = Rank <= 1 ? 1.0f : Rank == 2 ? Rank2CooldownFactor : Rank3CooldownFactor;

                return customModeAttackCooldownFactor * rankAttackCooldownFactor;
            }
        }
        public virtual bool CanApplyTougherEnemiesMaxHPScale
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Runs after base.Init. It binds every AnimationID to the Animator, squares the
        /// face-target distance, sets up the dizzy effect animator, looks up the blast attack and
        /// captures the original MaxHP once.
        /// </summary>
        public override void Init()
        {
            base.Init();

            WalkAnim.Source = Animator;
            LandAnim.Source = Animator;
            JumpAnticAnim.Source = Animator;
            JumpUpAnim.Source = Animator;
            JumpPeakAnim.Source = Animator;
            JumpFallAnim.Source = Animator;
            ShoulderThrownAnim.Source = Animator;
            KnockdownAscendingAnim.Source = Animator;
            KnockdownDescendingAnim.Source = Animator;
            KnockdownBounceAnim.Source = Animator;
            FlingSlammedAnim.Source = Animator;
            FlingTossedAnim.Source = Animator;
            SuplexedAnim.Source = Animator;
            HeldAnim.Source = Animator;
            HitstunAnim.Source = Animator;
            WallSplatAnim.Source = Animator;
            GetUpAnim.Source = Animator;
            DownAnim.Source = Animator;
            KOAnim.Source = Animator;
            SlipAnim.Source = Animator;
            SuckInPortalAnim.Source = Animator;
            GrabReactionPushAwayAnim.Source = Animator;

            _alwaysFaceTargetDistSqr = AlwaysFaceTargetDist * AlwaysFaceTargetDist;

            // Sets the dizzy effect's animation set path and initialises it here. Render draws it
            // at the Dizzy anchor whenever the current animation has one.
            _dizzyFX.AnimationSetPath = "2d\\Animations\\FX\\Dizzy\\Dizzy";
            _dizzyFX.Init();

            // In editor mode the lookup is skipped and the blast attack stays null.
            if (!ContextManager.Singleton.EditorMode)
            {
                _explodingEnemyBlastAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack("ExplodingEnemyBlast");
            }

            // Only the first Init captures MaxHP. A later Init keeps the original baseline even
            // after rank or custom scaling has changed MaxHP.
            if (!_originalMaxHP.HasValue)
            {
                _originalMaxHP = MaxHP;
            }

            // In Survival both rank overlay sets are loaded up front, before any SetRank call
            // needs them.
            if (GameInfo.Singleton.GameMode == GameMode.Survival)
            {
                if (!string.IsNullOrEmpty(Rank2OverlayAnimationSet))
                {
                    AnimatedObject2dData.Load(Rank2OverlayAnimationSet);
                }
                if (!string.IsNullOrEmpty(Rank3OverlayAnimationSet))
                {
                    AnimatedObject2dData.Load(Rank3OverlayAnimationSet);
                }
            }
        }

        /// <summary>
        /// ComputeMaxHP runs before base.Reset using whatever Rank is still set. SetRank(0) later
        /// recomputes it for rank 0 and refills HP unless the enemy is KO.
        /// </summary>
        public override void Reset()
        {
            ComputeMaxHP();

            base.Reset();

            SetRank(0);

            _insideBumper = null;
            _vaccuumPortal = null;

            _koInstigator = null;

            HowToPlayActive = false;
            HowToPlayMagnetized = false;
            HowToPlayCanAttack = false;
            HowToPlayCanMove = false;

            AttackCooldownInitialOverride = null;
            AttackCooldownOverride = null;

            ApplyRactionDamageOnKnockdownBounce = false;

            // This must occur after base.Reset()

            // An enemy stands on the playfield (the billboard walk-in takes PLAYFIELD out of the
            // mask and gives it back) and meets the players.
            if (BodyComponent != null)
            {
                BodyComponent.CollisionType = CollisionFlag.ENEMY;
                BodyComponent.CollisionMask = CollisionFlag.PLAYFIELD | CollisionFlag.PLAYER;
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
            }

            // Written directly, not through SetTarget, so no token is released and no
            // EnemyTargetChanged is sent.
            Target = null;

            _pathStepIndex = 0;
            _pathStepCount = 0;

            _attackCooldownTimer = 0.0f;

            HasEnteredCombat = false;

            // The field is cleared directly, so no EnemyCombatRingSlotChanged message is sent for
            // the reset.
            _combatRingSlot = null;
            _wantsToReleaseCurrentSlot = false;

            _slamDeathFrameID = 0;

            _enemyDeathFlashState = EnemyDeathFlashState.NotStarted;

            IsActiveInWave = true;

            CanAttack = true;
            CanMove = true;

            _dizzyFX.Reset();

            _replicateSeekDestination = false;

            _replicatedShouldKO = false;

            // New random avoid-counter delays for this spawn.
            AvoidCounterNoticeDelay = AvoidCounterNoticeDelayRange.GetRandomFloat();
            AvoidCounterIgnoreDelay = AvoidCounterIgnoreDelayRange.GetRandomFloat();

            // Puts the base palette back on the Animator, because SetRank may have left a rank
            // palette on it.
            if (Animator != null && Animator.AnimationData != null && Animator.AnimationData.HasIndexedShader)
            {
                Animator.CurrentAnimationTextureID = ShaderPaletteIndex;
            }
        }

        /// <summary>
        /// The order is: deferred slot release, base tick, dizzy effect, death flash, survival wind
        /// camera collision, then authority-only cooldown and off-screen handling.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            if (_wantsToReleaseCurrentSlot)
            {
                // The token is released before the slot, so the ring is still reachable through
                // CombatRingSlot when it is released.
                if (CombatRingSlot != null && CombatRingSlot.Ring.HasToken(this))
                {
                    CombatRingSlot.Ring.ReleaseToken(this, true);
                }

                ReleaseCurrentSlot();
                
                _wantsToReleaseCurrentSlot = false;
            }

            base.Tick(deltaTime);

            _dizzyFX.Tick(deltaTime);

            TickEnemyDeathFlash(deltaTime);

            // With the StrongWinds modifier, an enemy that collides with boundaries and is fully
            // on screen also starts colliding with the camera. The mask stays set until StateKO
            // removes CAMERA.
            if (GameInfo.Singleton.GameMode == GameMode.Survival && GameInfo.Singleton.SurvivalInfo.ActiveModifier == SurvivalInfo.ArenaModifier.StrongWinds
                && BodyComponent.CollideWithBoundaryX
                && IsFullyOnScreen
                && CanCollideWithCamera)
            {
                BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
            }

            if (HasAuthority)
            {
                if (CanProcessAttackCooldown)
                {
                    _attackCooldownTimer -= deltaTime;
                }

                // An enemy that collides with the camera but is still outside the screen zone on X
                // has been pushed past an edge. The authority kills it. Dead enemies, KO'd enemies
                // and enemies without a camera are skipped.
                if (BodyComponent.Enabled && (BodyComponent.CollisionMask & CollisionFlag.CAMERA) != 0 && !IsVisibleOnScreen && !IsInStateKO && Scene != null && Scene.CurrentCamera != null)
                {
                    Rectangle screenZone = Scene.CurrentCamera.GetScreenZone();
                    if (Position.X > screenZone.Right || Position.X < screenZone.Left)
                    {
                        Kill();
                    }
                }
            }
        }
        public override void Uninit()
        {
            base.Uninit();

            _dizzyFX.Uninit();
        }

        /// <summary>
        /// Adds the handlers in the same order as EnemyState lists them, after the base states.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new(StateIdle));
            _fsm.AddState(new(StateKnockdownFall));
            _fsm.AddState(new(StateGetUp));
            _fsm.AddState(new(StateLand));
            _fsm.AddState(new(StateFall));
            _fsm.AddState(new(StateThrown));
            _fsm.AddState(new(StateSlammed));
            _fsm.AddState(new(StateCustomSlammed));
            _fsm.AddState(new(StateTossed));
            _fsm.AddState(new(StateSuplexed));
            _fsm.AddState(new(StateGrabReaction));
            _fsm.AddState(new(StateHurt));
            _fsm.AddState(new(StateWallSplat));
            _fsm.AddState(new(StateSlip));
            _fsm.AddState(new(StateJump));
            _fsm.AddState(new(StateKO));
            _fsm.AddState(new(StateSuckInPortal));
            _fsm.AddState(new(StateGrabReactionPushAway));
        }

        /// <summary>
        /// Returning false makes replicated state changes to these states be refused. Any other
        /// state falls through to the base rule.
        /// </summary>
        public override bool CanNetworkChangeToState(byte newState)
        {
            // Grab-driven reactions and the portal are never entered from a replicated state
            // change; they start through StartThrown, StartSlammed, StartCustomSlammed,
            // StartTossed, StartSuplexed, StartGrabReaction or EnemySuckInPortal, which run their
            // base setup first.
            if (newState == (byte)EnemyState.Thrown
                || newState == (byte)EnemyState.Slammed || newState == (byte)EnemyState.CustomSlammed
                || newState == (byte)EnemyState.Tossed || newState == (byte)EnemyState.Suplexed || newState == (byte)EnemyState.GrabReaction || newState == (byte)EnemyState.SuckInPortal)
            {
                return false;
            }

            return base.CanNetworkChangeToState(newState);
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            // Handled in ProcessMessage. EnemyTargetChanged comes from ReplicateTarget,
            // EnemyCombatRingSlotChanged from the CombatRingSlot setter, EnemySuckInPortal from
            // SuckInPortal, EnemyKO from StateKO and EnemyStopsGrabReaction from StateGrabReaction.
            LinkMessage((int)GameNetworkMessageType.EnemyTargetChanged);
            LinkMessage((int)GameNetworkMessageType.EnemyCombatRingSlotChanged);
            LinkMessage((int)GameNetworkMessageType.EnemySuckInPortal);
            LinkMessage((int)GameNetworkMessageType.EnemyKO);
            LinkMessage((int)GameNetworkMessageType.EnemyStopsGrabReaction);
            // EnemyRankSet is handled on every peer, whatever its role. LeaveGame lets an enemy
            // drop a player who has left.
            LinkMessage((int)GameNetworkMessageType.EnemyRankSet);
            LinkMessage((int)MessageType.LeaveGame);
        }

        /// <summary>
        /// Starts from the original MaxHP each time, so ranks never stack. Example: original 10;
        /// rank 2 with Rank2MaxHP 0 gives 10, and with Rank2MaxHP 25 gives 25.
        /// </summary>
        protected virtual void SetupMaxHP()
        {
            MaxHP = _originalMaxHP!.Value;

            switch (Rank)
            {
                case 2:
                    if (Rank2MaxHP > 0)
                    {
                        MaxHP = Rank2MaxHP;
                    }
                    break;
                case 3:
                    if (Rank3MaxHP > 0)
                    {
                        MaxHP = Rank3MaxHP;
                    }
                    break;
            }

        }

        /// <summary>
        /// Example with TougherEnemies on and a scale of 150: MaxHP 7 becomes 7 × 150 / 100 = 10.
        /// An enemy with MaxHP 1 is never scaled.
        /// </summary>
        protected void ComputeMaxHP()
        {
            SetupMaxHP();

            if (CustomGameConfig.Singleton.IsActive(CustomGameSetting.TougherEnemies) && MaxHP > 1 && CanApplyTougherEnemiesMaxHPScale)
            {
                MaxHP = MaxHP * GameSettings.Singleton.CustomGameTougherEnemiesHPScalePercent / 100; // Integer division to round down
            }
        }

        /// <summary>
        /// Reacts to animation messages after the base class: a ground impact effect on slam and
        /// suplex frames, the exploding-enemy blast, and the host-only pickup roll.
        /// </summary>
        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            if (messageName == ANIMATION_MESSAGE_SLAMMED)
            {
                // The impact effect is placed at animation anchor 0, mirrored for facing, at the
                // enemy's position.
                Vector2 pivot = Animator.GetAnchorPoint(0, false);

                FX groundImpact = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath,
                    Position.WithY(Position.Y + 0.1f) + ParisMath.InvertFacing(pivot.To3D(), IsFacingRight), false, false, true);
                groundImpact.PlayAnimation("GroundImpact");

                // && binds tighter than ||, so this is (damage pending and at least HP) or already
                // KO. Example: HP 3 with damage 3 counts as a kill.
                var incomingDamageDidKill = _reactionDamage != null && _reactionDamage.Damage >= HP || IsKO;

                // A fling slam can send several slam messages. The death flash starts only on the
                // one frame StateSlammed picked.
                if (incomingDamageDidKill && Animator.CurrentFrameID == _slamDeathFrameID)
                {
                    StartEnemyDeathFlash();
                }
            }
            else if (messageName == ANIMATION_MESSAGE_SUPLEXED)
            {
                FX groundImpact = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath,
                    new Vector3(Position.X, Position.Y + 0.1f, Position.Z) + ParisMath.InvertFacing(SuplexedDisplacement, IsFacingRight), false, false, true);
                groundImpact.PlayAnimation("GroundImpact");
                // The impact effect faces the way the body is moving: left when the X speed is
                // negative.
                groundImpact.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0.0f;
            }
            else if (messageName == ANIMATION_MESSAGE_DEATH_EXPLODE)
            {
                if (CanBeExplodingEnemy && (CustomGameConfig.Singleton.IsActive(CustomGameSetting.ExplodingEnemies)
                    || (GameInfo.Singleton.GameMode == GameMode.Survival
                        && ((CustomGameProfile)GameInfo.Singleton.SurvivalInfo.ModifierProfile).IsActive(CustomGameSetting.ExplodingEnemies))))
                {
                    // The blast is spawned at the enemy's position and thrown with zero vectors by
                    // the enemy itself, using the attack looked up in Init.
                    Projectile projectile = (Projectile)GameObjectPoolManager.Singleton.SpawnObject(_explodingEnemyBlastAttack!.ProjectilePath, Position, false, false, true);
                    projectile.Throw(this, _explodingEnemyBlastAttack!, Vector3.Zero, Vector3.Zero, Vector3.Zero, null);
                    // Marked as locally controlled on each peer that receives the animation
                    // message.
                    projectile.LocallyControlled = true;
                }
            }
            else if (messageName == ANIMATION_MESSAGE_SPAWN_DROP)
            {
                if (NetworkManagerBase.Singleton.IsHost)
                {
                    CheckSpawnEnemyPickup();
                }
            }
        }

        /// <summary>
        /// Only for Survival outside kids mode. The drop chance is taken from the settings by wave
        /// difficulty: entry 0 for one, 1 for two or three, 2 for four or more. Example: a chance
        /// of 0.25 spawns a shard when the random roll is below 0.25.
        /// </summary>
        private void CheckSpawnEnemyPickup()
        {
            if (GameInfo.Singleton.GameMode == GameMode.Survival
                && !GameInfo.Singleton.SurvivalInfo.KidsMode && ShouldCheckSurvivalPickupDrop)
            {
                var difficulty = CameraBlockTrigger.GetCurrentDifficulty();
                var dropChance = 0.0f;

                switch (difficulty)
                {

                    case WaveDifficulty.One:
                        dropChance = GameSettings.Singleton.SurvivalCrystalShardDropChance[0];
                        break;
                    case WaveDifficulty.TwoOrThree:
                        dropChance = GameSettings.Singleton.SurvivalCrystalShardDropChance[1];
                        break;
                    case WaveDifficulty.FourOrMore:
                        dropChance = GameSettings.Singleton.SurvivalCrystalShardDropChance[2];
                        break;
                }

                if (ParisMath.GetRandom() < dropChance)
                {
                    Pickup pickup = (Pickup)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SurvivalCrystalShardPickup, Position, true, true, true);
                }
            }
        }

        /// <summary>
        /// Handles this enemy's replicated messages. Most cases act only when RemoteRole is
        /// Authority, that is, on a peer that mirrors the enemy.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch (messageType)
            {
                case (int)GameNetworkMessageType.EnemyTargetChanged:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        var gameObjExtraInfo = (GameObjectNetworkMessageExtraInfo)param;
                        // Set directly instead of through SetTarget, so the receiver neither
                        // releases a token or slot nor re-sends EnemyTargetChanged.
                        Target = (Player)gameObjExtraInfo.GameObject;
                    }
                    break;

                case (int)GameNetworkMessageType.EnemyCombatRingSlotChanged:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        var extraInfo = (CombatRingSlotExtraInfo)param;

                        // Written to the field, not through the CombatRingSlot setter, so
                        // receiving peers do not send EnemyCombatRingSlotChanged back. Anything
                        // other than a Player clears the slot.
                        if (extraInfo.GameObject is not Player gameObject)
                        {
                            _combatRingSlot = null;
                        }
                        else
                        {
                            // The slot is looked up on the owner's ring by type and ID, so both
                            // peers end up pointing at the same slot object.
                            _combatRingSlot = gameObject.CombatRing.GetSlot(extraInfo.SlotType, extraInfo.SlotID);
                        }
                    }
                    break;

                case (int)GameNetworkMessageType.EnemySuckInPortal:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        var gameObjExtraInfo = (GameObjectNetworkMessageExtraInfo)param;
                        // Calling SuckInPortal on a mirror does not send the message again,
                        // because only Role Authority sends it.
                        SuckInPortal((VacuumPortal)gameObjExtraInfo.GameObject);
                    }
                    break;

                case (int)GameNetworkMessageType.EnemyKO:
                    if (RemoteRole == NetworkRole.Authority)
                    {
                        // HP goes to zero at once. Entering the KO state may wait for the current
                        // reaction.
                        HP = 0;

                        // During a knockdown, wall splat, throw or slam, the KO is deferred
                        // through _replicatedShouldKO, so the reaction plays out and ends in KO
                        // when it lands.
                        if (IsInStateKnockdown || _fsm.IsInState((byte)EnemyState.Thrown) || _fsm.IsInState((byte)EnemyState.Slammed) || _fsm.IsInState((byte)EnemyState.CustomSlammed))
                        {
                            _replicatedShouldKO = true;
                        }
                        else if (!IsInStateKO)
                        {
                            _fsm.ChangeState(KOState);
                        }
                    }
                    break;

                case (int)GameNetworkMessageType.EnemyStopsGrabReaction:
                    if (RemoteRole == NetworkRole.Authority && _fsm.IsInState((byte)EnemyState.GrabReaction))
                    {
                        var intExtraInfo = (IntNetworkMessageExtraInfo)param;
                        // 1 means push away, the same value the authority sends from
                        // StateGrabReaction. Any other value returns to Idle.
                        bool shouldBeKO = intExtraInfo.Value == 1;
                        if (shouldBeKO)
                        {
                            _fsm.ChangeState((byte)EnemyState.GrabReactionPushAway);
                        }
                        else
                        {
                            _fsm.ChangeState((byte)EnemyState.Idle);
                        }
                    }
                    break;

                case (int)MessageType.LeaveGame:
                    {
                        JoinLeaveGameExtraInfo extraInfo = (JoinLeaveGameExtraInfo)param;
                        var playerLeft = Scene.GetPlayer(extraInfo.PlayerInfo);

                        if (Target == playerLeft)
                        {
                            // On a mirror this SetTarget call returns early because replicate is
                            // true, so only the authority clears the target and sends the change.
                            SetTarget(null, true);
                        }
                        if (_koInstigator == playerLeft)
                        {
                            _koInstigator = null;
                        }
                        break;
                    }
                case (int)GameNetworkMessageType.EnemyRankSet:
                    {
                        var extraInfo = (IntNetworkMessageExtraInfo)param;
                        SetRank(extraInfo.Value);
                        break;
                    }
            }
        }

        /// <summary>
        /// Sets the rank, recomputes MaxHP and refills HP when the enemy is not KO. Then above rank
        /// 1 it applies the rank palette and overlay; at rank 1 or lower it restores the base
        /// palette and drops the overlay.
        /// </summary>
        public virtual void SetRank(int rank)
        {
            Rank = rank;

            ComputeMaxHP();

            if (!IsKO)
            {
                HP = MaxHP;
            }

            if (Rank > 1)
            {
                if (Animator.AnimationData.HasIndexedShader)
                {
                    Animator.CurrentAnimationTextureID = Rank == 2 ? Rank2ShaderPaletteIndex : Rank3ShaderPaletteIndex;
                }

                var overlayName = Rank == 2 ? Rank2OverlayAnimationSet : Rank3OverlayAnimationSet;

                if (!string.IsNullOrEmpty(overlayName))
                {
                    // The overlay component is created once and reused. Later rank changes only
                    // swap its animation set path and initialise it again.
                    if (_rankOverlay == null)
                    {
                        _rankOverlay = new OverlayComponent("RankOverlay", Animator.AnimationSetPath, true);
                        AddComponent(_rankOverlay);
                    }

                    _rankOverlay.Animator.AnimationSetPath = overlayName;
                    _rankOverlay.Init();
                    if (_rankOverlay.Animator.AnimationData.HasIndexedShader)
                    {
                        _rankOverlay.Animator.CurrentAnimationTextureID = Rank == 2 ? Rank2OverlayShaderPaletteIndex : Rank3OverlayShaderPaletteIndex;
                    }

                    // Fallback tinted flash for overlays without an indexed shader, used by
                    // RenderCustomOverlay. It is not created in editor mode.
                    if (!ContextManager.Singleton.EditorMode && _equipmentTintedFlashFX == null)
                    {
                        _equipmentTintedFlashFX = new StandardTintedFlashFX();
                        _equipmentTintedFlashFX.Init();
                    }

                    // Replaying the current animation with keepFrame makes PlayAnimation line the
                    // new overlay up with the frame. Paused and Visible are saved first and
                    // restored afterwards so this replay leaves them as they were.
                    bool wasPaused = Paused;
                    bool wasVisible = Visible;
                    PlayAnimation(Animator.CurrentAnimationName, true);
                    Paused = wasPaused;
                    Visible = wasVisible;
                }
            }
            else
            {
                if (Animator.AnimationData.HasIndexedShader)
                {
                    Animator.CurrentAnimationTextureID = ShaderPaletteIndex;
                }
                // Removing the overlay returns the enemy to its plain look at rank 1 or lower.
                RemoveComponent(_rankOverlay);
                _rankOverlay?.Uninit();
                _rankOverlay = null;
            }
        }

        /// <summary>
        /// Keeps the rank overlay in step with the main animator. The overlay plays the animation
        /// with the same name, or stops when its set has none.
        /// </summary>
        public override void PlayAnimation(string animation, bool keepFrame = false, float speed = 1)
        {
            base.PlayAnimation(animation, keepFrame, speed);

            if (_rankOverlay != null)
            {
                if (_rankOverlay.Animator.TryGetAnimationByName(animation, out int animationID))
                {
                    var frameId = _rankOverlay.Animator.CurrentFrameID;
                    var delay = _rankOverlay.Animator.Delay;
                    _rankOverlay.Animator.CurrentAnimationID = animationID;
                    // With keepFrame the overlay keeps its own frame and delay. Otherwise it
                    // restarts and copies the main animator's delay, so both start on the same
                    // timing.
                    if (keepFrame)
                    {
                        _rankOverlay.Animator.CurrentFrameID = frameId;
                        _rankOverlay.Animator.Delay = delay;
                    }
                    else
                    {
                        _rankOverlay.Animator.Replay(false);
                        _rankOverlay.Animator.Delay = Animator.Delay;
                    }
                    _rankOverlay.Animator.PlaySpeed = speed;
                }
                else
                {
                    _rankOverlay.Animator.Stop();
                }
            }
        }
        public override void StopAnimation()
        {
            base.StopAnimation();

            _rankOverlay?.Stop();
        }
        public override void ResumeAnimation()
        {
            base.ResumeAnimation();

            _rankOverlay?.Resume();
        }

        /// <summary>
        /// Draws the rank overlay only when it, the enemy and the main animator are all visible.
        /// During a tinted flash it draws with the flash instead: through TintedFlashEffect for
        /// indexed shaders, otherwise through the fallback effect.
        /// </summary>
        protected override void RenderCustomOverlay(float priority)
        {
            if (_rankOverlay != null
                && _rankOverlay.Visible
                && IsVisibleOnScreen
                && ShouldRenderAnimator
                && Animator.VisibleAndRendered)
            {
                if (TintedFlashEffect.Active)
                {
                    if (_rankOverlay.Animator.AnimationData.HasIndexedShader)
                    {
                        TintedFlashEffect.Render(_rankOverlay.Animator, priority);
                    }
                    else if (_equipmentTintedFlashFX != null)
                    {
                        _equipmentTintedFlashFX.Render(_rankOverlay.Animator, priority);
                    }
                }
                else
                {
                    _rankOverlay.Animator.Render(priority);
                }
            }
        }

        /// <summary>
        /// A thrown enemy's attack boxes hit other enemies and breakables. At all other times they
        /// only hit players.
        /// </summary>
        public override CollisionFlag GetAttackBoxDefaultType()
        {
            if(IsThrownByOpponent)
            {
                return CollisionFlag.ENEMY | CollisionFlag.BREAKABLE;
            }
            return CollisionFlag.PLAYER;
        }

        public override CollisionFlag GetVulnerabilityBoxDefaultType()
        {
            return CollisionFlag.ENEMY;
        }

        /// <summary>
        /// The state changes only once, but the authority sends EnemySuckInPortal even if the enemy
        /// is already in the state.
        /// </summary>
        public void SuckInPortal(VacuumPortal portal)
        {
            if (!_fsm.IsInState((byte)EnemyState.SuckInPortal))
            {
                _vaccuumPortal = portal;
                _fsm.ChangeState((byte)EnemyState.SuckInPortal);
            }

            if (Role == NetworkRole.Authority)
            {
                SendMessage(this, (int)GameNetworkMessageType.EnemySuckInPortal, new GameObjectNetworkMessageExtraInfo(portal), true, true);
            }
        }

        /// <summary>
        /// The main animator's palette is copied to the overlay and equipment animators before
        /// base.Render, so all layers use the same colours.
        /// </summary>
        public override void Render()
        {
            _overlayAnimator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;
            if (_equipmentAnimator != null)
            {
                _equipmentAnimator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;
            }
            base.Render();

            Vector2 pivotValue = Vector2.Zero;
            if (Animator.TryGetAnchorPointByName("Dizzy", out pivotValue, true))
            {
                // X comes from the anchor, Y from the position, and Z from Y minus the anchor's Y.
                _dizzyFX.SetPosition(new Vector3(pivotValue.X, Position.Y, Position.Y - pivotValue.Y));
                _dizzyFX.Render();
            }
        }

        /// <summary>
        /// Replaces the base debug rendering with nothing.
        /// </summary>
        public override void RenderDebug()
        {
        }

        public override void SetTextureColor(Color color)
        {
            base.SetTextureColor(color);

            if (_dizzyFX != null)
            {
                _dizzyFX.AnimColor = color;
            }
        }

        /// <summary>
        /// Plays the hurt sound and adds to the player's combo with no damage and no state change.
        /// </summary>
        public void FakeHit(Player instigator, bool increaseNP)
        {
            AudioManager.Singleton.PlaySound(HurtSound, -1);

            IncreasePlayerCombo(instigator, increaseNP, false);
        }

        /// <summary>
        /// Plays the hitstun animation either way, but only resets the hurt timer when the enemy is
        /// already in Hurt.
        /// </summary>
        public void FakeHurt(Player instigator, float hurtDuration, bool increaseNP)
        {
            FakeHit(instigator, increaseNP);

            PlayAnimation(HitstunAnim.ID);

            if (FaceInstigatorOnHit)
            {
                Face(instigator);
            }

            if (IsInStateHurt)
            {
                _localTimer = hurtDuration;
            }
        }

        /// <summary>
        /// Same as FakeHurt, but with the SpearDizzy animation.
        /// </summary>
        public void FakeDizzy(Player instigator, float hurtDuration, bool increaseNP)
        {
            AudioManager.Singleton.PlaySound(HurtSound, -1);

            IncreasePlayerCombo(instigator, increaseNP, false);

            PlayAnimation("SpearDizzy");

            if (FaceInstigatorOnHit)
            {
                Face(instigator);
            }

            if (IsInStateHurt)
            {
                _localTimer = hurtDuration;
            }
        }

        public void ForceKnockdown()
        {
            _fsm.ChangeState((byte)EnemyState.KnockdownFall);
        }

        /// <summary>
        /// Starts only from NotStarted. If another tinted flash is running, nothing starts and the
        /// state stays NotStarted, so a later call can try again.
        /// </summary>
        public void StartEnemyDeathFlash()
        {
            if (_enemyDeathFlashState != EnemyDeathFlashState.NotStarted)
            {
                return;
            }

            var tintedFlashAnim = GameSettings.Singleton.EnemyDeathFlashAnimation;

            if (!TintedFlashEffect.Active)
            {
                StartTintedFlashEffect(tintedFlashAnim, TintedFlashFX.LoopType.HoldOnLastFrame, false);

                _enemyDeathFlashState = EnemyDeathFlashState.Flash;
            }
        }

        /// <summary>
        /// Each time the current tinted flash elapses the sequence moves on: Flash to DimStart,
        /// DimStart to a looping DimLoop, DimLoop restarted, and DimStopping to Finished.
        /// </summary>
        protected void TickEnemyDeathFlash(float deltaTime)
        {
            if (_enemyDeathFlashState == EnemyDeathFlashState.NotStarted || _enemyDeathFlashState == EnemyDeathFlashState.Finished)
            {
                return;
            }

            if (TintedFlashEffect.HasElapsed)
            {
                switch (_enemyDeathFlashState)
                {
                    case EnemyDeathFlashState.Flash:
                        ForceStartTintedFlashEffect(GameSettings.Singleton.EnemyDeathDimStartAnimation,
                            TintedFlashFX.LoopType.HoldOnLastFrame);

                        _enemyDeathFlashState = EnemyDeathFlashState.DimStart;
                        break;

                    case EnemyDeathFlashState.DimStart:
                        ForceStartTintedFlashEffect(GameSettings.Singleton.EnemyDeathDimLoopAnimation,
                            TintedFlashFX.LoopType.Loop);

                        _enemyDeathFlashState = EnemyDeathFlashState.DimLoop;
                        break;

                    case EnemyDeathFlashState.DimLoop:
                        ForceStartTintedFlashEffect(GameSettings.Singleton.EnemyDeathDimLoopAnimation,
                            TintedFlashFX.LoopType.Loop);

                        _enemyDeathFlashState = EnemyDeathFlashState.DimLoop;
                        break;

                    case EnemyDeathFlashState.DimStopping:
                        _enemyDeathFlashState = EnemyDeathFlashState.Finished;
                        break;
                }
            }
        }

        /// <summary>
        /// immediate stops the flash and finishes the sequence at once. Otherwise the dim-stop
        /// animation plays, unless the sequence is still in Flash or already stopping. The current
        /// flash is set to play once, so the next elapse in TickEnemyDeathFlash moves DimStopping
        /// to Finished.
        /// </summary>
        protected void EndEnemyDeathFlash(bool immediate = false)
        {
            if (_enemyDeathFlashState == EnemyDeathFlashState.NotStarted || _enemyDeathFlashState == EnemyDeathFlashState.Finished)
            {
                return;
            }

            if (immediate)
            {
                TintedFlashEffect.Stop();
                _enemyDeathFlashState = EnemyDeathFlashState.Finished;
                return;
            }

            if (_enemyDeathFlashState != EnemyDeathFlashState.Flash && _enemyDeathFlashState != EnemyDeathFlashState.DimStopping)
            {
                ForceStartTintedFlashEffect(GameSettings.Singleton.EnemyDeathDimStopAnimation, TintedFlashFX.LoopType.PlayOnce);
            }
            TintedFlashEffect.LoopSetting = TintedFlashFX.LoopType.PlayOnce;

            _enemyDeathFlashState = EnemyDeathFlashState.DimStopping;
        }

        /// <summary>
        /// Turns a hit result into a state change after the base has processed it.
        /// </summary>
        protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            base.ProcessAttackResult(attackResult, processType);

            switch (attackResult.Result)
            {
                case (int)CalteRia.Damage.AttackResultType.Hit:
                    if (FlashOnHurt)
                    {
                        StartTintedFlashEffect(TintedFlashAnimation.HURT, TintedFlashFX.LoopType.PlayOnce);
                    }

                    // A local result checks IsOnGround now. A replicated result uses the ground
                    // state recorded with it. Grounded, flying, grabbed or still recovering from a
                    // knockdown means Hurt, unless already knocked down.
                    if ((processType == AttackResultProcessType.Local ? IsOnGround : attackResult.WasOnGround) || IsFlying
                        || _fsm.IsInState((byte)EnemyState.GrabReaction) || _knockdownPostRecoveryIgnoreTimer > 0.0f)
                    {
                        if (!IsInStateKnockdown)
                        {
                            _fsm.ChangeState((byte)EnemyState.Hurt);
                            // This break leaves the switch, so a grounded hit does not also reach
                            // the knockdown below.
                            break;
                        }
                    }
                    _fsm.ChangeState((byte)EnemyState.KnockdownFall);
                    break;

                // The hit reaction starts and stops right away around a hurt flash. The state does
                // not change.
                case (int)AttackResultTypeEx.Armored:
                    StartNormalHit(true);
                    StartTintedFlashEffect(TintedFlashAnimation.HURT, TintedFlashFX.LoopType.PlayOnce);
                    StopNormalHit(true);
                    break;

                case (int)AttackResultTypeEx.Blocked:
                    StartNormalHit(true);
                    StartBlockShake();
                    StopNormalHit(true);
                    break;

                case (int)AttackResultTypeEx.Juggle:
                    var damageInfoEx = (DamageInfoEx)attackResult.DamageInfo;
                    // A juggle only knocks down when the damage asks for it and the post-recovery
                    // timer has run out. Otherwise the enemy is popped upward.
                    if (damageInfoEx.IsKnockdown && _knockdownPostRecoveryIgnoreTimer <= 0.0f)
                    {
                        _fsm.ChangeState((byte)EnemyState.KnockdownFall);
                    }
                    else
                    {
                        BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(JuggleImpulseZ);
                        StartNormalHit(false);
                    }
                    break;

                case (int)AttackResultTypeEx.Knockdown:
                    if (IsKO)
                    {
                        // A fatal knockdown starts the death flash and enters KnockdownKOState.
                        // When already in KO, this only happens if CanReenterKOState allows it.
                        if (!IsInStateKO || CanReenterKOState)
                        {
                            StartEnemyDeathFlash();
                            _fsm.ChangeState(KnockdownKOState);
                        }
                    }
                    else
                    {
                        _fsm.ChangeState((byte)EnemyState.KnockdownFall);
                    }
                    break;

                case (int)AttackResultTypeEx.Slipped:
                    if (SlipAnim.IsValid)
                    {
                        // The damage is kept for StateSlip, which is entered only when the slip
                        // animation exists.
                        _reactionDamage = attackResult.DamageInfo as global::Paris.Game.Damage.DamageInfoEx;
                        _fsm.ChangeState((int)EnemyState.Slip);
                    }
                    break;

                default:
                    if (GameInfo.DebugEnemyCombat)
                    {
                        // Only throws when enemy-combat debugging is on. Otherwise an unknown
                        // result is ignored.
                        Fail.Throw("Unsupported enemy AttackResultType: {0}", attackResult.Result);
                    }
                    break;
            }
        }

        /// <summary>
        /// Rewards the KO and sends CharacterDead only when this hit took the enemy from alive to
        /// dead. The challenge message needs a DamageInfoEx.
        /// </summary>
        public override bool Hurt(DamageInfo dmg)
        {
            bool wasAlive = !IsDead;

            var retValue = base.Hurt(dmg);
            if (retValue)
            {
                Player? damageOwner = GetDamageOwner(dmg);
                // If dmg was fatal, reward player
                if (IsDead & wasAlive)
                {
                    RewardPlayerKO(damageOwner);
                    var damageInfoEx = dmg as DamageInfoEx;
                    if(damageInfoEx is not null)
                    {
                        MessageSystem.Singleton.SendMessage(this, (int)GameMessageType.CharacterDead, new ChallengeAttackMessageExtraInfo(this, damageInfoEx.Attack), false, false);
                    }
                }
            }

            return retValue;
        }

        protected virtual void OnHurtEnd()
        {
            _fsm.ChangeState((int)EnemyState.Idle);
        }
        protected Player? FindClosestTarget()
        {
            return FindClosestTarget(Position2D);
        }
        /// <summary>
        /// Picks the nearest player who is alive, not KO and still has room in their combat ring.
        /// Ties keep the first one found. Returns null when no player qualifies.
        /// </summary>
        protected static Player? FindClosestTarget(Vector2 sourcePosition)
        {
            Player? retValue = null;
            float distanceSqr = float.MaxValue;

            foreach (var player in Scene2d.Active.Players.Values)
            {
                Player? gameObject = (Player)player;
                if (!gameObject.IsDead && !gameObject.IsInStateKO && !gameObject.CombatRing.IsFull)
                {
                    var currentDistanceSqr = Vector2.DistanceSquared(gameObject.Position2D, sourcePosition);
                    if (currentDistanceSqr < distanceSqr)
                    {
                        distanceSqr = currentDistanceSqr;
                        retValue = gameObject;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Authority only. With the DisableEnemyCombat cheat on, target is null, so the enemy drops
        /// its target.
        /// </summary>
        public virtual void UpdateTarget()
        {
            if (!HasAuthority)
            {
                return;
            }
            Player? target = null;

            if (!CheatManager.Singleton.IsActive((int)CheatType.DisableEnemyCombat))
            {
                target = FindClosestTarget();
            }

            SetTarget(target);
        }

        /// <summary>
        /// A mirror may only call this with replicate false, as Active does. Picking the same
        /// target again does nothing. Changing target releases the token and slot held with the old
        /// one.
        /// </summary>
        protected void SetTarget(Player? newTarget, bool replicate = true)
        {
            if (!HasAuthority && replicate)
            {
                return;
            }

            if (Target == newTarget)
            {
                return;
            }

            if (Target != null)
            {
                if (Target.CombatRing.HasToken(this))
                {
                    Target.CombatRing.ReleaseToken(this, true);
                }

                ReleaseCurrentSlot();
            }

            Target = newTarget;
            if (replicate)
            {
                ReplicateTarget();
            }
        }

        /// <summary>
        /// Asks for the current destination to go out in the next packet without changing it.
        /// </summary>
        public void ReplicateCurrentSeekDestination()
        {
            _replicateSeekDestination = CanReplicate;
        }

        /// <summary>
        /// Clears the direction overrides and sets the last distance to float.MaxValue, so
        /// HasReachedSeekDestination starts over for the new destination.
        /// </summary>
        public void SetSeekDestination(Vector2? destination, bool replicate = true)
        {
            _seekDestination = destination;
            _replicateSeekDestination = CanReplicate && replicate;

            _seekDestinationDirOverrideX = null;
            _seekDestinationDirOverrideY = null;

            _lastDistToSeekDestSqr = float.MaxValue;
        }

        /// <summary>
        /// Sends the current target, which may be null, to other peers while connected.
        /// </summary>
        protected void ReplicateTarget()
        {
            if (NetworkManagerBase.Singleton.IsConnected)
            {
                SendMessage(this, (int)GameNetworkMessageType.EnemyTargetChanged, new GameObjectNetworkMessageExtraInfo(Target), true, true);
            }
        }

        /// <summary>
        /// A null slot is ignored. The authority first releases any slot it holds, then claims the
        /// new one as occupant. A mirror only records the slot. Any pending deferred release is
        /// cancelled.
        /// </summary>
        public void AcquireSlot(CombatRingSlot slot)
        {
            if (slot == null)
            {
                return;
            }

            if (HasAuthority && CombatRingSlot != null)
            {
                ReleaseCurrentSlot();
            }

            if (HasAuthority)
            {
                slot.Occupant = this;
            }

            CombatRingSlot = slot;
            _wantsToReleaseCurrentSlot = false;
        }

        /// <summary>
        /// Only releases when the given slot is the one currently held.
        /// </summary>
        public void ReleaseSlot(CombatRingSlot slot)
        {
            if (slot == null)
            {
                return;
            }

            if (slot == CombatRingSlot)
            {
                ReleaseCurrentSlot();
            }
        }

        /// <summary>
        /// The release message is sent while the slot is still set, so its handlers can still see
        /// which ring was left.
        /// </summary>
        public void ReleaseCurrentSlot()
        {
            // Non-authority peers never clear occupancy; they get slot changes through
            // EnemyCombatRingSlotChanged.
            if (HasAuthority && CombatRingSlot != null)
            {
                SendMessageAll((int)GameMessageType.CombatRingSlotReleased, new CombatRingSlotReleasedMessageInfo(CombatRingSlot.Ring.Owner)); // Must send this before the slot is nulled
                
                CombatRingSlot.Occupant = null;
                CombatRingSlot = null; // Must be nulled AFTER the message sent above
            }
        }

        /// <summary>
        /// A slot is valid when it is free or already ours, its collision box at the slot position
        /// does not touch playfield walls, and the box lies inside the collision layer and the
        /// camera zone.
        /// </summary>
        protected bool IsSlotValid(CombatRingSlot? slot)
        {
            if (slot == null)
            {
                return false;
            }

            if (!slot.IsFree && slot.Occupant != this)
            {
                return false;
            }

            var slotPosition = slot.GetPosition(this).To2D();
            var slotRect = CollisionBox.OffsetExt(slotPosition);

            Vector2 intersectionDepth;
            var isInPlayfield = !Scene.CollisionManager.IsRectCollidingWithPlayfield(slotRect, PlayfieldFlag.WALL, false, true, out intersectionDepth);

            var isInLayerRect = Scene.Playfield.CollisionLayer.GetLayerRect().Contains(slotRect);

            bool isInCameraZone = false;
            var zone = Scene.CurrentCamera.GetScreenZone().InflateExt(0, 4); // Don't select a slot too close of top screen edge; 4 for a small margin.
            isInCameraZone = zone.Contains(slotRect);

            if (!isInCameraZone && this is Boss && slotRect.Y + slotRect.Height > zone.Y + zone.Height)
            {
                // To allow boss to select a slot closer to bottom screen edge
                isInCameraZone = true;
            }

            return isInPlayfield && isInLayerRect && isInCameraZone;
        }

        public CombatRingSlot? GetClosestSlot(IEnumerable<CombatRingSlot> slots, bool checkIfBlocked = true)
        {
            return GetClosestSlot(slots, null, checkIfBlocked);
        }
        /// <summary>
        /// Returns null on a mirror or without a target. Slots are compared by distance first, so
        /// the validity and blocking checks only run for a candidate closer than the best so far.
        /// </summary>
        public CombatRingSlot? GetClosestSlot(IEnumerable<CombatRingSlot> slots, CombatRingSlot? slotToExclude, bool checkIfBlocked = true)
        {
            if (HasAuthority && Target != null)
            {
                float distanceSqr = float.MaxValue;
                CombatRingSlot? retValue = null;

                foreach (var slot in slots)
                {
                    var slotPosition = slot.GetPosition(this).ToVector2();
                    var currentDistanceSqr = Vector2.DistanceSquared(slotPosition, Position2D);
                    if (currentDistanceSqr < distanceSqr && slot != null && slot != slotToExclude && IsSlotValid(slot))
                    {
                        if (!checkIfBlocked || !slot.IsBlockedFor(this))
                        {
                            distanceSqr = currentDistanceSqr;
                            retValue = slot;
                        }
                    }
                }

                return retValue;
            }

            return null;
        }

        /// <summary>
        /// A teleport would look like an overshoot, so the stored distance is set to
        /// float.MaxValue.
        /// </summary>
        protected override void OnPositionChangedExternally()
        {
            _lastDistToSeekDestSqr = float.MaxValue;
        }

        /// <summary>
        /// In range when the enemy stands within 5 units of its combat-ring position, or when the
        /// target is inside the horizontal reach and within 12 units of depth. Example: target
        /// reach 10 plus attack reach 44 gives 54; a gap of 50 in X and 8 in Y is in range.
        /// </summary>
        protected virtual bool IsTargetInAttackRange(Vector2 combatRingPosition)
        {
            if (Target == null)
            {
                return false;
            }

            var enemyPos = Position2D;
            var targetPos = Target.Position2D;

            var distanceSqrToCombatRingSlot = Vector2.DistanceSquared(enemyPos, combatRingPosition);
            var distanceX = Math.Abs(enemyPos.X - targetPos.X);
            var distanceY = Math.Abs(enemyPos.Y - targetPos.Y);

            var reachX = Target.VulnerabilityReachX + CurrentAttackReachX;

            return distanceSqrToCombatRingSlot < MOVE_DESTINATION_REACHED_SQR || (distanceX < reachX && distanceY < TARGET_IN_ATTACK_RANGE_DEPTH_Y);
        }

        /// <summary>
        /// Rewards a KO once per life through _koInstigator. It counts the kill and sends it as a
        /// packet, heals a Vampire instigator, and then gives score by ScoreRewardType.
        /// </summary>
        private void RewardPlayerKO(Player? instigator)
        {
            if (_koInstigator != null) // winning KO attack was already given
                return;

            _koInstigator = instigator;

            if (_koInstigator != null)
            {
                _koInstigator.EnemiesDefeated++;
                // The player's EnemiesDefeated count is written to the network packet manager so
                // other peers see the new count.
                NetworkManagerBase.Singleton.PacketMan.Write((byte)global::Paris.GamePacketType.UpdatePlayerInfo, new global::Paris.Game.System.Network.Packets.PacketUpdatePlayerInfo.UpdatePlayerInfo(_koInstigator.GamePInfo, global::Paris.Game.System.Network.Packets.PlayerInfoToUpdate.EnemiesDefeated), false, null);
            }

            if(instigator != null && instigator.HasStatusEffect(Player.StatusEffectTypes.Vampire))
            {
                instigator.Heal(GameSettings.Singleton.SurvivalVampireHPGainPerKill);
            }

            switch (ScoreRewardType)
            {
                case RewardType.NoReward:
                    break;

                case RewardType.InstigatorOnly:
                    if (instigator != null)
                        instigator.IncrementScore(ScoreReward, false);
                    break;

                case RewardType.AllPlayers:
                    foreach (var playerInfo in PlayerManager.Singleton.Players)
                    {
                        Player? player = Scene.GetPlayer(playerInfo) as Player;
                        if (player != null)
                        {
                            player.IncrementScore(ScoreReward, false);
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Stops horizontal movement and keeps only gravity on Z. Tick and Stop are empty hooks for
        /// derived classes.
        /// </summary>
        protected virtual void StartIdleMovement()
        {
            BodyComponent.Displacement.Speed = Vector3.Zero;
            BodyComponent.Displacement.Acceleration = new Vector3(0.0f, 0.0f, GravityAcceleration);
            BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, GravityMaxSpeed);
        }
        protected virtual void TickIdleMovement(float deltaTime)
        {
        }
        protected virtual void StopIdleMovement()
        {
        }

        /// <summary>
        /// dir scales the maximum speed on X and Y, and the absolute acceleration drives both axes.
        /// The Z maximum speed and acceleration are kept. Facing only changes when the X maximum
        /// speed is away from zero by more than 0.01, so moving purely in depth keeps the current
        /// facing.
        /// </summary>
        protected void MoveInDirection(Vector2 dir, float speedMax, float acceleration, bool flipToMovement = true)
        {
            acceleration = Math.Abs(acceleration);

            BodyComponent.Displacement.MaxSpeed = new Vector3(dir.X * speedMax, dir.Y * speedMax, BodyComponent.Displacement.MaxSpeed.Z);
            BodyComponent.Displacement.Acceleration = new Vector3(acceleration, acceleration, BodyComponent.Displacement.Acceleration.Z);

            if (flipToMovement && !ParisMath.WithinEpsilon(BodyComponent.Displacement.MaxSpeed.X, 0.0f, 0.01f))
            {
                HorizontalFlipped = BodyComponent.Displacement.MaxSpeed.X < 0.0f;
            }
        }

        /// <summary>
        /// Example with speedMax 60: at a current speed of 40 the walk animation plays at half
        /// speed, and from 60 up at full speed.
        /// </summary>
        public void WalkInDirection(Vector2 dir, float speedMax, float acceleration, bool flipToMovement = true)
        {
            if (!CanMove)
            {
                return;
            }

            MoveInDirection(dir, speedMax, acceleration, flipToMovement);

            string animName = GetWalkAnim();
            if (Animator.CurrentAnimationName != animName)
            {
                PlayAnimation(animName);
            }

            if (BodyComponent.Displacement.Speed.LengthSquared() >= speedMax * speedMax)
            {
                SetAnimationSpeed(1.0f);
            }
            else
            {
                SetAnimationSpeed(0.5f);
            }
        }

        /// <summary>
        /// Starts the run animation only when it is not already playing.
        /// </summary>
        protected void RunInDirection(Vector2 dir, float speedMax, float acceleration)
        {
            if (!CanMove)
            {
                return;
            }

            MoveInDirection(dir, speedMax, acceleration, true);

            if (Animator.CurrentAnimationName != GetRunAnim())
            {
                StartRunning();
            }
        }

        public void StopWalk()
        {
            SetAnimationSpeed(1.0f);
        }

        /// <summary>
        /// An airborne enemy at or above a bumper that permits air enemies, or one already inside
        /// it, passes through: the collision is ignored and the bumper is remembered.
        /// </summary>
        public override bool OnCollision(RigidBody childBody, RigidBody otherBody)
        {
            var bumper = otherBody.Owner as Bumper;
            if (bumper != null)
            {
                if (bumper.PermitAirEnemies && Position.Z >= bumper.Position.Z || _insideBumper == bumper)
                {
                    _insideBumper = bumper;
                    return false;
                }
            }

            return base.OnCollision(childBody, otherBody);
        }

        /// <summary>
        /// Checks a cone facing left and a cone facing right around the enemy, then picks one of
        /// the players found at random. Returns null when none is found.
        /// </summary>
        protected Player? GetPlayerInCone(float distance, float angle, Player? exclude = null)
        {
            List<Player> amongThosePlayers = new List<Player>();

            foreach (var playerInfo in PlayerManager.Singleton.Players)
            {
                Player? player = (Player?)Scene.GetPlayer(playerInfo);
                if (player != null)
                {
                    if (exclude != null && player.Id == exclude.Id)
                    {
                        continue;
                    }
                    if (IsPositionInCone(player.Position2D, -Vector2.UnitX, distance, angle) || IsPositionInCone(player.Position2D, Vector2.UnitX, distance, angle))
                    {
                        amongThosePlayers.Add(player);
                    }
                }
            }

            if (amongThosePlayers.Count > 0)
            {
                return amongThosePlayers[ParisMath.GetRandom(0, amongThosePlayers.Count - 1)];
            }

            return null;
        }

        /// <summary>
        /// Example: angle 90 gives a half-angle of 45 degrees. A unit delta with dot 0.8 is about
        /// 36.9 degrees, so it is inside. A player exactly on the enemy's position is never inside.
        /// </summary>
        protected bool IsPositionInCone(Vector2 pos, Vector2 direction, float distance, float angle)
        {
            Vector2 delta = pos - Position2D;

            if (delta.LengthSquared() < distance * distance)
            {
                delta = ParisMath.NormalizedOrZero(delta);
                if(delta == Vector2.Zero)
                {
                    return false;
                }
                var dot = Vector2.Dot(delta, direction);
                if (Math.Acos(dot) < ParisMath.DegreeToRadian(angle / 2.0f))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The yOffset shifts the effect's Y, which with the default -0.1 places it just behind the
        /// enemy in depth.
        /// </summary>
        protected FX SpawnDustFX(string smallAnim, string largeAnim, float yOffset = -0.1f, bool inheritFlip = true)
        {
            FX dust = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + yOffset, Position.Z), false, false, true);

            dust.PlayAnimation(HasBigDust ? largeAnim : smallAnim);
            if (inheritFlip)
            {
                dust.HorizontalFlipped = HorizontalFlipped;
            }
            return dust;
        }

        /// <summary>
        /// Only the first call applies the initial cooldown; later calls only keep HasEnteredCombat
        /// set.
        /// </summary>
        protected virtual void EnterCombat()
        {
            if (!HasEnteredCombat)
            {
                ApplyInitialAttackCooldown();
            }

            HasEnteredCombat = true;
        }

        protected void ApplyInitialAttackCooldown()
        {
            _attackCooldownTimer = AttackCooldownInitialOverride ?? AttackCooldownInitial.Get(GameInfo.Singleton.DifficultySetting) * CurrentAttackCooldownFactor;
        }

        public void SetAttackCooldown(float value)
        {
            _attackCooldownTimer = value;
        }

        protected void ApplyNormalAttackCooldown()
        {
            _attackCooldownTimer = AttackCooldownOverride ?? AttackCooldown.Get(GameInfo.Singleton.DifficultySetting) * CurrentAttackCooldownFactor;
        }

        /// <summary>
        /// A chained attack keeps the current cooldown. Either way, new avoid-counter delays are
        /// drawn for the next engagement.
        /// </summary>
        protected override void StopAttack(bool isContinuingAttack = false)
        {
            base.StopAttack(isContinuingAttack);

            if (!isContinuingAttack)
            {
                ApplyNormalAttackCooldown();
            }

            AvoidCounterNoticeDelay = AvoidCounterNoticeDelayRange.GetRandomFloat();
            AvoidCounterIgnoreDelay = AvoidCounterIgnoreDelayRange.GetRandomFloat();
        }

        /// <summary>
        /// Avoids only while the player's counter threat timer is between the notice and ignore
        /// delays. Example: notice 1.0, ignore 3.0 and timer 2.0 avoids. It does not avoid when the
        /// attack cannot be blocked, when an armored attack could survive the counter, when the
        /// attack is melee with a projectile, or when the reach is 56 or more.
        /// </summary>
        public virtual bool ShouldAvoidCounter(Player? player, float attackReachX, AttackStats? attack = null)
        {
            if (player == null || !player.CounterThreatActive)
            {
                return false;
            }

            var currentCounterDelay = player.CounterThreatTimer;

            if (currentCounterDelay >= AvoidCounterNoticeDelay && currentCounterDelay < AvoidCounterIgnoreDelay)
            {
                if (attack != null)
                {
                    if (!attack.CanBeBlocked)
                    {
                        return false;
                    }

                    if (attack.IsArmor && HP + AvoidCounterVsArmoredIgnoreDamageThreshold <= player.CounterThreatDamageHint)
                    {
                        return false;
                    }

                    if (attack is MeleeAttackStats meleeAttack && meleeAttack.ProjectileAttack != null)
                    {
                        return false;
                    }
                }

                if (attackReachX >= AvoidCounterIgnoreRangeMinDistanceX)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public override void StartGrabReaction(Character attacker)
        {
            base.StartGrabReaction(attacker);

            // Only the peer with reaction authority enters the state.
            if (HasReactionAuthority)
            {
                _fsm.ChangeState((byte)EnemyState.GrabReaction);
            }
        }

        /// <summary>
        /// Only acts during a grab reaction. If the grabber is interrupted and the enemy is strong,
        /// the authority pushes away. If the grabber is interrupted or disappears, the enemy
        /// returns to Idle. Other reasons leave the state as it is.
        /// </summary>
        public override void StopGrabReaction(StopGrabReason reason)
        {
            if (_fsm.IsInState((byte)EnemyState.GrabReaction))
            {
                base.StopGrabReaction(reason);

                if (HasAuthority && reason == StopGrabReason.AttackerInterrupted && !IsWeakEnoughToBeGrabbed)
                {
                    _fsm.ChangeState((byte)EnemyState.GrabReactionPushAway);
                }
                else if (reason == StopGrabReason.AttackerInterrupted || reason == StopGrabReason.AttackerDisappeared)
                {
                    _fsm.ChangeState((byte)EnemyState.Idle);
                }
            }
        }

        /// <summary>
        /// These Start methods run the base setup and then enter the matching state. The Slammed,
        /// CustomSlammed and Tossed variants only change state when the base call accepts.
        /// </summary>
        public override void StartThrown(Character instigator, Vector3 startPosition, float dir, Impulse horizontalImpulse, Impulse verticalImpulse, Vector2 impulseFactors, Impulse depthImpulse, DamageInfoEx throwDamage)
        {
            base.StartThrown(instigator, startPosition, dir, horizontalImpulse, verticalImpulse, impulseFactors, depthImpulse, throwDamage);

            _fsm.ChangeState((byte)EnemyState.Thrown);
        }

        public override bool StartSlammed(global::Paris.Game.Damage.DamageInfoEx slamDamage)
        {
            if (base.StartSlammed(slamDamage))
            {
                _fsm.ChangeState((byte)EnemyState.Slammed);

                return true;
            }
            return false;
        }

        public override bool StartCustomSlammed(DamageInfoEx slamDamage, bool isThrowingEnemy)
        {
            if (base.StartCustomSlammed(slamDamage, isThrowingEnemy))
            {
                _fsm.ChangeState((byte)EnemyState.CustomSlammed);

                return true;
            }
            return false;
        }

        public override bool StartTossed(Character? forcedReplicatedInstigator = null)
        {
            if (base.StartTossed(forcedReplicatedInstigator))
            {
                _fsm.ChangeState((byte)EnemyState.Tossed);
                return true;
            }
            return false;
        }

        public override void StartSuplexed(float dir, global::Paris.Game.Damage.DamageInfoEx suplexDamage)
        {
            base.StartSuplexed(dir, suplexDamage);

            _fsm.ChangeState((byte)EnemyState.Suplexed);
        }

        protected override void WallSplat()
        {
            _fsm.ChangeState((byte)EnemyState.WallSplat);
        }

        protected bool CanDoBehavior()
        {
            return HasAuthority && !IsDead && !IsFrozen && !CheatManager.Singleton.IsActive((int)CheatType.DisableEnemyCombat);
        }

        protected virtual void OnAttackEnd()
        {
            _fsm.ChangeState((int)EnemyState.Idle);
        }

        /// <summary>
        /// Does nothing when the enemy is already KO, so the death is not handled twice.
        /// </summary>
        public override void Kill()
        {
            if (!IsInStateKO)
            {
                base.Kill();
                _fsm.ChangeState(KOState);
            }
        }

        /// <summary>
        /// An enemy riding a vehicle shows its idle animation while it moves.
        /// </summary>
        protected virtual string GetWalkAnim()
        {
            if (_vehicleType == VehicleType.None)
            {
                return WalkAnim.ID;
            }
            else
            {
                return IdleAnim.ID;
            }
        }

        protected virtual string GetJumpAnticAnim()
        {
            return JumpAnticAnim.ID;
        }

        protected virtual string GetJumpUpAnim()
        {
            return JumpUpAnim.ID;
        }

        protected virtual string GetJumpFallAnim()
        {
            return JumpFallAnim.ID;
        }

        protected virtual string GetJumpPeakAnim()
        {
            return JumpPeakAnim.ID;
        }

        protected virtual string GetLandAnim()
        {
            return LandAnim.ID;
        }

        /// <summary>
        /// A tossed enemy never enters the KO state. The authority credits the KO to the instigator
        /// and the enemy despawns directly.
        /// </summary>
        protected virtual void OnTossedEnd()
        {
            if (HasAuthority)
            {
                RewardPlayerKO(SyncedReactionInstigator as Player);
            }

            Despawn();
        }

        /// <summary>
        /// Forces the next packet out, so peers see the get-up at once.
        /// </summary>
        protected virtual void OnKnockdownFallEnd()
        {
            _forcePacketReplication = true;

            _fsm.ChangeState((byte)EnemyState.GetUp);
        }

        /// <summary>
        /// Rising or neutral impacts, or no damage info, use the ascending animation. A downward
        /// impulse uses the descending one.
        /// </summary>
        protected override void StartKnockdownHit()
        {
            base.StartKnockdownHit();

            var damageInfo = _currentHitReceivedResult?.DamageInfo as global::Paris.Game.Damage.DamageInfoEx;
            if (damageInfo == null || damageInfo.KnockdownVerticalImpulse.Speed >= 0.0f)
            {
                PlayAnimation(KnockdownAscendingAnim.ID);
            }
            else
            {
                PlayAnimation(KnockdownDescendingAnim.ID);
            }
        }

        /// <summary>
        /// Predicts where each attacking player facing this enemy will be in 0.25 seconds, and
        /// tests the player's attack reach there against the enemy's vulnerability boxes swept by
        /// its own speed. Shield boxes are skipped.
        /// </summary>
        protected bool IsAboutToGetHit()
        {
            float UPCOMING_ATTACK_PREDICTION_TIME = 0.25f;
            foreach (Player player in Scene.Players.Values)
            {
                if (player.Active && player.CurrentAttack != null && player.CanCurrentlyDoDamage && !player.IsThrownByOpponent
                    && player.IsFacing(this) && IsFacing(player))
                {
                    // Z acceleration is negated before the prediction.
                    var accel = player.BodyComponent.Displacement.Acceleration * new Vector3(1, 1, -1);
                    var playerPos = player.Position;
                    if (player.IsOnGround)
                    {
                        // On the ground, X is predicted only when the X speed and the player's
                        // horizontal input point the same way. Example: speed 200, acceleration
                        // 400 gives 200 × 0.25 + 0.5 × 400 × 0.0625 = 62.5.
                        var horizontalDir = Math.Sign(player.BodyComponent.Displacement.Speed.X) * player.HorizontalValue;
                        if (horizontalDir != 0)
                        {
                            playerPos.X += player.BodyComponent.Displacement.Speed.X * UPCOMING_ATTACK_PREDICTION_TIME + 0.5f * accel.X * horizontalDir * UPCOMING_ATTACK_PREDICTION_TIME * UPCOMING_ATTACK_PREDICTION_TIME;
                        }

                        // Y acceleration applies in the direction the speed still has to go to
                        // reach its maximum; once the speed is at the maximum, Y is not predicted.
                        var verticalDir = Math.Sign(player.BodyComponent.Displacement.MaxSpeed.Y - player.BodyComponent.Displacement.Speed.Y);
                        if (verticalDir != 0)
                        {
                            playerPos.Y += player.BodyComponent.Displacement.Speed.Y * UPCOMING_ATTACK_PREDICTION_TIME + 0.5f * accel.Y * verticalDir * UPCOMING_ATTACK_PREDICTION_TIME * UPCOMING_ATTACK_PREDICTION_TIME;
                        }
                    }
                    else
                    {
                        // In the air the whole speed and acceleration vector is used.
                        playerPos += player.BodyComponent.Displacement.Speed * UPCOMING_ATTACK_PREDICTION_TIME + 0.5f * accel * UPCOMING_ATTACK_PREDICTION_TIME * UPCOMING_ATTACK_PREDICTION_TIME;
                    }
                    // The reach is moved to the player, raised on screen by the player's height,
                    // and then shifted by the predicted movement.
                    var playerAttackReach = player.GetAttackReach(player.CurrentAttack!).OffsetExt(player).OffsetExt(0, -(int)player.Position.Z).OffsetExt((playerPos - player.Position).To2D());

                    for (int i = 0; i < GetVulnerabilityBoxCount(); i++)
                    {
                        if (!IsShieldBox(i))
                        {
                            var vulnBox = GetVulnerabilityBox(i, true);

                            // Each box is joined with itself moved by 0.25 seconds of the enemy's
                            // own speed, so movement during the gap counts too.
                            if (Rectangle.Union(vulnBox, vulnBox.OffsetExt(BodyComponent.Displacement.Speed.ToVector2() * UPCOMING_ATTACK_PREDICTION_TIME)).Intersects(playerAttackReach))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes a flag, then a has-destination flag, then the Vector2. ReadPacketInternal must
        /// read the same sequence. The pending flag is cleared once written. A game sync always
        /// includes the destination.
        /// </summary>
        protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
        {
            var shouldWriteSeekDestination = forGameSync || _replicateSeekDestination;
            packetWriter.Write(shouldWriteSeekDestination);

            if (shouldWriteSeekDestination)
            {
                packetWriter.Write(_seekDestination != null);
                if (_seekDestination != null)
                {
                    NetworkHelper.Write(packetWriter, _seekDestination.Value);
                }

                _replicateSeekDestination = false;
            }
        }

        /// <summary>
        /// Any received destination, including a cleared one, resets the last distance so the
        /// overshoot test starts over.
        /// </summary>
        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            var wasSeekDestinationWritten = packetReader.ReadBoolean();
            if (wasSeekDestinationWritten)
            {
                var hasSeekDest = packetReader.ReadBoolean();

                if (hasSeekDest)
                {
                    _seekDestination = NetworkHelper.ReadVector2(packetReader);
                }
                else
                {
                    _seekDestination = null;
                }

                _lastDistToSeekDestSqr = float.MaxValue;
            }
        }

        private AnimatedObject2d _dizzyFX = new();

        public override void LogDump()
        {
            base.LogDump();
        }

        /// <summary>
        /// In Survival, entering Idle also turns on camera collision.
        /// </summary>
        protected virtual void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                StartIdleMovement();

                StartHandleRunToIdle();

                if (GameInfo.Singleton.GameMode == GameMode.Survival)
                {
                    BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                }
            }
            if (stateStep == FSM.StateStep.Tick)
            {
                // While the run-to-idle transition is running, idle movement is not ticked.
                if (UpdateHandleRunToIdle())
                {
                    return;
                }

                TickIdleMovement(deltaTime);
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                EndHandleRunToIdle();

                StopIdleMovement();
            }
        }
        /// <summary>
        /// Shared attack state body, not registered here. On entry it may change target and face
        /// the target, then starts the attack and marks the state as interrupted until UpdateAttack
        /// reports that it finished.
        /// </summary>
        protected void BaseStateAttack(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                var enemyAttack = CurrentEnemyAttack;
                if (enemyAttack != null)
                {
                    if (enemyAttack.ShouldChangeTargetOnStart)
                    {
                        UpdateTarget();
                    }

                    if (enemyAttack.ShouldFaceTarget)
                    {
                        Face(Target);
                    }
                }

                StartAttack(CurrentAttack, HomingDataType.Normal, true);

                _replicateHorizontalFlip = CanReplicate;

                _wasStateInterrupted = true;
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                // Skipped when a state change is already pending this frame, so a finished attack
                // does not call OnAttackEnd over another transition.
                if (!_fsm.HasChanged && UpdateAttack(deltaTime, HomingDataType.Normal))
                {
                    _wasStateInterrupted = false;

                    OnAttackEnd();
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                // A cooldown only starts when the next state is not another attack.
                StopAttack(IsNextStateAnAttackState);
            }
        }

        /// <summary>
        /// Clears movement, spawns dust and plays the sound. Without a land animation it returns to
        /// Idle on the first tick; otherwise it waits for the animation to finish.
        /// </summary>
        protected virtual void StateLand(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                BodyComponent.Displacement.Speed = Vector3.Zero;
                BodyComponent.Displacement.Acceleration = new Vector3(0.0f, 0.0f, GravityAcceleration);
                BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, GravityMaxSpeed);

                SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters", -0.1f, true);

                AudioManager.Singleton.PlaySound(LandSound, -1);

                if (Animator.HasAnimationByName(GetLandAnim()))
                {
                    PlayAnimation(GetLandAnim());
                }
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                if (!Animator.HasAnimationByName(GetLandAnim()) || Animator.Finished)
                {
                    _fsm.ChangeState((byte)EnemyState.Idle);
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
            }
        }

        protected virtual void StateFall(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                // Falls back to the jump-up animation when the set has no fall animation.
                PlayAnimation(Animator.HasAnimationByName(GetJumpFallAnim()) ? GetJumpFallAnim() : GetJumpUpAnim());
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                if (OnGround)
                {
                    _fsm.ChangeState((byte)EnemyState.Land);
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
            }
        }

        /// <summary>
        /// Shoulder throw: the animation plays attached to the grabber, then the enemy is launched
        /// and moved, and on landing it bounces or goes to KO or a knockdown.
        /// </summary>
        protected virtual void StateThrown(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                PlayAnimation(ShoulderThrownAnim.ID);

                if (HasAuthority)
                {
                    _wantsToReleaseCurrentSlot = true;
                }

                StartSyncedReactionInstigatorAnimSync();
                _isWaitingForCollisionUpdate = true;
                _hasSpawnedLandingDust = false;

                EnableFallOffBottomIfKO();
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                UpdateSyncedReactionInstigatorAnimSync(SyncedReactionInstigator, deltaTime);

                // The first tick is skipped so the collision has been updated after the throw
                // before IsOnGround is trusted.
                if (_isWaitingForCollisionUpdate)
                {
                    _isWaitingForCollisionUpdate = false;
                }
                else
                {
                    if (IsOnGround && Animator.CurrentAnimationName != ShoulderThrownAnim.ID)
                    {
                        if (!_hasSpawnedLandingDust)
                        {
                            SpawnDustFX("Dustjumplanding", "DustjumpfallingBigcharacters", -0.2f, true);
                            _hasSpawnedLandingDust = true;

                            // On a KO landing the death flash starts and the camera shakes, once
                            // per landing.
                            if (IsKO)
                            {
                                StartEnemyDeathFlash();
                                Scene2d.Active.ApplyGeneralCameraShake(ENEMY_KO_LANDING_SHAKE_INTENSITY, ENEMY_KO_LANDING_SHAKE_DURATION, RumbleLevel.Big);
                            }
                        }

                        if (ShouldThrownBounce)
                        {
                            StartThrownBounce();
                            if (IsKO)
                            {
                                StartEnemyDeathFlash();
                            }
                            PlayAnimation(KnockdownBounceAnim.ID);
                        }
                        else
                        {
                            // The authority or a mirror told of a KO decides the next state. Other
                            // mirrors clear the hit result and wait for the replicated state.
                            if (HasAuthority || _replicatedShouldKO)
                            {
                                if (IsKO)
                                {
                                    _fsm.ChangeState(KOState);
                                }
                                else
                                {
                                    _forcePacketReplication = true;
                                    _fsm.ChangeState((int)EnemyState.KnockdownFall);
                                }
                            }
                            else
                            {
                                _currentHitReceivedResult = null;
                            }
                        }
                    }
                    else if (Animator.Finished && Animator.CurrentAnimationName == ShoulderThrownAnim.ID)
                    {
                        // When the shoulder animation ends, the impulse is applied and the enemy
                        // is moved by ShoulderThrownDisplacement before the knockdown animations
                        // take over.
                        ApplyThrownImpulse();
                        Position += ParisMath.InvertFacing(ShoulderThrownDisplacement, IsFacingRight);
                        RepositionOutsideWalls();

                        if (BodyComponent.Displacement.Speed.Z > 0.0f)
                        {
                            PlayAnimation(KnockdownAscendingAnim.ID);
                        }
                        else
                        {
                            PlayAnimation(KnockdownDescendingAnim.ID);
                        }
                    }
                    else if (BodyComponent.Displacement.Speed.Z <= 0.0f && Animator.CurrentAnimationName == KnockdownAscendingAnim.ID)
                    {
                        // Switches to the descending animation once the Z speed stops rising.
                        PlayAnimation(KnockdownDescendingAnim.ID);
                    }

                    UpdateThrown(deltaTime);
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                StopThrown();
            }
        }

        /// <summary>
        /// The slam follows the grabber's animation. A 5-second failsafe despawns the enemy if the
        /// slam never ends.
        /// </summary>
        protected void StateSlammed(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                PlayAnimation(FlingSlammedAnim.ID);

                StartSyncedReactionInstigatorAnimSync();

                // The random frame decides which slam message gets the death flash. In the first
                // half of the animation the next message from that frame is used, in the second
                // half the previous one. Example: 20 frames, rnd 5 picks the first slam message at
                // or after frame 5.
                var rnd = ParisMath.GetRandom(0, Animator.CurrentAnimationFrameCount - 1);
                _slamDeathFrameID = rnd < Animator.CurrentAnimationFrameCount / 2
                    ? Animator.IndexOfMessage(Animator.CurrentAnimationID, ANIMATION_MESSAGE_SLAMMED, rnd)
                    : Animator.LastIndexOfMessage(Animator.CurrentAnimationID, ANIMATION_MESSAGE_SLAMMED, rnd);

                if (HasAuthority)
                {
                    _wantsToReleaseCurrentSlot = true;
                }

                _localTimer = 5.0f; // Failsafe
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                UpdateSyncedReactionInstigatorAnimSync(SyncedReactionInstigator, deltaTime);

                _localTimer -= deltaTime;
                if (_localTimer <= 0.0f)
                {
                    Despawn();
                    return;
                }

                if (UpdateSlammed(deltaTime))
                {
                    if (HasAuthority)
                    {
                        // The authority flips the facing and moves the enemy to where the slam
                        // lands.
                        HorizontalFlipped = !HorizontalFlipped;
                        Position += ParisMath.InvertFacing(FlingSlammedDisplacement, IsFacingRight);
                        RepositionOutsideWalls();
                    }

                    if (HasAuthority || _replicatedShouldKO)
                    {
                        if (IsKO)
                        {
                            _fsm.ChangeState(KOState);
                        }
                        else
                        {
                            _forcePacketReplication = true;
                            _fsm.ChangeState((int)EnemyState.KnockdownFall);
                        }
                    }
                    else
                    {
                        // A mirror without a KO notice ends the slam locally while it still holds
                        // an instigator or hit result.
                        if (SyncedReactionInstigator != null || _currentHitReceivedResult != null)
                        {
                            StopSlammed();
                        }
                    }
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                if (!HasAuthority && IsKO) // This avoids falling off  the playfield through the floor
                {
                    Position += ParisMath.InvertFacing(FlingSlammedDisplacement, IsFacingRight);
                    RepositionOutsideWalls();
                }
                StopSlammed();
            }
        }
        /// <summary>
        /// The grabbing side runs the whole slam. The body and collisions are disabled, the enemy
        /// cannot be hurt or auto-scroll, and it waits for the flags set from outside, with a
        /// 5-second failsafe.
        /// </summary>
        protected void StateCustomSlammed(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                BodyComponent.Enabled = false;
                Scene2d.Active.CollisionManager.InvalidateGameObject(this);
                Scene2d.Active.CollisionManager.InvalidateRigidBody(BodyComponent);

                if (HasAuthority)
                {
                    _wantsToReleaseCurrentSlot = true;
                }

                CanBeHurt = false;

                CanAutoScrollOverride = false;

                IsCustomSlammedDone = false;
                ShouldCustomSlammedDoKnockdown = false;

                _localTimer = 5.0f; // Failsafe
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                _localTimer -= deltaTime;
                if (_localTimer <= 0.0f)
                {
                    Despawn();
                    return;
                }

                if (ShouldCustomSlammedDoKnockdown)
                {
                    DoGrabToKnockdown();
                }
                else if (IsCustomSlammedDone)
                {
                    // Damage is applied only when the slam is done, and only by the authority.
                    CanBeHurt = true;

                    CanAutoScrollOverride = null;

                    if (HasAuthority)
                    {
                        Hurt(_reactionDamage);
                    }

                    if (HasAuthority || _replicatedShouldKO)
                    {
                        if (IsKO)
                        {
                            _fsm.ChangeState(KOState);
                        }
                        else
                        {
                            _forcePacketReplication = true;
                            _fsm.ChangeState((int)EnemyState.KnockdownFall);
                        }
                    }
                    else
                    {
                        if (SyncedReactionInstigator != null || _currentHitReceivedResult != null)
                        {
                            StopSlammed();
                        }
                    }
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                // The body and collision registration are restored and the enemy is moved out of
                // walls. This runs however the state ends.
                BodyComponent.Enabled = true;

                Scene2d.Active.CollisionManager.InvalidateGameObject(this);
                Scene2d.Active.CollisionManager.InvalidateRigidBody(BodyComponent);

                RepositionOutsideWalls();

                CanBeHurt = true;

                CanAutoScrollOverride = null;

                StopSlammed();
            }
        }

        /// <summary>
        /// Tossed at the screen: playfield passive speed is off, the animation follows the grabber,
        /// and when UpdateTossed finishes OnTossedEnd despawns the enemy.
        /// </summary>
        protected void StateTossed(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;

                PlayAnimation(FlingTossedAnim.ID);

                if (HasAuthority)
                {
                    _wantsToReleaseCurrentSlot = true;
                }

                StartSyncedReactionInstigatorAnimSync();

                // Only a player instigator increases the tossed-at-screen stat in their save.
                if (SyncedReactionInstigator is Player)
                {
                    StatsManagerBase.Singleton.IncrementStatForSave(
                        (StatsAchievementsSave)((Player)SyncedReactionInstigator).CurrentSave,
                        (int)GameStatsID.EnemiesTossedAtScreen, 1f);
                }
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                UpdateSyncedReactionInstigatorAnimSync(SyncedReactionInstigator, deltaTime);

                if (UpdateTossed(deltaTime))
                {
                    OnTossedEnd();
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                StopTossed();

                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
            }
        }

        /// <summary>
        /// Launches the enemy from the reaction damage's knockdown impulses, scaled by the current
        /// impulse scale. The horizontal impulse is sent opposite to HorizontalValue. The enemy
        /// then enters KnockdownFall through a pending Knockdown result.
        /// </summary>
        protected void DoGrabToKnockdown()
        {
            var knockdownImpulseScale = CurrentKnockdownImpulseScale;

            BodyComponent.Displacement.Speed = new Vector3(
                _reactionDamage.KnockdownHorizontalImpulse.Speed * (-HorizontalValue),
                0.0f,
                _reactionDamage.KnockdownVerticalImpulse.Speed) * knockdownImpulseScale;
            // Both caps check the horizontal impulse's deceleration. With no deceleration,
            // MaxSpeed keeps the launch speed. Otherwise MaxSpeed is zero and the deceleration
            // becomes the acceleration. Example: impulse 200, facing value 1, scale 1,
            // deceleration 0 gives Speed.X and MaxSpeed.X both -200.
            float horizontalDeceleration =
                _reactionDamage.KnockdownHorizontalImpulse.Deceleration == 0.0f ? BodyComponent.Displacement.Speed.X : 0.0f;
            float verticalDeceleration =
                _reactionDamage.KnockdownHorizontalImpulse.Deceleration == 0.0f ? BodyComponent.Displacement.Speed.Y : 0.0f;
            BodyComponent.Displacement.MaxSpeed = new Vector3(
                horizontalDeceleration * knockdownImpulseScale, verticalDeceleration * knockdownImpulseScale, GravityMaxSpeed);
            BodyComponent.Displacement.Acceleration = new Vector3(
                Math.Abs(_reactionDamage.KnockdownHorizontalImpulse.Deceleration), 0.0f, GravityAcceleration);

            // Only an enemy already on screen starts colliding with the camera.
            if (IsVisibleOnScreen)
            {
                BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
            }

            _checkKnockdownPushbackMirror = true;

            _pendingHitReceivedResult = new AttackResultEx(this, _reactionDamage)
            {
                Result = (int)AttackResultTypeEx.Knockdown
            };
            // Marks the previous state as ended normally before the knockdown takes over.
            _wasStateInterrupted = false;
            _fsm.ChangeState((byte)EnemyState.KnockdownFall);
        }

        /// <summary>
        /// After the suplex, the authority flips, moves and knocks the enemy down. If the state
        /// ended normally, the enemy becomes a thrown body that hits others.
        /// </summary>
        protected void StateSuplexed(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                PlayAnimation(SuplexedAnim.ID);

                StartSyncedReactionInstigatorAnimSync();

                if (HasAuthority)
                {
                    _wantsToReleaseCurrentSlot = true;
                }

                _wasStateInterrupted = true;
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                UpdateSyncedReactionInstigatorAnimSync(SyncedReactionInstigator, deltaTime);

                if (UpdateSuplexed(deltaTime))
                {
                    if (HasAuthority)
                    {
                        HorizontalFlipped = !HorizontalFlipped;
                        Position += ParisMath.InvertFacing(SuplexedDisplacement, !IsFacingRight);
                        RepositionOutsideWalls();

                        DoGrabToKnockdown();

                        return;
                    }
                    else
                    {
                        if (SyncedReactionInstigator != null || _currentHitReceivedResult != null)
                        {
                            StopSuplexed();
                        }
                    }
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                StopSuplexed();

                if (!HasAuthority && IsKO) // This avoids falling off  the playfield through the floor
                {
                    Position += ParisMath.InvertFacing(FlingSlammedDisplacement, IsFacingRight);
                    RepositionOutsideWalls();
                }

                if (!_wasStateInterrupted)
                {
                    // IsThrownByOpponent switches the attack boxes to enemies and breakables. The
                    // damage-authority peer takes the damage from the suplex attack.
                    IsThrownByOpponent = true;

                    if (HasDamageAuthority)
                    {
                        _currentAttackDamageInfo = _suplexedAttack.GenerateDamageInfo(this);
                    }
                }
            }
        }

        /// <summary>
        /// Held by a grabber and unhurtable for a duration chosen by weakness. A strong enemy
        /// starts shaking before the end, and the authority ends the hold.
        /// </summary>
        protected void StateGrabReaction(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                BodyComponent.Displacement.ResetSpeed();

                PlayAnimation(HeldAnim.ID);

                _localTimer = IsWeakEnoughToBeGrabbed
                    ? GameSettings.Singleton.EnemyWeakGrabReactionDuration
                    : GameSettings.Singleton.EnemyStrongGrabReactionDuration;

                _wasStateInterrupted = true;
                CanBeHurt = false;
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                UpdateGrabReaction(deltaTime, false);

                _localTimer -= deltaTime;

                // The shake starts once the remaining time falls below the full strong duration
                // minus the shake duration. Example: duration 3 and shake 1 start it when 2
                // seconds are left.
                if (!IsWeakEnoughToBeGrabbed && SettingsSaveGame.StaticShakingEnabled
                    && !IsShaking && _localTimer < GameSettings.Singleton.EnemyStrongGrabReactionDuration - GameSettings.Singleton.GrabReactionPushAwayShakeDuration)
                {
                    StartShake(GameSettings.Singleton.GrabReactionPushAwayShakeDuration,
                        GameSettings.Singleton.GrabReactionPushAwayShakeFrequency,
                        GameSettings.Singleton.GrabReactionPushAwayShakeAmplitude);
                }
                // The authority ends the hold on timeout or when the grabber is gone and tells
                // peers through EnemyStopsGrabReaction.
                if (HasAuthority && (_localTimer <= 0.0f || _grabInstigator == null || !_grabInstigator.Active))
                {
                    // Only a strong enemy whose time ran out pushes away. A lost grabber, or a
                    // weak enemy at timeout, returns to Idle.
                    _wasStateInterrupted = false;

                    var grabReactionPushAway = !IsWeakEnoughToBeGrabbed && _localTimer <= 0.0f;
                    SendMessage(this, (int)GameNetworkMessageType.EnemyStopsGrabReaction, new IntNetworkMessageExtraInfo(grabReactionPushAway ? 1 : 0), true, true);

                    if (grabReactionPushAway)
                    {
                        _fsm.ChangeState((byte)EnemyState.GrabReactionPushAway);
                    }
                    else
                    {
                        _fsm.ChangeState((int)EnemyState.Idle);
                    }
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                if (_grabInstigator != null && _grabInstigator.Active)
                {
                    // Tells a still-active grabber whether the enemy left into one of the throw
                    // reactions or was interrupted.
                    if (_fsm.NextState == (byte)EnemyState.Thrown || _fsm.NextState == (byte)EnemyState.Slammed || _fsm.NextState == (byte)EnemyState.CustomSlammed ||
                        _fsm.NextState == (byte)EnemyState.Tossed || _fsm.NextState == (byte)EnemyState.Suplexed)
                    {
                        StopGrabReaction(StopGrabReason.VictimNormalReaction);
                    }
                    else
                    {
                        StopGrabReaction(StopGrabReason.VictimInterrupted);
                    }
                }
                CanBeHurt = true;
                StopShake();
            }
        }

        protected void StateGrabReactionPushAway(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                PlayAnimation(GrabReactionPushAwayAnim.ID);
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                if (Animator.Finished)
                {
                    _fsm.ChangeState((int)EnemyState.Idle);
                }
            }
        }

        /// <summary>
        /// The hurt timer stops while the enemy is frozen. OnHurtEnd returns it to Idle when the
        /// timer runs out.
        /// </summary>
        protected virtual void StateHurt(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                BodyComponent.Displacement.Speed = Vector3.Zero;
                BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, GravityMaxSpeed);

                PlayAnimation(HitstunAnim.ID);

                StartNormalHit(false);

                if (FaceInstigatorOnHit)
                {
                    Face(_currentHitReceivedResult?.Instigator);
                }

                _localTimer = _hurtDuration;
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                UpdateNormalHit(deltaTime);

                if (!IsFrozen)
                {
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0.0f)
                    {
                        OnHurtEnd();
                    }
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                StopNormalHit(false);
            }
        }

        /// <summary>
        /// After the wall hit the enemy falls, and landing plays the same dust, flash and KO
        /// branches as a thrown landing.
        /// </summary>
        protected virtual void StateWallSplat(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                PlayAnimation(WallSplatAnim.ID);

                AudioManager.Singleton.PlaySound(WallSplatSound, -1);

                StartWallSplat();

                _hasSpawnedLandingDust = false;

                EnableFallOffBottomIfKO();
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                if (UpdateWallSplat(deltaTime))
                {
                    PlayAnimation(KnockdownDescendingAnim.ID);
                }

                if (IsOnGround)
                {
                    if (!_hasSpawnedLandingDust)
                    {
                        const float LANDING_DUST_Y_OFFSET = -0.1f;

                        SpawnDustFX("Dustjumplanding", "DustjumpfallingBigcharacters", LANDING_DUST_Y_OFFSET, true);
                        _hasSpawnedLandingDust = true;

                        if (IsKO)
                        {
                            StartEnemyDeathFlash();
                            Scene2d.Active.ApplyGeneralCameraShake(ENEMY_KO_LANDING_SHAKE_INTENSITY, ENEMY_KO_LANDING_SHAKE_DURATION, RumbleLevel.Big);
                        }
                    }

                    if (HasAuthority || _replicatedShouldKO)
                    {
                        if (IsKO)
                        {
                            _fsm.ChangeState(KOState);
                        }
                        else
                        {
                            _forcePacketReplication = true;
                            _fsm.ChangeState((int)EnemyState.KnockdownFall);
                        }
                    }
                    else
                    {
                        _currentHitReceivedResult = null;
                    }
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                EndWallSplat();
            }
        }

        /// <summary>
        /// StateSlip uses the damage stored by ProcessAttackResult. When the animation ends it goes
        /// to KO or to get-up.
        /// </summary>
        protected void StateSlip(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                BodyComponent.Displacement.Speed = Vector3.Zero;
                BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, GravityMaxSpeed);

                PlayAnimation(SlipAnim.ID);

                EnableFallOffBottomIfKO();
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                if (Animator.Finished)
                {
                    if (IsKO)
                    {
                        _fsm.ChangeState(KOState);
                    }
                    else
                    {
                        _fsm.ChangeState((int)EnemyState.GetUp);
                    }
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
            }
        }

        /// <summary>
        /// Main knockdown loop: a hit pause, then flight with ascending or descending animations,
        /// then ground contact that bounces, applies pending reaction damage, or ends in KO or
        /// get-up.
        /// </summary>
        protected virtual void StateKnockdownFall(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                StartKnockdownHit();

                // A hit that just killed starts the pre-death handling.
                if (_currentHitReceivedResult?.VictimHasJustDied ?? false)
                {
                    StartPreDeath();
                }

                _hasFinishedLargeBounce = false;
                _hasSpawnedLandingDust = false;
                _isWaitingForCollisionUpdate = true;

                EnableFallOffBottomIfKO();

                _suggestForcePacketReplicationForKnockdown = true;

                // After 5 seconds without ending, a boss finishes the knockdown and any other
                // enemy despawns.
                _localTimer = 5.0f; // Failsafe
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                UpdatePreDeath(deltaTime);

                UpdateKnockdownHit(deltaTime);

                // Nothing moves on until the hit reaction has actually started.
                if (!_hasStartedHitReaction)
                {
                    return;
                }

                if (_isWaitingForCollisionUpdate)
                {
                    _isWaitingForCollisionUpdate = false;
                }
                else
                {
                    // The authority also treats the enemy as grounded when it is not paused, has
                    // no Z maximum speed and sits exactly at the playfield height.
                    var snappedToGround = !_isKnockdownHitPaused && !IsOnGround && HasAuthority
                        && BodyComponent.Displacement.MaxSpeed.Z == 0.0f
                        && Scene2d.Active.Playfield.GetHeightAtPos(Position2D, true).Height == Position.Z;

                    if ((IsOnGround || snappedToGround) && !IsFrozen)
                    {
                        if (!_hasSpawnedLandingDust)
                        {
                            const float LANDING_DUST_Y_OFFSET = -0.1f;

                            SpawnDustFX("Dustjumplanding", "DustjumpfallingBigcharacters", LANDING_DUST_Y_OFFSET, true);
                            _hasSpawnedLandingDust = true;

                            if (IsKO)
                            {
                                Scene2d.Active.ApplyGeneralCameraShake(ENEMY_KO_LANDING_SHAKE_INTENSITY, ENEMY_KO_LANDING_SHAKE_DURATION, RumbleLevel.Big);
                            }
                        }

                        if (ApplyRactionDamageOnKnockdownBounce)
                        {
                            Scene.ApplyGeneralCameraShake(GameSettings.Singleton.ThrownBounceShakeIntensity, GameSettings.Singleton.ThrownBounceShakeDuration, RumbleLevel.Big);
                            if (HasAuthority)
                            {
                                Hurt(_reactionDamage);
                            }
                            ApplyRactionDamageOnKnockdownBounce = false;
                        }


                        // The first bounce is large until the large bounce has finished.
                        if (CanKnockdownBounce && ShouldKnockdownBounce)
                        {
                            StartKnockdownBounce(!_hasFinishedLargeBounce);
                            _isWaitingForCollisionUpdate = true;

                            if (Animator.CurrentAnimationName != KnockdownBounceAnim.ID)
                            {
                                PlayAnimation(KnockdownBounceAnim.ID);
                            }
                        }
                        else
                        {
                            // The authority, or a mirror told of a KO, ends the fall. Other
                            // mirrors zero the horizontal motion and wait for replication.
                            if (HasAuthority || _replicatedShouldKO)
                            {
                                if (IsKO)
                                {
                                    _fsm.ChangeState(KOState);
                                }
                                else
                                {
                                    OnKnockdownFallEnd();
                                }
                                return;
                            }
                            else
                            {
                                BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                                BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                                BodyComponent.Displacement.Acceleration *= Vector3.UnitZ;
                            }
                        }

                        if (!HasAuthority)
                        {
                            _currentHitReceivedResult = null;
                        }
                    }
                    else if (!_hasFinishedLargeBounce && !IsOnGround && !ShouldKnockdownBounce && BodyComponent.Displacement.Speed.Z <= 0.0f
                        && _currentHitReceivedResult != null && ((DamageInfoEx)_currentHitReceivedResult.DamageInfo).KnockdownGroundBounceFactor > 1.0f)
                    {
                        // Ends a large bounce in mid-air once the enemy is falling, so it can
                        // bounce again, when the damage's ground bounce factor is above 1.
                        _hasBounced = false;
                        _hasFinishedLargeBounce = true;

                        if (Animator.CurrentAnimationName != KnockdownDescendingAnim.ID)
                        {
                            PlayAnimation(KnockdownDescendingAnim.ID);
                        }
                    }
                    else if (BodyComponent.Displacement.Speed.Z <= 0.0f && Animator.CurrentAnimationName == KnockdownAscendingAnim.ID
                        && KnockdownDescendingAnim.ID != KnockdownAscendingAnim.ID)
                    {
                        // Only switches when the set has separate ascending and descending
                        // animations.
                        PlayAnimation(KnockdownDescendingAnim.ID);
                    }

                    _localTimer -= deltaTime;
                    // Failsafe timeout, handled like the other reaction states.
                    if (_localTimer <= 0.0f)
                    {
                        if (this is Boss)
                        {
                            if (IsKO)
                            {
                                _fsm.ChangeState(KOState);
                            }
                            else
                            {
                                OnKnockdownFallEnd();
                            }
                        }
                        else
                        {
                            Despawn();
                            return;
                        }
                    }
                }
            }
            else if (stateStep == FSM.StateStep.PostTick)
            {
                PostUpdateKnockdownHit(deltaTime);
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                // A death during the knockdown ends pre-death and leaves the wave.
                if (IsDead)
                {
                    EndPreDeath();
                    if (DeactivateInWaveWhenDead)
                    {
                        IsActiveInWave = false;
                    }
                }

                _forcePacketReplicationTo = null;

                // A new knockdown by a different instigator forces replication to the previous
                // instigator.
                if (_fsm.NextState == (byte)EnemyState.KnockdownFall && _currentHitReceivedResult != null && _pendingHitReceivedResult != null
                    && _currentHitReceivedResult.Instigator != _pendingHitReceivedResult.Instigator)
                {
                    _forcePacketReplicationTo = _currentHitReceivedResult.Instigator as Character;
                }
                StopKnockdownHit();
                ApplyRactionDamageOnKnockdownBounce = false;
            }
        }

        /// <summary>
        /// Shows DownAnim for GetUpDelay seconds, then GetUpAnim until it finishes, and then
        /// OnHurtEnd. Without a valid get-up animation it ends when the delay runs out.
        /// </summary>
        protected virtual void StateGetUp(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                BodyComponent.Displacement.Speed = Vector3.Zero;
                BodyComponent.Displacement.Acceleration = new Vector3(0.0f, 0.0f, GravityAcceleration);
                BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, GravityMaxSpeed);

                PlayAnimation(DownAnim.ID);

                AudioManager.Singleton.PlaySound(DownSound, -1);

                _localTimer = GetUpDelay;
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                if (_localTimer > 0.0f)
                {
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0.0f)
                    {
                        if (GetUpAnim.IsValid)
                        {
                            PlayAnimation(GetUpAnim.ID);
                        }
                        else
                        {
                            OnHurtEnd();
                        }
                    }

                }
                else if (Animator.Finished || GetUpDelay <= 0.0f)
                {
                    OnHurtEnd();
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
            }
        }

        /// <summary>
        /// Launch speeds come from the jump settings and JumpDir. The animations run antic, up,
        /// peak, fall, and landing leads to Land. Missing animations are skipped.
        /// </summary>
        protected void StateJump(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                BodyComponent.Displacement.Speed = new Vector3(JumpHorizontalImpulse.Speed * JumpDir.X, JumpHorizontalImpulse.Speed * JumpDir.Y,
                    JumpVerticalSpeed);
                BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed.WithZ(GravityMaxSpeed);
                BodyComponent.Displacement.Acceleration = new Vector3(0.0f, 0.0f, JumpGravityAcceleration);

                PlayAnimation(Animator.HasAnimationByName(GetJumpAnticAnim()) ? GetJumpAnticAnim() : GetJumpUpAnim());

                _isWaitingForCollisionUpdate = true;
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                // Once the Z speed drops below the peak threshold, the up animation changes to
                // peak, or to fall when there is no peak.
                if (BodyComponent.Displacement.Speed.Z < GameSettings.Singleton.JumpPeakRequiredSpeed && Animator.CurrentAnimationName == GetJumpUpAnim())
                {
                    if (Animator.HasAnimationByName(GetJumpPeakAnim()))
                    {
                        PlayAnimation(GetJumpPeakAnim());
                    }
                    else if (Animator.HasAnimationByName(GetJumpFallAnim()))
                    {
                        PlayAnimation(GetJumpFallAnim());
                    }
                }
                else if (Animator.Finished)
                {
                    // The animation transitions are checked before the ground test, so landing is
                    // only seen on a tick when no animation switch is pending.
                    if (Animator.CurrentAnimationName == GetJumpAnticAnim())
                    {
                        PlayAnimation(GetJumpUpAnim());
                    }
                    else if (Animator.CurrentAnimationName == GetJumpPeakAnim())
                    {
                        PlayAnimation(GetJumpFallAnim());
                    }
                }
                else if (_isWaitingForCollisionUpdate)
                {
                    // The first free tick is skipped so the collision update after the launch has
                    // happened before IsOnGround is read.
                    _isWaitingForCollisionUpdate = false;
                }
                else if (IsOnGround)
                {
                    _fsm.ChangeState((byte)EnemyState.Land);
                }
            }
        }

        /// <summary>
        /// Entering KO releases the slot and announces the KO, kills the enemy, leaves the wave,
        /// starts death and drops the pickup, then ends the death flash. Leaving the state revives
        /// the enemy.
        /// </summary>
        protected virtual void StateKO(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                if (HasAuthority)
                {
                    _wantsToReleaseCurrentSlot = true;
                }

                if (Role == NetworkRole.Authority)
                {
                    SendMessage(this, (int)GameNetworkMessageType.EnemyKO, null, true, true);
                }

                Die();

                if (DeactivateInWaveWhenDead)
                {
                    IsActiveInWave = false;
                }

                StartDeath();

                DropPickup();

                EndEnemyDeathFlash(false);

                // Camera collision is removed so a KO'd body can leave the screen. Horizontal
                // motion stops and only downward Z motion is kept.
                BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
                BodyComponent.Displacement.Acceleration = new Vector3(0.0f, 0.0f, BodyComponent.Displacement.Acceleration.Z);
                BodyComponent.Displacement.Speed = new Vector3(0.0f, 0.0f, Math.Min(BodyComponent.Displacement.Speed.Z, 0.0f));
                BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, Math.Min(BodyComponent.Displacement.MaxSpeed.Z, 0.0f));
                BodyComponent.Displacement.OverrideDeceleration = null;
                BodyComponent.Displacement.Factor = 1.0f;

                EnableFallOffBottomIfKO();

                PlayAnimation(KOAnim.ID);
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                _enemyDeathFlashState = EnemyDeathFlashState.NotStarted;

                EndDeath();

                // Leaving the state, for example when KO is entered again, revives the enemy, so
                // the next KO runs the full entry again.
                Revive();
            }
        }

        /// <summary>
        /// For 0.5 seconds the body drifts with its X and Y maximum speeds clamped to ±80 and its Z
        /// maximum speed raised to at least 0. Then the body is disabled, the enemy is lifted by 24
        /// and moved toward the portal until it dies there.
        /// </summary>
        public void StateSuckInPortal(FSM.StateStep stateStep, float deltaTime)
        {
            if (stateStep == FSM.StateStep.Constructor)
            {
                _localTimer = 0.5f;

                Vector3 outPortalSpeed = BodyComponent.Displacement.MaxSpeed;
                outPortalSpeed.X = ParisMath.Clamp(outPortalSpeed.X, -80f, 80f);
                outPortalSpeed.Y = ParisMath.Clamp(outPortalSpeed.Y, -80f, 80f);
                if (outPortalSpeed.Z < 0.0f)
                    outPortalSpeed.Z = 0.0f;
                BodyComponent.Displacement.MaxSpeed = outPortalSpeed;

                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
            }
            else if (stateStep == FSM.StateStep.Tick)
            {
                if (BodyComponent.Enabled)
                {
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0.0f)
                    {
                        PlayAnimation(SuckInPortalAnim.ID);
                        BodyComponent.Enabled = false;
                        Position = Position + new Vector3(0, 0, 24.0f);
                    }
                }
                else if (_vaccuumPortal != null)
                {
                    Vector3 destination = _vaccuumPortal.Position + _vaccuumPortal.PortalSuckOffset;
                    Vector3 vecToDestination = destination - Position;
                    float initialDistToDestination = vecToDestination.Length();
                    // The speed is the smaller of the remaining distance and SuckInSpeed. Example:
                    // 100 away at speed 200 with a delta of 0.016 moves 1.6 units.
                    var suckSpeed = Math.Min(vecToDestination.Length(), _vaccuumPortal.SuckInSpeed);
                    if (suckSpeed > 0.0f)
                    {
                        vecToDestination.Normalize();
                        Position += vecToDestination * suckSpeed * deltaTime;
                    }
                    var fadeTime = 0.2f;
                    var timeBefore = initialDistToDestination / _vaccuumPortal.SuckInSpeed;
                    var timeAfter = (initialDistToDestination - suckSpeed * deltaTime) / _vaccuumPortal.SuckInSpeed;
                    // The suction tint starts on the frame when the remaining time at SuckInSpeed
                    // crosses 0.2 seconds. Example: SuckInSpeed 200 crosses at 40 units away.
                    if (timeBefore > fadeTime && timeAfter <= fadeTime)
                    {
                        StartTintedFlashEffect(TintedFlashAnimation.SUCKINPORTAL, TintedFlashFX.LoopType.Loop);
                    }

                    if (initialDistToDestination < _vaccuumPortal.ScalingStartReach)
                    {
                        var currentDist = ParisMath.Clamp(initialDistToDestination / _vaccuumPortal.ScalingStartReach, 0f, 1f);
                        // Inside the scaling reach, the scale goes from 1 down to SuckMinScale as
                        // the distance falls. Example: min 0.2 at half the reach gives 0.6. Spin
                        // and a re-centring offset of up to 15 units grow as it closes in.
                        float scale = (1.0f - _vaccuumPortal.SuckMinScale) * currentDist + _vaccuumPortal.SuckMinScale;
                        Scale = scale;

                        Animator.Rotation += 10f * deltaTime * (1 - currentDist);

                        var recenter = 15f * (1 - currentDist);
                        Vector3 animOffset = new Vector3(ParisMath.GetRotated(new Vector2(recenter, 0), -Animator.Rotation), 0.0f);
                        AnimationOffset = new Vector3(animOffset.X, 0, animOffset.Y);
                    }

                    if (initialDistToDestination <= _vaccuumPortal.DieReach)
                    {
                        Die();
                        // Deactivating through Active also releases the token, target and slot.
                        Active = false;
                    }
                }
            }
            else if (stateStep == FSM.StateStep.Destructor)
            {
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
            }
        }
    }
}
