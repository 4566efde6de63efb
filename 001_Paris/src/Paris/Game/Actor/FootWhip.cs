/*
 * An enemy that attacks with a whip. It swings toward its target, tests a one-pixel box at the
 * whip tip against the target's vulnerability boxes, and on a hit either grabs the target or
 * damages it directly, while sliding vertically to the target's depth. Control runs through the
 * FSM states added in AddStates: WhipAttack (local target) or WhipAttackRemote (target owned by
 * another peer) lead to WhipGrab, WhipAttackMiss or WhipAttackRecovery, and recovery returns to
 * Idle. Misses and some recoveries are sent to this object as messages, and ProcessMessage turns
 * them back into state changes. Init must run before Reset, because Reset picks between attacks
 * that Init loads.
 */
using Engine = CalteRia;
using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.System.Networking;
using Paris.Game.Actor.Movement;
using Paris.Game.Combat;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using Range = CalteRia.Types.Range;

namespace Paris.Game.Actor;

public class FootWhip : FootBasic, ISpecialGrabInstigator {
		/// <summary>
		/// Values run from 40 to 44 and are cast to byte as FSM state ids, so they must stay below
		/// 256 and must not clash with ids the base classes register.
		/// </summary>
		public enum FootWhipState {
			WhipAttack = 40,
			WhipAttackRemote,
			WhipGrab,
			WhipAttackMiss,
			WhipAttackRecovery,
		}

		protected const string CATEGORY_CLASS_WHIP				= "Class - Whip";

		/// <summary>
		/// Both ids are registered in AddMessageLinks and turned into state changes in
		/// ProcessMessage.
		/// </summary>
		private const int MESSAGE_WHIP_GRAB_RECOVERY			= 55;
		private const int MESSAGE_WHIP_GRAB_MISS				= 68;

		protected EnemyAttackStats		_whipGrabAttack;
		protected Rectangle?			_currentWhipGrabAttackBox;
		protected bool					_hasRemoteAttackStarted;
		protected bool					_isDoingRunInAttack;

		/// <summary>
		/// Y the body slides toward during a grab. The direction is -1, 0 or +1, and 0 means no
		/// slide is active or the slide is done.
		/// </summary>
		protected float		_snapToPositionY;
		protected float		_snapToPositionDir;

