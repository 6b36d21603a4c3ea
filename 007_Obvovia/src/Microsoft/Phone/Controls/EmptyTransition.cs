using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// UI element for empty transitions.
    /// </summary>
    /// <example>
    /// <code title="XAML">
    ///  &lt;phone:SlideTransition Mode="SlideDownFadeIn"&gt;
	///		&lt;phone:SlideTransition.ForwardIn&gt;
	///			&lt;phone:EmptyTransition /&gt;
	///		&lt;/phone:SlideTransition.ForwardIn&gt;
	///	&lt;/phone:SlideTransition&gt;â€‹
    ///  </code>
    /// </example>
    public class EmptyTransition : TransitionElement
    {
        /// <summary>
        /// Returns a transition object based on current settings.  Returns
        /// the empty transition
        /// </summary>
        /// <param name="element">The element to transition.</param>
        /// <returns>EmptyTransitionStatic.Empty</returns>
        public override ITransition GetTransition(UIElement element)
        {
            // Returns whatever Transitions.Empty builds for this element. This lets XAML fill a
            // slot such as ForwardIn without defining an animation of its own.
            return Transitions.Empty(element);
        }
    }
}
