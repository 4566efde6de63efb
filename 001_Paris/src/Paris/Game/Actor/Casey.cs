/*
 * Runs one player character's super flying kick and super dive kick dunk impact. Init pools this
 * character's FX outside editor mode. HandleSuperDiveKickDunk spawns an impact effect once per set
 * of the dunk flag. StateSuperFlyingKick is driven by the FSM in three steps. The constructor
 * faces the player and starts the wind-up animation, trail and sparks. Tick launches the kick
 * toward a homing target, lets combo, heavy or special input cancel it, and drops into recovery
 * once the kick slows. It then returns to a movement or sprint state when the attack reports done
 * on the ground. The destructor stops the attack and effects.
 */
using System;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Effects;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using Paris.Game.Combat;
using Paris.Game.Data;
using Paris.System.FSM;

namespace Paris.Game.Actor
{
    public class Casey : Player
    {
        /// <summary>
        /// Pool key registered with three objects in Init.
        /// </summary>
        private readonly string CaseyFXPath = "FX\\CaseyFX";
        protected const string CATEGORY_CLASS_CASEY = "Class - Casey";

        public override void Init()
        {
            base.Init();
            // Pool registration is skipped in editor mode, so the pool exists only at game
            // runtime.
            if (!ContextManager.Singleton.EditorMode)
            {
                GameObjectPoolManager.Singleton.AddPool(CaseyFXPath, 3, true);
            }
        }

        protected override void HandleSuperDiveKickDunk()
        {
            // The flag limits the impact FX to one spawn while it stays set; nothing in this file
            // clears it.
            if (!_superDiveKickDunked)
            {
                // The impact is placed 0.15 below the player on Y and mirrors the player's facing.
                var fx = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SuperDiveKickImpactCaseyDunkFXPath, new Vector3(Position.X, Position.Y - 0.15f, Position.Z)) as GameObject2d;
                fx.HorizontalFlipped = HorizontalFlipped;
                _superDiveKickDunked = true;
            }
        }

