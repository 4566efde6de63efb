/*
 * Defines a tougher foot enemy that, instead of the usual hurt reaction, jumps and throws a fan of
 * three kunai in mid-air, then may vanish and reappear near a player. The hurt state hands control
 * to the jump attack. On landing, the jump attack may arm _teleportTimer. The land state counts
 * that timer down, and the idle state acts on it by switching to teleport out, then teleport in,
 * then back to idle. Attack stats come from the shared attack list and are loaded only outside the
 * editor.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Graphics;
using CalteRia.Physic;
using Paris.Game.Combat;
using Paris.Game.System;
using Paris.System.FSM;
using System.ComponentModel;

namespace Paris.Game.Actor
{
	public class FootElite : FootBasic
	{
		public enum FootEliteState
		{
			/// <summary>
			/// Values start at 40 and are cast to byte when passed to ChangeState, so they must fit
			/// in a byte.
			/// </summary>
			TeleportOut = 40,
			TeleportIn,
			JumpAttack
		}

		protected const string CATEGORY_CLASS_ELITE = "Class - Elite";
		protected const int KUNAI_THROW_COUNT = 3;
		/// <summary>
		/// Launch angles in degrees, one per kunai and indexed by throw number, so the array needs
		/// at least KUNAI_THROW_COUNT entries.
		/// </summary>
		protected readonly float[] KUNAI_THROW_ANGLE = [80, 63, 45];
		protected EnemyAttackStats _kunaiThrowAttack;
		/// <summary>
		/// Null means no teleport is pending. It is armed only on landing from the jump attack,
		/// counted down in land and idle, and set back to null when idle is left.
		/// </summary>
		protected float? _teleportTimer = null;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_ELITE)]
		[Description("Time between the start of the jump and playing the kunai throw attack animation.")]
		public float KunaiThrowAttackDelayAfterJump { get; set; } = 0.15f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_ELITE)]
		[Description("Chance of teleporting away after the jump attack.")]
		public float TeleportChance { get; set; } = 0.5f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_ELITE)]
		[Description("")]
		public float TeleportOutDelay { get; set; } = 0.25f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_ELITE)]
		[Description("")]
		public float TeleportInDelay { get; set; } = 1.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_ELITE)]
		[Description("The prefix of the animation to look for in the projectile. Example: Kunai -> Kunai01, Kunai02, Kunai03")]
		public string ProjectileAnimPrefix { get; set; } = "Kunai";

		public FootElite() : base()
		{
			MaxHP = 8;
			CanKnockdown = false;
		}

		protected override void AddStates()
		{
			base.AddStates();

			_fsm.AddState(new FSM.State(StateTeleportOut));
			_fsm.AddState(new FSM.State(StateTeleportIn));
			_fsm.AddState(new FSM.State(StateJumpAttack));
		}

		public override void Init()
		{
			base.Init();

			// In editor mode both attack fields keep whatever values they held before, since no
			// lookup happens.
			if (!ContextManager.Singleton.EditorMode)
			{
				_meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootEliteAttack");
				_kunaiThrowAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootEliteKunaiThrow");
			}
		}

		public override void Reset()
		{
			base.Reset();

			// Reach is derived from the melee attack, so the kunai throw is never the default
			// attack; only the jump attack makes it current.
			_defaultAttack = _meleeAttack;
			_currentAttackReach = GetAttackReach(_defaultAttack);
		}

		protected override Projectile ShootProjectileAttack(ProjectileAttackStats attack, int animNumber = 0)
		{
			// Every kunai spawns at the same position; only direction and animation differ. For i
			// = 0 the angle is 80 degrees and the animation is the prefix plus "01", e.g. Kunai01;
			// i = 2 gives 45 degrees and Kunai03.
			for (int i = 0; i < KUNAI_THROW_COUNT; i++)
			{
				Vector2 inputDirection = ParisMath.Vector2FromAngle(ParisMath.DegreeToRadian(KUNAI_THROW_ANGLE[i]));
				// Mirrors the direction according to IsFacingRight, so the fan points the way the
				// actor faces.
				Vector3 direction = ParisMath.InvertFacing(ParisMath.To3D(inputDirection), IsFacingRight);

				Projectile proj = Projectile.Spawn(this, attack, GetProjectileSpawnPosition(attack), direction);
				// The literal "0" produces two-digit suffixes, which holds only while the throw
				// count stays below 10.
				proj.PlayAnimation(ProjectileAnimPrefix + "0" + (i + 1).ToString());
			}

			// Returns null even though projectiles were spawned, so callers get no projectile
			// reference.
			return null;
		}

		/* FSM States */

		protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Tick:
					// Only the authority instance counts down and starts the teleport. The return
					// skips base.StateIdle on the tick that changes state.
					if (HasAuthority && _teleportTimer.HasValue)
					{
						_teleportTimer -= deltaTime;

						// A timer that ran out during the land state is already at or below zero
						// here, so the teleport starts on the first idle tick.
						float timerValue = _teleportTimer.GetValueOrDefault();

						if (timerValue <= 0)
						{
							_fsm.ChangeState((byte)FootEliteState.TeleportOut);
							return;
						}
					}
					break;

				case FSM.StateStep.Destructor:
					// Any exit from idle cancels a pending teleport, including the switch to
					// teleport out, so it cannot fire twice.
					_teleportTimer = null;
					break;
			}

			base.StateIdle(stateStep, deltaTime);
		}

		protected override void StateLand(FSM.StateStep stateStep, float deltaTime)
		{
			// Base land logic runs first. This countdown only advances the timer and never
			// teleports; expiry is acted on once idle is entered.
			base.StateLand(stateStep, deltaTime);

			switch (stateStep)
			{
				case FSM.StateStep.Tick:
					if (HasAuthority && _teleportTimer.HasValue)
					{
						_teleportTimer -= deltaTime;
					}
					break;
			}
		}

		protected override void StateHurt(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Tick:
					// Frozen, KO or already-started hit reactions fall through to the base hurt
					// handling; any other hurt tick turns straight into the jump attack.
					if (IsFrozen || _hasStartedHitReaction || IsKO)
						goto default;

					_fsm.ChangeState((byte)FootEliteState.JumpAttack);
					break;

				default:
					base.StateHurt(stateStep, deltaTime);
					break;
			}
		}

		protected void StateTeleportOut(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					// Stops movement so the vanish plays in place.
					BodyComponent.Displacement.ResetSpeed();
					PlayAnimation("Elitevanish", false, 1.0f);
					break;

				case FSM.StateStep.Tick:
					if (Animator.Finished)
					{
						_fsm.ChangeState((byte)FootEliteState.TeleportIn);
					}
					break;
			}
		}

		protected void StateTeleportIn(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					// The actor cannot be hurt, grabbed or deal damage for the whole
					// TeleportInDelay while hidden.
					CanBeHurt = false;
					CanBeGrabbed = false;
					CanDoDamage = false;

					_localTimer = TeleportInDelay;
					break;

				case FSM.StateStep.Tick:
					// Relocation and restoring the flags happen only on the tick where the timer
					// crosses zero, so they require TeleportInDelay above zero. Afterwards this
					// branch just waits for the appear animation.
					if (_localTimer > 0)
					{
						_localTimer -= deltaTime;

						if (_localTimer <= 0)
						{
							float selectedDistance = float.MaxValue;
							Vector3? selectedWaitSlotPosition = null;

							// Scans every player's combat ring for wait slots not blocked for this
							// actor. It keeps the slot closest to its own player by squared
							// distance (9 beats 16), but only if the floor at the slot matches
							// that player's floor height exactly.
							foreach (var playerBase in Scene.Players.Values)
							{
								var player = (Player)playerBase;

								foreach (var slot in player.CombatRing.Slots)
								{
									if (slot.Type == CombatRingSlotType.Wait && !slot.IsBlockedFor(this))
									{
										var waitSlotPosition = slot.GetPosition(this);
										var distance = Vector3.DistanceSquared(waitSlotPosition, player.Position);
										var floorHeight = RigidBody.FindFloorHeight3D(CollisionBox, ParisMath.ToVector2(waitSlotPosition)).Height;

										if (distance < selectedDistance && floorHeight == player.BodyComponent.FloorHeight)
										{
											selectedDistance = distance;
											selectedWaitSlotPosition = waitSlotPosition;
										}
									}
								}
							}

							// With no usable slot the actor reappears where it vanished.
							if (selectedWaitSlotPosition.HasValue)
								TeleportTo(selectedWaitSlotPosition.Value);

							PlayAnimation("Eliteappear", false, 1.0f);

							CanBeHurt = true;
							CanBeGrabbed = true;
							CanDoDamage = true;
						}
					}
					else if (Animator.Finished)
					{
						_fsm.ChangeState((byte)EnemyState.Idle);
					}
					break;
			}
		}

		protected void StateJumpAttack(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					CurrentEnemyAttack = _kunaiThrowAttack;

					// Init jump impulse (override procedure)
					BodyComponent.Displacement.Speed = new Vector3(JumpHorizontalImpulse.Speed * -HorizontalValue, 0f, JumpVerticalSpeed);

					// Reset max speed vector for the opposite side of the actor (removes the non-existent momentum, results on weird behaviour otherwise)
					BodyComponent.Displacement.MaxSpeed = BodyComponent.Displacement.Speed.WithZ(GravityMaxSpeed);

					// Set Z acceleration (because it will be overridden to 0 after the first frame)
					BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, JumpGravityAcceleration);

					PlayAnimation("JumpUp", false, 1.0f);

					// The actor cannot be hurt from the jump until the throw animation starts
					// after KunaiThrowAttackDelayAfterJump.
					_localTimer = KunaiThrowAttackDelayAfterJump;
					CanBeHurt = false;
					// Makes the first tick return before the IsOnGround check, so a body that has
					// not yet left the floor is not treated as landed.
					_isWaitingForCollisionUpdate = true;

					// Adds the camera collision flag for the jump; the destructor removes it again
					// except in survival mode.
					BodyComponent.CollisionMask |= CollisionFlag.CAMERA;

					break;

				case FSM.StateStep.Tick:
					_localTimer -= deltaTime;

					if (_localTimer <= 0)
					{
						// The animation name check makes the throw start once, since later ticks
						// still see the timer at or below zero.
						if (Animator.CurrentAnimationName == "JumpUp")
						{
							CanBeHurt = true;
							PlayAnimation(CurrentAttack.Anim, false, 1.0f);
						}
					}

					if (_isWaitingForCollisionUpdate)
					{
						_isWaitingForCollisionUpdate = false;
						return;
					}

					// Once the throw animation ends the fall animation plays; landing is checked
					// only on ticks where that switch does not happen.
					if (Animator.Finished && Animator.CurrentAnimationName == CurrentAttack.Anim)
					{
						PlayAnimation("JumpFall", false, 1f);
					}
					else if (IsOnGround)
					{
						if (HasAuthority)
						{
							// Clearing first means a landing that fails the roll leaves no pending
							// teleport. On success, the attack cooldown, distance check and
							// teleport timers all start at TeleportOutDelay, e.g. 0.25 s.
							_teleportTimer = null;

							// Randomly teleport away
							if (ParisMath.GetRandom() < TeleportChance)
							{
								_attackCooldownTimer = TeleportOutDelay;
								_distanceCheckTimer = TeleportOutDelay;
								_teleportTimer = TeleportOutDelay;
							}
						}

						_fsm.ChangeState((byte)EnemyState.Land);
					}
					break;

				case FSM.StateStep.Destructor:
					// Restores hurtability in case the state ends before the throw animation
					// began.
					CanBeHurt = true;

					if (GameInfo.Singleton.GameMode != GameMode.Survival)
					{
						BodyComponent.CollisionMask &= ~CollisionFlag.CAMERA;
					}
					break;
			}
		}
	}
}
