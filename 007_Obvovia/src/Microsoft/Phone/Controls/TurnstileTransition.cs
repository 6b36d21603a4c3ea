using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Animates the appearance or disappearance of a UI element by simulating a turnstile.
    /// </summary>
    public class TurnstileTransition : TransitionElement
    {
        /// <summary>
        /// Identifies the Mode dependency property.
        /// </summary>
        /// <returns>The identifier for the Mode dependency property.</returns>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(TurnstileTransitionMode), typeof(TurnstileTransition), null);

        /// <summary>
        /// Gets or sets a value that determines transition behavior, depending on whether an
        /// element is being transitioned into or being transitioned out of.
        /// </summary>
        /// <returns>Determines transition behavior, depending on whether an element is being
        /// transitioned into or out of.</returns>
        public TurnstileTransitionMode Mode
        {
            // Mode is read each time GetTransition runs, so a change affects only transitions
            // created after it.
            get { return (TurnstileTransitionMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// Returns an animated transition component that when applied to the specified FrameworkElement, 
        /// will simulate a turnstile rotation.
        /// </summary>
        /// <param name="element">The FrameworkElement being transitioned in or out of view.</param>
        /// <returns>An animated transition object.</returns>
        public override ITransition GetTransition(UIElement element)
        {
            // The current Mode is passed by value, so changing Mode later does not alter a
            // transition already returned.
            return Transitions.Turnstile(element, Mode);
        }
    }
}
