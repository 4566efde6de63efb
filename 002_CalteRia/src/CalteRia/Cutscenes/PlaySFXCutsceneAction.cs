/*
 * Cutscene action that starts a sound effect unless the cutscene is fast-forwarding, and counts as
 * done once that sound is no longer playing.
 */
using System.ComponentModel;
using System.IO;
using CalteRia.Audio;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Plays an sfx sound
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Play SFX")]
    public class PlaySFXCutsceneAction : CutsceneAction
    {
        private SoundID _soundID = new SoundID();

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

        /// <inheritdoc />
        public override bool IsDone => IsStarted && !AudioManager.Singleton.IsSoundPlaying(SndID);

        /// <inheritdoc />
        public override string UIDisplay => "Play SFX '" + SndID.ID + "'";

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            if (!fastforward)
            {
                // If GetSFX cannot resolve the SoundID it returns null, and nothing is played.
                var sfxData = AudioManager.Singleton.GetSFX(SndID);

                if (sfxData != null)
                {
                    // Looped sounds are not played here; their index is added to the cutscene's
                    // LoopingSounds list, which the stop actions remove it from, while one-shot
                    // sounds are played directly.
                    if(sfxData.IsLooped) Cutscene.LoopingSounds.Add(SndID.GetIndex());
                    else AudioManager.Singleton.PlaySound(SndID, -1);
                }
            }
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // The ID is set on the existing SoundID, so the SndID setter is bypassed; Write emits
            // the same single string.
            SndID.ID = reader.ReadString();
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(SndID.ID);
        }
    }
}
