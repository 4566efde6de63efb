using System;
using System.Collections;
using System.Collections.Generic;

namespace Paris.System.Utilities
{
    /// <summary>
    /// A list of at most Capacity items: adding to a full list drops the oldest item. Index 0 is
    /// the oldest item kept and Count - 1 (Back) the newest.
    /// </summary>
    public class CircularList<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        /// <summary>
        /// Array index of the oldest item.
        /// </summary>
        private int _start = 0;

        public CircularList(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity));
            }
            _items = new T[capacity];
        }

        public int Capacity => _items.Length;

        public int Count { get; private set; }

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                return _items[(_start + index) % _items.Length];
            }
            set
            {
                CheckIndex(index);
                _items[(_start + index) % _items.Length] = value;
            }
        }

        /// <summary>
        /// The newest item.
        /// </summary>
        public T Back => this[Count - 1];

        /// <summary>
        /// The oldest item.
        /// </summary>
        public T Front => this[0];

        public void Add(T item)
        {
            if (Count < _items.Length)
            {
                _items[(_start + Count) % _items.Length] = item;
                Count++;
            }
            else
            {
                // Full: the new item takes the oldest one's place.
                _items[_start] = item;
                _start = (_start + 1) % _items.Length;
            }
        }

        public void Clear()
        {
            Array.Clear(_items, 0, _items.Length);
            _start = 0;
            Count = 0;
        }

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
