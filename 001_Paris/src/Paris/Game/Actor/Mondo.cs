/*
 * Implements a skateboarding player character on top of Player, with a skate underlay drawn behind
 * the body and a set of extra aerial moves: a bounce jump after a dive kick that hits, a wall
 * jump, a once-per-air backflip dodge, its own super dive kick and a chargeable super flying kick.
 * PlayAnimation keeps the underlay in step with the body by playing the body animation's name with
 * "Skate" appended. Flags such as _hasWallJumped, _hasAirDodged and _isJumpAfterDiveKick limit
 * these moves while airborne; they are cleared by Tick on landing and by Reset. The Jump and Fall
 * handlers run custom code both before and after the base handler. The code before the base
 * handler catches the wall-jump input and counts down the delay timers. The code after it handles
 * the backflip and steering.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Actor.Components;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.FSM;
using System;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Player subclass whose movement uses the skateboard deceleration values and the skate
    /// underlay unless the mutation is applied.
    /// </summary>
    public class Mondo : Player
    {
        protected const string CATEGORY_CLASS_MONDO = "Class - Mondo";
        /// <summary>
        /// Set by OnAttackOutcome when the current dive kick hits. It is consumed on the next
        /// DiveKick tick to bounce into Jump and cleared when DiveKick exits, so one hit gives at
        /// most one bounce.
        /// </summary>
        protected bool _wantsToJumpAfterDiveKick = false;
        /// <summary>
        /// True for the bounce jump that follows a dive kick. It turns off base jump movement
        /// through ShouldHandleMovementJump, enables direct stick steering once the bounce delay
        /// expires, and survives a Jump to Fall change.
        /// </summary>
        protected bool _isJumpAfterDiveKick = false;
        /// <summary>
        /// Allows one wall jump per airborne period. Tick clears it on the ground unless the
        /// character is knocked out.
        /// </summary>
        protected bool _hasWallJumped = false;
        /// <summary>
        /// Allows one aerial backflip per airborne period. It is set in DoAerialBackflip and
        /// cleared with _hasWallJumped.
        /// </summary>
        protected bool _hasAirDodged = false;
        /// <summary>
        /// Null unless the super dive kick was entered from Backflip. In that case it holds the
        /// backflip's horizontal speed, which is reused at the start of Delivery instead of the
        /// attack's own speed.
        /// </summary>
        protected float? _superDiveKickHorizontalSpeedOverride = default;
        /// <summary>
        /// Counts down in Jump and Fall ticks after a wall jump. While it is positive,
        /// ShouldHandleMovementJump stays false, so input cannot override the push away from the
        /// wall.
        /// </summary>
        protected float _wallJumpMovementDelayTimer = 0f;
        /// <summary>
        /// Counts down like the wall-jump timer. Stick steering of the dive-kick bounce starts only
        /// once it reaches zero or below.
        /// </summary>
        protected float _diveKickBounceMovementDelayTimer = 0f;
        /// <summary>
        /// Set once the charge loop of the super flying kick has played through once. After that
        /// the release check runs on every tick instead of only at the end of a loop.
        /// </summary>
        protected bool _hasSuperFlyingKickAttack1LoopedOnce = false;

        /// <summary>
        /// Created in Init and set to null in Uninit. PlayAnimation, PlayVehicleAnimation and
        /// several states dereference it, so they rely on Init having run.
        /// </summary>
        private OverlayComponent _skateUnderlay;
        /// <summary>
        /// Charge phase of the super flying kick. It is looked up only outside editor mode, so it
        /// stays null in the editor.
        /// </summary>
        private PlayerAttackStats _superFlyingKickPreAttack;

        /// <summary>
        /// Class-scoped tunables listed under the Mondo category. The delay values are seconds,
        /// because the states subtract deltaTime from them.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float DiveKickJumpHorizontalSpeed { get; set; } = 200f;

        /// <summary>
        /// Written as the Z speed of the bounce, positive as in the other upward impulses here.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float DiveKickJumpVerticalSpeed { get; set; } = 425f;

        /// <summary>
        /// Seconds after the bounce starts before the stick can steer it.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float DiveKickBounceMovementDelay { get; set; } = 0.25f;

        /// <summary>
        /// Multiplied by the raw input direction when steering the bounce. For example, input (0.6,
        /// 0.8) gives a horizontal max speed of (150, 200).
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float JumpAfterDiveKickMoveSpeed { get; set; } = 250f;

        /// <summary>
        /// Used in place of the base run deceleration whenever the mutation is not applied; the
        /// walk value below works the same way.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public Vector2 SkateboardSprintDeceleration { get; set; } = new Vector2(150f, 900f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public Vector2 SkateboardWalkDeceleration { get; set; } = new Vector2(150f, 900f);

        /// <summary>
        /// Z speed set when the super dive kick enters Delivery. After that, SuperDiveKickGravity
        /// acts on Z up to GravityMaxSpeed.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float SuperDiveKickInitialVerticalSpeed { get; set; } = -150f;

        /// <summary>
        /// Once the special button's held timer exceeds this many seconds, the charge is
        /// force-released.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float SuperFlyingKickAttackButtonHoldDurationMax { get; set; } = 2f;

        /// <summary>
        /// X speed away from the wall after the wall jump, signed by the new facing.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float WallJumpHorizontalImpulse { get; set; } = 200f;

        /// <summary>
        /// The default is read from the GameSettings singleton when the object is constructed.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float WallJumpVerticalImpulse { get; set; } = GameSettings.Singleton.JumpImpulse;

        /// <summary>
        /// Value loaded into _wallJumpMovementDelayTimer when the wall jump launches.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float WallJumpMovementDelay { get; set; } = 0.5f;

        /// <summary>
        /// Assigned to _attackLoopTimer when the super dive kick starts. Touching the ground zeroes
        /// the timer.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float SuperDiveKickLoopDuration { get; set; } = 0.5f;

        /// <summary>
        /// In the airborne backflip, Speed becomes the horizontal max speed along the facing and
        /// Deceleration becomes the X acceleration.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public Impulse AerialBackflipImpulse { get; set; } = new Impulse(GameSettings.Singleton.BackflipSpeed, GameSettings.Singleton.BackflipAcceleration);

        /// <summary>
        /// Distance ahead that CheckIsNearWall probes for a wall. It is also added to the margin
        /// used against the camera bounds.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float NearWallOrCameraDistance { get; set; } = 8f;

        /// <summary>
        /// Added to AnimationOffset.X, signed by facing, during the wall-jump animation when riding
        /// a vehicle. The state's destructor resets the offset.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category(CATEGORY_CLASS_MONDO), Description("")]
        public float WallJumpTransitionHorizontalOffset { get; set; } = 9f;

        /// <summary>
        /// False during the dive-kick bounce, and for WallJumpMovementDelay seconds after a wall
        /// jump. For example, with the 0.5 delay, base jump movement is skipped for about half a
        /// second of Jump or Fall ticks.
        /// </summary>
        protected override bool ShouldHandleMovementJump => !_isJumpAfterDiveKick && (!_hasWallJumped || _wallJumpMovementDelayTimer <= 0f);
        protected override bool CanAerialBackflip => true;

        /// <summary>
        /// Without the mutation, braking uses the skateboard values, by default (150, 900), instead
        /// of the base ones.
        /// </summary>
        protected override Vector2 CurrentRunDeceleration => IsMutationApplied ? base.CurrentRunDeceleration : SkateboardSprintDeceleration;
        protected override Vector2 CurrentWalkDeceleration => IsMutationApplied ? base.CurrentWalkDeceleration : SkateboardWalkDeceleration;

        /// <summary>
        /// Names of the radical-mode start and end animations for the underlay.
        /// </summary>
        public override string RadicalModeStartUnderlayAnim => "RadicalModeStartSkate";
        public override string RadicalModeEndUnderlayAnim => "RadicalModeEndSkate";
        public override OverlayComponent UnderlayComponent => _skateUnderlay;

        public Mondo()
        {

        }

        /// <summary>
        /// The underlay is created and registered before base.Init, so PlayAnimation, which
        /// dereferences it, can run during base initialisation.
        /// </summary>
        public override void Init()
        {
            // The underlay shares the body's animation set path and starts drawn behind the body.
            _skateUnderlay = new OverlayComponent("Skate overlay", Animator.AnimationSetPath, false)
            {
                IsRenderedOver = false
            };

            // Messages from the underlay animator go through the same handler as the body's, so
            // OverlayStart and OverlayEnd can come from either animation.
            _skateUnderlay.Animator.AnimMessageTriggered += (sender, e) => AnimationMessageReceived(_skateUnderlay.Animator, e.Message);

            AddComponent(_skateUnderlay);

            if (!ContextManager.Singleton.EditorMode)
            {
                // Cast to PlayerAttackStats so it can be assigned to CurrentPlayerAttack in the
                // super flying kick.
                _superFlyingKickPreAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("MondoPreSuperFlyingKick");
            }

            base.Init();
        }

        public override void Uninit()
        {
            // Base teardown runs while the underlay reference still exists; only then is the
            // reference dropped.
            base.Uninit();

            _skateUnderlay = null;
        }

        public override void Tick(float deltaTime)
        {
            // Base logic runs first, so grounding decided this tick is seen before the air flags
            // are cleared.
            base.Tick(deltaTime);

            if (IsOnGround && !IsKO && !IsInStateKO)
            {
                // Landing while not knocked out restores the wall jump and the air dodge.
                _hasWallJumped = false;
                _hasAirDodged = false;
            }
        }

        public override void Reset()
        {
            base.Reset();

            // Vehicle offset used for this character; it is set again on every Reset.
            _vehicleOffset = new Vector2(0, -6f);
            _wantsToJumpAfterDiveKick = false;
            _isJumpAfterDiveKick = false;
            _hasWallJumped = false;
            _hasAirDodged = false;
            // default for a nullable float is null, meaning no backflip speed carry-over.
            _superDiveKickHorizontalSpeedOverride = default;
        }

        protected override void AddStates()
        {
            base.AddStates();

            // Adds the wall-jump transition on top of the base states. Jump and Fall enter it
            // through MondoState.WallJumpTransition.
            _fsm.AddState(StateWallJumpTransition);
        }

        /// <summary>
        /// Mirrors each body animation on the underlay under the name with "Skate" appended, for
        /// example "Walk" and "WalkSkate". The underlay is stopped instead when the mutation is
        /// applied and should render, when riding a vehicle, or when no such animation exists.
        /// </summary>
        public override void PlayAnimation(string animation, bool keepFrame = false, float speed = 1)
        {
            // Cleared on every new animation so an earlier OverlayStart does not keep the underlay
            // on top of the next animation.
            _skateUnderlay.IsRenderedOver = false;

            base.PlayAnimation(animation, keepFrame, speed);

            string overlayAnim = animation + "Skate";

            // && binds tighter than ||, so the mutation test is one group and each of the other
            // two conditions stops the underlay on its own.
            if (IsMutationApplied && ShouldRenderMutation || VehicleType != VehicleType.None || !_skateUnderlay.Animator.HasAnimationByName(overlayAnim))
            {
                _skateUnderlay.Stop(); return;
            }

            // Read after base.PlayAnimation, so these are the body's frame and delay after any
            // keepFrame handling.
            int currentFrameID = Animator.CurrentFrameID;
            float delay = Animator.Delay;
            if (_skateUnderlay.Animator.CurrentAnimationName == overlayAnim)
            {
                // Replay restarts the animation when the name already matches, because Play would
                // not restart it.
                _skateUnderlay.Animator.Replay();
            }
            else
            {
                _skateUnderlay.Play(overlayAnim);
            }

            if (keepFrame)
            {
                // With keepFrame, the underlay is put on the same frame and delay as the body, so
                // the two stay in sync.
                _skateUnderlay.Animator.CurrentFrameID = currentFrameID;
                _skateUnderlay.Animator.Delay = delay;
            }
            // The speed is applied in every case, so the underlay plays at the body's rate.
            _skateUnderlay.Animator.PlaySpeed = speed;
        }

        /// <summary>
        /// Once the vehicle animator is visible, the skate underlay stops so the two are not drawn
        /// together.
        /// </summary>
        public override void PlayVehicleAnimation(VehicleAnimationState animationState, bool keepFrame = false, float speed = 1)
        {
            base.PlayVehicleAnimation(animationState, keepFrame, speed);

            if (_vehicleAnimator?.Visible == true)
            {
                _skateUnderlay.Stop();
            }
        }

        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

            // Only a dive kick that has hit sets the bounce request; StateDiveKick acts on it on
            // its next tick.
            if (_currentAttackDamageInfo != null && _currentAttackDamageInfo.HasHit && _fsm.IsInState((byte)PlayerStates.DiveKick))
            {
                _wantsToJumpAfterDiveKick = true;
            }
        }

        /// <summary>
        /// Marks the air dodge as used and enters Backflip. Facing and impulse are set up in
        /// StateBackflip's constructor.
        /// </summary>
        private void DoAerialBackflip(Vector2 dir)
        {
            _hasAirDodged = true;

            _fsm.ChangeState((byte)PlayerStates.Backflip);
        }

        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            switch (messageName)
            {
                case "Landed":
                    // A "Landed" message during a backflip that is still airborne puts gravity
                    // back on Z, so the character falls instead of treating the animation as a
                    // landing.
                    if (_fsm.CurrentState == (byte)PlayerStates.Backflip && !OnGround)
                        BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(GravityAcceleration);
                    break;
                // These two messages let an animation move the underlay in front of or behind the
                // body.
                case "OverlayStart":
                    _skateUnderlay.IsRenderedOver = true;
                    break;
                case "OverlayEnd":
                    _skateUnderlay.IsRenderedOver = false;
                    break;
            }
        }

        /// <summary>
        /// Reports a wall ahead when the floor at a point just ahead is missing or too high, or
        /// when that point is too close to the camera edge. The probe uses the input X and falls
        /// back to facing when there is no horizontal input. A partial stick such as 0.5 probes 4
        /// units ahead instead of 8.
        /// </summary>
        protected bool CheckIsNearWall()
        {
            bool isNearWall = false;

            float dirX = GetDirection().X;
            if (dirX == 0f)
                dirX = HorizontalValue;

            Vector2 frontPoint = Position2D + Vector2.UnitX * dirX * NearWallOrCameraDistance;
            // Looks up the floor under the point ahead, using the body's collision rectangle.
            HeightmapInfo hmi = RigidBody.FindFloorHeight3D(BodyComponent.CollisionRect.InflateExt(0, -1), frontPoint);
            // Counts as a wall when there is no heightmap hit, no FLOOR flag, a height of 32767 or
            // more (the largest short value), or ground at least 8 units above the current Z.
            if (hmi == HeightmapInfo.Empty || (hmi.Flag & PlayfieldFlag.FLOOR) == 0 || hmi.Height >= 32767 || hmi.Height - Position.Z >= 8f)
            {
                isNearWall = true;
            }
            else
            {
                // The floor ahead is walkable, so the camera bounds are checked as the other kind
                // of wall.
                Rectangle cameraBounds = Scene.CurrentCamera.GetCollisionBounds();
                // The margin is the camera offset plus half the body width plus the probe
                // distance. For example, with offset 0 and width 16 the margin is 16, so a probe
                // point at x=100 is near a right edge at 110 (100+16 > 110) but not at 120.
                if (frontPoint.X - (BodyComponent.CameraBoundsOffsetHorizontal + BodyComponent.CollisionRect.Width * 0.5f + NearWallOrCameraDistance) < cameraBounds.Left
                    || frontPoint.X + (BodyComponent.CameraBoundsOffsetHorizontal + BodyComponent.CollisionRect.Width * 0.5f + NearWallOrCameraDistance) > cameraBounds.Right)
                {
                    isNearWall = true;
                }
            }

            return isNearWall;
        }

        #region States
        /// <summary>
        /// Extra state id used by this class; Jump and Fall cast it to byte for ChangeState.
        /// </summary>
        protected enum MondoState
        {
            WallJumpTransition = 90,
        }

        /// <summary>
        /// Keeps the skate underlay showing IdleSkate when the body idles during cutscenes, and
        /// copies the body's colour tint onto it, including on exit.
        /// </summary>
        protected override void StateCutscene(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateCutscene(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (Animator.CurrentAnimationName == "Idle" && _skateUnderlay.Animator.CurrentAnimationName != "IdleSkate")
                    {
                        // Sets the animation name directly instead of calling Play.
                        _skateUnderlay.Animator.CurrentAnimationName = "IdleSkate";
                    }
                    _skateUnderlay.Animator.AnimColor = Animator.AnimColor;
                    break;
                case FSM.StateStep.Destructor:
                    _skateUnderlay.Animator.AnimColor = Animator.AnimColor;
                    break;
            }
        }

        /// <summary>
        /// Adds the airborne version of the backflip when the mutation is not applied. Only the
        /// authoritative instance changes facing and physics; every instance plays the Airdodge
        /// animation.
        /// </summary>
        public override void StateBackflip(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateBackflip(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (!IsMutationApplied && CanAerialBackflip && !OnGround)
                    {
                        if (HasAuthority)
                        {
                            Vector2 dir = GetDirection();
                            // Flip character if direction is the opposite of the character's horizontal value
                            if (dir.X != 0f && Math.Sign(dir.X) != HorizontalValue)
                            {
                                // Turns to face the input first, so HorizontalValue below points
                                // where the player pushed.
                                HorizontalFlipped = !HorizontalFlipped;
                            }
                            // Moves along the facing at the impulse speed. The X acceleration acts
                            // as the deceleration, and Z keeps gravity.
                            BodyComponent.Displacement.MaxSpeed = new Vector3(AerialBackflipImpulse.Speed * HorizontalValue, 0, 0);
                            BodyComponent.Displacement.Acceleration = new Vector3(AerialBackflipImpulse.Deceleration, 0, GravityAcceleration);
                        }
                        PlayAnimation("Airdodge");
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles the bounce after a dive kick that hit. The facing is reversed, the state changes
        /// to Jump, and bounce speeds are set; the request is always cleared when DiveKick exits.
        /// </summary>
        public override void StateDiveKick(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateDiveKick(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    // HasChanged skips the bounce if the base handler already left DiveKick this
                    // tick.
                    if (_wantsToJumpAfterDiveKick && !IsFrozen && !_fsm.HasChanged)
                    {
                        _isJumpAfterDiveKick = true;
                        // Starts the delay before stick steering takes over.
                        _diveKickBounceMovementDelayTimer = DiveKickBounceMovementDelay;

                        // Flipping first makes HorizontalValue below point back the way the kick
                        // came.
                        HorizontalFlipped = !HorizontalFlipped;
                        _fsm.ChangeState((byte)PlayerStates.Jump);

                        // Speeds are written after ChangeState, so they are the last values set
                        // this tick. X uses the new facing and Z gives the upward bounce.
                        BodyComponent.Displacement.Speed = new Vector3(DiveKickJumpHorizontalSpeed * HorizontalValue, 0f, DiveKickJumpVerticalSpeed);
                        // Copies the X and Y of the new speed into MaxSpeed and keeps the existing
                        // Z cap.
                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed.WithZ(BodyComponent.Displacement.MaxSpeed.Z);

                        PlayAnimation("JumpRoll");

                    }
                    break;
                case FSM.StateStep.Destructor:
                    _wantsToJumpAfterDiveKick = false;
                    break;
            }
        }

        /// <summary>
        /// Lets a rising kick be cancelled into the aerial backflip while airborne, when no air
        /// dodge has been used this air time.
        /// </summary>
        public override void StateRisingKick(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateRisingKick(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (!_fsm.HasChanged && !IsMutationApplied && !OnGround && !_hasAirDodged)
                    {
                        if (ShouldBackflip())
                        {
                            Vector2 dir = GetDirection();

                            DoAerialBackflip(dir);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Pre-base: the wall jump needs a jump press while the super-jump double-tap window is
        /// still open. It also needs a wall ahead, or an X collision with the playfield or camera
        /// while MaxSpeed.X points against the facing. Post-base: it handles the backflip and
        /// dive-kick steering.
        /// </summary>
        public override void StateJump(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (HasAuthority && !_hasWallJumped && !IsMutationApplied && _superJumpDoubleTapTimer > 0f && IsJustTriggered(Controller.JumpAction))
                    {
                        if (CheckIsNearWall() || ((BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.CameraCollision.X != 0f) && Math.Sign(BodyComponent.Displacement.MaxSpeed.X) == -HorizontalValue))
                        {
                            // Returning skips the timer countdown and base.StateJump for this
                            // tick.
                            _fsm.ChangeState((byte)MondoState.WallJumpTransition);
                            return;
                        }
                    }
                    // The timers run down only on ticks that do not start a wall jump.
                    _wallJumpMovementDelayTimer -= deltaTime;
                    _diveKickBounceMovementDelayTimer -= deltaTime;
                    break;
                case FSM.StateStep.Destructor:
                    // Prevent others situations from interacting with this delay
                    if (_fsm.NextState != (byte)PlayerStates.Fall)
                    {
                        // Going from Jump to Fall keeps both delays running; any other exit clears
                        // them.
                        _wallJumpMovementDelayTimer = 0f;
                        _diveKickBounceMovementDelayTimer = 0f;
                    }
                    break;
            }

            // Base handling runs between the two custom passes.
            base.StateJump(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (!_fsm.HasChanged)
                    {
                        // The backflip takes priority over steering the bounce.
                        if (!IsMutationApplied && !OnGround && !_hasAirDodged && ShouldBackflip())
                        {
                            Vector2 dir = GetDirection();

                            DoAerialBackflip(dir);
                        }
                        else if (_isJumpAfterDiveKick && _diveKickBounceMovementDelayTimer <= 0f)
                        {
                            Vector2 dir = GetDirection();
                            // With no input, the bounce keeps its current motion. Otherwise the
                            // impulse becomes the max speed. For example, dir (-1, 0) gives
                            // MaxSpeed (-250, 0, GravityMaxSpeed), and the character faces left.
                            if (dir.Length() > 0)
                            {
                                // Override character movement to an impulse
                                Vector2 impulse = JumpAfterDiveKickMoveSpeed * dir;
                                BodyComponent.Displacement.MaxSpeed = impulse.ToVector3().WithZ(GravityMaxSpeed);
                                // Facing follows the sign of input X; pure vertical input (X = 0)
                                // leaves the character facing right.
                                HorizontalFlipped = dir.X < 0f;
                            }
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // Prevent others situations from interacting with this delay
                    if (_fsm.NextState != (byte)PlayerStates.Fall)
                    {
                        // The bounce flag, like the timers, carries into Fall.
                        _isJumpAfterDiveKick = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Same wall-jump and steering logic as StateJump, but the wall jump needs no double-tap
        /// window. Here the delays and the bounce flag are cleared on every exit.
        /// </summary>
        public override void StateFall(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (HasAuthority && !_hasWallJumped && !IsMutationApplied && IsJustTriggered(Controller.JumpAction))
                    {
                        if (CheckIsNearWall() || ((BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.CameraCollision.X != 0f) && Math.Sign(BodyComponent.Displacement.MaxSpeed.X) == -HorizontalValue))
                        {
                            _fsm.ChangeState((byte)MondoState.WallJumpTransition);
                            return;
                        }
                    }
                    // The countdown continues the delays carried over from Jump.
                    _wallJumpMovementDelayTimer -= deltaTime;
                    _diveKickBounceMovementDelayTimer -= deltaTime;
                    break;
                case FSM.StateStep.Destructor:
                    _wallJumpMovementDelayTimer = 0f;
                    _diveKickBounceMovementDelayTimer = 0f;
                    break;
            }

            base.StateFall(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    // Here HasChanged is part of the backflip condition, so the steering branch is
                    // reached whenever any backflip condition fails.
                    if (!_fsm.HasChanged && !IsMutationApplied && !OnGround && !_hasAirDodged && ShouldBackflip())
                    {
                        Vector2 dir = GetDirection();

                        DoAerialBackflip(dir);
                    }
                    else if (_isJumpAfterDiveKick && _diveKickBounceMovementDelayTimer <= 0f)
                    {
                        Vector2 dir = GetDirection();
                        if (dir.Length() > 0)
                        {
                            // Override character movement to an impulse
                            Vector2 impulse = JumpAfterDiveKickMoveSpeed * dir;
                            BodyComponent.Displacement.MaxSpeed = impulse.ToVector3().WithZ(GravityMaxSpeed);
                            HorizontalFlipped = dir.X < 0f;
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // Exiting Fall always ends the bounce steering.
                    _isJumpAfterDiveKick = false;
                    break;
            }
        }

        /// <summary>
        /// When riding a vehicle without the mutation, the vehicle plays its own shoulder-bash
        /// animation, and spark FX are hidden and blocked for the attack. The destructor reverses
        /// this and puts the vehicle back to idle.
        /// </summary>
        public override void StateShoulderBashAttack(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateShoulderBashAttack(stateStep, deltaTime);

            const string ANIM_NAME = "MondoShoulderbash";
            switch(stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (!IsMutationApplied && VehicleType != VehicleType.None)
                    {
                        _vehicleAnimator.Play(ANIM_NAME);
                        _vehicleAnimator.HorizontalFlipped = HorizontalFlipped;
                        _isCustomVehicleAnimatorAnim = true;
                        // Brake time is zeroed while the custom vehicle animation plays.
                        _vehicleBrakeTime = 0f;

                        if (_vehicleSparkFXFront != null)
                            _vehicleSparkFXFront.Visible = false;

                        if (_vehicleSparkFXBack != null)
                            _vehicleSparkFXBack.Visible = false;

                        _canSpawnVehicleFX = false;
                    }
                    break;
                case FSM.StateStep.Destructor:
                    if (!IsMutationApplied && VehicleType != VehicleType.None)
                    {
                        _isCustomVehicleAnimatorAnim = false;
                        if (_vehicleSparkFXFront != null)
                            _vehicleSparkFXFront.Visible = true;

                        if (_vehicleSparkFXBack != null)
                            _vehicleSparkFXBack.Visible = true;

                        _canSpawnVehicleFX = true;
                        PlayVehicleAnimation(VehicleAnimationState.Idle);
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirrors the vehicle handling of the shoulder bash. In the constructor the vehicle
        /// animation is started only on instances without authority. On the authoritative instance
        /// it starts during Tick, once the body reaches "HeavyswingAttack" and the vehicle is not
        /// already playing it.
        /// </summary>
        protected override void StateHeavySwingAttack(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateHeavySwingAttack(stateStep, deltaTime);

            const string ANIM_NAME = "MondoHeavyswingAttack";
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    if (!HasAuthority && !IsMutationApplied && VehicleType != VehicleType.None)
                    {
                        _vehicleAnimator.Play(ANIM_NAME);
                        _vehicleAnimator.HorizontalFlipped = HorizontalFlipped;
                        _isCustomVehicleAnimatorAnim = true;
                        _vehicleBrakeTime = 0f;

                        if (_vehicleSparkFXFront != null)
                            _vehicleSparkFXFront.Visible = false;

                        if (_vehicleSparkFXBack != null)
                            _vehicleSparkFXBack.Visible = false;

                        _canSpawnVehicleFX = false;
                    }
                    break;
                case FSM.StateStep.Tick:
                    if (HasAuthority && !IsMutationApplied && VehicleType != VehicleType.None
                        && Animator.CurrentAnimationName == "HeavyswingAttack" && _vehicleAnimator.CurrentAnimationName != ANIM_NAME)
                    {
                        _vehicleAnimator.Play(ANIM_NAME);
                        _vehicleAnimator.HorizontalFlipped = HorizontalFlipped;
                        _isCustomVehicleAnimatorAnim = true;
                        _vehicleBrakeTime = 0f;
                    }
                    break;
                case FSM.StateStep.Destructor:
                    if (!IsMutationApplied && VehicleType != VehicleType.None)
                    {
                        _isCustomVehicleAnimatorAnim = false;
                        if (_vehicleSparkFXFront != null)
                            _vehicleSparkFXFront.Visible = true;

                        if (_vehicleSparkFXBack != null)
                            _vehicleSparkFXBack.Visible = true;

                        _canSpawnVehicleFX = true;
                        PlayVehicleAnimation(VehicleAnimationState.Idle);
                    }
                    break;
            }
        }

        /// <summary>
        /// Stands in for the base handler entirely. It starts the attack, waits for Delivery to
        /// launch, falls into Fall when the attack ends, and handles the dunk on exit.
        /// </summary>
        public override void StateSuperDiveKick(FSM.StateStep stateStep, float deltaTime)
        {
            // Do not use base class because we use a specific trail

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentPlayerAttack = _superDiveKickAttack;


                    _superDiveKickHorizontalSpeedOverride = default;
                    // A dive kick started from a backflip keeps the backflip's horizontal speed.
                    if (_fsm.PreviousState == (byte)PlayerStates.Backflip)
                    {
                        _superDiveKickHorizontalSpeedOverride = BodyComponent.Displacement.Speed.X;
                    }

                    // Avoid base inertia
                    BodyComponent.Displacement.ResetSpeed();

                    // A separate trail starts only when the radical-mode trail is not running. It
                    // uses the special colour plus a copy at 60 percent.
                    if (!_radicalModeTrailActive)
                    {
                        CharacterInfo info = CharacterInfo;
                        if (info != null)
                            _trail.Start(new Color[] { info.SpecialTrailColor, info.SpecialTrailColor * 0.6f }, true);
                    }

                    // The special activation may hold its frame; the loop timer is set after
                    // StartAttack.
                    _specialActivationCanHoldFrame = true;
                    StartAttack(CurrentPlayerAttack, Character.HomingDataType.Normal);
                    _attackLoopTimer = SuperDiveKickLoopDuration;
                    StartSpecialActivation();
                    _localTimer = 5f;
                    break;
                case FSM.StateStep.Tick:
                    TimeInAir += deltaTime;
                    _localTimer -= deltaTime;
                    // Touching the ground zeroes the loop timer set in the constructor.
                    if (OnGround)
                    {
                        _attackLoopTimer = 0f;
                    }

                    // The earlier attack state lets the launch below run only on the tick the
                    // attack first enters Delivery.
                    Character.AttackStates prevAttackState = _currentAttackState;
                    bool attackEnded = UpdateAttack(deltaTime, Character.HomingDataType.Normal);

                    if (attackEnded)
                    {
                        _fsm.ChangeState((byte)PlayerStates.Fall);
                    }
                    else if (_currentAttackState == Character.AttackStates.Delivery && prevAttackState != Character.AttackStates.Delivery)
                    {
                        // Separating horizontal speed for more control
                        float horizontalSpeed = _superDiveKickHorizontalSpeedOverride ?? CurrentPlayerAttack.Displacement.Speed * HorizontalValue;
                        // The backflip override wins; otherwise the attack's speed is signed by
                        // facing. For example, 300 facing left gives -300.
                        BodyComponent.Displacement.Speed = new Vector3(horizontalSpeed, 0, SuperDiveKickInitialVerticalSpeed);
                        // The Z cap becomes GravityMaxSpeed, and a kick-specific gravity is
                        // applied to Z.
                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed.WithZ(GravityMaxSpeed);
                        BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(SuperDiveKickGravity);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // The attack stops before the dunk is handled, and then the trail stops.
                    StopAttack();

                    HandleSuperDiveKickDunk();

                    _trail.Stop();
                    break;
            }
        }

        /// <summary>
        /// Wall-jump transition. It freezes the character, plays JumpWall, and on the animation's
        /// last frame turns away from the wall and launches into Jump with the wall-jump impulses.
        /// It also starts the movement delay and spawns the super-jump FX.
        /// </summary>
        protected void StateWallJumpTransition(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.ResetSpeed();
                    // On a vehicle the animation is shifted by the offset along facing; the
                    // destructor sets the offset back to zero.
                    PlayAnimation("JumpWall");

                    if (VehicleType != VehicleType.None)
                        AnimationOffset = AnimationOffset.WithX(AnimationOffset.X + WallJumpTransitionHorizontalOffset * HorizontalValue);

                    break;
                case FSM.StateStep.Tick:
                    if (Animator.Finished)
                    {
                        // Turns away from the wall before the launch direction is computed.
                        HorizontalFlipped = !HorizontalFlipped;

                        bool nextHorizontalFlippedState = HorizontalFlipped;
                        _fsm.ChangeState((byte)PlayerStates.Jump);
                        // The new facing is saved before ChangeState and restored after it, so the
                        // launch keeps the direction away from the wall.
                        HorizontalFlipped = nextHorizontalFlippedState;

                        // For example, facing left after the flip gives X = -200 and Z =
                        // WallJumpVerticalImpulse.
                        BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithX(WallJumpHorizontalImpulse * HorizontalValue).WithZ(WallJumpVerticalImpulse);
                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithX(BodyComponent.Displacement.Speed.X);
                        // Blocks further wall jumps until the character lands.
                        _hasWallJumped = true;

                        // Spawned at the current position, 0.3 lower in Y, and flipped to the new
                        // facing.
                        FX fx = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SuperJumpFX, new Vector3(Position.X, Position.Y - 0.3f, Position.Z), false, false);
                        fx.PlayAnimation(CharacterInfo.SuperJumpFXAnimation);
                        fx.HorizontalFlipped = HorizontalFlipped;

                        // Begins the window in which ShouldHandleMovementJump stays false.
                        _wallJumpMovementDelayTimer = WallJumpMovementDelay;
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // The whole offset is reset, not just the X shift added above.
                    AnimationOffset = Vector3.Zero;
                    break;
            }
        }

        /// <summary>
        /// Two phases. The pre-attack loops while the special button is held. On release, or when
        /// the hold passes SuperFlyingKickAttackButtonHoldDurationMax, it switches to the main
        /// kick. When that animation finishes, the character is launched at the homing target and
        /// slows down. Below 100 horizontal speed it enters recovery and brakes, and when the
        /// attack ends it moves to sprint or a movement state.
        /// </summary>
        protected override void StateSuperFlyingKick(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Flip the right way before doing the attack
                    if (_fsm.PreviousState == (byte)PlayerStates.SuperFlyingKick)
                    {
                        HorizontalFlipped = !HorizontalFlipped;
                    }

                    Vector2 dir = GetDirection();
                    // Horizontal input decides the facing over the flip above.
                    if (dir.X != 0)
                        HorizontalFlipped = dir.X < 0;

                    // Prepares the heavy-attack charge check that CheckHeavyAttack reads during
                    // Tick.
                    SetupCheckHeavyAttack();

                    CurrentPlayerAttack = _superFlyingKickPreAttack;

                    // Avoid base inertia
                    BodyComponent.Displacement.ResetSpeed();

                    _specialActivationCanHoldFrame = true;
                    // The pre-attack starts with Super homing data.
                    StartAttack(CurrentAttack, Character.HomingDataType.Super, false);
                    StartSpecialActivation();
                    if (!_radicalModeTrailActive)
                    {
                        CharacterInfo info = CharacterInfo;
                        if (info != null)
                            _trail.Start(new Color[] { info.SpecialTrailColor, info.SpecialTrailColor * 0.6f }, true);
                    }
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start);

                    // Starting a new kick clears the loop flag and any earlier forced release.
                    _hasSuperFlyingKickAttack1LoopedOnce = false;
                    SpecialAttackButtonForceReleaseHold = false;
                    break;
                case FSM.StateStep.Tick:
                    TimeInAir += deltaTime;
                    // Sprint input is tracked through the whole kick so DoSprintCheck can use it
                    // when the attack ends.
                    StartSprintCheck();
                    bool hasMoved = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, hasMoved);

                    bool attackEnded = false;
                    bool hasHitFoe = false;

                    Character.AttackStates prevAttackState = _currentAttackState;

                    if (_currentAttackState != AttackStates.None)
                    {
                        attackEnded = UpdateAttack(deltaTime);

                        // Cancels are allowed only during the main kick and only on the
                        // authoritative instance.
                        if (CurrentAttack != _superFlyingKickPreAttack && HasAuthority) // Can perform any attack to go back to Idle
                        {
                            // If we perform this attack on the ground and the player has not moved, transition to Idle when the hit is done
                            hasHitFoe = _currentAttackDamageInfo?.HasHit ?? false;

                            if (CheckHeavyAttack(deltaTime))
                            {
                                // A heavy-attack cancel after this kick hits starts fully charged.
                                _forceHeavyAttackFullyCharged = hasHitFoe;
                                break;
                            }

                            if (CheckSpecialAttack())
                                break;

                            // A follow-up attack needs a cancelable attack that hit on the ground
                            // while not frozen, in Delivery or Recovery, with attack input.
                            bool c1 = CurrentPlayerAttack.IsCancelable;
                            bool c2 = HasAuthority && hasHitFoe && !IsFrozen && IsOnGround;
                            bool c3 = (_currentAttackState == AttackStates.Delivery || _currentAttackState == AttackStates.Recovery) && c2 && ShouldAttack();

                            if (c1 && c3)
                            {
                                Vector2 attackDir = GetDirection();
                                bool stationary = attackDir.X != 0;

                                // If the follow-up starts, the character turns toward the input
                                // and changes to Idle or Walk; either way the rest of this tick is
                                // skipped.
                                if (TryStartAttack(stationary ? _stationaryAttack : _movingAttack))
                                {
                                    CheckChangeDirection();
                                    _fsm.ChangeState((byte)(stationary ? (byte)PlayerStates.Idle : (byte)PlayerStates.Walk));
                                }

                                break;
                            }

                        }

                    }

                    // The main kick's wind-up animation has finished, so the launch starts.
                    if (Animator.Finished && CurrentPlayerAttack != _superFlyingKickPreAttack && Animator.CurrentAnimationName == CurrentAttack.Anim)
                    {
                        Vector3 impulseDir = StartAttackAndAimAtHomingTarget(Character.HomingDataType.Super, SuperFlyingKickImpulse.Speed, false);

                        // Speed points along the aim direction. A zero max speed, with the impulse
                        // deceleration on every axis, lets the displacement wind the speed down.
                        BodyComponent.Displacement.Speed = impulseDir * SuperFlyingKickImpulse.Speed;
                        BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
                        BodyComponent.Displacement.Acceleration = Vector3.One * SuperFlyingKickImpulse.Deceleration;
                        PlayAnimation(CurrentAttack.AnimLoop);
                    }

                    // Caps the charge by forcing a release once the hold runs past the limit.
                    if (_specialAttackButtonHeldTimer > SuperFlyingKickAttackButtonHoldDurationMax)
                        SpecialAttackButtonForceReleaseHold = true;


                    // After the first full loop of the pre-attack, the release check runs on every
                    // tick.
                    if (CurrentPlayerAttack == _superFlyingKickPreAttack && Animator.CurrentAnimationName == CurrentAttack.AnimLoop
                        && (Animator.Finished || _hasSuperFlyingKickAttack1LoopedOnce))
                    {
                        _hasSuperFlyingKickAttack1LoopedOnce = true;

                        // A held timer at zero or below means the button was released.
                        if (_specialAttackButtonHeldTimer <= 0f || SpecialAttackButtonForceReleaseHold)
                        {
                            StopAttack();
                            CurrentPlayerAttack = _superFlyingKickAttack;
                            PlayAnimation(CurrentAttack.Anim);
                            // The hold is marked released and its timer cleared as the main kick
                            // begins.
                            SpecialAttackButtonForceReleaseHold = true;
                            _specialAttackButtonHeldTimer = 0f;
                        }
                    }

                    // Stop rolling when the character speed falls too low
                    if (CurrentPlayerAttack != _superFlyingKickPreAttack && Animator.CurrentAnimationName == CurrentAttack.AnimLoop
                        && Math.Abs(BodyComponent.Displacement.Speed.X) <= 100f && !IsFrozen)
                    {
                        // At 100 or less horizontal speed, the roll switches to its recovery
                        // animation and attack state.
                        PlayAnimation(CurrentAttack.AnimRecovery);
                        _currentAttackState = AttackStates.Recovery;
                    }


                    if (CurrentPlayerAttack != _superFlyingKickPreAttack)
                    {
                        // Spawn FX when character is landing
                        if (prevAttackState != Character.AttackStates.Recovery && _currentAttackState == Character.AttackStates.Recovery)
                        {
                            // Dust appears on the tick the kick first enters Recovery, facing the
                            // direction of travel.
                            FX fx = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath,
                                new Vector3(Position.X, Position.Y + 0.1f, Position.Z), false, false);
                            fx.PlayAnimation("Sprintdustfx");
                            fx.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0;
                        }

                        // While the braking animation plays, X and Y slow to zero at walk
                        // acceleration and Z keeps gravity.
                        if (Animator.CurrentAnimationName == CurrentAttack.AnimRecovery)
                        {
                            // Adjust the break animation speed
                            BodyComponent.Displacement.Acceleration = new Vector3(WalkAcceleration, WalkAcceleration, GravityAcceleration);
                            BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                        }
                    }


                    // Once the attack ends on the ground, the character sprints if the sprint
                    // check succeeds, and otherwise takes a movement state chosen by
                    // SelectMovementState.
                    if (attackEnded)
                    {
                        // Check transitions
                        if (IsOnGround)
                        {
                            // DoSprintCheck enters Sprint itself when it succeeds.
                            if (!DoSprintCheck(hasMoved))
                                SelectMovementState(true);
                        }
                    }
                    else
                    {
                        // Loop sparks spawn only while the state is unchanged this tick.
                        if (!_fsm.HasChanged)
                            SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // Whether the next state is an attack is passed to StopAttack. The end sparks
                    // are spawned and the trail stops.
                    StopAttack(IsNextStateAnAttackState);
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End);
                    _trail.Stop();
                    break;
            }
        }
        #endregion
    }
}
