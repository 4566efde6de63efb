/*
 * Lets the collection-ID system build FontID values and offer font choices, listing the names
 * FontManager has registered so far; the list is cacheable.
 */
using CalteRia.System;
using Paris.System.Helper;
using Paris.System.Utilities;
using System;
using System.Collections.Generic;

namespace CalteRia.Graphics.Font
{
    public class FontIDProvider : ICollectionIDProvider
    {
        public bool CacheList => true;

        public Type IDType => typeof(FontID);

        public CollectionID CreateID(CollectionID source, string id)
        {
            return new FontID(id);
        }

        public IEnumerable<string> GetValues(CollectionID source)
        {
            return Renderer.Singleton.FontManager.FontNames;
        }
    }
}
