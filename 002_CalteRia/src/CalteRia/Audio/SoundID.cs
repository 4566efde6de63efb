/*
 * Holds references to sound effects by name for the game and its editing tools. SoundID stores a
 * name and turns it into an index through AudioManager, caching the result until the name changes.
 * SoundIDProvider lists every sound effect's name and makes SoundIDs from them, and
 * SoundIDCollection and SoundItem hold these references for editors.
 */
using System;
using System.Collections.Generic;

namespace CalteRia.Audio
{
    [System.TypeDecorator("System.ComponentModel.TypeConverterAttribute, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", "SyrirenEditor.Editor.TypeEditor.ListCollectionConverter`1[[CalteRia.Audio.SoundID, CalteRia]], SyrirenEditor")]
    [System.TypeDecorator("Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObjectAttribute, Xceed.Wpf.Toolkit")]
    public class SoundIDCollection : List<SoundID>
    {
        public SoundIDCollection() : base()
        { }
        public SoundIDCollection(SoundIDCollection other) : base(other)
        { }
        public SoundIDCollection(IEnumerable<SoundID> other) : base(other)
        { }
    }

    public class SoundID : System.CollectionID
    {
        /// <summary>
        /// -1 means the index has not been looked up yet.
        /// </summary>
        private int _index = -1;

        public SoundID()
        {
        }

        public SoundID(string id)
        {
            ID = id;
        }

        public override string ID
        {
            get => base.ID;
            set
            {
                // Clears the cached index so the next GetIndex looks up the new name.
                _index = -1;
                base.ID = value;
            }
        }

        /// <summary>
        /// Empty IDs give -1 without a lookup. A lookup result of -1 is not cached, so later calls
        /// try again.
        /// </summary>
        public int GetIndex()
        {
            if (!IsEmpty)
            {
                if (_index == -1)
                {
                    _index = AudioManager.Singleton.GetSFXIDByName(ID);
                }
                return _index;
            }
            return -1;
        }
    }

    public class SoundIDProvider : System.ICollectionIDProvider
    {
        public bool CacheList => true;
        public Type IDType => typeof(SoundID);
        public System.CollectionID CreateID(System.CollectionID source, string id)
        {
            return new SoundID(id);
        }
        /// <summary>
        /// Lists the names in index order, so position i in the list is the sound that GetIndex
        /// would resolve to i.
        /// </summary>
        public IEnumerable<string> GetValues(System.CollectionID source)
        {
            List<string> soundLists = new List<string>();
            int count = AudioManager.Singleton.GetSFXCount();
            for (int i = 0; i < count; i++)
                soundLists.Add(AudioManager.Singleton.GetSFX(i).SoundID);

            return soundLists;
        }
    }

    /// <summary>
    /// This can be used by tools to reference sounds.
    /// </summary>
    public class SoundItem
    {
        public SoundItem()
        {
            Snd = new SoundID();
        }
        public SoundItem(SoundID snd)
        {
            Snd = snd;
        }
        /// <summary>
        /// Shows the sound's name, for example in editor lists.
        /// </summary>
        public override string ToString()
        { 
            return Snd.ID;
        }

        /// <summary>
        /// The Snd to play
        /// </summary>
        public SoundID Snd { get; set; }
    }
}
