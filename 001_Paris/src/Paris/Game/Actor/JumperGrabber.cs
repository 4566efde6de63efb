/*
 * Drives a ground enemy that leaps at its target, bites in mid-air and, on a melee hit against a
 * player, latches on in a bite grab before hopping away. Idle waits for a combat ring slot, then
 * AttackDefault computes a ballistic jump toward a point near the target and fires the bite once
 * it is close enough. A hit calls StartBiteGrab, and BiteGrab pins this enemy to the victim. When
 * the victim breaks free, StartGrabRecovery leads to BiteGrabRecovery, either directly or through
 * the CharacterGrabRecovered message. Reset must run before attacking, because it caches the
 * squared distances that TryStartAttack and the mid-air bite check read.
 */
using Range = CalteRia.Types.Range;
using System;
using Paris.Game.Combat;
using CalteRia.Damage;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;

namespace Paris.Game.Actor
{
    public abstract class JumperGrabber : EnemySpawn, ISpecialGrabInstigator
    {
        #region Constants

        protected const string CATEGORY_CLASS_JUMPERGRABBER = "Class - JumperGrabber";

        #endregion

        #region Enums

        public enum JumperGrabberState
        {
            /// <summary>
            /// Numbering continues from EnemySpawnCombatState.Custom, so these values never collide
            /// with the base combat states. Custom marks where subclasses start numbering their own
            /// states.
            /// </summary>
            BiteGrab = EnemySpawnCombatState.Custom,
            BiteGrabRecovery,

            Custom                // CUSTOM STATE START
        }

        #endregion

        #region Properties

        protected override bool UseSeekDestinationAngleThresholdAbort { get { return false; } }
        protected override bool CanWallSplat => false;
        protected override bool CanFall => false;
        protected override bool CanStepJump => false;
        /// <summary>
        /// Tick reads this before adding the CAMERA collision flag. Subclasses may override it with
        /// false to keep moving freely off screen.
        /// </summary>
        protected virtual bool ShouldCollideWithCamera => true;

