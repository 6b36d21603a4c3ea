/*
 * Read-only list base whose items, count and index lookups come from three abstract methods, with
 * an optional per-index cache in front of them. When useCache is set, the indexer stores each
 * non-null item it fetches and Count keeps the first computed total. RaiseCollectionChanged is the
 * one path that clears these before notifying subscribers, so derived classes route their changes
 * through it. The generic enumerator only replays the cache, and all members that would modify the
 * list throw NotImplementedException.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace Obvovia.Phone.Collections
{
    public abstract class VirtualizingCollection<T> : IVirtualizingCollection<T>, IList, IList<T>, INotifyCollectionChanged where T : class
    {
        /// <summary>
        /// Fixed for the object's lifetime; when false, every read goes straight to the abstract
        /// methods and nothing is stored.
        /// </summary>
        private bool _useCache;

        public VirtualizingCollection(bool useCache)
        {
            _useCache = useCache;
        }

        #region IList<T>
        public int IndexOf(T item)
        {
            // Cached items are scanned first in dictionary order, returning the stored index of
            // the first equal one. Stored values are never null because the indexer skips null, so
            // calling Equals on them cannot throw.
            if (_useCache)
            {
                foreach (KeyValuePair<int, T> pair in _cache)
                {
                    if (pair.Value.Equals(item))
                    {
                        return pair.Key;
                    }
                }
            }

            return GetIndexOf(item);
        }

        public void Insert(int index, T item)
        {
            throw new NotImplementedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotImplementedException();
        }

        public T this[int index]
        {
            get
            {
                T item;

                if (_useCache && _cache.TryGetValue(index, out item))
                {
                    return item;
                }

                item = GetItem(index);

                // Null results are not stored, so an item that is not yet available is fetched
                // again on the next read.
                if (_useCache && item != null)
                {
                    _cache[index] = item;
                }

                return item;
            }
            set { throw new NotImplementedException(); }
        }

        public void Add(T item)
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }

        public bool Contains(T item)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        public int Count
        {
            get 
            {
                // The total is computed once and reused until InvalidateItems or InvalidateCount
                // clears it.
                if (_useCache)
                {
                    if (!_count.HasValue)
                        _count = GetCount();

                    return _count.Value;
                }
                else
                {
                    return GetCount();
                }
            }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(T item)
        {
            throw new NotImplementedException();
        }

        private IEnumerable<T> GetItems()
        {
            // Yields only when a count is already cached, one entry per index: the cached item, or
            // null for a slot not yet read. Without a cached count, which includes whenever
            // useCache is false, it yields nothing and never calls GetItem.
            if (_count != null)
            {
                for (int i = 0; i < _count; i++)
                {
                    T item;

                    if (_cache.TryGetValue(i, out item))
                    {
                        yield return item;
                    }
                    else
                    {
                        yield return default(T);
                    }
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.GetItems().GetEnumerator();
        }
        #endregion

        #region IEnumerable
        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotImplementedException();
        }
        #endregion

        /// <summary>
        /// Maps index to item for slots already read; filled only by the indexer.
        /// </summary>
        Dictionary<int, T> _cache = new Dictionary<int, T>();
        /// <summary>
        /// Null means the total is recomputed on the next Count read.
        /// </summary>
        int? _count = null;

        protected abstract T GetItem(int index);
        protected abstract int GetCount();
        protected abstract int GetIndexOf(T item);

        #region INotifyCollectionChanged
        /// <summary>
        /// Replace drops one slot; Add, Remove and Reset drop everything, the count included,
        /// because an Add or Remove shifts the items after it.
        /// </summary>
        protected virtual void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The cache is cleared before subscribers run, so a handler that reads back gets fresh
            // values.
            if (_useCache)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                        InvalidateItems();
                        break;

                    case NotifyCollectionChangedAction.Replace:
                        InvalidateItem(e.NewStartingIndex);
                        break;

                    case NotifyCollectionChangedAction.Reset:
                        InvalidateItems();
                        break;
                }
            }

            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion

        protected void InvalidateItem(int index)
        {
            _cache.Remove(index);
        }

        protected void InvalidateItems()
        {
            _count = null;
            _cache.Clear();
        }

        /// <summary>
        /// Clears the count but keeps cached items, so only the next Count read goes back to
        /// GetCount.
        /// </summary>
        protected void InvalidateCount()
        {
            _count = null;
        }

        #region IList
        public int Add(object value)
        {
            throw new NotImplementedException();
        }

        public bool Contains(object value)
        {
            return (value is T) && Contains((T)value);
        }

        public int IndexOf(object value)
        {
            // Values of another type, and null, give -1 without a lookup.
            if (value is T)
                return IndexOf((T)value);

            return -1;
        }

        public void Insert(int index, object value)
        {
            throw new NotImplementedException();
        }

        public bool IsFixedSize
        {
            get { throw new NotImplementedException(); }
        }

        public void Remove(object value)
        {
            throw new NotImplementedException();
        }

        object IList.this[int index]
        {
            // Goes through the generic indexer, so reads via IList use the same cache.
            get { return this[index]; }
            set { throw new NotImplementedException(); }
        }
        #endregion

        #region ICollection

        public void CopyTo(Array array, int index)
        {
            throw new NotImplementedException();
        }

        public bool IsSynchronized
        {
            get { throw new NotImplementedException(); }
        }

        public object SyncRoot
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}
