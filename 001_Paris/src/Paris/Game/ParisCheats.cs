using Paris;
using CalteRia.System;
using Paris.Game.Data;

namespace Paris.Game
{
    /// <summary>
    /// An empty static class with no members, so it holds no state and runs nothing.
    /// </summary>
    public static class ParisCheats
    {
    }
}
