using CalteRia.Context;
using CalteRia.Damage;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.FSM;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Foot Soldiers equiped with melee weapons
    /// </summary>
    public class FootShortMelee : FootBasic
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public FootShortMelee()
        {
        }

        #endregion

        #region Methods
        /// <summary>
        /// Initializer
        /// </summary>
        public override void Init()
        {
            // Base call
            base.Init();

            // Do nothing if in editor
            var editorMode = ContextManager.Singleton.EditorMode;
            // In editor mode no attack is loaded, so _defaultAttack and _meleeAttack keep their
            // previous values.
            if (editorMode)
            {
                return;
            }

            // The cast assumes this entry is an EnemyAttackStats; melee and default share the same
            // attack.
            _defaultAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootShortMeleeAttack");
            _meleeAttack = _defaultAttack;

        }


        /// <summary>
        /// Reset
        /// </summary>
        public override void Reset()
        {
            // Base call
            base.Reset();
            // Reach follows the attack loaded in Init.
            _currentAttackReach = GetAttackReach(_defaultAttack);
        }
        #endregion
    }
}
