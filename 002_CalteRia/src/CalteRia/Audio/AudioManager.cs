/*
 * Loads and plays the game's sound effects and music through a single shared manager that
 * Singleton creates on first use. Init reads the sound settings, builds the playback channels and
 * fills the sound list from the base pack or from the settings alone. ReloadExtraSFXPacks then
 * appends entries from enabled asset packs and rebuilds a remapping table, so an integer sound ID
 * can resolve to a later override. Play, stop and query calls lock the sound list and go through
 * that table. Tick must run every frame: it advances sounds, channels and songs, disposes a song
 * once it has stopped, and starts any song that PlayMusic queued behind a fade-out.
 */
using Paris;
using CalteRia.Data;
using CalteRia.System.AssetPacks;
using CalteRia.Types;
using CalteRia.Context;
using CalteRia.Menu;
using Paris.System.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using CalteRia;
using System.IO;

namespace CalteRia.Audio
{
    /// <summary>
    /// Each construction stores the new object in the static instance that Singleton returns.
    /// Sounds are addressed by their index in _sounds, and the volume of each sound or song is the
    /// product of a user volume, a category master from the settings file and MasterVolume.
    /// </summary>
    public class AudioManager : IDisposable
    {
        /// <summary>
        /// Passes false, so nothing is released here; all cleanup in Dispose(bool) runs only on an
        /// explicit Dispose call.
        /// </summary>
        ~AudioManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Works only when disposing is true and a shared instance exists. It stops every sound,
        /// stops the music with no fade and disposes the current song and each loaded sound.
        /// Clearing the static instance afterwards means the next Singleton access builds a fresh,
        /// uninitialized manager.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _instance != null)
            {
                StopAllSounds(false);
                // StopMusic also clears the queued next-song names, so no song is picked up again
                // after disposal.
                StopMusic(0);
                if (_currentSong != null)
                {
                    _currentSong.Dispose();
                    _currentSong = null;
                    CurrentMusicName = "";
                }

                foreach (SFX s in _sounds)
                    if (s != null) s.Dispose();
                _sounds.Clear();

                _instance = null;
            }
        }

        /// <summary>
        /// Fade passed to Song.Stop when PlayMusic replaces a playing song; it is also the default
        /// fade for StopMusic.
        /// </summary>
        public const float MUSIC_SWITCH_FADE_OUT_DURATION = 0.2f;
        /// <summary>
        /// Share of InitializationProgress reported once the settings are loaded; LoadSFXPack
        /// spreads the remaining 0.9 over the sounds it reads.
        /// </summary>
        public const float LOAD_SOUND_SETTINGS_PROGRESS = 0.1f;

        /// <summary>
        /// Overview:
        ///     Allows to get the name of the current music or an empty string if no music is playing.
        /// </summary>
        public string CurrentMusicName { get; private set; } = "";

        /// <summary>
        /// Goes from 0 to 0.1 after the settings load, then rises toward 1.0 as each pack entry is
        /// read.
        /// </summary>
        public float InitializationProgress { get; private set; } = 0f;


        static private AudioManager _instance;
        /// <summary>
        /// Songs held here are ticked every frame, and PlayMusic takes one over (removing it from
        /// the list) when both its main and intro paths match the request.
        /// </summary>
        private List<Song> _preloadedSongs = new List<Song>();
        public const int MAX_PRELOADED_SONGS = 4;

        private Song _currentSong;
        /// <summary>
        /// One mute flag per player, sized from MaxPlayers and indexed by the player byte given to
        /// SetMuted and IsMuted.
        /// </summary>
        private bool[] _voicePlayerMuted;
        private bool _voiceMuteAll = false;
        private bool _voiceChatEnabled = true;
        private byte _lastVoiceHeard = 255;
        /// <summary>
        /// Saved with the queued song names so Tick can start the queued song with the same resume
        /// and loop options.
        /// </summary>
        private bool _allowSongResume;
        private bool _currentSongLoop;

        /// <summary>
        /// Names of the song, and its intro, that should start after the current song finishes
        /// fading out; an empty name means nothing is queued.
        /// </summary>
        private string _nextSongFilename = "";
        private string _nextIntroSongFilename = "";

        private object _songLock = new object();
        /// <summary>
        /// Music subfolder that PlayMusic puts in front of song names; empty means songs are taken
        /// from the default folder.
        /// </summary>
        private string _musicSearchPath = "";


