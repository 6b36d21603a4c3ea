using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.Phone.PdfViewer
{
    // Shows a page: a canvas whose text blocks (and link areas) are placed by their render
    // transforms. The content is built by the page loader.
    internal class PdfPageElement : Canvas
    {
        private PdfPage _page;
        private Dictionary<TextBlock, int> _textBlockIndex = new Dictionary<TextBlock, int>();

        internal PdfPageElement(PdfPage page)
        {
            this._page = page;
            this.Background = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Each text block's start in the page's text, in text order.
        /// </summary>
        public IDictionary<TextBlock, int> TextBlockIndex { get { return this._textBlockIndex; } }

        internal int PageIndex { get { return this._page.Index; } }

        // Builds the text blocks and link areas of the page.
        internal void LoadContent()
        {
            this._page.Parser.BuildContent(this._page, this);
        }
    }
}
