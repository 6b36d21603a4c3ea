using System.Collections.Generic;

namespace C1.Phone.PdfViewer
{
    // Provides arguments for <see cref="PdfParser.NavigateLink"/> event.
    // A link can lead to a url or a page.
    internal class NavigateLinkEventArgs : System.EventArgs
    {
        internal NavigateLinkEventArgs(Dictionary<string, object> annot, List<PdfPage> pages)
        {
            // -1 means no page destination was found.
            this.PageIndex = -1;
            // Load Navigation target for web links
            Dictionary<string, object> loadTarget = null;
            object action;
            annot.TryGetValue("/A", out action);
            if (action != null)
            {
                if (action is Dictionary<string, object>)
                {
                    loadTarget = action as Dictionary<string, object>;
                }
                else if (action is PdfObject)
                {
                    loadTarget = ((PdfObject)action).Dictionary;
                }
                // actions located in annotations
                if (loadTarget != null)
                {
                    object uriPath;
                    if (loadTarget.TryGetValue("/URI", out uriPath) && uriPath is byte[])
                    {
                        // Only byte-string URIs are read; a URI stored in any other form leaves
                        // Uri null.
                        this.Uri = PdfParser.UnquoteString(PdfEncoding.GetString((byte[])uriPath));
                    }

                    object uriDest;
                    if (loadTarget.TryGetValue("/D", out uriDest) && uriDest is List<object>)
                    {
                        SetDestination(annot, (List<object>)uriDest, pages);
                    }
                }
            }
            // load destination information for page navigation
            object destEntry;
            annot.TryGetValue("/Dest", out destEntry);

            if (destEntry != null)
            {
                // A /Dest entry is applied after /A, so when both resolve a page it wins.
                SetDestination(annot, destEntry as List<object>, pages);
            }
        }

        private void SetDestination(Dictionary<string, object> annot, List<object> dest, List<PdfPage> pages)
        {
            // since it's using objects the using the page at the index is not correct, always searching
            // for the page that holds the destination object.
            if (dest != null)
            {
                // The target is matched by page object identity, not by a page number in the
                // array.
                PdfObject pdfObject = dest[0] as PdfObject;
                for (int i = 0; i < pages.Count; i++)
                {
                    if (pages[i].PdfObject.Equals(pdfObject))
                    {
                        this.PageIndex = i;
                        break;
                    }
                }
            }
        }

        public string Uri { get; set; }

        public int PageIndex { get; set; }
    }
}
