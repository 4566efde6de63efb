using System.Collections.Generic;

namespace CalteRia.System.Networking
{
    /// <summary>
    /// Allows at most MaxCount operations in any window of Period seconds (an online service's
    /// request quota). Increment records one operation; it leaves the window Period seconds later.
    /// </summary>
    public class RateLimiter
    {
        private readonly Queue<float> _operationTimes = new Queue<float>();
        private float _time = 0f;

        public int MaxCount { get; }
        public float Period { get; }

        public RateLimiter(int maxCount, float period)
        {
            MaxCount = maxCount;
            Period = period;
        }

        /// <summary>
        /// True while another operation fits in the current window.
        /// </summary>
        public bool Ready
        {
            get { return _operationTimes.Count < MaxCount; }
        }

        /// <summary>
        /// Advances the clock, drops the operations older than Period and returns Ready.
        /// </summary>
        public bool Tick(float deltaTime)
        {
            _time += deltaTime;
            while (_operationTimes.Count > 0 && _time - _operationTimes.Peek() >= Period)
            {
                _operationTimes.Dequeue();
            }
            return Ready;
        }

        public void Increment()
        {
            _operationTimes.Enqueue(_time);
        }
    }
}
