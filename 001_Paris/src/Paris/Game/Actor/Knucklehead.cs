/*
 * Drives a large enemy that repeatedly drops out of the air onto random points of its pacing area,
 * stomps, and then roams and attacks on foot. The cycle runs Pending, then DropWarning,
 * DropDescending and DropStomp, which either loops back through DropAscendingStart and
 * DropAscending or plays "Dropend" and goes to Roaming; after RoamDuration seconds of roaming,
 * seeking or attacking it lifts off again. A LargeRoamer created in Init picks the on-foot
 * destinations, so Init must run before Reset, Tick or any render call. When knocked out it spawns
 * a pilot from a pool, and on a network the authority tells the other peers which pooled id the
 * pilot uses.
 */
using Engine = CalteRia;
using System;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Scene;
using CalteRia.System.Networking;
using Paris.Game.Actor.Movement;
using Paris.Game.Combat;
using Paris.Game.System;
using Paris.System.FSM;
using FSM = Paris.System.FSM;

namespace Paris.Game.Actor;

public class Knucklehead : EnemySpawn
{
    protected const string CATEGORY_CLASS_KNUCKLEHEAD = "Class - Knucklehead";
    protected const string CATEGORY_INSTANCE_KNUCKLEHEAD = "Instance - Knucklehead";

    /// <summary>
    /// Drop state ids with explicit values; they are cast to byte wherever the FSM is asked to
    /// change or test state, including the network check in CanNetworkChangeToState.
    /// </summary>
    protected enum KnuckleheadState
    {
        DropWarning = 40,
        DropDescending = 41,
        DropStomp = 42,
        DropAscendingStart = 43,
        DropAscending = 44,

        Custom
    }

    /// <summary>
    /// Attack started on landing; loaded in Init outside the editor, while _defaultAttack holds the
    /// stomp attack used when roaming.
    /// </summary>
    protected EnemyAttackStats _dropAttack;

    /// <summary>
    /// Stomps done in the current drop cycle; compared with DropCount after each impact and zeroed
    /// before a new cycle starts.
    /// </summary>
    protected int _dropCounter;

    /// <summary>
    /// Chooses roaming destinations and keeps the roam timer that ends the on-foot phase; built in
    /// Init with the pacing area placed around the spawn position.
    /// </summary>
    protected LargeRoamer _roamer;

    /// <summary>
    /// Relative to the actor: with the default, the area runs from 180 left to 180 right of the
    /// origin and from 70 on one side to 40 on the other in Y.
    /// </summary>
    protected Rectangle _roamPacingArea = new Rectangle(-180, -70, 360, 110);

    /// <summary>
    /// Set on KO while networked so the pilot is spawned on the first KO tick rather than in the
    /// constructor step.
    /// </summary>
    private bool _spawnDelayedPilot = false;

