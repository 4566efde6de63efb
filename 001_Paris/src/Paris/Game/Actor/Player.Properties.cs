/*
 * Exposes the player's derived state as properties, most of them answered by asking the state
 * machine `_fsm` which state the player is in. Flags such as being attacked, grabbed, dealing
 * damage, having control and using radical mode combine those state checks with status effects,
 * timers and cheat or custom-game settings. While `IsMutationApplied` is true, many values come
 * from `_mutation` instead of the player's own fields or `GameSettings`, and rendering switches to
 * the mutation animator. Several setters pass pause, position, offset and visibility changes on to
 * secondary animators. The network role properties choose roles from connection state, host status
 * and the local-authority setting.
 */
using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Gameplay;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Actor.Components;
using Paris.Game.Combat;
using Paris.Game.Data;
using Paris.Game.System;
using System;
using Microsoft.Xna.Framework;

namespace Paris.Game.Actor;


public partial class Player : Character, IPlayer, IObjectWithBodyComponent, IAnimatedGameObject, ITrigger3DActivator, IHealthBlink
{
	/// <summary>
	/// True for the whole room exit whatever the state machine says; otherwise true only in Sprint.
	/// </summary>
	private bool IsSprinting
	{
		get
		{
			if (!IsDoingRoomExit)
			{
				return _fsm.IsInState((byte)PlayerStates.Sprint);
			}

			return true;
		}
	}

	/// <summary>
	/// True in any of the three heavy swing states: charging, attack or second attack.
	/// </summary>
	private bool IsInStateHeavySwing
	{
		get
		{
			if (!_fsm.IsInState((byte)PlayerStates.HeavySwingAttack) && !_fsm.IsInState((byte)PlayerStates.HeavySwingCharging))
			{
				return _fsm.IsInState((byte)PlayerStates.HeavySwingSecondAttack);
			}

			return true;
		}
	}

	/// <summary>
	/// Checks the state the machine is about to enter, not the current one.
	/// </summary>
	protected bool IsNextStateAnAttackState => IsAttackState(_fsm.NextState);

	/// <summary>
	/// Checks the state the machine just left.
	/// </summary>
	protected bool WasInAerialAttack => IsAerialAttackState(_fsm.PreviousState);

	public PlayerAttackStats CurrentPlayerAttack
	{
		get
		{
			// The `as` cast gives null when the current attack is null or is not a
			// `PlayerAttackStats`.
			return CurrentAttack as PlayerAttackStats;
		}
		set
		{
			CurrentAttack = value;
		}
	}

	public AttackStates CurrentAttackState
	{
		get
		{
			return _currentAttackState;
		}
		set
		{
			_currentAttackState = value;
		}
	}

	public bool WasStateInterrupted
	{
		get
		{
			return _wasStateInterrupted;
		}
		set
		{
			_wasStateInterrupted = value;
		}
	}

	/// <summary>
	/// While a mutation is applied, its heavy swing stats replace the player's own. The charged
	/// variant, animation name and charge duration below follow the same switch.
	/// </summary>
	protected PlayerAttackStats HeavySwingAttack
	{
		get
		{
			if (!IsMutationApplied)
			{
				return _heavySwingAttack;
			}

			return _mutation.HeavySwingAttack;
		}
	}

	protected PlayerAttackStats HeavySwingAttackCharged
	{
		get
		{
			if (!IsMutationApplied)
			{
				return _heavySwingAttackCharged;
			}

			return _mutation.HeavySwingAttackCharged;
		}
	}

	/// <summary>
	/// Without a mutation, the animation name is the fixed "HeavyswingCharging"; with one, it comes
	/// from the mutation's info.
	/// </summary>
	protected string HeavySwingChargingAnimation
	{
		get
		{
			if (!IsMutationApplied)
			{
				return "HeavyswingCharging";
			}

			return _mutation.Info.HeavySwingChargingAnimation;
		}
	}

	/// <summary>
	/// Without a mutation, the global charge duration from `GameSettings` is used; with one, the
	/// mutation's own duration is used.
	/// </summary>
	protected float HeavySwingChargingDuration
	{
		get
		{
			if (!IsMutationApplied)
			{
				return GameSettings.Singleton.HeavySwingChargeDuration;
			}

			return _mutation.Info.HeavySwingChargingDuration;
		}
	}

	public bool HeldAttackNoManualRelease { get; set; }

	public bool HeldAttackShouldUnleash { get; set; }

