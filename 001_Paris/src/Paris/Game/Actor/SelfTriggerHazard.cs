/*
 * Gives a hazard its own trigger zone. A Trigger3D is built at the hazard's position, and the
 * hazard is added to the trigger's Targets. The zone, depth and position of the trigger are copied
 * from the hazard, and the property setters keep the live trigger in step with later changes.
 * Reset and RegainFocus throw away any earlier trigger and build a new one. OnTriggered can move
 * the activator to TeleportOffset from the hazard before the base class handles the activation.
 */
using Microsoft.Xna.Framework;
using Paris;
using CalteRia;
using CalteRia.Context;
using CalteRia.Gameplay;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Playfield;
using CalteRia.System.Networking;
using CalteRia.Types;
using Paris.Game.Damage;
using Paris.Game.System;
using Paris.System.FSM;
using Paris.System.Utilities;
using System.ComponentModel;

namespace Paris.Game.Actor;

public class SelfTriggerHazard : Hazard
{
    /// <summary>
    /// Default zone runs from -10 to +10 on both axes, a 20 by 20 square around the origin.
    /// </summary>
    private Rectangle _triggerZone = new Rectangle(-10, -10, 20, 20);

    /// <summary>
    /// Default depth runs from -10 to 10.
    /// </summary>
    private Range _triggerZoneDepth = new Range(-10, 10);

    /// <summary>
    /// Built by InitTrigger. It is null before the first Reset or RegainFocus and again after
    /// Uninit, which is why every setter checks it before forwarding a value.
    /// </summary>
    protected Trigger3D _trigger;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Hazard")]
    [Description("Zone that can be triggered, for this class")]
    public Rectangle TriggerZone
    {
        get
        {
            return _triggerZone;
        }
        set
        {
            // The new zone is pushed to the live trigger, so an edit takes effect without
            // rebuilding it.
            _triggerZone = value;
            if (_trigger != null)
            {
                _trigger.ClassZone = value;
            }
        }
    }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Hazard")]
    [Description("The depth of the zone that can be triggered, for this class")]
    public Range TriggerZoneDepth
    {
        get
        {
            return _triggerZoneDepth;
        }
        set
        {
            _triggerZoneDepth = value;
            if (_trigger != null)
            {
                _trigger.ClassZoneDepth = value;
            }
        }
    }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class - Hazard")]
    [Description("")]
    public bool TeleporTargetOnTrigger { get; set; }

    public override Vector3 Position
    {
        get
        {
            return base.Position;
        }
        set
        {
            // The trigger is moved with the hazard so its zone stays centred on the hazard.
            base.Position = value;
            if (_trigger != null)
            {
                _trigger.Position = value;
            }
        }
    }

    protected override byte InitialState
    {
        get
        {
            // The starting state is picked from ShouldSurivivalHide alone.
            if (!ShouldSurivivalHide)
            {
                return 0;
            }
            return 6;
        }
    }

    public override void Init()
    {
        base.Init();
    }

    public override void Uninit()
    {
        // The trigger is released before the base teardown, and the reference is cleared so the
        // setters stop forwarding to it.
        _trigger?.Uninit();
        _trigger = null;
        base.Uninit();
    }

    public override void Reset()
    {
        base.Reset();
        InitTrigger();
    }

    private void InitTrigger()
    {
        // The previous trigger is taken out of the scene first, so repeated Reset or RegainFocus
        // calls leave only one trigger there.
        if (_trigger != null)
        {
            base.Scene.RemoveGameObject(_trigger, true);
        }
        _trigger = new Trigger3D
        {
            ClassZone = TriggerZone,
            ClassZoneDepth = TriggerZoneDepth,
            Position = base.Position
        };
        _trigger.Init();
        _trigger.Targets.Add(new GameObjectHandle(this));
        // In editor mode the trigger only gets a Scene reference for drawing and is not added as a
        // scene object. Outside the editor it is wrapped in GameObjectData and added.
        if (ContextManager.Singleton.EditorMode)
        {
            _trigger.Scene = base.Scene;
            return;
        }
        GameObjectData triggerData = new GameObjectData(_trigger, false);
        base.Scene.AddGameObject(triggerData, true);
    }

    public override void RegainFocus()
    {
        base.RegainFocus();
        InitTrigger();
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);
    }

    public override void RenderEditor()
    {
        base.RenderEditor();
        // The trigger is marked selected just for its own editor draw and then cleared, so it is
        // drawn as selected only while the hazard is selected.
        if (base.Selected && _trigger != null)
        {
            _trigger.Selected = true;
            _trigger.RenderEditor();
            _trigger.Selected = false;
        }
    }

    public override void OnTriggered(Trigger3D trigger, GameObject2d activator)
    {
        // The activator is pulled only while the FSM is in WaitingForTrigger; in any other state it
        // stays where it is.
        if (TeleporTargetOnTrigger && _fsm.IsInState((byte)HazardState.WaitingForTrigger))
        {
            // Actor2d activators go through TeleportTo. Any other object just has its Position
            // set.
            if (activator is Actor2d)
            {
                (activator as Actor2d).TeleportTo(base.Position + TeleportOffset);
            }
            else
            {
                activator.Position = base.Position + TeleportOffset;
            }
        }
        base.OnTriggered(trigger, activator);
    }
}
