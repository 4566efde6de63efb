/*
 * Base for editable, observable lists of items that raise PropertyChanged. It relays each change
 * from a subscribed item as its own PropertyChanged with the item's property name, and raises one
 * named "Items" when the list itself changes. The non-generic IEditorList members forward to the
 * typed ones. The derived class supplies the storage through the abstract Items property, which
 * the constructor fills with an empty list. When Items is replaced wholesale, for example by
 * loading, InitEditorNotifications must run so that the existing items get subscribed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalteRia.Data
{
    public abstract class EditorList<T> : IEditorList, INotifyPropertyChanged where T : IEditorListItem, new()
    {
        public abstract List<T> Items { get; set; }

        public EditorList()
        {
            Items = new List<T>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        IList IEditorList.Items => Items;

        IEditorListItem IEditorList.CreateAndAddItem() => CreateAndAddItem();

        /// <summary>
        /// The cast throws InvalidCastException if the item is not a T.
        /// </summary>
        void IEditorList.Add(IEditorListItem item) => Add((T)item);

        void IEditorList.Remove(IEditorListItem item) => Remove((T)item);

        public void InitEditorNotifications()
        {
            // Each call subscribes every item again, so calling it twice relays each item change
            // twice.
            foreach (T item in Items)
                item.PropertyChanged += ItemPropertyChanged;
        }

        private void ItemPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }

        public void Clear()
        {
            Items.Clear();
            NotifyItemsChanged();
        }

        public T CreateAndAddItem()
        {
            T item = new T();
            Add(item);
            return item;
        }

        public void Add(T item)
        {
            Items.Add(item);
            // Only items added here or subscribed by InitEditorNotifications forward their
            // changes.
            item.PropertyChanged += ItemPropertyChanged;
            NotifyItemsChanged();
        }

        public void Remove(T item)
        {
            Items.Remove(item);
            NotifyItemsChanged();
        }

        protected void NotifyPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected void NotifyItemsChanged()
        {
            NotifyPropertyChanged(nameof(Items));
        }
    }
}
