// Stand-in for the phone platform's touch input (System.Windows.Input): the tap gesture's
// arguments. The host raises UIElement.Tap (see Elements.cs) on the element the user taps; it
// bubbles up the element's parents until a handler sets Handled.
namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        /// <summary>
        /// Where the host put the gesture.
        /// </summary>
        internal Point Position { get; set; }

        /// <summary>
        /// No layout: the gesture's point, whatever the element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return Position;
        }
    }
}
