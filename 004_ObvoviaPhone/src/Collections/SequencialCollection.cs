/*
 * Presents appended lists as one flat collection and serves it through callbacks. Append adds a
 * segment and signals a reset, so views re-read everything. Lookups walk the segments in append
 * order, keeping a running offset. LoadAsync callbacks wait in a queue until Complete runs; after
 * that, LoadAsync answers at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvovia.Phone.Common;
using System.Collections.Specialized;

namespace Obvovia.Phone.Collections {
    public class SequencialCollection<T> : AsyncCollection<T> where T : class {

        private bool _isLoaded;
        private List<IList<T>> _lists = new List<IList<T>>();
        private Queue<Action<AsyncResult>> _loadCallbacks = new Queue<Action<AsyncResult>>();

        public SequencialCollection()
            : base(false) {
        }

        public override void LoadAsync(Action<AsyncResult> completed) {
            if (_isLoaded) {
                completed(new AsyncResult());
                return;
            }

            _loadCallbacks.Enqueue(completed);
        }

        public override void GetCountAsync(Action<AsyncResult<int>> completed) {
            completed(new AsyncResult<int>(_lists.Sum(l => l.Count)));
        }

        /// <summary>
        /// prev is the total count of the earlier segments. With segments of 3 and 5 items, index 4
        /// fails 4 &lt; 3, passes 4 &lt; 8, and returns item 1 of the second segment. An index past
        /// the end sends the error to the callback instead of throwing it to the caller.
        /// </summary>
        public override void GetItemAsync(int index, Action<AsyncResult<T>> completed) {
            int prev = 0;
            foreach (IList<T> list in _lists) {
                if (index < prev + list.Count) {
                    completed(new AsyncResult<T>(list[index - prev]));
                    return;
                }

                prev += list.Count;
            }

            completed(new AsyncResult<T>(new IndexOutOfRangeException()));
        }

        public override void GetIndexOfAsync(T item, Action<AsyncResult<int>> completed) {
            completed(new AsyncResult<int>(GetIndexOf(item)));
        }

        /// <summary>
        /// Returns the first match in append order, offset by the counts of the earlier segments,
        /// or -1 if no segment holds the item.
        /// </summary>
        protected override int GetIndexOf(T item) {
            int index;
            int prev = 0;
            foreach (IList<T> list in _lists) {
                index = list.IndexOf(item);
                if (index != -1)
                    return prev + index;

                prev += list.Count;
            }

            return -1;
        }

        public void Append(IList<T> list) {
            _lists.Add(list);

            this.InvalidateCount();
            this.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Complete() {
            _isLoaded = true;

            while (_loadCallbacks.Count > 0) {
                Action<AsyncResult> action = _loadCallbacks.Dequeue();

                // A callback that throws is ignored, so the remaining queued callbacks still run.
                try {
                    action(new AsyncResult());
                } catch (Exception) { }
            }
        }
    }
}
