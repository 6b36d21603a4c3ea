// Stand-in for C1's text box base (C1.Phone.C1TextBoxBase): keeps its text (C1Text) and
// selection; the host types into it and raises its key events.
using System.Windows;
using System.Windows.Controls;

namespace C1.Phone
{
    public class C1TextBoxBase : Control
    {
        public static readonly DependencyProperty C1TextProperty = DependencyProperty.Register("C1Text", typeof(string), typeof(C1TextBoxBase), new PropertyMetadata(""));

        public string C1Text
        {
            get { return (string)GetValue(C1TextProperty); }
            set { SetValue(C1TextProperty, value); }
        }

        public int SelectionStart { get; set; }

        public int SelectionLength { get; set; }

        public void SelectAll()
        {
            SelectionStart = 0;
            SelectionLength = (C1Text ?? "").Length;
        }
    }
}
