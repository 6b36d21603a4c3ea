using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvovia.Phone.Collections
{
    /// <summary>
    /// PagedCollection allows loading Data into an ObservableCollection&lt;T&gt; virtually.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class PagedCollectionBase<T> : AsyncCollection<T> where T : class
    {
        /// <summary>
        /// Counts GetItemAsync requests whose page callback has not yet run. It goes up after the
        /// request is issued and down when the callback runs.
        /// </summary>
        int pendingPages;

        /// <summary>
        /// Called when a page needs to be loaded.
        /// </summary>
        /// <param name="offset">Index of the page's first item.</param>
        /// <param name="completed">Completed handler</param>
        protected abstract void GetPageAsync(int offset, Action<Common.AsyncResult<IList<T>>> completed);

        /// <summary>
        /// Gets the page size.
        /// </summary>
        /// <value>
        /// The size of the page.
        /// </value>
        public int PageSize { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PagedCollectionBase&lt;T&gt;" /> class.
        /// </summary>
        /// <param name="pageSize">Size of the page.</param>
        public PagedCollectionBase(int pageSize)
            : base(true)
        {
            // The page size is used both to find an item's page and to turn a page number into the
            // offset of its first item.
            PageSize = pageSize;
        }


        /// <summary>
        /// Loads the initial page.
        /// </summary>
        /// <param name="completed">Completed handler, has to be called after all initial pages were loaded.</param>
        public override void LoadAsync(Action<Common.AsyncResult> completed)
        {
            // The count is fetched before the first page so that a count failure is reported
            // without requesting any page.
            this.GetCountAsync(r =>
                {
                    if (r.Error == null)
                    {
                        // The first page starts at item 0. The caller's handler runs once, after
                        // this single page, with either success or the first error.
                        this.GetPageAsync(0, r1 =>
                        {
                            if (r1.Error == null)
                                completed(new Common.AsyncResult());
                            else
                                completed(new Common.AsyncResult(r1.Error));
                        });
                    }
                    else
                        completed(new Common.AsyncResult(r.Error));
                });
        }


        /// <summary>
        /// Gets an item from the list.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="completed">The completed.</param>
        public sealed override void GetItemAsync(int index, Action<Common.AsyncResult<T>> completed)
        {
            // Integer division rounds down to the page holding the item. For example, with
            // PageSize 20, index 45 gives page 2.
            int pageIndex = index / PageSize;
            // GetPageAsync receives the offset of the page's first item, not the page number. In
            // the example above, page 2 becomes offset 40.
            var pageOffset = pageIndex * PageSize;

            GetPageAsync(pageOffset, resp =>
            {
                pendingPages--;
                if (resp.Error == null)
                {
                    // This is the item's position inside the returned page. For index 45 it is 45
                    // - 40 = 5.
                    var i = index - pageOffset;

                    // A page can come back shorter than PageSize, for example the last page. An
                    // index past its end is reported as IndexOutOfRangeException instead of
                    // throwing.
                    if (i < resp.Result.Count)
                        completed(new Common.AsyncResult<T>(resp.Result[i]));
                    else
                        completed(new Common.AsyncResult<T>(new IndexOutOfRangeException()));
                }
                else
                    completed(new Common.AsyncResult<T>(resp.Error));

            });


            pendingPages++;
        }

        public override void GetIndexOfAsync(T item, Action<Common.AsyncResult<int>> completed)
        {
            this.GetCountAsync(r =>
            {
                if (r.Error == null)
                {
                    // Rounds up so that a partial last page is still searched. For example, 45
                    // items with PageSize 20 give 3 pages.
                    int pageCount = (int)Math.Ceiling((double)r.Result / PageSize);
                    GetIndexOfItemStartingInPage(item, 0, pageCount, completed);
                }
                else
                    completed(new Common.AsyncResult<int>(r.Error));
            });
        }



        /// <summary>
        /// Searches pages one at a time, starting the next request only from the previous page's
        /// callback. The first match wins, and any page error ends the search.
        /// </summary>
        private void GetIndexOfItemStartingInPage(T item, int pageIndex, int pageCount, Action<Common.AsyncResult<int>> completed)
        {
            // Once every page has been searched without a match, the result is -1, the same as
            // IList.IndexOf. A count of 0 gives -1 without loading any page.
            if (pageIndex < pageCount)
            {
                GetPageAsync(pageIndex * PageSize, r =>
                {
                    if (r.Error == null)
                    {
                        var i = r.Result.IndexOf(item);

                        // The page-relative position is turned back into a list index. For
                        // example, a match at 3 on page 2 with PageSize 20 gives 43.
                        if (i != -1)
                            completed(new Common.AsyncResult<int>((pageIndex * PageSize) + i));
                        else
                            GetIndexOfItemStartingInPage(item, pageIndex + 1, pageCount, completed);
                    }
                    else
                        completed(new Common.AsyncResult<int>(r.Error));
                });
            }
            else
                completed(new Common.AsyncResult<int>(-1));
        }

    }
}
