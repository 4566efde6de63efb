/*
 * A dictionary that keeps insertion order: keys and values sit in parallel lists at the same
 * index, and a hash map from key to index gives fast lookup. Removing an entry shifts later
 * entries down one place and rewrites their stored indices. Every mutation bumps a revision
 * counter, which enumerators check so that changing the dictionary during enumeration throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Paris.System.Utilities
{
    public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Invariant: indexByKey[keys[i]] == i for every i, and keys and values always have the
        /// same length.
        /// </summary>
        private Dictionary<TKey, int> indexByKey;
        private List<TKey> keys;
        private List<TValue> values;
        /// <summary>
        /// Bumped by every add, replace, remove and clear; enumerators snapshot it when created.
        /// </summary>
        private int revision;

        public OrderedDictionary()
        {
            indexByKey = new Dictionary<TKey, int>();
            keys = new List<TKey>();
            values = new List<TValue>();
            revision = 0;
        }

        public int Count
        {
            get { return keys.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public TValue this[TKey key]
        {
            get
            {
                if (key == null) throw new ArgumentNullException("key is null");
                if (indexByKey.TryGetValue(key, out int index))
                    return values[index];
                else
                    throw new KeyNotFoundException();
            }
            set
            {
                if (key == null) throw new ArgumentNullException("key is null");
                if (indexByKey.TryGetValue(key, out int index))
                {
                    // Replacing an existing key keeps its position. The revision still changes, so
                    // open enumerators throw even though Count is unchanged.
                    keys[index] = key;
                    values[index] = value;
                    revision++;
                }
                else
                {
                    AddNew(key, value);
                }
            }
        }

        public ICollection<TKey> Keys
        {
            // Returns the backing list itself, not a copy.
            get { return keys; }
        }

        public ICollection<TValue> Values
        {
            get { return values; }
        }

        private void AddNew(TKey key, TValue value)
        {
            keys.Add(key);
            values.Add(value);
            // The new entry's index is the last list position, which keeps the order of insertion.
            indexByKey[key] = keys.Count - 1;
            revision++;
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Add(TKey key, TValue value)
        {
            if (key == null) throw new ArgumentNullException("key is null");
            // Unlike the indexer's setter, Add refuses an existing key.
            if (indexByKey.TryGetValue(key, out _))
                throw new ArgumentException("An element with the same key already exists in the dictionary.");
            AddNew(key, value);
        }

        public void Clear()
        {
            keys.Clear();
            values.Clear();
            indexByKey.Clear();
            revision++;
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            if (indexByKey.TryGetValue(item.Key, out int index))
                return EqualityComparer<KeyValuePair<TKey, TValue>>.Default.Equals(item, new KeyValuePair<TKey, TValue>(keys[index], values[index]));
            return false;
        }

        public bool ContainsKey(TKey key)
        {
            // There is no null check of its own; a null key reaches Dictionary.ContainsKey, which
            // throws ArgumentNullException.
            return indexByKey.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            if (array == null) throw new ArgumentNullException("array is null");
            if (arrayIndex < 0) throw new ArgumentOutOfRangeException("arrayIndex is less than 0");
            // Example: Count 3, arrayIndex 2 and an array of length 4 gives 5 > 4, so this throws.
            if (arrayIndex + Count > array.Length)
                throw new ArgumentException("The number of elements in the source is greater than the available space from arrayIndex to the end of the destination array.");

            for (int i = 0; i < Count; i++)
            {
                array[arrayIndex + i] = new KeyValuePair<TKey, TValue>(keys[i], values[i]);
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// Indices are fixed up before the lists shrink, because the loop reads keys[i] at the old
        /// positions. Example: with keys [a, b, c], removing b drops its map entry, moves c from 2
        /// to 1, then removes position 1 from both lists. The cost is linear in the number of
        /// entries after the removed one.
        /// </summary>
        private void RemoveAtIndex(int index)
        {
            indexByKey.Remove(keys[index]);
            for (int i = index + 1; i < Count; i++)
            {
                indexByKey[keys[i]] = indexByKey[keys[i]] - 1;
            }

            values.RemoveAt(index);
            keys.RemoveAt(index);
            revision++;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            if (indexByKey.TryGetValue(item.Key, out int index))
            {
                // Removes only when the stored value also equals the given one.
                if (EqualityComparer<KeyValuePair<TKey, TValue>>.Default.Equals(item, new KeyValuePair<TKey, TValue>(keys[index], values[index])))
                {
                    RemoveAtIndex(index);
                    return true;
                }
            }
            return false;
        }

        public bool Remove(TKey key)
        {
            if (key == null) throw new ArgumentNullException("key is null");
            if (indexByKey.TryGetValue(key, out int index))
            {
                RemoveAtIndex(index);
                return true;
            }
            return false;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (indexByKey.TryGetValue(key, out int index))
            {
                value = values[index];
                return true;
            }
            else
            {
                // A missing key yields the default value together with false.
                value = default(TValue);
                return false;
            }
        }

        public class Enumerator : IEnumerator<KeyValuePair<TKey, TValue>>
        {
            private OrderedDictionary<TKey, TValue> dictionary;
            private int index;
            private int revision;

            public Enumerator(OrderedDictionary<TKey, TValue> dictionary)
            {
                this.dictionary = dictionary;
                revision = dictionary.revision;
                // Starts before the first entry, so the first MoveNext lands on index 0.
                index = -1;
            }

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                // Any mutation since creation, including a value replacement, makes the next
                // MoveNext throw.
                if(revision != dictionary.revision) throw new InvalidOperationException("The collection was modified after the enumerator was created.");
                index++;
                return index < dictionary.Count;
            }

            public void Reset()
            {
                if (revision != dictionary.revision) throw new InvalidOperationException("The collection was modified after the enumerator was created.");
                index = -1;
            }

            object IEnumerator.Current
            {
                get
                {
                    if (index >= 0 && index < dictionary.Count)
                        return Current;
                    else
                        throw new InvalidOperationException();
                }
            }

            public KeyValuePair<TKey, TValue> Current
            {
                get
                {
                    // Outside the valid range this returns the default pair, whereas the
                    // non-generic Current above throws.
                    if (index >= 0 && index < dictionary.Count)
                        return new KeyValuePair<TKey, TValue>(dictionary.keys[index], dictionary.values[index]);
                    else
                        return default(KeyValuePair<TKey, TValue>);
                }
            }
        }
    }
}
