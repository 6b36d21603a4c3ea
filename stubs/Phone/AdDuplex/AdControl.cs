// Stand-in for the ad control (AdDuplex.AdControl): an element with the app's ad id that shows
// no ad; the app only shows or hides it.
using System.Windows;

namespace AdDuplex
{
    public class AdControl : FrameworkElement
    {
        public string AppId { get; set; }
    }
}

namespace System.Windows.Documents
{
    internal static class NamespaceHolder
    {
    }
}
