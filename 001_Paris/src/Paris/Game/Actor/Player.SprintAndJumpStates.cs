/*
 * Implements the player's sprint, jump, fall and land states as handlers that the finite-state
 * machine calls with a StateStep: Constructor on entry, Tick each frame, and Destructor on exit.
 * After its own switch, each handler passes the same step on to the mutation when one is applied.
 * The handlers hand control to each other through _fsm.ChangeState: Sprint can lead to Jump, Jump
 * to Fall or Land, Fall to Land or back into Jump for a double jump, and Land to a sprint or other
 * movement state. Shared fields carry state across these changes: _sprintDir, _isSprintJump,
 * _isSuperJump, _isDoubleJump and _localTimer.
 */
using System;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Effects;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Save;
using CalteRia.Scene;
using Paris.Game.Controller;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System.FSM;

namespace Paris.Game.Actor
{
	public partial class Player : Character, IPlayer, ITrigger3DActivator, IHealthBlink
	{
		/// <summary>
		/// Drives a sprint along _sprintDir, which is expected to be -1, 0 or 1. The Tick step
		/// checks its exits in priority order and returns as soon as one state change is made.
		/// </summary>
		public void StateSprint(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						// A mutation with a run start speed begins the sprint already moving. For
						// example, a RunStartSpeed of 5 with _sprintDir -1 gives a speed of (-5,
						// 0, GravityMaxSpeed), because Vector2.UnitX * _sprintDir leaves Y at
						// zero.
						if (IsMutationApplied && _mutation.Info.RunStartSpeedUsed)
						{
							Vector2 firstSpeedXY = _mutation.Info.RunStartSpeed * Vector2.UnitX * _sprintDir;
							BodyComponent.Displacement.Speed = new Vector3(firstSpeedXY, GravityMaxSpeed);
						}
						// Replaces only the X and Y acceleration with the run acceleration and
						// keeps the current Z, so gravity is unchanged.
						BodyComponent.Displacement.Acceleration = new Vector3(CurrentRunAcceleration, BodyComponent.Displacement.Acceleration.Z);
						Vector2 runSpeedXY = CurrentRunSpeed * Vector2.UnitX * _sprintDir;
						BodyComponent.Displacement.MaxSpeed = new Vector3(runSpeedXY, GravityMaxSpeed);
						// Facing changes only when there is a horizontal run speed. A zero run
						// speed or a zero _sprintDir keeps the current flip.
						if (runSpeedXY.X != 0)
						{
							HorizontalFlipped = runSpeedXY.X < 0;
						}
						StartRunning();
						// _localTimer measures this sprint alone and is checked below against the
						// minimum and maximum sprint durations.
						_localTimer = 0;
						break;
					}