        protected override bool ShouldCheckSurvivalPickupDrop => false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_JUMPERGRABBER), Description("Time betwee the end of the landing and the beginning of another jump.")]
        public float JumpDelay { get; set; } = 0.1f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_JUMPERGRABBER), Description("The absolute value of speed for which we play the Peak jump animation.")]
        public float JumpPeakRequiredSpeed { get; set; } = 20f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_JUMPERGRABBER), Description("Horizontal & Vertical distance-to-time ratio for attack's jump.")]
        public Vector2 AttackDistanceToTimeRatio = new Vector2(200f, 350f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_JUMPERGRABBER), Description("Min & Max distances at which this enemy will do a jump attack.")]
        public Range AttackDistance { get; set; } = new Range(30f, 120f);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_JUMPERGRABBER), Description("Distance at which this enemy will play the actual Bite animation")]
        public float AttackBiteDistance { get; set; } = 60f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_JUMPERGRABBER), Description("Time between doing damage to the victim of a bite grab.")]
        public float BiteGrabDamageDelay { get; set; } = 1f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_JUMPERGRABBER), Description("How many times damage is done to the victim of a bite grab.")]
        public int BiteGrabDamageRepetitions { get; set; } = 4;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_JUMPERGRABBER), Description("")]
        public AnimationID GrabRecoveryAnim { get; set; } = new AnimationID("JumpUp");

        #endregion

        #region Attack States

        /// <summary>
        /// Becomes CurrentAttack for the whole BiteGrab state. Its AnimLoop is the animation shown
        /// while holding the victim.
        /// </summary>
        protected EnemyAttackStats _grabAttack;

        /// <summary>
        /// Squared forms of AttackDistance and AttackBiteDistance. They let distance tests skip the
        /// square root.
        /// </summary>
        protected Range _attackDistSqr;
        protected float _attackBiteDistSqr;
        /// <summary>
        /// Landing point chosen when AttackDefault begins. The launch trajectory is aimed at it
        /// once the antic animation finishes.
        /// </summary>
        protected Vector3 _targetJumpAttackPos;

        /// <summary>
        /// Forwarded to the victim's StartSmallBiteGrab. It is cleared before every entry into
        /// BiteGrab and again when that state ends.
        /// </summary>
        protected bool _isBiteGrabImmediateFromSpawn;

        #endregion

        #region Main methods

        public JumperGrabber()
        {
            CanGrab = false;
            CanBeGrabbed = false;

            // Set far beyond the default maximum attack distance of 120.
            AlwaysFaceTargetDist = 9999f;
        }

        public override void Init()
        {
            base.Init();

            // Runs after base.Init so that the animator already exists when the ID is bound to it.
            GrabRecoveryAnim.Source = base.Animator;
        }

        protected override void AddStates()
        {
            base.AddStates();

            _fsm.AddState(new FSM.State(StateBiteGrab));
            _fsm.AddState(new FSM.State(StateBiteGrabRecovery));
        }

        public override void Reset()
        {
            base.Reset();

            // The melee attack is the jump bite. StateAttackDefault installs _defaultAttack as the
            // current attack.
            _defaultAttack = _meleeAttack;
            _currentAttackReach = base.GetAttackReach(_meleeAttack);

            // With the defaults, 30..120 becomes 900..14400, and the bite distance of 60 becomes
            // 3600.
            _attackDistSqr = new Range(AttackDistance.Min * AttackDistance.Min, AttackDistance.Max * AttackDistance.Max);
            _attackBiteDistSqr = AttackBiteDistance * AttackBiteDistance;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (IsFullyOnScreen && ShouldCollideWithCamera)
            {
                // Camera collision is only turned on once the enemy is fully visible. Nothing here
                // clears the flag again.
                BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
            }
        }

        protected override bool TryStartAttack(bool isPriorityRequest)
        {
            // The conditions short-circuit in order, so the combat ring token is requested only
            // after every other check has passed.
            return
                IsReadyToAttack &&
                Target != null &&
                CombatRingSlot != null &&
                IsOnGround &&
                // Check distance to target
                _attackDistSqr.IsWithin(Vector2.DistanceSquared(this.Position2D, Target.Position2D)) &&
                // Request combat ring token
                (!NeedsTokenToAttack || RequestSlotToken(isPriorityRequest));
        }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();

            // Without this link, ProcessMessage would never receive CharacterGrabRecovered and the
            // recovery sent by StartGrabRecovery would not happen.
            LinkMessage((int)GameNetworkMessageType.CharacterGrabRecovered);
        }

        public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);

            // CharacterGrabRecovered is the message StartGrabRecovery sends. Receiving it is what
            // actually enters BiteGrabRecovery.
            if (messageType == (int)GameNetworkMessageType.CharacterGrabRecovered)
            {
                _fsm.ChangeState((byte)JumperGrabberState.BiteGrabRecovery);
            }
        }

        /// <summary>
        /// Both grab states are entered locally, through StartBiteGrab, ReplicateStartBiteGrab or
        /// CharacterGrabRecovered. Network state changes may never drive them.
        /// </summary>
        public override bool CanNetworkChangeToState(byte newState)
        {
            if (newState == (byte)JumperGrabberState.BiteGrab)
                return false;

            if (newState == (byte)JumperGrabberState.BiteGrabRecovery)
                return false;

            return base.CanNetworkChangeToState(newState);
        }

        #endregion

        #region Interface ISpecialGrabInstigator

        protected virtual void StartBiteGrab()
        {
            // A grab started by a landed bite is never the spawn-immediate kind.
            _isBiteGrabImmediateFromSpawn = false;
            _fsm.ChangeState((byte)JumperGrabberState.BiteGrab);
        }

        /// <summary>
        /// Starts the grab only for a Hit by the melee attack on a Player. That player must be
        /// authoritative on this machine and currently able to be small-bite grabbed.
        /// </summary>
        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);
            // Check attack
            if (attackResult != null && attackResult.Victim != null)
            {
                // Check if we have a hit with the melee attack
                if (attackResult.Result == (int)CalteRia.Damage.AttackResultType.Hit && CurrentAttack == this._meleeAttack)
                {
                    // Check if we hit a player
                    Player player = attackResult.Victim as Player;
                    if (player != null)
                    {
                        // Check if player may be grabbed
                        if (player.HasAuthority && player.CanCurrentlyBeSmallBiteGrabbed)
                        {
                            StartBiteGrab();
                        }
                    }
                }
            }
        }

        public virtual void ReplicateStartSpecialGrab(Character.GrabType type, Character victim)
        {
            if (type == Character.GrabType.SmallBite)
            {
                ReplicateStartBiteGrab(victim);
            }
            else
            {
                // Any grab type other than SmallBite is rejected.
                Fail.Throw("Unsupported grab: {0}", type);
            }
        }

        public virtual void OnSpecialGrabVictimInterrupt(Character victim)
        {
            Player victimPlayer = victim as Player;
            // Acts when the victim is authoritative here, is not a player, or is a player leaving
            // the game.
            if (null != victim && (victim.HasAuthority || victimPlayer == null || victimPlayer.IsLeavingGame))
            {
                if (_fsm.IsInState((byte)JumperGrabberState.BiteGrab) && !this.IsKO)
                {
                    // Make sure that we do not interrupt a victim twice
                    _wasStateInterrupted = false;

                    // Clearing _wasStateInterrupted first stops the BiteGrab destructor from
                    // calling InterruptSmallBiteGrab on a victim that already broke free.
                    StartGrabRecovery();
                }
            }
        }

        protected void StartGrabRecovery()
        {
            // When connected, and the target is authoritative here or leaving, recovery goes out
            // as CharacterGrabRecovered instead of a local state change.
            if (Target != null && (Target.HasAuthority || Target.IsLeavingGame) && NetworkManagerBase.Singleton.IsConnected)
            {
                SendMessage(this, (int)GameNetworkMessageType.CharacterGrabRecovered, null, true, true);
            }
            else
            {
                // This path is taken offline, or when the target is neither authoritative here nor
                // leaving.
                _fsm.ChangeState((byte)JumperGrabberState.BiteGrabRecovery);
            }
        }

        protected void ReplicateStartBiteGrab(Character victim)
        {
            _grabTarget = victim;

            // The victim must be a Player; the cast throws otherwise.
            SetTarget((Player)_grabTarget, false);
            _isBiteGrabImmediateFromSpawn = false;
            _fsm.ChangeState((byte)JumperGrabberState.BiteGrab);
        }

        #endregion

        #region States

        #region Collisions Process

        public override void ProcessAttackBoxCollisionsDetected(GameObject2d victim, List<int> vulnerabilityBoxIndexes)
        {
            // Call base implementation
            base.ProcessAttackBoxCollisionsDetected(victim, vulnerabilityBoxIndexes);

            // Check if current attack is the melee attack
            if (CurrentAttack == this._meleeAttack)
            {
                // Check if this victim is not the current target
                if (Target != victim)
                {
                    // Disable all hits
                    for (int i = 0; i < vulnerabilityBoxIndexes.Count; i++)
                    {
                        // Only the current target can be hit by the melee bite. Every
                        // vulnerability box index for any other victim is overwritten with -1.
                        vulnerabilityBoxIndexes[i] = -1;
                    }
                }
            }
        }

        #endregion

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;

                case FSM.StateStep.Tick:
                    {
                        // Only the authoritative copy picks slots and starts attacks. Other copies
                        // stay idle until a replicated state arrives.
                        if (this.HasAuthority)
                        {
                            if (CombatRingSlot == null)
                            {
                                CheckCombatRingSlot(deltaTime);
                            }
                            if (CombatRingSlot != null)
                            {
                                // With a slot in hand, the enemy goes straight to the jump attack,
                                // with no wait in between.
                                _fsm.ChangeState((byte)EnemySpawnCombatState.AttackDefault);
                            }
                        }
                    }
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Destructor:
                    break;
            }

            // The base idle logic runs after this switch for every step, including the frame that
            // requested AttackDefault.
            base.StateIdle(stateStep, deltaTime);
        }

        protected override void StateAttackDefault(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        CurrentEnemyAttack = _defaultAttack;

                        // Play antic animation, pick target and choose attack position
                        BodyComponent.Displacement.Speed = Vector3.Zero;
                        BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                        // Facing is set before the landing point is computed, because that offset
                        // is mirrored by facing.
                        Face(Target);

                        // The point is the target plus 38 along the facing direction and 48 on Z.
                        // When facing left, InvertFacing mirrors the offset. A null target uses
                        // the origin as base.
                        _targetJumpAttackPos = (Target?.Position ?? Vector3.Zero) + ParisMath.InvertFacing(new Vector3(38f, 0f, 48f), !this.IsFacingRight);
                        PlayAnimation("JumpAntic");
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        // Check if landing
                        if (this.IsOnGround && Animator.CurrentAnimationName == "JumpDown")
                        {
                            BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                            PlayAnimation("JumpImpact");
                            SpawnDustFX("Dustjumplanding", "DustjumplandingBigcharacters", -1f / 10f);
                        }

                        if (Animator.Finished)
                        {
                            if (Animator.CurrentAnimationName == "JumpAntic")
                            {
                                // Play jump animation ad emit jump
                                PlayAnimation("JumpUp");

                                // Compute trajectory
                                Vector3 posDelta = _targetJumpAttackPos - Position;

                                // Get normalized horizontal direction
                                Vector2 dir = ParisMath.NormalizedOrZero(posDelta.ToVector2());

                                // Get w distance
                                float distW = posDelta.ToVector2().Length();
                                // Z is handled apart from the horizontal plane, which is measured
                                // by distW.
                                float distZ = posDelta.Z;
                                float distance = (float)Math.Sqrt(distW * distW + distZ * distZ);

                                // Should jump
                                if (Math.Abs(distW) > 0.01f)
                                {
                                    // Compute angle of normalized trajectory vector
                                    float angle = (float)Math.Atan(distZ / distW);

                                    // Compute time
                                    float time = (float)(Math.Abs(distW * Math.Cos(angle)) / AttackDistanceToTimeRatio.X + Math.Abs(distZ * Math.Sin(angle)) / AttackDistanceToTimeRatio.Y);

                                    // Should jump
                                    if (time > 0f)
                                    {
                                        // Compute horizontal speed
                                        float wSpeed = distW / time;

                                        // Compute vertical speed
                                        float zSpeed = (distZ - 0.5f * GravityAcceleration * time * time) / time;
                                        zSpeed = ParisMath.Clamp(zSpeed, AttackDistanceToTimeRatio.Y / 1.5f, AttackDistanceToTimeRatio.Y * 2f);

                                        // Set speed & acceleration
                                        BodyComponent.Displacement.Speed = new Vector3(dir * wSpeed, zSpeed);
                                        // Capping the horizontal maximum at the launch speed keeps
                                        // the jump from drifting faster than the planned arc.
                                        BodyComponent.Displacement.MaxSpeed = new Vector3(dir * wSpeed, GravityMaxSpeed);
                                        BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                                    }

                                    // Stop attack ignoring cooldown
                                    else
                                    {
                                        OnAttackEnd();
                                    }
                                }
                                else
                                {
                                    // Stop attack ignoring cooldown
                                    OnAttackEnd();
                                }
                                // Returns right after launching or aborting, so the rest of this
                                // tick does not act on the new animation.
                                return;
                            }
                            else if (Animator.CurrentAnimationName == "JumpImpact")
                            {
                                // Stop attack ignoring cooldown
                                OnAttackEnd();
                                return;
                            }
                        }
                        else if (Animator.CurrentAnimationName == "JumpUp" && BodyComponent.Displacement.Speed.Z < JumpPeakRequiredSpeed)
                        {
                            PlayAnimation("JumpPeak");
                        }
                        else if (Animator.CurrentAnimationName == "JumpPeak" && BodyComponent.Displacement.Speed.Z < -JumpPeakRequiredSpeed)
                        {
                            PlayAnimation("JumpDown");
                        }

                        if (Animator.CurrentAnimationName == "JumpUp" || Animator.CurrentAnimationName == "JumpPeak" || Animator.CurrentAnimationName == "JumpDown")
                        {
                            // Check vulnerability boxes
                            if (Target != null && Vector2.DistanceSquared(Target.Position2D, this.Position2D) < _attackBiteDistSqr)
                            {
                                // Check attack depth
                                Range depth = CurrentAttack.Depth;
                                depth = depth.Offset(this.Position.Y);

                                if (depth.Intersects(Target.Get3DVulnerabilityBoxDepth(0)))
                                {
                                    StartAttack(CurrentAttack);
                                    // The loop timer is cleared right after StartAttack, so
                                    // UpdateAttack runs the attack from a fresh state.
                                    _attackLoopTimer = null;
                                }
                            }
                        }

                        // Update attack
                        if (CurrentAttack != null)
                        {
                            // UpdateAttack runs only while the attack's own animation plays. Once
                            // it reports the attack done, switching back to JumpDown lets the
                            // landing check above fire.
                            if (Animator.CurrentAnimationName == CurrentAttack.Anim)
                            {
                                if (UpdateAttack(deltaTime))
                                {
                                    PlayAnimation("JumpDown");
                                }
                            }
                        }
                    }
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Destructor:
                    // Leaving the state for any reason stops the current attack, including a jump
                    // into BiteGrab.
                    StopAttack(false);
                    break;
            }
        }

        protected virtual void StateBiteGrab(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Stops all motion, switches to the grab attack and plays its loop
                        // animation.
                        BodyComponent.Displacement.ResetSpeed();
                        CurrentAttack = _grabAttack;
                        PlayAnimation(CurrentAttack.AnimLoop);

                        if (Target != null)
                        {
                            // Start grab
                            if (Target.HasAuthority)
                            {
                                // Only the authoritative copy of the victim is told to start being
                                // grabbed. It receives the damage delay and repetition count.
                                Target.StartSmallBiteGrab(this, CurrentAttack, BiteGrabDamageDelay, BiteGrabDamageRepetitions, _isBiteGrabImmediateFromSpawn);
                            }

                            // Orient
                            HorizontalFlipped = Target.HorizontalFlipped;
                            // Matches the victim's flip and snaps onto its position, shifted on Y
                            // by GrabVictimOffset.
                            Position = Target.Position.WithY(Target.Position.Y + GrabVictimOffset.Y);
                        }

                        // Starts as true so that leaving BiteGrab by any path other than
                        // OnSpecialGrabVictimInterrupt releases the victim in the destructor.
                        _wasStateInterrupted = true;
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        // Move along with victim
                        if (Target != null)
                        {
                            // The position is re-snapped every tick so the enemy stays attached
                            // while the victim moves.
                            Position = Target.Position.WithY(Target.Position.Y + GrabVictimOffset.Y);
                        }
                    }
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Destructor:
                    {
                        // Ask for victim to stop get grabbed
                        if (_wasStateInterrupted && Target?.HasAuthority == true)
                        {
                            Target.InterruptSmallBiteGrab();
                        }

                        // Start followup
                        Target?.StartGrabRecovery();

                        _isBiteGrabImmediateFromSpawn = false;
                        // Moves back outside walls, because snapping to the victim may have placed
                        // the enemy inside one.
                        RepositionOutsideWalls();
                    }
                    break;
            }
        }

        protected virtual void StateBiteGrabRecovery(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Move forward for a bit
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                        BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);

                        // Hops forward in the facing direction at walking speed, with
                        // JumpVerticalSpeed upward and gravity pulling back down.
                        Vector2 direction = Vector2.UnitX * (float)HorizontalValue;
                        MoveInDirection(direction, WalkSpeed, WalkAcceleration);
                        BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(JumpVerticalSpeed);
                        PlayAnimation(GrabRecoveryAnim.ID);
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        // Check landing
                        if (IsOnGround)
                        {
                            // Going back to Idle once grounded restarts the slot and jump cycle.
                            _fsm.ChangeState((byte)EnemyState.Idle);
                        }
                    }
                    break;

                case FSM.StateStep.PostTick:
                    break;

                case FSM.StateStep.Destructor:
                    break;
            }
        }

        #endregion
    }
}
