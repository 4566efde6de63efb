using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalteRia.Audio;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Stops one or more sfx sounds that are playing
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Stop Multiple SFX")]
    public class StopMultipleSFXCutsceneAction : CutsceneAction
    {
        private List<SoundID> _soundIDs = new List<SoundID>();
        private bool _immediate = false;

        /// <summary>
        /// Gets or sets the list of sound IDs.
        /// </summary>
        /// <value>The snd identifier.</value>
        [Category("Specific")]
        public List<SoundID> SoundIDs
        {
            get => _soundIDs;
            set
            {
                _soundIDs = value;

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
        public override string UIDisplay => "Stop SFX ("+ string.Join(", ",
            _soundIDs.Select(sound => "'" + sound.ID + "'")) + ") " +
            (Immediate ? "immediately" : "");

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // Each sound is handled as in Stop SFX: looped ones leave Cutscene.LoopingSounds, and
            // others stop using Immediate. Unknown IDs are skipped, and an empty list does
            // nothing.
            foreach (var sound in SoundIDs)
            {
                var sfxData = AudioManager.Singleton.GetSFX(sound);

                if (sfxData != null)
                {
                    if(sfxData.IsLooped) Cutscene.LoopingSounds.Remove(sound.GetIndex());
                    else AudioManager.Singleton.StopSound(sound, Immediate);
                }
            }
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Cleared first so that reading into a reused instance replaces the list instead of
            // appending to it.
            _soundIDs.Clear();

            // The format is an Int32 count, then that many sound ID strings, then the Immediate
            // flag. A count of zero or less reads no IDs.
            for (int count = reader.ReadInt32(), i = 0; i < count; i++) _soundIDs.Add(new SoundID(reader.ReadString()));

            // The list is filled without the SoundIDs setter. The Immediate setter still refreshes
            // the display afterwards.
            Immediate = reader.ReadBoolean();
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(SoundIDs.Count);

            foreach (var soundID in SoundIDs) writer.Write(soundID.ID);

            writer.Write(Immediate);
        }
    }
}
