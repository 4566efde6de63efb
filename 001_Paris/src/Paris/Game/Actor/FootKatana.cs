/*
 * Gives a foot-soldier enemy a jump-and-downward-stab attack on top of the basic behaviour, using
 * three extra state-machine states. While idle or seeking, if both it and its target are on the
 * ground, the squared distance falls inside a band and a slot token is granted, it enters
 * MoveToJump and walks vertically until the attack's depth range contains the vertical offset. It
 * then enters JumpStab, which computes a ballistic launch velocity and switches to the attack
 * animation once close enough to the captured target point. Landing during that animation leads to
 * JumpStabLanding, a three-stage animation sequence held by a timer. DoKatanaDownStab enters
 * JumpStab directly for a spawn strategy, aiming at a point a set distance inside the camera's
 * screen edge instead.
 */
using Range = CalteRia.Types.Range;
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Paris.Game;
using Paris.Game.Data;
using CalteRia;
using CalteRia.Context;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.Types;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;

namespace Paris.Game.Actor
{
    public class FootKatana : FootBasic
    {
        protected const string CATEGORY_CLASS_KATANA = "Class - Katana";
        protected const string CATEGORY_INSTANCE_KATANA = "Instance - Katana";

        /// <summary>
        /// Stats for the regular jump stab, loaded by Init from AttackList outside editor mode.
        /// </summary>
        protected EnemyAttackStats _jumpStabAttack;

        /// <summary>
        /// Variant stats used instead of _jumpStabAttack when the stab is started through
        /// DoKatanaDownStab.
        /// </summary>
        protected EnemyAttackStats _jumpStabAttackStrategy;

        /// <summary>
        /// JumpStabDistance with both bounds squared in Reset, so it can be compared with
        /// Vector2.DistanceSquared directly; the default 160–256 becomes 25600–65536.
        /// </summary>
        protected Range _jumpStabDistSqr;

        /// <summary>
        /// Square of JumpStabAttackDistance, set in Reset; the default 128 gives 16384.
        /// </summary>
        protected float _jumpStabAttackDistanceSqr;

        /// <summary>
        /// Target's ground position captured at launch; the distance to this fixed point, not to
        /// the moving target, decides when the stab animation starts.
        /// </summary>
        protected Vector2 _jumpStabAttackTarget;

        /// <summary>
        /// Set by DoKatanaDownStab and cleared by the JumpStab destructor and Reset; selects the
        /// strategy attack, the camera-based landing point and skips the take-off dust.
        /// </summary>
        protected bool _isDoingJumpStabForSpawnStrategy;

        /// <summary>
        /// Read only in Reset, where it is squared, so edits take effect at the next Reset.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KATANA)]
        [Description("Distance between which the downward stab jump attack can occur.")]
        public Range JumpStabDistance { get; set; } = new Range(160f, 256f);


        /// <summary>
        /// X divides the horizontal part and Y the vertical part of the jump distance to get flight
        /// time; Y also bounds the launch vertical speed between Y/1.5 and 2Y.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KATANA)]
        [Description("Horizontal & Vertical distance-to-time ratio for downward stab attack's jump.")]
        public Vector2 JumpStabDistanceToTimeRatio { get; set; } = new Vector2(200f, 450f);


        /// <summary>
        /// Squared in Reset into _jumpStabAttackDistanceSqr.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KATANA)]
        [Description("The distance at which we play the actual downward stab attack animation.")]
        public float JumpStabAttackDistance { get; set; } = 128f;


        /// <summary>
        /// Counted down in JumpStabLanding; the final landing stage plays only after it reaches
        /// zero.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KATANA)]
        [Description("Time the Foot Katana will stay in the attack pose after landing.")]
        public float JumpStabLandingDuration { get; set; } = 1f;


