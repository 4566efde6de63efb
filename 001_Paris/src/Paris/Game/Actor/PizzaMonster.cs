/*
 * Runs an enemy that waits hidden, surfaces by leaping at its target and dives back into the
 * ground afterwards. The inherited state machine gets three extra states (Stunned,
 * StretchedMeleeAttack, DisappearInGround), and the usual cycle is Seeking, then AttackDefault
 * (PrepareToJump, SetupJump, JumpToTarget), then the END_PIZZAMONSTER_TAUNT message, then
 * DisappearInGround, then back to Seeking. A second animator plays the emerge and dive overlays;
 * it is ticked, paused, placed and rendered together with the body. The instance with authority
 * chooses jumps and most state changes. The stun flag, jump type and jump target are written to
 * packets so that other instances rebuild the same jump.
 */
using Microsoft.Xna.Framework;
using Paris.Game.Combat;
using System;
using System.ComponentModel;
using System.IO;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Types;
using Paris.Game.System;
using Paris.System.FSM;
using CalteRia.Damage;

namespace Paris.Game.Actor
{
    public class PizzaMonster : JumperGrabber
    {
        /// <summary>
        /// Category name under which StunnedDuration is grouped through the System.ComponentModel
        /// Category attribute.
        /// </summary>
        protected const string CATEGORY_CLASS_PIZZAMONSTER = "Class - PizzaMonster";

        /// <summary>
        /// Separate animator for the "Leapgroundstart" and "Leapgroundend" overlays. It is created
        /// in Init, and its Visible and Finished flags tell the states whether the monster is still
        /// coming out of or going into the ground.
        /// </summary>
        protected AnimatedObject2d _groundInOutTransitionAnimator = null;
        /// <summary>
        /// Seconds spent in the current Seeking state. It is reset by that state's constructor and
        /// multiplied by WalkSpeed to decide when the seek destination counts as reached.
        /// </summary>
        protected float _timeSpendSeeking = 0f;
        /// <summary>
        /// Set from !IsOnGround when a non-blocked attack result is processed with authority. It is
        /// cleared by Reset and by the Stunned destructor, and it is replicated.
        /// </summary>
        protected bool _isStunned = false;
        /// <summary>
        /// Looked up by name in Init only outside editor mode. OnAttackEnd compares
        /// CurrentEnemyAttack against it to tell a stretched attack apart from the others.
        /// </summary>
        protected EnemyAttackStats _stretchedMeleeAttack = null;

        /// <summary>
        /// Last jump chosen by SetupJump, recorded only when CanReplicate and sent as a byte.
        /// Replicas pass it back into SetupJump when they enter AttackDefault. It is Unset after
        /// Reset.
        /// </summary>
        private JumpType _replicatedJumpType = JumpType.Unset;
        /// <summary>
        /// One-shot flag set by PrepareToJump. WritePacketInternal sends _targetJumpAttackPos once
        /// and then clears the flag, so the position is sent only in the first packet after a new
        /// jump is prepared.
        /// </summary>
        private bool _replicateTargetJumpAttackPos = false;

        /// <summary>
        /// How a jump begins. FromIdle starts from the visible idle pose and FromGround starts from
        /// underground. None and Unset make SetupJump do no setup.
        /// </summary>
        enum JumpType : int
        {
            Unset,
            None,
            FromIdle,
            FromGround
        }

        /// <summary>
        /// Cast to byte for every FSM and network state check in this class.
        /// </summary>
        public enum PizzaMonsterState { Stunned = 42, StretchedMeleeAttack = 43, DisappearInGround = 44, Custom = 45 };

        /// <summary>
        /// Seconds the Stunned state lasts before it moves on. The value is copied into _localTimer
        /// when the state is entered.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_PIZZAMONSTER)]
        [Description("")]
        public float StunnedDuration { get; set; } = 1.0f;

        #region public properties

        /// <summary>
        /// The pause flag is forwarded to the overlay only while the overlay is visible.
        /// </summary>
        public override bool Paused
        {
            get { return base.Paused; }
            set
            {
                base.Paused = value;
                if (_groundInOutTransitionAnimator.Visible)
                    _groundInOutTransitionAnimator.Paused = value;
            }
        }
        /// <summary>
        /// Keeps the overlay's on-screen flag equal to the body's so both are culled together.
        /// </summary>
        public override bool IsVisibleOnScreen
        {
            get { return base.IsVisibleOnScreen; }
            protected set
            {
                base.IsVisibleOnScreen = value;
                _groundInOutTransitionAnimator.IsVisibleOnScreen = value;
            }
        }
        /// <summary>
        /// The monster may only turn toward its target while on the ground, so in mid-jump it keeps
        /// the facing that JumpToTarget gave it.
        /// </summary>
        protected override bool CanFaceTarget { get { return base.CanFaceTarget && IsOnGround; } }

