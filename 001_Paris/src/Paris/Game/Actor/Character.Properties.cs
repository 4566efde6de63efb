/*
 * Holds the property and lifecycle part of the character: editor-set class and instance settings,
 * derived state checks (ground contact, vehicle, grab and damage eligibility, gravity), and thin
 * wrappers that hand health, freeze, pushback and shake work to the _damageTaker, _freezable,
 * _pushback and _shakable helpers. The Position, HorizontalFlipped, Scale, Visible, Paused and
 * IsVisibleOnScreen setters copy each change from the main animator to the overlay, equipment and
 * vehicle animators, the shadows and the attached components, keeping them in step. Init runs
 * after base.Init and wires up animators, shadows, helpers and effects. Uninit tears them down
 * again and drops the equipment and vehicle animators, so they are rebuilt later.
 */
using Syriren.Combat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Paris.Combat;
using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Game.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Scene;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Microsoft.Xna.Framework;

namespace Paris.Game.Actor
{
	public abstract partial class Character : Actor2d, IDamageTaker, IHealthStat, IFreezable, IPushback, IShakable, IAutoScrollObject
	{
		[GameObjectAttributes( GameObjectAttributes.PropertyScope.Class )]
		[Category( "Class - VFX" )]
		[Description( "Shadow type for this class." )]
		public ShadowRenderer.ShadowTypes ClassShadowType
		{
			get
			{
				return _classShadowType;
			}
			set
			{
				_classShadowType = value;

				// In the editor, an initialized character shows the new shadow type at once. At
				// runtime the value only takes effect when Init copies it into _shadow and
				// _shadowEquipment.
				if ( ContextManager.Singleton.EditorMode && Initialized )
				{
					_shadow.ShadowType = _classShadowType;
					_shadow.SetupShadowType();
				}
			}
		}

		[GameObjectAttributes( GameObjectAttributes.PropertyScope.Class )]
		[Category( "Class - Animation" )]
		[Description( "" )]
		public virtual AnimationID IdleAnim
		{
			get
			{
				return _idleAnimation;
			}
			set
			{
				_idleAnimation = value;
			}
		}

		/// <summary>
		/// A destroyed flying vehicle never counts as grounded, and a flying vehicle whose body is
		/// at or below Z 0 always does. Otherwise the character needs a negative Z playfield
		/// collision and a vertical speed that is not upward. For example, a Z speed of 0.5 gives
		/// false even while touching the floor.
		/// </summary>
		public bool OnGround
		{
			get
			{
				// Take into account the ground position in quirky situations
				if ( HasFlyingVehicle )
				{
					if ( IsVehicleDestroyed )
					{
						return false;
					}
					
					if ( BodyComponent.Position.Z <= 0 )
					{
						// If the body is under or at the floor level, we are "on ground" by default
						return true;
					}
				}

				return ( BodyComponent.PlayfieldCollision.Z < 0 ) && ( BodyComponent.Displacement.Speed.Z <= 0 );
			}
		}

		/// <summary>
		/// Uses the same flying-vehicle overrides as OnGround, but otherwise falls back to the base
		/// class rule instead of the collision and speed test.
		/// </summary>
		public override bool IsOnGround
		{
			get
			{
				// Take into account the ground position in quirky situations
				if ( HasFlyingVehicle )
				{
					if ( IsVehicleDestroyed )
					{
						return false;
					}
					
					if ( BodyComponent.Position.Z <= 0 )
					{
						// If the body is under or at the floor level, we are "on ground" by default
						return true;
					}
				}
				
				return base.IsOnGround;
			}
		}

		[AnimationPath]
		[GameObjectAttributes( GameObjectAttributes.PropertyScope.Class )]
		[Category( "Class - Animation" )]
		[Description( "Equipment Animation Set" )]
		public string EquipmentAnimationSet
		{
			get
			{
				return _equipmentAnimationSet;
			}
			set
			{
				_equipmentAnimationSet = value;

				// A null or empty path leaves any existing equipment animator and shadow as they
				// are. Only a non-empty path creates them, and only when they don't exist yet.
				if ( !string.IsNullOrEmpty( value ) )
				{
					if ( _equipmentAnimator == null )
					{
						_equipmentAnimator = new AnimatedObject2d();
					}
					_equipmentAnimator.AnimationSetPath = value;

					// At runtime the animator is initialized by Init instead, which calls this
					// setter when needed and then initializes the animator.
					if ( ContextManager.Singleton.EditorMode )
					{
						_equipmentAnimator.Init();
					}
					if ( _shadowEquipment == null )
					{
						_shadowEquipment = new ShadowRenderer();
					}
				}
			}
		}

