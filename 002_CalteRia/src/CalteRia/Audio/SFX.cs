/*
 * Wraps one MonoGame SoundEffect and a pool of SoundEffectInstance objects so a sound can overlap
 * with itself, and adds per-sound volume, mute, cooldown, random pitch and timed fades. Play looks
 * for a stopped pooled instance, starts it and registers this object with each of its SFXChannel
 * objects, and those channels may then mute or stop it through IsMuted and Stop. Tick must run
 * every frame: it counts down the cooldown, retries a deferred forced play, stops looping sounds
 * not replayed since the last frame change and advances fades. Sounds built from cached bytes
 * create their audio lazily in Play and release it in stages from Tick once stopped.
 */
namespace CalteRia.Audio
{
    using global::CalteRia.Context;
    using global::CalteRia.Types;
    using global::System;
    using global::System.IO;
    using Microsoft.Xna.Framework.Audio;
    using Range = global::CalteRia.Types.Range;

    public class SFX : IDisposable
    {
        /// <summary>
        /// Null when loading gave no effect, and for cached sounds before the first Play and after
        /// the staged release; most members then do nothing.
        /// </summary>
        private SoundEffect? _soundEffect = null;
        public bool IsVO { get; private set; } = false;

        /// <summary>
        /// Play rotates each newly started instance into slot 0, so slot 0 holds the most recent
        /// start, which is why Volume and IsLooped read slot 0.
        /// </summary>
        private SoundEffectInstance? []? _soundEffectInstance = null;
        private SFXChannel[]? _channels = null;
        /// <summary>
        /// Set when a forced Play had to stop an instance; Tick keeps calling Play until it finds a
        /// stopped slot, and Stop clears the request.
        /// </summary>
        private bool _requestPlay = false;
        /// <summary>
        /// Set by a successful Play and cleared by Tick at each frame change; a looping sound whose
        /// flag is still false at a frame change is stopped, so a loop must be requested again
        /// between frame changes.
        /// </summary>
        private bool _keepPlaying = false;
        private bool _isMuted = false;

        /// <summary>
        /// Per-sound multiplier applied to every volume written through SetVolumeInternal.
        /// </summary>
        private float _playVolume = 1.0f;
        /// <summary>
        /// Volume restored on unmute; while muted, volume changes land here instead of on the
        /// instances.
        /// </summary>
        private float _mutedVolume = 1.0f;
        /// <summary>
        /// Player id stored with a deferred forced play so the retry in Tick passes it back to
        /// Play; -1 when nothing is pending.
        /// </summary>
        private int _playerIdRequest = -1;

        private SoundCutOffType _cutOffType = SoundCutOffType.CutOff;
        private SoundLoopType _loopType = SoundLoopType.NoLoop;
        /// <summary>
        /// Stays null for a zero range; otherwise each started instance gets a random pitch from
        /// this range.
        /// </summary>
        private Range? _pitch = null;

