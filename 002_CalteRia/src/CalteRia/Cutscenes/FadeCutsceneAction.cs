/*
 * Subclasses supply the fade through Fader, and this class does the timing. Start resets the clock
 * and asks the fader to fade out or in. Tick only advances the clock, and IsDone compares it with
 * Duration. The fader's own progress is never read, so the action ends after Duration seconds even
 * if the fade runs longer or there is no fader.
 */
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia.Graphics;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Fades its Fader over Duration seconds: Out covers it with FadeColor, In uncovers it.
    /// </summary>
    public abstract class FadeCutsceneAction : CutsceneAction
    {
        private float _timer = 0f;
        private float _duration;
        private Color _fadeColor = Color.Black;
        private FadeType _fadeType;

        [Category("Specific")]
        public float Duration
        {
            get => _duration;
            set { _duration = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public Color FadeColor
        {
            get => _fadeColor;
            set { _fadeColor = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public FadeType FadeType
        {
            get => _fadeType;
            set { _fadeType = value; updateUIDisplay(); }
        }

        /// <summary>
        /// The fade this action drives, or null when there is none to drive.
        /// </summary>
        protected abstract FadeFX Fader { get; }

        /// <summary>
        /// A Duration of zero or less is done at once.
        /// </summary>
        public override bool IsDone => _timer >= Duration;

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            // Setting the clock to Duration on fast-forward makes IsDone true immediately.
            _timer = fastforward ? Duration : 0f;

            FadeFX fader = Fader;
            // With no fader nothing fades, but the clock still runs, so the step keeps its length.
            if (fader == null)
            {
                return;
            }
            // Fast-forwarding reaches the end state at once.
            float duration = fastforward ? 0f : Duration;
            // The else branch covers every value other than Out and uncovers with StopFade.
            if (FadeType == FadeType.Out)
                fader.StartFade(duration, FadeColor);
            else
                fader.StopFade(duration, FadeColor);
        }

        public override void Tick(float deltaTime)
        {
            _timer += deltaTime;
            base.Tick(deltaTime);
        }

        /// <summary>
        /// Reads Duration, the color as RGBA, then FadeType as an int. This is the same order Write
        /// uses.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Duration = reader.ReadSingle();
            FadeColor = ColorHelper.ReadRGBA(reader);
            FadeType = (FadeType)reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Duration);
            ColorHelper.WriteRGBA(writer, FadeColor);
            writer.Write((int)FadeType);
        }
    }
}
