// Stand-in for the phone platform's application object (System.Windows.Application) and the
// designer flag (System.ComponentModel.DesignerProperties): the app made last is the current
// one; code never runs in a designer here.
namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        /// <summary>
        /// The element the phone shows: the app's frame.
        /// </summary>
        public UIElement RootVisual { get; set; }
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