		/// <summary>
		/// A run-in attack doesn't need a slot token, even when the base rules would ask for one.
		/// </summary>
		protected override bool NeedsTokenToAttack { get { return base.NeedsTokenToAttack && !_isDoingRunInAttack; } }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_WHIP)]
		[Description("Time between doing damage to the victim of a Whip grab.")]
		public float WhipGrabDamageDelay {
			get;
			set;
		} = 1.0f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_WHIP)]
		[Description("How many times damage is done to the victim of a Whip grab.")]
		public int WhipGrabDamageRepetitions {
			get;
			set;
		} = 4;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_WHIP)]
		[Description("")]
		public float WhipGrabMissDuration {
			get;
			set;
		} = 0.2f;

		/// <summary>
		/// Defaults to 250 (500 * 0.5). It becomes the Y component of the body's speed while
		/// sliding toward the grabbed target.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_WHIP)]
		[Description("")]
		public float SnapToPositionSpeed {
			get;
			set;
		} = 500 * 0.5f;

		public FootWhip() {
			MaxHP = 4;
			MaxConsecutiveAttacks = 1;
		}

		public override void Init() {
			base.Init();

			if (!ContextManager.Singleton.EditorMode) {
				_meleeAttack	= (EnemyAttackStats)AttackList.Singleton.GetAttack("FootBasicAttack");
				_whipGrabAttack	= (EnemyAttackStats)AttackList.Singleton.GetAttack("FootWhipGrabAttack");
			}
		}

		public override void Reset() 
		{
			base.Reset();

			_hasRemoteAttackStarted = false;
			// The reach comes from the whip-tip anchor of the grab-hold animation, so it follows
			// the art rather than a fixed number.
			_currentAttackReach = GetWhipAttackReach();

			// The peer with authority uses the whip grab as its default attack, and other peers
			// fall back to the melee attack.
			if (HasAuthority) {
				_defaultAttack = _whipGrabAttack;
			} else {
				_defaultAttack = _meleeAttack;
			}
		}

		protected override void AddStates() {
			base.AddStates();

			_fsm.AddState(StateWhipAttack);
			_fsm.AddState(StateWhipAttackRemote);
			_fsm.AddState(StateWhipGrab);
			_fsm.AddState(StateWhipAttackMiss);
			_fsm.AddState(StateWhipAttackRecovery);
		}

		protected override void AddMessageLinks() 
		{
			base.AddMessageLinks();

			LinkMessage(MESSAGE_WHIP_GRAB_RECOVERY);
			LinkMessage(MESSAGE_WHIP_GRAB_MISS);
		}

		public override void ProcessMessage(ParisObject sender, int messageType, Engine.Messaging.MessageExtraInfo param) 
		{
			base.ProcessMessage(sender, messageType, param);

			switch (messageType) {
				case MESSAGE_WHIP_GRAB_RECOVERY:
					_fsm.ChangeState((byte)FootWhipState.WhipAttackRecovery);
					break;
				case MESSAGE_WHIP_GRAB_MISS:
					_fsm.ChangeState((byte)FootWhipState.WhipAttackMiss);
					break;
			}
		}

		#region ATTACK

		/// <summary>
		/// The checks short-circuit in order, so a slot token is requested only after every other
		/// condition has passed, and a run-in attack skips that request.
		/// </summary>
		protected override bool TryStartAttack(bool isPriorityRequest) {
			return IsReadyToAttack 
				&& Target != null 
				&& CombatRingSlot != null 
				&& CombatRingSlot.Type == CombatRingSlotType.Attack
				&& GameInfo.Singleton.GroupAttackDelayManager.CanStart(AttackDelayGroup.FootWhip, Target)
				&& (!NeedsTokenToAttack || RequestSlotToken(isPriorityRequest));
		}

		/// <summary>
		/// A null target goes to the local WhipAttack. A target whose remote role is Authority goes
		/// to WhipAttackRemote. Any other case changes no state and only fails when enemy combat
		/// debugging is on.
		/// </summary>
		protected override void SelectDefaultAttackState() {
			if (Target == null || Target.HasAuthority) {
				_fsm.ChangeState((byte)FootWhipState.WhipAttack);
			} else if (Target != null && Target.RemoteRole == NetworkRole.Authority) {
				_fsm.ChangeState((byte)FootWhipState.WhipAttackRemote);
			} else {
				if (GameInfo.DebugEnemyCombat) {
					Fail.Throw("Unhandled Whip attack case.");
				}
			}
		}

		#endregion ATTACK

		#region GRAB

		/// <summary>
		/// The width is the tip anchor's X minus 8, and the height is 1. For example, a tip at X =
		/// 72 gives a 64x1 reach box at the origin.
		/// </summary>
		protected Rectangle GetWhipAttackReach() {
			int		animationId		= _equipmentAnimator.GetAnimationByName("Whipgrabhold");
			Vector2	whipTipAnchor	= _equipmentAnimator.FindAnimationFirstAnchor(animationId, "WhipTip");
			return new Rectangle(0, 0, (int)whipTipAnchor.X - 8, 1);
		}

		/// <summary>
		/// Returns false when there is no target, when no tip box has been built yet, when the
		/// target is neither mutated nor grabbable, or while the invincibility cheat is active.
		/// Otherwise it succeeds on the first vulnerability box that intersects the tip box, with
		/// the whip attack's depth range offset by this enemy's Y.
		/// </summary>
		private bool TestWhipAttackGrab(Player target) {
			if (target != null && _currentWhipGrabAttackBox.HasValue) {
				if (target.IsMutationApplied || target.CanCurrentlyBeGrabbed) {
					if (!CheatManager.Singleton.IsActive((int)Syriren.Cheats.Invincibility)) {
						for (int i = 0; i < target.GetVulnerabilityBoxCount(); i++) {
							Rectangle	vulnerablityBox			= target.GetVulnerabilityBox(i, true);
							Range		actor1GrabbableDepth	= _whipGrabAttack.Depth.Offset(Position.Y);
							Range		actor2Depth				= target.Get3DVulnerabilityBoxDepth(i);

							if (ParisMath.IntersectHitboxes(_currentWhipGrabAttackBox.Value, Position.Y, actor1GrabbableDepth, vulnerablityBox, target.Position.Y, actor2Depth)) {
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		public void ReplicateStartSpecialGrab(Character.GrabType type, Character victim) {
			if (type == Character.GrabType.FootWhipGrab) {
				ReplicateStartWhipGrab(victim);
			}
		}

		/// <summary>
		/// The grab ends here only if the victim is local, is not a Player, or is a Player leaving
		/// the game. Clearing _wasStateInterrupted stops the WhipGrab destructor from calling
		/// InterruptWhipGrab back on the victim that caused the interruption.
		/// </summary>
		public void OnSpecialGrabVictimInterrupt(Character victim) {
			if (victim != null) {
				if (victim.HasAuthority || victim as Player == null || (victim as Player).IsLeavingGame) {
					if (_fsm.IsInState((byte)FootWhipState.WhipGrab) && !IsKO) {
						_wasStateInterrupted = false;
						StartWhipGrabRecovery();
					}
				}
			}
		}

		/// <summary>
		/// With a local target and an active connection, recovery is sent as a message so it goes
		/// through the messaging path. Otherwise the state changes at once.
		/// </summary>
		protected void StartWhipGrabRecovery() {
			if (Target != null && Target.HasAuthority && NetworkManagerBase.Singleton.IsConnected) {
				SendMessage(this, MESSAGE_WHIP_GRAB_RECOVERY, null, true, true);
			} else {
				_fsm.ChangeState((byte)FootWhipState.WhipAttackRecovery);
			}
		}

		/// <summary>
		/// _grabTarget is set before the state change, so it is already in place when the WhipGrab
		/// constructor runs.
		/// </summary>
		protected void ReplicateStartWhipGrab(Character victim) {
			_grabTarget = victim;
			_fsm.ChangeState((byte)FootWhipState.WhipGrab);
		}

		#endregion GRAB

		#region STATES

		/// <summary>
		/// A successful quick melee check replaces the normal idle tick. All other steps fall
		/// through to the base behaviour.
		/// </summary>
		protected override void StateIdle(FSM.StateStep stateStep, float deltaTime) {
			switch (stateStep) {
				case FSM.StateStep.Tick:
					if (TryQuickMeleeAttack(Target)) {
						_fsm.ChangeState((byte)EnemySpawnCombatState.QuickMeleeAttack);
					} else {
						base.StateIdle(stateStep, deltaTime);
					}
					break;
				default:
					base.StateIdle(stateStep, deltaTime);
					break;
			}
		}

		protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime) {
			switch (stateStep) {
				case FSM.StateStep.Tick:
					if (TryQuickMeleeAttack(Target)) {
						_fsm.ChangeState((byte)EnemySpawnCombatState.QuickMeleeAttack);
					} else {
						base.StateSeeking(stateStep, deltaTime);
					}
					break;
				default:
					base.StateSeeking(stateStep, deltaTime);
					break;
			}
		}

		protected void StateWhipAttack(FSM.StateStep stateStep, float deltaTime) {
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					CurrentEnemyAttack = _whipGrabAttack;
					Face(Target);
					StartAttack(CurrentEnemyAttack, HomingDataType.Normal, true);
					_currentWhipGrabAttackBox = null;

					if (Target != null) {
						GameInfo.Singleton.GroupAttackDelayManager.Start(AttackDelayGroup.FootWhip, Target);
					}

					// The flag is latched for the whole attack so NeedsTokenToAttack stays
					// consistent, and the destructor clears it.
					_isDoingRunInAttack = _isRunInAttack;
					break;
				case FSM.StateStep.Tick:
					// Only the authority resolves the hit, and only once the wind-up animation has
					// finished. Before that, UpdateAttack keeps the attack moving.
					if (HasAuthority && Animator.CurrentAnimationName == CurrentAttack.Anim && Animator.Finished) {
						PlayAnimation(CurrentAttack.AnimLoop, false);

						// Create Whip End Attack Hitbox.
						Vector2 endAnchor = _equipmentAnimator.GetAnchorPoint(0, false);
						// A 1x1 box at the whip's end anchor, moved into world space relative to
						// this actor. TestWhipAttackGrab needs it to be non-null.
						_currentWhipGrabAttackBox = new Rectangle((int)endAnchor.X, (int)endAnchor.Y, 1, 1).OffsetExt(this);

						// A mutated target takes the attack's damage directly and the whip goes
						// straight to recovery. Any other target is grabbed.
						if (TestWhipAttackGrab(Target)) {
							if (Target != null && Target.IsMutationApplied) {
								Target.ApplyAttackDirect(Target.Position, _currentAttackDamageInfo);
								_fsm.ChangeState((byte)FootWhipState.WhipAttackRecovery);
							} else {
								_fsm.ChangeState((byte)FootWhipState.WhipGrab);
							}
						} else {
							SendMessage(this, MESSAGE_WHIP_GRAB_MISS, null, true, true);
						}
					} else {
						UpdateAttack(deltaTime, HomingDataType.Normal);
					}
					break;
				case FSM.StateStep.Destructor:
					// The argument tells StopAttack whether the attack continues into the grab.
					StopAttack(_fsm.NextState == (byte)FootWhipState.WhipGrab);
					_isDoingRunInAttack = false;
					break;
			}
		}

		protected void StateWhipAttackRemote(FSM.StateStep stateStep, float deltaTime) {
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					CurrentEnemyAttack = _whipGrabAttack;
					_hasRemoteAttackStarted = false;

					if (Target != null) {
						_hasRemoteAttackStarted = true;
						StartAttack(CurrentEnemyAttack, HomingDataType.Normal, true);
					}

					_currentWhipGrabAttackBox = null;
					break;
				case FSM.StateStep.Tick:
					// A non-authoritative copy may enter this state before its target is known, so
					// the attack starts on the first tick that has one. The flag keeps it from
					// starting twice.
					if (!HasAuthority && !_hasRemoteAttackStarted && Target != null) {
						_hasRemoteAttackStarted = true;
						StartAttack(CurrentEnemyAttack, HomingDataType.Normal, true);
					}

					if (HasAuthority && Target == null) {
						SendMessage(this, MESSAGE_WHIP_GRAB_MISS, null, true, true);
					} else if (!HasAuthority && Target != null && Target.HasAuthority && Animator.CurrentAnimationName == CurrentAttack.Anim && Animator.Finished) {
						PlayAnimation(CurrentAttack.AnimLoop, false);

						// Create Whip End Attack Hitbox.
						Vector2 endAnchor = _equipmentAnimator.GetAnchorPoint(0, false);
						_currentWhipGrabAttackBox = new Rectangle((int)endAnchor.X, (int)endAnchor.Y, 1, 1).OffsetExt(this);

						if (TestWhipAttackGrab(Target)) {
							if (Target != null && Target.IsMutationApplied) {
								Target.ApplyAttackDirect(Target.Position, _currentAttackDamageInfo);
								_fsm.ChangeState((byte)FootWhipState.WhipAttackRecovery);
							} else {
								_fsm.ChangeState((byte)FootWhipState.WhipGrab);
							}
						} else {
							SendMessage(this, MESSAGE_WHIP_GRAB_MISS, null, true, true);
						}
					} else {
						UpdateAttack(deltaTime, HomingDataType.Normal);
					}
					break;
				case FSM.StateStep.Destructor:
					StopAttack(_fsm.NextState == (byte)FootWhipState.WhipGrab);
					break;
			}
		}

		protected void StateWhipGrab(FSM.StateStep stateStep, float deltaTime) {
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					CurrentEnemyAttack = _whipGrabAttack;
					PlayAnimation(CurrentAttack.AnimLoop, false);

					// Grab.
					if (Target != null) {
						if (Target.HasAuthority) {
							// Only the peer that owns the victim starts the grab on it. Every peer
							// still runs the vertical slide below.
							Target.StartWhipGrab(this, CurrentAttack, WhipGrabDamageDelay, WhipGrabDamageRepetitions);
						}

						_snapToPositionY		= Target.Position.Y;
						// Example: target Y = 120 and own Y = 100 give direction +1 and speed Y =
						// 250. MaxSpeed Y is capped to the same value. Equal Y values give
						// direction 0 and no slide.
						_snapToPositionDir		= Math.Sign(Target.Position.Y - Position.Y);
						BodyComponent.Displacement.Speed = (BodyComponent.Displacement.Speed with { Y = SnapToPositionSpeed * _snapToPositionDir });
						BodyComponent.Displacement.MaxSpeed = (BodyComponent.Displacement.MaxSpeed with { Y = BodyComponent.Displacement.Speed.Y });
					}

					// The flag starts true so that leaving the grab by any path releases the
					// victim. Only OnSpecialGrabVictimInterrupt clears it.
					_wasStateInterrupted = true;
					break;
				case FSM.StateStep.Tick:
					// If victim is null, we gotta get out of this state..
					if (HasAuthority && Target == null) {
						// Recovery is requested again on every tick while the target stays null,
						// until the state changes.
						StartWhipGrabRecovery();
					}
					break;
				case FSM.StateStep.PostTick:
					// Check Y Position.
					if (_snapToPositionDir > 0.0f && Position.Y >= _snapToPositionY || _snapToPositionDir < 0.0f && Position.Y <= _snapToPositionY) {
						Position							= (Position with { Y = _snapToPositionY });
						_snapToPositionDir					= 0.0f;
						BodyComponent.Displacement.Speed		= (BodyComponent.Displacement.Speed with { Y = 0.0f });
						BodyComponent.Displacement.MaxSpeed	= (BodyComponent.Displacement.MaxSpeed with { Y = 0.0f });
					}
					break;
				case FSM.StateStep.Destructor:
					if (_wasStateInterrupted) {
						Target?.InterruptWhipGrab();
					}

					StopAttack(false);
					break;
			}
		}

		protected void StateWhipAttackMiss(FSM.StateStep stateStep, float deltaTime) {
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					PlayAnimation(_whipGrabAttack.AnimLoop, false);
					// _localTimer counts down by deltaTime from WhipGrabMissDuration (0.2 by
					// default) before recovery starts.
					_localTimer = WhipGrabMissDuration;
					break;
				case FSM.StateStep.Tick:
					_localTimer -= deltaTime;

					if (_localTimer <= 0.0f) {
						_fsm.ChangeState((byte)FootWhipState.WhipAttackRecovery);
					}
					break;
			}
		}

		protected void StateWhipAttackRecovery(FSM.StateStep stateStep, float deltaTime) {
			switch (stateStep) {
				case FSM.StateStep.Constructor:
					PlayAnimation(_whipGrabAttack.AnimRecovery, false);
					break;
				case FSM.StateStep.Tick:
					if (Animator.Finished) {
						// Idle leaves the whip states once the recovery animation ends.
						_fsm.ChangeState((byte)EnemyState.Idle); // Reset state so game logic gets applied.
					}
					break;
			}
		}

#endregion STATES
}
