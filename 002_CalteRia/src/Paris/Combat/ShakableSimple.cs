using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Physic;
using Syriren.Combat;

namespace Paris.Combat
{
    /// <summary>
    /// Provides simple shake functionnality.
    /// </summary>
    public class ShakableSimple : IShakable
    {
        private float _timer = 0.0f;
        private float _amplitude = 0.0f;
        private float _halfCycleLength = 0.0f; // in seconds
        private float _halfCycleTimer = 0.0f;
        private float _dir = 0f;
        private AnimatedGameObject _owner = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShakableSimple"/> class.
        /// </summary>
        public ShakableSimple()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the game object is shaking.
        /// </summary>
        public bool IsShaking { get => _timer > 0.0f; }

        /// <summary>
        /// Prepares the shakable instance by associating it with the specified animated game object.
        /// </summary>
        /// <param name="owner">The animated game object to be used for shaking effects. Cannot be null.</param>
        public void Setup(AnimatedGameObject owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Reset timers and shake state.
        /// </summary>
        public void Reset()
        {
            StopShake();
            // Reset also clears the direction, which StopShake keeps.
            _dir = 0f;
        }

        /// <summary>
        /// Arms shake for a specified duration and amplitude.
        /// </summary>
        /// <param name="duration">The shake duration in seconds.</param>
        /// <param name="frequency">The shake frequency value in Hz.</param>
        /// <param name="amplitude">The apply amplitude value, in pixels.</param>
        public void StartShake(float duration, float frequency, float amplitude)
        {
            _timer = duration;
            _amplitude = amplitude;
            // A half cycle is half the period. Example: 10 Hz gives 0.05 s. A frequency of 0 or
            // below gives a length of 0, and then the direction flips on every tick.
            _halfCycleLength = frequency > 0f ? (1f / frequency) * 0.5f : 0f;
            _halfCycleTimer = 0f;
            // The shake always starts toward +X.
            _dir = 1f;
            // The offset stays zero until the first Tick applies the amplitude.
            _owner.AnimationOffset = Vector3.Zero;
        }

        /// <summary>
        /// Advances the shake timer and updates the shake offset of the owner.
        /// </summary>
        /// <param name="deltaTime">The time elapsed since the last update, in seconds.</param>
        public void Tick(float deltaTime)
        {
            if (IsShaking)
            {
                _timer -= deltaTime;

                // The tick that uses up the timer ends the shake without applying an offset.
                if (_timer > 0f)
                {
                    _owner.AnimationOffset = Vector3.UnitX * _amplitude * _dir;

                    _halfCycleTimer += deltaTime;
                    if (_halfCycleTimer >= _halfCycleLength)
                    {
                        _dir = -_dir;
                        // The half cycle is reduced rather than reset, so leftover time keeps the
                        // phase steady across frames of uneven length.
                        _halfCycleTimer -= _halfCycleLength;
                    }
                }
                else
                {
                    // stop shake
                    StopShake();
                }
            }
        }

        /// <summary>
        /// Stops (ends) the shake.
        /// </summary>
        public void StopShake()
        {
            _timer = 0;
            // The offset is forced to zero even if something else set AnimationOffset.
            _owner.AnimationOffset = Vector3.Zero;
        }
    }
}