	/// <summary>
	/// Fixed at 8 here; subclasses may override it.
	/// </summary>
	public virtual float VulnerabilityReachX => 8f;

	public CombatRing CombatRing => _combatRing;

	/// <summary>
	/// At this level, both underlay animation names are empty and `UnderlayComponent` is null, so
	/// callers get nothing unless a subclass overrides them.
	/// </summary>
	public virtual string RadicalModeStartUnderlayAnim => "";

	public virtual string RadicalModeEndUnderlayAnim => "";

	public virtual OverlayComponent UnderlayComponent => null;

	/// <summary>
	/// False in KO, knockdown, GetUp, TeleportRandom or SuckedInSurvivalPortal, and during a
	/// whirlwind (status effect or WhirlwindAttack state). True in every other case.
	/// </summary>
	public bool CanBeAttacked
	{
		get
		{
			if (!IsInStateKO && !IsInStateKnockdown && !_fsm.IsInState((byte)PlayerStates.GetUp) && !HasStatusEffect(StatusEffectTypes.Whirlwind) && !_fsm.IsInState((byte)PlayerStates.WhirlwindAttack) && !_fsm.IsInState((byte)PlayerStates.TeleportRandom))
			{
				return !_fsm.IsInState((byte)PlayerStates.SuckedInSurvivalPortal);
			}

			return false;
		}
	}

	/// <summary>
	/// All checks must pass: the base allows it, no mutation, none of the listed grab-reaction,
	/// attack, throw, fall or roll states, no whirlwind, not a Trickster taunt, no teleport or
	/// portal, no grab recovery, and not dead.
	/// </summary>
	public override bool CanCurrentlyBeGrabbed
	{
		get
		{
			if (base.CanCurrentlyBeGrabbed && !IsMutationApplied && !_fsm.IsInState((byte)PlayerStates.LassoGrabReaction) && !_fsm.IsInState((byte)PlayerStates.FrozenReaction) && !_fsm.IsInState((byte)PlayerStates.BurntReaction))
			{
				if (!_fsm.IsInState((byte)PlayerStates.ElectrocutedReaction) && !_fsm.IsInState((byte)PlayerStates.WhipGrabReaction) && !_fsm.IsInState((byte)PlayerStates.SmallBiteGrabReaction) && !_fsm.IsInState((byte)PlayerStates.BigBiteGrabReaction) && !_fsm.IsInState((byte)PlayerStates.PizzaMonsterBiteGrabReaction) && !_fsm.IsInState((byte)PlayerStates.RatKingGrabReaction) && !_fsm.IsInState((byte)PlayerStates.RatKingGrabReactionEnd) && !_fsm.IsInState((byte)PlayerStates.SuperShredderGrabReaction) && !_fsm.IsInState((byte)PlayerStates.MouserModel3GrabReaction) && !_fsm.IsInState((byte)PlayerStates.MouserModel3GrabReactionEnd) && !HasStatusEffect(StatusEffectTypes.Whirlwind) && !_fsm.IsInState((byte)PlayerStates.WhirlwindAttack) && !_fsm.IsInState((byte)PlayerStates.SpecialAttack) && !_fsm.IsInState((byte)PlayerStates.FallInHole) && !_fsm.IsInState((byte)PlayerStates.Slam) && !_fsm.IsInState((byte)PlayerStates.Throw) && !_fsm.IsInState((byte)PlayerStates.Toss) && !_fsm.IsInState((byte)PlayerStates.Suplex) && !_fsm.IsInState((byte)PlayerStates.Roll))
				{
					// Taunt blocks grabbing only together with the Trickster effect. A plain
					// taunt, or Trickster in any other state, does not block it.
					if (!_fsm.IsInState((byte)PlayerStates.Taunt) || !HasStatusEffect(StatusEffectTypes.Trickster))
					{
						if (!_fsm.IsInState((byte)PlayerStates.TeleportRandom) && !_fsm.IsInState((byte)PlayerStates.SuckedInSurvivalPortal) && !_isInGrabRecovery)
						{
							return !IsDead;
						}

						return false;
					}

					return false;
				}

				return false;
			}

			return false;
		}
	}

	/// <summary>
	/// A mutated player can never start a grab.
	/// </summary>
	public override bool CanCurrentlyGrab => !IsMutationApplied && base.CanCurrentlyGrab;

