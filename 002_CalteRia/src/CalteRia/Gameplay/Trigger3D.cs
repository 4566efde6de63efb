/*
 * Defines a trigger volume that uses no physics body. Instead, it polls the scene on every tick
 * for objects implementing ITrigger3DActivator. Each one is tested against a box made of a 2D zone
 * plus a depth range placed at the object's Y position. On the first activator that overlaps, the
 * trigger calls OnTriggered on each target implementing ITrigger3DListener and starts a 0.2 second
 * cooldown. An option limits activation to times when the trigger is visible on screen, and
 * targets receive OnTriggerSetup after every reset and every regained focus.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Scene;
using CalteRia.System.Attributes;
using CalteRia.Types;
using Range = CalteRia.Types.Range;
using Paris;

namespace CalteRia.Gameplay;

[DirectInstance]
public class Trigger3D : GameObject2d
{
    private const int MAX_TRIGGER_RECURSION_DEPTH = 5;
    private const float ACTIVATION_COOLDOWN_TIMER = 0.2f;
    /// <summary>
    /// Tick decrements this with no floor, so it sits below zero while idle. Activation needs it at
    /// or below zero.
    /// </summary>
    private float _activationCooldownTimer = 0.0f;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class")]
    [Description("Zone that can be triggered, for this class")]
    public Rectangle ClassZone { get; set; } = new Rectangle(-10, -10, 20, 20);

    /// <summary>
    /// The default depth spans 10 units on either side of zero.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class")]
    [Description("The depth of the zone that can be triggered, for this class")]
    public Range ClassZoneDepth { get; set; } = new Range(-10f, 10f);

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Zone that can be triggered, for this instance (has priority over ClassZone when non-empty)")]
    public Rectangle InstanceZone { get; set; } = Rectangle.Empty;

    /// <summary>
    /// Used only when InstanceZone is non-empty. It defaults to Range.Zero.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("The depth of the zone that can be triggered, for this instance (has priority over ClassZone when non-empty)")]
    public Range InstanceZoneDepth { get; set; } = Range.Zero;

    /// <summary>
    /// When true, the trigger cannot fire while IsVisibleOnScreen is false.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("")]
    public bool OnlyTriggerWhenVisibleOnScreen { get; set; } = false;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Triggerable objects")]
    public List<GameObjectHandle> Targets { get; set; } = new List<GameObjectHandle>();

    /// <summary>
    /// The local Zone shifted by Position. Triggering, visibility and drawing all use it.
    /// </summary>
    private Rectangle ZoneAtWorldPos => Zone.OffsetExt(Position);

    public Rectangle Zone
    {
        get
        {
            var zone = InstanceZone.IsEmpty ? ClassZone : InstanceZone;
            var snapMode = GetSnapMode();
            if (snapMode is not null)
                zone = TileLayer.SnapRectToTile(Position, zone, snapMode[0], snapMode[1]);
            return zone;
        }
    }

    /// <summary>
    /// The depth source follows the same test as Zone. A non-empty InstanceZone switches both the
    /// rectangle and the depth to instance values, and InstanceZoneDepth is ignored while
    /// InstanceZone is empty.
    /// </summary>
    public Range Depth => InstanceZone.IsEmpty ? ClassZoneDepth : InstanceZoneDepth;
    /// <summary>
    /// The depth range moved by the object's Y position, matching the Position.Y that goes
    /// alongside it into the hitbox test.
    /// </summary>
    public Range DepthAtWorldPos => Depth.Offset(Position.Y);

    #region ITrigger3D
    /// <summary>
    /// The visibility check applies only when OnlyTriggerWhenVisibleOnScreen is set. The cooldown
    /// must also have run out.
    /// </summary>
    public virtual bool CanActivate => (!OnlyTriggerWhenVisibleOnScreen || IsVisibleOnScreen) &&
                                       _activationCooldownTimer <= 0.0f;
    #endregion

    #region GameObject2d overrides
    public override void Init()
    {
        base.Init();
    }

    public override void Reset()
    {
        base.Reset();
    }

    public override void PostReset()
    {
        base.PostReset();
        // Targets are told about this trigger after the base reset has finished.
        SetupTriggerables();
    }

    public override void PostRegainFocus()
    {
        base.PostRegainFocus();
        // The same setup call runs after focus returns, so listeners hear from this trigger again.
        SetupTriggerables();
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        // The cooldown is reduced before CanActivate is read. At 60 ticks per second, a trigger
        // that has just fired needs about 12 more ticks before it tests again.
        _activationCooldownTimer -= deltaTime;
        if (CanActivate)
        {
            // While the trigger is ready, every activator in the scene is tested on each tick, so
            // the cost grows with the number of activators.
            List<GameObject2d> objects = Scene.GetGameObjectsOfType<ITrigger3DActivator>();

            foreach (GameObject2d obj in objects)
            {
                var activator = (ITrigger3DActivator)obj;
                // The test takes, for each side, a rectangle, a Y position and a depth range. The
                // activator supplies its own hitbox and depth.
                if (ParisMath.IntersectHitboxes(ZoneAtWorldPos, Position.Y, DepthAtWorldPos,
                        activator.Trigger3DActivatorHitbox, activator.GameObject.Position.Y,
                        activator.Trigger3DActivatorDepth))
                {
                    NotifyTriggerables(activator.GameObject);
                    _activationCooldownTimer = ACTIVATION_COOLDOWN_TIMER;

                    // Only the first overlapping activator is reported. Later ones in the list
                    // wait until the cooldown expires again.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Visibility uses the same world-space zone as triggering.
    /// </summary>
    public override Rectangle GetVisibilityZone() => ZoneAtWorldPos;
    #endregion

    protected void SetupTriggerables()
    {
        // Handles whose object is not an ITrigger3DListener, including null objects, are skipped.
        for (int i = 0; i < Targets.Count; ++i)
        {
            if (Targets[i].Object is ITrigger3DListener)
            {
                var listener = (ITrigger3DListener)Targets[i].Object;
                listener.OnTriggerSetup(this);
            }
        }
    }

    /// <summary>
    /// Tick calls this with the activator's game object, and each listener receives both this
    /// trigger and that object.
    /// </summary>
    protected void NotifyTriggerables(GameObject2d activator)
    {
        for (int i = 0; i < Targets.Count; ++i)
        {
            if (Targets[i].Object is ITrigger3DListener)
            {
                var listener = (ITrigger3DListener)Targets[i].Object;
                listener.OnTriggered(this, activator);
            }
        }
    }

    #region Editor Methods
    public override string GetEditorTexture() => @"Editor\Objects\Trigger3D";

    public override Rectangle GetSelectionZone()
    {
        Rectangle r = Zone.OffsetExt(Position);
        // Forces a 10x10 box when the zone is 2 pixels wide or less, so the trigger stays
        // selectable. X and Y are kept.
        if (r.Width <= 2)
        {
            r.Width = 10;
            r.Height = 10;
        }

        return r;
    }

    public override void RenderEditor()
    {
        base.RenderEditor();

        // Shadow shapes on the floor are drawn at this half alpha.
        int shadowAlpha = 128;
        Color c = InstanceZone.IsEmpty ? Color.Magenta : Color.Cyan;
        if (Selected)
        {
            // Calculate floor position and height -- zone projection to floor
            Rectangle vZone = ZoneAtWorldPos.OffsetExt(0, (int)-Position.Z);
            // vZone is the world zone raised by Position.Z. The playfield height under the object
            // is then used to find where that zone meets the floor.
            short floorHeight = Scene.Playfield.GetHeightAtPos(Position2D, true).Height;
            // floorY removes the zone's local Y from its world top and subtracts the floor height.
            // fZone starts there, keeps vZone's X and width, and gets shorter as Position.Z grows.
            int floorY = ZoneAtWorldPos.Y - floorHeight - Zone.Y;
            Rectangle fZone =
                new Rectangle(vZone.X, floorY, vZone.Width, Zone.Height + Zone.Y - (int)Position.Z);

            // The back face is black whichever zone is in use.
            Color bgColor = InstanceZone.IsEmpty ? Color.Black : Color.Black;
            // Render back zone (depth = min) -- black
            Rectangle bZone = vZone.OffsetExt(Scene2d.Active.EditorRenderWithFakePerspective ? -(int)Depth.Min : 0,
                (int)Depth.Min);
            // The back face is vZone shifted vertically by Depth.Min and, when fake perspective is
            // on, horizontally by -Depth.Min. The near and far faces therefore separate
            // diagonally.
            Renderer.Singleton.DrawRectangle(bZone, bgColor, priority: 0);

            // With Zone.Y = -10 and Height = 20, a Z of 4 gives a height of 20 - 10 - 4 = 6, so a
            // footprint is drawn. A Z of 12 gives -2, and drop lines are drawn instead.
            if (fZone.Height > 0)
            {
                Rectangle b2Zone = fZone.OffsetExt(Scene2d.Active.EditorRenderWithFakePerspective ? -(int)Depth.Min : 0,
                    (int)Depth.Min);
                // The floor footprint is copied to the back depth and filled at half alpha. Its
                // top corners are linked to the footprint's top corners.
                Renderer.Singleton.DrawBox(b2Zone, Color.FromNonPremultiplied(bgColor.R, bgColor.G, bgColor.B, shadowAlpha),
                    priority: 0);
                Renderer.Singleton.DrawLine(new Vector2(b2Zone.Left, b2Zone.Top), new Vector2(b2Zone.Right, b2Zone.Top),
                    bgColor, priority: 0);
                Renderer.Singleton.DrawBresenhamLine(new Vector2(b2Zone.Left, b2Zone.Top),
                    new Vector2(fZone.Left, fZone.Top), bgColor, priority: 0);
                Renderer.Singleton.DrawBresenhamLine(new Vector2(b2Zone.Right, b2Zone.Top),
                    new Vector2(fZone.Right, fZone.Top), bgColor, priority: 0);
            }
            else
            {
                // With no footprint, half-alpha verticals drop from the back face's lower corners
                // to the floor line shifted by Depth.Min.
                Renderer.Singleton.DrawLine(new Vector2(bZone.Left, bZone.Bottom),
                    new Vector2(bZone.Left, floorY + Depth.Min),
                    Color.FromNonPremultiplied(bgColor.R, bgColor.G, bgColor.B, shadowAlpha), priority: 0);
                Renderer.Singleton.DrawLine(new Vector2(bZone.Right, bZone.Bottom),
                    new Vector2(bZone.Right, floorY + Depth.Min),
                    Color.FromNonPremultiplied(bgColor.R, bgColor.G, bgColor.B, shadowAlpha), priority: 0);
            }

            // These four lines join the back face's corners to the projection's corners, forming
            // the sides of the box.
            Renderer.Singleton.DrawBresenhamLine(new Vector2(bZone.Left, bZone.Top), new Vector2(vZone.Left, vZone.Top),
                bgColor, priority: 0);
            Renderer.Singleton.DrawBresenhamLine(new Vector2(bZone.Right, bZone.Top),
                new Vector2(vZone.Right, vZone.Top), bgColor, priority: 0);
            Renderer.Singleton.DrawBresenhamLine(new Vector2(bZone.Left, bZone.Bottom),
                new Vector2(vZone.Left, vZone.Bottom), bgColor, priority: 0);
            Renderer.Singleton.DrawBresenhamLine(new Vector2(bZone.Right, bZone.Bottom),
                new Vector2(vZone.Right, vZone.Bottom), bgColor, priority: 0);


            // Render vertical zone (the projection one)
            Renderer.Singleton.DrawRectangle(vZone, c, priority: 0);
            // The projection's footprint is filled at half alpha with a solid top edge. When there
            // is no footprint, the projection's sides drop to floorY.
            if (fZone.Height > 0)
            {
                Renderer.Singleton.DrawBox(fZone, Color.FromNonPremultiplied(c.R, c.G, c.B, shadowAlpha), priority: 0);
                Renderer.Singleton.DrawLine(new Vector2(fZone.Left, fZone.Top), new Vector2(fZone.Right, fZone.Top), c,
                    priority: 0);
            }
            else
            {
                Renderer.Singleton.DrawBresenhamLine(new Vector2(vZone.Left, vZone.Bottom),
                    new Vector2(vZone.Left, floorY), Color.FromNonPremultiplied(c.R, c.G, c.B, shadowAlpha),
                    priority: 0);
                Renderer.Singleton.DrawBresenhamLine(new Vector2(vZone.Right, vZone.Bottom),
                    new Vector2(vZone.Right, floorY), Color.FromNonPremultiplied(c.R, c.G, c.B, shadowAlpha),
                    priority: 0);
            }

            // The front face is white whichever zone is in use. It is offset by Depth.Max in the
            // same way the back face uses Depth.Min.
            Color fgColor = InstanceZone.IsEmpty ? Color.White : Color.White;
            // Render front zone (depth = max) -- white
            Rectangle fZone2 = vZone.OffsetExt(Scene2d.Active.EditorRenderWithFakePerspective ? -(int)Depth.Max : 0,
                (int)Depth.Max);
            Renderer.Singleton.DrawRectangle(fZone2, fgColor, priority: 0);
            if (fZone.Height > 0)
            {
                // Mirrors the back-face footprint at the near depth and links it to the floor
                // footprint.
                Rectangle d2Zone = fZone.OffsetExt(Scene2d.Active.EditorRenderWithFakePerspective ? -(int)Depth.Max : 0,
                    (int)Depth.Max);
                Renderer.Singleton.DrawBox(d2Zone, Color.FromNonPremultiplied(fgColor.R, fgColor.G, fgColor.B, shadowAlpha),
                    priority: 0);
                Renderer.Singleton.DrawLine(new Vector2(d2Zone.Left, d2Zone.Top), new Vector2(d2Zone.Right, d2Zone.Top),
                    fgColor, priority: 0);
                Renderer.Singleton.DrawBresenhamLine(new Vector2(d2Zone.Left, d2Zone.Top),
                    new Vector2(fZone.Left, fZone.Top), fgColor, priority: 0);
                Renderer.Singleton.DrawBresenhamLine(new Vector2(d2Zone.Right, d2Zone.Top),
                    new Vector2(fZone.Right, fZone.Top), fgColor, priority: 0);
            }
            else
            {
                Renderer.Singleton.DrawLine(new Vector2(fZone2.Left, fZone2.Bottom),
                    new Vector2(fZone2.Left, floorY + Depth.Max),
                    Color.FromNonPremultiplied(fgColor.R, fgColor.G, fgColor.B, shadowAlpha), priority: 0);
                Renderer.Singleton.DrawLine(new Vector2(fZone2.Right, fZone2.Bottom),
                    new Vector2(fZone2.Right, floorY + Depth.Max),
                    Color.FromNonPremultiplied(fgColor.R, fgColor.G, fgColor.B, shadowAlpha), priority: 0);
            }

            // Join the front face's corners to the projection to close the near half of the box.
            Renderer.Singleton.DrawBresenhamLine(new Vector2(fZone2.Left, fZone2.Top), new Vector2(vZone.Left, vZone.Top),
                fgColor, priority: 0);
            Renderer.Singleton.DrawBresenhamLine(new Vector2(fZone2.Right, fZone2.Top),
                new Vector2(vZone.Right, vZone.Top), fgColor, priority: 0);
            Renderer.Singleton.DrawBresenhamLine(new Vector2(fZone2.Left, fZone2.Bottom),
                new Vector2(vZone.Left, vZone.Bottom), fgColor, priority: 0);
            Renderer.Singleton.DrawBresenhamLine(new Vector2(fZone2.Right, fZone2.Bottom),
                new Vector2(vZone.Right, vZone.Bottom), fgColor, priority: 0);

            // Render targets
            for (int i = 0; i < Targets.Count; ++i) RenderTarget(Targets[i].Object, Color.White);
            // Targets that are no longer listeners are pruned on each selected editor frame, after
            // their links are drawn.
            CleanupTargets();
        }
        else
        {
            // Render vertical zone (the projection one)
            Renderer.Singleton.DrawRectangle(ZoneAtWorldPos, Color.FromNonPremultiplied(c.R, c.G, c.B, 160), priority: 0);
        }
    }

    public override void RenderDebug()
    {
        base.RenderDebug();

        Color c = InstanceZone.IsEmpty ? Color.Magenta : Color.Cyan;
        // The debug view draws only the flat world zone and the type name, without depth.
        Renderer.Singleton.DrawRectangle(ZoneAtWorldPos, c, priority: 0);
        Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, ZoneAtWorldPos.Origin2D(),
            this.GetType().Name, Color.White, Color.Black);
    }

    protected void RenderTarget(GameObject2d obj, Color color)
    {
        if (obj == null)
            return;

        Rectangle r = GetSelectionZone();
        Rectangle tr = obj.GetSelectionZone();
        Renderer renderer = Renderer.Singleton;

        renderer.DrawRectangle(tr, color, priority: 0.0f);
        // Line endpoints come from ParisMath.To2D of both 3D positions, while the markers sit at
        // the centres of the selection zones.
        renderer.DrawLine(ParisMath.To2D(Position), ParisMath.To2D(obj.Position), color, priority: 0.0f);
        renderer.DrawBox(new Rectangle(r.Center.X - 2, r.Center.Y - 2, 4, 4), color, priority: 0.0f);
        renderer.DrawBox(new Rectangle(tr.Center.X - 2, tr.Center.Y - 2, 4, 4), color, priority: 0.0f);
    }

    /// <summary>
    /// Returns null, meaning no tile snapping. A non-null array must hold at least two modes for
    /// Zone.
    /// </summary>
    public virtual TileLayer.SnapMode[] GetSnapMode() => null;

    public void CleanupTargets()
    {
        // Walks backward so RemoveAt keeps the remaining indices valid.
        for (int i = Targets.Count - 1; i >= 0; --i)
        {
            if (!(Targets[i].Object is ITrigger3DListener))
                Targets.RemoveAt(i);
        }
    }

    public override bool EditProperty(string propertyName, Vector2 mousePos, GameObjectHandle linkedObject)
    {
        switch (propertyName)
        {
            // Toggles the link: an entry already present is removed, and a new one is added only
            // if it is an ITrigger3DListener. The list is then pruned and the edit reported as
            // handled.
            case "":
            case "Target":
                int index = Targets.IndexOf(linkedObject);
                if (index >= 0)
                {
                    Targets.RemoveAt(index);
                }
                else if (linkedObject.Object is ITrigger3DListener)
                {
                    Targets.Add(linkedObject);
                }

                CleanupTargets();

                return true;
        }

        return base.EditProperty(propertyName, mousePos, linkedObject);
    }
    #endregion
}
