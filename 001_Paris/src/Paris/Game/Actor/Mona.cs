/*
 * Mona is a Player character: editor-tunable properties and overrides of projectile spawning and
 * several FSM states (flying kick, super dive kick, super flying kick and slam) give her distinct
 * attacks. Animation messages drive extra projectile shots and the fling slam throw. The slam
 * state holds a synced Enemy and marks it released when the animation finishes and again when the
 * state exits. _hasShotFlyingKickLoopProjectile is cleared by Reset and by the flying kick
 * constructor, and set by ShootProjectileAttack, so only the first loop of each flying kick fires
 * a projectile.
 */
using System.ComponentModel;
using CalteRia.Graphics.Animations;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.Utilities;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Messaging;
using Paris.System.FSM;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using Paris.System.Input;
using CalteRia.Graphics;

namespace Paris.Game.Actor
{
	/// <summary>
	/// Class Mona
	/// </summary>
	public class Mona : Player
	{
		#region GameObject properties

		protected const string CATEGORY_CLASS_MONA = "Class - Mona";

		#region Attacks


		/// <summary>
		/// The three SuperDiveKickMove values are read only by UpdateSuperDiveKickGroundMovement,
		/// while Mona is on the ground during the super dive kick.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Player")]
		[Description("")]
		public float SuperDiveKickMoveAcceleration { get; set; }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Player")]
		[Description("")]
		public float SuperDiveKickMoveSpeed { get; set; }

		/// <summary>
		/// When true, the default max speed direction is zero, so Mona moves only while there is
		/// directional input.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Player")]
		[Description("")]
		public bool SuperDiveKickMoveSpeedOnlyOnInput { get; set; }

		#endregion

		#region Special
	
		/// <summary>
		/// Copied into _attackLoopTimer when the super dive kick starts, capping how long the loop
		/// can last.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Attacks")]
		[Description("")]
		public float SuperDiveKickLoopDuration { get; set; } = 1.5f;

		/// <summary>
		/// Number of projectiles the special attack spawns per shot; zero or less spawns none.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class - Attacks")]
		[Description("")]
		public int SpecialAttackProjectileCount { get; set; } = 3;

		#endregion
		#endregion
		#region Properties

		protected override bool HasCustomSlam { get { return true; } }
		protected override bool HasSuperDiveKickGroundImpact => false;

		/// <summary>
		/// True once the flying kick loop animation has fired its projectile, which blocks further
		/// loop shots.
		/// </summary>
		private bool _hasShotFlyingKickLoopProjectile;

		#endregion

		#region Methods

		public override void Init()
		{
			base.Init();

			if (!ContextManager.Singleton.EditorMode)
			{
				// The fling slam stats are looked up by name only outside editor mode, so code
				// using _flingSlamAttack guards it with ?.
				_flingSlamAttack = (PlayerAttackStats)AttackList.Singleton.GetAttack("MonaFlingSlam");
			}
		}

		public override void Reset()
		{
			base.Reset();

			// Cleared so the first loop of the next flying kick can shoot again.
			_hasShotFlyingKickLoopProjectile = false;
		}

		protected override void AddStates()
		{
			base.AddStates();
		}

		public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
		{
			base.AnimationMessageReceived(animator, messageName);

			// "Shoot2" fires an extra projectile only for the charged heavy swing and only with
			// authority; any other attack falls through to nothing.
			if (messageName == "Shoot2")
			{
				if (HasAuthority && CurrentAttack == _heavySwingAttackCharged && CurrentAttack?.ProjectileAttack != null)
				{
					ShootProjectileAttack(CurrentAttack.ProjectileAttack);
					return;
				}
			}
			else if (messageName == "FlingslamThrow")
			{
				if (SyncedReactionTarget != null)
				{
					if (SyncedReactionTarget is Enemy synced)
					{
						// Moves the thrown enemy 8 units against Mona's facing (HorizontalValue
						// gives the sign) and 16 along Z, the axis gravity acts on here, then
						// flags it to knock down and take reaction damage on the bounce.
						synced.Position += new Vector3(-8 * HorizontalValue, 0, 16);
						synced.ShouldCustomSlammedDoKnockdown = true;
						synced.ApplyRactionDamageOnKnockdownBounce = true;
					}
				}

				return;
			}
		}

		protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
		{
			// A mutation bypasses all of Mona's custom projectile handling.
			if (IsMutationApplied)
			{
				return base.ShootProjectileAttack(attack, animNumber);
			}
			// Heavy swings and the somersault use the base spawn but copy Mona's current texture
			// ID onto the projectile so it matches her look; animNumber is not forwarded.
			if (CurrentAttack == _heavySwingAttack ||
				CurrentAttack == _heavySwingAttackCharged ||
				CurrentAttack == _somersaultAttack)
			{
				var projectile = base.ShootProjectileAttack(attack);
				Assert.Throw(projectile != null, "Invalid Mona projectile.");
				if (projectile != null)
				{
					projectile.Animator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;
				}
				return projectile;
			}
			else if (CurrentAttack == _flyingKickAttack)
			{
				// Instead of shooting a projectile attack every time the loop animation starts, just do it the first time the loop starts (manually controlling _hasShotFlyingKickLoopProjectile)
				if (Animator.CurrentAnimationName != CurrentAttack.AnimLoop || !_hasShotFlyingKickLoopProjectile)
				{
					// Trace: while the non-loop animation plays, every call shoots; the first call
					// during the loop sets the flag and shoots; later loop calls skip this block
					// and fall through to the checks below.
					if (Animator.CurrentAnimationName == CurrentAttack.AnimLoop)
					{
						_hasShotFlyingKickLoopProjectile = true;
					}
					var projectile = base.ShootProjectileAttack(attack);
					Assert.Throw(projectile != null, "Invalid Mona projectile.");
					if (projectile != null)
					{
						projectile.Animator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;
					}
					return projectile;
				}
			}

			// Three projectiles at fixed angles: i=0 at 3/8 tau, i=1 at 2/8 tau, i=2 at 1/8 tau.
			// The outer two get ±0.2 rad of jitter and ignore the slammed target; the middle one
			// uses the default ignore list. Every projectile gets a random vertical component of
			// ±0.2.
			if (attack == _flingSlamAttack?.ProjectileAttack)
			{
				// We shoot 3 at once
				for (int i = 0; i < 3; ++i)
				{
					var pos = GetProjectileSpawnPosition(attack, i);
					float angle = ParisMath.EighthTau * 3 - ParisMath.EighthTau * i;
					if (i != 1) // Middle one is very accurate
					{
						angle += ParisMath.GetRandom(-0.2f, 0.2f);
					}
					Vector2 dir = ParisMath.Vector2FromAngle(angle);
					Vector3 dir3d = new Vector3(dir.X, ParisMath.GetRandom(-0.2f, 0.2f), dir.Y);

					Projectile.Spawn(this, attack, pos, dir3d, i != 1 ? new GameObject2d[] { SyncedReactionTarget } : DefaultProjectileObjectsToIgnore);
				}
			}
			else if (attack == _specialAttack?.ProjectileAttack)
			{
				int count = SpecialAttackProjectileCount;
				float angle = ParisMath.GetRandom(0, ParisMath.Tau);
				for (int i = 0; i < count; ++i)
				{
					var pos = GetProjectileSpawnPosition(attack, i);
					float angularSpeed = ParisMath.GetRandom(0.8f, 1.2f);
					float zSpeed = ParisMath.GetRandom(0.8f, 1.2f);
					Vector3 dir3d = ParisMath.WithZ(ParisMath.Vector3FromAngle(angle) * angularSpeed, zSpeed);
					Projectile.Spawn(this, attack, pos, dir3d, DefaultProjectileObjectsToIgnore);
					angle += ParisMath.GetRandom(ParisMath.HalfTau / 4, ParisMath.QuarterTau);
				}
			}

			// Fling slam and special shots spawn their own projectiles and return null, as does a
			// repeated flying kick loop shot.
			return null;
		}

		public override Vector3 GetProjectileSpawnDirection(ProjectileAttackStats attack)
		{
			if (IsMutationApplied)
			{
				return base.GetProjectileSpawnDirection(attack);
			}
			if (CurrentAttack == _flyingKickAttack)
			{
				return Vector3.UnitZ; // Never fly down
			}
			return base.GetProjectileSpawnDirection(attack);
		}

		protected override void StateFlyingKick(FSM.StateStep stateStep, float deltaTime)
		{
			// The base flying kick logic runs first; Mona only adds the flag reset on entry, and
			// the other listed steps do nothing extra.
			base.StateFlyingKick(stateStep, deltaTime);

			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					_hasShotFlyingKickLoopProjectile = false;
					break;
				case FSM.StateStep.Destructor:
				case FSM.StateStep.ANIM_END:
				case FSM.StateStep.BUTTON_ATT:
				case FSM.StateStep.BUTTON_DASH:
				case FSM.StateStep.BUTTON_JUMP:
					break;
			}
		}