	/// <summary>
	/// Much looser than `CanCurrentlyBeGrabbed`: only the base check, the mutation, SpecialAttack
	/// and Roll block it. A player in Throw or Taunt can still be big-grabbed.
	/// </summary>
	public bool CanCurrentlyBeGrabbedForBigGrab
	{
		get
		{
			if (base.CanCurrentlyBeGrabbed && !IsMutationApplied && !_fsm.IsInState((byte)PlayerStates.SpecialAttack))
			{
				return !_fsm.IsInState((byte)PlayerStates.Roll);
			}

			return false;
		}
	}

	public bool CanCurrentlyBeSmallBiteGrabbed
	{
		get
		{
			// `_smallBiteGrabTimer` blocks another small bite while it is above zero. Zero or a
			// negative value allows it.
			if (base.CanCurrentlyBeGrabbed && !IsMutationApplied && !(_smallBiteGrabTimer > 0f))
			{
				return !_fsm.IsInState((byte)PlayerStates.Roll);
			}

			return false;
		}
	}

	public override bool CanCurrentlyDoDamage
	{
		get
		{
			// The base class can veto damage in any state before the dive kick rule applies.
			if (!base.CanCurrentlyDoDamage)
			{
				return false;
			}

			// In DiveKick and SuperDiveKick damage is dealt only while the Z speed is negative.
			if (!_fsm.IsInState((byte)PlayerStates.DiveKick))
			{
				if (_fsm.IsInState((byte)PlayerStates.SuperDiveKick))
				{
					// For example, a Z speed of -3 (falling) deals damage, while +2 (still rising)
					// does not.
					return base.BodyComponent.Displacement.Speed.Z < 0f;
				}

				// In every state other than the two dive kicks, the base decision stands.
				return true;
			}

			return base.BodyComponent.Displacement.Speed.Z < 0f;
		}
	}

	/// <summary>
	/// Turned off for the player at this level.
	/// </summary>
	protected override bool CanWallSplat => false;

	/// <summary>
	/// The setter adjusts the body only when the value is assigned. Assigning the value outside
	/// Cutscene stores it but does not enable or disable the body.
	/// </summary>
	public bool CutsceneCollisionsEnabled
	{
		get
		{
			return _cutsceneCollisionsEnabled;
		}
		set
		{
			_cutsceneCollisionsEnabled = value;
			// The body is switched only in Cutscene, and only when the value really changes. Both
			// the object and its rigid body are invalidated in the collision manager so that it
			// picks up the change. Outside Cutscene the value is just stored.
			if (_fsm.IsInState((byte)PlayerStates.Cutscene) && base.BodyComponent.Enabled != _cutsceneCollisionsEnabled)
			{
				base.BodyComponent.Enabled = _cutsceneCollisionsEnabled;
				Scene2d.Active.CollisionManager.InvalidateGameObject(this);
				Scene2d.Active.CollisionManager.InvalidateRigidBody(base.BodyComponent);
			}
		}
	}

	private bool CanDoTubularSpin { get; set; }

	public PlayerMutation Mutation => _mutation;

	/// <summary>
	/// A null `_mutation` counts as not applied. Most mutation-aware members test this first, so
	/// they read `_mutation` only when it is non-null and applied.
	/// </summary>
	public bool IsMutationApplied => _mutation?.IsApplied ?? false;

	/// <summary>
	/// True for the whole MutationMorph state, and afterwards while `_mutationPostMorphDelay` is
	/// still above zero.
	/// </summary>
	public bool IsMutationMorphDelayActive
	{
		get
		{
			if (!_fsm.IsInState((byte)PlayerStates.MutationMorph))
			{
				return _mutationPostMorphDelay > 0f;
			}

			return true;
		}
	}

	/// <summary>
	/// Sprint and both heavy swing states count as mutation attack states alongside MutationAttack.
	/// </summary>
	protected bool IsMutationAttackState => _fsm.IsInState((byte)PlayerStates.MutationAttack) || _fsm.IsInState((byte)PlayerStates.Sprint) || _fsm.IsInState((byte)PlayerStates.HeavySwingCharging) || _fsm.IsInState((byte)PlayerStates.HeavySwingAttack);

