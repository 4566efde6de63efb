/*
 * Runs one player character's super flying kick state as a three-step FSM handler. The Constructor
 * step sets the facing, selects the kick attack, holds the character in place for the startup
 * animation, and starts special activation, the trail and the first sparks. Each Tick advances the
 * attack and lets the authoritative instance cancel into a heavy, special or normal attack. When
 * the startup animation ends, the character dashes toward a homing target. Once the horizontal
 * speed has decayed, the attack switches to recovery, and when it finishes on the ground the
 * character moves to a movement or sprint state. The Destructor step stops the attack, the VFX
 * layer, the trail and the sparks.
 */
using System;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System.Networking;
using Paris.System.FSM;
using Paris.System.Input;
using Paris;
using Paris.Game.Combat;
using Paris.Game.Data;
using CalteRia.Graphics.Animations;
using static System.Runtime.CompilerServices.RuntimeHelpers;
using Paris.System;
using static Paris.Game.Actor.Enemy;
using System.Xml.Linq;
using static Paris.Game.Data.GameSettings;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;


namespace Paris.Game.Actor;

/// <summary>
/// Only the super flying kick state is overridden here; all other behaviour comes from Player.
/// </summary>
public class Leonardo : Player
{
    protected override void StateSuperFlyingKick( FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                // After a round off the facing is flipped first, and a held horizontal direction
                // below can still override it.
                if (_fsm.PreviousState == (byte)PlayerStates.RoundOff)
                {
                    HorizontalFlipped = !HorizontalFlipped;
                }

                var wantedDirection = GetDirection();
                if (wantedDirection.X != 0)
                {
                    HorizontalFlipped = (wantedDirection.X) < 0;
                }

                // The heavy-attack check is set up here because Tick calls CheckHeavyAttack on
                // every frame while the attack runs.
                SetupCheckHeavyAttack();
                CurrentPlayerAttack = _superFlyingKickAttack;
                // Speed is zeroed so the startup animation plays in place; the dash only begins
                // when that animation ends.
                BodyComponent.Displacement.ResetSpeed();
                _specialActivationCanHoldFrame = true;
                PlayAnimation("SpecialflyingkickStartup", false, 1.0f);
                StartSpecialActivation();

                // We check for radical mode, since in this case we don't want to update trail color and texture.
                if (!_radicalModeTrailActive)
                {
                    var cInfo = CharacterInfo;
                    if (cInfo != null)
                    {
                        // The trail gets two colours, the character's special trail colour and a
                        // copy scaled to 60%.
                        _trail.Start(new[] { cInfo.SpecialTrailColor, cInfo.SpecialTrailColor * 0.6f }, true);
                    }
                }

                // Sparks go through Start, Loop and End phases across Constructor, Tick and
                // Destructor, and the spark type follows the current facing.
                SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start);
                break;
            case FSM.StateStep.Tick:
                {
                    TimeInAir += deltaTime;
                    StartSprintCheck();
                    var desiredMovementState = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, desiredMovementState);

                    bool attackFinished = false;

                    // The attack state is captured before any update so the recovery transition
                    // below is detected once, on the tick it happens.
                    AttackStates oldState = _currentAttackState;

                    if (_currentAttackState != AttackStates.None)
                    {
                        attackFinished = UpdateAttack(deltaTime);
                        if (HasAuthority)
                        {
                            var hasHit = _currentAttackDamageInfo?.HasHit ?? false;
                            if (CheckHeavyAttack(deltaTime))
                            {
                                // A heavy attack takes over, and if the kick had already connected
                                // it starts fully charged.
                                _forceHeavyAttackFullyCharged = hasHit;
                                return;
                            }

                            if (CheckSpecialAttack())
                            {
                                return;
                            }

                            var canAttack = CurrentPlayerAttack.IsCancelable;
                            // Cancelling into a normal attack needs a landed hit, a grounded and
                            // unfrozen character, an attack in Delivery or Recovery, and pending
                            // attack input.
                            var chainTransition = HasAuthority && hasHit && !IsFrozen && IsOnGround &&
                                                  (_currentAttackState == AttackStates.Delivery ||
                                                   _currentAttackState == AttackStates.Recovery) && ShouldAttack();

                            if (canAttack && chainTransition)
                            {
                                var dir = GetDirection();
                                bool moving = dir.X != 0;
                                if (TryStartAttack(moving ? _stationaryAttack : _movingAttack))
                                {
                                    CheckChangeDirection();
                                    _fsm.ChangeState((byte)(moving
                                        ? (byte)PlayerStates.StationaryAttack
                                        : (byte)PlayerStates.MovingAttack));
                                }

                                // This returns even when TryStartAttack fails, so the rest of the
                                // tick is skipped once a cancel has been attempted.
                                return;
                            }
                        }
                    }