				case FSM.StateStep.Tick:
					{
						UpdateRunning();
						TimeSprinting += deltaTime;
						_localTimer += deltaTime;

						// With a zero run speed the sprint makes no headway, so the sprint check
						// is restarted and fed the current input every frame.
						if (CurrentRunSpeed == 0)
						{
							StartSprintCheck();
							var isInputPressed = (GetDirection() != Vector2.Zero);
							UpdateSprintCheck(deltaTime, isInputPressed);
						}

						// Under a mutation, hitting a wall or the camera edge on X ends the sprint
						// before any other check, even before KO.
						if (HasAuthority && IsMutationApplied)
						{
							if (BodyComponent.HasCollidedWithPlayfieldOnX || BodyComponent.CameraCollision.X != 0)
							{

								_fsm.ChangeState((byte)PlayerStates.MutationHitWall);
								return;
							}
						}

						// Only the first matching branch of this chain runs. If its TryStartAttack
						// fails, the frame ends without reaching the movement checks in the final
						// else, so the Fall and Idle exits wait a frame.
						if (IsKO)
						{
							_fsm.ChangeState((byte)PlayerStates.KnockdownFall);
							return;
						}
						else if (HasStatusEffect(StatusEffectTypes.Whirlwind))
						{
							if (TryStartAttack(_whirlwindAttack))
							{
								_fsm.ChangeState((byte)PlayerStates.WhirlwindAttack);
								return;
							}
						}
						else if (ShouldSlide())
						{
							if (TryStartAttack(_slidingKick))
							{
								_fsm.ChangeState((byte)PlayerStates.SlidingKick);
								return;
							}
						}
						else if (ShouldAttack())
						{
							if (IsMutationApplied)
							{
								// The mutation's standard attack is started directly, without a
								// TryStartAttack check and without a state change here.
								StartMutationAttack(_mutation.StandardAttack);
								return;
							}
							else if (TryStartAttack(_shoulderBashAttack))
							{
								_fsm.ChangeState((byte)PlayerStates.ShoulderBashAttack);
								return;
							}
						}
						else if (ShouldBackflip())
						{
							var direction = GetDirection();
							DoBackflipOrRoundoff(direction);
							return;
						}
						else if (ShouldSpecialAttack(true))
						{
							if (IsMutationApplied)
							{
								if (TryStartAttack(_mutation.SpecialAttack))
								{
									StartMutationAttack(_mutation.SpecialAttack);
								}
							}
							else if (TryStartAttack(_specialAttack))
							{
								_fsm.ChangeState((byte)PlayerStates.SpecialAttack);
							}
							// Returns whether or not an attack started, so a special-attack press
							// that fails still uses up this frame.
							return;
						}
						else if (ShouldTaunt())
						{
							if (CanUseRadicalMode)
							{
								_fsm.ChangeState((byte)PlayerStates.RadicalModeStart);
							}
							return;
						}
						else
						{
							// Here a sprint turns into a jump only while a room exit is in
							// progress.
							if (IsDoingRoomExit && ShouldJump())
							{
								_fsm.ChangeState((byte)PlayerStates.Jump);
								return;
							}

							// Leaving the ground while not frozen switches to Fall.
							if (!IsFrozen && !OnGround)
							{
								_fsm.ChangeState((byte)PlayerStates.Fall);
								return;
							}

							if (HasAuthority)
							{
								// Stops the sprint when holding a grab victim, when colliding with
								// the camera or playfield on X, or when the maximum duration is
								// reached. A maximum of 0 or less means no limit; with a maximum
								// of 1.5, the sprint stops once _localTimer reaches 1.5. The stop
								// is skipped while a Stage is switching scene or a room exit is
								// running.
								if (
									GetGrabVictim() != null
									|| BodyComponent.CameraCollision.X != 0
									|| BodyComponent.PlayfieldCollision.X != 0
									|| (CurrentSprintMaximumDuration > 0 && _localTimer >= CurrentSprintMaximumDuration)
								)
								{
									var stage = ContextManager.Singleton.CurrentContext as Stage;
									if (stage == null || stage.IsSwitchingScene == false)
									{
										if (!IsDoingRoomExit)
										{
											_fsm.ChangeState((byte)PlayerStates.Idle);
											return;
										}
									}
								}
							}

							var direction = GetDirection();
							// With no input, the flick-sprint setting off and authority held, the
							// sprint keeps going until the minimum duration passes and then stops.
							// In every other case, including no input when this condition fails,
							// the else branch runs.
							if (direction == Vector2.Zero && !SettingsSaveGame.StaticSprintOnAnalogFlick && HasAuthority)
							{
								if (_localTimer >= CurrentSprintMinimumDuration)
								{
									_fsm.ChangeState((byte)PlayerStates.Idle);
									return;
								}
							}
							else
							{
								// Input that is mostly vertical or points against the sprint
								// switches to Walk. For example, (0.3, 0.8) does so because 0.3 <
								// 0.8, and (-0.9, 0.1) does so with _sprintDir 1 because the signs
								// differ. A zero direction passes both tests and keeps sprinting.
								if (Math.Abs(direction.X) < Math.Abs(direction.Y) || (direction.X != 0 && Math.Sign(direction.X) != _sprintDir))
								{
									if (!IsDoingRoomExit)
									{
										// Dust is spawned only when the body is moving faster than
										// 75% of the run speed and is not on a vehicle. It is
										// flipped to match the direction of travel.
										if (Math.Abs(BodyComponent.Displacement.Speed.X) > CurrentRunSpeed * 0.75f && VehicleType == VehicleType.None)
										{
											var fx = (FX)GameObjectPoolManager.Singleton.SpawnObject(
												GameSettings.Singleton.EnvironmentalVFXPath,
												new Vector3(Position.X, Position.Y + 0.1f, Position.Z), false, false, true
											);
											fx.PlayAnimation("DustSliding");
											fx.HorizontalFlipped = ((BodyComponent.Displacement.Speed.X) < 0);
										}

										_fsm.ChangeState((byte)PlayerStates.Walk);
										return;
									}
								}

								var clampedY = ParisMath.Clamp(direction.Y, -SqrtTwoOverTwo, SqrtTwoOverTwo);
								// Vertical drift during the sprint scales with the input. For
								// example, direction.Y = 0.5 allows half of
								// SprintMaxVerticalSpeed, and no input allows no vertical drift.
								BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.MaxSpeed.WithY(global::Paris.Game.Data.GameSettings.Singleton.SprintMaxVerticalSpeed * direction.Y);
							}
						}
					}
					break;