	/// <summary>
	/// These are the states in which a mutated player is drawn by the mutation animator:
	/// `ShouldRenderMutation` requires them and `ShouldRenderAnimator` excludes them. Every
	/// mutation attack state is included.
	/// </summary>
	protected bool IsMutationRecognizedState => _fsm.IsInState((byte)PlayerStates.Idle) || _fsm.IsInState((byte)PlayerStates.Walk) || _fsm.IsInState((byte)PlayerStates.Sprint) || _fsm.IsInState((byte)PlayerStates.Jump) || _fsm.IsInState((byte)PlayerStates.Fall) || _fsm.IsInState((byte)PlayerStates.Land) || _fsm.IsInState((byte)PlayerStates.Hurt) || _fsm.IsInState((byte)PlayerStates.KnockdownFall) || _fsm.IsInState((byte)PlayerStates.GetUp) || _fsm.IsInState((byte)PlayerStates.MutationHitWall) || _fsm.IsInState((byte)PlayerStates.MutationPose) || _fsm.IsInState((byte)PlayerStates.LevelCelebration) || _fsm.IsInState((byte)PlayerStates.Revive) || _fsm.IsInState((byte)PlayerStates.ReviveRecovery) || IsMutationAttackState;

	/// <summary>
	/// A null `PInfo` passes the first check, so it is treated like a local player and goes on to
	/// the state checks.
	/// </summary>
	public override bool ShouldUpdateNetwork
	{
		get
		{
			// A non-local player never sends updates. Cutscene and SuckedInSurvivalPortal also
			// block sending, even with a pending grab-abort target. That target forces a send when
			// the base class would not send.
			if (PInfo != null && !PInfo.IsLocalPlayer)
			{
				return false;
			}
			if (_fsm.IsInState((byte)PlayerStates.Cutscene))
			{
				return false;
			}

			if (_fsm.IsInState((byte)PlayerStates.SuckedInSurvivalPortal))
			{
				return false;
			}

			return base.ShouldUpdateNetwork || _replicateGrabAbortTarget;
		}
	}

	/// <summary>
	/// Connected with `PInfo` set and `LocalPlayersAuthoritative`: a local player gets Authority, a
	/// remote one gets SimulatedProxy on a client and SharedAuthority on the host. Without that
	/// setting, the client gets AutonomousProxy and the host gets Authority, local or not. If not
	/// connected, or `PInfo` is null, the base role is used.
	/// </summary>
	public override NetworkRole Role
	{
		get
		{
			if (NetworkManagerBase.Singleton.IsConnected && PInfo != null)
			{
				if (EngineSettings.Singleton.LocalPlayersAuthoritative)
				{
					if (PInfo.IsLocalPlayer)
					{
						return NetworkRole.Authority;
					}

					if (!NetworkManagerBase.Singleton.IsHost)
					{
						return NetworkRole.SimulatedProxy;
					}

					return NetworkRole.SharedAuthority;
				}

				if (!NetworkManagerBase.Singleton.IsHost)
				{
					return NetworkRole.AutonomousProxy;
				}

				return NetworkRole.Authority;
			}

			return base.Role;
		}
	}

	/// <summary>
	/// This mirrors `Role` from the other side. With `LocalPlayersAuthoritative` off, the host sees
	/// Role Authority and RemoteRole AutonomousProxy, and a client sees the reverse. Unlike `Role`,
	/// it falls back to Authority rather than the base value.
	/// </summary>
	public override NetworkRole RemoteRole
	{
		get
		{
			if (NetworkManagerBase.Singleton.IsConnected && PInfo != null)
			{
				if (EngineSettings.Singleton.LocalPlayersAuthoritative)
				{
					if (PInfo.IsLocalPlayer)
					{
						return NetworkRole.SharedAuthority;
					}

					return NetworkRole.Authority;
				}

				if (!NetworkManagerBase.Singleton.IsHost)
				{
					return NetworkRole.Authority;
				}

				return NetworkRole.AutonomousProxy;
			}

			return NetworkRole.Authority;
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
			// The VFX layer is paused or resumed only while visible, so a hidden layer keeps its
			// previous pause state.
			if (_vfxLayerAnimator.Visible)
			{
				_vfxLayerAnimator.Paused = value;
			}

			if (IsMutationApplied)
			{
				// Only an applied mutation's animator follows the pause.
				_mutation.Animator.Paused = value;
			}
		}
	}

	/// <summary>
	/// The mutation animator is placed at Position plus AnimationOffset. This setter and the
	/// `Position` setter both keep that sum in step. For example, position (100,50,0) with offset
	/// (0,-4,0) puts it at (100,46,0).
	/// </summary>
	public override Vector3 AnimationOffset
	{
		get
		{
			return base.AnimationOffset;
		}
		set
		{
			base.AnimationOffset = value;
			if (IsMutationApplied)
			{
				_mutation.Animator.SetPosition(base.Position + value);
			}
		}
	}

