/*
 * A StoneWarrior variant that chooses between a charge and a grenade throw by weighted random
 * pick. It asks for Wait ring slots while it has a target, and for Attack slots when that fails.
 * From a Wait slot it can still win a token, and then SelectDefaultAttackState or TryRangedAttack
 * rolls between Charge and GrenadeThrowAttack. Idle and Seeking try a quick melee attack first. If
 * the throw is interrupted before the shoot message, the authority gives up its token, slot and
 * target and fires anyway.
 */
using Microsoft.Xna.Framework;
using Paris.System.FSM;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.System;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using Paris.Game.System;
using System.ComponentModel;

namespace Paris.Game.Actor;

public class StoneWarriorGrenadier : StoneWarrior
{
    protected const string CATEGORY_CLASS_STONEWARRIORGREN = "Class - StoneWarriorGrenadier";
    /// <summary>
    /// Loaded only outside editor mode; it becomes the default attack in Reset.
    /// </summary>
    protected EnemyAttackStats _grenadeThrowAttack = null;
    /// <summary>
    /// Set when the shoot animation message arrives, and read when the throw state exits.
    /// </summary>
    protected bool _hasThrownGrenade = false;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_STONEWARRIORGREN)]
    [Description("Weight of the Charge attack when selecting the next ranged attack to do.")]
    public int WeightCharge { get; set; } = 3;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category(CATEGORY_CLASS_STONEWARRIORGREN)]
    [Description("Weight of the Grenade Throw attack when selecting the next ranged attack to do.")]
    public int WeightThrowGrenade { get; set; } = 7;

    protected enum StoneWarriorGrenadierState
    {
        /// <summary>
        /// Continues numbering after StoneWarriorState.Custom so the grenade state does not collide
        /// with the charge and teleport states.
        /// </summary>
        GrenadeThrowAttack = StoneWarriorState.Custom,
        Custom
    }

    public StoneWarriorGrenadier()
    {
    }

    public override void Init()
    {
        base.Init();

        if (!ContextManager.Singleton.EditorMode)
        {
            _grenadeThrowAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("StoneWarriorGrenadierThrow");
        }
    }

    public override void Reset()
    {
        base.Reset();

        // Replaces the melee default set by base Reset, while the reach stays the one base Reset
        // computed from melee.
        _defaultAttack = _grenadeThrowAttack;

        _hasThrownGrenade = false;
    }

    protected override void AddStates()
    {
        base.AddStates();

        _fsm.AddState(new FSM.State(StateGrenadeThrowAttack));
    }

    // Called by the animation when received the shoot message
    public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
    {
        base.AnimationMessageReceived(animator, messageName);

        if (messageName == ANIMATION_MESSAGE_SHOOT)
        {
            _hasThrownGrenade = true;
        }
    }

    public override Vector3 GetProjectileSpawnDirection(ProjectileAttackStats attack)
    {
        // Aims from the projectile spawn point toward the target on the ground plane, giving zero
        // if the two coincide. Without a target it throws along the facing direction. Z is always
        // 1.
        var dir = Target is { } ? ParisMath.NormalizedOrZero(Target.Position2D - ParisMath.ToVector2(GetProjectileSpawnPosition(attack, 0))) : HorizontalValue * Vector2.UnitX;
        return new(dir, 1);
    }

    protected override CombatRingSlotType GetSlotTypesToRequest()
    {
        if (Target == null)
        {
            return CombatRingSlotType.None;
        }
        return CombatRingSlotType.Wait;
    }

    protected override CombatRingSlotType GetSlotTypesToRequestWhenFails()
    {
        if (Target == null)
        {
            return CombatRingSlotType.None;
        }
        return CombatRingSlotType.Attack;
    }

    protected override bool TryStartAttack(bool isPriorityRequest)
    {
        if (base.TryStartAttack(isPriorityRequest))
        {
            return true;
        }

        // When the base attack cannot start, a ready Wait-slot holder may still attack outside
        // how-to-play if it is granted a token.
        return IsReadyToAttack && CombatRingSlot != null && !HowToPlayActive && CombatRingSlot.Type == CombatRingSlotType.Wait && RequestSlotToken(isPriorityRequest);
    }

    protected override void SelectDefaultAttackState()
    {
        if (CombatRingSlot != null && CombatRingSlot.Type == CombatRingSlotType.Wait && Target != null)
        {
            // With the defaults 3 and 7, roll is 10, so the warrior charges when
            // ParisMath.GetRandom() is below 0.3. If both weights are 0, roll is 0 and the choice
            // is always the grenade.
            float roll = WeightCharge + WeightThrowGrenade;
            bool hasCharged = roll > 0 && ParisMath.GetRandom() < WeightCharge / roll;
            if (hasCharged)
            {
                _fsm.ChangeState((byte)StoneWarriorState.Charge);
            }
            else
            {
                _fsm.ChangeState((byte)StoneWarriorGrenadierState.GrenadeThrowAttack);
            }
        }
        else
        {
            base.SelectDefaultAttackState();
        }
    }

    /// <summary>
    /// The same weighted roll as SelectDefaultAttackState, gated by the base distance and on-screen
    /// checks, and returning true once a token is granted.
    /// </summary>
    protected override bool TryRangedAttack()
    {
        if (IsReadyToAttack && CombatRingSlot != null && IsVisibleOnScreen)
        {
            float distSqr = Vector2.DistanceSquared(Position2D, Target.Position2D);
            if (distSqr > _chargeMinDistSqr)
            {
                if (RequestSlotToken())
                {
                    float roll = WeightCharge + WeightThrowGrenade;
                    bool hasCharged = roll > 0 && ParisMath.GetRandom() < WeightCharge / roll;
                    if (hasCharged)
                    {
                        _fsm.ChangeState((byte)StoneWarriorState.Charge);
                    }
                    else
                    {
                        _fsm.ChangeState((byte)StoneWarriorGrenadierState.GrenadeThrowAttack);
                    }
                    return true;
                }
            }
        }
        return false;
    }

    protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                // A quick melee attack takes precedence. The StoneWarrior idle logic, including
                // its charge and teleport checks, runs only when no quick melee starts.
                if (TryQuickMeleeAttack(Target))
                {
                    _fsm.ChangeState((byte)EnemySpawnCombatState.QuickMeleeAttack);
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

    protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                if (TryQuickMeleeAttack(Target))
                {
                    _fsm.ChangeState((byte)EnemySpawnCombatState.QuickMeleeAttack);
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

    // Enter: prepare attack
    // Update: do attack stuff
    protected void StateGrenadeThrowAttack(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CurrentEnemyAttack = _grenadeThrowAttack;
                _hasThrownGrenade = false;
                break;
            case FSM.StateStep.Destructor:
                // When the authority's throw is interrupted before the grenade leaves, it releases
                // the token and slot, clears the target and raises the shoot message itself.
                if (HasAuthority && _wasStateInterrupted && !_hasThrownGrenade)
                {
                    Target?.CombatRing.ReleaseToken(this);
                    ReleaseCurrentSlot();
                    SetTarget(null);
                    AnimationMessageReceived(Animator, ANIMATION_MESSAGE_SHOOT); // fire!
                }
                break;
        }

        // The shared attack handling runs after this state's own step for every step, so
        // CurrentEnemyAttack is already set when the Constructor reaches it.
        BaseStateAttack(stateStep, deltaTime);
    }
}
