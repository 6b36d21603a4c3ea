using System.Collections.Generic;
using System.Windows;
using UglyToad.PdfPig.Annotations;
using UglyToad.PdfPig.Content;

namespace C1.Phone.PdfViewer
{
    // Represents a parsed page: its size, its text, and the words and links its element is
    // built from.
    internal class PdfPage
    {
        internal PdfPage(PdfParser parser, int index)
        {
            this.Parser = parser;
            this.Index = index;
            this.PdfObject = new PdfObject(new Dictionary<string, object> { { "/Type", "/Page" } });
            this.PageText = string.Empty;
            this.Words = new List<Word>();
            this.WordStarts = new List<int>();
            this.Links = new List<Annotation>();
        }

        /// <summary>
        /// The page's area in PDF points.
        /// </summary>
        public Rect PageRectangle { get; internal set; }

        /// <summary>
        /// The page's words in reading order, each followed by its separator (a space, or a line
        /// break at the end of a line and of the page).
        /// </summary>
        public string PageText { get; internal set; }

        public PdfObject PdfObject { get; private set; }

        internal PdfParser Parser { get; private set; }

        internal int Index { get; private set; }

        internal List<Word> Words { get; private set; }

        /// <summary>
        /// Where each word of <see cref="Words"/> starts in <see cref="PageText"/>.
        /// </summary>
        internal List<int> WordStarts { get; private set; }

        internal List<Annotation> Links { get; private set; }
    }
}