        /// <summary>
        /// The combined list: base sounds first, then extra pack sounds. An index into this list is
        /// the integer sound ID used by every play, stop and query method, and this list also
        /// serves as the lock object.
        /// </summary>
        private List<SFX> _sounds = new List<SFX>();
        /// <summary>
        /// Base and extra entries are kept apart so ReloadExtraSFXPacks can rebuild _sounds from
        /// scratch without reloading the base pack.
        /// </summary>
        private List<SFX> _baseSounds = new List<SFX>();
        private List<SFX> _extraSounds = new List<SFX>();
        /// <summary>
        /// Parallel to _sounds: entry x is the index that is actually used when sound ID x is
        /// requested. When the table is shorter than _sounds, the remaining IDs map to themselves.
        /// </summary>
        private List<int> _remappedSoundIndexes = new List<int>();
        /// <summary>
        /// Built from the settings during Init; pack loading attaches sounds to these channels by
        /// name.
        /// </summary>
        private List<SFXChannel> _soundChannels = new List<SFXChannel>();
        private SoundSettings _settings = new SoundSettings();
        private float _masterVolume = 1.0f;
        private float _sfxVolume = 1.0f;
        private float _voVolume = 1.0f;
        private float _musicVolume = 1.0f;
        /// <summary>
        /// Category masters taken from the settings file, already multiplied by the settings'
        /// overall master volume.
        /// </summary>
        private float _masterMusicVolume = 1.0f;
        private float _masterSFXVolume = 1.0f;
        private bool _muteMusic = false;
        private bool _editorMode;
        /// <summary>
        /// Last foreground state passed to Tick; PlaySound does nothing while it is false.
        /// </summary>
        private bool _gameActive = true;

        /// <summary>
        /// Registers itself as the shared instance and takes its default volumes from the engine
        /// settings. No sounds are loaded until Init runs.
        /// </summary>
        public AudioManager()
        {
            _instance = this;
            EditorMode = false;

            _voicePlayerMuted = new bool[EngineSettings.Singleton.MaxPlayers];
            _masterVolume = 1.0f;
            _sfxVolume = EngineSettings.Singleton.DefaultSoundVolume;
            _voVolume = EngineSettings.Singleton.DefaultVoiceOverVolume;
            _musicVolume = EngineSettings.Singleton.DefaultMusicVolume;
        }

        public static AudioManager Singleton
        {
            get
            {
                // The constructor assigns _instance itself, which is why the new object is not
                // stored here.
                if (_instance == null)
                    new AudioManager();
                return _instance;
            }
        }

        public string MusicSearchPathFolder
        {
            // For example, a search path of "Act1" gives "Act1" followed by the platform's
            // directory separator; an empty path gives "".
            get { return string.IsNullOrEmpty(_musicSearchPath) ? "" : _musicSearchPath + Path.DirectorySeparatorChar; }
        }

        public byte LastVoiceHeard
        {
            get
            {
                return _lastVoiceHeard;
            }
        }
        public bool VoiceChatEnabled
        {
            get
            {
                return _voiceChatEnabled;
            }
            set
            {
                _voiceChatEnabled = value;
            }
        }

        public bool MuteAll
        {
            get
            {
                return _voiceMuteAll;
            }
            set
            {
                _voiceMuteAll = value;
            }
        }

        /// <summary>
        /// When set, Init loads nothing, and PlaySound and PlayMusic do nothing.
        /// </summary>
        public static bool NoSound
        {
            get;
            set;
        }

        /// <summary>
        /// Overview:
        ///     Gets the volume that accounts for sound/music being muted
        ///     when the application is not in the foreground.
        /// </summary>
        private float AppVolume
        {
            // Every play and tick path multiplies by this value, so with 1 the applied volumes
            // equal the plain final volumes.
            get { return 1f; }
        }

        public bool EditorMode
        {
            get
            {
                return _editorMode;
            }
            set
            {
                _editorMode = value;
            }
        }

        public float MusicVolume
        {
            get
            {
                return _musicVolume;
            }
            // The new level is pushed to the current song at once, even if that song is fading
            // out.
            set
            {
                _musicVolume = value;
                if (_currentSong != null)
                {
                    _currentSong.Volume = FinalMusicVolume;
                }
            }
        }

        public float FinalMusicVolume
        {
            // For example, music 0.8, music master 0.5 and master 1.0 give 0.4.
            get { return MusicVolume * _masterMusicVolume * MasterVolume; }
        }

        public Boolean MusicDebugTraceEnabled
        {
            get
            {
                return false;
            }
        }