        /// <summary>
        /// Any value above zero overrides RunInDownStabDistance; zero or less falls back to the
        /// class value.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(CATEGORY_INSTANCE_KATANA)]
        [Description("Instance-specific value for RunInDownStabDistance.")]
        public float RunInDownStabDistanceInstance { get; set; }


        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_KATANA)]
        [Description("When using the Down Stab spawn strategy, the distance from the edge of the screen the enemy will land inside the screen. See also RunInDownStabDistanceInstance.")]
        public float RunInDownStabDistance { get; set; } = 285f;


        /// <summary>
        /// Cast to byte for ChangeState: MoveToJump is 40, JumpStab 41 and JumpStabLanding 42.
        /// </summary>
        public enum FootKatanaState
        {
            MoveToJump = 40,
            JumpStab,
            JumpStabLanding,
        }

        public FootKatana() : base()
        {
            MaxHP = 6;
        }

        public override void Init()
        {
            base.Init();

            // In editor mode no attacks are looked up, so the three attack fields stay unset.
            if (!ContextManager.Singleton.EditorMode)
            {
                _meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootKatanaAttack");

                _jumpStabAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootKatanaJumpStab");

                _jumpStabAttackStrategy = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootKatanaJumpStabStrategy");
            }
        }

        protected override void AddStates()
        {
            base.AddStates();

            // Registered after the base states, in the order of FootKatanaState.
            _fsm.AddState(new FSM.State(StateMoveToJump));
            _fsm.AddState(new FSM.State(StateJumpStab));
            _fsm.AddState(new FSM.State(StateJumpStabLanding));
        }

        public override void Reset()
        {
            base.Reset();

            // Reads _meleeAttack, which Init assigns only outside editor mode.
            _defaultAttack = _meleeAttack;

            _currentAttackReach = GetAttackReach(_meleeAttack);

            _jumpStabDistSqr = new Range(JumpStabDistance.Min * JumpStabDistance.Min, JumpStabDistance.Max * JumpStabDistance.Max);

            _jumpStabAttackDistanceSqr = JumpStabAttackDistance * JumpStabAttackDistance;

            // Cleared so a reused instance does not start in spawn-strategy mode.
            _isDoingJumpStabForSpawnStrategy = false;
        }

        protected virtual bool CanDoBlockReaction => true;

        /// <summary>
        /// Ready only when base conditions hold and the target is absent, facing away, or on the
        /// ground with no current attack.
        /// </summary>
        protected override bool IsReadyToAttack => base.IsReadyToAttack && (Target == null || !Target.IsFacing(this) || (Target.CurrentAttack == null && Target.IsOnGround));

        /// <summary>
        /// Turning toward the target is suppressed while the target is airborne.
        /// </summary>
        protected override bool CanFaceTarget => base.CanFaceTarget && Target.IsOnGround;

        protected override bool ShouldFaceSeekMovement => false;

        /// <summary>
        /// Enables the body so physics run, then sets the flag before the state change, because the
        /// JumpStab constructor reads it immediately.
        /// </summary>
        public void DoKatanaDownStab()
        {
            _isDoingJumpStabForSpawnStrategy = true;
            BodyComponent.Enabled = true;
            _fsm.ChangeState((byte)FootKatanaState.JumpStab);
        }

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:

                    // Blocking is checked before the jump, so an incoming hit takes precedence.
                    if (HasAuthority && CanDoBlockReaction && IsAboutToGetHit())
                    {
                        _fsm.ChangeState((byte)EnemySpawnCombatState.Blocking);
                        break;
                    }

                    // RequestSlotToken is last, so because of short-circuiting a token is
                    // requested only when every other condition already passes.
                    if (IsReadyToAttack &&
                        Target != null &&
                        CombatRingSlot != null &&
                        this.IsOnGround &&
                        Target.IsOnGround &&
                        _jumpStabDistSqr.IsWithin(Vector2.DistanceSquared(Position2D, Target.Position2D)) &&
                        RequestSlotToken())
                    {
                        _fsm.ChangeState((byte)FootKatanaState.MoveToJump);
                        break;
                    }

                    base.StateIdle(stateStep, deltaTime);

                    break;

                default:
                    base.StateIdle(stateStep, deltaTime);
                    break;
            }
        }

        protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    // Unlike StateIdle, this check does not consult CanDoBlockReaction.
                    if (HasAuthority && IsAboutToGetHit())
                    {
                        _fsm.ChangeState((byte)EnemySpawnCombatState.Blocking);
                        break;
                    }

                    if (IsReadyToAttack &&
                        Target != null &&
                        CombatRingSlot != null &&
                        this.IsOnGround &&
                        Target.IsOnGround &&
                        _jumpStabDistSqr.IsWithin(Vector2.DistanceSquared(Position2D, Target.Position2D)) &&
                        RequestSlotToken())
                    {
                        _fsm.ChangeState((byte)FootKatanaState.MoveToJump);
                        break;
                    }

                    base.StateSeeking(stateStep, deltaTime);

                    break;

                default:

                    base.StateSeeking(stateStep, deltaTime);

                    break;

            }

        }

        protected void StateMoveToJump(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:

                    // Assigned here so the Tick's CurrentAttack null check reflects this attack.
                    CurrentEnemyAttack = _jumpStabAttack;

                    // Treated as interrupted until the hand-off to JumpStab clears it; otherwise
                    // the destructor stops the attack.
                    _wasStateInterrupted = true;

                    break;

                case FSM.StateStep.Tick:

                    // Without authority, only a missing target aborts; death, KO and a missing
                    // attack are judged only by the authority.
                    if (Target == null || (HasAuthority && (Target.IsDead || Target.IsInStateKO ||CurrentAttack == null)))
                    {
                        OnAttackEnd();
                        break;
                    }

                    float deltaY = Target.Position.Y - Position.Y;

                    Face(Target);

                    // Probes the heightmap 8 units ahead along the vertical walking direction; a
                    // wall there gives up and returns to Idle, which also stops the attack through
                    // the destructor.
                    if (!HasFlyingVehicle && this.Scene != null)
                    {
                        HeightmapInfo hmi = this.Scene.Playfield.GetHeightAtPos(
                            Position2D + Vector2.UnitY * 8f * (float)Math.Sign(deltaY),
                            true
                        );

                        if (hmi != null && (hmi.Flag & PlayfieldFlag.WALL) != 0)
                        {
                            _fsm.ChangeState((byte)EnemyState.Idle);
                            break;
                        }
                    }

                    // Moves only along Y; when deltaY is zero the sign is zero, so the direction
                    // is a zero vector.
                    WalkInDirection(Vector2.UnitY * Math.Sign(deltaY), WalkSpeed * CurrentMovementSpeedFactor, WalkAcceleration * CurrentMovementSpeedFactor, true);

                    // Once the vertical offset is inside the attack's depth range, the flag is
                    // cleared so the attack carries over into JumpStab.
                    if (HasAuthority && CurrentAttack.Depth.IsWithin(deltaY))
                    {
                        _wasStateInterrupted = false;
                        _fsm.ChangeState((byte)FootKatanaState.JumpStab);
                    }

                    break;

                case FSM.StateStep.Destructor:

                    if (_wasStateInterrupted)
                        StopAttack();
                    break;
            }
        }

        protected void StateJumpStab(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentEnemyAttack = _isDoingJumpStabForSpawnStrategy ? _jumpStabAttackStrategy : _jumpStabAttack;

                    // Resets motion to a plain gravity fall before any launch velocity is
                    // computed.
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);

                    PlayAnimation("JumpUp");
                    // Makes the first Tick return early.
                    _isWaitingForCollisionUpdate = true;

                    _wasStateInterrupted = true;

                    if (HasAuthority)
                    {
                        Vector3? jumpStabTarget = null;

                        if (_isDoingJumpStabForSpawnStrategy)
                        {
                            GameCamera2d camera = Scene2d.Active.CurrentCamera;
                            if (camera == null)
                            {
                                OnAttackEnd();
                                break;
                            }

                            // Repositions before reading the position, because the landing point
                            // below keeps the current Y and Z.
                            RepositionForRunIn();

                            Rectangle camRect = camera.GetScreenZone();

                            float xOffsetOut =  RunInDownStabDistanceInstance > 0f ? RunInDownStabDistanceInstance : RunInDownStabDistance;

                            // Measured inward from the left screen edge when facing right,
                            // otherwise from the right edge; with camRect.Left 0 and the default
                            // 285, X becomes 285.
                            jumpStabTarget = Position.WithX(IsFacingRight ? camRect.Left + xOffsetOut : camRect.Right - xOffsetOut);
                        }
                        else
                        {
                            if(Target == null)
                            {
                                OnAttackEnd();
                                break;
                            }

                            Face(this.Target);

                            _jumpStabAttackTarget = Target.Position2D;

                            // Adds the target's height, so the aim point follows a target that is
                            // off the ground.
                            jumpStabTarget = Target.Position + Vector3.UnitZ * Target.CurrentHeight;
                        }

                        Vector3 deltaVec = (Vector3)jumpStabTarget - this.Position;

                        Vector2 dirN = ParisMath.NormalizedOrZero(deltaVec.ToVector2());

                        float xMag = deltaVec.ToVector2().Length();
                        float yMag = deltaVec.Z;

                        // A near-zero horizontal distance skips the launch and falls through to
                        // OnAttackEnd.
                        if(Math.Abs(xMag) > .01f)
                        {
                            float targetTheta = (float)Math.Atan(yMag / xMag);

                            // Each component of the distance is divided by its own ratio; for xMag
                            // 200 and yMag 0, theta is 0 and time is 200/200 = 1 second.
                            float time = (float)((Math.Abs(xMag * Math.Cos(targetTheta))) / JumpStabDistanceToTimeRatio.X + (Math.Abs(yMag * Math.Sin(targetTheta))) / JumpStabDistanceToTimeRatio.Y);

                            if (time > 0f)
                            {
                                float units_per_second_x = xMag / time;

                                // Vertical speed chosen so the gravity term over the flight time
                                // matches the height change; with yMag 0 it reduces to
                                // GravityAcceleration·time/2 before clamping.
                                float units_per_second_z = -(yMag - GravityAcceleration * .5f * time * time) / time;

                                // With the default ratio Y of 450, the speed is held between 300
                                // and 900.
                                units_per_second_z = ParisMath.Clamp(units_per_second_z, JumpStabDistanceToTimeRatio.Y / 1.5f, JumpStabDistanceToTimeRatio.Y * 2f);

                                BodyComponent.Displacement.Speed = new Vector3(dirN * units_per_second_x, units_per_second_z);
                                // Horizontal max speed equals the launch speed, so only the
                                // vertical axis is left to gravity's cap.
                                BodyComponent.Displacement.MaxSpeed = new Vector3(dirN * units_per_second_x, GravityMaxSpeed);

                                BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);

                                if (!_isDoingJumpStabForSpawnStrategy)
                                {
                                    FX dustFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(
                                    GameSettings.Singleton.EnvironmentalVFXPath,
                                    new Vector3(Position.X, Position.Y - 0.1f, Position.Z));

                                    dustFX.PlayAnimation("DustJump");

                                    dustFX.HorizontalFlipped = this.HorizontalFlipped;
                                }

                                // Leaves the Constructor here; every path that did not launch
                                // reaches OnAttackEnd below.
                                break;
                            }
                        }

                        OnAttackEnd();
                    }

                    break;

                case FSM.StateStep.Tick:

                    // The CAMERA flag is added only once the body is fully on screen, and the
                    // destructor removes it again outside Survival mode.
                    if ((BodyComponent.CollisionMask & CollisionFlag.CAMERA) == CollisionFlag.NONE &&
                        IsFullyOnScreen)
                    {
                        BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
                    }

                    UpdateAttack(deltaTime);

                    // Skips the first Tick after the constructor.
                    if (_isWaitingForCollisionUpdate)
                    {
                        _isWaitingForCollisionUpdate = false;
                        break;
                    }

                    // Ground contact counts as a landing only while the attack animation or its
                    // loop is playing.
                    if (IsOnGround)
                    {
                        if (Animator.CurrentAnimationName == CurrentAttack.Anim || Animator.CurrentAnimationName == CurrentAttack.AnimLoop)
                        {
                            _wasStateInterrupted = false;
                            _fsm.ChangeState((byte)FootKatanaState.JumpStabLanding);
                            break;
                        }
                    }

                    
                    // In spawn-strategy mode the stab starts on the first eligible tick; otherwise
                    // it starts once within JumpStabAttackDistance of the captured point.
                    if (Animator.CurrentAnimationName == "JumpUp" &&
                        (_isDoingJumpStabForSpawnStrategy || Vector2.DistanceSquared(Position2D, _jumpStabAttackTarget) < _jumpStabAttackDistanceSqr))
                    {
                        StartAttack(CurrentAttack, Character.HomingDataType.Normal, true);
                        _attackLoopTimer = null;
                        break;
                    }


                    break;

                case FSM.StateStep.Destructor:

                    if (_wasStateInterrupted)
                        StopAttack();

                    if (GameInfo.Singleton.GameMode != GameMode.Survival)
                        BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;

                    // Cleared on every exit, so the next JumpStab defaults to the regular attack
                    // unless DoKatanaDownStab sets it again.
                    _isDoingJumpStabForSpawnStrategy = false;

                    break;
            }
        }

        protected void StateJumpStabLanding(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Stops horizontal motion on landing, leaving only gravity.
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);

                    PlayAnimation("KatanaDownstabland1");
                    SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters", -0.1f, true);
                    _localTimer = JumpStabLandingDuration;

                    break;

                case FSM.StateStep.Tick:
                    // Stage 1 advances to stage 2 when finished; stage 2 holds until the timer
                    // expires, then stage 3 plays; stage 3 finishing ends the attack.
                    if (Animator.Finished)
                    {
                        if (Animator.CurrentAnimationName == "KatanaDownstabland1")
                            PlayAnimation("KatanaDownstabland2");
                        else if (Animator.CurrentAnimationName == "KatanaDownstabland3")
                        {
                            OnAttackEnd();
                            break;
                        }
                    }

                    _localTimer -= deltaTime;

                    if (_localTimer <= 0f && Animator.CurrentAnimationName == "KatanaDownstabland2")
                        PlayAnimation("KatanaDownstabland3");
                    break;

                case FSM.StateStep.Destructor:

                    // Stops the attack on every exit, whether the sequence completed or was
                    // interrupted.
                    StopAttack();

                    break;
            }
        }


    }
}