		private void UpdateSuperDiveKickGroundMovement()
		{
			// A speed of zero or less leaves the body's displacement as it was.
			if (SuperDiveKickMoveSpeed > 0f)
			{
				var dir = Vector2.UnitX;
				if (SuperDiveKickMoveSpeedOnlyOnInput)
				{
					dir = Vector2.Zero;
				}

				// Default: horizontal max speed is SuperDiveKickMoveSpeed along the facing (zero
				// if OnlyOnInput), with gravity limits on Z. X and Y both accelerate at
				// SuperDiveKickMoveAcceleration.
				BodyComponent.Displacement.MaxSpeed = new Vector3(dir * SuperDiveKickMoveSpeed * HorizontalValue, GravityMaxSpeed);
				BodyComponent.Displacement.Acceleration = new Vector3(SuperDiveKickMoveAcceleration, SuperDiveKickMoveAcceleration, GravityAcceleration);

				var inputDir = GetDirection();

				// Any input replaces the limits with the input direction scaled by the speed;
				// speed 100 and input (0.5, 0) give a max of 50 along X.
				if (inputDir.Length() > 0f)
				{
					Vector2 tmp2 = SuperDiveKickMoveSpeed * inputDir;

					BodyComponent.Displacement.MaxSpeed = ParisMath.WithZ(ParisMath.ToVector3(tmp2), GravityMaxSpeed);
				}
			}
		}

		public override void StateSuperDiveKick(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateSuperDiveKick(stateStep, deltaTime);

			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					/// set a max duration for the loop so the attack doesn't last forever if there's no input
					_attackLoopTimer = SuperDiveKickLoopDuration;
					break;
				case FSM.StateStep.Tick:
					// start diving if we're still in the loop anim 
					if (!IsOnGround && _currentAttackState == AttackStates.Delivery && Animator.CurrentAnimationName == "SpecialdivekickLoop")
					{
						PlayAnimation("SpecialdivekickDive");
					}

					// Each grounded tick switches the dive back to the loop animation to bounce,
					// then reapplies ground movement.
					if (IsOnGround)
					{
						// detected ground --> begin bouncing
						if (Animator.CurrentAnimationName == "SpecialdivekickDive")
						{
							PlayAnimation("SpecialdivekickLoop");
						}
						// and apply movement control if configured to do so

						UpdateSuperDiveKickGroundMovement();
					}
					break;

				case FSM.StateStep.Destructor:

					break;

				case FSM.StateStep.BUTTON_ATT:

					break;
				case FSM.StateStep.BUTTON_DASH:
					break;
				case FSM.StateStep.BUTTON_JUMP:
					break;
			}

