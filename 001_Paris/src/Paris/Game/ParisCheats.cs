using Paris;
using CalteRia.Building;
using CalteRia.Entity;
using CalteRia.Models;
using CalteRia.Particles;
using CalteRia.Physics;
using CalteRia.Rendering;
using CalteRia.System;
using Paris.Game.Data;
using Paris.Game.EntityAction;
using Paris.Game.Menu.Panel.View;
using Paris.Game.Multiplayer;
using Paris.Game.Particles;
using Paris.Improved;

namespace Paris.Game
{
    /// <summary>
    /// An empty static class with no members, so it holds no state and runs nothing.
    /// </summary>
    public static class ParisCheats
    {
    }
}
