using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Actions;
using UglyToad.PdfPig.Annotations;
using UglyToad.PdfPig.Content;

namespace C1.Phone.PdfViewer
{
    // Reads a PDF document (the reading itself is PdfPig's) into pages, and builds each page's
    // text blocks and link areas.
    internal class PdfParser
    {
        #region Fields
        private string _password;
        private Action<object, ParsingErrorEventArgs> _parsingErrorAction;
        private List<PdfPage> _pages = new List<PdfPage>();
        #endregion

        #region Constructors
        public PdfParser(string password, Action<object, ParsingErrorEventArgs> parsingErrorAction)
        {
            this._password = password;
            this._parsingErrorAction = parsingErrorAction;
        }
        #endregion

        #region Object Model
        public bool FastMode { get; set; }

        public List<PdfPage> Pages { get { return this._pages; } }

        /// <summary>
        /// Raised when a link area is tapped.
        /// </summary>
        public event EventHandler<NavigateLinkEventArgs> NavigateLink;

        public event EventHandler<TextBlockAddedEventArgs> TextBlockAdded;
        #endregion

        #region Parse
        // Reads the whole document. A file that is not a readable PDF throws; a page that can't be
        // read is reported to the error action and stays empty.
        public void Parse(Stream stream)
        {
            // The app hands over a stream left at its end and closes it after loading, while PdfPig
            // reads pages from its source later: rewind and copy the whole stream first.
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            var content = new MemoryStream();
            stream.CopyTo(content);
            var options = new ParsingOptions();
            if (this._password != null)
            {
                options.Password = this._password;
            }
            var document = PdfDocument.Open(content.ToArray(), options);
            for (int i = 0; i < document.NumberOfPages; i++)
            {
                this._pages.Add(new PdfPage(this, i));
            }
            foreach (var page in this._pages)
            {
                try
                {
                    ReadPage(page, document.GetPage(page.Index + 1));
                }
                catch (Exception ex)
                {
                    if (this._parsingErrorAction != null)
                    {
                        this._parsingErrorAction(this, new ParsingErrorEventArgs(ex));
                    }
                }
            }
        }

        private static void ReadPage(PdfPage page, Page pdfPage)
        {
            page.PageRectangle = new Rect(0, 0, pdfPage.Width, pdfPage.Height);
            var words = pdfPage.GetWords().Where(w => w.Letters.Count > 0).ToList();
            var text = new StringBuilder();
            for (int i = 0; i < words.Count; i++)
            {
                page.WordStarts.Add(text.Length);
                text.Append(words[i].Text);
                // A space parts words of one line, a line break ends a line; the separator counts
                // in the word before it.
                text.Append(i + 1 < words.Count && IsSameLine(words[i], words[i + 1]) ? " " : "\n");
            }
            page.Words.AddRange(words);
            page.PageText = text.ToString();
            page.Links.AddRange(pdfPage.GetAnnotations().Where(a => a.Type == AnnotationType.Link));
        }

        private static bool IsSameLine(Word word, Word next)
        {
            return Math.Abs(word.BoundingBox.Bottom - next.BoundingBox.Bottom) < Math.Max(word.BoundingBox.Height, 1) / 2;
        }
        #endregion

        #region BuildContent
        // Fills a page element with a text block per word and a tappable area per link. PdfPig's
        // y axis runs up from the page's bottom; the element's runs down from its top.
        internal void BuildContent(PdfPage page, PdfPageElement pageElement)
        {
            double pageHeight = page.PageRectangle.Height;
            for (int i = 0; i < page.Words.Count; i++)
            {
                var word = page.Words[i];
                var letter = word.Letters[0];
                var rgb = letter.Color.ToRGBValues();
                var textBlock = new TextBlock
                {
                    Text = word.Text,
                    FontSize = letter.PointSize * PlatformIndependent.DPI,
                    Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)(rgb.r * 255), (byte)(rgb.g * 255), (byte)(rgb.b * 255))),
                    RenderTransform = new MatrixTransform
                    {
                        Matrix = new Matrix(1, 0, 0, 1, word.BoundingBox.Left * PlatformIndependent.DPI, (pageHeight - word.BoundingBox.Top) * PlatformIndependent.DPI)
                    },
                };
                pageElement.Children.Add(textBlock);
                pageElement.TextBlockIndex.Add(textBlock, page.WordStarts[i]);
                if (this.TextBlockAdded != null)
                {
                    this.TextBlockAdded(this, new TextBlockAddedEventArgs(textBlock));
                }
            }
            foreach (var link in page.Links)
            {
                var annot = GetLinkDictionary(link);
                var area = new Rectangle
                {
                    Fill = new SolidColorBrush(Colors.Transparent),
                    Width = link.Rectangle.Width * PlatformIndependent.DPI,
                    Height = link.Rectangle.Height * PlatformIndependent.DPI,
                    RenderTransform = new TranslateTransform
                    {
                        X = link.Rectangle.Left * PlatformIndependent.DPI,
                        Y = (pageHeight - link.Rectangle.Top) * PlatformIndependent.DPI
                    },
                };
                area.Tap += (s, e) =>
                    {
                        if (this.NavigateLink != null)
                        {
                            this.NavigateLink(this, new NavigateLinkEventArgs(annot, this._pages));
                        }
                    };
                pageElement.Children.Add(area);
            }
        }

        // The link annotation as the raw object model that NavigateLinkEventArgs reads: a URI
        // action under "/A", a page destination under "/Dest".
        private Dictionary<string, object> GetLinkDictionary(Annotation link)
        {
            var annot = new Dictionary<string, object>();
            var uriAction = link.Action as UriAction;
            if (uriAction != null)
            {
                annot["/A"] = new Dictionary<string, object> { { "/S", "/URI" }, { "/URI", QuoteString(uriAction.Uri) } };
            }
            var goToAction = link.Action as AbstractGoToAction;
            if (goToAction != null && goToAction.Destination != null
                && goToAction.Destination.PageNumber >= 1 && goToAction.Destination.PageNumber <= this._pages.Count)
            {
                annot["/Dest"] = new List<object> { this._pages[goToAction.Destination.PageNumber - 1].PdfObject };
            }
            return annot;
        }
        #endregion

        #region Strings
        // The bytes of a PDF literal string: in parentheses, with backslash, '(' and ')' escaped.
        private static byte[] QuoteString(string value)
        {
            return Encoding.Latin1.GetBytes("(" + value.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")");
        }

        // Strips a PDF literal string's parentheses and resolves its escapes (\n, \r, \t, \b, \f,
        // \(, \), \\, octal \ddd, and a backslash before a line break, which joins the lines).
        // A string without parentheses is returned as it is.
        public static string UnquoteString(string value)
        {
            if (value == null || value.Length < 2 || value[0] != '(' || value[value.Length - 1] != ')')
            {
                return value;
            }
            var sb = new StringBuilder();
            int end = value.Length - 1;
            for (int i = 1; i < end; i++)
            {
                char c = value[i];
                if (c != '\\' || i + 1 >= end)
                {
                    sb.Append(c);
                    continue;
                }
                c = value[++i];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case '\r':
                        if (i + 1 < end && value[i + 1] == '\n') { i++; }
                        break;
                    case '\n':
                        break;
                    default:
                        if (c >= '0' && c <= '7')
                        {
                            int code = c - '0';
                            for (int n = 0; n < 2 && i + 1 < end && value[i + 1] >= '0' && value[i + 1] <= '7'; n++)
                            {
                                code = code * 8 + (value[++i] - '0');
                            }
                            sb.Append((char)(code & 0xFF));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
        #endregion
    }
}
