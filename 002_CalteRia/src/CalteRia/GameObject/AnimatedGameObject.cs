/*
 * Wraps an AnimatedObject2d in a game object and keeps the two in step. Position, flips, color,
 * visibility, pause and on-screen flags set on the object are pushed to the animator. Hit boxes,
 * anchor points and selection and visibility zones are read back from the animator's current
 * frame. Init, Tick, Reset, Uninit and the render passes are forwarded to the animator, and Init
 * routes its animation messages to the static AnimationMessageHandler hook. Packets put a flag
 * ahead of the animator data so the reader knows whether that data follows.
 */
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Playfield;
using CalteRia.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;
using System.Xml.Serialization;
using Paris;
using System;
using System.IO;

namespace CalteRia.GameObject;

/// <summary>
/// Single global hook for animation messages; when nothing is assigned, messages are dropped.
/// </summary>
public static class AnimationMessageHandler
{
    /// <summary>
    /// Shared by every animated object; assigning a new delegate replaces the previous one.
    /// </summary>
    public static Action<IAnimatedGameObject, AnimatedObject2d, string>? GameMessageHandler = null;
    public static void HandleMessage(IAnimatedGameObject self, AnimatedObject2d animator, string messageName)
    {
        GameMessageHandler?.Invoke(self, animator, messageName);
    }
}

// A basic object composed of a 2d animator that can be transformed in 3d space.
public class AnimatedGameObject : GameObject2d, IAnimatedGameObject
{
    /// <summary>
    /// True means the object starts unflipped, because Reset sets HorizontalFlipped to its
    /// negation.
    /// </summary>
    private bool _faceRightOnStart = true;
    /// <summary>
    /// Kept so Reset can write the chosen color back to the animator.
    /// </summary>
    private Color _animColor = Color.White;
    /// <summary>
    /// Added to Position whenever the animator is placed, and also to the render position and
    /// anchor points.
    /// </summary>
    private Vector3 _animationOffset = Vector3.Zero;
    /// <summary>
    /// Side length used for the selection zone when the current frame is too thin to click on.
    /// </summary>
    protected static readonly int SELECTION_ZONE_SIZE_MIN = 10;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class"), Description("Orientation to draw the animator.")]
    public RenderOrientation3D AnimatorOrientation { get; set; } = RenderOrientation3D.Upright;

