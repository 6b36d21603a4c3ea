// Stand-in for the phone platform's page navigation arguments (System.Windows.Navigation): what
// the frame (see Shell.cs) and the browser control (see Browser.cs) hand to their navigation
// events and to a page's OnNavigatedTo/OnNavigatedFrom.
namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh
    }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
        }

        /// <summary>
        /// The page navigated to (null for the browser control).
        /// </summary>
        public object Content { get; private set; }

        public Uri Uri { get; private set; }

        public NavigationMode NavigationMode { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }

        public Exception Exception { get; private set; }

        /// <summary>
        /// Set by a handler that dealt with the failure; the frame then does not throw it.
        /// </summary>
        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}
