using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Plays a video file (an .mp4 path) and hands its current frame out as a texture. This
    /// build has no video decoder: a video ends as soon as it is played, so the video context
    /// goes straight on to the next video or context. Volume and mute are kept for when a frame
    /// source exists.
    /// </summary>
    public class SuperVideoPlayer : IDisposable
    {
        private Texture2D _frame = null;

        public MediaState State { get; private set; } = MediaState.Stopped;

        public float Volume { get; set; } = 1f;

        public bool IsMuted { get; set; } = false;

        /// <summary>
        /// The video played last.
        /// </summary>
        public string Path { get; private set; } = "";

        public void Play(string path)
        {
            Path = path;
            // Without a decoder (or without the file) nothing can be shown: the video is over.
            State = MediaState.Stopped;
            if (!File.Exists(path))
            {
                Console.WriteLine("WARN : video not found: " + path);
            }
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
        /// The current frame; null while no frame has been decoded.
        /// </summary>
        public Texture2D GetTexture()
        {
            return _frame;
        }

        public void Dispose()
        {
            Stop();
            _frame?.Dispose();
            _frame = null;
        }
    }
}
