/*
 * A laser hazard that slides in from a parked spot, fires, and slides back, driven by states added
 * to the StaticHazard state machine. Reset works out a hidden X behind the initial position and,
 * outside the editor, parks the laser in Hidden. Show eases it to its initial X and then enters
 * the Attack state, while Hide eases it back and returns to Hidden. Fire sets a flag that lets the
 * idle state's base tick run, and leaving Attack clears that flag again. A RigidBody follows the
 * object's position, active flag and collision box; it is created in Init and destroyed in Uninit.
 */
using Paris.System.FSM;
using System.Xml.Serialization;
using Paris.System.Helper;
using CalteRia.Scene;
using System.ComponentModel;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Audio;
using CalteRia;
using Microsoft.Xna.Framework;

namespace Paris.Game.Actor;

public class BaxterLaser : StaticHazard, IObjectWithBodyComponent, IGameObject
{
    protected const string CATEGORY_CLASS_LASER = "Class - Baxter Laser";

    /// <summary>
    /// The default box is a 2-by-2 square centred on the origin; an empty box means CreateBody
    /// makes no body.
    /// </summary>
    private Rectangle _collisionBox = new Rectangle(-1, -1, 2, 2);
    /// <summary>
    /// Set by Fire and cleared when the Attack state ends; while false, the idle tick skips the
    /// base idle logic.
    /// </summary>
    protected bool _canFire;

