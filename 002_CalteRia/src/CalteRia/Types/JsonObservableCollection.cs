/*
 * Keeps one sequence in two forms: a plain List that Json.NET serializes and an
 * ObservableCollection that raises change events for observers. Changes made through the IList
 * methods go to both, and every CollectionChanged event rebuilds the List from the Collection, so
 * the Collection is the side that wins. Reads, counts and enumeration all use the List. The
 * _shouldSync flag keeps one sync pass from setting off the opposite one.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace CalteRia.Types
{
    [JsonObject]
    public class JsonObservableCollection<T> : IList<T>
    {
        #region member variables

        /// <summary>
        /// This is the serialized copy, and all reads come from here.
        /// </summary>
        private List<T> _list = new List<T>();
        private ObservableCollection<T> _collection = new ObservableCollection<T>();
        /// <summary>
        /// This is a reentrancy guard: while a sync is copying, the events it raises must not start
        /// the reverse copy.
        /// </summary>
        private bool _shouldSync = true;

        #endregion

        #region constructors

        public JsonObservableCollection()
        {
            _collection.CollectionChanged += OnCollectionChanged;
        }

        #endregion

        #region properties

        [JsonProperty]
        public List<T> List
        {
            get
            {
                return _list;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public ObservableCollection<T> Collection
        {
            get
            {
                return _collection;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Call this after the List is filled without going through Add, for example by
        /// deserialization, since the Collection stays empty or stale until then. Clearing and
        /// refilling the Collection raises events, but SyncListToCollection returns at once because
        /// _shouldSync is false; without that, the first Clear would empty the List being copied
        /// from.
        /// </summary>
        public void SyncCollectionToList()
        {
            if (!_shouldSync)
                return;

            _shouldSync = false;
            _collection.Clear();
            foreach (var value in _list)
                _collection.Add(value);
            _shouldSync = true;
        }

        public void SyncListToCollection()
        {
            if (!_shouldSync)
                return;

            _shouldSync = false;
            _list.Clear();
            foreach (var value in _collection)
                _list.Add(value);
            _shouldSync = true;
        }

        #endregion

        #region IList implementations

        [JsonIgnore]
        public int Count { get { return List.Count; } }
        [JsonIgnore]
        public bool IsReadOnly { get { return ((ICollection<T>)List).IsReadOnly; } }
        /// <summary>
        /// Index reads go to the List, while positional writes, Insert and RemoveAt throw
        /// NotSupportedException.
        /// </summary>
        public T this[int index] { get { return List[index]; } set { throw new NotSupportedException(); } }
        public int IndexOf(T item) { return List.IndexOf(item); }
        public void Insert(int index, T item) { throw new NotSupportedException(); }
        public void RemoveAt(int index) { throw new NotSupportedException(); }
        /// <summary>
        /// Trace: with List [a] and Collection [a], Add(b) makes the List [a, b], then
        /// Collection.Add raises an event that rebuilds the List from the Collection as [a, b].
        /// </summary>
        public void Add(T item)
        {
            List.Add(item);
            Collection.Add(item);
        }
        public void Clear()
        {
            List.Clear();
            Collection.Clear();
        }
        public bool Contains(T item) { return List.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { List.CopyTo(array, arrayIndex); }
        /// <summary>
        /// If the item is missing from the List, the &amp;&amp; skips the Collection and returns
        /// false.
        /// </summary>
        public bool Remove(T item) { return List.Remove(item) && Collection.Remove(item); }
        public IEnumerator<T> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return List.GetEnumerator(); }

        #endregion

        #region event handlers

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncListToCollection();
        }

        #endregion
    }
}
