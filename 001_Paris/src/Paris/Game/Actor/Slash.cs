/*
 * Drives a boss enemy with four special behaviours on top of the BossHenchman base: a hop-in
 * spinning dash as its standard attack, a grab that swings a caught player around the arena and
 * throws them, a bouncing shell attack used as its grudge reaction, and a super special that rains
 * falling spikes before landing with a boulder it then throws. Each behaviour is a chain of FSM
 * state handlers, entered through StartAction or OnHopEnd and moved along by animation events in
 * AnimationMessageReceived. Fields such as _hasGrabbedPlayer, _checkGrab, _grabTarget and
 * _throwable carry progress between states, frames and animation events. Only the authoritative
 * instance chooses actions and positions; the other copies mirror them through the network
 * messages handled in ProcessMessage and through ReplicateStartSpecialGrab.
 */
using Microsoft.Xna.Framework;
using Paris.Game.Combat;
using Newtonsoft.Json;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Types;
using Paris.Game.Actor.Components;
using Paris.Game.Damage;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static Paris.Game.Actor.Character;
using static Paris.System.FSM.FSM;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Also implements ISpecialGrabInstigator, whose two methods here let a grab result or an
    /// escape reported for the victim reach this boss.
    /// </summary>
    public class Slash : BossHenchman, ISpecialGrabInstigator
    {
        /// <summary>
        /// Action ids passed as bytes to StartAction and OnHopEnd. Values begin at 4; a value equal
        /// to a base action would be caught by this class's switch cases instead of reaching the
        /// base.
        /// </summary>
        private enum SlashAction : int
        {
            ShellDefense = 4,
            TornadoGrab,
            DeadlyCollapse,
            ThrowRock
        }

        /// <summary>
        /// State ids cast to byte for the FSM; GrabAntic through ThrowRock are listed in the same
        /// order in which AddStates registers their handlers, and CanNetworkChangeToState compares
        /// against these same byte values.
        /// </summary>
        private enum SlashState : int
        {
            GrabAntic = 28,
            GrabAnticRemote,
            GrabAnticRecovery,
            Grab,
            GrabEnd,
            ShellDefense,
            DeadlyCollapse,
            DeadlyCollapseLand,
            ThrowRock,
            Custom
        }

        protected const string CATEGORY_CLASS_SLASH = "Class - Slash";
        protected const string CATEGORY_INSTANCE_SLASH = "Instance - Slash";
        /// <summary>
        /// Largest vertical (Y) gap at which StartAction lets the grab start in place without
        /// hopping first.
        /// </summary>
        protected const float STAMPEDE_TOP_OFFSET = 20;

        /// <summary>
        /// Distance passed to the target's combat-ring slots when choosing a hop destination, and
        /// the length of the debug grab cone.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("Range for attempting to grab player")]
        public float GrabRange { get; set; } = 100f;

        /// <summary>
        /// Full width in degrees of the debug grab cone; RenderDebug rotates the facing direction
        /// by half of it each way.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public float GrabAngle { get; set; } = 40f;

        /// <summary>
        /// Seconds spent in the grab-miss recovery state before returning to Idle with the Roam
        /// pattern.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public float GrabRecoveryTime { get; set; } = 2f;

        /// <summary>
        /// Reach and full angle in degrees of the cone in which another player can be chosen as the
        /// throw destination; an angle of 30 means 15 degrees on either side of the facing.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public float GrabThrowRange { get; set; } = 400f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public float GrabThrowAngle { get; set; } = 30f;

        /// <summary>
        /// Played once per swing loop in StateGrab; its duration divides GrabSwingDuration to give
        /// the number of loops.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public AnimationID GrabSwingAnim { get; set; } = new AnimationID("Tornadograbloop");

        /// <summary>
        /// Played by StateGrabEnd, which returns Slash to roaming once it finishes.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public AnimationID GrabSwingEndAnim { get; set; } = new AnimationID("Tornadograbthrow");

        /// <summary>
        /// When the swing hits a wall or camera edge, the speed on that axis is reversed and scaled
        /// by the matching component: a speed of 200 on X becomes -70 with a factor of 0.35.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("Speed factor to scale by when turning around.")]
        public Vector2 GrabSwingTurnSpeedFactor { get; set; } = new Vector2(0.35f, 0.35f);

        /// <summary>
        /// Magnitude of the Y max speed during the swing; its sign follows _grabSwingFaceUp.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("Speed on the Y axis during the grab swing.")]
        public float GrabSwingSpeedY { get; set; } = 35f;

        /// <summary>
        /// Divided by the swing animation's length and truncated: 5 s over a 1.2 s loop gives 4
        /// swings.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("Approximate duration of the grab swing.")]
        public float GrabSwingDuration { get; set; } = 5f;

        /// <summary>
        /// Divided by the attack's displacement speed to time the dash: 80 at a speed of 160 gives
        /// a 0.5 s loop timer.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("Approximate distance traveled during the Spinning Strike delivery phase.")]
        public float SpinningStrikeDistance { get; set; } = 80f;

        /// <summary>
        /// The boulder starts at (ThrowHorizontalSpeed × HorizontalValue, 0, ThrowVerticalSpeed),
        /// so the horizontal part follows the facing and the vertical part goes on Z.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public float ThrowHorizontalSpeed { get; set; } = 250f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public float ThrowVerticalSpeed { get; set; } = 50f;

        /// <summary>
        /// For each bounce, Speed is the launch speed toward the target and Deceleration is written
        /// into the body's acceleration on both horizontal axes.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public Impulse ShellDefenseHorizontalBounce { get; set; } = new Impulse(100f, 200f);

        /// <summary>
        /// Speed is the upward launch on Z for each bounce; Deceleration becomes the Z
        /// acceleration.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public Impulse ShellDefenseVerticalBounce { get; set; } = new Impulse(300f, 800f);

        /// <summary>
        /// Number of launches before the shell attack hands over to a standard attack; the count is
        /// checked before each new launch.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public int ShellDefenseBounces { get; set; } = 5;

        /// <summary>
        /// Random spike count for each Deadly Collapse; its Max also sizes the target-marker pool
        /// in Init.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        public CalteRia.Types.Range StalactitesToSpawn { get; set; } = new CalteRia.Types.Range(5, 8);

        /// <summary>
        /// Seconds between spikes; the first spike spawns on the first tick because the timer
        /// starts at zero.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("Time between spawning of stalactites.")]
        public float StalactiteSpawnDelay { get; set; } = .5f;

        /// <summary>
        /// The drop height is 0.5 × a × t², with a the spike attack's Z acceleration; with an a of
        /// 400 and a t of 1.5 the spike starts 450 units up.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("Time it will take for the stalactite to hit the ground, using its acceleration in the SlashSpikeProjectile attack.")]
        public float StalactiteTimeToHitGround { get; set; } = 1.5f;

        /// <summary>
        /// Compared as a squared distance (100 gives 10,000) in StartAction, StateRoaming and
        /// IsTargetInAttackRange.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("Below this distance between Slash & the target, Slash will not hop, just attack.")]
        public float SpinningStrikeHopMinimumDistance { get; set; } = 100;

        /// <summary>
        /// Pool path of the marker placed on the ground under each falling spike.
        /// </summary>
        public static readonly string SpikeTargetFXPath = "FX\\SlashSpikeTarget";
        /// <summary>
        /// Spikes closer than 64 units on the ground plane are rejected by the placement loop; the
        /// value is kept squared to compare with DistanceSquared.
        /// </summary>
        public static readonly float STALACTITE_DIST_TOO_CLOSE_SQR = 64 * 64;

        private List<Projectile> _missiles = new List<Projectile>();

        /// <summary>
        /// Counts down from GrabRecoveryTime in StateGrabAnticRecovery.
        /// </summary>
        private float _grabRecoveryTimer;
        /// <summary>
        /// Raised by the FinishedGrab animation event and read in the PostTick step of the two grab
        /// antic states.
        /// </summary>
        private bool _checkGrab;
        /// <summary>
        /// Set once a player is caught, by OnAttackOutcome on the machine controlling that player
        /// or by ReplicateStartSpecialGrab elsewhere; cleared when the grab states exit or the
        /// player is thrown.
        /// </summary>
        private bool _hasGrabbedPlayer;
        /// <summary>
        /// Swing loops completed so far and the number allowed, both used only by the authority in
        /// StateGrab.
        /// </summary>
        private int _grabSwingCount;
        private int _grabSwingMaxCount;
        /// <summary>
        /// Whether the swing currently moves toward negative Y.
        /// </summary>
        private bool _grabSwingFaceUp;
        /// <summary>
        /// Second player chosen as the throw destination, picked only when not connected; cleared
        /// if that player leaves.
        /// </summary>
        private Player _playerToThrowTo;

        /// <summary>
        /// Deadly Collapse bookkeeping: countdown to the next spike, spikes chosen for this run,
        /// spikes spawned so far, and ground positions already used so new spikes keep their
        /// distance.
        /// </summary>
        private float _deadlyCollapseSpawnTimer;
        private int _deadlyCollapseStalactitesToSpawn;
        private int _deadlyCollapseSpawnCount;
        private List<Vector2> _stalactiteExistingSpawnPositions = new List<Vector2>();

        /// <summary>
        /// Boulder currently held; PostTick keeps it pinned to the projectile spawn point until
        /// ThrowBoulder or Drop releases it and the field is cleared.
        /// </summary>
        private Throwable _throwable;
        /// <summary>
        /// Attack definitions looked up by name in Init outside editor mode; in the editor they
        /// stay unset.
        /// </summary>
        private EnemyAttackStats _throwableThrowAttack;
        private EnemyAttackStats _grabAnticAttack;
        private EnemyAttackStats _grabSwingAroundAttack;
        private EnemyAttackStats _shellDefenseAttack;
        protected string _throwablePath = "Throwable\\SlashBoulder";
        private EnemyAttackStats _playerThrowAttack;
        private ProjectileAttackStats _spikeFallAttack;

        /// <summary>
        /// Launches made in the current shell attack, reset in its constructor.
        /// </summary>
        private int _shellDefenseBounceCount;

        /// <summary>
        /// Tuning for the base boss pattern logic: no knockdown, 3 s roams in both moods, and a
        /// super special after two standard attacks, as counted in StopAction.
        /// </summary>
        public Slash()
        {
            CanKnockdown = false;

            RoamMaxDurationNormal = 3;
            RoamMaxDurationEnraged = 3;

            RoamAttackCountBeforeSpecial = 0;
            SpecialAttackRepeatCountNormal = 0;
            SpecialAttackRepeatCountEnraged = 0;
            SuperSpecialAttackRequirement = 0;
            SuperSpecialAttackNormalRequirement = 2;

            CanDoSuperSpecialAttackAsGrudgeReaction = false;
            CanDoSuperSpecialAttackAsPostGrudgeReaction = true;
            CanPostGrudgeSpecialOverrideSuperSpecial = false;
        }

        /// <summary>
        /// Pool path of the boulder; Init creates the pool only when the path is non-empty, and
        /// SpawnThrowable spawns from it.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SLASH)]
        [Description("")]
        [ActorPath("Throwable", typeof(Throwable))]
        public string ThrowablePath
        {
            get => _throwablePath;
            set => _throwablePath = value;
        }

        /// <summary>
        /// Binds the animation ids to this animator, then, outside the editor, caches the attack
        /// definitions and creates pools: two boulders and one marker per possible spike.
        /// </summary>
        public override void Init()
        {
            base.Init();

            GrabSwingAnim.Source = Animator;
            GrabSwingEndAnim.Source = Animator;

            if (ContextManager.Singleton.EditorMode == false)
            {
                _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("SlashSpinningStrike");
                _shellDefenseAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("SlashShellDefenseAttack");
                _grabAnticAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("SlashGrab");
                _grabSwingAroundAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("SlashGrabSwingAroundAttack");
                _throwableThrowAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("SlashBoulderThrowAttack");
                _playerThrowAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("SlashPlayerThrow");
                _spikeFallAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack("SlashSpikeProjectile");

                if (!string.IsNullOrEmpty(ThrowablePath))
                {
                    GameObjectPoolManager.Singleton.AddPool(ThrowablePath, 2, true);
                }

                GameObjectPoolManager.Singleton.AddPool(SpikeTargetFXPath, (int)StalactitesToSpawn.Max, true);
            }
        }

        /// <summary>
        /// Subscribes to the messages that ProcessMessage handles for boulder throws, grab misses,
        /// thrown characters and spawned boulders.
        /// </summary>
        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            LinkMessage((int)GameNetworkMessageType.ObjectThrown);
            LinkMessage((int)GameNetworkMessageType.GrabMiss);
            LinkMessage((int)GameNetworkMessageType.CharacterThrown);
            LinkMessage((int)GameNetworkMessageType.ActorSpawned);
        }

        /// <summary>
        /// Registers one FSM handler per SlashState entry; each handler is called with Constructor,
        /// Tick, PostTick and Destructor steps.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new FSM.State(StateGrabAntic));
            _fsm.AddState(new FSM.State(StateGrabAnticRemote));
            _fsm.AddState(new FSM.State(StateGrabAnticRecovery));
            _fsm.AddState(new FSM.State(StateGrab));
            _fsm.AddState(new FSM.State(StateGrabEnd));
            _fsm.AddState(new FSM.State(StateShellDefense));
            _fsm.AddState(new FSM.State(StateDeadlyCollapse));
            _fsm.AddState(new FSM.State(StateDeadlyCollapseLand));
            _fsm.AddState(new FSM.State(StateThrowRock));
        }

        /// <summary>
        /// Runs after the base step, so the held boulder follows Slash's final position for this
        /// frame.
        /// </summary>
        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);

            if (_throwable != null)
            {
                _throwable.Position = GetProjectileSpawnPosition(null);
            }
        }

        /// <summary>
        /// Drops the boulder reference and clears the grab flags, so a restarted boss has no grab
        /// or held boulder in progress.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            _throwable = null;
            _grabSwingFaceUp = false;
            _checkGrab = false;
            _hasGrabbedPlayer = false;
        }

        /// <summary>
        /// Grab and GrabAnticRecovery are never taken from network state updates; each copy enters
        /// them itself, through the grab check in the antic states or through the GrabMiss message.
        /// </summary>
        public override bool CanNetworkChangeToState(byte newState)
        {
            if (newState == (byte)SlashState.GrabAnticRecovery)
            {
                return false;
            }

            if (newState == (byte)SlashState.Grab)
            {
                return false;
            }

            return base.CanNetworkChangeToState(newState);
        }

        /// <summary>
        /// Empty override: the base behaviour for leaving the scene does not run for this boss.
        /// </summary>
        public override void OnMovedOutsideScene()
        {
        }

        /// <summary>
        /// Spawns a boulder from the pool and attaches it to Slash. A remote copy passes the
        /// authority's id in forceGuid so both ends refer to the same object; the authority
        /// announces the spawn with ActorSpawned.
        /// </summary>
        private void SpawnThrowable(Vector3 pos, Guid? forceGuid = null)
        {
            // Visibility is captured before spawning and written back to Slash and the boulder
            // afterwards, so both keep Slash's earlier visibility whatever spawning and pickup
            // set.
            var visible = Visible;

            _throwable = (Throwable)GameObjectPoolManager.Singleton.SpawnObject(ThrowablePath, pos, false, false, true);
            Assert.Throw(_throwable != null, "Wrong throwable type.");

            if (_throwable is Throwable throwable)
            {
                if (forceGuid.HasValue)
                {
                    GameObjectPoolManager.Singleton.SetPooledObjectUniqueId(ThrowablePath, throwable, forceGuid.Value);
                }

                _throwable.PickUp(this);

                Visible = visible;
                _throwable.Visible = visible;

                if (HasAuthority)
                {
                    SendMessage(this, (int)GameNetworkMessageType.ActorSpawned, new ActorSpawnedExtraInfo(_throwable.Id, _throwable.Position, Vector3.Zero), true);
                }
            }
        }

        /// <summary>
        /// Offsets the base spawn point by 0.01 on Y; the boulder is both held at and thrown from
        /// this point.
        /// </summary>
        public override Vector3 GetProjectileSpawnPosition(ProjectileAttackStats attack, int anchorIndex = 0)
        {
            var spawnPosition = base.GetProjectileSpawnPosition(attack, anchorIndex);
            spawnPosition += Vector3.UnitY * .01f;
            return spawnPosition;
        }

        /// <summary>
        /// Authority only; the grudge reaction is always the shell attack.
        /// </summary>
        protected override void StartGrudgeReaction()
        {
            Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

            OnStartedGrudgeReaction();
            StartAction((byte)SlashAction.ShellDefense);
        }

        /// <summary>
        /// Finds the closest grabbable, live, on-screen player, takes that player's left and right
        /// attack slots at GrabRange, discards slots outside the camera or outside the attack area
        /// shrunk by 8 units per side, and returns whichever remaining slot is nearer to Slash.
        /// Returns null when no player qualifies or both slots are discarded.
        /// </summary>
        private Vector2? GetNearestPlayerNearestAttackSlotPosition()
        {
            float minDistance = float.MaxValue;
            Player target = null;

            foreach (var player in Scene2d.Active.Players.Values)
            {
                var p = (Player)player;
                // Distances stay squared, since only their order matters.
                var sqrDist = Vector3.DistanceSquared(Position, p.Position);
                if (p.Active && p.CanCurrentlyBeGrabbed && !p.IsDead && p.IsVisibleOnScreen && sqrDist < minDistance)
                {
                    minDistance = sqrDist;
                    target = p;
                }
            }

            if (target != null)
            {
                Vector2? left = ParisMath.ToVector2(target.CombatRing.AttackSlotLeft.GetPosition(this, GrabRange));
                Vector2? right = ParisMath.ToVector2(target.CombatRing.AttackSlotRight.GetPosition(this, GrabRange));

                // Each slot is tested on its own, so one side can survive when the other is off
                // camera.
                if (!target.CombatRing.IsPositionInsideCameraBounds(this, left.Value))
                {
                    left = null;
                }

                if (!target.CombatRing.IsPositionInsideCameraBounds(this, right.Value))
                {
                    right = null;
                }

                if (left.HasValue || right.HasValue)
                {
                    // The attack area is given by four corners; taking the larger left and top
                    // edges and the smaller right and bottom edges gives the rectangle inside all
                    // of them. With left corners at X 100 and 120 the left edge is 120.
                    int leftEdge = (int)Math.Max(AttackPositionTopLeft.X, AttackPositionBottomLeft.X);
                    int topEdge = (int)Math.Max(AttackPositionTopLeft.Y, AttackPositionTopRight.Y);

                    Rectangle bounds = new Rectangle(leftEdge, topEdge,
                        (int)Math.Min(AttackPositionTopRight.X, AttackPositionBottomRight.X) - leftEdge,
                        (int)Math.Min(AttackPositionBottomLeft.Y, AttackPositionBottomRight.Y) - topEdge);
                    // A negative inflate moves every edge inward by 8, so width and height each
                    // shrink by 16.
                    bounds.Inflate(-8, -8);

                    if (left.HasValue && !bounds.Contains(left.Value))
                    {
                        left = null;
                    }

                    if (right.HasValue && !bounds.Contains(right.Value))
                    {
                        right = null;
                    }
                }

                if (left.HasValue || right.HasValue)
                {
                    // Left is chosen only when right is missing or left is strictly nearer; equal
                    // distances pick right.
                    if (!right.HasValue || (left.HasValue && Vector2.DistanceSquared(left.Value, Position2D) < Vector2.DistanceSquared(right.Value, Position2D)))
                    {
                        return left.Value;
                    }
                    else
                    {
                        return right.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// While a grudge reaction is active the special is the shell attack; otherwise it is the
        /// tornado grab.
        /// </summary>
        protected override void SelectSpecial()
        {
            if (_grudgeReactionActive)
            {
                _specialCurrent = (byte)SlashAction.ShellDefense;
            }
            else
            {
                _specialCurrent = (byte)SlashAction.TornadoGrab;
            }
        }

        /// <summary>
        /// Hops to the attack area center at height 300; OnHopEnd then starts Deadly Collapse on
        /// the authority.
        /// </summary>
        protected override void StartSuperSpecial()
        {
            StartHop((byte)SlashAction.DeadlyCollapse, new Vector3(AttackPositionCenter, 300f));
        }

        /// <summary>
        /// Authority only. Frees the combat slot before every action, then maps Slash's actions to
        /// their states; any other id goes to the base.
        /// </summary>
        protected override void StartAction(byte action)
        {
            if (!HasAuthority)
            {
                return;
            }

            ReleaseCurrentSlot();

            switch (action)
            {
                case (byte)SlashAction.ShellDefense:
                    _fsm.ChangeState((byte)SlashState.ShellDefense);
                    break;
                case (byte)SlashAction.TornadoGrab:
                    {
                        // The grab starts in place only when the target is within
                        // SpinningStrikeHopMinimumDistance and less than STAMPEDE_TOP_OFFSET apart
                        // on Y; a target 90 units away but 25 apart on Y still makes Slash hop.
                        // With no target the grab starts in place.
                        if (Target != null)
                        {
                            bool withinAttackingDistance = Vector2.DistanceSquared(Target.Position2D, Position2D) < (SpinningStrikeHopMinimumDistance * SpinningStrikeHopMinimumDistance)
                                && Math.Abs(Position.Y - Target.Position.Y) < STAMPEDE_TOP_OFFSET;

                            if (!withinAttackingDistance)
                            {
                                var nearestAttackSlot = GetNearestPlayerNearestAttackSlotPosition();
                                if (nearestAttackSlot.HasValue)
                                {
                                    StartHop((byte)SlashAction.TornadoGrab, nearestAttackSlot.Value);
                                }
                                else
                                {
                                    // Fail the grab - go back to roamer
                                    _specialCurrent = 0;
                                    ChangePattern(BossHenchmanPattern.Roam);
                                    _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                                }
                                // Leaves the switch, so the GrabAntic change below is skipped
                                // after a hop or a failed grab.
                                break;
                            }
                        }

                        _fsm.ChangeState((byte)SlashState.GrabAntic);
                    }
                    break;
                case (byte)SlashAction.DeadlyCollapse:
                    StartDeadlyCollapse();
                    break;
                case (byte)SlashAction.ThrowRock:
                    _fsm.ChangeState((byte)SlashState.ThrowRock);
                    break;
                default:
                    base.StartAction(action);
                    break;
            }
        }

        /// <summary>
        /// Authority only. Applies the attack cooldown, then in the Roam pattern counts the
        /// finished standard attack and picks the next pattern; other patterns use the base logic.
        /// </summary>
        protected override void StopAction()
        {
            if (!HasAuthority)
            {
                return;
            }

            ApplyNormalAttackCooldown();

            switch (_currentPattern)
            {
                case BossHenchmanPattern.Roam:
                    {
                        // Standard attack are identical to SpecialAttacks, we only want to do super specials after N standard attacks have completed.
                        _standardAttackCount++;
                        // With the requirement of 2: the first attack makes the count 1 and picks
                        // SpecialAttack; the second makes it 2, picks SuperSpecialAttack and
                        // resets the count. A requirement of 0 never enters this branch.
                        if (_standardAttackCount >= SuperSpecialAttackNormalRequirement && SuperSpecialAttackNormalRequirement > 0)
                        {
                            ChangePattern(BossHenchmanPattern.SuperSpecialAttack);
                            _standardAttackCount = 0;
                            break;
                        }

                        ChangePattern(BossHenchmanPattern.SpecialAttack);
                    }
                    break;
                default:
                    base.StopAction();
                    break;

            }
        }

        /// <summary>
        /// Base rules are checked first; then, during GrabAntic, any extended damage info whose
        /// attack id is not the player sliding kick is ignored.
        /// </summary>
        protected override bool ShouldIgnoreAttack(DamageInfo dmg)
        {
            if (base.ShouldIgnoreAttack(dmg))
            {
                return true;
            }

            // The sliding kick's stats are looked up from AttackList on every check.
            if (dmg is DamageInfoEx dmgEx && _fsm.IsInState((byte)SlashState.GrabAntic) && dmgEx.GetAttackID() != ((PlayerAttackStats)AttackList.Singleton.GetAttack("PlayerSlidingKick")).ID)
            {
                // Only allow us to hurt boss if they hit him with a sliding kick
                return true;
            }

            return false;
        }

        /// <summary>
        /// With a target, range is a plain distance check against SpinningStrikeHopMinimumDistance
        /// and the combat ring position is not used; only without a target does the base decide.
        /// </summary>
        protected override bool IsTargetInAttackRange(Vector2 combatRingPosition)
        {
            if (Target != null)
            {
                // Attack if we are near the player
                return Vector2.DistanceSquared(Target.Position2D, Position2D) < (SpinningStrikeHopMinimumDistance * SpinningStrikeHopMinimumDistance);
            }

            return base.IsTargetInAttackRange(combatRingPosition);
        }

        /// <summary>
        /// Handles grab and swing hits after base processing. A grab antic hit on the current
        /// target starts the grab only when that player is controlled on this machine; other copies
        /// learn of the grab through ReplicateStartSpecialGrab.
        /// </summary>
        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            if (_hasGrabbedPlayer && CurrentAttack == _grabAnticAttack)
            {
                // Block normal attack path OnAttackOutcome behavior if we grabbed the player during the antic attack (we don't want to set HasProcessedAttackOutcome to make sure a derived class doesn't process it)
                return;
            }

            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

            if (attackResult != null && attackResult.Victim != null)
            {
                if (attackResult.Result == (int)CalteRia.Damage.AttackResultType.Hit && CurrentAttack == _grabAnticAttack)
                {
                    if (attackResult.Victim is Player player && player == Target && player.HasAuthority && player.CanCurrentlyBeGrabbed)
                    {
                        _hasGrabbedPlayer = true;
                        _grabTarget = player;

                        // Uses the same formula as ReplicateStartSpecialGrab, so both ends compute
                        // the swing count the same way; a zero-length animation falls back to one
                        // swing.
                        float duration = Animator.GetAnimationDuration(GrabSwingAnim.GetAnimID());
                        if (duration > 0)
                        {
                            _grabSwingMaxCount = (int)(GrabSwingDuration / duration);
                        }
                        else
                        {
                            _grabSwingMaxCount = 1;
                        }

                        // The player is told how many swings to expect.
                        player.StartRatKingGrab(this, _grabAnticAttack, _grabSwingMaxCount);
                    }
                }

                // A swing-around hit or block freezes both Slash and the held player for the hit's
                // freeze duration.
                if (attackResult.Result == (int)CalteRia.Damage.AttackResultType.Hit || attackResult.Result == (int)AttackResultTypeEx.Blocked)
                {
                    if (CurrentAttack == _grabSwingAroundAttack)
                    {
                        StartFreeze(attackResult.DamageInfo.FreezeDuration);
                        _grabTarget?.StartFreeze(attackResult.DamageInfo.FreezeDuration);

                        if (HP > _grabSwingAroundAttack.Damage)
                        {
                            _grabTarget?.HurtDirect((int)_grabSwingAroundAttack.Damage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the grab cone in red during the standard attack and grab antic, and the throw cone
        /// in blue during GrabEnd.
        /// </summary>
        public override void RenderDebug()
        {
            base.RenderDebug();

            // Draw cone based on angle
            if (_fsm.IsInState((byte)BossHenchmanState.StandardAttack) || _fsm.IsInState((byte)SlashState.GrabAntic))
            {
                Vector2 initialDir = HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX;

                Vector2 lineDir0 = initialDir;
                lineDir0 = ParisMath.GetRotated(lineDir0, ParisMath.DegreeToRadian(GrabAngle / 2));

                Vector3 lineEnd0 = new Vector3(ParisMath.To2D(Position) + (lineDir0 * GrabRange), Position.Z);

                Vector2 lineDir1 = initialDir;
                lineDir1 = ParisMath.GetRotated(lineDir1, ParisMath.DegreeToRadian(-(GrabAngle / 2)));

                Vector3 lineEnd1 = new Vector3(ParisMath.To2D(Position) + (lineDir1 * GrabRange), Position.Z);

                // Two triangles share the cone's edge points, one from Slash and one from the tip
                // straight ahead at GrabRange, so the outline reaches full range along the facing.
                Renderer.Singleton.DrawTriangle(ParisMath.To2D(Position), ParisMath.To2D(lineEnd0), ParisMath.To2D(lineEnd1), Color.Red);
                Renderer.Singleton.DrawTriangle(ParisMath.To2D(Position) + (initialDir * GrabRange), ParisMath.To2D(lineEnd0), ParisMath.To2D(lineEnd1), Color.Red);

                if (Target != null)
                {
                    Renderer.Singleton.DrawDot(Target.Position2D, Color.Red, 0f);
                }
            }

            if (_fsm.IsInState((byte)SlashState.GrabEnd))
            {
                Vector2 initialDir = HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX;

                Vector2 lineDir0 = initialDir;
                lineDir0 = ParisMath.GetRotated(lineDir0, ParisMath.DegreeToRadian(GrabThrowAngle / 2));

                Vector3 lineEnd0 = new Vector3(ParisMath.To2D(Position) + (lineDir0 * GrabThrowRange), Position.Z);

                Vector2 lineDir1 = initialDir;
                lineDir1 = ParisMath.GetRotated(lineDir1, ParisMath.DegreeToRadian(-(GrabThrowAngle / 2)));

                Vector3 lineEnd1 = new Vector3(ParisMath.To2D(Position) + (lineDir1 * GrabThrowRange), Position.Z);

                Renderer.Singleton.DrawTriangle(ParisMath.To2D(Position), ParisMath.To2D(lineEnd0), ParisMath.To2D(lineEnd1), Color.Blue);
            }
        }

        /// <summary>
        /// Asks StartAction for the standard attack; if the FSM did not change, as happens without
        /// authority, it falls back to attacking from the roaming state, re-entering roaming, or
        /// resetting the roamer and going Idle.
        /// </summary>
        protected void TryStartStandardAttack()
        {
            StartAction((byte)BossHenchmanAction.StandardAttack);

            if (!_fsm.HasChanged)
            {
                if (_roamer.AttackReady)
                {
                    if (IsInRoamingState)
                    {
                        _fsm.ChangeState((byte)BossHenchmanState.StandardAttack);
                    }
                    else
                    {
                        _fsm.ChangeState((byte)BossHenchmanState.Roaming);
                    }
                }
                else
                {
                    _roamer.Reset();
                    _fsm.ChangeState((byte)EnemyState.Idle);
                }
            }
        }

        /// <summary>
        /// Continues the action the hop was started for. A copy without authority goes Idle after a
        /// grab hop instead of entering the antic itself.
        /// </summary>
        protected override void OnHopEnd()
        {
            switch (_hopNextAction)
            {
                case (byte)BossHenchmanAction.StandardAttack:
                    TryStartStandardAttack();
                    break;
                case (byte)SlashAction.DeadlyCollapse:
                    if (HasAuthority)
                    {
                        StartDeadlyCollapse();
                    }
                    break;
                case (byte)SlashAction.TornadoGrab:
                    if (HasAuthority)
                    {
                        _fsm.ChangeState((byte)SlashState.GrabAntic);
                    }
                    else
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;

                default:
                    base.OnHopEnd();
                    break;
            }
        }

        public override void RenderEditor()
        {
            base.RenderEditor();
        }

        /// <summary>
        /// Maps animation events: ThrowPlayer releases the held player, Throw announces the boulder
        /// throw, and FinishedGrab arms the grab check in the antic states.
        /// </summary>
        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            bool throwBoulder = false;

            if (messageName == "ThrowPlayer")
            {
                Assert.Throw(_grabTarget != null, "No grab target for ThrowTarget.");
                // Only the machine controlling the grabbed character performs the throw;
                // ThrowTarget then replicates it with CharacterThrown.
                if (_grabTarget != null && _grabTarget.HasAuthority)
                {
                    // Defaults to straight ahead, and aims at the chosen second player only if
                    // they are still inside the throw cone at this moment.
                    Vector2 dir = HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX;
                    if (_playerToThrowTo != null)
                    {
                        if (IsPositionInCone(_playerToThrowTo.Position2D, HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX, GrabThrowRange, GrabThrowAngle))
                        {
                            dir = ParisMath.NormalizedOrZero(_playerToThrowTo.Position2D - Position2D);
                        }
                    }

                    ThrowTarget(dir);
                }
            }
            else if (messageName == "Throw")
            {
                throwBoulder = true;
            }
            else if (messageName == "FinishedGrab")
            {
                _checkGrab = true;
            }

            // The boulder leaves only when ObjectThrown is processed; the message carries the
            // facing value so every copy throws the same way.
            if (throwBoulder)
            {
                if (HasAuthority)
                {
                    SendMessage(this, (int)GameNetworkMessageType.ObjectThrown, new IntNetworkMessageExtraInfo(HorizontalValue), true);
                }
            }
        }

        /// <summary>
        /// Launches the held character with the player-throw attack's knockdown impulses split by
        /// the throw direction, ends the grab on the player and, when connected and controlling
        /// that character, replicates the throw.
        /// </summary>
        private void ThrowTarget(Vector2 direction)
        {
            _hasGrabbedPlayer = false;

            Assert.Throw(_grabTarget != null, "No grab target for ThrowTarget.");

            if (_grabTarget == null)
            {
                return;
            }

            Vector2 position = _grabTarget.Position2D;
            Animator.TryGetAnchorPointByName("ThrowPoint", out position, true);

            // The anchor's 2D offset becomes a 3D one: the X difference stays on X and the Y
            // difference is negated into Z.
            Vector3 offset = new Vector3(position.X - Position.X, 0f, -(position.Y - Position.Y));

            var dmg = new DamageInfoEx(this);

            dmg.Setup(_playerThrowAttack);

            // New Impulse values are built so the scaling below works on these and not on the
            // attack's own impulses.
            var horizontalKnockdown = new Impulse(_playerThrowAttack.KnockdownHorizontalImpulse.Speed, _playerThrowAttack.KnockdownHorizontalImpulse.Deceleration);
            var verticalKnockdown = new Impulse(_playerThrowAttack.KnockdownVerticalImpulse.Speed, _playerThrowAttack.KnockdownVerticalImpulse.Deceleration);

            var directionVector = new Impulse(0, 0);

            // The horizontal knockdown is split by direction: X keeps |dir.X| of it and the depth
            // impulse gets dir.Y of it. For a direction of (0.6, 0.8) and a speed of 300 that
            // gives 180 along X and 240 in depth.
            directionVector.Speed = horizontalKnockdown.Speed * direction.Y;
            directionVector.Deceleration = horizontalKnockdown.Deceleration * direction.Y;

            horizontalKnockdown.Speed *= Math.Abs(direction.X);
            horizontalKnockdown.Deceleration *= Math.Abs(direction.X);

            // The side is passed separately from the facing, as -1 or 1.
            _grabTarget.StartThrown(this, Position + offset, HorizontalFlipped ? -1 : 1, horizontalKnockdown, verticalKnockdown, Vector2.One, directionVector, dmg);

            if (_grabTarget is Player player)
            {
                player.EndRatKingGrab(dmg);
            }

            if (CalteRia.System.Networking.NetworkManagerBase.Singleton.IsConnected)
            {
                if (_grabTarget.HasAuthority)
                {
                    SendMessage(this, (int)GameNetworkMessageType.CharacterThrown, new CharacterThrownExtraInfo(_grabTarget, direction, Position + offset, _playerThrowAttack), true);
                }
            }
        }

        /// <summary>
        /// Places the boulder at the spawn point and throws it with gravity on Z and a max speed
        /// whose Z is GravityMaxSpeed, then drops the reference so PostTick stops moving it. Does
        /// nothing when no boulder is held. With a HorizontalValue of -1 the start velocity is
        /// (-250, 0, 50).
        /// </summary>
        private void ThrowBoulder()
        {
            if (_throwable != null)
            {
                _throwable.Position = GetProjectileSpawnPosition(null);

                var initialVelocity = new Vector3(ThrowHorizontalSpeed * HorizontalValue, 0, ThrowVerticalSpeed);
                _throwable.Throw(this, _throwableThrowAttack.ProjectileAttack, Vector3.UnitZ * GravityAcceleration, initialVelocity, ParisMath.WithZ(initialVelocity, GravityMaxSpeed));
                _throwable = null;
            }
        }

        /// <summary>
        /// Entry point for Deadly Collapse; asserts authority before changing state.
        /// </summary>
        private void StartDeadlyCollapse()
        {
            Assert.Throw(HasAuthority, "Non-authoritative parameterless StartPiedPiperStampede.");

            _fsm.ChangeState((byte)SlashState.DeadlyCollapse);
        }

        /// <summary>
        /// Counterpart of the grab start in OnAttackOutcome, used when the grab is reported from
        /// elsewhere: records the victim, unpauses the antic that may be paused waiting for the
        /// result, and computes the same swing count.
        /// </summary>
        public void ReplicateStartSpecialGrab(GrabType type, Character victim)
        {
            Assert.Throw(type == GrabType.RatKingSwingingCharge, "Unsupported grab type.");

            if (type == GrabType.RatKingSwingingCharge)
            {
                _grabTarget = victim;
                _hasGrabbedPlayer = true;

                Paused = false;

                float duration = Animator.GetAnimationDuration(GrabSwingAnim.GetAnimID());
                if (duration > 0)
                {
                    _grabSwingMaxCount = (int)(GrabSwingDuration / duration);
                }
                else
                {
                    _grabSwingMaxCount = 1;
                }
            }
        }

        /// <summary>
        /// Returns to Idle when the grabbed victim breaks free, but only if this machine controls
        /// the victim, the victim is not a player, or the player is leaving; and only while
        /// swinging or waiting in GrabAnticRemote and not knocked out.
        /// </summary>
        public void OnSpecialGrabVictimInterrupt(Character victim)
        {
            var player = victim as Player;
            if (victim != null && (victim.HasAuthority || player == null || player.IsLeavingGame))
            {
                if (_fsm.IsInState((byte)SlashState.Grab) || _fsm.IsInState((byte)SlashState.GrabAnticRemote))
                {
                    if (!IsKO)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                }
            }
        }

        #region States

        #region StateRoaming

        /// <summary>
        /// Once a roam times out in the Roam pattern without the roamer being ready, hops to an
        /// attack slot first when the target is beyond the hop distance and a slot exists, and
        /// otherwise attacks directly; either way the base roaming tick is skipped for that frame.
        /// </summary>
        protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    {
                        if (!_roamer.AttackReady && IsRoamTimedOut && _currentPattern == BossHenchmanPattern.Roam)
                        {
                            if (Target != null)
                            {
                                // Unlike StartAction, no Y gap is checked here.
                                bool withinAttackingDistance = Vector2.DistanceSquared(Target.Position2D, Position2D) < (SpinningStrikeHopMinimumDistance * SpinningStrikeHopMinimumDistance);
                                if (!withinAttackingDistance)
                                {
                                    var nearestAttackSlot = GetNearestPlayerNearestAttackSlotPosition();
                                    if (nearestAttackSlot.HasValue)
                                    {
                                        StartHop((byte)BossHenchmanAction.StandardAttack, nearestAttackSlot.Value);
                                        return;
                                    }
                                }
                            }

                            // Also reached when no slot was found, so the attack starts from where
                            // Slash stands.
                            TryStartStandardAttack();
                            return;
                        }
                    }
                    break;
            }

            base.StateRoaming(stateStep, deltaTime);
        }

        #endregion StateRoaming

        #region StateStandardAttack

        /// <summary>
        /// Wraps the base attack state; the attack phase is read before and after the base step to
        /// detect the frame on which it changes.
        /// </summary>
        protected override void StateStandardAttack(FSM.StateStep stateStep, float deltaTime)
        {
            var curAttackState = _currentAttackState;

            base.StateStandardAttack(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Horizontal movement is stopped during the antic, leaving only gravity.
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                        BodyComponent.Displacement.Acceleration = new Vector3(WalkAcceleration, WalkAcceleration, GravityAcceleration);
                        _attackLoopTimer = null;

                        // Allow us to attack over the top of the player
                        BodyComponent.CollisionMask |= CollisionFlag.PLAYER;

                        break;
                    }
                case FSM.StateStep.Tick:
                    {
                        // On entering Delivery, dashes toward the target at the attack's
                        // displacement speed and limits the loop by distance over speed.
                        if (curAttackState == AttackStates.Antic && _currentAttackState == AttackStates.Delivery)
                        {
                            if (Target != null)
                            {
                                Vector2 dir = ParisMath.NormalizedOrZero(Target.Position2D - Position2D);
                                BodyComponent.Displacement.MaxSpeed = new Vector3(CurrentAttack.Displacement.Speed * dir, GravityMaxSpeed);
                                BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                            }

                            // Set limiter timer based on run speed and distance
                            if (CurrentAttack.Displacement.Speed > 0)
                            {
                                _attackLoopTimer = SpinningStrikeDistance / CurrentAttack.Displacement.Speed;
                            }
                            else
                            {
                                // A zero speed falls back to a one-second loop instead of dividing
                                // by zero.
                                _attackLoopTimer = 1;
                            }
                        }

                        if (curAttackState == AttackStates.Delivery && _currentAttackState == AttackStates.Recovery)
                        {
                            BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                            BodyComponent.Displacement.Acceleration = new Vector3(WalkAcceleration, WalkAcceleration, GravityAcceleration);
                        }

                        // Hitting a playfield wall on X ends the dash loop at once.
                        if (!_fsm.HasChanged && BodyComponent.HasCollidedWithPlayfieldOnX)
                        {
                            _attackLoopTimer = 0f;
                        }
                        break;
                    }
                // Outside Survival mode, the player collision flag added in the constructor is
                // removed again.
                case FSM.StateStep.Destructor:
                    if (GameInfo.Singleton.GameMode != GameMode.Survival)
                    {
                        BodyComponent.CollisionMask &= ~CollisionFlag.PLAYER;
                    }
                    break;
            }
        }

        #endregion StateStandardAttack

        #region StateGrabAntic

        /// <summary>
        /// Armored lunge that can catch the target. The FinishedGrab event sets _checkGrab, and
        /// PostTick then decides: a miss is broadcast with GrabMiss, a remote target makes the
        /// authority wait in GrabAnticRemote, and a caught player moves to Grab once the animation
        /// ends.
        /// </summary>
        protected void StateGrabAntic(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    HasArmor = true;
                    CurrentEnemyAttack = _grabAnticAttack;
                    // The launch comes from the ground bounce impulses: X opposite in sign to
                    // HorizontalValue, Z upward.
                    BodyComponent.Displacement.Speed = new Vector3(GroundHorizontalBounce.Speed * -HorizontalValue, 0f, GroundVerticalBounce.Speed);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    _checkGrab = false;
                    _forcePacketReplication = true;
                    break;
                case StateStep.Tick:
                    if (Animator.Finished && _hasGrabbedPlayer)
                    {
                        _fsm.ChangeState((byte)SlashState.Grab);
                    }
                    break;
                case StateStep.PostTick:
                    // _checkGrab is cleared only when no message was sent and no state change was
                    // made in this step.
                    if (_checkGrab)
                    {
                        if (Target != null)
                        {
                            if (Target.HasAuthority)
                            {
                                if (!_hasGrabbedPlayer)
                                {
                                    SendMessage(this, (int)GameNetworkMessageType.GrabMiss, null, true);
                                    return;
                                }
                            }
                            else
                            {
                                if (HasAuthority)
                                {
                                    _fsm.ChangeState((byte)SlashState.GrabAnticRemote);
                                    return;
                                }

                                // A copy without authority whose target is controlled elsewhere
                                // pauses until the grab result arrives; ReplicateStartSpecialGrab
                                // unpauses it.
                                if (!_hasGrabbedPlayer)
                                {
                                    Paused = true;
                                }
                            }
                        }
                        else
                        {
                            SendMessage(this, (int)GameNetworkMessageType.GrabMiss, null, true);
                            return;
                        }
                        _checkGrab = false;
                    }
                    break;
                case StateStep.Destructor:
                    HasArmor = false;
                    break;
            }

            // When moving to GrabAnticRemote, the base attack's destructor step is skipped;
            // GrabAnticRemote keeps updating the attack and calls StopAttack on its own exit.
            if (!(stateStep == StateStep.Destructor && _fsm.NextState == (byte)SlashState.GrabAnticRemote))
            {
                BaseStateAttack(stateStep, deltaTime);
            }
        }

        #endregion StateGrabAntic

        #region StateGrabAnticRemote

        /// <summary>
        /// The authority waits here, paused, for up to one second for the grab result of a target
        /// controlled elsewhere, while still updating the attack; without a target or after the
        /// timeout it returns to Idle in the Roam pattern.
        /// </summary>
        protected void StateGrabAnticRemote(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    HasArmor = true;

                    if (HasAuthority)
                    {
                        Paused = true;
                        _localTimer = 1.0f;
                    }

                    _forcePacketReplication = true;
                    break;
                case StateStep.Tick:
                    UpdateAttack(deltaTime, HomingDataType.Normal);
                    if (HasAuthority)
                    {
                        _localTimer -= deltaTime;
                        if (Target == null || _localTimer <= 0f)
                        {
                            ChangePattern(BossHenchmanPattern.Roam);
                            _fsm.ChangeState((byte)EnemyState.Idle);
                            break;
                        }
                    }

                    if (Animator.Finished && _hasGrabbedPlayer)
                    {
                        _fsm.ChangeState((byte)SlashState.Grab);
                    }
                    break;
                case StateStep.PostTick:
                    if (_checkGrab)
                    {
                        if (Target != null)
                        {
                            // Only a miss on a locally controlled target is broadcast here; the
                            // outcome for any other target is left to its owner.
                            if (Target.HasAuthority && !_hasGrabbedPlayer)
                            {
                                SendMessage(this, (int)GameNetworkMessageType.GrabMiss, null, true);
                                break;
                            }
                        }
                        else
                        {
                            SendMessage(this, (int)GameNetworkMessageType.GrabMiss, null, true);
                            break;
                        }
                        _checkGrab = false;
                    }
                    break;
                case StateStep.Destructor:
                    HasArmor = false;
                    StopAttack(IsNextStateAnAttackState);
                    _hasGrabbedPlayer = false;
                    break;
            }
        }

        #endregion StateGrabAnticRemote

        #region StateGrabAnticRecovery

        /// <summary>
        /// Plays the miss animation, then idles in place until GrabRecoveryTime runs out; the
        /// return to Idle comes from the timer, not the animation.
        /// </summary>
        protected void StateGrabAnticRecovery(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    PlayAnimation("Tornadograbmiss", false);
                    _grabRecoveryTimer = GrabRecoveryTime;
                    break;
                case StateStep.Tick:
                    _grabRecoveryTimer -= deltaTime;
                    if (_grabRecoveryTimer <= 0f)
                    {
                        ChangePattern(BossHenchmanPattern.Roam);
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }

                    if (Animator.Finished)
                    {
                        PlayAnimation("Idle", false);
                    }

                    break;
            }
        }

        #endregion StateGrabAnticRecovery

        #region StateGrab

        /// <summary>
        /// The swing: Slash moves with the caught player, bounces off walls and camera edges, and
        /// replays the swing animation until _grabSwingMaxCount loops are done. Only the authority
        /// steers and counts; the other copies just replay.
        /// </summary>
        protected void StateGrab(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    HasArmorNoKO = true;
                    // Damage info is created only where damage is decided, and it is refreshed
                    // each loop so each swing can hit again.
                    CurrentAttack = _grabSwingAroundAttack;
                    if (HasDamageAuthority)
                    {
                        _currentAttackDamageInfo = CurrentAttack.GenerateDamageInfo(this);
                    }

                    PlayAnimation(GrabSwingAnim.ID, false);
                    BodyComponent.CollisionMask |= CollisionFlag.PLAYER;

                    _grabSwingCount = 0;

                    if (HasAuthority)
                    {
                        // Faces and heads toward the attack area center: left or right by X, up or
                        // down by Y.
                        HorizontalFlipped = AttackPositionCenter.X < Position.X;
                        _grabSwingFaceUp = AttackPositionCenter.Y < Position.Y;

                        BodyComponent.Displacement.Speed = ParisMath.WithX(BodyComponent.Displacement.Speed, _grabAnticAttack.Displacement.Speed * HorizontalValue);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(BodyComponent.Displacement.Speed.X, (_grabSwingFaceUp ? -1 : 1) * GrabSwingSpeedY, BodyComponent.Displacement.MaxSpeed.Z);
                    }

                    // Stays true unless the swing completes all its loops.
                    _wasStateInterrupted = true;

                    break;
                case StateStep.Tick:
                    if (HasAuthority)
                    {
                        if (BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.CameraCollision.X != 0.0f)
                        {
                            HorizontalFlipped = !HorizontalFlipped;
                            // The 0 in the Z component clears the Z parts of max speed and speed.
                            BodyComponent.Displacement.MaxSpeed *= new Vector3(-1f, 1f, 0f);
                            BodyComponent.Displacement.Speed *= new Vector3(-GrabSwingTurnSpeedFactor.X, 1f, 0f);

                            // Forces a network update after the direction change when replication
                            // is possible.
                            _forceUpdateNetwork = CanReplicate;
                        }

                        if (BodyComponent.HasCollidedWithPlayfieldOnY || BodyComponent.CameraCollision.Y != 0.0f)
                        {
                            BodyComponent.Displacement.MaxSpeed *= new Vector3(1f, -1f, 0f);
                            BodyComponent.Displacement.Speed *= new Vector3(1f, -GrabSwingTurnSpeedFactor.Y, 0f);

                            _grabSwingFaceUp = !_grabSwingFaceUp;

                            _forceUpdateNetwork = CanReplicate;
                        }
                    }

                    // Copies without authority replay the animation without counting.
                    if (Animator.Finished)
                    {
                        if (HasAuthority)
                        {
                            if (++_grabSwingCount >= _grabSwingMaxCount)
                            {
                                _wasStateInterrupted = false;
                                _fsm.ChangeState((byte)SlashState.GrabEnd);
                                break;
                            }
                        }

                        Animator.Replay(false);
                        _currentAttackDamageInfo.RefreshAttack(false);
                    }

                    break;
                case StateStep.PostTick:
                    {
                        Player player = _grabTarget as Player;
                        if (player != null)
                        {
                            player.SetGrabReactionPosition(Position); // Hack: this should happen implicitly within the BossFSMStates, not as an externality.
                        }
                    }
                    break;
                case StateStep.Destructor:
                    HasArmorNoKO = false;
                    CurrentAttack = null;
                    _currentAttackDamageInfo = null;

                    if (GameInfo.Singleton.GameMode != GameMode.Survival)
                    {
                        BodyComponent.CollisionMask &= ~CollisionFlag.PLAYER;
                    }
                    _hasGrabbedPlayer = false;
                    break;
            }
        }

        #endregion StateGrab

        #region StateGrabEnd

        /// <summary>
        /// Chooses where to throw and plays the end animation; the throw itself comes from the
        /// ThrowPlayer animation event.
        /// </summary>
        protected void StateGrabEnd(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    BodyComponent.Displacement.ResetSpeed();

                    if (HasAuthority)
                    {
                        _playerToThrowTo = null;

                        // A second player is picked only when not connected; when connected the
                        // aim point is the camera center.
                        if (!CalteRia.System.Networking.NetworkManagerBase.Singleton.IsConnected)
                        {
                            _playerToThrowTo = GetPlayerInCone(GrabThrowRange, GrabThrowAngle, _grabTarget as Player);
                        }

                        Vector2 delta;
                        if (_playerToThrowTo == null)
                        {
                            delta = Scene2d.Active.CurrentCamera.CenterPos - Position2D;
                        }
                        else
                        {
                            delta = ParisMath.ToVector2(_playerToThrowTo.Position - Position);
                        }

                        // Flips Slash and the held character when facing away from the aim point.
                        // Facing right (not flipped) with a delta.X of -50 flips both; a delta.X
                        // of exactly 0 also flips.
                        bool neutralTowardsHorzFlip = (!HorizontalFlipped && delta.X > 0.0f) || (HorizontalFlipped && delta.X < 0.0f);
                        if (!neutralTowardsHorzFlip)
                        {
                            HorizontalFlipped = !HorizontalFlipped;

                            if (_grabTarget != null)
                            {
                                _grabTarget.HorizontalFlipped = !_grabTarget.HorizontalFlipped;
                            }
                        }
                    }

                    (_grabTarget as Player)?.PreEndRatKingGrab();
                    HasArmorNoKO = true;
                    PlayAnimation(GrabSwingEndAnim.ID, false);
                    break;
                case StateStep.Tick:
                    // When the animation ends the grab is over: Roam pattern and the base
                    // attack-end handling.
                    if (Animator.Finished)
                    {
                        ChangePattern(BossHenchmanPattern.Roam);
                        OnAttackEnd();
                    }

                    break;
                case StateStep.Destructor:
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    HasArmorNoKO = false;
                    break;
            }
        }

        #endregion StateGrabEnd

        #region StateDeadlyCollapse

        /// <summary>
        /// Takes Slash out of physics and animation and puts it 300 units up at a random point over
        /// the attack area, while the authority drops one spike per StalactiteSpawnDelay; after the
        /// chosen count it moves to DeadlyCollapseLand.
        /// </summary>
        protected void StateDeadlyCollapse(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    BodyComponent.Displacement.ResetSpeed();
                    BodyComponent.Enabled = false;

                    if (HasAuthority)
                    {
                        // X ranges from the smaller top-corner X to the larger bottom-corner X,
                        // and Y likewise; the spikes are placed over the same ranges.
                        Position = new Vector3(ParisMath.GetRandom(Math.Min(AttackPositionTopLeft.X, AttackPositionTopRight.X), Math.Max(AttackPositionBottomLeft.X, AttackPositionBottomRight.X)),
                            ParisMath.GetRandom(Math.Min(AttackPositionTopLeft.Y, AttackPositionTopRight.Y), Math.Max(AttackPositionBottomLeft.Y, AttackPositionBottomRight.Y)),
                            300f);
                    }

                    StopAnimation();
                    _deadlyCollapseSpawnTimer = 0;
                    _deadlyCollapseStalactitesToSpawn = StalactitesToSpawn.GetRandomInt();
                    _deadlyCollapseSpawnCount = 0;
                    _stalactiteExistingSpawnPositions.Clear();
                    break;
                case StateStep.Tick:
                    if (HasAuthority)
                    {
                        _deadlyCollapseSpawnTimer -= deltaTime;
                        if (_deadlyCollapseSpawnTimer <= 0f)
                        {
                            // Figure out the height to spawn the stalactite within the playfield bounds.
                            float spawnHeight = _spikeFallAttack.Acceleration.Z * StalactiteTimeToHitGround * StalactiteTimeToHitGround * 0.5f;

                            // Spawn multiple possible blooms to make sure we don't spawn too close together to another in the same bank.
                            Vector3 spawnPos = Vector3.Zero;
                            int attempts = 0;
                            // At most 31 candidates are drawn, because the counter is incremented
                            // before it is compared with 32; if none lies 64 units from all
                            // earlier spikes, the last candidate is used anyway.
                            while (++attempts < 32)
                            {
                                spawnPos = new Vector3(
                                    ParisMath.GetRandom(Math.Min(AttackPositionTopLeft.X, AttackPositionTopRight.X), Math.Max(AttackPositionBottomLeft.X, AttackPositionBottomRight.X)),
                                    ParisMath.GetRandom(Math.Min(AttackPositionTopLeft.Y, AttackPositionTopRight.Y), Math.Max(AttackPositionBottomLeft.Y, AttackPositionBottomRight.Y)),
                                    spawnHeight);

                                var bankSpawn = true;
                                foreach (Vector2 existingPos in _stalactiteExistingSpawnPositions)
                                {
                                    if (Vector2.DistanceSquared(existingPos, ParisMath.ToVector2(spawnPos)) < STALACTITE_DIST_TOO_CLOSE_SQR)
                                    {
                                        bankSpawn = false;
                                        break;
                                    }
                                }

                                if (bankSpawn)
                                {
                                    break;
                                }
                            }

                            // Each used position is remembered so later spikes keep their
                            // distance.
                            _stalactiteExistingSpawnPositions.Add(ParisMath.ToVector2(spawnPos));

                            // Spawned with direction +Z and falling by the attack's acceleration;
                            // the off-screen limit is set so off-screen time never destroys it.
                            var missile = Projectile.Spawn(this, _spikeFallAttack, spawnPos, Vector3.UnitZ, null, 0, false);
                            missile.MinimumOffScreenTimeBeforeDestroying = float.MaxValue;

                            // A ground marker is spawned at the playfield height under the spike.
                            FX fx = (FX)GameObjectPoolManager.Singleton.SpawnObject(SpikeTargetFXPath, ParisMath.WithZ(spawnPos, (float)Scene2d.Active.Playfield.GetHeightAtPos(ParisMath.ToVector2(spawnPos), true).Height), true, true, true);

                            // With 6 spikes chosen and a 0.5 s delay, the last one spawns 2.5 s in
                            // and the state changes on that same tick.
                            if (++_deadlyCollapseSpawnCount >= _deadlyCollapseStalactitesToSpawn)
                            {
                                _fsm.ChangeState((byte)SlashState.DeadlyCollapseLand);
                                break;
                            }

                            _deadlyCollapseSpawnTimer = StalactiteSpawnDelay;
                        }
                    }
                    break;
                case StateStep.Destructor:
                    BodyComponent.Enabled = true;
                    break;
            }
        }

        #endregion StateDeadlyCollapse

        #region StateDeadlyCollapseLand

        /// <summary>
        /// Slash falls under gravity holding a new boulder; on landing the authority starts
        /// ThrowRock, while the other copies switch to the Idle animation.
        /// </summary>
        protected void StateDeadlyCollapseLand(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    HasArmor = true;
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    PlayAnimation("Deadlycollapsedrop", false);

                    if (HasAuthority)
                    {
                        SpawnThrowable(GetProjectileSpawnPosition(null));
                    }

                    _wasStateInterrupted = true;
                    break;
                case StateStep.Tick:
                    if (IsOnGround)
                    {
                        _wasStateInterrupted = false;
                        if (HasAuthority)
                        {
                            StartAction((byte)SlashAction.ThrowRock);
                            break;
                        }

                        PlayAnimation("Idle", false);
                    }
                    break;
                case StateStep.Destructor:
                    HasArmor = false;
                    // StopAction runs on every exit, including the switch to ThrowRock, and does
                    // nothing without authority.
                    StopAction();

                    // Leaving before landing drops the boulder instead of keeping it attached.
                    if (_wasStateInterrupted)
                    {
                        _throwable?.Drop();
                        _throwable = null;
                    }
                    break;
            }
        }

        #endregion StateDeadlyCollapseLand

        #region StateThrowRock

        /// <summary>
        /// Boulder throw: sets the attack and the Roam pattern, then relies on the base attack
        /// handling; the boulder is released by the Throw animation event.
        /// </summary>
        protected void StateThrowRock(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    CurrentAttack = _throwableThrowAttack;
                    ChangePattern(BossHenchmanPattern.Roam);
                    break;
                case StateStep.Tick: break;
                case StateStep.Render: break;
                case StateStep.PostTick: break;
                case StateStep.Destructor: break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        #endregion StateThrowRock

        #region StateShellDefense

        /// <summary>
        /// Bounces toward the target: each time the intro animation ends or Slash is on the ground,
        /// a new hop is launched and the attack refreshed, until ShellDefenseBounces launches are
        /// done, after which the authority moves on to a standard attack.
        /// </summary>
        protected void StateShellDefense(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    CanBeMovedByClientAttack = false;

                    CurrentAttack = _shellDefenseAttack;
                    _shellDefenseBounceCount = 0;
                    _attackLoopTimer = null;
                    break;
                case StateStep.Tick:
                    if ((Animator.Finished && Animator.CurrentAnimationName == _shellDefenseAttack.Anim) || IsOnGround)
                    {
                        // The count is checked before launching, so 5 bounces means 5 launches; a
                        // copy without authority keeps launching until its state changes.
                        if (HasAuthority && _shellDefenseBounceCount >= ShellDefenseBounces)
                        {
                            TryStartStandardAttack();
                            break;
                        }
                        else
                        {
                            if (Animator.Finished && Animator.CurrentAnimationName == _shellDefenseAttack.Anim)
                            {
                                Animator.Play(_shellDefenseAttack.AnimLoop);
                            }

                            Vector2 dir = Vector2.Zero;
                            if (Target != null)
                            {
                                dir = ParisMath.NormalizedOrZero(Target.Position2D - Position2D);
                            }

                            // With a direction of (1, 0) the launch is (100, 0, 300), slowed by
                            // 200 on both horizontal axes and 800 on Z.
                            BodyComponent.Displacement.Speed = new Vector3(ShellDefenseHorizontalBounce.Speed * dir, ShellDefenseVerticalBounce.Speed);
                            BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                            BodyComponent.Displacement.Acceleration = new Vector3(ShellDefenseHorizontalBounce.Deceleration, ShellDefenseHorizontalBounce.Deceleration, ShellDefenseVerticalBounce.Deceleration);

                            _shellDefenseBounceCount++;

                            // Refreshing lets each landing hit again.
                            _currentAttackDamageInfo.RefreshAttack(false);
                        }
                    }
                    break;
                case StateStep.Destructor:
                    CanBeMovedByClientAttack = true;
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        #endregion StateShellDefense

        #endregion States

        #region Messaging

        /// <summary>
        /// Handles the replicated events after the base handling.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch (messageType)
            {
                case (int)MessageType.LeaveGame:
                    {
                        var playerLeftMsg = (JoinLeaveGameExtraInfo)param;
                        // Clears the throw destination if that player left.
                        if (_playerToThrowTo == Scene.GetPlayer(playerLeftMsg.PlayerInfo))
                        {
                            _playerToThrowTo = null;
                        }
                    }
                    break;
                case (int)GameNetworkMessageType.GrabMiss:
                    {
                        if (HasAuthority)
                        {
                            ChangePattern(BossHenchmanPattern.Roam);
                        }
                        // Every copy enters recovery on a miss; only the authority changes the
                        // pattern.
                        _fsm.ChangeState((byte)SlashState.GrabAnticRecovery);
                    }
                    break;
                case (int)GameNetworkMessageType.ObjectThrown:
                    {
                        var forceFlipDirMessage = (IntNetworkMessageExtraInfo)param;
                        // The sender's facing sign sets the flip before the boulder is thrown, so
                        // every copy throws in the same direction.
                        HorizontalFlipped = forceFlipDirMessage.Value < 0;

                        ThrowBoulder();
                    }
                    break;
                case (int)GameNetworkMessageType.CharacterThrown:
                    {
                        var grabMsg = (CharacterThrownExtraInfo)param;
                        var character = (Character)grabMsg.GameObject;
                        Assert.Throw(character != null, "No character to throw.");
                        // Replays the throw only when the character is owned elsewhere; the owner
                        // already threw it in ThrowTarget.
                        if (character?.RemoteRole == NetworkRole.Authority)
                        {
                            HorizontalFlipped = grabMsg.ThrowDir.X < 0f;

                            if (grabMsg.Attack != null)
                            {
                                var dmg = _playerThrowAttack.GenerateDamageInfo(character);

                                dmg.Depth = character.Get3DVulnerabilityBoxDepth(0);
                                character.StartThrown(this, grabMsg.ThrowStart, grabMsg.ThrowDir.X, grabMsg.Attack.KnockdownHorizontalImpulse, grabMsg.Attack.KnockdownVerticalImpulse, Vector2.One, new Impulse(), dmg);
                            }
                        }

                        break;
                    }
                case (int)GameNetworkMessageType.ActorSpawned:
                    {
                        // Only a copy whose authority is remote spawns the mirrored boulder,
                        // reusing the authority's id.
                        if (RemoteRole == NetworkRole.Authority)
                        {
                            var actorSpawnMsg = (ActorSpawnedExtraInfo)param;
                            SpawnThrowable(actorSpawnMsg.Position, actorSpawnMsg.ID);
                        }
                    }
                    break;
            }
        }

        #endregion Messaging
    }
}
