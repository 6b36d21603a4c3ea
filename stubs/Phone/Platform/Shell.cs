// Stand-in for the phone's frame, pages and application bar (Microsoft.Phone.Controls,
// Microsoft.Phone.Shell): the frame shows a page as its content; a page may have an application
// bar, which the host shows while it is visible. Also the Microsoft.Devices namespace, which the
// app's files import.
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : ContentControl
    {
    }

    public class PhoneApplicationPage : UserControl
    {
        public Microsoft.Phone.Shell.IApplicationBar ApplicationBar { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            IsVisible = true;
        }

        public bool IsVisible { get; set; }
    }
}

namespace Microsoft.Devices
{
    internal static class NamespaceHolder
    {
    }
}
