/*
 * Wraps one parsed PDF page and creates its visual element lazily: the first read of Page builds a
 * PdfPageElement, hands it to the shared loader, and later reads return that same element.
 */
using System.Windows;

namespace C1.Phone.PdfViewer
{
    // Represents an element that can be presented in a collections control like C1ItemsControl.
    internal class C1PdfPageContext
    {
        private PdfPage _page;
        private PdfPageLoader _loader;
        private PdfPageElement _pageElement;

        #region Constructors

        // Initializes a new instance of the <see cref="C1PdfPageContext"/> class.
        internal C1PdfPageContext(PdfPage page, PdfPageLoader loader)
        {
            this._page = page;
            this._loader = loader;
            this._pageElement = null;           
        }

        #endregion
            

        #region PageWidth


        /// <summary>
        /// Sizes come from the page rectangle scaled by the platform DPI factor, so they are
        /// available before any element exists.
        /// </summary>
        public double Width { get { return _page.PageRectangle.Width * PlatformIndependent.DPI; } }



        #endregion //PageWidth

        #region PageHeight


        public double Height { get { return _page.PageRectangle.Height * PlatformIndependent.DPI; } }



        #endregion //PageHeight

        /// <summary>
        /// Stays false until Page has been read once.
        /// </summary>
        public bool IsPageLoaded { get { return _pageElement != null; } }
        public FrameworkElement Page 
        {
            get
            {
                // This check means the loader is given only one element per page context.
                if (_pageElement == null)
                {
                    this._pageElement = new PdfPageElement(_page);
                    this._loader.Add(this._pageElement);
                }
                return this._pageElement;
            }
        }

    }
}
