/*
 * Runs a burp projectile that switches from its ignite animation to a looping gas cloud. After
 * switching, it has the active scene's collision manager invalidate this object. The base idle
 * handling runs before the switch check on every step.
 */
using CalteRia.Scene;
using Paris.System.FSM;

namespace Paris.Game.Actor
{
    public class RahzarBurp : Projectile
    {
        public override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    break;
                case FSM.StateStep.PostTick:
                    break;
                case FSM.StateStep.Tick:
                    // Switches only once, when the ignite animation has finished.
                    if (!Animator.Finished || Animator.CurrentAnimationName != "Burpgasignite")
                    {
                        break;
                    }

                    Animator.CurrentAnimationName = "Burpgascloudloop";
                    Scene2d.Active.CollisionManager.InvalidateGameObject(this);
                    break;
                case FSM.StateStep.Render:
                    break;
                case FSM.StateStep.Destructor:
                    break;
                default:
                    break;
            }
        }
    }
}