        public DateTime LastPlayed { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// FadeIn and FadeOut count _fadeTimer down from _fadeDuration in Tick; FadedOut holds the
        /// volume at zero until a new fade starts.
        /// </summary>
        private FadeState _fadeState = FadeState.None;
        private float _fadeTimer = 0.0f;
        private float _fadeDuration = 0.0f;

        /// <summary>
        /// Seconds after a play during which Play does nothing; _cooldownTimer counts down from
        /// this value in Tick.
        /// </summary>
        private float _cooldown = 0.0f;              
        private float _cooldownTimer = 0.0f;          

        /// <summary>
        /// Set only by the byte-array constructor; such sounds build their effect from _cachedData
        /// when played and are released in stages once stopped.
        /// </summary>
        private bool _isFromCached = false;
        private byte[]? _cachedData = null;
        private int _cachedPoolSize = -1;
        private SoundLoopType _cachedLoopType = SoundLoopType.NoLoop;

        /// <summary>
        /// Loads no audio; used by both loading constructors and by subclasses such as SFXGroup,
        /// for which Play only marks the sound as played.
        /// </summary>
        public SFX(string soundId, float cooldown)
        {
            this.SoundID = soundId;
            _cooldown = cooldown;
        }

        public SFX(string filename, float volume, int poolSize, SoundLoopType loopType, SFXChannel[] channels, SoundCutOffType cutOffType, Range randomPitch, bool isVO, float cooldown)
            : this(Path.GetFileNameWithoutExtension(filename), cooldown)
        {
                // The array is sized to poolSize, but when looping only slot 0 receives an
                // instance, giving a looping sound a single voice.
                _soundEffectInstance = new SoundEffectInstance[poolSize];
                    _soundEffect = ContextManager.Singleton.LoadContent<SoundEffect>(filename, true, false);
                    _playVolume = volume;
                    IsVO = isVO;

                    // Counts i from N-1 down to 0; e.g. poolSize 3 with NoLoop fills slots 2, 1
                    // and 0.
                    for (int i = loopType == SoundLoopType.NoLoop ? poolSize : 1; i-- > 0;)
                    {
                        if (_soundEffect != null)
                        {
                            _soundEffectInstance[i] = _soundEffect.CreateInstance();
                            _soundEffectInstance[i]!.IsLooped = loopType != SoundLoopType.NoLoop;
                        }
                    }

                    _channels = channels;
                    _cutOffType = cutOffType;
                    _loopType = loopType;

                    if (randomPitch != Range.Zero)
                        _pitch = randomPitch;

                    // Writes 1.0 times _playVolume to the new instances.
                    this.Volume = 1.0f;
                }

        /// <summary>
        /// Defers all audio allocation: only the bytes and pool settings are kept, and Play builds
        /// the effect and instances on first use.
        /// </summary>
        public SFX(string assetName, byte[] data, float volume, int poolSize, SoundLoopType loopType, SFXChannel[] channels, SoundCutOffType cutOffType, Range randomPitch, bool isVO, float cooldown) // Came from cache 
            : this(assetName, cooldown)
        {
            _isFromCached = true;
            _cachedData = data;
            _cachedPoolSize = poolSize;
            _cachedLoopType = loopType;

            _playVolume = volume;
            IsVO = isVO;

            _channels = channels;
            _cutOffType = cutOffType;
            _loopType = loopType;

            if (randomPitch.Min != 0 || randomPitch.Max != 0)
                _pitch = randomPitch;

            // No effect exists yet, so this reaches SetVolumeDirect, which does nothing; Play
            // applies the volume when it builds the pool.
            this.Volume = 1.0f;
        }


        public string? SoundID { get; protected set; }

        /// <summary>
        /// Reads the real instance volume, which already includes _playVolume (set 0.5 with
        /// _playVolume 0.8 reads back 0.4); with no instances it returns _playVolume alone. Writes
        /// are ignored while any fade state other than None is active, FadedOut included.
        /// </summary>
        public float Volume
        {
            get
            {
                if (_soundEffect != null && _soundEffectInstance != null && _soundEffectInstance.Length > 0)
                    return _soundEffectInstance[0]!.Volume;

                return _playVolume;
            }
            set
            {
                if (_fadeState == FadeState.None)
                    this.SetVolumeInternal(value, false);
            }
        }

        private void SetVolumeDirect(float volume)
        {
            if (_soundEffect != null && _soundEffectInstance != null)
            {
                for (int i = 0; i < _soundEffectInstance.Length; i++)
                {
                    _soundEffectInstance[i]!.Volume = volume;
                }
            }
        }


        /// <summary>
        /// ignoreMuted lets the mute path itself write zero to the instances; otherwise a muted
        /// sound only updates the value restored on unmute.
        /// </summary>
        private void SetVolumeInternal(float volume, bool ignoreMuted)
        {
            if (IsMuted && ignoreMuted == false)
            {
                _mutedVolume = volume * _playVolume;
            }
            else
            {
                this.SetVolumeDirect(volume * _playVolume);
            }
        }


        /// <summary>
        /// True if any pooled instance is playing; false when nothing is loaded.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                if (_soundEffect != null && _soundEffectInstance != null)
                {
                    for (int i = 0; i < _soundEffectInstance.Length; i++)
                    {
                        if (_soundEffectInstance[i]!.State == SoundState.Playing)
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// True only when every instance is stopped, and also when nothing is loaded, which lets
        /// Tick begin the release of a cached sound.
        /// </summary>
        public bool IsStopped
        {
            get
            {
                if (_soundEffect != null && _soundEffectInstance != null)
                {
                    for (int i = 0; i < _soundEffectInstance.Length; i++)
                    {
                        if (_soundEffectInstance[i]!.State != SoundState.Stopped)
                            return false;
                    }
                }

                return true;
            }
        }


        /// <summary>
        /// Lets channels keep counting this sound as active while a deferred forced play waits.
        /// </summary>
        public bool WantsToPlay
        {
            get
            {
                return _requestPlay;
            }
        }

        public bool IsMuted
        {
            get
            {
                return _isMuted;
            }
            // Muting saves the current instance volume and silences only on the false-to-true
            // change, so a second mute cannot overwrite the saved value with zero. Unmuting writes
            // the saved value straight to the instances, skipping _playVolume because the saved
            // value already includes it.
            set
            {
                if (value == true)
                {
                    if (_isMuted == false)
                    {
                        _mutedVolume = Volume;
                        SetVolumeInternal(0, true);
                    }
                }
                else
                {
                    SetVolumeDirect(_mutedVolume);
                }
                _isMuted = value;
            }
        }

        /// <summary>
        /// Reads slot 0 only; all instances of one sound share the same loop setting.
        /// </summary>
        public bool IsLooped
        {
            get
            {
                if (_soundEffect == null || _soundEffectInstance == null)
                    return false;
                else
                    return _soundEffectInstance[0]!.IsLooped;
            }
        }

        /// <summary>
        /// Length of the loaded effect in seconds; 0 for a cached sound before its first Play or
        /// after release.
        /// </summary>
        public float Duration
        {
            get
            {
                if (_soundEffect == null)
                    return 0;
                else
                    return (float)_soundEffect!.Duration.TotalSeconds;
            }
        }

        /// <summary>
        /// True while the timer set by MarkAsPlayed is still above zero.
        /// </summary>
        protected bool OnCooldown => _cooldownTimer > 0f;

        public SoundLoopType LoopType => _loopType;

        public SoundCutOffType CutOff => _cutOffType;

        public bool IsPaused
        {
            get
            {
                if (_soundEffect != null && _soundEffectInstance != null)
                {
                    for (int i = 0; i < _soundEffectInstance.Length; i++)
                    {
                        if (_soundEffectInstance[i]!.State == SoundState.Paused)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

        }

        // Destructor
        ~SFX()
        {
            this.Dispose(false);
        }

        // Dispose the object
        public void Dispose()
        {
            this.Dispose(true);

            // Suppress finalisation of this disposed instance.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly or indirectly by a user's code. Managed and unmanaged resources can be disposed.
        // If disposing equals false, the method has been called by the runtime from inside the finalizer and you should not reference other objects.
        // Only unmanaged resources can be disposed.
        private void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                // Check that the object has not been already disposed
                if (_soundEffectInstance != null)
                {               
                    // Unregisters from the channels before the instances they query are disposed.
                    foreach (var channel in _channels!)
                        channel.CleanUpSFX(this);

                    foreach (var sfx in _soundEffectInstance)
                        sfx?.Dispose();

                    // Nulling the array makes a second Dispose call skip this block.
                    _soundEffectInstance = null;

                    if (_soundEffect != null)
                    {
                        _soundEffect!.Dispose();
                        _soundEffect = null;
                    }
                }
            }
        }

        public virtual void Tick(float deltaTime)
        {
            // May drop below zero; OnCooldown only tests for a positive value, and MarkAsPlayed
            // resets it.
            if (_cooldownTimer > 0f)
                _cooldownTimer -= deltaTime;

            // If it wants to play, see if we can start now
            if (_requestPlay)
            {
                // Retries a deferred forced play without forcing again, using the player id stored
                // when it was deferred.
                Play(false, _playerIdRequest);
            }

            // Unless the context sustains looping sounds, each frame change stops a looping sound
            // that Play has not marked since the previous frame change, then resets the mark.
            if (ContextManager.Singleton.FrameChanged && !ContextManager.Singleton.SustainCurrentLoopingSounds)
            {
                if (_keepPlaying == false && IsPlaying && IsLooped)
                {
                    Stop(false);
                }

                _keepPlaying = false;
            }

       

            // Fades advance only while an instance is playing, so a paused or stopped sound keeps
            // its remaining fade time.
            if (IsPlaying)
            {
                switch (_fadeState)
                {
                    case FadeState.FadeIn:
                        _fadeTimer -= deltaTime;
                        if (_fadeTimer < 0.0f)
                        {
                            _fadeTimer = 0.0f;
                            _fadeState = FadeState.None;
                        }

                        Paris.System.Utilities.Assert.Throw(_fadeDuration > 0, "Invalid fade duration");
                        // Raises the global sound volume as the timer runs down; e.g. duration 2 s
                        // with 0.5 s elapsed leaves 1.5 and a factor of 1 - 1.5/2 = 0.25.
                        SetVolumeInternal(AudioManager.Singleton.FinalSoundVolume * (1.0f - _fadeTimer / _fadeDuration), false);
                        break;

                    case FadeState.FadeOut:
                        _fadeTimer -= deltaTime;
                        if (_fadeTimer < 0.0f)
                        {
                            _fadeTimer = 0.0f;
                            _fadeState = FadeState.FadedOut;                      
                        }

                        Paris.System.Utilities.Assert.Throw(_fadeDuration > 0, "Invalid fade duration");
                        // Factor is remaining time over duration, e.g. 1.5 s of 2 s left gives
                        // 0.75, reaching 0 as the state turns to FadedOut.
                        SetVolumeInternal(AudioManager.Singleton.FinalSoundVolume * (_fadeTimer / _fadeDuration), false);
                        break;

                    case FadeState.FadedOut:
                        // Writes zero again every tick while playing, so an unmute cannot leave a
                        // faded-out sound audible.
                        SetVolumeInternal(0, false);
                        break;

                }
            }

            // A stopped cached sound starts releasing its resources, one stage per Tick, beginning
            // with its channel registrations.
            if (_clearState == ClearState.None && this.IsStopped && _isFromCached)
            {
                _clearState = ClearState.Channels;
            }

            ClearForIOS();
        }



        /// <summary>
        /// A non-positive duration skips the fade and sets the volume straight to the global sound
        /// volume.
        /// </summary>
        public void FadeIn(float duration)
        {
            if (duration > 0)
            {
                _fadeTimer = duration;
                _fadeDuration = duration;
                _fadeState = FadeState.FadeIn;
            }
            else
            {
                SetVolumeInternal(AudioManager.Singleton.FinalSoundVolume, false);
            }

        }

        /// <summary>
        /// A non-positive duration drops the volume to zero at once without entering a fade state.
        /// </summary>
        public void FadeOut(float duration)
        {
            if (duration > 0)
            {
                _fadeTimer = duration;
                _fadeDuration = duration;
                _fadeState = FadeState.FadeOut;
            }
            else
            {
                SetVolumeInternal(0, false);
            }
        }


        /// <summary>
        /// Requires the consent of every channel; a single refusal blocks the play.
        /// </summary>
        private bool CanPlay()
        {
            bool canPlay = true;

            foreach (var channel in _channels!)
            {
                if (!channel.CanAllowSFXToPlay(this))
                {
                    canPlay = false;
                    break;
                }
            }

            return canPlay;
        }

        /// <summary>
        /// Unmutes first so the channels start from an audible sound; PlaySFX may mute it again
        /// when its channel is full, and MarkAsPlayed then starts the cooldown.
        /// </summary>
        private void PlayInternal()
        {
            if (IsMuted)
                IsMuted = false;

            foreach (var channel in _channels!)
            {
                channel.PlaySFX(this);
            }


            MarkAsPlayed();
        }

        private void StopInternal()
        {
            if (_channels != null)
            {
                foreach (var channel in _channels!)
                {
                    channel.StopSFX(this);
                }
            }

        }

        /// <summary>
        /// Release stages of a cached sound; ClearForIOS handles one stage per Tick and then
        /// advances to the next.
        /// </summary>
        private enum ClearState
        {
            None,
            Channels,
            Instances,
            Effect,
            Done,
        }

        private ClearState _clearState = ClearState.None;

        private enum FadeState
        {
            None,
            FadeIn,
            FadeOut,
            FadedOut,
        }

        /// <summary>
        /// Starts the cooldown and records the time that SFXGroup compares to avoid repeating its
        /// last member.
        /// </summary>
        private void MarkAsPlayed()
        {
            _cooldownTimer = _cooldown;
            LastPlayed = DateTime.Now;
        }

        public virtual void Play(bool forcePlay, int playerID)
        {
            // Rebuilds whatever the staged release has freed, or builds the audio for the first
            // time, from the stored bytes.
            if (_isFromCached)
            {
                if (_soundEffect == null)
                {
                    _soundEffect = new SoundEffect(_cachedData, 36000, AudioChannels.Stereo);
                }


                if (_soundEffectInstance == null)
                {
                    _soundEffectInstance = new SoundEffectInstance[_cachedPoolSize];

                    for (int i = _cachedLoopType == SoundLoopType.NoLoop ? _cachedPoolSize : 1; i-- > 0;)
                    {
                        if (_soundEffect != null)
                        {
                            _soundEffectInstance[i] = _soundEffect.CreateInstance();
                            _soundEffectInstance[i]!.IsLooped = _cachedLoopType != SoundLoopType.NoLoop;
                        }
                    }

                    // Applies silence or the per-sound volume to the fresh instances, since
                    // earlier volume writes had nothing to reach.
                    this.SetVolumeDirect(IsMuted ? 0.0f : _playVolume);
                }

                // Did not request cleaning, just initialise
                _clearState = ClearState.None;
            }

            // With no effect loaded the call still counts as a play, so the cooldown and
            // LastPlayed advance.
            if (_soundEffect == null)
            {
                // Fake it to make it
                MarkAsPlayed();
                return;
            }

            // Reached only with real audio, because the path above returns first; SFXGroup
            // therefore tests OnCooldown itself.
            if (OnCooldown)
                return;

            // Clear out any sfx that might have just been stopped
            foreach (var channel in _channels!)
            {
                // Drops finished users first so the free-slot checks in CanPlay count only sounds
                // that are still active.
                channel.CleanupInactiveUsers();
            }

            if (CanPlay())
            {
                _keepPlaying = true;

                // Searches from the last slot, which holds the oldest start, for an instance that
                // has stopped.
                for (int i = _soundEffectInstance!.Length - 1; i >= 0; i--)
                {
                    if (_soundEffectInstance[i]!.State == SoundState.Stopped)
                    {
                        try
                        {
                            // A platform limit on simultaneous instances is swallowed; the sound
                            // is still registered and marked as played below.
                            _soundEffectInstance[i]!.Play();
                        }
                        catch (InstancePlayLimitException)
                        {
                            // silenced
                        }

                        if (_pitch != null)
                            _soundEffectInstance[i]!.Pitch = _pitch!.Value.GetRandomFloat();

                        // Moves the started instance into slot 0 and shifts the others up; e.g.
                        // [A, B, C] with C started becomes [C, A, B], keeping starts ordered
                        // newest to oldest.
                        if (_soundEffectInstance.Length > 1)
                        {
                            var temp = _soundEffectInstance[i];

                            for (int j = i; j > 0; j--)
                                _soundEffectInstance[j] = _soundEffectInstance[j - 1];

                            _soundEffectInstance[0] = temp;
                        }

                        _requestPlay = false;
                        _playerIdRequest = -1;

                        this.PlayInternal();
                        return;
                    }
                }

                // With every instance busy, a forced non-looping play stops the last slot, the
                // oldest start, and records a request; the retry from Tick then starts the freed
                // slot.
                if (forcePlay && _requestPlay == false && !IsLooped)
                {
                    _playerIdRequest = playerID;
                    _soundEffectInstance[^1]!.Stop();
                    _requestPlay = true;
                    this.PlayInternal();
                }

            }
        }

        public void Stop(bool immediate = false)
        {
            if (_soundEffect != null && _soundEffectInstance != null)
            {
                for (int i = 0; i < _soundEffectInstance.Length; i++)
                {
                    // Looping instances stop immediately unless the loop type is LoopNoInterrupt,
                    // and every instance stops immediately when immediate is set; otherwise
                    // Stop(false) lets the sound end as authored.
                    _soundEffectInstance[i]!.Stop(_soundEffectInstance[i]!.IsLooped && _loopType != SoundLoopType.LoopNoInterrupt || immediate);
                }
            }


            _requestPlay = false;
            // Unregistering lets a channel unmute a sound that was waiting with
            // MuteUntilChannelFree.
            this.StopInternal();
        }

        /// <summary>
        /// Touches only playing instances, so stopped slots stay free for Play.
        /// </summary>
        public void Pause()
        {
            if (_soundEffect != null && _soundEffectInstance != null)
            {
                for (int i = 0; i < _soundEffectInstance.Length; i++)
                {
                    if (_soundEffectInstance[i]!.State == SoundState.Playing)
                        _soundEffectInstance[i]!.Pause();
                }
            }
        }

        /// <summary>
        /// Touches only paused instances, leaving stopped ones stopped.
        /// </summary>
        public void Resume()
        {
            if (_soundEffect != null && _soundEffectInstance != null)
            {
                for (int i = 0; i < _soundEffectInstance.Length; i++)
                {
                    if (_soundEffectInstance[i]!.State == SoundState.Paused)
                        _soundEffectInstance[i]!.Resume();
                }
            }
        }

        /// <summary>
        /// Runs one release stage per call: channel registrations, then instances, then the effect,
        /// ending at Done; Play rebuilds anything released.
        /// </summary>
        private void ClearForIOS()
        {
            if (_clearState == ClearState.None || _clearState == ClearState.Done)
                return;

            switch (_clearState)
            {
                case ClearState.Channels:
                    if (_channels != null)
                    {
                        foreach (var channel in _channels!)
                            channel.CleanUpSFX(this);
                    }
                    break;

                case ClearState.Instances:
                    if (_soundEffectInstance != null)
                    {
                        foreach (var sfx in _soundEffectInstance)
                            sfx?.Dispose();

                        _soundEffectInstance = null;
                    }
                    break;

                case ClearState.Effect:
                    if (_soundEffect != null)
                    {
                        _soundEffect!.Dispose();
                        _soundEffect = null;
                    }
                    break;
            }


            // Advances even when the member was already null, so the release reaches Done after
            // three calls unless Play resets it.
            _clearState++;
        }
    }
}
