/*
 * Debug level select whose X and Y menu actions do nothing.
 */
using CalteRia.Menu;

namespace Paris.Game.Menu
{
    public class GameDebugLevelSelect : DebugLevelSelect
    {
        protected override void MenuActionX() { /* do nothing */ }
        protected override void MenuActionY() { /* do nothing */ }
    }
}
