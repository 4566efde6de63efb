/*
 * Roadkill Rodney is an enemy that wanders between wander spots and attacks players in two ways: a
 * looping melee attack when a player is within reach, and a lasso when a player stands in a band
 * further ahead. Its behaviour is an FSM. Idle picks a wander-spot token, and Roaming walks toward
 * it while checking for melee targets and then lasso targets. A lasso attack ends in a grab, a
 * miss or a direct hit, each leading through LassoAttackRecovery to PostAttackIdle and back to
 * Roaming. Reaching the wander spot leads to Turn, which flips facing and returns to Idle. The
 * authoritative side makes the decisions, and a LassoObject is driven alongside the enemy through
 * every life-cycle call.
 */
using CalteRia.GameObject;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Input;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Actor.Movement;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using System.ComponentModel;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor;

/// <summary>
/// Also acts as an ISpecialGrabInstigator, so grab replication and victim interrupts for the lasso
/// grab come back to this class.
/// </summary>
public class RoadkillRodney : EnemySpawnGroupWander, ISpecialGrabInstigator
{
	/// <summary>
	/// Cast to byte and used as FSM state ids; they follow EnemySpawnCombatState (AttackLoop takes
	/// its Custom value, 40) in the order AddStates adds the states, so renumbering breaks them.
	/// </summary>
	protected enum RoadkillRodneyState
	{
		AttackLoop = 40,
		LassoAttack = 41,
		LassoAttackRemote = 42,
		LassoGrab = 43,
		LassoGrabMiss = 44,
		LassoAttackRecovery = 45,
		PostAttackIdle = 46,
		Turn = 47,
		Custom = 48
	}

	protected const string CATEGORY_CLASS_ROADKILLRODNEY = "Class - Roadkill Rodney";

	/// <summary>
	/// Separate object driven by this enemy. Init, Tick, Render, Reset, Uninit and Active are
	/// forwarded to it so it follows the enemy's life cycle.
	/// </summary>
	protected LassoObject _lasso = new LassoObject();

	/// <summary>
	/// Loaded in Init outside editor mode. The lasso states read its Anim, AnimLoop, AnimRecovery
	/// and Depth.
	/// </summary>
	protected EnemyAttackStats _lassoGrabAttack;

	/// <summary>
	/// Lasso test box built from LassoGrabRange and LassoGrabHeight and placed with
	/// OffsetExt(this). It is null when no test is pending, and RenderDebug draws it when set.
	/// </summary>
	protected Rectangle? _currentLassoGrabAttackBox;

	/// <summary>
	/// Signed X distance from this enemy to the target when a lasso attack starts. The miss state
	/// uses it as the lasso length and falls back to a random value in LassoGrabRange when it is
	/// null.
	/// </summary>
	protected float? _intendedLassoLength;

	/// <summary>
	/// Target Y captured when a grab starts. PostTick of LassoGrab clamps Position.Y to it once
	/// reached.
	/// </summary>
	protected float _snapToPositionY;

	/// <summary>
	/// Sign of the Y travel toward _snapToPositionY: -1, 0 or +1. It is set to 0 on arrival, or
	/// when both are level, which stops the clamping checks.
	/// </summary>
	protected float _snapToPositionDir;

	/// <summary>
	/// The lasso box starts at Min on X and uses Spread as its width, so it depends on both ends of
	/// this range.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - Roadkill Rodney")]
	[Description("")]
	public Range LassoGrabRange { get; set; } = new Range(120f, 160f);

