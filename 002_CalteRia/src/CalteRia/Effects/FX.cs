/*
 * Drives a one-shot animated effect that ends when its animation finishes, when a randomly rolled
 * time limit runs out, or when focus is lost. Reset picks the start animation, clears the timer
 * and the dead flag, and rolls TimeLimit. Tick accumulates time and calls Stop once ShouldStop
 * holds. Stop marks the effect dead and, unless Persistent, clears Active; that setter hands
 * linked child effects over to this effect's own link target. In a connected session the host
 * holds authority and clients simulate it.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.GameObject;
using CalteRia.Scene;
using CalteRia.Context;
using CalteRia.System.Attributes;
using CalteRia.System.Networking;
using Paris;

namespace CalteRia.Effects
{
    public class FX : AnimatedGameObject
    {
        /// <summary>
        /// Set by Stop so that Tick stops counting time and does not call Stop again; only Reset
        /// clears it.
        /// </summary>
        protected bool _dead = false;
        protected AnimationID _startAnimation = new();
        /// <summary>
        /// This is the time accumulated by Tick since the last Reset, compared against TimeLimit.
        /// </summary>
        protected float _timer = 0;

        public FX() {
            DieOnAnimationFinish = true;
            DieOnTimeLimit = false;
            Persistent = false;
            ParallaxFactor = Vector2.One;
            Animator = new AnimatedObject2d();
        }

        public override bool Active {
            get => base.Active;
            set {
                base.Active = value;
                // Reactivating restarts the animation at frame 0 and unpauses it; deactivating
                // re-links children to this effect's link target.
                if (value == true) {
                    //Reset animation
                    Animator.CurrentFrameID = 0;
                    Paused = false;
                }
                else {
                    //Stop child fx - turn effect into non particle composed
                    HandleLinkedFXParticleCleanup();
                }
            }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class")]
        [Description("Dies when animation is done playing.")]
        public bool DieOnAnimationFinish { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class")]
        [Description("Dies when timer runs out.")]
        public bool DieOnTimeLimit { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class")]
        [Description("The minimum time limit for the FX to stay. TimeLimit is chosen randomly between Min & Max.")]
        public float TimeLimitMin { get; set; }
        
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class")]
        [Description("The maximum time limit for the FX to stay. TimeLimit is chosen randomly between Min & Max.")]
        public float TimeLimitMax { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class")]
        [Description("Never mark this FX inactive when it is stopped.")]
        public bool Persistent { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class")]
        [Description("Scales the amount that moving the camera position should affect the FX position. (1.0 = normal, 0.5 = half speed, 0 = static, 2.0 = twice as fast)")]
        public Vector2 ParallaxFactor { get; set; }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [Category("Class")]
        [Description("The animation to start this effect on.")]
        public AnimationID StartAnimation
        {
            get => _startAnimation;
            set
            {
                _startAnimation = value;
                // In editor mode the animator switches right away so the chosen animation is
                // visible; in play, Reset applies it instead.
                if (ContextManager.Singleton.EditorMode)
                {
                    Animator.CurrentAnimationID = _startAnimation.GetAnimID();
                }
                Paused = false;
            }
        }

        /// <summary>
        /// A value of -1 means no override, and Reset sets it to -1. Any value of 0 or more
        /// replaces the base render priority.
        /// </summary>
        public float PriorityOverride { get; set; }

        public virtual float TimeLimit { get; set; }
        protected virtual bool ShouldUpdateDefaultParallax => true;
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, each condition pairs with its own flag. For
        /// example, with DieOnTimeLimit true and TimeLimit 2, a timer of 2.01 stops the effect even
        /// while the animation is still playing.
        /// </summary>
        protected virtual bool ShouldStop =>
            (Animator.Finished && DieOnAnimationFinish) ||
            _timer >= TimeLimit && DieOnTimeLimit;

        public override bool ShouldRecord => false;

        public override NetworkRole Role {
            get {
                // When connected, the host is Authority and a client is SimulatedProxy. RemoteRole
                // below is the mirror of this. Offline, both fall back to the base roles.
                if (NetworkManagerBase.Singleton.IsConnected)
                    return NetworkManagerBase.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.SimulatedProxy;
                return base.Role;
            }
        }
        public override NetworkRole RemoteRole {
            get {
                if (NetworkManagerBase.Singleton.IsConnected)
                    return NetworkManagerBase.Singleton.IsHost ? NetworkRole.SimulatedProxy : NetworkRole.Authority;
                return base.RemoteRole;
            }
        }

        public override void Init()
        {
            base.Init();
            // Binds the start animation ID to this animator so that GetAnimID resolves against it.
            _startAnimation.Source = Animator;
        }

        /// <summary>
        /// Only runs when this effect has an active link target. Each active child copies this
        /// effect's link type, adds this effect's attachment offset to its own, and is re-attached
        /// to the same target at the position that target computes for it. Particle children also
        /// stop emitting. Afterwards the child list is cleared, including inactive or null entries
        /// that were not re-linked.
        /// </summary>
        void HandleLinkedFXParticleCleanup() {
            if (Link == null || !Link.Active)
                return;

            var children = Children;
            for (int i = children.Count - 1; i >= 0; i--) {
                var child = children[i];
                if (child != null && child.Active) {
                    child.LinkType = LinkType;

                    //accumulate offset
                    child.LinkAttachmentOffset += LinkAttachmentOffset;
                    child.Link = Link;
                    child.Position = Link.GetChildPosition(child);
                    child.ResetLinkPosition();
                    
                    if (child is ParticleFX pfx)
                        pfx.StopEmitters();
                }
            }
            children.Clear();
        }

        public override void Reset()
        {
            base.Reset();

            if (!ContextManager.Singleton.EditorMode) {
                // An empty start animation falls back to animation 0. This step is skipped in the
                // editor so the animation selected there is not overwritten.
                Animator.CurrentAnimationID = _startAnimation.IsEmpty ? 0 : _startAnimation.GetAnimID();
                Animator.CurrentFrameID = 0;
                Paused = false;
            }
            PriorityOverride = -1.0f;
            _timer = 0;
            _dead = false;
            // A new limit is rolled on every Reset, so copies of one effect class can last
            // different lengths of time.
            TimeLimit = ParisMath.GetRandom(TimeLimitMin, TimeLimitMax);
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (!_dead) {
                _timer += deltaTime;
                if (ShouldStop) {
                    // Stop sets the dead flag, so this fires at most once per Reset.
                    Stop();
                }
            }
        }

        public override void Render()
        {
            // The animator is offset by the camera position times one minus the factor. With a
            // factor of (0.5, 0.5) and the camera at (100, 40), it is drawn at Position + (50, 20,
            // 0). A factor of One skips this step, and so does the editor.
            if (ShouldUpdateDefaultParallax && ParallaxFactor != Vector2.One && Scene2d.Active.CurrentCamera != null && !ContextManager.Singleton.EditorMode) {
                Animator.SetPosition(Position + Scene2d.Active.CurrentCamera.Position * new Vector3((1.0f - ParallaxFactor.X), (1.0f - ParallaxFactor.Y), 0.0f));
            }
            base.Render();
        }

        public virtual void Stop() {
            _dead = true;
            //unless persistent, mark inactive
            if (!Persistent) {
                // A persistent effect stays active after stopping, but its timer no longer
                // advances.
                Active = false;
            }
        }

        public override void LoseFocus() {
            base.LoseFocus();

            //end effect on game end
            if (!Persistent) {
                // Only non-persistent effects are stopped here; persistent ones keep running.
                Stop();
            }
        }

        public override float GetRenderPriority() {
            return PriorityOverride >= 0 ? PriorityOverride : base.GetRenderPriority();
        }
    }
}
