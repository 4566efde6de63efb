/*
 * Makes a trigger visible and animated by pairing it with one AnimatedObject2d and forwarding
 * state to it. Position and on-screen visibility are copied to the animator whenever they are set.
 * Init, Tick, Render and Reset call the base trigger first and then the animator, while Uninit
 * runs in the reverse order. The current animation frame also supplies the selection and
 * visibility rectangles and the anchor points.
 */
using Microsoft.Xna.Framework;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CalteRia.Gameplay {
    public class AnimatedTrigger : Trigger, IAnimatedGameObject {

        /// <summary>
        /// Created with the trigger and never reassigned in this class, so Animator is always set
        /// here.
        /// </summary>
        AnimatedObject2d _animatedObject = new AnimatedObject2d();
        [XmlIgnore]
        public AnimatedObject2d Animator => _animatedObject;

        [XmlIgnore]
        public override bool IsFacingRight => !Animator.HorizontalFlipped;

        #region Properties

        /// <summary>
        /// Only the path string is stored; setting it forwards to the animator's AnimationSetPath,
        /// and the animator itself is excluded from XML.
        /// </summary>
        [Category("Class")]
        [Description("Animation Set"), AnimationPath, GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        public string AnimationSet {
            get {
                return _animatedObject.AnimationSetPath;
            }
            set {
                _animatedObject.AnimationSetPath = value;
            }
        }

        #endregion

        public override Vector3 Position {
            get => base.Position;
            set {
                base.Position = value;
                Animator.SetPosition(value);
            }
        }

        public override bool IsVisibleOnScreen {
            get => base.IsVisibleOnScreen; protected set {
                base.IsVisibleOnScreen = value;
                Animator.IsVisibleOnScreen = value;
            }
        }

        public override void Init() {
            base.Init();
            Animator.Init();
        }

        public override void Uninit() {
            Animator.Uninit();
            base.Uninit();
        }

        public override void Reset() {
            base.Reset();
            Animator.Reset();
            // Re-sends the trigger's position after the animator's reset so the drawing stays
            // where the trigger is.
            Animator.SetPosition(Position);
        }

        public override void Tick(float deltaTime) {
            base.Tick(deltaTime);
            Animator.Tick(deltaTime);
        }

        public override void Render() {
            base.Render();
            Animator.Render(GetRenderPriority());
        }

        public override Rectangle GetSelectionZone() {
            Rectangle rect = Animator.GetCurrentFrameRect(true);
            // A frame 2 pixels wide or narrower becomes a 10 by 10 box at the same top-left
            // corner, so it can still be selected.
            if (rect.Width <= 2) {
                rect.Width = 10;
                rect.Height = 10;
            }
            return rect;
        }

        public override Rectangle GetVisibilityZone() {
            return Animator.GetCurrentFrameRect(true);
        }

        public override Vector2 GetAnchorPoint(int index) {
            Vector2 res = Vector2.Zero;
            if (Animator != null) {
                res = Animator.GetAnchorPoint(index, true);
            }
            // Vector2.Zero from the animator is read as no anchor, so an anchor lying exactly at
            // the origin also falls back to the base trigger's point.
            return res != Vector2.Zero ? res : base.GetAnchorPoint(index);
        }

        /// <summary>
        /// By default, effects spawn at the trigger's own position; subclasses may override both
        /// spawn methods.
        /// </summary>
        public virtual Vector3 GetSpawnFXPosition(AnimatedObject2d childAnimator) {
            return Position;
        }

        public virtual int GetSpawnFXLinkType(AnimatedObject2d childAnimator) { 
            return 0;
        }
    }
}