	/// <summary>
	/// Height of the lasso box, which spans from -LassoGrabHeight to 0 before the offset. The debug
	/// line is drawn at half this height.
	/// </summary>
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - Roadkill Rodney")]
	[Description("")]
	public float LassoGrabHeight { get; set; } = 32f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - Roadkill Rodney")]
	[Description("Time between doing damage to the victim of a lasso grab.")]
	public float LassoGrabDamageDelay { get; set; } = 1f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - Roadkill Rodney")]
	[Description("How many times damage is done to the victim of a lasso grab.")]
	public int LassoGrabDamageRepetitions { get; set; } = 4;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - Roadkill Rodney")]
	[Description("")]
	public float LassoGrabMissDuration { get; set; } = 1.5f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - Roadkill Rodney")]
	[Description("How many times the attack animation loop is played.")]
	public int AttackAnimationLoopCount { get; set; } = 4;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - Roadkill Rodney")]
	[Description("Time between the end of any attack and moving again.")]
	public float PostAttackIdleDuration { get; set; } = 1f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - Roadkill Rodney")]
	[Description("")]
	public float SnapToPositionSpeed { get; set; } = 250f;

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - Roadkill Rodney")]
	[Description("Speed applied vertically when pushed back (horizontally).")]
	public float PushbackVerticalSpeed { get; set; } = 200f;

	/// <summary>
	/// These three overrides turn off wall splats, falling and step jumps for this enemy.
	/// </summary>
	protected override bool CanWallSplat => false;

	protected override bool CanFall => false;

	protected override bool CanStepJump => false;

	/// <summary>
	/// Rodney cannot grab or be grabbed the usual way. Its lasso grab goes through the special-grab
	/// path instead.
	/// </summary>
	public RoadkillRodney()
	{
		CanBeGrabbed = false;
		CanGrab = false;
		Trigger = EnemySpawn.SpawnTrigger.PlayedAnimationInView;
		HurtDurationFactor = 1.5f;
	}

	public override void Init()
	{
		// The lasso copies the animation set path before its own Init, so it loads animations from
		// the same set.
		base.Init();
		_lasso.Animator.AnimationSetPath = base.Animator.AnimationSetPath;
		_lasso.Owner = this;
		_lasso.Init();
		// Editor mode only shows idle and returns early, so both attacks stay unloaded there.
		if (ContextManager.Singleton.EditorMode)
		{
			PlayAnimation(GetIdleAnim());
			return;
		}
		_defaultAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RoadkillRodneyMelee");
		_lassoGrabAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("RoadkillRodneyLassoGrab");
		// Gives a default spawn animation when none was configured.
		if (SpawnAnimation.IsEmpty)
		{
			SpawnAnimation.ID = "Spawning";
		}
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		_lasso.Tick(deltaTime);
	}

	public override void Render()
	{
		base.Render();
		_lasso.Render();
	}

	public override void Reset()
	{
		base.Reset();
		_lasso.Reset();
		// Needs _defaultAttack from Init, because the reach is taken from the melee attack.
		_currentAttackReach = GetAttackReach(_defaultAttack);
		_currentLassoGrabAttackBox = null;
	}

	public override void Uninit()
	{
		base.Uninit();
		_lasso.Uninit();
	}

	protected override void AddStates()
	{
		// Must follow base.AddStates, and the order below must match RoadkillRodneyState because
		// states are addressed by their numbers.
		base.AddStates();
		_fsm.AddState(new FSM.State(StateAttackLoop));
		_fsm.AddState(new FSM.State(StateLassoAttack));
		_fsm.AddState(new FSM.State(StateLassoAttackRemote));
		_fsm.AddState(new FSM.State(StateLassoGrab));
		_fsm.AddState(new FSM.State(StateLassoGrabMiss));
		_fsm.AddState(new FSM.State(StateLassoAttackRecovery));
		_fsm.AddState(new FSM.State(StatePostAttackIdle));
		_fsm.AddState(new FSM.State(StateTurn));
	}

	public override bool Active
	{
		get
		{
			return base.Active;
		}
		set
		{
			base.Active = value;
			_lasso.Active = value;
		}
	}

	/// <summary>
	/// Subscribes to the two messages that ProcessMessage turns into the miss and recovery states.
	/// </summary>
	protected override void AddMessageLinks()
	{
		base.AddMessageLinks();
		LinkMessage((int)GameNetworkMessageType.CharacterGrabRecovered);
		LinkMessage((int)GameNetworkMessageType.GrabMiss);
	}

