/*
 * Plays a music track, optionally preceded by an intro, by streaming decoded audio from one or two
 * CAF files into a DynamicSoundEffectInstance. The constructor opens the streams. It creates the
 * sound instance from the last stream's format and takes a one-second byte buffer from a static
 * pool that all Song objects share. Play, Stop and Pause move a volatile state machine. Tick must
 * be called every frame: it adds to play time, copies the instance's stopped or paused state back,
 * and steps the fade and dim volumes. When the instance asks for more data, BufferNeededEvent
 * fills the buffer under bufferLock, moving from intro to main and padding with silence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ObjCRuntime;
using Foundation;
using AVFoundation;
using Microsoft.Xna.Framework.Audio;
using Paris;
using Paris.System.Helper;

namespace CalteRia.Audio
{
    public class Song : IDisposable
    {
        /// <summary>
        /// Seconds over which a change of DimVolume ramps from the old target to the new one.
        /// </summary>
        private const float SONG_DIM_DURATION = 0.3f;

        private string introFilePath;
        private string mainFilePath;
        /// <summary>
        /// Shared by fade-out and fade-in; every fade resets it to 0 when it starts.
        /// </summary>
        private float fadeTimer;
        private float fadeOutDuration;
        private float fadeInDuration;
        private float dimTimer;
        private float dimDuration;
        /// <summary>
        /// targetDimVolume is the value set through DimVolume. previousTargetDimVolume lets
        /// UpdateVolume notice a change, and startDimVolume is where the current ramp began.
        /// </summary>
        private float targetDimVolume = 1.0f;
        private float startDimVolume = 1.0f;
        private float previousTargetDimVolume = 1.0f;

		/// <summary>
		/// Index into streams, written by InternalPlay and advanced by BufferNeededEvent when a
		/// stream runs out.
		/// </summary>
		private volatile int currentStream;

        #region Properties

        public string IntroFilePath
        {
            get { return introFilePath; }
        }

        public string MainFilePath
        {
            get { return mainFilePath; }
        }

        /// <summary>
        /// Set to override StreamIndex next time Play is called.
        /// </summary>
        public int RequestedStreamIndex { get; set; }

        /// <summary>
        /// Set to override PositionInStream next time Play is called.
        /// </summary>
        public long RequestedPositionInStream { get; set; }

		/// <summary>
		/// The volume of the song
		/// </summary>
		public float Volume { get; set; }

        /// <summary>
        /// Another factor, but for controlling a fade effect separately.
        /// </summary>
        public float FadeVolumeScale { get; set; }

        /// <summary>
        /// The setter only stores the target; the ramp starts on the next UpdateVolume call with a
        /// positive deltaTime.
        /// </summary>
        public float DimVolume
        {
            get { return targetDimVolume; }
            set { targetDimVolume = value; }
        }

		/// <summary>
		/// Seconds added up by Tick while IsPlaying is true; Play resets it to 0.
		/// </summary>
		public float PlayTime { get; private set; }
        public float FadeInDuration {
            get { return fadeInDuration; }
            set { fadeInDuration = value; }
        }

        /// <summary>
        /// Current group of songs playing: 0, 1, 2...
        /// </summary>
        public int StreamIndex
        {
            get
            {
                return currentStream;
            }
            private set
            {
                currentStream = value;
            }
        }

		/// <summary>
		/// On this platform both accessors throw NotImplementedException.
		/// </summary>
		public long PositionInStream
		{
			get
			{
                return PlatformPositionInStream();
			}
            private set
            {
                PlatformSetPositionInStream(value);
            }
		}
        /// <summary>
        /// Loading and Loaded also count as playing, so Tick adds to PlayTime before Play is ever
        /// called.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return this.songState != State.Stopped &&
                       this.songState != State.Paused;
            }
        }
        public bool IsStopping 
        {
            get
            {
                return this.songState == State.FadingToStop ||
                       this.songState == State.Stopping;
            }
        }
        /// <summary>
        /// Loaded counts as loading too, so Tick neither updates volume nor syncs state until Play
        /// moves the state on.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return this.songState == State.Loading ||
                       this.songState == State.Loaded;
            }
        }
        public bool IsStopped
        {
            get { return songState == State.Stopped; }
        }
        public bool IsPausing
        {
            get
            {
                return this.songState == State.FadingToPause ||
                       this.songState == State.Pausing;
            }
        }
        public bool IsPaused
        {
            get { return songState == State.Paused; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Holds the intro at index 0 if there is one, then the main stream, so the last entry is
        /// always the main track.
        /// </summary>
        private List<StreamInfo> streams = new List<StreamInfo>();

        /// <summary>
        /// Guards streams, buffer and the reads of currentStream in BufferNeededEvent;
        /// PlatformDispose takes it before bufferAllocLock, the same order LoadMainSong uses.
        /// </summary>
        private object bufferLock = new object();

        private static object bufferAllocLock = new Object();
        /// <summary>
        /// A pool of read buffers shared by all songs: LoadMainSong takes one that is large enough,
        /// and PlatformDispose gives it back.
        /// </summary>
        private static List<byte[]> readBufferBytes = new List<byte[]>();

        #endregion
        
        public Song(string filename, string introFilename)
        {
            Volume = 1;
            FadeVolumeScale = 1;
            PlayTime = 0;

            this.introFilePath = introFilename;
            this.mainFilePath = filename;

            // -1 means no override is pending.
            this.RequestedStreamIndex = -1;
            this.RequestedPositionInStream = -1;

            this.songState = State.Loading;
            PlatformLoad();
        }

        /// <summary>
        /// An empty intro path leaves only the main stream in streams.
        /// </summary>
        public Song(string filename)
            : this(filename, "")
        {
        }

        /// <summary>
        /// Passes false, and PlatformDispose acts only when disposing is true, so finalization
        /// releases nothing.
        /// </summary>
        ~Song()
        {
			PlatformDispose(false);
        }
        public void Dispose()
        {
			PlatformDispose(true);
			GC.SuppressFinalize(this);
		}

        #region Public Methods

        /// <summary>
        /// Play time is counted before PlatformTick may change the state to Stopped or Paused, so
        /// the last frame before a stop is still counted.
        /// </summary>
        public void Tick(float deltaTime)
        {
            if(IsPlaying)
                PlayTime += deltaTime;

            PlatformTick();

            if (!IsLoading)
            {
                UpdateVolume(deltaTime);
            }
        }

        /// <summary>
        /// Play a song
        /// </summary>
        public void Play(bool loop)
        {
            // Resets the play clock on every call, including a resume from pause.
            PlayTime = 0;
            PlatformPlay(loop);
        }

		/// <summary>
		/// Stop the song, fading out over the given duration.
		/// </summary>
        public void Stop(float duration)
        {
            // already in the process of stopping, we don't care about switcharoos
            if (duration <= 0)
            {
                StopImmediate();
            }
            else if (!IsStopping && !IsStopped)
            {
				// Starts a fade-out that UpdateVolume advances each tick. The state leaves this
				// branch at once, so a later Stop call during the fade cannot change its duration.
				songState = State.FadingToStop;
				fadeTimer = 0;
				fadeOutDuration = duration;
            }
        }
        /// <summary>
        /// Stopping is a passing state; it becomes Stopped only when PlatformTick sees the sound
        /// instance stopped.
        /// </summary>
        private void StopImmediate()
        {
            if (songState != State.Stopping && songState != State.Stopped)
            {
                songState = State.Stopping;
                PlatformStop();
            }
        }
        /// <summary>
        /// When the pause is immediate, or the song is stopped or stopping, fadeInDuration is still
        /// recorded, because PreparePlayVolume uses it to fade in on the next Play. PauseImmediate
        /// ignores stopped or stopping songs.
        /// </summary>
        public void Pause(float fadeOutDuration, float fadeInDuration)
        {
            if ((fadeOutDuration <= 0 || IsStopped) || IsStopping)
            {
                fadeTimer = 0;
                this.fadeInDuration = fadeInDuration;
                PauseImmediate();
            }
            else if (!IsStopped && !IsStopping && !IsPausing && !IsPaused)
            {
				songState = State.FadingToPause;
				fadeTimer = 0;
				this.fadeOutDuration = fadeOutDuration;
                this.fadeInDuration = fadeInDuration;
            }
        }
        /// <summary>
        /// Pausing lasts until PlatformTick sees the instance paused.
        /// </summary>
        public void PauseImmediate()
        {
            if (songState != State.Stopping && songState != State.Stopped &&
                songState != State.Pausing && songState != State.Paused)
            {
                songState = State.Pausing;
                PlatformPause();
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Applies Volume × FadeVolumeScale × dimVolume to the instance. For example, with Volume
        /// 1, a fade-out of 2 s after 0.5 s (scale 0.75) and a dim half done from 1 to 0.4 (0.7),
        /// the instance gets 0.525.
        /// </summary>
        public void UpdateVolume(float deltaTime)
		{
			// A zero deltaTime, as PreparePlayVolume passes, only reapplies the current volume;
			// timers do not move and dim changes are not picked up.
			if(deltaTime > 0)
			{
				if (songState == State.FadingToStop || songState == State.FadingToPause)
                {
                    fadeTimer += deltaTime;
                    // Falls linearly from 1 to 0: at fadeTimer 1.5 of 2 s, 1 − 0.75 = 0.25.
                    FadeVolumeScale = fadeOutDuration > 0 ? 1.0f - ParisMath.Clamp(fadeTimer / (float) fadeOutDuration, 0.0f, 1.0f) : 0.0f;
                    // Hands off to the immediate stop or pause, which moves the state out of the
                    // fading states.
                    if (this.fadeTimer >= this.fadeOutDuration)
                    {
                        if (songState == State.FadingToStop)
                        {
                            StopImmediate();
                        }
                        else if (songState == State.FadingToPause)
                        {
                            PauseImmediate();
                        }
                    }
                }
                else if (songState == State.FadingToPlay)
                {
                    fadeTimer += deltaTime;
                    // Rises linearly from 0 to 1; once fadeTimer reaches fadeInDuration, the song
                    // counts as fully Playing.
                    FadeVolumeScale = fadeInDuration > 0 ? ParisMath.Clamp(fadeTimer / (float)fadeInDuration, 0.0f, 1.0f) : 1.0f;
                    if (this.fadeTimer >= this.fadeInDuration)
                    {
                        this.songState = State.Playing;
                    }
                }
				else
				{
                    // Any other state plays at full fade volume and keeps the fade timer at 0.
                    fadeTimer = 0;
                    FadeVolumeScale = 1.0f;
				}

                // A new target restarts the ramp from the previous target, not from the value
                // reached so far. A change from 1 to 0.4 gives dimVolume 0.7 after 0.15 s.
                if (this.targetDimVolume != this.previousTargetDimVolume)
                {
                    this.startDimVolume = previousTargetDimVolume;
                    dimTimer = 0;
                    dimDuration = SONG_DIM_DURATION;
                    this.previousTargetDimVolume = targetDimVolume;
                }
                dimTimer += deltaTime;
			}

            // Before any dim change dimDuration is 0, so dimScale is 0 and dimVolume equals
            // startDimVolume, which starts at 1.
            float dimScale = dimDuration != 0 ? ParisMath.Clamp(this.dimTimer / this.dimDuration, 0.0f, 1.0f) : 0;
            float dimVolume = dimScale * targetDimVolume + (1.0f - dimScale) * startDimVolume;

			PlatformSetVolume(Volume * FadeVolumeScale * dimVolume);
        }

        /// <summary>
        /// Picks a fade-in or full volume for the new play and resets all dim values to 1, which
        /// drops any DimVolume set earlier. The volume is applied at once so the instance starts at
        /// the right level.
        /// </summary>
        private void PreparePlayVolume()
        {
            if (fadeInDuration > 0)
            {
                this.fadeTimer = 0.0f;
                FadeVolumeScale = 0;
                songState = State.FadingToPlay;
            }
            else
            {
                FadeVolumeScale = 1;
                songState = State.Playing;
            }
            targetDimVolume = this.startDimVolume = this.previousTargetDimVolume = 1;

            UpdateVolume(0.0f);
        }
        #endregion

        #region Platform

        #region Load/Play/Stop

        /// <summary>
        /// One audio source per file. The constructor opens a CAF file through the base renderer;
        /// SampleRate and Channels come from its input format, and BufferNeededEvent reads bytes
        /// from it with Read.
        /// </summary>
        class StreamInfo : AQOfflineRenderer
        {
            public string debugFilename { get; private set; }
            
            public int SampleRate
            {
                get => (int)mInputFormat.SampleRate;
            }
            
            public int Channels
            {
                get => (int)mInputFormat.ChannelsPerFrame;
            }

			public StreamInfo(string filename)
			{
                debugFilename = filename;
                
                // The intro is skipped earlier when its path is empty, so only an empty main path
                // reaches this throw.
                if (string.IsNullOrEmpty(filename))
                    throw new NotImplementedException("Empty CAF path not supported!");
                // A name "theme" becomes "Audio\Music\theme", is normalized, has its backslashes
                // turned to slashes, and is then looked up as
                // ResourcesIOS/Content/Audio/Music/theme.caf under the bundle's resource URL.
                filename = PathManager.NormalizePath("Audio\\Music\\" + filename);
                filename = filename.Replace("\\","/");
                NSUrl resourcePath = NSBundle.MainBundle.ResourceUrl;
                NSUrl cafUrl = new NSUrl($"{resourcePath}/ResourcesIOS/Content/{filename}.caf");
                // Init our offline renderer with the CAF file
                DoAQOfflineRender(cafUrl);
			}

			public void Close()
			{
                AQClose();
			}
		}

		/// <summary>
		/// Also used as a lock object by InternalPlay and PlatformDispose.
		/// </summary>
		private DynamicSoundEffectInstance soundEffect;

        /// <summary>
        /// A pooled array that bufferHandle pins for as long as the song owns it. It may be longer
        /// than bufferSize, but only the first bufferSize bytes are used.
        /// </summary>
        byte[] buffer;
        int bufferSize;
        bool loop;
        
        private Task loadSong;

        GCHandle bufferHandle;
        
        const int SONG_MAX_READ_SIZE = 32767;
        /// <summary>
        /// Length in milliseconds of each submitted buffer; for 44100 Hz stereo 16-bit audio this
        /// is 176400 bytes.
        /// </summary>
        const int SONG_BUFFER_DURATION = 1000;
        const int SONG_MIN_PREBUFFER_COUNT = 0;

        /// <summary>
        /// Play leads to Playing or FadingToPlay, and Stop or Pause go through their fading and
        /// passing states. PlatformTick alone sets Stopped and Paused.
        /// </summary>
        enum State
        {
            Loading,
            Loaded,
            Playing,
            FadingToStop,
            Stopping,
            Stopped,
            FadingToPause,
            Pausing,
            Paused,
            FadingToPlay
        }
        volatile State songState;

		/// <summary>
		/// Load the actual audio object
		/// </summary>
        private void PlatformLoad()
        {
            LoadMainSong();
		}

        

		/// <summary>
		/// Waits for any pending load and stops playback, then disposes the instance under its own
		/// lock. Last it closes the streams and pins no more of the buffer, which goes back to the
		/// shared pool.
		/// </summary>
		private void PlatformDispose(bool disposing)
		{
			if (disposing && soundEffect != null)
			{
				if (loadSong != null)
				{
					if (!loadSong.IsCompleted)
						loadSong.Wait();
					loadSong.Dispose();
				}
				
				StopImmediate();
				
				lock(soundEffect)
				{
					soundEffect.Dispose();
					soundEffect = null;
				}
			
				lock (bufferLock)
				{
				foreach(StreamInfo stream in streams)
				{
					stream.Close();
				}
				streams.Clear();
                
                lock (bufferAllocLock)
                {
                    // Unpins the array before pooling it so that the next song can pin it again.
                    bufferHandle.Free();
                    readBufferBytes.Add(buffer);
                    buffer = null;
                }
				}
			}
		}

        private void PlatformSetPositionInStream(long value)
        {
            throw new NotImplementedException("PlatformSetPositionInStream not implemented with AAC playback");
		}
        private long PlatformPositionInStream()
        {
			throw new NotImplementedException("PlatformPositionInStream not implemented with AAC playback");
		}

		/// <summary>
		/// Returns early when streams were already opened, so a second call adds nothing.
		/// </summary>
		private void LoadMainSong()
        {
            if (streams.Count != 0)
                return;

            lock (bufferLock)
            {
                if (!String.IsNullOrEmpty(this.introFilePath))
                    streams.Add(new StreamInfo(this.introFilePath));

                streams.Add(new StreamInfo(this.mainFilePath));

                try
                {
                    // The instance uses the main stream's rate and channel count, and intro data
                    // is submitted in that same format.
                    this.soundEffect = new DynamicSoundEffectInstance(
                           streams[streams.Count - 1].SampleRate,
						   (AudioChannels)streams[streams.Count - 1].Channels
                       );
                }
                catch (Exception e)
                {
                    /* If parameters somehow cause an exception,
                 * abandon all hope and never set a buffer.
                 * Better than crashing, I guess?
                 */
                }

                /* If sound effect wasn't made, then don't bother with the buffer */
                if (soundEffect != null)
                {
                    // If creation failed, soundEffect stays null. InternalPlay then sets Stopped,
                    // and PlatformTick and BufferNeededEvent do nothing.
                    bufferSize = soundEffect.GetSampleSizeInBytes(
                        TimeSpan.FromMilliseconds(SONG_BUFFER_DURATION)
                    );

                    soundEffect.BufferNeeded += BufferNeededEvent;
                    lock (bufferAllocLock)
                    {
                        // Takes the first pooled array at least bufferSize long and removes it
                        // from the pool so no two songs share it; otherwise a new one is made.
                        buffer = readBufferBytes.FirstOrDefault(buf => buf.Length >= bufferSize);
                        if (buffer == null)
                        {
                            buffer = new byte[bufferSize];
                        }
                        else
                        {
                            readBufferBytes.Remove(buffer);
                        }
                        bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    }
                }
            }


            // Set even when no sound instance could be made.
            songState = State.Loaded;
        }

        /// <summary>
        /// Only ever moves the state to Stopped or Paused, never back to playing; this is how
        /// Stopping and Pausing end.
        /// </summary>
        private void PlatformTick()
		{
            if(soundEffect==null)
            {
                return;
            }

			if(!IsLoading)
			{
                if(soundEffect.State == Microsoft.Xna.Framework.Audio.SoundState.Stopped)
                {
                    this.songState = State.Stopped;
                }
                else if (soundEffect.State == Microsoft.Xna.Framework.Audio.SoundState.Paused)
                {
                    this.songState = State.Paused;
                }
			}
		}

        private void PlatformPlay(bool loop)
        {
            // Kept for BufferNeededEvent, which passes it to the stream reads.
            this.loop = loop;
            
            if (songState == State.Loading)
                loadSong.ContinueWith((task) => InternalPlay());
            else
				InternalPlay();
        }

        /// <summary>
        /// A pending stream index and position together override the start point. Otherwise
        /// playback restarts at the first stream unless it is resuming from a pause or stopping.
        /// Volume and state are set before the instance plays.
        /// </summary>
        private void InternalPlay()
        {
            if (this.soundEffect == null)
            {
                this.songState = Song.State.Stopped;
                return;
            }

            lock (soundEffect)
            {
                if (RequestedStreamIndex >= 0 && RequestedPositionInStream >= 0)
                {
                    this.StreamIndex        = RequestedStreamIndex;
                    this.PositionInStream   = RequestedPositionInStream;

                    RequestedStreamIndex            = -1;
                    RequestedPositionInStream       = -1;
                }
                else if(soundEffect != null && (soundEffect.State != Microsoft.Xna.Framework.Audio.SoundState.Paused) && !IsStopping)
                {                    
                    currentStream = 0;
                }

                if (this.soundEffect == null)
                {
					this.songState = State.Stopped;
					return;
				}

                PreparePlayVolume();
                if (!soundEffect.IsDisposed)
                    soundEffect.Play();                
            }            
        }
        private void PlatformStop()
        {     
            soundEffect?.Stop();
        }
        private void PlatformPause()
        {
            soundEffect?.Pause();
        }
        private void PlatformSetVolume(float volume)
        {
            if (soundEffect != null)
            {
                soundEffect.Volume = volume;
            }
        }
        #endregion

        #region Uncategorized methods
        /// <summary>
        /// A worked case: if the intro has 0.4 s left, the first read fills 40% of the buffer and
        /// the rest is zeroed. currentStream moves to the main track, and its first 0.6 s is read
        /// into the tail before the buffer is submitted.
        /// </summary>
        private void BufferNeededEvent(object sender, EventArgs e)
        {
            if (soundEffect == null || soundEffect.State == Microsoft.Xna.Framework.Audio.SoundState.Stopped || IsStopped || IsLoading)
                return;         // Sometimes this gets called by XNA even when State is not playing.  Need to make sure this doesn't happen or it messes up the SoundEffectInstance logic.

            lock (bufferLock)
            {
                // An index past the last stream submits nothing.
                if (currentStream >= streams.Count)
                {
                    return;
                }
                // The loop flag goes only to a read of the last stream, so the intro never
                // repeats.
                int bytesRead = streams[currentStream].Read(buffer, 0, bufferSize, loop && (currentStream == streams.Count - 1));
                if (bytesRead < bufferSize)
                {
                    if (currentStream < streams.Count - 1)
                    {
                        // If this is not the last stream, Advance to the next stream and try to fill the buffer
                        this.currentStream++;

                        //fill out the end of the buffer with 0's so the inner-loop switch doesn't click.
                        for (int i = bytesRead; i < bufferSize; i++)
                        {
                            buffer[i] = 0;
                        }

                        bytesRead += streams[currentStream].Read(buffer, bytesRead, bufferSize - bytesRead, loop);
                    }
                    else
                    {
                        //fill out the end of the buffer with 0's so the inner-loop switch doesn't click.
                        for (int i = bytesRead; i < bufferSize; i++)
                        {
                            buffer[i] = 0;
                        }
                        // After a non-looping main track ends, every later request submits a full
                        // buffer padded with silence.
                        bytesRead = bufferSize;
                    }
                }

                if (soundEffect != null)
                {
                    if (soundEffect.State != Microsoft.Xna.Framework.Audio.SoundState.Stopped)
                    {
                        // Submits only the bytes filled; after a stream switch this is the sum of
                        // both reads.
                        soundEffect.SubmitBuffer(buffer, 0, bytesRead);
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
