// Stand-in for the phone platform's basic controls (System.Windows.Controls): panels, text,
// borders and the control/content model, kept as a tree of elements with their properties.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// The children of a panel: adding or removing makes the panel their parent.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            _owner.AddVisualChild(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.RemoveVisualChild(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            _owner.RemoveVisualChild(this[index]);
            base.SetItem(index, item);
            _owner.AddVisualChild(item);
        }

        protected override void ClearItems()
        {
            var items = new List<UIElement>(this);
            base.ClearItems();
            foreach (var item in items)
                _owner.RemoveVisualChild(item);
        }
    }

    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), new PropertyMetadata(null));

        private readonly UIElementCollection _children;

        protected Panel()
        {
            _children = new UIElementCollection(this);
        }

        public UIElementCollection Children
        {
            get { return _children; }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }

        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }

        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }

        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }

        public static int GetZIndex(UIElement element) { return (int)element.GetValue(ZIndexProperty); }

        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), new PropertyMetadata(Orientation.Vertical));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }

        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }

        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }

        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }

        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }

        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }

        private readonly Collection<RowDefinition> _rowDefinitions = new Collection<RowDefinition>();
        private readonly Collection<ColumnDefinition> _columnDefinitions = new Collection<ColumnDefinition>();

        public Collection<RowDefinition> RowDefinitions
        {
            get { return _rowDefinitions; }
        }

        public Collection<ColumnDefinition> ColumnDefinitions
        {
            get { return _columnDefinitions; }
        }
    }

    /// <summary>
    /// Kept, not measured: a grid stacks nothing.
    /// </summary>
    public class RowDefinition : DependencyObject
    {
        /// <summary>
        /// An auto-property, not a dependency property, so a new RowDefinition has the default
        /// GridLength, which is Auto (0 in GridUnitType) with value 0. The platform's RowDefinition
        /// defaults to one star.
        /// </summary>
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        /// <summary>
        /// Like Height above, this defaults to Auto with value 0 rather than the platform's one
        /// star.
        /// </summary>
        public GridLength Width { get; set; }
    }

    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null, OnChildChanged));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), new PropertyMetadata(new Thickness()));

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var border = (Border)d;
            border.RemoveVisualChild(e.OldValue as UIElement);
            border.AddVisualChild(e.NewValue as UIElement);
        }
    }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(20.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), new PropertyMetadata(null));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), new PropertyMetadata(null));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlock), new PropertyMetadata(TextTrimming.None));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        /// <summary>
        /// No text measuring: the declared width, or an estimate from the text's length.
        /// </summary>
        public override double ActualWidth
        {
            // For "Hello" at the default size 20 this gives 5 × 20 × 0.5 = 50. Wrapping, trimming,
            // font family and weight do not change the estimate.
            get { return double.IsNaN(Width) ? (Text ?? "").Length * FontSize * 0.5 : Width; }
        }

        public override double ActualHeight
        {
            // One line's height whatever the text: at size 20 this is 26.6 even for text with line
            // breaks or wrapping, where the platform measures every line.
            get { return double.IsNaN(Height) ? FontSize * 1.33 : Height; }
        }
    }
}

namespace System.Windows
{
    public enum TextWrapping
    {
        Wrap = 1,
        NoWrap = 2
    }

    public enum TextTrimming
    {
        None = 0,
        WordEllipsis = 2
    }

    public enum TextAlignment
    {
        Center = 0,
        Left = 1,
        Right = 2,
        Justify = 3
    }

    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// A piece of XAML that builds elements on demand.
    /// </summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>
        /// Builds a new copy of the template's elements for the templated parent (null for a
        /// data template); set by whoever made the template: the XAML loader. The root's
        /// NameScope holds the named elements.
        /// </summary>
        internal Func<DependencyObject, DependencyObject> Build { get; set; }

        internal DependencyObject CreateContent(DependencyObject templatedParent)
        {
            return Build == null ? null : Build(templatedParent);
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            return CreateContent(null);
        }
    }
}

namespace System.Windows.Ink
{
    internal static class NamespaceHolder
    {
    }
}

namespace System.Windows.Media.Animation
{
    internal static class NamespaceHolder
    {
    }
}

namespace System.Windows
{
    public enum GridUnitType
    {
        Auto = 0,
        Pixel = 1,
        Star = 2
    }

    public struct GridLength
    {
        private readonly double _value;
        private readonly GridUnitType _unitType;

        public GridLength(double pixels)
            : this(pixels, GridUnitType.Pixel)
        {
        }

        /// <summary>
        /// Takes any value and unit type without checks, while the platform's GridLength throws for
        /// a negative, NaN or infinite value.
        /// </summary>
        public GridLength(double value, GridUnitType type)
        {
            _value = value;
            _unitType = type;
        }

        public static GridLength Auto
        {
            get { return new GridLength(1.0, GridUnitType.Auto); }
        }

        public double Value
        {
            get { return _value; }
        }

        public GridUnitType GridUnitType
        {
            get { return _unitType; }
        }
    }
}
