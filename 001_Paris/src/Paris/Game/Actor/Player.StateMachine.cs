/*
 * Runs the Player's per-state behaviour for its finite state machine: each handler switches on
 * FSM.StateStep, using Constructor to set up movement, animation and flags, Tick to advance the
 * state each frame, an optional PostTick, and Destructor to undo setup before the next state. The
 * handlers cover the aerial somersault chain, round-off, sliding kick, roll, taunt, full KO with
 * respawn, the revivable KO, and the wait for player data to load. Movement is driven by writing
 * Speed, Acceleration and MaxSpeed on BodyComponent.Displacement, and a Tick leaves its state by
 * calling _fsm.ChangeState, after which later steps test _fsm.HasChanged so they do not override
 * that choice. Shared fields such as CurrentPlayerAttack, _currentAttackState, _homingTarget,
 * _localTimer and CanBeHurt carry state between steps. Decisions that move the game forward, such
 * as timers and network messages, run only where the instance has authority.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.Game;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System.Attributes;
using CalteRia.System.Networking;
using Paris.Game.Data;
using static Paris.Game.GameInfo;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Input;

namespace Paris.Game.Actor
{
    public partial class Player : Character, IPlayer, IObjectWithBodyComponent, IGameObject, IAnimatedGameObject, ITrigger3DActivator, IHealthBlink
    {
        /// <summary>
        /// Airborne attack that can chain further somersaults in the air and ends with a landing
        /// animation once the body touches the ground.
        /// </summary>
        public void StateSomersaultAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch(stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The attack is started with Normal homing, and the homing target slot is read
                    // only after StartAttack has run.
                    CurrentPlayerAttack = _somersaultAttack;
                    StartAttack(CurrentPlayerAttack, HomingDataType.Normal, true);
                    // The opening somersault counts as one, so a chain is allowed while this count
                    // stays below SomersaultAttackMax.
                    _somersaultAttackCount = 1;
                    _somersaultLoopFinishedOnce = false;

                    Vector3 dir;
                    // With no Normal homing target the attack flies straight along the facing X
                    // axis. With a target, X is HomingLength scaled by HorizontalValue and Y is
                    // the vertical gap, then normalized. Example: HorizontalValue 1, HomingLength
                    // 2 and a target 2 units higher in Y give (2, 2, 0), normalized to about
                    // (0.707, 0.707, 0).
                    if (_homingTarget[(int)HomingDataType.Normal] == null)
                        dir = Vector3.UnitX * HorizontalValue;
                    else
                    {
                        Vector3 targetVec = new Vector3(CurrentAttack.HomingLength * HorizontalValue, _homingTarget[(int)HomingDataType.Normal].Position.Y - Position.Y, 0);
                        dir = ParisMath.NormalizedOrZero(targetVec);
                    }

                    // The attack's configured speed is scaled by the chosen direction, so a target
                    // above or below tilts the launch in Y.
                    BodyComponent.Displacement.Speed = CurrentPlayerAttack.Displacement.Speed * dir;
                    // MaxSpeed copies the launch speed for X and Y but replaces Z with
                    // GravityMaxSpeed, so the horizontal cap matches the launch while falling uses
                    // the normal cap.
                    BodyComponent.Displacement.MaxSpeed = ParisMath.WithZ(BodyComponent.Displacement.Speed, GravityMaxSpeed);
                    // During the attack animation Z uses SomersaultGravityAcceleration instead of
                    // GravityAcceleration; the switch to the loop animation below restores normal
                    // gravity on Z.
                    BodyComponent.Displacement.Acceleration = new Vector3(120f, 120f, GameSettings.Singleton.SomersaultGravityAcceleration);
                    // Arms the heavy-attack check that CheckHeavyAttack reads during Tick.
                    SetupCheckHeavyAttack();
                    break;
                case FSM.StateStep.Tick:
                    TimeInAir += deltaTime;

                    // UpdateAttack advances the attack phases, which set _currentAttackState that
                    // the landing and chaining checks below read.
                    UpdateAttack(deltaTime, HomingDataType.Normal);
                    StartSprintCheck();
                    bool isMoving = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, isMoving);

                    // check for heavy attack or special attack
                    if (CheckHeavyAttack(deltaTime) || CheckSpecialAttack(false) || CheckRadicalMode(false))
                        return;

                    // The animation-name test makes the landing setup run only on the first
                    // grounded frame; after that "SommersaultLanding" is playing and the branch is
                    // skipped.
                    if (IsOnGround && Animator.CurrentAnimationName != "SommersaultLanding")
                    {
                        // X and Y max speed become zero and walking acceleration returns, so the
                        // remaining horizontal speed is brought down to rest.
                        BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                        BodyComponent.Displacement.Acceleration = new Vector3(CurrentWalkAcceleration.X, CurrentWalkAcceleration.Y, GravityAcceleration);

                        PlayAnimation("SommersaultLanding");
                        _somersaultLoopFinishedOnce = false;
                        // Marking Recovery on landing keeps the attack state consistent with the
                        // landing animation. The chain check below still requires the body to be
                        // off the ground.
                        _currentAttackState = AttackStates.Recovery;


                        // Landing dust is spawned only without a vehicle, 0.1 below the player in
                        // Y, and flipped to match the player.
                        if (VehicleType == VehicleType.None)
                        {
                            var e = (CalteRia.Effects.FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false, false, true);
                            e.PlayAnimation("DustJumpLanding");
                            e.HorizontalFlipped = HorizontalFlipped;                     
                        }
                    }
                    else if (Animator.Finished)
                    {
                        // Three finished animations are handled: landing ends the state, the
                        // attack animation hands over to the loop, and the loop marks that a chain
                        // may start.
                        if (Animator.CurrentAnimationName == "SommersaultLanding")
                        {
                            // A sprint input takes priority; otherwise SelectMovementState picks
                            // the next ground state.
                            if (!DoSprintCheck(isMoving))
                                SelectMovementState();
                        }
                        else if (Animator.CurrentAnimationName == CurrentPlayerAttack.Anim)
                        {
                            // Only the authority clears the damage info, so the loop that follows
                            // carries no attack damage.
                            if (HasDamageAuthority)
                                _currentAttackDamageInfo = null;
                            PlayAnimation("SommersaultLoop");
                            _somersaultLoopFinishedOnce = false;
                            // Only Z is changed here: X and Y keep the launch caps and 120
                            // acceleration from the Constructor, while fall speed and gravity
                            // return to their normal values.
                            BodyComponent.Displacement.MaxSpeed = ParisMath.WithZ( BodyComponent.Displacement.MaxSpeed, GravityMaxSpeed);
                            BodyComponent.Displacement.Acceleration = ParisMath.WithZ(BodyComponent.Displacement.Acceleration, GravityAcceleration);

                        }
                        else if (Animator.CurrentAnimationName == "SommersaultLoop")
                            _somersaultLoopFinishedOnce = true;
                    }

                    // A new somersault chains only in the air, only if nothing changed state this
                    // frame, and only below the configured maximum. The trigger is either the end
                    // of a recovery animation or the loop having played once. The authority then
                    // sends PlayerSomersaultAdditionalAttack so other machines replay the chained
                    // attack.
                    if (!IsOnGround && !_fsm.HasChanged && ((Animator.Finished && _currentAttackState == AttackStates.Recovery) || _somersaultLoopFinishedOnce) && _somersaultAttackCount < GameSettings.Singleton.SomersaultAttackMax && ShouldAttack())
                    {
                        // DoSomersaultAttack starts the next somersault in the chain; the message
                        // below is sent only from the authority.
                        DoSomersaultAttack();
                        if (RemoteRole == NetworkRole.Authority)
                        {
                            SendMessage(this, (int)GameNetworkMessageType.PlayerSomersaultAdditionalAttack, null, true, false);
                        }
                    }

                    break;
                case FSM.StateStep.Destructor:
                    // StopAttack runs however the state is left, whether by landing, a heavy or
                    // special attack, or radical mode.
                    StopAttack(false);
                    break;
            }
        }

        /// <summary>
        /// Ground dodge that accelerates the player forward and lets an attack, special or taunt
        /// input cancel it into a flying kick, super flying kick or radical mode.
        /// </summary>
        public void StateRoundOff(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Speed starts at zero, and X accelerates at RoundOffAcceleration up to
                    // RoundOffSpeed in the facing direction. Y max speed is zero, so the move
                    // stays on one line.
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(GameSettings.Singleton.RoundOffAcceleration, 0f, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(GameSettings.Singleton.RoundOffSpeed * HorizontalValue, 0f, GravityMaxSpeed);

                    PlayAnimation("Roundoff");

                    // Dust is spawned only without a vehicle, at the same offset as the somersault
                    // landing dust.
                    if (VehicleType == VehicleType.None)
                    {
                        var e = (CalteRia.Effects.FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false, false, true);
                        e.PlayAnimation("Roundoffdust");
                        e.HorizontalFlipped = HorizontalFlipped;
                    }

                    // Clears the timer, target, Y homing speed and replication flag in the first
                    // two homing slots, so no target from an earlier attack carries into the
                    // kicks.
                    for (int i = 0;i < 2;++i)
                    {
                        _homingTimer[i] = null;
                        _homingTarget[i] = null;
                        _homingSpeedY[i] = 0f;
                        _replicateHomingData[i] = false;
                    }

                    // Homing targets are chosen at the start of the dodge, so a flying kick
                    // started during Tick can home onto them. The super slot is filled only when
                    // the character has a super flying kick.
                    SetupHomingTarget(_flyingKickAttack, Character.HomingDataType.Normal);
                    if (_superFlyingKickAttack != null)
                        SetupHomingTarget(_superFlyingKickAttack, Character.HomingDataType.Super);

                    // Spark type follows facing: HardBrake when flipped, Sprint otherwise. Start
                    // here, Loop each Tick that stays in the state, and End in the Destructor make
                    // one spark sequence.
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start);

                    break;
                case FSM.StateStep.Tick:
                    StartSprintCheck();
                    bool isMoving = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, isMoving);

                    // The inputs form one priority chain, so only one branch runs per frame. If
                    // attack is pressed but TryStartAttack fails, that frame does no fall check
                    // and no end-of-animation check.
                    if (ShouldAttack())
                    {
                        if (TryStartAttack(_flyingKickAttack))
                            _fsm.ChangeState((byte)PlayerStates.FlyingKick);
                    }
                    else if (ShouldSpecialAttack(true))
                    {
                        // The super flying kick needs the special dodge unlocked, or the
                        // how-to-play mode to be active, before TryStartAttack is tried.
                        if ((_hasUnlockedSpecialAttackDodge || HowToPlayActive) && TryStartAttack(_superFlyingKickAttack))
                            _fsm.ChangeState((byte)PlayerStates.SuperFlyingKick);
                    }
                    else if (ShouldTaunt())
                    {
                        // A taunt input leads to radical mode only when CanUseRadicalMode is true;
                        // otherwise the frame does nothing.
                        if (CanUseRadicalMode)
                        {
                            _fsm.ChangeState((byte)PlayerStates.RadicalModeStart);
                        }
                    }
                    else if (!OnGround)
                        _fsm.ChangeState((byte)PlayerStates.Fall);
                    else if (Animator.Finished)
                    {
                        if (!DoSprintCheck(isMoving))
                            SelectMovementState();
                    }
                    // The loop spark is skipped on the frame a transition was requested, so the
                    // Destructor's End spark is the last one.
                    if (!_fsm.HasChanged)
                        SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop);

                    break;
                case FSM.StateStep.PostTick:
                    {
                        // PostTick runs the pit check after the Tick step's movement decisions.
                        PreventPitFalloff();
                        break;
                    }
                case FSM.StateStep.Destructor:
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End);

                    break;
            }
        }

        /// <summary>
        /// Grounded sliding attack that moves from an impulse, may home onto a target, and plays
        /// dust and sound when the hit phase begins.
        /// </summary>
        public void StateSlidingKick(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The Normal target is cleared before StartAttack, so the test below can only
                    // see a target present once StartAttack has run.
                    _homingTarget[(int)HomingDataType.Normal] = null;
                    CurrentPlayerAttack = _slidingKick;
                    StartAttack(CurrentPlayerAttack, HomingDataType.Normal, true);
                    // Loads the loop timer with SlidingKickLoopDuration when the state begins.
                    _attackLoopTimer = SlidingKickLoopDuration;
                    Vector3 dir = Vector3.UnitX * HorizontalValue;

                    // The slide aims at the target in the X/Y plane, with the height difference
                    // dropped before normalizing. Example: a target 3 ahead in X and 4 in Y gives
                    // (0.6, 0.8, 0).
                    if (_homingTarget[(int)HomingDataType.Normal] != null)
                    {
                        Vector3 trajectory = _homingTarget[(int)HomingDataType.Normal].Position - Position;
                        trajectory.Z = 0f;
                        dir = ParisMath.NormalizedOrZero(trajectory);
                    }

                    // The impulse speed sets the initial velocity. X/Y max speed is zero and both
                    // X/Y accelerations use the impulse's Deceleration, while Z keeps normal
                    // gravity.
                    BodyComponent.Displacement.Speed = dir * GameSettings.Singleton.SlidingKickImpulse.Speed;
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
                    BodyComponent.Displacement.Acceleration = new Vector3(GameSettings.Singleton.SlidingKickImpulse.Deceleration, GameSettings.Singleton.SlidingKickImpulse.Deceleration, GravityAcceleration);

                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start);

                    SetupCheckHeavyAttack();
                    break;
                case FSM.StateStep.Tick:
                    StartSprintCheck();
                    bool isMoving = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, isMoving);

                    // Keeping last frame's state detects the single frame on which the attack
                    // enters Delivery, so dust and sound fire once and not on every Delivery
                    // frame.
                    AttackStates attackStatePreviousFrame = _currentAttackState;
                    var attackFinished = UpdateAttack(deltaTime, HomingDataType.Normal);

                    if (attackStatePreviousFrame != AttackStates.Delivery && _currentAttackState == AttackStates.Delivery)
                    {
                        if (VehicleType == VehicleType.None)
                        {
                            // This dust is placed 0.1 above the player in Y, unlike the landing
                            // and round-off dust below it.
                            var e = (CalteRia.Effects.FX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z), false, false, true);
                            e.PlayAnimation("Slideattackdust");
                            e.HorizontalFlipped = HorizontalFlipped;
                        }

                        AudioManager.Singleton.PlaySound(SlidingKickSound);
                    }

                    // Leaving the ground ends the slide at once; the break also skips the cancel
                    // checks and the loop spark for that frame.
                    if (!IsOnGround)
                    {
                        _fsm.ChangeState((byte)PlayerStates.Fall);
                        break;
                    }

                    // The extra arguments make these checks behave as from a grounded attack; a
                    // return skips all the remaining checks for the frame.
                    if (CheckHeavyAttack(deltaTime, false, true) || CheckSpecialAttack(true) || CheckRadicalMode(true))
                        return;

                    // Once in Recovery, the authority (when not frozen) may cancel into sprint or
                    // any action CheckIdleInputs starts, before the attack finishes.
                    if (HasAuthority && !IsFrozen && _currentAttackState == AttackStates.Recovery)
                    {
                        if (!DoSprintCheck(isMoving))
                            CheckIdleInputs(deltaTime, false);
                        if (_fsm.HasChanged)
                            break;

                    }

                    // If nothing cancelled it, the end of the attack returns to a movement state.
                    if (attackFinished)
                        SelectMovementState();

                    if (!_fsm.HasChanged)
                        SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop);
                    break;
                case FSM.StateStep.PostTick:
                    {
                        PreventPitFalloff();
                        break;
                    }
                case FSM.StateStep.Destructor:
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End);
                    StopAttack(false);
                    break;
            }
        }

        /// <summary>
        /// Invulnerable roll whose direction comes from horizontal input, or from the opposite of
        /// facing when there is none.
        /// </summary>
        public void StateRoll(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    {
                        // Example: facing right with HorizontalValue 1 and no horizontal input,
                        // dir is -1 and "Rollbackward" plays. With input X of 1, dir is 1 and
                        // "Rollforward" plays.
                        float dir = -HorizontalValue;
                        Vector2 movementDir = GetDirection();
                        if (movementDir.X != 0f)
                            dir = movementDir.X;

                        BodyComponent.Displacement.Speed = Vector3.Zero;
                        // Like the round-off, the roll starts from rest and accelerates along X to
                        // RollSpeed in the chosen direction, with Y capped at zero.
                        BodyComponent.Displacement.Acceleration = new Vector3(GameSettings.Singleton.RollAcceleration, 0f, GravityAcceleration);
                        BodyComponent.Displacement.MaxSpeed = new Vector3(GameSettings.Singleton.RollSpeed * dir, 0f, GravityMaxSpeed);

                        PlayAnimation(HorizontalValue == dir ? "Rollforward" : "Rollbackward");

                        // The player cannot be hurt for the whole roll; the Destructor sets
                        // CanBeHurt back to true on any exit.
                        CanBeHurt = false;

                        SetupCheckHeavyAttack();

                        SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start);

                        break;
                    }
                case FSM.StateStep.Tick:
                    {
                        StartSprintCheck();

                        bool isMoving = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck(deltaTime, isMoving);

                        // The roll cannot be cancelled early: only when the animation ends does it
                        // try a heavy attack, then a sprint, then a movement state, or Fall if
                        // airborne.
                        if (Animator.Finished)
                        {
                            if (OnGround)
                            {
                                if (!CheckHeavyAttack(deltaTime) && !DoSprintCheck(isMoving))
                                    SelectMovementState();
                            }
                            else
                                _fsm.ChangeState((byte)PlayerStates.Fall);
                        }
                        if (!_fsm.HasChanged)
                            SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop);

                        break;
                    }
                case FSM.StateStep.Destructor:
                    SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End);

                    CanBeHurt = true;
                    break;
            }
        }

        /// <summary>
        /// Standing taunt that refills ninja power when it completes under certain conditions, and
        /// that becomes invulnerable and shorter with the Trickster status.
        /// </summary>
        public void StateTaunt(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // All horizontal motion stops, and only gravity acts on Z.
                    BodyComponent.Displacement.Speed = Vector3.Zero;
                    BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);

                    AudioManager.Singleton.PlaySound(CharacterCommonInfo.TauntSound);
                    PlayAnimation("Taunt");

                    // With Trickster the player cannot be hurt during the taunt; the Destructor
                    // resets CanBeHurt whatever the exit.
                    if (HasStatusEffect(StatusEffectTypes.Trickster))
                    {
                        CanBeHurt = false;
                    }
                    break;
                case FSM.StateStep.Tick:
                    StartSprintCheck();
                    bool isMoving = GetDirection() != Vector2.Zero;
                    UpdateSprintCheck(deltaTime, isMoving);

                    // Falling has priority over both taunt endings.
                    if (!OnGround)
                    {
                        _fsm.ChangeState((byte)PlayerStates.Fall);
                    }
                    else if (HasStatusEffect(StatusEffectTypes.Trickster) )
                    {
                        // let trickster animation play a bit before cancelling it
                        if (Animator.CurrentTimeInAnimation > 1f || Animator.Finished)
                        {
                            // The refill needs three things: not in radical mode, the
                            // OldSchoolSuper setting off, and a NinjaPowerStackCount of zero. The
                            // Trickster exit goes straight to Idle after more than one second or
                            // at the end of the animation.
                            if (!IsInRadicalMode && !CustomGameConfig.Singleton.IsActive(CustomGameSetting.OldSchoolSuper) && NinjaPowerStackCount == 0)
                                NP = MaxNP;

                            _fsm.ChangeState((byte)PlayerStates.Idle);
                        }
                    }
                    else if (Animator.Finished)
                    {
                        // only refill under certain conditions
                        if (!IsInRadicalMode && !CustomGameConfig.Singleton.IsActive(CustomGameSetting.OldSchoolSuper) && NinjaPowerStackCount == 0)
                            NP = MaxNP;
                        // The normal taunt refills only at the end of the animation, then prefers
                        // sprint over SelectMovementState.
                        if (!DoSprintCheck(isMoving))
                            SelectMovementState();
                    }
                    break;
                case FSM.StateStep.Destructor:
                    // In Survival, a taunt cut short by LevelCelebration would miss the Tick
                    // refill, so the same refill check runs here.
                    if (GameInfo.Singleton.GameMode == GameMode.Survival && _fsm.NextState == (byte)PlayerStates.LevelCelebration)
                    {
                        if (!IsInRadicalMode && !CustomGameConfig.Singleton.IsActive(CustomGameSetting.OldSchoolSuper) && NinjaPowerStackCount == 0) 
                            NP = MaxNP;
                    }

                    // Resets the attack-button hold timer so the next state starts counting from
                    // zero.
                    _attackButtonHeldTimer = 0f;
                    CanBeHurt = true;
                    break;

            }
        }

        /// <summary>
        /// Full knockout: sets up the KO animation and a wait timer, then on the authority either
        /// holds, enters a cutscene or celebration, or respawns the player inside the camera view
        /// and drops into Fall.
        /// </summary>
        public void StateKO(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // ClearStatusEffects removes effects such as Trickster. Ninja power stacks are
                    // lost unless difficulty is Easy or KeepNinjaPowerWhenHit is active.
                    CanBeHurt = false;
                    ClearStatusEffects();
                    if (GameInfo.Singleton.DifficultySetting != Difficulty.Easy && !CustomGameConfig.Singleton.IsActive(CustomGameSetting.KeepNinjaPowerWhenHit))
                    {
                        NinjaPowerStackCount = 0;
                    }

                    // Radical mode timer, trail and pending activation are reset so none of them
                    // survives the KO.
                    _radicalModeTimer = 0;
                    _radicalModeTrailActive = false;
                    _radicalModeWaitingToActivate = false;

                    if (_tintedFlashFX.Active)
                    {
                        // allow the flash to continue while getting KO'd if it started while getting KO'd
                        if (_tintedFlashFX.Animation == _radicalModeTintedFlashAnimation || _tintedFlashFX.Animation == CharacterInfo?.InfiniteNinjaPowerFlash)
                        {
                            // Only the radical-mode flash and the character's infinite-ninja-power
                            // flash are stopped here; any other active flash keeps running.
                            _tintedFlashFX.Stop();
                        }
                    }

                    // A flying vehicle uses the fall animation. Coming from the KnockdownFall
                    // state plays the bounce, which Tick replaces with "KnockdownKo" when it
                    // finishes. Otherwise "KnockdownKo" plays directly.
                    if (HasFlyingVehicle)
                        PlayAnimation("KnockdownFall");
                    else if (_fsm.PreviousState == (byte)PlayerStates.KnockdownFall)
                        PlayAnimation("KnockdownKoBounce");
                    else
                        PlayAnimation("KnockdownKo");

                    // X and Y max speed drop to zero while the current Z cap is kept.
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, BodyComponent.Displacement.MaxSpeed.Z);
                    // KODurationSingle is the default; it becomes KODurationMulti as soon as one
                    // other Player in the scene is not dead. Example: with two players, a living
                    // partner gives the multi duration, while a dead partner leaves the single
                    // duration.
                    _localTimer = GameSettings.Singleton.KODurationSingle;

                    if (Scene != null)
                    {
                        foreach (IPlayer player in Scene.Players.Values)
                        {
                            var p = player as Player;
                            if (p != null && p != this && !p.IsDead)
                            {
                                _localTimer = GameSettings.Singleton.KODurationMulti;
                                break;
                            }
                        }
                    }

                    // LifeCount is lowered only where PInfo marks the local player.
                    if (PInfo != null && PInfo.IsLocalPlayer)
                        LifeCount -= 1;

                    // Running after the multiplayer check, this overrides any earlier duration
                    // when Survival has no lives left.
                    if (GameInfo.Singleton.GameMode == GameMode.Survival && LifeCount <= 0)
                    {
                        _localTimer = GameSettings.Singleton.KOSurvivalGameOver;
                    }

                    AudioManager.Singleton.PlaySound(KOSound);

                    // The common KO sound is played only when CharacterInfo is set.
                    if (CharacterInfo != null)
                        AudioManager.Singleton.PlaySound(CharacterCommonInfo.KOSound);

                    // The Destructor sets CollideWithCameraBoundaryBottom back to true.
                    EnableFallOffBottomIfKO();
                    IsKOAtRest = false;
                    break;
                }
                case FSM.StateStep.Tick:
                {
                    // Follows the bounce animation with the resting KO animation once it finishes.
                    if (Animator.Finished && Animator.CurrentAnimationName == "KnockdownKoBounce")
                        PlayAnimation("KnockdownKo");
                    if (HasAuthority)
                    {
                        // Only the authority counts down and decides the exit.
                        _localTimer -= deltaTime;

                        // give the player time to stop flashing too
                        if (_localTimer <= 0f && !HasFlyingVehicle || (Position.Z <= -128f && _vehicleDeathTimer >= GameSettings.Singleton.DeathBlinkVehicleDuration + 0.5f && HasFlyingVehicle))
                        {
                            // While the Survival game-over flag is set, the player stays in KO and
                            // nothing else is tried.
                            if (IsSurvivalGameOverActive)
                            {
                                break;
                            }
                            else if(LifeCount <= 0 && Active)
                            {
                                // Out of lives: PlayerIsKOAtRest goes to everyone on each frame
                                // that IsKOAtRest is still false, and the hero stays in KO.
                                if(!IsKOAtRest)
                                {
                                    SendMessageAll((int)GameNetworkMessageType.PlayerIsKOAtRest, null, true, true);
                                }

                                break;
                            }
                            else if(_currentCutscene != null)
                            {
                                if (HasFlyingVehicle)
                                    TeleportToClimbOutPosition(true);    
                                _fsm.ChangeState((byte)PlayerStates.Cutscene);
                                break;
                            }
                            else if(_shouldCelebrate)
                            {
                                if (HasFlyingVehicle)
                                    TeleportToClimbOutPosition(true);
                                _fsm.ChangeState((byte)PlayerStates.LevelCelebration);

                                break;
                            }
                            else
                            {
                                // Respawn path: forces a network sync and starts invulnerability
                                // before the player is moved.
                                ForceNetworkSync = HasAuthority;
                                _damageTaker.StartInvulnerability();

                                // Position the player back...

                                // ... Below the top of the screen
                                TeleportToClimbOutPosition(true, EngineSettings.Singleton.GameResolution.Y);

                                // ... Put the player Inside the screen bounds
                                if (this.Position.Y + BodyComponent.CollisionRect.Y + BodyComponent.CollisionRect.Height  > Scene.CurrentCamera.Position.Y + Scene.CurrentCamera.Size.Y)
                                    Position = ParisMath.WithY(Position, Scene.CurrentCamera.Position.Y + Scene.CurrentCamera.Size.Y); // add this to handle the case when you player is below the scene
                                
                                // ... Outside of walls
                                RepositionOutsideWalls();

                                // Motion is reset to gravity only, so the player drops in from the
                                // respawn point through the Fall state.
                                BodyComponent.Displacement.Speed = Vector3.Zero;
                                BodyComponent.Displacement.Acceleration = GravityAcceleration * Vector3.UnitZ;
                                BodyComponent.Displacement.MaxSpeed = GravityMaxSpeed * Vector3.UnitZ;

                                // Restarts the timer that shows the player's spawn ID, then plays
                                // the spawn sound and a short light rumble.
                                _playerSpawnIDShowTimer = 0f;
                                AudioManager.Singleton.PlaySound(CharacterCommonInfo.SpawnSound);
                                PInfo.Controller?.SetRumble(RumbleLevel.Light, 0.2f);

                                _fsm.ChangeState((byte)PlayerStates.Fall);
                            }
                        }
                    }

                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    // HP refills on exit except in Survival outside kids mode while HP is above
                    // zero. Example: Survival, not kids mode, HP 30 keeps 30; HP 0 gets MaxHP.
                    if (GameInfo.Singleton.GameMode != GameMode.Survival || GameInfo.Singleton.SurvivalInfo.KidsMode || HP == 0)
                        HP = MaxHP;

                    // Tells every receiver the player respawned after KO, then restores
                    // hurtability, camera-bottom collision and the rest and game-over flags.
                    SendMessageAll((int)GameMessageType.PlayerRespawnAfterKO, null);

                    CanBeHurt = true;

                    BodyComponent.CollideWithCameraBoundaryBottom = true;
                    IsKOAtRest = false;
                    IsSurvivalGameOverActive = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Revivable knockout: the player lies stunned while a countdown runs, which an active
        /// revive by another player pauses, and it falls through to the full KO state if time runs
        /// out or revival becomes impossible.
        /// </summary>
        public void StateKO_BNO(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                {
                    // Entering this state costs the authority one ninja power stack unless the
                    // InfiniteNinjaPower cheat is active.
                    if (HasAuthority)
                    {
                        if(!CheatManager.Singleton.IsActive((int)CheatType.InfiniteNinjaPower))
                            NinjaPowerStackCount--;
                    }

                    CanBeHurt = false;
                    BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, BodyComponent.Displacement.MaxSpeed.Z);
                    ClearStatusEffects();

                    PlayAnimation("KnockdownStunned");
                    // The revive animation is shown and reset, and the pause flag starts false, so
                    // a revive already under way is sent or applied on the first Tick.
                    _reviveAnim.Visible = true;
                    _reviveAnim.Reset();
                    _reviveAnimWasPaused = false;

                
                    // Sets the time the player can wait for a revive before the full KO.
                    _localTimer = GameSettings.Singleton.KO_BNO_Duration;
                    break;
                }
                case FSM.StateStep.Tick:
                {
                    AudioManager.Singleton.PlaySound(KNOCKDOWN_STUNNED_SND);
                    // every Reviving player could have just been killed, the pause should be updated
                    bool isReviving = false;
                    if(HasAuthority)
                    {
                        if(_myReviveInstigator != null && _myReviveInstigator.Active)
                        {
                            // The instigator reports whether it is still reviving this player, and
                            // an inactive instigator counts as not reviving.
                            isReviving = _myReviveInstigator.IsReviving(this);

                            // when, after being declared as the revive instigator of a KOed player, send a message to register 
                            if(!_isMyReviveInstigatorAcknowledged)
                            {
                                // The acknowledgement is sent once per instigator, guarded by the
                                // flag, and links the instigator back by setting its _reviveTarget
                                // to this player.
                                SendMessage(_myReviveInstigator, (int)GameNetworkMessageType.PlayerReviveAcknowledge, null, true, true);
                                _isMyReviveInstigatorAcknowledged = true;
                                _myReviveInstigator._reviveTarget = this;
                            }
                        }

                        // The pause changes only when reviving flips. Online,
                        // PlayerReviveAnimPauseChange carries 0 for paused and 1 for running.
                        // Offline, the animation is paused directly.
                        if(_reviveAnimWasPaused != isReviving)
                        {
                            if(NetworkManagerBase.Singleton.IsConnected)
                                SendMessage(this, (int)GameNetworkMessageType.PlayerReviveAnimPauseChange, new IntNetworkMessageExtraInfo(isReviving ? 0 : 1), true, true);
                            else
                                _reviveAnim.Paused = isReviving;
                            
                            // Stores the last applied pause value, so a message or pause change
                            // happens only when reviving starts or stops.
                            _reviveAnimWasPaused = isReviving;
                        }
                    }

                    if(HasAuthority)
                    {
                        // A cutscene that pauses KO freezes the countdown. PlayerReviveAnimVisible
                        // is sent every frame while the revive animation is visible.
                        if(_currentCutscene != null && _currentCutscene.IsPausingPlayerKO)
                        {
                            if(_reviveAnim.Visible)
                                SendMessage(this, (int)GameNetworkMessageType.PlayerReviveAnimVisible, new IntNetworkMessageExtraInfo(1), true, true);
                            
                            // The break leaves the countdown and every exit check untouched for as
                            // long as the pausing cutscene lasts.
                            break;
                        }

                        // The player falls through to the full KO when nobody can revive them,
                        // when they have no lives left while active, or when any cutscene is
                        // running, since a pausing one was handled above.
                        if(!HasOtherPlayerToReviveMe(false) || (LifeCount <= 0 && Active) || (_currentCutscene != null))
                        {
                            _fsm.ChangeState((byte)PlayerStates.KO);
                            break;
                        }

                        // The countdown moves only while _reviveAnim.Paused is false. Offline that
                        // flag is set from isReviving above, so an active revive holds the timer.
                        if(!_reviveAnim.Paused)
                            _localTimer -= deltaTime;

                        // Celebration is checked before the timeout, so a level end wins over a KO
                        // on the same frame.
                        if (_shouldCelebrate)
                        {
                            _fsm.ChangeState((byte)PlayerStates.LevelCelebration);
                            break;
                        }

                        if(_localTimer <= 0f)
                        {
                            _fsm.ChangeState((byte)PlayerStates.KO);
                            break;
                        }
                    }
                    break;
                }
                case FSM.StateStep.Destructor:
                {
                    // When the next state is KO, camera-bottom collision is left as it is, and KO
                    // restores it in its own Destructor.
                    if (_fsm.NextState != (byte)PlayerStates.KO)
                        BodyComponent.CollideWithCameraBoundaryBottom = true;

                    CanBeHurt = true;
                    _reviveAnim.Visible = false;
                    // Clears the revive instigator, along with the revive animation and
                    // invulnerability, on any exit.
                    SetReviveInstigator(null);
                    break;
                }
            }
        }

        

        /// <summary>
        /// Holding state used until player info loads: the body is disabled, and the authority
        /// leaves through SelectStartState once loading succeeds.
        /// </summary>
        public void StateWaitForGameToLoad(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // A disabled body keeps the player out of physics while data is missing.
                    BodyComponent.Enabled = false;
                    break;
                case FSM.StateStep.Tick:
                    // Loading is retried every frame; only the authority picks the start state,
                    // and it waits for the load to succeed.
                    bool infoLoaded = TryLoadPlayerInfo();

                    if (infoLoaded && HasAuthority)
                    {
                        SelectStartState(false);
                    }

                    break;
                case FSM.StateStep.Destructor:
                    // When going into a cutscene the body stays disabled. Otherwise it is
                    // re-enabled, and this object and its body are invalidated in the active
                    // scene's CollisionManager.
                    if (_fsm.NextState != (byte)PlayerStates.Cutscene)
                    {
                        BodyComponent.Enabled = true;
                        CalteRia.Scene.Scene2d.Active.CollisionManager.InvalidateGameObject(this);
                        CalteRia.Scene.Scene2d.Active.CollisionManager.InvalidateRigidBody(BodyComponent);
                    }
                    break;
            }
        }
    }
}