	public override bool IsVisibleOnScreen
	{
		get
		{
			return base.IsVisibleOnScreen;
		}
		protected set
		{
			// The player's five extra animators always follow the visibility flag; the mutation
			// animator follows it only while applied.
			base.IsVisibleOnScreen = value;
			_vfxLayerAnimator.IsVisibleOnScreen = value;
			_playerSpawnIDAnim.IsVisibleOnScreen = value;
			_oneUpAnim.IsVisibleOnScreen = value;
			_buttonMashAnim.IsVisibleOnScreen = value;
			_reviveAnim.IsVisibleOnScreen = value;
			if (IsMutationApplied)
			{
				_mutation.Animator.IsVisibleOnScreen = value;
			}
		}
	}

	/// <summary>
	/// Needs an active object, HP above zero (0 or less fails) and a state other than
	/// WaitForGameToLoad.
	/// </summary>
	public virtual bool IsActivePlayerObject
	{
		get
		{
			if (base.Active && HP > 0)
			{
				return !_fsm.IsInState((byte)PlayerStates.WaitForGameToLoad);
			}

			return false;
		}
	}

	public virtual bool HasControl
	{
		get
		{
			if (IsActivePlayerObject)
			{
				// The scene-switch check applies only when the current context is a `Stage`. Any
				// other context, or none, passes this step.
				Stage stage = ContextManager.Singleton.CurrentContext as Stage;
				if (stage == null || !stage.IsSwitchingScene)
				{
					if (!_fsm.IsInState((byte)PlayerStates.Cutscene) && !_fsm.IsInState((byte)PlayerStates.SuckedInSurvivalPortal))
					{
						return !_fsm.IsInState((byte)PlayerStates.LevelCelebration);
					}

					return false;
				}

				return false;
			}

			return false;
		}
	}

	/// <summary>
	/// Activating triggers needs authority and an active player object. Switching level also needs
	/// full control (`HasControl`), which adds the scene, cutscene, portal and celebration checks.
	/// </summary>
	protected virtual bool CanActivateTrigger => HasAuthority && IsActivePlayerObject;

	protected virtual bool CanSwitchLevel
	{
		get
		{
			if (HasAuthority)
			{
				return HasControl;
			}

			return false;
		}
	}

	/// <summary>
	/// Requires full control and rules out a KO'd player.
	/// </summary>
	public bool CanBeSuckedInSurvivalPortal
	{
		get
		{
			if (HasControl)
			{
				return !IsInStateKO;
			}

			return false;
		}
	}

	private bool ReplicateController => true;

	public override bool IgnoreReplicatedPosition
	{
		get
		{
			// Replicated position is ignored when the base says so, in the big bite or boss grab
			// reactions, in CheerUp or Cutscene, or while sucked into a portal.
			if (!base.IgnoreReplicatedPosition && !_fsm.IsInState((byte)PlayerStates.BigBiteGrabReaction) && !_fsm.IsInState((byte)PlayerStates.PizzaMonsterBiteGrabReaction) && !_fsm.IsInState((byte)PlayerStates.MouserModel3GrabReaction) && !_fsm.IsInState((byte)PlayerStates.RatKingGrabReaction) && !_fsm.IsInState((byte)PlayerStates.SuperShredderGrabReaction) && !_fsm.IsInState((byte)PlayerStates.CheerUp) && !_fsm.IsInState((byte)PlayerStates.Cutscene))
			{
				return _fsm.IsInState((byte)PlayerStates.SuckedInSurvivalPortal);
			}

			return true;
		}
	}

	public Vector3 SmallBiteEndGrabPosition { get; private set; }

	public float ReviveReachRadius { get; private set; }

	public float CheerUpReachRadius { get; private set; }

