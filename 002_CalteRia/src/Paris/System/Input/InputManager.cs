/*
 * Concrete InputManagerBase that adds only a public parameterless constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Paris.System.Utilities;

namespace Paris.System.Input
{
    public class InputManager : InputManagerBase
    {
        public InputManager() { }
    }
}
