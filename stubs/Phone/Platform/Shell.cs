// Stand-in for the phone's frame, pages, application bar, system tray and application service
// (Microsoft.Phone.Controls, Microsoft.Phone.Shell). The frame navigates to the pages embedded as
// .xaml in the app's assembly, keeps the back stack and handles the hardware back key; the host
// shows the current page's application bar while it is visible and raises the lifetime events.
// Also the Microsoft.Devices and Microsoft.Phone.Controls.Primitives namespaces, which the app's
// files import.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : ContentControl
    {
        /// <summary>
        /// The pages navigated away from forward, with their addresses, the latest last.
        /// </summary>
        private readonly Stack<KeyValuePair<Uri, PhoneApplicationPage>> _backStack = new Stack<KeyValuePair<Uri, PhoneApplicationPage>>();

        public event NavigatedEventHandler Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>
        /// The hardware back key, heard by the frame before the page; cancelled, it goes no further.
        /// </summary>
        public event EventHandler<CancelEventArgs> BackKeyPress;

        /// <summary>
        /// The address of the page shown, or null before the first navigation.
        /// </summary>
        public Uri CurrentSource { get; private set; }

        /// <summary>
        /// The address of the page shown; setting it navigates there.
        /// </summary>
        public Uri Source
        {
            get { return CurrentSource; }
            set { Navigate(value); }
        }

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        /// <summary>
        /// No layout: the frame fills the screen.
        /// </summary>
        public override double ActualWidth
        {
            get { return PhoneApplicationPage.ScreenWidth; }
        }

        public override double ActualHeight
        {
            get { return PhoneApplicationPage.ScreenHeight; }
        }

        /// <summary>
        /// Starts a navigation to the page at that address (e.g. /Views/Main.xaml?id=1); it takes
        /// place on the next turn of the UI thread, as on the phone.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => NavigateNow(source));
            return true;
        }

        /// <summary>
        /// Returns to the page before the current one.
        /// </summary>
        public void GoBack()
        {
            if (!CanGoBack)
                throw new InvalidOperationException("There is no page to go back to.");
            var previous = _backStack.Pop();
            Show(previous.Key, previous.Value, NavigationMode.Back);
        }

        /// <summary>
        /// Host side: the hardware back key. The frame's BackKeyPress, then the page's, may cancel
        /// it; otherwise the frame goes back, or, at the first page, the app closes: the host is
        /// told (Exit) and false is returned.
        /// </summary>
        public bool HandleBackKey()
        {
            var e = new CancelEventArgs();
            if (BackKeyPress != null)
                BackKeyPress(this, e);
            if (e.Cancel)
                return true;
            var page = Content as PhoneApplicationPage;
            if (page != null)
            {
                page.RaiseBackKeyPress(e);
                if (e.Cancel)
                    return true;
            }
            if (CanGoBack)
            {
                GoBack();
                return true;
            }
            var host = PhoneHost.Host;
            if (host != null)
                host.Exit();
            return false;
        }

        private void NavigateNow(Uri source)
        {
            PhoneApplicationPage page;
            try
            {
                page = CreatePage(source);
            }
            catch (Exception ex)
            {
                var failed = new NavigationFailedEventArgs(source, ex);
                var handler = NavigationFailed;
                if (handler != null)
                    handler(this, failed);
                if (!failed.Handled)
                    throw;
                return;
            }
            var current = Content as PhoneApplicationPage;
            if (current != null)
                _backStack.Push(new KeyValuePair<Uri, PhoneApplicationPage>(CurrentSource, current));
            Show(source, page, NavigationMode.New);
        }

        /// <summary>
        /// Shows the page: the old one gets OnNavigatedFrom, the new one becomes the content and
        /// gets OnNavigatedTo, then Navigated is raised.
        /// </summary>
        private void Show(Uri source, PhoneApplicationPage page, NavigationMode mode)
        {
            var e = new NavigationEventArgs(page, source, mode);
            var old = Content as PhoneApplicationPage;
            if (old != null)
                old.RaiseNavigatedFrom(e);
            CurrentSource = source;
            Content = page;
            page.RaiseNavigatedTo(e);
            var handler = Navigated;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// The page class named by the x:Class of the .xaml embedded at that path (without the
        /// leading '/' and the query) in the app's assembly.
        /// </summary>
        private static PhoneApplicationPage CreatePage(Uri source)
        {
            string path = source.OriginalString;
            int query = path.IndexOf('?');
            if (query >= 0)
                path = path.Substring(0, query);
            path = path.TrimStart('/');
            var assembly = Application.Current.GetType().Assembly;
            string xaml;
            using (var stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                    throw new InvalidOperationException("No XAML resource was found at " + source.OriginalString + ".");
                using (var reader = new StreamReader(stream))
                    xaml = reader.ReadToEnd();
            }
            var match = Regex.Match(xaml, "x:Class\\s*=\\s*\"([^\"]+)\"");
            if (!match.Success)
                throw new InvalidOperationException(source.OriginalString + " names no class.");
            var type = assembly.GetType(match.Groups[1].Value, true);
            return (PhoneApplicationPage)Activator.CreateInstance(type);
        }
    }

    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : UserControl
    {
        internal const double ScreenWidth = 480;
        internal const double ScreenHeight = 800;

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(PageOrientation), typeof(PhoneApplicationPage), new PropertyMetadata(PageOrientation.PortraitUp, OnOrientationPropertyChanged));
        public static readonly DependencyProperty SupportedOrientationsProperty = DependencyProperty.Register("SupportedOrientations", typeof(SupportedPageOrientation), typeof(PhoneApplicationPage), new PropertyMetadata(SupportedPageOrientation.Portrait));

        public Microsoft.Phone.Shell.IApplicationBar ApplicationBar { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        /// <summary>
        /// The page's orientation; the host sets it when the phone turns, which calls
        /// OnOrientationChanged while the page is shown.
        /// </summary>
        public PageOrientation Orientation
        {
            get { return (PageOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public SupportedPageOrientation SupportedOrientations
        {
            get { return (SupportedPageOrientation)GetValue(SupportedOrientationsProperty); }
            set { SetValue(SupportedOrientationsProperty, value); }
        }

        /// <summary>
        /// No layout: a page is the screen's size.
        /// </summary>
        public override double ActualWidth
        {
            get { return ScreenWidth; }
        }

        public override double ActualHeight
        {
            get { return ScreenHeight; }
        }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            var handler = BackKeyPress;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void RaiseNavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }

        private static void OnOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var page = (PhoneApplicationPage)d;
            if (page.IsLoaded)
                page.OnOrientationChanged(new OrientationChangedEventArgs((PageOrientation)e.NewValue));
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        bool IsVisible { get; set; }

        bool IsMenuEnabled { get; set; }

        IList Buttons { get; }

        IList MenuItems { get; }
    }

    /// <summary>
    /// The bar at the foot of a page: up to four icon buttons and a menu of items.
    /// </summary>
    public class ApplicationBar : IApplicationBar
    {
        private readonly ArrayList _buttons = new ArrayList();
        private readonly ArrayList _menuItems = new ArrayList();

        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
        }

        public bool IsVisible { get; set; }

        public bool IsMenuEnabled { get; set; }

        public IList Buttons
        {
            get { return _buttons; }
        }

        public IList MenuItems
        {
            get { return _menuItems; }
        }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public ApplicationBarMenuItem(string text)
            : this()
        {
            Text = text;
        }

        public string Text { get; set; }

        public bool IsEnabled { get; set; }

        public event EventHandler Click;

        /// <summary>
        /// Host side: the user taps the item; nothing happens while it is disabled.
        /// </summary>
        public void PerformClick()
        {
            var handler = Click;
            if (IsEnabled && handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    /// <summary>
    /// The status bar at the top of the screen: whether a page shows it (kept; not drawn).
    /// </summary>
    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));

        public static bool GetIsVisible(DependencyObject element)
        {
            return (bool)element.GetValue(IsVisibleProperty);
        }

        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            element.SetValue(IsVisibleProperty, isVisible);
        }
    }

    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The app's lifetime: the one the app declares (in App.xaml) is Current; it raises
    /// Launching, Activated, Deactivated and Closing when the host says so.
    /// </summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
            UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>
        /// Whether the phone may lock while the user does nothing (kept; the host does not lock).
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>
        /// Host side: the app has started.
        /// </summary>
        public static void RaiseLaunching()
        {
            Raise(s => s.Launching, new LaunchingEventArgs());
        }

        /// <summary>
        /// Host side: the app comes back to the front.
        /// </summary>
        public static void RaiseActivated()
        {
            Raise(s => s.Activated, new ActivatedEventArgs());
        }

        /// <summary>
        /// Host side: the app goes to the background.
        /// </summary>
        public static void RaiseDeactivated()
        {
            Raise(s => s.Deactivated, new DeactivatedEventArgs());
        }

        /// <summary>
        /// Host side: the app is closing.
        /// </summary>
        public static void RaiseClosing()
        {
            Raise(s => s.Closing, new ClosingEventArgs());
        }

        private static void Raise<T>(Func<PhoneApplicationService, EventHandler<T>> handler, T e)
            where T : EventArgs
        {
            var service = Current;
            var h = service == null ? null : handler(service);
            if (h != null)
                h(service, e);
        }
    }
}

namespace Microsoft.Devices
{
    internal static class NamespaceHolder
    {
    }
}

namespace Microsoft.Phone.Controls.Primitives
{
    internal static class NamespaceHolder
    {
    }
}
