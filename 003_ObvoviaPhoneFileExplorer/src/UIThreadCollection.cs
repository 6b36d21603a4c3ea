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
            // before the UI has seen the event.
            _syncing++;
            _pendingActions.Enqueue(e);
            _dispatcher.BeginInvoke(() =>
            {
                _syncing--;
                // Drains the whole queue, so one dispatched callback may raise several events and
                // later callbacks find nothing left.
                RaisePendingEvents();
            });
        }

        void RaisePendingEvents()
        {
            while (_pendingActions.Count > 0)
            {
                NotifyCollectionChangedEventArgs item = _pendingActions.Dequeue();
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
                var completed = _pendingLoads.Dequeue();
                completed(new AsyncResult());
            }
        }

        public override void LoadAsync(Action<AsyncResult> completed)
        {
            // The completion is queued and dispatched instead of called directly, so it runs on
            // the UI thread after the queued events.
            base.LoadAsync(r =>
            {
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