                    if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickStartup")
                    {
                        // When the startup animation ends, the dash starts along the homing
                        // direction at the impulse speed, and the configured deceleration becomes
                        // the acceleration on every axis.
                        var forwardVector = StartAttackAndAimAtHomingTarget(HomingDataType.Super,
                            SuperFlyingKickImpulse.Speed, false);
                        BodyComponent.Displacement.Speed = forwardVector * SuperFlyingKickImpulse.Speed;
                        BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
                        BodyComponent.Displacement.Acceleration =
                            Vector3.One * SuperFlyingKickImpulse.Deceleration;
                        
                        PlayAnimation(CurrentAttack.AnimLoop, false, 1f);
                        _vfxLayerAnimator.CurrentAnimationName = "SpecialflyingkickvfxStartup";
                    }

                    if (_vfxLayerAnimator.Finished &&
                        _vfxLayerAnimator.CurrentAnimationName == "SpecialflyingkickvfxStartup")
                    {
                        _vfxLayerAnimator.CurrentAnimationName = "SpecialflyingkickvfxLoop";
                    }

                    // Recovery begins once horizontal speed is 100 or less. For example, a dash
                    // that has slowed to 90 switches on that tick, while a frozen character keeps
                    // looping.
                    if (Animator.CurrentAnimationName == CurrentAttack.AnimLoop &&
                        Math.Abs(BodyComponent.Displacement.Speed.X) <= 100f &&
                        !IsFrozen)
                    {
                        PlayAnimation(CurrentAttack.AnimRecovery, false, 1f);
                        _currentAttackState = AttackStates.Recovery;
                    }

                    // The ground dust spawns only on the tick the state first becomes Recovery,
                    // because oldState still holds the previous value.
                    if (oldState != AttackStates.Recovery && _currentAttackState == AttackStates.Recovery)
                    {
                        // Transition to Recovery
                        _vfxLayerAnimator.CurrentAnimationName = "SpecialflyingkickvfxRecovery";
                        var groundFx = (FX)GameObjectPoolManager.Singleton.SpawnObject(
                            GameSettings.Singleton.EnvironmentalVFXPath,
                            new Vector3(Position.X, Position.Y + 0.1f, Position.Z + 0.0f), false,
                            false, true);
                        groundFx.PlayAnimation("Sprintdustfx", false, 1f);
                        groundFx.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0;
                    }

                    if (Animator.CurrentAnimationName == CurrentAttack.AnimRecovery)
                    {
                        // During recovery, walking acceleration and gravity on Z are restored, and
                        // MaxSpeed limits X and Y to zero.
                        BodyComponent.Displacement.Acceleration =
                            new Vector3(WalkAcceleration, WalkAcceleration, GravityAcceleration);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0f, GravityMaxSpeed);
                    }
                    if (attackFinished)
                    {
                        // If the attack finishes while airborne, this tick leaves the state
                        // unchanged.
                        if (IsOnGround)
                        {
                            if (!DoSprintCheck(desiredMovementState))
                            {
                                SelectMovementState( true );
                            }
                            else //Vroom vroom!
                            {
                                _fsm.ChangeState((byte)PlayerStates.Sprint);
                            }
                        }
                    }
                    else
                    {
                        // Loop sparks are emitted only while the attack is still running and no
                        // transition happened on this tick.
                        if (!_fsm.HasChanged)
                        {
                            SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop);
                        }
                    }

                    break;
                }
            case FSM.StateStep.Destructor:
                StopAttack(IsNextStateAnAttackState);
                SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End);
                // The VFX layer and trail are stopped here, so every way out of the state clears
                // them, including the early returns in Tick.
                _vfxLayerAnimator.Stop();
                _trail.Stop();
                break;
        }
    }
}
