/*
 * An enemy that adds a charge attack and, at rank 2 or above, a teleport escape to the base spawn
 * behavior. Init loads the attack stats outside editor mode and builds a Teleporter. Reset makes
 * the melee attack the default, caches the squared charge distance and arms the first teleport
 * timer, and Tick advances the teleporter every frame. Idle and Seeking first try a charge when
 * the target is far enough, and otherwise check whether to teleport. A charge runs Charge, then
 * ChargeRecovery, then Idle, while a teleport runs TeleportOut, TeleportWait and TeleportIn, then
 * Roaming.
 */
using Engine = CalteRia;
using Microsoft.Xna.Framework;
using Paris.System.FSM;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.System;
using Paris.Game.Actor.Movement;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Types;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.Game.Actor.Movement;
using System;
using System.ComponentModel;
using System.IO;
using Character = Paris.Game.Actor.Character;

namespace Paris.Game.Actor;

public class StoneWarrior : EnemySpawn
{
    protected const string CATEGORY_CLASS_STONEWARRIOR = "Class - StoneWarrior";
    /// <summary>
    /// Stats used by StateCharge. Init loads them only outside editor mode, so in the editor this
    /// stays null.
    /// </summary>
    protected EnemyAttackStats _chargeAttack = null;
    /// <summary>
    /// Squared copy of ChargeMinimumDistance, refreshed in Reset, so TryRangedAttack can compare
    /// against Vector2.DistanceSquared directly; the default 128 gives 16384.
    /// </summary>
    protected float _chargeMinDistSqr = default;
    /// <summary>
    /// True for charges started through DoRunInCharge or DoCharge. Such a charge runs along the
    /// facing direction instead of toward the target, starts without player collision and skips the
    /// attack token. It is cleared in Reset and when Charge exits, and it is sent in every packet.
    /// </summary>
    protected bool _isRunInCharge = default;
    /// <summary>
    /// Created in Init and used unconditionally by Reset and Tick; it owns the teleport timer and
    /// the per-step teleport logic.
    /// </summary>
    protected Teleporter _teleporter = default;

    /// <summary>
    /// A run-in charge drops the token requirement that the base class otherwise applies.
    /// </summary>
    protected override bool NeedsTokenToAttack { get { return base.NeedsTokenToAttack && !_isRunInCharge; } }
    /// <summary>
    /// The attack cooldown does not advance while the Charge state is active.
    /// </summary>
    protected override bool CanProcessAttackCooldown => base.CanProcessAttackCooldown && !_fsm.IsInState((byte)StoneWarriorState.Charge);
    protected override bool BuzzOnAttackNotReady => false;
    protected override bool ShouldFaceSeekMovement => false;
    protected override bool CanWallSplat => false;
    protected override bool CanStepJump => false;
    protected override bool CanCharge => true;
    /// <summary>
    /// The target must be strictly farther than this before TryRangedAttack starts a charge.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_STONEWARRIOR)]
    [Description("")]
    public float ChargeMinimumDistance { get; set; } = 128;

