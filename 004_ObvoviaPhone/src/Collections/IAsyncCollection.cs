/*
 * Extends a virtualizing collection with callback-based loading and an asynchronous lookup of an
 * item's index.
 */
using System;
using Obvovia.Phone.Common;

namespace Obvovia.Phone.Collections {
    public interface IAsyncCollection<T> : IVirtualizingCollection<T> where T : class {
        void LoadAsync(Action<AsyncResult> completed);
        void GetIndexOfAsync(T item, Action<AsyncResult<int>> completed);
    }
}
