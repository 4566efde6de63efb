/*
 * Provides two helpers that an Enemy owns to drive its movement. LargeRoamer runs only on the
 * authoritative peer to pick which player to target, which combat-ring slot to hold and where to
 * walk. It uses countdown timers for each choice, paces to random points in a rectangle when there
 * is no target, forces retargeting when the enemy stands still too long, and clamps the
 * destination on collision. It then walks every peer toward SeekDestination or sets it idle.
 * Teleporter keeps an optional countdown that raises ShouldTeleport and supplies three FSM state
 * handlers: out, wait and in. Call Setup before StartRoaming, then UpdateRoaming each frame, then
 * StopRoaming.
 */
using System;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using Paris.Game.Combat;
using Paris.Game.Effects;
using Paris.System.FSM;

namespace Paris.Game.Actor.Movement
{
    public class LargeRoamer
    {
        #region Settings and attributes

        /// <summary>
        /// Countdown timers. Reaching zero or below triggers the matching retarget. The Reset*
        /// methods zero them so the retarget fires on the next update, and the Disable* methods
        /// park them at float.MaxValue.
        /// </summary>
        protected float _retargetPlayerTimer;
        protected float _retargetSlotTimer;
        protected float _retargetPositionTimer;

        /// <summary>
        /// Reload values for the timers above, set only by Setup.
        /// </summary>
        protected float _retargetPlayerDelay;
        protected float _retargetSlotDelay;
        protected float _retargetPositionDelay;
        /// <summary>
        /// Random destinations are drawn from this rectangle when there is no target, and
        /// RenderRoamingZone outlines it.
        /// </summary>
        protected Rectangle _pacingArea;
        protected bool _facePlayer;
        /// <summary>
        /// The last slot this roamer actually occupied. It becomes the excluded slot once
        /// standstill triggers.
        /// </summary>
        protected CombatRingSlot _previousValidSlot;

        /// <summary>
        /// While standstill is active, ChangeSlot passes this slot to GetClosestSlot as the one to
        /// avoid.
        /// </summary>
        protected CombatRingSlot _standstillSlot;
        /// <summary>
        /// Reference point for standstill detection. It is re-sampled every
        /// StandstillDetectionPositionRefreshInterval while standstill is inactive.
        /// </summary>
        protected Vector2 _standstillPosition2D; // 2D position
        protected float _standstillPositionRefreshTimer;
        protected float _standstillDetectionTimer;
        /// <summary>
        /// Active while at or above zero. The default of 0 therefore counts as active until
        /// UpdateStandstill counts it below zero.
        /// </summary>
        protected float _standstillActiveTimer;

        internal Enemy Owner;

        // Slots type to target by the roamer
        public CombatRingSlotType SlotsToAcquire { set; get; } = CombatRingSlotType.Wait;

        // Determines if roamer will automatically reacquire slots during standstill.
        public bool StandstillDetectionEnabled { get; set; } = true;

        // The radius (distance from the monster to the player an enemy is be considered as being in standstill.
        public float StandstillDetectionDistance { get; set; } = 4F;

        // The delay after which a new slot is allocated when the player is in standstill.
        public float StandstillDetectionPositionRefreshInterval { get; set; } = 0.5F;

        // The duration the monster has to be at standstill before it requests a new position.
        public float StandstillDetectionDuration { get; set; } = 0.25F;

        // The duration during which the monster is allowed to target the current slot. If expired and the monster is still in standstill, he will release the cirrent slot and select a new on randomly.
        public float StandstillActiveDuration { get; set; } = 3F;

        // True if the enemy can attack immediately when he is in range, or false if the enemy has to wait for his timer to expire first.
        public bool AttackReady {get;set;}

        /// <summary>
        /// Grows through UpdateTimer. Reset and PreStart zero it, and so does switching to random
        /// pacing.
        /// </summary>
        public float Timer { get; set; }

        public bool IsStandstillActive
        {
            get { return _standstillActiveTimer >= 0F; }
        }

        #endregion // Settings and attributes

