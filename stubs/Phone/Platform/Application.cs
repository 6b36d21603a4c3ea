// Stand-in for the phone platform's application object (System.Windows.Application) and the
// designer flag (System.ComponentModel.DesignerProperties): the app made last is the current
// one; code never runs in a designer here. LoadComponent reads a component's XAML (Xaml.cs).
using System.Collections;
using System.Collections.Generic;

namespace System.Windows
{
    public class Application
    {
        private readonly List<object> _lifetimeObjects = new List<object>();
        private ResourceDictionary _resources = new ResourceDictionary();

        public Application()
        {
            Current = this;
        }

        /// <summary>
        /// Reads the XAML at the component address (/Assembly;component/path) onto the component:
        /// what a generated InitializeComponent calls.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>
        /// The application's resources: App.xaml's, and where {StaticResource} looks after the
        /// element's own.
        /// </summary>
        public ResourceDictionary Resources
        {
            get { return _resources; }
            set { _resources = value; }
        }

        /// <summary>
        /// The services declared in App.xaml (the phone's application service).
        /// </summary>
        public IList ApplicationLifetimeObjects
        {
            get { return _lifetimeObjects; }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Host side: reports an exception that escaped the app's code; true when a handler
        /// marked it handled.
        /// </summary>
        internal bool RaiseUnhandledException(Exception exception)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(exception, false);
            var handler = UnhandledException;
            if (handler != null)
                handler(this, e);
            return e.Handled;
        }

        public static Application Current { get; private set; }

        /// <summary>
        /// The element the phone shows: the app's frame.
        /// </summary>
        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                // The element the phone shows from now on enters the shown tree (Loaded).
                var old = _rootVisual as FrameworkElement;
                _rootVisual = value;
                if (old != null && old != value)
                    old.RaiseUnloaded();
                var root = value as FrameworkElement;
                if (root != null && root != old)
                    root.RaiseLoaded();
            }
        }

        private UIElement _rootVisual;
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }
}

namespace System.ComponentModel
{
    using System.Windows;

    public static class DesignerProperties
    {
        public static bool GetIsInDesignMode(DependencyObject element)
        {
            return false;
        }
    }
}
