/*
 * Times a colour flash on an animated sprite and draws the sprite through a tint shader. Supplying
 * the shader is left to subclasses, which Render calls through BeginRender. A flash is started
 * either from a TintedFlashAnimation, a list of colours each shown for Delay seconds, or from one
 * colour with an optional blink interval. Tick advances the timer and ends PlayOnce flashes.
 * GetCurrentShaderParameters turns the timer into the colour to show now. Render must run each
 * frame after Tick.
 */
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;

namespace Paris.Game.Effects
{
    public abstract class TintedFlashFX
    {
        public enum LoopType
        {
            PlayOnce,
            HoldOnLastFrame,
            Loop
        }

        protected TintedFlashAnimation _animation = null;

        protected bool _active = false;
        protected Color? _color = null;
        protected TintedFlashMode _colorFlashMode;

        protected float _timer = 0;
        protected float _duration;
        protected float _flashInterval;
        protected float _flashIntervalTimeVisible;

        public bool Active { get { return _active; } }
        public bool HasElapsed { get { return _timer >= _duration; } }
        /// <summary>
        /// An auto-property that starts false, so Start is ignored until Stop, Reset or the caller
        /// sets it to true.
        /// </summary>
        public bool Interruptible { get; set; }

        public float Timer { get { return _timer; } }
        public float Duration { get { return _duration; } }
        public LoopType LoopSetting { get; set; }
        public TintedFlashAnimation Animation { get { return _animation; } }

        public Color? FlashColor { get { return _color; } }
        public TintedFlashMode FlashColorMode { get { return _colorFlashMode; } }
        public float FlashColorInterval { get { return _flashInterval; } }
        public float FlashColorIntervalTimeVisible { get { return _flashIntervalTimeVisible; } }


        public abstract void Init();
        public abstract void Uninit();

        public void Reset()
        {
            Stop();
        }

        /// <summary>
        /// For Loop the duration is 0, which makes colour selection wrap around. Otherwise the
        /// duration is Delay times the colour count: 0.1 s and 5 colours give 0.5 s.
        /// </summary>
        public void Start(TintedFlashAnimation animation, LoopType loopSetting = LoopType.PlayOnce)
        {
            if (!Interruptible)
            {
                return;
            }

            _active = true;
            _animation = animation;
            _color = null;
            _timer = 0;
            LoopSetting = loopSetting;
            _duration = (LoopSetting == LoopType.Loop) ? 0 : _animation.Delay * _animation.Colors.Length;
        }

        /// <summary>
        /// A positive duration gives PlayOnce, while null or 0 loops forever. The visible part of
        /// each blink defaults to half the interval, so an interval of 0.2 s shows the colour for
        /// 0.1 s of every cycle.
        /// </summary>
        public void Start(TintedFlashMode mode, Color color, float? duration = null, float? interval = null, float? intervalTimeVisible = null)
        {
            if (!Interruptible)
            {
                return;
            }

            _active = true;
            _animation = null;
            _color = color;
            _colorFlashMode = mode;
            _timer = 0;
            LoopSetting = (duration != null && duration > 0) ? LoopType.PlayOnce : LoopType.Loop;
            _duration = duration ?? 0;
            _flashInterval = interval ?? 0f;
            _flashIntervalTimeVisible = intervalTimeVisible ?? (_flashInterval / 2f);
        }

        /// <summary>
        /// Sets Interruptible back to true, so a flash started after this call is never blocked.
        /// </summary>
        public void Stop()
        {
            Interruptible = true;
            _active = false;
            _animation = null;
            _color = null;
            _timer = 0;
        }

        public void Tick(float deltaTime)
        {
            if (_active)
            {
                // HasElapsed is checked before the timer is added to, so a PlayOnce flash ends on
                // the first tick after its time runs out. HoldOnLastFrame and Loop never stop
                // here; only Stop or Reset ends them.
                if (LoopSetting == LoopType.PlayOnce && HasElapsed)
                {
                    Stop();
                    return;
                }

                _timer += deltaTime;
            }
        }

        public void GetCurrentShaderParameters(out Color? color, out TintedFlashMode mode)
        {
            color = null;
            mode = TintedFlashMode.Flash;

            // An animation takes precedence over a single colour; Start always clears whichever of
            // the two it does not use.
            if (_animation != null)
            {
                int colorIndex = 0;
                // A positive duration clamps to the last colour, which holds it. With Delay 0.1 s,
                // 4 colours and a timer of 0.55 s, the step 5 clamps to index 3, while the looping
                // branch wraps it to 5 % 4 = 1.
                if (_duration > 0)
                {
                    colorIndex = global::Paris.ParisMath.Clamp((int)(_timer / _animation.Delay), 0, _animation.Colors.Length - 1);
                }
                else
                {
                    colorIndex = (int)(_timer / _animation.Delay) % _animation.Colors.Length;
                }

                color = _animation.Colors[colorIndex];
                mode = _animation.Mode;
                return;
            }

            if (_color != null)
            {
                // An interval of 0 means always visible. Otherwise the colour shows only at the
                // start of each cycle: with interval 0.2 and visible 0.1, a timer of 0.25 gives
                // 0.05 and shows the colour, while 0.33 gives 0.13 and hides it.
                if (_flashInterval == 0 || _timer % _flashInterval < _flashIntervalTimeVisible)
                {
                    color = _color;
                    mode = _colorFlashMode;

                    return;
                }
            }
        }

        public void EndRender(bool shaderUsed)
        {
            if (shaderUsed)
            {
                Renderer.Singleton.Pop();
            }
        }

        public abstract bool BeginRender(AnimatedObject2d anim);

        public void Render(AnimatedObject2d anim, float priority)
        {
            if (ContextManager.Singleton.EditorMode)
                return;

            var shaderUsed = BeginRender(anim);

            if (shaderUsed)
            {
                // The animation's own palette shader is turned off for this draw and set back to
                // true afterwards, not to its earlier value. The sprite is drawn in white so that
                // only the flash shader colours it.
                anim.AnimationData.IsShaderPaletteEnabled = false;
                anim.Render(anim.Position2D, priority, anim.CurrentAnimationID, anim.CurrentFrameID, anim.CurrentAnimationTextureID, anim.HorizontalFlipped, anim.VerticalFlipped, Color.White);
                anim.AnimationData.IsShaderPaletteEnabled = true;
            }

            // Pops only if BeginRender pushed, which keeps the renderer's shader stack balanced.
            EndRender(shaderUsed);
        }
    }
}