		[GameObjectAttributes( GameObjectAttributes.PropertyScope.Instance )]
		[Category( "Instance - Movement" )]
		[Description( "Vehicle to start with." )]
		public VehicleType VehicleStartingType
		{
			get
			{
				return _vehicleStartingType;
			}
			set
			{
				_vehicleStartingType = value;

				// Only the editor applies the starting vehicle straight away. At runtime this
				// setter just stores the value.
				if ( ContextManager.Singleton.EditorMode )
				{
					VehicleType = _vehicleStartingType;
				}
			}
		}

		[GameObjectAttributes( GameObjectAttributes.PropertyScope.Class )]
		[Category( "Class - Movement" )]
		[Description( "If this character can ignore auto-scroll effects when on-foot." )]
		public bool IgnoreAutoScrollWithoutVehicle { get; set; }

		/// <summary>
		/// Exactly two vehicle types count as flying. OnGround, IsOnGround, the Position setter
		/// (floor height 0) and the VehicleType setter (shadows hidden) all depend on this.
		/// </summary>
		public bool HasFlyingVehicle
		{
			get
			{
				return VehicleType == VehicleType.HoverCheapskatePlayer ||
				       VehicleType == VehicleType.HoverCheapskateFoot;
			}
		}
		
		public virtual bool IsVehicleDestroyed
		{
			get
			{
				// IsKO equals IsDead, so any vehicle counts as destroyed once its rider is dead.
				return VehicleType != VehicleType.None && IsKO;
			}
		}

		/// <summary>
		/// The character's position with Z replaced by the shadow's floor height, which is the
		/// ground point under it.
		/// </summary>
		public Vector3 VehiclePosition => Position.WithZ( _shadow.FloorHeight );

		/// <summary>
		/// True only on the first update where OnGround holds, provided _previouslyOnGround still
		/// carries the previous update's value.
		/// </summary>
		public bool JustLanded => OnGround && !_previouslyOnGround;

		public bool CanBeMovedByClientAttack { get; set; } = false;

		public override bool Active
		{
			get
			{
				return base.Active;
			}
			set
			{
				base.Active = value;

				// Deactivating stops and releases both vehicle particle effects and resets their
				// flags and the spark timer, so a reactivated character starts with no vehicle
				// particles running.
				if ( !value )
				{
					if ( _vehicleIdleParticleFX != null )
					{
						_vehicleIdleParticleActive = false;
						_vehicleIdleParticleFX.StopEmitters();
						_vehicleIdleParticleFX = null;
					}
					if ( _vehicleSparkParticleFX != null )
					{
						_vehicleSparkParticleActive = false;
						_vehicleSparkParticleTimer = 0;
						_vehicleSparkParticleFX.StopEmitters();
						_vehicleSparkParticleFX = null;
					}
				}
			}
		}

		public override Vector3 Position
		{
			get
			{
				return base.Position;
			}
			set
			{
				base.Position = value;

				if ( !ContextManager.Singleton.EditorMode )
				{
					// Update shadow position
					_shadow.ObjectPosition = value;
					// The floor height is 0 when there is no body or the vehicle flies. Otherwise
					// it comes from the body's own floor height if the body is enabled, or else
					// from sampling the playfield height at the new XY position.
					if ( ( BodyComponent == null ) || HasFlyingVehicle )
					{
						_shadow.FloorHeight = 0;
					}
					else
					{
						_shadow.FloorHeight = BodyComponent.Enabled ? BodyComponent.FloorHeight : Scene2d.Active.Playfield.GetHeightAtPos( value.ToVector2(), true ).Height;
					}

					// Update equipment shadow position
					if ( _shadowEquipment != null )
					{
						// The equipment shadow takes the main shadow's position shifted by
						// AnimationOffset, so it must be updated after _shadow.
						_shadowEquipment.ObjectPosition = _shadow.ObjectPosition + AnimationOffset;
					}
				}

				// Update overlay
				_overlayAnimator.SetPosition( Position + AnimationOffset + OverlayAnimationOffset );

				// Update equipment
				if ( _equipmentAnimator != null )
				{
					// The equipment follows Position plus AnimationOffset only, while the overlay
					// also adds OverlayAnimationOffset.
					_equipmentAnimator.SetPosition( Position + AnimationOffset );
				}
			}
		}

