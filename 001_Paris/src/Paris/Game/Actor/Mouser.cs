/*
 * Drives an enemy that hops toward seek destinations, charges along its facing at targets beyond a
 * minimum distance, bite-jumps at close targets, and can hop in from offscreen. It adds Charge and
 * HopIn states to the inherited state machine and overrides Idle, Seeking and bite-grab recovery.
 * HandleSeekMovement runs the hop cycle that both Seeking and HopIn use. A pair of flags lets a
 * RunInCharge spawn charge exactly once without a token, and one of these flags is carried in
 * network packets. Reset precomputes squared distances that the state ticks compare against.
 */
namespace Paris.Game.Actor;


using global::System;
using global::System.ComponentModel;
using global::System.IO;
using Microsoft.Xna.Framework;
using Game.System;
using Game.Combat;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Physic;
using CalteRia.Scene;
using FSM = global::Paris.System.FSM;

public class Mouser : JumperGrabber
{
    protected const string CATEGORY_CLASS_MOUSER = "Class - Mouser";

    /// <summary>
    /// These values are cast to byte for the state machine, so they share that ID space with the
    /// inherited states such as Idle and Seeking.
    /// </summary>
    public enum MouserState {
        Charge = 42,
        HopIn = 43,
        Custom = 44
    }

    /// <summary>
    /// Loaded in Init outside editor mode. OnAttackOutcome compares CurrentAttack against it to
    /// recognise a charge hit.
    /// </summary>
    protected EnemyAttackStats _chargeAttack;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOUSER)]
    [Description("")]
    public float ChargeMinimumDistance { get; set; } = 180f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOUSER)]
    [Description("")]
    public float ChargeBiteJumpDistance { get; set; } = 64f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_MOUSER)]
    [Description("")]
    public float ChargeBiteJumpVerticalSpeed { get; set; } = 250f;
    
    /// <summary>
    /// Squared in Reset so that DistanceSquared can be compared without a square root. With the
    /// defaults, 180 gives 32400 and 64 gives 4096. Property changes only take effect at the next
    /// Reset.
    /// </summary>
    protected float _chargeMinDistSqr;
    protected float _chargeBiteJumpMinDistSqr;

    protected float _hopInInitialPositionX;
    protected bool _hopInInitialFacingRight;
    
    /// <summary>
    /// When true, landing from a hop resets the seek destination to the current position, so each
    /// Seeking hop ends after one landing. HopIn clears this flag so the mouser keeps hopping
    /// toward its destination.
    /// </summary>
    protected bool _seekDestinationResetOnLand;
    
    /// <summary>
    /// True while a run-in charge is in progress. It exempts the charge from needing a token and
    /// makes the Charge state skip facing the target.
    /// </summary>
    protected bool _isRunInCharge;
    protected bool _hasDoneRunInCharge;
    /// <summary>
    /// The &amp;&amp; binds tighter than ||. An unfinished run-in charge therefore qualifies on its
    /// own; otherwise every ordinary readiness condition must hold.
    /// </summary>
    protected override bool CanCharge =>
            Strategy == EnemySpawn.SpawnStrategy.RunInCharge && !_hasDoneRunInCharge ||
            (IsVisibleOnScreen && IsOnGround && IsReadyToAttack && Target != null && CombatRingSlot != null);
    protected override bool NeedsTokenToAttack => base.NeedsTokenToAttack && !_isRunInCharge;

    public Mouser() {
        RunInOffscreenDistance = 30;
    }

    public override void Init() {
        base.Init();

        // In editor mode these attacks are not looked up.
        if (!ContextManager.Singleton.EditorMode) {
            _meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("MouserAttack");
            _chargeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("MouserCharge");
            _grabAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("MouserGrab");   
        }
    }

    protected override void AddStates() {
        base.AddStates();

        _fsm.AddState(StateCharge);
        _fsm.AddState(StateHopIn);
    }

    public override void Reset() {
        base.Reset();

        _chargeMinDistSqr = ChargeMinimumDistance * ChargeMinimumDistance;
        _chargeBiteJumpMinDistSqr = ChargeBiteJumpDistance * ChargeBiteJumpDistance;
        _seekDestinationResetOnLand = true;
        _isRunInCharge = false;
        _hasDoneRunInCharge = false;
    }

    public override void Tick(float deltaTime) {
        base.Tick(deltaTime);

        // Handle offscreen death
        if (Creator != null && !Creator.Active && !IsVisibleOnScreen && !IsInStateKO) {
            Kill();
        }
    }

    /// <summary>
    /// The flags are set before ChangeState because the Charge constructor reads _isRunInCharge to
    /// decide on facing and the looping animation.
    /// </summary>
    public override void DoRunInCharge() {
        _hasDoneRunInCharge = false;
        _isRunInCharge = true;
        _fsm.ChangeState((byte)MouserState.Charge);

        base.DoRunInCharge();
    }

    /// <summary>
    /// Runs one hop cycle driven by the current animation: Idle waits out _localTimer, then
    /// JumpAntic, then JumpUp with upward speed, then JumpPeak, then JumpDown, then JumpImpact on
    /// landing, then back to Idle with the timer reset to JumpDelay. It returns the unit direction
    /// to the destination, or zero when there is none.
    /// </summary>
    protected override Vector2 HandleSeekMovement(float deltaTime) {
        if (!_seekDestination.HasValue) {
            return Vector2.Zero;
        }

        Vector2 direction = ParisMath.NormalizedOrZero(_seekDestination.Value - Position2D);

        _localTimer -= deltaTime;

        // A hop starts only from the idle animation after the delay expires. Speed is zeroed and
        // the facing is set toward the destination.
        if (_localTimer < 0 && Animator.CurrentAnimationName == GetIdleAnim()) // Jump!
        {
            BodyComponent.Displacement.Speed = Vector3.Zero;
            BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
            BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
            HorizontalFlipped = direction.X < 0;

            PlayAnimation("JumpAntic");
            return direction;
        }
        
        // Any airborne animation seen while grounded counts as a landing. JumpAntic and JumpImpact
        // are excluded because they play on the ground.
        if (IsOnGround && Animator.CurrentAnimationName != GetIdleAnim() && Animator.CurrentAnimationName != "JumpAntic" && Animator.CurrentAnimationName != "JumpImpact") {
            BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
            PlayAnimation("JumpImpact");

            SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters", -0.1f);
        }

        if (Animator.Finished) {
            if (Animator.CurrentAnimationName == "JumpAntic") {
                // Horizontal speed is applied only when the antic finishes, so the wind-up plays
                // in place.
                MoveInDirection(direction, WalkSpeed, 0, true);
                BodyComponent.Displacement.Speed = ParisMath.WithZ(BodyComponent.Displacement.Speed, JumpVerticalSpeed);

                PlayAnimation("JumpUp");
            }
            else if (Animator.CurrentAnimationName == "JumpImpact") {
                PlayAnimation(GetIdleAnim());
                _localTimer = JumpDelay;

                if (_seekDestinationResetOnLand) {
                    SetSeekDestination(Position2D);
                }
            }
        }
        else if (
            Animator.CurrentAnimationName == "JumpUp" &&
            BodyComponent.Displacement.Speed.Z < JumpPeakRequiredSpeed
            ) {
            PlayAnimation("JumpPeak");
        }
        else if (
            Animator.CurrentAnimationName == "JumpPeak" && BodyComponent.Displacement.Speed.Z < -JumpPeakRequiredSpeed) {
            PlayAnimation("JumpDown");
        }

        return direction;
    }
    
    public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex) {
        base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

        // Only a confirmed hit from the charge attack, on a player who has authority and can
        // currently be grabbed, turns into a bite grab.
        if (attackResult != null && attackResult.Victim != null && attackResult.Result == (int)global::CalteRia.Damage.AttackResultType.Hit && CurrentAttack == _chargeAttack) {
            Player player = attackResult.Victim as Player;
            if (player != null && player.HasAuthority && player.CanCurrentlyBeGrabbed) {
                StartBiteGrab();
            }
        }
    }

    public override void ForceSpawn() {
        base.ForceSpawn();

        InstanceRenderPriority = new RenderPriorityID();
        HasShadow = true;
    }

    public void DoHopIn() {
        _fsm.ChangeState((byte)MouserState.HopIn);
    }

    protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync) {
        // Written ahead of the base data, and ReadPacketInternal reads it in the same order, so
        // the two must change together.
        packetWriter.Write(_isRunInCharge);

        base.WritePacketInternal(packetWriter, forGameSync);
    }

    protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync) {
        _isRunInCharge = packetReader.ReadBoolean();

        base.ReadPacketInternal(packetReader, forGameSync);
    }

    // *** STATES ***

    protected override void StateIdle(FSM.FSM.StateStep stateStep, float deltaTime) {
        switch (stateStep) {
            case FSM.FSM.StateStep.Tick: {
                // Idle waits until a combat ring slot is obtained, then switches to Seeking. The
                // base Idle logic still runs afterward.
                if (HasAuthority && CombatRingSlot == null) {
                    CheckCombatRingSlot(deltaTime);
                }
                if (HasAuthority && CombatRingSlot != null) {
                    _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
                }
            }
            break;
        }

        base.StateIdle(stateStep, deltaTime);
    }

    protected override void StateSeeking(FSM.FSM.StateStep stateStep, float deltaTime) {
        switch (stateStep) {
            case FSM.FSM.StateStep.Constructor: {
                _seekDestinationResetOnLand = true;
                break;
            }
            case FSM.FSM.StateStep.Tick: {
                if (HasAuthority && CanCharge) {
                    // True when the target is farther than the minimum. For example, at 200 units,
                    // 40000 > 32400, so the mouser may charge.
                    bool isTargetInChargeRange = Vector2.DistanceSquared(Position2D, Target.Position2D) > _chargeMinDistSqr;
                    if (isTargetInChargeRange) {
                        float relativeDepthToTarget = Target.Position.Y - Position.Y;

                        if (_chargeAttack.Depth.IsWithin(relativeDepthToTarget)) {
                            // Short-circuits, so a token is requested only when one is needed. A
                            // refused request leaves the mouser seeking.
                            if (!NeedsTokenToAttack || RequestSlotToken()) {
                                _fsm.ChangeState((byte)MouserState.Charge);
                                // Returning here skips base.StateSeeking for this tick.
                                return;
                            }
                        }
                    }
                }
            }
            break;
        }

        base.StateSeeking(stateStep, deltaTime);
    }

    /// <summary>
    /// Runs along the current facing at RunSpeed, bite-jumps when the target is close and in depth
    /// range, and ends on landing, on the end animation, or on hitting a wall or camera edge.
    /// </summary>
    protected virtual void StateCharge(FSM.FSM.StateStep stateStep, float deltaTime) {
        switch (stateStep) {
            case FSM.FSM.StateStep.Constructor: {
                CurrentEnemyAttack = _chargeAttack;
                BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
                if (!_isRunInCharge) {
                    Face(Target);
                }
                StartAttack(CurrentAttack);

                if (_isRunInCharge) {
                    PlayAnimation(CurrentAttack.AnimLoop);
                }

                _attackLoopTimer = null;
            }
            break;
            case FSM.FSM.StateStep.Tick: {
                // Movement waits for the attack's opening animation to finish or be replaced,
                // except during a run-in charge, which moves at once.
                if (Animator.CurrentAnimationName != CurrentAttack.Anim || Animator.Finished || _isRunInCharge) {
                    MoveInDirection(Vector2.UnitX * HorizontalValue, RunSpeed, RunAcceleration, true);
                }
                UpdateAttack(deltaTime);
            
                // Check for nearby players to bite jump at
                if (_isRunInCharge) {
                    // Every player in range is set as the target in turn, so the last one
                    // enumerated wins.
                    foreach (IPlayer iPlayer in Scene.Players.Values) {
                        Player player = (Player)iPlayer;
                        if (player.Active && player.CanBeAttacked && Vector2.DistanceSquared(Position2D, player.Position2D) < _chargeBiteJumpMinDistSqr) {
                            SetTarget(player, true);
                        }
                    }
                }
            
                // Check for bite jump
                if (Target != null && Animator.CurrentAnimationName == "Charge" && IsFacing(Target)) {
                    if (Vector2.DistanceSquared(Position2D, Target.Position2D) < _chargeBiteJumpMinDistSqr) {
                        float relativeDepthToTarget = Target.Position.Y - Position.Y;
                        if (CurrentAttack.Depth.IsWithin(relativeDepthToTarget)) {
                            BodyComponent.Displacement.Speed = ParisMath.WithZ(
                                BodyComponent.Displacement.Speed, ChargeBiteJumpVerticalSpeed);
                            PlayAnimation("ChargeBite");
                            return;
                        }
                    }
                }
            
                // Handle bite jump states
                if (Animator.CurrentAnimationName == "ChargeBite") {
                    // With no vertical speed the mouser never leaves the ground. The animation is
                    // then allowed to finish into ChargeEnd instead of landing at once.
                    if (IsOnGround && ChargeBiteJumpVerticalSpeed > 0) {
                        BodyComponent.Displacement.MaxSpeed = 
                            new Vector3(0, 0, GravityMaxSpeed);
                        PlayAnimation("JumpImpact");
                        SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters", -0.1f);
                    }
                    else if (Animator.Finished) {
                        BodyComponent.Displacement.MaxSpeed = 
                            new Vector3(0, 0, GravityMaxSpeed);
                        PlayAnimation("ChargeEnd");
                    }
                }
                else if (Animator.Finished && (
                             Animator.CurrentAnimationName == "JumpImpact" || 
                             Animator.CurrentAnimationName == "ChargeEnd")
                             ) {
                    OnAttackEnd();
                    return;
                }
            
                // Colliding with wall or camera bounds
                if (BodyComponent.HasCollidedWithPlayfieldOnX ||
                    BodyComponent.CameraCollision.X != 0 &&
                    Math.Sign(BodyComponent.CameraCollision.X) != HorizontalValue) {
                    OnAttackEnd();
                    return;
                }
            }
            break;
            case FSM.FSM.StateStep.Destructor: {
                // Restores gravity-only displacement and passive playfield speed. A finished
                // run-in charge is marked done so that CanCharge stops granting it.
                BodyComponent.Displacement.Speed = Vector3.Zero;
                BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;

                StopAttack(false);

                if (_isRunInCharge) {
                    _isRunInCharge = false;
                    _hasDoneRunInCharge = true;
                }
            }
            break;
        }
    }

    protected override void StateBiteGrabRecovery(FSM.FSM.StateStep stateStep, float deltaTime) {
        // The base logic runs first. The constructor then moves the mouser to the target's
        // bite-end position and out of any walls.
        base.StateBiteGrabRecovery(stateStep, deltaTime);

        switch (stateStep) {
            case FSM.FSM.StateStep.Constructor: {
                if (Target != null) {
                    Position = Target.SmallBiteEndGrabPosition;
                    RepositionOutsideWalls(Target);
                }
            }
            break;
        }
    }

    protected void StateHopIn(FSM.FSM.StateStep stateStep, float deltaTime) {
        switch (stateStep) {
            case FSM.FSM.StateStep.Constructor: {
                // Keeps the destination across landings so the mouser hops all the way in.
                _seekDestinationResetOnLand = false;
                
                PlayAnimation(GetIdleAnim());
                ToggleShadow(HasShadow);

                GameCamera2d camera = Scene?.CurrentCamera;
                if (camera != null) {
                    Rectangle cameraBounds = camera.GetScreenZone();

                    RepositionForRunIn();
                    // A positive per-instance distance overrides the class value.
                    float runInDistance = RunInDistanceInstance > 0 ? RunInDistanceInstance : RunInDistance;
                    // The destination is measured inward from the camera edge behind the facing.
                    // For example, facing right with the left edge at 0 and a distance of 100
                    // gives X = 100.
                    SetSeekDestination(ParisMath.ToVector2(ParisMath.WithX(Position, IsFacingRight ? cameraBounds.Left + runInDistance : cameraBounds.Right - runInDistance)));
                    _hopInInitialPositionX = Position.X;
                    _hopInInitialFacingRight = IsFacingRight;
                }
                
                BodyComponent.Enabled = true;
                BodyComponent.Displacement.Speed = Vector3.Zero;
                BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);

                // Boundary and camera collisions are disabled so the mouser can enter from outside
                // the view. The destructor restores them.
                BodyComponent.CollideWithBoundaryX = false;
                BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
                
                if (HasAuthority) {
                    SetTarget(null, true);
                }
            }
            break;
            case FSM.FSM.StateStep.Tick: {
                Vector2 direction = HandleSeekMovement(deltaTime);

                if (!_seekDestination.HasValue) {
                    return;
                }

                // True once the mouser has moved past its starting X in the direction it faced
                // when HopIn began.
                bool hasMovedOffscreen =
                    (_hopInInitialFacingRight && Position.X > _hopInInitialPositionX) ||
                    (!_hopInInitialFacingRight && Position.X < _hopInInitialPositionX);

                // Also waits for the idle animation, so the current hop lands before the state
                // ends.
                if (!hasMovedOffscreen || Animator.CurrentAnimationName != GetIdleAnim()) {
                    return;
                }

                // Only the authority changes state. Other instances just resume idle movement
                // locally.
                if (HasAuthority) {
                    _fsm.ChangeState((byte)EnemyState.Idle);
                }
                else {
                    StartIdleMovement();
                    PlayAnimation(GetIdleAnim());
                }
            }
            break;
            case FSM.FSM.StateStep.Destructor: {
                BodyComponent.CollideWithBoundaryX = true;
                BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
            }
            break;
        }
    }
}