	public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
	{
		base.ProcessMessage(sender, messageType, param);
		switch (messageType)
		{
		default:
		{
			// GrabMiss means the lasso missed and leads to the miss state.
			// CharacterGrabRecovered below leads to recovery.
			if (messageType != (int)GameNetworkMessageType.GrabMiss)
			{
				break;
			}
			_fsm.ChangeState((byte)RoadkillRodneyState.LassoGrabMiss);
			return;
		}
		case (int)GameNetworkMessageType.CharacterGrabRecovered:
		{
			_fsm.ChangeState((byte)RoadkillRodneyState.LassoAttackRecovery);
			break;
		}
		}
	}

	public override void ApplyPushback(GameObject2d instigator)
	{
		// After the base pushback, adds an upward Z speed plus gravity acceleration and a Z speed
		// cap, so the pushback becomes a hop that falls back down.
		base.ApplyPushback(instigator);
		if (instigator != null)
		{
			base.BodyComponent.Displacement.Speed = ParisMath.WithZ(base.BodyComponent.Displacement.Speed, PushbackVerticalSpeed);
			base.BodyComponent.Displacement.MaxSpeed = ParisMath.WithZ(base.BodyComponent.Displacement.Speed, GravityMaxSpeed);
			base.BodyComponent.Displacement.Acceleration = ParisMath.WithZ(base.BodyComponent.Displacement.Acceleration, GravityAcceleration);
		}
	}

	/// <summary>
	/// Attacking only needs a target, readiness and a token granted by that player. It returns
	/// false otherwise.
	/// </summary>
	protected override bool TryStartAttack(bool isPriorityRequest)
	{
		if (Target != null && IsReadyToAttack)
		{
			return RequestPlayerToken(Target, isPriorityRequest);
		}
		return false;
	}

	/// <summary>
	/// Only the lasso grab type is replicated. Other grab types are ignored.
	/// </summary>
	public virtual void ReplicateStartSpecialGrab(Character.GrabType type, Character victim)
	{
		if (type == Character.GrabType.RoadkillRodneyLassoGrab)
		{
			ReplicateStartLassoGrab(victim);
		}
	}

	/// <summary>
	/// Runs only for a victim owned locally, a non-player, or a player leaving the game, and only
	/// while grabbing and not KO. Clearing _wasStateInterrupted first keeps the LassoGrab
	/// destructor from calling InterruptLassoGrab back on the victim that ended the grab.
	/// </summary>
	public virtual void OnSpecialGrabVictimInterrupt(Character victim)
	{
		Player player = victim as Player;
		if (victim != null && (victim.HasAuthority || player == null || player.IsLeavingGame))
		{
			if (_fsm.IsInState((byte)RoadkillRodneyState.LassoGrab) && !IsKO)
			{
				_wasStateInterrupted = false;
				StartLassoGrabRecovery();
			}
		}
	}

	protected void StartLassoGrabRecovery()
	{
		// When the target is owned here in a connected session, recovery goes through
		// CharacterGrabRecovered rather than a direct change. Both paths end in
		// LassoAttackRecovery.
		if (Target != null && Target.HasAuthority && NetworkManagerBase.Singleton.IsConnected)
		{
			SendMessage(this, (int)GameNetworkMessageType.CharacterGrabRecovered);
		}
		else
		{
			_fsm.ChangeState((byte)RoadkillRodneyState.LassoAttackRecovery);
		}
	}

	/// <summary>
	/// Entered directly because the network refuses LassoGrab.
	/// </summary>
	public void ReplicateStartLassoGrab(Character victim)
	{
		_grabTarget = victim;
		_fsm.ChangeState((byte)RoadkillRodneyState.LassoGrab);
	}

	/// <summary>
	/// Every attack that ends through the base goes to PostAttackIdle, not straight back to
	/// roaming.
	/// </summary>
	protected override void OnAttackEnd()
	{
		_fsm.ChangeState((byte)RoadkillRodneyState.PostAttackIdle);
	}

	public override void RenderDebug()
	{
		base.RenderDebug();
		if (_currentLassoGrabAttackBox.HasValue)
		{
			Renderer.Singleton.DrawRectangle(_currentLassoGrabAttackBox.Value, Color.CornflowerBlue);
		}
		// The debug line joins this enemy and the target at mid lasso height while a grab is held.
		if (_fsm.IsInState((byte)RoadkillRodneyState.LassoGrab) && Target != null)
		{
			Renderer.Singleton.DrawLine(base.Position2D.Offset(0f, LassoGrabHeight / 2f), Target.Position2D.Offset(0f, LassoGrabHeight / 2f), Color.White);
		}
	}

