using Microsoft.Xna.Framework.Input;

namespace Paris.System.Input
{
    /// <summary>
    /// One recorded frame of a game pad: sticks, triggers, buttons and d-pad, enough to rebuild
    /// its GamePadState on replay.
    /// </summary>
    public class GamePadRecorder
    {
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        public GamePadButtons Buttons { get; private set; }
        public GamePadDPad DPad { get; private set; }

        public void UpdateGamePad(GamePadState state)
        {
            ThumbSticks = state.ThumbSticks;
            Triggers = state.Triggers;
            Buttons = state.Buttons;
            DPad = state.DPad;
        }
    }
}
