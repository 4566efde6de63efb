using System.ComponentModel;
using System.IO;
using CalteRia.Audio;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Stops any current music that is playing
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Stop Music")]
    public class StopMusicCutsceneAction : CutsceneAction
    {
        private float _duration = 0;

        /// <inheritdoc />
        public override bool IsDone => IsStarted && !AudioManager.Singleton.IsMusicPlaying;

        /// <inheritdoc />
        public override string UIDisplay => "Stop Music over " + (Duration > 0 ? Duration : 0.2f) + "'";

        /// <summary>
        /// Gets or sets duration of the fade over which to stop the music
        /// </summary>
        /// <value>The duration.</value>
        [Category("Specific"), MusicPath]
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
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // Fast-forward skips stopping. A Duration of zero or less falls back to the 0.2-second
            // fade that UIDisplay also shows.
            if (!fastforward)
                AudioManager.Singleton.StopMusic(Duration > 0 ? Duration : 0.2f);
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // A single float, matching Write.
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
