/*
 * Plain data class marked ParisSerializable: four action indices defaulting to -1, two float
 * timings defaulting to 0.5 and a bool flag defaulting to false, with no behaviour of its own.
 */
using Paris.Game.HUD;
using Paris.Game.System;
using CalteRia.Context;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Paris.Game.Data;
using Paris.System.FSM;
using Paris.System.Input;
using Microsoft.Xna.Framework;
using StateStep = Paris.System.FSM.FSM.StateStep;
using CalteRia;
using CalteRia.Data;

namespace Paris.Game.Menu
{
    [ParisSerializable]
    public class HowToPlayDisplayInput
    {
        /// <summary>
        /// Each of the four indices defaults to -1, so an unset index can be told apart from index
        /// 0.
        /// </summary>
        public int DisplayedActionIndex { get; set; } = -1;
        public int DisplayedActionIndex2 { get; set; } = -1;
        public int DisplayedActionIndex3 { get; set; } = -1;
        public int DisplayedActionIndex4 { get; set; } = -1;
        public float Delay { get; set; } = 0.5f;
        public float HoldDuration { get; set; } = 0.5f;
        public bool WaitUntilHurt { get; set; } = false;
    }
}
