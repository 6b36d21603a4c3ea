/*
 * Exposes a swivel page transition as an element settable from XAML, whose Mode property chooses
 * the variant that GetTransition passes, with the target element, to Transitions.Swivel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class SwivelTransition : TransitionElement 
    {

        /// <summary>
        /// Registered with null metadata, so Mode holds the enum's default value until set.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof (SwivelTransitionMode), typeof (SwivelTransition), null);

        public SwivelTransitionMode Mode
        {
            get { return (SwivelTransitionMode) GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }
        
        public override ITransition GetTransition(UIElement element)
        {
            return Transitions.Swivel(element, Mode);
        }
    }

}
