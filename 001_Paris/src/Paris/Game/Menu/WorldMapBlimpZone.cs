/*
 * Defines a rectangular area on the world map, placed in the editor, and passes it to the vehicle
 * transition waypoints linked to it. On the first Tick after a Reset, each linked handle that
 * resolves to a WorldMapVehicleTransitionWaypoint receives this zone through SetZone, and a flag
 * stops the setup from running again. In the editor, EditProperty adds or removes links.
 * RenderEditor draws the zone and, while the object is selected, its links. It also calls
 * CleanupTransitionWaypoints, which drops handles that no longer resolve to a vehicle transition
 * waypoint. The zone is drawn magenta while Zone is empty and cyan otherwise, and it is
 * translucent when the object is not selected.
 */
using CalteRia.GameObject;
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.System.Attributes;
using Paris.Game.HUD;
using Paris.Game.System;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Paris.Game.Menu
{
    [DirectInstance()]
    public class WorldMapBlimpZone : GameObject2d
    {
        #region Zone
        /// <summary>
        /// Cleared by Reset, so the zone is handed to the waypoints again on the next Tick after
        /// any reset.
        /// </summary>
        private bool _hasSetupZones = false;
        [GameObjectAttributes()]
        [Category("Instance")]
        [Description("")]
        public Rectangle Zone { get; set; } = Rectangle.Empty;
        /// <summary>
        /// Combines the stored Zone with the object's Position through ParisMath.OffsetExt; drawing
        /// and selection use this rectangle, not the raw Zone.
        /// </summary>
        public Rectangle ZoneAtWorldPos
        {
            get
            {
                return ParisMath.OffsetExt(Zone, Position);
            }
        }
        public List<WorldMapLevelWaypoint> Destinations { get; set; } = new List<WorldMapLevelWaypoint>();
        [GameObjectAttributes()]
        [Category("Instance")]
        [Description("")]
        public List<GameObjectHandle> TransitionWaypoints { get; set; } = new List<GameObjectHandle>();
        #endregion

        #region On Dimension
        [GameObjectAttributes()]
        [Category("Instance")]
        [Description("")]
        public bool IsOnDimensionX { get; set; }
        #endregion

        public override void Init()
        {
            base.Init();
        }
        public override void Reset()
        {
            base.Reset();
            _hasSetupZones = false;
        }
        public override void Tick(float deltaTime)
        {
            // Setup Zone
            if(_hasSetupZones == false)
            {
                // A handle whose object is missing or of another type is skipped silently, and the
                // flag below is still set, so it is not retried until the next Reset.
                foreach(var waypointHandle in TransitionWaypoints)
                {
                    var waypoint = waypointHandle.Object as WorldMapVehicleTransitionWaypoint;
                    if(waypoint != null)
                    {
                        waypoint.SetZone(this);
                    }
                }

                _hasSetupZones = true;
            }

            base.Tick(deltaTime);
        }

        #region Rendering
        public override string GetEditorTexture()
        {
            return @"Editor\Objects\Zone";
        }
        /// <summary>
        /// Only Width is tested, but both sides are forced to 10, so an empty or very thin zone can
        /// still be clicked; for example, a zone of width 0 becomes a 10x10 rectangle at the same
        /// origin.
        /// </summary>
        public override Rectangle GetSelectionZone()
        {
            Rectangle rect = ZoneAtWorldPos;

            if(rect.Width <= 2)
            {
                rect.Width = 10;
                rect.Height = 10;
            }

            return rect;
        }
        public override void RenderEditor()
        {
            base.RenderEditor();
            {
                // Magenta marks a Zone that has not been set, so an unconfigured zone stands out
                // in the editor.
                Color color = this.Zone.IsEmpty ? Color.Magenta : Color.Cyan;

                if(Selected == true)
                {
                    var renderer = Renderer.Singleton;
                    renderer.DrawRectangle(ZoneAtWorldPos, color);

                    // Draw all transition waypoints
                    for(int i = 0; i < TransitionWaypoints.Count; i++)
                    {
                        RenderTarget(TransitionWaypoints[i].Object, Color.White);
                    }

                    // Pruning runs during the selected render pass, so stale handles disappear
                    // from the list while the designer is looking at this zone.
                    CleanupTransitionWaypoints();
                }
                else
                {
                    // Alpha 160 out of 255 draws unselected zones partly transparent.
                    Renderer.Singleton.DrawRectangle(ZoneAtWorldPos, Color.FromNonPremultiplied(color.R, color.G, color.B, 160));
                }
            }
        }
        public override void RenderDebug()
        {
        }

        /// <summary>
        /// Draws the target's selection rectangle, a line from this object's position to the
        /// target's position, and a 4x4 marker centred on each selection rectangle; a centre at
        /// (100,40) gives a box from (98,38) to (102,42).
        /// </summary>
        protected void RenderTarget(GameObject2d obj, Color color)
        {
            if(obj == null)
            {
                return;
            }

            Rectangle bounds = this.GetSelectionZone();
            Rectangle targetBounds = obj.GetSelectionZone();
            var renderer = Renderer.Singleton;
            {
                renderer.DrawRectangle(targetBounds, color);
                renderer.DrawLine(Position.To2D(), obj.Position.To2D(), color);
                renderer.DrawBox(new Rectangle(bounds.Center.X - 2, bounds.Center.Y - 2, 4, 4), color);
                renderer.DrawBox(new Rectangle(targetBounds.Center.X - 2, targetBounds.Center.Y - 2, 4, 4), color);
            }
        }
        /// <summary>
        /// Walks backwards so that RemoveAt never shifts an index that has not been visited yet.
        /// </summary>
        public void CleanupTransitionWaypoints()
        {
            for(int i = TransitionWaypoints.Count - 1; i >= 0; i--)
            {
                var waypoint = TransitionWaypoints[i].Object as WorldMapVehicleTransitionWaypoint;

                if(waypoint == null)
                {
                    TransitionWaypoints.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// An empty property name or "Target" toggles linkedObject: it is removed if already
        /// listed, or added only if it is a vehicle transition waypoint. The method returns true
        /// even when nothing changed. Any other property name goes to the base class.
        /// </summary>
        public override bool EditProperty(string propertyName, Vector2 mousePos, GameObjectHandle linkedObject)
        {
            if(propertyName == "" || propertyName == "Target")
            {
                int existingIndex = TransitionWaypoints.IndexOf(linkedObject);

                if(existingIndex >= 0)
                {
                    TransitionWaypoints.RemoveAt(existingIndex);
                }
                else if(linkedObject.Object is WorldMapVehicleTransitionWaypoint)
                {
                    TransitionWaypoints.Add(linkedObject);
                }

                CleanupTransitionWaypoints();

                return true;
            }
            else
            {
                return base.EditProperty(propertyName, mousePos, linkedObject);
            }
        }
        #endregion
    }
}
