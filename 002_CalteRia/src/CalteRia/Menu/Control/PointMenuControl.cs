/*
 * Shows a row of point sprites where the first Value points are drawn active and the rest grayed,
 * and lets left and right input step Value down to zero or up to a cap. The three animators share
 * one animation set chosen through AnimationPath. Each AnimationID is bound to its animator both
 * in that setter and in Init, so setting the path and initialising in either order leaves them
 * linked. Tick advances all three animators. Render and GetSelectionZone lay points out left to
 * right from Position2D, with optional arrows on both sides, and fall back to fixed 8-pixel boxes
 * when no animation set is given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Menu;
using System;
using System.ComponentModel;

namespace CalteRia.Menu.Control
{
    // a set of points used for quantitative selection mostly (e.g. Intensity)
    public class PointMenuControl : MenuObject
    {
        /// <summary>
        /// Each animator draws one role. ActiveAnimator is always used when an animation set
        /// exists, while grayed points and arrows are only drawn when their AnimationID is not
        /// empty.
        /// </summary>
        public AnimatedObject2d ActiveAnimator { get;} = new AnimatedObject2d();
        public AnimatedObject2d GrayedAnimator { get; } = new AnimatedObject2d();
        public AnimatedObject2d ArrowAnimator { get; } = new AnimatedObject2d();

        public int Value { get; set; } = 0;
        /// <summary>
        /// Runtime cap applied on top of MaxValue in PressedRight: the ceiling is the smaller of
        /// the two, so MaxValue 5 with HiddenMaxValue 3 stops at 3 while five points are still
        /// drawn. At int.MaxValue it never limits.
        /// </summary>
        public int HiddenMaxValue { get; set; } = int.MaxValue;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Max number of points")]
        public int MaxValue { get; set; } = 5;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Visual offset between points")]
        public int PointOffset { get; set; } = 0;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Visual offset for the arrows")]
        public int ArrowOffset { get; set; } = 0;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Should or not draw arrows when selected")]
        public bool DrawArrow { get; set; } = true;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Active animation ID.")]
        public AnimationID ActiveAnimation { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Grayed animation ID. Not drawn if not set.")]
        public AnimationID GrayedAnimation { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Arrow animation ID. Not drawn if not set.")]
        public AnimationID ArrowAnimation { get; set; } = new AnimationID();

        // called whenever the value changed.
        public delegate void ValueChanged(int newValue);
        /// <summary>
        /// Only invoked when a press actually moves Value; assigning Value directly does not fire
        /// it.
        /// </summary>
        public ValueChanged? OnValueChanged { get; set; }

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance")]
        [Description("Animation set for the points.")]
        public string AnimationPath
        {
            // Reads the path from ActiveAnimator alone; the setter writes the same path to all
            // three animators, so they agree.
            get { return ActiveAnimator.AnimationSetPath; }
            set
            {
                ActiveAnimator.AnimationSetPath = value;
                GrayedAnimator.AnimationSetPath = value;
                ArrowAnimator.AnimationSetPath = value;

                // Rebinding Source here ties each AnimationID to its animator after the path
                // change, as Init also does.
                ActiveAnimation.Source = ActiveAnimator;
                GrayedAnimation.Source = GrayedAnimator;
                ArrowAnimation.Source = ArrowAnimator;
            }
        }

        public override void Init()
        {
            base.Init();

            // Animators are initialised before the AnimationIDs are pointed at them.
            ActiveAnimator.Init();
            GrayedAnimator.Init();
            ArrowAnimator.Init();

            ActiveAnimation.Source = ActiveAnimator;
            GrayedAnimation.Source = GrayedAnimator;
            ArrowAnimation.Source = ArrowAnimator;
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            ActiveAnimator.Tick(deltaTime);
            GrayedAnimator.Tick(deltaTime);
            ArrowAnimator.Tick(deltaTime);
        }

        public override void PressedLeft()
        {
            base.PressedLeft();
            int oldValue = Value;
            // Clamps at zero, so pressing left at 0 leaves Value unchanged and raises no callback.
            Value = Math.Max(Value - 1, 0);
            if (Value != oldValue && OnValueChanged != null)
                OnValueChanged(Value);
        }

        public override void PressedRight()
        {
            base.PressedRight();
            int oldValue = Value;
            // Example: Value 3, MaxValue 5, HiddenMaxValue 3 gives Min(4, 3) = 3, so Value stays
            // put and OnValueChanged is skipped.
            int maxValue = Math.Min(MaxValue, HiddenMaxValue);
            Value = Math.Min(Value + 1, maxValue);
            if (Value != oldValue && OnValueChanged != null)
                OnValueChanged(Value);
        }

        public override Rectangle GetSelectionZone()
        {
            // With an animation set, the width comes from the current frames: n points of width w
            // with n - 1 gaps of PointOffset, plus one arrow width and ArrowOffset on each side.
            if (AnimationPath.Length > 0)
            {
                AnimatedObject2dData.Frame frame = ActiveAnimator.CurrentFrame;
                int arrowOffset = 0;
                if (DrawArrow && !ArrowAnimation.IsEmpty)
                {
                    AnimatedObject2dData.Frame arrowFrame = ArrowAnimator.CurrentFrame;
                    arrowOffset = arrowFrame.Rect.Width;
                    arrowOffset += ArrowOffset;
                }
                // Example: frame width 10, PointOffset 2, MaxValue 5, arrow width 6, ArrowOffset 3
                // gives (10 + 2) * 5 - 2 + 9 * 2 = 76. The height is taken from the active frame.
                return new Rectangle((int)Position2D.X, (int)Position2D.Y, (frame.Rect.Width + PointOffset) * MaxValue - PointOffset + arrowOffset * 2, frame.Rect.Height);
            }
            else
                return new Rectangle((int)Position2D.X, (int)Position2D.Y, (8 + PointOffset) * MaxValue /*fixed thumb width*/, 8);
        }

        public override void Render()
        {
            base.Render();

            int value = Value;
            bool editorMode = ContextManager.Singleton.EditorMode;
            // Half is rounded up, so MaxValue 5 previews Math.Ceiling(2.5) = 3 filled points.
            if (editorMode)
            {
                // in editor mode, draw half the selection
                value = (int)Math.Ceiling((float)MaxValue * .5f);
            }

            Renderer renderer = Renderer.Singleton;

            // render position
            Vector2 pos = Position2D;
            bool useAnimator = AnimationPath.Length > 0;
            // render first arrow
            if (DrawArrow && !ArrowAnimation.IsEmpty && useAnimator)
            {
                // The leading arrow is only drawn while focused or in the editor, but the position
                // advances past it either way, so points stay in the same place whether the arrow
                // shows or not.
                if (editorMode || IsMenuFocus)
                {
                    ArrowAnimator.Render(pos, GetRenderPriority(), ArrowAnimation.GetAnimID(), ArrowAnimator.CurrentFrameID, 0, ArrowAnimator.HorizontalFlipped, ArrowAnimator.VerticalFlipped, Color.White, null);
                }
                pos.X += ArrowOffset + ArrowAnimator.CurrentFrame.Rect.Width;
            }
            // enabled points
            for (int i = 0; i < MaxValue; ++i)
            {
                // Points with an index below value are active; value is the editor preview count
                // or the real Value.
                bool activePoint = i < value;
                if (useAnimator)
                {
                    if (activePoint)
                    {
                        ActiveAnimator.Render(pos, GetRenderPriority(), ActiveAnimation.GetAnimID(), ActiveAnimator.CurrentFrameID, 0, ActiveAnimator.HorizontalFlipped, ActiveAnimator.VerticalFlipped, Color.White, null);
                        pos.X += ActiveAnimator.CurrentFrame.Rect.Width;
                    }
                    else
                    if (!GrayedAnimation.IsEmpty)
                    {
                        // With no grayed animation set, inactive points draw nothing and add no
                        // width, leaving only the PointOffset gap.
                        GrayedAnimator.Render(pos, GetRenderPriority(), GrayedAnimation.GetAnimID(), ActiveAnimator.CurrentFrameID, 0, ActiveAnimator.HorizontalFlipped, ActiveAnimator.VerticalFlipped, Color.White, null);
                        pos.X += GrayedAnimator.CurrentFrame.Rect.Width;
                    }
                    // PointOffset is added only between points, matching the - PointOffset term in
                    // GetSelectionZone.
                    if (i < MaxValue - 1)
                        pos.X += PointOffset;
                }
                else
                {
                    // Without an animation set, each point is an 8x8 box, red when active and gray
                    // otherwise, and advances by 8 plus PointOffset.
                    renderer.DrawBox(new Rectangle((int)pos.X, (int)pos.Y, 8, 8), activePoint ? Color.Red : Color.Gray, GetRenderPriority());
                    pos.X += 8 + PointOffset;
                }
            }
            // other arrow
            if (DrawArrow && !ArrowAnimation.IsEmpty && useAnimator)
            {
                // The trailing arrow is drawn horizontally flipped, and unlike the leading one its
                // position only advances when it is drawn.
                if (editorMode || IsMenuFocus)
                {
                    pos.X += ArrowOffset + ArrowAnimator.CurrentFrame.Rect.Width;
                    ArrowAnimator.Render(pos, GetRenderPriority(), ArrowAnimation.GetAnimID(), ArrowAnimator.CurrentFrameID, 0, true, ArrowAnimator.VerticalFlipped, Color.White, null);
                }
            }
        }

        public override void RenderEditor()
        {
            // Draws the normal view before the base editor drawing.
            Render();
            base.RenderEditor();
        }
    }
}