        public List<String> MusicDebugTraceLogs
        {
            get
            {
                return null;
            }
        }
        public float MusicDimVolume
        {
            get
            {
                // With no current song, reading gives 1 and a written value is discarded, so a new
                // song does not inherit an earlier dim level.
                if (_currentSong != null)
                {
                    return _currentSong.DimVolume;
                }
                return 1.0f;
            }
            set
            {
                if (_currentSong != null)
                {
                    _currentSong.DimVolume = value;
                }
            }
        }
        public float MasterVolume
        {
            get
            {
                return _masterVolume;
            }
            set
            {
                // Every loaded sound is updated with the voice-over or sound-effect final volume,
                // depending on its IsVO flag. The song is updated only while it is playing and not
                // stopping, so a fade-out is not raised back to full volume.
                _masterVolume = value;
                for (int x = 0; x < _sounds.Count; x++)
                {
                    if (_sounds[x] != null)
                    {
                        if (_sounds[x].IsVO) _sounds[x].Volume = FinalVoiceOverVolume;
                        else _sounds[x].Volume = FinalSoundVolume;
                    }
                }
                if (_currentSong != null && _currentSong.IsPlaying && !_currentSong.IsStopping)
                {
                    float volume = AppVolume;
                    _currentSong.Volume = FinalMusicVolume * volume;
                }
            }
        }

        public float SoundVolume
        {
            get
            {
                return _sfxVolume;
            }
            set
            {
                // Only non-voice-over sounds are updated here; VoiceOverVolume updates the
                // voice-over sounds.
                _sfxVolume = value;
                for (int x = 0; x < _sounds.Count; x++)
                {
                    if (_sounds[x] != null && !_sounds[x].IsVO) _sounds[x].Volume = FinalSoundVolume;
                }
            }
        }

        public float VoiceOverVolume
        {
            get
            {
                return _voVolume;
            }
            set
            {
                _voVolume = value;
                for (int x = 0; x < _sounds.Count; x++)
                {
                    if (_sounds[x] != null && _sounds[x].IsVO) _sounds[x].Volume = FinalVoiceOverVolume;
                }
            }
        }

        public float FinalSoundVolume
        {
            // For example, sound 1.0, SFX master 0.72 and master 0.5 give 0.36. Voice-over uses
            // the same SFX master.
            get { return SoundVolume * _masterSFXVolume * MasterVolume; }
        }

        public float FinalVoiceOverVolume
        {
            get { return VoiceOverVolume * _masterSFXVolume * MasterVolume; }
        }

        public bool IsMusicPlaying
        {
            get { return _currentSong != null && _currentSong.IsPlaying; }
        }

        public bool IsMusicLoading
        {
            get { return _currentSong != null && _currentSong.IsLoading; }
        }

        public bool IsMusicLooping
        {
            // Reports the loop flag of the last PlayMusic request, which can belong to a song that
            // is still queued.
            get { return _currentSongLoop; }
        }

        public float MusicPlayTime
        {
            get { return _currentSong != null ? _currentSong.PlayTime : 0; }
        }

        private bool _initialized = false;
        public bool IsInitialized
        {
            get { return _initialized; }
        }

        /// <summary>
        /// Runs once, and not at all when NoSound is set. Settings percentages become factors:
        /// MasterVolume 80 with MasterMusicVolume 50 gives a music master of 0.8 × 0.5 = 0.4. The
        /// remapping table is not built here, so until SetupRemappingTable or ReloadExtraSFXPacks
        /// runs, every ID plays its own entry.
        /// </summary>
        public virtual void Init()
        {
            if (!_initialized && !NoSound)
            {
                SoundSettings settings = ContextManager.Singleton.LoadContent<SoundSettings>(EngineSettings.Singleton.SoundsSettings, true, false);
                InitializationProgress = LOAD_SOUND_SETTINGS_PROGRESS;
                _settings = settings;

                float baseVolume = settings.Settings.MasterVolume / 100f;
                _masterMusicVolume = baseVolume * (settings.Settings.MasterMusicVolume / 100f);
                _masterSFXVolume = baseVolume * (settings.Settings.MasterSoundVolume / 100f);

                CurrentMusicName = "";

                foreach (SoundSettings.SoundChannel sSet in settings.Channels)
                    _soundChannels.Add(new SFXChannel(sSet.Name, sSet.MaxSounds, sSet.Volume, sSet.PlayType));

                // Resolves to the base pack file, with the .pbn extension added.
                string path = GetAbsoluteSFXPackPath(Path.Combine("Audio", "SFXPack"));

                // In editor mode, or when the pack file is absent, the fallback below creates
                // entries that carry only an ID and a cooldown and have no audio data.
                if (ParisContentManager.FileExists(path) && !EditorMode)
                {
                    // An entry whose size is 0 adds nothing, so later sounds can sit at a lower
                    // index in _sounds than in the settings list. If reading fails, the list is
                    // emptied and the groups below start at index 0.
                    LoadSFXPack(_baseSounds, path, AssetPackEnableFlags.Default);
                }
                else
                {
                    for (int x = 0; x < settings.Sounds.Count; x++)
                    {
                        SoundSettings.SoundInfo sInfo = settings.Sounds[x];
                        _baseSounds.Add(new SFX(sInfo.SoundID, sInfo.Cooldown));
                    }
                }

                // Groups are appended after the single sounds, so their IDs follow whatever the
                // pack produced.
                foreach (SoundSettings.SoundGroupInfo sInfo in settings.SoundGroups)
                    _baseSounds.Add(new SFXGroup(sInfo.ID, sInfo.SoundList, sInfo.Cooldown, sInfo.ChanceToPlay));

                _sounds.Clear();
                _sounds.AddRange(_baseSounds);

                _initialized = true;
            }
        }

