/*
 * Serializable collection ID that names a character by internal name and lazily caches that
 * character's position in CharacterManager.Characters. The cached index is -1 until resolved, and
 * changing ID resets it, so the next lookup searches again under the new name.
 */
using CalteRia;
using CalteRia.System;
using Paris.Game.System;

namespace Paris.Game.Data
{
    [ParisSerializable]
    public class CharacterID : CollectionID
    {
        /// <summary>
        /// -1 means either not resolved yet or not found; RefreshIndex treats both the same way.
        /// </summary>
        private int _index = -1;

        public CharacterID() { }
        public CharacterID(string id)
        {
            ID = id;
        }

        public override string ID
        {
            get => base.ID;
            set
            {
                // Assigning the same value keeps the cached index, so re-setting an ID costs no
                // new lookup.
                if (base.ID != value)
                {
                    _index = -1;

                    base.ID = value;
                }
            }
        }

        void RefreshIndex()
        {
            // An empty ID skips the lookup. A name that is not found leaves -1, so it is searched
            // for again on every later call.
            if (!IsEmpty && _index == -1)
            {
                _index = CharacterManager.Singleton.GetCharacterIndexByInternalName(ID);
            }
        }

        public CharacterInfo GetCharacter()
        {
            if (!IsEmpty)
            {
                RefreshIndex();
                // Guards against -1, so an unknown name returns null instead of indexing the list.
                if (_index >= 0)
                    return CharacterManager.Singleton.Characters[_index];
            }
            return null;
        }

        /// <summary>
        /// Returns -1 for an empty ID or an unknown name; callers must check before using it as an
        /// index.
        /// </summary>
        public int GetCharacterIndex()
        {
            RefreshIndex();
            return _index;
        }
    }
}
