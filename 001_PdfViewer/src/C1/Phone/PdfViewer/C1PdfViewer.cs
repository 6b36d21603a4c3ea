using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace C1.Phone.PdfViewer
{
    /// <summary>
    /// Shows a PDF document: its pages one below the other in a scroll viewer, each with its text
    /// and links.
    /// </summary>
    public class C1PdfViewer : UserControl
    {
        #region Fields
        private C1PdfDocument _document;
        private StackPanel _pagesPanel = new StackPanel();
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="C1PdfViewer"/> class.
        /// </summary>
        public C1PdfViewer()
        {
            this.Content = new ScrollViewer { Content = this._pagesPanel };
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when a part of the document can't be read; the rest is still shown.
        /// </summary>
        public event EventHandler<ParsingErrorEventArgs> ParsingError;

        /// <summary>
        /// Occurs when a link to a web address is tapped.
        /// </summary>
        public event EventHandler<RequestNavigateEventArgs> RequestNavigate;
        #endregion

        #region LoadDocument
        /// <summary>
        /// Loads a PDF document from a stream and shows its pages. The stream is read whole before
        /// this returns, so the caller may close it. A stream that holds no readable PDF throws.
        /// </summary>
        public void LoadDocument(Stream stream)
        {
            var document = new C1PdfDocument(stream, null, (s, e) => OnParsingError(e));
            document.RequestNavigate += (s, e) => OnRequestNavigate(e);
            this._document = document;
            this._pagesPanel.Children.Clear();
            for (int i = 0; i < document.Count; i++)
            {
                // Reading Page creates the page's element and queues its content with the loader.
                var page = document[i].Page;
                page.Width = document[i].Width;
                page.Height = document[i].Height;
                this._pagesPanel.Children.Add(page);
            }
        }
        #endregion

        private void OnParsingError(ParsingErrorEventArgs e)
        {
            if (ParsingError != null)
            {
                ParsingError(this, e);
            }
        }

        private void OnRequestNavigate(RequestNavigateEventArgs e)
        {
            if (RequestNavigate != null)
            {
                RequestNavigate(this, e);
            }
        }
    }
}