    /// <summary>
    /// StateCharge clamps a targeted charge direction to this many degrees above or below
    /// horizontal.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_STONEWARRIOR)]
    [Description("Maximum diagonal charge angle from straight-ahead, in degrees.")]
    public float ChargeMaxAngle { get; set; } = 45;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_STONEWARRIOR)]
    [Description("Time it takes StoneWarrior to stop after passing the player when charging.")]
    public float ChargeStopDelay { get; set; } = 0.5f;

    /// <summary>
    /// Reset picks a random value from this range as the first teleport delay.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_STONEWARRIOR)]
    [Description("Survival: teleport")]
    public Engine.Types.Range TeleportCooldownInitial { get; set; } = new(2, 3);

    /// <summary>
    /// A new value is picked from this range each time TeleportIn exits.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_STONEWARRIOR)]
    [Description("Survival: teleport")]
    public Engine.Types.Range TeleportCooldown { get; set; } = new(3, 4);

    /// <summary>
    /// Passed by value to Teleporter.Setup in Init, so changes made after Init do not reach an
    /// existing teleporter.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_STONEWARRIOR)]
    [Description("Survival: teleport")]
    public float TeleportInDelay { get; set; } = 1;

    /// <summary>
    /// The values start at EnemyState.Custom so they follow the base states. The trailing Custom
    /// lets subclasses keep numbering; the grenadier does this.
    /// </summary>
    protected enum StoneWarriorState
    {
        Charge = EnemyState.Custom,
        ChargeRecovery,
        TeleportOut,
        TeleportWait,
        TeleportIn,
        Custom
    }

    public StoneWarrior()
    {
        // Class defaults: 10 HP, no grabbing or being grabbed, and no knockdown bounce.
        MaxHP = 10;

        AlwaysFaceTargetDist = -1;

        CanGrab = false;
        CanAcquireGrabSlot = false;
        CanBeGrabbed = false;
        CanBeGrabbedWhenSpawning = false;
        CanKnockdownBounce = false;
    }

    public override void Init()
    {
        base.Init();

        // In editor mode these lookups are skipped and the attack fields keep whatever they held
        // before.
        if (!ContextManager.Singleton.EditorMode)
        {
            _meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("StoneWarriorPunch");
            _attackFinisher = (EnemyAttackStats)AttackList.Singleton.GetAttack("StoneWarriorPunchFinisher");
            _chargeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("StoneWarriorCharge");
        }

        // Created even in editor mode, because Reset and Tick use it without a null check.
        _teleporter = new Teleporter(this);
        _teleporter.Setup(TeleportInDelay, new("Teleportout"), new("Teleportin"), false);
    }

    public override void Reset()
    {
        base.Reset();

        // Melee becomes the default again, and reach is computed from it. A subclass may replace
        // _defaultAttack after this call, but the reach stays the one computed here.
        _defaultAttack = _meleeAttack;
        _currentAttackReach = GetAttackReach(_defaultAttack);

        _chargeMinDistSqr = ChargeMinimumDistance * ChargeMinimumDistance;

        _isRunInCharge = false;

        _teleporter.Reset();
        // The first teleport waits a random time from TeleportCooldownInitial, for example between
        // 2 and 3 seconds with the defaults.
        _teleporter.SetTimer(TeleportCooldownInitial.GetRandomFloat());
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);
        // The teleporter ticks after the base logic on every frame, whatever the current state.
        _teleporter.Tick(deltaTime);
    }

    protected override void AddStates()
    {
        base.AddStates();
        _fsm.AddState(new FSM.State(StateCharge));
        _fsm.AddState(new FSM.State(StateChargeRecovery));
        _fsm.AddState(new FSM.State(StateTeleportOut));
        _fsm.AddState(new FSM.State(StateTeleportWait));
        _fsm.AddState(new FSM.State(StateTeleportIn));
    }

    public override bool CanNetworkChangeToState(byte newState)
    {
        // TeleportIn will end on its own next update, no need to send network packet for this
        if (_fsm.CurrentState == (byte)StoneWarriorState.TeleportIn && newState == (byte)EnemySpawnCombatState.Roaming)
        {
            return false;
        }

        return base.CanNetworkChangeToState(newState);
    }

    protected override void OnHurtEnd()
    {
        base.OnHurtEnd();

        // Only the authority adjusts the timer, and only while not KO, passing 0.5 seconds to
        // SetMinimumTimer when a hurt reaction ends.
        if (!IsKO && HasAuthority)
        {
            _teleporter.SetMinimumTimer(0.5f);
        }
    }

    protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
    {
        // The write order is charge flag, position flag, optional position, then base data.
        // ReadPacketInternal must read them in exactly this order.
        packetWriter.Write(_isRunInCharge);

        // The position is included only during TeleportIn, so remote copies place the warrior
        // where it reappears.
        bool hasSyncedPosition = _fsm.IsInState((byte)StoneWarriorState.TeleportIn);
        packetWriter.Write(hasSyncedPosition);
        if (hasSyncedPosition)
        {
            NetworkHelper.Write(packetWriter, Position);
        }

        base.WritePacketInternal(packetWriter, forGameSync);
    }

    protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
    {
        _isRunInCharge = packetReader.ReadBoolean();

        bool hasSyncedPosition = packetReader.ReadBoolean();
        if (hasSyncedPosition)
        {
            // The position is applied before the base data is read.
            Position = NetworkHelper.ReadVector3(packetReader);
        }

        base.ReadPacketInternal(packetReader, forGameSync);
    }

    protected override string GetJumpPeakAnim()
    {
        // Spawning from a lava pit uses lava-specific jump peak and landing animations.
        if (Strategy == SpawnStrategy.StoneWarriorJumpFromPit)
        {
            return "Spawnfromlava";
        }
        return base.GetJumpPeakAnim();
    }

    protected override string GetLandAnim()
    {
        if (Strategy == SpawnStrategy.StoneWarriorJumpFromPit)
        {
            return "Spawnlandfromlava";
        }
        return base.GetLandAnim();
    }

    public override void DoRunInCharge()
    {
        // The flag is set before the state change so the Charge constructor treats this charge as
        // a run-in.
        _isRunInCharge = true;
        _fsm.ChangeState((byte)StoneWarriorState.Charge);
        base.DoRunInCharge();
    }

    protected override void DoCharge()
    {
        base.DoCharge();
        _isRunInCharge = true;
        _fsm.ChangeState((byte)StoneWarriorState.Charge);
    }

    /// <summary>
    /// Starts a targeted charge, leaving _isRunInCharge unchanged, when the warrior is ready, holds
    /// a ring slot, is on screen, the target is beyond ChargeMinimumDistance and a slot token is
    /// granted. It returns true only when it changed state.
    /// </summary>
    protected virtual bool TryRangedAttack()
    {
        if (IsReadyToAttack && CombatRingSlot != null && IsVisibleOnScreen)
        {
            float distSqr = Vector2.DistanceSquared(Position2D, Target.Position2D);
            if (distSqr > _chargeMinDistSqr)
            {
                if (RequestSlotToken())
                {
                    _fsm.ChangeState((byte)StoneWarriorState.Charge);
                    return true;
                }
            }
        }
        return false;
    }

    private void CheckSurvivalBehaviors(float deltaTime)
    {
        // Teleports only for the authority, at rank 2 or above, when no state change already
        // happened this tick, and when the teleporter reports ShouldTeleport.
        if (HasAuthority && !_fsm.HasChanged && Rank >= 2 && _teleporter.ShouldTeleport)
        {
            _fsm.ChangeState((byte)StoneWarriorState.TeleportOut);
        }
    }

    protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateIdle(stateStep, deltaTime);
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                // The charge is tried first. The teleport check runs only if no charge started,
                // and it does nothing if the base already changed state this tick.
                if (!_fsm.HasChanged && TryRangedAttack()) { }
                else { CheckSurvivalBehaviors(deltaTime); }
                break;
        }
    }

    protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateSeeking(stateStep, deltaTime);
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                if (!_fsm.HasChanged && TryRangedAttack()) { }
                else { CheckSurvivalBehaviors(deltaTime); }
                break;
        }
    }

    protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                // The teleport check runs before the base roaming logic, unlike Idle and Seeking,
                // which run the base logic first.
                CheckSurvivalBehaviors(deltaTime);
                break;
        }
        base.StateRoaming(stateStep, deltaTime);
    }

    // Run towards target; apply knockback if collide with player(s)
    protected void StateCharge(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    CanBeMovedByClientAttack = false;

                    CurrentEnemyAttack = _chargeAttack;

                    // Only vertical speed is allowed at first, so the body falls under gravity but
                    // does not move sideways until Tick sets a run direction.
                    BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                    BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
                    if (_isRunInCharge)
                    {
                        // A run-in charge starts with player collision off, and Tick turns it back
                        // on once the warrior is fully on screen.
                        BodyComponent.CollisionMask &= ~CollisionFlag.PLAYER;
                    }

                    if (!_isRunInCharge)
                    {
                        Face(Target);
                    }

                    StartAttack(CurrentAttack, Character.HomingDataType.Normal);
                    if (_isRunInCharge) // for now, use only the legs animation from the charge
                    {
                        PlayAnimation(CurrentAttack.AnimLoop, false);
                    }
                    // A _localTimer of 0 means no stop countdown is armed yet.
                    _attackLoopTimer = null;
                    _localTimer = 0;
                }
                break;
            case FSM.StateStep.Tick:
                // A targeted charge moves only after the wind-up animation (CurrentAttack.Anim)
                // has finished; a run-in charge moves from its first tick.
                if ((Animator.Finished && Animator.CurrentAnimationName == CurrentAttack.Anim) || _isRunInCharge)
                {
                    Vector2 runDir = Vector2.Zero;
                    if (_isRunInCharge)
                    {
                        runDir = Vector2.UnitX * HorizontalValue;
                    }
                    else
                    {
                        // Stopping here avoids normalizing a zero vector when there is no target
                        // or it stands on the same spot.
                        if (Target == null || Target.Position2D == Position2D)
                        {
                            _fsm.ChangeState((byte)StoneWarriorState.ChargeRecovery);
                            return;
                        }

                        Face(Target);
                        runDir = Vector2.Normalize(Target.Position2D - Position2D);

                        // Example with ChargeMaxAngle 45, so maxAngle is about 0.785. Facing
                        // right, an angle of 1.2 becomes 0.785, and 5.0 becomes 2π−0.785, about
                        // 5.50. Facing left, the angle is clamped to about 2.36 to 3.93.
                        float angle = ParisMath.Angle(runDir);
                        float maxAngle = ParisMath.DegreeToRadian(ChargeMaxAngle);

                        if (IsFacingRight)
                        {
                            if (angle > maxAngle && angle < MathHelper.Pi)
                            {
                                angle = maxAngle;
                            }
                            else if (angle < 2 * MathHelper.Pi - maxAngle && angle > MathHelper.Pi)
                            {
                                angle = 2 * MathHelper.Pi - maxAngle;
                            }
                        }
                        else
                        {
                            // 180 - maxAngle <= angle and 180 + maxAngle >= angle
                            angle = ParisMath.Clamp(angle, MathHelper.Pi - maxAngle, MathHelper.Pi + maxAngle);
                        }

                        runDir = ParisMath.Vector2FromAngle(angle);
                    }

                    // Speed is set only in the ground plane, and MaxSpeed copies it with Z capped
                    // at GravityMaxSpeed.
                    BodyComponent.Displacement.Speed = new(runDir * RunSpeed, 0);
                    BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed.WithZ(GravityMaxSpeed);
                }

                // The attack updates on every tick, including during the wind-up.
                UpdateAttack(deltaTime);

                if (HasAuthority)
                {
                    // With player collision off, the only step is turning it back on once the
                    // warrior is fully on screen; the stop countdown cannot be armed on such a
                    // tick.
                    if ((BodyComponent.CollisionMask & CollisionFlag.PLAYER) == 0)
                    {
                        if (IsFullyOnScreen)
                        {
                            BodyComponent.CollisionMask |= CollisionFlag.PLAYER;
                        }
                    }
                    else if (_localTimer == 0)
                    {
                        // Hitting the playfield or the camera edge arms deltaTime, so the
                        // decrement below ends the charge on this same tick (0.016 becomes 0).
                        // Passing a target arms ChargeStopDelay instead, which run-in charges
                        // never do.
                        if (BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.HasCollidedWithPlayfieldOnY || BodyComponent.CameraCollision.X != 0)
                        {
                            _localTimer = deltaTime;
                        }
                        else if ((Target == null || !IsFacing(Target)) && !_isRunInCharge)
                        {
                            _localTimer = ChargeStopDelay;
                        }
                    }

                    if (_localTimer > 0)
                    {
                        _localTimer -= deltaTime;
                        if (_localTimer <= 0)
                        {
                            _fsm.ChangeState((byte)StoneWarriorState.ChargeRecovery);
                            return;
                        }
                    }
                }
                break;
            case FSM.StateStep.Destructor:
                CanBeMovedByClientAttack = true;
                BodyComponent.IsAffectedByPlayfieldPassiveSpeed = CanBeAffectedByPlayfieldPassiveSpeed;
                // Outside Survival, the authority removes player collision on exit. In Survival
                // every instance forces it on.
                if (HasAuthority && GameInfo.Singleton.GameMode != GameMode.Survival)
                {
                    BodyComponent.CollisionMask &= ~CollisionFlag.PLAYER;
                }
                else if (GameInfo.Singleton.GameMode == GameMode.Survival)
                {
                    BodyComponent.CollisionMask |= CollisionFlag.PLAYER; // account for succession of chargers without going back to the ground
                }
                StopAttack(false);
                // Cleared so the next charge is targeted unless a Do*Charge call sets the flag
                // again.
                _isRunInCharge = false;
                break;
        }
    }

    protected void StateChargeRecovery(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Plays Chargestop once and returns to Idle when it finishes. Speed is zeroed only
                // after a camera-edge hit, while MaxSpeed is zeroed in every case.
                PlayAnimation("Chargestop", false);

                if (BodyComponent.CameraCollision.X != 0)
                {
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                }
                BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
                break;
            case FSM.StateStep.Tick:
                if (Animator.Finished)
                {
                    _fsm.ChangeState((byte)EnemyState.Idle);
                }
                break;
        }
    }

    protected override void StateKO(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateKO(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // The body is disabled for the whole KO state and re-enabled when it exits.
                StopAnimation();

                BodyComponent.Enabled = false;
                break;
            case FSM.StateStep.Destructor:
                BodyComponent.Enabled = true;
                break;
        }
    }

    protected override void StateJumpToPosition(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateJumpToPosition(stateStep, deltaTime);
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                if (Strategy == SpawnStrategy.StoneWarriorJumpFromPit)
                {
                    // Finds the nearest active, closed lava pit by squared distance and opens it.
                    // On a tie the first one found wins, and nothing opens if no pit qualifies.
                    float closestDist = float.MaxValue;
                    LavaPit closestPit = null;
                    var pits = Scene.GetGameObjectsOfType<LavaPit>();
                    foreach (var pit in pits)
                    {
                        var lavaPit = (LavaPit)pit;
                        float dist = Vector3.DistanceSquared(Position, lavaPit.Position);

                        if (lavaPit.Active && !lavaPit.IsOpen && dist < closestDist)
                        {
                            closestDist = dist;
                            closestPit = lavaPit;
                        }
                    }

                    if (closestPit != null)
                    {
                        closestPit.Open();
                    }
                }
                break;
        }
    }

    protected override void StateGetUp(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateGetUp(stateStep, deltaTime);
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Armor is on only while getting up.
                HasArmor = true;
                break;
            case FSM.StateStep.Destructor:
                HasArmor = false;
                break;
        }
    }

    protected void StateTeleportOut(FSM.StateStep stateStep, float deltaTime)
    {
        // The teleporter handles every step first; only the authority moves on once it reports
        // done.
        _teleporter.StateTeleportOut(stateStep, deltaTime);
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                if (HasAuthority && _teleporter.IsStateTeleportOutDone)
                {
                    _fsm.ChangeState((byte)StoneWarriorState.TeleportWait);
                }
                break;
        }
    }

    protected void StateTeleportWait(FSM.StateStep stateStep, float deltaTime)
    {
        _teleporter.StateTeleportWait(stateStep, deltaTime);
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                if (HasAuthority && _teleporter.IsStateTeleportWaitDone)
                {
                    _fsm.ChangeState((byte)StoneWarriorState.TeleportIn);
                }
                break;
        }
    }

    protected void StateTeleportIn(FSM.StateStep stateStep, float deltaTime)
    {
        _teleporter.StateTeleportIn(stateStep, deltaTime);
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Only the authority turns to face the target on arrival.
                if (!HasAuthority)
                    break;
                Face(Target);
                break;
            case FSM.StateStep.Tick:
                // TeleportIn lasts a single tick. CanNetworkChangeToState suppresses the packet
                // for this switch to Roaming.
                _fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
                break;
            case FSM.StateStep.Destructor:
                // The cooldown is picked again on exit, however the state is left.
                _teleporter.SetTimer(TeleportCooldown.GetRandomFloat());
                break;
        }
    }
}
