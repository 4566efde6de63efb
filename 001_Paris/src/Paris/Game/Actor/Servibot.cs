/*
 * Drives a ranged enemy that keeps its distance, blocks by default and teleports after its blocks.
 * Reset makes the shoot attack the default and derives squared distance bounds from ShootRange.
 * Idle and Seeking ticks call TryRangedAttack, which starts the attack once distance, depth and a
 * slot token all allow it. A blocked hit arms _teleportTimer, which Tick counts down and which the
 * Idle, Seeking and Roaming ticks turn into TeleportOut, TeleportWait and TeleportIn, landing at
 * the nearest free combat slot on a player's floor. A knockdown block, or the end of a hurt, sends
 * it to Vulnerable, where _vulnerabilityTimer decides when it flips back up.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.GameObject;
using CalteRia.Physic;
using CalteRia.Types;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.System;
using Paris.System.FSM;

namespace Paris.Game.Actor
{
    public class Servibot : EnemySpawn
    {    
        #region Constants
        // properties that are only used by this class and its derivatives will be in this category
        protected const string CATEGORY_CLASS_SERVIBOT = "Class - Servibot";
        #endregion

        #region Serialized variables
        /// <summary>
        /// Distance band for shooting; Reset squares both ends into _shootMinDistSqr and
        /// _shootMaxDistSqr and uses Max as the attack reach width.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Servibot"), Description("")]
        public Range ShootRange { get; set; } = new Range(90f,200f);

        /// <summary>
        /// Time spent hidden in TeleportWait before TeleportIn, counted down by deltaTime on the
        /// authority only.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Servibot"), Description("")]
        public float TeleportInDelay { get; set; } = 1;

        /// <summary>
        /// Length of the vulnerable window; used directly at rank 1, and as the fallback at ranks 2
        /// and 3 when their own delay is zero or negative.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Servibot"), Description("")]
        public float VulnerableDelay { get; set; } = 2;

        /// <summary>
        /// Defaults to 0, which makes rank 2 fall back to VulnerableDelay.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Rank"), Description("")]
        public float Rank2VulnerableDelay { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class - Rank"), Description("")]
        public float Rank3VulnerableDelay { get; set; }
        #endregion

        #region Protected Enums
        /// <summary>
        /// IDs run on from 40: TeleportOut 40, TeleportWait 41, TeleportIn 42, Vulnerable 43,
        /// VulnerableGetUp 44, Custom 45.
        /// </summary>
        protected enum ServibotState
        {
            // IMPORTANT:
            // don't forget to edit the enum for the parent class
            // with the same number of enums added here
            TeleportOut = 40,
            TeleportWait,
            TeleportIn,
            Vulnerable,
            VulnerableGetUp,
            Custom,
        }
        #endregion

        #region Protected data
        protected EnemyAttackStats _shootAttack;
        /// <summary>
        /// Squared so that TryRangedAttack can compare against Vector2.DistanceSquared without a
        /// square root; with the default range they are 8100 and 40000.
        /// </summary>
        protected float _shootMinDistSqr, _shootMaxDistSqr;
        /// <summary>
        /// Backs CanAlwaysBlock; Reset sets it true, and Hurt, KnockdownFall and Vulnerable clear
        /// it on entry and set it again on exit.
        /// </summary>
        protected bool _canAlwaysBlock;
        /// <summary>
        /// Remaining vulnerable time; it drains in Vulnerable and also in Hurt and KnockdownFall,
        /// so time spent in those states uses up the window.
        /// </summary>
        protected float _vulnerabilityTimer;
        /// <summary>
        /// Null means no teleport is pending; a value is counted down in Tick, and a value at or
        /// below zero sends Idle, Seeking or Roaming to TeleportOut.
        /// </summary>
        protected float? _teleportTimer;
        #endregion

        #region Public properties        
        #endregion

        #region Protected properties        
        /// <summary>
        /// The Servibot turns off attack-not-ready buzzing, facing along seek movement, wall splats
        /// and step jumps.
        /// </summary>
        protected override bool BuzzOnAttackNotReady => false;
        protected override bool ShouldFaceSeekMovement => false;
        protected override bool CanWallSplat => false;
        protected override bool CanStepJump => false;
        /// <summary>
        /// Nearest horizontal reach wanted for attacking: null while a quick melee is wanted,
        /// otherwise ShootRange.Min plus the reach rectangle's X, which after Reset is 0, giving 90
        /// by default.
        /// </summary>
        public override float? AttackReachXMin
        {
            get
            {
                if (_wantsToQuickMelee)
                {
                    return null;
                }
                return ShootRange.Min + _currentAttackReach.X;
            }
        }
        public override bool UseAttackReachFurthestInsideCombatBounds => true;
        protected override bool CanAlwaysBlock => _canAlwaysBlock;
        #endregion

        #region Public methods
        public Servibot()
        {
            // default Rank values            
            MaxHP = 4;
            AlwaysFaceTargetDist = -1;

            // can't be grabbed
            CanGrab = false;
            CanAcquireGrabSlot = false;
            CanBeGrabbed = false;
            CanBeGrabbedWhenSpawning = false;
        }

        public override void Init()
        {
            // Call base BEFORE any reference to Xml
            base.Init();

            // Editor mode
            if (ContextManager.Singleton.EditorMode)
            {
            }
            // Game mode
            else
            {
                // Loaded only in game mode; Reset copies this into _defaultAttack.
                _shootAttack = AttackList.Singleton.GetAttack("ServibotShoot") as EnemyAttackStats;
            }
        }

        public override void Reset()
        {
            // ALWAYS call base 1st
            base.Reset();

            // when starting shooting attack, enemy should always try to move into next valid shoot range
            _defaultAttack = _shootAttack;
            // The reach rectangle spans from 0 to ShootRange.Max (200 by default) along X, with a
            // height of 1.
            _currentAttackReach = new Microsoft.Xna.Framework.Rectangle(0, 0, (int)ShootRange.Max, 1);
            _shootMinDistSqr = ShootRange.Min * ShootRange.Min;
            _shootMaxDistSqr = ShootRange.Max * ShootRange.Max;
            _canAlwaysBlock = true;
            _vulnerabilityTimer = 0;
            // No teleport is pending until OnAttackBlock arms the timer.
            _teleportTimer = null;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            // have to manually decrement here since not ticking roaming states
            if (HasAuthority && _teleportTimer.HasValue)
            {
                // Only the authority counts down, which matches the authority checks on every
                // transition that reads this timer.
                _teleportTimer -= deltaTime;
            }

            if (IsFullyOnScreen)
            {
                // just in case of being pushed, ignore Below-Screen collisions
                BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
            }
        }
        #endregion

        #region Protected methods
        protected override void AddStates()
        {
            base.AddStates();

            // Registers the five Servibot states after the base states.
            _fsm.AddState(new(StateTeleportOut));
            _fsm.AddState(new(StateTeleportWait));
            _fsm.AddState(new(StateTeleportIn));
            _fsm.AddState(new(StateVulnerable));
            _fsm.AddState(new(StateVulnerableGetUp));
        }

        /// <summary>
        /// Starts the default shoot attack when the enemy is ready, holds a combat ring slot and is
        /// visible. The distance must lie strictly inside the squared band, and the target's Y
        /// offset inside the attack's depth range. RequestSlotToken comes last, so a token is only
        /// requested once the geometry passes. Example: a target 150 away gives 22500, which lies
        /// inside 8100..40000.
        /// </summary>
        protected virtual bool TryRangedAttack()
        {
            if (IsReadyToAttack && CombatRingSlot != null && IsVisibleOnScreen)
            {
                float distSqr = Vector2.DistanceSquared(Position2D, Target.Position2D);
                float relDepth = Target.Position.Y - Position.Y;
                if (_shootAttack.Depth.IsWithin(relDepth) &&
                    distSqr > _shootMinDistSqr && distSqr < _shootMaxDistSqr &&
                    RequestSlotToken(false))
                {
                    SelectDefaultAttackState();
                    return true;
                }
            }
            return false;
        }

        public override void OnAttackBlock(DamageInfoEx attackInfo, AttackResult attackResult)
        {
            // ALWAYS call base FIRST
            base.OnAttackBlock(attackInfo, attackResult);

            // Knocked-out enemies skip both outcomes. A non-knockdown block on the authority sets
            // _teleportTimer to 0.5, so the first Idle, Seeking or Roaming tick after half a
            // second goes to TeleportOut, and each further block restarts that half second.
            if (!IsKO)
            {
                // is enemy being knocked down?
                if (attackInfo.IsKnockdown)
                {
                    // A blocked knockdown blow still becomes a knockdown result, parked in
                    // _pendingHitReceivedResult for the Vulnerable constructor to pick up.
                    attackResult.Result = (int)AttackResultTypeEx.Knockdown;
                    _pendingHitReceivedResult = attackResult as AttackResultEx;
                    _fsm.ChangeState((byte)Servibot.ServibotState.Vulnerable);
                }
                else if (HasAuthority)
                {
                    // reset teleport timer
                    _teleportTimer = 0.5f;
                }
            }
        }

        /// <summary>
        /// Every hurt ends in Vulnerable; with Hurt as the previous state, that constructor keeps
        /// the running _vulnerabilityTimer rather than restarting it.
        /// </summary>
        protected override void OnHurtEnd()
        {
            _fsm.ChangeState((byte)Servibot.ServibotState.Vulnerable);
        }

        protected override void OnKnockdownFallEnd()
        {
            // Time left in the window sends it back to lying vulnerable; otherwise it gets
            // straight up.
            if (_vulnerabilityTimer > 0)
            {
                _fsm.ChangeState((byte)Servibot.ServibotState.Vulnerable);
            }
            else
            {
                _fsm.ChangeState((byte)Servibot.ServibotState.VulnerableGetUp);
            }
        }

        // IMPORTANT: put states below in alphabetic order
        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            // ALWAYS call base 1st
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;

                // TryRangedAttack runs first, so an available shot wins over a due teleport; both
                // checks are skipped if the base already changed state this tick.
                case FSM.StateStep.Tick:
                    // transition to seeking if ringcombat available
                    if (!_fsm.HasChanged && TryRangedAttack())
                    {
                        return;
                    }

                    // transition to teleport when blocked and cooldown is done
                    if (!_fsm.HasChanged && HasAuthority && _teleportTimer.HasValue && (_teleportTimer <= 0))
                    {
                        _fsm.ChangeState((byte)Servibot.ServibotState.TeleportOut);
                    }
                    break;

                case FSM.StateStep.Destructor:
                    break;
            }
        }
        /// <summary>
        /// Checks for a due teleport before the base roaming logic, and returns early so the base
        /// tick does not run once TeleportOut is chosen; every other step goes straight to the
        /// base.
        /// </summary>
        protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
        {
            // transition to teleport when blocked and cooldown is done
            if (stateStep == FSM.StateStep.Tick && HasAuthority && _teleportTimer.HasValue && (_teleportTimer <= 0))
            {
                _fsm.ChangeState((byte)Servibot.ServibotState.TeleportOut);
                return;
            }

            base.StateRoaming(stateStep, deltaTime);
        }
        protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime)
        {
            // ALWAYS call base 1st
            base.StateSeeking(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;

                // Same order as in Idle: a ranged attack first, a due teleport second.
                case FSM.StateStep.Tick:
                    // transition to ranged attack if ringcombat available
                    if (!_fsm.HasChanged && TryRangedAttack())
                    {
                        return;
                    }

                    // transition to teleport when blocked and cooldown is done
                    if (!_fsm.HasChanged && HasAuthority && _teleportTimer.HasValue && (_teleportTimer <= 0))
                    {
                        _fsm.ChangeState((byte)Servibot.ServibotState.TeleportOut);
                    }
                    break;

                case FSM.StateStep.Destructor:
                    break;
            }
        }
        protected override void StateHurt(FSM.StateStep stateStep, float deltaTime)
        {
            // ALWAYS call base 1st
            base.StateHurt(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Blocking is off for the whole hurt, while the vulnerable window keeps
                    // draining below.
                    _canAlwaysBlock = false;
                    break;

                case FSM.StateStep.Tick:
                    _vulnerabilityTimer -= deltaTime;
                    break;

                case FSM.StateStep.Destructor:
                    _canAlwaysBlock = true;
                    break;
            }
        }
        protected override void StateKnockdownFall(FSM.StateStep stateStep, float deltaTime)
        {
            // ALWAYS call base 1st
            base.StateKnockdownFall(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Blocking is off while falling, and the vulnerable window keeps draining
                    // below.
                    _canAlwaysBlock = false;
                    break;

                case FSM.StateStep.Tick:
                    _vulnerabilityTimer -= deltaTime;
                    break;

                case FSM.StateStep.Destructor:
                    _canAlwaysBlock = true;
                    break;
            }
        }

        // IMPORTANT: put states below in alphabetic order
        protected void StateTeleportOut(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                // Only the Z component keeps a max speed, so the X and Y limits become zero while
                // phasing out. Clearing _teleportTimer stops the Idle, Seeking and Roaming ticks
                // from triggering the teleport again.
                case FSM.StateStep.Constructor:
                    // can move, but in air
                    BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;

                    // play anim
                    PlayAnimation("Phaseout");

                    // reset teleport timer
                    _teleportTimer = null;
                    break;

                case FSM.StateStep.Tick:
                    // check for the ending frame
                    if (Animator.Finished)
                    {
                        // Once the animation finishes, every copy hides the shadow, but only the
                        // authority moves on to TeleportWait.
                        StopAnimation();
                        ToggleShadow(false);
                        if (HasAuthority)
                        {
                            _fsm.ChangeState((byte)ServibotState.TeleportWait);
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    break;
            }
        }
        protected void StateTeleportWait(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // invulnerable while offscreen
                    CanBeHurt = false;
                    CanDoDamage = false;
                    // Uses the shared _localTimer, 1 by default, which only the authority counts
                    // down.
                    _localTimer = TeleportInDelay;
                    break;

                case FSM.StateStep.Tick:
                    if (HasAuthority)
                    {
                        _localTimer -= deltaTime;
                        if (_localTimer <= 0)
                        {
                            _fsm.ChangeState((byte)ServibotState.TeleportIn);
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    // Hurt and damage come back on any exit from the wait.
                    CanBeHurt = true;
                    CanDoDamage = true;
                    break;
            }
        }
        protected void StateTeleportIn(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Only the authority picks a position. Attack slots win over wait slots: wait
                    // slots are searched only while no attack slot has been found for any player
                    // so far. Across all players, the slot nearest its own player by squared
                    // distance is kept.
                    if (HasAuthority)
                    {
                        // find the closest free combat slot position on the player's floor level
                        float minSqrDist = float.MaxValue;
                        Vector3? position = null;
                        foreach (IPlayer player in Scene.Players.Values)
                        {
                            Player playerCaster = (Player)player;
                            // Anything level with our player level?
                            foreach (var slot in playerCaster.CombatRing.Slots)
                            {
                                if (slot.Type == CombatRingSlotType.Attack && !slot.IsBlockedFor(this))
                                {
                                    Vector3 slotPosition = slot.GetPosition(this);
                                    float sqrDist = Vector3.DistanceSquared(slotPosition, player.Position);
                                    // The floor height under the slot must equal the player's
                                    // floor height, so the enemy lands on that player's level.
                                    short slotFloorHeight = RigidBody.FindFloorHeight3D(CollisionBox, ParisMath.ToVector2(slotPosition)).Height;
                                    if (sqrDist < minSqrDist && slotFloorHeight == playerCaster.BodyComponent.FloorHeight)
                                    {
                                        minSqrDist = sqrDist;
                                        position = slotPosition;
                                    }
                                }
                            }
                            // Any wait slot level with our player level?
                            if (!position.HasValue)
                            {
                                foreach (var slot in playerCaster.CombatRing.Slots)
                                {
                                    if (slot.Type == CombatRingSlotType.Wait && !slot.IsBlockedFor(this))
                                    {
                                        Vector3 slotPosition = slot.GetPosition(this);
                                        float sqrDist = Vector3.DistanceSquared(slotPosition, player.Position);
                                        short slotFloorHeight = RigidBody.FindFloorHeight3D(CollisionBox, ParisMath.ToVector2(slotPosition)).Height;
                                        if (sqrDist < minSqrDist && slotFloorHeight == playerCaster.BodyComponent.FloorHeight)
                                        {
                                            minSqrDist = sqrDist;
                                            position = slotPosition;
                                        }
                                    }
                                }
                            }
                        }

                        // if position found, teleport!
                        if (position.HasValue)
                        {
                            // If no slot qualifies, the enemy reappears where it vanished.
                            Position = position.Value;
                            RepositionOutsideWalls();
                        }
                    }
                    // Every copy faces the target and restores the shadow hidden in TeleportOut,
                    // whether or not the position changed.
                    Face(Target);

                    // play anim
                    PlayAnimation("Phasein");
                    ToggleShadow(HasShadow);
                    break;

                case FSM.StateStep.Tick:
                    if (Animator.Finished)
                    {
                        // Returns to Idle once Phasein ends, where TryRangedAttack can fire again.
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;

                case FSM.StateStep.Destructor:                    
                    break;
            }
        }
        protected void StateVulnerable(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // store current result in case of restored damage replication
                    _currentHitReceivedResult = _pendingHitReceivedResult;
                    // The result parked by OnAttackBlock becomes current, and is replicated only
                    // if this copy can replicate; both are cleared once the animation finishes or
                    // the state exits.
                    _replicateCurrentHitReceivedResult = CanReplicate;

                    _canAlwaysBlock = false;

                    // can move, but in air
                    BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;

                    // Get up or play anim then resume roaming
                    if (_fsm.PreviousState == (byte)EnemyState.Hurt)
                    {
                        // Arriving from Hurt keeps the remaining _vulnerabilityTimer and just lies
                        // on its back.
                        PlayAnimation("Backidle");
                    }
                    else if (Animator.CurrentAnimationName != HitstunAnim.ID)
                    {
                        // From any other state, unless it is already in the hitstun animation, it
                        // flips over and restarts the window.
                        PlayAnimation("Flipover");

                        // reset flip vulnerable delay timer
                        switch (Rank)
                        {
                            case 2:
                                // Example: rank 2 with Rank2VulnerableDelay at 0 falls back to
                                // VulnerableDelay, 2 by default; with Rank2VulnerableDelay at 3 it
                                // lies for 3.
                                _vulnerabilityTimer = Rank2VulnerableDelay > 0 ? Rank2VulnerableDelay : VulnerableDelay;
                                break;

                            case 3:
                                _vulnerabilityTimer = Rank3VulnerableDelay > 0 ? Rank3VulnerableDelay : VulnerableDelay;
                                break;

                            default:
                                _vulnerabilityTimer = VulnerableDelay;
                                break;
                        }
                    }
                    break;

                case FSM.StateStep.Tick:
                    // check for the ending frame
                    if (Animator.Finished)
                    {
                        PlayAnimation("Backidle");
                        _currentHitReceivedResult = null;
                        _replicateCurrentHitReceivedResult = false;
                    }

                    // Drains every tick whether or not the animation has finished; at zero or
                    // below it gets up.
                    _vulnerabilityTimer -= deltaTime;
                    if (_vulnerabilityTimer <= 0)
                    {
                        _fsm.ChangeState((byte)Servibot.ServibotState.VulnerableGetUp);
                        break;
                    }
                    break;

                case FSM.StateStep.Destructor:
                    // Blocking and the stored hit result are reset on every exit.
                    _canAlwaysBlock = true;

                    _currentHitReceivedResult = null;
                    _replicateCurrentHitReceivedResult = false;
                    break;
            }
        }
        protected void StateVulnerableGetUp(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // play anim then resume roaming
                    PlayAnimation("Flipback");
                    break;

                case FSM.StateStep.Tick:
                    // check for the ending frame
                    if (Animator.Finished)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;

                case FSM.StateStep.Destructor:
                    break;
            }
        }
        #endregion
    }
}
