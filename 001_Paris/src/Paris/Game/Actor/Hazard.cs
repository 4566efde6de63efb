/*
 * Runs an environmental hazard actor through a finite state machine. Its states are waiting for a
 * trigger, spinning on, idle (active and dealing damage), spinning off, off, dead, and hidden for
 * survival mode. Reset clears the timers and picks the starting state. The Idle state builds the
 * damage info that attack boxes read through GetAttackBoxDamageInfo; when AttackRadius is set, it
 * instead damages characters inside a sphere and remembers them for a grace period so they are not
 * hit again every frame. Hits reported through OnAttackOutcome can send the hazard to Dead, which
 * plays death visuals, optionally blinks and despawns. Network roles decide which peer advances
 * timers and deals damage, and in auto-scroll levels a warning icon is placed from the hazard's
 * predicted arrival time at the camera.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Paris;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Damage;
using CalteRia.GameObject;
using CalteRia.Gameplay;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Actor.Camera;
using Paris.Game.Combat;
using Paris.Game.Damage;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System.FSM;
using Microsoft.Xna.Framework;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor
{
	public class Hazard : Actor2d, ITrigger3DListener, IAutoScrollObject, ICameraBlockWaveObject
	{
		/// <summary>
		/// Kept under the hazard by the Position setter and shown or hidden through HasShadow.
		/// </summary>
		protected ShadowRenderer _shadow = new ShadowRenderer();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_SOUND)]
		[Description("")]
		public SoundID HitTargetSound { get; set; } = new SoundID();

		protected const string CATEGORY_CLASS_SOUND = "Class - Sound";
		protected const string CATEGORY_CLASS_VISUAL = "Class - Visual";
		protected const string CATEGORY_CLASS_HAZARD = "Class - Hazard";

		protected const string CATEGORY_INSTANCE_HAZARD = "Instance - Hazard";

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("")]
		public bool StopAnimationForBlinkOnDeath { get; set; } = true;

		/// <summary>
		/// Set in Reset outside the editor when the scene holds an AutoScrollController; it drives
		/// the warning icon, passive speed and wave blocking.
		/// </summary>
		protected bool _isAutoScollLevel = false;
		protected AnimationID _activeAnimation = new AnimationID();

		/// <summary>
		/// Besides storing the value, the setter switches the animator's texture at once, so a
		/// palette change is visible immediately.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("Palette used for this hazard")]
		public AnimationTextureID DefaultPalette
		{
			get => _defaultPalette;
			set
			{
				_defaultPalette = value;
				Animator.CurrentAnimationTextureID = value.GetTextureID();
			}
		}

		protected AnimationID _editorAnimation = new AnimationID();
		protected AnimationTextureID _defaultPalette = new AnimationTextureID();
		protected float _timeAlive = 0;
		float _hitTargetDeathDelayTimer = 0;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("Does this hazard blink when dying?")]
		public bool BlinkOnDeath { get; set; }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("")]
		public bool WaitForAnimationFinishForBlinkOnDeath { get; set; }

		/// <summary>
		/// In editor mode the new animation is shown right away only when no valid editor animation
		/// overrides it.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("Active/Idle animation")]
		public AnimationID ActiveAnimation
		{
			get => _activeAnimation;
			set
			{
				_activeAnimation = value;
				if (ContextManager.Singleton.EditorMode && !_editorAnimation.IsValid)
					Animator.CurrentAnimationID = _activeAnimation.GetAnimID();
			}
		}

		/// <summary>
		/// In editor mode a valid editor animation replaces whatever the animator currently shows.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("Editor-only animation")]
		public AnimationID EditorAnimation
		{
			get => _editorAnimation;
			set
			{
				_editorAnimation = value;
				if (ContextManager.Singleton.EditorMode && _editorAnimation.IsValid)
					Animator.CurrentAnimationID = _editorAnimation.GetAnimID();
			}
		}

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("Waiting animation")]
		public AnimationID WaitingAnimation { get; set; } = new AnimationID();

		[ActorPath("FX", typeof(ParticleFX))]
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("The particle effect to play when active/idle.")]
		public string ActiveFXPath { get; set; } = "";

		/// <summary>
		/// A hazard never holds the camera while inactive; whether it blocks wave completion comes
		/// from CanBlockWaveCompletion.
		/// </summary>
		public bool CanBlockCameraWhenInactive => false;
		public bool IsBlockingWaveCompletion => CanBlockWaveCompletion;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("Off animation")]
		public AnimationID OffAnimation { get; set; } = new AnimationID();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("Spin On animation")]
		public AnimationID SpinOnAnimation { get; set; } = new AnimationID();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("Spin Off animation")]
		public AnimationID SpinOffAnimation { get; set; } = new AnimationID();

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("Active animation")]
		public AnimationID DeathAnimation { get; set; } = new AnimationID();

		[ActorPath("FX", typeof(ParticleFX))]
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("The effect to spawn when this hazard dies.")]
		public string DeathFXPath { get; set; } = "";

		/// <summary>
		/// If a radius is set, this will be the offset of the sphere.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("(Optional) If a radius is set, this will be the offset of the sphere.")]
		public Vector3 AttackRadiusOffset { get; set; } = Vector3.Zero;


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("")]
		public bool DespawnAfterDeath { get; set; } = true;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("")]
		public AttackTargetType AttackTargets { get; set; } = AttackTargetType.Players;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("")]
		public string Attack { get; set; }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("(Optional) If > 0, instead of using attack boxes the attack will use a sphere with this radius to detect victims.")]
		public float AttackRadius { get; set; }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("(Optional) If > 0 and AttackRadius > 0, instead of using AttackRadius against players, the attack will use this radius.")]
		public float AttackRadiusPlayer { get; set; }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("")]
		public bool IsMultihit { get; set; } = true;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("(Optional) If > 0, the hazard will die after the time limit.")]
		public float TimeLimit { get; set; } = 0;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("(Optional) If > 0, duration before switching off")]
		public float OnTimer { get; set; } = 0;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("(Optional) If > 0, duration before switching on")]
		public float OffTimer { get; set; } = 0;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("Is this hazard on before arena has started?")]
		public bool SurvivalEnabledOutsideArena { get; set; } = false;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("(Optional) If > 0, duration before switching on the first time -- otherwise, hazards are switched on immediately when used.")]
		public float OffTimerInitial { get; set; } = 0;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("Will this hazard die after it deals an attack to something?")]
		public bool DieOnHitTarget { get; set; } = false;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("If this hazard dies when hitting a target, how long should it wait?")]
		public float DieOnHitTargetDelay { get; set; } = 0;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("Teleport the target when it hits them?")]
		public bool TeleportTargetOnHit { get; set; } = false;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("")]
		public Vector3 TeleportOffset { get; set; }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("Should display a warning icon in auto-scroll levels?")]
		public bool PlayWarningInAutoscroll { get; set; } = true;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("Should the camera block / combat wave system wait for this hazard to complete?")]
		public bool BlockWaveCompletion { get; set; }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_HAZARD)]
		[Description("Should the camera block / combat wave system wait for this hazard to complete?")]
		public bool BlockWaveCompletionNonAutoScroll { get; set; }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_HAZARD)]
		[Description("Should the hazard ignore auto-scroll?")]
		public bool IgnoreAutoScroll { get; set; } = false;

		/// <summary>
		/// Keeps the shadow under the hazard on every move; without a body the shadow's floor
		/// height falls back to 0.
		/// </summary>
		public override Vector3 Position
		{
			get => base.Position;
			set
			{
				base.Position = value;
				_shadow.ObjectPosition = value;
				_shadow.FloorHeight = BodyComponent == null ? 0 : BodyComponent.FloorHeight;
			}
		}

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_VISUAL)]
		[Description("")]
		public bool HasShadow
		{
			get => _hasShadow;
			set
			{
				_hasShadow = value;
				_shadow.Visible = value;
			}
		}
		bool _hasShadow = true;

		/// <summary>
		/// Mirrors on-screen visibility into the warning icon so both agree.
		/// </summary>
		public override bool IsVisibleOnScreen
		{
			get => base.IsVisibleOnScreen;
			protected set
			{
				base.IsVisibleOnScreen = value;
				_warning.IsVisibleOnScreen = value;
			}
		}

		/// <summary>
		/// Starts or stops the emitters of the live active effect, if one exists, so the particles
		/// follow the hazard being enabled or disabled.
		/// </summary>
		public override bool Active
		{
			get => base.Active;
			set
			{
				base.Active = value;
				if (Active)
				{
					if (_activeFX != null)
						_activeFX.StartEmitters();
				}
				else
				{
					if (_activeFX != null)
						_activeFX.StopEmitters();
				}
			}
		}

		/// <summary>
		/// Outside a network session the base role is used. Online, the host is the authority. A
		/// client gets SharedAuthority when local players are authoritative in the engine settings,
		/// and is only a simulated proxy otherwise.
		/// </summary>
		public override NetworkRole Role
		{
			get
			{
				if (NetworkManagerBase.Singleton.IsConnected)
				{
					if (EngineSettings.Singleton.LocalPlayersAuthoritative)
					{
						if (!NetworkManagerBase.Singleton.IsHost)
							return NetworkRole.SharedAuthority;
						else
							return NetworkRole.Authority;
					}
					else
					{
						if (!NetworkManagerBase.Singleton.IsHost)
							return NetworkRole.SimulatedProxy;
						else
							return NetworkRole.Authority;
					}
				}
				else
					return base.Role;
			}
		}

		/// <summary>
		/// Mirror of Role, describing the other end of the connection: a client sees the host as
		/// Authority, and the host sees clients as SharedAuthority or SimulatedProxy under the same
		/// setting.
		/// </summary>
		public override NetworkRole RemoteRole
		{
			get
			{
				if (NetworkManagerBase.Singleton.IsConnected)
				{
					if (EngineSettings.Singleton.LocalPlayersAuthoritative)
					{
						if (!NetworkManagerBase.Singleton.IsHost)
							return NetworkRole.Authority;
						else
							return NetworkRole.SharedAuthority;
					}
					else
					{
						if (!NetworkManagerBase.Singleton.IsHost)
							return NetworkRole.Authority;
						else
							return NetworkRole.SimulatedProxy;
					}
				}
				else
					return base.RemoteRole;
			}
		}

		public override bool HasDynamicBoxes
		{
			get { return true; }
		}

		/// <summary>
		/// Always part of game sync, which carries _offDidInitialDelay through WritePacket and
		/// ReadPacket.
		/// </summary>
		public override bool ShouldGameSync
		{
			get { return true; }
		}

		/// <summary>
		/// Operator precedence reads this as (BlockWaveCompletion and an auto-scroll level) or
		/// BlockWaveCompletionNonAutoScroll, so the instance flag alone makes the hazard block in
		/// any level.
		/// </summary>
		public virtual bool CanBlockWaveCompletion => BlockWaveCompletion && _isAutoScollLevel || BlockWaveCompletionNonAutoScroll;

		/// <summary>
		/// Shared-authority clients also count as having damage authority, so the sphere damage in
		/// StateIdle runs on them too.
		/// </summary>
		public override bool HasDamageAuthority => base.HasDamageAuthority || Role == NetworkRole.SharedAuthority;

		/// <summary>
		/// True for a non-pooled hazard in a survival context in two cases: the arena has not
		/// started and the hazard is not enabled outside it, or its Id is not among the active wave
		/// members.
		/// </summary>
		protected bool ShouldSurivivalHide =>
			!PoolObject &&
			GameInfo.Singleton.GameMode == GameMode.Survival &&
			(ContextManager.Singleton.CurrentContext is SurvivalContext context) &&
				(!context.Manager.IsInArena && !SurvivalEnabledOutsideArena || !context.Manager.ActiveWaveMembers.Contains(Id));

		/// <summary>
		/// Starting state outside the editor, checked in priority order: survival hiding first,
		/// then an initial off delay, then a spin-on animation, else Idle. For example,
		/// OffTimerInitial 2 together with a spin-on animation still starts in Off.
		/// </summary>
		protected virtual byte InitialState
		{
			get
			{
				if (ShouldSurivivalHide)
					return (byte) HazardState.SurvivalHidden;
				else if (OffTimerInitial > 0)
					return (byte) HazardState.Off;
				else if (!SpinOnAnimation.IsEmpty)
					return (byte) HazardState.SpinOn;
				else
					return (byte) HazardState.Idle;
			}
		}

		/// <summary>
		/// Called when a trigger takes charge of the hazard; it parks the FSM in WaitingForTrigger
		/// until OnTriggered fires.
		/// </summary>
		public void OnTriggerSetup(Trigger3D trigger)
		{
			_fsm.SetState((byte) HazardState.WaitingForTrigger);
		}

		/// <summary>
		/// Does nothing unless the hazard is still waiting, so repeated triggers don't restart it;
		/// it passes through SpinOn only when that animation exists.
		/// </summary>
		public virtual void OnTriggered(Trigger3D trigger, GameObject2d activator)
		{
			if (_fsm.IsInState((byte) HazardState.WaitingForTrigger))
			{
				if (SpinOnAnimation.IsEmpty)
					_fsm.ChangeState((byte) HazardState.Idle);
				else
					_fsm.ChangeState((byte) HazardState.SpinOn);
			}
		}

		public virtual bool CanAutoScroll => !IgnoreAutoScroll;

		/// <summary>
		/// A hazard still waiting for its trigger is kept even outside the auto-scroll view.
		/// </summary>
		public virtual bool CanDespawnOutsideAutoScroll => !_fsm.IsInState((byte) HazardState.WaitingForTrigger);

		public virtual bool ShouldSpawnFromAutoScrollEdge => true;

		public virtual float AutoScrollSpeedFactor => EngineSettings.Singleton.AutoScrollGroundHazardSpeedFactor;

		/// <summary>
		/// Every animation ID is bound to the animator before any state plays one. Outside the
		/// editor, the attack named by Attack is looked up and cast to MeleeAttackStats. Pools of 8
		/// objects are also prepared for the death and active effects, so later spawns draw from
		/// them.
		/// </summary>
		public override void Init()
		{
			base.Init();

			DefaultPalette.Source = Animator;
			WaitingAnimation.Source = Animator;
			ActiveAnimation.Source = Animator;
			EditorAnimation.Source = Animator;
			DeathAnimation.Source = Animator;
			OffAnimation.Source = Animator;
			SpinOffAnimation.Source = Animator;
			SpinOnAnimation.Source = Animator;

			if (!ContextManager.Singleton.EditorMode)
			{
				if (!string.IsNullOrEmpty(Attack))
					_currentAttack = (MeleeAttackStats) AttackList.Singleton.GetAttack(Attack);

				if (!string.IsNullOrEmpty(DeathFXPath))
					GameObjectPoolManager.Singleton.AddPool(DeathFXPath, 8, true);

				if (!string.IsNullOrEmpty(ActiveFXPath))
					GameObjectPoolManager.Singleton.AddPool(ActiveFXPath, 8, true);
			}

			_warning.Init();
			_shadow.ShadowSource = Animator;
			_shadow.Init();
		}

		/// <summary>
		/// The shadow is released before the base actor it takes its image from.
		/// </summary>
		public override void Uninit()
		{
			_shadow.Uninit();
			base.Uninit();
		}

		/// <summary>
		/// The states are added in the same order as the HazardState values used to address them.
		/// </summary>
		protected override void AddStates()
		{
			base.AddStates();

			_fsm.AddState(new FSM.State(StateWaitingForTrigger));
			_fsm.AddState(new FSM.State(StateIdle));
			_fsm.AddState(new FSM.State(StateDead));
			_fsm.AddState(new FSM.State(StateSpinOn));
			_fsm.AddState(new FSM.State(StateSpinOff));
			_fsm.AddState(new FSM.State(StateOff));
			_fsm.AddState(new FSM.State(StateSurvivalHidden));
		}

		public override void Reset()
		{
			base.Reset();

			if (!ContextManager.Singleton.EditorMode)
			{
				// Computed before the state is set, because InitialState, StateIdle and
				// CanBlockWaveCompletion read it; in the editor the previous value is kept.
				_isAutoScollLevel = Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().FirstOrDefault() != null;
			}

			// Collision type and mask are cleared so the body neither hits nor is hit by other
			// bodies through physics, while still colliding with physical and wall tiles. Damage
			// goes through attack boxes and the sphere instead.
			if (BodyComponent != null)
			{
				BodyComponent.CollisionType = CollisionFlag.NONE;
				BodyComponent.CollisionMask = CollisionFlag.NONE;
				BodyComponent.CollideWithTiles = PlayfieldFlag.PHYSICALS | PlayfieldFlag.WALL;
				BodyComponent.CollideWithBoundaryX = false;
				BodyComponent.CollideWithBoundaryY = false;
				BodyComponent.LinkIgnore = true;

				if (!_isAutoScollLevel)
				{
					//Environmental hazards don't need the passive speed because they don't move otherwise.
					BodyComponent.IsAffectedByPlayfieldPassiveSpeed = false;
				}
			}

			// Damage info and the victim grace list are cleared so a reused hazard starts without
			// stale exclusions.
			_currentDamageInfo = null;
			_recentExplosionVictimsInfo.Clear();

			_shadow.Reset();
			_shadow.Visible = HasShadow;

			_timeAlive = 0;
			_hitTargetDeathDelayTimer = 0;

			_warning.Reset();
			_warningWaitingForSetup = false;

			_deathTimer = 0;

			// The state is set last, after all timers and flags are cleared, so the entered state
			// starts from fresh values; the editor always shows Idle.
			if (ContextManager.Singleton.EditorMode)
				_fsm.SetState((byte) HazardState.Idle);
			else
				_fsm.SetState(InitialState);
		}

		/// <summary>
		/// Reads the initial-delay flag ahead of the base data, matching the order WritePacket
		/// writes it, so peers agree on whether the first Off period has already used
		/// OffTimerInitial.
		/// </summary>
		public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
		{
			if (forGameSync)
			{
				_offDidInitialDelay = packetReader.ReadBoolean();
			}

			return base.ReadPacket(packetReader, forGameSync);
		}

		public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
		{
			if (forGameSync)
			{
				packetWriter.Write(_offDidInitialDelay);
			}
			base.WritePacket(packetWriter, forGameSync);
		}

		/// <summary>
		/// A hazard with no animation set but with an active effect would show nothing in the
		/// editor, so it gets a generic hazard icon; Render uses the same test to skip sprite
		/// drawing.
		/// </summary>
		public override string GetEditorTexture()
		{
			if (string.IsNullOrEmpty(AnimationSet) && !string.IsNullOrEmpty(ActiveFXPath))
			{
				return "Editor\\Objects\\Hazard";
			}

			return base.GetEditorTexture();
		}

		/// <summary>
		/// When focus is lost, an active hazard that has died and should despawn is removed; any
		/// other active hazard is reset to its initial state.
		/// </summary>
		public override void LoseFocus()
		{
			base.LoseFocus();

			if (Active)
			{
				if (_fsm.IsInState((byte) HazardState.Dead) && DespawnAfterDeath)
				{
					Despawn();
				}
				else
				{
					Reset();
				}
			}
		}

		public override void Tick(float deltaTime)
		{
			// Grace timers count down every frame and expired entries are dropped; iterating
			// backwards keeps RemoveAt from skipping the entry after a removed one.
			for (int i = _recentExplosionVictimsInfo.Count - 1; i >= 0; --i)
			{
				if (_recentExplosionVictimsInfo[i].Update(deltaTime))
					_recentExplosionVictimsInfo.RemoveAt(i);
			}

			base.Tick(deltaTime);

			_shadow.Tick(deltaTime);
		}

		public override void PostTick(float deltaTime)
		{
			base.PostTick(deltaTime);

			//Remove downward speed from hazards
			if (BodyComponent != null && BodyComponent.PlayfieldCollision.Z < 0 && BodyComponent.Displacement.Speed.Z < 0)
			{
				// Only the Z speed is zeroed, and only while the body reports a negative Z
				// playfield collision and is moving downward; X and Y speed are kept.
				BodyComponent.Displacement.Speed = BodyComponent.Displacement.Speed.WithZ(0);
			}
		}

		public override void RenderShadow()
		{
			// The shadow is drawn only while the hazard is visible, so it blinks along with it
			// during death.
			if (Visible)
				_shadow.Render(GetRenderFlatPriority());

			base.RenderShadow();
		}

		public override void RenderHUD()
		{
			base.RenderHUD();

			_warning.RenderHUD(GetScreenPosition());
		}

		/// <summary>
		/// Only in a networked session, and only when neither this hazard nor the victim has
		/// authority, every detected vulnerability box index is overwritten with -1; otherwise the
		/// list is left unchanged. The base method is not called.
		/// </summary>
		public override void ProcessAttackBoxCollisionsDetected(
			GameObject2d victim, List<int> vulnerabilityBoxIndexes)
		{
			if (NetworkManagerBase.Singleton.IsConnected)
			{
				if (!HasAuthority && !victim.HasAuthority)
				{
					for (int i = 0; i < vulnerabilityBoxIndexes.Count; ++i)
					{
						vulnerabilityBoxIndexes[i] = -1;
					}
				}
			}
		}

		/// <summary>
		/// Ignores hits while inactive, hidden or already dead. With DieOnHitTarget, a hit that did
		/// damage or resolved as a Hit either kills the hazard now or arms the delayed death.
		/// </summary>
		protected virtual void OnHitTarget(AttackResult attackResult)
		{
			if (!Active)
				return;

			if (_fsm.IsInState((byte) HazardState.SurvivalHidden))
				return; //Cleanup Survival leftovers

			if (!_fsm.IsInState((byte) HazardState.Dead))
			{
				if (DieOnHitTarget)
				{
					if (attackResult.DidDamage || attackResult.Result == (int)CalteRia.Damage.AttackResultType.Hit)
					{
						// For example, DieOnHitTargetDelay 0.5 arms a timer that StateIdle counts
						// down on the authority before entering Dead; a delay of 0 dies
						// immediately.
						if (DieOnHitTargetDelay > 0)
						{
							_hitTargetDeathDelayTimer = DieOnHitTargetDelay;
						}
						else
						{
							_fsm.ChangeState((byte) HazardState.Dead);
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps AttackTargets to collision flags; any other value throws.
		/// </summary>
		public override CollisionFlag GetAttackBoxDefaultType()
		{
			switch (AttackTargets)
			{
				case AttackTargetType.PlayersAndEnemies:
					return CollisionFlag.ENEMY | CollisionFlag.PLAYER;
				case AttackTargetType.Players:
					return CollisionFlag.PLAYER;
				case AttackTargetType.Enemies:
					return CollisionFlag.ENEMY;
			}
			throw new NotImplementedException();
		}

		/// <summary>
		/// Only damaging outcomes reach OnHitTarget and play the hit sound, but hit effects spawn
		/// for every result except Unaffected when the result is an AttackResultEx.
		/// </summary>
		public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
		{
			base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

			if (attackResult.DidDamage)
			{
				OnHitTarget(attackResult);

				AudioManager.Singleton.PlaySound(HitTargetSound, -1);
			}

			if (attackResult.Result != (int)CalteRia.Damage.AttackResultType.Unaffected && attackResult is AttackResultEx result)
			{
				result.SpawnHitFX();
			}
		}

		/// <summary>
		/// Every box gets the same info. It is null outside Idle because Reset and StateIdle's
		/// destructor clear it.
		/// </summary>
		public override DamageInfo GetAttackBoxDamageInfo(int index)
		{
			return _currentDamageInfo;
		}

		/// <summary>
		/// Shifts the attack's depth range by the hazard's Y position; without damage info the base
		/// depth is used.
		/// </summary>
		public override Range Get3DAttackBoxDepth(int index)
		{
			if (_currentDamageInfo != null)
				return _currentDamageInfo.Depth.Offset(Position.Y);

			return base.Get3DAttackBoxDepth(index);
		}

		/// <summary>
		/// Nothing is drawn while survival-hidden, and a hazard made only of an active effect, with
		/// no animation set, leaves drawing to its particles.
		/// </summary>
		public override void Render()
		{
			if (_fsm.IsInState((byte) HazardState.SurvivalHidden))
				return;

			if (!string.IsNullOrEmpty(AnimationSet) || string.IsNullOrEmpty(ActiveFXPath))
				base.Render();
		}

		/// <summary>
		/// When selected, draws the attack sphere in orange, centred at the position plus
		/// AttackRadiusOffset and flattened to 2D.
		/// </summary>
		public override void RenderEditor()
		{
			base.RenderEditor();

			if (Selected)
			{
				if (AttackRadius > 0)
				{
					Renderer.Singleton.DrawCircle((Position + AttackRadiusOffset).To2D(), AttackRadius, Color.Orange);
				}
			}
		}

		/// <summary>
		/// Used through ExclusionListConverter to turn the grace list into the characters to
		/// exclude from sphere hits.
		/// </summary>
		protected static Character CharacterOnly(VictimInfo info)
		{
			return info.Victim;
		}

		/// <summary>
		/// Estimates how long the hazard takes to reach the camera centre along X, using its own
		/// acceleration and speed plus the auto-scroll speed when passive speed applies. It returns
		/// false when inactive, when there is no camera, or when arrival is further away than the
		/// threshold.
		/// </summary>
		private bool TrySetupWarning()
		{
			if (Active && Scene != null && Scene.CurrentCamera != null)
			{
				var cameraPos = Scene.CurrentCamera.CenterPos;

				var autoScroll = (AutoScrollController) Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().FirstOrDefault();
				var acceleration = BodyComponent.Displacement.Acceleration.X;
				var speed = BodyComponent.Displacement.Speed.X;

				if (autoScroll != null && autoScroll.CanApplyPassiveSpeed)
					speed += autoScroll.GetEffectiveScrollSpeed(AutoScrollSpeedFactor).X;

				// A MaxSpeed of 0 is passed on as the current speed, which is then used as the
				// cap.
				var time = Vector3Displacement.CalculateTimeToReachPosition(Position.X, acceleration, speed,
					BodyComponent.Displacement.MaxSpeed.X == 0 ? speed : BodyComponent.Displacement.MaxSpeed.X, cameraPos.X);

				// For example, with a threshold of 2 and an arrival time of 1.5 the warning plays,
				// on the right when the hazard is right of the camera centre. Otherwise the method
				// returns false and StateIdle retries on the next tick.
				if (time <= EngineSettings.Singleton.AutoScrollHazardWarningTimeThreshold)
				{
					if (Position.X > cameraPos.X)
						_warning.PlayRight();
					else
						_warning.PlayLeft();

					_warning.Visible = true;
					return true;
				}
			}
			return false;
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Only the constructor step acts: it shows the editor animation in editor mode, otherwise
		/// the waiting animation, falling back to the active one.
		/// </summary>
		protected virtual void StateWaitingForTrigger(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						if (ContextManager.Singleton.EditorMode && EditorAnimation.IsValid)
							PlayAnimation(EditorAnimation.ID, false);
						else if (WaitingAnimation != null && !WaitingAnimation.IsEmpty)
							PlayAnimation(WaitingAnimation.ID, false);
						else
							PlayAnimation(ActiveAnimation.ID, false);

						//Prevent respawn from refreshing hazard timer
						_timeAlive = 0;
					}
					break;
			}
		}

		/// <summary>
		/// The damaging state: its constructor prepares damage info, animation and effect, its tick
		/// runs the warning, timers and sphere damage, and its destructor undoes the setup.
		/// </summary>
		protected virtual void StateIdle(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						// In auto-scroll levels the warning stays hidden until TrySetupWarning
						// succeeds.
						if (PlayWarningInAutoscroll && _isAutoScollLevel)
						{
							_warning.Visible = false;
							_warningWaitingForSetup = true;
						}
						_localTimer = OnTimer;
						_currentDamageInfo = _currentAttack?.GenerateDamageInfo(this);

						// With IsMultihit, the attack ID is set to int.MinValue before any hit
						// happens.
						if (_currentDamageInfo != null && IsMultihit)
							_currentDamageInfo.AttackID = int.MinValue;

						if (ContextManager.Singleton.EditorMode && EditorAnimation.IsValid)
							PlayAnimation(EditorAnimation.ID, false);
						else if (!ActiveAnimation.IsEmpty)
							PlayAnimation(ActiveAnimation.ID, false);

						// Any previous active effect is deactivated before a new one is spawned at
						// the current position, so re-entering Idle never leaves two running.
						if (!string.IsNullOrEmpty(ActiveFXPath) && !ContextManager.Singleton.EditorMode)
						{
							if (_activeFX != null)
								_activeFX.Active = false;
							_activeFX = (ParticleFX) GameObjectPoolManager.Singleton.SpawnObject(ActiveFXPath, Position, false, false, true);
							_activeFX.HorizontalFlipped = HorizontalFlipped;
						}
					}
					break;
				case FSM.StateStep.Tick:
					{
						// While the warning is unplaced, break leaves the whole tick step, so no
						// timers run and no damage is dealt until TrySetupWarning succeeds.
						if (_warningWaitingForSetup)
						{
							if (TrySetupWarning())
							{
								_warningWaitingForSetup = false;
							}
							else
							{
								break;
							}
						}

						_warning.Tick(deltaTime);

						if (!_warningWaitingForSetup && _warning.Finished)
							_warning.Visible = false;

						// Timers only advance on the peer with authority.
						if (HasAuthority)
						{
							_timeAlive += deltaTime;

							// For example, TimeLimit 5 kills the hazard after 5 seconds of Idle
							// time, counted since Reset or the last WaitingForTrigger entry. A
							// pending hit-death delay takes precedence.
							if (_timeAlive >= TimeLimit && TimeLimit > 0 && _hitTargetDeathDelayTimer <= 0)
							{
								_fsm.ChangeState((byte) HazardState.Dead);
							}

							// For example, OnTimer 3 switches the hazard off 3 seconds after
							// entering Idle, through SpinOff when that animation exists.
							if (OnTimer > 0)
							{
								_localTimer -= deltaTime;

								if (_localTimer <= 0)
								{
									if (SpinOffAnimation.IsEmpty)
										_fsm.ChangeState((byte) HazardState.Off);
									else
										_fsm.ChangeState((byte) HazardState.SpinOff);
								}
							}

							if (_hitTargetDeathDelayTimer > 0)
							{
								_hitTargetDeathDelayTimer -= deltaTime;

								if (_hitTargetDeathDelayTimer <= 0)
								{
									_fsm.ChangeState((byte) HazardState.Dead);
								}
							}
						}

						if (HasDamageAuthority)
						{
							if (IsVisibleOnScreen)
							{
								// A radius replaces attack boxes with a sphere query that excludes
								// characters hit within the last CHARACTER_HIT_GRACE_PERIOD
								// seconds.
								if (AttackRadius > 0)
								{
									List<Character> exclusionList = _recentExplosionVictimsInfo.ConvertAll(ExclusionListConverter);
									var victims = new List<Character>();

									// With AttackRadiusPlayer set, players and enemies are queried
									// separately. With AttackRadius 40 and AttackRadiusPlayer 25
									// targeting both, players within 25 and enemies within 40 are
									// hit.
									if (AttackRadiusPlayer > 0)
									{
										if (AttackTargets == AttackTargetType.PlayersAndEnemies || AttackTargets == AttackTargetType.Players)
										{
											var playerVictims = Character.ExplodeOnCharacters(this, _currentAttack, Position + AttackRadiusOffset,
												AttackRadiusPlayer > 0 ? AttackRadiusPlayer : AttackRadius, AttackTargetType.Players, exclusionList, _currentDamageInfo);
											victims.AddRange(playerVictims);
										}
										if (AttackTargets == AttackTargetType.PlayersAndEnemies || AttackTargets == AttackTargetType.Enemies)
										{
											var enemyVictims = Character.ExplodeOnCharacters(this, _currentAttack, Position + AttackRadiusOffset,
												AttackRadius, AttackTargetType.Enemies, exclusionList, _currentDamageInfo);
											victims.AddRange(enemyVictims);
										}
									}
									else
									{
										victims = Character.ExplodeOnCharacters(this, _currentAttack, Position + AttackRadiusOffset, AttackRadius, 
											AttackTargets, exclusionList, _currentDamageInfo);
									}

									// Each victim is excluded for 1 second, so a character
									// standing in the sphere takes one hit per second instead of
									// one per frame.
									foreach (var victim in victims)
									{
										_recentExplosionVictimsInfo.Add(new VictimInfo(victim, CHARACTER_HIT_GRACE_PERIOD));
									}
								}
							}
						}
					}
					break;
				case FSM.StateStep.Destructor:
					{
						// Leaving Idle hides the warning, drops the damage info so attack boxes
						// stop dealing damage, and stops the active effect's emitters before
						// forgetting it.
						_warning.Visible = false;

						_currentDamageInfo = null;

						_activeFX?.StopEmitters();
						_activeFX = null;
					}
					break;
			}
		}

		/// <summary>
		/// Plays the death animation and effect, then either blinks and despawns, or despawns when
		/// the animation ends, or stays dead if neither applies.
		/// </summary>
		protected virtual void StateDead(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						if (!DeathAnimation.IsEmpty)
							PlayAnimation(DeathAnimation.ID, false);

						// The animation is paused only when both StopAnimationForBlinkOnDeath and
						// BlinkOnDeath are set.
						if (StopAnimationForBlinkOnDeath)
						{
							if (BlinkOnDeath)
								this.Paused = true;
						}

						if (BodyComponent != null && !string.IsNullOrEmpty(DeathFXPath))
							GameObjectPoolManager.Singleton.SpawnObject(DeathFXPath, BodyComponent.GetCollisionAtWorldPos().Center.ToVector3(), false, false, true);

						_deathTimer = 0.0f;
					}
					break;
				case FSM.StateStep.Tick:
					{
						if (BlinkOnDeath)
						{
							if (!WaitForAnimationFinishForBlinkOnDeath || Animator.Finished)
							{
								// Visible during the first half of each cycle of twice
								// DeathBlinkInterval: with an interval of 0.1, the hazard shows at
								// 0.05 and hides at 0.15, and it despawns once DeathBlinkDuration
								// is passed.
								Visible = ((_deathTimer % (GameSettings.Singleton.DeathBlinkInterval * 2.0)) < GameSettings.Singleton.DeathBlinkInterval);
								_deathTimer += deltaTime;

								if (_deathTimer > GameSettings.Singleton.DeathBlinkDuration)
								{
									Despawn();
								}
							}
						}
						else if (DespawnAfterDeath)
						{
							// Without blinking, the hazard despawns once the death animation
							// finishes, or at once when there is none.
							if (Animator.Finished || DeathAnimation.IsEmpty)
							{
								Despawn();
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Plays the spin-on animation once and enters Idle when it finishes.
		/// </summary>
		public void StateSpinOn(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						PlayAnimation(SpinOnAnimation.ID, false);
					}
					break;
				case FSM.StateStep.Tick:
					{
						if (Animator.Finished)
						{
							_fsm.ChangeState((byte) HazardState.Idle);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Plays the spin-off animation once and enters Off when it finishes.
		/// </summary>
		public void StateSpinOff(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						PlayAnimation(SpinOffAnimation.ID, false);
					}
					break;
				case FSM.StateStep.Tick:
					{
						if (Animator.Finished)
						{
							_fsm.ChangeState((byte) HazardState.Off);
						}
					}
					break;
			}
		}

		public void StateOff(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
						// OffTimerInitial applies only to the first Off entry: with
						// OffTimerInitial 2 and OffTimer 4, the first off period lasts 2 seconds
						// and later ones 4.
						_localTimer = OffTimerInitial > 0 && !_offDidInitialDelay ? OffTimerInitial : OffTimer;
						_offDidInitialDelay = true;

						PlayAnimation(OffAnimation.ID, false);
					}
					break;
				case FSM.StateStep.Tick:
					{
						// When OffTimer and the remaining time are both 0, the hazard stays off.
						// With OffTimerInitial 2 and OffTimer 0, it turns on once after 2 seconds,
						// and any later Off is permanent.
						if (OffTimer > 0 || _localTimer > 0)
						{
							_localTimer -= deltaTime;

							if (_localTimer <= 0)
							{
								if (SpinOnAnimation.IsEmpty)
									_fsm.ChangeState((byte) HazardState.Idle);
								else
									_fsm.ChangeState((byte) HazardState.SpinOn);
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Does nothing in any step. The hazard stays invisible and harmless because Render and
		/// OnHitTarget check for this state, and this class never leaves the state on its own.
		/// </summary>
		public void StateSurvivalHidden(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					{
					}
					break;
				case FSM.StateStep.Tick:
					{

					}
					break;
				case FSM.StateStep.Destructor:
					{

					}
					break;
			}
		}

		/// <summary>
		/// Off-screen warning for auto-scroll levels, driven from StateIdle and drawn in RenderHUD.
		/// </summary>
		protected WarningIcon _warning = new WarningIcon();

		/// <summary>
		/// True while StateIdle waits for TrySetupWarning to succeed.
		/// </summary>
		protected bool _warningWaitingForSetup = false;
		/// <summary>
		/// Time since entering Dead; it sets the blink phase and when to despawn.
		/// </summary>
		protected float _deathTimer = 0;

		/// <summary>
		/// The values are the byte state IDs passed to the FSM; Custom and Count both equal 7, the
		/// number of states defined here.
		/// </summary>
		protected enum HazardState
		{
			WaitingForTrigger,
			Idle,
			Dead,
			SpinOn,
			SpinOff,
			Off,
			SurvivalHidden,
			Custom,
			Count = Custom

		}

		/// <summary>
		/// Seconds a character is excluded from the sphere attack after being hit.
		/// </summary>
		protected static readonly float CHARACTER_HIT_GRACE_PERIOD = 1.0f;

		/// <summary>
		/// A recently hit character and the time left before it can be hit again; Update returns
		/// true once that time has run out.
		/// </summary>
		protected class VictimInfo
		{
			public VictimInfo(Character victim, float time)
			{
				Victim = victim;
				GracePeriodTimer = time;
			}

			public Character Victim;
			public float GracePeriodTimer;

			public bool Update(float deltaTime)
			{
				GracePeriodTimer -= deltaTime;
				return GracePeriodTimer <= 0;
			}
		}

		protected static Converter<VictimInfo, Character> ExclusionListConverter = new Converter<VictimInfo, Character>(CharacterOnly);
		/// <summary>
		/// Filled by sphere hits in StateIdle, drained in Tick and cleared in Reset.
		/// </summary>
		protected List<VictimInfo> _recentExplosionVictimsInfo = new List<VictimInfo>();
		protected MeleeAttackStats _currentAttack;
		/// <summary>
		/// Built from _currentAttack on entering Idle; null when there is no attack or the hazard
		/// is not idle.
		/// </summary>
		protected DamageInfoEx _currentDamageInfo = null;
		protected ParticleFX _activeFX;
		/// <summary>
		/// Set once the first Off period has used OffTimerInitial, and synced through game packets;
		/// nothing in this class clears it.
		/// </summary>
		protected bool _offDidInitialDelay = false;
	}
}
