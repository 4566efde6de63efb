using CalteRia.Scene;
using Paris.System.FSM;

namespace Paris.Game.Actor
{
    /// <summary>
    /// Gas projectile that plays an ignite animation and then switches to a looping cloud.
    /// </summary>
    public class RahzarBurp : Projectile
    {
        public override void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            base.StateIdle(stateStep, deltaTime);

            switch (stateStep)
            {
                case FSM.StateStep.Enter:
                    break;
                case FSM.StateStep.Loop:
                    break;
                case FSM.StateStep.Update:
                    // Switches only once, after "Burpgasignite" finishes. After that the loop
                    // animation keeps this branch from firing again.
                    if (!Animator.Finished || Animator.CurrentAnimationName != "Burpgasignite")
                    {
                        break;
                    }

                    Animator.CurrentAnimationName = "Burpgascloudloop";
                    // Marks the object for refresh in the collision manager after its animation
                    // changes.
                    Scene2d.Active.CollisionManager.InvalidateGameObject(this);
                    break;
                case FSM.StateStep.Draw:
                    break;
                case FSM.StateStep.Exit:
                    break;
                default:
                    break;
            }
        }
    }
}
