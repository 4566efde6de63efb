using System.ComponentModel;
using System.IO;
using CalteRia.Audio;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// Starts playing a music track
    /// </summary>
    /// <seealso cref="CalteRia.Cutscenes.CutsceneAction" />
    [DisplayName("Play music")]
    public class PlayMusicCutsceneAction : CutsceneAction
    {
        /// <summary>
        /// Starts as an empty string so a fresh instance never hands null to Write.
        /// </summary>
        private string _music = "";

        private string _introMusic = "";

        private bool _loop = false;

        /// <summary>
        /// Gets or sets the music.
        /// </summary>
        /// <value>The music.</value>
        [Category("Specific"), MusicPath]
        public string Music
        {
            get => _music;
            set
            {
                _music = value;

                updateUIDisplay();
            }
        }

        /// <summary>
        /// Gets or sets the start music.
        /// If specified then this music track will play before the main music is played.
        /// </summary>
        /// <value>The start music.</value>
        [Category("Specific"), MusicPath]
        public string IntroMusic
        {
            get => _introMusic;
            set
            {
                _introMusic = value;

                updateUIDisplay();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to loop this music track.
        /// </summary>
        /// <value><c>true</c> if [play repeat]; otherwise, <c>false</c>.</value>
        [Category("Specific")]
        public bool Loop
        {
            get => _loop;
            set
            {
                _loop = value;

                updateUIDisplay();
            }
        }

        /// <inheritdoc />
        public override bool IsDone => IsStarted && !AudioManager.Singleton.IsMusicPlaying;

        /// <inheritdoc />
        public override string UIDisplay => !string.IsNullOrEmpty(IntroMusic)
            ? $"Play Music '{IntroMusic}' -> '{Music}'"
            : "Play Music '" + Music + "'";

        /// <inheritdoc />
        public override void Start(CutsceneCast cast, bool fastforward = false)
        {
            base.Start(cast, fastforward);

            // && binds tighter than ||, so Start returns when the current track equals a non-empty
            // IntroMusic or a non-empty Music. Empty names never match, so an action with nothing
            // set still reaches PlayMusic.
            var currentMusic = AudioManager.Singleton.CurrentMusicName;

            // If already playing this song then don't do anything
            if (!string.IsNullOrEmpty(IntroMusic) && currentMusic == IntroMusic || !string.IsNullOrEmpty(Music) && currentMusic == Music)
                return;

            // This runs in fast-forward too, unlike Play SFX and Stop Music.
            if (!string.IsNullOrEmpty(IntroMusic))
                AudioManager.Singleton.PlayMusic(Music, IntroMusic, Loop, false, 1.0f);
            else
                AudioManager.Singleton.PlayMusic(Music, Loop, false, 1.0f);
        }

        /// <summary>
        /// Preloads the music, can be called from cutscene's Start for faster music switching
        /// </summary>
        public void PreloadMusic()
        {
            var currentMusic = AudioManager.Singleton.CurrentMusicName;

            // If already playing this song then don't do anything
            if (!string.IsNullOrEmpty(IntroMusic) && currentMusic == IntroMusic || !string.IsNullOrEmpty(Music) && currentMusic == Music)
                return;

            // Reached only when neither track is already playing, using the same test as Start.
            AudioManager.Singleton.PreloadMusic(Music, IntroMusic, 0);
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Order must match Write: main track, intro track, then loop flag.
            Music = reader.ReadString();
            IntroMusic = reader.ReadString();
            Loop = reader.ReadBoolean();
        }

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(Music);
            writer.Write(IntroMusic);
            writer.Write(Loop);
        }
    }
}