        /// <summary>
        /// Get the absolute filesystem path of an SFX pack by a data-relative path.<br/>
        /// One has to pass a path WITHOUT the `.pbn` extension.
        /// </summary>
        private static string GetAbsoluteSFXPackPath(string dataRelativePackPath)
        {
            // In raw data mode the path is built from the content root directory; otherwise the
            // content manager resolves it. In both cases the .pbn extension is appended to the
            // result.
            return ParisContentManager.RawDataMode
                ? Path.Combine(ContextManager.Singleton.GlobalContentManager.RootDirectory, dataRelativePackPath) + ".pbn"
                : ContextManager.Singleton.GlobalContentManager.GetFilePath(dataRelativePackPath) + ".pbn";
        }

        public void SetMusicSearchPath(string path)
        {
            _musicSearchPath = path;
        }

        /// <summary>
        /// Reloads entirely the SFX (Sound and Voice alike) from the extra SFX packs.
        /// </summary>
        public void ReloadExtraSFXPacks()
        {
            // Editor mode keeps only the base sounds and never touches the remapping table.
            if (EditorMode) return;

            lock (_sounds)
            {
                _extraSounds.Clear();

                foreach (AssetPackManager.EnabledPack enabledPack in AssetPackManager.Singleton.EnabledPacks) {
                    AssetPack assetPack = enabledPack.Pack;

                    // A pack enabled without the Sound or Voice flag has no audio to offer, so it
                    // is skipped.
                    if ((enabledPack.Flags & (AssetPackEnableFlags.Sound | AssetPackEnableFlags.Voice)) == 0)
                        continue; // Not interested

                    if (!string.IsNullOrEmpty(assetPack.SourcePath)) {
                        // Each pack keeps its extras at Audio/ExtraSFXPack under its own source
                        // folder, with the path made relative to the content manager.
                        string path = GetAbsoluteSFXPackPath(Path.Combine(PathManager.GetContentManagerRelativePath(assetPack.SourcePath), "Audio", "ExtraSFXPack"));

                        if (File.Exists(path)) {
                            // LoadSFXPack walks the base settings list, so every extra pack must
                            // store one size-prefixed entry for each settings sound, in the same
                            // order. A read failure in any pack empties _extraSounds, which also
                            // drops sounds loaded from earlier packs.
                            LoadSFXPack(_extraSounds, path, enabledPack.Flags);
                        }
                    }
                }

                // Base sounds come first so their IDs stay stable; extras only add higher indexes.
                _sounds.Clear();
                _sounds.AddRange(_baseSounds);
                _sounds.AddRange(_extraSounds);

                // Compute table using the sounds in memory
                SetupRemappingTable();
            }
        }

        public void ClearRemappingTable()
        {
            lock (_sounds)
            {
                _remappedSoundIndexes.Clear();
            }
        }

        /// <summary>
        /// For each index, the sound's ID is swapped for a replacement name when the asset pack
        /// manager has one, and the last entry with that name is chosen. For example, base "Hit" at
        /// 3 and an extra "Hit" at 40 map ID 3 to 40. If a replacement name is not found, the
        /// lookup returns -1 and the index maps to itself.
        /// </summary>
        public void SetupRemappingTable()
        {
            lock (_sounds)
            {
                _remappedSoundIndexes.Clear();

                for (int x = 0; x < _sounds.Count; x++)
                {
                    string lookupId = _sounds[x].SoundID;
                    string replacedId = "";

                    // Replacements apply only outside editor mode and while the asset pack manager
                    // exists and is enabled.
                    if (!ContextManager.Singleton.EditorMode &&
                        AssetPackManager.Singleton != null &&
                        AssetPackManager.Enabled)
                    {
                        if (AssetPackManager.Singleton.TryGetReplacedSFXPath(lookupId, out replacedId))
                        {
                            lookupId = replacedId;
                        }
                    }

                    int remapped = GetRemappedSFXIDByNameUncached(lookupId);
                    _remappedSoundIndexes.Add (remapped >= 0 ? remapped : x);
                }
            }
        }