		public override bool HorizontalFlipped
		{
			get
			{
				return base.HorizontalFlipped;
			}
			set
			{
				// Animations are swapped only on a real change of flip state, and the current play
				// speed is kept. Flipping on looks for a variant named with a "flip" suffix, for
				// example "run" to "runflip". Flipping off removes the last "flip", for example
				// "runflip" to "run". An animation named just "flip" is left alone, since removing
				// the suffix would leave an empty name. If the variant doesn't exist, the current
				// animation keeps playing.
				if ( base.HorizontalFlipped != value )
				{
					if ( value )
					{
						string flippedAnim = Animator.CurrentAnimationName + "flip";
						if ( Animator.HasAnimationByName( flippedAnim ) )
						{
							PlayAnimation( flippedAnim, true, Animator.PlaySpeed );
						}
					}
					else
					{
						if ( Animator.CurrentAnimationName.EndsWith( "flip" ) && ( Animator.CurrentAnimationName != "flip" ) )
						{
							string unflippedAnim = Animator.CurrentAnimationName.Substring( 0, Animator.CurrentAnimationName.LastIndexOf( "flip" ) );
							if ( Animator.HasAnimationByName( unflippedAnim ) )
							{
								PlayAnimation( unflippedAnim, true, Animator.PlaySpeed );
							}
						}
					}
				}

				// The base flag is set after the animation swap, and the overlay and equipment
				// then copy the resulting value.
				base.HorizontalFlipped = value;
				_overlayAnimator.HorizontalFlipped = HorizontalFlipped;
				if ( _equipmentAnimator != null )
				{
					_equipmentAnimator.HorizontalFlipped = HorizontalFlipped;
				}
			}
		}

		public virtual float Scale
		{
			get
			{
				return Animator.Scale;
			}
			set
			{
				// Reads come from the main animator alone. Writes go to the overlay, the equipment
				// and every component.
				Animator.Scale = value;
				_overlayAnimator.Scale = value;

				if ( _equipmentAnimator != null )
				{
					_equipmentAnimator.Scale = value;
				}

				foreach ( var component in _components )
				{
					component.Scale = value;
				}
			}
		}

		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;

				// Update object visual components
				_overlayAnimator.Visible = !_overlayAnimator.Paused && value;

				if ( _equipmentAnimator != null )
				{
					_equipmentAnimator.Visible = !_equipmentAnimator.Paused && value;
				}

