// Stand-in for the phone platform's keyboard, pointer and focus input (System.Windows.Input and
// the input events of UIElement). The host raises them on the element the user acts on: Hold and
// KeyDown bubble up the element's parents until a handler sets Handled; focus moves with
// Control.Focus, and the element that loses it gets LostFocus.
namespace System.Windows.Input
{
    public enum Key
    {
        None = 0,
        Back = 1,
        Tab = 2,
        Enter = 3,
        Shift = 4,
        Ctrl = 5,
        Alt = 6,
        Escape = 8,
        Space = 9,
        Left = 14,
        Up = 15,
        Right = 16,
        Down = 17,
        Delete = 19,
        Unknown = 255
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }

        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point _position;

        public MouseEventArgs(Point position)
        {
            _position = position;
        }

        /// <summary>
        /// No layout: the point where the host put the pointer, whatever the element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return _position;
        }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public static class FocusManager
    {
        [ThreadStatic]
        private static UIElement _focused;

        public static object GetFocusedElement()
        {
            return _focused;
        }

        internal static void SetFocusedElement(UIElement element)
        {
            var old = _focused;
            if (old == element)
                return;
            _focused = element;
            if (old != null)
                old.RaiseFocusEvent(false);
            element.RaiseFocusEvent(true);
        }
    }
}

namespace System.Windows
{
    using System.Windows.Input;

    public abstract partial class UIElement
    {
        public event EventHandler<GestureEventArgs> Hold;

        public event KeyEventHandler KeyDown;

        public event RoutedEventHandler GotFocus;

        public event RoutedEventHandler LostFocus;

        public event MouseEventHandler MouseEnter;

        public event MouseEventHandler MouseLeave;

        /// <summary>
        /// Host side: raises Hold on this element, then on its parents until one handles it.
        /// </summary>
        internal void RaiseHold(GestureEventArgs e)
        {
            if (e.OriginalSource == null)
                e.OriginalSource = this;
            for (UIElement element = this; element != null && !e.Handled; element = element.VisualParent)
            {
                var hold = element.Hold;
                if (hold != null)
                    hold(element, e);
            }
        }

        /// <summary>
        /// Host side: raises KeyDown on this element (the focused one), then on its parents until
        /// one handles it.
        /// </summary>
        internal void RaiseKeyDown(KeyEventArgs e)
        {
            if (e.OriginalSource == null)
                e.OriginalSource = this;
            for (UIElement element = this; element != null && !e.Handled; element = element.VisualParent)
            {
                var keyDown = element.KeyDown;
                if (keyDown != null)
                    keyDown(element, e);
            }
        }

        internal void RaiseFocusEvent(bool got)
        {
            var handler = got ? GotFocus : LostFocus;
            if (handler != null)
                handler(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>
        /// Host side: the pointer entered (true) or left the element.
        /// </summary>
        internal void RaiseMouse(bool enter, MouseEventArgs e)
        {
            e.OriginalSource = this;
            if (enter)
                OnMouseEnterInternal(e);
            else
                OnMouseLeaveInternal(e);
            var handler = enter ? MouseEnter : MouseLeave;
            if (handler != null)
                handler(this, e);
        }

        internal virtual void OnMouseEnterInternal(MouseEventArgs e)
        {
        }

        internal virtual void OnMouseLeaveInternal(MouseEventArgs e)
        {
        }
    }
}
