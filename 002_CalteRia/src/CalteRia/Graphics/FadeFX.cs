using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Graphics.Shaders;
using System;
using Paris;

namespace CalteRia.Graphics
{
    /// <summary>
    /// Does the actual trickery
    /// </summary>
    public abstract class FadeFX
    {
        #region State

        /// <summary>
        /// Intensity runs from 0 when FadedIn to 1 when FadedOut. FadingOut raises it and FadingIn
        /// lowers it.
        /// </summary>
        FadeState _fadeState = FadeState.FadedIn;
        public FadeState Fadestate
        {
            get { return _fadeState; }
            private set
            {
                _fadeState = value;
                // Every assignment through the setter raises the changed flag, even when the value
                // is the same.
                _fadeStateChanged = true;
            }
        }

        protected float _duration = 0;
        protected float _timer = 0;
        protected Color _color = Color.Black;

        bool _fadeStateChanged = false;

        /// <summary>
        /// Fadestate changed during the last tick?
        /// </summary>
        public bool FadeStateChanged => _fadeStateChanged;

        public bool IsFading { get { return Fadestate != FadeState.FadedIn && Fadestate != FadeState.FadedOut; } }

        /// <summary>
        /// Get the fade progress
        /// </summary>
        public float Progress => _duration != 0 ? ParisMath.Clamp(_timer / _duration, 0f, 1f) : 0f;

        /// <summary>
        /// Get the current intensity
        /// </summary>
        public float CurrentFadeIntensity
        {
            get
            {
                // A forced value overrides the state until it is set to null or Reset is called.
                if (ForceFadeIntensity != null)
                    return ForceFadeIntensity.Value;
                else
                {
                    switch (Fadestate)
                    {
                        case FadeState.FadedOut:
                            return 1f;
                        case FadeState.FadingOut:
                            // Progress falls from 1 to 0, so the intensity rises from 0 to 1
                            // during a fade out.
                            return 1 - Progress;
                        case FadeState.FadingIn:
                            return Progress;
                        case FadeState.FadedIn:
                            return 0f;
                    }

                    return 0;
                }
            }
        }

        public float? ForceFadeIntensity { get; set; }

        /// <summary>
        /// Reset the FadeFX to the default values (faded in)
        /// </summary>
        public virtual void Reset()
        {
            // Writing the field directly keeps FadeStateChanged false after a reset.
            _fadeState = FadeState.FadedIn;
            _duration = 0f;
            _timer = 0f;
            _color = Color.Black;
            _fadeStateChanged = false;
            ForceFadeIntensity = null;
        }
        #endregion

        public virtual void Tick(float deltaTime)
        {
            // The flag is cleared first, so it reports only changes made by this Tick or by a
            // Start/StopFade call after it.
            _fadeStateChanged = false;

            if (Fadestate == FadeState.FadingIn || Fadestate == FadeState.FadingOut)
            {
                // Advance the timer by deltatime
                _timer -= deltaTime;
                // Any overshoot is dropped. The timer may end up negative, but Progress clamps it.
                if (_timer <= 0)
                // End of the line
                {
                    Fadestate = Fadestate == FadeState.FadingIn ? FadeState.FadedIn : FadeState.FadedOut;
                }
            }
        }

        /// <summary>
        /// Update the given shader data with the appropriate parameters
        /// </summary>
        /// <param name="shaderData"></param>
        public virtual void UpdateShaderData(IShaderData shaderData)
        {
        }

        /// <summary>
        /// Rendering callback : drawboxes n' stuff
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public virtual void Render(Vector2 start, Vector2 end)
        {

        }

        /// <summary>
        /// Sets the FadeFX state to the appropriate fade out state.
        /// </summary>
        /// <param name="duration">Length of the Fade Delta.</param>
        public void StartFade(float duration)
        {
            StartFade(duration, Color.Black);
        }

        /// <summary>
        /// Sets the FadeFX state to the appropriate fade out state.
        /// </summary>
        /// <param name="duration">Length of the Fade Delta.</param>
        /// <param name="color">Color to use</param>
        public virtual void StartFade(float duration, Color color)
        {
            // A zero or negative duration jumps straight to FadedOut and keeps the previous
            // _duration.
            if (duration > 0)
            {
                _duration = duration;
                _timer = duration;
                Fadestate = FadeState.FadingOut;
            }
            else
            {
                _fadeStateChanged = true;
                Fadestate = FadeState.FadedOut;
            }

            _color = color;
        }

        /// <summary>
        /// Sets the FadeFX state to the appropriate fade in state.
        /// </summary>
        public void StopFade()
        {
            // This reuses the last duration, typically the one given to StartFade. After Reset it
            // is 0, so the fade in is instant.
            StopFade(_duration);
        }

        /// <summary>
        /// Sets the FadeFX state to the appropriate fade in state.
        /// </summary>
        /// <param name="duration">Length of the Fade Delta.</param>
        public virtual void StopFade(float duration)
        {
            // In editor mode the fade in is always instant.
            if (duration > 0 && !ContextManager.Singleton.EditorMode)
            {
                Fadestate = FadeState.FadingIn;
                _duration = duration;
                _timer = duration;
            }
            else
            {
                _fadeStateChanged = true;
                Fadestate = FadeState.FadedIn;
            }
        }

        /// <summary>
        /// Sets the FadeFX state to the appropriate fade in state.
        /// </summary>
        /// <param name="duration">Length of the Fade Delta.</param>
        /// <param name="color">Color to use</param>
        public virtual void StopFade(float duration, Color color)
        {
            StopFade(duration);
            _color = color;
        }
    }
}
