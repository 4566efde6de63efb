// Stand-in for the engine's video player (a video decoder that hands out the frames of an .mp4 as a
// texture). There is no decoder here: a video ends as soon as it is played, so VideoContext goes
// straight on to the next video or context. Volume and mute are kept as set.
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Plays a video file and hands its current frame out as a texture; here every video is over at once.
    /// </summary>
    public class SuperVideoPlayer : IDisposable
    {
        public MediaState State { get; private set; } = MediaState.Stopped;

        public float Volume { get; set; } = 1f;

        public bool IsMuted { get; set; } = false;

        public void Play(string path)
        {
            // Without a decoder nothing can be shown: the video is over.
            State = MediaState.Stopped;
        }

        public void Pause()
        {
            if (State == MediaState.Playing)
            {
                State = MediaState.Paused;
            }
        }

        public void Resume()
        {
            if (State == MediaState.Paused)
            {
                State = MediaState.Playing;
            }
        }

        public void Stop()
        {
            State = MediaState.Stopped;
        }

        /// <summary>
        /// The current frame; null, since no frame is ever decoded.
        /// </summary>
        public Texture2D GetTexture()
        {
            return null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
