using System;
using System.Collections.Generic;
using Obvovia.Phone.FileSystem;

namespace Obvovia.Phone.Collections
{
    /// <summary>
    /// PagedCollection allows loading Data into an ObservableCollection&lt;T&gt; virtually.
    /// </summary>
    public class PagedCollection : PagedCollectionBase<FileSystemItem>
    {
        /// <summary>
        /// Both delegates are supplied by the caller and are invoked on every request, so this
        /// class keeps no data of its own.
        /// </summary>
        Action<Action<Common.AsyncResult<int>>> _getCountAction;
        Action<int, int, Action<Common.AsyncResult<IList<FileSystemItem>>>> _getPageAction;

        /// <summary>
        /// Initializes a new instance of the <see cref="PagedCollection" /> class.
        /// </summary>
        /// <param name="pageSize">Size of the page.</param>
        public PagedCollection(int pageSize, Action<Action<Common.AsyncResult<int>>> getCountAction, Action<int, int, Action<Common.AsyncResult<IList<FileSystemItem>>>> getPageAction)
            : base(pageSize)
        {
            this._getCountAction = getCountAction;
            // Neither delegate is checked for null. A null delegate only fails when a count or
            // page is first requested.
            this._getPageAction = getPageAction;
        }

        public override void GetCountAsync(Action<Common.AsyncResult<int>> completed)
        {
            this._getCountAction(completed);
        }



        protected override void GetPageAsync(int offset, Action<Common.AsyncResult<IList<FileSystemItem>>> completed)
        {
            // The delegate receives the offset of the page's first item, then the page size, then
            // the completion handler.
            this._getPageAction(offset, this.PageSize, completed);
        }

    }
}
