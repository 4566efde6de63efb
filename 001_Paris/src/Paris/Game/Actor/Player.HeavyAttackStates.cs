/*
 * Runs the player's heavy-swing and dive-kick states as state-machine callbacks. Each callback
 * branches on the step it receives: Constructor, Tick, PostTick or Destructor. The charging state
 * starts the uncharged attack and keeps the attack's loop animation going. While the button is
 * held it plays the charging animation and adds up time in _localTimer, and after the given
 * duration it swaps in the charged attack. On release it moves to the heavy-swing attack state,
 * which may chain into a second swing. The charge FX spawned while charging is carried into that
 * attack state, which plays or hides it and finally deactivates it. The dive kicks set a launch
 * velocity on entry, count a timeout down each tick, and end through landing recovery, ground
 * impact or the partner spin messages.
 */
using Paris.Game.System;
using Paris.Game.Controller;
using Paris.System.FSM;
using CalteRia;
using CalteRia.Messaging;
using CalteRia.GameObject;
using CalteRia.System;
using CalteRia.Scene;
using CalteRia.Physic;
using CalteRia.Gameplay;
using CalteRia.Graphics.Animations;
using CalteRia.Audio;
using CalteRia.Effects;
using Paris.Game.Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json;

namespace Paris.Game.Actor;

public partial class Player : Character, IPlayer
{
    /// <summary>
    /// Shared body of the charging states. isSpecial picks the special-attack button instead of the
    /// attack button, and the mutation counter attack instead of the HeavySwingAttack state.
    /// releaseAttack is the swing used if the button is let go early. chargedAttack replaces it
    /// once chargingDuration of held charge has built up. A null chargedAttack means the charge
    /// never upgrades.
    /// </summary>
    public void BaseStateHeavySwingCharging(FSM.StateStep stateStep, float deltaTime, bool isSpecial, string playerActionName, PlayerAttackStats releaseAttack, string chargingAnimation, float chargingDuration, PlayerAttackStats chargedAttack)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    // Max speed is zero on X and Y, so the player cannot travel while charging.
                    // Only Z is capped, at GravityMaxSpeed.
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                    // The Vector3(Vector2, float) constructor keeps the walk acceleration on X and
                    // Y, but the zero max speed above stops it from moving the player. Z uses
                    // gravity.
                    BodyComponent.Displacement.Acceleration = new Vector3(CurrentWalkAcceleration, GravityAcceleration);

                    // These two flags drive the hold logic below. NoManualRelease makes the button
                    // count as held. ShouldUnleash forces a release.
                    HeldAttackNoManualRelease = false;
                    HeldAttackShouldUnleash = false;

                    // Starting with the uncharged attack means that releasing before the charge
                    // completes swings releaseAttack.
                    CurrentPlayerAttack = releaseAttack;
                    StartAttack(CurrentPlayerAttack, HomingDataType.Normal);
                    // A null _attackLoopTimer means no release is pending. _localTimer holds the
                    // charge time, and a value above zero also marks that charging has begun.
                    _attackLoopTimer = null;
                    _localTimer = 0f;

                    // The X offset is multiplied by HorizontalValue so the FX follows the facing
                    // side. Without a mutation the offset is zero.
                    Vector3 chargeFXOffset = IsMutationApplied ? _mutation.Info.HeavySwingChargeFXOffset * new Vector3(HorizontalValue, 1f, 1f) : Vector3.Zero;

