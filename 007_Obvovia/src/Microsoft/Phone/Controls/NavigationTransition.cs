// Stand-in for the toolkit's navigation transition (Microsoft.Phone.Controls.NavigationTransition),
// the base of NavigationOutTransition. No page of the app sets one.
using System.Windows;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// The transitions played on a page when it is navigated to or from.
    /// </summary>
    public class NavigationTransition : DependencyObject
    {
    }
}
