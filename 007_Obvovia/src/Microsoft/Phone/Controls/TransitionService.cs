// The toolkit's transition service (Microsoft.Phone.Controls.TransitionService) with the app's
// own popup transitions: the transitions an element plays as a popup, set in its XAML.
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public static class TransitionService
    {
        /// <summary>
        /// The transitions of an element coming into view: Open when its popup opens.
        /// </summary>
        public static readonly DependencyProperty PopupInTransitionProperty =
            DependencyProperty.RegisterAttached("PopupInTransition", typeof(PopupInTransition), typeof(TransitionService), null);

        /// <summary>
        /// The transitions of an element leaving view: Close when its popup closes.
        /// </summary>
        public static readonly DependencyProperty PopupOutTransitionProperty =
            DependencyProperty.RegisterAttached("PopupOutTransition", typeof(PopupOutTransition), typeof(TransitionService), null);

        public static PopupInTransition GetPopupInTransition(UIElement element)
        {
            return (PopupInTransition)element.GetValue(PopupInTransitionProperty);
        }

        public static void SetPopupInTransition(UIElement element, PopupInTransition value)
        {
            element.SetValue(PopupInTransitionProperty, value);
        }

        public static PopupOutTransition GetPopupOutTransition(UIElement element)
        {
            return (PopupOutTransition)element.GetValue(PopupOutTransitionProperty);
        }

        public static void SetPopupOutTransition(UIElement element, PopupOutTransition value)
        {
            element.SetValue(PopupOutTransitionProperty, value);
        }
    }
}
