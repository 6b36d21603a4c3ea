/*
 * Abstract base that wraps any enumerable and re-raises its CollectionChanged events through
 * RaiseCollectionChanged, so the base cache follows the inner list. LoadAsync is forwarded to the
 * inner list when it implements IAsyncCollection<> and completes at once otherwise.
 * GetIndexOfAsync completes synchronously from IndexOf.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.Collections
{
    public abstract class WrappedCollection<T> : VirtualizingCollection<T>, IAsyncCollection<T> where T : class
    {
        public WrappedCollection(bool useCache, IEnumerable innerList) : base(useCache)
        {
            if (innerList is INotifyCollectionChanged)
            {
                var notifyingList = (INotifyCollectionChanged)innerList;
                notifyingList.CollectionChanged += new NotifyCollectionChangedEventHandler(OnInnerCollectionChanged);
            }

            _innerList = innerList;
        }

        private void OnInnerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseCollectionChanged(e);
        }

        private IEnumerable _innerList;

        public virtual void LoadAsync(Action<AsyncResult> completed)
        {
            // The interface is found by reflection, so an inner list of any element type is
            // accepted; completed is passed to its LoadAsync as is.
            var asyncInterface = _innerList.GetType().GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IAsyncCollection<>));
            if (asyncInterface != null)
            {
                // call
                asyncInterface.GetMethod("LoadAsync").Invoke(_innerList, new object[] { completed });
            }
            else
            {
                // return anyway
                completed(new AsyncResult());
            }
        }

        public void GetIndexOfAsync(T item, Action<AsyncResult<int>> completed)
        {
            var index = IndexOf(item);
            completed(new AsyncResult<int>(index));
        }
    }
}
