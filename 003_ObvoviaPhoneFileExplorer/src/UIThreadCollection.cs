using System;
using Obvovia.Phone.Collections;
using System.Collections.Generic;
using Obvovia.Phone.Common;
using System.Collections.Specialized;

namespace Obvovia.Phone.FileExplorer
{
    /// <summary>
    /// Forwards change notifications to the dispatcher thread in the order they were raised, and
    /// hides the list contents while notifications are still queued.
    /// </summary>
    public class UIThreadCollection<T> : WrappedCollection<T> where T : class
    {
        Queue<NotifyCollectionChangedEventArgs> _pendingActions = new Queue<NotifyCollectionChangedEventArgs>();

        IDispatcher _dispatcher;
        /// <summary>
        /// Count of notifications queued but not yet dispatched; while above zero, readers see an
        /// empty list.
        /// </summary>
        int _syncing;
        IList<T> _collection;

        Queue<Action<AsyncResult>> _pendingLoads = new Queue<Action<AsyncResult>>();

        public UIThreadCollection(IDispatcher dispatcher, IList<T> collection) : base(true, collection)
        {
            _collection = collection;
            _dispatcher = dispatcher;
        }

        protected override void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Incremented before queuing so GetCount and GetItem report empty straight away,
            // before the UI has seen the event. Changes come on other threads than the UI's, so
            // the queues and the count are only changed under the lock.
            lock (_pendingActions)
            {
                _syncing++;
                _pendingActions.Enqueue(e);
            }
            _dispatcher.BeginInvoke(() =>
            {
                // Drains the whole queue, so one dispatched callback may raise several events and
                // later callbacks find nothing left.
                RaisePendingEvents();
            });
        }

        void RaisePendingEvents()
        {
            // Only the UI thread dequeues, so a queue seen not empty stays so until the dequeue.
            while (_pendingActions.Count > 0)
            {
                NotifyCollectionChangedEventArgs item;
                lock (_pendingActions)
                {
                    item = _pendingActions.Dequeue();
                    // Counted down as each event is raised, so the last one sees the contents.
                    _syncing--;
                }
                switch (item.Action)
                {
                    case NotifyCollectionChangedAction.Replace:
                        InvalidateItem(item.NewStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        InvalidateItems();
                        break;
                    case NotifyCollectionChangedAction.Add:
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        break;
                }
                base.RaiseCollectionChanged(item);
            }
            // Load callbacks run only after all pending change events, so callers see the list in
            // its final state.
            while (_pendingLoads.Count > 0)
            {
                Action<AsyncResult> completed;
                lock (_pendingActions)
                    completed = _pendingLoads.Dequeue();
                completed(new AsyncResult());
            }
        }

        public override void LoadAsync(Action<AsyncResult> completed)
        {
            // The completion is queued and dispatched instead of called directly, so it runs on
            // the UI thread after the queued events.
            base.LoadAsync(r =>
            {
                lock (_pendingActions)
                    _pendingLoads.Enqueue(completed);
                _dispatcher.BeginInvoke(() => RaisePendingEvents());
            });
        }

        #region Abstract members implementation

        protected override T GetItem(int index)
        {
            // Returns null, not the real item, while syncing, matching the zero count.
            return _syncing <= 0 ? _collection[index] : null;
        }

        protected override int GetCount()
        {
            return _syncing <= 0 ? _collection.Count : 0;
        }

        protected override int GetIndexOf(T item)
        {
            return _collection.IndexOf(item);
        }

        #endregion Abstract members implementation
    }
}
