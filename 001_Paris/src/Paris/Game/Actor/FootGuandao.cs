/*
 * Defines a polearm foot enemy and a hammer variant that shares its behaviour. While idle, roaming
 * or seeking, the guandao carries live damage info from its idle attack, and in idle or seeking it
 * switches to blocking when a hit is about to land. A melee swing is marked as missed when it
 * starts. A blocked, hit or knockdown outcome clears the mark, and a swing that ends still marked
 * sends the actor into a stuck state before the normal attack end runs. The hammer turns off the
 * idle damage and uses its own melee attack.
 */
using CalteRia;
using CalteRia.Context;
using CalteRia.Damage;
using Paris.Game.Combat;
using CalteRia.Graphics.Animations;
using Paris.Game.System;
using Paris.System.FSM;
using System.ComponentModel;

namespace Paris.Game.Actor
{
	using static global::Paris.Game.Actor.Character;

	public class FootGuandao : FootBasic
	{
		public enum FootGuandaoState
		{
			Stuck = 40,

			Custom,
		}

		protected const string CATEGORY_CLASS_GUANDAO = "Class - Guandao";
		protected EnemyAttackStats _idleAttack;
		protected bool _hasAttackMissed = false;

		protected override bool IsReadyToAttack
		{
			get
			{
				// && binds tighter than ||, so it attacks when the base allows and any of these
				// holds: there is no target, the target faces away, or the target has no current
				// attack and is on the ground.
				return base.IsReadyToAttack && (Target == null || !Target.IsFacing(this) || Target.CurrentAttack == null && Target.IsOnGround);
			}
		}

		protected override bool CanFaceTarget
		{
			get
			{
				// Facing the target is withheld while the target is airborne.
				return base.CanFaceTarget && Target.IsOnGround;
			}
		}

		protected override bool ShouldFaceSeekMovement => false;

		/// <summary>
		/// Subclasses can switch these off; FootHammer disables the idle damage.
		/// </summary>
		protected virtual bool CanAlwaysHurt => true;
		protected virtual bool CanBlock => true;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_GUANDAO)]
		[Description("")]
		public float StuckDuration { get; set; } = 2f;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_GUANDAO)]
		[Description("")]
		public AnimationID StuckLoop { get; set; } = new AnimationID("Guandaostuck");

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_GUANDAO)]
		[Description("")]
		public AnimationID StuckRecover { get; set; } = new AnimationID("Guandaorecover");

		public FootGuandao() : base()
		{
			MaxHP = 2;
		}

		public override void Init()
		{
			base.Init();

			if (!ContextManager.Singleton.EditorMode)
			{
				_meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootGuandaoAttack");
				_idleAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootGuandaoIdle");
			}

			((BaseAnimationCollectionID)StuckLoop).Source = Animator;
			((BaseAnimationCollectionID)StuckRecover).Source = Animator;
		}

		protected override void AddStates()
		{
			base.AddStates();

			_fsm.AddState(new FSM.State(StateStuck));
		}

		public override void Reset()
		{
			base.Reset();

			_defaultAttack = _meleeAttack;
			_currentAttackReach = GetAttackReach(_meleeAttack);
		}

		/// <summary>
		/// Only the damage authority builds damage info; every state that calls this clears it
		/// again in its destructor.
		/// </summary>
		private void SetupGuandaoAlwaysHurt()
		{
			if (HasDamageAuthority && CanAlwaysHurt)
			{
				_currentAttackDamageInfo = _idleAttack.GenerateDamageInfo(this);
			}
		}

		public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
		{
			base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

			if (attackResult != null)
			{
				// Any other outcome, or a null result, leaves the miss flag set.
				if (attackResult.Result == (int)AttackResultTypeEx.Blocked ||
					attackResult.Result == (int)AttackResultType.Hit ||
					attackResult.Result == (int)AttackResultTypeEx.Knockdown)
				{
					_hasAttackMissed = false;
				}
			}
		}

		protected override void OnAttackEnd()
		{
			// A missed melee swing goes to the stuck state instead of the base attack end.
			// StateStuck later clears the flag and calls this again to finish normally.
			if (_hasAttackMissed)
			{
				_fsm.ChangeState((byte)FootGuandaoState.Stuck);
				return;
			}

			base.OnAttackEnd();
		}

		protected override void StartAttack(AttackStats attack, HomingDataType dataType = HomingDataType.Normal, bool checkHoming = true)
		{
			base.StartAttack(attack, dataType, checkHoming);

			// Set after base.StartAttack and only for the melee attack, so the idle attack never
			// marks a miss.
			if (attack == _meleeAttack)
				_hasAttackMissed = true;
		}

		protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					SetupGuandaoAlwaysHurt();
					break;

				case FSM.StateStep.Tick:
					// This switch runs before the base state, and the return skips the base tick
					// once blocking is chosen.
					if (CanBlock && HasAuthority && IsAboutToGetHit())
					{
						_fsm.ChangeState((byte)EnemySpawnCombatState.Blocking);
						return;
					}
					break;

				case FSM.StateStep.Destructor:
					_currentAttackDamageInfo = null;
					break;
			}

			base.StateIdle(stateStep, deltaTime);
		}

		protected override void StateRoaming(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					SetupGuandaoAlwaysHurt();
					break;

				case FSM.StateStep.Destructor:
					_currentAttackDamageInfo = null;
					break;
			}

			base.StateRoaming(stateStep, deltaTime);
		}

		protected override void StateSeeking(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					SetupGuandaoAlwaysHurt();
					break;

				case FSM.StateStep.Tick:
					if (CanBlock && HasAuthority && IsAboutToGetHit())
					{
						_fsm.ChangeState((byte)EnemySpawnCombatState.Blocking);
						return;
					}
					break;

				case FSM.StateStep.Destructor:
					_currentAttackDamageInfo = null;
					break;
			}

			base.StateSeeking(stateStep, deltaTime);
		}

		protected void StateStuck(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					PlayAnimation(StuckLoop.ID);
					_localTimer = StuckDuration;
					break;

				case FSM.StateStep.Tick:
					// StuckLoop plays for StuckDuration (2 s by default). Then the recover
					// animation starts and idle damage is set up again; once recovery finishes,
					// the actor leaves.
					if (_localTimer > 0)
					{
						_localTimer -= deltaTime;
						if (_localTimer <= 0)
						{
							PlayAnimation(StuckRecover.ID);
							SetupGuandaoAlwaysHurt();
						}
					}
					else if (Animator.Finished)
					{
						// Clearing the flag first makes OnAttackEnd fall through to the base
						// handling instead of re-entering stuck.
						_hasAttackMissed = false;
						OnAttackEnd();
					}
					break;

				case FSM.StateStep.Destructor:
					_hasAttackMissed = false;
					// Also clears the damage info set at recovery start, whatever way the state is
					// left.
					_currentAttackDamageInfo = null;
					break;
			}
		}
	}

	public class FootHammer : FootGuandao
	{
		/// <summary>
		/// The hammer still blocks and gets stuck, but carries no damage while idle, roaming or
		/// seeking.
		/// </summary>
		protected override bool CanAlwaysHurt => false;

		public override void Init()
		{
			base.Init();

			if (!ContextManager.Singleton.EditorMode)
			{
				// Replaces the guandao melee attack loaded by base.Init; Reset derives reach from
				// _meleeAttack, so this also sets the reach.
				_meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootHammerAttack");
			}
		}
	}
}
