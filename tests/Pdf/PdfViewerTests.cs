using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using C1.Phone;
using C1.Phone.PdfViewer;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Obvovia.Tests.Pdf
{
    public class PdfViewerTests
    {
        // An A4 page with two lines and a link below them, and a Letter page with one line.
        private static byte[] TwoPages(string url)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            var first = builder.AddPage(PageSize.A4);
            first.AddText("Hello PDF world", 12, new PdfPoint(72, 700), font);
            first.AddText("Second line", 12, new PdfPoint(72, 680), font);
            first.AddLink(url, new PdfRectangle(72, 660, 200, 675));
            builder.AddPage(612, 792).AddText("Page two", 20, new PdfPoint(50, 50), font);
            return builder.Build();
        }

        // Loads as the app does: the stream is left at its end and closed right after loading;
        // then the UI thread builds the pages' content.
        private static List<PdfPageElement> Load(C1PdfViewer viewer, byte[] pdf)
        {
            var stream = new MemoryStream();
            stream.Write(pdf, 0, pdf.Length);
            try { viewer.LoadDocument(stream); }
            finally { stream.Close(); }
            Dispatcher.CurrentDispatcher.DoEvents();
            var scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(viewer, 0);
            var panel = (Panel)VisualTreeHelper.GetChild(scrollViewer, 0);
            return panel.Children.Cast<PdfPageElement>().ToList();
        }

        // As the host does when the user taps the element.
        private static void Tap(UIElement element)
        {
            typeof(UIElement).GetMethod("RaiseTap", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(element, new object[] { new System.Windows.Input.GestureEventArgs() });
        }

        private static string[] Texts(Panel page)
        {
            return page.Children.OfType<TextBlock>().Select(t => t.Text).ToArray();
        }

        [Fact]
        public void LoadDocument_ShowsPagesWithTheirSizeAndWordsPlacedTopDown()
        {
            var pages = Load(new C1PdfViewer(), TwoPages("http://example.com/"));

            Assert.Equal(2, pages.Count);
            // Points become pixels at 96 per inch.
            var dpi = 96 / 72.0;
            Assert.Equal(new[] { 595 * dpi, 842 * dpi, 612 * dpi, 792 * dpi }, new[] { pages[0].Width, pages[0].Height, pages[1].Width, pages[1].Height });
            Assert.Equal(new[] { "Hello", "PDF", "world", "Second", "line" }, Texts(pages[0]));
            Assert.Equal(new[] { "Page", "two" }, Texts(pages[1]));
            // PDF's y runs up from the bottom: the first line (y 700) is above the second (y 680),
            // both near the top of the element.
            var y = pages[0].Children.OfType<TextBlock>().Select(t => ((MatrixTransform)t.RenderTransform).Matrix.OffsetY).ToArray();
            Assert.True(y[0] < y[3] && y[3] < pages[0].Height / 4, string.Join(",", y));
        }

        [Fact]
        public void PageText_PartsWordsBySpacesAndLinesByBreaks()
        {
            var pdf = TwoPages("http://example.com/");
            var page = Load(new C1PdfViewer(), pdf)[0];

            Assert.Equal("Hello PDF world\nSecond line\nPage two\n", new C1PdfDocument(new MemoryStream(pdf), null).Text);
            // Each block starts where the one before ended with its separator.
            Assert.Equal(new[] { 0, 6, 10, 16, 23 }, page.TextBlockIndex.Values.ToArray());
        }

        [Theory]
        [InlineData("http://example.com/")]
        [InlineData("http://example.com/a_(b)\\c")]
        public void TappingALink_RaisesRequestNavigateWithItsUri(string url)
        {
            var viewer = new C1PdfViewer();
            Uri navigated = null;
            viewer.RequestNavigate += (s, e) => navigated = e.Uri;
            var link = Load(viewer, TwoPages(url))[0].Children.OfType<Rectangle>().Single();

            Tap(link);

            Assert.Equal(new Uri(url), navigated);
        }

        [Fact]
        public void UnreadablePage_RaisesParsingErrorAndTheOthersAreShown()
        {
            // The second page's resources name its font /F9 while its text uses /F1.
            var pdf = Encoding.Latin1.GetString(TwoPages("http://example.com/"));
            var at = pdf.LastIndexOf("/F1 1 0 R");
            pdf = pdf.Substring(0, at) + "/F9" + pdf.Substring(at + 3);
            var viewer = new C1PdfViewer();
            var errors = new List<ParsingErrorEventArgs>();
            viewer.ParsingError += (s, e) => errors.Add(e);

            var pages = Load(viewer, Encoding.Latin1.GetBytes(pdf));

            Assert.Single(errors);
            Assert.Equal(2, pages.Count);
            Assert.Equal(5, Texts(pages[0]).Length);
            Assert.Empty(Texts(pages[1]));
        }

        [Theory]
        [InlineData("not a pdf at all")]
        [InlineData("%PDF-1.7\n1 0 obj\n<</Type /Catalog")]
        public void DamagedFile_Throws(string content)
        {
            var viewer = new C1PdfViewer();

            Assert.ThrowsAny<Exception>(() => Load(viewer, Encoding.Latin1.GetBytes(content)));
        }
    }
}
