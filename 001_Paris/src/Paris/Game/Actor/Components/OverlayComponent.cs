/*
 * Keeps a second animation in step with its owning character. Each frame it ticks its own animator
 * only while the owner is visible, then copies the owner's flip and position (plus the owner's
 * animation offset). At render time it takes the owner's current animation texture ID and draws
 * just off the owner's render priority. The game-property setters forward to this animator.
 * TintedOverlayComponent adds a tinted flash effect that, while active, does the drawing in place
 * of the plain animator.
 */
using CalteRia;
using CalteRia.Context;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using Paris.Game.Effects;

namespace Paris.Game.Actor.Components
{
    public class OverlayComponent : CharacterComponent
    {
        /// <summary>
        /// This animator is separate from the owner's animator. Only subclasses can replace it.
        /// </summary>
        public AnimatedObject2d Animator { get; protected set; } = new AnimatedObject2d();

        /// <summary>
        /// When true, neither Render override draws anything.
        /// </summary>
        protected bool IsCustomRendered { get; set; }
        /// <summary>
        /// Sets the sign of the small priority offset in GetRenderPriority.
        /// </summary>
        public bool IsRenderedOver { get; set; }

        #region Construction and Destruction

        public OverlayComponent(string name, string animationSet, bool isCustomRendered = false) : base(name)
        {
            Animator.AnimationSetPath = animationSet;
            IsCustomRendered = isCustomRendered;
        }

        #endregion // Construction and Destruction

        #region Initializers
        public override void Init()
        {
            Animator.Init();
        }

        public override void Uninit()
        {
            Animator.Uninit();
        }

        public override void Reset()
        {
            // Stopping right after the reset leaves the overlay idle until Play is called.
            Animator.Reset();
            Animator.Stop();
        }

        public override void PostReset()
        {
        }

        public override void PreTick()
        {

        }

        public override void Tick(float deltaTime)
        {
            // While the owner is hidden the overlay's animation does not advance, so it resumes
            // from the same frame.
            if (Owner.Visible)
            {
                Animator.Tick(deltaTime);
            }
        }

        public override void PostTick(float deltaTime)
        {
            // Copied every frame so the overlay follows the owner's facing and sprite offset
            // rather than keeping stale values.
            Animator.HorizontalFlipped = Owner.HorizontalFlipped;
            Animator.SetPosition(Owner.Position + Owner.AnimationOffset);
        }

        protected float GetRenderPriority()
        {
            // For example, an owner priority of 5.0 gives 4.9999 when IsRenderedOver is true and
            // 5.0001 otherwise. The overlay always lands next to the owner in sort order.
            return Owner.GetRenderPriority() + (IsRenderedOver ? -0.0001f : 0.0001f);
        }

        public override void Render()
        {
            if (!IsCustomRendered && Visible)
            {
                // Re-read on each draw so the overlay uses whatever texture ID the owner's
                // animator currently has.
                Animator.CurrentAnimationTextureID = Owner.Animator.CurrentAnimationTextureID;
                Animator.Render(GetRenderPriority());
            }
        }


        #region Game Properties

        public override bool AnimationPaused { set => Animator.Paused = value; }
        public override float AnimationPlaySpeed { set => Animator.PlaySpeed = value; }
        public override float Scale { set => Animator.Scale = value; }
        /// <summary>
        /// Visibility lives on the animator, so Render's Visible check and this property read the
        /// same flag.
        /// </summary>
        public override bool Visible { get => Animator.Visible; set => Animator.Visible = value; }
        public override bool IsVisibleOnScreen { set => Animator.IsVisibleOnScreen = value; }

        #endregion // Game Properties


        #region Member methods
        public void Play(string animationName)
        {
            Animator.Play(animationName);
        }

        public void Stop()
        {
            Animator.Stop();
        }

        public void Resume()
        {
            Animator.Resume();
        }

        public override void LogDump()
        {
            Animator.LogDump(Name);
        }

        #endregion // Member methods
        #endregion // Initializers
    }

    public class TintedOverlayComponent : OverlayComponent
    {
        /// <summary>
        /// Created in the constructor and never reassigned here, so the other members can call it
        /// without a null check.
        /// </summary>
        protected TintedFlashFX _equipmentTintedFlashFX;

        public TintedOverlayComponent(string name, string animationSet, bool isCustomRendered = false) : base(name, animationSet, isCustomRendered)
        {
            _equipmentTintedFlashFX = new StandardTintedFlashFX();
        }

        public override void Init()
        {
            base.Init();
            // In editor mode the effect is neither initialized nor reset, but it is still
            // uninitialized and ticked.
            if (!ContextManager.Singleton.EditorMode)
            {
                _equipmentTintedFlashFX.Init();
            }
        }

        public override void Uninit()
        {
            base.Uninit();
            _equipmentTintedFlashFX.Uninit();
        }

        public override void Reset()
        {
            base.Reset();
            if (!ContextManager.Singleton.EditorMode)
            {
                _equipmentTintedFlashFX.Reset();
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            // The effect ticks even while the owner is hidden, unlike the base animator tick.
            _equipmentTintedFlashFX.Tick(deltaTime);
        }

        public override void Render()
        {
            if (!IsCustomRendered && Visible)
            {
                Animator.CurrentAnimationTextureID = Owner.Animator.CurrentAnimationTextureID;
                if (_equipmentTintedFlashFX.Active)
                {
                    // While active, the effect receives the animator and does the draw itself, so
                    // the animator is not also rendered plainly.
                    _equipmentTintedFlashFX.Render(Animator, GetRenderPriority());
                }
                else
                {
                    Animator.Render(GetRenderPriority());
                }
            }
        }

        /// <summary>
        /// Starts the tinted flash effect.
        /// </summary>
        /// <param name="animation">Tinted flash animation to use if different from current.</param>
        /// <param name="loopSetting">How the animation is played; once by default.</param>
        public void StartTintedFlashEffect(TintedFlashAnimation animation, TintedFlashFX.LoopType loopSetting = TintedFlashFX.LoopType.PlayOnce)
        {
            _equipmentTintedFlashFX.Start(animation, loopSetting);
        }

        public void SetTintedFlashEffectInterruptible(bool interruptible)
        {
            // Only forwards the flag. How it is honoured is up to the effect.
            _equipmentTintedFlashFX.Interruptible = interruptible;
        }

        public virtual void StopTintedFlashEffect()
        {
            _equipmentTintedFlashFX.Stop();
        }
    }
}
