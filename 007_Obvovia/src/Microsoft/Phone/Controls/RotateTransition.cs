// Stand-in for the toolkit's rotation transition (Microsoft.Phone.Controls.RotateTransition and
// RotateTransitionMode), played when a page turns with the phone.
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public enum RotateTransitionMode
    {
        In90Clockwise,
        In90Counterclockwise,
        In180Clockwise
    }

    /// <summary>
    /// Turns an element by a quarter or half turn into its new orientation.
    /// </summary>
    public class RotateTransition : TransitionElement
    {
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(RotateTransitionMode), typeof(RotateTransition), null);

        public RotateTransitionMode Mode
        {
            get { return (RotateTransitionMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public override ITransition GetTransition(UIElement element)
        {
            return Transitions.Rotate(element, Mode);
        }
    }
}