	public Vector3 ClimbOutPosition
	{
		get
		{
			return _climbOutPos;
		}
		set
		{
			// With a scene and camera, a new value is kept only if the collision rect shifted by
			// value.X lies strictly inside the camera's horizontal span. Otherwise the old
			// position stays. Only X is checked.
			if (base.Scene != null && base.Scene.CurrentCamera != null)
			{
				if (value.X + base.BodyComponent.CollisionRect.X > base.Scene.CurrentCamera.Position.X)
				{
					if (value.X + base.BodyComponent.CollisionRect.X + base.BodyComponent.CollisionRect.Width < base.Scene.CurrentCamera.Position.X + base.Scene.CurrentCamera.Size.X)
					{
						// For example, with the camera at X=0 and width 320, and a rect at X=-8
						// with width 16: value.X=10 gives 2..18 and is kept, while value.X=5 gives
						// a left edge of -3 and is ignored.
						_climbOutPos = value;
					}

					return;
				}

				return;
			}

			// Without a scene or camera, any value is stored unchecked.
			_climbOutPos = value;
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
			// Keeps the mutation animator at the new position plus the current animation offset,
			// matching the `AnimationOffset` setter.
			base.Position = value;
			if (IsMutationApplied)
			{
				_mutation.Animator.SetPosition(value + base.AnimationOffset);
			}
		}
	}

	public float ClimbOutRepositionDelay { get; set; }

	/// <summary>
	/// For example, a FLOOR cell with height 12 gives Z=12, and one with height -5 gives Z=0. A
	/// null scene or a null height lookup returns the position unchanged.
	/// </summary>
	public Vector3 GroundPosition
	{
		get
		{
			if (base.Scene != null)
			{
				HeightmapInfo heightAtPos = base.Scene.Playfield.GetHeightAtPos(base.Position2D, true);
				if (heightAtPos != null)
				{
					// The flag must equal FLOOR exactly, but PIT only needs to be one set bit, and
					// only counts with a flying vehicle. The height is clamped to at least 0. In
					// every other case the current position comes back unchanged, Z included.
					if (heightAtPos.Flag == PlayfieldFlag.FLOOR || (HasFlyingVehicle && (heightAtPos.Flag & PlayfieldFlag.PIT) != 0))
					{
						return ParisMath.WithZ(base.Position, Math.Max((int)heightAtPos.Height, 0));
					}
				}
			}

			return base.Position;
		}
	}

	public override bool IsInsidePit
	{
		get
		{
			// In Cutscene with the body disabled, the body-based pit test cannot be used, so Z
			// below 0 decides.
			if (base.BodyComponent.Enabled || !_fsm.IsInState((byte)PlayerStates.Cutscene))
			{
				// Whenever the body is enabled, or in any state other than Cutscene, the base pit
				// test is used.
				return base.IsInsidePit;
			}

			return base.Position.Z < 0f;
		}
	}

	public override bool CanAutoScroll
	{
		get
		{
			// FallInHole allows auto-scroll even when the base forbids it. KO_BNO blocks it in
			// every case, including FallInHole.
			if (!base.CanAutoScroll && !_fsm.IsInState((byte)PlayerStates.FallInHole))
			{
				return false;
			}

			return !_fsm.IsInState((byte)PlayerStates.KO_BNO);
		}
	}

	/// <summary>
	/// Players never despawn outside the auto-scroll area.
	/// </summary>
	public override bool CanDespawnOutsideAutoScroll => false;

	/// <summary>
	/// Uses vulnerability box 0 shifted vertically by the position's Z, cast to int (so 3.7 gives
	/// 3). The depth comes from the same box index.
	/// </summary>
	public Rectangle Trigger3DActivatorHitbox => ParisMath.OffsetExt(GetVulnerabilityBox(0, true), 0, (int)base.Position.Z);

	public CalteRia.Types.Range Trigger3DActivatorDepth => Get3DVulnerabilityBoxDepth(0);

	public bool HowToPlayActive { get; set; }

	public bool HowToPlayAlwaysHit { get; set; }

	public bool HowToPlayAllowBackAttacks { get; set; }

	public bool HowToPlayDisallowGrabbingEnemies { get; set; }

	public bool HowToPlayInvincibility { get; set; }

	public bool HowToPlayHasBeenHurt { get; set; }

	public float HowToPlayHurtReactionDelayTimer { get; set; }

	public bool HowToPlayHurtShouldPause { get; set; }

	public bool HowToPlayHurtDidPause { get; set; }

	public bool HowToPlayEscapeRollOnHit { get; set; }

	public bool HowToPlayWakeUpRollOnHit { get; set; }

	public bool HowToPlayQuickStandOnHit { get; set; }

	/// <summary>
	/// When set, this flag lets `CanUseRadicalMode` skip all of its other conditions.
	/// </summary>
	public bool HowToPlayRadicalMode { get; set; }