                    _heavySwingChargeFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HeavyAttackChargeFX, Position + Vector3.UnitY * 0.01f, false, false, true);
                    _heavySwingChargeFX.PlayAnimation("Charging", false);
                    _heavySwingChargeFX.HorizontalFlipped = HorizontalFlipped;
                    _heavySwingChargeFX.LinkAttachmentOffset = chargeFXOffset;
                    // The FX is linked first and then placed at its child position, so it starts
                    // at the attached offset instead of waiting for a later update.
                    _heavySwingChargeFX.Link = this;
                    _heavySwingChargeFX.Position = GetChildPosition(_heavySwingChargeFX);

                    MessageSystem.Singleton.SendMessage(null, (int)global::Paris.GameMessageType.PlayerAction, new PlayerActionMessageExtraInfo(playerActionName), false);

                    // If this flag gets set while in the state, the next pass through the loop
                    // branch jumps _localTimer straight to the full duration.
                    _forceHeavyAttackFullyCharged = false;
                    break;
                }

            case FSM.StateStep.Tick:
                {
                    // Sprint detection keeps running during the charge, so a sprint input can be
                    // picked up once the attack ends.
                    StartSprintCheck();
                    bool isMoving = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, isMoving);

                    // The attack may use an animator other than the main one. Every animation
                    // switch below therefore either calls PlayAnimation on the main Animator or
                    // writes the name straight onto the other animator.
                    AnimatedObject2d currentAnimator = GetAttackAnimator(CurrentAttack);

                    // First phase: the attack's loop animation is playing.
                    if (currentAnimator.CurrentAnimationName == CurrentAttack.AnimLoop)
                    {
                        // A _localTimer at or below zero means charging has not started yet.
                        if (_localTimer <= 0f)
                        {
                            // By operator precedence this reads !HasAuthority || ((NoManualRelease
                            // || held) && !ShouldUnleash). Copies without authority always go on
                            // into the charging animation. The authoritative copy does so only
                            // while the button is held and no unleash is forced.
                            if (!HasAuthority || (HeldAttackNoManualRelease || IsTriggered(isSpecial ? Controller.SpecialAttackAction : Controller.AttackAction)) && !HeldAttackShouldUnleash)
                            {
                                if (currentAnimator == Animator)
                                {
                                    PlayAnimation(chargingAnimation);
                                }
                                else
                                {
                                    currentAnimator.CurrentAnimationName = chargingAnimation;
                                }

                                _attackLoopTimer = null; // To prevent interrupting the charging in the middle of the awkward looping rest-pose...

                                // ForceHeavyAttackFullyCharged
                                if (_forceHeavyAttackFullyCharged)
                                    _localTimer = chargingDuration;
                            }
                            else if (HasAuthority) // Else, release the loop next time it animates. This prevents the awkward pause in the middle of each swing in case you release at the wrong time.
                            {
                                // A value of zero meets the release test after this branch on the
                                // same tick, as long as the loop animation is still playing.
                                _attackLoopTimer = 0f;
                            }
                        }
                        else
                        {
                            // The loop is playing again and _localTimer is above zero, so the
                            // charge has already completed. The authoritative copy releases when
                            // the button is let go without NoManualRelease, or when an unleash is
                            // forced. Otherwise the held charge keeps going.
                            if (HasAuthority && (!HeldAttackNoManualRelease && !IsTriggered(isSpecial ? Controller.SpecialAttackAction : Controller.AttackAction) || HeldAttackShouldUnleash))
                            {
                                if (currentAnimator == Animator)
                                {
                                    PlayAnimation(CurrentAttack.AnimLoop);
                                }
                                else
                                {
                                    currentAnimator.CurrentAnimationName = CurrentAttack.AnimLoop;
                                }
                                _attackLoopTimer = 0f;
                            }
                            else
                            {
                                // This call is made on every tick that a completed charge is being
                                // held.
                                AudioManager.Singleton.PlaySound(ChargeAttackSoundLoop, -1);
                            }
                        }
                    }
                    else if (currentAnimator.CurrentAnimationName == chargingAnimation)
                    {
                        if (!HasAuthority || (HeldAttackNoManualRelease || IsTriggered(isSpecial ? Controller.SpecialAttackAction : Controller.AttackAction)) && !HeldAttackShouldUnleash)
                        {
                            // Example: with chargingDuration 0.5 and deltaTime 1/60, the threshold
                            // is reached after 30 held ticks. Once the charged attack is taken,
                            // the animation goes back to AnimLoop, so this branch does not upgrade
                            // twice.
                            _localTimer += deltaTime;
                            if (_localTimer >= chargingDuration && chargedAttack != null)
                            {
                                if (currentAnimator == Animator)
                                {
                                    PlayAnimation(CurrentAttack.AnimLoop);
                                }
                                else
                                {
                                    currentAnimator.CurrentAnimationName = CurrentAttack.AnimLoop;
                                }

                                // Only the attack stats are swapped here. The damage info is
                                // rebuilt only on the damage-authority side, so that hits use the
                                // charged attack's numbers.
                                CurrentPlayerAttack = chargedAttack;

                                if (HasDamageAuthority)
                                {
                                    _currentAttackDamageInfo = chargedAttack.GenerateDamageInfo(this);

                                    if (IsInRadicalMode)
                                    {
                                        // Example: 10 damage with a RadicalModeDmgMultiplier of
                                        // 1.5 becomes 15.
                                        _currentAttackDamageInfo.SetDamage(null, _currentAttackDamageInfo.Damage * GameSettings.Singleton.RadicalModeDmgMultiplier);
                                    }
                                }

                                // The charge FX switches to "Hold" to show a full charge, and a
                                // separate spark FX is spawned and linked to the player.
                                _heavySwingChargeFX.PlayAnimation("Hold", false);

                                Vector3 chargedChargeFXOffset = IsMutationApplied ? _mutation.Info.HeavySwingChargeSparkFXOffset * new Vector3(HorizontalValue, 1f, 1f) : Vector3.Zero;

                                FX chargedSpark = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.HeavyAttackChargeSparkFX, Position + chargedChargeFXOffset + Vector3.UnitY * 0.01f, false, false, true);

                                // The spark animation name ends with the character's internal
                                // name. With no CharacterInfo, no animation is chosen here.
                                if (CharacterInfo != null) chargedSpark.PlayAnimation("Chargedspark" + CharacterInfo.InternalName);

                                chargedSpark.HorizontalFlipped = HorizontalFlipped;
                                chargedSpark.Link = this;
                            }
                        }
                        else if (HasAuthority)
                        {
                            if (currentAnimator == Animator)
                            {
                                PlayAnimation(CurrentAttack.AnimLoop);
                            }
                            else
                            {
                                currentAnimator.CurrentAnimationName = CurrentAttack.AnimLoop;
                            }
                            _attackLoopTimer = 0f;
                        }
                    }

                    // Release happens when an unleash is forced, or when the loop animation is
                    // playing with the release timer set to zero or below. While frozen the
                    // release is put off, and the tick goes on to the backflip, jump and update
                    // checks.
                    if (HeldAttackShouldUnleash || (currentAnimator.CurrentAnimationName == CurrentAttack.AnimLoop &&
                                                    _attackLoopTimer.HasValue &&
                                                    _attackLoopTimer <= 0f))
                    { 
                        if (!IsFrozen)
                        {
                            // A special charge with a mutation hands off to the mutation's counter
                            // attack instead of changing state here.
                            if (isSpecial && IsMutationApplied)
                            {
                                _mutation.StartSpecialCounterAttack();
                            }
                            else
                            {
                                _fsm.ChangeState((byte)PlayerStates.HeavySwingAttack);
                            }
                            // Leaves the switch, so no backflip, jump or attack update runs on the
                            // tick the release starts.
                            break;
                        }
                    }

                    // A backflip or jump can cancel the charge. Otherwise the attack update moves
                    // the swing on.
                    if (ShouldBackflip())
                    {
                        Vector2 direction = GetDirection();
                        DoBackflipOrRoundoff(direction);
                    }
                    else if (ShouldJump())
                    {
                        _fsm.ChangeState((byte)PlayerStates.Jump);
                    }
                    else
                    {
                        UpdateAttack(deltaTime, HomingDataType.Normal);
                    }
                    break;
                }

            case FSM.StateStep.Destructor:
                {
                    // By precedence: a normal charge that is not moving into HeavySwingAttack, or
                    // a special charge with a mutation that is not moving into WhirlwindAttack. In
                    // those cases the charge FX and the attack are torn down. When moving into the
                    // follow-up state they are kept, because that state keeps using them.
                    if (!isSpecial && _fsm.NextState != (byte)PlayerStates.HeavySwingAttack || isSpecial && IsMutationApplied && _fsm.NextState != (byte)PlayerStates.WhirlwindAttack)
                    {
                        if (_heavySwingChargeFX != null)
                        {
                            _heavySwingChargeFX.Active = false;
                        }

                        // Clearing the reference lets later states see that there is no charge FX
                        // to handle.
                        _heavySwingChargeFX = null;

                        StopAttack(IsNextStateAnAttackState);
                    }

                    // Force the need to re-press.
                    if (isSpecial)
                    {
                        SpecialAttackButtonForceReleaseHold = true;
                        // Resetting the held time means the earlier hold cannot count toward a new
                        // held attack.
                        _specialAttackButtonHeldTimer = 0f;
                    }
                    else
                    {
                        AttackButtonForceReleaseHold = true;
                        _attackButtonHeldTimer = 0f;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// The normal-attack version of the charge. The mutation hook runs after the base logic on
    /// every step, including ticks that changed state.
    /// </summary>
    public void StateHeavySwingCharging(FSM.StateStep stateStep, float deltaTime)
    {
        BaseStateHeavySwingCharging(stateStep, deltaTime, false, "HeavySwing", HeavySwingAttack, HeavySwingChargingAnimation, HeavySwingChargingDuration, HeavySwingAttackCharged);

        if (IsMutationApplied)
        {
            _mutation.OnStateHeavySwingCharging(stateStep, deltaTime);
        }
    }

    /// <summary>
    /// Plays the released heavy swing. On finish it chains into the second swing that matches the
    /// charge, or goes back to movement. During recovery it plays or hides the charge FX, and on
    /// exit it deactivates it.
    /// </summary>
    protected virtual void StateHeavySwingAttack(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    // The charging state arms the release timer only on the authoritative copy.
                    // Other copies arrive here without it and set the loop animation and a zero
                    // release timer themselves.
                    if (!HasAuthority)
                    {
                        AnimatedObject2d currentAnimator = GetAttackAnimator(CurrentAttack);
                        if (currentAnimator == Animator)
                        {
                            PlayAnimation(HeavySwingAttack.AnimLoop);
                        }
                        else
                        {
                            currentAnimator.CurrentAnimationName = HeavySwingAttack.AnimLoop;
                        }

                        _attackLoopTimer = 0f;
                    }

                    break;
                }

            case FSM.StateStep.Tick:
                {
                    if (HasAuthority)
                    {
                        // Deflect handling runs only on the authoritative copy.
                        HandleDeflect();
                    }

                    StartSprintCheck();
                    bool isMoving = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, isMoving);

                    AnimatedObject2d currentAnimator = GetAttackAnimator(CurrentAttack);
                    // During recovery a special attack or radical mode may cancel the swing. The
                    // break skips UpdateAttack, but the mutation hook after the switch still runs.
                    if (currentAnimator.CurrentAnimationName == HeavySwingAttack.AnimRecovery)
                    {
                        if (CheckSpecialAttack(true) || CheckRadicalMode(true))
                            break;
                    }

                    bool finished = UpdateAttack(deltaTime, HomingDataType.Normal);

                    if (finished)
                    {
                        if (!IsMutationApplied)
                        {
                            // The second swing is picked to match whether the first swing was
                            // charged, and only if that follow-up attack exists. With a mutation
                            // there is no second swing.
                            if (CurrentPlayerAttack == HeavySwingAttackCharged && _heavySwingSecondAttackCharged != null)
                            {
                                _fsm.ChangeState((byte)PlayerStates.HeavySwingSecondAttack);
                                break;
                            }
                            if (CurrentPlayerAttack == HeavySwingAttack && _heavySwingSecondAttack != null)
                            {
                                _fsm.ChangeState((byte)PlayerStates.HeavySwingSecondAttack);
                                break;
                            }
                        }

                        // With no second swing, a sprint is tried first and then the usual
                        // movement state.
                        if (!DoSprintCheck(isMoving))
                            SelectMovementState();
                    }
                    else if (_heavySwingChargeFX != null && _heavySwingChargeFX.Animator.CurrentAnimationName != "Attack")
                    {
                        if (currentAnimator.CurrentAnimationName == HeavySwingAttack.AnimRecovery)
                        {
                            // A charged or mutation swing lets the FX play "Attack" and unlinks
                            // it, so it stops following the player. An uncharged swing just hides
                            // the FX.
                            if (IsMutationApplied || CurrentPlayerAttack == HeavySwingAttackCharged)
                            {
                                _heavySwingChargeFX.Animator.CurrentAnimationName = "Attack";
                                _heavySwingChargeFX.Link = null;
                            }
                            else
                            {
                                _heavySwingChargeFX.Active = false;
                            }
                        }
                    }

                    break;
                }

            case FSM.StateStep.Destructor:
                {
                    // Unlike the charging state, this cleanup runs on every exit. The FX is
                    // deactivated and the attack stopped no matter which state comes next.
                    if (_heavySwingChargeFX != null)
                    {
                        _heavySwingChargeFX.Active = false;
                    }

                    _heavySwingChargeFX = null;

                    StopAttack(IsNextStateAnAttackState);

                    _attackButtonHeldTimer = 0f; // Needed to check if a full hold was triggered during the second swing.
                    // The trigger timer is also reset so that a new heavy attack has to be
                    // triggered from zero.
                    _heavyAttackTriggerTimer = 0f;
                    break;
                }
        }

        // The mutation hook runs after the base logic for every step, and also after the early
        // breaks above.
        if (IsMutationApplied)
        {
            _mutation.OnStateHeavySwingAttack(stateStep, deltaTime);
        }
    }

    /// <summary>
    /// Second heavy swing. The Constructor picks the follow-up attack, and BaseStateAttack, called
    /// after the switch, runs the swing on every step.
    /// </summary>
    public virtual void StateHeavySwingSecondAttack(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    if (CurrentPlayerAttack == HeavySwingAttackCharged)
                    {
                        // This relies on CurrentPlayerAttack still holding the first swing when
                        // the Constructor runs. It is set before BaseStateAttack runs for the
                        // Constructor step.
                        CurrentPlayerAttack = _heavySwingSecondAttackCharged;
                    }
                    else
                    {
                        CurrentPlayerAttack = _heavySwingSecondAttack;
                    }

                    break;
                }

            case FSM.StateStep.Tick:
                {
                    // When either check succeeds, the return skips BaseStateAttack for this tick.
                    if (CheckSpecialAttack(true) || CheckRadicalMode(true))
                        return;
                    break;
                }
        }

        BaseStateAttack(stateStep, deltaTime, false);
    }

    /// <summary>
    /// Airborne kick. On entry it launches with the attack's horizontal speed and an initial
    /// vertical speed. Each tick counts down a 2-second timeout, handles a bounce on hit, a
    /// re-attack from JumpRoll and the partner spin handoff. PostTick ends the kick on landing or
    /// timeout.
    /// </summary>
    public virtual void StateDiveKick(FSM.StateStep stateStep, float deltaTime)
    {
        if (stateStep == FSM.StateStep.Constructor)
        {
            CurrentPlayerAttack = _diveKickAttack;

            // The horizontal speed comes from the attack's displacement speed, with its sign set
            // by HorizontalValue. Y starts at zero.
            BodyComponent.Displacement.Speed = new Vector3(CurrentPlayerAttack.Displacement.Speed * HorizontalValue, 0f, GameSettings.Singleton.DiveKickInitialVerticalSpeed);
            // Max speed equals the launch speed on X and Y, so the acceleration cannot raise it. Z
            // is capped at GravityMaxSpeed.
            BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed.WithZ(GravityMaxSpeed);
            BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(DiveKickGravity);

            SetupCheckHeavyAttack();
            StartAttack(CurrentPlayerAttack, HomingDataType.Normal);
            CanDoTubularSpin = true;
            // This timeout ends the kick even without landing. The Tick returns early once it
            // reaches zero, and PostTick ends the kick.
            _localTimer = 2f;
            // This stays true until PostTick ends the kick normally or cancels it into Fall. If
            // the state is left any other way, the Destructor sees it and starts the partner's
            // spin.
            _wasStateInterrupted = true;
        }
        else if (stateStep == FSM.StateStep.Tick)
        {
            TimeInAir += deltaTime;
            UpdateAttack(deltaTime, HomingDataType.Normal);

            bool isMoving = false;

            // Sprint detection runs only on the authoritative copy. Elsewhere isMoving stays
            // false.
            if (HasAuthority)
            {
                StartSprintCheck();
                isMoving = GetDirection() != Vector2.Zero;
                UpdateSprintCheck(deltaTime, isMoving);
            }

            if (HasDamageAuthority && _currentSandwichAttackInfo != null)
            {
                // A missing damage info counts as a hit through "?? true". Either way the tubular
                // spin is no longer allowed.
                if (_currentAttackDamageInfo?.HasHit ?? true)
                {
                    CanDoTubularSpin = false;
                }
            }

            _localTimer -= deltaTime;

            // Stop movement if hit a playfield wall.
            if (BodyComponent.CameraCollision.X != 0f || BodyComponent.PlayfieldCollision.X != 0f)
            {
                // Both speed and max speed lose their X part, so the acceleration cannot push the
                // player into the wall again.
                BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithX(0f);
                BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithX(0f);
            }

            // Landing and timeout are left to PostTick, which runs the recovery.
            if (IsOnGround || _localTimer <= 0f)
            {
                return;
            }

            if (_tubularSpinThrownPartner == null)
            {
                bool diveKickFallHandled = false;

                // Falling dive kick animation (below its top arc part).
                if (BodyComponent.Displacement.Speed.Z > 0f && !IsFrozen && Animator.CurrentAnimationName != "JumpRoll" && HasDamageAuthority)
                {
                    // A hit while falling clears HasHit so a later hit can register, and the
                    // authoritative copy sends a bounce message. Setting diveKickFallHandled
                    // blocks the re-attack below on the same tick.
                    if (_currentAttackDamageInfo?.HasHit ?? false)
                    {
                        _currentAttackDamageInfo.HasHit = false;
                        diveKickFallHandled = true;

                        if (HasAuthority)
                        {
                            SendMessage(this, (int)GameNetworkMessageType.PlayerDiveKickBounce, null, true);
                        }
                    }
                }
                
                // Attack again...
                if (!diveKickFallHandled && ShouldAttack() && Animator.CurrentAnimationName == "JumpRoll")
                {
                    BodyComponent.Displacement.Speed = new Vector3(BodyComponent.Displacement.Speed.X, 0f, GameSettings.Singleton.DiveKickInitialVerticalSpeed);
                    BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed.WithZ(GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(DiveKickGravity);

                    PlayAnimation(CurrentAttack.AnimLoop);
                }
            }

            // Move back your partner to let you perform the combo attack...
            if (HasAuthority && _tubularSpinThrownPartner != null && (_currentAttackDamageInfo?.HasHit ?? false))
            {
                SendMessage(_tubularSpinThrownPartner, (int)GameNetworkMessageType.PlayerStartTubularSpin, new GameObjectNetworkMessageExtraInfo(this), true, true);
                _tubularSpinThrownPartner = null;
            }
        }
        else if (stateStep == FSM.StateStep.PostTick)
        {
            // Touch the ground: End the dive kick state (and allow the combo hit).
            if (IsOnGround || BodyComponent.HasCollidedWithPlayfieldOnZ || _localTimer <= 0f)
            {
                _currentAttackState = AttackStates.Recovery;
                CanDoTubularSpin = false;
                // Clearing the flag tells the Destructor that the kick ended normally.
                _wasStateInterrupted = false;

                // If the landing is taken by a heavy attack, only the dust effect is spawned, and
                // only when not riding a vehicle.
                if (CheckHeavyAttack(deltaTime, false, false))
                {
                    // Is the animation interrupted by a heavy hit?
                    if (VehicleType == VehicleType.None)
                    {
                        FX environmentalVFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false, false, true);
                        environmentalVFX.PlayAnimation("DustJumpLanding");
                        environmentalVFX.HorizontalFlipped = HorizontalFlipped;
                    }
                }
                else
                {
                    // The lag frame while in recovery...
                    if (Animator.CurrentAnimationName != "RisingkickLanding")
                    {
                        BodyComponent.Displacement.Speed = Vector3.Zero;
                        BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);

                        PlayAnimation("RisingkickLanding");

                        if (VehicleType == VehicleType.None)
                        {
                            FX environmentalVFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false, false, true);
                            environmentalVFX.PlayAnimation("DustJumpLanding");
                            environmentalVFX.HorizontalFlipped = HorizontalFlipped;
                        }
                    }
                    else
                    {
                        bool isMoving = false;

                        if (HasAuthority)
                        {
                            isMoving = GetDirection() != Vector2.Zero;
                        }

                        if (!DoSprintCheck(isMoving))
                        {
                            CheckIdleInputs(deltaTime, Animator.Finished);
                        }
                    }
                }
            }
            else if (HasAuthority && _tubularSpinThrownPartner != null && Position.Z < _tubularSpinThrownPartner.Position.Z + GameSettings.Singleton.TubularSpinTriggerZone.Bottom && !(_currentAttackDamageInfo?.HasHit ?? false))
            {
                SendMessage(_tubularSpinThrownPartner, (int)GameNetworkMessageType.PlayerCancelTubularSpinThrower, new GameObjectNetworkMessageExtraInfo(this), true, true);
                _wasStateInterrupted = false;
                _fsm.ChangeState((byte)PlayerStates.Fall);
            }
        }
        else if (stateStep == FSM.StateStep.Destructor)
        {
            // Runs on every exit: the attack is stopped and the tubular spin is no longer allowed.
            StopAttack(false);

            CanDoTubularSpin = false;

            // Unexpected interruption... safety.
            if (_wasStateInterrupted && HasAuthority && _tubularSpinThrownPartner != null)
            {
                SendMessage(_tubularSpinThrownPartner, (int)GameNetworkMessageType.PlayerStartTubularSpin, new GameObjectNetworkMessageExtraInfo(this), true, true);
                _tubularSpinThrownPartner = null;
            }
        }
    }

    /// <summary>
    /// Special dive kick. On entry it launches, starts a trail and the special activation, and sets
    /// a 3-second timeout. On landing or timeout it does a ground impact and sends impact messages.
    /// On exit it handles the dunk and stops the trail.
    /// </summary>
    public virtual void StateSuperDiveKick(FSM.StateStep stateStep, float deltaTime)
    {
        switch (stateStep)
        {
            case FSM.StateStep.Constructor:
                {
                    CurrentPlayerAttack = _superDiveKickAttack;

                    BodyComponent.Displacement.Speed = new Vector3(CurrentPlayerAttack.Displacement.Speed * HorizontalValue, 0f, GameSettings.Singleton.SuperDiveKickInitialVerticalSpeed);
                    BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed.WithZ(GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(SuperDiveKickGravity);

                    // If the radical-mode trail is already running it is left as it is. Otherwise
                    // a two-color trail starts, with the second color at 0.6 of the first.
                    if (!_radicalModeTrailActive)
                    {
                        CharacterInfo characterInfo = CharacterInfo;
                        if (characterInfo != null)
                            _trail.Start(new Color[] { characterInfo.SpecialTrailColor, characterInfo.SpecialTrailColor * 0.6f }, true);
                    }

                    SetupCheckHeavyAttack();
                    // The flag is set before StartAttack and StartSpecialActivation, which run
                    // right after it.
                    _specialActivationCanHoldFrame = true;
                    StartAttack(CurrentPlayerAttack, HomingDataType.Normal);
                    StartSpecialActivation();

                    // Clearing the victims both on entry and on exit means each kick's ground
                    // impact starts with an empty list.
                    _groundImpactVictims.Clear();

                    _localTimer = 3f;

                    break;
                }

            case FSM.StateStep.Tick:
                {
                    TimeInAir += deltaTime;
                    UpdateAttack(deltaTime, HomingDataType.Normal);

                    StartSprintCheck();
                    bool isMoving = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, isMoving);

                    _localTimer -= deltaTime;

                    // The landing block needs the ground-impact flag and authority, and runs once
                    // the player is on the ground or the timeout has run out.
                    if (HasSuperDiveKickGroundImpact && (IsOnGround || _localTimer <= 0f) && HasAuthority)
                    {
                        // The first landing tick sets Recovery, so DoGroundImpact runs only once
                        // per kick.
                        if (_currentAttackState != AttackStates.Recovery)
                        {
                            DoGroundImpact(GameSettings.Singleton.SuperDiveKickGroundImpactReach, GameSettings.Singleton.SuperDiveKickGroundImpactFreeze);
                        }

                        _currentAttackState = AttackStates.Recovery;

                        if (CheckHeavyAttack(deltaTime, false, false))
                        {
                            // Value 0 is sent when a heavy attack interrupts the landing recovery.
                            SendMessage(this, (int)GameNetworkMessageType.PlayerSuperDiveKickImpact, new IntNetworkMessageExtraInfo(0), true, true);
                        }
                        else
                        {
                            // The impact message with value 1 (impact plus landing recovery, see
                            // ProcessMessage) is sent on every update until one of the two
                            // recovery animations is playing.
                            if (Animator.CurrentAnimationName != "SpecialdivekickRecovery" && Animator.CurrentAnimationName != "FlyingguillotineRecovery")
                            {
                                SendMessage(this, (int)GameNetworkMessageType.PlayerSuperDiveKickImpact, new IntNetworkMessageExtraInfo(1), true, true);
                            }
                            else
                            {
                                // Once a recovery animation is playing and the player is not
                                // frozen, a sprint or an idle input can leave the state.
                                if (!IsFrozen && !DoSprintCheck(isMoving))
                                {
                                    CheckIdleInputs(deltaTime, Animator.Finished);
                                }
                            }
                        }
                    }

                    break;
                }

            case FSM.StateStep.Destructor:
                {
                    StopAttack(false);

                    // The dunk is handled on exit, before the trail is stopped and the victims are
                    // cleared.
                    HandleSuperDiveKickDunk();

                    _trail.Stop();
                    _groundImpactVictims.Clear();
                    break;
                }
        }
    }
}
