/*
 * Spear enemy that adds a long-range charge, a wall bounce and a poke to the FootBasic state
 * machine. From Idle it charges directly, and from Seeking it first lines up on Y in MoveToCharge.
 * Both need the target to be farther than ChargeMinimumDistance and a slot token to be granted. A
 * charge that hits a playfield wall or the camera edge turns into ChargeBounce, then a dizzy
 * pause, then Idle. While idle, roaming or seeking, the spear carries idle-attack damage info.
 * _isRunInCharge marks charges started by DoRunInCharge; it changes camera collision, gravity and
 * token rules, and it is synced through the state packet.
 */
using System.ComponentModel;
using System.IO;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using Paris.Game.System;
using Paris.Game.Combat;
using CalteRia.Scene;
using CalteRia.System;
using Paris.System.FSM;
using Microsoft.Xna.Framework;
using System;
using Paris.Game.Data;
using CalteRia;
using CalteRia.Physic;
using static Paris.System.FSM.FSM;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Enemy with an attack range longer than others.
    /// </summary>
    public class FootSpear : FootBasic
    {
        #region Nested types

        /// <summary>
        /// Notable states in state machine.
        /// </summary>
        public enum FootSpearState
        {
            /// <summary>
            /// These values are cast to byte and used as FSM state ids in ChangeState and
            /// IsInState.
            /// </summary>
            MoveToCharge = 40,
            Charge = 41,
            ChargeBounce = 42,
            PokeAttack = 43,
        }
        #endregion


        #region Fields

        protected const string CATEGORY_CLASS_SPEAR = "Class - Spear";

        /// <summary>
        /// Reset squares this into _chargeMinDistSqr, so a change here only takes effect after the
        /// next Reset. The default of 150 gives 22500.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SPEAR)]
        [Description("")]
        public float ChargeMinimumDistance { get; set; } = 150f;

        /// <summary>
        /// Played once when ChargeBounce starts.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SPEAR)]
        [Description("")]
        public SoundID ChargeBounceSound { get; set; } = new SoundID();

        /// <summary>
        /// In ChargeBounce, Speed pushes the spear back against its facing, and Deceleration
        /// becomes the X acceleration that slows it.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SPEAR)]
        [Description("")]
        public Impulse ChargeBounceDisplacement { get; set; } = new Impulse(200f, 600f);

        /// <summary>
        /// Countdown started once the bounce has slowed down and SpearDizzy plays; when it runs
        /// out, the spear returns to Idle.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SPEAR)]
        [Description("")]
        public float ChargeBounceDizzyDuration { get; set; } = 2f;

        /// <summary>
        /// Used as the current attack by both MoveToCharge and Charge.
        /// </summary>
        protected EnemyAttackStats _chargeAttack;
        /// <summary>
        /// Made current when PokeAttack starts.
        /// </summary>
        protected EnemyAttackStats _pokeAttack;
        /// <summary>
        /// Never started as an attack; only used to build the damage info that SetupSpearAlwaysHurt
        /// assigns in passive states.
        /// </summary>
        protected EnemyAttackStats _idleAttack;


        /// <summary>
        /// Compared against Vector2.DistanceSquared, so no square root is needed for the charge
        /// distance test.
        /// </summary>
        protected float _chargeMinDistSqr;
        /// <summary>
        /// Set by DoRunInCharge and cleared in the Charge destructor. It is written to the packet
        /// so every peer runs the same charge branch.
        /// </summary>
        protected bool _isRunInCharge;
        /// <summary>
        /// True while a run-in charge starts over WALL-flagged ground. Z gravity stays off until
        /// the spear is no longer over the wall.
        /// </summary>
        private bool _delayRunInGravity;

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether this enemy requires a token to attack.
        /// </summary>
        protected override bool NeedsTokenToAttack => base.NeedsTokenToAttack && !_isRunInCharge && !_fsm.IsInState((byte)FootSpearState.PokeAttack);

        /// <summary>
        /// Indicates whether this spear can charge
        /// </summary>
        protected override bool CanCharge => true;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public FootSpear()
        {
            // Class defaults that replace the values set by the base constructor.
            MaxHP = 2;
            RunInOffscreenDistance = 92f;


        }

        #endregion

        #region Methods
        /// <summary>
        /// Initializer
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Do nothing if in editor
            var editorMode = ContextManager.Singleton.EditorMode;
            // In the editor the attack fields are left unassigned, and Reset later reads
            // _meleeAttack.
            if (editorMode)
            {
                return;
            }

            // Each entry is cast to EnemyAttackStats, so the name must resolve to that type.
            _meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootSpearAttack");
            _chargeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootSpearCharge");
            _pokeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootSpearPoke");
            _idleAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootSpearIdle");
        }


        protected override void AddStates()
        {
            // Base call
            base.AddStates();

            // The four spear states are registered after the base states, so ChangeState can reach
            // them by their FootSpearState ids.
            _fsm.AddState(new State(StateMoveToCharge));
            _fsm.AddState(new State(StateCharge));
            _fsm.AddState(new State(StateChargeBounce));
            _fsm.AddState(new State(StatePokeAttack));
        }

        /// <summary>
        /// Reset
        /// </summary>
        public override void Reset()
        {
            // Base call
            base.Reset();
            // The melee attack becomes the default, and attack reach is taken from it, replacing
            // any values the base Reset set.
            _defaultAttack = _meleeAttack;
            _currentAttackReach = GetAttackReach(_meleeAttack);
            _chargeMinDistSqr = ChargeMinimumDistance * ChargeMinimumDistance;
            _isRunInCharge = false;
        }


        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);
            // The base outcome handling runs first. A poke then interrupts whatever state is
            // active, but only when the result has a victim and equals PokeTriggered.
            if (attackResult != null && attackResult.Victim != null && attackResult.Result == (int)AttackResultTypeEx.PokeTriggered)
            {
                _fsm.ChangeState((byte)FootSpearState.PokeAttack);
            }
        }

        /// <summary>
        /// Setup attack to always hurt
        /// </summary>
        private void SetupSpearAlwaysHurt()
        {
            // Without damage authority, _currentAttackDamageInfo is left as it was. Every state
            // that calls this clears the info in its destructor.
            if (HasDamageAuthority)
            {
                _currentAttackDamageInfo = _idleAttack.GenerateDamageInfo(this);
            }
        }


        /// <summary>
        /// Launch the same attack that a RunIn does
        /// </summary>
        public override void DoRunInCharge()
        {
            // The flag must be set before ChangeState, because the Charge constructor reads it to
            // choose the run-in branch.
            _isRunInCharge = true;
            _fsm.ChangeState((byte)FootSpearState.Charge);
            base.DoRunInCharge();
        }
        #endregion


        #region State packet serialization
        /// <summary>
        /// Writes the packet for the simulation.
        /// </summary>
        /// <param name="packetWriter">Packet writer.</param>
        /// <param name="forGameSync">Indicates whether this is a packet for game sync.</param>
        protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
        {
            // Written before the base data; ReadPacketInternal reads it in the same position, so
            // the two orders must stay matched.
            packetWriter.Write(_isRunInCharge);
            // Base call
            base.WritePacketInternal(packetWriter, forGameSync);

        }

        /// <summary>
        /// Reads the packet for the simulation
        /// </summary>
        /// <param name="packetReader">Packet reader.</param>
        /// <param name="forGameSync">Indicates whether this is a packet for game sync.</param>
        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            _isRunInCharge = packetReader.ReadBoolean();
            // Base call
            base.ReadPacketInternal(packetReader, forGameSync);
        }

        #endregion

        #region States

        protected override void StateIdle(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Tick:

                    // RequestSlotToken comes last, so a token is requested only after the other
                    // checks pass. At 200 units from the target, 40000 > 22500 and a charge can
                    // start.
                    if (IsReadyToAttack
                        && CombatRingSlot != null
                        && IsVisibleOnScreen
                        && Vector2.DistanceSquared(Position2D, Target.Position2D) > _chargeMinDistSqr
                        && RequestSlotToken(false))
                    {
                        _fsm.ChangeState((byte)FootSpearState.Charge);
                        // Returning here skips base.StateIdle for this tick, because the state has
                        // already changed.
                        return;
                    }
                    break;

                case StateStep.Constructor:
                    // Idle carries idle-attack damage while active. The destructor drops it before
                    // the base handler runs its own teardown.
                    SetupSpearAlwaysHurt();
                    break;

                case StateStep.Destructor:
                    _currentAttackDamageInfo = null;
                    break;
            }
            base.StateIdle(stateStep, deltaTime);
        }


        protected override void StateRoaming(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    SetupSpearAlwaysHurt();
                    break;

                case StateStep.Destructor:
                    _currentAttackDamageInfo = null;
                    break;
            }
            base.StateRoaming(stateStep, deltaTime);
        }

        protected override void StateSeeking(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Tick:
                    // Unlike Idle, this skips when the FSM already changed this tick and checks
                    // Target for null. It goes to MoveToCharge to align on Y before charging.
                    if (!_fsm.HasChanged
                        && IsReadyToAttack
                        && Target != null
                        && CombatRingSlot != null
                        && IsVisibleOnScreen
                        && Vector2.DistanceSquared(Position2D, Target.Position2D) > _chargeMinDistSqr
                        && RequestSlotToken(false))
                    {
                        _fsm.ChangeState((byte)FootSpearState.MoveToCharge);
                        return;
                    }
                    break;

                case StateStep.Constructor:
                    SetupSpearAlwaysHurt();
                    break;

                case StateStep.Destructor:
                    _currentAttackDamageInfo = null;
                    break;
            }

            base.StateSeeking(stateStep, deltaTime);
        }

        protected void StateMoveToCharge(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    CurrentEnemyAttack = _chargeAttack;
                    SetupSpearAlwaysHurt();
                    // Assumes an interruption. Only reaching Charge through the depth check clears
                    // the flag, so any other exit stops the attack in the destructor.
                    _wasStateInterrupted = true;

                    break;

                case StateStep.Tick:

                    // Losing the target (null, dead or KO) ends the attack instead of continuing
                    // the approach.
                    if (Target == null || Target.IsDead || Target.IsInStateKO)
                    {
                        OnAttackEnd();
                        return;
                    }

                    var yDistToTarget = Target.Position.Y - Position.Y;
                    Face(Target);

                    // Do not walk over a wall
                    if (!HasFlyingVehicle)
                    {
                        // The offset multiplies componentwise to (0, 8·sign), probing 8 units
                        // toward the target on Y. If yDistToTarget is 0, it probes the current
                        // position.
                        var heigthInfo = Scene.Playfield.GetHeightAtPos(Position2D + Vector2.UnitY * 8f * Vector2.UnitY * Math.Sign(yDistToTarget));
                        if (heigthInfo != null && heigthInfo.Flag.HasFlag(PlayfieldFlag.WALL))
                        {
                            _fsm.ChangeState((byte)EnemyState.Idle);
                            return;
                        }
                    }

                    // Moves only along Y, at walk speed scaled by the current movement factor. X
                    // alignment is left to the charge itself.
                    MoveInDirection(Vector2.UnitY * Math.Sign(yDistToTarget), WalkSpeed * CurrentMovementSpeedFactor, WalkAcceleration * CurrentMovementSpeedFactor);
                    // Once the Y gap fits the charge's Depth range, the flag is cleared so the
                    // destructor only drops the damage info and leaves the attack running.
                    if (CurrentAttack.Depth.IsWithin(yDistToTarget))
                    {
                        _wasStateInterrupted = false;
                        _fsm.ChangeState((byte)FootSpearState.Charge);
                    }

                    break;

                case StateStep.Destructor:
                    if (_wasStateInterrupted)
                    {
                        StopAttack(false);
                    }
                    else
                    {
                        _currentAttackDamageInfo = null;
                    }

                    break;
            }
        }

        protected void StateCharge(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    // Custom charge volume
                    CurrentEnemyAttack = _chargeAttack;
                    // The max-speed vector is replaced with a Z-only gravity cap. X boundary
                    // collision and passive playfield speed are switched off; the destructor
                    // restores both.
                    BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                    BodyComponent.CollideWithBoundaryX = false;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
                    if (_isRunInCharge)
                    {
                        // A run-in charge starts without camera collision so it can cross in from
                        // off screen. Tick adds the flag back once the spear is fully visible.
                        BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
                    }
                    if (!_isRunInCharge)
                    {
                        Face(Target);
                    }
                    else
                    {
                        // A run-in charge keeps its current facing instead of turning to the
                        // target. If it starts over WALL ground, Z acceleration and the Z cap are
                        // zeroed so it does not drop.
                        var heigthInfo = Scene2d.Active.Playfield.GetHeightAtPos(Position2D);
                        _delayRunInGravity = heigthInfo.Flag.HasFlag(PlayfieldFlag.WALL);
                        if (_delayRunInGravity)
                        {
                            this.BodyComponent.Displacement.Acceleration = this.BodyComponent.Displacement.Acceleration.WithZ(0);
                            this.BodyComponent.Displacement.MaxSpeed = this.BodyComponent.Displacement.MaxSpeed.WithZ(0);
                        }
                    }

                    // A normal charge plays the attack's start animation and only moves after it
                    // finishes. A run-in charge jumps straight to the loop animation and moves at
                    // once.
                    StartAttack(CurrentAttack, Character.HomingDataType.Normal, true);
                    if (_isRunInCharge)
                    {
                        PlayAnimation(CurrentAttack.AnimLoop, false);
                    }
                    _attackLoopTimer = null;
                    break;

                case StateStep.Tick:

                    // Re-probes the ground each tick and gives gravity back as soon as the spear
                    // is no longer over a WALL cell.
                    if (_delayRunInGravity)
                    {
                        var heigthInfo = Scene2d.Active.Playfield.GetHeightAtPos(Position2D);
                        _delayRunInGravity = heigthInfo.Flag.HasFlag(PlayfieldFlag.WALL);
                        if (!_delayRunInGravity)
                        {
                            this.BodyComponent.Displacement.Acceleration = this.BodyComponent.Displacement.Acceleration.WithZ(GravityAcceleration);
                            this.BodyComponent.Displacement.MaxSpeed = this.BodyComponent.Displacement.MaxSpeed.WithZ(GravityMaxSpeed);
                        }
                    }
                    // Runs in the facing direction given by HorizontalValue.
                    if ((Animator.Finished && Animator.CurrentAnimationName == CurrentAttack.Anim) || _isRunInCharge)
                    {
                        MoveInDirection(Vector2.UnitX * HorizontalValue, RunSpeed, RunAcceleration);
                    }

                    UpdateAttack(deltaTime);

                    // Stop at walls and only counter with player's speed
                    if (HasAuthority)
                    {
                        // Check is back on screen
                        if (!BodyComponent.CollisionMask.HasFlag(CollisionFlag.CAMERA))
                        {
                            // Camera collision is restored only when the spear is fully on screen;
                            // until then no bounce check runs.
                            if (IsFullyOnScreen)
                            {
                                BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                            }
                        }
                        else if (BodyComponent.HasCollidedWithPlayfieldOnX
                                || (BodyComponent.CameraCollision.X != 0 && Math.Sign(BodyComponent.CameraCollision.X) != HorizontalValue))
                        {
                            _fsm.ChangeState((byte)FootSpearState.ChargeBounce);
                        }
                    }

                    break;

                case StateStep.Destructor:
                    // Outside Survival, the authority removes camera collision; in Survival, every
                    // peer adds it. A non-authority peer outside Survival keeps its current mask.
                    if (HasAuthority && GameInfo.Singleton.GameMode != GameMode.Survival)
                    {
                        BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
                    }
                    else if (GameInfo.Singleton.GameMode == GameMode.Survival)
                    {
                        BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                    }
                    BodyComponent.CollideWithBoundaryX = true;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
                    StopAttack(false);
                    // Cleared here so the next charge behaves as a normal one unless DoRunInCharge
                    // sets the flag again.
                    _isRunInCharge = false;
                    break;
            }
        }

        protected void StateChargeBounce(StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case StateStep.Constructor:
                    AudioManager.Singleton.PlaySound(ChargeBounceSound);
                    PlayAnimation("SpearBounce");
                    // Knocks the spear back against its facing and zeroes the X speed cap. The
                    // Deceleration is applied as X acceleration.
                    this.BodyComponent.Displacement.Speed = new Vector3(ChargeBounceDisplacement.Speed * -HorizontalValue, 0, 0);
                    this.BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                    this.BodyComponent.Displacement.Acceleration = new Vector3(ChargeBounceDisplacement.Deceleration, 0, GravityAcceleration);
                    // Set to 0 so the dizzy countdown stays inactive until the bounce slows down.
                    _localTimer = 0f;

                    break;

                case StateStep.Tick:

                    // Fires once, because switching to SpearDizzy makes the animation check false
                    // on later ticks. The threshold is 10 units of X speed.
                    if (Math.Abs(this.BodyComponent.Displacement.Speed.X) < 10 && Animator.CurrentAnimationName == "SpearBounce")
                    {
                        PlayAnimation("SpearDizzy");
                        _localTimer = ChargeBounceDizzyDuration;
                    }

                    if (_localTimer > 0)
                    {
                        _localTimer -= deltaTime;
                        if (_localTimer <= 0)
                        {
                            // The normal attack cooldown applies before Idle, which delays the
                            // next charge.
                            ApplyNormalAttackCooldown();
                            _fsm.ChangeState((byte)EnemyState.Idle);
                        }
                    }

                    break;

            }
        }

        protected void StatePokeAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Set before BaseStateAttack runs, so the shared attack logic starts the poke
                    // rather than the previous attack.
                    CurrentEnemyAttack = _pokeAttack;
                    break;

                case FSM.StateStep.Tick:
                    break;

                case FSM.StateStep.Destructor:
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Render:
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:

                    // Runs after BaseStateAttack's constructor. It takes equipment anchor 0,
                    // mirrors it to the facing, and offsets it from Position to place the hit
                    // effect.
                    var getAnchorPoint = _equipmentAnimator.GetAnchorPoint(0);

                    //Determine hitvfx position
                    Vector3 pos = Position + ParisMath.InvertFacing(ParisMath.To3D(getAnchorPoint), this.IsFacingRight);

                    // Spawns a pooled hit effect 0.1 units higher on Y, plays the slice animation
                    // and matches the spear's horizontal flip.
                    var fxActive = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HitVFXPath, pos.WithY(pos.Y + 0.1f), false, false, true);
                    fxActive.PlayAnimation("Horizontalslicefx", false);
                    fxActive.HorizontalFlipped = HorizontalFlipped;
                    break;
            }
        }

        #endregion
    }
}
