/*
 * Usagi's player class, built on Donatello. It adds a jump after a shoulder bash that connects,
 * and a two-phase super dive kick. OnAttackOutcome marks a hit during the shoulder bash, and
 * StateShoulderBashAttack turns that mark into a jump once no freeze or state change is pending.
 * The dive kick first runs an air attack. When that attack ends, it switches to the dive attack
 * with its own launch speed and gravity. On landing, or after a five-second limit, it triggers one
 * ground impact and picks a landing animation to replicate.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using static CalteRia.GameObjectAttributes;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.Physic;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;
using System.ComponentModel;

namespace Paris.Game.Actor;

#nullable enable

public class Usagi : Donatello
{
    private const string CATEGORY_CLASS_USAGI = "Class - Usagi";

    #region Properties

    [GameObjectAttributes(PropertyScope.Instance)]
    [DescriptionAttribute("")]
    [CategoryAttribute(CATEGORY_CLASS_USAGI)]
    public float SuperDiveKickInitialVerticalSpeed { get; set; } = -450.0f;

    [GameObjectAttributes(PropertyScope.Instance)]
    [DescriptionAttribute("")]
    [CategoryAttribute(CATEGORY_CLASS_USAGI)]
    public Vector2 SuperDiveKickGroundImpactReach { get; set; } = new Vector2(180.0f, 48.0f);

    [GameObjectAttributes(PropertyScope.Instance)]
    [DescriptionAttribute("")]
    [CategoryAttribute(CATEGORY_CLASS_USAGI)]
    public float SuperDiveKickGroundImpactFreeze { get; set; } = 0.3f;

    [GameObjectAttributes(PropertyScope.Instance)]
    [DescriptionAttribute("")]
    [CategoryAttribute(CATEGORY_CLASS_USAGI)]
    public float ShoulderBashJumpHorizontalSpeed { get; set; } = 400.0f;

    [GameObjectAttributes(PropertyScope.Instance)]
    [DescriptionAttribute("")]
    [CategoryAttribute(CATEGORY_CLASS_USAGI)]
    public float ShoulderBashJumpVerticalSpeed { get; set; } = 425.0f;

    #endregion Properties

    /// <summary>
    /// First phase of the dive kick, looked up by name in Init outside editor mode.
    /// </summary>
    protected PlayerAttackStats _superDiveKickAirAttack;

    /// <summary>
    /// Set by a shoulder-bash hit and cleared when the state exits, so it never carries into the
    /// next bash.
    /// </summary>
    protected bool _wantsToJumpAfterShoulderBash = false;

    /// <summary>
    /// The air phase of the dive deals damage even where the base rule would not.
    /// </summary>
    public override bool CanCurrentlyDoDamage =>
        base.CanCurrentlyDoDamage ||
        CurrentPlayerAttack == _superDiveKickAirAttack;

    protected override string SuperFlyingKickFXPath => @"FX\UsagiFX";

    public override void Init()
    {
        base.Init();

        if (!ContextManager.Singleton.EditorMode)
        {
            _superDiveKickAirAttack = (PlayerAttackStats) AttackList.Singleton.GetAttack("UsagiAirSuperDiveKick")!;
        }
    }

    public override void Reset()
    {
        base.Reset();

        _wantsToJumpAfterShoulderBash = false;
    }

    public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
    {
        base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

        // Only a hit made while in the shoulder bash state arms the jump.
        if (_currentAttackDamageInfo != null && _currentAttackDamageInfo.HasHit && _fsm.IsInState((byte) PlayerStates.ShoulderBashAttack))
        {
            _wantsToJumpAfterShoulderBash = true;
        }
    }

    public override void StateShoulderBashAttack(FSM.StateStep stateStep, float deltaTime)
    {
        base.StateShoulderBashAttack(stateStep, deltaTime);

        switch (stateStep)
        {
            case FSM.StateStep.Tick:
                // Waits until the hit freeze ends, and does nothing if
                // base.StateShoulderBashAttack already changed state this tick.
                if (_wantsToJumpAfterShoulderBash && !IsFrozen && !_fsm.HasChanged)
                {
                    _fsm.ChangeState((byte) PlayerStates.Jump);
                    // Speed is set after ChangeState, so the jump state starts from this speed:
                    // HorizontalValue sets the sign of the 400 horizontal speed, with 425 on Z.
                    BodyComponent.Displacement.Speed = new Vector3(ShoulderBashJumpHorizontalSpeed * HorizontalValue,
                                       0.0f,
                                       ShoulderBashJumpVerticalSpeed);
                    PlayAnimation("JumpRoll");
                }
                break;
            case FSM.StateStep.Destructor:
                _wantsToJumpAfterShoulderBash = false;
                break;
        }
    }

    public override void StateSuperDiveKick(FSM.StateStep stateStep, float deltaTime)
    {
        // Replaces the base dive kick state completely, since the base method is not called.
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                CurrentPlayerAttack = _superDiveKickAirAttack;
                BodyComponent.Displacement.ResetSpeed();
                
                //trail
                if (!_radicalModeTrailActive)
                {
                    var characterInfo = CharacterInfo;
                    if (characterInfo != null)
                    {
                        _trail.Start(new[]
                        {
                            characterInfo.SpecialTrailColor,
                            characterInfo.SpecialTrailColor * 0.6f
                        });
                    }
                }

                _specialActivationCanHoldFrame = true;
                StartAttack(CurrentPlayerAttack, HomingDataType.Normal, true);
                StartSpecialActivation();
                // Clears earlier impact victims so that this dive can hit them again.
                _groundImpactVictims.Clear();
                // Five-second limit: if Usagi never lands, the landing branch runs anyway.
                _localTimer = 5.0f; //if the user doesn't reach the ground
                break;
            case FSM.StateStep.Tick:
                TimeInAir += deltaTime;
                _localTimer -= deltaTime;

                if (CurrentPlayerAttack == _superDiveKickAirAttack)
                {
                    // When UpdateAttack returns true, the air phase is over and the dive phase
                    // replaces it.
                    if (UpdateAttack(deltaTime))
                    {
                        StopAttack(false);
                        _groundImpactVictims.Clear();
                        CurrentPlayerAttack = _superDiveKickAttack;
                        // Horizontal speed comes from the dive attack's displacement, signed by
                        // HorizontalValue. The speed limit keeps that X and caps Z at
                        // GravityMaxSpeed, and Z acceleration becomes SuperDiveKickGravity.
                        BodyComponent.Displacement.Speed = new Vector3(CurrentPlayerAttack.Displacement.Speed * HorizontalValue,
                                           0.0f,
                                           SuperDiveKickInitialVerticalSpeed);
                        BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed.WithZ(GravityMaxSpeed);
                        BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(SuperDiveKickGravity);
                        SetupCheckHeavyAttack();
                        StartAttack(CurrentPlayerAttack, HomingDataType.Normal, true);
                    }
                }
                else
                {
                    UpdateAttack(deltaTime);

                    StartSprintCheck();
                    bool hasMovementInput = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, hasMovementInput);

                    if (IsOnGround || _localTimer <= 0.0f)
                    {
                        if (HasAuthority)
                        {
                            // Setting Recovery right after the impact means DoGroundImpact runs
                            // once per landing.
                            if (_currentAttackState != AttackStates.Recovery)
                            {
                                DoGroundImpact(SuperDiveKickGroundImpactReach, SuperDiveKickGroundImpactFreeze);
                            }
                            _currentAttackState = AttackStates.Recovery;
                            if (CheckHeavyAttack(deltaTime, false, false))
                            {
                                //create hold anim
                                SendMessage(this, (int)GameNetworkMessageType.PlayerSuperDiveKickImpact, new IntNetworkMessageExtraInfo(0), true, true);
                                break;
                            }
                            else
                            {
                                //create soft landing anim only if frame held anim isn't played
                                if (Animator.CurrentAnimationName != "SpecialdivekickRecovery" && Animator.CurrentAnimationName != "FlyingguillotineRecovery")
                                {
                                    SendMessage(this, (int)GameNetworkMessageType.PlayerSuperDiveKickImpact, new IntNetworkMessageExtraInfo(1), true, true);
                                    break;
                                }
                            }

                            // Idle inputs can end the state only when Usagi is not frozen and no
                            // sprint has started.
                            if (!IsFrozen && !DoSprintCheck(hasMovementInput))
                            {
                                CheckIdleInputs(deltaTime, Animator.Finished);
                                break;
                            }
                        }
                    }
                }

                break;
            case FSM.StateStep.Destructor:
                StopAttack(false);
                // Stopping the attack, running the dunk handling and clearing the victims happen
                // on every exit, including a cancel in the middle of the dive.
                HandleSuperDiveKickDunk();
                _trail.Stop();
                _groundImpactVictims.Clear();
                break;
        }
    }
}