    /// <summary>
    /// Progress fraction shared by the show and hide slides; each slide resets it to zero in its
    /// constructor step.
    /// </summary>
    protected float _moveToShowAccumulatedTime;
    /// <summary>
    /// World X of the parked position, computed in Reset from the initial position, the offset and
    /// the facing.
    /// </summary>
    protected float _hiddenPositionX;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_LASER), Description("")]
    public float HiddenPositionOffsetX { get; set; } = 64f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_LASER), Description("")]
    public float MoveToShowDuration { get; set; } = 1f;

    protected enum BaxterLaserState : byte
    {
        /// <summary>
        /// Numbered from 5; these share one byte-keyed state machine with the StaticHazardState
        /// values.
        /// </summary>
        Hidden = 5,
        MoveToShow,
        MoveToHide
    }

    public BaxterLaser() : base()
    {
        AlwaysHurt = true;
    }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_LASER), Description("Collision box")]
    public Rectangle CollisionBox
    {
        get
        {
            return _collisionBox;
        }
        set
        {
            _collisionBox = value;
            // In the editor a body is created here when none exists, so a box edited from empty
            // gets one; CreateBody does nothing if a body is already present.
            if (ContextManager.Singleton != null && ContextManager.Singleton.EditorMode)
            {
                CreateBody();
            }
            // Keeps an existing body's collision rectangle in step with the edited box.
            if (BodyComponent != null)
            {
                BodyComponent.CollisionRect = value;
            }
        }
    }

    public bool HasFired
    {
        get { return _fsm.IsInState((byte)StaticHazardState.Attack); }
    }

    public bool IsHidden
    {
        get { return _fsm.IsInState((byte)BaxterLaserState.Hidden); }
    }

    public override bool ShouldGameSync
    { 
        get {return Active; }
    }

    public override void Init()
    {
        // The body is made before base.Init, so it already exists when the base initialization
        // runs.
        CreateBody();
        base.Init();
    }

    public override void Uninit()
    {
        // The body is destroyed after base.Uninit and then dropped, so a later Init builds a fresh
        // one.
        base.Uninit();
        if (BodyComponent != null)
        {
            BodyComponent.Destroy();
            BodyComponent = null;
        }
    }

    public override void Reset()
    {
        base.Reset();
        if (BodyComponent != null)
        {
            BodyComponent.Reset();
            BodyComponent.Enabled = true;
            // The body is left with no collision type, mask or tile collision and no displacement,
            // so it only tracks position.
            BodyComponent.CollisionType = CollisionFlag.NONE;
            BodyComponent.CollisionMask = CollisionFlag.NONE;
            BodyComponent.CollideWithTiles = PlayfieldFlag.NONE;
            BodyComponent.Position = Position;
            BodyComponent.Displacement.Enabled = false;
        }

        // The hidden spot lies against the facing. With InitialPosition.X 200, offset 64 and
        // HorizontalValue 1, it is 200 - 64 = 136.
        _hiddenPositionX = InitialPosition.X + HiddenPositionOffsetX * -HorizontalValue;

        _canFire = false;

        // Editor mode keeps the laser at its placed position instead of parking it.
        if (!ContextManager.Singleton.EditorMode)
        {
            _fsm.SetState((byte)BaxterLaserState.Hidden);
        }
    }

    protected override void AddStates()
    {
        base.AddStates();
        _fsm.AddState(new FSM.State(StateHidden));
        _fsm.AddState(new FSM.State(StateMoveToShow));
        _fsm.AddState(new FSM.State(StateMoveToHide));
    }

    public override bool Active
    {
        get { return base.Active; }
        set
        {
            base.Active = value;
            if (BodyComponent != null)
            {
                // Disabling the object also disables its body.
                BodyComponent.Enabled = value;
            }
        }
    }

    public override Vector3 Position
    {
        get { return base.Position; }
        set
        {
            base.Position = value;
            if (BodyComponent != null)
            {
                // The body is given the base getter's value after the base setter runs, so it sits
                // at the object's current position.
                BodyComponent.Position = Position;
            }
        }
    }

    public override bool HasDynamicBoxes
    {
        get
        {
            return true;
        }
    }

    protected override bool RenderOverlayUnder
    {
        get
        {
            return false;
        }
    }

    public RigidBody BodyComponent { get; set; }

    private void CreateBody()
    {
        // Skips when the box is empty or a body already exists, so repeated calls from Init and
        // the CollisionBox setter make at most one body.
        if (!CollisionBox.IsEmpty && BodyComponent == null)
        {
            BodyComponent = new RigidBody(this, CollisionBox);
            BodyComponent.Position = Position;
            BodyComponent.Reset();
        }
    }

    public void Hide()
    {
        // Does nothing while already parked; otherwise it starts the slide back, even in the
        // middle of a show.
        if(!_fsm.IsInState((byte)BaxterLaserState.Hidden))
            _fsm.ChangeState((byte)BaxterLaserState.MoveToHide);
    }

    public void Show() 
    {
        // Always restarts the slide from the hidden X toward the initial X.
        _fsm.ChangeState((byte)BaxterLaserState.MoveToShow);
    }

    public void Fire()
    {
        // StateIdle's tick reads this flag, and it is cleared when the Attack state is left.
        _canFire = true;
    }

    public override void RenderDebug()
    {
        base.RenderDebug();
        BodyComponent?.RenderDebug();
    }

    public override void StopAnimation()
    {
        base.StopAnimation();
        _overlayAnimator.Stop();
    }

    public override void ResumeAnimation()
    {
        base.ResumeAnimation();
        _overlayAnimator.Resume();
    }

    protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            // Without a pending Fire, tick steps skip the base idle logic entirely. Other steps,
            // and ticks after a Fire, fall through to it.
            case FSM.StateStep.Tick when !_canFire:
                break;
            default:
                base.StateIdle(stateStep, deltaTime);
                switch (stateStep) {
                    case FSM.StateStep.Constructor:
                        StopAnimation();
                        _overlayAnimator.Resume();
                        _overlayAnimator.Paused = true;
                        break;
                    case FSM.StateStep.Tick:
                    case FSM.StateStep.Destructor:
                    case FSM.StateStep.PostTick:
                    case FSM.StateStep.Render:
                        break;
                }

                break;
        }
    }

    protected override void StateAttack(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Destructor:
                // Clearing here means each Fire call covers one attack; the laser idles again
                // until it is fired anew.
                _canFire = false;
                break;
            case FSM.StateStep.Constructor:
                break;
            case FSM.StateStep.Tick:
                break;
            case FSM.StateStep.PostTick:
                break;
            case FSM.StateStep.Render:
                break;
        }

        base.StateAttack(stateStep, deltaTime);
    }

    protected void StateHidden(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                StopAnimation();
                // Parking snaps to the hidden X at the initial Y and Z, and the collision manager
                // is told the object changed.
                Position = InitialPosition.WithX(_hiddenPositionX);
                Scene.CollisionManager.InvalidateGameObject(this);
                break;
        }
    }

    protected void StateMoveToShow(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                _moveToShowAccumulatedTime = 0f;
                PlayAnimation(IdleAnimation.ID, false);
                StopAnimation();
                _overlayAnimator.Visible = true;
                Scene.CollisionManager.InvalidateGameObject(this);
                break;
            case FSM.StateStep.Tick:
                // Progress grows by deltaTime / MoveToShowDuration. With a 0.5 s duration and 0.1
                // s frames it rises 0.2 per tick and reaches 1 after five ticks.
                var time = _moveToShowAccumulatedTime += deltaTime / MoveToShowDuration;
                // The clamp stops the position at the initial X, while the unclamped progress
                // decides when the slide is over.
                Position = Position.WithX(Easing.EaseIn(_hiddenPositionX, InitialPosition.X, ParisMath.Clamp(time, 0f, 1f), EasingType.Quadratic));
                // Full progress hands over to the Attack state, which is what HasFired reports.
                if (time >= 1f)
                    _fsm.ChangeState((byte)StaticHazardState.Attack);
                break;
        }
    }

    protected void StateMoveToHide(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                _moveToShowAccumulatedTime = 0f;
                break;
            case FSM.StateStep.Tick:
                var time = _moveToShowAccumulatedTime += deltaTime / MoveToShowDuration;
                // Same timing as the show slide, but eased from the initial X to the hidden X.
                Position = Position.WithX(Easing.EaseIn(InitialPosition.X, _hiddenPositionX, ParisMath.Clamp(time, 0f, 1f), EasingType.Quadratic));
                if (time >= 1f)
                    _fsm.ChangeState((byte)BaxterLaserState.Hidden);
                break;
        }
    }
}
