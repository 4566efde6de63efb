/*
 * Holds serializable audio configuration: master volumes, named playback channels, per-sound and
 * music entries, and sound groups. The nested classes are plain data holders. Their volume setters
 * clamp values into 0 to 100, and PoolSize raises anything below 1 to 1. The outer class owns
 * lists of these holders, and each list can be replaced wholesale through its property setter.
 * GetChannelNames copies channel names out of Channels. AlreadyInSoundList does a case-insensitive
 * SoundID lookup over Sounds only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalteRia;
using Newtonsoft.Json;
using CalteRia.Audio;
using Paris;

namespace CalteRia
{
    /// <summary>
    /// Holder for sound information.
    /// </summary>
    [ParisSerializable]
    public class SoundSettings
    {
        /// <summary>
        /// Master levels start at 100, the top of the range. Each setter passes the value through
        /// ParisMath.Clamp(value, 0, 100), so 150 is stored as 100 and -5 as 0.
        /// </summary>
        public class GlobalSoundSettings
        {
            private float _masterVolume = 100f;
            private float _masterMusicVolume = 100f;
            private float _masterSoundVolume = 100f;

            public GlobalSoundSettings()
            { }

            [DescriptionAttribute("Master Volume control (0 to 100)")]
            public float MasterVolume
            {
                get { return this._masterVolume; }
                set { _masterVolume = ParisMath.Clamp(value, 0, 100); }
            }

            [DescriptionAttribute("Master Music Volume control (0 to 100)")]
            public float MasterMusicVolume
            {
                get { return this._masterMusicVolume; }
                set { _masterMusicVolume = ParisMath.Clamp(value, 0, 100); }
            }

            [DescriptionAttribute("Master Sound Volume control (0 to 100)")]
            public float MasterSoundVolume
            {
                get { return this._masterSoundVolume; }
                set { _masterSoundVolume = ParisMath.Clamp(value, 0, 100); }
            }
        }

        /// <summary>
        /// Only Name raises PropertyChanged; setting Volume, MaxSounds or PlayType fires no event.
        /// Volume is clamped to 0 to 100, while MaxSounds and PlayType store whatever they are
        /// given.
        /// </summary>
        public class SoundChannel
        {
            string _name;
            float _volume = 100f;
            int _maxSounds = 1;
            SFXChannel.PlayRule _playType = SFXChannel.PlayRule.AlwaysPlay;
            public string Name
            {
                get { return _name; }
                set
                {
                    _name = value;
                    notifyPropertyChanged("Name");
                }
            }
            
            public float Volume
            {
                get { return _volume; }
                set { _volume = ParisMath.Clamp(value, 0, 100); }
            }
            public int MaxSounds
            {
                get { return _maxSounds; }
                set { _maxSounds = value; }
            }

            public SFXChannel.PlayRule PlayType
            {
                get { return _playType; }
                set { _playType = value; }
            }

            /// <summary>
            /// Raises PropertyChanged with the property name only when a handler is attached; the
            /// null check keeps an unsubscribed channel from throwing on a rename.
            /// </summary>
            private void notifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }
        public class SoundGroupInfo
        {
            public string ID { get; set; }

            private void notifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Every new group starts with an empty SoundList, no cooldown and a ChanceToPlay of
            /// 100.
            /// </summary>
            public SoundIDCollection SoundList { get; set; } = new SoundIDCollection();
            public float Cooldown { get; set; } = 0f;
            public int ChanceToPlay { get; set; } = 100;
        }
        /// <summary>
        /// Describes one playable sound. Volume is clamped to 0 to 100, and PoolSize never drops
        /// below 1. The other properties store their values unchanged.
        /// </summary>
        public class SoundInfo
        {
            string _soundID = "";
            float _volume = 100f;
            SoundLoopType _loopType = SoundLoopType.NoLoop;
            int _poolSize = 1;
            List<string> _channels = new List<string>();
            SoundCutOffType _cutOffType = SoundCutOffType.CutOff;
            float _pitchMin = 0f;
            float _pitchMax = 0f;
            public float Cooldown { get; set; } = 0f;
            public bool IsVO { get; set; } = false;

            /// <summary>
            /// Keeps the field defaults: an empty SoundID, volume 100, no loop, pool size 1, no
            /// channels, and IsVO false.
            /// </summary>
            public SoundInfo()
            {

            }
            public SoundInfo(string soundID)
            {
                SoundID = soundID;

                // StartsWith here is case-sensitive, so "VO_Intro" marks the sound as VO but
                // "vo_intro" does not. A null soundID throws at this call.
                if (SoundID.StartsWith("VO"))
                    IsVO = true;
            }

            public string SoundID
            {
                get { return _soundID; }
                set
                {
                    // Changing SoundID later does not recompute IsVO; only the constructor derives
                    // it.
                    _soundID = value;

                }
            }

            public float Volume
            {
                get { return _volume; }
                set { _volume = ParisMath.Clamp(value, 0, 100); }
            }

            /// <summary>
            /// Holds channel names as strings rather than SoundChannel objects. The getter returns
            /// the stored list itself, so edits made through it change this SoundInfo.
            /// </summary>
            public List<string> PlaybackChannels
            {
                get { return _channels; }
                set { _channels = value; }
            }

            public SoundLoopType LoopType
            {
                get { return _loopType; }
                set { _loopType = value; }
            }

            public int PoolSize
            {
                get { return _poolSize; }
                set { _poolSize = value;
                    // Any value below 1 becomes 1, so 0 or -3 stores 1, while 4 stays 4.
                    if (_poolSize < 1)
                        _poolSize = 1;
                }
            }

            public SoundCutOffType CutOffType
            {
                get { return _cutOffType; }
                set { _cutOffType = value; }
            }

            public float PitchMin
            {
                get { return _pitchMin; }
                set { _pitchMin = value; }
            }
            public float PitchMax
            {
                get { return _pitchMax; }
                set { _pitchMax = value; }
            }
        }

        private GlobalSoundSettings _globalSettings = new GlobalSoundSettings();
        public GlobalSoundSettings Settings
        {
            get { return this._globalSettings; }
            set { this._globalSettings = value; }
        }

        private List<SoundChannel> _channels = new List<SoundChannel>();

        public List<SoundChannel> Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }

        private List<SoundInfo> _sounds = new List<SoundInfo>();
        private List<SoundInfo> _music = new List<SoundInfo>();
        private List<SoundGroupInfo> _soundGroups = new List<SoundGroupInfo>();

        /// <summary>
        /// Builds a new BindingList on every call, in the order of Channels, and copies names as
        /// they are, including duplicates. Later renames or additions to Channels are not reflected
        /// in a list already returned.
        /// </summary>
        public BindingList<string> GetChannelNames()
        {
            BindingList<string> names = new BindingList<string>();
            foreach (SoundChannel channel in this.Channels)
                names.Add(channel.Name);

            return names;
        }

        public List<SoundGroupInfo> SoundGroups
        {
            get{ return _soundGroups; }
            set{ _soundGroups = value; }
        }

        public List<SoundInfo> Sounds
        {
            get { return _sounds; }
            set { _sounds = value; }
        }

        public List<SoundInfo> Music
        {
            get { return _music; }
            set { _music = value; }
        }

        /// <summary>
        /// Only _sounds is searched, so a matching entry in Music returns false.
        /// </summary>
        public bool AlreadyInSoundList(string filename)
        {
            foreach(SoundInfo sound in _sounds)
            {
                // Both sides are lowercased before comparing, so "Explosion.WAV" matches a SoundID
                // of "explosion.wav". The loop returns on the first match.
                if (filename.ToLower() == sound.SoundID.ToLower())
                    return true;
            }
            return false;
        }

    }
}
