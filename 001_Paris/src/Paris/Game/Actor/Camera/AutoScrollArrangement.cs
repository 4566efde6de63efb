/*
 * Describes a timed change to the auto-scroll setup and carries it out through a small state
 * machine. AutoScrollLayerChange holds the edits for one named layer. AutoScrollArrangement holds
 * speed, acceleration, color-flash and camera-fade settings plus a list of those layer changes.
 * With camera fade enabled, Tick fades out, waits for the fader to report faded out, hands the
 * arrangement to the scene's first AutoScrollController, holds, fades in and then waits. Without
 * fade it hands the arrangement over on entering PostWait. After PostWaitDuration it clears
 * Active, and until then it reports that it blocks wave completion.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Scene;
using static CalteRia.Scene.Scene2d;

namespace Paris.Game.Actor.Camera;

/// <summary>
/// Edits for one layer, matched by Name against the layer info names in
/// AutoScrollController.ApplyArrangement; a change whose Name matches no layer has no effect.
/// </summary>
[ParisSerializable]
public class AutoScrollLayerChange
{
    public string Name { get; set; } = "";
    /// <summary>
    /// When true, the layer is re-based on the current scroll position and Offset becomes its spawn
    /// offset; when false, Offset is ignored.
    /// </summary>
    public bool OffsetChange { get; set; }

    /// <summary>
    /// Hidden from the property grid and edited through OffsetX and OffsetY instead; those two are
    /// XmlIgnore, so this vector is the serialized value.
    /// </summary>
    [BrowsableAttribute(false)]
    public Vector2 Offset { get; set; }
    
    [global::System.Xml.Serialization.XmlIgnore]
    public float OffsetX
    {
        get => Offset.X;
        // The whole Offset is reassigned because Vector2 is a struct returned by value from the
        // property, so its X cannot be set in place.
        set => Offset = Offset.WithX(value);
    }

    [global::System.Xml.Serialization.XmlIgnore]
    public float OffsetY
    {
        get => Offset.Y;
        set => Offset = Offset.WithY(value);
    }

    /// <summary>
    /// Gates RepeatDirection the same way OffsetChange gates Offset; either flag also makes the
    /// controller call SetupInitialScroll on the layer.
    /// </summary>
    public bool RepeatDirectionChange { get; set; }

    [BrowsableAttribute(false)]
    public Vector2 RepeatDirection { get; set; }

    [global::System.Xml.Serialization.XmlIgnore]
    public float RepeatDirectionX
    {
        get => RepeatDirection.X;
        set => RepeatDirection = RepeatDirection.WithX(value);
    }

    [global::System.Xml.Serialization.XmlIgnore]
    public float RepeatDirectionY
    {
        get => RepeatDirection.Y;
        set => RepeatDirection = RepeatDirection.WithY(value);
    }

    /// <summary>
    /// Copied onto the layer on every matching change, whatever the flags are, so leaving the
    /// default true turns repeating back on.
    /// </summary>
    public bool RepeatActive { get; set; } = true;
    /// <summary>
    /// An empty string keeps the layer's current animation; TransitionAnimation works the same way,
    /// and a non-empty value also turns on the layer's transition.
    /// </summary>
    public string Animation { get; set; } = "";
    public string TransitionAnimation { get; set; } = "";
    /// <summary>
    /// When true, the controller calls ApplyAnimationImmediately after all other edits to that
    /// layer.
    /// </summary>
    public bool AnimationForceImmediately { get; set; }
    /// <summary>
    /// Always applied; showing a hidden layer also triggers SetupInitialScroll, while hiding one
    /// does not.
    /// </summary>
    public bool Visible { get; set; } = true;
}

/// <summary>
/// As an ICameraBlockWaveObject it blocks wave completion only while Active and never blocks the
/// camera once inactive.
/// </summary>
public class AutoScrollArrangement : GameObject2d, CalteRia.GameObject.ICameraBlockWaveObject
{
    protected const string CATEGORY_INSTANCE = "Instance";
    protected const string CATEGORY_INSTANCE_MOVEMENT = "Instance - Movement";
    protected const string CATEGORY_INSTANCE_COLOR_FLASH = "Instance - Color Flash";
    protected const string CATEGORY_INSTANCE_CAMERA_FADE = "Instance - Camera Fade";

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOVEMENT)]
    [Description("Speed change to apply to the auto-scroll controller.")]
    public bool SpeedChangeEnabled { get; set; }

    /// <summary>
    /// Converted to Vector3 and written over the controller's scroll MaxSpeed whenever the
    /// arrangement is applied; Acceleration is applied the same way.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOVEMENT)]
    [Description("The max speed to apply to the auto-scroll.")]
    public Vector2 MaxSpeed { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_MOVEMENT)]
    [Description("The acceleration to apply to the auto-scroll.")]
    public Vector2 Acceleration { get; set; }

    /// <summary>
    /// Seconds counted in PostWait before Active is cleared; with 0, Active is cleared on the first
    /// Tick after entering PostWait.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE)]
    [Description("Duration to wait before becoming inactive.")]
    public float PostWaitDuration { get; set; }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE)]
    [Description("List of all layer changes to apply.")]
    public List<AutoScrollLayerChange> LayerChanges { get; set; } = [];

    /// <summary>
    /// The flash starts on the scene's foreground overlay when the controller applies the
    /// arrangement: in FadedOut with camera fade, or on entering PostWait without it.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_COLOR_FLASH)]
    [Description("Enable color flash effect?")]
    public bool ColorFlashEnabled { get; set; }
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_COLOR_FLASH)]
    [Description("Start color for the color flash.")]
    public Color ColorFlashStartColor { get; set; } = Color.Transparent;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_COLOR_FLASH)]
    [Description("End color for the color flash.")]
    public Color ColorFlashEndColor { get; set; } = Color.Transparent;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_COLOR_FLASH)]
    [Description("Starting alpha of the color flash.")]
    public float ColorFlashAlpha { get; set; } = 1f;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_COLOR_FLASH)]
    [Description("Duration to color blend during the color flash.")]
    public float ColorFlashColorBlendDuration { get; set; }  = 0.3f;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_COLOR_FLASH)]
    [Description("Duration of the color flash.")]
    public float ColorFlashTotalDuration { get; set; } = 0.3f;

    /// <summary>
    /// Picks the path through the state machine in Tick, and decides whether PostWait applies the
    /// arrangement itself.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_CAMERA_FADE)]
    [Description("Enable camera fade effect?")]
    public bool CameraFadeEnabled { get; set; }
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_CAMERA_FADE)]
    [Description("Duration of the camera fade out.")]
    public float CameraFadeOutDuration { get; set; } = 0.5f;
    /// <summary>
    /// Seconds counted in FadedOut after the fader reports faded out; the time spent fading out is
    /// not included.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_CAMERA_FADE)]
    [Description("Duration to hold the camera fade out.")]
    public float CameraFadeHoldDuration { get; set; }  = 1.2f;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_CAMERA_FADE)]
    [Description("Duration of the camera fade in.")]
    public float CameraFadeInDuration { get; set; } = 0.5f;
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category(CATEGORY_INSTANCE_CAMERA_FADE)]
    [Description("Color to fade during the camera fade.")]
    public Color CameraFadeColor { get; set; } = Color.Black;

    public override bool NeedsVisibilityCheck => false;
    
    public bool CanBlockCameraWhenInactive => false;
    public bool IsBlockingWaveCompletion => Active;

    public override void Init()
    {
        base.Init();
    }

    /// <summary>
    /// Returns to WaitForActivation so the sequence can run again; the next Tick starts it.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        SwitchState(States.WaitForActivation);
    }

    public override string GetEditorTexture()
    {
        return "Editor\\Objects\\Trigger";
    }
    
    /// <summary>
    /// With fade the order is WaitForActivation, FadingOut, FadedOut, FadingIn, PostWait; without
    /// fade, WaitForActivation goes straight to PostWait.
    /// </summary>
    private enum States
    {
        WaitForActivation,
        FadingOut,
        FadedOut,
        FadingIn,
        PostWait,
    }

    private States _state = States.WaitForActivation;
    /// <summary>
    /// Zeroed on every switch and advanced only in FadedOut and PostWait.
    /// </summary>
    private float _stateTimer = 0f;

    private void ApplyArrangement()
    {
        // Uses the first AutoScrollController in the active scene; if there is none, nothing is
        // applied.
        var controller = (AutoScrollController?) Scene2d.Active.GetGameObjectsOfType<AutoScrollController>().FirstOrDefault();
        controller?.ApplyArrangement(this);
    }

    /// <summary>
    /// Entry actions run once here on each transition, so the fade start, the apply and the fade
    /// stop are not repeated on every tick.
    /// </summary>
    private void SwitchState(States state)
    {
        _state = state;
        _stateTimer = 0f;

        switch (_state)
        {
            case States.FadingOut:
                Scene2d.Active.CurrentCamera.Fader.StartFade(CameraFadeOutDuration, CameraFadeColor);
                break;
            case States.FadedOut:
                ApplyArrangement();
                break;
            case States.FadingIn:
                Scene2d.Active.CurrentCamera.Fader.StopFade(CameraFadeInDuration, CameraFadeColor);
                break;
            case States.PostWait:
                // With fade, the arrangement was already applied on entering FadedOut, so it is
                // applied here only on the no-fade path, giving one apply per run.
                if (!CameraFadeEnabled)
                {
                    ApplyArrangement();
                }
                break;
        }
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        switch (_state)
        {
            case States.WaitForActivation:
                // Leaves WaitForActivation on the first Tick after Reset, with no condition other
                // than the fade flag.
                if (CameraFadeEnabled)
                {
                    SwitchState(States.FadingOut);
                }
                else
                {
                    SwitchState(States.PostWait);
                }
                break;
            case States.FadingOut:
                // Polls the fader instead of timing CameraFadeOutDuration here, so the state
                // follows the fader's own progress.
                if (Scene2d.Active.CurrentCamera.Fader.Fadestate == FadeState.FadedOut)
                {
                    SwitchState(States.FadedOut);
                }
                break;
            case States.FadedOut:
                _stateTimer += deltaTime;
                // Example: with the default 1.2 s hold at 60 ticks per second (deltaTime about
                // 0.0167), fade-in starts on about the 72nd tick after entering FadedOut.
                if (_stateTimer >= CameraFadeHoldDuration)
                {
                    SwitchState(States.FadingIn);
                }
                break;
            case States.FadingIn:
                if (Scene2d.Active.CurrentCamera.Fader.Fadestate == FadeState.FadedIn)
                {
                    SwitchState(States.PostWait);
                }
                break;
            case States.PostWait:
                _stateTimer += deltaTime;
                if (_stateTimer >= PostWaitDuration)
                {
                    // The state stays PostWait; clearing Active is the only thing that ends the
                    // sequence.
                    Active = false;
                }
                break;
        }
    }
}
