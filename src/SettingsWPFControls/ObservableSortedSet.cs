/*
 * A list-backed collection that keeps its items sorted and unique and reports every change to WPF
 * bindings. Sorting uses Comparer, or the items' own IComparable ordering when Comparer is null.
 * The sort is redone after each add and whenever any contained item raises PropertyChanged. Every
 * change is announced as a Reset, and item property changes are also forwarded through the set's
 * own PropertyChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ZaldeNix
{
    public class ObservableSortedSet<T> : ICollection<T>, INotifyCollectionChanged, INotifyPropertyChanged where T : INotifyPropertyChanged, IComparable
    {
        public ObservableSortedSet()
        {
            _innerCollection = new List<T>();
            Comparer = null;
        }

        public IComparer<T> Comparer
        {
            get;
            set;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _innerCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item)
        {
            // Uniqueness comes from the list's Contains, which uses item equality rather than
            // Comparer, so an item that ranks equal under Comparer but is not Equals is still
            // added.
            if (_innerCollection.Contains(item))
            {
                // If we have this item, don't add twice, don't send collection changed event.
                return;
            }
            _innerCollection.Add(item);
            // The whole list is sorted again rather than the item being inserted in place; the
            // change handler is attached once per added item, because duplicates return above.
            _innerCollection.Sort(Comparer);
            item.PropertyChanged += this.item_PropertyChanged;
            // New item added, let's notify.
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public bool Remove(T item)
        {
            bool result = _innerCollection.Remove(item);

            if (result)
            {
                // Something has been removed, let's notify in this case.
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                // The handler is detached only when the item was actually removed; removing an
                // absent item raises nothing and returns false.
                item.PropertyChanged -= this.item_PropertyChanged;
            }
            return result;
        }

        /// <summary>
        /// Any property change on any item triggers a full sort and a Reset, since the sort key may
        /// have changed; the original event args are forwarded with this set as the sender.
        /// </summary>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _innerCollection.Sort(Comparer);

            // If we received an event, let's notify collection change,
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            // and let's notify we have changed at least one item.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public void Clear()
        {
            // Handlers are detached before clearing, so cleared items no longer cause this set to
            // sort.
            foreach (T item in _innerCollection)
            {
                item.PropertyChanged -= this.item_PropertyChanged;
            }
            _innerCollection.Clear();
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public bool Contains(T item)
        {
            return _innerCollection.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _innerCollection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _innerCollection.Count; }
        }

        public bool IsReadOnly
        {
            get { return ((ICollection<T>)_innerCollection).IsReadOnly; }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private List<T> _innerCollection;
    }
}
