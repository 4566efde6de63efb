/*
 * Fades the alpha of a tint color between a start and an end byte over a duration with a cubic
 * ease-in, and passes that color to an animated object's render call. Start arms a fade. Tick
 * advances the timer and writes the eased alpha into the color. Stop and Reset clear the color to
 * transparent with step 1, so the next Start is accepted. Tick has to run between Start and Render
 * for the tint to change.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Animations;
using Paris.System.Helper;
using Paris;

namespace CalteRia.Effects 
{
    public class ColorFX
    {
        private Color _color;
        private float _step;
        private float _timer;
        private float _duration;
        private byte _alphaStart;
        private byte _alphaEnd;
        private bool _interruptible;

        public ColorFX() {}

        public Color Color => _color;
        public float Step => _step;
        public float Timer => _timer;
        public float Duration => _duration;
        public byte AlphaStart => _alphaStart;
        public byte AlphaEnd => _alphaEnd;
        public bool Interuptible => _interruptible;
        /// <summary>
        /// After Stop the duration is 0, so this is false even though step is also at 1.
        /// </summary>
        public bool Active => Duration > 0 && Step < 1;

        public void Init() {}

        public void Reset() {
            Stop();
        }

        public bool Start(Color color, int alphaStart, int alphaEnd, float duration, bool interuptible) {
            // A new fade is accepted only once the current one has reached step 1 or was started
            // as interruptible. A freshly constructed instance has step 0 and interruptible false,
            // so Start returns false until Reset or Stop has run.
            if (_step >= 1.0f || _interruptible) {
                _color = ColorHelper.WithAlphaByte(color, alphaStart);
                _step = 0;
                _timer = 0;
                _alphaStart = (byte) ParisMath.Clamp(alphaStart, 0, 255);
                _alphaEnd = (byte) ParisMath.Clamp(alphaEnd, 0, 255);
                _duration = duration;
                _interruptible = interuptible;
                return true;
            }
            return false;
        }

        public void Stop() {
            _color = Color.Transparent;
            _step = 1.0f;
            _timer = 0;
            _duration = 0;
            _alphaStart = 0;
            _alphaEnd = 0;
            _interruptible = true;
        }

        public void Tick(float deltaTime) {
            if (_duration > 0 && _step < 1.0f) {
                _timer += deltaTime;
                // The step is elapsed time over duration, so 0.25 s into a 1 s fade gives 0.25.
                _step = ParisMath.Clamp(_timer / _duration);

                // The alpha is eased between AlphaStart and AlphaEnd by Step on a cubic curve, and
                // only the A channel of the stored color is replaced.
                float colorAlpha = (float) Easing.EaseIn(AlphaStart, AlphaEnd, Step, EasingType.Cubic);
                _color.A = (byte) colorAlpha;
            }
            else {
                // Outside a running fade the tint is forced transparent on every tick.
                _color = Color.Transparent;
            }
        }

        public void Render(AnimatedObject2d anim, int textureID, float priority) {
            // The animation's current animation and frame are drawn with the given texture and the
            // current tint, whether or not a fade is active.
            anim.Render(priority, anim.CurrentAnimationID, anim.CurrentFrameID, textureID, _color);
        }
    }
}
