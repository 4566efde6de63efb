/*
 * Adds ScrollSpeed times elapsed time to a texture cast's Scrolling offset. Start applies the
 * whole scroll at once on fast-forward. Tick clips its step so that the total added over the
 * action is ScrollSpeed times Duration. Scroll applies each step only to texture casts that can
 * act, while the timer runs for every cast.
 */
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Scrolls a texture cast's image by ScrollSpeed per second for Duration seconds.
    /// </summary>
    [DisplayName("Scroll Texture")]
    public class ScrollTextureCutsceneAction : CutsceneAction
    {
        private float _timer = 0f;
        private float _duration;
        private Vector3 _scrollSpeed;

        [Category("Specific")]
        public float Duration
        {
            get => _duration;
            set { _duration = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public Vector3 ScrollSpeed
        {
            get => _scrollSpeed;
            set { _scrollSpeed = value; updateUIDisplay(); }
        }

        public override string UIDisplay => $"Scroll texture '{CastName}' by {ScrollSpeed} per second for {Duration} seconds";

        /// <summary>
        /// A Duration of zero or less is done at once.
        /// </summary>
        public override bool IsDone => _timer >= Duration;

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            _timer = 0f;
            // Fast-forwarding applies the whole scroll at once.
            if (fastforward)
            {
                Scroll(Duration);
                // With the timer at Duration, every later Tick computes a step of zero, so the
                // scroll is never added twice.
                _timer = Duration;
            }
        }

        public override void Tick(float deltaTime)
        {
            // The last step is cut so the scroll covers exactly Duration seconds.
            float step = deltaTime;
            // For example, with Duration 1, timer 0.9 and deltaTime 0.25, the step becomes 0.1, so
            // only 0.1 seconds of scroll is added.
            if (_timer + step > Duration)
                step = Duration - _timer;
            if (step > 0f)
                Scroll(step);
            // The timer advances by the full deltaTime, not the clipped step, so it can pass
            // Duration.
            _timer += deltaTime;
            base.Tick(deltaTime);
        }

        private void Scroll(float seconds)
        {
            // Casts that are not texture casts, or that cannot act, are not scrolled, but the
            // action still lasts Duration.
            if (CastInstance is TextureCutsceneCast texture && texture.CanDoCutsceneActions)
            {
                texture.Scrolling += ScrollSpeed * seconds;
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Duration = reader.ReadSingle();
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            ScrollSpeed = new Vector3(x, y, z);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Duration);
            writer.Write(ScrollSpeed.X);
            writer.Write(ScrollSpeed.Y);
            writer.Write(ScrollSpeed.Z);
        }
    }
}