				foreach ( var component in _components )
				{
					component.Visible = value;
				}
			}
		}

		public override bool Paused
		{
			get
			{
				return base.Paused;
			}
			set
			{
				base.Paused = value;

				// Update object visual components
				if ( _overlayAnimator.Visible )
				{
					_overlayAnimator.Paused = value;
				}

				if ( _equipmentAnimator?.Visible ?? false )
				{
					_equipmentAnimator.Paused = value;
				}

				if ( _isCustomVehicleAnimatorAnim )
				{
					if ( _vehicleAnimator?.Visible ?? false )
					{
						_vehicleAnimator.Paused = value;
					}
				}

				foreach ( var component in _components )
				{
					component.AnimationPaused = value;
				}
			}
		}

		public override bool IsTranslucent
		{
			get
			{
				var animator = Animator;
				// Any alpha other than 255 on the main animator counts as translucent. A null
				// animator reports opaque.
				return ( animator != null ) ? animator.AnimColor.A != 255 : false;
			}
		}
		
		public Vector3 OverlayAnimationOffset { get; set; }

		public override bool IsVisibleOnScreen
		{
			get { return base.IsVisibleOnScreen; }
			protected set
			{
				// Every attached visual, including the vehicle animator, gets the same on-screen
				// flag so off-screen culling treats them as one object.
				base.IsVisibleOnScreen = value;

				_overlayAnimator.IsVisibleOnScreen = value;

				if ( _equipmentAnimator != null )
				{
					_equipmentAnimator.IsVisibleOnScreen = value;
				}

				if ( _vehicleAnimator != null )
				{
					_vehicleAnimator.IsVisibleOnScreen = value;
				}

				foreach ( var comp in _components )
				{
					comp.IsVisibleOnScreen = value;
				}
			}
		}

		public VehicleType VehicleType
		{
			get => _vehicleType;

			set
			{
				// Assigning the current type does nothing, so the vehicle animation is not
				// restarted. A type with no entry in VEHICILE_ANIM_INFOS only stores the value and
				// leaves the animator and shadows unchanged.
				if ( _vehicleType != value )
				{
					_vehicleType = value;

					VehicleAnimationInfo animInfo;
					if ( VEHICILE_ANIM_INFOS.TryGetValue( _vehicleType, out animInfo ) )
					{
						bool isNewVehicleAnimator = _vehicleAnimator == null;
						if ( isNewVehicleAnimator )
						{
							_vehicleAnimator = new AnimatedObject2d();
						}
						_vehicleAnimator.AnimationSetPath = animInfo.AnimationSet;
						_vehicleAnimator.Init();
						// The message handler is attached only when the animator is created, so
						// later type changes don't stack duplicate handlers.
						if ( isNewVehicleAnimator )
						{
							_vehicleAnimator.AnimMessageTriggered += ( sender, e ) => { AnimationMessageReceived( _vehicleAnimator, e.Message ); };
						}

						// Outside the editor, the current body speed and facing are recorded as
						// the vehicle's previous values. This step reads BodyComponent, so a body
						// must exist at runtime.
						if ( !ContextManager.Singleton.EditorMode )
						{
							_vehiclePreviousSpeed = BodyComponent.Displacement.Speed;
							_vehiclePreviousFacing = HorizontalFlipped;
						}

						// Messages are turned off while the first vehicle animation starts, so
						// starting it does not reach AnimationMessageReceived. They are turned
						// back on right after.
						_vehicleAnimator.EnableAnimationMessages = false;
						PlayVehicleAnimation( _vehicleAnimationState, false, 1f );
						_vehicleAnimator.EnableAnimationMessages = true;

						// A flying vehicle turns off both ground shadows. This setter does not
						// turn them back on for other types.
						if ( HasFlyingVehicle )
						{
							_shadow.ShadowType = ShadowRenderer.ShadowTypes.None;
							_shadow.SetupShadowType();
							if ( _shadowEquipment != null )
							{
								_shadowEquipment.ShadowType = ShadowRenderer.ShadowTypes.None;
								_shadowEquipment.SetupShadowType();
							}
						}
					}
				}
			}
		}

		public ShadowRenderer Shadow => _shadow;
		public ShadowRenderer ShadowEquipment => _shadowEquipment;

		public virtual bool ShouldRenderShadow => ShouldRenderAnimator;
		public virtual bool ShouldRenderPrimaryShadow => ShouldRenderAnimator;
		public virtual bool IsVehicleVisibleAndRendered => Animator.VisibleAndRendered;
		public virtual bool ShouldRenderVehicle => ShouldRenderAnimator;

		/// <summary>
		/// The character asks for a network update while any replication flag is pending, while the
		/// freeze helper wants replication, or when the base class does.
		/// </summary>
		public override bool ShouldUpdateNetwork => _replicateCurrentHitReceivedResult ||
		                                            _replicateInstantaneousHitReceivedResult ||
		                                            _replicateHomingData[0] ||
		                                            _replicateHomingData[1] ||
		                                            _replicateGrabTarget ||
		                                            _replicateGrabInstigator ||
		                                            _replicateHorizontalFlip ||
		                                            _freezable.WantsReplication ||
		                                            base.ShouldUpdateNetwork;

		public override bool HasDynamicBoxes => true;

		public bool? CanAutoScrollOverride { get; set; }

		protected virtual bool CanStepHop => false;

		public bool IsTurningAround { get; set; } = false;

		public TintedFlashFX TintedFlashEffect => _tintedFlashFX;

		/// <summary>
		/// The character must be grabbable by class, on the ground or hurt, not KO, not knocked
		/// down, not invulnerable, and not in an invincible attack.
		/// </summary>
		public virtual bool CanCurrentlyBeGrabbed => CanBeGrabbed &&
		                                             ( IsOnGround || IsInStateHurt ) &&
		                                             !IsInStateKO &&
		                                             !IsInStateKnockdown &&
		                                             !IsInvulnerable &&
		                                             ( CurrentAttack == null || !CurrentAttack.IsInvincible );

		/// <summary>
		/// A KO or dead character can still deal damage while IsThrownByOpponent is set.
		/// </summary>
		public virtual bool CanCurrentlyDoDamage => ( !IsInStateKO && !IsDead ) || IsThrownByOpponent;

		public virtual bool CanCurrentlyGrab => CanGrab;

		protected virtual bool CanBeFrozen => _canCurrentlyBeFrozen;

		public virtual bool CanDie => true;

		public virtual bool IsInSynchronizedAttackAsVictim => false;

		protected virtual bool EquipmentRenderInFront => true;

		protected virtual ShieldSetupType ShieldSetup => ShieldSetupType.ShieldBlocker;

		public override bool IgnoreReplicatedPosition => base.IgnoreReplicatedPosition || (IsThrownByOpponent && ShouldThrownBounce);

		/// <summary>
		/// In low-gravity games all three gravity values switch to the survival low-gravity
		/// settings.
		/// </summary>
		public virtual float GravityAcceleration => GameInfo.Singleton.IsLowGravity ? GameSettings.Singleton.SurvivalLowGravityAcceleration : GameSettings.Singleton.GravityAcceleration;

		public virtual float GravityMaxSpeed => GameInfo.Singleton.IsLowGravity ? GameSettings.Singleton.SurvivalLowGravityMaxSpeed : GameSettings.Singleton.GravityMaxSpeed;

		public virtual float JumpGravityAcceleration => GameInfo.Singleton.IsLowGravity ? GameSettings.Singleton.SurvivalLowGravityJumpAcceleration : GameSettings.Singleton.JumpGravityAcceleration;

		public float CurrentKnockdownImpulseScale
		{
			get
			{
				// For example, a KnockdownImpulseScale of 1.5 with a bouncing-enemies factor of 2
				// gives 3. SetupPushback uses the same survival check.
				float factor = KnockdownImpulseScale;
				if ( ( GameInfo.Singleton.GameMode == GameMode.Survival ) && GameInfo.Singleton.SurvivalInfo.ModifierProfile.IsActive( SurvivalModifier.BouncingEnemies ) )
				{
					factor *= GameSettings.Singleton.SurvivalBouncingEnemiesPushbackFactor;
				}

				return factor;
			}
		}

		public MeleeAttackStats CurrentAttack
		{
			get => _currentAttack;
			protected set => _currentAttack = value;
		}

		protected AttackStats CurrentBodyAttack
		{
			get => _currentBodyAttack;
			set => _currentBodyAttack = value;
		}

		public GameObject2d LastAttacker
		{
			get => _lastAttacker;
			protected set
			{
				_lastAttacker = value;
				// The replication flag takes CanReplicate as it stands when the attacker is
				// assigned.
				_replicateLastAttacker = CanReplicate;
			}
		}

		public float GrabReachRadius
		{
			get; private set;
		}

		public float GrabZoneRadius
		{
			get; private set;
		}
		
		/// <summary>
		/// Grab slot offsets are half the reach and zone vectors. For example, a GrabReach of (40,
		/// 20) gives (20, 10), and Init sets GrabReachRadius to 40.
		/// </summary>
		public virtual Vector2 GrabSlotReachOffset => GrabReach / 2;

		public virtual Vector2 GrabSlotZoneOffset => GrabZone / 2;

		/// <summary>
		/// The height gained relative to _startingJumpHeight.
		/// </summary>
		protected float CurrentJumpHeight => Position.Z - _startingJumpHeight;

		public override bool ShouldGameSync => true;

		public bool IsThrownByOpponent { get; protected set; } = false;

		public virtual bool IsTossedByOpponent => false;

		public bool CanFriendlyFire { get; protected set; } = false;

		public Character SyncedReactionInstigator { get; protected set; }
		public Character SyncedReactionTarget { get; protected set; }

		protected virtual bool CanAlwaysBlock => false;

		protected virtual bool CanGetBurnDamage => false;

		protected virtual bool CanGetFreezeDamage => false;

		protected virtual bool CanGetElectricDamage => false;

		protected virtual bool CanGetSquishedDamage => false;

		public override bool CanHitNewVictim => !IsFrozen;

		public virtual GameObject2d[] DefaultProjectileObjectsToIgnore => null;

		/// <summary>
		/// Players lose armor from an attack during its recovery state. Other characters keep it in
		/// every attack state.
		/// </summary>
		private bool CanBeArmored => ( _currentAttackState != AttackStates.Recovery ) || ( !( this is Player ) );

		public virtual bool IsCurrentlyArmored
		{
			get
			{
				// Armor needs at least one source (permanent, timed, no-KO or from the attack) and
				// also _isArmorActive.
				var isArmoredFromAttack = CanBeArmored && ( CurrentAttack?.IsArmor ?? false );
				var canBeArmored = HasPermanentArmor || HasArmor || HasArmorNoKO || isArmoredFromAttack;
				return canBeArmored && _isArmorActive;
			}
		}

		public virtual bool IsBlockingWithMutagen => false;

		public virtual bool IsWeakEnoughToBeGrabbed => true;

		public virtual bool CanRevive => true;

		[GameObjectAttributes( GameObjectAttributes.PropertyScope.Class )]
		[Category( "Class - Health" )]
		[Description( "Maximum health" )]
		public int MaxHP
		{
			get => _damageTaker.MaxHP;
			set => _damageTaker.MaxHP = value;
		}

		public int MinHP
		{
			get => _damageTaker.MinHP;
			set => _damageTaker.MinHP = value;
		}

		public int HP
		{
			get => _damageTaker.HP;
			// Writes are clamped to the range MinHP to MaxHP. With 0 and 100, setting 130 stores
			// 100 and setting -5 stores 0. MaxHP and MinHP are passed on without checks.
			set => _damageTaker.HP = value.Clamp( MinHP, MaxHP );
		}

		public virtual int CurrentHP => HP;

		[GameObjectAttributes( GameObjectAttributes.PropertyScope.Instance )]
		[Category( "Instance - Reward" )]
		[Description( "Specifies wether the reward should be dropped at the location of this Object" )]
		public bool SnapRewardToLocation { get; set; }

		public Pickup PickupToDrop => PickupToDropHandle.To<Pickup>();

		public float HPRatio => _damageTaker.HPRatio;

		public bool IsDead => _damageTaker.IsDead;

		public bool IsKO => IsDead;

		public bool InvulnerableOnHurt
		{
			get => _damageTaker.InvulnerableOnHurt;
			set => _damageTaker.InvulnerableOnHurt = value;
		}

		public bool IsInvulnerable => _damageTaker.IsInvulnerable;

		public bool CanBeHurt
		{
			get => _damageTaker.CanBeHurt;
			set => _damageTaker.CanBeHurt = value;
		}

		public virtual bool Hurt( DamageInfo dmg )
		{
			// A null value or one that isn't a DamageInfoEx is refused with false, and no damage
			// is applied.
			if ( dmg == null )
			{
				return false;
			}

			DamageInfoEx dmgEx = dmg as DamageInfoEx;
			if ( dmgEx == null )
			{
				return false;
			}

			int damageAmount = (int) dmgEx.GetDamage( this );

			// When immediate damage is forced, the NoImmediateDamage flag is cleared on the
			// caller's object itself. Otherwise a set flag brings the amount to 0, but Hurt(int)
			// still runs, so hurt handling happens with zero damage. The amount from GetDamage is
			// truncated to an int.
			var forceImmediateDamageCheck = dmgEx.CanForceImmediateDamage( this );
			if ( forceImmediateDamageCheck )
			{
				dmg.DamageProperties &= ~DamageFlag.NoImmediateDamage;
			}

			if ( !forceImmediateDamageCheck && ( ( dmg.DamageProperties & DamageFlag.NoImmediateDamage ) != 0 ) )
			{
				damageAmount = 0;
			}

			return Hurt( damageAmount );
		}

		public virtual bool Hurt( int damage ) => _damageTaker.Hurt( damage );

		public virtual void HurtDirect( int damage ) => _damageTaker.HurtDirect( damage );

		public virtual bool Heal( int amount ) => _damageTaker.Heal( amount );

		public bool IsFrozen => _freezable.IsFrozen;

		public bool StartFreeze( float duration, bool forced = false ) => _freezable.StartFreeze( duration, forced );

		public void StopFreeze() => _freezable.StopFreeze();

		public virtual void InitializePushback( AttackResult result ) => _pushback.InitializePushback( result.DamageInfo.PushbackImpulse, result.Normal );

		public virtual void InitializePushback( Impulse impulse, Vector3 normal ) => _pushback.InitializePushback( impulse, normal );

		public virtual void ApplyPushback( GameObject2d instigator ) => _pushback.ApplyPushback( instigator );

		public bool CanPushbackBeMirrored => _pushback.CanPushbackBeMirrored;

		public void ApplyMirroredPushback( Vector3 initialSpeed ) => _pushback.ApplyMirroredPushback( initialSpeed );

		public void ResetMirroredPushback() => _pushback.ResetMirroredPushback();

		public bool IsShaking => _shakable.IsShaking;

		public void StartHitShake()
		{
			// Hit, block and custom shakes are skipped when shaking is turned off in the settings.
			// StopShake is not gated.
			if ( SettingsSaveGame.StaticShakingEnabled )
			{
				_shakable.StartShake( GameSettings.Singleton.HitShakeDuration, GameSettings.Singleton.HitShakeFrequency, GameSettings.Singleton.HitShakeAmplitude );
			}
		}

		public void StartBlockShake()
		{
			if ( SettingsSaveGame.StaticShakingEnabled )
			{
				_shakable.StartShake( GameSettings.Singleton.BlockShakeDuration, GameSettings.Singleton.BlockShakeFrequency, GameSettings.Singleton.BlockShakeAmplitude );
			}
		}

		public void StartShake( float duration, float frequency, float amplitude )
		{
			if ( SettingsSaveGame.StaticShakingEnabled )
			{
				_shakable.StartShake( duration, frequency, amplitude );
			}
		}

		public void StopShake() => _shakable.StopShake();

		/// <summary>
		/// An override, when set, wins. Otherwise a character on foot auto-scrolls unless
		/// IgnoreAutoScrollWithoutVehicle is set, and a KO character lying on the ground
		/// auto-scrolls even with a vehicle.
		/// </summary>
		public virtual bool CanAutoScroll => CanAutoScrollOverride ?? ( ( ( VehicleType == VehicleType.None ) && !IgnoreAutoScrollWithoutVehicle ) || ( IsInStateKO && IsOnGround ) );

		public virtual bool CanDespawnOutsideAutoScroll => CanAutoScroll;

		public virtual bool ShouldSpawnFromAutoScrollEdge => false;

		/// <summary>
		/// KO characters on the ground move at the dead-character speed factor. All others use the
		/// active factor.
		/// </summary>
		public virtual float AutoScrollSpeedFactor => ( IsInStateKO && IsOnGround ) ? EngineSettings.Singleton.AutoScrollDeadCharacterSpeedFactor : EngineSettings.Singleton.AutoScrollActiveCharacterSpeedFactor;

		public override void Init()
		{
			// base.Init comes first because every later step reads Animator and its animation
			// data.
			base.Init();

			// The flash effect matches the main animator's shader type. Equipment always uses the
			// standard variant.
			if ( Animator.AnimationData.HasIndexedShader )
			{
				_tintedFlashFX = new IndexedTintedFlashFX();
			}
			else
			{
				_tintedFlashFX = new StandardTintedFlashFX();
			}

			IdleAnim.Source = Animator;
			RunAnim.Source = Animator;
			TurnAnim.Source = Animator;
			VehicleRunStartAnim.Source = Animator;
			VehicleRunAnim.Source = Animator;
			VehicleRunToIdleAnim.Source = Animator;

			// The overlay plays from the same animation set as the main animator.
			_overlayAnimator.AnimationSetPath = AnimationSet;
			_overlayAnimator.Init();

			// Re-running the setter rebuilds the equipment animator and shadow when a path is
			// stored but the animator is gone, for example after Uninit.
			if ( ( _equipmentAnimator == null ) && ( !string.IsNullOrEmpty( _equipmentAnimationSet ) ) )
			{
				EquipmentAnimationSet = _equipmentAnimationSet;
			}

			if ( _equipmentAnimator != null )
			{
				_equipmentAnimator.Init();
				// Uninit drops the equipment animator, so each Init subscribes a fresh animator
				// once.
				_equipmentAnimator.AnimMessageTriggered += ( sender, e ) => { AnimationMessageReceived( _equipmentAnimator, e.Message ); };

				_equipmentTintedFlashFX = new StandardTintedFlashFX();
			}

			// The helpers are set up before the shadows and effects. Pushback setup reads the game
			// mode when Init runs.
			_damageTaker.Setup( this );
			_freezable.Setup( this, BodyComponent );

			SetupPushback();

			_shakable.Setup( this );

			// A radius is the larger component of its vector. For example, a GrabZone of (30, 50)
			// gives 50.
			GrabReachRadius = Math.Max( GrabReach.X, GrabReach.Y );
			GrabZoneRadius = Math.Max( GrabZone.X, GrabZone.Y );

			_shadow.ShadowSource = Animator;
			_shadow.ShadowType = _classShadowType;

			_shadow.Init();

			// An equipment shadow is set up only when both it and the equipment animator exist,
			// and it uses the class shadow type.
			if ( ( _equipmentAnimator != null ) && ( _shadowEquipment != null ) )
			{
				_shadowEquipment.ShadowSource = _equipmentAnimator;
				_shadowEquipment.ShadowType = _classShadowType;
				_shadowEquipment.Init();
			}

			if ( !ContextManager.Singleton.EditorMode )
			{
				// Setup Trail
				_trail?.Init( Animator.AnimationData.HasIndexedShader );
				_trail?.Setup( Animator );

				_tintedFlashFX.Init();
				_equipmentTintedFlashFX?.Init();

				if ( !string.IsNullOrEmpty( DeathFXPath ) )
				{
					// Each death effect path gets a pool of 5 instances.
					GameObjectPoolManager.Singleton.AddPool( DeathFXPath, 5, true );
				}

				if ( !string.IsNullOrEmpty( PreDeathFXPath ) )
				{
					GameObjectPoolManager.Singleton.AddPool( PreDeathFXPath, 5, true );
				}

				var pickup = PickupToDrop;
				if ( pickup != null )
				{
					// The pickup to drop is kept inactive at start.
					pickup.StartActive = false;
				}

				var trigger = DeathTriggerHandle.Object;
				if ( trigger != null )
				{
					// If this object has a DeathTrigger, send it a message to begin activation.
					SendMessage( trigger, (int) CalteRia.Messaging.MessageType.Activate );
				}
			}

			// Components are initialized last, after the animators and shadows they may read.
			foreach ( var component in _components )
			{
				component.Init();
			}
		}

		public override void Uninit()
		{
			// Components are torn down before the visuals and base.Uninit. Equipment and vehicle
			// animators are set to null, so the next Init or VehicleType change creates new ones.
			foreach ( var component in _components )
			{
				component.Uninit();
			}

			_overlayAnimator.Uninit();
			_equipmentAnimator?.Uninit();
			_equipmentAnimator = null;
			_vehicleAnimator?.Uninit();
			_vehicleAnimator = null;
			_vehicleIdleParticleActive = false;
			_vehicleIdleParticleFX?.Uninit();
			_vehicleIdleParticleFX = null;
			_vehicleSparkParticleActive = false;
			_vehicleSparkParticleFX?.Uninit();
			_vehicleSparkParticleFX = null;
			_shadow.Uninit();
			_shadowEquipment?.Uninit();
			_tintedFlashFX?.Uninit();
			_equipmentTintedFlashFX?.Uninit();

			base.Uninit();
		}

		protected override void AddMessageLinks()
		{
			base.AddMessageLinks();
			// The messages handled in ProcessMessage (Character.TickAndRender.cs).
			LinkMessage( (int)GameNetworkMessageType.CharacterAttacked );
			LinkMessage( (int)GameNetworkMessageType.ProjectileSpawned );
			LinkMessage( (int)GameNetworkMessageType.ProjectileSpawnedEx );
			LinkMessage( (int)GameNetworkMessageType.CharacterKill );
		}

		/// <summary>
		/// Every added component takes part in this class's Init and Uninit, scale, visibility,
		/// pause and on-screen updates. Removing a component ignores null and clears its owner.
		/// </summary>
		protected void AddComponent( CharacterComponent component )
		{
			_components.Add( component );
			component.Owner = this;
		}

		protected void RemoveComponent( CharacterComponent component )
		{
			if ( component != null )
			{
				_components.Remove( component );
				component.Owner = null;
			}
		}

		public void SetupPushback()
		{
			// The factor stays 1 except in survival with bouncing enemies, where it scales
			// PushbackSpeedFactor.
			float factor = 1;
			if ( ( GameInfo.Singleton.GameMode == GameMode.Survival ) && GameInfo.Singleton.SurvivalInfo.ModifierProfile.IsActive( SurvivalModifier.BouncingEnemies ) )
			{
				factor = GameSettings.Singleton.SurvivalBouncingEnemiesPushbackFactor;
			}

			_pushback.Setup( this, PushbackSpeedFactor * factor );
		}

		public virtual void SetTextureColor( Color color )
		{
			// The tint goes to the main animator and to each other animator that exists.
			Animator.AnimColor = color;

			if ( _overlayAnimator != null )
			{
				_overlayAnimator.AnimColor = color;
			}

			if ( _equipmentAnimator != null )
			{
				_equipmentAnimator.AnimColor = color;
			}

			if ( _vehicleAnimator != null )
			{
				_vehicleAnimator.AnimColor = color;
			}
		}
	}
}
