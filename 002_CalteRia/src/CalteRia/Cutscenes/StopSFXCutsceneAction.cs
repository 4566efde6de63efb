using System.ComponentModel;
using System.IO;
using CalteRia.Audio;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Stops an sfx sound that is playing
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Stop SFX")]
    public class StopSFXCutsceneAction : CutsceneAction
    {
        private SoundID _soundID = new SoundID();
        private bool _immediate = false;

        /// <summary>
        /// Gets or sets the sound ID.
        /// </summary>
        /// <value>The snd identifier.</value>
        [Category("Specific")]
        public SoundID SndID
        {
            get => _soundID;
            set
            {
                _soundID = value;

                updateUIDisplay();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to stop the sound immediately or give it time to fadeout.
        /// </summary>
        /// <value><c>true</c> if the sound should be stopped immediately; otherwise, <c>false</c>.</value>
        [Category("Specific")]
        public bool Immediate
        {
            get => _immediate;
            set
            {
                _immediate = value;

                updateUIDisplay();
            }
        }

        /// <inheritdoc />
        public override bool IsDone => IsStarted;

        /// <inheritdoc />
        public override string UIDisplay => "Stop SFX '" + SndID.ID + "' " + (Immediate ? "immediately" : "");

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // This runs in fast-forward too, so sounds started earlier still stop when skipping.
            var sfxData = AudioManager.Singleton.GetSFX(SndID);

            if (sfxData != null)
            {
                // Looped sounds are only removed from Cutscene.LoopingSounds by index, the same
                // way Play SFX adds them. Immediate applies only to non-looped sounds.
                if(sfxData.IsLooped) Cutscene.LoopingSounds.Remove(SndID.GetIndex());
                else AudioManager.Singleton.StopSound(SndID, Immediate);
            }
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Order must match Write: sound ID, then Immediate.
            SndID.ID = reader.ReadString();
            Immediate = reader.ReadBoolean();
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(SndID.ID);
            writer.Write(Immediate);
        }
    }
}
