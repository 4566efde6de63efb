using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Gameplay;
using Paris.Game.Actor;

namespace Paris.Game.Triggers
{
    /// <summary>
    /// The way out of a room. The first player that enters the zone starts the exit: every
    /// listener gets the RoomExit message (players walk out along RoomExitSteps, the auto scroll
    /// slows down) and the stage switches to TargetScenePath at TargetEntrance after
    /// RoomExitDelay.
    /// </summary>
    public class RoomExit : Trigger
    {
        public enum ExitAction
        {
            Run,
            Jump
        }

        /// <summary>
        /// One leg of the walk out of the room: the player heads for a random point of the zone
        /// (X, Y, Width, Height, in world units) and runs or jumps there.
        /// </summary>
        public class RoomExitStep
        {
            public ExitAction Action { get; set; }
            public int X { get; set; }
            public int Y { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }

            /// <summary>
            /// The step only moves the player horizontally.
            /// </summary>
            public bool KeepPreviousY { get; set; }

            public Rectangle Zone => new Rectangle(X, Y, Width, Height);
        }

        private bool _hasExited;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Scene the players go to")]
        public string TargetScenePath { get; set; } = "";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Entrance of the target scene where the players arrive (empty: its default entrance)")]
        public string TargetEntrance { get; set; } = "";

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Seconds between the exit and the scene switch; 0 switches at once")]
        public float RoomExitDelay { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Steps of the players' walk out of the room")]
        public List<RoomExitStep> RoomExitSteps { get; set; } = new List<RoomExitStep>();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Stops the auto scroll when the exit starts")]
        public bool StopAutoScroll { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Deceleration of the auto scroll when StopAutoScroll is set")]
        public float DecelerateAutoScroll { get; set; }

        public override void Reset()
        {
            base.Reset();
            _hasExited = false;
        }

        protected override void DoTrigger(GameObject2d obj)
        {
            base.DoTrigger(obj);

            // Only the authority starts the exit, once, and the message reaches the other peers.
            if (_hasExited || !HasAuthority || !(obj is Player))
                return;

            _hasExited = true;
            float[] playerDelays = RoomExitExtraInfo.GeneratePlayerDelays(ParisMath.GetDeterministicHashCode(Id.ToString()));
            SendMessageAll((int)GameNetworkMessageType.RoomExit, new RoomExitExtraInfo(playerDelays), true, true);
        }
    }
}