        /// <summary>
        /// Rejects a networked request to enter DisappearInGround or Stunned while already in that
        /// same state. Any other request is passed on to the base rule.
        /// </summary>
        public override bool CanNetworkChangeToState(byte newState)
        {
            if (newState == (byte)PizzaMonsterState.DisappearInGround && _fsm.IsInState((byte)PizzaMonsterState.DisappearInGround))
            {
                return false;
            }
            if (newState == (byte)PizzaMonsterState.Stunned && _fsm.IsInState((byte)PizzaMonsterState.Stunned))
            {
                return false;
            }
            return base.CanNetworkChangeToState(newState);
        }

        #endregion

        /// <summary>
        /// AttackDistance spans 30 to 150, and its Max sets the reach width in Reset.
        /// AttackDistanceToTimeRatio.X divides the horizontal part of a jump and .Y divides the
        /// vertical part. .Y also bounds the launch speed: with 350 it is clamped to about 233.3 to
        /// 700.
        /// </summary>
        public PizzaMonster()
        {
            AttackDistance = new CalteRia.Types.Range(30f, 150f);
            AttackDistanceToTimeRatio = new Vector2(300f, 350f);
            GrabVictimOffset = new Vector2(0f, 0.1f);
            GrabRecoveryAnim = new AnimationID("Grabend");
            GetUpDelay = 0f;
        }

        /// <summary>
        /// Attack stats are fetched by name only outside the editor. The overlay uses the same
        /// animation set as the body.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (!ContextManager.Singleton.EditorMode)
            {
                _meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("PizzaMonsterAttack");
                _stretchedMeleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("PizzaMonsterStretchAttack");
                _grabAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("PizzaMonsterGrab");
            }

            _groundInOutTransitionAnimator = new AnimatedObject2d();
            _groundInOutTransitionAnimator.AnimationSetPath = AnimationSet;
            _groundInOutTransitionAnimator.Init();
            // Overlay animation messages are routed into AnimationMessageReceived. This way an
            // "Appear" message fired by the ground-emerge animation starts the jump exactly as one
            // from the body would.
            _groundInOutTransitionAnimator.AnimMessageTriggered += (sender, e) => { AnimationMessageReceived(_groundInOutTransitionAnimator, e.Message); };
        }
        /// <summary>
        /// The overlay is released before the base so that nothing touches it after it is nulled
        /// here.
        /// </summary>
        public override void Uninit()
        {
            _groundInOutTransitionAnimator?.Uninit();
            _groundInOutTransitionAnimator = null;
            base.Uninit();
        }

