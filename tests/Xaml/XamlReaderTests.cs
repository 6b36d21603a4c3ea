/*
 * Checks XAML-driven UI: a test page loaded from its own markup with a binding, a converter, an
 * event handler, named elements and resources; colour parsing; and the file explorer's breadcrumb
 * and file list, which build their visuals from theme templates once loaded. The explorer tests
 * drive an ExplorerManager over an in-memory file system, raise Loaded and pump the dispatcher so
 * deferred work runs, then read the visual tree through Descendants. Taps are simulated with
 * RaiseTap, as the host would deliver them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileExplorer;
using Obvovia.Phone.FileExplorer.Resources;
using Obvovia.Phone.FileSystem;
using Obvovia.Tests.FileExplorer;
using Xunit;

namespace Obvovia.Tests.Xaml
{
    public class XamlReaderTests
    {
        /// <summary>
        /// A component as the markup compiler makes it: InitializeComponent loads its XAML.
        /// </summary>
        private class TestPage : UserControl
        {
            /// <summary>
            /// Counted by OnSave; the test reads it after tapping Save.
            /// </summary>
            public int Saves;

            public TestPage()
            {
                // LoadComponent reads the page's markup into this instance, creating its named
                // elements, bindings, handlers and resources.
                Application.LoadComponent(this, new Uri("/Obvovia.Tests;component/Xaml/TestPage.xaml", UriKind.Relative));
            }

            /// <summary>
            /// Private and never called from C#; it runs only through the handler named in the
            /// markup.
            /// </summary>
            private void OnSave(object sender, RoutedEventArgs e)
            {
                Saves++;
            }
        }

        private class FileModel : INotifyPropertyChanged
        {
            private long _size;

            public string Name { get; set; }

            /// <summary>
            /// Raises PropertyChanged on every set, so a binding on Size refreshes; Name raises
            /// nothing.
            /// </summary>
            public long Size
            {
                get { return _size; }
                set
                {
                    _size = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Size"));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        // As the host does when the user taps an element.
        private static void Tap(UIElement element)
        {
            element.RaiseTap(new System.Windows.Input.GestureEventArgs());
        }

        /// <summary>
        /// Walks the visual tree depth first, yielding each match before its own descendants; a
        /// child that matches is still searched further.
        /// </summary>
        private static IEnumerable<T> Descendants<T>(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    yield return (T)(object)child;
                foreach (var descendant in Descendants<T>(child))
                    yield return descendant;
            }
        }

        [Fact]
        public void APageBindsThroughItsConverterHooksItsHandlerAndFindsNamesAndResources()
        {
            // The invariant culture fixes the decimal point, so the size reads 2.00 KB whatever
            // the machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var page = new TestPage();
            var file = new FileModel { Name = "a.txt", Size = 1023 };
            page.DataContext = file;
            var title = (TextBlock)page.FindName("Title");
            var size = (TextBlock)page.FindName("SizeText");

            Assert.Equal("a.txt", title.Text);
            // 1023 is below 1024, so it stays in bytes; 2048 becomes 2048 / 1024 = 2, shown with
            // two decimals.
            Assert.Equal("1023 bytes", size.Text);
            file.Size = 2048;
            Assert.Equal("2.00 KB", size.Text);

            Tap((Button)page.FindName("Save"));
            Assert.Equal(1, page.Saves);

            Assert.Equal(32.0, title.FontSize);
            Assert.Equal(20.0, page.FontSize);
            Assert.Equal("#FF112233", ((SolidColorBrush)size.Foreground).Color.ToString());
            ((Storyboard)page.Resources["Hide"]).Begin();
            Assert.Equal(0.0, size.Opacity);
        }

        [Fact]
        public void AColourReadsFromHexAndNames()
        {
            // Six hex digits get full alpha FF, a name such as Red is looked up, and a string that
            // is neither must throw.
            Assert.Equal("#FF102030", Obvovia.Phone.FileExplorer.Extensions.ColorFromString("#102030").ToString());
            Assert.Equal("#FFFF0000", Obvovia.Phone.FileExplorer.Extensions.ColorFromString("Red").ToString());
            Assert.ThrowsAny<Exception>(() => Obvovia.Phone.FileExplorer.Extensions.ColorFromString("#12"));
        }

        [Fact]
        public void TheBreadcrumbTakesItsTemplatesFromTheThemeAndATapOnAFolderOpensIt()
        {
            // The in-memory file system is built from paths; docs/sub nests under docs.
            var manager = new ExplorerManager(new MemoryFileSystem("docs", "docs/sub"));
            manager.CurrencyManager.SetCurrentDirectory("docs/sub");
            var breadcrumb = new FileExplorerBreadcrumb { GlobalManager = manager };

            // Raising Loaded and pumping the dispatcher take the host's place: the control builds
            // its parts on Loaded, and queued work must run before the tree is read.
            breadcrumb.RaiseLoaded();
            Dispatcher.CurrentDispatcher.DoEvents();

            Assert.NotNull(breadcrumb.ScrollViewer);
            var texts = Descendants<TextBlock>(breadcrumb).ToList();
            // The root label is followed by one crumb per path segment.
            Assert.Equal(new[] { "Obvovia", "docs", "sub" }, texts.Select(t => t.Text));
            // Tapping the docs crumb makes docs current, and the crumbs after it go away.
            Tap(texts[1]);
            Dispatcher.CurrentDispatcher.DoEvents();
            Assert.Equal("docs", manager.CurrencyManager.GetCurrentDirectory());
            Assert.Equal(new[] { "Obvovia", "docs" }, Descendants<TextBlock>(breadcrumb).Select(t => t.Text));
        }

        [Fact]
        public void TheFileListTakesItsTemplateFromTheThemeAndShowsTheEmptyFolderMessage()
        {
            var manager = new ExplorerManager(new MemoryFileSystem("docs", "docs/sub", "docs/a.txt"));
            manager.CurrencyManager.SetCurrentDirectory("docs/sub");
            var list = new FileExplorerList { GlobalManager = manager };

            list.RaiseLoaded();
            Dispatcher.CurrentDispatcher.DoEvents();

            // Found by element name in the visual tree, since the theme's template, not the test,
            // creates it.
            var empty = Descendants<TextBlock>(list).Single(t => t.Name == "EmptyFolderTextBlock");
            // The list sets its EmptyFolderText from the visuals manager; the template binds to it.
            Assert.Equal(GlobalResources.EmptyFolderMessage, empty.Text);
            // docs/sub has no entries, so the message shows and the scroll viewer is collapsed.
            Assert.Equal(Visibility.Visible, empty.Visibility);
            Assert.Equal(Visibility.Collapsed, list.ScrollViewer.Visibility);
        }
    }
}
