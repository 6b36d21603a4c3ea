using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// A transition element.
    /// </summary>
    public abstract class TransitionElement : DependencyObject
    {
        /// <summary>
        /// Returns a transition object based on current settings.
        /// </summary>
        /// <param name="element">The element to transition.</param>
        /// <returns>ITransition instance.</returns>
        public abstract ITransition GetTransition(UIElement element);
    }
}
