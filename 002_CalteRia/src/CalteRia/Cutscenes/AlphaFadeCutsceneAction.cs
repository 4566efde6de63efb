/*
 * Sets the cast's alpha from how far _timer has run through Duration. Start resets the timer, or
 * jumps it to Duration when fast-forwarding, and applies the alpha at once; Tick adds the elapsed
 * time and applies it again. IsDone turns true once the timer reaches Duration.
 */
using System.ComponentModel;
using System.IO;
using Paris;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Fades the cast's alpha over Duration seconds: In goes from transparent to opaque, Out from
    /// opaque to transparent.
    /// </summary>
    [DisplayName("Alpha Fade")]
    public class AlphaFadeCutsceneAction : CutsceneAction
    {
        private float _timer = 0f;
        private FadeType _alphaFadeType;
        private float _duration;

        [Category("Specific")]
        public FadeType AlphaFadeType
        {
            get => _alphaFadeType;
            set { _alphaFadeType = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public float Duration
        {
            get => _duration;
            set { _duration = value; updateUIDisplay(); }
        }

        public override string UIDisplay => $"Alpha fade {AlphaFadeType} on '{CastName}' over {Duration} seconds";

        public override bool IsDone => _timer >= Duration;

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            // Fast-forwarding puts the timer at Duration, so the end alpha is applied now and
            // IsDone is already true.
            _timer = fastforward ? Duration : 0f;
            ApplyAlpha();
        }

        public override void Tick(float deltaTime)
        {
            _timer += deltaTime;
            ApplyAlpha();
            base.Tick(deltaTime);
        }

        private void ApplyAlpha()
        {
            if (CastInstance == null || !CastInstance.CanDoCutsceneActions)
            {
                return;
            }
            // A Duration of 0 or less gives full progress without dividing; otherwise e.g.
            // Duration 2 and _timer 0.5 give 0.25, so In sets alpha 0.25 and Out sets 0.75.
            float progress = Duration > 0f ? ParisMath.Clamp(_timer / Duration) : 1f;
            CastInstance.Alpha = AlphaFadeType == FadeType.In ? progress : 1f - progress;
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            AlphaFadeType = (FadeType)reader.ReadInt32();
            Duration = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write((int)AlphaFadeType);
            writer.Write(Duration);
        }
    }
}