	/// <summary>
	/// Turn, grab, miss and recovery are refused from the network. They are reached only locally,
	/// through CharacterGrabRecovered and GrabMiss, ReplicateStartLassoGrab, or finished animations.
	/// </summary>
	public override bool CanNetworkChangeToState(byte newState)
	{
		if (newState == (byte)RoadkillRodneyState.Turn)
		{
			return false;
		}
		if (newState == (byte)RoadkillRodneyState.LassoGrab)
		{
			return false;
		}
		if (newState == (byte)RoadkillRodneyState.LassoGrabMiss)
		{
			return false;
		}
		if (newState == (byte)RoadkillRodneyState.LassoAttackRecovery)
		{
			return false;
		}
		return base.CanNetworkChangeToState(newState);
	}

	private bool TestLassoAttackGrab(Player target)
	{
		// Requires _currentLassoGrabAttackBox to be set; reading Value on null throws. The
		// Invincibility cheat disables the grab.
		if (target != null && (target.IsMutationApplied || target.CanCurrentlyBeGrabbed) && !CheatManager.Singleton.IsActive((int)Syriren.Cheats.Invincibility))
		{
			for (int i = 0; i < target.GetVulnerabilityBoxCount(); i++)
			{
				Rectangle vulnerabilityBox = target.GetVulnerabilityBox(i, true);
				// Depth range of the lasso attack shifted to this enemy's Y. Each vulnerability
				// box of the target is checked with its own depth, and the first overlap returns
				// true.
				Range depth = _lassoGrabAttack.Depth.Offset(Position.Y);
				Range targetDepth = target.Get3DVulnerabilityBoxDepth(i);
				if (ParisMath.IntersectHitboxes(_currentLassoGrabAttackBox.Value, Position.Y, depth, vulnerabilityBox, target.Position.Y, targetDepth))
				{
					return true;
				}
			}
		}
		return false;
	}

	protected override void SpawnStateSpawning(FSM.StateStep stateStep, float deltaTime)
	{
		base.SpawnStateSpawning(stateStep, deltaTime);
		switch (stateStep)
		{
		case FSM.StateStep.Constructor:
			// On spawn, the authority asks for a fresh wander spot so that Idle picks one on its
			// next tick.
			if (base.HasAuthority)
			{
				_selectNewWanderSpot = true;
			}
			break;
		}
	}

	protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
		case FSM.StateStep.Constructor:
			PlayAnimation(IdleAnim.ID);
			break;
		case FSM.StateStep.Tick:
			if (!base.HasAuthority)
			{
				break;
			}
			// With a spot already held and no new one requested, Idle goes straight back to
			// roaming.
			if (!_selectNewWanderSpot && _wanderSpotUser.IsValid)
			{
				_fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
				break;
			}
			WanderSpotSide side;
			// The new side is the opposite of the current token's side, or the facing side when no
			// token is held. For example, a Right token leads to a request for Left.
			if (_wanderSpotUser.IsValid)
			{
				side = ((_wanderSpotUser.Token.Side == WanderSpotSide.Right) ? WanderSpotSide.Left : WanderSpotSide.Right);
			}
			else
			{
				side = (HorizontalFlipped ? WanderSpotSide.Left : WanderSpotSide.Right);
			}
			// First asks for a spot at the old token's height, then for any height. If both fail,
			// the enemy stays in Idle and retries on the next tick.
			_wanderSpotUser.Token = _wanderSpotManager.GetToken(side, _wanderSpotUser.Token?.Height);
			if (!_wanderSpotUser.IsValid)
			{
				_wanderSpotUser.Token = _wanderSpotManager.GetToken(side);
			}
			if (_wanderSpotUser.IsValid)
			{
				// The spot is replicated only when this object can replicate.
				_replicateWanderSpot = base.CanReplicate;
				_selectNewWanderSpot = false;
				_fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
			}
			break;
		}
	}

	protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
		case FSM.StateStep.Constructor:
			// Starts the wander-spot manager on the held token. Without a valid token, Tick sends
			// the enemy back to Idle.
			if (_wanderSpotUser.IsValid)
			{
				_wanderSpotManager.Start(_wanderSpotUser);
			}
			break;
		case FSM.StateStep.Tick:
		{
			if (!_wanderSpotUser.IsValid)
			{
				_fsm.ChangeState((byte)EnemyState.Idle);
				break;
			}
			Vector2 wanderDir = _wanderSpotUser.GetWanderDir();
			WalkInDirection(wanderDir, WalkSpeed * CurrentMovementSpeedFactor, WalkAcceleration * CurrentMovementSpeedFactor);
			// When blocked on X, walks again along Y only, using the sign of the wander Y. A
			// wander Y of 0 gives a zero direction, so the enemy stops.
			if (base.BodyComponent.HasCollidedWithPlayfieldOnX)
			{
				wanderDir = Vector2.UnitY * Math.Sign(wanderDir.Y);
				WalkInDirection(wanderDir, WalkSpeed * CurrentMovementSpeedFactor, WalkAcceleration * CurrentMovementSpeedFactor);
			}
			Player player = null;
			if (base.HasAuthority)
			{
				// Melee check first: a player counts as a target when one of their vulnerability
				// boxes overlaps the melee reach at the right depth. Dead and KO players are
				// skipped.
				Rectangle attackReach = GetAttackReach(_defaultAttack).OffsetExt(this);
				foreach (IPlayer scenePlayer in base.Scene.Players.Values)
				{
					Player candidate = (Player)scenePlayer;
					if (!candidate.IsDead && !candidate.IsInStateKO)
					{
						for (int k = 0; k < candidate.GetVulnerabilityBoxCount(); k++)
						{
							Rectangle vulnerabilityBox = candidate.GetVulnerabilityBox(k, true);
							Range depth = _defaultAttack.Depth.Offset(Position.Y);
							Range targetDepth = candidate.Get3DVulnerabilityBoxDepth(k);
							if (ParisMath.IntersectHitboxes(attackReach, Position.Y, depth, vulnerabilityBox, candidate.Position.Y, targetDepth))
							{
								player = candidate;
								break;
							}
						}
					}
				}
				SetTarget(player, false);
				// A successful melee start skips the lasso check for this tick. If it fails, the
				// lasso check below runs.
				if (TryStartAttack(isPriorityRequest: false))
				{
					_fsm.ChangeState((byte)RoadkillRodneyState.AttackLoop);
					break;
				}
			}
			if (!base.HasAuthority)
			{
				break;
			}
			player = null;
			// Same lasso box as in the lasso states, built here so TestLassoAttackGrab can scan
			// every player.
			_currentLassoGrabAttackBox = new Rectangle((int)LassoGrabRange.Min, (int)(0f - LassoGrabHeight), (int)LassoGrabRange.Spread, (int)LassoGrabHeight).OffsetExt(this);
			foreach (IPlayer scenePlayer in base.Scene.Players.Values)
			{
				Player candidate = (Player)scenePlayer;
				if (TestLassoAttackGrab(candidate))
				{
					player = candidate;
					break;
				}
			}
			SetTarget(player, false);
			// Lasso only targets players who are not mutated and hold no combat-ring tokens.
			// ReplicateTarget runs before the state change so other peers know the target.
			if (Target != null && !Target.IsMutationApplied && Target.CombatRing.HeldTokenCount == 0 && TryStartAttack(isPriorityRequest: false))
			{
				ReplicateTarget();
				// LassoAttack is used when the target is owned here, and LassoAttackRemote when
				// the target's owner is elsewhere.
				if (Target.HasAuthority)
				{
					_fsm.ChangeState((byte)RoadkillRodneyState.LassoAttack);
				}
				else if (Target != null && Target.RemoteRole == NetworkRole.Authority)
				{
					_fsm.ChangeState((byte)RoadkillRodneyState.LassoAttackRemote);
				}
				else
				{
					Fail.Throw("Unhandled Grab case.");
				}
			}
			break;
		}
		case FSM.StateStep.PostTick:
			// Reaching the wander spot ends roaming with a turn.
			if (_wanderSpotUser.IsValid && _wanderSpotUser.HasReachedDestination())
			{
				_fsm.ChangeState((byte)RoadkillRodneyState.Turn);
			}
			break;
		}
	}

	protected void StateAttackLoop(FSM.StateStep stateStep, float deltaTime)
	{
		if (stateStep == FSM.StateStep.Constructor)
		{
			CurrentEnemyAttack = _defaultAttack;
			// Attack length is the loop animation's length times AttackAnimationLoopCount. For
			// example, a 0.5 s loop with the default count of 4 gives 2 s.
			_attackLoopTimer = base.Animator.GetAnimationDuration(base.Animator.GetAnimationByName(CurrentAttack.AnimLoop)) * AttackAnimationLoopCount;
			// ENEMY is added to the collision mask only while fully on screen. It is removed on
			// exit except in Survival.
			if (base.IsFullyOnScreen)
			{
				base.BodyComponent.CollisionMask |= CollisionFlag.ENEMY;
			}
		}
		else if (stateStep == FSM.StateStep.Destructor && GameInfo.Singleton.GameMode != GameMode.Survival)
		{
			base.BodyComponent.CollisionMask &= ~CollisionFlag.ENEMY;
		}
		// Runs for every step, after the local changes above.
		BaseStateAttack(stateStep, deltaTime);
	}

	protected void StateLassoAttack(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
		case FSM.StateStep.Constructor:
			CurrentEnemyAttack = _lassoGrabAttack;
			_intendedLassoLength = null;
			if (Target != null)
			{
				// Records the signed target offset for a later miss and starts the attack only
				// when there is a target.
				_intendedLassoLength = Target.Position.X - Position.X;
				StartAttack(CurrentEnemyAttack);
			}
			_currentLassoGrabAttackBox = null;
			break;
		case FSM.StateStep.Tick:
			// Once the lasso throw animation has finished on the authority, the box is tested.
			// Until then, UpdateAttack keeps running the attack.
			if (base.HasAuthority && base.Animator.CurrentAnimationName == CurrentAttack.Anim && base.Animator.Finished)
			{
				_currentLassoGrabAttackBox = new Rectangle((int)LassoGrabRange.Min, (int)(0f - LassoGrabHeight), (int)LassoGrabRange.Spread, (int)LassoGrabHeight).OffsetExt(this);
				if (TestLassoAttackGrab(Target))
				{
					// A mutated target takes the damage at once and the grab is skipped.
					if (Target != null && Target.IsMutationApplied)
					{
						Target.ApplyAttackDirect(Target.Position, _currentAttackDamageInfo);
						_fsm.ChangeState((byte)RoadkillRodneyState.LassoAttackRecovery);
					}
					else
					{
						_fsm.ChangeState((byte)RoadkillRodneyState.LassoGrab);
					}
				}
				else
				{
					// ProcessMessage turns this message into LassoGrabMiss.
					SendMessage(this, (int)GameNetworkMessageType.GrabMiss);
				}
			}
			else
			{
				UpdateAttack(deltaTime);
			}
			break;
		case FSM.StateStep.Destructor:
			// The flag passed to StopAttack is true only when leaving for LassoGrab.
			StopAttack(_fsm.NextState == (byte)RoadkillRodneyState.LassoGrab);
			break;
		}
	}

	protected void StateLassoAttackRemote(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
		case FSM.StateStep.Constructor:
			CurrentEnemyAttack = _lassoGrabAttack;
			_intendedLassoLength = null;
			if (Target != null)
			{
				_intendedLassoLength = Target.Position.X - Position.X;
				StartAttack(CurrentEnemyAttack);
			}
			_currentLassoGrabAttackBox = null;
			break;
		case FSM.StateStep.Tick:
			// A peer without authority may see the target arrive after the state starts. In that
			// case it records the offset and starts the attack late.
			if (!base.HasAuthority && !_intendedLassoLength.HasValue && Target != null)
			{
				_intendedLassoLength = Target.Position.X - Position.X;
				StartAttack(CurrentEnemyAttack);
			}
			// On the authority, losing the target counts as a miss.
			if (base.HasAuthority && Target == null)
			{
				SendMessage(this, (int)GameNetworkMessageType.GrabMiss);
			}
			else if (!base.HasAuthority && Target != null && Target.HasAuthority && base.Animator.CurrentAnimationName == CurrentAttack.Anim && base.Animator.Finished)
			{
				_currentLassoGrabAttackBox = new Rectangle((int)LassoGrabRange.Min, (int)(0f - LassoGrabHeight), (int)LassoGrabRange.Spread, (int)LassoGrabHeight).OffsetExt(this);
				if (TestLassoAttackGrab(Target))
				{
					if (Target != null && Target.IsMutationApplied)
					{
						Target.ApplyAttackDirect(Target.Position, _currentAttackDamageInfo);
						_fsm.ChangeState((byte)RoadkillRodneyState.LassoAttackRecovery);
					}
					else
					{
						_fsm.ChangeState((byte)RoadkillRodneyState.LassoGrab);
					}
				}
				else
				{
					SendMessage(this, (int)GameNetworkMessageType.GrabMiss);
				}
			}
			else
			{
				UpdateAttack(deltaTime);
			}
			break;
		case FSM.StateStep.Destructor:
			// Ends the attack just as LassoAttack does, depending on whether the next state is
			// LassoGrab.
			StopAttack(_fsm.NextState == (byte)RoadkillRodneyState.LassoGrab);
			break;
		}
	}

	protected void StateLassoGrab(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
		case FSM.StateStep.Constructor:
			CurrentEnemyAttack = _lassoGrabAttack;
			// Holds the throw loop animation for the whole grab.
			base.Animator.CurrentAnimationName = CurrentAttack.AnimLoop;
			if (Target != null)
			{
				_lasso.SetupHit(Target);
				// Only the peer that owns the target starts the grab on it. The damage is repeated
				// LassoGrabDamageRepetitions times, LassoGrabDamageDelay apart, for example 4
				// times 1 s apart with the defaults.
				if (Target.HasAuthority)
				{
					Target.StartLassoGrab(this, CurrentAttack, LassoGrabDamageDelay, LassoGrabDamageRepetitions);
				}
				_snapToPositionY = Target.Position.Y;
				// Slides on Y toward the target's row. For example, a target at Y 300 and Rodney
				// at 280 give direction +1 and a Y speed of 250. The Y speed cap is set to that
				// same speed.
				_snapToPositionDir = Math.Sign(Target.Position.Y - Position.Y);
				base.BodyComponent.Displacement.Speed = ParisMath.WithY(base.BodyComponent.Displacement.Speed, SnapToPositionSpeed * _snapToPositionDir);
				base.BodyComponent.Displacement.MaxSpeed = ParisMath.WithY(base.BodyComponent.Displacement.MaxSpeed, base.BodyComponent.Displacement.Speed.Y);
			}
			// Set so that any exit except OnSpecialGrabVictimInterrupt tells the victim to
			// interrupt the grab.
			_wasStateInterrupted = true;
			break;
		case FSM.StateStep.Tick:
			if (base.HasAuthority && Target == null)
			{
				StartLassoGrabRecovery();
			}
			break;
		case FSM.StateStep.PostTick:
			// Once Y reaches or passes the target row, Y is clamped to it and the Y speed and cap
			// are cleared, which stops the checks.
			if (_snapToPositionDir > 0f && Position.Y >= _snapToPositionY)
			{
				Position = ParisMath.WithY(Position, _snapToPositionY);
				_snapToPositionDir = 0f;
				base.BodyComponent.Displacement.Speed = ParisMath.WithY(base.BodyComponent.Displacement.Speed, 0f);
				base.BodyComponent.Displacement.MaxSpeed = ParisMath.WithY(base.BodyComponent.Displacement.MaxSpeed, 0f);
			}
			else if (_snapToPositionDir < 0f && Position.Y <= _snapToPositionY)
			{
				Position = ParisMath.WithY(Position, _snapToPositionY);
				_snapToPositionDir = 0f;
				base.BodyComponent.Displacement.Speed = ParisMath.WithY(base.BodyComponent.Displacement.Speed, 0f);
				base.BodyComponent.Displacement.MaxSpeed = ParisMath.WithY(base.BodyComponent.Displacement.MaxSpeed, 0f);
			}
			break;
		case FSM.StateStep.Destructor:
			if (_wasStateInterrupted)
			{
				Target?.InterruptLassoGrab();
			}
			// The lasso is reset on every exit, interrupted or not.
			_lasso.Reset();
			StopAttack(false);
			break;
		}
	}

	protected void StateLassoGrabMiss(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
		case FSM.StateStep.Constructor:
			base.Animator.CurrentAnimationName = _lassoGrabAttack.AnimLoop;
			// Shows the lasso at the recorded throw length, or at a random length in
			// LassoGrabRange when none was recorded.
			_lasso.SetupMiss(_intendedLassoLength.HasValue ? _intendedLassoLength.Value : LassoGrabRange.GetRandomFloat());
			_localTimer = LassoGrabMissDuration;
			break;
		case FSM.StateStep.Tick:
			// Counts down LassoGrabMissDuration on every peer, then recovers.
			_localTimer -= deltaTime;
			if (_localTimer <= 0f)
			{
				_fsm.ChangeState((byte)RoadkillRodneyState.LassoAttackRecovery);
			}
			break;
		case FSM.StateStep.Destructor:
			_lasso.Reset();
			break;
		}
	}

	protected void StateLassoAttackRecovery(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
		case FSM.StateStep.Constructor:
			base.Animator.CurrentAnimationName = _lassoGrabAttack.AnimRecovery;
			break;
		case FSM.StateStep.Tick:
			// Waits for the recovery animation to finish.
			if (base.Animator.Finished)
			{
				_fsm.ChangeState((byte)RoadkillRodneyState.PostAttackIdle);
			}
			break;
		}
	}

	protected void StatePostAttackIdle(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
		case FSM.StateStep.Constructor:
			PlayAnimation(IdleAnim.ID);
			_localTimer = PostAttackIdleDuration;
			break;
		case FSM.StateStep.Tick:
			// Only the authority counts down and returns to roaming.
			if (base.HasAuthority)
			{
				_localTimer -= deltaTime;
				if (_localTimer <= 0f)
				{
					_fsm.ChangeState((byte)EnemySpawnCombatState.Roaming);
				}
			}
			break;
		}
	}

	protected override void StateHurt(FSM.StateStep stateStep, float deltaTime)
	{
		base.StateHurt(stateStep, deltaTime);
		// Once the hit reaction has started and the enemy is on the ground, the speed caps and
		// acceleration are reset to gravity only on Z.
		if (stateStep == FSM.StateStep.PostTick && _hasStartedHitReaction && OnGround)
		{
			base.BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
			base.BodyComponent.Displacement.Acceleration = new Vector3(0f, 0f, GravityAcceleration);
		}
	}

	protected void StateTurn(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
		case FSM.StateStep.Constructor:
			// Stops all motion and keeps only the gravity cap during the turn.
			base.BodyComponent.Displacement.Speed = Vector3.Zero;
			base.BodyComponent.Displacement.MaxSpeed = new Vector3(0f, 0f, GravityMaxSpeed);
			PlayAnimation("Turnaround");
			// The authority gives up the reached spot and asks for a new one, which Idle then
			// picks.
			if (base.HasAuthority)
			{
				_wanderSpotManager.ReleaseToken(_wanderSpotUser);
				_selectNewWanderSpot = true;
			}
			// Stays true unless the Turnaround animation finishes. The destructor flips facing
			// only on a completed turn, so an interrupted turn keeps the old facing.
			_wasStateInterrupted = true;
			break;
		case FSM.StateStep.Tick:
			if (base.Animator.Finished)
			{
				_wasStateInterrupted = false;
				_fsm.ChangeState((byte)EnemyState.Idle);
			}
			break;
		case FSM.StateStep.Destructor:
			if (!_wasStateInterrupted)
			{
				HorizontalFlipped = !HorizontalFlipped;
			}
			break;
		}
	}
}