        /// <summary>
        /// The pack is read as one Int32 size followed by that many bytes for each settings sound,
        /// in settings order. A size of 0 skips that entry. Progress runs from 0.1 to 1.0: with 11
        /// sounds, x = 5 gives 0.1 + 0.5 × 0.9 = 0.55.
        /// </summary>
        public void LoadSFXPack(List<SFX> sounds, string packPath, AssetPackEnableFlags flags)
        {
            using (FileStream fs = File.OpenRead(packPath))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    for (int x = 0; x < _settings.Sounds.Count; x++)
                    {
                        InitializationProgress = LOAD_SOUND_SETTINGS_PROGRESS + (float)x / (_settings.Sounds.Count - 1) * (0.9f);

                        SoundSettings.SoundInfo sInfo = _settings.Sounds[x];

                        try
                        {
                            int size = reader.ReadInt32();
                            if (size < 0)
                            {
                                throw new Exception("fileSize < 0");
                            }
                            if (size > 0)
                            {
                                byte[] data = reader.ReadBytes(size);
                                List<SFXChannel> channels = new List<SFXChannel>();
                                // Channel names with no matching channel are dropped, so the sound
                                // just plays on fewer channels.
                                foreach (string channelName in sInfo.PlaybackChannels)
                                {
                                    SFXChannel channel = _soundChannels.Find(
                                        delegate(SFXChannel c) { return c.Name == channelName; }
                                    );
                                    if (channel != null) channels.Add(channel);
                                }

                                // Don't even bother adding the sound, if the mode the SFX is mounted
                                // prevents us from even using the sound.
                                if (((flags & AssetPackEnableFlags.Voice) == 0) && sInfo.IsVO) continue;
                                else if (((flags & AssetPackEnableFlags.Sound) == 0) && !sInfo.IsVO) continue;

                                sounds.Add(new SFX(
                                    sInfo.SoundID, data, sInfo.Volume / 100f, sInfo.PoolSize,
                                    sInfo.LoopType, channels.ToArray(), sInfo.CutOffType,
                                    new Types.Range(sInfo.PitchMin, sInfo.PitchMax),
                                    sInfo.IsVO, sInfo.Cooldown
                                ));
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure, such as a negative size or running out of data,
                            // discards everything already added to the target list and stops
                            // reading.
                            sounds.Clear();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first entry whose ID matches without regard to case (so "hit" finds "Hit"),
        /// or -1 when none does. Callers then go through the remapping table to reach overrides.
        /// </summary>
        public int GetSFXIDByName(string sfxName)
        {
            lock (_sounds)
            {
                for (int x = 0; x < _sounds.Count; x++)
                {
                    if (string.Equals(_sounds[x].SoundID, sfxName, StringComparison.InvariantCultureIgnoreCase)) return x;
                }
                return -1;
            }
        }

        public int GetRemappedSFXIDByNameUncached(string sfxName)
        {
            lock (_sounds)
            {
                // Attempt to favor late assets when picking through SFX.
                for (int x = _sounds.Count - 1; x >= 0; x--)
                {
                    if (string.Equals(_sounds[x].SoundID, sfxName, StringComparison.InvariantCultureIgnoreCase)) return x;
                }
                return -1;
            }
        }

        public int GetSFXCount()
        {
            lock (_sounds)
            {
                return _sounds.Count;
            }
        }

        /// <summary>
        /// Must run once per frame. It reapplies volumes when the foreground state changes, applies
        /// the mute-music cheat, then advances sounds, channels, preloaded songs and the current
        /// song. A song queued by PlayMusic is started here, on the first frame the old song is
        /// gone.
        /// </summary>
        public virtual void Tick(float deltaTime, bool isGameActive)
        {
            if (_gameActive != isGameActive)
            {
                // Update all sound volumes based on the current state
                float volume = AppVolume;
                if (!EditorMode)
                {
                    lock (_sounds)
                    {
                        foreach (SFX sound in _sounds)
                        {
                            if (sound != null) sound.Volume = FinalSoundVolume * volume;
                        }
                    }
                }
                if (_currentSong != null && _currentSong.IsPlaying && !_currentSong.IsStopping)
                {
                    _currentSong.Volume = FinalMusicVolume * volume;
                }
                // Save the new state
                _gameActive = isGameActive;
            }

            // The restore branch runs only on the frame the cheat is switched off. While it stays
            // on, the song is forced to 0 every frame and _muteMusic latches, so the restore can
            // happen later.
            if (_muteMusic && !CheatManager.Singleton.IsActive(Syriren.Cheats.MuteMusic))
            {
                _muteMusic = false;

                if (_currentSong != null && _currentSong.IsPlaying && !_currentSong.IsStopping)
                    _currentSong.Volume = FinalMusicVolume * AppVolume;
            }
            else if (_muteMusic || CheatManager.Singleton.IsActive(Syriren.Cheats.MuteMusic))
            {
                if (_currentSong != null && _currentSong.IsPlaying && !_currentSong.IsStopping)
                    _currentSong.Volume = 0.0f;

                _muteMusic = true;
            }

            lock (_sounds)
            {
                for (int x = 0; x < _sounds.Count; x++)
                {
                    SFX sound = _sounds[x];
                    if (sound != null) sound.Tick(deltaTime);
                }
            }
            foreach (SFXChannel channel in _soundChannels)
            {
                channel.Tick(deltaTime);
            }


            foreach (Song s in _preloadedSongs)
            {
                s.Tick(deltaTime);
            }

            if (_currentSong != null)
            {
                _currentSong.Tick(deltaTime);
                // A song that is still loading is kept even if it reports stopped, so it is not
                // disposed before it starts.
                if (_currentSong.IsStopped && !_currentSong.IsLoading)
                {
                    _currentSong.Dispose();
                    _currentSong = null;
                    CurrentMusicName = "";
                }
            }

            if (_currentSong == null && !string.IsNullOrEmpty(_nextSongFilename))
            {
                // _currentSong is null at this point, so PlayMusic takes the preload or new-song
                // path with the saved loop and resume options.
                PlayMusic(_nextSongFilename, _nextIntroSongFilename, _currentSongLoop, _allowSongResume);
            }

            UpdateVoice(deltaTime);
        }

        public virtual void Uninit()
        {
        }

        public SFX GetSFX(SoundID soundID)
        {
            // The name lookup returns the first match; GetSFX(int) then applies the remapping.
            return GetSFX(GetSFXIDByName(soundID.ID));
        }

        public SFX GetSFX(int soundID)
        {
            lock (_sounds)
            {
                // The requested index is checked for range and null first, and only then replaced
                // by its remapped index. For example, ID 3 with table entry 40 returns
                // _sounds[40].
                if (soundID < _sounds.Count && soundID >= 0 && _sounds[soundID] != null)
                {
                    if (soundID < _remappedSoundIndexes.Count) soundID = _remappedSoundIndexes[soundID];
                    return _sounds[soundID];
                }
                
                return null;
            }
        }
        
        public bool IsSoundPlaying(SoundID soundID)
        {
            // A negative index, meaning the ID was not resolved, reports not playing.
            int index = soundID.GetIndex();
            if (index >= 0)
                return IsSoundPlaying(index);
            return false;
        }

        public bool IsSoundPlaying(int soundID)
        {
            lock (_sounds)
            {
                if (soundID < _sounds.Count && soundID >= 0 && _sounds[soundID] != null)
                {
                    if (soundID < _remappedSoundIndexes.Count) soundID = _remappedSoundIndexes[soundID];
                    return _sounds[soundID].IsPlaying;
                }
                return false;
            }
        }

        public void SetMuted(byte i_value, bool i_bMute)
        {
            // 255 addresses all players; any other value must be below MaxPlayers, or the array
            // access throws.
            if (i_value == 255) MuteAll = i_bMute;
            else _voicePlayerMuted[i_value] = i_bMute;
        }

        public bool IsMuted(byte i_value)
        {
            if (i_value == 255) return MuteAll;
            else return _voicePlayerMuted[i_value];
        }

        public bool IsSpeaking(byte i_value)
        {
            return false;
        }

        private void UpdateVoice(float i_fDeltaTime)
        {
        }

        public void FillVoiceChat(byte[] i_buffer, int i_size, byte i_sender)
        {
        }

        /// <summary>
        /// The range is inclusive, and indexes outside _sounds count as not playing.
        /// </summary>
        public bool IsAnySoundInRangePlaying(int start, int end)
        {
            ParisMath.EnsureAscending(ref start, ref end);
            for (int x = start; x <= end; x++)
            {
                if (IsSoundPlaying(x))
                {
                    return true;
                }
            }
            return false;
        }

        public void PlaySound(SoundID soundID, int playerID = -1)
        {
            int index = soundID.GetIndex();
            if (index >= 0)
                PlaySound(index, playerID);
        }

        public void PlaySound(int soundID, int playerID = -1)
        {
            lock (_sounds)
            {
                // The call is silently ignored before Init, in editor mode, with NoSound set, for
                // an unknown index, or while the game is inactive.
                if (!NoSound && !EditorMode && _initialized && soundID < _sounds.Count && soundID >= 0 && _sounds[soundID] != null && _gameActive)
                {
                    if (soundID < _remappedSoundIndexes.Count) soundID = _remappedSoundIndexes[soundID];
                    // The volume is set right after Play, using the voice-over or sound-effect
                    // final volume of the remapped entry.
                    _sounds[soundID].Play(true, playerID);
                    if (_sounds[soundID].IsVO) _sounds[soundID].Volume = FinalVoiceOverVolume * AppVolume;
                    else _sounds[soundID].Volume = FinalSoundVolume * AppVolume;
                }
            }
        }

        /// <summary>
        /// Bounds are inclusive and used as given, so start greater than end does nothing. An index
        /// outside _sounds counts as not playing, so reaching one ends the search, and PlaySound
        /// then does nothing.
        /// </summary>
        public void PlayFirstFreeSoundInRange(int start, int end, int playerID = -1)
        {
            for (int x = start; x <= end; x++)
            {
                if (!IsSoundPlaying(x))
                {
                    PlaySound(x, playerID);
                    return;
                }
            }
        }

        public void StopSound(SoundID soundID, bool immediate = true)
        {
            int index = soundID.GetIndex();
            if (index >= 0)
                StopSound(index, immediate);
        }
        
        public void StopSound(int soundID, bool immediate = true)
        {
            lock (_sounds)
            {
                // Unlike PlaySound, this does not check NoSound or the foreground state, so sounds
                // can still be stopped while the game is inactive.
                if (!EditorMode && _initialized && soundID < _sounds.Count && soundID >= 0 && _sounds[soundID] != null)
                {
                    if (soundID < _remappedSoundIndexes.Count) soundID = _remappedSoundIndexes[soundID];
                    _sounds[soundID].Stop(immediate);
                }
            }
        }

        /// <summary>
        /// With true, only paused sounds are stopped; with false, every loaded sound is stopped
        /// immediately.
        /// </summary>
        public void StopAllSounds(bool onlyStopPausedSounds)
        {
            if (!EditorMode)
            {
                lock (_sounds)
                {
                    foreach (SFX s in _sounds.Where(
                        delegate(SFX x) { return x != null; }))
                        if (!onlyStopPausedSounds || s.IsPaused) s.Stop(true);
                }
                 
            }
        }

        public void PauseAllSounds()
        {
            if (!EditorMode)
            {
                lock (_sounds)
                {
                    foreach (SFX s in _sounds.Where(
                        delegate (SFX x) { return x != null; })) s.Pause();
                }
            }
        }

        public void ResumeAllSounds()
        {
            if (!EditorMode)
            {
                lock (_sounds)
                {
                    foreach (SFX s in _sounds.Where(
                        delegate (SFX x) { return x != null; })) s.Resume();
                }
            }
        }

        [global::System.Diagnostics.Conditional("DEBUG")]
        public void MusicDebugLog(string message)
        {
        }

        /// <summary>
        /// Names are prefixed with the search folder, except Survival and Credits, which always use
        /// the default folder. A new song starts when the name differs from CurrentMusicName or
        /// resuming is not allowed. If a song is already playing, it fades out and the request is
        /// queued for Tick; otherwise a matching preloaded song is used, or a new Song is created.
        /// CurrentMusicName holds the song's MainFilePath, so resuming applies only when that path
        /// equals the final song name.
        /// </summary>
        public void PlayMusic(string songName, string introName, bool loop = true, bool allowResume = false, float volume = 1f)
        {
            string finalSongName = songName;
            string finalIntroName = introName;
            if (!string.IsNullOrEmpty(_musicSearchPath))
            {
                finalSongName = MusicSearchPathFolder + songName;
                if (!string.IsNullOrEmpty(introName)) finalIntroName = MusicSearchPathFolder + introName;
                // Keep Survival and Credits music the same everywhere by using the default directory.
                if (songName.StartsWith("Survival") || songName.StartsWith("Credits"))
                {
                    finalSongName = songName;
                    finalIntroName = introName;
                }
            }
            if (!NoSound && !EditorMode)
            {
                float finalVolume = FinalMusicVolume * AppVolume * volume;
                bool playNewSong = (finalSongName != CurrentMusicName || !allowResume);
                if (playNewSong)
                {
                    // Mute is applied only to newly started songs here; Tick keeps a playing song
                    // at 0 while mute is on.
                    if (_muteMusic || CheatManager.Singleton.IsActive(Syriren.Cheats.MuteMusic))
                    {
                        finalVolume = 0.0f;
                    }

                    _currentSongLoop = loop;

                    if (_currentSong != null)
                    {
                        _currentSong.Stop(MUSIC_SWITCH_FADE_OUT_DURATION);
                        _nextIntroSongFilename = finalIntroName;
                        _nextSongFilename = finalSongName;
                        _allowSongResume = allowResume;
                    }
                    else
                    {
                        Song song = FindPreloadedSong(finalSongName, finalIntroName, true);
                        if (song != null)
                        {
                            _nextSongFilename = "";
                            _currentSongLoop = loop;
                            _currentSong = song;
                            _currentSong.Volume = finalVolume;
                            _currentSong.Play(loop);
                            CurrentMusicName = song.MainFilePath;
                        }
                        else if (!string.IsNullOrEmpty(songName))
                        {
                            _nextSongFilename = "";
                            string removePath = "";
                            if (!string.IsNullOrEmpty(_musicSearchPath))
                            {
                                string ext = ".caf";
                                // The folder for the search path is resolved through the content
                                // manager, or under RawDataPath in raw data mode.
                                string path = ContextManager.Singleton.GlobalContentManager.GetFilePath(Path.Combine("Audio/Music/", _musicSearchPath) + Path.DirectorySeparatorChar);
                                if (ParisContentManager.RawDataMode)
                                {
                                    path = ParisContentManager.RawDataPath + "/Audio/Music/" + Path.DirectorySeparatorChar + _musicSearchPath + Path.DirectorySeparatorChar;
                                }
                                // The search prefix is kept only when songName.caf exists in that
                                // folder; otherwise the plain name is used. The intro gets the
                                // same prefix without a check of its own.
                                if (ParisContentManager.FileExists(path + songName + ext))
                                {
                                    removePath = _musicSearchPath + Path.DirectorySeparatorChar;
                                }
                            }
                            _currentSong = string.IsNullOrEmpty(introName) ? new Song(removePath + songName) : new Song(removePath + songName, removePath + introName);
                            _currentSong.Volume = finalVolume;
                            _currentSong.Play(loop);
                            CurrentMusicName = _currentSong.MainFilePath;
                        }
                    }
                }
                else if (_currentSong != null && (!_currentSong.IsPlaying || _currentSong.IsStopping))
                {
                    _currentSongLoop = loop;
                    _currentSong.Play(loop);
                    _currentSong.Volume = finalVolume;
                }
            }
        }

        public void PlayMusic(string songName, bool loop = true, bool allowResume = false, float volume = 1f)
        {
            PlayMusic(songName, "", loop, allowResume, volume);
        }

        /// <summary>
        /// Clears the queued names so Tick starts nothing afterwards. CurrentMusicName is cleared
        /// at once, while the song keeps fading until Tick disposes it. With no current song, the
        /// call does nothing.
        /// </summary>
        public void StopMusic(float duration = MUSIC_SWITCH_FADE_OUT_DURATION)
        {
            if (!EditorMode && _currentSong != null)
            {
                _nextIntroSongFilename = "";
                _nextSongFilename = "";
                _currentSong?.Stop(duration);
                CurrentMusicName = "";
            }
        }

        /// <summary>
        /// A null name counts as empty, and both paths must match exactly with case-sensitive
        /// equality. Popping the song hands it to the caller, so the list stops ticking it and
        /// ClearPreloadedMusic will not dispose it.
        /// </summary>
        protected Song FindPreloadedSong(string songName, string introName = "", bool popIfFound = false)
        {
            if (introName == null)
                introName = "";
            if (songName == null)
                songName = "";
            for (int x = 0; x < _preloadedSongs.Count; x++)
            {
                Song song = _preloadedSongs[x];
                if (song.IntroFilePath == introName && song.MainFilePath == songName)
                {
                    if (popIfFound)
                    {
                        _preloadedSongs.RemoveAt(x);
                    }
                    return song;
                }
            }
            return null;
        }

        /// <summary>
        /// Each preloaded song is stopped with no fade and disposed before the list is emptied.
        /// </summary>
        public void ClearPreloadedMusic()
        {
            foreach (Song song in _preloadedSongs)
            {
                song.Stop(0.0f);
                song.Dispose();
            }
            _preloadedSongs.Clear();
        }

        public void PreloadMusic(string songName, string introName = "", float fadeInDuration = 0)
        {
        }
    }
}
