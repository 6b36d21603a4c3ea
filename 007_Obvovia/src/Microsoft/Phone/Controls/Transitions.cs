// Stand-in for the toolkit's transition factory (Microsoft.Phone.Controls.Transitions). The
// toolkit builds each kind of transition from storyboards that turn, roll or swivel the element;
// the platform stand-in draws nothing, so each one here is a storyboard aimed at the element
// that ends, and raises Completed, on the next turn of the UI thread, whatever its mode.
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Phone.Controls
{
    public static class Transitions
    {
        public static ITransition Empty(UIElement element)
        {
            return Create(element);
        }

        public static ITransition Roll(UIElement element)
        {
            return Create(element);
        }

        public static ITransition Rotate(UIElement element, RotateTransitionMode mode)
        {
            return Create(element);
        }

        public static ITransition Swivel(UIElement element, SwivelTransitionMode mode)
        {
            return Create(element);
        }

        public static ITransition Turnstile(UIElement element, TurnstileTransitionMode mode)
        {
            return Create(element);
        }

        private static ITransition Create(UIElement element)
        {
            return new Transition(element, new Storyboard());
        }
    }
}
