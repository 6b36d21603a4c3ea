using System.Windows;
using System.Windows.Media.Animation;
 
namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Represents an animated transition from an origin page or control to a target page or control.
    /// </summary> 
    public class NavigationOutTransition : NavigationTransition
    {
    } 
}
