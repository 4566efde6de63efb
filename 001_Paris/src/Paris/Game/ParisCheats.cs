using Paris;
using CalteRia.System;
using Paris.Game.Data;

namespace Paris.Game
{
    /// <summary>
    /// Holds no state. Init (ParisCheats.Init.cs) adds the game's cheats to the cheat menu.
    /// </summary>
    public static partial class ParisCheats
    {
    }
}