	/// <summary>
	/// Read from the state machine rather than stored.
	/// </summary>
	public bool HowToPlayHoppingToTarget => _fsm.IsInState((byte)PlayerStates.HowToPlayHop);

	public bool CounterThreatActive { get; set; }

	public float CounterThreatTimer { get; set; }

	public int CounterThreatDamageHint { get; set; }

	private bool HasMaxNinjaPowerStacks
	{
		get
		{
			// The stack count must equal the maximum exactly. An active InfiniteNinjaPower cheat also
			// counts as full.
			if (NinjaPowerStackCount != GameSettings.Singleton.MaxNinjaPowerStacks)
			{
				return CheatManager.Singleton.IsActive((int)global::Paris.CheatType.InfiniteNinjaPower);
			}

			return true;
		}
	}

	public bool CanUseRadicalMode
	{
		get
		{
			// Without the how-to-play override, all of these are needed: radical mode unlocked, no
			// InfiniteNinjaPower status effect, full stacks, `_radicalModeTimer` at or below zero,
			// and no mutation. For example, a timer of 0.5 gives false.
			if (!HowToPlayRadicalMode && (!_hasUnlockedRadicalMode || HasStatusEffect(StatusEffectTypes.InfiniteNinjaPower) || !HasMaxNinjaPowerStacks || !(_radicalModeTimer <= 0f) || IsMutationApplied))
			{
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// Taunting is turned off only by the NoTaunt custom game setting.
	/// </summary>
	public bool CanUseTaunt => !CustomGameConfig.Singleton.IsActive(CustomGameSetting.NoTaunt);

	protected override bool CanStepHop => true;

	/// <summary>
	/// Burn, freeze, electric and squish damage are all turned off while mutated.
	/// </summary>
	protected override bool CanGetBurnDamage => !IsMutationApplied;

	protected override bool CanGetFreezeDamage => !IsMutationApplied;

	protected override bool CanGetElectricDamage => !IsMutationApplied;

	protected override bool CanGetSquishedDamage => !IsMutationApplied;

	private bool CanOtherStartSandwichAttack
	{
		get
		{
			// Another player can join only while a sandwich request exists and its timer is within
			// the input window. For example, with a window of 0.3, a timer of 0.2 allows it and
			// 0.4 does not. No request gives false.
			if (_currentSandwichAttackInfo != null)
			{
				return _currentSandwichAttackInfo.RequestTimer <= GameSettings.Singleton.SandwichAttackInputWindow;
			}

			return false;
		}
	}

	public bool IsReadyForCheerUp
	{
		get
		{
			// Ready only when in a cheer-up state and the player is paused.
			if (IsInStateCheerUp)
			{
				return Paused;
			}

			return false;
		}
	}

	public bool IsReadyForCheeredUp
	{
		get
		{
			// Can be cheered up only from Idle or Walk, and never while mutated.
			if ((_fsm.IsInState((byte)PlayerStates.Idle) || _fsm.IsInState((byte)PlayerStates.Walk)) && !IsMutationApplied)
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// The rate comes straight from the `_healthBlink` helper.
	/// </summary>
	public virtual int CurrentHealthBlinkRate => _healthBlink.CurrentRate;

	protected float CurrentWalkSpeed
	{
		get
		{
			// Own speed is scaled by `MovementSpeedMultiplier`; a mutation's speed is used as is.
			// For example, WalkSpeed 100 with a multiplier of 1.5 gives 150.
			if (!IsMutationApplied)
			{
				return WalkSpeed * MovementSpeedMultiplier;
			}

			return _mutation.Info.WalkSpeed;
		}
	}

	/// <summary>
	/// The single acceleration value is copied to both axes through `Vector2.One`. Deceleration
	/// defaults to the same value but subclasses can override it.
	/// </summary>
	protected Vector2 CurrentWalkAcceleration => Vector2.One * (IsMutationApplied ? _mutation.Info.WalkAcceleration : WalkAcceleration);

	protected virtual Vector2 CurrentWalkDeceleration => CurrentWalkAcceleration;

	protected float CurrentRunSpeed
	{
		get
		{
			// Same switch as walking: own run speed times the multiplier, or the mutation's
			// unscaled run speed.
			if (!IsMutationApplied)
			{
				return RunSpeed * MovementSpeedMultiplier;
			}

			return _mutation.Info.RunSpeed;
		}
	}

	protected Vector2 CurrentRunAcceleration => Vector2.One * (IsMutationApplied ? _mutation.Info.RunAcceleration : RunAcceleration);

	protected virtual Vector2 CurrentRunDeceleration => CurrentRunAcceleration;

	protected float CurrentSprintMinimumDuration
	{
		get
		{
			// Without a mutation, the minimum sprint time comes from `GameSettings` and the
			// maximum below is 0f. A mutation supplies both from its info.
			if (!IsMutationApplied)
			{
				return GameSettings.Singleton.SprintMinimumDuration;
			}

			return _mutation.Info.SprintMinimumDuration;
		}
	}

	protected float CurrentSprintMaximumDuration
	{
		get
		{
			if (!IsMutationApplied)
			{
				return 0f;
			}

			return _mutation.Info.SprintMaximumDuration;
		}
	}

	public override bool ShouldRenderAnimator
	{
		get
		{
			// When mutated, the player's own animator is drawn only outside the recognized states.
			// `ShouldRenderMutation` covers those states, so at most one of the two is true at a
			// time.
			if (!IsMutationApplied)
			{
				return base.ShouldRenderAnimator;
			}

			return !IsMutationRecognizedState;
		}
	}

	public override bool ShouldRenderShadow
	{
		get
		{
			// While mutated, `ShouldRenderShadow` is on but `ShouldRenderPrimaryShadow` is off.
			// Without a mutation, both return `base.ShouldRenderShadow`.
			if (!IsMutationApplied)
			{
				return base.ShouldRenderShadow;
			}

			return true;
		}
	}

	public override bool ShouldRenderPrimaryShadow
	{
		get
		{
			if (!IsMutationApplied)
			{
				return base.ShouldRenderShadow;
			}

			return false;
		}
	}

	public override bool ShouldRenderVehicle
	{
		get
		{
			// While mutated, the vehicle is always rendered, and its visibility is read from the
			// mutation animator.
			if (!IsMutationApplied)
			{
				return base.ShouldRenderVehicle;
			}

			return true;
		}
	}

	public override bool IsVehicleVisibleAndRendered
	{
		get
		{
			if (!IsMutationApplied)
			{
				return base.IsVehicleVisibleAndRendered;
			}

			return _mutation.Animator.VisibleAndRendered;
		}
	}

	protected bool ShouldRenderMutation
	{
		get
		{
			if (!IsMutationApplied)
			{
				return false;
			}

			// Also needs the base animator check, so a base-level hide hides the mutation too.
			return base.ShouldRenderAnimator && IsMutationRecognizedState;
		}
	}

	/// <summary>
	/// Read-only view of `_attackButtonHeldTimer`.
	/// </summary>
	public float AttackButtonHoldTimer => _attackButtonHeldTimer;

	public bool AttackButtonForceReleaseHold { get; set; }

	public bool SpecialAttackButtonForceReleaseHold { get; set; }

	/// <summary>
	/// With low gravity active, each of the four gravity and acceleration values below switches to
	/// its survival low-gravity counterpart in `GameSettings`.
	/// </summary>
	public float DiveKickGravity
	{
		get
		{
			if (!GameInfo.Singleton.IsLowGravity)
			{
				return GameSettings.Singleton.DiveKickGravity;
			}

			return GameSettings.Singleton.SurvivalLowGravityDiveKick;
		}
	}

	public float SuperDiveKickGravity
	{
		get
		{
			if (!GameInfo.Singleton.IsLowGravity)
			{
				return GameSettings.Singleton.SuperDiveKickGravity;
			}

			return GameSettings.Singleton.SurvivalLowGravitySuperDiveKick;
		}
	}

	public float FlyingGuillotineGravityAcceleration
	{
		get
		{
			if (!GameInfo.Singleton.IsLowGravity)
			{
				return GameSettings.Singleton.FlyingGuillotineGravityAcceleration;
			}

			return GameSettings.Singleton.SurvivalLowGravityFlyingGuillotine;
		}
	}

	public float RisingKickVerticalAcceleration
	{
		get
		{
			if (!GameInfo.Singleton.IsLowGravity)
			{
				return GameSettings.Singleton.RisingKickVerticalAcceleration;
			}

			return GameSettings.Singleton.SurvivalLowGravityRisingKick;
		}
	}

	/// <summary>
	/// Both flags can only be set from inside `Player`.
	/// </summary>
	public bool IsKOAtRest { get; private set; }

	public bool IsSurvivalGameOverActive { get; private set; }
}