        /// <summary>
        /// Each state is added after the inherited ones, and its handler is one of the three
        /// methods at the end of this class.
        /// </summary>
        protected override void AddStates()
        {
            base.AddStates();
            _fsm.AddState(new FSM.State(StateStunned));
            _fsm.AddState(new FSM.State(StateStretchedMeleeAttack));
            _fsm.AddState(new FSM.State(StateDisappearInGround));
        }
        /// <summary>
        /// Subscribes to END_PIZZAMONSTER_TAUNT, which AttackDefault sends to this monster after it
        /// lands.
        /// </summary>
        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();
            LinkMessage((int)MessageType.END_PIZZAMONSTER_TAUNT);
        }

        /// <summary>
        /// Returns the monster to its hidden resting state. The overlay is reset and stopped, the
        /// jump and stun bookkeeping is cleared, and outside the editor the body has no animation,
        /// no shadow and cannot be hurt.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _groundInOutTransitionAnimator.Reset();
            _groundInOutTransitionAnimator.Stop();

            _shouldTryToAttackAtSeekDestination = false;
            _isStunned = false;
            _replicatedJumpType = JumpType.Unset;
            _replicateTargetJumpAttackPos = false;

            if (!ContextManager.Singleton.EditorMode)
            {
                StopAnimation();
                ToggleShadow(false);
                CanBeHurt = false;
            }

            // Reach is a strip AttackDistance.Max wide and 1 high. With the constructor values
            // that is 150 by 1.
            _currentAttackReach = new Microsoft.Xna.Framework.Rectangle(0, 0, (int)AttackDistance.Max, 1);
        }

        /// <summary>
        /// The overlay is ticked before the base, so anything the base runs in the same frame sees
        /// the overlay's current Finished state.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            _groundInOutTransitionAnimator.Tick(deltaTime);
            base.Tick(deltaTime);

            // A finished overlay hides itself. PrepareToJump and the idle constructor read this
            // hidden state as "fully underground".
            if (_groundInOutTransitionAnimator.Visible && _groundInOutTransitionAnimator.Finished)
            {
                _groundInOutTransitionAnimator.Visible = false;
            }
        }
        /// <summary>
        /// The taunt message is the signal that an attack is over. It only triggers a dive from the
        /// default jump attack, the stretched attack or bite-grab recovery, and is ignored in any
        /// other state.
        /// </summary>
        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            if (messageType == (int)MessageType.END_PIZZAMONSTER_TAUNT)
            {
                if (_fsm.IsInState((byte)EnemySpawnCombatState.AttackDefault) || _fsm.IsInState((byte)PizzaMonsterState.StretchedMeleeAttack) || _fsm.IsInState((byte)JumperGrabberState.BiteGrabRecovery))
                {
                    _fsm.ChangeState((byte)PizzaMonsterState.DisappearInGround);
                }
            }
        }

        /// <summary>
        /// Adds two requirements to the usual checks: the monster must be on the ground and must
        /// hold a combat ring slot. Because of short-circuiting, a token is requested only when one
        /// is needed and every earlier check has passed.
        /// </summary>
        protected override bool TryStartAttack(bool isPriorityRequest)
        {
            return IsReadyToAttack && Target != null && CombatRingSlot != null && IsOnGround && (!NeedsTokenToAttack || RequestSlotToken(isPriorityRequest));
        }

        /// <summary>
        /// After the base handling, an "Appear" message from either animator launches the jump,
        /// except while bite-grabbing.
        /// </summary>
        public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
        {
            base.AnimationMessageReceived(animator, messageName);

            if (messageName == "Appear" && !_fsm.IsInState((byte)(JumperGrabberState.BiteGrab)))
            {
                JumpToTarget();
            }
        }

        /// <summary>
        /// With authority, a non-blocked result frees the target's token and the ring slot and
        /// drops the target unless a bite grab is under way. It then records whether the hit came
        /// while airborne, which OnHurtEnd later reads. Blocked results skip all of this, and the
        /// base always runs afterwards.
        /// </summary>
        protected override void ProcessAttackResult(AttackResult attackResult, AttackResultProcessType processType)
        {
            if (HasAuthority)
            {
                if (attackResult.Result != (int)AttackResultTypeEx.Blocked)
                {
                    Target?.CombatRing.ReleaseToken(this, true);
                    ReleaseCurrentSlot();

                    if (!_fsm.IsInState((byte)JumperGrabberState.BiteGrab))
                        SetTarget(null);

                    _isStunned = !IsOnGround; // The pizza monster can only be stunned in the air
                }
            }

            base.ProcessAttackResult(attackResult, processType);
        }

        /// <summary>
        /// Turns the monster visible and dangerous and fires a ballistic jump at
        /// _targetJumpAttackPos. The horizontal speed is constant and the vertical speed is chosen
        /// so that gravity brings the body to the target height at the computed time. If the
        /// horizontal distance is 0.01 or less, no jump is made and the attack ends at once.
        /// </summary>
        protected void JumpToTarget()
        {
            PlayAnimation(JumpUpAnim.ID, false, 1f);
            ToggleShadow(HasShadow);
            CanBeHurt = true;
            CanDoDamage = true;

            Face(_targetJumpAttackPos);
            Vector3 jumpDistance = _targetJumpAttackPos - Position;

            // Horizontal unit direction. NormalizedOrZero returns zero when the target is straight
            // above or below.
            Vector2 jumpDirection = ParisMath.NormalizedOrZero(ParisMath.ToVector2(jumpDistance));
            float xyJumpDistance = ParisMath.ToVector2(jumpDistance).Length();
            float zJumpDistance = jumpDistance.Z;
            float totalJumpDistance = MathF.Sqrt((xyJumpDistance * xyJumpDistance) + (zJumpDistance * zJumpDistance));

            // Worked example: 100 units away horizontally and 64 up gives angle ≈ 0.5695 rad, cos
            // ≈ 0.788 and sin ≈ 0.616. With ratios 300 and 350, jumpTime ≈ 100·0.788/300 +
            // 64·0.616/350 ≈ 0.263 + 0.113 ≈ 0.375 s.
            if (Math.Abs(xyJumpDistance) > 0.01f)
            {
                // Calculate the angle from ground to target
                float angle = MathF.Atan(zJumpDistance / xyJumpDistance); // Angle in radians

                // Get time from attack distance taking into account the trajectory of the jump, since it's a parabola, it is harder from going to a distant ground point than a near air point.
                float jumpTime = (MathF.Abs(xyJumpDistance * MathF.Cos(angle)) / AttackDistanceToTimeRatio.X) + MathF.Abs(zJumpDistance * MathF.Sin(angle)) / AttackDistanceToTimeRatio.Y;//Cos represents the ratio on the total jump that is X, and Sin represents the ratio on the total jump that is Z.

                if (jumpTime > 0f)
                {
                    // Continuing the example, speedX ≈ 100 / 0.375 ≈ 266.5. Taking
                    // GravityAcceleration as -1000 for the sake of the example, speedZ ≈ (64 +
                    // 70.4) / 0.375 ≈ 358, which lies inside the 233.3 to 700 clamp.
                    float speedX = xyJumpDistance / jumpTime;
                    float speedZ = (zJumpDistance - (GravityAcceleration * 0.5f * jumpTime * jumpTime)) / jumpTime; // s = d_0 * d + 0.5 * a * t^2; v = d / t

                    // The clamp keeps very flat jumps from barely leaving the ground and very tall
                    // ones from launching too hard. When it applies, the landing point no longer
                    // matches the computed time exactly.
                    speedZ = ParisMath.Clamp(speedZ, AttackDistanceToTimeRatio.Y / 1.5f, AttackDistanceToTimeRatio.Y * 2f);

                    BodyComponent.Displacement.Speed = new Vector3(jumpDirection * speedX, speedZ);
                    // Horizontal max speed equals the launch speed, so the horizontal motion stays
                    // constant. The vertical speed is limited only by GravityMaxSpeed while
                    // gravity acts on it.
                    BodyComponent.Displacement.MaxSpeed = new Vector3(jumpDirection * speedX, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                    return;
                }
            }

            OnAttackEnd();
        }

        /// <summary>
        /// When a packet has just moved a replica into AttackDefault, the overlay is flipped and
        /// placed the same way PlayGroundInOutTransitionAnimation places it. This puts the emerge
        /// effect at the replicated position.
        /// </summary>
        public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            bool wasEnabled = base.ReadPacket(packetReader, forGameSync);

            if (_fsm.HasChanged && _fsm.IsInState((byte)EnemySpawnCombatState.AttackDefault))
            {
                // Scene is not ticked when the object is replicated, and calling tick on the animator skips some frames of the first one
                _groundInOutTransitionAnimator.HorizontalFlipped = HorizontalFlipped;
                Vector3 position = Position + AnimationOffset;
                _groundInOutTransitionAnimator.SetPosition(position);
            }
            return wasEnabled;
        }

        /// <summary>
        /// Sets up the first phase of a jump. FromIdle plays "Leapidlestart" on the body, and
        /// AttackDefault calls JumpToTarget once that animation finishes. FromGround holds the body
        /// still under gravity and plays "Leapgroundstart" on the overlay; its "Appear" message
        /// then calls JumpToTarget.
        /// </summary>
        private void SetupJump(JumpType jump)
        {
            switch (jump)
            {
                case JumpType.FromIdle:
                    PlayAnimation("Leapidlestart", false);
                    ToggleShadow(HasShadow);
                    IgnoreReplicatedSpeed = true;
                    break;
                case JumpType.FromGround:
                    // Only the authoritative instance picks the facing. Replicas take the
                    // replicated HorizontalFlipped.
                    if (HasAuthority)
                    {
                        Face(Target);
                    }

                    // Horizontal speed and max speed are zeroed, so the body can only move
                    // vertically under gravity until the real jump is launched.
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                    IgnoreReplicatedSpeed = true;
                    PlayGroundInOutTransitionAnimation("Leapgroundstart");
                    break;
            }

            // Recording the choice on authority lets replicas replay the same branch through
            // _replicatedJumpType.
            if (CanReplicate)
            {
                _replicatedJumpType = jump;
            }
        }
        /// <summary>
        /// Chooses where to land and how to start the jump. With no target, the aim is 64 units
        /// ahead in the facing direction and 64 up. With a target, it is 64 above the target. The
        /// idle branch needs the body visible in its idle animation, and the ground branch needs
        /// both body and overlay hidden. Any other pose gives None and returns false.
        /// </summary>
        private bool PrepareToJump()
        {
            if (Target == null)
            {
                _targetJumpAttackPos = Position + ParisMath.InvertFacing(new Vector3(64f, 0f, 64f), IsFacingRight);
            }
            else
            {
                _targetJumpAttackPos = Target.Position + new Vector3(0f, 0f, 64f);
            }

            _replicateTargetJumpAttackPos = CanReplicate;

            if (Visible && Animator.CurrentAnimationName == GetIdleAnim())
            {
                SetupJump(JumpType.FromIdle);
                return true;
            }
            else if (!Visible && !_groundInOutTransitionAnimator.Visible)
            {
                SetupJump(JumpType.FromGround);
                return true;
            }
            else
            {
                SetupJump(JumpType.None);
                return false;
            }
        }


        /// <summary>
        /// Returns only a unit direction toward the seek destination, or zero when there is no
        /// destination or the monster already stands on it. The speed is not applied here.
        /// </summary>
        protected override Vector2 HandleSeekMovement(float deltaTime)
        {
            if(!_seekDestination.HasValue)
                return Vector2.Zero;

            Vector2 seekSpeed = ParisMath.NormalizedOrZero(_seekDestination.Value - Position2D);

            return seekSpeed;
        }

        /// <summary>
        /// The overlay is drawn at a priority 1e-05 lower than the body's. When the tinted flash is
        /// active, it is applied to the overlay too so hit flashes also show during the ground
        /// transitions.
        /// </summary>
        public override void Render()
        {
            base.Render();
            if (IsVisibleOnScreen && ShouldRenderAnimator)
            {
                float renderPriority = this.GetRenderPriority();
                if (_groundInOutTransitionAnimator.Visible)
                {
                    _groundInOutTransitionAnimator.Render(renderPriority - 1e-05f);
                    
                    if (TintedFlashEffect.Active)
                        TintedFlashEffect.Render(_groundInOutTransitionAnimator, renderPriority);
                }
            }
        }

        /// <summary>
        /// Places and flips the overlay to match the body, then starts the named animation. If that
        /// animation is already the current one it is restarted with Replay; a different one is
        /// started with Play.
        /// </summary>
        private void PlayGroundInOutTransitionAnimation(string anim)
        {
            // Scene is not ticked when the object is replicated, and calling tick on the animator skips some frames of the first one
            _groundInOutTransitionAnimator.HorizontalFlipped = HorizontalFlipped;
            Vector3 position = Position + AnimationOffset;
            _groundInOutTransitionAnimator.SetPosition(position);

            if (_groundInOutTransitionAnimator.CurrentAnimationName == anim)
                _groundInOutTransitionAnimator.Replay(false);
            else
                _groundInOutTransitionAnimator.Play(anim);
        }

        /// <summary>
        /// After a stretched attack, the authoritative instance re-reads its target and checks its
        /// ring slot at once, with the timer zeroed and no time step. If it can attack again, it
        /// returns to idle and picks the default attack state; otherwise it dives. Every other
        /// attack ending goes to the base.
        /// </summary>
        protected override void OnAttackEnd()
        {
            if (HasAuthority && CurrentEnemyAttack == _stretchedMeleeAttack)
            {
                UpdateTarget();
                _combatRingUpdateTimer = 0f;
                CheckCombatRingSlot(0f);

                if (Target != null && TryStartAttack(true))
                {
                    PlayAnimation(IdleAnim.ID, false);
                    SelectDefaultAttackState();
                }
                else
                {
                    _fsm.ChangeState((byte)PizzaMonsterState.DisappearInGround);
                }
            }
            else
            {
                base.OnAttackEnd();
            }
        }

        /// <summary>
        /// Field order is the stun flag, the jump type byte, the position flag, then the optional
        /// Vector3, followed by the base fields. ReadPacketInternal must read in exactly this
        /// order.
        /// </summary>
        protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
        {
            packetWriter.Write(_isStunned);
            packetWriter.Write((byte)_replicatedJumpType);
            packetWriter.Write(_replicateTargetJumpAttackPos);
            if (_replicateTargetJumpAttackPos)
            {
                NetworkHelper.Write(packetWriter, _targetJumpAttackPos);
                _replicateTargetJumpAttackPos = false;
            }

            base.WritePacketInternal(packetWriter, forGameSync);
        }

        /// <summary>
        /// Reads the fields in the order WritePacketInternal writes them. The jump position is only
        /// present, and only overwritten, when its flag is true.
        /// </summary>
        protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
        {
            _isStunned = packetReader.ReadBoolean();
            _replicatedJumpType = (JumpType)packetReader.ReadByte();
            if (packetReader.ReadBoolean())
            {
                _targetJumpAttackPos = NetworkHelper.ReadVector3(packetReader);
            }

            base.ReadPacketInternal(packetReader, forGameSync);
        }

        /// <summary>
        /// Replaces the base behaviour entirely. A monster hit while airborne becomes stunned, and
        /// one hit on the ground dives back underground.
        /// </summary>
        protected override void OnHurtEnd()
        {
            if (_isStunned)
            {
                _fsm.ChangeState((byte)PizzaMonsterState.Stunned);
            }
            else
            {
                _fsm.ChangeState((byte)PizzaMonsterState.DisappearInGround);
            }
        }

        /// <summary>
        /// Grabs of the PizzaMonster type are replayed as a bite grab on the victim. Other grab
        /// types go to the base.
        /// </summary>
        public override void ReplicateStartSpecialGrab(GrabType type, Character victim)
        {
            if (type == GrabType.PizzaMonster)
            {
                ReplicateStartBiteGrab(victim);
            }
            else
            {
                base.ReplicateStartSpecialGrab(type, victim);
            }
        }

        #region fsm states

        /// <summary>
        /// A pending stun takes priority on every tick. Without authority the base idle logic runs.
        /// With authority, the monster tries to get a combat ring slot and switches to Seeking as
        /// soon as it holds one, and falls back to the base idle logic otherwise.
        /// </summary>
        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Tick:
                    if (_isStunned)
                    {
                        _fsm.ChangeState((byte)PizzaMonsterState.Stunned);
                    }
                    else if (!HasAuthority)
                    {
                        base.StateIdle(stateStep, deltaTime);
                    }
                    else
                    {
                        if (CombatRingSlot == null)
                            CheckCombatRingSlot(deltaTime);

                        if (CombatRingSlot != null)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
                        }
                        else
                        {
                            base.StateIdle(stateStep, deltaTime);
                        }
                    }
                    break;
                case FSM.StateStep.Constructor:
                    base.StateIdle(stateStep, deltaTime);
                    // Entering idle while standing visible with no overlay hides the body again. A
                    // stunned monster, or one whose overlay is still playing, keeps its current
                    // look.
                    if (!_isStunned && Visible && !_groundInOutTransitionAnimator.Visible)
                    {
                        StopAnimation();
                        ToggleShadow(false);
                        CanBeHurt = false;
                    }
                    break;
                case FSM.StateStep.Destructor:
                    base.StateIdle(stateStep, deltaTime);
                    CanBeHurt = true;
                    break;
                default:
                    base.StateIdle(stateStep, deltaTime);
                    break;
            }
        }

        /// <summary>
        /// The base pending logic runs first on every step, and then the monster is hidden for the
        /// whole state and cannot be hurt.
        /// </summary>
        protected override void StatePending(FSM.StateStep stateStep, float deltaTime)
        {
            base.StatePending(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    StopAnimation();
                    ToggleShadow(false);
                    CanBeHurt = false;
                    break;
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// The monster roams hidden and cannot be hurt, and the base roaming logic is not run. With
        /// authority it picks a target when it has none and switches to Seeking once a ring slot is
        /// obtained.
        /// </summary>
        protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    StopAnimation();
                    ToggleShadow(false);
                    CanBeHurt = false;
                    break;
                case FSM.StateStep.Tick:
                    if (HasAuthority)
                    {
                        if (Target == null)
                            UpdateTarget();

                        CheckCombatRingSlot(deltaTime);

                        if (CombatRingSlot != null)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Moves the hidden monster toward its ring slot. The authoritative instance falls back to
        /// Roaming as soon as the slot is lost. Replicas simply wait while they have no slot or no
        /// destination.
        /// </summary>
        protected override void StateSeeking(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    StopAnimation();
                    ToggleShadow(false);
                    CanBeHurt = false;
                    _timeSpendSeeking = 0f;

                    break;
                case FSM.StateStep.Tick:
                    _timeSpendSeeking += deltaTime;
                    if (HasAuthority)
                    {
                        CheckCombatRingSlot(deltaTime);
                        if (CombatRingSlot == null)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
                            return;
                        }
                    }

                    if (CombatRingSlot == null)
                        return;

                    if (HasAuthority)
                    {
                        // The destination is refreshed from the slot on every tick.
                        // _replicateClientGetLocalSeekPosition becomes true only on the first tick
                        // after _clientGetLocalSeekPosition was false.
                        SetSeekDestination(ParisMath.ToVector2(CombatRingSlot.GetPosition(this)));
                        _replicateClientGetLocalSeekPosition = !_clientGetLocalSeekPosition;
                        _clientGetLocalSeekPosition = true;
                    }

                    if (!_seekDestination.HasValue)
                        return;


                    if (HasAuthority && _seekDestination.HasValue)
                    {
                        float distanceToTarget = Vector2.Distance(Position2D, _seekDestination.Value);
                        // The monster counts as arrived once the remaining distance is less than
                        // what it could have walked so far. For example, with WalkSpeed 100, after
                        // 1.5 s any destination closer than 150 units qualifies.
                        if (distanceToTarget < WalkSpeed * _timeSpendSeeking)
                        {
                            if (TryStartAttack(true))
                            {
                                // We are skipping the seek range that we have not walked yet, to have a better attack when time passes.
                                TeleportTo(new Vector3(_seekDestination.Value, Scene.Playfield.GetHeightAtPos(Position2D).Height));
                                RepositionOutsideWalls();

                                SelectDefaultAttackState();
                            }
                        }
                    }

                    break;
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// The jump attack. Entering the state starts the jump; ticking advances the jump
        /// animations and reports the landing; leaving restores the flags and stops the overlay.
        /// </summary>
        protected override void StateAttackDefault(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    CurrentEnemyAttack = _defaultAttack;

                    // The authoritative instance decides the jump itself. Replicas replay the
                    // replicated jump type.
                    if (HasAuthority)
                    {
                        PrepareToJump();
                    }
                    else
                    {
                        SetupJump(_replicatedJumpType);
                    }
                    StartAttack(CurrentAttack);
                    _attackLoopTimer = null;

                    // A jump starting underground is invisible, so the monster can neither hurt
                    // nor be hurt until JumpToTarget turns both flags on.
                    CanBeHurt = Visible;
                    CanDoDamage = Visible;
                    break;
                case FSM.StateStep.Tick:
                    if (Visible)
                    {
                        // Animation chain: the jump-up animation switches to the peak animation
                        // once vertical speed falls below JumpPeakRequiredSpeed, and the finished
                        // peak switches to the fall animation. A finished "Leapidlestart" launches
                        // the jump.
                        if (Animator.CurrentAnimationName == JumpUpAnim.ID && BodyComponent.Displacement.Speed.Z < JumpPeakRequiredSpeed)
                        {
                            PlayAnimation(GetJumpPeakAnim(), false);
                        }
                        else if (Animator.CurrentAnimationName == GetJumpPeakAnim() && Animator.Finished)
                        {
                            PlayAnimation(JumpFallAnim.ID, false);
                        }
                        else if (Animator.CurrentAnimationName == "Leapidlestart" && Animator.Finished)
                        {
                            JumpToTarget();
                        }

                        // Landing is detected when the monster is on the ground and not rising, is
                        // not in idle or the leap start, and has no overlay showing. Only the
                        // instance where the target has authority sends the taunt message, so it
                        // is raised once.
                        if (IsOnGround && BodyComponent.Displacement.Speed.Z <= 0f && Animator.CurrentAnimationName != IdleAnim.ID && Animator.CurrentAnimationName != "Leapidlestart" && !_groundInOutTransitionAnimator.Visible)
                        {
                            if (Target != null && Target.HasAuthority)
                                SendMessage(this, (int)MessageType.END_PIZZAMONSTER_TAUNT);
                        }
                    }
                    break;
                // The attack is stopped and the overlay is halted in case the state is left
                // mid-emerge. Hurt and damage flags and replicated speed handling are restored to
                // their defaults.
                case FSM.StateStep.Destructor:
                    StopAttack(false);
                    _groundInOutTransitionAnimator.Stop();

                    CanBeHurt = true;
                    CanDoDamage = true;
                    IgnoreReplicatedSpeed = false;
                    break;
            }
        }

        /// <summary>
        /// Entering the grab stops motion, loops the grab attack animation and snaps the monster
        /// onto the target, offset on Y by GrabVictimOffset.Y (0.1 from the constructor). The
        /// victim's side of the grab is started only where the victim has authority.
        /// </summary>
        protected override void StateBiteGrab(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.ResetSpeed();
                    CurrentAttack = _grabAttack;
                    PlayAnimation(CurrentAttack.AnimLoop, false);
                    if (Target != null)
                    {
                        if (Target.HasAuthority)
                        {
                            Target.StartPizzaMonsterBiteGrab(this, CurrentAttack, BiteGrabDamageDelay, BiteGrabDamageRepetitions);
                        }
                        Position = ParisMath.WithY(Target.Position, Target.Position.Y + GrabVictimOffset.Y);
                    }
                    // The flag is set true here. The destructor interrupts the victim's grab only
                    // while the flag is still true.
                    _wasStateInterrupted = true;
                    break;
                // Leaving the grab sends the target into grab recovery, drops it, clears the
                // spawn-grab flag and pushes the monster back outside any walls.
                case FSM.StateStep.Destructor:
                    if (_wasStateInterrupted && Target != null && Target.HasAuthority)
                    {
                        Target.InterruptPizzaMonsterBiteGrab();
                    }
                    Target?.StartGrabRecovery();
                    SetTarget(null);
                    _isBiteGrabImmediateFromSpawn = false;

                    RepositionOutsideWalls();
                    break;
            }
        }
        protected override void StateBiteGrabRecovery(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    base.StateBiteGrabRecovery(stateStep, deltaTime);
                    // After the base setup, the horizontal max speed is mirrored by negating its
                    // X.
                    BodyComponent.Displacement.MaxSpeed = ParisMath.WithX(BodyComponent.Displacement.MaxSpeed, -BodyComponent.Displacement.MaxSpeed.X);
                    break;
                case FSM.StateStep.Tick:
                    if (IsOnGround)
                    {
                        // If the pizza monster decides to stop idling when on ground, it would not be possible to replicate.
                        _fsm.ChangeState((byte)PizzaMonsterState.DisappearInGround);
                    }
                    else
                    {
                        base.StateBiteGrabRecovery(stateStep, deltaTime);
                    }
                    break;
                default:
                    base.StateBiteGrabRecovery(stateStep, deltaTime);
                    break;

            }
        }

        /// <summary>
        /// Holds the monster in place under gravity with the "Dazed" animation. The authoritative
        /// instance counts StunnedDuration down, with a default of 1.0 s, and then starts the
        /// stretched attack. Leaving the state clears _isStunned so idle does not send it straight
        /// back here.
        /// </summary>
        protected void StateStunned(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);

                    PlayAnimation("Dazed");
                    ToggleShadow(HasShadow);
                    _localTimer = StunnedDuration;
                    break;
                case FSM.StateStep.Tick:
                    if (HasAuthority)
                    {
                        _localTimer -= deltaTime;
                        if (_localTimer <= 0f)
                            _fsm.ChangeState((byte)PizzaMonsterState.StretchedMeleeAttack);
                    }
                    break;
                case FSM.StateStep.Destructor:
                    _isStunned = false;
                    break;
            }
        }

        /// <summary>
        /// The attack is chosen before BaseStateAttack runs, so the shared attack logic uses the
        /// stretched stats. OnAttackEnd recognises the end of this attack by the same value.
        /// </summary>
        protected void StateStretchedMeleeAttack(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case global::Paris.System.FSM.FSM.StateStep.Constructor:
                    CurrentEnemyAttack = _stretchedMeleeAttack;
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }

        /// <summary>
        /// Hides the body and plays the dive overlay while the body keeps only vertical motion
        /// under gravity. Once "Leapgroundend" finishes, the authoritative instance returns to
        /// Seeking. A replica only hides the overlay and body once and then waits for the
        /// replicated state change.
        /// </summary>
        protected void StateDisappearInGround(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
                    IgnoreReplicatedSpeed = true;

                    StopAnimation();
                    ToggleShadow(false);
                    CanBeHurt = false;

                    PlayGroundInOutTransitionAnimation("Leapgroundend");
                    break;
                case FSM.StateStep.Tick:
                    if (_groundInOutTransitionAnimator.Finished && _groundInOutTransitionAnimator.CurrentAnimationName == "Leapgroundend")
                    {
                        if (HasAuthority)
                        {
                            _fsm.ChangeState((byte)EnemySpawnCombatState.Seeking);
                        }
                        else
                        {
                            if (_groundInOutTransitionAnimator.Visible)
                            {
                                _groundInOutTransitionAnimator.Visible = false;

                                StopAnimation();
                                ToggleShadow(false);
                            }
                        }
                    }
                    break;
                // Leaving the state, the hurt flag and replicated speed handling are restored, and
                // the overlay and body are left hidden whatever state comes next.
                case FSM.StateStep.Destructor:
                    CanBeHurt = true;
                    IgnoreReplicatedSpeed = false;

                    _groundInOutTransitionAnimator.Visible = false;
                    StopAnimation();
                    ToggleShadow(false);
                    break;
            }
        }
        #endregion
    }
}
