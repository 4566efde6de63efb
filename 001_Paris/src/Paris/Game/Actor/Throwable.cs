/*
 * Runs a projectile that can wait in place for a trigger, then falls under gravity onto the
 * playfield, and can also be picked up and dropped. Reset and OnTriggerSetup park it in
 * WaitingForTrigger. OnTriggered, reached directly or through camera trigger messages, moves it
 * through an optional activation delay to OnActivationReady. That method either enters Warning or
 * throws the object straight down. Warning then throws once its animation ends or its timer
 * expires. Drop turns it into a falling body whose Dropped state either breaks it on impact or
 * settles it in Landed. The ground warning marker is placed in Warning, ticked in Tick, drawn in
 * RenderHUD and hidden on death.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Gameplay;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.Types;
using Paris.Game.Actor.Camera;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.HUD;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Input;
using System;
using System.ComponentModel;
using System.Linq;

namespace Paris.Game.Actor;

public class Throwable : Projectile, ITrigger3DListener, ICameraBlockWaveObject
{
    /// <summary>
    /// Values run from PickedUp at 2 to Custom at 8. They are cast to byte and share one _fsm with
    /// ProjectileState.Idle, which Throw switches to.
    /// </summary>
    protected enum ThrowableState
    {
        PickedUp = 2,

        Dropped,

        Landed,

        Warning,

        WaitingForActivationDelay,

        WaitingForTrigger,

        Custom
    }

    /// <summary>
    /// Seconds the Warning state waits before throwing when WarningAnimation is empty. It matches
    /// the 0.7f literal in StateWarning's Tick.
    /// </summary>
    private const float WARNING_MARKER_DELAY = 0.7f;

    /// <summary>
    /// Height above the shadow's floor below which Tick hides the marker; the same 96 appears as a
    /// literal there.
    /// </summary>
    private const float WARNING_MARKER_HIDE_DISTANCE = 96f;

    /// <summary>
    /// Only Y is set, in Reset, to the object's Z minus the ground height under it. RenderHUD adds
    /// it so the marker is drawn at ground level rather than at the object's height.
    /// </summary>
    private Vector2 _markerOffset = Vector2.Zero;

    /// <summary>
    /// Attack resolved in Init from TriggeredAttack; stays null in editor mode or when the name is
    /// empty.
    /// </summary>
    private ProjectileAttackStats _triggeredAttack;

    /// <summary>
    /// Set by OnTriggered and passed as the owner when StateWarning throws; cleared in Reset.
    /// </summary>
    private GameObject2d _trigger;

    /// <summary>
    /// Computed in Reset from whether the active scene holds an AutoScrollController;
    /// CanBlockWaveCompletion needs it.
    /// </summary>
    private bool _isAutoScollLevel;

    private AnimatedObject2d _warningMarker = new();

    /// <summary>
    /// World position captured when Warning starts, taken before any auto-scroll shift of X.
    /// </summary>
    private Vector3 _markerPos = Vector3.Zero;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Visual")]
    [Description("The animation to play when this throwable is not being thrown or dead.")]
    public AnimationID IdleAnimation { get; set; } = new();

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Behaviour")]
    [Description("Delay applied for before throwable activation for this class, after the trigger is activated.")]
    public float ClassActivationDelay { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance - Behaviour")]
    [Description("Extra delay applied before throwable activation for this instance, after the trigger is activated.")]
    public float ExtraActivationDelay { get; set; }

    public float ActivationDelay => ClassActivationDelay + ExtraActivationDelay;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Visual")]
    [Description("Is the throwable visible when it's waiting to be activated?")]
    public bool VisibleWhenWaiting { get; set; } = true;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Behaviour")]
    [Description("")]
    public string TriggeredAttack { get; set; } = "";

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Behaviour")]
    [Description("Should the camera block / combat wave system wait for this throwable  to complete?")]
    public bool BlockWaveCompletion { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Behaviour")]
    [Description("")]
    public bool CanCameraShakeOnImpact { get; set; } = true;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Behaviour")]
    [Description("")]
    public bool BreakOnDrop { get; set; } = true;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Behaviour")]
    [Description("Gravity factor to apply to dropped throwables.")]
    public float GravityFactor { get; set; } = 1;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Visual")]
    [Description("Optional warning animation to play before throwable is launched.")]
    public AnimationID WarningAnimation { get; set; } = new();

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Visual")]
    [Description("Show a warning marker before the throwable drops?")]
    public bool ShowWarningMarker { get; set; } = true;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Behaviour")]
    [Description("")]
    public AttackTargetType AttackTargets { get; set; } = AttackTargetType.NotSet;

    /// <summary>
    /// False only while waiting for a trigger, waiting out the delay or warning. PickedUp, Dropped,
    /// Landed and base projectile states all count as activated.
    /// </summary>
    public bool IsThrowableActivated
    {
        get
        {
            return !_fsm.IsInState((byte)ThrowableState.WaitingForTrigger) && !_fsm.IsInState((byte)ThrowableState.WaitingForActivationDelay) && !_fsm.IsInState((byte)ThrowableState.Warning);
        }
    }

    public bool CanBlockCameraWhenInactive => false;

    public bool IsBlockingWaveCompletion => CanBlockWaveCompletion;

    /// <summary>
    /// A throwable that has not been activated neither auto-scrolls nor despawns outside the
    /// auto-scroll area, even where the base would allow it.
    /// </summary>
    public override bool CanAutoScroll
    {
        get
        {
            if (base.CanAutoScroll)
            {
                return IsThrowableActivated;
            }

            return false;
        }
    }

    public override bool CanDespawnOutsideAutoScroll
    {
        get
        {
            if (base.CanDespawnOutsideAutoScroll)
            {
                return IsThrowableActivated;
            }

            return false;
        }
    }

    /// <summary>
    /// Only blocks wave completion on auto-scroll levels, even when BlockWaveCompletion is set.
    /// </summary>
    public virtual bool CanBlockWaveCompletion => BlockWaveCompletion && _isAutoScollLevel;

    public override bool IsVisibleOnScreen
    {
        get
        {
            return base.IsVisibleOnScreen;
        }
        protected set
        {
            // Mirrors visibility culling onto the warning marker so it is drawn and hidden
            // together with the object.
            base.IsVisibleOnScreen = value;
            _warningMarker.IsVisibleOnScreen = value;
        }
    }

    public Throwable()
    {
        // Throwables do not die on a time limit. On death they blink only after the current
        // animation finishes, without stopping it.
        DieOnTimeLimit = false;
        Deflectable = false;
        BlinkOnDeath = true;
        StopAnimationForBlinkOnDeath = false;
        WaitForAnimationFinishForBlinkOnDeath = true;
    }

    public void OnTriggerSetup(Trigger3D trigger)
    {
        OnTriggerSetup((GameObject2d)trigger);
    }

    public void OnTriggerSetup(GameObject2d trigger)
    {
        _fsm.SetState((byte)ThrowableState.WaitingForTrigger);
    }

    public void OnTriggered(Trigger3D trigger, GameObject2d activator)
    {
        OnTriggered((GameObject2d)trigger, activator);
    }

    /// <summary>
    /// Ignored unless the object is in WaitingForTrigger, so repeat triggers have no effect. Any
    /// delay of 0 or more still passes through WaitingForActivationDelay, which fires on its first
    /// Tick; for example, class 0.5 plus extra 0 waits 0.5 s. Only a negative total, such as 0.5
    /// plus -1, activates at once.
    /// </summary>
    public void OnTriggered(GameObject2d trigger, GameObject2d activator)
    {
        if (_fsm.IsInState((byte)ThrowableState.WaitingForTrigger))
        {
            _trigger = trigger;
            if (ActivationDelay >= 0f)
            {
                _fsm.ChangeState((byte)ThrowableState.WaitingForActivationDelay);
            }
            else
            {
                OnActivationReady();
            }
        }
    }

    public override void Init()
    {
        base.Init();
        IdleAnimation.Source = base.Animator;
        WarningAnimation.Source = base.Animator;
        // The attack lookup is skipped in the editor, so _triggeredAttack stays null there.
        if (!ContextManager.Singleton.EditorMode && !string.IsNullOrEmpty(TriggeredAttack))
        {
            _triggeredAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack(TriggeredAttack);
        }

        // The marker always uses the Groundmarker animation from the HUD warning set.
        _warningMarker.AnimationSetPath = "2d\\Animations\\HUD\\Warning\\Warning";
        _warningMarker.Init();
        _warningMarker.CurrentAnimationName = "Groundmarker";
    }

    public override void Reset()
    {
        base.Reset();
        if (!ContextManager.Singleton.EditorMode)
        {
            // Scans the scene once per Reset; the result feeds CanBlockWaveCompletion.
            _isAutoScollLevel = Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().FirstOrDefault() != null;
        }

        _warningMarker.Visible = false;
        _trigger = null;
        // The ground height is sampled at the reset position, so the marker offset assumes the
        // object falls from this spot.
        HeightmapInfo heightAtPos = Scene2d.Active.Playfield.GetHeightAtPos(base.Position2D, true);
        _markerOffset.Y = Position.Z - (float)heightAtPos.Height;
        // A throwable that does not start active is parked until a trigger fires.
        if (!StartActive)
        {
            _fsm.SetState((byte)ThrowableState.WaitingForTrigger);
        }
    }

    protected override void AddStates()
    {
        base.AddStates();
        // Registers every throwable state except Custom on the base projectile FSM.
        _fsm.AddState(new FSM.State(StatePickedUp));
        _fsm.AddState(new FSM.State(StateDropped));
        _fsm.AddState(new FSM.State(StateLanded));
        _fsm.AddState(new FSM.State(StateWarning));
        _fsm.AddState(new FSM.State(StateWaitingForActivationDelay));
        _fsm.AddState(new FSM.State(StateWaitingForTrigger));
    }

    protected override AttackTargetType GetAttackTarget()
    {
        // A configured AttackTargets overrides the base target; NotSet falls back to it.
        if (AttackTargets != AttackTargetType.NotSet)
        {
            return AttackTargets;
        }

        return base.GetAttackTarget();
    }

    public override void Throw(GameObject2d owner, ProjectileAttackStats attack, Vector3 acceleration, Vector3 speed, Vector3 maxSpeed, GameObject2d[] objectsToIgnore = null)
    {
        // A configured triggered attack replaces whatever attack the caller passes.
        ProjectileAttackStats thrownAttack = attack;
        if (_triggeredAttack != null)
        {
            thrownAttack = _triggeredAttack;
        }

        base.Throw(owner, thrownAttack, acceleration, speed, maxSpeed, objectsToIgnore);
        // Hands control back to the base projectile Idle state, leaving any waiting or warning state.
        _fsm.ChangeState((byte)ProjectileState.Idle);
    }

    public virtual void PickUp(GameObject2d owner)
    {
        // The owner is set before the state change so StatePickedUp sees it.
        Owner = owner;
        _fsm.ChangeState((byte)ThrowableState.PickedUp);
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);
        if (_warningMarker.Visible)
        {
            _warningMarker.Tick(deltaTime);
            // The marker hides once the height above the shadow's floor drops below 96. For
            // example, Z 150 over floor 30 gives 120 and stays visible, while Z 125 gives 95 and
            // hides it. Without a shadow it stays visible.
            if (_shadow != null && Position.Z - (float)_shadow.FloorHeight < 96f)
            {
                _warningMarker.Visible = false;
            }
        }
    }

    public override void RenderHUD()
    {
        base.RenderHUD();
        if (_warningMarker.Visible)
        {
            // Converts the marker's world position to the screen by subtracting the camera
            // position and lifting by Z. The Reset offset is then added. Example: _markerPos (100,
            // 200, 150), camera at (0, 0) and ground 30 give an offset of 120. The marker draws at
            // Y 200 - 150 + 120 = 170, which is 200 minus the ground height.
            Vector2 markerScreenPos = _markerPos.ToVector2() - Scene2d.Active.CurrentCamera.Position2D - new Vector2(0f, _markerPos.Z);
            _warningMarker.SetPosition(markerScreenPos + _markerOffset);
            _warningMarker.Render();
        }
    }

    public override void RenderEditor()
    {
        base.RenderEditor();
        if (!IdleAnimation.IsEmpty)
        {
            // Lets the editor show the idle pose even though no state machine runs there.
            this.PlayAnimation(IdleAnimation.ID);
        }
    }

    public virtual void Drop()
    {
        // Sets up a fall with the same gravity as a triggered fall, scaled by GravityFactor,
        // starting from rest.
        ApplyThrowDirection(-Vector3.UnitZ);
        base.BodyComponent.Displacement.Speed = Vector3.Zero;
        base.BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GameSettings.Singleton.GravityMaxSpeed * GravityFactor;
        base.BodyComponent.Displacement.Acceleration = Vector3.UnitZ * GameSettings.Singleton.GravityAcceleration * GravityFactor;
        // The falling body collides with nothing itself and only tests against the playfield.
        // Clearing the attack and damage info and invalidating the object in the collision manager
        // drops its earlier attack setup.
        base.BodyComponent.CollisionType = CollisionFlag.NONE;
        base.BodyComponent.CollisionMask = CollisionFlag.PLAYFIELD;
        _currentAttack = null;
        _currentDamageInfo = null;
        Scene2d.Active.CollisionManager.InvalidateGameObject(this);
        _fsm.ChangeState((byte)ThrowableState.Dropped);
    }

    protected void OnActivationReady()
    {
        // Either a warning animation or a marker is enough to go through Warning first.
        if (!WarningAnimation.IsEmpty || ShowWarningMarker)
        {
            _fsm.ChangeState((byte)ThrowableState.Warning);
            return;
        }

        // Without a warning, the object throws itself straight down and is its own owner, unlike
        // the Warning path, which uses _trigger.
        Throw(this, _triggeredAttack, Vector3.UnitZ * GameSettings.Singleton.GravityAcceleration * GravityFactor, Vector3.Zero, Vector3.UnitZ * GameSettings.Singleton.GravityMaxSpeed * GravityFactor);
    }

    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);
        switch (messageType)
        {
            // CameraTriggerInit arms the throwable with the sender as trigger. CameraTriggerWaveStart
            // fires it with the sender as both trigger and activator. A sender that is not a
            // GameObject2d makes the cast throw.
            case (int)GameMessageType.CameraTriggerInit:
                OnTriggerSetup((global::CalteRia.GameObject2d)sender);
                break;
            case (int)GameMessageType.CameraTriggerWaveStart:
                {
                    global::CalteRia.GameObject2d trigger = (global::CalteRia.GameObject2d)sender;
                    OnTriggered(trigger, trigger);
                    break;
                }
        }
    }

    protected override void OnHitWall(bool hasHitGround)
    {
        // Shakes only when a Z max speed is set, as it is for drops and triggered falls. Bodies
        // with zero Z max speed hit walls without shaking.
        if (CanCameraShakeOnImpact && base.BodyComponent.Displacement.MaxSpeed.Z != 0f)
        {
            Scene2d.Active.ApplyGeneralCameraShake(new Vector2(2f, 2f), 1f, RumbleLevel.Light);
        }

        base.OnHitWall(hasHitGround);
    }

    public virtual void StatePickedUp(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                if (!IdleAnimation.IsEmpty)
                {
                    // A flipped object plays the idle ID with "flip" appended, for example "idle"
                    // becomes "idleflip", but only if the animator has it. Otherwise it plays the
                    // plain idle.
                    string flipAnimName = IdleAnimation.ID + "flip";
                    if (base.HorizontalFlipped && base.Animator.HasAnimationByName(flipAnimName))
                    {
                        this.PlayAnimation(flipAnimName);
                    }
                    else
                    {
                        this.PlayAnimation(IdleAnimation.ID);
                    }
                }
                break;
        }
    }

    private void StateDropped(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Each drop starts a fresh bounce count, with the total drawn at random from
                // BounceCount.
                _bounceCounter = 0;
                _bounceTotal = BounceCount.GetRandomInt();
                if (!IdleAnimation.IsEmpty)
                {
                    string flipAnimName = IdleAnimation.ID + "flip";
                    if (base.HorizontalFlipped && base.Animator.HasAnimationByName(flipAnimName))
                    {
                        this.PlayAnimation(flipAnimName);
                    }
                    else
                    {
                        this.PlayAnimation(IdleAnimation.ID);
                    }
                }
                break;
            case FSM.StateStep.Tick:
                // Lands only when the Z collision is in the direction of travel. If the body is
                // pushed against an object and both that object's collision type and this attack
                // box type have the BREAKABLE flag (128) set, the landing waits.
                if (CanHitWallOnZ && base.BodyComponent.HasCollidedWithPlayfieldOnZ && Math.Sign(base.BodyComponent.Displacement.Speed.Z) == Math.Sign(base.BodyComponent.PlayfieldCollision.Z) && (base.BodyComponent.PushedAgainst == null || ((int)base.GetAttackBoxDefaultType() & (int)CollisionFlag.BREAKABLE) == 0 || ((int)base.BodyComponent.PushedAgainst.CollisionType & (int)CollisionFlag.BREAKABLE) == 0))
                {
                    if (BreakOnDrop)
                    {
                        OnHitWall(true);
                    }
                    else
                    {
                        _fsm.ChangeState((byte)ThrowableState.Landed);
                    }
                }
                break;
        }
    }

    private void StateLanded(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Zeroes speed so the object rests where it touched down; it does not break.
                base.BodyComponent.Displacement.Speed = Vector3.Zero;
                if (!IdleAnimation.IsEmpty)
                {
                    string flipAnimName = IdleAnimation.ID + "flip";
                    if (base.HorizontalFlipped && base.Animator.HasAnimationByName(flipAnimName))
                    {
                        this.PlayAnimation(flipAnimName);
                    }
                    else
                    {
                        this.PlayAnimation(IdleAnimation.ID);
                    }
                }
                break;
        }
    }

    private void StateWarning(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default:
                return;
            case FSM.StateStep.Constructor:
                _localTimer = 0f;
                if (!WarningAnimation.IsEmpty)
                {
                    this.PlayAnimation(WarningAnimation.ID);
                }

                // With no warning animation and VisibleWhenWaiting off, the object stays frozen
                // during the warning; the destructor resumes it.
                if (WarningAnimation.IsEmpty && !VisibleWhenWaiting)
                {
                    this.StopAnimation();
                }

                _warningMarker.Visible = ShowWarningMarker;
                _markerPos = base.Position;
                AutoScrollController autoScrollController = (AutoScrollController)Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().FirstOrDefault();
                // On a level with horizontal auto-scroll, X is moved forward by scroll speed times
                // AutoScrollAirHazardSpeedFactor times the computed fall time to the ground. For
                // example, speed 60, factor 1 and a 2 s fall add 120. The marker keeps the
                // unshifted position captured above.
                if (autoScrollController != null && autoScrollController.ScrollDisplacement.MaxSpeed.X != 0f)
                {
                    short height = Scene2d.Active.Playfield.GetHeightAtPos(base.Position2D, true).Height;
                    float fallTime = Vector3Displacement.CalculateTimeToReachPosition(base.Position.Z, GameSettings.Singleton.GravityAcceleration * GravityFactor, 0f, GameSettings.Singleton.GravityMaxSpeed * GravityFactor, height);
                    base.Position = base.Position.WithX(base.Position.X + autoScrollController.ScrollDisplacement.MaxSpeed.X * EngineSettings.Singleton.AutoScrollAirHazardSpeedFactor * fallTime);
                }
                break;
            case FSM.StateStep.Tick:
                {
                    _localTimer += deltaTime;
                    // Fires when the warning animation finishes, or after 0.7 s when there is
                    // none. Throw then changes state to Idle, which runs the destructor.
                    if ((!WarningAnimation.IsEmpty && base.Animator.Finished) || (WarningAnimation.IsEmpty && _localTimer >= 0.7f))
                    {
                        Throw(_trigger, _triggeredAttack, Vector3.UnitZ * GameSettings.Singleton.GravityAcceleration * GravityFactor, Vector3.Zero, Vector3.UnitZ * GameSettings.Singleton.GravityMaxSpeed * GravityFactor);
                    }

                    break;
                }
            case FSM.StateStep.Destructor:
                // Undoes any StopAnimation from the constructor when leaving the state.
                base.Animator.Resume();
                break;
        }
    }

    private void StateWaitingForActivationDelay(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default:
                return;
            case FSM.StateStep.Constructor:
                _localTimer = 0f;
                if (!VisibleWhenWaiting)
                {
                    this.StopAnimation();
                }

                break;
            case FSM.StateStep.Tick:
                {
                    _localTimer += deltaTime;
                    // Compares against the combined class and instance delay on every tick, so a
                    // changed delay takes effect while waiting.
                    if (_localTimer >= ActivationDelay)
                    {
                        OnActivationReady();
                    }

                    break;
                }
            case FSM.StateStep.Destructor:
                base.Animator.Resume();
                break;
        }
    }

    private void StateWaitingForTrigger(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            default:
                return;
            case FSM.StateStep.Destructor:
                base.Animator.Resume();
                return;
            case FSM.StateStep.Constructor:
                // Clears speed so the object holds its placed position until triggered.
                base.BodyComponent.Displacement.ResetSpeed();
                if (!IdleAnimation.IsEmpty)
                {
                    string flipAnimName = IdleAnimation.ID + "flip";
                    if (base.HorizontalFlipped && base.Animator.HasAnimationByName(flipAnimName))
                    {
                        this.PlayAnimation(flipAnimName);
                    }
                    else
                    {
                        this.PlayAnimation(IdleAnimation.ID);
                    }
                }

                // The idle animation is started first so that, when the object is invisible while
                // waiting, StopAnimation freezes it on that animation.
                if (!VisibleWhenWaiting)
                {
                    this.StopAnimation();
                }

                break;
        }
    }

    public override void StateDead(FSM.StateStep stateStep, float deltaTime)
    {
        if (stateStep == FSM.StateStep.Constructor)
        {
            // Hides the marker as death begins, so it does not linger if the object dies
            // mid-warning or mid-fall.
            _warningMarker.Visible = false;
        }

        base.StateDead(stateStep, deltaTime);
    }
}
