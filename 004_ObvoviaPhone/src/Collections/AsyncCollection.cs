/*
 * Adapts callback-based loading to the synchronous reads of VirtualizingCollection. Subclasses
 * supply the four async methods. The sealed GetCount and GetItem start the matching call and
 * return whatever its callback delivered before the call returned. A callback that arrives later
 * announces its value with a CollectionChanged event instead, which through the base class also
 * clears the matching cache entries.
 */
using System;
using System.Collections.Generic;
using Obvovia.Phone.Common;
using System.Collections.Specialized;

namespace Obvovia.Phone.Collections
{
    public abstract class AsyncCollection<T> : VirtualizingCollection<T>, IAsyncCollection<T> where T : class
    {
        public AsyncCollection(bool useCache) : base(useCache) { }

        public abstract void LoadAsync(Action<AsyncResult> completed);

        public abstract void GetCountAsync(Action<AsyncResult<int>> completed);

        public abstract void GetItemAsync(int index, Action<AsyncResult<T>> completed);

        public abstract void GetIndexOfAsync(T item, Action<AsyncResult<int>> completed);
        

        private bool _isSynchronizing;
        private List<Exception> _errors = new List<Exception>();

        protected sealed override int GetCount()
        {
            var count = 0;
            // sync stays true only while GetCountAsync is still running. A callback made inside
            // that call just sets the count, and one made afterwards raises Reset. A failed result
            // leaves the count at 0.
            var sync = true;

            GetCountAsync((r) =>
            {
                if (r.Error == null)
                {
                    count = r.Result;
                    if (!sync)
                        RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            });

            sync = false;
            return count;
        }

        protected sealed override T GetItem(int index)
        {
            var item = default(T);
            var sync = true;

            GetItemAsync(index, (r) =>
            {
                if (r.Error == null)
                {
                    item = r.Result;
                    // A late item is announced as a Replace at its index; a pending read has
                    // already returned null, which the base indexer does not cache.
                    if (!sync)
                        RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, null, index));
                }
            });

            sync = false;
            return item;
        }

        protected override int GetIndexOf(T item)
        {
            var index = -1;
            // Only a callback made before GetIndexOfAsync returns changes the result; otherwise -1
            // is returned.
            GetIndexOfAsync(item, (r) =>
            {
                if (r.Error == null)
                {
                    index = r.Result;
                }
            });

            return index;
        }

        public void AddError(Exception exception)
        {
            _errors.Add(exception);
        }
    }
}
