/*
 * Defines a rectangular trigger zone. It reacts to the player through a physics body and passes
 * activations on to linked listener objects. Init builds a RigidBody from Zone, and Reset
 * configures that body to collide only with the player. Each collision sends a Trigger message to
 * the colliding object. Activate is gated by a 0.2 second cooldown that Tick counts down; when
 * allowed, it runs ProcessActivation and then calls OnTriggerChange on every target that is an
 * ITriggerListener. A static depth counter, shared by all Trigger instances, caps how deeply
 * listener callbacks can nest back into trigger notifications.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.GameObject;
using CalteRia.Physic;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Messaging;
using CalteRia.Scene;
using Paris;

namespace CalteRia.Gameplay;

public class Trigger : GameObject2d, IObjectWithBodyComponent, IGameObject
{
    private float _activationCooldownTimer = 0.0f;

    private const int MAX_TRIGGER_RECURSION_DEPTH = 5;
    private const float ACTIVATION_COOLDOWN_TIMER = 0.2f;
    /// <summary>
    /// Shared by every Trigger, so a chain of trigger, listener, trigger, and so on counts as one
    /// nesting. SetupTriggerables and ChangeTriggerables raise it around their loops and return at
    /// once when it has reached 5.
    /// </summary>
    private static int _triggerRecursionDepth = 0; // static counter to prevent recursion issues

    public Trigger()
    {
        // The default class zone is 20x20 centred on the object's position. An empty InstanceZone
        // means the class zone is used.
        ClassZone = new Rectangle(-10, -10, 20, 20);
        InstanceZone = Rectangle.Empty;
        Targets = new List<GameObjectHandle>();
    }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class")]
    [Description("Zone that can be triggered, for this class")]
    public Rectangle ClassZone { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Zone that can be triggered, for this instance (has priority over ClassZone when non-empty)")]
    public Rectangle InstanceZone { get; set; }

    public Rectangle Zone
    {
        get
        {
            // The instance zone wins only when it is non-empty. When a subclass returns a snap
            // mode, the rectangle is aligned to tiles using its first two entries, so that array
            // must hold at least two.
            var zone = InstanceZone.IsEmpty ? ClassZone : InstanceZone;
            var snapMode = GetSnapMode();
            if (snapMode is not null)
                zone = TileLayer.SnapRectToTile(Position, zone, snapMode[0], snapMode[1]);
            return zone;
        }
    }

    /// <summary>
    /// Zone is local to the object, and this shifts it by Position to get world coordinates for
    /// drawing.
    /// </summary>
    public Rectangle ZoneAtWorldPos => Zone.OffsetExt(Position);

    public override bool Active
    {
        get => base.Active;
        set
        {
            // The body follows the flag so that a deactivated trigger stops colliding. Before Init
            // the body is null, and only the base flag changes.
            base.Active = value;
            if (BodyComponent != null)
                BodyComponent.Enabled = value;
        }
    }

    public override Vector3 Position
    {
        get => base.Position;
        set
        {
            // Moves the body together with the object so the collision area follows editor or
            // script moves.
            base.Position = value;

            if (BodyComponent is not null)
                BodyComponent.Position = Position;
        }
    }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Triggerable objects")]
    public List<GameObjectHandle> Targets { get; set; }

    #region IObjectWithBodyComponent
    public RigidBody BodyComponent { get; set; }

    /// <summary>
    /// True once Tick has brought the cooldown to zero or below. It starts true because the timer
    /// begins at 0.
    /// </summary>
    public virtual bool CanActivate => _activationCooldownTimer <= 0.0f;

    public override void Init()
    {
        // The body is built from Zone as computed now and then placed at the object's position.
        // Targets that are not listeners are dropped before the base Init runs.
        BodyComponent = new RigidBody(this, Zone);
        BodyComponent.Position = Position;
        CleanupTargets();

        base.Init();
    }

    public override void Uninit()
    {
        // The base class is uninitialised first. The body is then destroyed and cleared so the
        // Active and Position setters skip it afterwards.
        base.Uninit();
        if (BodyComponent != null)
        {
            BodyComponent.Destroy();
            BodyComponent = null;
        }
    }

    public override void Reset()
    {
        if (BodyComponent != null)
        {
            // Makes the body a trigger that tests only against the player and ignores tiles. It is
            // re-enabled here even if Active was set to false earlier.
            BodyComponent.Enabled = true;
            BodyComponent.CollisionType = CollisionFlag.TRIGGER;
            BodyComponent.CollisionMask = CollisionFlag.PLAYER;
            BodyComponent.CollideWithTiles = PlayfieldFlag.NONE;
        }
        base.Reset();
    }

    public override Vector2 GetAnchorPoint(int index)
    {
        // When a body exists the index is ignored, and the anchor is the centre of the body's
        // world-space collision rectangle.
        return BodyComponent != null ? BodyComponent.GetCollisionAtWorldPos().Center.ToVector2() : base.GetAnchorPoint(index);
    }

    public override bool OnCollision(RigidBody childBody, RigidBody otherBody)
    {
        // Each collision forwards the other body's owner to DoTrigger. The method returns false in
        // every case.
        var obj = otherBody.Owner;
        {
            DoTrigger(obj);
        }
        return false;
    }
    #endregion

    protected virtual void DoTrigger(GameObject2d obj)
    {
        // Null owners are skipped. Otherwise the object receives a Trigger message with no
        // payload; neither the cooldown nor Targets is involved.
        if (obj != null)
            SendMessage(obj, (int)MessageType.Trigger, null);
    }

    protected void SetupTriggerables()
    {
        if (_triggerRecursionDepth >= MAX_TRIGGER_RECURSION_DEPTH)
            return; // Guard against infinite recursion

        // The increment and decrement bracket the loop, so the counter returns to its previous
        // value after a normal pass. A listener that calls into another trigger sees the raised
        // depth.
        _triggerRecursionDepth++;

        for (int i = 0; i < Targets.Count; ++i)
        {
            // Only targets whose object implements ITriggerListener are told about setup. Other
            // handles are passed over.
            if (Targets[i].Object is ITriggerListener)
            {
                var listener = (ITriggerListener)Targets[i].Object;
                listener.OnTriggerSetup(this);
            }
        }
        _triggerRecursionDepth--;
    }

    protected void ChangeTriggerables(GameObject2d activator)
    {
        if (_triggerRecursionDepth >= MAX_TRIGGER_RECURSION_DEPTH)
            return; // Guard against infinite recursion

        _triggerRecursionDepth++;

        for (int i = 0; i < Targets.Count; ++i)
        {
            if (Targets[i].Object is ITriggerListener)
            {
                var listener = (ITriggerListener)Targets[i].Object;
                listener.OnTriggerChange(this, activator);
            }
        }
        _triggerRecursionDepth--;
    }

    /// <summary>
    /// Hook for subclasses. Activate calls it before setting the cooldown and before notifying
    /// listeners.
    /// </summary>
    protected virtual void ProcessActivation(GameObject2d activator)
    {
    }

    public void Activate(GameObject2d activator)
    {
        // With the 0.2 s cooldown at 60 ticks per second, further calls are ignored for about 12
        // ticks.
        if (CanActivate)
        {
            ProcessActivation(activator);

            // Reset activation cooldown
            _activationCooldownTimer = ACTIVATION_COOLDOWN_TIMER;

            ChangeTriggerables(activator);
        }
    }

    public override string GetEditorTexture()
    {
        return @"Editor\Objects\Trigger";
    }

    public override Rectangle GetSelectionZone()
    {
        // Keeps X and Y but forces a 10x10 box when the zone is 2 pixels wide or less, so a thin
        // or empty trigger can still be picked. Only Width is checked.
        Rectangle r = Zone.OffsetExt(Position);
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

        // Magenta marks a trigger that uses its class zone, and cyan one that has its own instance
        // zone.
        Color c = (InstanceZone.IsEmpty) ? Color.Magenta : Color.Cyan;
        if (Selected)
        {
            Renderer.Singleton.DrawRectangle(ZoneAtWorldPos, c, priority: 0);
            for (int i = 0; i < Targets.Count; ++i)
                RenderTarget(Targets[i].Object, Color.White);

            Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, ZoneAtWorldPos.Origin2D(), this.GetType().Name, Color.White, Color.Black);
            // While the trigger is selected, targets that no longer resolve to an ITriggerListener
            // are pruned on every editor frame.
            CleanupTargets();
        }
        else
        {
            // Unselected triggers are drawn with alpha 160, so they stay visible but are less
            // prominent.
            Renderer.Singleton.DrawRectangle(ZoneAtWorldPos, Color.FromNonPremultiplied(c.R, c.G, c.B, 160), priority: 0);
        }
    }

    public override void RenderDebug()
    {
        base.RenderDebug();

        Color c = (InstanceZone.IsEmpty) ? Color.Magenta : Color.Cyan;
        Renderer.Singleton.DrawRectangle(ZoneAtWorldPos, c, priority: 0);
        Renderer.Singleton.DrawText(Renderer.Singleton.DebugFontID, ZoneAtWorldPos.Origin2D(), this.GetType().Name, Color.White, Color.Black);
    }

    protected void RenderTarget(GameObject2d obj, Color color)
    {
        if (obj == null)
            return;

        // Draws the target's outline, a line between the two positions, and a 4x4 marker at the
        // centre of each selection zone.
        Rectangle r = GetSelectionZone();
        Rectangle tr = obj.GetSelectionZone();
        Renderer renderer = Renderer.Singleton;

        renderer.DrawRectangle(tr, color, priority: 0.0f);
        renderer.DrawLine(Position2D, obj.Position2D, color, priority: 0.0f);
        renderer.DrawBox(new Rectangle(r.Center.X - 2, r.Center.Y - 2, 4, 4), color, priority: 0.0f);
        renderer.DrawBox(new Rectangle(tr.Center.X - 2, tr.Center.Y - 2, 4, 4), color, priority: 0.0f);
    }

    /// <summary>
    /// The base trigger does not snap. Subclasses return an array whose first two entries go to
    /// SnapRectToTile.
    /// </summary>
    public virtual TileLayer.SnapMode[] GetSnapMode() => null;

    #region ITriggerListener Methods

    public void CleanupTargets()
    {
        // Walks backward so RemoveAt does not shift entries still to be checked. A handle whose
        // Object is null fails the type test and is removed.
        for (int i = Targets.Count - 1; i >= 0; --i)
        {
            if (!(Targets[i].Object is ITriggerListener))
                Targets.RemoveAt(i);
        }
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);
        // Counting stops once the timer reaches zero or below, so it never drifts far negative.
        if(_activationCooldownTimer > 0.0f) _activationCooldownTimer -= deltaTime;
    }

    #endregion

    public override bool EditProperty(string propertyName, Vector2 mousePos, GameObjectHandle linkedObject)
    {
        switch (propertyName)
        {
            // An empty name or "Target" toggles the linked object: an entry already present is
            // removed, and a new one is added only if it is a listener. Returning true marks the
            // edit as handled, while other names go to the base class.
            case "":
            case "Target":
                int index = Targets.IndexOf(linkedObject);
                if (index >= 0)
                {
                    Targets.RemoveAt(index);
                }
                else if (linkedObject.Object is ITriggerListener)
                {
                    Targets.Add(linkedObject);
                }
                CleanupTargets();
                return true;
        }
        return base.EditProperty(propertyName, mousePos, linkedObject);
    }
}
