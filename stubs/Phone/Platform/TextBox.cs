// Stand-in for the phone platform's text box (System.Windows.Controls.TextBox): keeps its text,
// raises TextChanged when it changes; the host types into it and raises its key events.
namespace System.Windows.Controls
{
    /// <summary>
    /// Keeps text and raises TextChanged; AcceptsReturn and IsReadOnly are plain properties, not
    /// the phone's dependency properties, so styles and bindings cannot set them.
    /// </summary>
    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", OnTextChanged));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), new PropertyMetadata(TextWrapping.NoWrap));

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public bool AcceptsReturn { get; set; }

        public bool IsReadOnly { get; set; }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (TextBox)d;
            var handler = box.TextChanged;
            if (handler != null)
                handler(box, new TextChangedEventArgs { OriginalSource = box });
        }
    }
}
