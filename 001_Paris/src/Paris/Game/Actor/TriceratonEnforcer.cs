/*
 * A Triceraton enemy that carries a shield object and forwards that shield's lifecycle, rendering,
 * pausing, visibility, networking and hit boxes alongside its own. On an authoritative Idle or
 * Seeking tick it first enters SpawnShield, which creates the shield once per reset and widens its
 * attack reach to ShieldShootDistance. While the shield stands, hits from the side it faces are
 * blocked and wear the shield down, and shield-breaker damage destroys it outright. When the
 * target is behind it by at least 8 units, it stops in WaitToTurn before turning around. The
 * shield's vulnerability boxes are numbered after the body's, and shield packet data comes before
 * the base data in both writing and reading.
 */
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using Paris.System.FSM;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.System;
using CalteRia;
using CalteRia.Damage;

namespace Paris.Game.Actor;

public class TriceratonEnforcer : Triceraton
{
    protected enum TriceratonEnforcerState
    {
        /// <summary>
        /// These ids are cast to byte for the FSM, so they must fit in a byte and must not clash
        /// with ids the base class uses, such as EnemyState.Idle and TriceratonState.Shoot below.
        /// </summary>
        SpawnShield = 48,
        WaitToTurn = 49,
        Custom = 50
    }

    protected const string CATEGORY_CLASS_TRICERATONENFORCER = "Class - Triceraton Enforcer";

    /// <summary>
    /// Owned by this enemy: Init, Reset, Tick, Render and Uninit are each passed on to it right
    /// after the base call.
    /// </summary>
    protected EnforcerShield _shield = new EnforcerShield();

    /// <summary>
    /// Set true by Reset and cleared on entering SpawnShield, so the shield is spawned at most once
    /// per reset.
    /// </summary>
    protected bool _canSpawnShield;

    /// <summary>
    /// Read only in Init, where it is handed to the shield's Setup, so changing it later does not
    /// affect a shield that is already set up.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Triceraton Enforcer")]
    [Description("")]
    public int ShieldHP { get; set; } = 8;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Triceraton Enforcer")]
    [Description("Time to wait when the Triceraton Enforcer wants to turn around and face its target.")]
    public float WaitToTurnDuration { get; set; } = 1f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Triceraton Enforcer")]
    [Description("Distance at which the Triceraton Enforcer will position itself to shoot at the player.")]
    public float ShieldShootDistance { get; set; } = 144f;

    /// <summary>
    /// While shielded the enemy does not turn toward whoever hit it, so the shield keeps facing the
    /// same way.
    /// </summary>
    public override bool FaceInstigatorOnHit => !_shield.ShieldActive;

    /// <summary>
    /// With the shield up it may only turn toward a target standing on the ground; without a shield
    /// the base rule alone decides.
    /// </summary>
    protected override bool CanFaceTarget
    {
        get
        {
            if (base.CanFaceTarget)
            {
                if (_shield.ShieldActive)
                {
                    return base.Target.IsOnGround;
                }
                return true;
            }
            return false;
        }
    }

    public bool IsShieldActive => _shield.ShieldActive;

    /// <summary>
    /// Pausing the enemy also pauses the shield's animation, so the two stay in step.
    /// </summary>
    public override bool Paused
    {
        get
        {
            return base.Paused;
        }
        set
        {
            base.Paused = value;
            _shield.AnimationPaused = value;
        }
    }

    /// <summary>
    /// The shield's on-screen flag follows the enemy's, so both are shown or culled together.
    /// </summary>
    public override bool IsVisibleOnScreen
    {
        get
        {
            return base.IsVisibleOnScreen;
        }
        protected set
        {
            base.IsVisibleOnScreen = value;
            _shield.IsVisibleOnScreen = value;
        }
    }

    /// <summary>
    /// The shield is initialised after the base and then set up with this enemy as owner, ShieldHP
    /// as its hit points and no offset.
    /// </summary>
    public override void Init()
    {
        base.Init();
        _shield.Init();
        _shield.Setup(this, ShieldHP, Vector3.Zero);
    }

    public override void Uninit()
    {
        base.Uninit();
        _shield.Uninit();
    }

    protected override void AddStates()
    {
        base.AddStates();
        _fsm.AddState(new FSM.State(StateSpawnShield));
        _fsm.AddState(new FSM.State(StateWaitToTurn));
    }

    public override void Reset()
    {
        base.Reset();
        _canSpawnShield = true;
        _shield.Reset();
    }

