using Paris.System.FSM;
using static Paris.System.FSM.FSM;
using CalteRia;
using CalteRia.Context;
using CalteRia.System;
using Microsoft.Xna.Framework;
using Paris.Game.System;
using CalteRia.Damage;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Foot Soldiers equipped with melee weapons
    /// </summary>
    public class FootSoldier : FootBasic
    {
        #region Properties

        /// <summary>
        /// Indicates whether the foot soldier can counter punch
        /// </summary>
        protected override bool CanCounterPunch => true;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public FootSoldier()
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
            // Editor mode skips every attack lookup below, leaving these fields as they were.
            if (editorMode)
            {
                return;
            }

            _defaultAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootBasicAttack");
            _meleeAttack = _defaultAttack;
            // Loaded because this class turns CanCounterPunch on.
            _counterPunchAttack = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootCounterAttack");
            // Each name must exist in AttackList and resolve to EnemyAttackStats, or the cast
            // fails.
            _attack2 = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootBasicAttack2");
            _attackFinisher = (EnemyAttackStats)AttackList.Singleton.GetAttack("FootBasicAttackFinisher");
        }


        /// <summary>
        /// Reset
        /// </summary>
        public override void Reset()
        {
            // Base call
            base.Reset();
            // Reach comes from the default attack set in Init, so Init must run before Reset.
            _currentAttackReach = GetAttackReach(_defaultAttack);
        }

        #endregion
    }
}
