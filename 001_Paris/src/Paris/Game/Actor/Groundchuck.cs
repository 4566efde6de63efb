/*
 * Drives a boss henchman with two specials, a bull charge that bounces off walls and a spread-shot
 * rocket horn, layered on the BossHenchman state machine. StartAction, SelectSpecial and grudge or
 * team-assist requests choose between the specials; the extra FSM states then run them to
 * completion and return to Idle. Physics changes are made only where HasAuthority holds, and wall
 * bounces reach the other side through the MessageChargeHitWall message. Being damaged by a
 * Manhole puts the boss in an unhurtable fall-in-hole state for FallInHoleDuration seconds. A
 * Dirtbag found in the scene at Reset is asked to team up before a charge.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework;

using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;

using FSMStep = Paris.System.FSM.FSM.StateStep;

namespace Paris.Game.Actor;

public class Groundchuck : BossHenchman
{
    /// <summary>
    /// Action codes passed to StartAction as bytes next to BossHenchmanAction values; Start shares
    /// the value 4 with RocketHorn.
    /// </summary>
    public enum GroundchuckAction : int
    {
        RocketHorn = 4,
        Start = 4,
        End = 5,
    }

    protected const string CATEGORY_CLASS_BOSS_ROCKET_HORN = "Class - Boss - Rocket Horn";

    private const int MessageChargeHitWall = 80;

    /// <summary>
    /// Extra FSM state ids used with _fsm.ChangeState alongside EnemyState and BossHenchmanState
    /// ids.
    /// </summary>
    enum GroundchuckState : int
    {
        WaitForRocketHorn = 28,
        RocketHorn = 29,
        FallInHole = 30,
        ChargeEnd = 31,
        Custom = 32,
    }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Animation"), Description("")]
    public AnimationID FallInHoleAnim { get; set; } = new();

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Boss"), Description("Duration of the fall-in-hole state")]
    public float FallInHoleDuration { get; set; } = 1.0f;

    /// <summary>
    /// X scales the reversed horizontal speed when the charge hits a wall, Y scales the reversed
    /// vertical speed when it hits the playfield on the Y axis.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Boss - Charge"), Description("Speed factor to scale by when turning around.")]
    public Vector2 BullChargeTurnSpeedFactor { get; set; } = new Vector2(0.35f);

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Boss - Charge"), Description("Speed on the Y axis during the bull charge.")]
    public float BullChargeSpeedY { get; set; } = 35.0f;
    
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Boss - Charge"), Description("Duration of the bull charge attack.")]
    public float BullChargeDuration { get; set; } = 5.0f;

    /// <summary>
    /// Multiplies the loop animation length to give _attackLoopTimer when the rocket horn starts.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_ROCKET_HORN), Description("Number of times to repeat the blast")]
    public int RocketHornRepeatCount { get; set; } = 3;

    /// <summary>
    /// Total shots per blast including the main one; the loop spawns this minus one extra shots.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_ROCKET_HORN), Description("Number of shots to spread")]
    public float RocketHornSpreadCount { get; set; } = 3;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_ROCKET_HORN), Description("Amount of angle between spread, in degrees")]
    public float RocketHornSpreadAngle { get; set; } = 20;

    /// <summary>
    /// Seconds counted down in WaitForRocketHorn before the blast state is entered.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_BOSS_ROCKET_HORN), Description("Amount of angle between spread, in degrees")]
    public float RocketHornTeamDelay { get; set; } = 0.3f;

    private EnemyAttackStats _rocketHornAttack;
    /// <summary>
    /// Counts down from RocketHornTeamDelay, and only on the authority.
    /// </summary>
    private float _rocketHornTeamDelayTimer;
    /// <summary>
    /// True when the charge should travel toward smaller Y; set from the target on entry and
    /// toggled on each vertical bounce.
    /// </summary>
    private bool _chargeFaceUp;
    private float _chargeTimer;
    /// <summary>
    /// First Dirtbag in the active scene, cached at Reset; null when none exists, which disables
    /// team-up charges.
    /// </summary>
    private Dirtbag _dirtbag;

    public Groundchuck()
        : base()
    {
        // With no requirement to meet, the super special path is always open; StartSuperSpecial
        // turns it into a roam.
        SuperSpecialAttackRequirement = 0;
    }

    public override void Init()
    {
        base.Init();

        // Attack stats are only loaded outside the editor, so in editor mode these fields stay
        // unset.
        if (!ContextManager.Singleton.EditorMode)
        {
            _standardAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("GroundchuckKick");
            _chargeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("GroundchuckCharge");
            _rocketHornAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("GroundchuckRocketHorn");
        }
    }

    protected override void AddStates()
    {
        base.AddStates();

        _fsm.AddState(new(StateWaitForRocketHorn));
        _fsm.AddState(new(StateRocketHorn));
        _fsm.AddState(new(StateFallInHole));
        _fsm.AddState(new(StateChargeEnd));
    }

    public override void Reset()
    {
        base.Reset();

        // Cached here rather than in Init so the lookup reflects the scene after it has been
        // populated.
        _dirtbag = (Dirtbag)Scene2d.Active.GetGameObjectsOfType<Dirtbag>().FirstOrDefault();
    }

    protected override void StartGrudgeReaction()
    {
        // Behavior changes must originate on the authority; replicas follow through replication.
        Assert.Throw(HasAuthority, "Non-authoritative behavior change.");

        OnStartedGrudgeReaction();

        // Several grudged players are answered with the area-covering charge, a single one with
        // the aimed rocket horn.
        if (IsGrudgeAgainstMultiplePlayers)
        {
            StartAction((byte)BossHenchmanAction.Charge);
        }
        else
        {
            StartAction((byte)GroundchuckAction.RocketHorn);
        }
    }

    /// <summary>
    /// Picks the next special by weight: chanceBomb is the blast weight over the total, clamped to
    /// at least 1 so both weights being zero gives 0 and therefore Charge; e.g. weights 1 and 3
    /// give 0.25, so a roll below 0.25 selects the rocket horn.
    /// </summary>
    protected override void SelectSpecial()
    {
        double random = ParisMath.GetRandom();

        int total = SpecialBlastRandomWeight + SpecialChargeRandomWeight;
        float chanceBomb = (float)SpecialBlastRandomWeight / Math.Max(total, 1);

        _specialCurrent = random < chanceBomb
            ? (byte)GroundchuckAction.RocketHorn
            : (byte)BossHenchmanAction.Charge;

        // Once the same special has repeated up to the allowed limit, the other one is forced; the
        // previous value and counter are only read here.
        if (_specialRandomPrevious == _specialCurrent && _specialRandomDuplicateCounter >= SpecialMaxRandomDuplicates)
        {
            _specialCurrent = _specialCurrent == (byte)BossHenchmanAction.Charge
                ? (byte)GroundchuckAction.RocketHorn
                : (byte)BossHenchmanAction.Charge;
        }
    }

    /// <summary>
    /// Instead of a dedicated super attack, the boss goes back to roaming from Idle.
    /// </summary>
    protected override void StartSuperSpecial()
    {
        ChangePattern(BossHenchmanPattern.Roam);
        _fsm.ChangeState((byte)EnemyState.Idle); 
    }

    protected override void StartAction(byte action)
    {
        if (!HasAuthority) return;

        // Any held attack slot is released before changing behavior so it is not kept during the
        // new action.
        ReleaseCurrentSlot();

        if (_grudgeReactionActive)
        {
            // During a grudge reaction both specials first hop to the charge position; the flag is
            // cleared so the reaction hop happens once.
            if (action == (byte)GroundchuckAction.RocketHorn || action == (byte)BossHenchmanAction.Charge)
            {
                StartHop(action, GetChargeAttackPosition(true));
                _grudgeReactionActive = false;
                return;
            }
        }

        if (action == (byte)BossHenchmanAction.Charge)
        {
            // Team up only if Dirtbag will be free within the wait window; it is asked for
            // DigNPoke and the charge begins either way, directly when the partner is busy.
            if (_dirtbag is not null && _dirtbag.GetCurrentActionTimeEstimate() < TeamUpWaitForPartnerDuration)
            {
                StartTeamUpRequest((byte)BossHenchmanState.Charge, _dirtbag, (byte)Dirtbag.DirtbagAction.DigNPoke, TeamUpWaitForPartnerDuration, (byte)BossHenchmanState.Charge);
            }
            else
            {
                _fsm.ChangeState((byte)BossHenchmanState.Charge);
            }

            return;
        }

        if (action == (byte)GroundchuckAction.RocketHorn)
        {
            _fsm.ChangeState((byte)GroundchuckState.RocketHorn);
            return;
        }

        base.StartAction(action);
    }

    /// <summary>
    /// For the rocket horn, spawns the main shot plus alternating side shots and returns null, so
    /// callers receive no projectile for this attack; other attacks go to the base.
    /// </summary>
    protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
    {
        if (attack == _rocketHornAttack.ProjectileAttack)
        {
            var spawnPos = GetProjectileSpawnPosition(attack);
            var spawnDir = GetProjectileSpawnDirection(attack);

            float dir = ParisMath.Angle(spawnDir);

            // Main shot
            var initialShot = Projectile.Spawn(this, attack, spawnPos, spawnDir, DefaultProjectileObjectsToIgnore);

            // Spread
            for (int i = 0; i < RocketHornSpreadCount - 1; i++)
            {
                // Offset is (1 + i/2) steps of RocketHornSpreadAngle, negative for even i, with
                // integer division; with 5 shots at 20 degrees, i = 0..3 give -20, +20, -40, +40
                // degrees, and the Z of the original direction is kept.
                Projectile.Spawn(this, attack, spawnPos,
                    ParisMath.WithZ(
                        ParisMath.Vector3FromAngle(dir + (1 + i / 2) * (i % 2 == 0 ? -1 : 1) * ParisMath.DegreeToRadian(RocketHornSpreadAngle)),
                        spawnDir.Z),
                    DefaultProjectileObjectsToIgnore);
            }

            return null;
        }

        return base.ShootProjectileAttack(attack, animNumber);
    }

    protected override void AddMessageLinks()
    {
        base.AddMessageLinks();
        // Subscribing here lets replicas receive the wall-hit broadcast handled in ProcessMessage.
        LinkMessage(MessageChargeHitWall);
    }

    public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);

        // Only reacts when the remote side is the authority, i.e. on a replica receiving the
        // owner's broadcast; the owner already ran OnChargeHitWall itself.
        if (messageType == MessageChargeHitWall && RemoteRole == NetworkRole.Authority)
        {
            OnChargeHitWall();
        }
    }

    protected override void OnChargeHitWall()
    {
        // With an impact animation during delivery the flip is deferred until that animation
        // finishes in StateCharge's tick; otherwise the authority flips at once.
        if (!ChargeImpactAnim.IsEmpty && _currentAttackState == AttackStates.Delivery)
        {
            PlayAnimation(ChargeImpactAnim.ID);
        }
        else
        {
            if (HasAuthority)
            {
                HorizontalFlipped = !HorizontalFlipped;
            }
        }

        // Owner makes the physics changes
        if (HasAuthority)
        {
            // Flip speed in anticipation of switching direction
            BodyComponent.Displacement.MaxSpeed *= new Vector3(-1, 1, 0);
            // Horizontal speed is reversed and damped, e.g. X speed 200 with factor 0.35 becomes
            // -70, while MaxSpeed X is fully reversed so the boss accelerates back up in the new
            // direction.
            BodyComponent.Displacement.Speed *= new Vector3(-BullChargeTurnSpeedFactor.X, 1, 0);

            // Forces a network update so replicas get the new velocity without waiting for the
            // normal interval.
            _forceUpdateNetwork = CanReplicate;

            // Broadcasts the hit so replicas play the impact animation; they skip the physics
            // because they lack authority.
            SendMessage(this, MessageChargeHitWall, null, true, true);
        }
    }

    protected override void OnAttackAnticEnd()
    {
        base.OnAttackAnticEnd();

        if (CurrentEnemyAttack == _chargeAttack)
        {
            // The vertical component of the charge is set when anticipation ends, negative when
            // _chargeFaceUp so the boss drifts toward the target's side in Y.
            BodyComponent.Displacement.MaxSpeed = ParisMath.WithY(BodyComponent.Displacement.MaxSpeed, (_chargeFaceUp ? -1 : 1) * BullChargeSpeedY);
        }
    }

    public override AttackResult ApplyAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo dmg, int vulnerabilityBoxIndex)
    {
        var attackResult = base.ApplyAttack(attacker, attackBoxIndex, dmg, vulnerabilityBoxIndex);

        // A damaging Manhole hit drops the boss into the hole; it is moved onto the manhole only
        // when its collision rect placed there would not overlap wall or AI playfield, but the
        // state change happens either way.
        if (attackResult is not null && attackResult.DidDamage && attacker is Manhole)
        {
            if (!Scene.CollisionManager.IsRectCollidingWithPlayfield(
                ParisMath.OffsetExt(BodyComponent.CollisionRect, attacker.Position), PlayfieldFlag.WALL | PlayfieldFlag.AI, false, true))
            { 
                TeleportTo(attacker.Position); 
            }

            _fsm.ChangeState((byte)Groundchuck.GroundchuckState.FallInHole);
        }

        return attackResult;
    }

    /// <summary>
    /// Remaining seconds of the current action, used by a partner to decide on a team-up.
    /// </summary>
    public override float GetCurrentActionTimeEstimate()
    {
        switch (_fsm.CurrentState)
        {
            case (byte)GroundchuckState.RocketHorn:
                {
                    // Total blast time is the attack animation, the loop time, and the recovery
                    // animation, each zero when missing; e.g. 0.5 + 1.8 + 0.4 = 2.7 seconds with 1
                    // second elapsed leaves 1.7.
                    float rocketAttackBlastActive = (!string.IsNullOrEmpty(_rocketHornAttack.Anim) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_rocketHornAttack.Anim)) : 0) +
                                                    (_attackLoopTimer ?? 0f) +
                                                    (!string.IsNullOrEmpty(_rocketHornAttack.AnimRecovery) ? Animator.GetAnimationDuration(Animator.GetAnimationByName(_rocketHornAttack.AnimRecovery)) : 0f);

                    return Math.Max(rocketAttackBlastActive - _stateTimeElapsed, 0);
                }
            case (byte)GroundchuckState.FallInHole:
                // The fall timer counts down, so its remaining value is the estimate.
                return Math.Max(_localTimer, 0);
            default:
                return base.GetCurrentActionTimeEstimate();
        }
    }

    public override bool IsAvailableForTeamAssist(byte action)
    {
        // Rocket Horn Attack
        if (IsInRoamingState || _fsm.IsInState((byte)EnemyState.Idle))
        {
            // The requested action is compared with the rocket horn state id, so a partner must
            // request that value for this assist.
            if (action == (byte)Groundchuck.GroundchuckState.RocketHorn)
            {
                return true;
            }
        }

        return base.IsAvailableForTeamAssist(action);
    }

    public override void StartTeamAssist(byte action)
    {
        if (!HasAuthority) return;

        if (action == (byte)Groundchuck.GroundchuckState.RocketHorn)
        {
            // The blast is delayed by RocketHornTeamDelay instead of starting at once.
            _fsm.ChangeState((byte)Groundchuck.GroundchuckState.WaitForRocketHorn);
            return;
        }

        base.StartTeamAssist(action);
    }

    protected override void StateCharge(FSMStep stateStep, float deltaTime)
    {
        // Base charge logic runs first, so the steps below adjust what it has set.
        base.StateCharge(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    if (Target is not null)
                    {
                        // Smaller Y means the target is above; without a target the previous
                        // direction is kept.
                        _chargeFaceUp = Target.Position.Y < Position.Y;
                    }

                    _chargeTimer = 0;
                    _forcePacketReplication = true;
                    // Assumes interruption until the charge ends normally, so any other exit stops
                    // the action in the destructor.
                    _wasStateInterrupted = true;

                    break;
                }

            case FSM.StateStep.Tick:
                {
                    _chargeTimer += deltaTime;

                    // Completes the deferred flip from OnChargeHitWall and resumes the looping
                    // charge animation.
                    if (!ChargeImpactAnim.IsEmpty && Animator.CurrentAnimationName == ChargeImpactAnim.ID && Animator.Finished)
                    {
                        HorizontalFlipped = !HorizontalFlipped;

                        Animator.CurrentAnimationName = CurrentEnemyAttack.AnimLoop;
                    }

                    // Owner makes the physics changes
                    if (HasAuthority)
                    {
                        if (BodyComponent.HasCollidedWithPlayfieldOnY && _currentAttackState == AttackStates.Delivery)
                        {
                            // A floor or ceiling hit reverses vertical movement the same way a
                            // wall hit reverses horizontal movement, and the facing flag follows.
                            BodyComponent.Displacement.MaxSpeed *= new Vector3(1, -1, 0);
                            BodyComponent.Displacement.Speed *= new Vector3(1, -BullChargeTurnSpeedFactor.Y, 0);

                            _chargeFaceUp = !_chargeFaceUp;
                        }

                        if (_currentAttackState == AttackStates.Delivery && _chargeTimer >= BullChargeDuration)
                        {
                            // Normal end: StopAction is left to ChargeEnd's destructor so the
                            // recovery animation can play first.
                            _wasStateInterrupted = false;

                            _fsm.ChangeState((byte)GroundchuckState.ChargeEnd);
                        }
                    }

                    break;
                }

            case FSM.StateStep.Destructor:
                {
                    if (_wasStateInterrupted)
                    {
                        StopAction();
                    }

                    break;
                }
        }
    }

    protected void StateChargeEnd(FSMStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    Animator.CurrentAnimationName = "BullChargeEnd";
                    // Multiplying by UnitZ zeroes the X and Y limits while keeping Z.
                    BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ; // Reset speed
                    OnAttackRecoveryStart();

                    // Set on entry and each tick so a change in enraged status during the state
                    // takes effect at once.
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);

                    break;
                }

            case FSM.StateStep.Tick:
                {
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);

                    if (Animator.Finished)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }

                    break;
                }

            case FSM.StateStep.Destructor:
                {
                    // StopAction is deferred to here on a normal charge end.
                    StopAction();
                    SetAnimationSpeed(1f);

                    break;
                }
        }
    }

    public void StateWaitForRocketHorn(FSMStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    _rocketHornTeamDelayTimer = RocketHornTeamDelay;
                    break;
                }

            case FSM.StateStep.Tick:
                {
                    if (HasAuthority)
                    {
                        _rocketHornTeamDelayTimer -= deltaTime;

                        if (_rocketHornTeamDelayTimer <= 0)
                        {
                            _fsm.ChangeState((byte)GroundchuckState.RocketHorn);
                        }
                    }

                    break;
                }

            case FSM.StateStep.Destructor:
                {
                    // Cleared so a later entry cannot act on a stale countdown.
                    _rocketHornTeamDelayTimer = 0;
                    break;
                }
        }
    }

    public void StateRocketHorn(FSMStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    // The attack must be set before BaseStateAttack runs at the end of this method
                    // for the constructor step.
                    CurrentEnemyAttack = _rocketHornAttack;
                    UpdateTarget();
                    Face(Target);

                    if (HasAuthority)
                    {
                        // Loop time is the loop animation length times the repeat count, e.g. 0.6
                        // s × 3 = 1.8 s; only the authority sets it.
                        _attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(_rocketHornAttack.AnimLoop)) * RocketHornRepeatCount;
                    }

                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);

                    break;
                }

            case FSM.StateStep.Tick:
                {
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);

                    break;
                }

            case FSM.StateStep.Destructor:
                {
                    StopAction();
                    SetAnimationSpeed(1f);

                    break;
                }
        }

        // Shared attack logic runs for every step after the local handling, including the
        // destructor after StopAction.
        BaseStateAttack(stateStep, deltaTime);
    }

    protected void StateFallInHole(FSMStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);

                    // The boss cannot be hurt while in the hole; the destructor restores this on
                    // any exit.
                    CanBeHurt = false;
                    BodyComponent.Displacement.ResetSpeed();
                    _localTimer = FallInHoleDuration;
                    // Reset so estimates read from this state start from zero.
                    _stateTimeElapsed = 0;

                    PlayAnimation(FallInHoleAnim.ID);

                    break;
                }

            case FSM.StateStep.Tick:
                {
                    SetAnimationSpeed(IsEnraged ? EnragedMovementSpeedFactor : 1f);

                    if (Animator.Finished)
                    {
                        // Once the fall animation ends the boss stays hidden with no shadow until
                        // the state exits.
                        StopAnimation();
                        ToggleShadow(false);
                    }

                    if (HasAuthority)
                    {
                        // Only the authority counts down and leaves the state; replicas follow the
                        // replicated state change.
                        _localTimer -= deltaTime;

                        if (_localTimer <= 0)
                        {
                            _fsm.ChangeState((byte)EnemyState.Idle);
                        }
                    }

                    break;
                }

            case FSM.StateStep.Destructor:
                {
                    CanBeHurt = true;
                    // Undoes StopAnimation and the hidden shadow from the tick so the boss
                    // reappears for Idle.
                    Animator.Resume();
                    _shadow.Visible = true;
                    SetAnimationSpeed(1f);

                    break;
                }
        }
    }
}
