/*
 * An elliptical ground area that spins characters standing on it. Each tick it sets a sideways
 * push speed on every active, grounded enemy and player whose position lies inside its bounding
 * rectangle. The push is tangent to the ellipse at the character's position, and its size grows
 * with the distance from the centre. A separate animator plays the ground animation, and Init,
 * Reset, Uninit and Tick all pass through to it. The bounding rectangle of the ellipse is used as
 * the selection zone, the visibility zone and the area test. Render draws the ellipse and four
 * spokes turning with the accumulated angle.
 */
using Newtonsoft.Json;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.GameObject;
using Paris.Game.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Context;
using Paris.System;
using CalteRia.System;

namespace Paris.Game.Actor
{
    public class SpinningGround : GameObject2d
    {
        protected const string CATEGORY_CLASS_SPINNINGGROUND = DefaultCategories.CLASS + " - Spinning Ground";

        /// <summary>
        /// This animator is also exposed through the private Animator property, which AnimationSet
        /// reads.
        /// </summary>
        protected AnimatedObject2d _groundAnimator = new AnimatedObject2d();
        protected AnimationID _groundAnimation = new AnimationID();
        protected Rectangle _visibilityZone;

        /// <summary>
        /// The angle in radians, increased by Speed times deltaTime each tick and zeroed on Reset.
        /// Only Render uses it.
        /// </summary>
        protected float _progress;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class), AnimationPath]
        [Category(CATEGORY_CLASS_SPINNINGGROUND), Description("Animation Set")]
        public virtual string AnimationSet
        {
            // Reads the path back from the ground animator that the setter writes to. In the
            // editor, the setter also reloads that animator at once.
            get => Animator == null ? string.Empty : Animator.AnimationSetPath;
            set
            {
                _groundAnimator.AnimationSetPath = value;
                if (ContextManager.Singleton.EditorMode)
                    _groundAnimator.Init();
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category(CATEGORY_CLASS_SPINNINGGROUND), Description("")]
        public AnimationID GroundAnimation
        {
            get => _groundAnimation;
            set
            {
                _groundAnimation = value;

                if (ContextManager.Singleton.EditorMode)
                    _groundAnimator.CurrentAnimationID = _groundAnimation.GetAnimID();
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(DefaultCategories.INSTANCE), Description("In radians per second; full rotation is 6.283 radians.")]
        public float Speed { get; set; } = 3.1416f;

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(DefaultCategories.INSTANCE), Description("")]
        public Vector2 Radius { get; set; } = new Vector2(113, 80);

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
        [Category(DefaultCategories.INSTANCE), Description("Clockwise or counter-clockwise")]
        public bool MoveClockwise { get; set; } = true;

        public override Vector3 Position { get => base.Position;
            set
            {
                base.Position = value;
                // The zone follows every move, not only moves made in the editor.
                ComputeVisibilityZone();
            }
        }

        public override bool IsVisibleOnScreen
        {
            get => base.IsVisibleOnScreen;
            protected set
            {
                base.IsVisibleOnScreen = value;
                // Visibility is mirrored onto the ground animator.
                Animator.IsVisibleOnScreen = value;
            }
        }

        private AnimatedObject2d Animator => _groundAnimator;

        public override void Init()
        {
            base.Init();
            _groundAnimator.AnimationSetPath = AnimationSet;
            _groundAnimator.Init();
            // The animation ID is bound to this animator so GetAnimID can resolve it.
            _groundAnimation.Source = Animator;
            ComputeVisibilityZone();
        }

        public override void Uninit()
        {
            _groundAnimator.Uninit();
            base.Uninit();
        }

        public override void Reset()
        {
            base.Reset();
            _groundAnimator.Reset();
            _groundAnimator.CurrentAnimationID = GroundAnimation.GetAnimID();
            ComputeVisibilityZone();
            _progress = 0;
        }

        public override void LoseFocus()
        {
            base.LoseFocus();
            // Losing focus fully resets the object, including the spoke angle.
            Reset();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            Animator.Tick(deltaTime);

            _progress += deltaTime * Speed;

            // The list is rebuilt every tick, with all enemies first and then every player.
            var enemies = new List<Character>();
            foreach (Enemy enemy in Scene.GetGameObjectsOfType<Enemy>())
                enemies.Add((Enemy)enemy);

            foreach (IPlayer pl in Scene.Players.Values)
            {
                var player = (Player)pl;
                enemies.Add(player);
            }

            foreach (var enemy in enemies)
            {
                // Only the bounding rectangle is tested, so characters in its corners outside the
                // ellipse are pushed as well.
                if (enemy.Active && enemy.OnGround && ParisMath.Contains(_visibilityZone, enemy.Position))
                {
                    // First thing: truncate the height of the entity, so we get a perfect ellipse to check against.
                    var posEnToSp = ParisMath.ToVector2(enemy.Position - Position);
                    // Scaling Y by X/Y turns the ellipse into a circle of radius Radius.X. With
                    // the default (113,80) the factor is 1.4125, so an offset of (0,40) becomes
                    // (0,56.5).
                    float scaleFact = Radius.X / Radius.Y;
                    var truncatedPosEnToSp = ParisMath.WithY(posEnToSp, posEnToSp.Y * scaleFact);

                    // Second thing, get the correct speed direction. We need to know the speed transfer and the angle.
                    var oldMag = truncatedPosEnToSp.Length(); //sqrt( Y^2 + X^2 )
                    float angle = ParisMath.Angle(truncatedPosEnToSp); //atan( Y / X )
                    // oldMag/cos(angle) is where the line through the point, perpendicular to its
                    // radius, crosses the X axis. For the point (30,40): r is 50, cos is 0.6, so
                    // the crossing is at 83.33. The vector (53.33,-40) normalises to (0.8,-0.6),
                    // which is perpendicular to (30,40) and is therefore the tangent.
                    float biggestAxisInThisAngle = 1.0f / ((float)Math.Cos(angle) / oldMag);

                    var target = new Vector2(biggestAxisInThisAngle, 0) - truncatedPosEnToSp;
                    target.Normalize();

                    // The tangent construction flips direction from one quadrant to the next. This
                    // sign alternates per quarter turn to keep the rotation consistent. The
                    // direction depends on the quadrant, on the sign of Speed and on MoveClockwise.
                    int flagClockwise = ((int)(angle / MathHelper.PiOver2) % 2 == 0) ? -1 : 1;
                    flagClockwise *= MoveClockwise ? 1 : -1;
                    // Linear speed is radius times angular speed. With a radius of 50 and a Speed
                    // of π, that is about 157 before the sign is applied.
                    float a = oldMag * Speed * flagClockwise;

                    var speed = target * a;
                    // Dividing Y by the factor maps the push from circle space back onto the
                    // ellipse.
                    speed = ParisMath.WithY(speed, speed.Y / scaleFact);

                    // While a character stays inside, this overwrites its passive speed on every
                    // tick.
                    enemy.BodyComponent.PlayfieldPassiveSpeed = ParisMath.ToVector3(speed);
                }
            }
        }

        public override Rectangle GetSelectionZone()
        {
            return _visibilityZone;
        }

        public override void Render()
        {
            base.Render();
            Vector2 relativePos = ParisMath.To2D(Position);
            var color = Color.Yellow;
            var radius = new Vector2(Radius.X, Radius.Y);
            Renderer.Singleton.DrawFullEllipse(relativePos, radius, color, this.GetRenderPriority());

            // The first spoke's angle is the accumulated progress, negated when turning
            // counter-clockwise. The next three follow at quarter-turn steps.
            var angle = _progress * (MoveClockwise ? 1 : -1);
            var endPos = new Vector2(radius.X * (float)Math.Cos(angle), radius.Y * (float)Math.Sin(angle)) + relativePos;
            Renderer.Singleton.DrawLine(relativePos, endPos, Color.Orange, this.GetRenderPriority());

            angle += MathHelper.PiOver2;
            endPos = new Vector2(radius.X * (float)Math.Cos(angle), radius.Y * (float)Math.Sin(angle)) + relativePos;
            Renderer.Singleton.DrawLine(relativePos, endPos, Color.Orange, this.GetRenderPriority());

            angle += MathHelper.PiOver2;
            endPos = new Vector2(radius.X * (float)Math.Cos(angle), radius.Y * (float)Math.Sin(angle)) + relativePos;
            Renderer.Singleton.DrawLine(relativePos, endPos, Color.Orange, this.GetRenderPriority());

            angle += MathHelper.PiOver2;
            endPos = new Vector2(radius.X * (float)Math.Cos(angle), radius.Y * (float)Math.Sin(angle)) + relativePos;
            Renderer.Singleton.DrawLine(relativePos, endPos, Color.Orange, this.GetRenderPriority());
        }

        protected void ComputeVisibilityZone()
        {
            _visibilityZone = Rectangle.Empty;

            // The defaults give (-113,-80,226,160), which is then moved to the position. The casts
            // drop any fractional part of the radius.
            _visibilityZone = new Rectangle(
                (int)-Radius.X, (int)-Radius.Y,
                (int)Radius.X * 2, (int)Radius.Y * 2);
            _visibilityZone.Offset(ParisMath.To2D(Position).ToPoint());
        }

        public override Rectangle GetVisibilityZone()
        {
            return _visibilityZone;
        }
    }
}
