using System;

namespace C1.Phone.PdfViewer
{
    // Provides arguments for <see cref="PdfPageLoader.PreparingPage"/> event, raised before a
    // page's content is built.
    internal class PreparingPageEventArgs : EventArgs
    {
        internal PreparingPageEventArgs(int pageIndex)
        {
            this.PageIndex = pageIndex;
        }

        public int PageIndex { get; private set; }
    }
}
