/*
 * Draws a horizontal gauge from a background (left cap, tiled middle, right cap) and a bar (left
 * cap, tiled middle, right piece, tip) whose filled length is the full bar width times a ratio.
 * Seven AnimatedObject2d animators, all pointed at the same animation set path, are bound to their
 * AnimationIDs in Init, get their clips and palette in Reset and UpdateBar, are laid out by
 * UpdatePositions and drawn by RenderInner. SetRatio either jumps to a ratio or starts a timed
 * change that Tick eases linearly or cubically. Clip selection must run before layout, because
 * layout reads the widths of the current frames.
 */
namespace CalteRia.Menu.Control
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading.Tasks;
    using global::System.Xml;
    using Microsoft.Xna.Framework;
    using Paris.System.Utilities;
    using global::CalteRia.Graphics;
    using global::CalteRia.Graphics.Animations;
    using global::System.ComponentModel;
    using global::CalteRia.Context;
    using Paris;

    public class AnimatedGaugeBar : MenuObject
    {
        /// <summary>
        /// Easing used by Tick while a timed ratio change runs: Linear uses the raw progress, Cubic
        /// cubes it so the change starts slowly and speeds up near the target.
        /// </summary>
        public enum AnimationMethod
        {
            Linear,
            Cubic
        }

        /// <summary>
        /// Animation set shared by all seven animators; it is applied by Init, and also by the
        /// AnimationPath setter in editor mode.
        /// </summary>
        private string _animationPath;

        /// <summary>
        /// Width the background middle covers between the two caps, set by UpdatePositions;
        /// RenderInner tiles the middle frame across it and the right cap is placed after it.
        /// Example: Width 100 with 8-pixel caps gives 84.
        /// </summary>
        private int _widthBackgroundMiddle;
        /// <summary>
        /// Width between the bar's left and right pieces, set by UpdatePositions; it places the
        /// right piece and the tip.
        /// </summary>
        private int _widthBarMiddle;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is background left animation used?")]
        public bool BackgroundLeftEnabled { get; set; } = true;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Background left animation ID.")]
        public AnimationID BackgroundLeftAnim { get; set; } = new AnimationID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Background middle animation ID.")]
        public AnimationID BackgroundMiddleAnim { get; set; } = new AnimationID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is background right animation used?")]
        public bool BackgroundRightEnabled { get; set; } = true;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Background right animation ID.")]
        public AnimationID BackgroundRightAnim { get; set; } = new AnimationID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is background visible at start?")]
        public bool BackgroundStartVisible { get; set; } = true;
        /// <summary>
        /// Runtime flag reset from BackgroundStartVisible by Reset and RenderEditor; RenderInner
        /// draws no background while it is false.
        /// </summary>
        public bool BackgroundVisible { get; set; } = false;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID.")]
        public bool BarLeftEnabled { get; set; } = true;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID.")]
        public AnimationID BarLeftAnim { get; set; } = new AnimationID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID when highlighted.")]
        public AnimationID BarLeftAnimHighlighted { get; set; } = new AnimationID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID.")]
        public AnimationID BarAnim { get; set; } = new AnimationID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is background right animation used?")]
        public bool BarRightEnabled { get; set; } = true;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Background right animation ID.")]
        public AnimationID BarRightAnim { get; set; } = new AnimationID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID when highlighted.")]
        public AnimationID BarRightAnimHighlighted { get; set; } = new AnimationID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar animation ID when highlighted.")]
        public AnimationID BarAnimHighlighted { get; set; } = new AnimationID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is bar highlight animation used?")]
        public bool BarAnimHighlightSupported { get; set; } = true;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar tip (terminates bar to the right) animation ID.")]
        public AnimationID BarTipAnim { get; set; } = new AnimationID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Bar tip (terminates bar to the right) animation ID when highlighted.")]
        public AnimationID BarTipAnimHighlighted { get; set; } = new AnimationID();
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Is bar visible at start?")]
        public bool BarStartVisible { get; set; } = true;
        /// <summary>
        /// Runtime flag reset from BarStartVisible by Reset; RenderInner draws no bar while it is
        /// false.
        /// </summary>
        public bool BarVisible { get; set; } = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation set.")]
        [AnimationPath]
        public string AnimationPath
        {
            get
            {
                return _animationPath;
            }
            set
            {
                _animationPath = value;
                // In editor mode the new set is applied at once, repeating Init's wiring and then
                // reselecting clips and relayouting; at runtime the value only takes effect on the
                // next Init.
                if (ContextManager.Singleton.EditorMode)
                {
                    _animatorBackgroundLeft.AnimationSetPath = _animationPath;
                    _animatorBackgroundLeft.Init();
                    // Normal and highlighted IDs of one part share a single animator, so switching
                    // highlight only changes which clip that animator plays.
                    BackgroundLeftAnim.Source = _animatorBackgroundLeft;

                    _animatorBackgroundMiddle.AnimationSetPath = _animationPath;
                    _animatorBackgroundMiddle.Init();
                    BackgroundMiddleAnim.Source = _animatorBackgroundMiddle;

                    _animatorBackgroundRight.AnimationSetPath = _animationPath;
                    _animatorBackgroundRight.Init();
                    BackgroundRightAnim.Source = _animatorBackgroundRight;

                    _animatorBarLeft.AnimationSetPath = _animationPath;
                    _animatorBarLeft.Init();
                    BarLeftAnim.Source = _animatorBarLeft;
                    BarLeftAnimHighlighted.Source = _animatorBarLeft;

                    _animatorBar.AnimationSetPath = _animationPath;
                    _animatorBar.Init();
                    BarAnim.Source = _animatorBar;
                    BarAnimHighlighted.Source = _animatorBar;

                    _animatorBarRight.AnimationSetPath = _animationPath;
                    _animatorBarRight.Init();
                    BarRightAnim.Source = _animatorBarRight;
                    BarRightAnimHighlighted.Source = _animatorBarRight;

                    _animatorBarTip.AnimationSetPath = _animationPath;
                    _animatorBarTip.Init();
                    BarTipAnim.Source = _animatorBarTip;
                    BarTipAnimHighlighted.Source = _animatorBarTip;

                    // UpdateBar runs first because UpdatePositions measures the frames of the
                    // clips it selects.
                    UpdateBar();
                    UpdatePositions();
                }
            }
        }

        /// <summary>
        /// While non-null, these overrides win over BarLeftEnabled and BarRightEnabled for layout
        /// and drawing; Reset sets both back to null.
        /// </summary>
        public bool? OverrideBarLeftEnabled { get; set; }
        public bool CurrentBarLeftEnabled => OverrideBarLeftEnabled ?? BarLeftEnabled;
        public bool? OverrideBarRightEnabled { get; set; }
        public bool CurrentBarRightEnabled => OverrideBarRightEnabled ?? BarRightEnabled;

        /// <summary>
        /// Total gauge width in pixels; zero or less makes UpdatePositions take the total from the
        /// current middle frame instead.
        /// </summary>
        int _width = 100;
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Entired gauge width")]
        public int Width
        {
            get
            {
                return _width;
            }

            set
            {
                _width = value;
                // Before initialization only the value is stored; layout happens later in Reset or
                // Init.
                if (Initialized)
                {
                    UpdatePositions();
                }
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Horizontal drawing offset for bar over background (does not affect bar width).")]
        public int BarDrawOffsetX
        {
            get;
            set;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Vertical drawing offset for bar over background (does not affect bar height).")]
        public int BarDrawOffsetY
        {
            get;
            set;
        }

        /// <summary>
        /// Subtracted at both ends to get the bar's full length. Example: Width 100 and 4 give a
        /// bar of at most 92 pixels at ratio 1.
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Width offset for bar over background at both ends")]
        public int BarOffsetWidth
        {
            get;
            set;
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Height offset for bar over background")]
        public int BarOffsetHeight
        {
            get;
            set;
        }

        /// <summary>
        /// Bar length at ratio 1; RenderInner multiplies it by the current ratio and
        /// GetSelectionZone uses it as the zone width. It holds 100 until UpdatePositions first
        /// runs.
        /// </summary>
        int _barMaxWidth = 100;

        bool _isHighlighted = false;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Show gauge highlighted")]
        public bool IsHighlighted
        {
            get => _isHighlighted;
            // Clips are reselected only once the bar and tip animators are Ready; before that the
            // value is just stored, and Reset or RenderEditor applies it later.
            set
            {
                _isHighlighted = value;
                if (_animatorBar.Ready && _animatorBarTip.Ready)
                {
                    UpdateBar();
                }
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Editor"), Description("Ratio to display in the editor. Editor only.")]
        public float EditorRatio
        {
            // Reads the ratio being drawn; writing jumps to the new ratio at once, because a zero
            // duration ignores the easing method.
            get => _currentRatio;
            set
            {
                SetRatio(value, 0, AnimationMethod.Cubic);
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Palette ID")]
        public int Palette { get; set; }

        /// <summary>
        /// While set, RenderInner pushes it as Renderer.ForcedTint, and Render puts the previous
        /// tint back afterwards.
        /// </summary>
        public Color? ForcedTintColor { get; set; }

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }

            // Every move relayouts all the animators so they follow the gauge.
            set
            {
                base.Position = value;
                UpdatePositions();
            }
        }

        public override Vector2 RenderOffset
        {
            get
            {
                return base.RenderOffset;
            }
            // The offset is part of the layout origin, so changing it relayouts too.
            set
            {
                base.RenderOffset = value;
                UpdatePositions();
            }
        }

        public bool IsBackgroundAppearFinished
        {
            // Only the middle background animator is checked; the caps' progress is not
            // considered.
            get => _animatorBackgroundMiddle.Finished;
        }

        public float RatioAnimationProgress
        {
            // Fraction of the timed ratio change done, clamped to 0..1, and 1 when no duration is
            // set. Example: duration 0.5 and timer 0.2 give 0.4.
            get => _animationDuration > 0 ? ParisMath.Clamp(_animationTimer / _animationDuration, 0f, 1f) : 1f;
        }

        /// <summary>
        /// The current ratio is the one drawn, the previous one is where a timed change started and
        /// the target is where it ends; all three start at 1, a full bar.
        /// </summary>
        float _currentRatio = 1;
        float _previousRatio = 1;
        float _targetRatio = 1;

        /// <summary>
        /// A positive duration means Tick is advancing a timed ratio change; the timer counts up in
        /// the same units as deltaTime.
        /// </summary>
        float _animationTimer = 0.0f;
        float _animationDuration = 0.0f;

        AnimationMethod _animationMethod = AnimationMethod.Cubic;

        public float CurrentRatio => _currentRatio;
        public float TargetRatio => _targetRatio;
        public AnimatedObject2d AnimatorBar => _animatorBar;

        /// <summary>
        /// Builds the editor selection rectangle from the bar frames (normal or highlighted set, by
        /// state), stretched to the full bar length, joined with the background frames, and never
        /// narrower than a 10 by 10 box.
        /// </summary>
        public override Rectangle GetSelectionZone()
        {
            Rectangle gaugeRect = Rectangle.Empty;

            // Both branches read the same animators, since normal and highlighted IDs share them;
            // only the emptiness checks differ.
            if (!BarAnimHighlightSupported || !IsHighlighted)
            {
                if (!BarLeftAnim.IsEmpty && !BarRightAnim.IsEmpty)
                {
                    gaugeRect = Rectangle.Union(_animatorBarLeft.GetCurrentFrameRect(), _animatorBarRight.GetCurrentFrameRect());
                }
                else if (!BarAnim.IsEmpty)
                {
                    // gaugeRect is still empty here, so this takes the middle bar frame alone.
                    gaugeRect = gaugeRect.IsEmpty ? _animatorBar.GetCurrentFrameRect() : Rectangle.Union(gaugeRect, _animatorBar.GetCurrentFrameRect());
                }
            }
            else if (BarAnimHighlightSupported && IsHighlighted)
            {
                if (!BarLeftAnimHighlighted.IsEmpty && !BarRightAnimHighlighted.IsEmpty)
                {
                    gaugeRect = Rectangle.Union(_animatorBarLeft.GetCurrentFrameRect(), _animatorBarRight.GetCurrentFrameRect());
                }
                else if (!BarAnimHighlighted.IsEmpty)
                {
                    gaugeRect = gaugeRect.IsEmpty ? _animatorBar.GetCurrentFrameRect() : Rectangle.Union(gaugeRect, _animatorBar.GetCurrentFrameRect());
                }
            }

            if (!gaugeRect.IsEmpty)
            {
                // Only the width is replaced, so the zone spans the bar at ratio 1 whatever the
                // current frame size, starting at the frame's left edge.
                gaugeRect.Width = _barMaxWidth;
            }

            Rectangle selectionRect = Rectangle.Empty;

            // The background caps count only when both have a clip.
            if (!BackgroundLeftAnim.IsEmpty && !BackgroundRightAnim.IsEmpty)
            {
                selectionRect = Rectangle.Union(_animatorBackgroundLeft.GetCurrentFrameRect(), _animatorBackgroundRight.GetCurrentFrameRect());
            }

            if (!BackgroundMiddleAnim.IsEmpty)
            {
                selectionRect = selectionRect.IsEmpty ? _animatorBackgroundMiddle.GetCurrentFrameRect() : Rectangle.Union(selectionRect, _animatorBackgroundMiddle.GetCurrentFrameRect());
            }

            // Whichever of the two rectangles is empty is ignored; if both are empty the result
            // stays empty and falls into the fallback below.
            if (gaugeRect.IsEmpty) gaugeRect = selectionRect; else if (!selectionRect.IsEmpty) gaugeRect = Rectangle.Union(gaugeRect, selectionRect);

            // A zone of 2 pixels or less becomes 10 by 10 at the same corner, so the gauge stays
            // selectable.
            if (gaugeRect.Width <= 2)
            {
                gaugeRect.Width = 10;
                gaugeRect.Height = 10;
            }

            return gaugeRect;
        }

        /// <summary>
        /// One animator per visual piece; the normal and highlighted AnimationIDs of each piece are
        /// bound to it in Init.
        /// </summary>
        AnimatedObject2d _animatorBackgroundLeft = new AnimatedObject2d();
        AnimatedObject2d _animatorBackgroundMiddle = new AnimatedObject2d();
        AnimatedObject2d _animatorBackgroundRight = new AnimatedObject2d();

        AnimatedObject2d _animatorBarLeft = new AnimatedObject2d();
        AnimatedObject2d _animatorBar = new AnimatedObject2d();
        AnimatedObject2d _animatorBarRight = new AnimatedObject2d();
        AnimatedObject2d _animatorBarTip = new AnimatedObject2d();

        /// <summary>
        /// Layout is done here only in editor mode; at runtime Reset selects clips and lays the
        /// gauge out.
        /// </summary>
        public override void Init()
        {
            base.Init();
            _animatorBackgroundLeft.AnimationSetPath = _animationPath;
            _animatorBackgroundLeft.Init();
            BackgroundLeftAnim.Source = _animatorBackgroundLeft;

            _animatorBackgroundMiddle.AnimationSetPath = _animationPath;
            _animatorBackgroundMiddle.Init();
            BackgroundMiddleAnim.Source = _animatorBackgroundMiddle;

            _animatorBackgroundRight.AnimationSetPath = _animationPath;
            _animatorBackgroundRight.Init();
            BackgroundRightAnim.Source = _animatorBackgroundRight;

            _animatorBarLeft.AnimationSetPath = _animationPath;
            _animatorBarLeft.Init();
            BarLeftAnim.Source = _animatorBarLeft;
            BarLeftAnimHighlighted.Source = _animatorBarLeft;

            _animatorBar.AnimationSetPath = _animationPath;
            _animatorBar.Init();
            BarAnim.Source = _animatorBar;
            BarAnimHighlighted.Source = _animatorBar;

            _animatorBarRight.AnimationSetPath = _animationPath;
            _animatorBarRight.Init();
            BarRightAnim.Source = _animatorBarRight;
            BarRightAnimHighlighted.Source = _animatorBarRight;

            _animatorBarTip.AnimationSetPath = _animationPath;
            _animatorBarTip.Init();
            BarTipAnim.Source = _animatorBarTip;
            BarTipAnimHighlighted.Source = _animatorBarTip;

            if (ContextManager.Singleton.EditorMode) UpdatePositions();
        }

        public override void Uninit()
        {
            base.Uninit();
            _animatorBackgroundLeft.Uninit();
            _animatorBackgroundMiddle.Uninit();
            _animatorBackgroundRight.Uninit();
            _animatorBar.Uninit();
            _animatorBarTip.Uninit();
        }

        /// <summary>
        /// Places the pieces left to right from Position2D plus RenderOffset. The middle width is
        /// the total width minus the widths of the enabled caps, and the right cap sits right after
        /// the middle.
        /// </summary>
        void UpdatePositions()
        {
            // A disabled cap counts as 0, so the middle starts at the origin and takes that width
            // too.
            int backgroundLeftWidth = BackgroundLeftEnabled ? _animatorBackgroundLeft.GetCurrentFrameRect().Width : 0;
            int backgroundRightWidth = BackgroundRightEnabled ? _animatorBackgroundRight.GetCurrentFrameRect().Width : 0;

            if (Width <= 0)
            {
                int maxMiddleWidth = 0;
                List<AnimatedObject2dData.Frame> frames = _animatorBackgroundMiddle.AnimationData.Animations[_animatorBackgroundMiddle.CurrentAnimationID].Frames;

                for (int i = 0; i < frames.Count; ++i)
                {
                    maxMiddleWidth = Math.Max(maxMiddleWidth, frames[i].Rect.Width);
                }

                _widthBackgroundMiddle = maxMiddleWidth - (backgroundLeftWidth + backgroundRightWidth);
            }
            else
            {
                _widthBackgroundMiddle = (Width) - (backgroundLeftWidth + backgroundRightWidth);
            }

            // Total is Width, or the middle frame's current width when Width is zero or less.
            // Example: Width 120 with caps of 10 and 12 gives a middle of 98, so the right cap
            // sits 108 pixels from the origin.
            _widthBackgroundMiddle = ((Width <= 0) ? _animatorBackgroundMiddle.GetCurrentFrameRect().Width : (Width)) - (backgroundLeftWidth + backgroundRightWidth);

            // The middle and right cap are placed relative to the left cap's position, so all
            // three share its Y.
            _animatorBackgroundLeft.SetPosition(Position2D + RenderOffset);
            _animatorBackgroundMiddle.SetPosition(_animatorBackgroundLeft.Position2D + new Vector2(backgroundLeftWidth, 0));
            _animatorBackgroundRight.SetPosition(_animatorBackgroundLeft.Position2D + new Vector2(backgroundLeftWidth + _widthBackgroundMiddle, 0));

            // Uses the Current values so that overrides change the layout.
            int barLeftWidth = CurrentBarLeftEnabled ? _animatorBarLeft.GetCurrentFrameRect().Width : 0;
            int barRightWidth = CurrentBarRightEnabled ? _animatorBarRight.GetCurrentFrameRect().Width : 0;

            if (Width <= 0)
            {
                int maxMiddleWidth = 0;
                List<AnimatedObject2dData.Frame> frames = _animatorBar.AnimationData.Animations[_animatorBar.CurrentAnimationID].Frames;

                for (int i = 0; i < frames.Count; ++i)
                {
                    maxMiddleWidth = Math.Max(maxMiddleWidth, frames[i].Rect.Width);
                }

                _widthBarMiddle = maxMiddleWidth - (barLeftWidth + barRightWidth);
            }
            else
            {
                _widthBarMiddle = (Width) - (barLeftWidth + barRightWidth);
            }

            _widthBarMiddle = ((Width <= 0) ? _animatorBar.GetCurrentFrameRect().Width : (Width)) - (barLeftWidth + barRightWidth);
            // Example: Width 100 and BarOffsetWidth 4 give a full bar of 92 pixels, the length
            // RenderInner scales by the ratio.
            _barMaxWidth = ((Width <= 0) ? _animatorBar.GetCurrentFrameRect().Width : (Width)) - BarOffsetWidth * 2;

            // The bar shares the background's origin; its middle and right piece follow the same
            // scheme as the background.
            _animatorBarLeft.SetPosition(Position2D + RenderOffset);
            _animatorBar.SetPosition(_animatorBarLeft.Position2D + new Vector2(barLeftWidth, 0));
            _animatorBarRight.SetPosition(_animatorBarLeft.Position2D + new Vector2(barLeftWidth + _widthBarMiddle, 0));
        }

        /// <summary>
        /// Picks the highlighted clip set when highlighting is on and supported and a highlighted
        /// middle clip exists, else the normal set if its middle clip exists, else hides left,
        /// middle and right. Within a set, a cap with no clip is hidden. The tip is chosen
        /// separately by the same rule, using its own clips.
        /// </summary>
        private void UpdateBar()
        {
            if (IsHighlighted && BarAnimHighlightSupported && !BarAnimHighlighted.IsEmpty)
            {
                if (BarLeftAnimHighlighted.IsEmpty) _animatorBarLeft.Visible = false; else _animatorBarLeft.CurrentAnimationID = BarLeftAnimHighlighted.GetAnimID();
                _animatorBar.CurrentAnimationID = BarAnimHighlighted.GetAnimID();
                if (BarRightAnimHighlighted.IsEmpty) _animatorBarRight.Visible = false; else _animatorBarRight.CurrentAnimationID = BarRightAnimHighlighted.GetAnimID();
            }
            else if (!BarAnim.IsEmpty)
            {
                if (BarLeftAnim.IsEmpty) _animatorBarLeft.Visible = false; else _animatorBarLeft.CurrentAnimationID = BarLeftAnim.GetAnimID();
                _animatorBar.CurrentAnimationID = BarAnim.GetAnimID();
                if (BarRightAnim.IsEmpty) _animatorBarRight.Visible = false; else _animatorBarRight.CurrentAnimationID = BarRightAnim.GetAnimID();
            }
            else
            {
                _animatorBarLeft.Visible = false;
                _animatorBar.Visible = false;
                _animatorBarRight.Visible = false;
            }

            // The tip is the only piece made visible again here when it has a clip.
            if (IsHighlighted && BarAnimHighlightSupported && !BarTipAnimHighlighted.IsEmpty)
            {
                _animatorBarTip.Visible = true;
                _animatorBarTip.CurrentAnimationID = BarTipAnimHighlighted.GetAnimID();
            }
            else if (!BarTipAnim.IsEmpty)
            {
                _animatorBarTip.Visible = true;
                _animatorBarTip.CurrentAnimationID = BarTipAnim.GetAnimID();
            }
            else
            {
                _animatorBarTip.Visible = false;
            }
        }

        /// <summary>
        /// Brings the gauge back to its start state: animators reset, Palette applied as texture
        /// ID, visibility from the start flags, overrides cleared, clips selected, layout done and,
        /// outside the editor, animations replayed.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _animatorBackgroundLeft.Reset();
            _animatorBackgroundMiddle.Reset();
            _animatorBackgroundRight.Reset();
            _animatorBarLeft.Reset();
            _animatorBar.Reset();
            _animatorBarRight.Reset();
            _animatorBarTip.Reset();

            _animatorBackgroundLeft.CurrentAnimationTextureID = Palette;
            _animatorBackgroundMiddle.CurrentAnimationTextureID = Palette;
            _animatorBackgroundRight.CurrentAnimationTextureID = Palette;
            _animatorBarLeft.CurrentAnimationTextureID = Palette;
            _animatorBar.CurrentAnimationTextureID = Palette;
            _animatorBarRight.CurrentAnimationTextureID = Palette;
            _animatorBarTip.CurrentAnimationTextureID = Palette;

            BackgroundVisible = BackgroundStartVisible;
            BarVisible = BarStartVisible;
            OverrideBarRightEnabled = OverrideBarLeftEnabled = null; // Bar properties can be changed temporarily via logic

            // A disabled background cap keeps whatever clip its animator had, since RenderInner
            // does not draw it.
            if (BackgroundLeftEnabled && !BackgroundLeftAnim.IsEmpty) _animatorBackgroundLeft.CurrentAnimationID = BackgroundLeftAnim.GetAnimID();
            if (!BackgroundMiddleAnim.IsEmpty) _animatorBackgroundMiddle.CurrentAnimationID = BackgroundMiddleAnim.GetAnimID();
            if (BackgroundRightEnabled && !BackgroundRightAnim.IsEmpty) _animatorBackgroundRight.CurrentAnimationID = BackgroundRightAnim.GetAnimID();

            // The timer and, below, the duration are cleared, which drops any timed ratio change;
            // the three ratios keep their values.
            _animationTimer = 0.0f;

            // Clips are chosen before layout because UpdatePositions measures their current
            // frames.
            UpdateBar();
            UpdatePositions();
            // In the editor the animations are not restarted.
            if (!ContextManager.Singleton.EditorMode) ReplayAnimations();
            _animationDuration = 0.0f;
        }

        // Replays background and bar animations.
        public void ReplayAnimations()
        {
            _animatorBackgroundLeft.Replay();
            _animatorBackgroundMiddle.Replay();
            _animatorBackgroundRight.Replay();
            _animatorBar.Replay();
            _animatorBarTip.Replay();
        }

        /// <summary>
        /// Advances the animators, then any timed ratio change. Example: from 1 to 0.5 over 1
        /// second with the timer at 0.5, progress is 0.5; Cubic gives 0.125, so the drawn ratio is
        /// 0.9375, while Linear gives 0.75.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            _animatorBackgroundLeft.Tick(deltaTime);
            _animatorBackgroundMiddle.Tick(deltaTime);
            _animatorBackgroundRight.Tick(deltaTime);
            _animatorBar.Tick(deltaTime);
            _animatorBarTip.Tick(deltaTime);

            if (_animationDuration > 0)
            {
                _animationTimer += deltaTime;
                float currentRatio = RatioAnimationProgress;

                // Once done, the ratio snaps to the target and the previous ratio follows, so the
                // next timed change starts from there; the duration stays set, so later ticks come
                // back here and snap again.
                if (currentRatio >= 1)
                {
                    _previousRatio = _currentRatio = _targetRatio;
                    return;
                }

                switch (_animationMethod)
                {
                    case AnimationMethod.Linear:
                        break;
                    case AnimationMethod.Cubic:
                        currentRatio = currentRatio * currentRatio * currentRatio;
                        break;
                }

                _currentRatio = ParisMath.Lerp(_previousRatio, _targetRatio, currentRatio);
            }
        }

        /// <summary>
        /// animate is a duration in deltaTime units; 0 jumps at once by setting all three ratios.
        /// Otherwise a timed change starts from the ratio now drawn, so retargeting mid-change has
        /// no jump. Example: drawn 0.8, new target 0.3 over 0.5 gives previous 0.8 and target 0.3.
        /// </summary>
        public void SetRatio(float ratio, float animate = 0.0f, AnimationMethod method = AnimationMethod.Cubic)
        {
            Assert.Throw(ratio != float.NaN, "Bad ratio");
            // A NaN ratio is drawn as an empty bar instead of reaching the lerp.
            if (float.IsNaN(ratio)) ratio = 0;

            if (animate == 0.0f)
            {
                _previousRatio = _currentRatio = _targetRatio = ratio;
            }
            else
            {
                // Asking again for the current target is ignored, so calling this every frame with
                // the same value does not restart the timer.
                if (_targetRatio == ratio)
                {
                    return;
                }

                _animationMethod = method;
                _animationTimer = 0;
                _animationDuration = animate;
                _previousRatio = _currentRatio;
                _targetRatio = ratio;
            }
        }

        /// <summary>
        /// Jumps to the target; since previous and current then equal the target, further ticks can
        /// only produce that same value.
        /// </summary>
        public void StopAnimation()
        {
            SetRatio(_targetRatio, 0.0f);
        }

        /// <summary>
        /// Draws the background first (left cap, tiled middle, right cap) and then the bar on top,
        /// all at this object's render priority.
        /// </summary>
        void RenderInner()
        {
            var renderer = Renderer.Singleton;

            var prevForeColor = renderer.ForcedTint;
            renderer.ForcedTint = ForcedTintColor;

            float renderPriority = GetRenderPriority();

            if (BackgroundVisible)
            {
                if (BackgroundLeftEnabled && !BackgroundLeftAnim.IsEmpty)
                {
                    _animatorBackgroundLeft.Render(renderPriority);
                }

                if (!BackgroundMiddleAnim.IsEmpty)
                {
                    // With a positive Width the middle frame is tiled. Example: a middle of 84 and
                    // a 20-pixel frame give full tiles at 0, 20, 40 and 60, then a 4-pixel piece
                    // at 80.
                    if (Width > 0)
                    {
                        Rectangle middleFrameRect = _animatorBackgroundMiddle.CurrentFrame.Rect;
                        Vector2 _middleBackgroundAnimPos;

                        // A zero-width frame is skipped, since it could never use up the remaining
                        // width.
                        if (middleFrameRect.Width > 0)
                        {
                            int left = _widthBackgroundMiddle;

                            while (left > middleFrameRect.Width)
                            {
                                _middleBackgroundAnimPos = _animatorBackgroundMiddle.Position2D + new Vector2(_widthBackgroundMiddle - left, 0);
                                _animatorBackgroundMiddle.Render(_middleBackgroundAnimPos, renderPriority);

                                left -= middleFrameRect.Width;
                            }

                            _middleBackgroundAnimPos = _animatorBackgroundMiddle.Position2D + new Vector2(_widthBackgroundMiddle - left, 0);
                            // The last piece is drawn at the given size, covering the rest of the
                            // middle without overrunning the right cap.
                            _animatorBackgroundMiddle.Render(_middleBackgroundAnimPos, renderPriority, new Vector2(left, middleFrameRect.Height));
                        }
                    }
                    else
                    {
                        _animatorBackgroundMiddle.Render(renderPriority);
                    }
                }

                if (BackgroundRightEnabled && !BackgroundRightAnim.IsEmpty)
                {
                    _animatorBackgroundRight.Render(renderPriority);
                }
            }

            if (BarVisible)
            {
                // Filled length for this frame. Example: a full bar of 92 at ratio 0.5 fills 46
                // pixels; left counts what has been drawn so far.
                float maxWidth = _barMaxWidth * _currentRatio;
                float left = 0;
                // Drawing starts at the left cap's X when that cap is drawn, otherwise at the
                // middle animator's X.
                float barLeftX = CurrentBarLeftEnabled && !BarLeftAnim.IsEmpty ? _animatorBarLeft.Position2D.X : _animatorBar.Position2D.X;
                float rightFrameWidth = CurrentBarRightEnabled && !BarRightAnim.IsEmpty ? _animatorBarRight.CurrentFrame.Rect.Width : 0;

                if (CurrentBarLeftEnabled && !BarLeftAnim.IsEmpty)
                {
                    _animatorBarLeft.Render(renderPriority);
                    left += _animatorBarLeft.CurrentFrame.Rect.Width;
                }

                // If the left cap alone reaches past the filled length, it is still drawn whole
                // and nothing else is.
                if (left > maxWidth) return;

                if (_animatorBar.Visible)
                {
                    Rectangle middleFrameRect = _animatorBar.CurrentFrame.Rect;

                    if (middleFrameRect.Width > 0)
                    {
                        // Whole tiles are drawn while the next one fits inside the filled length,
                        // stopping early once the space kept for the right piece is reached.
                        while (left + middleFrameRect.Width < maxWidth)
                        {
                            Vector2 barPos = new Vector2(barLeftX + left, _animatorBar.Position2D.Y);
                            _animatorBar.Render(barPos, renderPriority);
                            left += middleFrameRect.Width;

                            if (left >= (_barMaxWidth - rightFrameWidth))
                            {
                                break;
                            }
                        }

                        // Short of the right piece's space, a partial tile ends the fill and the
                        // method returns, with no right piece or tip. Example: fill 46, left cap
                        // 6, tile 16 gives tiles at 6 and 22, then an 8-pixel piece at 38.
                        if (left < (_barMaxWidth - rightFrameWidth))
                        {
                            Vector2 barPos = new Vector2(barLeftX + left, _animatorBar.Position2D.Y);
                            _animatorBar.Render(barPos, renderPriority, new Vector2(maxWidth - left, middleFrameRect.Height));
                            return;
                        }
                        else if (_currentRatio > 0 && !BarTipAnim.IsEmpty)
                        {
                            // Once the fill reaches the right piece's space, the tip is placed
                            // near the end of the middle span and drawn if the ratio is above
                            // zero.
                            _animatorBarTip.SetPosition(_animatorBar.Position2D + new Vector2(_widthBarMiddle - 1, 0));
                            _animatorBarTip.Render(renderPriority);
                        }
                    }
                }

                if (CurrentBarRightEnabled && !BarRightAnim.IsEmpty)
                {
                    Rectangle rightFrame = _animatorBarRight.CurrentFrame.Rect;
                    // The right piece shows only what is left of the filled length and is drawn at
                    // that width.
                    float remaining = maxWidth - left;

                    if (remaining > 0)
                    {
                        Vector2 size = ParisMath.WithX(ParisMath.Size(rightFrame), remaining);
                        _animatorBarRight.Render(renderPriority, size);
                    }
                }
            }
        }

        /// <summary>
        /// Draws only when Visible, with the gauge's own tint swapped into the renderer and the
        /// previous tint put back afterwards.
        /// </summary>
        public override void Render()
        {
            base.Render();
            Renderer r = Renderer.Singleton;

            if (Visible)
            {
                Color? prevForeColor = r.ForcedTint;
                r.ForcedTint = ForcedTintColor;
                RenderInner();
                r.ForcedTint = prevForeColor;
            }

            base.Render();
        }

        /// <summary>
        /// Reapplies palette, background visibility and clips every editor frame, so property edits
        /// show at once. A background clip is assigned only when its name differs from the
        /// configured ID, so an unchanged clip is left alone. Bar clips and layout are then
        /// refreshed.
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();

            _animatorBackgroundLeft.CurrentAnimationTextureID = Palette;
            _animatorBackgroundMiddle.CurrentAnimationTextureID = Palette;
            _animatorBackgroundRight.CurrentAnimationTextureID = Palette;
            _animatorBarLeft.CurrentAnimationTextureID = Palette;
            _animatorBar.CurrentAnimationTextureID = Palette;
            _animatorBarRight.CurrentAnimationTextureID = Palette;
            _animatorBarTip.CurrentAnimationTextureID = Palette;

            BackgroundVisible = BackgroundStartVisible;

            if (BackgroundLeftEnabled && !BackgroundLeftAnim.IsEmpty && _animatorBackgroundLeft.CurrentAnimationName != BackgroundLeftAnim.ID) _animatorBackgroundLeft.CurrentAnimationID = BackgroundLeftAnim.GetAnimID();
            if (!BackgroundMiddleAnim.IsEmpty && _animatorBackgroundMiddle.CurrentAnimationName != BackgroundMiddleAnim.ID) _animatorBackgroundMiddle.CurrentAnimationID = BackgroundMiddleAnim.GetAnimID();
            if (BackgroundRightEnabled && !BackgroundRightAnim.IsEmpty && _animatorBackgroundRight.CurrentAnimationName != BackgroundRightAnim.ID) _animatorBackgroundRight.CurrentAnimationID = BackgroundRightAnim.GetAnimID();

            UpdateBar();
            UpdatePositions();
        }
    }
}