    /// <summary>
    /// Relative to Position; leaving it Empty makes GetAudibilityZone return null.
    /// </summary>
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), Category("Class"), Description("When this zone is on screen, the object will play SFX. If empty, will use the visibility zone defined, by default, by the current frame rect.")]
    public Rectangle AudibilityZone { get; set; } = Rectangle.Empty;

    /// <summary>
    /// Checked with InvisibleFromBlinking in ShouldRenderAnimator; it does not change the
    /// animator's own Visible flag.
    /// </summary>
    public bool MasterVisibility { get; set; } = true;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class")]
    [Description("Enable animation messages on start?")]
    public bool EnableAnimationMessagesOnStart { get; set; } = true;

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class")]
    [Description("Re-enable animation messages when PlayAnimation is called?")]
    public bool ReenableAnimationMessagesOnPlayAnimation { get; set; } = true;

    // Constructor constructs an animator
    public AnimatedGameObject()
    {
        // Created here so the other members can use Animator without null checks; AnimationSet
        // recreates it if it is null.
        Animator = new AnimatedObject2d();
    }

    // Delegate the effective visiblity to the animator
    public virtual bool Visible
    {
        // Reports the animator's flag, which is independent of MasterVisibility and blinking.
        get => Animator != null ? Animator.Visible : false;
        set
        {
            if (Animator != null) Animator.Visible = value;
        }
    }

    // Delegate the paused state to the animator
    public virtual bool Paused
    {
        get => Animator != null ? Animator.Paused : false;
        set
        {
            if (Animator != null) Animator.Paused = value;
        }
    }

    // Delegate the horizontal flip to the animator
    public override bool HorizontalFlipped
    {
        get
        {
            // The setter writes both this object and the animator, so the base value matches the
            // animator's.
            return base.HorizontalFlipped;
        }
        set
        {
            if (Animator != null) Animator.HorizontalFlipped = value;
            base.HorizontalFlipped = value;
        }
    }

    // Delegate the vertical flip to the animator
    public bool VerticalFlipped
    {
        get
        {
            return Animator != null ? Animator.VerticalFlipped : false;
        }
        set
        {
            if (Animator != null) Animator.VerticalFlipped = value;
        }
    }

    // Handy ref to the anim
    public AnimatedObject2d Animator { get; protected set; }

    // Animation offset
    public virtual Vector3 AnimationOffset
    {
        get
        {
            return _animationOffset;
        }
        set
        {
            _animationOffset = value;
            // Reads Position first, so this works only after Position has been set; it places the
            // animator at Position plus the new offset.
            Animator.SetPosition(Position + value);
        }
    }

    public override Vector3 Position
    {
        get => base.Position;
        set
        {
            base.Position = value;
            // Example: Position (10,0,0) with AnimationOffset (0,-5,0) puts the animator at
            // (10,-5,0).
            Animator.SetPosition(value + AnimationOffset);
        }
    }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class")]
    [Description("Animation color")]
    public Color AnimationColor
    {
        // The animator's color wins while it exists; _animColor is the value Reset reapplies.
        get => Animator != null ? Animator.AnimColor : _animColor;
        set
        {
            _animColor = value;
            if (Animator != null) Animator.AnimColor = _animColor;
        }
    }

    public override bool IsVisibleOnScreen
    {
        get
        {
            return base.IsVisibleOnScreen;
        }
        protected set 
        {
            base.IsVisibleOnScreen = value;
            // Keeps the animator's on-screen flag equal to the object's.
            Animator.IsVisibleOnScreen = value;
        }
    }

    public override bool IsAudibleOnScreen
    {
        get
        {
            return base.IsAudibleOnScreen;
        }
        protected set 
        {
            base.IsAudibleOnScreen = value;
            Animator.IsAudibleOnScreen = value;
        }
    }

    [AnimationPath]
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
    [Category("Class")]
    [Description("Animation Set")]
    public virtual string AnimationSet
    {
        get => Animator != null ? Animator.AnimationSetPath : "";
        set
        {
            if (Animator == null)
            {
                Animator = new AnimatedObject2d();
            }
            Animator.AnimationSetPath = value;
            // Only in editor mode is the animator initialised right away; at runtime loading waits
            // for Init.
            if (ContextManager.Singleton.EditorMode)
            {
                Animator.Init();
            }
        }
    }

    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Decides the facing position on start")]
    public virtual bool FaceRightOnStart
    {
        get => _faceRightOnStart;
        set
        {
            _faceRightOnStart = value;
            // Applies the facing immediately as well as on every Reset.
            HorizontalFlipped = !_faceRightOnStart;
        }
    }

    // Per object messages enabling
    public bool EnableAnimationMessages
    {
        get
        {
            return Animator.EnableAnimationMessages;
        }
        set
        {
            Animator.EnableAnimationMessages = value;
        }
    }

    public bool InvisibleFromBlinking { get; set; }

    // determines whether or not we should render the animator
    public virtual bool ShouldRenderAnimator => !InvisibleFromBlinking && MasterVisibility;

    // Should we load the replication animation path instead?
    protected virtual bool IgnoreReplicatedAnimator => false;

    // Init
    public override void Init()
    {
        base.Init();
        Animator.Init();
        // Messages go through the virtual AnimationMessageReceived, so subclasses can handle them
        // before or instead of the global hook.
        Animator.AnimMessageTriggered += (sender, e) => AnimationMessageReceived(Animator, e.Message);
    }

    // Update
    public override void Tick(float deltaTime)
    {
        // The animator advances before the base tick; AnimationFinished runs on every tick while
        // Finished stays true, not just once.
        Animator.Tick(deltaTime);
        if (Animator.Finished)
        {
            AnimationFinished();
        }
        base.Tick(deltaTime);
    }

    // Uninit
    public override void Uninit()
    {
        // The animator is torn down before the base object, the reverse of Init.
        Animator.Uninit();
        base.Uninit();
    }

    // Reset
    public override void Reset()
    {
        base.Reset();
        Animator.Reset();
        // After the animator reset, the start settings are written back to it: message flag,
        // visibility flags, texture index 0, facing, position plus offset and color.
        EnableAnimationMessages = EnableAnimationMessagesOnStart;
        MasterVisibility = true;
        InvisibleFromBlinking = false;
        Animator.CurrentAnimationTextureID = 0;
        HorizontalFlipped = !FaceRightOnStart;
        Animator.SetPosition(Position + AnimationOffset);
        Animator.AnimColor = _animColor;
    }

    public override Vector3 GetRenderPosition()
    {
        return base.GetRenderPosition() + AnimationOffset;
    }

    // Render specific part of your object here.
    public override void RenderFlat()
    {
        // Draws only in 3D scenes with Flat orientation; Render's condition excludes exactly this
        // case, so each frame at most one of the two passes draws the animator.
        if (ShouldRenderAnimator &&Scene != null && Scene.Is3D && AnimatorOrientation == RenderOrientation3D.Flat)
        {
            Animator.Render(GetRenderFlatPriority());
        }
        base.RenderFlat();
    }

    // Render specific part of your object here.
    public override void Render()
    {
        if (ShouldRenderAnimator && (!(Scene != null && Scene.Is3D) || AnimatorOrientation == RenderOrientation3D.Upright))
        {
            Animator.Render(GetRenderPriority());
        }
        base.Render();
    }

    // Render specific part of your object here.
    public override void RenderEditor()
    {
        if (Selected)
        {
            var audibilityZone = GetAudibilityZone();
            // Null when no audibility zone is set, in which case only the base editor drawing
            // happens.
            if (audibilityZone != null)
            {
                Renderer.Singleton.DrawRectangle(audibilityZone.Value, Color.Pink, 0.0f, true);
            }
        }
        base.RenderEditor();
    }

    // Render specific part of your object here.
    public override void RenderDebug()
    {
        base.RenderDebug();
        Animator.RenderDebug();
    }

    protected virtual bool ShouldReplicateAnimator(bool forGameSync)
    {
        return true;
    }

    // Write as much data as necessary to packet
    public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
    {
        // The flag is written first and ReadPacket reads it first; the animator data must come
        // before the base data on both sides.
        var replicateAnimator = ShouldReplicateAnimator(forGameSync);
        packetWriter.Write(replicateAnimator);
        if (replicateAnimator)
        {
            Animator.WritePacket(packetWriter);
        }
        base.WritePacket(packetWriter, forGameSync);
    }

    // Read as much data as necessary from packet.
    public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
    {
        var replicatedAnimator = packetReader.ReadBoolean();
        if (replicatedAnimator)
        {
            Animator.ReadPacket(packetReader, IgnoreReplicatedAnimator && !forGameSync);
        }
        return base.ReadPacket(packetReader, forGameSync);
    }

    public override Rectangle GetSelectionZone()
    {
        var animRect = Animator.GetCurrentFrameRect(true);
        // Frame rectangles two pixels wide or less become SELECTION_ZONE_SIZE_MIN square at the
        // same X and Y, e.g. a 0-wide frame gives 10×10.
        if (animRect.Width <= 2)
        {
            animRect.Width = SELECTION_ZONE_SIZE_MIN;
            animRect.Height = SELECTION_ZONE_SIZE_MIN;
        }
        return animRect;
    }

    public override Rectangle GetVisibilityZone()
    {
        return Animator.GetCurrentFrameRect(true);
    }

    public override Rectangle? GetAudibilityZone()
    {
        // An Empty zone means none (null); otherwise the stored zone is combined with Position
        // through ParisMath.OffsetExt.
        return AudibilityZone == Rectangle.Empty ? null : ParisMath.OffsetExt(AudibilityZone, Position);
    }

    public override int GetAttackBoxCount()
    {
        return Animator.GetAttackBoxCount();
    }

    public override int GetVulnerabilityBoxCount()
    {
        return Animator.GetVulnerabilityBoxCount();
    }

    public override Rectangle GetAttackBox(int index, bool global = true)
    {
        return Animator.GetAttackBox(index, global);
    }

    public override Rectangle GetAttackBox(string name)
    {
        Rectangle rect;
        // The success flag is ignored, so the result is whatever the animator wrote to the out
        // parameter when no box has that name.
        Animator.TryGetAttackBoxByName(name, out rect);
        return rect;
    }

    public override string GetAttackBoxName(int index)
    {
        return Animator.GetAttackBoxName(index);
    }

    public override Rectangle GetVulnerabilityBox(int index, bool global = true)
    {
        return Animator.GetVulnerabilityBox(index, global);
    }

    public override Rectangle GetVulnerabilityBox(string name = "")
    {
        Rectangle rect;
        Animator.TryGetVulnerabilityBoxByName(name, out rect);
        return rect;
    }

    public override string GetVulnerabilityBoxName(int index)
    {
        return Animator.GetVulnerabilityBoxName(index);
    }

    public override int GetAnchorPointCount()
    {
        return Animator.GetAnchorPointCount();
    }

    public override Vector2 GetAnchorPoint(int index)
    {
        var point = Animator.GetAnchorPoint(index, true);
        // Vector2.Zero is treated as no anchor and falls back to the base object, so an anchor
        // that really sits at the origin does too.
        if (point == Vector2.Zero)
        {
            return base.GetAnchorPoint(index);
        }
        else
        {
            // The animation offset, converted with ParisMath.ToVector2, is added to the animator's
            // anchor point.
            return point + ParisMath.ToVector2(AnimationOffset);
        }
    }

    public virtual void PlayAnimation(string name, bool keepFrame = false, float speed = 1.0f)
    {
        // Frame and delay are read before the name changes so keepFrame can restore them
        // afterwards.
        var currentFrameId = Animator.CurrentFrameID;
        var currentDelay = Animator.Delay;
        var newAnimation = Animator.CurrentAnimationName != name;
        // Messages switched off earlier are turned back on by any new play request when this
        // option is set.
        if (ReenableAnimationMessagesOnPlayAnimation && !EnableAnimationMessages) EnableAnimationMessages = true;
        Animator.CurrentAnimationName = name;
        // keepFrame carries the old frame and delay over, even into a different animation; without
        // it, replaying the same name restarts it through Replay(false), while a new name is left
        // to the name change itself.
        if (keepFrame)
        {
            Animator.CurrentFrameID = currentFrameId;
            Animator.Delay = currentDelay;
        }
        else if (!newAnimation)
        {
            Animator.Replay(false);
        }
        // Applied in every branch, so each call resets the speed to its argument, 1.0 by default.
        Animator.PlaySpeed = speed;
    }

    public virtual void StopAnimation()
    {
        Animator.Stop();
    }

    public virtual void ResumeAnimation()
    {
        Animator.Resume();
    }

    public virtual void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
    {
        // Default handling forwards to the global hook with this object and the sending animator.
        AnimationMessageHandler.HandleMessage(this, animator, messageName);
    }

    public virtual Vector3 GetSpawnFXPosition(AnimatedObject2d childAnimator)
    {
        // Default spawn position for effects is the object's own Position; subclasses may override
        // it.
        return Position;
    }

    public virtual int GetSpawnFXLinkType(AnimatedObject2d childAnimator)
    {
        return 0;
    }

    /// <summary>
    /// Empty hook called from Tick each frame the animator reports Finished.
    /// </summary>
    public virtual void AnimationFinished()
    {
    }

    public bool IsFacing(GameObject2d other)
    {
        // When this object is right of the other, facing it means being flipped: at X 100 against
        // 50 it returns HorizontalFlipped; at equal X or to the left it returns the negation, and
        // null gives false.
        return other != null ? (Position.X - other.Position.X > 0 ? HorizontalFlipped : !HorizontalFlipped) : false;
    }

    public override void LogDump()
    {
        base.LogDump();
    }
}
