using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Animates the appearance or disappearance of a UI element by making the appearance like that of a window curtain that rolls in perpendicularly to the direction of travel.
    /// </summary>
    public class RollTransition : TransitionElement
    {
        /// <summary>
        /// Returns an animated transition component that when applied to the specified UIElement,
        /// will show or hide in a rolling fashion.
        /// </summary>
        /// <param name="element">The UIElement being transitioned in or out of view.</param>
        /// <returns>An animated transition object.</returns>
        public override ITransition GetTransition(UIElement element)
        {
            // Roll takes only the element and this class has no mode, so nothing here changes the
            // transition between showing and hiding.
            return Transitions.Roll(element);
        }
    }
}
