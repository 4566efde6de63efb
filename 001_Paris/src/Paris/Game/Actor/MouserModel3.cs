/*
 * An enemy that moves by hopping, turns some of its hops into an airborne slam, and catches
 * players with an extendable arm object. When idle, the authority looks for players in a rectangle
 * ahead of it. A direct match starts the grab wind-up; a near miss in depth first makes one small
 * adjusting hop. A hit from the grab attack hands the player to the Grab and GrabEnd states, which
 * swing and then throw them. Decisions are made on the authority and sent with SendMessage. The
 * velocity and animation setup for a pounce, the grab-miss recovery and replicated throws and
 * spawns all sit in ProcessMessage, not at the point of the decision. Animation messages from the
 * animator trigger the arm extension, the throw and the spawning of extra minions at anchor
 * points.
 */
using Microsoft.Xna.Framework;
using Paris.Game.Actor.Camera;
using Paris.Game.Data;
using Paris.Game.Damage;
using Paris.Game.Effects;
using Paris.Game.System;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using System.ComponentModel;
using static Paris.System.FSM.FSM;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Enemy type that also implements ISpecialGrabInstigator. It mirrors a remote grab in
    /// ReplicateStartSpecialGrab and releases the victim in OnSpecialGrabVictimInterrupt.
    /// </summary>
    public class MouserModel3 : EnemySpawn, ISpecialGrabInstigator
    {
        /// <summary>
        /// Latches to true in PostTick on the first frame the actor is fully on screen, and goes
        /// back to false only in Reset. StateSeeking adds the CAMERA collision flag only once this
        /// is true, so an enemy still entering from off screen is not blocked by the camera edge.
        /// </summary>
        protected bool _hasBeenFullyVisible = false;

        /// <summary>
        /// Red-to-transparent tint played in a loop by StateAttackDefault while the slam hangs at
        /// its apex. It is stopped when the fall starts or on landing.
        /// </summary>
        public static readonly TintedFlashAnimation MouserModel3JumpAttack = new TintedFlashAnimation(
            TintedFlashMode.Flash,
            0.03f,
            [new Color(255, 0, 0), Color.Transparent]
        );

        /// <summary>
        /// Life cycle of the arm object. The "ExtendArms" animation message moves Inactive to
        /// Extending. Reaching ArmsLength.Max or a call to OnGrabbedPlayer moves it to Retracting.
        /// Shrinking to zero length returns it to Inactive. The arm's attack boxes are reported
        /// only while Extending.
        /// </summary>
        private enum ArmsState
        {
            Inactive,
            Extending,
            Retracting
        }

        /// <summary>
        /// Values start at 40 and are cast to byte for _fsm.ChangeState, _fsm.IsInState and
        /// CanNetworkChangeToState. Each value except Custom has a state method registered in
        /// AddStates, in the same order.
        /// </summary>
        public enum MouserModel3State : int
        {
            GrabAntic = 40,
            GrabAnticRemote,
            GrabAnticRecovery,
            Grab,
            GrabEnd,
            HopIn,
            JumpAttackRecovery,
            JumpAdjustToGrab,
            Custom,
        }

        protected const string CATEGORY_CLASS_MOUSERMODEL3 = "Class - MouserModel3";

        /// <summary>
        /// Pool path of the minion spawned on the "SpawnMouser1" and "SpawnMouser2" animation
        /// messages. When it is null or empty, Init creates no pool and those messages spawn
        /// nothing.
        /// </summary>
        [ActorPath(nameof(Enemy), typeof(Enemy))]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public string DeathMouserSpawnPath
        {
            get;
            set;
        }

        #region Overrides

        /// <summary>
        /// Fixed answers to base-class queries. Movement comes from the hop logic in
        /// HandleSeekMovement, and turning is done explicitly through TurnToFacePosition,
        /// TurnToFace and Face.
        /// </summary>
        protected override bool UseSeekDestinationAngleThresholdAbort => false;

        protected override bool CanWallSplat => false;

        protected override bool CanFall => false;

        protected override bool CanStepJump => false;

        protected override bool CanFaceTarget => false;

        protected override bool CanReachSeekDestination => false;

        protected override bool NeedsTokenToAttack => false;

        /// <summary>
        /// Stays false, so a dead instance is not deactivated through the wave.
        /// </summary>
        public override bool DeactivateInWaveWhenDead => false;

        /// <summary>
        /// Forwards every change to the arm object so the arm is never active while its owner is
        /// not, or the other way round.
        /// </summary>
        public override bool Active
        {
            get => base.Active;
            set
            {
                base.Active = value;
                _arms.Active = value;
            }
        }
        #endregion
        #region Variables

        /// <summary>
        /// Owned exclusively by this actor. Init wires it up, and Tick, Render, Uninit and Reset
        /// are forwarded to it after the base call. The grab states drive its length through
        /// Update.
        /// </summary>
        protected ArmObject _arms = new(); // Displayed in front of this
        private ArmsState _armsState = ArmsState.Inactive;
        /// <summary>
        /// Current arm reach in world units. It grows by ArmsExtensionSpeed * deltaTime up to
        /// ArmsLength.Max, then shrinks by ArmsRetractionSpeed * deltaTime down to 0. With the
        /// defaults 300 and 200, a full extension takes about 0.67 s and the retraction the same
        /// again.
        /// </summary>
        private float _armsLength = 0;

        /// <summary>
        /// Hops since the last jump attack. It is raised only on the authority when a hop starts,
        /// and cleared after a jump attack, in Reset, and when entering or leaving
        /// JumpAdjustToGrab.
        /// </summary>
        private int _jumpCount = 0;
        /// <summary>
        /// Counts down every HandleSeekMovement call; a new hop may start only once it is below
        /// zero. It is reloaded with JumpDelay on the frame the landing animation finishes.
        /// StateJumpAdjustToGrab relies on that exact equality to detect the end of its hop.
        /// </summary>
        private float _jumpDelayTimer = 0;
        /// <summary>
        /// Chosen on the authority when a hop starts. While true, the rising Pounceloop is turned
        /// into the AttackDefault slam once vertical speed drops below 10.
        /// </summary>
        private bool _isJumpAttack = false;
        /// <summary>
        /// Ground direction of the current hop, taken from the pounce message. It is applied only
        /// when Pouncestart finishes.
        /// </summary>
        private Vector2 _pounceDir = Vector2.Zero;

        /// <summary>
        /// Countdown of the GrabAnticRecovery wait, loaded from GrabRecoveryTime.
        /// </summary>
        private float _grabRecoveryTimer = 0;
        /// <summary>
        /// Set when the grab attack lands on the target, or when a remote grab is mirrored. While
        /// it is set, OnAttackOutcome ignores further hits. When the arms finish retracting, it
        /// decides between the Grab state and a grab-miss message.
        /// </summary>
        private bool _hasGrabbedPlayer = false;
        /// <summary>
        /// Set by ThrowTarget. StateGrabEnd uses it to avoid a second throw when the state is left
        /// early.
        /// </summary>
        private bool _hasThrownPlayer = false;
        private int _swingCount = 0;
        /// <summary>
        /// Chosen in StateGrabEnd on the authority, and only when no network session is connected.
        /// ThrowPlayer aims at this player if they are still inside the throw cone.
        /// </summary>
        private Player _playerToThrowTo = null;

        /// <summary>
        /// Grab attack loaded by name in Init outside editor mode. OnAttackOutcome compares
        /// CurrentAttack against it to recognise grab hits, and StateIdle uses its Depth for the
        /// grab zone checks.
        /// </summary>
        private EnemyAttackStats _grabAnticAttack;
        /// <summary>
        /// Upward Z speed applied when Pouncestart finishes. It is JumpVerticalSpeed while seeking,
        /// JumpAttackVerticalSpeed for a jump attack, and 100 for the adjusting hop. Non-authority
        /// peers take it from the pounce message so both sides launch alike.
        /// </summary>
        private float _currentVerticalJumpSpeed = 0;

        protected bool _seekDestinationResetOnLand = false;
        /// <summary>
        /// X position and facing recorded when HopIn starts. The hop-in ends once the actor has
        /// moved past that X in that facing and is idle again.
        /// </summary>
        protected float _hopInInitialPositionX = 0;
        protected bool _hopInInitialFacingRight = false;

        #endregion

        #region Properties

        /// <summary>
        /// Time between the end of the landing and the beginning of another jump.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("Time betwee the end of the landing and the beginning of another jump.")]
        public float JumpDelay
        {
            get;
            set;
        } = 0.1f;

        /// <summary>
        /// Plain hops allowed before the next hop becomes a jump attack, counted by _jumpCount.
        /// With 1, hops alternate plain, attack, plain, attack. With 0, every hop is an attack,
        /// because the count 1 is already greater than 0.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public int JumpsUntilPounce
        {
            get;
            set;
        } = 1;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("When starting a jump attack, the vertical (Z) upward speed.")]
        public float JumpAttackVerticalSpeed
        {
            get;
            set;
        } = 450f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("When ready to do the actual attack in the jump attack, the vertical (Z) downward speed.")]
        public float JumpAttackFallSpeed
        {
            get;
            set;
        } = 750f;

        /// <summary>
        /// Used both as the shake duration and as the _localTimer that holds the slam at its apex
        /// before the fall speed is applied.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("Delay at the top of the jump before falling & attacking.")]
        public float JumpAttackApexDelay
        {
            get;
            set;
        } = 0.4f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("Shake frequency at the top of the jump before falling & attacking.")]
        public float JumpAttackApexShakeFrequency
        {
            get;
            set;
        } = 0.12f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("Shake aplitude at the top of the jump before falling & attacking.")]
        public float JumpAttackApexShakeAmplitude
        {
            get;
            set;
        } = 2f;

        /// <summary>
        /// The two trail colors are passed together to _trail.Start when the jump attack begins.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public Color JumpAttackTrailColor1
        {
            get;
            set;
        } = Color.DarkRed;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public Color JumpAttackTrailColor2
        {
            get;
            set;
        } = Color.Red;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("Idle time after the jump attack / smash.")]
        public float JumpAttackRecovery
        {
            get;
            set;
        } = 1f;

        /// <summary>
        /// Min is the near edge of the idle grab zone in front of the actor, and Spread is its
        /// width. Max caps how far the arm object extends during the grab wind-up.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public Range ArmsLength
        {
            get;
            set;
        } = new(50, 200);

        /// <summary>
        /// Height of the idle grab zone, which spans from -ArmsGrabHeight to 0 on the local Y axis.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public float ArmsGrabHeight
        {
            get;
            set;
        } = 32;

        /// <summary>
        /// Units per second, since the grab states multiply it by deltaTime each tick. The
        /// retraction speed below works the same way.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public float ArmsExtensionSpeed
        {
            get;
            set;
        } = 300;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public float ArmsRetractionSpeed
        {
            get;
            set;
        } = 300;

        /// <summary>
        /// Grab replays Grabspin until the swing count reaches this value, and it is also passed to
        /// the player's StartMouserModel3Grab. With 2: Grabretract, two Grabspin loops, then
        /// GrabEnd. Any value of 1 or less still gives one spin, because the check runs after the
        /// first spin ends.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("The number of swings during swinging charge")]
        public int SwingMaxCount
        {
            get;
            set;
        } = 2;

        /// <summary>
        /// Time spent in GrabAnticRecovery after a missed grab before the authority looks for a
        /// target again.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public float GrabRecoveryTime
        {
            get;
            set;
        } = 2f;

        /// <summary>
        /// Range and angle of the cone used by GetPlayerInCone in StateGrabEnd and by
        /// IsPositionInCone in ThrowPlayer.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public float ThrowRange
        {
            get;
            set;
        } = 600;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public float ThrowAngle
        {
            get;
            set;
        } = 60;

        /// <summary>
        /// Launch velocity of each spawned minion. SpawnMouser uses Y and Z as they are and mirrors
        /// only X by the minion's facing.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category(CATEGORY_CLASS_MOUSERMODEL3)]
        [Description("")]
        public Vector3 DeathMouserSpawnSpeed
        {
            get;
            set;
        } = new Vector3(128f, 64f, 256f);

        public float ArmsCurrentTileLength => _arms.TileLength;

        #endregion

        #region Methods

        // Constructors

        public MouserModel3()
        {
            CanGrab = false;
            CanBeGrabbed = false;
            CanKnockdown = false;
            AlwaysFaceTargetDist = float.MaxValue;
            RunInOffscreenDistance = 40;
            _trail = new Trail(2, 0.05f, 1);
        }

        /// <summary>
        /// Runs base.Init first, then shares the actor's AnimationSetPath with the arm animator
        /// before _arms.Init, so the arm takes its animations from the same set. In editor mode
        /// neither attack is loaded and no pool is created, which leaves _grabAnticAttack null
        /// there.
        /// </summary>
        public override void Init()
        {
            base.Init();

            _arms.Animator.AnimationSetPath = Animator.AnimationSetPath;
            _arms.Owner = this;
            _arms.Init();

            if (!ContextManager.Singleton.EditorMode)
            {
                _meleeAttack =
                    (EnemyAttackStats)AttackList.Singleton.GetAttack("MouserModel3Attack");
                _grabAnticAttack =
                    (EnemyAttackStats)AttackList.Singleton.GetAttack("MouserModel3Grab");

                if (!string.IsNullOrEmpty(DeathMouserSpawnPath))
                {
                    // Pre-creates six pooled minions so the two spawn messages do not allocate
                    // during play.
                    GameObjectPoolManager.Singleton.AddPool(DeathMouserSpawnPath, 6, true);
                }
            }

            // The melee attack becomes the default, and its reach becomes the current reach. This
            // enemy's own attacks are still chosen by its state logic, because TryStartAttack
            // always refuses.
            _defaultAttack = _meleeAttack;
            _currentAttackReach = GetAttackReach(_meleeAttack);
        }

        /// <summary>
        /// The base states are added first, then the eight states of this type in the
        /// MouserModel3State order.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new FSM.State(StateGrabAntic));
            _fsm.AddState(new FSM.State(StateGrabAnticRemote));
            _fsm.AddState(new FSM.State(StateGrabAnticRecovery));
            _fsm.AddState(new FSM.State(StateGrab));
            _fsm.AddState(new FSM.State(StateGrabEnd));
            _fsm.AddState(new FSM.State(StateHopIn));
            _fsm.AddState(new FSM.State(StateJumpAttackRecovery));
            _fsm.AddState(new FSM.State(StateJumpAdjustToGrab));
        }

        /// <summary>
        /// Puts a pooled instance back into a clean state: arm idle and reset, jump counter
        /// cleared, visibility latch cleared, grab and throw flags off.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            _quickMeleeReach = null;
            _arms.Reset();
            _armsState = ArmsState.Inactive;
            _jumpCount = 0;
            _hasBeenFullyVisible = false;
            _hasGrabbedPlayer = false;
            _hasThrownPlayer = false;
            _shouldTryToAttackAtSeekDestination = false;
        }

        /// <summary>
        /// The arm is ticked after the body so it follows the owner's position for this frame.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            _arms.Tick(deltaTime);
        }

        /// <summary>
        /// Latching only while false means that leaving the screen later does not clear the flag.
        /// </summary>
        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);

            if (!_hasBeenFullyVisible)
            {
                _hasBeenFullyVisible = IsFullyOnScreen;
            }
        }

        /// <summary>
        /// The arm is drawn after the body, so it appears over it.
        /// </summary>
        public override void Render()
        {
            base.Render();

            _arms.Render();
        }

        public override void Uninit()
        {
            base.Uninit();

            _arms.Uninit();
        }

        /// <summary>
        /// Subscribes to the three message types handled in ProcessMessage: grab miss, character
        /// thrown and pounce.
        /// </summary>
        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            LinkMessage((int)GameNetworkMessageType.GrabMiss);

            LinkMessage((int)GameNetworkMessageType.CharacterThrown);

            LinkMessage((int)GameNetworkMessageType.MouserModel3Pounce);
        }

        /// <summary>
        /// Refuses replicated changes into GrabAnticRecovery, Grab and GrabEnd. Each peer enters
        /// these itself: GrabAnticRecovery through the GrabMiss message, Grab when the arms finish
        /// retracting or the remote wind-up animation ends, and GrabEnd after the swings.
        /// </summary>
        public override bool CanNetworkChangeToState(byte newState)
        {
            if (newState == (byte)MouserModel3State.GrabAnticRecovery)
                return false;

            if (newState == (byte)MouserModel3State.Grab)
                return false;

            if (newState == (byte)MouserModel3State.GrabEnd)
                return false;

            return base.CanNetworkChangeToState(newState);
        }

        /// <summary>
        /// Always refuses, so the base never starts an attack on its own. The grab begins from
        /// StateIdle or StateJumpAdjustToGrab, and the slam from HandleSeekMovement.
        /// </summary>
        protected override bool TryStartAttack(bool isPriorityRequest)
        {
            return false;
        }

        /// <summary>
        /// While a player is held, every outcome, base handling included, is ignored. Otherwise a
        /// grab-attack hit on the current target starts the grab, but only on the peer where that
        /// player has authority and only if the player can be grabbed right now. The player is told
        /// the swing count up front.
        /// </summary>
        public override void OnAttackOutcome(
            AttackResult attackResult,
            int attackBoxIndex,
            int vulnerabilityBoxIndex
        )
        {
            if (_hasGrabbedPlayer)
                return;

            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

            if (
                attackResult?.Victim != null
                && attackResult.Result == (int)CalteRia.Damage.AttackResultType.Hit
                && CurrentAttack == _grabAnticAttack
            )
            {
                if (
                    attackResult.Victim is Player player
                    && player == Target
                    && player.HasAuthority
                    && player.CanCurrentlyBeGrabbed
                )
                {
                    _hasGrabbedPlayer = true;
                    _hasThrownPlayer = false;
                    _grabTarget = player;
                    player.StartMouserModel3Grab(this, _grabAnticAttack, SwingMaxCount);
                }
            }
        }

        /// <summary>
        /// Pins the player to the arm and makes the arm retract at once, whatever its current
        /// length. This skips the rest of the extension.
        /// </summary>
        public void OnGrabbedPlayer(Player player)
        {
            _arms.SetupHit(player);
            _armsState = ArmsState.Retracting;
        }

        /// <summary>
        /// The base handles the message first. The cases here react to animation events by name.
        /// </summary>
        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            switch (messageName)
            {
                case "ExtendArms":

                    // The check prevents a second "ExtendArms" event from restarting an arm that
                    // is already moving.
                    if (_armsState == ArmsState.Inactive)
                    {
                        _armsState = ArmsState.Extending;
                        _arms.Reset();
                        _arms.Start();
                    }

                    break;

                case "ThrowPlayer":
                    ThrowPlayer();
                    break;

                case "SpawnMouser1":
                case "SpawnMouser2":
                    {
                        // Only the authority spawns. Other peers receive the minion through the
                        // ActorSpawned message.
                        if (HasAuthority && !string.IsNullOrEmpty(DeathMouserSpawnPath))
                        {
                            // "SpawnMouser1" uses anchor 0 and faces opposite to this actor.
                            // "SpawnMouser2" uses anchor 1 and keeps this actor's facing.
                            var pointIndex = messageName == "SpawnMouser1" ? 0 : 1;

                            var point = Animator.GetAnchorPoint(pointIndex);

                            // The anchor offset is mirrored by facing. The depth Y is replaced by
                            // this actor's own Y plus 0.001.
                            var pos = ParisMath.WithY(
                                Position + point.To3D().InvertFacing(IsFacingRight),
                                Position.Y + 0.001f
                            );

                            var horizontalFlipped =
                                messageName == "SpawnMouser1"
                                    ? !HorizontalFlipped
                                    : HorizontalFlipped;

                            SpawnMouser(pos, horizontalFlipped);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Runs only where the grabbed character has authority. By default it throws straight ahead
        /// by facing. If a throw-to player was chosen and is still inside the forward cone, it
        /// throws along the normalized vector toward them instead.
        /// </summary>
        private void ThrowPlayer()
        {
            if (_grabTarget != null && _grabTarget.HasAuthority)
            {
                Vector2 dir = HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX;

                if (_playerToThrowTo != null)
                {
                    if (
                        IsPositionInCone(
                            _playerToThrowTo.Position2D,
                            HorizontalFlipped ? -Vector2.UnitX : Vector2.UnitX,
                            ThrowRange,
                            ThrowAngle
                        )
                    )
                    {
                        dir = _playerToThrowTo.Position2D - Position2D;
                        dir = dir.NormalizedOrZero();
                    }
                }

                ThrowTarget(dir);
            }
        }

        /// <summary>
        /// Local spawn path. Guid.Empty is passed as the id, while ProcessMessage passes the id it
        /// received so the replicated minion keeps the same id.
        /// </summary>
        private void SpawnMouser(Vector3 pos, bool horizontalFlipped)
        {
            SpawnMouser(pos, horizontalFlipped, Guid.Empty);
        }

        /// <summary>
        /// Takes a pooled minion, gives it a launch speed, pushes it clear of walls, and copies
        /// this actor's rank. It sets the minion to trigger on camera view and spawn by jumping.
        /// The authority then broadcasts the spawn, and the minion is added to the current camera
        /// block's wave when one exists.
        /// </summary>
        private void SpawnMouser(Vector3 pos, bool horizontalFlipped, Guid id)
        {
            var mouser = GameObjectPoolManager.Singleton.SpawnObject(
                DeathMouserSpawnPath,
                pos,
                id
            ) as EnemySpawn;

            // The Assert reports a pooled object that is not an EnemySpawn. The null check below
            // keeps the code from using it in that case.
            Assert.Throw(mouser != null, "Wrong mouser type.");

            if (mouser != null)
            {
                // The spawn X speed takes the requested facing as its sign, so 128 becomes -128
                // for a minion flipped to face left.
                mouser.BodyComponent.Displacement.Speed = DeathMouserSpawnSpeed.WithX(
                    DeathMouserSpawnSpeed.X * (horizontalFlipped ? -1 : 1)
                );
                // Called after the speed is set and before the rest of the setup.
                mouser.RepositionOutsideWalls(null);
                mouser.SetRank(Rank);
                mouser.Trigger = SpawnTrigger.CameraView;
                mouser.Strategy = SpawnStrategy.Jump;
                mouser.HorizontalFlipped = horizontalFlipped;

                // Receivers reach this method through ProcessMessage without authority, so a
                // replicated spawn is not broadcast again.
                if (HasAuthority)
                {
                    SendMessage(
                        this,
                        (int)GameNetworkMessageType.ActorSpawned,
                        new ActorSpawnedExtraInfo(
                            mouser.Id,
                            mouser.Position,
                            Vector3.UnitX * mouser.HorizontalValue
                        ),
                        true
                    );
                }

                if (Scene2d.Active.CurrentCamera is BeatEmUpCamera beatEmUpCamera)
                {
                    beatEmUpCamera.CameraBlock?.AddToWave(mouser);
                }
            }
        }

        /// <summary>
        /// Marks the grab as over before anything else, so the flags change even when there is no
        /// target. The knockdown horizontal impulse is split between its two axes by the direction.
        /// For direction (0.6, 0.8) and a speed of 400, the horizontal impulse keeps 400*|0.6| =
        /// 240 and the separate throw impulse gets 400*0.8 = 320. The X sign comes from the facing
        /// argument (+1 or -1), not from direction.X.
        /// </summary>
        private void ThrowTarget(Vector2 direction)
        {
            _hasGrabbedPlayer = false;
            _hasThrownPlayer = true;

            if (_grabTarget == null)
            {
                return;
            }

            // Reads the "ThrowPoint" anchor of this actor's animator into throwPoint.
            Vector2 throwPoint = _grabTarget.Position2D;
            Animator.TryGetAnchorPointByName("ThrowPoint", out throwPoint);

            // The start offset keeps the anchor's X distance and has no depth offset. The anchor's
            // Y distance becomes a height, negated.
            Vector3 throwStart = new Vector3(
                throwPoint.X - Position.X,
                0,
                -(throwPoint.Y - Position.Y)
            );

            // A fresh copy of the impulses is made so that scaling them below leaves the shared
            // attack definition unchanged.
            AttackStats attack = AttackList.Singleton.GetAttack("MouserModel3Throw");

            DamageInfoEx damageInfo = new DamageInfoEx(this);
            damageInfo.Setup(attack);

            Impulse knockdownHorizontalImpulse = new Impulse(
                attack.KnockdownHorizontalImpulse.Speed,
                attack.KnockdownHorizontalImpulse.Deceleration
            );
            Impulse knockdownVerticalImpulse = new Impulse(
                attack.KnockdownVerticalImpulse.Speed,
                attack.KnockdownVerticalImpulse.Deceleration
            );

            Impulse throwImpulse = new Impulse(0, 0);
            throwImpulse.Speed = knockdownHorizontalImpulse.Speed * direction.Y;
            throwImpulse.Deceleration = knockdownHorizontalImpulse.Deceleration * direction.Y;

            knockdownHorizontalImpulse.Speed *= Math.Abs(direction.X);
            knockdownHorizontalImpulse.Deceleration *= Math.Abs(direction.X);

            _grabTarget.StartThrown(
                this,
                Position + throwStart,
                HorizontalFlipped ? -1 : 1,
                knockdownHorizontalImpulse,
                knockdownVerticalImpulse,
                Vector2.One,
                throwImpulse,
                damageInfo
            );

            // Only a Player gets the end-of-grab callback with the damage info.
            if (_grabTarget is Player player)
            {
                player.EndMouserModel3Grab(damageInfo);
            }

            // Remote peers replay the throw from this message in ProcessMessage, using the
            // attack's full impulses.
            if (NetworkManagerBase.Singleton.IsConnected && _grabTarget.HasAuthority)
            {
                SendMessage(
                    this,
                    (int)GameNetworkMessageType.CharacterThrown,
                    new CharacterThrownExtraInfo(
                        _grabTarget,
                        direction,
                        Position + throwStart,
                        attack
                    ),
                    true
                );
            }
        }

        /// <summary>
        /// Shared hop loop for Seeking, JumpAdjustToGrab and HopIn, which returns the direction
        /// toward the seek destination. A hop starts only when the delay timer is below zero, the
        /// idle animation is playing and the actor faces the destination. The authority decides
        /// between a plain hop and a jump attack and announces it. The launch itself happens when
        /// Pouncestart finishes, landing is detected from being on the ground in any non-idle,
        /// non-start, non-land animation, and a jump attack takes over near the top of its rise.
        /// </summary>
        protected override Vector2 HandleSeekMovement(float deltaTime)
        {
            // Returns zero while turning or when there is no destination, and the timer and
            // animation checks below are skipped for that call.
            if (IsTurningAround || !_seekDestination.HasValue)
            {
                return Vector2.Zero;
            }

            var moveDir = (_seekDestination.Value - Position2D).NormalizedOrZero();

            _jumpDelayTimer -= deltaTime;

            if (_jumpDelayTimer < 0)
            {
                if (Animator.CurrentAnimationName == GetIdleAnim())
                {
                    // A purely vertical direction never needs a turn. Otherwise, facing left
                    // (flipped) must match moving left.
                    if (moveDir.X == 0 || HorizontalFlipped == moveDir.X < 0)
                    {
                        if (HasAuthority)
                        {
                            _jumpCount++;

                            _isJumpAttack = false;
                            // The jump count is compared only after it is raised, so with
                            // JumpsUntilPounce 1 the second hop is the attack and the count starts
                            // again from zero.
                            if (_jumpCount > JumpsUntilPounce)
                            {
                                _isJumpAttack = true;
                                _currentVerticalJumpSpeed = JumpAttackVerticalSpeed;
                                _jumpCount = 0;
                            }

                            // The pounce message carries the direction and Z speed to every peer.
                            // The velocity reset and the Pouncestart animation for the hop are
                            // played from ProcessMessage.
                            SendMessage(
                                this,
                                (int)GameNetworkMessageType.MouserModel3Pounce,
                                new MouserModel3PounceExtraInfo(
                                    moveDir,
                                    _currentVerticalJumpSpeed
                                ),
                                true
                            );
                        }

                        return moveDir;
                    }
                    else
                    {
                        // Facing is wrong, so the actor turns instead. The next attempt follows
                        // once the turn is over and the idle animation is playing again.
                        TurnToFacePosition(_seekDestination.Value.ToVector3());
                    }
                }
            }

            if (
                IsOnGround
                && !IsTurningAround
                && Animator.CurrentAnimationName != GetIdleAnim()
                && Animator.CurrentAnimationName != "Pouncestart"
                && Animator.CurrentAnimationName != "Pounceland"
            )
            {
                // The max speed is limited to the Z axis, which stops horizontal drift as the
                // landing animation starts.
                BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                PlayAnimation("Pounceland");
                SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters", -0.1f);
            }

            if (Animator.Finished)
            {
                if (Animator.CurrentAnimationName == "Pouncestart")
                {
                    // Launches along the pounce direction at WalkSpeed, then replaces Z with the
                    // chosen vertical speed.
                    MoveInDirection(_pounceDir, WalkSpeed, 0f, true);

                    BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(
                        _currentVerticalJumpSpeed
                    );

                    PlayAnimation("Pounceloop");
                }
                else if (Animator.CurrentAnimationName == "Pounceland")
                {
                    PlayAnimation(GetIdleAnim());
                    // Reloading the delay here makes the next hop wait JumpDelay after the landing
                    // ends.
                    _jumpDelayTimer = JumpDelay;
                }
            }

            // Once a jump attack's rise slows below 10 on Z during Pounceloop, the authority
            // switches to the slam state.
            if (
                HasAuthority
                && _isJumpAttack
                && BodyComponent.Displacement.Speed.Z < 10
                && Animator.CurrentAnimationName == "Pounceloop"
            )
            {
                _fsm.ChangeState((byte)EnemySpawnCombatState.AttackDefault);
            }

            return moveDir;
        }

        /// <summary>
        /// The base handles the message first, then the cases here.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch (messageType)
            {
                // A thrown character is replayed only when its owner is on another peer. The throw
                // uses the attack's full impulses and no throw impulse, and the X of the sent
                // direction is used as the facing value. Damage comes from "MouserModel3Throw"
                // with the depth of the target's first vulnerability box.
                case (int)GameNetworkMessageType.CharacterThrown:

                    CharacterThrownExtraInfo throwInfo = (CharacterThrownExtraInfo)param;

                    Character target = (Character)throwInfo.GameObject;
                    if (target?.RemoteRole == NetworkRole.Authority)
                    {
                        HorizontalFlipped = throwInfo.ThrowDir.X < 0;

                        AttackStats attack = throwInfo.Attack;

                        if (attack != null)
                        {
                            DamageInfoEx damageInfo = AttackList
                                .Singleton.GetAttack("MouserModel3Throw")
                                .GenerateDamageInfo(target);

                            damageInfo.Depth = target.Get3DVulnerabilityBoxDepth(0);

                            target.StartThrown(
                                this,
                                throwInfo.ThrowStart,
                                throwInfo.ThrowDir.X,
                                attack.KnockdownHorizontalImpulse,
                                attack.KnockdownVerticalImpulse,
                                Vector2.One,
                                new Impulse(),
                                damageInfo
                            );
                        }
                    }
                    break;

                // Every receiver enters recovery here, because CanNetworkChangeToState refuses a
                // replicated change into this state.
                case (int)GameNetworkMessageType.GrabMiss:
                    _fsm.ChangeState((byte)MouserModel3State.GrabAnticRecovery);
                    break;

                // Each receiver stops the actor, restores gravity and plays Pouncestart. The
                // stored direction and, on non-authority peers, the Z speed are applied when that
                // animation ends in HandleSeekMovement.
                case (int)GameNetworkMessageType.MouserModel3Pounce:
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);

                    var data = (MouserModel3PounceExtraInfo)param;

                    if (!HasAuthority)
                    {
                        _currentVerticalJumpSpeed = data.Speed;
                    }

                    _pounceDir = data.Value;

                    PlayAnimation("Pouncestart");

                    break;

                // Handled only when the authority is on another peer. A negative direction X
                // becomes a flipped minion, and the received id is reused.
                case (int)GameNetworkMessageType.ActorSpawned:
                    {
                        if (RemoteRole == NetworkRole.Authority)
                        {
                            var spawnInfo = (ActorSpawnedExtraInfo)param;

                            SpawnMouser(
                                spawnInfo.Position,
                                spawnInfo.Direction.X < 0,
                                spawnInfo.ID
                            );
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Base attack boxes come first. The arm animator's boxes are appended only while the arm
        /// is visible and extending, so a retracting arm can no longer hit.
        /// </summary>
        public override int GetAttackBoxCount()
        {
            int count = base.GetAttackBoxCount();

            if (_arms.Visible && _armsState == ArmsState.Extending)
            {
                count += _arms.Animator.GetAttackBoxCount();
            }

            return count;
        }

        /// <summary>
        /// An index past the base boxes is shifted into the arm's range. With 2 base boxes, index 3
        /// maps to arm box 1. Outside both ranges, Rectangle.Empty is returned.
        /// </summary>
        public override Rectangle GetAttackBox(int index, bool global = true)
        {
            if (index < base.GetAttackBoxCount())
                return base.GetAttackBox(index, global);

            if (_arms.Visible && _armsState == ArmsState.Extending)
            {
                return _arms.Animator.GetAttackBox(index - base.GetAttackBoxCount(), global);
            }

            return Rectangle.Empty;
        }

        /// <summary>
        /// Uses the same index split as GetAttackBox, returning string.Empty when the index falls
        /// outside both ranges.
        /// </summary>
        public override string GetAttackBoxName(int index)
        {
            if (index < base.GetAttackBoxCount())
                return base.GetAttackBoxName(index);

            if (_arms.Visible && _armsState == ArmsState.Extending)
            {
                return _arms.Animator.GetAttackBoxName(index - base.GetAttackBoxCount());
            }

            return string.Empty;
        }

        /// <summary>
        /// Public entry into the hop-in behaviour.
        /// </summary>
        public void DoHopIn()
        {
            _fsm.ChangeState((byte)MouserModel3State.HopIn);
        }

        /// <summary>
        /// Mirrors on this peer a swinging-charge grab that started elsewhere: it stores the
        /// victim, marks the player as held and not yet thrown, and unpauses the actor.
        /// </summary>
        public void ReplicateStartSpecialGrab(Character.GrabType type, Character victim)
        {
            if (type == Character.GrabType.MouserModel3SwingingCharge)
            {
                _grabTarget = victim;
                _hasGrabbedPlayer = true;
                _hasThrownPlayer = false;
                Paused = false;
            }
        }

        /// <summary>
        /// Acts when the victim is owned here, is not a Player, or is a Player leaving the game. An
        /// enemy still holding or winding up on that victim returns to Idle, unless it is knocked
        /// out.
        /// </summary>
        public void OnSpecialGrabVictimInterrupt(Character victim)
        {
            Player player = victim as Player;

            if (victim != null)
            {
                if (victim.HasAuthority || player == null || player.IsLeavingGame)
                {
                    if (
                        _fsm.IsInState((byte)MouserModel3State.Grab)
                        || _fsm.IsInState((byte)MouserModel3State.GrabAnticRemote)
                    )
                    {
                        if (!IsKO)
                        {
                            _fsm.ChangeState((byte)EnemyState.Idle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the authority looks for grabs, and only when ready to attack and not carried by
        /// playfield passive speed. A player whose vulnerability box meets the grab zone within the
        /// attack's depth is grabbed at once. A box that meets it only within a depth widened by 32
        /// on each side is remembered for an adjusting hop. For example, with Depth -8..8 at Y 100,
        /// the direct check covers 92..108 and the near check 60..140.
        /// </summary>
        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Tick:
                    if (HasAuthority)
                    {
                        if (CombatRingSlot == null)
                        {
                            CheckCombatRingSlot(deltaTime);
                        }

                        if (IsReadyToAttack)
                        {
                            if (BodyComponent.PlayfieldPassiveSpeed == Vector3.Zero)
                            {
                                Rectangle grabZone = ParisMath.OffsetExt(
                                    new Rectangle(
                                        (int)ArmsLength.Min,
                                        (int)-ArmsGrabHeight,
                                        (int)ArmsLength.Spread,
                                        (int)ArmsGrabHeight
                                    ),
                                    this
                                );

                                Player playerToGrab = null;

                                foreach (IPlayer p in Scene.Players.Values)
                                {
                                    Player player = p as Player;

                                    // Dead or KO players are skipped, and no player is looked for
                                    // while the invincibility cheat is on.
                                    if (
                                        player != null
                                        && !player.IsDead
                                        && !player.IsInStateKO
                                        && !CheatManager.Singleton.IsActive(
                                            (int)global::Syriren.Cheats.Invincibility
                                        )
                                    )
                                    {
                                        for (
                                            int i = 0;
                                            i < player.GetVulnerabilityBoxCount();
                                            i++
                                        )
                                        {
                                            Range attackDepth =
                                                _grabAnticAttack.Depth.Offset(Position.Y);

                                            Rectangle vulnerabilityBox = player.GetVulnerabilityBox(
                                                i
                                            );

                                            Range vulnerabilityBoxDepth =
                                                player.Get3DVulnerabilityBoxDepth(i);

                                            if (
                                                ParisMath.IntersectHitboxes(
                                                    grabZone,
                                                    Position.Y,
                                                    attackDepth,
                                                    vulnerabilityBox,
                                                    player.Position.Y,
                                                    vulnerabilityBoxDepth
                                                )
                                            )
                                            {
                                                SetTarget(player);
                                                _fsm.ChangeState(
                                                    (byte)MouserModel3State.GrabAntic
                                                );
                                                return;
                                            }
                                            else
                                            {
                                                Range maxJumpRange = new Range(
                                                    _grabAnticAttack.Depth.Min - 32,
                                                    _grabAnticAttack.Depth.Max + 32
                                                ).Offset(Position.Y);

                                                if (
                                                    ParisMath.IntersectHitboxes(
                                                        grabZone,
                                                        Position.Y,
                                                        maxJumpRange,
                                                        vulnerabilityBox,
                                                        player.Position.Y,
                                                        vulnerabilityBoxDepth
                                                    )
                                                )
                                                {
                                                    // The break leaves only the box loop. Later players
                                                    // are still checked, so a later near match replaces
                                                    // this one and a later direct match still wins.
                                                    playerToGrab = player;

                                                    // To stop this loop
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                if (playerToGrab != null)
                                {
                                    SetTarget(playerToGrab);
                                    _fsm.ChangeState(
                                        (byte)MouserModel3State.JumpAdjustToGrab
                                    );
                                    return;
                                }
                            }
                        }

                        // Without a grab, the actor moves to Seeking as soon as it holds a combat
                        // ring slot.
                        if (CombatRingSlot != null)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
                        }
                    }
                    break;
            }

            // Runs for every step unless a return above has already changed state.
            base.StateIdle(stateStep, deltaTime);
        }

        /// <summary>
        /// Makes one small hop one unit toward the target's depth, then starts the grab. Because
        /// the destination differs only on the Y axis, the facing check in HandleSeekMovement
        /// passes without a turn. The hop ends on the exact tick the landing reloads
        /// _jumpDelayTimer with JumpDelay. Target must be set on the authority when this state
        /// starts; StateIdle guarantees that.
        /// </summary>
        protected void StateJumpAdjustToGrab(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    // A timer of zero lets the hop start on the next tick after the decrement, and
                    // the low vertical speed of 100 keeps the hop short.
                    _jumpDelayTimer = 0f;
                    _isJumpAttack = false;
                    _jumpCount = 0;
                    _currentVerticalJumpSpeed = 100f;

                    if (HasAuthority)
                    {
                        // When the target is at the same depth the sign is zero. The destination
                        // is then the current position and the hop has no ground direction.
                        SetSeekDestination(
                            Position2D
                                + Vector2.UnitY * Math.Sign(Target.Position.Y - Position.Y)
                        );

                        TurnToFace(Target);
                    }

                    break;

                case StateStep.Tick:
                    {
                        var dir = HandleSeekMovement(deltaTime);

                        if (
                            HasAuthority
                            && Animator.CurrentAnimationName == GetIdleAnim()
                            && _jumpDelayTimer == JumpDelay
                        )
                        {
                            _fsm.ChangeState((byte)MouserModel3State.GrabAntic);
                        }

                        break;
                    }

                case StateStep.Destructor:
                    _jumpCount = 0;
                    break;
            }
        }

        /// <summary>
        /// CAMERA collision is added on entry only after the actor has been fully visible, and
        /// removed on exit outside Survival mode. The jump-attack flag and vertical speed are reset
        /// at both ends.
        /// </summary>
        protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    _isJumpAttack = false;
                    _currentVerticalJumpSpeed = JumpVerticalSpeed;

                    if (_hasBeenFullyVisible)
                    {
                        BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                    }
                    break;

                case StateStep.Destructor:
                    _isJumpAttack = false;
                    _currentVerticalJumpSpeed = JumpVerticalSpeed;
                    if (GameInfo.Singleton.GameMode != GameMode.Survival)
                    {
                        BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
                    }
                    break;
            }

            base.StateSeeking(stateStep, deltaTime);
        }

        /// <summary>
        /// The slam of a jump attack. The base attack state runs first. The actor is stopped at the
        /// top of its rise, flashes, shakes and wears armor for the apex delay, and is then sent
        /// down at JumpAttackFallSpeed. On landing it plays the land animation and ground impact
        /// effect, and moves to recovery once that animation finishes.
        /// </summary>
        protected override void StateAttackDefault(StateStep stateStep, float deltaTime)
        {
            base.StateAttackDefault(stateStep, deltaTime);

            switch (stateStep)
            {
                case StateStep.Constructor:
                    {
                        BodyComponent.Displacement.ResetSpeed();
                        _trail.Start([JumpAttackTrailColor1, JumpAttackTrailColor2]);
                        StartTintedFlashEffect(MouserModel3JumpAttack, TintedFlashFX.LoopType.Loop);
                        StartShake(
                            JumpAttackApexDelay,
                            JumpAttackApexShakeFrequency,
                            JumpAttackApexShakeAmplitude
                        );
                        _localTimer = JumpAttackApexDelay;
                        _attackLoopTimer = null;

                        HasArmor = true;
                    }
                    break;

                case StateStep.Tick:
                    if (_localTimer > 0)
                    {
                        _localTimer -= deltaTime;

                        if (_localTimer <= 0)
                        {
                            // The fall restores gravity on Z as both max speed and acceleration,
                            // with a fixed downward start speed.
                            BodyComponent.Displacement.Speed = Vector3.UnitZ * -JumpAttackFallSpeed;
                            BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                            BodyComponent.Displacement.Acceleration =
                                Vector3.UnitZ * GravityAcceleration;
                            TintedFlashEffect.Stop();
                        }
                    }

                    // The first grounded tick starts the landing and drops the armor. The tick on
                    // which that animation finishes leads to recovery.
                    if (IsOnGround)
                    {
                        if (Animator.CurrentAnimationName != "Pounceland")
                        {
                            BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                            PlayAnimation("Pounceland");
                            _trail.ExtraTimer = 0.1f;
                            _trail.Stop();
                            TintedFlashEffect.Stop();

                            // The impact effect is placed 0.1 in front on the depth axis and faces
                            // like this actor.
                            FX fx =
                                GameObjectPoolManager.Singleton.SpawnObject(
                                    GameSettings.Singleton.EnvironmentalVFXPath,
                                    new Vector3(
                                        Position.X,
                                        Position.Y - 0.1f,
                                        Position.Z
                                    )
                                ) as FX;

                            fx.PlayAnimation("SpecialdivekickGroundimpact");
                            fx.HorizontalFlipped = HorizontalFlipped;

                            HasArmor = false;
                        }
                        else if (Animator.Finished)
                        {
                            _fsm.ChangeState((byte)MouserModel3State.JumpAttackRecovery);
                        }
                    }

                    break;

                // Cleans up trail, flash and armor whichever way the state is left, and clears the
                // attack cooldown.
                case StateStep.Destructor:
                    _trail.Stop();
                    TintedFlashEffect.Stop();
                    SetAttackCooldown(0);
                    HasArmor = false;
                    break;
            }
        }

        /// <summary>
        /// Stands idle for JumpAttackRecovery seconds, with no target. On the authority it faces
        /// the nearest player every tick, and forces a network sync only on ticks where that turn
        /// changes the facing. When the timer runs out it returns to Idle.
        /// </summary>
        protected void StateJumpAttackRecovery(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    PlayAnimation("Idle");
                    _localTimer = JumpAttackRecovery;
                    SetTarget(null);
                    break;

                case StateStep.Tick:

                    if (HasAuthority)
                    {
                        Character target = null;
                        float minDist = float.MaxValue;

                        foreach (IPlayer p in Scene.Players.Values)
                        {
                            Player player = p as Player;

                            float dist = Vector3.DistanceSquared(
                                player.Position,
                                Position
                            );

                            if (dist < minDist)
                            {
                                minDist = dist;
                                target = player;
                            }
                        }

                        if (target != null)
                        {
                            bool oldHorizontalFlipped = HorizontalFlipped;
                            Face(target);
                            ForceNetworkSync =
                                oldHorizontalFlipped != HorizontalFlipped;
                        }

                        _localTimer -= deltaTime;
                        if (_localTimer <= 0)
                        {
                            _fsm.ChangeState((byte)EnemyState.Idle);
                            return;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Authority-side grab wind-up. The arm's extension and retraction are driven here, not by
        /// the base attack tick. A fully retracted arm leads to Grab if a player was caught,
        /// otherwise to a grab-miss message. When the target belongs to another peer, the state
        /// hands over to GrabAnticRemote.
        /// </summary>
        protected void StateGrabAntic(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    HasArmor = true;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;

                    CurrentEnemyAttack = _grabAnticAttack;

                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(
                        0,
                        0,
                        GravityAcceleration
                    );

                    _armsState = ArmsState.Inactive;
                    _armsLength = 0;

                    // Forces replication so that peers see the change to this state.
                    _forcePacketReplication = true;
                    break;

                case StateStep.Tick:
                    {
                        switch (_armsState)
                        {
                            case ArmsState.Extending:
                                _armsLength += ArmsExtensionSpeed * deltaTime;

                                if (_armsLength > ArmsLength.Max)
                                {
                                    _armsLength = ArmsLength.Max;
                                    _armsState = ArmsState.Retracting;
                                }

                                _arms.Update(_armsLength);
                                break;

                            case ArmsState.Retracting:
                                _armsLength -= ArmsRetractionSpeed * deltaTime;

                                if (_armsLength <= 0)
                                {
                                    _armsLength = 0;
                                    _armsState = ArmsState.Inactive;
                                    _arms.Stop();

                                    if (_hasGrabbedPlayer)
                                    {
                                        _fsm.ChangeState(
                                            (byte)MouserModel3State.Grab
                                        );
                                    }
                                    else
                                    {
                                        // The miss is sent as a message, and each receiver
                                        // switches to GrabAnticRecovery in ProcessMessage.
                                        SendMessage(
                                            this,
                                            (int)GameNetworkMessageType.GrabMiss,
                                            null,
                                            true
                                        );
                                    }
                                }

                                _arms.Update(_armsLength);
                                break;
                        }
                    }

                    break;

                case StateStep.PostTick:
                    // A target owned by another peer cannot be grabbed from here, because
                    // OnAttackOutcome needs the player's authority. The authority therefore waits
                    // in the remote variant instead.
                    if (Target != null)
                    {
                        if (!Target.HasAuthority && HasAuthority)
                        {
                            _fsm.ChangeState((byte)MouserModel3State.GrabAnticRemote);
                            return;
                        }
                    }
                    else if (HasAuthority)
                    {
                        SendMessage(
                            this,
                            (int)GameNetworkMessageType.GrabMiss,
                            null,
                            true
                        );
                        return;
                    }

                    break;

                case StateStep.Destructor:
                    HasArmor = false;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = true;
                    _arms.Stop();
                    _armsLength = 0;
                    _armsState = ArmsState.Inactive;
                    break;
            }

            // When handing over to GrabAnticRemote, the base attack destructor is skipped so the
            // attack keeps running. The base constructor is skipped on the other side in the same
            // way.
            if (stateStep == StateStep.Destructor)
            {
                if (_fsm.NextState == (byte)MouserModel3State.GrabAnticRemote)
                {
                    return;
                }
            }

            // The base attack logic runs for every step except Tick.
            if (stateStep != StateStep.Tick)
                BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Grab wind-up used while the target belongs to another peer, and also entered on peers
        /// without authority. The authority waits up to 3 seconds for the grab to be reported, and
        /// returns to Idle on timeout or when the target is lost. Non-authority peers set the
        /// attack up themselves. After the wind-up animation ends with a grabbed player, the state
        /// moves to Grab.
        /// </summary>
        protected void StateGrabAnticRemote(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    HasArmor = true;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;

                    if (HasAuthority)
                    {
                        _localTimer = 3; // Give up after this
                    }
                    else
                    {
                        CurrentEnemyAttack = _grabAnticAttack;

                        BodyComponent.Displacement.Speed = Vector3.Zero;
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                        BodyComponent.Displacement.Acceleration = new Vector3(
                            0,
                            0,
                            GravityAcceleration
                        );

                        _armsState = ArmsState.Inactive;
                        _armsLength = 0;
                    }

                    _forcePacketReplication = true;
                    break;

                case StateStep.Tick:
                    {
                        switch (_armsState)
                        {
                            case ArmsState.Extending:
                                _armsLength += ArmsExtensionSpeed * deltaTime;

                                if (_armsLength > ArmsLength.Max)
                                {
                                    _armsLength = ArmsLength.Max;
                                    _armsState = ArmsState.Retracting;
                                }

                                _arms.Update(_armsLength);
                                break;

                            case ArmsState.Retracting:
                                _armsLength -= ArmsRetractionSpeed * deltaTime;

                                if (_armsLength <= 0)
                                {
                                    _armsLength = 0;
                                    _armsState = ArmsState.Inactive;
                                    _arms.Stop();

                                    if (_hasGrabbedPlayer)
                                    {
                                        _fsm.ChangeState(
                                            (byte)MouserModel3State.Grab
                                        );
                                    }
                                    else
                                    {
                                        SendMessage(
                                            this,
                                            (int)GameNetworkMessageType.GrabMiss,
                                            null,
                                            true
                                        );
                                    }
                                }

                                _arms.Update(_armsLength);
                                break;
                        }
                    }

                    // UpdateAttack runs every tick here, unlike in StateGrabAntic.
                    UpdateAttack(deltaTime);

                    if (HasAuthority)
                    {
                        _localTimer -= deltaTime;
                        if (Target == null || _localTimer <= 0)
                        {
                            _fsm.ChangeState((byte)EnemyState.Idle);
                            return;
                        }
                    }

                    if (Animator.Finished && _hasGrabbedPlayer)
                    {
                        _fsm.ChangeState((byte)MouserModel3State.Grab);
                    }

                    break;

                case StateStep.PostTick:
                    if (HasAuthority && Target == null)
                    {
                        SendMessage(
                            this,
                            (int)GameNetworkMessageType.GrabMiss,
                            null,
                            true
                        );
                        return;
                    }

                    break;

                // Stops the attack unless the next state is an attack state, and clears the
                // grabbed flag on every exit.
                case StateStep.Destructor:
                    HasArmor = false;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = true;
                    _arms.Stop();
                    _armsLength = 0;
                    _armsState = ArmsState.Inactive;
                    StopAttack(IsNextStateAnAttackState);
                    _hasGrabbedPlayer = false;
                    break;
            }

            // Non-authority peers coming from anywhere but GrabAntic start the base attack here,
            // because no wind-up was set up for them beforehand.
            if (
                !HasAuthority
                && stateStep == StateStep.Constructor
                && _fsm.PreviousState != (byte)MouserModel3State.GrabAntic
            )
                BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Waits GrabRecoveryTime after a miss. After that the authority refreshes its target and
        /// tries for a combat ring slot every tick until it gets one, then seeks. The idle
        /// animation is looped meanwhile.
        /// </summary>
        protected void StateGrabAnticRecovery(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    PlayAnimation("Idle");
                    _grabRecoveryTimer = GrabRecoveryTime;
                    break;

                case StateStep.Tick:
                    if (HasAuthority)
                    {
                        _grabRecoveryTimer -= deltaTime;
                        if (_grabRecoveryTimer <= 0)
                        {
                            UpdateTarget();

                            if (CombatRingSlot == null)
                            {
                                CheckCombatRingSlot(deltaTime);
                            }

                            if (CombatRingSlot != null)
                            {
                                _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
                            }

                            return;
                        }
                    }

                    if (Animator.Finished)
                    {
                        PlayAnimation(GetIdleAnim());
                    }

                    break;
            }
        }

        /// <summary>
        /// Holds the caught player through Grabretract and then SwingMaxCount loops of Grabspin,
        /// with armor that cannot be knocked out. After the last spin it moves to GrabEnd.
        /// </summary>
        protected void StateGrab(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    HasArmorNoKO = true;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;

                    PlayAnimation("Grabretract");

                    (_grabTarget as Player)?.StartMouserModel3Swing();

                    _swingCount = 0;
                    _wasStateInterrupted = true;
                    break;

                case StateStep.Tick:
                    {
                        if (Animator.Finished)
                        {
                            if (Animator.CurrentAnimationName == "Grabretract")
                            {
                                PlayAnimation("Grabspin");
                            }
                            else
                            {
                                _swingCount++;

                                if (_swingCount >= SwingMaxCount)
                                {
                                    _fsm.ChangeState((byte)MouserModel3State.GrabEnd);
                                }
                                else
                                {
                                    Animator.Replay();
                                }
                            }
                        }
                    }

                    break;

                // Clears the grabbed flag when leaving, which lets OnAttackOutcome process hits
                // again.
                case StateStep.Destructor:
                    HasArmorNoKO = false;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = true;
                    _hasGrabbedPlayer = false;
                    break;
            }
        }

        /// <summary>
        /// Throw phase. The authority turns to face the throw before the throw animation. The throw
        /// aims at the player picked in the cone when there is no network session, and at the
        /// camera center otherwise. When the actor turns, the held character is flipped as well so
        /// both stay aligned. The "ThrowPlayer" animation message performs the throw.
        /// </summary>
        protected void StateGrabEnd(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    {
                        if (HasAuthority)
                        {
                            _playerToThrowTo = null;

                            if (
                                !NetworkManagerBase.Singleton.IsConnected
                            )
                            {
                                _playerToThrowTo = GetPlayerInCone(
                                    ThrowRange,
                                    ThrowAngle,
                                    _grabTarget as Player
                                );
                            }

                            Vector2 toPlayerDir;

                            if (_playerToThrowTo == null)
                            {
                                toPlayerDir = Scene.CurrentCamera.CenterPos - Position2D;
                            }
                            else
                            {
                                toPlayerDir = (
                                    _playerToThrowTo.Position - Position
                                ).ToVector2();
                            }

                            // For example, if the actor faces right and the camera center is to
                            // its left, the throw is not forward and the actor turns to face left.
                            bool isThrowingForward = (!HorizontalFlipped && toPlayerDir.X > 0) ||
                                (HorizontalFlipped && toPlayerDir.X < 0);

                            if (!isThrowingForward)
                            {
                                HorizontalFlipped = !HorizontalFlipped;

                                if (_grabTarget != null)
                                    _grabTarget.HorizontalFlipped = !_grabTarget.HorizontalFlipped;
                            }
                        }

                        ((_grabTarget as Player))?.PreEndMouserModel3Grab();

                        HasArmor = true;
                        BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;

                        PlayAnimation("Grabthrow");
                        _hasThrownPlayer = false;
                        _wasStateInterrupted = true;
                        break;
                    }

                case StateStep.Tick:
                    // A finished animation counts as a normal end, so the destructor does not
                    // throw again.
                    if (Animator.Finished)
                    {
                        _wasStateInterrupted = false;
                        OnAttackEnd();
                    }

                    break;

                case StateStep.Destructor:
                    HasArmor = false;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = true;

                    // If the state is left before the animation finishes and no throw has happened
                    // yet, the throw is done now so the grab still ends in a throw.
                    if (_wasStateInterrupted && !_hasThrownPlayer)
                    {
                        ThrowPlayer();
                    }

                    break;
            }
        }

        /// <summary>
        /// Entry hop onto the screen. After moving to the run-in start, the seek destination is set
        /// a run-in distance inside the screen edge the actor faces into. With the left edge at 0
        /// and an offset of 40, a right-facing actor aims for X 40. Hopping uses
        /// HandleSeekMovement. The state ends after the first hop that lands beyond the starting X
        /// in the facing direction; then the authority goes to Idle and other peers only start idle
        /// movement.
        /// </summary>
        protected void StateHopIn(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    PlayAnimation(GetIdleAnim());
                    ToggleShadow(HasShadow);
                    var camera = Scene?.CurrentCamera;

                    if (camera != null)
                    {
                        var screenZone = camera.GetScreenZone();
                        RepositionForRunIn();

                        // The per-instance run-in distance wins when it is positive, otherwise the
                        // shared RunInDistance is used.
                        var offset =
                            RunInDistanceInstance > 0
                                ? RunInDistanceInstance
                                : RunInDistance;

                        SetSeekDestination(
                            ParisMath
                                .WithX(
                                    Position,
                                    IsFacingRight
                                        ? screenZone.Left + offset
                                        : screenZone.Right - offset
                                )
                                .ToVector2()
                        );

                        _hopInInitialPositionX = Position.X;
                        _hopInInitialFacingRight = IsFacingRight;
                    }

                    // The body is enabled with only gravity, so the first hop starts from rest.
                    BodyComponent.Enabled = true;

                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(
                        0,
                        0,
                        GravityAcceleration
                    );
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);

                    if (HasAuthority)
                    {
                        SetTarget(null);
                    }
                    break;

                case StateStep.Tick:
                    {
                        var dir = HandleSeekMovement(deltaTime);

                        // Without a destination, such as when there was no camera on entry, the
                        // state never ends by itself.
                        if (!_seekDestination.HasValue)
                        {
                            return;
                        }

                        if (
                            (
                                _hopInInitialFacingRight &&
                                Position.X > _hopInInitialPositionX
                            ) ||
                            (
                                !_hopInInitialFacingRight &&
                                Position.X < _hopInInitialPositionX
                            )
                        )
                        {
                            if (Animator.CurrentAnimationName == GetIdleAnim())
                            {
                                if (HasAuthority)
                                {
                                    _fsm.ChangeState(
                                        (byte)EnemyState.Idle
                                    );
                                }
                                else
                                {
                                    StartIdleMovement();
                                    PlayAnimation(GetIdleAnim());
                                }

                                break;
                            }
                        }
                    }

                    break;

                case StateStep.Destructor:
                    break;
            }
        }

        #endregion
    }
}