        protected override void StateSuperFlyingKick(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Coming out of a round off, facing is first reversed. Any horizontal input
                    // then overrides it: if the stick X is positive, HorizontalFlipped becomes
                    // false whatever the round off did.
                    if (_fsm.PreviousState == (byte)PlayerStates.RoundOff)
                    {
                        HorizontalFlipped = !HorizontalFlipped;
                    }
                    
                    var direction = GetDirection();
                    if (direction.X != 0)
                    {
                        HorizontalFlipped = direction.X < 0;
                    }
                    
                    SetupCheckHeavyAttack();
                    CurrentPlayerAttack = _superFlyingKickAttack;
                    BodyComponent.Displacement.ResetSpeed();
                    // Lets the special activation hold its frame during the startup animation.
                    _specialActivationCanHoldFrame = true;

                    PlayAnimation("SpecialflyingkickStartup");
                    StartSpecialActivation();

                    // The trail only starts when the radical mode trail is not already running. It
                    // uses the character's special colour at full strength, then at 60%.
                    if (_radicalModeTrailActive == false)
                    {
                        var characterInfo = CharacterInfo;
                        if (characterInfo != null)
                        {
                            _trail.Start(new[] { characterInfo.SpecialTrailColor, characterInfo.SpecialTrailColor * 0.6f });
                        }
                    }
                    
                    // The spark type follows facing, and the same choice is repeated for the Loop
                    // and End phases so all three match.
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start);
                    break;
                }
                case FSM.StateStep.Tick:
                {
                    TimeInAir += deltaTime;
                    
                    StartSprintCheck();
                    var isMoving = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, isMoving);

                    bool didAttack = false;
                    // Snapshot taken before UpdateAttack so that entry into recovery can be
                    // detected later in this tick, whichever path caused it.
                    var lastAttackState = _currentAttackState;

                    // Handle attack
                    if (_currentAttackState != AttackStates.None)
                    {
                        // A true result is handled at the end of the tick, where being on the
                        // ground leads to a movement or sprint state.
                        didAttack = UpdateAttack(deltaTime, HomingDataType.Normal);
                        
                        if (HasAuthority)
                        {
                            // A missing damage info counts as no hit.
                            bool hadSuccessfulAttack = _currentAttackDamageInfo?.HasHit ?? false;
                            
                            // Heavy and special attacks take priority over everything else;
                            // returning skips the rest of this tick.
                            if (CheckHeavyAttack(deltaTime))
                            {
                                _forceHeavyAttackFullyCharged = hadSuccessfulAttack;
                                return;
                            }
                            if (CheckSpecialAttack())
                            {
                                return;
                            }
                            
                            // Check for next combo input
                            bool canBeCanceled = CurrentPlayerAttack.IsCancelable;
                            bool connectedHits = HasAuthority && hadSuccessfulAttack && !IsFrozen && IsOnGround;

                            // A combo cancel needs all of these: delivery or recovery phase, a
                            // landed hit, not frozen, on the ground, attack input and a cancelable
                            // attack. The return runs even if TryStartAttack fails, so VFX and
                            // recovery handling are skipped for that frame.
                            if (((_currentAttackState == AttackStates.Delivery) || (_currentAttackState == AttackStates.Recovery)) &&
                                connectedHits && ShouldAttack() && canBeCanceled)
                            {
                                var dir = GetDirection();
                                bool isStationaryAnimation = dir.X != 0;
                                
                                if (TryStartAttack(isStationaryAnimation ? _stationaryAttack : _movingAttack))
                                {
                                    CheckChangeDirection();
                                    _fsm.ChangeState((byte)(isStationaryAnimation ? PlayerStates.StationaryAttack : PlayerStates.MovingAttack));
                                }
                                return;
                            }
                        }
                    }

                    // Handle special startup animation
                    if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickStartup")
                    {
                        var impulse = StartAttackAndAimAtHomingTarget(HomingDataType.Super, SuperFlyingKickImpulse.Speed, false);
                        BodyComponent.Displacement.Speed = impulse * SuperFlyingKickImpulse.Speed;
                        BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
                        BodyComponent.Displacement.Acceleration = Vector3.One * SuperFlyingKickImpulse.Deceleration;
                        
                        PlayAnimation(CurrentAttack.AnimLoop);
                        _vfxLayerAnimator.CurrentAnimationName = "SpecialflyingkickvfxStartup";
                    }

                    // Handle VFX Phase Transitions
                    if (_vfxLayerAnimator.Finished && _vfxLayerAnimator.CurrentAnimationName == "SpecialflyingkickvfxStartup")
                    {
                        _vfxLayerAnimator.CurrentAnimationName = "SpecialflyingkickvfxLoop";
                    }

                    // Transition to Recovery early if very slow
                    if (Animator.CurrentAnimationName == CurrentAttack.AnimLoop && 
                        Math.Abs(BodyComponent.Displacement.Speed.X) <= 100.0f && !IsFrozen)
                    {
                        PlayAnimation(CurrentAttack.AnimRecovery);
                        _currentAttackState = AttackStates.Recovery;
                    }

                    // Spawn Dust on Recovery Entry
                    if ((lastAttackState != AttackStates.Recovery) && (_currentAttackState == AttackStates.Recovery))
                    {
                        _vfxLayerAnimator.CurrentAnimationName = "SpecialflyingkickvfxRecovery";
                        FX dustFx = GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z)) as FX;
                        dustFx.PlayAnimation("Sprintdustfx");
                        dustFx.HorizontalFlipped = BodyComponent.Displacement.Speed.X < 0.0f;
                    }

                    // Restore movement physics during recovery
                    if (Animator.CurrentAnimationName == CurrentAttack.AnimRecovery)
                    {
                        BodyComponent.Displacement.Acceleration = new Vector3(WalkAcceleration, WalkAcceleration, GravityAcceleration);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0.0f, 0.0f, GravityMaxSpeed);
                    }

                    if (didAttack)
                    {
                        if (IsOnGround)
                        {
                            if (!DoSprintCheck(isMoving))
                            {
                                SelectMovementState();
                            }
                            else
                            {
                                _fsm.ChangeState((byte)PlayerStates.Sprint);
                            }
                        }
                    }
                    else
                    {
                        // Loop sparks are only emitted while the FSM has not switched state during
                        // this tick.
                        if (!_fsm.HasChanged)
                        {
                            SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop);
                        }
                    }
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    // Stops the attack, telling it whether the next state is an attack, then ends
                    // the sparks, VFX layer and trail.
                    StopAttack(IsNextStateAnAttackState);
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End);
                    _vfxLayerAnimator.Stop();
                    _trail.Stop();
                    break;
                }
            }
        }
    }
}
