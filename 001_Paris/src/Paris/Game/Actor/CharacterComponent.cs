/*
 * Base class for per-character components. Every lifecycle hook is an empty virtual (Init, Reset,
 * PostReset, the three tick stages, Render and LogDump), so a subclass overrides only the stages
 * it needs. The animation, scale and visibility properties are write-only no-ops here, and Visible
 * reads false unless it is overridden.
 */
using CalteRia;

namespace Paris.Game.Actor
{
    public abstract class CharacterComponent
    {
        /// <summary>
        /// Not set by the constructor, so a component has no owner until something assigns one
        /// internally.
        /// </summary>
        internal Character Owner { get; set; }

        public string Name { get; internal set; }

        public CharacterComponent(string name)
        {
            Name = name;
        }

        public virtual void Init()
        {
        }

        public virtual void Uninit()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void PostReset()
        {
        }

        public virtual void PreTick()
        {
        }

        public virtual void Tick(float deltaTime)
        {
        }

        public virtual void PostTick(float deltaTime)
        {
        }

        public virtual void Render()
        {
        }

        public virtual bool AnimationPaused
        {
            set { }
        }

        public virtual float AnimationPlaySpeed
        {
            set { }
        }

        public virtual float Scale
        {
            set { }
        }

        public virtual bool Visible
        {
            get { return false; }
            set { }
        }

        public virtual bool IsVisibleOnScreen
        {
            set { }
        }

        public virtual void LogDump()
        {
        }
    }
}
