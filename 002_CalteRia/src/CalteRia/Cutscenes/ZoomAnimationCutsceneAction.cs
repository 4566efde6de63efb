/*
 * Interpolates the animator's scale from its value at Start to Zoom. Start records the starting
 * scale, and then Start and each Tick call ApplyZoom, which computes progress from the timer. Once
 * the timer reaches Duration, progress stays clamped at 1, so the scale rests exactly at Zoom.
 */
using System.ComponentModel;
using System.IO;
using Paris;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Scales the cast's animator from its scale at Start to Zoom over Duration seconds.
    /// </summary>
    [DisplayName("Zoom Animation")]
    public class ZoomAnimationCutsceneAction : CutsceneAction
    {
        private float _timer = 0f;
        /// <summary>
        /// This keeps its previous value when the cast has no animator, but ApplyZoom then changes
        /// nothing.
        /// </summary>
        private float _startZoom = 1f;
        private float _duration;
        private float _zoom = 1f;

        [Category("Specific")]
        public float Duration
        {
            get => _duration;
            set { _duration = value; updateUIDisplay(); }
        }

        [Category("Specific")]
        public float Zoom
        {
            get => _zoom;
            set { _zoom = value; updateUIDisplay(); }
        }

        public override string UIDisplay => $"Zoom '{CastName}' to {Zoom} over {Duration} seconds";

        public override bool IsDone => _timer >= Duration;

        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);
            // On fast-forward the timer starts at Duration, so the ApplyZoom call below sets the
            // final Zoom immediately.
            _timer = fastforward ? Duration : 0f;
            if (CastInstance is ICutsceneCastWithAnimator ca && ca.Animator != null)
            {
                // The starting scale must be read before ApplyZoom changes it.
                _startZoom = ca.Animator.Scale;
            }
            ApplyZoom();
        }

        public override void Tick(float deltaTime)
        {
            _timer += deltaTime;
            ApplyZoom();
            base.Tick(deltaTime);
        }

        private void ApplyZoom()
        {
            // A cast that cannot act is not scaled, but the timer still runs until Duration.
            if (CastInstance == null || !CastInstance.CanDoCutsceneActions)
                return;
            if (CastInstance is ICutsceneCastWithAnimator ca && ca.Animator != null)
            {
                // For example, with a start scale of 1, Zoom 2, Duration 2 and timer 0.5, progress
                // is 0.25 and the scale is 1.25.
                float progress = Duration > 0f ? ParisMath.Clamp(_timer / Duration) : 1f;
                ca.Animator.Scale = ParisMath.Lerp(_startZoom, Zoom, progress);
            }
        }

        /// <summary>
        /// Reads Duration then Zoom, the same order Write uses.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Duration = reader.ReadSingle();
            Zoom = reader.ReadSingle();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Duration);
            writer.Write(Zoom);
        }
    }
}
