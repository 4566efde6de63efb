/*
 * Lets the CollectionID system create InputActionID values and list their choices. New IDs resolve
 * themselves from their name, then take the set of the source ID when the source is an
 * InputActionID. The choices are the action names of the source ID's set, or none when there is no
 * source.
 */
using CalteRia.System;
using System;
using System.Collections.Generic;

namespace Paris.System.Input
{
    class InputActionIDProvider : ICollectionIDProvider
    {
        public bool CacheList => false;

        public Type IDType => typeof(InputActionID);

        public CollectionID CreateID(CollectionID source, string id)
        {
            InputActionID result = new InputActionID(id);
            if (source is InputActionID)
            {
                InputActionID sourceActionID = (InputActionID)source;
                result.Set = sourceActionID.Set;
            }
            return result;
        }

        public IEnumerable<string> GetValues(CollectionID source)
        {
            if (source != null) return ((InputActionID)source).GetValues();
            return new List<string>();
        }
    }
}
