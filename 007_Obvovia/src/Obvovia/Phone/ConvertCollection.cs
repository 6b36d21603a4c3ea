/*
 * Presents an IList<T1> as a read-only IList<T2> by converting items lazily through a supplied
 * function, one index at a time. Each converted value is cached by index. The cache is cleared or
 * pruned whenever the base list raises CollectionChanged, and the event is then forwarded to this
 * collection's subscribers. Only the indexer getter, Count and the event do real work. Every other
 * IList member, enumeration included, throws NotSupportedException, so callers must read by index
 * from 0 to Count-1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Obvovia.Phone
{
    public class ConvertCollection<T1, T2> : IList<T2>, INotifyCollectionChanged
    {
        private IList<T1> _baseCollection;
        private Func<T1, T2> _convertAction;
        /// <summary>
        /// Keyed by base-list index, not by item, so any change that shifts positions makes the
        /// stored entries point at the wrong items.
        /// </summary>
        private IDictionary<int, T2> _convertedCache;

        public ConvertCollection(IList<T1> baseCollection, Func<T1, T2> convertAction)
        {
            _baseCollection = baseCollection;
            _convertedCache = new Dictionary<int, T2>();
            
            // If the base list does not implement INotifyCollectionChanged, nothing ever clears
            // the cache. Each index then keeps the value converted on its first read.
            if (_baseCollection is INotifyCollectionChanged)
                (_baseCollection as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(ConvertCollection_CollectionChanged);
            
            _convertAction = convertAction;
        }

        void ConvertCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add, Remove and Reset drop the whole cache, as they shift the following indices,
            // while Replace drops only the entry at the affected index.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    _convertedCache.Clear();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    _convertedCache.Clear();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Drops only the slot at NewStartingIndex, so a Replace that covers several
                    // items leaves the later slots cached.
                    _convertedCache.Remove(e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    _convertedCache.Clear();
                    break;
            }

            // The event is forwarded with the base list's own sender and args, and only after the
            // cache has been updated. Handlers that read the indexer therefore get freshly
            // converted values.
            if (CollectionChanged != null)
                CollectionChanged(sender, e);
        }

        public T2 this[int index] 
        {
            get 
            {
                T2 value;
                // The conversion runs on a cache miss only. For example, reading [2] twice calls
                // the convert function once, until the next change event drops that entry.
                if (!_convertedCache.TryGetValue(index, out value))
                {
                    value = _convertAction(_baseCollection[index]);

                    _convertedCache[index] = value;
                }

                return value;
            }
                
            set { throw new NotSupportedException(); }
        }

        public int IndexOf(T2 item)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, T2 item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void Add(T2 item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(T2 item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(T2[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Passes straight through to the base list, so the count is correct even though no items
        /// have been converted yet.
        /// </summary>
        public int Count
        {
            get { return _baseCollection.Count; }
        }

        public bool IsReadOnly
        {
            get { throw new NotSupportedException(); }
        }

        public bool Remove(T2 item)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<T2> GetEnumerator()
        {
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
