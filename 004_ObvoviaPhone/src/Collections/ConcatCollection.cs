/*
 * Presents several IList<T> instances, each stored under an integer slot, as one read-only list in
 * ascending slot order. Reads walk the slots from 0 to the highest key, adding up list lengths to
 * turn a global index into a list and a local index; Count is the sum of all lengths. Changes
 * raised by member lists come back as events on this collection with the index shifted by the
 * lengths of earlier slots. Inserting or clearing lists raises Reset so the base cache is dropped,
 * and LoadAsync fans out to member lists that can load asynchronously.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.Generic;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.Collections
{
    public class ConcatCollection<T> : VirtualizingCollection<T>, IAsyncCollection<T> where T : class
    {
        /// <summary>
        /// Keys are slot positions and may have gaps; slot order, not insertion order, decides
        /// where a list's items appear.
        /// </summary>
        private Dictionary<int, IList<T>> _collections = new Dictionary<int, IList<T>>();

        public ConcatCollection(bool useCache) : base(useCache)
        {

        }

        public void InsertList(int index, IList<T> list)
        {
            var previous = (IList<T>)null;
            // Replacing a slot first unsubscribes the old list so its later changes are no longer
            // forwarded.
            if (_collections.ContainsKey(index))
            {
                previous = _collections[index];
                
                if (previous is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)previous).CollectionChanged -= new NotifyCollectionChangedEventHandler(listNotif_CollectionChanged);

                _collections.Remove(index);
            }

            if (list is INotifyCollectionChanged)
                (list as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(listNotif_CollectionChanged);

            // add or eventual list substitution
            _collections[index] = list;

            // if new list is not empty or previous list was not empty, raise collection changed
            if ((previous != null && previous.Count > 0)
                || list.Count > 0)
            {
                // Example: swapping an empty list for another empty one raises nothing, since no
                // visible item changed.
                RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void RemoveAllLists()
        {
            foreach (var kvp in _collections)
            {
                if (kvp.Value is INotifyCollectionChanged)
                    (kvp.Value as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(listNotif_CollectionChanged);
            }

            _collections.Clear();

            // Reset is raised even when there were no lists.
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void listNotif_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // offset is the total length of the slots before the sender; slots 0 and 1 holding 3
            // and 2 items give offset 5 for the list in slot 2.
            var offset = 0;
            if (e.Action != NotifyCollectionChangedAction.Reset)
            {
                var listNotif = sender as IList<T>;

                // calculate offset
                for (int i = 0; i <= (_collections.Keys.Count > 0 ? _collections.Keys.Max() : 0); i++)
                {
                    if (_collections.ContainsKey(i))
                    {
                        var list = _collections[i];
                        if (list == listNotif)
                            break;

                        offset += list.Count;
                    }
                }

                
            }

            // Add and Remove are rejected with NotSupportedException. Replace is re-raised with
            // only its first new and old item at the shifted index, and Reset is passed on
            // unchanged, clearing the whole cache.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    throw new NotSupportedException();

                case NotifyCollectionChangedAction.Remove:
                    throw new NotSupportedException();

                case NotifyCollectionChangedAction.Replace:
                    var eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, e.NewItems[0], e.OldItems[0], e.NewStartingIndex + offset);
                    RaiseCollectionChanged(eventArgs);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    RaiseCollectionChanged(e);
                    break;
            }
        }

        private IEnumerable<T> GetItems()
        {
            // Keys are sorted here, so enumeration follows slot order whatever order the lists
            // were inserted in.
            foreach (var listIndex in _collections.Keys.OrderBy(k => k))
            {
                foreach (var item in _collections[listIndex])
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Hides the base enumerator when called through a ConcatCollection reference, walking the
        /// live lists instead of the cache.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return this.GetItems().GetEnumerator();
        }

        public int ListsCount
        {
            get { return _collections.Count; }
        }

        /// <summary>
        /// Complexity: O(n)
        /// </summary>
        protected override T GetItem(int index)
        {
            var count = 0;
            // Example: slots 0 and 2 holding 3 and 2 items, index 4. Slot 0 is skipped with count
            // 3, slot 1 is absent, and slot 2 returns its item 1. An index past the total ends in
            // IndexOutOfRangeException.
            if (_collections.Keys.Count > 0)
            {
                for (int i = 0; i <= Enumerable.Max(_collections.Keys); i++)
                {
                    if (_collections.ContainsKey(i))
                    {
                        var list = _collections[i];

                        // if indx is out of range, update index and continue
                        if (index >= count + list.Count)
                        {
                            count += list.Count;
                            continue;
                        }

                        // subtract current list count
                        return list[index - count];
                    }
                }
            }

            throw new IndexOutOfRangeException();
        }

        protected override int GetCount()
        {
            // Sums the lengths on every call; the base class decides whether the result is kept.
            return _collections.Values.Sum(l => l.Count);
        }

        protected override int GetIndexOf(T item)
        {
            int count = 0;
            // Returns the first match in slot order, offset by the lengths of earlier slots, or -1
            // if no list holds the item.
            for (int i = 0; i <= (_collections.Keys.Count > 0 ? _collections.Keys.Max() : 0); i++)
            {
                if (_collections.ContainsKey(i))
                {
                    var list = _collections[i];
                    var index = list.IndexOf(item);
                    if (index >= 0)
                    {
                        return count + index;
                    }

                    count += list.Count;
                }
            }

            return -1;
        }

        /// <summary>
        /// completed runs once, after the last list finishes loading; lists that cannot load
        /// asynchronously count as done straight away. With no lists it runs at once. The first
        /// error of a list is reported.
        /// </summary>
        public void LoadAsync(Action<AsyncResult> completed)
        {
            // pendings and error are captured by every callback. Each list decrements pendings
            // once, and only the decrement that reaches 0 lets afterLoad invoke completed.
            var pendings = _collections.Count;
            if (pendings == 0)
            {
                completed(new AsyncResult());
                return;
            }
            Exception error = null;
            Action afterLoad = () => { if (pendings == 0) completed(error == null ? new AsyncResult<int>(0) : new AsyncResult<int>(error)); };
            foreach (var kvp in _collections)
            {
                var asyncList = kvp.Value as IAsyncCollection<T>;
                if (asyncList != null)
                    asyncList.LoadAsync(r => { pendings--; error = error ?? r.Error; afterLoad(); });
                else
                {
                    pendings--;
                    afterLoad();
                }
            }
        }


        /// <summary>
        /// Completes synchronously, using IndexOf so cached items are searched before the lists.
        /// </summary>
        public void GetIndexOfAsync(T item, System.Action<AsyncResult<int>> completed)
        {
            var index = IndexOf(item);
            completed(new AsyncResult<int>(index));
        }
    }
}
