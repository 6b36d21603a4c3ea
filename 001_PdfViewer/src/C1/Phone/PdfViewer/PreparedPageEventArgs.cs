using System;

namespace C1.Phone.PdfViewer
{
    // Provides arguments for <see cref="PdfPageLoader.PreparedPage"/> event, raised once a
    // page's content is built.
    internal class PreparedPageEventArgs : EventArgs
    {
        internal PreparedPageEventArgs(int pageIndex)
        {
            this.PageIndex = pageIndex;
        }

        public int PageIndex { get; private set; }
    }
}
