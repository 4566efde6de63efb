using Microsoft.Xna.Framework.Input;

namespace Paris.System.Input
{
    /// <summary>
    /// One recorded frame of keyboard input: the keys that were down.
    /// </summary>
    public class KeyboardRecorder
    {
        private Keys[] _pressedKeys = new Keys[0];

        public void UpdateKeys(KeyboardState state)
        {
            _pressedKeys = state.GetPressedKeys();
        }

        public Keys[] GetPressedKeys()
        {
            return _pressedKeys;
        }
    }
}
