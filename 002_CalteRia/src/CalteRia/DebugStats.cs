using Microsoft.Xna.Framework;

namespace CalteRia
{
    /// <summary>
    /// Frame statistics for debugging, sampled on every draw: frames drawn in the last full second
    /// and the duration of the last frame.
    /// </summary>
    public static class DebugStats
    {
        private static float _elapsed;
        private static int _frames;

        public static float FramesPerSecond { get; private set; }
        public static float LastFrameMilliseconds { get; private set; }

        public static void Init()
        {
            _elapsed = 0f;
            _frames = 0;
            FramesPerSecond = 0f;
            LastFrameMilliseconds = 0f;
        }

        /// <summary>
        /// Called once per draw. The frame rate is updated once a second has been gathered.
        /// </summary>
        public static void Tick(GameTime gameTime)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            LastFrameMilliseconds = deltaTime * 1000f;
            _elapsed += deltaTime;
            ++_frames;
            if (_elapsed >= 1f)
            {
                FramesPerSecond = _frames / _elapsed;
                _elapsed = 0f;
                _frames = 0;
            }
        }
    }
}
