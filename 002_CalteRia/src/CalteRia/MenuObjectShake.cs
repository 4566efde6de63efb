/*
 * Shakes a MenuObject sideways through its RenderOffset. StartShake sets the duration, amplitude
 * and frequency. Tick must then be called each frame to swap the offset between +amplitude and
 * -amplitude every half cycle. The offset goes back to zero when the time runs out or StopShake is
 * called.
 */
using Microsoft.Xna.Framework;

namespace CalteRia
{
    public class MenuObjectShake
    {
        public bool IsShaking { get => _timer > 0.0f; }
        private float _timer = 0.0f;
        private float _amplitude = 0.0f;
        private float _halfCycleLength = 0.0f;
        private float _halfCycleTimer = 0.0f;
        private float _dir = 0.0f;
        private MenuObject _owner = null;

        public MenuObjectShake(MenuObject owner)
        {
            _owner = owner;
        }

        public void Reset()
        {
            StopShake();
            _dir = 0.0f;
        }

        public void StartShake(float duration, float frequency, float amplitude)
        {
            _timer = duration;
            _amplitude = amplitude;
            // Half of one period: a frequency of 10 gives 0.05 s per side. A frequency of zero or
            // below gives 0, which flips the direction on every tick.
            _halfCycleLength = frequency > 0 ? 1.0f / frequency * 0.5f : 0.0f;
            _halfCycleTimer = 0.0f;
            _dir = 1.0f;
            _owner.RenderOffset = Vector2.Zero;
        }

        public void Tick(float deltaTime)
        {
            if (IsShaking)
            {
                _timer -= deltaTime;
                if (_timer > 0)
                {
                    _owner.RenderOffset = Vector2.UnitX * _amplitude * _dir;
                    _halfCycleTimer += deltaTime;
                    if (_halfCycleTimer >= _halfCycleLength)
                    {
                        _dir = -_dir;
                        _halfCycleTimer -= _halfCycleLength;
                    }
                }
                else
                {
                    StopShake();
                }
            }
        }

        public void StopShake()
        {
            _timer = 0.0f;
            _owner.RenderOffset = Vector2.Zero;
        }
    }
}
