// Stand-in for the phone platform's buttons, scroll viewer and image (System.Windows.Controls,
// .Primitives, System.Windows.Media.Stretch): a tap on a button raises Click and runs its Command; a scroll viewer
// keeps its offsets (nothing scrolls on screen); an image raises ImageOpened on the next turn
// after it gets a source (nothing is decoded).
namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        protected ButtonBase()
        {
            Tap += (s, e) =>
            {
                if (IsEnabled)
                    OnClick();
            };
        }

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(Input.ICommand), typeof(ButtonBase), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), new PropertyMetadata(null));

        public event RoutedEventHandler Click;

        public Input.ICommand Command
        {
            get { return (Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected virtual void OnClick()
        {
            var handler = Click;
            if (handler != null)
                handler(this, new RoutedEventArgs { OriginalSource = this });
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
                command.Execute(CommandParameter);
        }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Media;

    public class Button : Primitives.ButtonBase
    {
    }

    /// <summary>
    /// A click flips IsChecked.
    /// </summary>
    public class CheckBox : Primitives.ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CheckBox), new PropertyMetadata(false));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Only flips the value: the platform's CheckBox derives from ToggleButton and also raises
        /// Checked and Unchecked, and this stub has no such events.
        /// </summary>
        protected override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public sealed class ScrollViewer : ContentControl
    {
        public double HorizontalOffset { get; private set; }

        public double VerticalOffset { get; private set; }

        public void ScrollToHorizontalOffset(double offset)
        {
            // Offsets are stored at once and only floored at 0, while the platform clamps them to
            // the scrollable extent and moves the content.
            HorizontalOffset = Math.Max(0, offset);
        }

        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = Math.Max(0, offset);
        }
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(null, OnSourceChanged));
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));

        public event EventHandler<RoutedEventArgs> ImageOpened;

        /// <summary>
        /// Never raised in this stub. The platform raises it when a source cannot be loaded or
        /// decoded.
        /// </summary>
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (Image)d;
            var source = e.NewValue;
            if (source == null)
                return;
            image.Dispatcher.BeginInvoke(() =>
            {
                var opened = image.ImageOpened;
                if (image.Source == source && opened != null)
                    opened(image, new RoutedEventArgs { OriginalSource = image });
            });
        }
    }
}

namespace System.Windows
{
    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; internal set; }
    }
}

namespace System.Windows.Media
{
    public enum Stretch
    {
        None = 0,
        Fill = 1,
        Uniform = 2,
        UniformToFill = 3
    }
}
