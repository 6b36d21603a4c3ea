/*
 * Bindable containers for a pair of transition elements, one played when a popup opens and one
 * when it closes. The two subclasses add no members, so they differ only by type.
 */
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public class PopupTransition : DependencyObject
    {
        /// <summary>
        /// Registered with null metadata, so there is no default value and no change callback; an
        /// unset Open or Close reads as null.
        /// </summary>
        public static readonly DependencyProperty OpenProperty =
            DependencyProperty.Register("Open", typeof(TransitionElement), typeof(PopupTransition), null);
        public static readonly DependencyProperty CloseProperty =
            DependencyProperty.Register("Close", typeof(TransitionElement), typeof(PopupTransition), null);

        public TransitionElement Open
        {
            get { return (TransitionElement)GetValue(OpenProperty); }
            set { SetValue(OpenProperty, value); }
        }

        public TransitionElement Close
        {
            get { return (TransitionElement)GetValue(CloseProperty); }
            set { SetValue(CloseProperty, value); }
        }
    }

    public class PopupOutTransition : PopupTransition
    {
    }

    public class PopupInTransition : PopupTransition
    {
    }
}