				case FSM.StateStep.Destructor:
					{
						// Clears the flick and sprint-check state, and the sprint direction unless
						// a jump follows, since the jump launches along it.
						float sprintDir = _sprintDir;
						_sprintDir = 0;
						_sprintAnalogFlickTimer = 0f;
						ResetSprintCheck();
						if (_fsm.NextState == (byte)PlayerStates.Jump)
						{
							_sprintDir = sprintDir;
						}
						EndRunning();
						break;
					}
			}

			// This call is reached only when the step did not return early, so a Tick that changes
			// state skips the mutation hook.
			if (IsMutationApplied)
			{
				_mutation.OnStateSprint(stateStep, deltaTime);
			}
		}

		/// <summary>
		/// Starts a jump and, on each frame, decides between a double or super jump, the fall or
		/// landing, and the air attacks.
		/// </summary>
		public virtual void StateJump(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						PlayAnimation("JumpUp");
						if (ShouldHandleMovementJump)
						{
							HandleMovement(false);
						}

						// The jump counts as a sprint jump only when entered from Sprint, whose
						// exit keeps _sprintDir for this purpose. Every sprint jump is also a
						// super jump.
						_isSprintJump = _fsm.PreviousState == (byte)PlayerStates.Sprint;
						// A double jump is one entered from Jump or Fall, or after an aerial
						// attack, and only when CanDoubleJump is true.
						_isDoubleJump = CanDoubleJump && ((_fsm.PreviousState == (byte)PlayerStates.Jump) || (_fsm.PreviousState == (byte)PlayerStates.Fall) || WasInAerialAttack);
						_isSuperJump = _isSprintJump;

						var direction = GetDirection();
						if (_isSprintJump)
						{
							direction = new Vector2(_sprintDir, 0);
						}

						// A moving start sets each axis to the full walk speed by sign, whatever
						// the stick magnitude. For example, the direction (0.2, -0.9) gives (w,
						// -w), and a sprint jump gives (w * _sprintDir, 0). Z speed is kept.
						if (direction.Length() != 0)
						{
							BodyComponent.Displacement.Speed = new Vector3(CurrentWalkSpeed * Math.Sign(direction.X), CurrentWalkSpeed * Math.Sign(direction.Y), BodyComponent.Displacement.Speed.Z);
						}

						if (_isSuperJump)
						{
							StartJump(GameSettings.Singleton.SuperJumpImpulseSprint, true);
						}
						else
						{
							// The second argument is true unless the jump follows a DiveKick. A
							// super jump always passes true.
							StartJump(GameSettings.Singleton.JumpImpulse, _fsm.PreviousState != (byte)PlayerStates.DiveKick);
						}

						// Arms the window during which a second jump press in Tick turns a plain
						// jump into a double or super jump.
						_superJumpDoubleTapTimer = GameSettings.Singleton.SuperJumpDoubleTapTime;

						if (VehicleType == VehicleType.None) // Show the jump dust puff effect only in normal gameplay
						{
							var fx = (FX)GameObjectPoolManager.Singleton.SpawnObject(
								GameSettings.Singleton.EnvironmentalVFXPath,
								new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false, false, true
							);
							fx.PlayAnimation("DustJump");
							fx.HorizontalFlipped = HorizontalFlipped;
						}

						// A super jump adds speed lines, sparks and a one-shot tinted flash. The
						// flash is skipped while InfiniteNinjaPower is active.
						if (_isSuperJump)
						{
							var fxSpeedLines = (FX)GameObjectPoolManager.Singleton.SpawnObject(
								GameSettings.Singleton.EnvironmentalVFXPath,
								new Vector3(Position.X, Position.Y - 0.2f, Position.Z), false, false, true
							);
							fxSpeedLines.PlayAnimation("SpeedlinesSuperJump");
							fxSpeedLines.HorizontalFlipped = HorizontalFlipped;

							var fxSparks = (FX)GameObjectPoolManager.Singleton.SpawnObject(
								GameSettings.Singleton.SuperJumpFX,
								new Vector3(Position.X, Position.Y - 0.3f, Position.Z), false, false, true
							);
							fxSparks.PlayAnimation(CharacterInfo.SuperJumpFXAnimation);
							fxSparks.HorizontalFlipped = HorizontalFlipped;

							if (!HasStatusEffect(StatusEffectTypes.InfiniteNinjaPower))
							{
								StartTintedFlashEffect(CharacterInfo.SuperJumpFlash, TintedFlashFX.LoopType.PlayOnce);
							}
						}
						else
						{
							// A plain jump on this vehicle type counts toward a saved statistic.
							if (_vehicleType == VehicleType.CheapskatePlayer)
							{
								StatsManagerBase.Singleton.IncrementStatForSave(CurrentSave, (int)GameStatsID.KickflipCheapSkate, 1f);
							}
						}
						break;
					}

				case FSM.StateStep.Tick:
					{
						TimeInAir += deltaTime;
						// Once the jump action is no longer held, _isFullJump stays true for the
						// rest of this handler.
						if (!_isFullJump)
						{
							_isFullJump = !IsTriggered(Controller.JumpAction);
						}

						// A heavy attack takes priority over everything else in the air and ends
						// the frame.
						if (CheckHeavyAttack(deltaTime, true, false)) { return; }

						// Only a plain jump can be upgraded. A non-mutated character that can
						// double jump does so, and any other character gets a super jump. The
						// upgrade does not end the frame, so the checks below still run.
						if (!_isSuperJump && !_isDoubleJump)
						{
							_superJumpDoubleTapTimer -= deltaTime;

							if (IsJustTriggered(Controller.JumpAction) && _superJumpDoubleTapTimer > 0)
							{
								if (!IsMutationApplied && CanDoubleJump)
								{
									DoDoubleJump();
								}
								else
								{
									DoSuperJump();
								}
								if (RemoteRole == NetworkRole.SharedAuthority)
								{
									this.SendMessage(this, (int)GameNetworkMessageType.PlayerSuperJump);
								}
							}
						}

						// Once the player is falling, the Z acceleration is set back to
						// GravityAcceleration.
						if (BodyComponent.Displacement.Speed.Z < 0)
						{
							BodyComponent.Displacement.Acceleration = BodyComponent.Displacement.Acceleration.WithZ(GravityAcceleration);
						}
						// JumpUp is swapped for JumpRoll below the peak speed. The Fall state
						// later swaps JumpRoll for JumpFall when it finishes.
						if (BodyComponent.Displacement.Speed.Z < GameSettings.Singleton.JumpPeakRequiredSpeed)
						{
							if (Animator.CurrentAnimationName == "JumpUp")
							{
								PlayAnimation("JumpRoll", false);
							}
						}

						if (ShouldHandleMovementJump)
						{
							var moving = HandleMovement(false);

							// A sprint jump ends when the input turns mostly vertical or points
							// against _sprintDir. Math.Sign(0) is 0, so purely vertical input also
							// ends it. With no input, the horizontal max speed stays at walk speed
							// along the sprint.
							if (_isSprintJump)
							{
								if (moving)
								{
									var direction = GetDirection();

									if (Math.Abs(direction.X) < Math.Abs(direction.Y) || Math.Sign(direction.X) != _sprintDir)
									{
										_isSprintJump = false;
									}
								}
								else
								{
									Vector2 runSpeedXY = CurrentWalkSpeed * Vector2.UnitX * _sprintDir;
									BodyComponent.Displacement.MaxSpeed = ParisMath.ToVector3(runSpeedXY).WithZ(GravityMaxSpeed);
								}

							}
						}

						// Because a negative Z speed switches to Fall first, the air attacks below
						// are offered here only while rising or at the apex.
						if (HasStatusEffect(StatusEffectTypes.Whirlwind))
						{
							if (TryStartAttack(_whirlwindAttack))
							{
								_fsm.ChangeState((byte)PlayerStates.WhirlwindAttack);
								return;
							}
						}
						else if (BodyComponent.Displacement.Speed.Z < 0)
						{
							_fsm.ChangeState((byte)PlayerStates.Fall);
						}
						else if (OnGround)
						{
							_fsm.ChangeState((byte)PlayerStates.Land);
						}
						else if (ShouldSpecialAttack(true))
						{
							if (IsMutationApplied)
							{
								if (TryStartAttack(_mutation.SpecialAttack))
								{
									StartMutationAttack(_mutation.SpecialAttack);
								}
								return;
							}
							else if (CurrentJumpHeight > SuperDiveKickMinHeight && _hasUnlockedSpecialAttackAir)
							{
								if (TryStartAttack(_superDiveKickAttack))
								{
									_fsm.ChangeState((byte)PlayerStates.SuperDiveKick);
								}
							}
						}
						else if (ShouldTaunt())
						{
							if (CanUseRadicalMode)
							{
								_fsm.ChangeState((byte)PlayerStates.RadicalModeStart);
							}
						}
						else if (CurrentJumpHeight > DiveKickMinHeight && !_isSuperJump && ShouldAttack())
						{
							if (IsMutationApplied)
							{
								StartMutationAttack(_mutation.DiveAttack ?? _mutation.StandardAirAttack ?? _mutation.StandardAttack);
								return;
							}
							else if (CanDoubleJump)
							{
								if (TryStartAttack(_aerialAttack))
								{
									_fsm.ChangeState((byte)PlayerStates.AerialAttack);
								}
							}
							else
							{
								if (TryStartAttack(_diveKickAttack))
								{
									_fsm.ChangeState((byte)PlayerStates.DiveKick);
								}
							}
						}
						else if (CurrentJumpHeight > FlyingGuillotineMinHeight && _isSuperJump && !_isDoubleJump && ShouldAttack())
						{
							if (IsMutationApplied)
							{
								StartMutationAttack(_mutation.DiveAttack ?? _mutation.StandardAirAttack ?? _mutation.StandardAttack);
								return;
							}
							else if (HasFlyingGuillotine)
							{
								if (TryStartAttack(_flyingGuillotineAttack))
								{
									_fsm.ChangeState((byte)PlayerStates.FlyingGuillotine);
								}
							}
							else
							{
								if (TryStartAttack(_somersaultAttack))
								{
									_fsm.ChangeState((byte)PlayerStates.SomersaultAttack);
								}
							}
						}
					}
					break;

				case FSM.StateStep.Destructor:
					{
						// Stops the super-jump flash unless the next state is Fall, which lets the
						// flash play on until Fall exits.
						if (CharacterInfo != null
							&& TintedFlashEffect.Animation != null
							&& TintedFlashEffect.Animation == CharacterInfo.SuperJumpFlash
							&& _fsm.NextState != (byte)PlayerStates.Fall)
						{
							StopTintedFlashEffect();
						}
					}
					break;
			}

			if (IsMutationApplied)
			{
				_mutation.OnStateJump(stateStep, deltaTime);
			}
		}

		public virtual void StateFall(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						// Coming from Jump, the sprint and super-jump flags and the current
						// animation carry over. The fall then still offers the super-jump attacks.
						if (_fsm.PreviousState != (byte)PlayerStates.Jump)
						{
							_isSprintJump = false;
							_isSuperJump = false;
							PlayAnimation("JumpFall");
						}

						// A spawn drop-in adds camera collision and turns off the top camera
						// boundary, so the player can enter from above. The Destructor turns the
						// top boundary back on.
						if (_spawnDroppingIn)
						{
							BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
							BodyComponent.CollideWithCameraBoundaryTop = false;
						}
					}
					break;
				case FSM.StateStep.Tick:
					TimeInAir += deltaTime;
					// A JumpRoll carried over from Jump gives way to JumpFall once it finishes.
					if (Animator.Finished && Animator.CurrentAnimationName == "JumpRoll")
					{
						PlayAnimation("JumpFall");
					}

					// When movement is not handled, moving stays false, so the sprint check and
					// DoSprintCheck see no input.
					var moving = false;
					if (ShouldHandleMovementJump)
					{
						moving = HandleMovement(false);

						if (_isSprintJump)
						{
							if (moving)
							{
								var direction = GetDirection();

								if (Math.Abs(direction.X) < Math.Abs(direction.Y) || Math.Sign(direction.X) != _sprintDir)
								{
									_isSprintJump = false;
								}
							}
							else
							{
								Vector2 runSpeedXY = CurrentWalkSpeed * Vector2.UnitX * _sprintDir;
								BodyComponent.Displacement.MaxSpeed = ParisMath.ToVector3(runSpeedXY).WithZ(GravityMaxSpeed);
							}
						}
						else if (CanDoubleJump && !_isDoubleJump && IsJustTriggered(Controller.JumpAction) && !IsMutationApplied)
						{
							DoDoubleJump();
							if (RemoteRole == NetworkRole.SharedAuthority)
							{
								this.SendMessage(this, (int)GameNetworkMessageType.PlayerSuperJump);
							}

							// Re-entering Jump runs the jump start again. Because the previous
							// state is now Fall, that start marks it as a double jump when
							// CanDoubleJump is true.
							_fsm.ChangeState((byte)PlayerStates.Jump);
							return;
						}
					}
					// Runs every frame so that, on landing, DoSprintCheck can go straight back
					// into a sprint instead of Land.
					StartSprintCheck();
					UpdateSprintCheck(deltaTime, moving);

					if (HasStatusEffect(StatusEffectTypes.Whirlwind))
					{
						if (TryStartAttack(_whirlwindAttack))
						{
							_fsm.ChangeState((byte)PlayerStates.WhirlwindAttack);
							return;
						}
					}
					else if (OnGround)
					{
						// On landing, DoSprintCheck may go straight into a new sprint. Only when
						// it declines does Land follow.
						if (!DoSprintCheck(moving))
						{
							_fsm.ChangeState((byte)PlayerStates.Land);
						}
					}
					else if (ShouldSpecialAttack(true))
					{
						if (IsMutationApplied)
						{
							if (TryStartAttack(_mutation.SpecialAttack))
							{
								StartMutationAttack(_mutation.SpecialAttack);
							}
							return;
						}
						else if ((_hasUnlockedSpecialAttackAir && TryStartAttack(_superDiveKickAttack)) || Controller is HowToPlayPlayerController)
						{
							_fsm.ChangeState((byte)PlayerStates.SuperDiveKick);
						}
					}
					else if (ShouldTaunt())
					{
						if (CanUseRadicalMode)
						{
							_fsm.ChangeState((byte)PlayerStates.RadicalModeStart);
						}
					}
					else if (!_isSuperJump && ShouldAttack())
					{
						if (IsMutationApplied)
						{
							StartMutationAttack(_mutation.DiveAttack ?? _mutation.StandardAirAttack ?? _mutation.StandardAttack);
							return;
						}
						else if (CanDoubleJump)
						{
							if (TryStartAttack(_aerialAttack))
							{
								_fsm.ChangeState((byte)PlayerStates.AerialAttack);
							}
						}
						else
						{
							if (TryStartAttack(_diveKickAttack))
							{
								_fsm.ChangeState((byte)PlayerStates.DiveKick);
							}
						}
					}
					else if (_isSuperJump && ShouldAttack())
					{
						if (IsMutationApplied)
						{
							StartMutationAttack(_mutation.DiveAttack ?? _mutation.StandardAirAttack ?? _mutation.StandardAttack);
							return;
						}
						else if (HasFlyingGuillotine)
						{
							if (TryStartAttack(_flyingGuillotineAttack))
							{
								_fsm.ChangeState((byte)PlayerStates.FlyingGuillotine);
							}
						}
						else
						{
							if (TryStartAttack(_somersaultAttack))
							{
								_fsm.ChangeState((byte)PlayerStates.SomersaultAttack);
							}
						}
					}

					// During a drop-in, camera collision is added again when the top of the
					// collision rect is above the camera's Y while the player is visible, or when
					// its bottom is past the camera's far edge.
					if (_spawnDroppingIn)
					{
						if (
							(IsVisibleOnScreen && Scene != null && Position.Y + BodyComponent.CollisionRect.Y < Scene.CurrentCamera.Position.Y)
							|| Position.Y + BodyComponent.CollisionRect.Y + BodyComponent.CollisionRect.Height > (Scene.CurrentCamera.Position.Y + Scene.CurrentCamera.Size.Y)
						)
						{
							BodyComponent.CollisionMask |= CollisionFlag.CAMERA;
						}
					}
					break;

				case FSM.StateStep.Destructor:
					{
						// Stops the super-jump flash, whatever the next state is, and turns the
						// top camera boundary back on.
						if (CharacterInfo != null
							&& TintedFlashEffect.Animation != null
							&& TintedFlashEffect.Animation == CharacterInfo.SuperJumpFlash)
						{
							StopTintedFlashEffect();
						}

						BodyComponent.CollideWithCameraBoundaryTop = true;
					}
					break;
			}

			if (IsMutationApplied)
			{
				_mutation.OnStateFall(stateStep, deltaTime);
			}
		}

		/// <summary>
		/// Settles the player after a landing, then either sprints again or picks a movement state.
		/// </summary>
		public void StateLand(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						// Clears all movement and keeps only gravity on Z, so no momentum carries
						// over from the air.
						BodyComponent.Displacement.Speed = Vector3.Zero;
						BodyComponent.Displacement.Acceleration = new Vector3(0,0, GravityAcceleration);
						BodyComponent.Displacement.MaxSpeed = new Vector3(0,0,GravityMaxSpeed);
						if (VehicleType == VehicleType.None)
						{
							var fx = (FX)GameObjectPoolManager.Singleton.SpawnObject(
								GameSettings.Singleton.EnvironmentalVFXPath,
								new Vector3(Position.X, Position.Y - 0.1f, Position.Z), false, false, true
							);
							fx.PlayAnimation("Dustjumplanding");
							fx.HorizontalFlipped = HorizontalFlipped;
						}
					}
					break;
				case FSM.StateStep.Tick:
					{
						// Land does not call StartSprintCheck, so it continues whatever sprint
						// check is already running, such as the one Fall updates every frame.
						var isInputPressed = (GetDirection() != Vector2.Zero);
						UpdateSprintCheck(deltaTime, isInputPressed);
						if (!DoSprintCheck(isInputPressed))
						{
							// When DoSprintCheck does not start a sprint, SelectMovementState
							// chooses the next ground state.
							SelectMovementState(true);
						}
						break;
					}
				// PostTick, Render and Destructor do nothing here, but the mutation hook below
				// still receives them.
				case FSM.StateStep.PostTick:
					break;
				case FSM.StateStep.Render:
					break;
				case FSM.StateStep.Destructor:
					break;
			}

			if (IsMutationApplied)
			{
				_mutation.OnStateLand(stateStep, deltaTime);
			}
		}
	}
}
