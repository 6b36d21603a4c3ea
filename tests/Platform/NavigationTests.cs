/*
 * Loads RecordingPage from this assembly's XAML into a PhoneApplicationFrame and checks the page's
 * navigation calls, the frame's back stack and the back key. Each test sets PhoneHost.Host to a
 * PhoneHostDouble and clears it on dispose. The double's Exits count shows when the back key
 * closes the app. NavigateTo pumps the dispatcher after each Navigate, so the frame's Content is
 * the finished page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Xunit;

namespace Obvovia.Tests.Platform
{
    /// <summary>
    /// An application whose assembly (this one) holds the pages the frame navigates to.
    /// </summary>
    public class TestApplication : Application
    {
    }

    /// <summary>
    /// The class of Pages/RecordingPage.xaml, which hooks its back key: records the navigation
    /// calls it gets.
    /// </summary>
    public class RecordingPage : PhoneApplicationPage
    {
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// When true, Page_BackKeyPress cancels the back key press and the page stays where it is.
        /// </summary>
        public bool CancelBack;

        public RecordingPage()
        {
            Application.LoadComponent(this, new Uri("/Obvovia.Tests;component/Platform/Pages/RecordingPage.xaml", UriKind.Relative));
            // Logs the laid-out size, so the calls show that Loaded comes before OnNavigatedTo.
            Loaded += (s, e) => Calls.Add("loaded " + ActualWidth + "x" + ActualHeight);
        }

        private void Page_BackKeyPress(object sender, CancelEventArgs e)
        {
            e.Cancel = CancelBack;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            Calls.Add("to " + e.NavigationMode + " " + e.Uri);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            Calls.Add("from");
        }
    }

    /// <summary>
    /// The frame: pages embedded as .xaml, the back stack and the back key.
    /// </summary>
    [Collection(PhoneHostDouble.Collection)]
    public class NavigationTests : IDisposable
    {
        private const string PagePath = "/Platform/Pages/RecordingPage.xaml";

        private readonly PhoneHostDouble _host = new PhoneHostDouble();
        private readonly PhoneApplicationFrame _frame = new PhoneApplicationFrame();
        private readonly List<NavigationEventArgs> _navigated = new List<NavigationEventArgs>();

        public NavigationTests()
        {
            // Set before the frame raises Loaded. The collection keeps other tests that set this
            // static from running at the same time.
            PhoneHost.Host = _host;
            _frame.RaiseLoaded();
            _frame.Navigated += (s, e) => _navigated.Add(e);
        }

        public void Dispose()
        {
            PhoneHost.Host = null;
        }

        private RecordingPage NavigateTo(string uri)
        {
            new TestApplication();
            Assert.True(_frame.Navigate(new Uri(uri, UriKind.Relative)));
            // Navigate only starts the navigation; pumping lets it finish, so Content is the new
            // page, or the old one if the navigation failed.
            Dispatcher.CurrentDispatcher.DoEvents();
            return (RecordingPage)_frame.Content;
        }

        [Fact]
        public void NavigatesToEmbeddedPagesAndBackKeyGoesBackThenCloses()
        {
            var first = NavigateTo(PagePath);
            Assert.Equal(new[] { "loaded 480x800", "to New " + PagePath }, first.Calls);
            Assert.False(_frame.CanGoBack);

            var second = NavigateTo(PagePath + "?id=2");
            Assert.NotSame(first, second);
            Assert.Equal(PagePath + "?id=2", _frame.CurrentSource.OriginalString);
            Assert.True(_frame.CanGoBack);

            Assert.True(_frame.HandleBackKey());
            Assert.Same(first, _frame.Content);
            // The first page got OnNavigatedFrom when the second replaced it, then loaded again
            // and got a Back navigation.
            Assert.Equal(new[] { "loaded 480x800", "to New " + PagePath, "from", "loaded 480x800", "to Back " + PagePath }, first.Calls);
            Assert.Equal(new[] { NavigationMode.New, NavigationMode.New, NavigationMode.Back }, _navigated.ConvertAll(e => e.NavigationMode));
            Assert.Equal(0, _host.Exits);

            // With an empty back stack the key is not handled, and the host's Exit is called once.
            Assert.False(_frame.HandleBackKey());
            Assert.Equal(1, _host.Exits);
        }

        [Fact]
        public void CancelledBackKeyStaysAndMissingPageFails()
        {
            NavigateTo(PagePath);
            var second = NavigateTo(PagePath + "?id=2");
            second.CancelBack = true;
            // The cancelled key still counts as handled, yet no navigation happens.
            Assert.True(_frame.HandleBackKey());
            Assert.Same(second, _frame.Content);

            NavigationFailedEventArgs failed = null;
            _frame.NavigationFailed += (s, e) =>
            {
                failed = e;
                e.Handled = true;
            };
            Assert.Same(second, NavigateTo("/Platform/Pages/Missing.xaml"));
            Assert.Equal("/Platform/Pages/Missing.xaml", failed.Uri.OriginalString);
            // Only the two forward navigations raised Navigated: neither the cancelled back key
            // nor the missing page did.
            Assert.Equal(2, _navigated.Count);
        }
    }
}
