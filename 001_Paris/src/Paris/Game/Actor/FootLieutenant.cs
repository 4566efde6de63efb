/*
 * Makes a tougher FootKatana variant with 8 HP and its own attack set, fetched by name outside
 * editor mode. A blocked result puts the lieutenant on its normal attack cooldown and makes the
 * distance check wait just as long. While blocking, it can counter: with authority, when not
 * frozen, and facing a Player who hit it during the block, it targets that player and switches to
 * the CounterAttack state in place of the normal blocking tick.
 */
#region Namespace/using directives
using System;
using CalteRia;
using CalteRia.Damage;
using Paris.Game.Combat;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.Context;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.FSM;
using Microsoft.Xna.Framework;
#endregion

namespace Paris.Game.Actor
{
    /// <summary>
    /// Lieutenant class.
    /// </summary>
    public class FootLieutenant : FootKatana
	{
        #region Public constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public FootLieutenant() : base()
		{
			MaxHP = 8;
		}
        #endregion

        #region Protected properties
        /// <summary>
        /// Virtual so subclasses can turn off the counter from StateBlocking; it is always true
        /// here.
        /// </summary>
        protected virtual bool CanCounterOnBlock => true;
        #endregion

        #region Methods
        /// <see cref="GameObject.Init"/>.
        public override void Init()
        {
            base.Init();
            if (!ContextManager.Singleton.EditorMode)
            {
                _meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootLieutenantAttack");
                _counterPunchAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootLieutenantCounterAttack");
                _jumpStabAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootLieutenantJumpStab");
                _jumpStabAttackStrategy = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootLieutenantJumpStabStrategy");
            }
        }

        /// <summary>
        /// Processes the result of an attack that occured during a previous frame.
        /// </summary>
        /// <param name="attackResult">The attack result.</param>
        /// <param name="processType">Type of attack result process.</param>
        protected override void ProcessAttackResult(AttackResult attackResult, Character.AttackResultProcessType processType)
        {
            // The distance-check timer is set to the cooldown just applied, so both wait the same
            // time before the next approach.
            if (attackResult.Result == (int)AttackResultTypeEx.Blocked)
            {
                ApplyNormalAttackCooldown();
                _distanceCheckTimer = _attackCooldownTimer;
            }
            base.ProcessAttackResult(attackResult, processType);
        }

        protected override void StateBlocking(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // LastAttacker is cleared on entering the block, so only a hit taken during
                    // this block can trigger the counter.
                    LastAttacker = null;
                    base.StateBlocking(stateStep, deltaTime);
                    break;
                case FSM.StateStep.Tick:
                    // A counter needs authority, the flag above, not being frozen, a Player as
                    // last attacker, and facing that player.
                    if (HasAuthority &&
                        CanCounterOnBlock &&
                        !IsFrozen &&
                        LastAttacker is Player &&
                        IsFacing(LastAttacker))
                    {
                        // The counter sets the attacker as target and changes state, and break
                        // skips the base blocking tick for that frame.
                        SetTarget(LastAttacker as Player, true);
                        _fsm.ChangeState((byte)EnemySpawnCombatState.CounterAttack);
                        break;
                    }
                    base.StateBlocking(stateStep, deltaTime);
                    break;
                default:
                    base.StateBlocking(stateStep, deltaTime);
                    break;
            }
        }
        #endregion
    }
}
