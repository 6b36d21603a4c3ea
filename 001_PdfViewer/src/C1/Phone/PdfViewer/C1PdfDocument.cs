using System;
using System.IO;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace C1.Phone.PdfViewer
{
    // Represents a loaded PDF document.
    internal class C1PdfDocument : IList<C1PdfPageContext>
    {
        #region Fields
        private PdfParser _pdfParser;
        private PdfPageLoader _loader;
        private Dictionary<int, C1PdfPageContext> _cache = new Dictionary<int, C1PdfPageContext>();
        private string _text;
        private int _selectionStart;
        private int _selectionLength;

        private List<FrameworkElement> _selectionHighlights = new List<FrameworkElement>();
#endregion

        #region Constructors 

        // Initializes a new instance of the <see cref="C1PdfDocument"/> class.
        public C1PdfDocument(Stream stream, string password, Action<object, ParsingErrorEventArgs> parsingErrorAction = null, Func<int, bool> isPageInViewport = null,
            bool fastMode = true)
        {
            // The parser is built and run before the loader exists, so the whole stream is parsed
            // inside the constructor and any parse failure surfaces here.
            this._pdfParser = new PdfParser(password, parsingErrorAction);
            this._pdfParser.FastMode = fastMode;
            this._pdfParser.Parse(stream);
            this._loader = new PdfPageLoader(isPageInViewport);
            this._loader.PreparingPage += OnPreparingPage;
            this._loader.PreparedPage += OnPreparedPage;
            _pdfParser.NavigateLink += (s, e) =>
                {
                    try
                    {
                        // While layout is suspended, link clicks are dropped rather than queued.
                        if (this._loader.IsSuspended) { return; }
                        if (!string.IsNullOrEmpty(e.Uri))
                        {
                            // try to parse as url
                            Uri uri = null;
                            try
                            {
                                // A string that is not an absolute URI throws here; the exception
                                // is swallowed and uri stays null.
                                uri = new Uri(e.Uri);
                            }
                            catch { }
                            // The event is raised even when uri is null, so handlers must accept a
                            // null Uri.
                            OnRequestNavigate(new RequestNavigateEventArgs("", uri));
                        }
                    }
                    catch { }
                };
            _pdfParser.TextBlockAdded += (s, e) =>
                {
                    OnTextBlockAdded(e);
                };
        }
        #endregion //Constructors

        #region Object Model
        public Brush SelectionBackground {get; set;}
        #endregion //Object Model

        #region Events 
        public event EventHandler<RequestNavigateEventArgs> RequestNavigate;
        public event EventHandler<TextBlockAddedEventArgs> TextBlockAdded;

        public bool IsLayoutSuspended
        {
            get { return this._loader.IsSuspended; }
            set
            {
                // Suspension is set before Continue so the loader sees the new state when it
                // resumes.
                this._loader.IsSuspended = value;
                if (!value) { this._loader.Continue(); }
            }
        }
        void OnRequestNavigate(RequestNavigateEventArgs requestNavigateEventArgs)
        {
            if (RequestNavigate != null)
            {
                RequestNavigate(this, requestNavigateEventArgs);
            }
        }

        void OnTextBlockAdded(TextBlockAddedEventArgs args)
        {
            if (TextBlockAdded != null)
            {
                TextBlockAdded(this, args);
            }
        }
        #endregion //Events 

        #region IList<C1PdfPageContext> Members
        public int IndexOf(C1PdfPageContext item)
        {
            throw new NotImplementedException();
        }

        public void Insert(int index, C1PdfPageContext item)
        {
            throw new NotImplementedException();
        }

        public int Count { get { return _pdfParser.Pages.Count; } }

        public bool IsReadOnly { get { return true; } }

        public C1PdfPageContext this[int index]
        {
            get
            {
                C1PdfPageContext pageContext;
                // Page contexts are created once per index and reused, so each page's element and
                // its highlights persist across lookups.
                if (!this._cache.TryGetValue(index, out pageContext))
                {

                    var page = this._pdfParser.Pages[index];
                    pageContext = new C1PdfPageContext(page, this._loader);
                    this._cache[index] = pageContext;
                }
                return pageContext;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string Text
        {
            get
            {
                // The text is built once from every page and cached; later changes to page text
                // are not reflected.
                if (this._text == null)
                {
                    var sb = new StringBuilder();
                    foreach (var page in this._pdfParser.Pages)
                    {
                        sb.Append(page.PageText);
                    }
                    this._text = sb.ToString();
                }
                return this._text;
            }
        }

        public int SelectionStart { get { return this._selectionStart; } }

        public int SelectionLength { get { return this._selectionLength; } }

        #region Select
        // Highlights a portion of the document's text and optionally returns the page number and the highlighted area.
        public void Select(int start, int length, out int pageNumber, out Rect highlightedArea)
        {
            // The requested start is stored before it is rebased to the page, so SelectionStart
            // stays document-relative.
            this._selectionStart = start;
            this._selectionLength = length;
            pageNumber = -1;
            highlightedArea = Rect.Empty;
            // Earlier highlights are removed even when the new selection is empty or out of range.
            ClearHighlights();

            PdfPageElement pageElement = null;
            // search through the pages to find the page where the selection begins
            for (int i = 0; i < this._pdfParser.Pages.Count && length > 0; i++)
            {
                // Each page's text length is the offset step; with pages of 10 and 15 characters,
                // start 12 lands on page 1 at local offset 2.
                int pageLength = (this._pdfParser.Pages[i]).PageText.Length;
                if (start < pageLength)
                {
                    // Reading Page creates the page element and queues it with the loader if it
                    // was not loaded yet.
                    pageElement = this[i].Page as PdfPageElement;
                    pageNumber = i;
                    break;
                }
                // if not found subtract page length from start
                start = Math.Max(start - pageLength, 0);
            }
            // paint the highlights
            if (pageElement != null)
            {
                // Only the page holding the start is painted; a selection running past that page
                // is highlighted only up to its end.
                this.PaintHighlights(pageElement, start, length, out highlightedArea);
            }
        }
        #endregion

        #region ClearHighlights
        private void ClearHighlights()
        {
            foreach (FrameworkElement element in _selectionHighlights)
            {
                if (element.Parent is Panel)
                {
                    (element.Parent as Panel).Children.Remove(element);
                }
            }

            // The list is cleared even for elements whose parent was not a Panel, so those are no
            // longer tracked.
            _selectionHighlights.Clear();
        }
        #endregion

        #region PaintHighlights
        private void PaintHighlights(PdfPageElement pageElement, int selectionStart, int selectionLength, out Rect highlightedArea)
        {
            var area = Rect.Empty;
            var textBlockIndex = pageElement.TextBlockIndex;
            // Key order is used to find each block's successor, so the end of a block is where the
            // next block starts, or its own text length for the last one.
            var textBlocks = textBlockIndex.Keys.ToList();

            // go through the textBlocks 
            foreach (var kvp in textBlockIndex)
            {
                var textBlock = kvp.Key;

                int textBlockIndexStart = kvp.Value;
                string blockText = textBlock.Text;
                // get the end of the index of the blockText
                int textBlockIndexEnd = textBlocks.IndexOf(textBlock) == textBlocks.Count - 1 ?
                    textBlockIndexStart + blockText.Length :
                    textBlockIndex[textBlocks[textBlocks.IndexOf(textBlock) + 1]];

                // if the textBlock has characters to be highlighted
                if (textBlockIndexStart < selectionStart + selectionLength && selectionStart < textBlockIndexEnd)
                {
                    // calculate the start and end indices for the highlight
                    var startIdx = Math.Max(selectionStart - textBlockIndexStart, 0);
                    // Indices are block-relative; with a block starting at 20 holding 10
                    // characters and a selection of 23..26, startIdx is 3 and endIdx is 6.
                    var endIdx = Math.Min(selectionStart + selectionLength - textBlockIndexStart, blockText.Length);
                    var paddingLeft = 0.0;
                    var paddingRight = 0.0;

                    // if highlight starts with an offset and doesn't encompass the whole textBlock
                    // measure the width pads from the left and the right
                    if (startIdx > 0)
                    {
                        // The block text is swapped temporarily to measure the unselected prefix
                        // width; ActualWidth must reflect the new text for this to work.
                        textBlock.Text = blockText.Substring(0, startIdx);
                        var size = GetSize(textBlock);
                        paddingLeft = size.Width;
                    }

                    if (endIdx < blockText.Length)
                    {
                        textBlock.Text = blockText.Substring(endIdx, blockText.Length - endIdx);
                        paddingRight = GetSize(textBlock).Width;
                    }

                    // The original text is restored before the full size is measured, leaving the
                    // block unchanged afterwards.
                    textBlock.Text = blockText;
                    var fullTextBlockSize = GetSize(textBlock);
                    // calculate the boundaries of the highlight
                    area = this.PaintHighlight(pageElement, textBlock.RenderTransform, area,
                        new Rect(paddingLeft, 0, Math.Max(fullTextBlockSize.Width - paddingLeft - paddingRight, 0), fullTextBlockSize.Height));
                }
                // if rest of textBlocks are outside of the highlight range stop the loop
                // assumption that they are sorted
                if (textBlockIndexStart > selectionStart + selectionLength)
                {
                    // This relies on blocks being ordered by start index; unordered blocks after
                    // this point would be missed.
                    break;
                }
            }

            if (!area.IsEmpty)
            {
                // Area only grows through scale/translate highlights; other transforms return an
                // empty rect, so they add nothing here.
                highlightedArea = pageElement.RenderTransform.TransformBounds(area);
            }
            else
            {
                highlightedArea = Rect.Empty;
            }
        }
        #endregion

        #region PaintHighlight
        // Paints a highlight on the visual representation of a PDFPage object
        // a previously highlighted rect is used to normalize the highlight width after pixel rounding
        // A new highlight transform is calculated using a scaling check, if a scaling transform is required a translate is performed 
        // instead of putting the transform as a render transform, to make sure pixels are aligned after rounding.
        private Rect PaintHighlight(PdfPageElement pageElement, Transform transform, Rect previousRect, Rect rect)
        {
            // currently handles transforms that can be expressed as a Scale and Translate transform.
            // if the element is a MatrixTransform and not a scale/translate matrix we do the logic of the default case
            // so the Shapes flip as text does.
            var matrix = transform as MatrixTransform;
            // Only axis-aligned matrices are flattened into whole-pixel translate and size; others
            // keep the original transform so highlights follow flipped or rotated text.
            if (matrix != null && IsScaleTranslate(matrix.Matrix))
            {
                // calculate the boundaries of the highlight in page coordinates
                var pageRect = transform.TransformBounds(rect);
                // make sure the highlights align horizontally, 
                // correct it if it gets position with a certain error 
                var horError = Math.Floor(pageRect.Left);
                // A left edge within one pixel of the previous highlight's right edge snaps to it,
                // so adjacent highlights leave no gap or overlap after flooring.
                if (Math.Abs(horError - previousRect.Right) <= 1)
                {
                    horError = previousRect.Right;
                }
                pageRect = new Rect(
                    new Point(Math.Floor(horError), Math.Floor(pageRect.Top)),
                    new Point(Math.Floor(pageRect.Right), Math.Floor(pageRect.Bottom)));
                // add highlight rectangle to the visual tree
                var highlight = new Rectangle
                {
                    Fill = SelectionBackground,
                    RenderTransform = new TranslateTransform { X = pageRect.X, Y = pageRect.Y },
                    Width = pageRect.Width,
                    Height = pageRect.Height,
                };
                pageElement.Children.Add(highlight);
                _selectionHighlights.Add(highlight);
                // The returned rect becomes previousRect for the next block.
                return pageRect;
            }
            else
            {
                var translateTrans = new TranslateTransform { X = rect.X, Y = rect.Y };
                var highlight = new Rectangle
                {
                    Fill = SelectionBackground,
                    RenderTransform = new TransformGroup { Children = { translateTrans, transform } },
                    Width = rect.Width,
                    Height = rect.Height,
                };
                pageElement.Children.Add(highlight);
                _selectionHighlights.Add(highlight);
                return Rect.Empty;
            }
        }

        private static Size GetSize(TextBlock textBlock)
        {
            return new Size(textBlock.ActualWidth, textBlock.ActualHeight);
        }

        // returns true if the matrix can be expressed as a Scale+Translate transform
        // (this means that it is possible to generate an equivalent transform chain that renders pixel-perfect)
        private static bool IsScaleTranslate(Matrix matrix)
        {
            // Zero shear terms mean the matrix is only scale plus translation; negative scale
            // still passes.
            return matrix.M12 == 0 && matrix.M21 == 0;
        }
        #endregion

        public IList<FrameworkElement> GetPages()
        {
            var pageElements = new List<FrameworkElement>();
            // Enumerating through this creates a context and page element for every page.
            foreach (var page in this)
            {
                pageElements.Add(page.Page);
            }

            return pageElements;
        }
        #endregion

        public event EventHandler<PreparingPageEventArgs> PreparingPage;
        private void OnPreparingPage(object sender, PreparingPageEventArgs e)
        {
            if (PreparingPage != null)
            {
                PreparingPage(this, e);
            }
        }
        public event EventHandler<PreparedPageEventArgs> PreparedPage;
        private void OnPreparedPage(object sender, PreparedPageEventArgs e)
        {
            if (PreparedPage != null)
            {
                PreparedPage(this, e);
            }
        }

        public bool FastMode { set { _pdfParser.FastMode = value; } }

        #region ICollection<C1PdfPageContext> Members

        public void Add(C1PdfPageContext item)
        {
            throw new NotImplementedException();
        }

        public bool Contains(C1PdfPageContext item)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(C1PdfPageContext[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        public bool Remove(C1PdfPageContext item)
        {
            throw new NotImplementedException();
        }

        #endregion
    

        #region IEnumerable<C1PdfPageContext> Members
        IEnumerator<C1PdfPageContext> IEnumerable<C1PdfPageContext>.GetEnumerator()
        {
            List<C1PdfPageContext> list = new List<C1PdfPageContext>();
            for (int i = 0; i < Count; i++)
            {
                // Every page context is materialized up front, so enumeration creates all
                // contexts.
                list.Add(this[i]);
            }
            return list.GetEnumerator();
        }

        #endregion

        #region IList<C1PdfPageContext> Members


        public void RemoveAt(int index)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ICollection<C1PdfPageContext> Members


        public void Clear()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Only the generic enumerator works; non-generic enumeration throws.
            throw new NotImplementedException();
        }

        #endregion

    }
}