        public LargeRoamer(Enemy owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Only stores settings. The timers keep their current values until they are reset or count
        /// down.
        /// </summary>
        public void Setup(float retargetPlayerDelay, float retargetSlotDelay, float retargetPositionDelay, bool shouldFacePlayerWhileRoaming, Rectangle pacingArea)
        {
            _retargetPlayerDelay = retargetPlayerDelay;
            _retargetSlotDelay = retargetSlotDelay;
            _retargetPositionDelay = retargetPositionDelay;
            _pacingArea = pacingArea;
            _facePlayer = shouldFacePlayerWhileRoaming;
        }

        /// <summary>
        /// The slot timer and the standstill state are not cleared here.
        /// </summary>
        public void Reset()
        {
            _retargetPlayerTimer = 0;
            _retargetPositionTimer = 0;
            Timer = 0;
            AttackReady = false;
        }

        public void UpdateTimer(float deltaTime)
        {
            Timer += deltaTime;
        }

        public void Tick(float deltaTime)
        {
        }

        /// <summary>
        /// Debug outline of the pacing area. Each corner and the center take the playfield floor
        /// height at that point, clamped to at least 0, before being projected with To2D.
        /// </summary>
        public void RenderRoamingZone()
        {
            // Roaming area
            Rectangle area = _pacingArea;

            Vector3 areaTopLeft = new Vector3(area.TopLeft(), Math.Max((short)0, Scene2d.Active.Playfield.GetHeightAtPos(area.TopLeft(), true).Height));
            Vector3 areaTopRight = new Vector3(area.TopRight(), Math.Max((short)0, Scene2d.Active.Playfield.GetHeightAtPos(area.TopRight(), true).Height));
            Vector3 areaBottomLeft = new Vector3(area.BottomLeft(), Math.Max((short)0, Scene2d.Active.Playfield.GetHeightAtPos(area.BottomLeft(), true).Height));
            Vector3 areaBottomRight = new Vector3(area.BottomRight(), Math.Max((short)0, Scene2d.Active.Playfield.GetHeightAtPos(area.BottomRight(), true).Height));
            Vector3 areaCenter = new Vector3(area.Center.ToVector2(), Math.Max((short)0, Scene2d.Active.Playfield.GetHeightAtPos(area.Center.ToVector2(), true).Height));

            Renderer.Singleton.DrawLine(areaTopLeft.To2D(), areaTopRight.To2D(), Color.Beige);
            Renderer.Singleton.DrawLine(areaTopLeft.To2D(), areaBottomLeft.To2D(), Color.Beige);
            Renderer.Singleton.DrawLine(areaTopRight.To2D(), areaBottomRight.To2D(), Color.Beige); // Right
            Renderer.Singleton.DrawLine(areaBottomLeft.To2D(), areaBottomRight.To2D(), Color.Beige); // Bottom

            Renderer.Singleton.DrawDot(areaTopLeft.To2D(), Color.Beige);
            Renderer.Singleton.DrawDot(areaTopRight.To2D(), Color.Beige);
            Renderer.Singleton.DrawDot(areaBottomLeft.To2D(), Color.Beige);
            Renderer.Singleton.DrawDot(areaBottomRight.To2D(), Color.Beige);

            Renderer.Singleton.DrawDot(areaCenter.To2D(), Color.Bisque);
        }

        public void ResetRoamingTargetPlayer()
        {
            _retargetPlayerTimer = 0;
        }
             
        public void ResetRoamingTargetSlot()
        {
            _retargetSlotTimer = 0;
        }
             
        public void ResetRoamingTargetPosition()
        {
            _retargetPositionTimer = 0;
        }

        public void DisableRoamingTargetPlayer()
        {
            // Subtracting a frame's deltaTime from float.MaxValue leaves it unchanged in float
            // precision, so this timer never reaches zero until it is reset.
            _retargetPlayerTimer = float.MaxValue;
        }

        public void DisableRoamingTargetSlot()
        {
            _retargetSlotTimer = float.MaxValue;
        }

        public void DisableRoamingTargetPosition()
        {
            _retargetPositionTimer = float.MaxValue;
        }

        public void PreStart()
        {
            Timer = 0;
            AttackReady = false;
        }

        /// <summary>
        /// Returns true if a seek destination already existed; that destination is only replicated
        /// and no retargeting runs. Otherwise the authority retargets immediately and replicates
        /// the result. The method returns false both in that case and on non-authoritative peers.
        /// </summary>
        public bool StartRoaming()
        {
            Owner.UpdateTarget();
            Owner.PlayAnimation(Owner.GetIdleAnim());
            
            if (Owner.SeekDestination != null)
            {
                Owner.ReplicateCurrentSeekDestination();
                return true;
            }

            if(Owner.HasAuthority)
            {
                if (Owner.Target == null)
                {
                    ResetRoamingTargetPlayer();
                    // With the timer at 0 and a zero delta, the expiry check passes, so
                    // UpdateTarget runs now. If it still finds no player, a random pacing point is
                    // chosen.
                    UpdateRoamingTargetPlayer(0F);
                }
                else if (_facePlayer)
                {
                    Owner.TurnToFace(Owner.Target);
                }

                if (Owner.CombatRingSlot == null)
                {
                    ResetRoamingTargetSlot();                
                }

                // Passing a zero delta lets ShouldChangeSlot decide without advancing the
                // countdown.
                UpdateRoamingTargetSlot(0F);

                if (Owner.SeekDestination == null)
                {
                    ResetRoamingTargetPosition();
                    // Runs only when no pacing destination was set above, and only acts once a
                    // slot is held.
                    UpdateRoamingTargetPosition(0F);
                }

                Owner.ReplicateCurrentSeekDestination();
            }

            return false;
        }

        /// <summary>
        /// On the authority the four updates run in this order: player, slot, position, then
        /// standstill. Timers zeroed by standstill therefore take effect on the next frame. The
        /// locomotion step below runs on every peer.
        /// </summary>
        public void UpdateRoaming(float deltaTime, float movementSpeed, float movementAcceleration)
        {
            if (Owner.HasAuthority)
            {
                UpdateRoamingTargetPlayer(deltaTime);
                UpdateRoamingTargetSlot(deltaTime);
                UpdateRoamingTargetPosition(deltaTime);
                UpdateStandstill(deltaTime);

                // Destination clamping
                Vector3 collisionPlayFfield = Owner.BodyComponent.PlayfieldCollision;
                Vector3 collisionCamera = Owner.BodyComponent.CameraCollision;
                if (Owner.SeekDestination.HasValue)
                {
                    // Clamping happens only when the body reports a horizontal playfield or camera
                    // collision this frame.
                    if ((collisionPlayFfield.X != 0 || collisionPlayFfield.Y != 0) || (collisionCamera.X != 0 || collisionCamera.Y != 0))
                    {
                        Player target = Owner.Target;

                        if (target != null)
                        {
                            Vector3 targetPos = target.Position;

                            Vector2 destinationClamped = Owner.SeekDestination.Value;

                            if (collisionPlayFfield.X != 0)
                            {
                                // Per axis, a playfield collision takes precedence over a camera
                                // collision. For example, with collision X > 0, destination X 100
                                // and target X 120, the destination becomes 120, so it cannot sit
                                // on the collision's side of the target.
                                destinationClamped.X = collisionPlayFfield.X > 0 ? Math.Max(destinationClamped.X, targetPos.X) : Math.Min(destinationClamped.X, targetPos.X);
                            }
                            else if (collisionCamera.X != 0)
                            {
                                destinationClamped.X = collisionCamera.X > 0 ? Math.Max(destinationClamped.X, targetPos.X) : Math.Min(destinationClamped.X, targetPos.X);
                            }

                            if (collisionPlayFfield.Y != 0)
                            {
                                destinationClamped.Y = collisionPlayFfield.Y > 0 ? Math.Max(destinationClamped.Y, targetPos.Y) : Math.Min(destinationClamped.Y, targetPos.Y);
                            }
                            else if (collisionCamera.Y != 0)
                            {
                                destinationClamped.Y = collisionCamera.Y > 0 ? Math.Max(destinationClamped.Y, targetPos.Y) : Math.Min(destinationClamped.Y, targetPos.Y);
                            }

                            Vector2? destination = Owner.SeekDestination;

                            // The clamped point is applied only if it differs from the current
                            // destination and lies more than 5 units away (25 squared).
                            if (Owner.SeekDestination != destinationClamped && Vector2.DistanceSquared(Owner.Position2D, destinationClamped) > (5F * 5F))
                            {
                                Owner.SetSeekDestination(destinationClamped, destination == null || destination != destinationClamped);
                            }
                        }
                        else
                        {
                            // Without a target, the player timer is zeroed so the next update
                            // retargets at once.
                            ResetRoamingTargetPlayer();
                        }
                    }
                }
            }

            // Locomotion
            if (!Owner.IsTurningAround)
            {
                if (Owner.SeekDestination != null)
                {
                    // The direction is normalized, or zero if the enemy already stands on the
                    // destination.
                    Vector2 dir = ParisMath.NormalizedOrZero(Owner.SeekDestination.Value - Owner.Position2D);
                    Owner.WalkInDirection(dir, movementSpeed, movementAcceleration, !_facePlayer && Owner.TurnAnim.IsEmpty);

                    // Interrupt walking when target is reached, except when GotoDestination is used.
                    if (Owner.HasReachedSeekDestination == true)
                    {
                        Owner.SetSeekDestination(null, true);
                    }
                }
            else
            {
                    // Non-authoritative peers zero their motion on every idle frame. The authority
                    // does so only on the frame it switches to the idle animation.
                    bool updateIdle = (!Owner.HasAuthority);

                    if (Owner.Animator.CurrentAnimationName != Owner.GetIdleAnim())
                    {
                        Owner.PlayAnimation(Owner.GetIdleAnim());
                        updateIdle = true;
                    }

                    if (updateIdle)
                    {
                        Owner.BodyComponent.Displacement.Speed = Vector3.Zero;
                        // Doing the same as Enemy.StopWalk() (too much to call) to enforce the same trigger than the component could have when no-authority
                        Owner.BodyComponent.Displacement.Acceleration = new Vector3(0, 0, Owner.GravityAcceleration);
                        // Horizontal speed and acceleration drop to zero while gravity stays on Z,
                        // so the enemy stops but can still fall.
                        Owner.BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, Owner.GravityMaxSpeed);
                    }
                }
            }
        }

