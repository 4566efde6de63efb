/*
 * Represents a world-map waypoint that carries the player between the city and Dimension X, paired
 * with a waypoint of the same type on the other side. Interact resolves the partner, checks that
 * exactly one of the two is on Dimension X, and calls worldMap.GoToDimensionX or GoToCity with the
 * partner. The waypoint is hidden while locked, never reports completion, and can always be
 * unlocked. In the editor, EditProperty sets or clears the partner, and selecting the waypoint
 * draws a line to it.
 */
using CalteRia.GameObject;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.System.Attributes;
using Paris.Game.HUD;
using Paris.System.Utilities;
using System.ComponentModel;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Paris.Game.Menu
{
    [DirectInstance()]
    public class WorldMapSectorTransitionWaypoint : WorldMapWaypoint
    {
        #region Destination Waypoint
        [GameObjectAttributes()]
        [Category("Instance")]
        [Description("")]
        public GameObjectHandle DestinationWaypoint { get; set; } = new GameObjectHandle();
        #endregion

        #region Enter
        /// <summary>
        /// Declares EnterEventType.PassthroughIfHidden as this waypoint's enter behaviour.
        /// </summary>
        public override EnterEventType OnEnterEvent { get { return EnterEventType.PassthroughIfHidden; } }
        #endregion

        #region Interact
        public override bool CanInteract { get { return true; } }
        public override void Init()
        {
            base.Init();
        }
        public override void Reset()
        {
            base.Reset();
            PlayAnimation("Transition");
        }
        public override void SetupLocked()
        {
            base.SetupLocked();
            // Locked transitions are hidden; the unlocked and completed setups show the animator
            // again.
            Animator.Visible = false;
        }
        public override void SetupUnlocked()
        {
            base.SetupUnlocked();
            Animator.Visible = true;
        }
        public override void SetupCompleted()
        {
            base.SetupCompleted();
            Animator.Visible = true;
        }
        public override void Interact(WorldMap worldMap)
        {
            base.Interact(worldMap);

            // A null handle makes interaction a no-op beyond the base behaviour.
            if(DestinationWaypoint != null)
            {
                var otherSector = DestinationWaypoint.Object as WorldMapSectorTransitionWaypoint;
                // Each check is asserted and then tested again below, so the transition is skipped
                // whenever a check fails.
                Assert.Throw(otherSector != null, "Invalid DestinationWaypoint; it must be another WorldMapTransitionWaypoint.");

                if(otherSector != null)
                {
                    // Exclusive-or on IsOnDimensionX: for example, this waypoint in the city and
                    // the partner in Dimension X leads to GoToDimensionX(partner), while two
                    // waypoints on the same side do nothing.
                    bool validSectorTransition = (IsOnDimensionX && !otherSector.IsOnDimensionX) ||
                                                 (!IsOnDimensionX && otherSector.IsOnDimensionX);
                    Assert.Throw(validSectorTransition, "There must be a waypoint in the city & another in the Dimension X.");

                    if(validSectorTransition)
                    {
                        if(otherSector.IsOnDimensionX)
                        {
                            worldMap.GoToDimensionX(otherSector);
                        }
                        else
                        {
                            worldMap.GoToCity(otherSector);
                        }
                    }
                }
            }
        }

        public override void StartReveal()
        {
            base.StartReveal();
            PlayAnimation("Transitionspawn");
        }
        protected override void EndReveal()
        {
            base.EndReveal();
            PlayAnimation("Transition");
        }
        #endregion
        #region Completion
        /// <summary>
        /// Always returns false, so these waypoints are never treated as completed.
        /// </summary>
        public override bool WasCompleted()
        {
            return false;
        }
        public override bool CanBeUnlocked()
        {
            return true;
        }
        #endregion

        #region Rendering
        public override void RenderEditor()
        {
            base.RenderEditor();

            // Draws the line only when the waypoint is selected and the destination handle
            // resolves to an object.
            if(Selected && DestinationWaypoint != null && DestinationWaypoint.Object != null)
            {
                var renderer = Renderer.Singleton;
                {
                    renderer.DrawLine(Position.To2D(), DestinationWaypoint.Object.Position.To2D(), Microsoft.Xna.Framework.Color.White);
                }
            }
        }
        /// <summary>
        /// An empty property name or "Target" toggles the partner: linking the current destination
        /// again clears it to null, and a sector transition waypoint replaces it. Other objects are
        /// ignored, and the method still returns true.
        /// </summary>
        public override bool EditProperty(string propertyName, Microsoft.Xna.Framework.Vector2 mousePos, GameObjectHandle linkedObject)
        {
            if(propertyName == "" || propertyName == "Target")
            {
                if(DestinationWaypoint == linkedObject)
                {
                    DestinationWaypoint = null;
                }
                else if(linkedObject.Object is WorldMapSectorTransitionWaypoint)
                {
                    DestinationWaypoint = linkedObject;
                }

                return true;
            }
            else
            {
                return base.EditProperty(propertyName, mousePos, linkedObject);
            }
        }
        #endregion

        public override string ToString()
        {
            return $"{Name} - Destination={DestinationWaypoint?.Object?.Name ?? "<none>"}";
        }
    }
}
