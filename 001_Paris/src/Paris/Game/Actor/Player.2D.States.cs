/*
 * Holds the Player's finite-state-machine handlers for the rising kick, whirlwind attack, hurt,
 * electrocuted and special-grab reactions. Each handler is called with a StateStep: Constructor
 * sets up physics, animation and effects on entry, Tick polls timers, animations and input to pick
 * the next state through _fsm.ChangeState or SelectMovementState, and Destructor undoes what the
 * entry set. Several handlers reuse the same fields, such as _localTimer, _specialGrabInstigator
 * and _wasStateInterrupted, so each state resets the ones it relies on when it starts. In the grab
 * reactions, damage results are acted on only when HasAuthority is true.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.FSM;
using System;

namespace Paris.Game.Actor {
  #region Player
  public partial class Player : Character, IPlayer, ITrigger3DActivator, IHealthBlink {
    #region Player State: Rising Kick
    /// <summary>
    /// Launches an upward kick whose vertical speed is chosen to reach a fixed height, then follows
    /// an Ascending, Apex, Descending, Landing animation chain and allows attack cancels once the
    /// attack is in recovery.
    /// </summary>
    public virtual void StateRisingKick(FSM.StateStep stateStep, float deltaTime) {
      switch(stateStep) {
        case FSM.StateStep.Constructor:
          SetupCheckHeavyAttack();

          CurrentPlayerAttack = _risingKickAttack;
          StartAttack(CurrentPlayerAttack, HomingDataType.Normal, true);

          HeightmapInfo heightInfo = Scene.Playfield.GetHeightAtPos(Position2D, true);
          float ground = heightInfo.Height;
          // Over a pit, unless the body is already inside it, the height is measured from
          // PitDetectionHeight instead of the floor height.
          if(heightInfo.Flag.HasFlag(PlayfieldFlag.PIT) && !BodyComponent.IsInsidePit)
            ground = heightInfo.PitDetectionHeight;

          // Remaining height to climb: the target height minus how far above ground the player
          // already is; e.g. a target of 3 with the feet 1 above ground leaves 2.
          float risingKickGroundHeight = GameSettings.Singleton.RisingKickHeight - (Position.Z - ground);
          // Already at or above the target would give zero or a negative height and a zero or
          // invalid square root, so the height is clamped to 1 to keep the kick rising.
          if(risingKickGroundHeight <= 0)
            risingKickGroundHeight = 1f;
          var speedForce = RisingKickVerticalAcceleration;
          // Initial vertical speed from v = sqrt(2·a·h); with a = 16 and h = 2 this is sqrt(64) =
          // 8.
          var speedSqrt = MathF.Sqrt(2 * speedForce * risingKickGroundHeight);

          BodyComponent.Displacement.Speed = new Vector3(GameSettings.Singleton.RisingKickHorizontalImpulse.Speed * HorizontalValue, 0, speedSqrt);
          BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
          // The horizontal impulse slows by its configured deceleration, while the vertical axis
          // uses the rising-kick acceleration until the apex switch further down.
          BodyComponent.Displacement.Acceleration = new Vector3(GameSettings.Singleton.RisingKickHorizontalImpulse.Deceleration, 0, speedForce);
          _hasDoneAerialRisingKick = _isFullJump;
          break;
        case FSM.StateStep.Tick:
          TimeInAir += deltaTime;

          UpdateAttack(deltaTime, HomingDataType.Normal);

          StartSprintCheck();
          bool hasDirection = GetDirection() != Vector2.Zero;
          UpdateSprintCheck(deltaTime, hasDirection);

          // Advances the animation chain; when the landing animation ends the state is left for
          // sprint or movement and the rest of the tick is skipped.
          if(Animator.Finished) {
            if(Animator.CurrentAnimationName == "RisingkickAscending") {
              PlayAnimation("RisingkickAscendingLoop");
            } else if(Animator.CurrentAnimationName == "RisingkickApex") {
              PlayAnimation("RisingkickDescending");
            } else if(Animator.CurrentAnimationName == "RisingkickLanding") {
              if(!DoSprintCheck(hasDirection)) {
                SelectMovementState(true);
              }
              break;
            }
          }

          // A special attack input during recovery, with the air special unlocked, cancels into
          // the super dive kick; TryStartAttack runs last, so it is only attempted when the other
          // checks already pass.
          if(_currentAttackState == AttackStates.Recovery && ShouldSpecialAttack(false) && _hasUnlockedSpecialAttackAir && TryStartAttack(_superDiveKickAttack)) {
            _fsm.ChangeState((byte)PlayerStates.SuperDiveKick);
            break;
          }

          // When a heavy, special or radical-mode check takes over, the tick returns at once so
          // none of the checks below run.
          if(CheckHeavyAttack(deltaTime, false, false) || CheckSpecialAttack(false) || CheckRadicalMode(false))
            return;

          // A normal attack during recovery picks the first available option: the mutation's dive,
          // air or standard attack, else an aerial attack when a double jump remains, else a dive
          // kick.
          if(_currentAttackState == AttackStates.Recovery && ShouldAttack()) {
            if(IsMutationApplied) {
              StartMutationAttack(_mutation.DiveAttack ?? _mutation.StandardAirAttack ?? _mutation.StandardAttack);
              return;
            } else if(CanDoubleJump) {
              if(TryStartAttack(_aerialAttack)) {
                CheckChangeDirection();
                _fsm.ChangeState((byte)PlayerStates.AerialAttack);

                break;
              }
            } else if(TryStartAttack(_diveKickAttack)) {
              CheckChangeDirection();
              _fsm.ChangeState((byte)PlayerStates.DiveKick);

              break;
            }
          }

          // When upward speed drops below 25 during the ascending loop, normal jump gravity is
          // restored and the apex plays; setting recovery here is what opens the cancel windows
          // above on later ticks.
          if(BodyComponent.Displacement.Speed.Z < 25 && Animator.CurrentAnimationName == "RisingkickAscendingLoop") {
            var maxVelocity = BodyComponent.Displacement.MaxSpeed;
            maxVelocity.Z = GravityMaxSpeed;
            BodyComponent.Displacement.MaxSpeed = maxVelocity;
            var acceleration = BodyComponent.Displacement.Acceleration;
            acceleration.Z = JumpGravityAcceleration;
            BodyComponent.Displacement.Acceleration = acceleration;

            PlayAnimation("RisingkickApex");
            _currentAttackState = AttackStates.Recovery;
          }

          // Landing is only handled once the descending animation is playing, which keeps the
          // first grounded ticks of the launch from counting as a landing.
          if(IsOnGround) {
            if(Animator.CurrentAnimationName == "RisingkickDescending") {
              BodyComponent.Displacement.Speed = Vector3.Zero;
              BodyComponent.Displacement.Acceleration = new Vector3(0, 0, GravityAcceleration);
              BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);

              PlayAnimation("RisingkickLanding");
              // Dust is spawned only outside vehicles, 0.1 lower on Y than the player and mirrored
              // to match the player's facing.
              if(VehicleType == VehicleType.None) {
                FX landingDustEffect = GameObjectPoolManager.Singleton.SpawnObject(
                  GameSettings.Singleton.EnvironmentalVFXPath,
                  new Vector3(Position.X, Position.Y - 0.1f, Position.Z)
                ) as FX;
                landingDustEffect.PlayAnimation("DustJumpLanding");
                landingDustEffect.HorizontalFlipped = HorizontalFlipped;
              }
            } else if(Animator.CurrentAnimationName == "RisingkickLanding") {
              if(!DoSprintCheck(hasDirection))
                CheckIdleInputs(deltaTime, false);
            }
          }
          break;
        case FSM.StateStep.Destructor:
          StopAttack(false);

          // Resets the held-attack timer so a hold measured in this state does not carry into the
          // next one.
          _attackButtonHeldTimer = 0;
          break;
      }
    }
    #endregion
    #region State: Whirlwind Attack
    /// <summary>
    /// Runs the whirlwind spin: the player can keep moving while it lasts, a looping dust effect
    /// follows them after a delay, and the state ends when UpdateAttack reports the attack is over.
    /// </summary>
    public void StateWhirlwindAttack(FSM.StateStep stateStep, float deltaTime) {
      switch(stateStep) {
        case FSM.StateStep.Constructor:
          CurrentPlayerAttack = _whirlwindAttack;
          StartAttack(CurrentPlayerAttack, HomingDataType.Normal, true);

          // Null on entry; set to 0 once the Whirlwind status effect is gone.
          _attackLoopTimer = null;

          FX startFX = GameObjectPoolManager.Singleton.SpawnObject(
            GameSettings.Singleton.WhirlwindAttackBurstStartFX,
            Position + Vector3.UnitY * 0.01f
          ) as FX;
          startFX.PlayAnimation("WhirlwindDustBurstStart");
          startFX.HorizontalFlipped = HorizontalFlipped;
          // Linking the effect to the player makes it follow this object.
          startFX.Link = this;

          // _localTimer counts down the delay before the looping dust appears; the current facing
          // is saved so the exit can restore it.
          _localTimer = GameSettings.Singleton.WhirlwindAttackFXDelay;
          _lastMovementFlip = HorizontalFlipped;

          HandleMovement(false);

          // The special trail starts only when the radical-mode trail is not already running,
          // using the character's trail colour and a copy at 60% of it.
          if(!_radicalModeTrailActive) {
            CharacterInfo characterInfo = CharacterInfo;
            if(characterInfo != null) {
              _trail.Start(new[] { characterInfo.SpecialTrailColor, characterInfo.SpecialTrailColor * 0.6f }, true);
            }
          }
          break;
        case FSM.StateStep.Tick:
          _localTimer -= deltaTime;
          if(_localTimer <= 0) {
            // After the delay, a new loop effect is spawned whenever there is none or the previous
            // one is no longer active, so one is re-spawned if the pooled effect is returned
            // early.
            if(_whirlwindFX == null || !_whirlwindFX.Active) {
              _whirlwindFX = GameObjectPoolManager.Singleton.SpawnObject(
                GameSettings.Singleton.WhirlwindAttackFX,
                Position + Vector3.UnitY * 0.01f
              ) as FX;
              _whirlwindFX.PlayAnimation("WhirlwindDustLoop");
              _whirlwindFX.HorizontalFlipped = HorizontalFlipped;
              _whirlwindFX.Link = this;
            }
          }

          StartSprintCheck();
          bool hasDirection = GetDirection() != Vector2.Zero;
          UpdateSprintCheck(deltaTime, hasDirection);

          // Once the Whirlwind status effect has worn off, the loop effect is switched to its end
          // animation, and only once, since the current animation is checked first.
          if(!HasStatusEffect(StatusEffectTypes.Whirlwind)) {
            _attackLoopTimer = 0f;
            if(_whirlwindFX != null && _whirlwindFX.Active) {
              if(_whirlwindFX?.Animator.CurrentAnimationName != "WhirlwindDustEnd") {
                _whirlwindFX?.PlayAnimation("WhirlwindDustEnd");
              }
            }
          }

          // A true result from UpdateAttack ends the state into sprint or movement; otherwise
          // movement input is applied each tick of the spin.
          if(UpdateAttack(deltaTime, HomingDataType.Normal)) {
            if(!DoSprintCheck(hasDirection))
              SelectMovementState(true);
          } else {
            HandleMovement(false);
          }
          break;
        case FSM.StateStep.Destructor:
          StopAttack(false);

          // Restores the facing saved on entry and ends any looping effect and the trail so they
          // do not outlive the state.
          HorizontalFlipped = _lastMovementFlip;
          if(_whirlwindFX != null && _whirlwindFX.Active) {
            if(_whirlwindFX.Animator.CurrentAnimationName != "WhirlwindDustEnd") {
              _whirlwindFX.PlayAnimation("WhirlwindDustEnd");
            }
          }
          _trail.Stop();
          break;
      }
    }
    #endregion
    #region State Hurt
    /// <summary>
    /// Plays a short hitstun chosen by the hit's direction and damage type, counts down
    /// _hurtDuration while not frozen, and lets escape roll, special attack or taunt cancel the
    /// stun early.
    /// </summary>
    public void StateHurt(FSM.StateStep stateStep, float deltaTime) {
      switch(stateStep) {
        case FSM.StateStep.Constructor:
          BodyComponent.Displacement.Speed = Vector3.Zero;
          BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
          StartNormalHit(false);
          ClearBackBuffer(ActionBackBuffers.Backflip);
          ClearBackBuffer(ActionBackBuffers.SpecialAttack);

          // Coming from the electrocuted reaction only turns toward the instigator; no new
          // animation is chosen and _localTimer keeps the value left by that state.
          if(_fsm.PreviousState == (byte)PlayerStates.ElectrocutedReaction) {
            Face(_currentHitReceivedResult?.Instigator);
          } else if(_currentHitReceivedResult?.Instigator != null) {
            var damageInfoEx = _currentHitReceivedResult.DamageInfo as DamageInfoEx;
            // The hit direction is negated, so a value equal to HorizontalValue means the blow
            // came from the side the player faces and a front hitstun is used; any other value
            // plays the hit-from-behind animation.
            int hitDirection = -_currentHitReceivedResult.GetHitDirection(damageInfoEx.Attack.HitDirectionType);
            _localTimer = _hurtDuration;

            if(hitDirection == HorizontalValue) {
              if(_currentHitReceivedResult.Result == (int)global::Paris.Game.Combat.AttackResultTypeEx.PokeHurt)
                PlayAnimation("HitstunStomachLight");

              // Stomach damage plays the stomach hitstun; any other damage type picks a random
              // hitstun animation.
              if((_currentHitReceivedResult.DamageInfo as DamageInfoEx) is { DamageType: DamageType.Stomach })
                PlayAnimation("HitstunStomach");
              else
                PlayRandomHitstunAnim();
            } else {
              PlayAnimation("HitstunHitfrombehind");
            }

            // A frozen player is paused in place; the Tick below also stops counting down while
            // frozen, so the stun lasts until the freeze ends.
            if(IsFrozen) {
              Paused = true;
            }
          }

          break;
        case FSM.StateStep.Tick:
          UpdateNormalHit(deltaTime);

          StartSprintCheck();
          bool hasDirection = GetDirection() != Vector2.Zero;
          UpdateSprintCheck(deltaTime, hasDirection);

          UpdateHowToPlayHurtReactionDelay(deltaTime);

          if(!IsFrozen) {
            _localTimer -= deltaTime;
            // When the timer runs out the state ends; before that, escape roll, special attack and
            // taunt are checked in that order and only the first that applies is used.
            if(_localTimer <= 0) {
              if(!DoSprintCheck(hasDirection))
                SelectMovementState(true);
            } else {
              if(ShouldEscapeRoll()) {
                StartEscapeRoll();
              } else if(ShouldSpecialAttack(true)) {
                if(IsMutationApplied) {
                  if(TryStartAttack(_mutation.SpecialAttack)) {
                    StartMutationAttack(_mutation.SpecialAttack);
                  }
                } else if(TryStartAttack(_specialAttack)) {
                  _fsm.ChangeState((byte)PlayerStates.SpecialAttack);
                }
              } else if(ShouldTaunt() && CanUseRadicalMode) {
                _fsm.ChangeState((byte)PlayerStates.Taunt);
              }
            }
          }

          break;
        case FSM.StateStep.Destructor:
          StopNormalHit(false);
          break;
      }

      // The mutation's hurt hook runs after every step, including Constructor and Destructor, not
      // only on Tick.
      if(IsMutationApplied) {
        _mutation.OnStateHurt(stateStep, deltaTime);
      }
    }
    #endregion
    #region Electrocuted
    /// <summary>
    /// Loops the electrified hitstun, then plays its end animation before returning to movement, or
    /// goes to KO if the player is knocked out once the loop time is up.
    /// </summary>
    public void StateElectrocutedReaction(FSM.StateStep stateStep, float deltaTime) {
      switch(stateStep) {
        case FSM.StateStep.Constructor:
          // Speed is zeroed only on the ground or while grabbed, so an airborne player keeps their
          // momentum and falls under normal gravity.
          if(OnGround || IsInStateGrabReaction) {
            BodyComponent.Displacement.Speed = Vector3.Zero;
          }
          BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
          BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(GravityAcceleration);
          StartNormalHit(false);

          Face(_currentHitReceivedResult?.Instigator);
          PlayAnimation("HitstunElectrifiedLoop");
          AudioManager.Singleton.PlaySound(StartElectrifiedReactionSound);
          if(!IsKO) {
            // The loop time leaves room for the end animation inside the hurt duration; e.g. a 1.0
            // duration with a 0.3 end animation loops for 0.7. When KO, _localTimer is not set
            // here.
            _localTimer = _hurtDuration - Animator.GetAnimationDuration(Animator.GetAnimationByName("HitstunElectrifiedEnd"));
          }
          if(IsFrozen) {
            Paused = true;
          }

          ClearBackBuffer(ActionBackBuffers.Backflip);
          ClearBackBuffer(ActionBackBuffers.SpecialAttack);
          _isSprintJump = false;
          _isSuperJump = false;
          break;
        case FSM.StateStep.Tick:
          // Grounded vertical speed is cleared each tick so the body settles instead of carrying
          // leftover fall speed.
          if(IsOnGround) {
            BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(0);
          }

          UpdateNormalHit(deltaTime);

          bool hasDirection = GetDirection() != Vector2.Zero;
          // A knocked-out player gets no sprint check.
          if(!IsKO) {
            StartSprintCheck();
            UpdateSprintCheck(deltaTime, hasDirection);
          }

          UpdateHowToPlayHurtReactionDelay(deltaTime);
          if(IsFrozen)
            break;
          _localTimer -= deltaTime;
          // After the loop time: if the end animation is not yet playing, go to KO or start it;
          // once it finishes, leave the state; while it plays, a player who is not KO may cancel
          // it. Cancels are only possible during the end animation.
          if(_localTimer <= 0) {
            if(Animator.CurrentAnimationName != "HitstunElectrifiedEnd") {
              if(IsKO) {
                _fsm.ChangeState((byte)PlayerStates.KO);
              } else {
                PlayAnimation("HitstunElectrifiedEnd");
              }
            } else if(Animator.Finished) {
              if(!DoSprintCheck(hasDirection))
                SelectMovementState(true);
            } else if(!IsKO) {
              if(ShouldEscapeRoll()) {
                StartEscapeRoll();
              } else if(ShouldSpecialAttack(true)) {
                // If the mutation's special attack cannot start, the regular special attack is
                // tried instead.
                if(IsMutationApplied && TryStartAttack(_mutation.SpecialAttack)) {
                  StartMutationAttack(_mutation.SpecialAttack);
                } else if(TryStartAttack(_specialAttack)) {
                  _fsm.ChangeState((byte)PlayerStates.SpecialAttack);
                }
              } else if(ShouldTaunt() && CanUseRadicalMode) {
                _fsm.ChangeState((byte)PlayerStates.Taunt);
              }
            }
          }
          break;
        case FSM.StateStep.Destructor:
          StopNormalHit(false);
          break;
      }
    }
    #endregion
    #region Grabbed
    #region Lasso
    /// <summary>
    /// Held by a lasso: recurring damage runs for the grab, a mash or hold prompt is shown
    /// depending on the escape setting, and the state ends on KO or when the player breaks free.
    /// </summary>
    public void StateLassoGrabReaction(FSM.StateStep stateStep, float deltaTime) {
      switch(stateStep) {
        case FSM.StateStep.Constructor:
          StartGrabReactionRecurringDamage(Character.GrabType.RoadkillRodneyLassoGrab, true);
          PlayAnimation("HeldLasso");
          AudioManager.Singleton.PlaySound(StartLassoGrabSound);
          _specialGrabInstigator = _grabInstigator as ISpecialGrabInstigator;

          // The destructor tells the instigator about the interruption only while this flag is
          // true and the instigator's object is still active.
          _wasStateInterrupted = true;
          _buttonMashAnim.Play(SettingsSaveGame.StaticGrabEscapeType ? "Buttonmash" : "Buttonhold");
          break;
        case FSM.StateStep.Tick:
          UpdateGrabReaction(deltaTime, false);
          // Only the authority acts on the recurring-damage result: KO moves to the KO state, and
          // a player escape returns to movement.
          if(HasAuthority) {
            var result = UpdateGrabReactionRecurringDamage(deltaTime);
            if(result == GrabReactionRecurringDamageResult.KO) {
              _fsm.ChangeState((byte)PlayerStates.KO);
            } else if(result == GrabReactionRecurringDamageResult.EndedByPlayer) {
              SelectMovementState(true);
            }
          }
          break;
        case FSM.StateStep.Destructor:
          _buttonMashAnim.Visible = false;
          // A player leaving the game still notifies the instigator even without authority, so the
          // grab is ended on its side too.
          if(HasAuthority || IsLeavingGame) {
            if(_wasStateInterrupted && _specialGrabInstigator != null && _specialGrabInstigator.GameObject.Active) {
              _specialGrabInstigator.OnSpecialGrabVictimInterrupt(this);
            }
          }
          _specialGrabInstigator = null;
          EndGrabReactionRecurringDamage();
          break;
      }
    }
    #endregion
    #region Whip
    /// <summary>
    /// Same flow as the lasso reaction, with the foot-whip grab type and the player lined up with
    /// the instigator's feet.
    /// </summary>
    public void StateWhipGrabReaction(FSM.StateStep stateStep, float deltaTime) {
      switch(stateStep) {
        case FSM.StateStep.Constructor:
          StartGrabReactionRecurringDamage(Character.GrabType.FootWhipGrab, true);
          PlayAnimation("HeldLasso");
          AudioManager.Singleton.PlaySound(StartLassoGrabSound);
          _specialGrabInstigator = _grabInstigator as ISpecialGrabInstigator;

          // Attach the player on the grab instigator's feet for the duration of the grab.
          if(_grabInstigator is not null) {
            // Takes the instigator's Y plus 0.001, keeping the player's X and Z.
            Position = Position.WithY(_grabInstigator.Position.Y + 0.001f);
          }

          _wasStateInterrupted = true;
          _buttonMashAnim.Play(SettingsSaveGame.StaticGrabEscapeType ? "Buttonmash" : "Buttonhold");
          break;
        case FSM.StateStep.Tick:
          UpdateGrabReaction(deltaTime, false);
          if(HasAuthority) {
            var result = UpdateGrabReactionRecurringDamage(deltaTime);
            if(result == GrabReactionRecurringDamageResult.KO) {
              _fsm.ChangeState((byte)PlayerStates.KO);
            } else if(result == GrabReactionRecurringDamageResult.EndedByPlayer) {
              SelectMovementState(true);
            }
          }
          break;
        case FSM.StateStep.Destructor:
          _buttonMashAnim.Visible = false;
          if(HasAuthority || IsLeavingGame) {
            if(_wasStateInterrupted && _specialGrabInstigator != null && _specialGrabInstigator.GameObject.Active) {
              _specialGrabInstigator.OnSpecialGrabVictimInterrupt(this);
            }
          }
          _specialGrabInstigator = null;
          EndGrabReactionRecurringDamage();
          break;
      }
    }
    #endregion
    #region Small Bite
    /// <summary>
    /// Held by a small bite: recurring damage with the grab type stored in _smallBiteGrabType,
    /// ended on KO or escape, followed by a cooldown before the next small bite.
    /// </summary>
    public void StateSmallBiteGrabReaction(FSM.StateStep stateStep, float deltaTime) {
      switch(stateStep) {
        case FSM.StateStep.Constructor:
          StartGrabReactionRecurringDamage(_smallBiteGrabType, false);
          PlayAnimation("GrabbedMauser");

          _specialGrabInstigator = _grabInstigator as ISpecialGrabInstigator;

          _wasStateInterrupted = true;
          _buttonMashAnim.Play(SettingsSaveGame.StaticGrabEscapeType ? "Buttonmash" : "Buttonhold");
          break;
        case FSM.StateStep.Tick:
          // Unlike the other grab reactions, UpdateGrabReaction is called with true here.
          UpdateGrabReaction(deltaTime, true);
          if(HasAuthority) {
            var result = UpdateGrabReactionRecurringDamage(deltaTime);
            if(result == GrabReactionRecurringDamageResult.KO) {
              _fsm.ChangeState((byte)PlayerStates.KO);
            } else if(result == GrabReactionRecurringDamageResult.EndedByPlayer) {
              SelectMovementState(true);
            }
          }
          break;
        case FSM.StateStep.Destructor:
          _buttonMashAnim.Visible = false;

          // The exit position is the player's position plus the animation's first anchor point,
          // turned to 3D and mirrored for facing.
          Vector2 anchorPos = Animator.GetAnchorPoint(0, false); // @Animation: AnchorPointOffset
          SmallBiteEndGrabPosition = Position + ParisMath.InvertFacing(ParisMath.To3D(anchorPos), IsFacingRight);

          // Here the instigator is notified whether or not _wasStateInterrupted is set.
          if(HasAuthority || IsLeavingGame) {
            if(_specialGrabInstigator != null && _specialGrabInstigator.GameObject.Active) {
              _specialGrabInstigator.OnSpecialGrabVictimInterrupt(this);
            }
          }
          _specialGrabInstigator = null;
          EndGrabReactionRecurringDamage();

          // Clears the stored grab type and starts the small-bite cooldown from the game settings.
          _smallBiteGrabType = Character.GrabType.None;
          _smallBiteGrabTimer = GameSettings.Singleton.PlayerSmallBiteGrabCooldown;
          break;
      }
    }
    #endregion
    #region Big Bite
    /// <summary>
    /// Held in a large mouth: the player is made unhurtable, has their body and collisions
    /// disabled, is pinned to the instigator's anchor point each tick, and takes damage on a fixed
    /// delay; the state ends after 5 seconds, on KO, or when the player escapes.
    /// </summary>
    public void StateBigBiteGrabReaction(FSM.StateStep stateStep, float deltaTime) {
      switch(stateStep) {
        case FSM.StateStep.Constructor:
          StartGrabReactionRecurringDamage(Character.GrabType.BigBite, true);
          PlayAnimation("GrabbedMothermauserStart");
          CanBeHurt = false;

          _specialGrabInstigator = _grabInstigator as ISpecialGrabInstigator;

          // Attach the player on the grab instigator's mouth for the duration of the grab.
          if(_grabInstigator is not null) {
            var grabAnchorPos = _grabInstigator.Animator.GetAnchorPoint(0, false);
            // Places the player at the instigator's first anchor point mirrored for facing, nudged
            // 0.001 on Y, and turned to face the instigator.
            Position = _grabInstigator.Position + ParisMath.InvertFacing(ParisMath.To3D(grabAnchorPos), IsFacingRight) + Vector3.UnitY * 0.001f;
            HorizontalFlipped = !_grabInstigator.HorizontalFlipped;
          }

          _wasStateInterrupted = true;
          _buttonMashAnim.Play(SettingsSaveGame.StaticGrabEscapeType ? "Buttonmash" : "Buttonhold");
          _localTimer = 5f;
          // Disabling the body and invalidating it in the collision manager removes the player
          // from collisions while held.
          BodyComponent.Enabled = false;
          Scene2d.Active.CollisionManager.InvalidateGameObject(this);
          Scene2d.Active.CollisionManager.InvalidateRigidBody(BodyComponent);
          break;
        case FSM.StateStep.Tick:
          // If something re-enabled the body during the grab, it is disabled and invalidated
          // again.
          if(BodyComponent.Enabled) {
            BodyComponent.Enabled = false;
            Scene2d.Active.CollisionManager.InvalidateGameObject(this);
            Scene2d.Active.CollisionManager.InvalidateRigidBody(BodyComponent);
          }

          UpdateGrabReaction(deltaTime, false);

          // The 5-second timer sets an upper limit on the grab; when it expires the player returns
          // to movement.
          _localTimer -= deltaTime;
          if(_localTimer <= 0) {
            SelectMovementState(true);
            break;
          }

          Vector2 anchorPos;
          if(_grabInstigator is not null) {
            anchorPos = _grabInstigator.Animator.GetAnchorPoint(0, false);
            // The position is refreshed every tick so the player follows the instigator's animated
            // anchor.
            Position = _grabInstigator.Position + ParisMath.InvertFacing(ParisMath.To3D(anchorPos), IsFacingRight) + Vector3.UnitY * 0.001f;
          }

          if(Animator.Finished) {
            if(Animator.CurrentAnimationName == "GrabbedMothermauserStart") {
              PlayAnimation("GrabbedMothermauserLoop");
            }
          }

          if(HasAuthority) {
            // Adding the delay instead of resetting keeps overshoot: with a 0.5 delay and the
            // timer at -0.1, the next hit is due in 0.4.
            _recurringDamageTimer -= deltaTime;
            if(_recurringDamageTimer <= 0) {
              _recurringDamageTimer += _recurringDamageDelay;

              // Hurt is allowed only for the duration of this call, so no other source can damage
              // the player during the grab.
              CanBeHurt = true;
              bool isAlive = !IsDead;
              Hurt(_currentHitReceivedResult?.DamageInfo);
              CanBeHurt = false;

              // Liveness is taken before the hit so the KO change happens only when this hit
              // caused the death.
              if(IsDead && isAlive) {
                _fsm.ChangeState((byte)PlayerStates.KO);
                break;
              }
            }

            // Here UpdateGrabReactionRecurringDamage is called with false, and an escape goes
            // through InterruptBigBiteGrab instead of straight to movement.
            var result = UpdateGrabReactionRecurringDamage(deltaTime, false);
            if(result == GrabReactionRecurringDamageResult.KO) {
              _fsm.ChangeState((byte)PlayerStates.KO);
            } else if(result == GrabReactionRecurringDamageResult.EndedByPlayer) {
              InterruptBigBiteGrab();
            }
          }
          break;
        case FSM.StateStep.Destructor:
          _buttonMashAnim.Visible = false;
          // Restores hurtability, the body and its collision entries, then moves the player out of
          // any wall they ended up inside while held.
          CanBeHurt = true;
          BodyComponent.Enabled = true;
          Scene2d.Active.CollisionManager.InvalidateGameObject(this);
          Scene2d.Active.CollisionManager.InvalidateRigidBody(BodyComponent);
          RepositionOutsideWalls(null);

          if(HasAuthority || IsLeavingGame) {
            if(_wasStateInterrupted && _specialGrabInstigator != null && _specialGrabInstigator.GameObject.Active) {
              _specialGrabInstigator.OnSpecialGrabVictimInterrupt(this);
            }
          }
          _specialGrabInstigator = null;
          EndGrabReactionRecurringDamage();
          break;
      }
    }
    #endregion
    #endregion
  }
  #endregion
}