			// In recovery, the shared base attack logic also runs for each step, after Mona's own
			// handling.
			if (_currentAttackState == AttackStates.Recovery)
			{
				BaseStateAttack(stateStep, deltaTime);
			}
		}

		/// <summary>
		/// Replaces the base state entirely; no base call is made.
		/// </summary>
		protected override void StateSuperFlyingKick(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						// Facing follows horizontal input. With none, coming from RoundOff flips
						// the current facing instead.
						var currentDir = GetDirection();
						if (currentDir.X != 0)
						{
							HorizontalFlipped = currentDir.X < 0;
						}
						else if (_fsm.PreviousState == (byte)PlayerStates.RoundOff) // Mostly for the spin jump
						{
							HorizontalFlipped = !HorizontalFlipped;
						}

						SetupCheckHeavyAttack();
						CurrentPlayerAttack = _superFlyingKickAttack;
						// Horizontal speed starts at the attack's speed in the facing direction,
						// keeping the current Z speed. The horizontal max of 0 together with the
						// attack's deceleration slows Mona to a stop.
						BodyComponent.Displacement.Speed = new Vector3(CurrentAttack.Displacement.Speed * HorizontalValue, 0.0f, BodyComponent.Displacement.Speed.Z);
						BodyComponent.Displacement.MaxSpeed = new Vector3(0, 0, GravityMaxSpeed);
						BodyComponent.Displacement.Acceleration = new Vector3(CurrentAttack.Displacement.Deceleration, 0, GravityAcceleration);

						_specialActivationCanHoldFrame = true;
						StartAttack(CurrentPlayerAttack);
						// The loop timer lasts exactly one play of the loop animation.
						_attackLoopTimer = Animator.GetAnimationDuration(Animator.GetAnimationByName(_superFlyingKickAttack.AnimLoop));
						StartSpecialActivation();

						// The special trail starts only if the radical mode trail is not already
						// running.
						if (!_radicalModeTrailActive)
						{
							var characterInfo = CharacterInfo;
							if (characterInfo != null)
							{
								_trail.Start(new Color[] { characterInfo.SpecialTrailColor, characterInfo.SpecialTrailColor * .6f }, true);
							}
						}

						// The spark type depends on facing: HardBrake when flipped, Sprint
						// otherwise. The same choice is used at start, loop and end.
						SpawnVehicleSparkFX((HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint), VehicleSparkPhase.Start);
					}
					break;

				case FSM.StateStep.Tick:
					{
						StartSprintCheck();
						bool hasInput = GetDirection() != Vector2.Zero;
						UpdateSprintCheck(deltaTime, hasInput);

						bool stateEnd = false;

						var oldState = _currentAttackState;
						// During Antic nothing updates, and no heavy, special or cancel checks
						// happen.
						if (_currentAttackState != AttackStates.Antic)
						{
							stateEnd = UpdateAttack(deltaTime);
							if (HasAuthority)
							{
								// Whether this kick has already hit decides if a follow-up heavy
								// attack starts fully charged.
								bool hasHitSomething = _currentAttackDamageInfo?.HasHit ?? false;
								if (CheckHeavyAttack(deltaTime))
								{
									_forceHeavyAttackFullyCharged = hasHitSomething;
									return;
								}
								if (CheckSpecialAttack())
								{
									return;
								}
								bool cancelable = CurrentPlayerAttack.IsCancelable;
								// A cancel needs a landed hit, being on the ground and not frozen,
								// Delivery or Recovery, and an attack request. The follow-up is
								// picked by whether there is horizontal input.
								bool cancel = HasAuthority && hasHitSomething && !IsFrozen && IsOnGround;
								bool isAttackCancelable = (_currentAttackState == AttackStates.Delivery || _currentAttackState == AttackStates.Recovery) && cancel && ShouldAttack();
								if (cancelable && isAttackCancelable)
								{
									Vector2 direction = GetDirection();
									bool hasHorizontalInput = direction.X != 0;
									if (TryStartAttack(hasHorizontalInput ? _stationaryAttack : _movingAttack))
									{
										CheckChangeDirection();
										_fsm.ChangeState(hasHorizontalInput ? (byte)PlayerStates.StationaryAttack : (byte)PlayerStates.MovingAttack);
									}
									return;
								}
							}
						}

						// When the recovery animation ends, Mona sprints if the sprint check
						// passes; otherwise she picks a movement state.
						if (Animator.Finished && _currentAttackState == AttackStates.Recovery)
						{
							if (!DoSprintCheck(hasInput))
							{
								SelectMovementState(true);
							}
							else
							{
								_fsm.ChangeState((byte)PlayerStates.Sprint);
							}
						}

						// Stops here after a state change so no loop sparks spawn for a state
						// already left.
						if (_fsm.HasChanged)
						{
							return;
						}

						SpawnVehicleSparkFX((HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint), VehicleSparkPhase.Loop);

						break;
					}

				case FSM.StateStep.Destructor:
					{
						// Tells StopAttack whether the next state is an attack, then ends the
						// sparks and trail.
						StopAttack(IsNextStateAnAttackState);
						SpawnVehicleSparkFX((HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint), VehicleSparkPhase.End);
						_trail.Stop();
						break;
					}
			}
		}

		public override void StateSlam(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					// Entry asserts a synced target and zeroes both bodies' speeds. It sets and
					// plays the fling slam, then broadcasts a "FlingSlam" PlayerAction message.
					Assert.Throw(SyncedReactionTarget != null, "No SyncedReactionTarget");
					if (SyncedReactionTarget != null)
					{
						Enemy synced = SyncedReactionTarget as Enemy;
						// may not necessarily have updated in synced code
						BodyComponent.Displacement.ResetSpeed();
						synced.BodyComponent.Displacement.ResetSpeed();
					}
					CurrentPlayerAttack = _flingSlamAttack;
					PlayAnimation(_flingSlamAttack.Anim);
					MessageSystem.Singleton.SendMessage(null, (int)GameMessageType.PlayerAction, new PlayerActionMessageExtraInfo("FlingSlam"));
					break;

				case FSM.StateStep.Tick:
					{
						StartSprintCheck();
						bool hasInput = GetDirection() != Vector2.Zero;
						UpdateSprintCheck(deltaTime, hasInput);
						
						// we only release the target at the end of the anim in any case, even if not ours, since by default the Enemy has a safety and will release the target anyway after a certain time
						if (Animator.Finished)
						{
							if (SyncedReactionTarget != null)
							{
								Enemy synced = SyncedReactionTarget as Enemy;
								// Marks the held enemy's custom slam done so it can be released.
								synced.IsCustomSlammedDone = true;
							}
							// Only the authority picks the next state, and only if neither a heavy
							// attack nor a sprint took over.
							if (HasAuthority && !CheckHeavyAttack(deltaTime) && !DoSprintCheck(hasInput))
							{
								SelectMovementState(true);
							}
						}
						break;
					}

				case FSM.StateStep.Destructor:
					// On exit the attack is cleared and the target is marked done and dropped,
					// even if the animation never finished.
					CurrentPlayerAttack = null;
					if (SyncedReactionTarget != null)
					{
						Enemy synced = SyncedReactionTarget as Enemy;
						// just to be safe. There is also a safety to release the target if the anim doesn't do it
						synced.IsCustomSlammedDone = true;
					}
					SyncedReactionTarget = null;
					break;
			}
		}

		#endregion
	}
}
