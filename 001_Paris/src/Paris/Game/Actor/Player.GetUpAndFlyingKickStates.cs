using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game;
using Paris.Game.Actor;
using static Paris.Game.Actor.Enemy;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Player.
    /// </summary>
    public partial class Player : Character, IHealthBlink
    {
        /// <summary>
        /// Generic dizzy state.
        /// </summary>
        /// <param name="stateStep"></param>
        /// <param name="delta"></param>
        void StateDizzy( FSM.StateStep stateStep, float delta )
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:
                    {
                        PlayAnimation( "HitstunDizzyStart", false );

                        // The end animation's length is taken off the timer so the whole dizzy
                        // spell, end animation included, lasts about _dizzyDuration. For example,
                        // a 3.0 s duration with a 0.5 s HitstunDizzyEnd starts the end animation
                        // after 2.5 s.
                        _localTimer = _dizzyDuration - Animator.GetAnimationDuration( Animator.GetAnimationByName( "HitstunDizzyEnd" ) );
                        StartNormalHit();

                        // If dizzy starts in the air, horizontal motion is cut and only gravity
                        // acts, so the player drops straight down.
                        if ( IsOnGround == false )
                        {
                            BodyComponent.Displacement.Speed = Vector3.Zero;
                            BodyComponent.Displacement.Acceleration = new Vector3( 0.0f, 0.0f, GravityAcceleration );
                            BodyComponent.Displacement.MaxSpeed = new Vector3( 0.0f, 0.0f, GravityMaxSpeed );
                        }

                        _isSprintJump = false;
                        _isSuperJump = false;
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        AudioManager.Singleton.PlaySound( KNOCKDOWN_STUNNED_SND, -1 );
                        // While grounded, motion is pinned to gravity alone on every update.
                        if ( IsOnGround )
                        {
                            BodyComponent.Displacement.Speed = Vector3.Zero;
                            BodyComponent.Displacement.Acceleration = new Vector3( 0.0f, 0.0f, GravityAcceleration );
                            BodyComponent.Displacement.MaxSpeed = new Vector3( 0.0f, 0.0f, GravityMaxSpeed );
                        }

                        UpdateNormalHit( delta );

                        if ( Animator.Finished && Animator.CurrentAnimationName == "HitstunDizzyStart" )
                        {
                            PlayAnimation( "HitstunDizzyLoop", false );
                        }

                        _localTimer -= delta;
                        if ( _localTimer <= 0 )
                        {
                            // The end animation is started only once. After that the state waits
                            // for it to finish before choosing a movement state.
                            if ( Animator.CurrentAnimationName != "HitstunDizzyEnd" )
                            {
                                if ( IsKO )
                                {
                                    // Only the authoritative instance leaves the state on KO.
                                    // Other instances keep looping until the state change reaches
                                    // them.
                                    if ( HasAuthority )
                                    {
                                        _fsm.ChangeState( (byte)PlayerStates.KnockdownFall );
                                    }
                                }
                                else
                                {
                                    PlayAnimation( "HitstunDizzyEnd", false );
                                }
                            }
                            else if ( Animator.Finished )
                            {
                                SelectMovementState( true );
                            }
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    {
                        StopNormalHit();
                    }
                    break;
            }
        }

        /// <summary>
        /// Grab reaction state. Used by grab-reaction-capable characters to play the grab reaction. Intended to
        /// be called from the "child" character's state-handling method.
        /// </summary>
        /// <param name="stateStep"></param>
        /// <param name="delta"></param>
        public void StateGrabReaction( FSM.StateStep stateStep, float delta )
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:
                    {
                        // Stop all movement during grab.
                        BodyComponent.Displacement.ResetSpeed();

                        // Start animation.
                        PlayAnimation( "Held", false );
                        if ( HasAuthority )
                        {
                            // The grab lasts as long as the instigator's GrabDuration, or 2
                            // seconds when the instigator is not an EnemySpawn.
                            _grabReactionDuration = (_grabInstigator as EnemySpawn)?.GrabDuration ?? 2.0f;
                            _showGrabReactionHUD = true;
                        }

                        _wasStateInterrupted = true;
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        UpdateGrabReaction( delta );
                        if ( _grabInstigator == null || !_grabInstigator.Active )
                        {
                            StopGrabReaction( StopGrabReason.AttackerDisappeared );
                        }
                        else
                        {
                            if ( HasAuthority )
                            {
                                _grabReactionDuration -= delta;
                                // A timeout or a backflip press both leave to Roll. The break
                                // skips the special-attack check on that frame.
                                if ( _grabReactionDuration <= 0 || IsJustTriggered( Controller.BackflipAction ) )
                                {
                                    _fsm.ChangeState( (byte)PlayerStates.Roll );
                                    break;
                                }
                                if ( ShouldSpecialAttack() )
                                {
                                    if ( IsMutationApplied && TryStartAttack( _mutation.SpecialAttack ) )
                                    {
                                        StartMutationAttack( _mutation.SpecialAttack );
                                    }

                                    if ( !TryStartAttack( _specialAttack ) )
                                    {
                                        // If the regular special attack can't start, the player
                                        // stays grabbed.
                                        break;
                                    }
                                    _fsm.ChangeState( (byte)PlayerStates.SpecialAttack );
                                }
                            }
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    {
                        // The grab is stopped here only while the instigator is still active.
                        // Update already stops it when the attacker disappears. A next state of
                        // Thrown ends it as a normal victim reaction, and any other state as an
                        // interruption.
                        if ( _grabInstigator != null && _grabInstigator.Active )
                        {
                            StopGrabReaction( ( _fsm.NextState == (byte)PlayerStates.Thrown ) ? StopGrabReason.VictimNormalReaction : StopGrabReason.VictimInterrupted );
                        }

                        _showGrabReactionHUD = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// "Thrown" state, played when the player has yet to hit the ground from a knockdown.
        /// </summary>
        /// <param name="stateStep"></param>
        /// <param name="delta"></param>
        public void StateThrown( FSM.StateStep stateStep, float delta )
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:
                    {
                        // Initialize the current hit reaction settings to the pending settings that we got from the
                        // last player who hit us.
                        _currentHitReceivedResult = _pendingHitReceivedResult;
                        // The hit result is replicated only when this instance can replicate.
                        _replicateCurrentHitReceivedResult = CanReplicate;

                        // Determine how to play the knockdown: facegrabbed knockdown, knockdown up, or knockdown fall.
                        if ( SyncedReactionInstigator is SuperShredder )
                        {
                            PlayAnimation( "FacegrabbedKnockdownUp", false );
                        }
                        else if ( BodyComponent.Displacement.Speed.Z > 0 )
                        {
                            PlayAnimation( "KnockdownUp", false );
                        }
                        else
                        {
                            PlayAnimation( "KnockdownFall", false );
                        }

                        // Wait for the next collision update.
                        _isWaitingForCollisionUpdate = true;

                        ApplyThrownImpulse();

                        _hasBounced = false;
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        UpdateThrown( delta );

                        // Do the sprint checks.
                        StartSprintCheck();
                        var isInputDown = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck( delta, isInputDown );

                        // The first update after Enter only clears the flag, so the ground checks
                        // wait for a collision pass that follows the thrown impulse instead of
                        // trusting the ground state from before it.
                        if ( _isWaitingForCollisionUpdate )
                        {
                            _isWaitingForCollisionUpdate = false;
                        }
                        else if ( IsOnGround )
                        {
                            // Check knockdown delayed mode for HowToPlay
                            UpdateHowToPlayHurtReactionDelay( delta );

                            // Apply pending landing damage if we have any.
                            if ( _damageOnLand )
                            {
                                // Landing damage is applied once and then cleared, so later
                                // grounded frames don't apply it again.
                                _damageTaker.HurtDirect( (int) _landDamage );
                                _damageOnLand = false;
                                _landDamage = 0;
                            }

                            // A bounce takes priority over the wake-up roll and over any state
                            // change on this frame.
                            if ( ShouldThrownBounce )
                            {
                                StartThrownBounce();

                                // The KO bounce animation is used only when KO with no other
                                // player able to revive.
                                if ( IsKO && !HasOtherPlayerToReviveMe(true) )
                                {
                                    PlayAnimation( "KnockdownKoBounce", false );
                                }
                                else
                                {
                                    PlayAnimation( "KnockdownBounce", false );
                                }
                            }
                            else if ( ShouldWakeUpRoll() )
                            {
                                StartWakeUpRoll();
                            }
                            else if ( HasAuthority && Animator.Finished )
                            {
                                // State changes after landing happen only on the authoritative
                                // instance, and only once the current animation has finished.
                                if ( IsKO )
                                {
                                    // A KO with a mutation applied deactivates the mutation first
                                    // and changes no state on this frame.
                                    if ( IsMutationApplied )
                                    {
                                        NotifyDeactivateMutation();
                                    }
                                    else if ( HasOtherPlayerToReviveMe(true) && (GameInfo.Singleton.GameMode != GameMode.Survival || !GameInfo.Singleton.SurvivalInfo.KidsMode) )
                                    {
                                        _fsm.ChangeState( (byte)PlayerStates.KO_BNO );
                                    }
                                    else
                                    {
                                        _fsm.ChangeState( (byte)PlayerStates.KO );
                                    }
                                }
                                else
                                {
                                    _fsm.ChangeState( (byte)PlayerStates.GetUp );
                                }
                            }
                        }
                        else if ( BodyComponent.Displacement.Speed.Z <= 0 && Animator.CurrentAnimationName == "FacegrabbedKnockdownUp" )
                        {
                            // Start the falling portion of the facegrabbed knockdown.
                            PlayAnimation( "FacegrabbedKnockdownFall", false );
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    {
                        StopThrown();
                    }
                    break;
            }
        }

        /// <summary>
        /// <para>Initial get-up state, run on players who just got knocked down.</para>
        /// <para>This code will actually play when the <em>previous</em> state is a knockdown state, and is intended to play 1 frame later than
        /// said knockdown state.
        /// </para>
        /// </summary>
        /// <param name="stateStep"></param>
        /// <param name="delta"></param>
        public void StateGetUp( FSM.StateStep stateStep, float delta )
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:
                    {
                        // Pin movement to a stationary position during getup.
                        BodyComponent.Displacement.Speed = Vector3.Zero;
                        BodyComponent.Displacement.Acceleration = new Vector3( 0.0f, 0.0f, GravityAcceleration );
                        BodyComponent.Displacement.MaxSpeed = new Vector3( 0.0f, 0.0f, GravityMaxSpeed );

                        var animator = IsMutationApplied ? _mutation.Animator : Animator;

                        // Start the initial getup (KnockdownGetup or the mutation get up).
                        if ( _isDoingQuickStand )
                        {
                            if ( IsMutationApplied )
                            {
                                // Mutation animations are considered separately from the regular animations. Basically,
                                // the Animator we refer to here will control the mutation animations, so play the get
                                // up from there. It carries over the direction from the Animator, so we don't have to
                                // worry about the complicated horizontalFlipped checks!
                                animator.CurrentAnimationName = _mutation.Info.GetUpAnimation;
                                animator.PlaySpeed = GameSettings.Singleton.QuickStandAnimationSpeedMultiplier;
                            }
                            else
                            {
                                PlayAnimation( "KnockdownGetup", false, GameSettings.Singleton.QuickStandAnimationSpeedMultiplier );
                            }
                        }
                        else if ( IsMutationApplied )
                        {
                            // Mutation animations are considered separately from the regular animations. Basically, the
                            // Animator we refer to here will control the mutation animations, so play the get down from
                            // there. It carries over the direction from the Animator, so we don't have to worry about
                            // the complicated horizontalFlipped checks!
                            animator.CurrentAnimationName = _mutation.Info.DownAnimation;
                        }
                        else
                        {
                            PlayAnimation( "KnockdownDown", false, 1.0f );
                        }

                        // Start off the state by checking if we have an attack to jump into.
                        SetupCheckHeavyAttack();
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        var animator = IsMutationApplied ? _mutation.Animator : Animator;

                        // Do sprint checks.
                        StartSprintCheck();
                        var isDirectionPressed = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck( delta, isDirectionPressed );

                        UpdateHowToPlayHurtReactionDelay( delta );

                        if ( ShouldWakeUpRoll() )
                        {
                            StartWakeUpRoll();
                            // Returning instead of breaking also skips the _mutation.OnStateGetUp
                            // call at the end of the method for this update, so the wake-up roll
                            // takes over without the mutation hook seeing this frame.
                            return;
                        }
                        else if ( ShouldQuickStand() )
                        {
                            StartQuickStand();
                        }
                        else if ( animator != null && animator.Finished )
                        {
                            // When the down animation finishes, the get-up starts. Any other
                            // finished animation means the get-up itself has ended.
                            if ( string.Equals( animator.CurrentAnimationName, IsMutationApplied ? _mutation.Info.DownAnimation : "KnockdownDown", StringComparison.InvariantCultureIgnoreCase ) )
                            {
                                if ( IsMutationApplied )
                                {
                                    // Mutation animations are considered separately from the regular animations, so play
                                    // the get up from there. It carries over the direction from the Animator, so we
                                    // don't have to worry about the complicated horizontalFlipped checks!
                                    animator.CurrentAnimationName = _mutation.Info.GetUpAnimation;
                                    animator.PlaySpeed = _isDoingQuickStand ? GameSettings.Singleton.QuickStandAnimationSpeedMultiplier : 1.0f;
                                }
                                else
                                {
                                    PlayAnimation( "KnockdownGetup", false, _isDoingQuickStand ? GameSettings.Singleton.QuickStandAnimationSpeedMultiplier : 1.0f );
                                }
                            }
                            else if ( !CheckHeavyAttack( delta ) && !DoSprintCheck( isDirectionPressed ) )
                            {
                                // No attack or sprint happened, we perform normal exit from KnockdownGetup: return to normal movement states.
                                SelectMovementState( true );
                            }
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    {
                        // Set up our invulnerability.
                        _damageTaker.IsInvulnerable = true;
                        _invulnerabilityTimer = GameSettings.Singleton.PlayerGetUpInvulnerabilityDuration;
                    }
                    break;
            }

            // The mutation hook runs after every step of this state, Exit included, except where
            // Update returns early.
            if ( IsMutationApplied )
            {
                _mutation.OnStateGetUp( stateStep, delta );
            }
        }

        /// <summary>
        /// Backflip state, run when the player presses the jump button again while already mid-air.
        /// </summary>
        /// <param name="stateStep"></param>
        /// <param name="delta"></param>
        public virtual void StateBackflip( FSM.StateStep stateStep, float delta )
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:
                    {
                        // Set our speeds up unless we do an Aerial Backflip.
                        if ( HasAuthority )
                        {
                            // An aerial backflip that starts in the air keeps its current
                            // momentum. Only the authoritative instance sets the speeds.
                            if ( !CanAerialBackflip || OnGround )
                            {
                                BodyComponent.Displacement.Speed = Vector3.Zero;
                                // X max speed is set against the facing. With HorizontalValue 1 it
                                // becomes -BackflipSpeed, and speed builds toward it from zero at
                                // BackflipAcceleration.
                                BodyComponent.Displacement.MaxSpeed = new Vector3( GameSettings.Singleton.BackflipSpeed * -HorizontalValue, 0.0f, GravityMaxSpeed );
                                BodyComponent.Displacement.Acceleration = new Vector3( GameSettings.Singleton.BackflipAcceleration, 0.0f, GravityAcceleration );
                            }
                        }

                        PlayAnimation( "Backflip", false );

                        // Backflip dust.
                        if ( VehicleType == VehicleType.None )
                        {
                            var dust = (FX) GameObjectPoolManager.Singleton.SpawnObject(
                                GameSettings.Singleton.EnvironmentalVFXPath,
                                new Vector3( Position.X, Position.Y - 0.1f, Position.Z ),
                                false,
                                false,
                                true );
                            dust.PlayAnimation( "Backflipdust", false );

                            dust.HorizontalFlipped = HorizontalFlipped;
                        }

                        // Both homing slots are cleared before new targets are picked, so a kick
                        // never aims at a target left over from an earlier backflip.
                        for ( var i = 0; i < 2; ++i )
                        {
                            _homingTimer[i] = null;
                            _homingTarget[i] = null;
                            _homingSpeedY[i] = 0.0f;
                            _replicateHomingData[i] = false;
                        }

                        // Targets are picked when the backflip starts and used later by the kicks.
                        // The super target is set up only for characters that have a super flying
                        // kick.
                        SetupHomingTarget( _flyingKickAttack, HomingDataType.Normal );
                        if ( _superFlyingKickAttack != null )
                        {
                            SetupHomingTarget( _superFlyingKickAttack, HomingDataType.Super );
                        }

                        //Handle vehicle sparks
                        SpawnVehicleSparkFX( HorizontalFlipped ? VehicleSparkType.Sprint : VehicleSparkType.HardBrake, VehicleSparkPhase.Start );
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        StartSprintCheck();
                        var isDirectionPressed = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck( delta, isDirectionPressed );

                        if ( ShouldAttack() )
                        {
                            if ( IsMutationApplied )
                            {
                                StartMutationAttack( _mutation.StandardAttack );
                                return;
                            }
                            else
                            {
                                // In the air, the dive kick is used if an aerial backflip is
                                // allowed or the jump is above DiveKickMinHeight. Otherwise,
                                // including low in the air, it falls through to the flying kick.
                                if ( !OnGround && ( CanAerialBackflip || CurrentJumpHeight > DiveKickMinHeight ) )
                                {
                                    if ( TryStartAttack( _diveKickAttack ) )
                                    {
                                        _fsm.ChangeState( (byte)PlayerStates.DiveKick );
                                    }
                                }
                                else if ( TryStartAttack( _flyingKickAttack ) )
                                {
                                    _fsm.ChangeState( (byte)PlayerStates.FlyingKick );
                                }
                            }
                        }
                        else if ( ShouldSpecialAttack() )
                        {
                            // Once this branch is taken, a locked air special does nothing. There
                            // is no fallback to the super flying kick.
                            if ( CanAerialBackflip && !OnGround && CurrentJumpHeight > SuperDiveKickMinHeight )
                            {
                                if ( _hasUnlockedSpecialAttackAir && TryStartAttack( _superDiveKickAttack ) )
                                {
                                    _fsm.ChangeState( (byte)PlayerStates.SuperDiveKick );
                                }
                            }
                            else
                            {
                                // The super flying kick needs the dodge special unlocked, unless
                                // HowToPlay is active.
                                if ( ( _hasUnlockedSpecialAttackDodge || HowToPlayActive ) && TryStartAttack( _superFlyingKickAttack ) )
                                {
                                    _fsm.ChangeState( (byte)PlayerStates.SuperFlyingKick );
                                }
                            }
                        }
                        else if ( ShouldTaunt() )
                        {
                            if ( CanUseRadicalMode )
                            {
                                _fsm.ChangeState( (byte)PlayerStates.RadicalModeStart );
                            }
                        }
                        else if ( !CanAerialBackflip && !OnGround )
                        {
                            _fsm.ChangeState( (byte)PlayerStates.Fall );
                        }
                        else if ( Animator.Finished )
                        {
                            if ( CanAerialBackflip && !OnGround )
                            {
                                // The Z max speed is restored to gravity before falling, since the
                                // Enter step may have kept the aerial momentum's limits.
                                BodyComponent.Displacement.MaxSpeed = ParisMath.WithZ( BodyComponent.Displacement.MaxSpeed, GravityMaxSpeed );
                                _fsm.ChangeState( (byte)PlayerStates.Fall );
                            }
                            else if ( !DoSprintCheck( isDirectionPressed ) )
                            {
                                SelectMovementState( true );
                            }
                        }

                        // Loop sparks are spawned only while still in this state. Exit spawns the
                        // End phase instead.
                        if ( !_fsm.HasChanged )
                        {
                            //Handle vehicle sparks
                            SpawnVehicleSparkFX( HorizontalFlipped ? VehicleSparkType.Sprint : VehicleSparkType.HardBrake, VehicleSparkPhase.Loop );
                        }
                    }
                    break;

                case FSM.StateStep.PostTick:
                    {
                        // Runs in FinalUpdate, after this frame's movement has been applied.
                        PreventPitFalloff();
                    }
                    break;

                case FSM.StateStep.Destructor:
                    {
                        //Handle vehicle sparks
                        SpawnVehicleSparkFX( HorizontalFlipped ? VehicleSparkType.Sprint : VehicleSparkType.HardBrake, VehicleSparkPhase.End );
                    }
                    break;
            }
        }

        /// <summary>
        /// Flying kick state.
        /// </summary>
        /// <param name="stateStep">Current step state.</param>
        /// <param name="delta">Elapsed time.</param>
        protected virtual void StateFlyingKick( FSM.StateStep stateStep, float delta )
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:
                    {
                        // Start the attack.
                        SetupCheckHeavyAttack();
                        CurrentPlayerAttack = _flyingKickAttack;

                        // Only use Z motion during flying kick startup.
                        BodyComponent.Displacement.MaxSpeed *= Vector3.UnitZ;
                        BodyComponent.Displacement.Acceleration = new Vector3( CurrentWalkAcceleration, 0.0f );

                        PlayAnimation( "FlyingkickStartup", false );

                        // Coming from RoundOff, the facing is turned around first. Any horizontal
                        // direction input below then overrides it.
                        if ( _fsm.PreviousState == (byte)PlayerStates.RoundOff )
                        {
                            HorizontalFlipped = !HorizontalFlipped;
                        }

                        // Flip off of direction input. We can't use HorizontalValue since that's based off of player
                        // position change, and we may have stopped (after the backflips up to the enemy).
                        var direction = GetDirection();
                        if ( direction.X != 0 )
                        {
                            HorizontalFlipped = direction.X < 0.0f;
                        }

                        //Handle vehicle sparks
                        SpawnVehicleSparkFX( HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start );
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        TimeInAir += delta;

                        // Do the sprint checks.
                        StartSprintCheck();
                        var isInputDown = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck( delta, isInputDown );

                        bool isAttacking = false;
                        if ( _currentAttackState != AttackStates.None )
                        {
                            // Update the attack.
                            isAttacking = UpdateAttack( delta );

                            if ( HasAuthority )
                            {
                                var isHit = _currentAttackDamageInfo?.HasHit ?? false;

                                if ( CheckHeavyAttack( delta ) )
                                {
                                    // A heavy attack started from a kick that has already hit is
                                    // forced to full charge.
                                    _forceHeavyAttackFullyCharged = isHit;
                                    break;
                                }
                                else if ( CheckSpecialAttack() || CheckRadicalMode() )
                                {
                                    break;
                                }

                                var isCancelable = CurrentPlayerAttack.IsCancelable;
                                // A combo cancel needs a landed hit, no freeze, and being on the
                                // ground.
                                var hasCombo = HasAuthority && isHit && !IsFrozen && IsOnGround;
                                var isDoingValidAttack = ( _currentAttackState == AttackStates.Delivery || _currentAttackState == AttackStates.Recovery ) && hasCombo && ShouldAttack();

                                // Cancel the animation to jump into attack.
                                if ( isCancelable && isDoingValidAttack )
                                {
                                    var direction = GetDirection();
                                    var hasHorizontalInput = direction.X != 0;
                                    var attack = hasHorizontalInput ? _movingAttack : _stationaryAttack;

                                    if ( TryStartAttack( attack ) )
                                    {
                                        CheckChangeDirection();
                                        _fsm.ChangeState( (byte)(hasHorizontalInput ? 11 : 6) );
                                    }
                                    // The break also skips the movement code below on this frame,
                                    // even when the attack fails to start.
                                    break;
                                }
                            }
                        }

                        // Movement.
                        if ( Animator.Finished && Animator.CurrentAnimationName == "FlyingkickStartup" )
                        {
                            // The impulse is aimed at the normal homing target chosen when the
                            // backflip started. It runs only once, on the frame the startup
                            // animation finishes.
                            var impulse = StartAttackAndAimAtHomingTarget( HomingDataType.Normal, FlyingKickImpulse.Speed );
                            BodyComponent.Displacement.Speed = impulse * FlyingKickImpulse.Speed;
                            // A zero max speed with the deceleration as acceleration winds the
                            // burst down until X speed reaches 0, which the recovery check below
                            // waits for.
                            BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
                            BodyComponent.Displacement.Acceleration = Vector3.One * FlyingKickImpulse.Deceleration;

                            // Spawn a trail from our ground position.
                            if ( VehicleType == VehicleType.None )
                            {
                                var dust = (FX) GameObjectPoolManager.Singleton.SpawnObject(
                                    GameSettings.Singleton.EnvironmentalVFXPath,
                                    new Vector3( Position.X, Position.Y + 0.1f, Position.Z ),
                                    false,
                                    false,
                                    true );
                                dust.PlayAnimation( "Slideattackdust", false );

                                dust.HorizontalFlipped = HorizontalFlipped;
                            }
                        }

                        // Recovering from burst (animation is playing, but we've stopped moving)
                        if ( Animator.CurrentAnimationName == "FlyingkickLoop" && BodyComponent.Displacement.Speed.X == 0.0f )
                        {
                            // While frozen, the recovery is held back and the loop keeps playing.
                            if ( !IsFrozen )
                            {
                                PlayAnimation( "FlyingkickRecovery", false );
                                _currentAttackState = AttackStates.Recovery;
                            }
                        }
                        else if ( Animator.CurrentAnimationName == "FlyingkickRecovery" )
                        {
                            // Recovery brings back walk acceleration and gravity with no
                            // horizontal max speed, so the player slides to a stop.
                            BodyComponent.Displacement.Acceleration = new Vector3( CurrentWalkAcceleration, GravityAcceleration );
                            BodyComponent.Displacement.MaxSpeed = new Vector3( 0.0f, 0.0f, GravityMaxSpeed );
                        }

                        if ( isAttacking )
                        {
                            if ( IsOnGround )
                            {
                                // Landed mid-attack, return to the normal "land from fall" handling.
                                if ( !DoSprintCheck( isInputDown ) )
                                {
                                    SelectMovementState( true );
                                }
                                else
                                {
                                    _fsm.ChangeState( (byte)PlayerStates.Fall );
                                }
                            }
                        }
                        else if ( _fsm.HasChanged == false )
                        {
                            //Handle vehicle sparks
                            SpawnVehicleSparkFX( HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop );
                        }
                    }
                    break;

                case FSM.StateStep.PostTick:
                    {
                        // Runs in FinalUpdate, after this frame's movement has been applied.
                        PreventPitFalloff();
                    }
                    break;

                case FSM.StateStep.Destructor:
                    {
                        //Handle vehicle sparks
                        SpawnVehicleSparkFX( HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End );

                        // StopAttack is told whether the next state is an attack state.
                        StopAttack( IsNextStateAnAttackState );
                    }
                    break;
            }
        }

        /// <summary>
        /// Super flying kick state, overridden by character classes.
        /// </summary>
        /// <param name="stateStep">Current step state.</param>
        /// <param name="delta">Elapsed time.</param>
        protected virtual void StateSuperFlyingKick( FSM.StateStep stateStep, float delta )
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:
                    {
                        // Character classes are expected to override this state.
                        Fail.Throw( "Not implemented." );
                    }
                    break;
            }
        }

        /// <summary>
        /// Flying guillotine state.
        /// Usage: Jump, Attack while in the air.
        /// </summary>
        /// <param name="stateStep">Current step state.</param>
        /// <param name="delta">Elapsed time.</param>
        public void StateFlyingGuillotine( FSM.StateStep stateStep, float delta )
        {
            switch ( stateStep )
            {
                case FSM.StateStep.Constructor:
                    {
                        // Start the attack.
                        CurrentPlayerAttack = _flyingGuillotineAttack;
                        StartAttack( CurrentPlayerAttack );

                        // Determine the direction: If we have no target, fly on the current flip. If we do have a
                        // target, then aim towards it.
                        Vector3 direction;
                        // With no target the kick flies straight along the facing. With a target
                        // it also angles in Y. For example, HomingLength 2, facing +1 and a target
                        // 1 unit off in Y normalize (2, 1, 0) to about (0.894, 0.447, 0).
                        if ( _homingTarget[0] == null )
                        {
                            direction = Vector3.UnitX * HorizontalValue;
                        }
                        else
                        {
                            var towardsTarget = new Vector3( CurrentAttack.HomingLength * HorizontalValue, _homingTarget[0].Position.Y - Position.Y, 0.0f );
                            direction = ParisMath.NormalizedOrZero( towardsTarget );
                        }

                        // Speed is the attack's displacement speed scaled per axis by the
                        // direction. Max speed matches it, with the gravity limit on Z.
                        BodyComponent.Displacement.Speed = CurrentPlayerAttack.Displacement.Speed * direction;
                        BodyComponent.Displacement.MaxSpeed = ParisMath.WithZ( BodyComponent.Displacement.Speed, GravityMaxSpeed );
                        // Only Z acceleration is set, so horizontal speed stays fixed until
                        // landing.
                        BodyComponent.Displacement.Acceleration = new Vector3( 0, 0, FlyingGuillotineGravityAcceleration );

                        SetupCheckHeavyAttack();
                    }
                    break;

                case FSM.StateStep.Tick:
                    {
                        TimeInAir += delta;

                        // We take priority over any other inputs (heavy/specials/sprint/radical), so run the attack
                        // first.
                        UpdateAttack( delta );

                        // Continue to do the sprint checks.
                        StartSprintCheck();
                        var isInputDown = GetDirection() != Vector2.Zero;
                        UpdateSprintCheck( delta, isInputDown );

                        // Launched style: Transition to the "burst" graphics and begin movement as we land.
                        if ( IsOnGround && Animator.CurrentAnimationName == "FlyingguillotineLoop" )
                        {
                            BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
                            BodyComponent.Displacement.Acceleration = new Vector3( CurrentWalkAcceleration, GravityAcceleration );

                            PlayAnimation( "FlyingguillotineRecovery", false );
                            _currentAttackState = AttackStates.Recovery;

                            // Kick up dust from our ground position.
                            if ( VehicleType == VehicleType.None )
                            {
                                var dust = (FX) GameObjectPoolManager.Singleton.SpawnObject(
                                    GameSettings.Singleton.EnvironmentalVFXPath,
                                    new Vector3( Position.X, Position.Y - 0.1f, Position.Z ),
                                    false,
                                    false,
                                    true );
                                dust.PlayAnimation( "DustJumpLanding", false );

                                dust.HorizontalFlipped = HorizontalFlipped;
                            }
                        }
                        // Check to exit to normal states when we've done our burst animation.
                        else if ( Animator.Finished && Animator.CurrentAnimationName == "FlyingguillotineRecovery" )
                        {
                            if ( !DoSprintCheck( isInputDown ) )
                            {
                                SelectMovementState( true );
                            }
                        }

                        // We don't care whether we're still "technically" mid-attack state-wise (animation) because we don't
                        // return control to the player until we're back to the ground state.
                        if ( !CheckHeavyAttack( delta ) && !CheckSpecialAttack() )
                        {
                            CheckRadicalMode();
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    {
                        StopAttack();
                    }
                    break;
            }
        }
    }
}
