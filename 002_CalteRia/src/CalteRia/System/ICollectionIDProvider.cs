/*
 * Creates collection ids from a source and a string, and lists the string values available for a
 * source.
 */
using System;
using System.Collections.Generic;

namespace CalteRia.System;

public interface ICollectionIDProvider
{
    bool CacheList { get; }

    Type IDType { get; }

    CollectionID CreateID(CollectionID source, string id);
    IEnumerable<string> GetValues(CollectionID source);
}