    /// <summary>
    /// A dead enemy destroys a shield that is still standing; otherwise an active shield sets the
    /// teleporter's minimum timer to 0.5 on every tick.
    /// </summary>
    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);
        _shield.Tick(deltaTime);
        if (IsDead && _shield.ShieldActive && !_shield.IsDead)
        {
            _shield.DestroyShield();
        }
        else if (_shield.ShieldActive)
        {
            _teleporter.SetMinimumTimer(0.5f);
        }
    }

    public override void Render()
    {
        base.Render();
        _shield.Render(GetRenderPriority());
    }

    /// <summary>
    /// Joining in the shield's current frame keeps the enemy counted as visible when only its
    /// shield is in view.
    /// </summary>
    public override Rectangle GetVisibilityZone()
    {
        Rectangle visibilityZone = base.GetVisibilityZone();
        if (_shield.ShieldActive)
        {
            visibilityZone = Rectangle.Union(visibilityZone, _shield.ShieldAnimator.GetCurrentFrameRect(true));
        }
        return visibilityZone;
    }

    /// <summary>
    /// For example, a body with 2 boxes and an active shield with 1 gives 3: indices 0 and 1 belong
    /// to the body, and index 2 maps to shield box 0.
    /// </summary>
    public override int GetVulnerabilityBoxCount()
    {
        int count = base.GetVulnerabilityBoxCount();
        if (_shield.ShieldActive)
        {
            count += _shield.GetVulnerabilityBoxCount();
        }
        return count;
    }

    /// <summary>
    /// Indices past the body's boxes are shifted down into the shield's range; if the shield is
    /// down, such an index returns Rectangle.Empty.
    /// </summary>
    public override Rectangle GetVulnerabilityBox(int index, bool global = true)
    {
        if (index < base.GetVulnerabilityBoxCount())
        {
            return base.GetVulnerabilityBox(index, global);
        }
        if (_shield.ShieldActive)
        {
            return _shield.GetVulnerabilityBox(index - base.GetVulnerabilityBoxCount(), global);
        }
        return Rectangle.Empty;
    }

    /// <summary>
    /// Uses the same index mapping as GetVulnerabilityBox, returning an empty name when the shield
    /// is down.
    /// </summary>
    public override string GetVulnerabilityBoxName(int index)
    {
        if (index < base.GetVulnerabilityBoxCount())
        {
            return base.GetVulnerabilityBoxName(index);
        }
        if (_shield.ShieldActive)
        {
            return _shield.GetVulnerabilityBoxName(index - base.GetVulnerabilityBoxCount());
        }
        return string.Empty;
    }

    /// <summary>
    /// Blocking needs a DamageInfoEx, a non-null attacker and a live, active shield. A shield
    /// breaker destroys the shield and then falls through to the base, so the hit still reaches the
    /// body. Otherwise, a hit from the side the enemy faces is marked as processed, its attacker is
    /// recorded, and it is blocked without reaching the base. Hits from behind go to the base as
    /// usual.
    /// </summary>
    public override AttackResult ApplyAttack(GameObject2d attacker, int attackBoxIndex, DamageInfo dmg, int vulnerabilityBoxIndex)
    {
        if (ShouldIgnoreAttack(dmg))
        {
            return AttackResult.Unaffected;
        }
        if (dmg is DamageInfoEx damageInfoEx && attacker != null && _shield.ShieldActive && !_shield.IsDead)
        {
            if (damageInfoEx.IsShieldBreaker)
            {
                _shield.DestroyShield();
            }
            else if (ParisMath.GetFlipToTarget(Position, attacker.Position) == HorizontalFlipped)
            {
                AttackResultEx attackResultEx = CreateDefaultAttackResult(attacker, attackBoxIndex, damageInfoEx, vulnerabilityBoxIndex);
                AddHitToProcessed(dmg);
                LastAttacker = attacker;
                BlockIncomingAttack(damageInfoEx, attackResultEx);
                return attackResultEx;
            }
        }
        return base.ApplyAttack(attacker, attackBoxIndex, dmg, vulnerabilityBoxIndex);
    }

    /// <summary>
    /// HurtShield applies the blocked damage to the shield. When it returns true, the attack reach
    /// goes back to the default attack's reach, undoing the ShieldShootDistance reach set in
    /// SpawnShield.
    /// </summary>
    public override void OnAttackBlock(DamageInfoEx attackInfo, AttackResult attackResult)
    {
        base.OnAttackBlock(attackInfo, attackResult);
        if (_shield.HurtShield(attackInfo))
        {
            _currentAttackReach = GetAttackReach(_defaultAttack);
        }
    }

    /// <summary>
    /// While shielded it fires only when the target's depth offset is inside the shoot attack's
    /// depth range and a slot token is granted. For example, a target at Y 40 and the enemy at Y 30
    /// give an offset of 10 to test. Without a usable shield it uses the base behaviour.
    /// </summary>
    protected override bool TryRangedAttack()
    {
        if (base.HasAuthority && _shield.ShieldActive && !_shield.IsDead && Target != null && CombatRingSlot != null)
        {
            float depthOffset = Target.Position.Y - Position.Y;
            if (_shootAttack.Depth.IsWithin(depthOffset) && RequestSlotToken())
            {
                _fsm.ChangeState((byte)TriceratonState.Shoot);
                return true;
            }
            return false;
        }
        return base.TryRangedAttack();
    }

    /// <summary>
    /// Shield state is written first, and ReadPacketInternal reads it first, so both methods must
    /// keep this order.
    /// </summary>
    protected override void WritePacketInternal(BinaryWriter packetWriter, bool forGameSync)
    {
        _shield.WritePacket(packetWriter, forGameSync);
        base.WritePacketInternal(packetWriter, forGameSync);
    }

    protected override void ReadPacketInternal(BinaryReader packetReader, bool forGameSync)
    {
        _shield.ReadPacket(packetReader, forGameSync);
        base.ReadPacketInternal(packetReader, forGameSync);
    }

    /// <summary>
    /// Spawning the shield takes priority over turning. Turning needs a horizontal gap of at least
    /// 8 and the target on the side it is not facing; a target at X 100 with the enemy at X 95
    /// leaves a gap of 5, so Idle continues.
    /// </summary>
    protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                if (base.HasAuthority && _canSpawnShield)
                {
                    _fsm.ChangeState((byte)TriceratonEnforcerState.SpawnShield);
                }
                else if (base.HasAuthority && CanFaceTarget && Math.Abs(Target.Position.X - Position.X) >= 8f && ParisMath.GetFlipToTarget(Position, Target.Position) != HorizontalFlipped)
                {
                    _fsm.ChangeState((byte)TriceratonEnforcerState.WaitToTurn);
                }
                else
                {
                    base.StateIdle(stateStep, deltaTime);
                }
                break;
            default:
                base.StateIdle(stateStep, deltaTime);
                break;
        }
    }

    /// <summary>
    /// Uses the same shield-then-turn priority as StateIdle before handing over to the base seeking
    /// logic.
    /// </summary>
    protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                if (base.HasAuthority && _canSpawnShield)
                {
                    _fsm.ChangeState((byte)TriceratonEnforcerState.SpawnShield);
                }
                else if (base.HasAuthority && CanFaceTarget && Math.Abs(Target.Position.X - Position.X) >= 8f && ParisMath.GetFlipToTarget(Position, Target.Position) != HorizontalFlipped)
                {
                    _fsm.ChangeState((byte)TriceratonEnforcerState.WaitToTurn);
                }
                else
                {
                    base.StateSeeking(stateStep, deltaTime);
                }
                break;
            default:
                base.StateSeeking(stateStep, deltaTime);
                break;
        }
    }

    /// <summary>
    /// The reach becomes ShieldShootDistance wide and 1 high, 144 by 1 by default. The state
    /// returns to Idle once the Shieldcreate animation finishes.
    /// </summary>
    protected void StateSpawnShield(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                PlayAnimation("Shieldcreate");
                _shield.CreateShield();
                _canSpawnShield = false;
                _currentAttackReach = new Rectangle(0, 0, (int)ShieldShootDistance, 1);
                break;
            case FSM.StateStep.Tick:
                if (base.Animator.Finished)
                {
                    _fsm.ChangeState((byte)EnemyState.Idle);
                }
                break;
        }
    }

    protected void StateWaitToTurn(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // Multiplying by UnitZ clears the X and Y parts of the speed and leaves only Z, so
                // the enemy stops moving across the ground while it waits.
                base.BodyComponent.Displacement.Speed *= Vector3.UnitZ;
                base.BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                PlayAnimation(GetIdleAnim());
                _localTimer = WaitToTurnDuration;
                break;
            case FSM.StateStep.Tick:
                {
                    // Without a target there is nothing to turn toward, so it goes straight back
                    // to Idle.
                    if (Target == null)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                        break;
                    }
                    bool stopTurning = false;
                    bool flipToTarget = ParisMath.GetFlipToTarget(Position, Target.Position);
                    _localTimer -= deltaTime;
                    if (_localTimer <= 0f)
                    {
                        stopTurning = true;
                    }
                    // Once the timer runs out it turns if still facing away. An authoritative
                    // instance returns to Idle once it faces the target and is not mid-turn.
                    if (stopTurning && flipToTarget != HorizontalFlipped)
                    {
                        TurnToFacePosition(Target.Position);
                        SetAnimationSpeed(1f);
                    }
                    else if (base.HasAuthority && !IsTurningAround && flipToTarget == HorizontalFlipped)
                    {
                        _fsm.ChangeState((byte)EnemyState.Idle);
                    }
                    break;
                }
        }
    }
}
