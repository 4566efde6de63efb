/*
 * Draws a menu text with two animated arrows beside it and replays an arrow's animation when the
 * player pushes toward it. Both arrows share one animation set, loaded through ArrowsAnimPath,
 * while each picks its own animation by AnimationID. The IDs are pointed at the arrow objects in
 * Init and again whenever the set changes. Reset starts both animations, and the pressed handlers
 * restart only the arrow on the axis that IsHorizontal chooses. Tick advances both arrows every
 * frame, and Render draws them at the text position plus their offsets.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Animations;

namespace CalteRia.Menu.Control
{
    /// <summary>
    /// A text with an arrow on each side (left and right, or above and below when not
    /// IsHorizontal) that shows the value can be changed. Pressing a direction restarts the
    /// arrow on that side.
    /// </summary>
    public class SelectionTextArrowsControl : MenuTextControl
    {
        /// <summary>
        /// Both arrows are created with the control and never replaced; every method below handles
        /// them as a pair, one for each end of the axis.
        /// </summary>
        private readonly AnimatedObject2d _arrowLeftUp = new AnimatedObject2d();
        private readonly AnimatedObject2d _arrowRightDown = new AnimatedObject2d();

        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation set of both arrows.")]
        public string ArrowsAnimPath
        {
            // Reads the left arrow only; the setter keeps both arrows on the same set, so either
            // one gives the same answer.
            get { return _arrowLeftUp.AnimationSetPath; }
            set
            {
                _arrowLeftUp.AnimationSetPath = value;
                _arrowRightDown.AnimationSetPath = value;
                // Each arrow is initialised again after its path changes, and both AnimationIDs
                // are then pointed back at their arrows, the same steps Init takes.
                _arrowLeftUp.Init();
                _arrowRightDown.Init();
                ArrowLeftUpAnim.Source = _arrowLeftUp;
                ArrowRightDownAnim.Source = _arrowRightDown;
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation of the left (or upper) arrow.")]
        public AnimationID ArrowLeftUpAnim { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Animation of the right (or lower) arrow.")]
        public AnimationID ArrowRightDownAnim { get; set; } = new AnimationID();

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Position of the left (or upper) arrow from the text.")]
        public Vector2 ArrowLeftUpOffset { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Position of the right (or lower) arrow from the text.")]
        public Vector2 ArrowRightDownOffset { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category("Instance"), Description("Arrows on the left and right; otherwise above and below.")]
        public bool IsHorizontal { get; set; } = true;

        public override void Init()
        {
            base.Init();
            _arrowLeftUp.Init();
            _arrowRightDown.Init();
            // Set after base.Init and the arrows' own Init, so each AnimationID refers to its own
            // arrow from the start.
            ArrowLeftUpAnim.Source = _arrowLeftUp;
            ArrowRightDownAnim.Source = _arrowRightDown;
        }

        public override void Reset()
        {
            base.Reset();
            PlayArrow(_arrowLeftUp, ArrowLeftUpAnim);
            PlayArrow(_arrowRightDown, ArrowRightDownAnim);
        }

        /// <summary>
        /// An empty AnimationID leaves the arrow as it is instead of asking it to play nothing.
        /// </summary>
        private static void PlayArrow(AnimatedObject2d arrow, AnimationID anim)
        {
            if (!anim.IsEmpty)
            {
                arrow.Play(anim.ID);
            }
        }

        public override void PressedLeft()
        {
            base.PressedLeft();
            // Only presses along the arrows' axis animate: with IsHorizontal false, left and right
            // still reach the base handlers but no arrow restarts.
            if (IsHorizontal) PlayArrow(_arrowLeftUp, ArrowLeftUpAnim);
        }

        public override void PressedRight()
        {
            base.PressedRight();
            if (IsHorizontal) PlayArrow(_arrowRightDown, ArrowRightDownAnim);
        }

        public override void PressedUp()
        {
            base.PressedUp();
            if (!IsHorizontal) PlayArrow(_arrowLeftUp, ArrowLeftUpAnim);
        }

        public override void PressedDown()
        {
            base.PressedDown();
            if (!IsHorizontal) PlayArrow(_arrowRightDown, ArrowRightDownAnim);
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            _arrowLeftUp.Tick(deltaTime);
            _arrowRightDown.Tick(deltaTime);
        }

        public override void Render()
        {
            base.Render();
            // The arrows follow Visible, while base.Render has already run; each sits at the text
            // position plus its own offset, at the text's render priority.
            if (!Visible)
                return;
            _arrowLeftUp.Render(Position2D + ArrowLeftUpOffset, GetRenderPriority());
            _arrowRightDown.Render(Position2D + ArrowRightDownOffset, GetRenderPriority());
        }
    }
}
