/*
 * Runs a flying carrier enemy that enters from off-screen along designer curves, carries enemies
 * pinned to its animation's anchor points, drops them one at a time after random delays, then
 * flies off and despawns. Reset puts the state machine in WaitingToSpawn, and the first tick there
 * moves to Incoming. Incoming's constructor spawns one passenger per EnemySpawns entry on the
 * authority; its ticks move the blimp and drag the passengers along until progress reaches 1 and
 * the state switches to EnemyState.Idle. There StateIdle releases the passengers, waits
 * PostDropDelay and switches to Outgoing, which interpolates away and despawns. Incoming and
 * Outgoing share the movement fields, and each resets them in its constructor; a knockdown fall
 * drifts the blimp and hands it to Outgoing once it is off-screen.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using CalteRia.Graphics.Animations;
using Paris.System.FSM;
using CalteRia.Physic;
using Paris.Game.Actor.Camera;
using Paris.Game.Actor;
using CalteRia;
using System.ComponentModel;
using System.IO;
using CalteRia.Scene;
using CalteRia.Messaging;
using CalteRia.Graphics;
using CalteRia.Context;
using CalteRia.Types;
using Paris.System.Utilities;

namespace Paris.Game.Actor
{
    public class FootBlimp : Enemy
    {
        /// <summary>
        /// These flags are set at construction, so they already hold before Init and Reset run.
        /// </summary>
        public FootBlimp()
        {
            IgnoreAutoScrollWithoutVehicle = true;
            HasPermanentArmor = true;
        }

        /// <summary>
        /// The blimp is not removed by auto-scroll; in this class the only Despawn call is at the
        /// end of StateOutgoing.
        /// </summary>
        public override bool CanDespawnOutsideAutoScroll
        {
            get
            {
                return false;
            }
        }

        public override bool CanBeVacuumTarget => false;
        public override bool CanBeGroundHitByDiveKick => false;

        /// <summary>
        /// Evaluated at the state progress clamped to 0..1, and the result scales the X distance to
        /// the target. For example, with a 200 unit X delta a curve value of 0.5 puts the blimp 100
        /// units along.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("When blimp is moving from off-screen towards on-screen destination, the curve used to describe its movement on the X axis.")]
        public ParisCurve IncomingCurveX { get; set; } = new ParisCurve();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("When blimp is moving from off-screen towards on-screen destination, the curve used to describe its movement on the Z axis.")]
        public ParisCurve IncomingCurveZ { get; set; } = new ParisCurve();

        /// <summary>
        /// Starting height offset: Incoming begins at InitialPosition.Z plus this value and
        /// descends to InitialPosition.Z, so with 300 and Z 50 it starts at Z 350.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("When blimp is moving from off-screen towards on-screen destination, the size of the curve's Y axis (height).")]
        public float IncomingCurveZAxisSize { get; set; } = 300f;

        /// <summary>
        /// Progress grows by deltaTime / IncomingDuration each tick, so the value must be above
        /// zero or the assert in StateIncoming fires.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("Time it takes the blimp to travel to its on-screen destination.")]
        public float IncomingDuration { get; set; } = 3f;

        /// <summary>
        /// Same role as the incoming curves, applied to the X and Z deltas computed when Outgoing
        /// starts.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("")]
        public ParisCurve OutgoingCurveX { get; set; } = new ParisCurve();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("")]
        public ParisCurve OutgoingCurveZ { get; set; } = new ParisCurve();

        /// <summary>
        /// Outgoing rises by this much from the Z it has when that state starts, not from
        /// InitialPosition.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("")]
        public float OutgoingCurveZAxisSize { get; set; } = 300f;

        /// <summary>
        /// Divisor for Outgoing progress per tick; must be above zero, as StateOutgoing asserts.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("Time it takes the blimp to travel to its on-screen destination.")]
        public float OutgoingDuration { get; set; } = 3f;

        /// <summary>
        /// Loaded into _localTimer after the last drop; when it runs out the blimp switches to
        /// Outgoing.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("After blimp has dropped all enemies, delay to move off-screen.")]
        public float PostDropDelay { get; set; } = 1f;

        /// <summary>
        /// Used in StateKnockdownFall as the X speed limit, with its sign set opposite to
        /// HorizontalValue: with HorizontalValue 1 the limit is -150.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("")]
        public float DeathHorizontalSpeed { get; set; } = 150f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("")]
        public float DeathHorizontalAcceleration { get; set; } = 50f;

        /// <summary>
        /// Negated into the Z speed limit of the death fall; together with DeathFallGravity it
        /// defaults to 0, which leaves no vertical fall unless set.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("")]
        public float DeathFallMaxSpeed { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("")]
        public float DeathFallGravity { get; set; }

        /// <summary>
        /// Single-path entries that Init appends to EnemySpawns with a default delay range and then
        /// clears, so a later Init call does not append them a second time.
        /// </summary>
        public string EnemySpawnPath1 { get; set; } = "";

        public string EnemySpawnPath2 { get; set; } = "";

        public string EnemySpawnPath3 { get; set; } = "";

        public string EnemySpawnPath4 { get; set; } = "";

        public string EnemySpawnPath5 { get; set; } = "";

        /// <summary>
        /// Ordered passenger list: entry i rides on animation anchor point i, and i is the index
        /// sent as Userdata in ActorSpawned messages so peers resolve the same path.
        /// </summary>
        [ActorPath("Enemy", typeof(Enemy))]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Instance"), Description("")]
        public List<BlimpSpawnerAction> EnemySpawns { get; set; } = new();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_FOOTBLIMP), Description("")]

        private VehicleType EnemyVehicleType { get; set; } = VehicleType.HoverCheapskateFoot;

        /// <summary>
        /// One passenger: the class path handed to the object pool and the random delay used before
        /// a drop.
        /// </summary>
        public class BlimpSpawnerAction
        {
            [ActorPath("Enemy", typeof(Enemy))]
            [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Instance"), Description("")]
            public string EnemySpawnPath { get; set; } = "Enemy\\FootSoldier";

            /// <summary>
            /// GetRandomFloat draws the drop timer from this range, in the same units as deltaTime;
            /// the default draws between 0.1 and 0.25.
            /// </summary>
            [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance), Category("Instance"), Description("")]
            public CalteRia.Types.Range DelayRange
            {
                get; set;
            } = new(0.1f, 0.25f);

        }

        protected const string CATEGORY_CLASS_FOOTBLIMP = "Class - FootBlimp";

        /// <summary>
        /// Countdown to the next drop in StateIdle; a value above zero means a drop is pending.
        /// </summary>
        protected float _dropTimer;
        /// <summary>
        /// Fraction of the current Incoming or Outgoing move; it can pass 1 on the last tick, so
        /// reads clamp it.
        /// </summary>
        protected float _stateProgress;

        /// <summary>
        /// Start position and full offset of the current move, captured by the Incoming and
        /// Outgoing constructors and read on each of their ticks.
        /// </summary>
        private Vector3 _movementInitialPosition;
        private Vector3 _movementTargetPositionDelta;
        /// <summary>
        /// Index into EnemySpawns whose DelayRange sets the next drop delay; reset to 0 when Idle
        /// starts.
        /// </summary>
        private int _currentSpawn;

        /// <summary>
        /// Drawn a second time in Render at the Foreground priority, sharing the body's current
        /// frame.
        /// </summary>
        AnimationID _overlayAnim = new("Overlay");
        /// <summary>
        /// Passengers in spawn order. While Incoming runs, entry i follows anchor point i, which is
        /// why SpawnEnemy adds a null for an empty path instead of skipping it.
        /// </summary>
        protected List<EnemySpawn> _spawnedEnemies = new();
        private float _overlayPriority;

        /// <summary>
        /// Values run on from 18 (Incoming 19, Outgoing 20) and are cast to byte when passed to
        /// _fsm.
        /// </summary>
        protected enum FootBlimpState
        {
            WaitingToSpawn = 18,
            Incoming,
            Outgoing,
        }

        protected override void AddStates()
        {
            // Base states are registered first; the three handlers follow in the same order as the
            // enum values.
            base.AddStates();
            _fsm.AddState(new FSM.State(StateWaitingToSpawn));
            _fsm.AddState(new FSM.State(StateIncoming));
            _fsm.AddState(new FSM.State(StateOutgoing));
        }
        public override void Init()
        {
            base.Init();
            _overlayAnim.Source = Animator;

            _overlayPriority = Renderer.Singleton.PriorityManager.GetRenderPriority("Foreground");

            // With pushback and client attack movement off, the blimp's position comes only from
            // the state code below.
            _pushback.CanBePushedBack = false;
            CanBeMovedByClientAttack = false;

            foreach (var spawn in this.EnemySpawns)
            {
                GameObjectPoolManager.Singleton.AddPool(spawn.EnemySpawnPath); // Pre-Allocate objects in pool
            }
            if (!string.IsNullOrEmpty(EnemySpawnPath1))
            {
                EnemySpawns.Add(new BlimpSpawnerAction { EnemySpawnPath = EnemySpawnPath1 });
                EnemySpawnPath1 = "";
            }
            if (!string.IsNullOrEmpty(EnemySpawnPath2))
            {
                EnemySpawns.Add(new BlimpSpawnerAction { EnemySpawnPath = EnemySpawnPath2 });
                EnemySpawnPath2 = "";
            }
            if (!string.IsNullOrEmpty(EnemySpawnPath3))
            {
                EnemySpawns.Add(new BlimpSpawnerAction { EnemySpawnPath = EnemySpawnPath3 });
                EnemySpawnPath3 = "";
            }
            if (!string.IsNullOrEmpty(EnemySpawnPath4))
            {
                EnemySpawns.Add(new BlimpSpawnerAction { EnemySpawnPath = EnemySpawnPath4 });
                EnemySpawnPath4 = "";
            }
            if (!string.IsNullOrEmpty(EnemySpawnPath5))
            {
                EnemySpawns.Add(new BlimpSpawnerAction { EnemySpawnPath = EnemySpawnPath5 });
                EnemySpawnPath5 = "";
            }
        }

        public override void Uninit()
        {
            base.Uninit();
        }

        /// <summary>
        /// Runs on each reuse and sends the actor back to the start of its lifecycle.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            if (BodyComponent != null)
            {
                // SUPER IMPORTANT: We need to turn off body collisions so we don't trigger overlaps on everything in the world when the actor is potentially in a quite far away place (read: static scene story framework)
                BodyComponent.CollisionType = CollisionFlag.NONE;
                BodyComponent.CollisionMask = CollisionFlag.NONE;
                BodyComponent.CollideWithTiles = PlayfieldFlag.NONE;

                // Displacement is disabled; Incoming and Outgoing write Position directly instead.
                BodyComponent.Displacement.Enabled = false;
            }

            _fsm.SetState((byte)FootBlimpState.WaitingToSpawn);
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
        }

        public override void Render()
        {
            base.Render();

            // Passing Animator.CurrentFrameID keeps the overlay on the same frame as the body
            // animation.
            Animator.Render(_overlayPriority, _overlayAnim.GetAnimID(), Animator.CurrentFrameID);
        }

        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            base.ReadPacketInternal(packetReader, forGameSync);
        }

        /// <summary>
        /// The base class handles the message first. When RemoteRole is Authority, the spawn is
        /// replayed from the message data: Userdata is the EnemySpawns index, a negative direction
        /// X means flipped, and the ID is forced so both sides refer to the same enemy.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);
            switch (messageType)
            {
                case (int)GameNetworkMessageType.ActorSpawned:
                    {
                        if (RemoteRole == NetworkRole.Authority)
                        {
                            var spawnedExtraInfo = (ActorSpawnedExtraInfo)param;
                            SpawnEnemy(spawnedExtraInfo.Userdata, spawnedExtraInfo.Position, spawnedExtraInfo.Direction.X < 0f, spawnedExtraInfo.ID);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds exactly one entry to _spawnedEnemies per call (null for an empty path) unless the
        /// pool returns null, so calls made in index order keep list positions matching EnemySpawns
        /// indices.
        /// </summary>
        private void SpawnEnemy(int index, Vector3 pos, bool horizontalFlipped, Guid? forceGuid = null)
        {
            string enemyClassPath = EnemySpawns[index].EnemySpawnPath;
            if (string.IsNullOrEmpty(enemyClassPath))
            {
                _spawnedEnemies.Add(null);
                return;
            }

            // The pool object is cast to EnemySpawn; the assert reports a path whose class is of
            // another type.
            var enemy = (EnemySpawn)GameObjectPoolManager.Singleton.SpawnObject(enemyClassPath, pos);
            Assert.Throw(enemy != null, "Wrong enemy type.");

            if (enemy != null)
            {
                if (forceGuid != null)
                {
                    // We don't want regular ID generation to happen, we want to force an ID, either because we're a client getting an ID from the server, or because we (the server) are cleaning up and networking an actor that we're despawning
                    GameObjectPoolManager.Singleton.SetPooledObjectUniqueId(enemyClassPath, enemy, forceGuid.Value);
                }

                // The authority registers the enemy with the active camera block's wave and
                // broadcasts the index, ID, position and facing so peers can rebuild the same
                // passenger.
                if (HasAuthority)
                {
                    {
                        var camera = Scene2d.Active.CurrentCamera as BeatEmUpCamera;
                        camera?.CameraBlock?.AddToWave(enemy);
                    }

                    SendMessage(this, (int)GameNetworkMessageType.ActorSpawned,
                            new ActorSpawnedExtraInfo(enemy.Id, enemy.Position, Vector3.UnitX * HorizontalValue, index), true, true);
                }
                {
                    var camera = Scene2d.Active.CurrentCamera as BeatEmUpCamera;
                    camera?.CameraBlock?.AddToWave(enemy);
                }

                // Setup runs before the enemy is stored, so it is prepared before Incoming starts
                // moving it with the blimp.
                enemy.SetupFromBlimp();

                _spawnedEnemies.Add(enemy);
            }
        }

        /// <summary>
        /// The base handler runs first. Drops happen only on the authority, front of the list
        /// first. For example, with three passengers the timer is drawn from entry 0; each expiry
        /// releases _spawnedEnemies[0] and draws the next delay from entry 1 and then entry 2.
        /// After the third drop the list is empty, so PostDropDelay is armed and Outgoing follows
        /// when it runs out.
        /// </summary>
        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        BodyComponent.Displacement.ResetSpeed();

                        // Null placeholders only kept anchor indices aligned during Incoming; they
                        // are dropped here so the drop code below reads only real enemies.
                        _spawnedEnemies.RemoveAll(x => x == null);

                        _currentSpawn = 0;
                        if (EnemySpawns.Count > 0)
                        {
                            _dropTimer = EnemySpawns[_currentSpawn].DelayRange.GetRandomFloat();
                        }
                        // _localTimer starts at zero, so the Outgoing check below stays idle until
                        // the last drop arms it.
                        _localTimer = 0f;
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        if (HasAuthority)
                        {
                            if (_dropTimer > 0f)
                            {
                                _dropTimer -= deltaTime;
                                if (_dropTimer <= 0f)
                                {
                                    // ForceSpawn releases the front passenger, which is then
                                    // removed from the carried list.
                                    if (_spawnedEnemies.Count > 0)
                                    {
                                        var spawn = _spawnedEnemies[0];
                                        spawn.ForceSpawn();
                                        _spawnedEnemies.RemoveAt(0);
                                    }
                                    _currentSpawn++;
                                    // Another delay is drawn only while passengers remain and the
                                    // index is within EnemySpawns; otherwise the post-drop wait
                                    // starts.
                                    if (_spawnedEnemies.Count > 0 && _currentSpawn < EnemySpawns.Count)
                                    {
                                        _dropTimer = EnemySpawns[_currentSpawn].DelayRange.GetRandomFloat();
                                    }
                                    else
                                    {
                                        _localTimer = this.PostDropDelay;
                                    }
                                }
                            }

                            if (_localTimer > 0f)
                            {
                                _localTimer -= deltaTime;
                                if (_localTimer <= 0f)
                                {
                                    _fsm.ChangeState((byte)FootBlimpState.Outgoing);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Lasts a single tick: the constructor parks the actor, and the first tick switches to
        /// Incoming.
        /// </summary>
        protected void StateWaitingToSpawn(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        PlayAnimation(GetIdleAnim(), false);

                        // Don't mess with data while in editor mode, bad things happen (read: this manages to unset our collision type)
                        if (!ContextManager.Singleton.EditorMode)
                        {
                            BodyComponent.Enabled = false;
                            StopAnimation();
                            ToggleShadow(false);
                        }
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        _fsm.ChangeState((byte)FootBlimpState.Incoming);
                    }
                    break;
            }
        }

        /// <summary>
        /// The constructor places the blimp one frame width left of InitialPosition and
        /// IncomingCurveZAxisSize above it, then records the move back to InitialPosition. Example:
        /// width 200, InitialPosition (1000, 0, 50), size 300 give a start of (800, 0, 350) and a
        /// delta of (200, 0, -300).
        /// </summary>
        protected void StateIncoming(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        BodyComponent.Enabled = true;
                        BodyComponent.Displacement.ResetSpeed();

                        Visible = true;
                        ToggleShadow(HasShadow);

                        int frameWidth = Animator.GetCurrentFrameRect(false).Width;
                        Vector3 targetPosition = InitialPosition;

                        Position = new Vector3(InitialPosition.X - frameWidth, InitialPosition.Y, InitialPosition.Z + IncomingCurveZAxisSize);

                        // Spawn enemies so registration of the packet just comes in after packet has finished loading
                        if (HasAuthority)
                        {
                            int i = 0;
                            foreach (var spawn in EnemySpawns)
                            {
                                // Anchor point i of the current frame is the passenger's seat,
                                // converted to 3D and added to the blimp position.
                                var anchorPos = Animator.GetAnchorPoint(i, false);
                                SpawnEnemy(i, Position + anchorPos.To3D(), HorizontalFlipped);
                                    i++;
                            }
                        }

                        // Captured after the passengers are spawned at the start position; the
                        // ticks interpolate from here.
                        _movementInitialPosition = Position;
                        _movementTargetPositionDelta = targetPosition - Position;
                        _stateProgress = 0f;
                        break;
                    }
                case FSM.StateStep.Tick:
                    {
                        Assert.Throw(IncomingDuration > 0f, "Invalid IncomingDuration");
                        _stateProgress += deltaTime / IncomingDuration;
                        float movePercX = this.IncomingCurveX.Evaluate(ParisMath.Clamp(_stateProgress, 0f, 1f));
                        float movePercZ = this.IncomingCurveZ.Evaluate(ParisMath.Clamp(_stateProgress, 0f, 1f));
                        // Magnitude times sign equals the delta times the curve value. With delta
                        // (200, 0, -300) and curve values 0.5 and 0.25, the offset is (100, 0,
                        // -75) and the position is (900, 0, 275). Y is never changed.
                        float dxMove = MathF.Abs(_movementTargetPositionDelta.X) * movePercX * MathF.Sign(_movementTargetPositionDelta.X);
                        float dzMove = MathF.Abs(_movementTargetPositionDelta.Z) * movePercZ * MathF.Sign(_movementTargetPositionDelta.Z);
                        Position = _movementInitialPosition + new Vector3(dxMove, 0f, dzMove);

                        // Passengers are re-seated on anchor points only while the move is
                        // unfinished; at progress 1 the state switches to Idle instead.
                        if (_stateProgress >= 1f)
                        {
                            _fsm.ChangeState((byte)EnemyState.Idle);
                        }
                        else
                        {
                            for (int i = 0; i < _spawnedEnemies.Count; ++i)
                            {
                                if (_spawnedEnemies[i] != null)
                                {
                                    var anchorPos = Animator.GetAnchorPoint(i, false);                                    
                                    _spawnedEnemies[i].Position = Position + anchorPos.To3D();
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the same curve interpolation as Incoming, but starts from wherever the blimp is,
        /// which also covers entry from a knockdown fall.
        /// </summary>
        protected void StateOutgoing(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        int frameWidth = Animator.GetCurrentFrameRect(false).Width;
                        // Flies to one frame width beyond InitialPosition on X and rises by
                        // OutgoingCurveZAxisSize from where it is. For example, width 200,
                        // InitialPosition X 1000 and current Z 50 give a target of (1200, Y, 350).
                        Vector3 targetPosition = new Vector3(InitialPosition.X + frameWidth, Position.Y, Position.Z + OutgoingCurveZAxisSize);

                        _movementInitialPosition = Position;
                        _movementTargetPositionDelta = targetPosition - Position;
                        _stateProgress = 0f;
                        break;
                    }
                case FSM.StateStep.Tick:
                    {
                        Assert.Throw(OutgoingDuration > 0f, "Invalid OutgoingDuration");
                        _stateProgress += deltaTime / OutgoingDuration;
                        float movePercX = this.OutgoingCurveX.Evaluate(ParisMath.Clamp(_stateProgress, 0f, 1f));
                        float movePercZ = this.OutgoingCurveZ.Evaluate(ParisMath.Clamp(_stateProgress, 0f, 1f));
                        float dxMove = MathF.Abs(_movementTargetPositionDelta.X) * movePercX * MathF.Sign(_movementTargetPositionDelta.X);
                        float dzMove = MathF.Abs(_movementTargetPositionDelta.Z) * movePercZ * MathF.Sign(_movementTargetPositionDelta.Z);
                        Position = _movementInitialPosition + new Vector3(dxMove, 0f, dzMove);

                        // Every peer leaves the wave at the end of the move, but only the
                        // authority despawns the actor.
                        if (_stateProgress >= 1f)
                        {
                            IsActiveInWave = false;
                            if (HasAuthority)
                            {
                                this.Despawn();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Replaces the normal knockdown fall: the blimp drifts on its displacement with the death
        /// speed settings, then leaves through Outgoing once it is off-screen.
        /// </summary>
        protected override void StateKnockdownFall(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // X limit points against HorizontalValue and Z limit is negative, so the
                        // blimp falls away. With HorizontalValue 1 and defaults the limit is
                        // (-150, 0, 0) and acceleration is (50, 0, 0).
                        BodyComponent.Displacement.MaxSpeed = new Vector3(DeathHorizontalSpeed * -HorizontalValue, 0f, -DeathFallMaxSpeed);
                        BodyComponent.Displacement.Acceleration = new Vector3(DeathHorizontalAcceleration, 0f, DeathFallGravity);
                        PlayAnimation(KOAnim.ID, false);

                        StartPreDeath();

                        break;
                    }
                case FSM.StateStep.Tick:
                    {
                        UpdatePreDeath(deltaTime);

                        // The fall logic waits until the actor is unfrozen and a hit result
                        // exists; until then each tick only updates the pre-death effect.
                        if (!IsFrozen)
                        {
                            if (!_hasStartedHitReaction)
                            {
                                if (_currentHitReceivedResult != null)
                                {
                                    _hasStartedHitReaction = true;
                                }
                            }
                        }

                        if (!_hasStartedHitReaction)
                        {
                            // Don't process
                            break;
                        }

                        // Once off-screen, the authority switches to Outgoing, which captures the
                        // current position as its start.
                        if (!IsVisibleOnScreen)
                        {
                            if (HasAuthority)
                            {
                                _fsm.ChangeState((byte)FootBlimpState.Outgoing);
                            }
                        }

                        break;
                    }
                case FSM.StateStep.PostTick:
                    {
                        // The death is finished in PostTick, after the tick's state logic has run,
                        // and the blimp then stops counting toward its wave.
                        if (IsDead)
                        {
                            EndPreDeath();
                            IsActiveInWave = false;
                        }

                        break;
                    }
            }
        }
    }
}
