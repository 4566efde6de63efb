using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using Paris.Game.Actor;
using Paris.Game.Combat;
using Paris.Game.Data;
using Paris.System.FSM;
using Paris.System.Input;
using Paris.System.Utilities;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Paris.Game.Actor
{
	public class Raphael : Player
	{
		// ===========================================================================================================================================================
		/// <summary>
		/// Between hitting a Foot Soldier and it's ready for the rolling super, the time it takes to move and position it at the right high,
		/// and also to strike a nice pose.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("When hitting a Foot Soldier, the time if takes for it to move into position")]
		public float SuperFlyingKickRepositionDuration { get; set; } = 0.05f;
		
		/// <summary>
		/// Relative offset to place the hit enemy when finishing with the throwing to the ground anim.
		/// This applies both to the enemy and camera framing (if monitored).
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("Offset (XZ) from the enemy's own position at the end of the finisher (thrown) anim to it's knockdown ascending anim.")]
		public Vector2 SuperFlyingKickFinisherEnemyOffset { get; set; } = new Vector2(48.0f, 20.0f);
		
		/// <summary>
		/// The freeze (hitstop) duration when finishing against a Foot Soldier with the standing Super Flying Kick (facing towards the thrower), not for the rolling super.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("When hitting a Foot Soldier and finishing it (slam on ground), the specific freeze duration")]
		public float SuperFlyingKickFinisherFreezeDuration { get; set; } = 0.3f;
		
		/// <summary>
		/// Camera shake for the Foot Soldier finisher, both rolling and standing.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("")]
		public Vector2 SuperFlyingKickFinisherShakeIntensity { get; set; } = new Vector2(6.0f, 6.0f);
	
		/// <summary>
		/// Camera shake for the Foot Soldier finisher, both rolling and standing.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("")]
		public float SuperFlyingKickFinisherShakeDuration { get; set; } = 0.4f;
		
		/// <summary>
		/// Horizontal impulse (usually directly towards the opposite facing) against ground bounce when rolling.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("")]
		public Impulse SuperFlyingKickRollBounceHorizontalImpulse { get; set; } = new Impulse(250.0f, 500.0f);
		
		/// <summary>
		/// Vertical impulse against ground bounce when rolling.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("")]
		public Impulse SuperFlyingKickRollBounceVerticalImpulse { get; set; } = new Impulse(150.0f, 800.0f);
		
		/// <summary>
		/// How many times will the hitting enemy bounce against the ground (before doing a finisher) when rolling.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("")]
		public int SuperFlyingKickRollBounceCount { get; set; } = 3;
		
		/// <summary>
		/// The freeze (hitstop) duration when finishing against a Foot Soldier with the rolling Super Flying Kick (too good to be true).
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("")]
		public float SuperFlyingKickRollFinisherFreezeDuration { get; set; } = 0.3f;
		
		/// <summary>
		/// Camera shake for finishing moves against Foot Soldiers, rolling only (both enemy sided and finishing).
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("")]
		public Vector2 SuperFlyingKickRollFinisherShakeIntensity { get; set; } = new Vector2(6.0f, 6.0f);
	
		/// <summary>
		/// Camera shake for finishing moves against Foot Soldiers, rolling only (both enemy sided and finishing).
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("")]
		public float SuperFlyingKickRollFinisherShakeDuration { get; set; } = 0.4f;
		
		/// <summary>
		/// When on a rolling finisher, the enemy's knockdown impulse directly hitting (when rolling).
		/// Vertical (Z) is the only valid for not-grounded (boss) enemies.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("")]
		public Impulse SuperFlyingKickRollFinisherKnockdownHorizontalImpulse { get; set; } = new Impulse(400.0f, 0.0f);
		
		/// <summary>
		/// When on a rolling finisher, the enemy's knockdown impulse directly hitting (when rolling).
		/// Vertical (Z) is the only valid for not-grounded (boss) enemies.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)][Category(CATEGORY_CLASS_RAPHAEL)][Description("")]
		public Impulse SuperFlyingKickRollFinisherKnockdownVerticalImpulse { get; set; } = new Impulse(200.0f, 0.0f);
		// ===========================================================================================================================================================
		
		
		private const string CATEGORY_CLASS_RAPHAEL = "Class - Raphael";
		
		
		#region Vars - Super Flying Kick Specifics
		private SuperFlyingKickVictimInfo _superFlyingKickVictim;
		private bool _superFlyingKickHasHit;
		private bool _superFlyingRollWaitingForFreezeEnd;
		private float _superFlyingKickRollHeight;
		private int _superFlyingKickHitCount;
		/// <summary>
		/// This is the boss damage already dealt this use. The finisher subtracts it, so it must
		/// start at zero on ENTER.
		/// </summary>
		private int _superFlyingKickHitDamageAccumulated;

		/// <summary>
		/// RepositionTimer and RepositionStartingPos are used for Foot Soldiers. BounceCount and
		/// HurtTimer are used for other enemies.
		/// </summary>
		internal class SuperFlyingKickVictimInfo
		{
			public Enemy Victim;
			public float RepositionTimer;
			public Vector3 RepositionStartingPos;
			public bool IsInFinisherFreeze;
			public int BounceCount;
			public float HurtTimer;
		}
		#endregion
		
		
		#region Messaging
		protected override void AddMessageLinks()
		{
			base.AddMessageLinks();
			
			LinkMessage((int)GameNetworkMessageType.SuperFlyingKickHit);
		}
		
		public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);

			// Raphael's adjustements for server->client authority event regarding enemy hitting
			if (messageType == (int)GameNetworkMessageType.SuperFlyingKickHit && RemoteRole == NetworkRole.Authority)
			{
				SuperFlyingKickHitExtraInfo info = (SuperFlyingKickHitExtraInfo) param;
				Enemy enemy = (Enemy) info.GameObject;
			
				Assert.Throw(info.Result is AttackResultEx, "bad AttackResult");
				
				// force is true so the authority's outcome is applied even if local checks differ.
				if (enemy != null) OnSuperFlyingKickImpact(enemy, info.Result as AttackResultEx, true);
			}
		}
		#endregion

		
		/// <summary>
		/// Picks the victim and its treatment. Foot Soldiers are repositioned and thrown. Other
		/// enemies are rolled against, with a boss's damage split over the contacts.
		/// </summary>
		void OnSuperFlyingKickImpact (Enemy enemy, AttackResultEx attackResult, bool force = false)
		{
			_superFlyingKickVictim = null;
			
			// _superFlyingKickVictim is already cleared, so a null or unqualified enemy leaves no
			// victim.
			if (enemy == null) return; // shouldn't be possible, we have hit enemies when we attack, but for consistency.
				
			
			// check if we hit a Foot Soldier (kid) - make it a special victim that will get thrown into a corner and then bounce on the ground a couple of times
			if (enemy is FootBasic && (enemy.CanBeGrabbed || force))
			{
				// force is true only when the authority's message replays the hit. CanBeGrabbed is
				// then skipped so this side follows the authority's decision.
				_superFlyingKickVictim = new SuperFlyingKickVictimInfo
				{
					Victim = enemy,
					RepositionTimer = SuperFlyingKickRepositionDuration,
					RepositionStartingPos = enemy.Position
				};
			}

			// if we didn't hit a regular foot victim and we still have an attack (last check, by now I think it's not even null)
			// set the enemy as a victim that will linger a bit for hurting purposes and adjust positioning for a picturesque presentation
			else if (enemy != null && CurrentAttack != null)
			{
				_superFlyingKickVictim = new SuperFlyingKickVictimInfo
				{
					Victim = enemy,
					BounceCount = 0,
					HurtTimer = CurrentAttack.HurtDuration
				};
				
				// set his position now to match ours at this very moment
				enemy.Position = enemy.Position.WithY(Position.Y);
				
				// Boss controller, we need to split a few things
				if (enemy is Boss)
				{
					// A count of 1 or less gets no split. This also keeps the division below from
					// dividing by zero.
					if (SuperFlyingKickRollBounceCount > 1 && _currentAttackDamageInfo != null)
					{
						// let's just divide this now and still heal as much as we could lose regarding the (time) limited damage division using the bounces
						int damageSlice = (int) _currentAttackDamageInfo.GetDamage(enemy) / SuperFlyingKickRollBounceCount;

						_superFlyingKickHitDamageAccumulated += damageSlice;
						// Worked example with a hit of 90 and a bounce count of 3. The slice is
						// 30, so the heal gives back 60 and the impact keeps only 30. Each later
						// non-silent roll contact adds another 30, and the finisher deals whatever
						// is left. The heal is capped at MaxHP minus the slice, and never goes
						// below zero.
						enemy.Heal(Math.Min(Math.Max(0, enemy.MaxHP - damageSlice), damageSlice * (SuperFlyingKickRollBounceCount - 1))); // just so I don't need to overwrite it
					}
				}
			}
				
			// if we have a victim
			if (_superFlyingKickVictim != null)
			{	
				enemy.PauseKnockdownHit(this, attackResult);
				// CanBeHurt, CanAutoScrollOverride and the paused knockdown are restored together
				// wherever the victim is released.
				enemy.CanBeHurt = false; // so it wont be attacked twice if the attack box intersect
				enemy.CanAutoScrollOverride = false;
				
				BodyComponent.Displacement.ResetSpeed();
				enemy.BodyComponent.Displacement.ResetSpeed();
				enemy.PlayAnimation(enemy.HitstunAnim.ID, false);

				// The victim turns to face us.
				enemy.HorizontalFlipped = !HorizontalFlipped;
				
				// The roll bounces use this Z as the ground level to wait for.
				_superFlyingKickRollHeight = Position.Z;
				_superFlyingKickHasHit = true;
			}
			
			
			// sync event to clients -> this will make a follow up event call with the warranty that force == true;
			if (NetworkManagerBase.Singleton.IsConnected && Role == NetworkRole.Authority)
			{
				// Only the connected authority sends this. Receivers call OnSuperFlyingKickImpact
				// again with force set to true.
				SendMessage(this, (int)GameNetworkMessageType.SuperFlyingKickHit, new SuperFlyingKickHitExtraInfo(enemy, attackResult), true, true);
			}
		}
		
		public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
		{
			base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

			// need a victim, and check if dealt damage or that's a block/armored/indestructible (options or dealt damage)
			if (attackResult != null && attackResult.Victim != null)
			{
				if (attackResult.DidDamage || attackResult.Result == (int)AttackResultTypeEx.Blocked)
				{
					// NOTE: if you change these checks, check the `!` alternative because it doesn't get called in some condition !!
					Enemy enemy = attackResult.Victim as Enemy;
					
					// Only the first qualifying hit in this state takes a victim, since a second
					// one finds _superFlyingKickVictim set.
					if (enemy != null && _fsm.IsInState((byte) PlayerStates.SuperFlyingKick) && _superFlyingKickVictim == null && enemy.CanKnockdown && enemy.IsOnGround && !enemy.IsInStateKO && !enemy.IsCurrentlyArmored && enemy.IsInStateKnockdown)
					{
						Assert.Throw(attackResult is AttackResultEx, "bad AttackResult");
						OnSuperFlyingKickImpact(enemy, attackResult as AttackResultEx);
					}
				}
			}
		}
		
		protected override void StateSuperFlyingKick( FSM.StateStep stateStep, float deltaTime)
		{
			bool isCancelable, hasAdvanced;
			bool isCombo;
			
			switch (stateStep)
			{
				// Setup initial parameters
				case FSM.StateStep.Constructor:
					
					// Coming from a round-off the facing is reversed, and is corrected here (as StateFlyingKick does).
					if (_fsm.PreviousState == (byte) PlayerStates.RoundOff) HorizontalFlipped = !HorizontalFlipped;
					
					Vector2 inputFacing = GetDirection();
					// Horizontal input overrides facing only when it has an X component.
					if (inputFacing.X != 0) HorizontalFlipped = inputFacing.X < 0;

					SetupCheckHeavyAttack();
					CurrentPlayerAttack = _superFlyingKickAttack;
					BodyComponent.Displacement.ResetSpeed();

					_specialActivationCanHoldFrame = true;
					PlayAnimation("SpecialflyingkickStartup");
					StartSpecialActivation();
					
					if (!_radicalModeTrailActive) // if not already activated (by Radical Mode Event effect, no need to override it); yea, it's weird.
					{
						var charInfo = CharacterInfo;
						if (charInfo != null)
						{
							_trail.Start(new []{
								charInfo.SpecialTrailColor,
								charInfo.SpecialTrailColor * 0.6f
							}, true);
						}
					}
					
					// These values carry between frames within one use and must be reset for each
					// new kick.
					_superFlyingKickVictim = null;
					_superFlyingKickHasHit = false;
					_superFlyingRollWaitingForFreezeEnd = false;
					_superFlyingKickHitCount = 0;
					_superFlyingKickHitDamageAccumulated = 0;

					SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Start);
					break;
				
				// Checks Update
				case FSM.StateStep.Tick:
					TimeInAir += deltaTime;
					StartSprintCheck();
					bool facingShoved = (GetDirection() != Vector2.Zero);
					UpdateSprintCheck(deltaTime, facingShoved);



					///////// -> manual integration for the 'old' kick because the attack has to advance a bit for the victim to get hit anyway (although we handle it worse : )
					bool noHomingMove = false;
					
					// ################################## Attacks Update ##################################
					if (_currentAttackState != AttackStates.None)
					{

						// we better do this in here...
						if (_currentAttackState == AttackStates.Recovery && _superFlyingKickHasHit)
						{
							// Once the kick has hit and reached Recovery, UpdateAttack is skipped
							// and the landing is requested.
							noHomingMove = true;
						}
						else
						{
							noHomingMove = UpdateAttack(deltaTime); // normally update here ; also, no Super kick Homing to allow for the knee attack thing to be 'synched'
						}
						
						// Launch attack at start delivery time; we should move this on here so it use the next by default
						if (noHomingMove && _currentAttackState != AttackStates.Recovery && _superFlyingKickHasHit)
						{
							// After a hit, the attack is held in Delivery and the landing request
							// is cancelled, so the victim sequence below keeps control of the move
							// until it ends.
							_currentAttackState = AttackStates.Delivery;
							noHomingMove = false;
						}
						// ------------------------------
						
						if (HasAuthority)
						{
							bool hasHit = _currentAttackDamageInfo?.HasHit ?? false;


							// check Transient Heavy Attack
							if (CheckHeavyAttack(deltaTime, false))
							{
								// A hit already landed makes the heavy attack start fully charged.
								_forceHeavyAttackFullyCharged = hasHit;
								return; // exit
							}


							// check Transient Special Attack
							if (CheckSpecialAttack()) return; // exit


							// transient advancing attack; save these vars to allow proper validation
							isCancelable = CurrentPlayerAttack.IsCancelable;
							hasAdvanced =
								HasAuthority && hasHit && !IsFrozen && IsOnGround;
							isCombo = ((_currentAttackState == AttackStates.Delivery || _currentAttackState == AttackStates.Recovery) && hasAdvanced && ShouldAttack());


							// check attack combo when having advanced
							if (isCancelable && isCombo) // infinite loop for transient advance attacks
							{
								Vector2 horDir = GetDirection();
								bool stationary = (horDir.X == 0.0f);

								if (TryStartAttack(stationary
									    ? _movingAttack
									    : _stationaryAttack))
								{
									CheckChangeDirection();
									_fsm.ChangeState((byte) (stationary
										? PlayerStates.MovingAttack
										: PlayerStates.StationaryAttack));
								}

								return;
							}
						}
					} // -> to this most nested if
					
					
					
					
					// The homing launch happens only without a victim. The roll bounces replay the
					// startup anim with a victim set, so they do not relaunch homing.
					if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickStartup" && _superFlyingKickVictim == null)
					{
						Vector3 newDir = StartAttackAndAimAtHomingTarget(HomingDataType.Super, SuperFlyingKickImpulse.Speed);
						
						BodyComponent.Displacement.Speed = newDir * SuperFlyingKickImpulse.Speed;
						BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
						BodyComponent.Displacement.Acceleration = Vector3.One * SuperFlyingKickImpulse.Deceleration;
						
						// The small Y nudge keeps the dust from sorting at our own depth.
						FX vfx = (FX) GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z), false, false, true);
						vfx.PlayAnimation("Sprintdustfx");
						vfx.HorizontalFlipped = HorizontalFlipped;
					}
					
					
					// if we are in a victim that it is "thrown", once the thrower has finished the throw animation, what we do next:
					if (_superFlyingKickVictim != null)
					{
						var enemy = _superFlyingKickVictim.Victim;
						
						// thrown -> place the kid near a corner, where collisions should be enabled
						if (enemy is FootBasic && _superFlyingKickVictim.RepositionTimer > 0.0f && !enemy.IsFrozen && !IsFrozen)
						{
							// preemptively update the anim because the impulse may, actually it does, work
							if (enemy.Animator.CurrentAnimationName != "SpecialflyingkickThrownTransition")
							{
								enemy.PlayAnimation("SpecialflyingkickThrownTransition");
								enemy.HorizontalFlipped = !HorizontalFlipped;
							}
							
							_superFlyingKickVictim.RepositionTimer -= deltaTime;
							
							// count increases from 0.0f -> 1.0f
							float completed = 1.0f - _superFlyingKickVictim.RepositionTimer / SuperFlyingKickRepositionDuration;
							float lerpDelta = ParisMath.Clamp(completed, 0.0f, 1.0f);

							enemy.Position = Vector3.Lerp(
								_superFlyingKickVictim.RepositionStartingPos, // origin
								this.Position.WithY(this.Position.Y + 0.01f), // ending spot, just nudge it a bit for good measure otherwise it'll be sorted the same and draw behind us
								lerpDelta
							);

							// When the timer runs out, both throw anims start. The block at the
							// throw's end picks up from there.
							if (_superFlyingKickVictim.RepositionTimer <= 0.0f)
							{
								enemy.PlayAnimation("SpecialflyingkickThrown");
								PlayAnimation("SpecialflyingkickThrow");
							}
						}
						
						// we are a boss: "thrusted" means to just jump at it and get a hit two, a few of them
						// I think we need a few changes though, mainly enabling the boss to get hit twice...
						// -> also, we need to prevent collision for each other during the jump (which is to the other direction, so it wont look as bad)
						else if (enemy is Boss && !enemy.IsInStateKnockdown && !enemy.CanBeHurt)
						{
							enemy.ResetKnockdownHit();
							enemy.CanBeHurt = true;
							enemy.CanAutoScrollOverride = null;
							
							// after this, the move should advance and no further Boss hits should happen
							
							noHomingMove = true; // allow for synched anims
						}
						
						// a regular enemy: hit it like an add on ground (need anim star or something)
						else if (!(enemy is FootBasic) && !enemy.IsFrozen && !IsFrozen)
						{
							// we might be in an enemy freeze, so need to be sure we synchronize only after
							if (_superFlyingRollWaitingForFreezeEnd && (Animator.CurrentAnimationName == "SpecialflyingkickImpulse" || Animator.CurrentAnimationName == "SpecialflyingkickLoop"))
							{
								// The flag is set after every roll contact. The roll restarts only
								// when neither side is frozen, so both sides resume in sync.
								PlayAnimation("SpecialflyingkickRoll");
								
								_superFlyingRollWaitingForFreezeEnd = false;
							}
							
							else if (Animator.CurrentAnimationName == "SpecialflyingkickRoll")
							{
								// bounce a few sheets 'till reach-out count
								if (_superFlyingKickVictim.BounceCount < SuperFlyingKickRollBounceCount)
								{
									// will need to wait for the body motion stop...
									if (BodyComponent.Displacement.Speed.X == 0.0f && Position.Z <= _superFlyingKickRollHeight)
									{
										// we reused the kick anims, no need to hold this one : )
										PlayAnimation("SpecialflyingkickStartup");
										
										// The loop time is the homing length over the kick speed.
										// For example, 120 / 600 gives 0.2s.
										_attackLoopTimer = CurrentAttack.HomingLength / SuperFlyingKickImpulse.Speed;
										BodyComponent.Displacement.Speed = Vector3.UnitX * SuperFlyingKickImpulse.Speed * HorizontalValue;
										BodyComponent.Displacement.MaxSpeed = Vector3.Zero;
										BodyComponent.Displacement.Acceleration = Vector3.UnitX * SuperFlyingKickImpulse.Deceleration;
										
										FX vfx = (FX) GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z), false, false, true);
										vfx.PlayAnimation("Sprintdustfx");
										vfx.HorizontalFlipped = HorizontalFlipped;
									}
								}
								
								// finish this bullshit after all bounces have met it's end
								else if (IsOnGround) // loop until touches the ground (we know it reached max ground bounce count at this point)
								{
									// After the last bounce, the move lands once we are grounded.
									noHomingMove = true; // allow for synched animation
								}
							}
							else if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickStartup")
							{
								PlayAnimation("SpecialflyingkickImpulse");
							}
							else if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickImpulse")
							{
								PlayAnimation("SpecialflyingkickLoop");
							}
							
							// actually punts the ground
							else if ((Animator.CurrentAnimationName == "SpecialflyingkickImpulse" || Animator.CurrentAnimationName == "SpecialflyingkickLoop"))
							{
								// we want to limit this behavior to what we expect from the move imparted from the anim/state and ground
								// -> once bouncing, if we no longer reach the enemy and we hit the camera bounds or nearly stopped, we're done
								if (_superFlyingKickVictim.BounceCount != 0 && !GetAttackBox(0).Intersects(enemy.GetVulnerabilityBox()))
								{
									// The pass is abandoned when we are pushed by the camera
									// bounds or slowed under 5 units. Gravity and the victim's hit
									// state are then restored before landing.
									if (BodyComponent.CameraCollision.X != 0.0f || Math.Abs(BodyComponent.Displacement.Speed.X) < 5.0f)
									{
										BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
										BodyComponent.Displacement.Acceleration = Vector3.UnitZ * GravityAcceleration;

										if (enemy != null)
										{
											enemy.ResetKnockdownHit();
											enemy.CanBeHurt = true;
											enemy.CanAutoScrollOverride = null;
										}
											
										// exit this mess
										noHomingMove = true;
									}
								}
								
								// hurt that guy
								else
								{
									// we are bouncing
									bool isBounce = _superFlyingKickVictim.BounceCount == 0;

									// count bounces
									_superFlyingKickVictim.BounceCount++;

									// see if we are hitting multiple times
									bool isFinisher = _superFlyingKickVictim.BounceCount >= SuperFlyingKickRollBounceCount;

									// spawn one VFX
									if (!isBounce)
									{
										Rectangle overlap = Rectangle.Intersect(GetAttackBox(0), enemy.GetVulnerabilityBox());
										// The random point's Y becomes the Z of the VFX, so the
										// rectangle's Y is re-expressed from the enemy's ground
										// line.
										overlap.Y = (int)enemy.Position.Y -  (overlap.Y + overlap.Height); // ugh shitty code, bad bad bad
										
										// get effect position
										Vector2 localPlace = ParisMath.GetRandom(overlap);
										// The small Y offset sorts the effect in front of the
										// enemy.
										Vector3 vfxPlace = new Vector3(localPlace.X, enemy.Position.Y + 0.1f, localPlace.Y - 0.1f);
										
										// spawn the rushy boom
										GameObject2d fx = GameObjectPoolManager.Singleton.SpawnObject(isFinisher && enemy.IsKO ? GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleKOVFXPath) : GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleHitHeavyVFXPath), vfxPlace, false, false, true);
										fx.HorizontalFlipped = enemy.HorizontalFlipped;
									}
									
									// bounce on the other direction
									BodyComponent.Displacement.Speed = new Vector3(SuperFlyingKickRollBounceHorizontalImpulse.Speed * -HorizontalValue, 0.0f, SuperFlyingKickRollBounceVerticalImpulse.Speed);
									BodyComponent.Displacement.MaxSpeed = Vector3.UnitZ * GravityMaxSpeed;
									BodyComponent.Displacement.Acceleration = new Vector3(SuperFlyingKickRollBounceHorizontalImpulse.Deceleration, 0.0f, SuperFlyingKickRollBounceVerticalImpulse.Deceleration);
									
									// -> should really do an ascending KO but knockdown is better for the physics and the bounce scenario we have going on
									if (isFinisher)
									{
										enemy.PlayAnimation(enemy.KnockdownAscendingAnim.ID, false);
										enemy.SetCustomKnockdownImpulses(SuperFlyingKickRollFinisherKnockdownHorizontalImpulse, SuperFlyingKickRollFinisherKnockdownVerticalImpulse);
										
										// Without this reset, the custom knockdown impulses would
										// not apply to a victim whose knockdown hit is paused.
										enemy.ResetKnockdownHit(); // so he can be knocked down again
										enemy.CanBeHurt = true;
										enemy.CanAutoScrollOverride = null;
										
										// Both sides freeze for the same duration so they unfreeze
										// on the same frame.
										StartFreeze(SuperFlyingKickRollFinisherFreezeDuration);
										enemy.StartFreeze(SuperFlyingKickRollFinisherFreezeDuration);

										_superFlyingKickHitCount++; // to know if we add more confirmed kills
										// Only the first MaxHitsToGainNinjaPoints hits of one use
										// earn points. The counter is shared by every hit type in
										// this state.
										enemy.FakeHit(this, _superFlyingKickHitCount <= GameSettings.Singleton.MaxHitsToGainNinjaPoints); // no sound or visuals, just pass the HIT callback later on the method implementation
										
										// deal the remaining boss damage that wasn't dealt by the bounces
										if (enemy is Boss && _currentAttackDamageInfo != null && HasDamageAuthority)
										{
											int damage = (int) _currentAttackDamageInfo.GetDamage(enemy);
											// This pays the remainder, so the boss takes the whole
											// hit in total. With a hit of 100 and a count of 3,
											// the slices are 33 each, 66 is accumulated before the
											// finisher, and the finisher deals 34. Integer
											// division must not lose damage.
											if (damage > _superFlyingKickHitDamageAccumulated)
											{
												enemy.HurtDirect(damage - _superFlyingKickHitDamageAccumulated); // override it
											}
										}
										
										Scene.ApplyGeneralCameraShake(SuperFlyingKickRollFinisherShakeIntensity, SuperFlyingKickRollFinisherShakeDuration, RumbleLevel.Mid, ControllerType, ControllerHandle);
									}
									
									else if (!isBounce)
									{
										// if it isn't a finisher but it isn't a bounce either we only change that but let's hurt ;)
										enemy.PlayAnimation(enemy.HitstunAnim.ID, false);
										// Restarting the timer returns the victim to idle one
										// HurtDuration after this contact.
										_superFlyingKickVictim.HurtTimer = CurrentAttack.HurtDuration;
										
										StartFreeze(CurrentAttack.FreezeDuration);
										enemy.StartFreeze(CurrentAttack.FreezeDuration);
										
										_superFlyingKickHitCount++; // to know if we add more confirmed kills
										enemy.FakeHit(this, _superFlyingKickHitCount <= GameSettings.Singleton.MaxHitsToGainNinjaPoints); // no sound or visuals, just pass the HIT callback
										
										if (enemy is Boss && _currentAttackDamageInfo != null && HasDamageAuthority)
										{
											int damageSlice = (int) _currentAttackDamageInfo.GetDamage(enemy) / SuperFlyingKickRollBounceCount;
											_superFlyingKickHitDamageAccumulated += damageSlice;
											enemy.HurtDirect(damageSlice);
										}
										
										Scene.ApplyGeneralCameraShake(CurrentAttack.CameraShakeIntensity, CurrentAttack.CameraShakeDuration, RumbleLevel.Mid, ControllerType, ControllerHandle);
									}
									
									// waits for the enemy to unfreeze
									_superFlyingRollWaitingForFreezeEnd = true;
								}
							}
							
							
							// once the hurt time is over, return the victim to its idle anim
							if (_superFlyingKickVictim.HurtTimer > 0.0f)
							{
								_superFlyingKickVictim.HurtTimer -= deltaTime;
								if (_superFlyingKickVictim.HurtTimer <= 0.0f)
								{
									enemy.PlayAnimation(enemy.IdleAnim.ID, false);
								}
							}
						}
					}
					
					
					
					
					// Animator.Finished stays true on later frames, so this block runs every frame
					// after the throw. The second branch runs once and sets IsInFinisherFreeze.
					// The first branch then waits until our freeze has ended.
					if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickThrow")
					{
						// No victim or no victim to change to throw
						if (_superFlyingKickVictim == null || _superFlyingKickVictim.Victim == null || (_superFlyingKickVictim.IsInFinisherFreeze && !IsFrozen))
						{
							Enemy enemy = _superFlyingKickVictim?.Victim;

							if (enemy != null)
							{
								// change to the knockdown ascending anim
								enemy.PlayAnimation(enemy.KnockdownAscendingAnim.ID, false);

								// move to highlight it to the player
								enemy.Position += new Vector3(
									SuperFlyingKickFinisherEnemyOffset.X * -enemy.HorizontalValue,
									0.0f,
									SuperFlyingKickFinisherEnemyOffset.Y);
							}
							
							noHomingMove = true; // allow for synched animation
						}
						// Victim exists and throw impact not triggered
						else if (_superFlyingKickVictim.IsInFinisherFreeze == false)
						{
							Enemy enemy = _superFlyingKickVictim.Victim;

							StartFreeze(SuperFlyingKickFinisherFreezeDuration);
							enemy.StartFreeze(SuperFlyingKickFinisherFreezeDuration);

							_superFlyingKickHitCount++; // to know if we add more confirmed kills
							enemy.FakeHit(this, _superFlyingKickHitCount <= GameSettings.Singleton.MaxHitsToGainNinjaPoints); // no sound or visuals, just pass the HIT callback, later on

							Scene.ApplyGeneralCameraShake(
								SuperFlyingKickFinisherShakeIntensity,
								SuperFlyingKickFinisherShakeDuration,
								RumbleLevel.Mid,
								ControllerType,
								ControllerHandle);

							Vector2 anchorLocalPosition = enemy.Animator.GetAnchorPoint(0);
							// Anchor 0 of the enemy's current frame is mirrored to our facing. The
							// lower Y draws the effect in front of the enemy.
							Vector3 vfxPosition = enemy.Position.WithY(enemy.Position.Y - 0.1f) + ParisMath.InvertFacing(anchorLocalPosition.To3D(), !IsFacingRight);
							
							GameObject2d effect = GameObjectPoolManager.Singleton.SpawnObject(GameInfo.Singleton.SelectRandomizedFX(GameSettings.Singleton.ParticleHitHeavyVFXPath), vfxPosition, false, false, true);
							effect.HorizontalFlipped = HorizontalFlipped;
							
							enemy.ResetKnockdownHit();
							enemy.CanBeHurt = true;
							enemy.CanAutoScrollOverride = null;

							_superFlyingKickVictim.IsInFinisherFreeze = true;
						}
					}
					
					// Move To Recovery when finished
					if (noHomingMove && Animator.CurrentAnimationName != "SpecialflyingkickLanding")
					{
						PlayAnimation("SpecialflyingkickLanding");
						_currentAttackState = AttackStates.Recovery; // do not Override a combo partial-advance!!
						// Dropping the victim stops every victim branch from the next frame on.
						_superFlyingKickVictim = null;
						
						//Landing VFX
						FX landingDustVFX = (FX) GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.EnvironmentalVFXPath, new Vector3(Position.X, Position.Y + 0.1f, Position.Z), false, false, true);
						landingDustVFX.PlayAnimation("DustJumpLanding");
						landingDustVFX.HorizontalFlipped = HorizontalFlipped;
						
						
						// A kick that landed no hit still plays the roll effect on landing.
						if (!_superFlyingKickHasHit)
						{
							PlayVFXAnimationFor("SpecialflyingkickRoll");
						}
					}
					
					// Let go Jump+Sprint check
					if (Animator.Finished && Animator.CurrentAnimationName == "SpecialflyingkickLanding")
					{
						if (!DoSprintCheck(facingShoved))
						{
							SelectMovementState(true);
						}
						else
						{
							_fsm.ChangeState((byte) PlayerStates.Sprint);
						}
					}
					
					
					// A state change this frame skips the loop sparks. EXIT spawns the end phase
					// instead.
					if (_fsm.HasChanged) break;
					
					
					// spark fx loop
					SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.Loop);
					break;
				
				// ChangeStateExit
				case FSM.StateStep.Destructor:
					// End attack anyway if not already
					StopAttack(IsNextStateAnAttackState);
					
					SpawnVehicleSparkFX(HorizontalFlipped ? VehicleSparkType.HardBrake : VehicleSparkType.Sprint, VehicleSparkPhase.End);

					_trail.Stop();
					
					// The state can be left mid-sequence, for example by a combo cancel. Any held
					// victim gets its hit state back here.
					var victimEnemy = _superFlyingKickVictim?.Victim;
					if (victimEnemy != null)
					{
						victimEnemy.ResetKnockdownHit();
						victimEnemy.CanBeHurt = true;
						victimEnemy.CanAutoScrollOverride = null;
					}
					
					_superFlyingKickVictim = null;
					break;
			}
		}
	}
}
