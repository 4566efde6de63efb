/*
 * A balloon for a survival mini-game that deflates over time and is re-inflated by players. While
 * the mini-game runs, the idle state drains HP at HPLossRate through an accumulator. Player hits
 * heal instead of damaging and play the pump animation backwards, while other damage goes to the
 * base class. Once dead and showing its idle animation, it moves to the death state.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Effects;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.Game.Effects;
using Paris.Game.System;
using CalteRia.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System.ComponentModel;

namespace Paris.Game.Actor
{
    public class SurvivalMiniGameBalloon : BalloonMiniGame
    {
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Balloon")]
        [Description("HP lost per second")]
        public float HPLossRate { get; set; } = 1f;

        /// <summary>
        /// Fractional HP owed to the drain; cleared on Reset.
        /// </summary>
        private float _hpLossAccumulator;

        public override void Init()
        {
            base.Init();
        }

        public override bool Hurt(int damage)
        {
            // The pump-hit animation is not restarted while an animation plays in reverse, so the
            // heal animation from a player's hit is not cut off.
            if (!Animator.IsPlayingReversed)
                PlayAnimation(PUMP_HIT.ID, false);

            return base.Hurt(damage);
        }

        public override void Reset()
        {
            base.Reset();

            _hpLossAccumulator = 0f;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
        }

        public override bool Hurt(DamageInfo dmg)
        {
            if (dmg.Owner is Player)
            {
                // Heals by the hit's damage, truncated to int, and returns true without calling
                // the base class.
                Heal((int)dmg.Damage);
                PlayAnimation(PUMP_HIT.ID, false);
                Animator.PlayReversed();
                return true;
            }
            else
                return base.Hurt(dmg);
        }

        protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor: break;
                case FSM.StateStep.Tick:
                    {
                        if (MiniGameStarted)
                        {
                            // At rate 1 and 60 ticks per second, about 60 ticks accumulate 1.0 and
                            // cost 1 HP, with the remainder carried over. At most 1 HP is removed
                            // per tick.
                            _hpLossAccumulator += deltaTime * HPLossRate;

                            if (_hpLossAccumulator >= 1f)
                            {
                                _hpLossAccumulator -= 1;
                                Hurt(1);
                            }
                        }

                        // Death waits until the current animation is the idle one.
                        if (IsDead && Animator.CurrentAnimationName == IdleAnim.ID)
                            _fsm.ChangeState((byte)BreakableState.Death);
                    }
                    break;
            }
        }
    }
}