    /// <summary>
    /// Delay before retargetting roaming for another player
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("Delay before retargetting roaming for another player.")]
    public float RoamRetargetPlayerDelay { get; set; } = 2f;

    /// <summary>
    /// Delay before retargetting roaming wait slot on the same player
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description(
        "Delay before retargetting roaming wait slot on the same player.")]
    public float RoamRetargetSlotDelay { get; set; } = 5f;

    /// <summary>
    /// Delay before retargetting the position to move (always gets the position of the wait slot at the time it retargets)
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description(
        "Delay before retargetting the position to move (always gets the position of the wait slot at the time it retargets).")]
    public float RoamRetargetPositionDelay { get; set; } = 2f;

    /// <summary>
    /// Should it always face the target player when it is roaming
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("Should it always face the target player when it is roaming")]
    public bool ShouldFacePlayerWhileRoaming { get; set; }

    /// <summary>
    /// Seconds the roam timer may exceed before the next drop cycle starts; the timer also runs
    /// while seeking and attacking.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("")]
    public float RoamDuration { get; set; } = 10f;

    /// <summary>
    /// Stomps per drop cycle; with 3, impacts one and two lead back into the air and the third
    /// plays "Dropend".
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("")]
    public int DropCount { get; set; } = 3;

    /// <summary>
    /// Seconds to wait after the ascend animation ends before the next warning begins.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("")]
    public float DropRepeatDelay { get; set; } = 1f;

    /// <summary>
    /// Seconds the actor waits above its new drop point before it starts to fall.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("")]
    public float DropWarningDuration { get; set; } = 0.5f;

    /// <summary>
    /// Initial falling speed of the drop.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("Initial falling speed of the drop.")]
    public float DropInitialSpeed { get; set; } = 500f;

    /// <summary>
    /// Acceleration of drop.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("Acceleration of drop.")]
    public float DropAcceleration { get; set; } = 2000f;

    /// <summary>
    /// Initial height of the drop.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("Initial height of the drop.")]
    public float DropInitialHeight { get; set; } = 106f;

    /// <summary>
    /// Max falling speed of the drop.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("Max falling speed of the drop.")]
    public float DropMaxSpeed { get; set; } = 1500f;

    /// <summary>
    /// Loaded into _attackLoopTimer each time the default stomp attack starts.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("")]
    public float StompAttackLoopDuration { get; set; } = .75f;

    /// <summary>
    /// Random area wander when no target is found
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [global::System.ComponentModel.Category(CATEGORY_INSTANCE_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("Random area wander when no target is found")]
    public Rectangle RoamPacingArea
    {
        get { return _roamPacingArea; }
        set
        {
            // In the editor the roamer is set up again so the drawn roaming zone follows the
            // edited area, placed around the current Position rather than InitialPosition.
            _roamPacingArea = value;
            if (ContextManager.Singleton.EditorMode)
                _roamer?.Setup(RoamRetargetPlayerDelay, RoamRetargetSlotDelay,
                    RoamRetargetPositionDelay, ShouldFacePlayerWhileRoaming,
                    ParisMath.OffsetExt(RoamPacingArea, Position));
        }
    }

    /// <summary>
    /// Pooled object spawned on KO; it is cast to FootMotorcycleRider, and an empty value means no
    /// pilot is pooled or spawned.
    /// </summary>
    [ActorPath("Enemy", typeof(Enemy))]
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [global::System.ComponentModel.Category(CATEGORY_CLASS_KNUCKLEHEAD)]
    [global::System.ComponentModel.Description("")]
    public string PilotPath { get; set; }

    /// <summary>
    /// Attacks do not wait for an attack token.
    /// </summary>
    protected override bool NeedsTokenToAttack
    {
        get { return false; }
    }

    protected override bool BuzzOnAttackNotReady
    {
        get { return false; }
    }

    protected override bool ShouldFaceSeekMovement
    {
        get { return false; }
    }

    protected override bool CanWallSplat
    {
        get { return false; }
    }

    protected override bool CanFall
    {
        get { return false; }
    }

    protected override bool CanStepJump
    {
        get { return false; }
    }

    /// <summary>
    /// Knockdowns resolve into the plain enemy KO state, where StateKO spawns the pilot.
    /// </summary>
    protected override byte KnockdownKOState
    {
        get { return (byte)EnemyState.KO; }
    }

    protected override bool EquipmentRenderInFront
    {
        get { return false; }
    }

    public override Vector3 Position
    {
        get { return base.Position; }
        set
        {
            // Same editor refresh as RoamPacingArea, so dragging the actor moves its previewed
            // roaming zone.
            base.Position = value;
            if (ContextManager.Singleton.EditorMode)
                _roamer?.Setup(RoamRetargetPlayerDelay, RoamRetargetSlotDelay,
                    RoamRetargetPositionDelay, ShouldFacePlayerWhileRoaming,
                    ParisMath.OffsetExt(RoamPacingArea, Position));
        }
    }

    /// <summary>
    /// Four HP, permanent armor and no grabbing in either direction; AlwaysFaceTargetDist of -1
    /// makes StateRoaming face the target at any distance.
    /// </summary>
    public Knucklehead()
    {
        MaxHP = 4;

        AlwaysFaceTargetDist = -1f;

        HasBigDust = true;

        CanGrab = false;
        CanAcquireGrabSlot = false;
        CanBeGrabbed = false;
        CanBeGrabbedWhenSpawning = false;

        HasPermanentArmor = true;
    }

    /// <summary>
    /// DropAscending is never taken from the network: each peer reaches it on its own when its
    /// DropAscendingStart animation finishes, since that tick has no authority check.
    /// </summary>
    public override bool CanNetworkChangeToState(byte newState)
    {
        if (newState == (byte)KnuckleheadState.DropAscending) return false;
        return base.CanNetworkChangeToState(newState);
    }

    public override void Init()
    {
        base.Init();

        // Attack data and the pilot pool are only needed in play, so the editor skips them; the
        // roamer is still built so its zone can be drawn.
        if (!ContextManager.Singleton.EditorMode)
        {
            _defaultAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("KnuckleheadStompAttack");
            _meleeAttack = _defaultAttack;

            _dropAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("KnuckleheadDropAttack");

            if (!string.IsNullOrEmpty(PilotPath))
            {
                // Three pilots are preallocated for this path.
                GameObjectPoolManager.Singleton.AddPool(PilotPath, 3);
            }
        }

        _roamer = new LargeRoamer(this);
        // The pacing area is placed around InitialPosition, the same anchor StateDropWarning uses
        // when it picks a drop point.
        _roamer.Setup(RoamRetargetPlayerDelay, RoamRetargetSlotDelay, RoamRetargetPositionDelay,
            ShouldFacePlayerWhileRoaming, ParisMath.OffsetExt(RoamPacingArea, InitialPosition));
    }

    public override void Reset()
    {
        base.Reset();

        _currentAttackReach = GetAttackReach(_defaultAttack);
        _quickMeleeReach = null;

        // Dereferences the roamer without a null check, so Init must already have run.
        _roamer.Reset();

        _dropCounter = 0;
        _spawnDelayedPilot = false;

        // In play the actor starts hidden and inert: no speed, body disabled, no animation and no
        // shadow until StatePending's destructor turns the shadow back on.
        if (!ContextManager.Singleton.EditorMode)
        {
            BodyComponent.Displacement.ResetSpeed();
            BodyComponent.Enabled = false;
            StopAnimation();
            HasShadow = false;
        }
    }

    protected override void AddStates()
    {
        base.AddStates();

        // Registers the five drop handlers after the base states; transitions reach them through
        // the KnuckleheadState byte values.
        _fsm.AddState(new FSM.FSM.State(StateDropWarning));
        _fsm.AddState(new FSM.FSM.State(StateDropDescending));
        _fsm.AddState(new FSM.FSM.State(StateDropStomp));
        _fsm.AddState(new FSM.FSM.State(StateDropAscendingStart));
        _fsm.AddState(new FSM.FSM.State(StateDropAscending));
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        _roamer.Tick(deltaTime);
    }

    /// <summary>
    /// On a replica, an ActorSpawned message from the authority spawns the same pilot locally with
    /// the authority's position, facing and id.
    /// </summary>
    public override void ProcessMessage(ParisObject sender, int messageType,
        Engine.Messaging.MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);

        switch (messageType)
        {
            case (int)GameNetworkMessageType.ActorSpawned:
                // RemoteRole being Authority means the other side owns this actor, so only
                // non-owning copies react; the owner already spawned its pilot in SpawnPilot.
                if (RemoteRole == NetworkRole.Authority)
                {
                    ActorSpawnedExtraInfo actorInfo = (ActorSpawnedExtraInfo)param;

                    // The direction sent is UnitX scaled by HorizontalValue, so a negative X is
                    // read back as horizontally flipped.
                    SpawnPilot(actorInfo.Position, actorInfo.Direction.X < 0,
                        actorInfo.ID);
                }

                break;
        }
    }

    private void SpawnPilot()
    {
        // The pilot appears at equipment anchor 0: X is mirrored by HorizontalValue and the
        // anchor's Y goes into height; with anchor (10, 20) and HorizontalValue -1 the spawn point
        // is Position + (-10, 0, -20).
        Vector2 anchor = _equipmentAnimator.GetAnchorPoint(0);
        SpawnPilot(
            Position +
            new Vector3(anchor.X * HorizontalValue, 0, -anchor.Y),
            HorizontalFlipped);
    }

    /// <summary>
    /// Spawns from the pool and does nothing more if the pool returns null, in which case no
    /// message is sent either; forceGuid is given only on replicas so their pooled pilot takes the
    /// authority's id.
    /// </summary>
    private void SpawnPilot(Vector3 pos, bool horizontalFlipped, Guid? forceGuid = null)
    {
        FootMotorcycleRider pilot =
            (FootMotorcycleRider)GameObjectPoolManager.Singleton.SpawnObject(PilotPath, pos);
        if (pilot != null)
        {
            if (forceGuid != null)
                GameObjectPoolManager.Singleton.SetPooledObjectUniqueId(PilotPath, pilot,
                    (Guid)forceGuid);
            pilot.Setup(horizontalFlipped);
            pilot.HP = 0;

            // Only the owner broadcasts, so replicas that spawn via ProcessMessage do not echo the
            // message back.
            if (HasAuthority)
            {
                SendMessage(this, (int)GameNetworkMessageType.ActorSpawned,
                    new ActorSpawnedExtraInfo(pilot.Id, pilot.Position,
                        Vector3.UnitX * HorizontalValue, 0));
            }
        }
    }

    /// <summary>
    /// Paused but unfrozen actors shrink to a one-pixel zone at their 2D position; otherwise the
    /// zone is shifted by the height above the floor, so at 106 above a floor of 0 it is offset by
    /// (0, 106).
    /// </summary>
    public override Rectangle GetVisibilityZone()
    {
        Rectangle visibilityZone = base.GetVisibilityZone();

        if (Active)
        {
            if (Paused && !IsFrozen)
                visibilityZone = new Rectangle((int)Position.X, (int)ParisMath.To2D(Position).Y, 1, 1);
            else
                visibilityZone = ParisMath.OffsetExt(visibilityZone, 0,
                    (int)(Position.Z - BodyComponent.FloorHeight));
        }

        return visibilityZone;
    }

    public override Vector3 GetRenderPosition()
    {
        // While warning, the actor's Position is already raised by DropInitialHeight, so it is
        // drawn at floor height instead of in the air.
        if (_fsm.IsInState((byte)KnuckleheadState.DropWarning)) 
            return ParisMath.WithZ(Position, BodyComponent.FloorHeight) + AnimationOffset;

        return base.GetRenderPosition();
    }

    public override void RenderDebug()
    {
        base.RenderDebug();

        _roamer.RenderRoamingZone();

        if (_seekDestination != null)
            Renderer.Singleton.DrawDot((Vector2)_seekDestination, Color.Red, 0f);
    }

    public override void RenderEditor()
    {
        base.RenderEditor();

        if (Selected)
            _roamer.RenderRoamingZone();
    }

    public override void RenderShadow()
    {
        // During the airborne states the shadow is pinned to the floor under the actor instead of
        // following its height.
        if (_fsm.IsInState((byte)KnuckleheadState.DropWarning) ||
            _fsm.IsInState((byte)KnuckleheadState.DropDescending) ||
            _fsm.IsInState((byte)KnuckleheadState.DropAscending))
        {
            _shadow.ObjectPosition = ParisMath.WithZ(Position, BodyComponent.FloorHeight);
            _shadow.FloorHeight = BodyComponent.FloorHeight;
        }

        base.RenderShadow();
    }

    /// <summary>
    /// The Constructor step is dropped so the base entry work for this spawn state does not run;
    /// every other step goes to the base.
    /// </summary>
    protected override void SpawnStateWaitForCamBlock(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.FSM.StateStep.Constructor:
                break;
            default:
                base.SpawnStateWaitForCamBlock(stateStep, deltaTime);
                break;
        }
    }

    /// <summary>
    /// Same as SpawnStateWaitForCamBlock: only the Constructor step of the base is skipped.
    /// </summary>
    protected override void SpawnStateWaitingToSpawn(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.FSM.StateStep.Constructor:
                break;
            default:
                base.SpawnStateWaitingToSpawn(stateStep, deltaTime);
                break;
        }
    }

    protected override void StateIdle(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            // The owner skips base idle behavior and goes straight to roaming on the first tick;
            // replicas keep the base idle logic.
            case FSM.FSM.StateStep.Tick:
                if (HasAuthority)
                    _fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
                else
                    base.StateIdle(stateStep, deltaTime);
                break;
            default:
                base.StateIdle(stateStep, deltaTime);
                break;
        }
    }

    /// <summary>
    /// The entry point of the drop cycle: the body is hidden and target cleared on entry, and the
    /// first owner tick starts the first drop.
    /// </summary>
    protected override void StatePending(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.FSM.StateStep.Constructor:
                BodyComponent.Enabled = false;
                StopAnimation();
                ToggleShadow(false);
                SetTarget(null);
                break;
            case FSM.FSM.StateStep.Destructor:
                // Undoes the HasShadow = false set in Reset so later states can show the shadow.
                HasShadow = true;
                ToggleShadow(HasShadow);
                break;
            case FSM.FSM.StateStep.Tick:
                _dropCounter = 0;
                if (HasAuthority)
                    _fsm.ChangeState((byte)KnuckleheadState.DropWarning);
                break;
        }
    }

    protected override void StateRoaming(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.FSM.StateStep.Constructor:
                StartIdleMovement();

                _roamer.StartRoaming();
                break;
            case FSM.FSM.StateStep.Tick:
                if (HasAuthority)
                {
                    // A target and attack slot are only chosen while an attack is ready; picking
                    // one also resets the roamer's destination so it moves toward the new slot.
                    if (IsReadyToAttack)
                    {
                        UpdateTarget();

                        if (Target != null)
                        {
                            AcquireSlot(GetClosestSlot(
                                Target.CombatRing.GetSlotsOfType(CombatRingSlotType.Attack)));

                            _roamer.ResetRoamingTargetPosition();

                            _currentAttackReach = GetAttackReach(_defaultAttack);
                        }
                    }

                    // A normal attack start has priority; otherwise the roamer's AttackReady flag
                    // allows attacking once the target is in range of the acquired slot's
                    // position.
                    if (TryStartAttack(false))
                    {
                        _fsm.ChangeState((byte)EnemySpawnCombatState.AttackDefault);
                        break;
                    }

                    if (_roamer.AttackReady && Target != null && CombatRingSlot != null &&
                        IsTargetInAttackRange(ParisMath.ToVector2(CombatRingSlot.GetPosition(this))))
                    {
                        SetSeekDestination(null);

                        _fsm.ChangeState((byte)EnemySpawnCombatState.AttackDefault);
                        break;
                    }

                    // Only the owner advances the timer here; once it passes RoamDuration, say 10
                    // seconds, the counter is zeroed and the actor lifts off for a new drop cycle.
                    _roamer.UpdateTimer(deltaTime);

                    if (_roamer.Timer > RoamDuration)
                    {
                        _dropCounter = 0;
                        _fsm.ChangeState((byte)KnuckleheadState.DropAscendingStart);
                        break;
                    }
                }

                // Runs on every peer, owner or not, with walk speed and acceleration scaled by the
                // current movement factor.
                _roamer.UpdateRoaming(deltaTime, WalkSpeed * CurrentMovementSpeedFactor,
                    WalkAcceleration * CurrentMovementSpeedFactor);

                if (_seekDestination != null && Target != null)
                {
                    float squaredDistToTargetPlayer =
                        Vector2.DistanceSquared(Position2D, Target.Position2D);

                    // Should be facing the target player ?
                    if (AlwaysFaceTargetDist < 0 || squaredDistToTargetPlayer < _alwaysFaceTargetDistSqr)
                    {
                        TurnToFace(Target);
                    }
                }

                break;
            case FSM.FSM.StateStep.Destructor:
                _roamer.StopRoaming();
                break;
        }
    }

    protected override void StateSeeking(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        // The base seeking logic runs first; the owner then keeps the roam timer running so
        // seeking also counts toward RoamDuration.
        base.StateSeeking(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.FSM.StateStep.Tick:
                if (HasAuthority)
                {
                    _roamer.UpdateTimer(deltaTime);

                    if (_roamer.Timer > RoamDuration)
                    {
                        _dropCounter = 0;
                        _fsm.ChangeState((byte)KnuckleheadState.DropAscendingStart);
                    }
                }
                break;
        }
    }

    protected override void StateAttackDefault(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        // After the base attack setup, the loop timer is replaced with StompAttackLoopDuration,
        // and attack time keeps advancing the roam timer.
        base.StateAttackDefault(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.FSM.StateStep.Constructor:
                _attackLoopTimer = StompAttackLoopDuration;
                break;
            case FSM.FSM.StateStep.Tick:
                _roamer.UpdateTimer(deltaTime);
                break;
        }
    }

    protected void StateDropWarning(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.FSM.StateStep.Constructor:
                // Picks a random point of the pacing area around the spawn position and raises it
                // DropInitialHeight above the current height; the body stays disabled, so the
                // actor hangs there until descent starts.
                Position = ParisMath.WithZ(ParisMath.ToVector3(ParisMath.GetRandom(ParisMath.OffsetExt(RoamPacingArea, InitialPosition))), Position.Z + DropInitialHeight);

                BodyComponent.Displacement.ResetSpeed();
                BodyComponent.Enabled = false;
                StopAnimation();
                ToggleShadow(HasShadow);

                // The shadow shows the "Dropactive" frames as the warning marker, while the actor
                // itself plays no animation.
                _shadow.OverrideAnimationID = Animator.GetAnimationByName("Dropactive");
                _shadowEquipment.OverrideAnimationID =
                    _equipmentAnimator.GetAnimationByName("Dropactive");

                RecomputeVisibleAudibleOnScreen();

                // Cannot be hurt during the warning; the destructor restores CanBeHurt and
                // re-enables the body that physics needs for the fall.
                CanBeHurt = false;

                _localTimer = DropWarningDuration;
                break;
            case FSM.FSM.StateStep.Tick:
                // Only the owner counts down DropWarningDuration; replicas follow through the
                // networked state change.
                if (HasAuthority)
                {
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0f)
                        _fsm.ChangeState((byte)KnuckleheadState.DropDescending);
                }
                
                break;
            case FSM.FSM.StateStep.Destructor:
                _shadow.OverrideAnimationID = null;
                _shadowEquipment.OverrideAnimationID = null;

                BodyComponent.Enabled = true;
                
                CanBeHurt = true;
                break;
        }
    }

    protected void StateDropDescending(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.FSM.StateStep.Constructor:
                // Falls with a downward Z speed from the class properties, with acceleration and a
                // speed cap also set from them.
                BodyComponent.Displacement.Speed = new Vector3(0f, 0f, -DropInitialSpeed);
                BodyComponent.Displacement.Acceleration =
                    new Vector3(0f, 0f, DropAcceleration);
                BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, -DropMaxSpeed);

                PlayAnimation("Dropactive");
                CanBeHurt = false;
                break;
            // Landing is checked in PostTick on every peer, without an authority check.
            case FSM.FSM.StateStep.PostTick:
                if (IsOnGround)
                    _fsm.ChangeState((byte)KnuckleheadState.DropStomp);
                break;
            case FSM.FSM.StateStep.Destructor:
                _shadow.OverrideAnimationID = null;
                _shadowEquipment.OverrideAnimationID = null;
                CanBeHurt = true;
                break;
        }
    }

    protected void StateDropStomp(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.FSM.StateStep.Constructor:
                // Setup attack
                CurrentAttack = _dropAttack;
                StartAttack(CurrentAttack, Character.HomingDataType.Normal);

                _attackLoopTimer = null;

                BodyComponent.Displacement.ResetSpeed();

                PlayAnimation("Dropimpact");
                _dropCounter++;
                break;
            case FSM.FSM.StateStep.Tick:
                // Only the owner decides what follows each finished animation: another ascent, the
                // "Dropend" animation, or a return to roaming.
                if (HasAuthority && Animator.Finished)
                {
                    if (Animator.CurrentAnimationName == "Dropimpact")
                    {
                        if (_dropCounter < DropCount)
                        {
                            _fsm.ChangeState((byte)KnuckleheadState.DropAscendingStart);
                        }
                        else
                        {
                            PlayAnimation("Dropend", false);
                        }
                    }
                    else if (Animator.CurrentAnimationName == "Dropend")
                    {
                        // After the last stomp the roamer is prepared and marked ready to attack,
                        // so StateRoaming can attack as soon as the target is in range of the
                        // slot.
                        _roamer.PreStart();
                        _roamer.AttackReady = true;

                        _fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
                    }
                }

                break;
        }
    }

    protected void StateDropAscendingStart(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.FSM.StateStep.Constructor:
                // Stops the body before lifting off; the next state is entered on every peer when
                // "Ascendstart" finishes.
                BodyComponent.Displacement.ResetSpeed();

                PlayAnimation("Ascendstart");
                CanBeHurt = true;
                break;
            case FSM.FSM.StateStep.Tick:
                if (Animator.Finished)
                    _fsm.ChangeState((byte)KnuckleheadState.DropAscending);
                break;
            case FSM.FSM.StateStep.Destructor:
                CanBeHurt = true;
                break;
        }
    }

    protected void StateDropAscending(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.FSM.StateStep.Constructor:
                PlayAnimation("Ascendactive");
                _shadow.OverrideAnimationID =
                    Animator.GetAnimationByName("Dropactive");
                _shadowEquipment.OverrideAnimationID =
                    _equipmentAnimator.GetAnimationByName("Dropactive");
                CanBeHurt = true;

                // Zero marks that the ascend animation has not ended yet; when it ends the timer
                // becomes DropRepeatDelay and the shadow is hidden, so with a delay of 1 the next
                // warning starts about a second later.
                _localTimer = 0f;
                break;
            case FSM.FSM.StateStep.Tick:
                if (_localTimer == 0f && Animator.Finished)
                {
                    _localTimer = DropRepeatDelay;
                    ToggleShadow(false);
                }

                // Only the owner counts down to the next warning.
                if (HasAuthority && _localTimer > 0f)
                {
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0f)
                        _fsm.ChangeState((byte)KnuckleheadState.DropWarning);
                }
                break;
            case FSM.FSM.StateStep.Destructor:
                _shadow.OverrideAnimationID = null;
                _shadowEquipment.OverrideAnimationID = null;
                CanBeHurt = true;
                break;
        }
    }

    protected override void StateKO(FSM.FSM.StateStep stateStep, float deltaTime)
    {
        // The base KO logic runs before the pilot handling.
        base.StateKO(stateStep, deltaTime);
        
        switch (stateStep)
        {
            case FSM.FSM.StateStep.Constructor:
                // While connected the pilot spawn waits for the first KO tick; offline it happens
                // at once, and in both cases only the owner spawns it.
                if (NetworkManagerBase.Singleton.IsConnected)
                    _spawnDelayedPilot = true;
                else
                {
                    if (!string.IsNullOrEmpty(PilotPath) && HasAuthority)
                        SpawnPilot();
                }
                    
                break;

            case FSM.FSM.StateStep.Tick:
                if (_spawnDelayedPilot)
                {
                    if (!string.IsNullOrEmpty(PilotPath) && HasAuthority)
                        SpawnPilot();
                    _spawnDelayedPilot = false;
                }
                break;
            case FSM.FSM.StateStep.Destructor:
                // Cleared on exit so a pending spawn cannot carry into a later KO.
                _spawnDelayedPilot = false;
                break;
        }
    }
}
