/*
 * Shows an animated sprite as a menu control by wrapping one AnimatedObject2d, which holds all
 * playback state. The editor-facing start properties (animation, colour, flip, palette) are stored
 * here and pushed into the animator, either when they are set or again on each Reset. Directional
 * presses step through the animations in the set and wrap at both ends. LeftRight decides whether
 * the left/right pair or the up/down pair does the stepping. Tick advances the animator and counts
 * FlashTimer down. Render draws the frame either through the animator itself or, when Scale is not
 * 1, as a direct scaled texture draw.
 */
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;
using CalteRia.System.Localisation;
using Paris;

namespace CalteRia.Menu.Control
{
    public class AnimatedObjectControl : MenuObject
    {
        /// <summary>
        /// The only place this is replaced is Clone, so every other member reads and writes the
        /// same animator.
        /// </summary>
        public AnimatedObject2d Animator { get; private set; } = new AnimatedObject2d();

        /// <summary>
        /// Reset applies this ID only when it is not empty. Init and the AnimationPath setter bind
        /// its Source to Animator, so the ID resolves against the animation set currently loaded.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Start animation ID.")]
        public AnimationID StartAnim { get; set; } = new AnimationID();

        public AnimatedObjectControl()
        {
            // A Scale of exactly 1.0 selects the animator's own render path in
            // RenderAnimatedObject. Any other value takes the direct texture draw.
            Scale = 1.0f;
            StartAnimColor = Color.White;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Starting anim color.")]
        public Color StartAnimColor
        {
            get { return _animColor; }
            // Stores the value for Reset to restore, and also changes the live animator colour at
            // once.
            set { _animColor = value; Animator.AnimColor = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Adjust scale for mobile screens.")]
        public bool MobileScale { get; set; }

        /// <summary>
        /// Both this setter and the RenderOffset setter move the animator to Position2D +
        /// RenderOffset, so whichever is changed last, the animator stays at their sum.
        /// </summary>
        public override Vector3 Position
        {
            get => base.Position;
            set
            {
                base.Position = value;
                Animator.SetPosition(Position2D + RenderOffset);
            }
        }

        public override Vector2 RenderOffset
        {
            get => base.RenderOffset;
            set
            {
                base.RenderOffset = value;
                Animator.SetPosition(Position2D + RenderOffset);
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Scroll left/right.")]
        public bool LeftRight { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Scale factor.")]
        public float Scale { get; set; }

        /// <summary>
        /// Start value for the flip, reapplied on Reset. The live flip, read through
        /// HorizontalFlipped, can differ from it until then.
        /// </summary>
        private bool _horizontalFlipped = false;

        private Color _animColor = Color.White;

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Animation set.")]
        public string AnimationPath
        {
            get { return Animator.AnimationSetPath; }
            set
            {
                Animator.AnimationSetPath = value;
                // The animator is re-initialised after the path changes, and StartAnim is rebound
                // so its ID refers to the new set.
                Animator.Init();
                StartAnim.Source = Animator;
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Flip Horizontal.")]
        public bool StartHorizontalFlipped 
        {
            get { return _horizontalFlipped; }
            set { _horizontalFlipped = value; Animator.HorizontalFlipped = value; }
        }

        /// <summary>
        /// Reads and writes the animator directly, not _horizontalFlipped, so a change here is
        /// undone by the next Reset.
        /// </summary>
        public override bool HorizontalFlipped
        {
            get { return Animator.HorizontalFlipped; }
            set { Animator.HorizontalFlipped = value; }
        }

        private int _palette = 0;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Palette ID")]
        public int Palette 
        {
            get { return _palette; }
            // In the unscaled render path this texture ID is used only while FlashTimer is not
            // positive.
            set { _palette = value; Animator.CurrentAnimationTextureID = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Editor")]
        [Description("Start animation frame. Editor only.")]
        public int StartAnimFrame { get; set; }

        /// <summary>
        /// While positive, the unscaled render uses texture ID 1 in place of Palette. Tick lowers
        /// it without a floor, so it goes negative, and Reset sets it back to 0.
        /// </summary>
        public float FlashTimer { get; set; }

        public override void Init()
        {
            base.Init();
            Animator.Init();
            StartAnim.Source = Animator;
        }

        /// <summary>
        /// The start values are written after Animator.Reset, so they are what the animator holds
        /// when this returns.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Animator.Reset();
            Animator.HorizontalFlipped = StartHorizontalFlipped;
            Animator.AnimColor = _animColor;
            // With an empty StartAnim, the animation is whatever Animator.Reset left.
            if (!StartAnim.IsEmpty)
                Animator.CurrentAnimationID = StartAnim.GetAnimID();
            Animator.CurrentAnimationTextureID = _palette;
            FlashTimer = 0;
        }

        /// <summary>
        /// Steps back one animation, only in LeftRight mode. Example with AnimationCount 4: current
        /// 0 gives -1, which wraps to 3.
        /// </summary>
        public override void PressedLeft()
        {
            base.PressedLeft();
            if (LeftRight)
            {
                int id = Animator.CurrentAnimationID - 1;
                if (id < 0) id = Animator.AnimationCount - 1;
                Animator.CurrentAnimationID = id;
            }
        }

        /// <summary>
        /// Steps forward in LeftRight mode. With AnimationCount 4: current 3 gives 4, which wraps
        /// to 0.
        /// </summary>
        public override void PressedRight()
        {
            base.PressedRight();
            if (LeftRight)
            {
                int id = Animator.CurrentAnimationID + 1;
                if (id >= Animator.AnimationCount) id = 0;
                Animator.CurrentAnimationID = id;
            }
        }

        /// <summary>
        /// Outside LeftRight mode, Down steps forward with the same wrap as PressedRight.
        /// </summary>
        public override void PressedDown()
        {
            base.PressedDown();
            if (!LeftRight)
            {
                int id = Animator.CurrentAnimationID + 1;
                if (id >= Animator.AnimationCount) id = 0;
                Animator.CurrentAnimationID = id;
            }
        }

        /// <summary>
        /// Outside LeftRight mode, Up steps back with the same wrap as PressedLeft.
        /// </summary>
        public override void PressedUp()
        {
            base.PressedUp();
            if (!LeftRight)
            {
                int id = Animator.CurrentAnimationID - 1;
                if (id < 0) id = Animator.AnimationCount - 1;
                Animator.CurrentAnimationID = id;
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            Animator.Tick(deltaTime);
            FlashTimer -= deltaTime;
        }

        public override void Render()
        {
            // The sprite is drawn before base.Render, and only while Visible.
            if (Visible)
            {
                RenderAnimatedObject(Position2D);
            }
            base.Render();
        }

        protected virtual void RenderAnimatedObject(Vector2 pos)
        {
            if (Scale != 1.0f)
            {
                // The scaled path draws the current frame from Textures[0] straight to the
                // renderer. It places it at pos without adding RenderOffset, and Palette and
                // FlashTimer play no part. The destination is size * Scale: a 16x24 frame at Scale
                // 2 covers 32x48.
                Rectangle rect = Animator.GetCurrentFrameRect(false);
                AnimatedObject2dData.Frame frame = Animator.CurrentFrame;
                Vector2 origin = ParisMath.Origin2D(frame.Rect);
                Vector2 size = ParisMath.Size(rect);
                // The offset is the frame's pivot, negated so the frame's Pos lands on pos.
                Vector2 offset = -frame.Pos;
                SpriteEffects flip = SpriteEffects.None;
                if (Animator.HorizontalFlipped)
                {
                    flip |= SpriteEffects.FlipHorizontally;
                    // Flipping mirrors the pivot across the frame. With size.X 16 and frame.Pos.X
                    // 3, the offset goes from -3 to 16 - (-3) = 19.
                    offset.X = size.X - offset.X;
                }
                if (Animator.VerticalFlipped)
                {
                    flip |= SpriteEffects.FlipVertically;
                    offset.Y = size.Y - offset.Y;
                }
                Renderer.Singleton.DrawTexture(Animator.AnimationData.Textures[0], origin, size, pos, size * Scale, 0.0f, offset, flip, Animator.AnimColor, GetRenderPriority());
            }
            else
            {
                // The animator is moved to the render point only for this draw and then put back.
                // This keeps the Position2D + RenderOffset placement set by the property setters.
                Vector2 previousPos = Animator.Position2D;
                Animator.SetPosition(pos + RenderOffset);
                Animator.Render(GetRenderPriority(), Animator.CurrentAnimationID, Animator.CurrentFrameID, FlashTimer > 0 ? 1 : Animator.CurrentAnimationTextureID, Animator.AnimColor);
                Animator.SetPosition(previousPos);
            }
        }

        /// <summary>
        /// Each editor render forces the preview onto the start animation and StartAnimFrame. The
        /// animation ID is assigned only when it differs, but the frame is assigned on every call.
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();
            if (!StartAnim.IsEmpty)
            {
                if (Animator.CurrentAnimationID != StartAnim.GetAnimID())
                    Animator.CurrentAnimationID = StartAnim.GetAnimID();
                Animator.CurrentFrameID = StartAnimFrame;
            }
        }

        public override Rectangle GetSelectionZone()
        {
            Rectangle rect = Animator.GetCurrentFrameRect(true);
            // A frame 2 pixels wide or less becomes 10x10 at the same X and Y, so the control can
            // still be picked.
            if (rect.Width <= 2)
            {
                rect.Width = 10;
                rect.Height = 10;
            }
            return rect;
        }

        public void PlayAnimation(string name)
        {
            Animator.CurrentAnimationName = name;
        }

        public void Stop()
        {
            Animator.Stop();
        }

        public void Replay()
        {
            Animator.Replay(false);
        }

        public bool Finished { get => Animator.Finished; }

        /// <summary>
        /// The clone gets its own animator and start ID, so playing or resetting it does not change
        /// the original.
        /// </summary>
        public override MenuObject Clone()
        {
            var result = (AnimatedObjectControl)base.Clone();
            result.Animator = Animator.Clone();
            result.StartAnim = (AnimationID)StartAnim.Clone();
            return result;
        }
    }
}
