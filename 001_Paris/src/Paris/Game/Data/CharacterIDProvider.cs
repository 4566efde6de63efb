/*
 * Supplies CharacterID values for selection: it lists the internal names of the characters in
 * CharacterManager and wraps a chosen name in a new CharacterID.
 */
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.System;
using Paris.Game.System;
using System;
using System.Collections.Generic;

namespace Paris.Game.Data
{
    public class CharacterIDProvider : ICollectionIDProvider
    {
        /// <summary>
        /// Static and filled only on the first GetValues call, so all provider instances share one
        /// list. Characters added to the manager later do not appear in it.
        /// </summary>
        private static List<string> _characterInternalNames;

        public bool CacheList => true;
        public Type IDType => typeof(CharacterID);

        /// <summary>
        /// The source argument is ignored; the new ID depends only on the string.
        /// </summary>
        public CollectionID CreateID(CollectionID source, string id)
        {
            return new CharacterID(id);
        }

        public IEnumerable<string> GetValues(CollectionID source)
        {
            if (_characterInternalNames == null)
            {
                _characterInternalNames = new List<string>();
                foreach (var character in CharacterManager.Singleton.Characters)
                    _characterInternalNames.Add( character.InternalName );
            }

            return _characterInternalNames;
        }
    }
}