        public void StopRoaming()
        {
            Owner.StopWalk();
        }

        #region Private member functions
        /// <summary>
        /// Checked in order: no authority never changes slot; having no slot or a blocked slot
        /// always does; with AttackReady, only a dead or KO target does; otherwise an expired slot
        /// timer does. Callers must ensure Target is not null, because the AttackReady branch
        /// dereferences it.
        /// </summary>
        protected bool ShouldChangeSlot()
        {
            if (!Owner.HasAuthority)
            {
                return false;
            }

            if (Owner.CombatRingSlot == null)
            {
                return true;
            }

            if (Owner.CombatRingSlot.IsBlockedFor(Owner))
            {
                return true;
            }
            else if (AttackReady)
            {
                if (Owner.Target.IsDead || Owner.Target.IsInStateKO)
                {
                    return true;
                }
            }
            else if (_retargetSlotTimer <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Skipped (returns true) without authority, with AttackReady, or while turning around.
        /// Returns false only when it falls back to random pacing.
        /// </summary>
        protected bool UpdateRoamingTargetPlayer(float deltaTime)
        {
            if (!Owner.HasAuthority || AttackReady || Owner.IsTurningAround)
            {
                return true;
            }

            var previousPlayerTarget = Owner.Target;

            _retargetPlayerTimer -= deltaTime;

            if (_retargetPlayerTimer <= 0)
            {
                Owner.UpdateTarget();

                // A new non-null target reloads the fixed delay and drops the current slot so one
                // around the new target can be taken.
                if (Owner.Target != previousPlayerTarget && Owner.Target != null)
                {
                    _retargetPlayerTimer = _retargetPlayerDelay;
                    Owner.ReleaseCurrentSlot();
                }
                else if (Owner.Target == null)
                {
                    // The pacing is still select a target by random position for a response purpose.
                    // Idle timer should be set to zero too.
                    if (Owner.CombatRingSlot != null)
                    {
                        Owner.ReleaseCurrentSlot();
                    }

                    // A random delay between one and two times the setting. For example, a delay
                    // of 2 gives 2 to 4 seconds.
                    _retargetPlayerTimer = ParisMath.GetRandom(_retargetPlayerDelay, _retargetPlayerDelay * 2f);

                    Vector2 destination = ParisMath.GetRandom(_pacingArea);
                    // Points within 5 units are ignored, so the enemy does not shuffle in place.
                    if (Vector2.DistanceSquared(Owner.Position2D, destination) > (5F * 5F))
                    {
                        Owner.SetSeekDestination(destination, true);
                    }

                    Timer = 0F;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Requires a non-null Target because it reads the target's combat ring. If no slot is
        /// found, the current one is released.
        /// </summary>
        private void ChangeSlot()
        {
            // Exclude the current roamer slot when standstill is active.
            CombatRingSlot standstillSlot = (IsStandstillActive) ? _standstillSlot : null;

            // Acquire a new slot.
            CombatRingSlot newSlot = Owner.GetClosestSlot(Owner.Target.CombatRing.GetSlotsOfType(SlotsToAcquire), standstillSlot, true);

            if (newSlot == null)
            {
                Owner.ReleaseCurrentSlot();
            }
            else
            {
                Owner.AcquireSlot(newSlot);
            }

            // Recorded only when the roamer really occupies the new slot after AcquireSlot.
            if (newSlot != null && newSlot.Occupant == Owner)
            {
                _previousValidSlot = newSlot;
            }
        }

        protected void UpdateRoamingTargetSlot(float deltaTime)
        {
            if (!Owner.HasAuthority || Owner.Target == null)
            {
                return;
            }

            // The countdown advances before the check. Each slot change reloads it and clears
            // AttackReady.
            _retargetSlotTimer -= deltaTime;
            if (ShouldChangeSlot())
            {
                _retargetSlotTimer = _retargetSlotDelay;
                ChangeSlot();
                AttackReady = false;
            }
        }

        /// <summary>
        /// Every _retargetPositionDelay seconds the destination is recomputed from the held slot's
        /// position for this owner. A blocked slot is swapped first, and if no slot remains
        /// afterwards the destination is cleared.
        /// </summary>
        protected void UpdateRoamingTargetPosition(float deltaTime)
        {
            if (!Owner.HasAuthority || Owner.Target == null || Owner.CombatRingSlot == null)
            {
                return;
            }

            _retargetPositionTimer -= deltaTime;
            if (_retargetPositionTimer <= 0)
            {
                _retargetPositionTimer = _retargetPositionDelay;

                // Keep destination for future comparaison
                Vector2? destination = Owner.SeekDestination;

                // Slot is changed when blocked
                if (Owner.CombatRingSlot.IsBlockedFor(Owner))
                {
                    ChangeSlot();
                }

                if (Owner.CombatRingSlot == null)
                {
                    Owner.SetSeekDestination(null, true);
                    return;
                }

                Vector2 newDestination = Owner.CombatRingSlot.GetPosition(Owner).ToVector2();

                if (Vector2.DistanceSquared(Owner.Position2D, newDestination) > (5F * 5F))
                {
                    // The second argument is true when there was no previous destination or it
                    // differs from the new one.
                    Owner.SetSeekDestination(newDestination, destination == null || destination != newDestination);
                }
            }
        }

        protected void ResetStandstill()
        {
            _standstillSlot = null;
            _standstillPosition2D = Owner.Position2D;
            _standstillPositionRefreshTimer = 0;
            _standstillDetectionTimer = 0;
            // Zero counts as active under IsStandstillActive.
            _standstillActiveTimer = 0;
        }

        /// <summary>
        /// With the defaults, staying within 4 units of the reference point for 0.25 s while a
        /// target exists starts a 3 s active window. It also captures the last valid slot for
        /// exclusion and zeroes all three retarget timers. Once the window counts below zero,
        /// detection starts over.
        /// </summary>
        protected void UpdateStandstill(float deltaTime)
        {
            if (!Owner.HasAuthority)
            {
                return;
            }

            if (StandstillDetectionEnabled)
            {
                if (IsStandstillActive)
                {
                    _standstillActiveTimer -= deltaTime;
                }
                else if (Vector2.DistanceSquared(_standstillPosition2D, Owner.Position2D) <= StandstillDetectionDistance * StandstillDetectionDistance)
                {
                    _standstillDetectionTimer += deltaTime;

                    // The detection timer is not cleared here, so after the window ends detection
                    // can fire again immediately while the enemy stays within range.
                    if (_standstillDetectionTimer >= StandstillDetectionDuration && Owner.Target != null)
                    {
                        _standstillActiveTimer = StandstillActiveDuration;
                        _standstillSlot = _previousValidSlot;
                        _retargetPlayerTimer = 0;
                        _retargetSlotTimer = 0;
                        _retargetPositionTimer = 0;
                    }
                }
                else
                {
                    _standstillDetectionTimer = 0;
                }

                if (!IsStandstillActive)
                {
                    // For example, with a 0.5 s interval the reference point is re-sampled twice
                    // per second, so only movement within each half second counts toward leaving
                    // it.
                    _standstillPositionRefreshTimer += deltaTime;
                    if (_standstillPositionRefreshTimer >= StandstillDetectionPositionRefreshInterval)
                    {
                        _standstillPosition2D = Owner.Position2D;
                        _standstillPositionRefreshTimer = 0;
                    }
                }
            }
        }
        #endregion // Private member functions
    }

    public class Teleporter
    {
        /// <summary>
        /// Null means no teleport is scheduled.
        /// </summary>
        protected float? _teleportTimer = null;
        protected float _teleportWaitTimer;
        protected float _teleportInDelay;

        protected AnimationID _teleportOutAnim;
        protected bool _playTeleportOutAnimReversed;

        protected AnimationID _teleportInAnim;

        internal Enemy Owner;

        #region Properties
        /// <summary>
        /// True once a scheduled timer has counted down to zero or below. A null timer compares
        /// false.
        /// </summary>
        public bool ShouldTeleport => (_teleportTimer != null && _teleportTimer <= 0);
        #endregion // Properties

        public bool IsStateTeleportOutDone { get; private set; }
        public bool IsStateTeleportWaitDone { get; private set; }

        public Teleporter(Enemy owner)
        {
            Owner = owner;
        }

        public void Setup(float teleportInDelay, AnimationID teleportOutAnim, AnimationID teleportInAnim, bool playTeleportOutAnimReversed = false)
        {
            _teleportInDelay = teleportInDelay;
            _teleportOutAnim = teleportOutAnim;
            _teleportInAnim = teleportInAnim;
            _playTeleportOutAnimReversed = playTeleportOutAnimReversed;
        }

        public void Reset()
        {
            _teleportTimer = null;
        }

        public void SetTimer(float time)
        {
            _teleportTimer = time;
        }

        public void Tick(float deltaTime)
        {
            if (Owner.HasAuthority)
            {
                // Only the authority counts down, and only while a teleport is scheduled.
                if (_teleportTimer != null)
                {
                    _teleportTimer -= deltaTime;
                }
            }
        }

        /// <summary>
        /// Only raises the timer and never schedules one. For example, a timer at 0.5 with val 2
        /// becomes 2, while a timer at 3 stays 3.
        /// </summary>
        public void SetMinimumTimer(float val)
        {
            if (_teleportTimer != null && _teleportTimer < val)
            {
                _teleportTimer = val;
            }
        }

        public void StateTeleportOut(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Only gravity on Z keeps a nonzero max speed, so the enemy cannot drift
                        // horizontally while teleporting out.
                        Owner.BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * Owner.GravityMaxSpeed;
                        Owner.PlayAnimation(_teleportOutAnim.ID, false);
                        if (_playTeleportOutAnimReversed)
                        {
                            Owner.Animator.PlayReversed();
                        }
                        IsStateTeleportOutDone = false;
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        // Once the out animation finishes, it is stopped and the shadow hidden
                        // before the done flag is raised.
                        if (Owner.Animator.Finished)
                        {
                            Owner.StopAnimation();
                            Owner.ToggleShadow(false);
                            IsStateTeleportOutDone = true;
                        }
                    }
                    break;
            }
        }

        public void StateTeleportWait(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // The enemy can neither be hurt nor deal damage while waiting.
                        Owner.CanBeHurt = false;
                        Owner.CanDoDamage = false;
                        _teleportWaitTimer = _teleportInDelay;
                        IsStateTeleportWaitDone = false;
                    }
                    break;
                case FSM.StateStep.Tick:
                    {
                        _teleportWaitTimer -= deltaTime;

                        if (_teleportWaitTimer <= 0)
                        {
                            IsStateTeleportWaitDone = true;
                        }
                    }
                    break;
                case FSM.StateStep.Destructor:
                    {
                        // Both flags are set to true on exit, whatever they were before the state.
                        Owner.CanBeHurt = true;
                        Owner.CanDoDamage = true;
                    }
                    break;
            }
        }

        public void StateTeleportIn(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        if (Owner.HasAuthority)
                        {
                            // minDistance compares each slot's distance to its own player, not to
                            // the enemy. Only unblocked slots at the same floor height as that
                            // player qualify.
                            float minDistance = float.MaxValue;
                            Vector3? teleportIn = null;

                            foreach (Player player in Owner.Scene.Players.Values)
                            {
                                foreach (CombatRingSlot slot in player.CombatRing.Slots)
                                {
                                    if (slot.Type == CombatRingSlotType.Attack &&
                                       !slot.IsBlockedFor(Owner))
                                    {
                                        Vector3 pos = slot.GetPosition(Owner);
                                        float dist = Vector3.DistanceSquared(pos, player.Position);

                                        short heightFloorPos = RigidBody.FindFloorHeight3D(Owner.CollisionBox, pos.ToVector2()).Height;

                                        if (dist < minDistance && heightFloorPos == player.BodyComponent.FloorHeight)
                                        {
                                            minDistance = dist;
                                            teleportIn = pos;
                                        }
                                    }
                                }

                                // No attackers slot available. Retarget to a closest waiter slot
                                if (teleportIn == null)
                                {
                                    foreach (CombatRingSlot slot in player.CombatRing.Slots)
                                    {
                                        if (slot.Type == CombatRingSlotType.Wait &&
                                            !slot.IsBlockedFor(Owner))
                                        {
                                            Vector3 pos = slot.GetPosition(Owner);
                                            float dist = Vector3.DistanceSquared(pos, player.Position);

                                            short heightFloorPos = RigidBody.FindFloorHeight3D(Owner.CollisionBox, pos.ToVector2()).Height;

                                            if (dist < minDistance && heightFloorPos == player.BodyComponent.FloorHeight)
                                            {
                                                minDistance = dist;
                                                teleportIn = pos;
                                            }
                                        }
                                    }
                                }
                            }

                            // If no slot qualifies, the enemy reappears where it vanished.
                            if (teleportIn != null)
                            {
                                Owner.Position = teleportIn.Value;
                                Owner.RepositionOutsideWalls(null);
                            }
                        }

                        // The shadow is restored on every peer, but only if the enemy has one.
                        Owner.ToggleShadow(Owner.HasShadow);
                        // When the in and out animations share an ID, the animation is replayed
                        // rather than started again by ID.
                        if (_teleportInAnim.ID == _teleportOutAnim.ID)
                        {
                            Owner.Animator.Replay(true);
                        }
                        else
                        {
                            Owner.PlayAnimation(_teleportInAnim.ID, false);
                        }
                    }
                    break;
            }
        }
    }
}
