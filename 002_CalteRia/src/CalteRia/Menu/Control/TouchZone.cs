/*
 * Advances a touch press on one rectangle by one tick, using the input manager; the caller keeps
 * the returned state and passes it back next tick. A press inside gives JustPressed, then
 * BeingPressed while held inside, and release inside gives JustTriggered for one tick. Sliding out
 * gives DepressedExclusiveInput, which returns to BeingPressed if the touch comes back, or Idle
 * once the screen is untouched.
 */
using static CalteRia.Graphics.Renderer;
using Paris.System.Input;

namespace CalteRia.Menu.Control
{
    public static class TouchZone
    {
        public enum PressState
        {
            Idle,
            JustPressed,
            BeingPressed,
            JustTriggered,
            DepressedExclusiveInput,
            IgnoreUntilRelease,
        }

        public static PressState Tick(Microsoft.Xna.Framework.Rectangle zone, PressState state)
        {
            switch (state)
            {
                case PressState.Idle:
                // JustTriggered behaves like Idle, so a new press can begin on the very next tick.
                case PressState.JustTriggered:
                    {
                        if (InputManagerBase.Singleton.IsJustPressedPosition(zone))
                            state = PressState.JustPressed;
                        else
                            state = PressState.Idle;
                    }
                    break;
                case PressState.JustPressed:
                case PressState.BeingPressed:
                    {
                        if (InputManagerBase.Singleton.IsJustReleasedPosition(zone))
                            state = PressState.JustTriggered;
                        else if (InputManagerBase.Singleton.IsPressedPosition(zone))
                            state = PressState.BeingPressed;
                        else
                            state = PressState.DepressedExclusiveInput;
                    }
                    break;
                case PressState.DepressedExclusiveInput:
                    {
                        if (InputManagerBase.Singleton.IsPressedPosition(zone))
                            state = PressState.BeingPressed;
                        else
                        {
                            if (!InputManagerBase.Singleton.IsTouchingScreen())
                                state = PressState.Idle;
                        }
                    }
                    break;
                // Tick never enters this state itself; it only leaves it once no touch is on the
                // screen.
                case PressState.IgnoreUntilRelease:
                    if (!InputManagerBase.Singleton.IsTouchingScreen())
                        state = PressState.Idle;
                    else
                    {
                        // keep ignoring
                    }
                    break;
            }

            return state;
        }
    }
}
