/*
 * Cutscene action that only lets time pass: Start resets a timer, Tick adds each tick's delta to
 * it, and IsDone turns true once the timer reaches Duration.
 */
using System.ComponentModel;
using System.IO;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Waits for a specified amount of time
    /// </summary>
    [DisplayName("Wait")]
    public class WaitCutsceneAction : CutsceneAction
    {
        /// <summary>
        /// For example, Duration 1.5 with 0.5-second ticks accumulates 0.5, 1.0, 1.5, so the wait
        /// is done after the third tick; a Duration of zero or less is done right after Start.
        /// </summary>
        private float _timer;

        private float _duration;

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        [Category("Specific")]
        public float Duration
        {
            get => _duration;
            set
            {
                _duration = value;

                updateUIDisplay();
            }
        }

        /// <inheritdoc />
        public override bool IsDone => _timer >= Duration;

        /// <inheritdoc />
        public override string UIDisplay => $"Wait {Duration} seconds";

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            _timer = 0;
        }

        /// <inheritdoc />
        public override void Tick(float deltaTime)
        {
            _timer += deltaTime;

            base.Tick(deltaTime);
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Duration is the only field this action adds to the binary data.
            Duration = reader.ReadSingle();
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(Duration);
        }
    }
}
