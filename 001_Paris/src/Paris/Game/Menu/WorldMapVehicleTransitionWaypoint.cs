/*
 * A waypoint kind that the world-map vehicle does not stop at. It reports Passthrough, so the base
 * MoveInto sends the vehicle on through the open exit. It keeps a zone reference that SetZone
 * assigns, and Reset plays its "Blimp" animation after the base reset.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Context;
using Paris.Game.HUD;

namespace Paris.Game.Menu
{
    [CalteRia.System.Attributes.DirectInstance]
    public class WorldMapVehicleTransitionWaypoint : WorldMapWaypoint
    {
        public WorldMapBlimpZone Zone { get; private set; }

        public override WorldMapWaypoint.EnterEventType OnEnterEvent
        {
            get
            {
                return WorldMapWaypoint.EnterEventType.Passthrough;
            }
        }

        public override void Reset()
        {
            base.Reset();
            PlayAnimation("Blimp", false);
        }

        public void SetZone(WorldMapBlimpZone zone)
        {
            Zone = zone;
        }

        #region Interactable
        /// <summary>
        /// These two overrides return fixed answers. In the base CanUnlock this waypoint never
        /// counts as completed and always counts as unlockable.
        /// </summary>
        public override bool WasCompleted()
        {
            return false; // Not applicable.
        }

        public override bool CanBeUnlocked()
        {
            return true; // Not applicable.
        }
        #endregion

        public override string ToString()
        {
            return string.Format("{0} - VehicleTransition", Name);
        }
    }
}
