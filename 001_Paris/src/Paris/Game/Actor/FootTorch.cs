/*
 * Extends FootGuandao with torch attack stats, removes blocking, enters a poke attack state when a
 * swing returns PokeTriggered, and leaves a fire projectile at the weapon tip when a swing misses.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia.Graphics;
using CalteRia.Context;
using CalteRia.Damage;
using Paris.Game.System;
using Paris.Game.Combat;
using Paris.System.FSM;

namespace Paris.Game.Actor
{
    public class FootTorch : FootGuandao
    {
        public enum FootTorchState : int
        {
            /// <summary>
            /// Added to the same state machine as the base states and addressed by casting to byte.
            /// </summary>
            PokeAttack = 41,
        }

        //攻击属性
        protected EnemyAttackStats _pokeAttack;
        protected ProjectileAttackStats _fireAttack;

        /// <summary>
        /// Attacks from the poke state go ahead without a combat token.
        /// </summary>
        protected override bool NeedsTokenToAttack => base.NeedsTokenToAttack && !_fsm.IsInState((byte)FootTorchState.PokeAttack);

        protected override bool CanBlock => false;

        public override void Init()
        {
            base.Init();

            // Attack stats are loaded only outside the editor.
            if (!ContextManager.Singleton.EditorMode)
            {
                _meleeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootTorchAttack");
                _idleAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootTorchIdle");
                _fireAttack = (ProjectileAttackStats)AttackList.Singleton.GetAttack("FootTorchFireProjectile");
                _pokeAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootTorchPoke");
            }
        }

        protected override void AddStates()
        {
            base.AddStates();
            _fsm.AddState(StatePokeAttack);
        }

        public override void OnAttackOutcome(AttackResult attackResult, int attackBoxIndex, int vulnerabilityBoxIndex)
        {
            base.OnAttackOutcome(attackResult, attackBoxIndex, vulnerabilityBoxIndex);

            // Hit, blocked and armored results all count as contact, so no fire spawns; a
            // PokeTriggered result with a victim switches to the poke state.
            if (attackResult != null && (attackResult.Result == (int)CalteRia.Damage.AttackResultType.Hit || attackResult.Result == (int)AttackResultTypeEx.Blocked || attackResult.Result == (int)AttackResultTypeEx.Armored))
            {
                _hasAttackMissed = false;
            }
            else if (attackResult != null && attackResult.Victim != null && attackResult.Result == (int)AttackResultTypeEx.PokeTriggered)
            {
                _fsm.ChangeState((byte)FootTorchState.PokeAttack);
            }
        }

        protected override void OnAttackEnd()
        {
            // Authority only: the fire spawns at equipment anchor 0, mirrored for facing, raised
            // by 0.1 on Y, with zero velocity.
            if (_hasAttackMissed && HasAuthority)
            {
                Vector2 anchor = _equipmentAnimator.GetAnchorPoint(0);
                Vector3 spawnPosition = Position + ParisMath.InvertFacing(anchor.To3D(), this.IsFacingRight);
                Projectile.Spawn(this, _fireAttack, spawnPosition.WithY(spawnPosition.Y + 0.1f), Vector3.Zero);
            }

            base.OnAttackEnd();
        }

        protected void StatePokeAttack(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // The constructor step sets the poke stats; the shared BaseStateAttack then
                    // runs for every step.
                    CurrentEnemyAttack = _pokeAttack;
                    break;
            }

            BaseStateAttack(stateStep, deltaTime);
        }
    }
}
