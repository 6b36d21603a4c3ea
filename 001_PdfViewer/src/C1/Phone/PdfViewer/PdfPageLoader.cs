/*
 * Builds the content of each queued page element in turn, posting each build to the dispatcher of
 * the most recently added element and reposting after it until the queue empties or loading is
 * suspended. The _scheduled flag keeps at most one post pending, so Add and Continue may be called
 * any number of times. PreparingPage and PreparedPage bracket every build with the page's index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace C1.Phone.PdfViewer
{
    // Builds the content of the page elements handed to it, one page per turn of the UI thread so
    // the viewer stays responsive; pages in the viewport go first.
    internal class PdfPageLoader
    {
        private Func<int, bool> _isPageInViewport;
        private List<PdfPageElement> _queue = new List<PdfPageElement>();
        private Dispatcher _dispatcher;
        private bool _scheduled;

        public PdfPageLoader(Func<int, bool> isPageInViewport)
        {
            this._isPageInViewport = isPageInViewport;
        }

        public event EventHandler<PreparingPageEventArgs> PreparingPage;
        public event EventHandler<PreparedPageEventArgs> PreparedPage;

        /// <summary>
        /// While suspended no page is built; <see cref="Continue"/> resumes.
        /// </summary>
        public bool IsSuspended { get; set; }

        public void Add(PdfPageElement pageElement)
        {
            // Schedule posts through this dispatcher, so Continue before any Add does nothing: the
            // empty queue returns before it is used.
            this._dispatcher = pageElement.Dispatcher;
            this._queue.Add(pageElement);
            this.Schedule();
        }

        public void Continue()
        {
            this.Schedule();
        }

        private void Schedule()
        {
            // Setting IsSuspended to false alone does not restart loading; Continue or a new Add
            // must follow.
            if (this._scheduled || this.IsSuspended || this._queue.Count == 0) { return; }
            this._scheduled = true;
            this._dispatcher.BeginInvoke(new Action(this.LoadNext));
        }

        private void LoadNext()
        {
            // Cleared first so the Schedule call at the end can post the next turn.
            this._scheduled = false;
            // Suspension may be set after a turn was posted; that turn then builds nothing and the
            // queue is kept.
            if (this.IsSuspended || this._queue.Count == 0) { return; }
            var pageElement = this._queue[0];
            if (this._isPageInViewport != null)
            {
                // Find returns the first visible page in queue order; with pages 0, 1 and 2 queued
                // and only page 2 visible, page 2 is built first.
                var visible = this._queue.Find(e => this._isPageInViewport(e.PageIndex));
                if (visible != null) { pageElement = visible; }
            }
            this._queue.Remove(pageElement);
            if (this.PreparingPage != null)
            {
                this.PreparingPage(this, new PreparingPageEventArgs(pageElement.PageIndex));
            }
            pageElement.LoadContent();
            if (this.PreparedPage != null)
            {
                this.PreparedPage(this, new PreparedPageEventArgs(pageElement.PageIndex));
            }
            this.Schedule();
        }
    }
}
