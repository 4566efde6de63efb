/*
 * Wraps a DLC name as a collection ID and turns it into a position among the DLCIds enum names,
 * leaving out "Count", so it can be cast to DLCIds or passed to DLCManager.Singleton.IsUnlocked.
 * That position is found on first use, cached per instance and cleared whenever ID changes, while
 * the name list is built once and shared by all instances. DLCIdProvider builds the same filtered
 * name list as the values to pick from and makes a DLCId from the chosen string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalteRia;
using CalteRia.System;
using CalteRia.System.DLC;
using Paris.Game.Data;


namespace Paris
{
    [ParisSerializable]
    public class DLCId : CollectionID
    {
        /// <summary>
        /// A value of -1 means the name is not resolved yet or matched no enum name; RefreshIndex
        /// searches again each time it finds -1.
        /// </summary>
        private int _index = -1;

        public DLCId()
        { }

        public DLCId(string id)
            : base()
        {
            ID = id;
        }

        public override string ID
        {
            get { return base.ID; }
            set 
            {
                // Only a real change of name clears the cached index, so assigning the same name
                // keeps the resolved value.
                if (base.ID != value)
                {
                    _index = -1;
                    base.ID = value;
                }
            }
        }

        /// <summary>
        /// Linear search that stops at the first match; if nothing matches, _index stays -1 and the
        /// search repeats on the next call.
        /// </summary>
        private void RefreshIndex()
        {
            if (!IsEmpty && _index == -1)
            {
                if (_dlcList == null)
                {
                    // Names come in Enum.GetNames order with "Count" removed: for names X, Y,
                    // Count the list is X, Y, and an ID of "Y" resolves to 1.
                    _dlcList = Enum.GetNames(typeof(DLCIds)).Where(x => x != "Count").ToArray();
                }
                for (int i = 0; i < _dlcList.Length && _index == -1; i++)
                {
                    if (_dlcList[i] == ID) _index = i;
                }
            }
        }

        public bool IsUnlocked()
        {
            // An empty ID counts as unlocked without asking DLCManager.
            if (IsEmpty) return true;
            RefreshIndex();
            return DLCManager.Singleton.IsUnlocked(_index);
        }
        public DLCIds GetDLC()
        {
            if (!IsEmpty)
            {
                RefreshIndex();
                // A name with no match falls through to None, the same result as an empty ID.
                if (_index >= 0) return (DLCIds)_index;
            }
            return DLCIds.None;
        }

        /// <summary>
        /// Shared by every DLCId and filled the first time any instance resolves a name.
        /// </summary>
        static string[] _dlcList;
    }

    public class DLCIdProvider : ICollectionIDProvider
    {
        /// <summary>
        /// Kept apart from DLCId's list, though it is built the same way.
        /// </summary>
        static string[] _dlcList;
        public bool CacheList { get { return true; } }
        public Type IDType { get { return typeof(DLCId); } }

        public CollectionID CreateID(CollectionID source, string id)
        {
            // The source ID is ignored, and the new ID comes only from the string.
            return new DLCId(id);
        }

        public IEnumerable<string> GetValues(CollectionID source)
        {
            if (_dlcList == null)
            {
                if (_dlcList == null)
                {
                    _dlcList = Enum.GetNames(typeof(DLCIds)).Where(x => x != "Count").ToArray();
                }
            }
            // Returns the same shared array on every call.
            return _dlcList;
        }
    }
}
