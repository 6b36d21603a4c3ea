// Stand-in for the phone platform's element tree (System.Windows, System.Windows.Controls): no
// layout and no drawing. Elements keep their parent and children, their properties and events;
// a page is the screen's size and other elements report the size they declare.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// A negative width or height is stored as given here; the platform's constructor throws
        /// ArgumentException for it.
        /// </summary>
        public Rect(double x, double y, double width, double height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect(Point point1, Point point2)
            : this(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Abs(point2.X - point1.X), Math.Abs(point2.Y - point1.Y))
        {
        }

        /// <summary>
        /// The rectangle with no position and negative size, as the platform has it.
        /// </summary>
        public static Rect Empty
        {
            get { return new Rect { X = double.PositiveInfinity, Y = double.PositiveInfinity, Width = double.NegativeInfinity, Height = double.NegativeInfinity }; }
        }

        public bool IsEmpty
        {
            get { return Width < 0; }
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double Left { get { return X; } }

        public double Top { get { return Y; } }

        public double Right { get { return X + Width; } }

        public double Bottom { get { return Y + Height; } }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
            : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize)
        {
            PreviousSize = previousSize;
            NewSize = newSize;
        }

        public Size PreviousSize { get; private set; }

        public Size NewSize { get; private set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public abstract partial class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), new PropertyMetadata(null));
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), new PropertyMetadata(new Point()));

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return (Transform)GetValue(RenderTransformProperty); }
            set { SetValue(RenderTransformProperty, value); }
        }

        public Point RenderTransformOrigin
        {
            get { return (Point)GetValue(RenderTransformOriginProperty); }
            set { SetValue(RenderTransformOriginProperty, value); }
        }

        /// <summary>
        /// The element this one is shown in (panel, border, content or templated control).
        /// </summary>
        internal UIElement VisualParent { get; private set; }

        private readonly List<UIElement> _visualChildren = new List<UIElement>();

        internal IList<UIElement> VisualChildren
        {
            get { return _visualChildren; }
        }

        internal void AddVisualChild(UIElement child)
        {
            if (child == null)
                return;
            if (child.VisualParent != null)
                child.VisualParent.RemoveVisualChild(child);
            var inherited = child.InheritedSnapshot();
            _visualChildren.Add(child);
            child.VisualParent = this;
            child.OnVisualParentChanged(inherited);
        }

        internal void RemoveVisualChild(UIElement child)
        {
            if (child == null || !_visualChildren.Remove(child))
                return;
            var inherited = child.InheritedSnapshot();
            child.VisualParent = null;
            child.OnVisualParentChanged(inherited);
        }

        /// <summary>
        /// The inherited values before the parent changes, handed to OnVisualParentChanged.
        /// </summary>
        internal virtual object InheritedSnapshot()
        {
            return null;
        }

        internal virtual void OnVisualParentChanged(object inheritedBefore)
        {
        }

        internal override DependencyObject InheritanceParent
        {
            get { return VisualParent; }
        }

        internal override IEnumerable<DependencyObject> InheritanceChildren
        {
            get { return _visualChildren; }
        }

        /// <summary>
        /// Empty here: no measure or arrange pass runs, whereas on the platform this call brings
        /// ActualWidth, ActualHeight and element positions up to date.
        /// </summary>
        public void UpdateLayout()
        {
        }

        public event EventHandler<Input.GestureEventArgs> Tap;

        /// <summary>
        /// Host side: raises Tap on this element, then on its parents until one handles it.
        /// </summary>
        internal void RaiseTap(Input.GestureEventArgs e)
        {
            if (e.OriginalSource == null)
                e.OriginalSource = this;
            for (UIElement element = this; element != null && !e.Handled; element = element.VisualParent)
            {
                var tap = element.Tap;
                if (tap != null)
                    tap(element, e);
            }
        }
    }

    public partial class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null)) .Inheriting();
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));

        private Size _lastSize;

        public event RoutedEventHandler Loaded;

        public event RoutedEventHandler Unloaded;

        public event SizeChangedEventHandler SizeChanged;

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public double MinWidth
        {
            get { return (double)GetValue(MinWidthProperty); }
            set { SetValue(MinWidthProperty, value); }
        }

        public double MinHeight
        {
            get { return (double)GetValue(MinHeightProperty); }
            set { SetValue(MinHeightProperty, value); }
        }

        public double MaxWidth
        {
            get { return (double)GetValue(MaxWidthProperty); }
            set { SetValue(MaxWidthProperty, value); }
        }

        public double MaxHeight
        {
            get { return (double)GetValue(MaxHeightProperty); }
            set { SetValue(MaxHeightProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// The logical parent: the element whose content or children this one is.
        /// </summary>
        public DependencyObject Parent
        {
            get { return VisualParent; }
        }

        /// <summary>
        /// No layout: the declared size, or the screen's for a page (see PhoneApplicationPage).
        /// </summary>
        public virtual double ActualWidth
        {
            // Margin, MinWidth, MaxWidth and alignment are not applied, so an element without a
            // Width reports 0 even where the platform would stretch it to fill its parent.
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public virtual double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        /// <summary>
        /// The elements this one owns by name (its name scope): set by the XAML loader.
        /// </summary>
        internal Dictionary<string, object> NameScope { get; set; }

        /// <summary>
        /// The element of that name in this element's name scope, or in the first enclosing one.
        /// </summary>
        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                var fe = e as FrameworkElement;
                object found;
                if (fe != null && fe.NameScope != null && fe.NameScope.TryGetValue(name, out found))
                    return found;
            }
            // When no enclosing name scope holds the name, this falls back to a search of
            // descendants by Name; the platform returns null in that case.
            return FindDescendant(this, name);
        }

        internal static object FindDescendant(UIElement element, string name)
        {
            foreach (var child in element.VisualChildren)
            {
                var fe = child as FrameworkElement;
                if (fe != null && fe.Name == name)
                    return fe;
                var found = FindDescendant(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Whether the element is in the tree that the host shows.
        /// </summary>
        internal bool IsLoaded { get; private set; }

        /// <summary>
        /// Raises Loaded and SizeChanged once when the element enters the shown tree, for it and
        /// its children.
        /// </summary>
        internal void RaiseLoaded()
        {
            if (IsLoaded)
                return;
            IsLoaded = true;
            OnLoadedInternal();
            var loaded = Loaded;
            if (loaded != null)
                loaded(this, new RoutedEventArgs { OriginalSource = this });
            // SizeChanged is raised only here, once on entering the shown tree; later changes of
            // Width or Height raise nothing, unlike the platform, which raises it after each
            // layout that changes the size.
            var size = new Size(ActualWidth, ActualHeight);
            var sizeChanged = SizeChanged;
            if (sizeChanged != null)
                sizeChanged(this, new SizeChangedEventArgs(_lastSize, size));
            _lastSize = size;
            foreach (var child in new List<UIElement>(VisualChildren))
            {
                var fe = child as FrameworkElement;
                if (fe != null)
                    fe.RaiseLoaded();
            }
        }

        internal void RaiseUnloaded()
        {
            if (!IsLoaded)
                return;
            IsLoaded = false;
            var unloaded = Unloaded;
            if (unloaded != null)
                unloaded(this, new RoutedEventArgs { OriginalSource = this });
            foreach (var child in new List<UIElement>(VisualChildren))
            {
                var fe = child as FrameworkElement;
                if (fe != null)
                    fe.RaiseUnloaded();
            }
        }

        internal virtual void OnLoadedInternal()
        {
        }

        internal override object InheritedSnapshot()
        {
            return DataContext;
        }

        internal override void OnVisualParentChanged(object inheritedBefore)
        {
            RebindDataContext();
            InheritedParentChanged(DataContextProperty, inheritedBefore);
            var parent = VisualParent as FrameworkElement;
            if (parent != null && parent.IsLoaded)
                RaiseLoaded();
            else if (parent == null)
                RaiseUnloaded();
        }
    }

    internal static class DependencyPropertyExtensions
    {
        internal static DependencyProperty Inheriting(this DependencyProperty property)
        {
            property.Inherits = true;
            return property;
        }
    }
}

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? null : element.VisualParent;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? 0 : element.VisualChildren.Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren[childIndex];
        }
    }

    public abstract class Transform : DependencyObject
    {
        /// <summary>
        /// The matrix this transform applies (see Transforms.cs).
        /// </summary>
        internal virtual Matrix Value
        {
            get { return Matrix.Identity; }
        }

        /// <summary>
        /// The smallest rectangle holding the transformed corners of rect.
        /// </summary>
        public Rect TransformBounds(Rect rect)
        {
            if (rect.IsEmpty)
                return rect;
            var m = Value;
            var a = m.Transform(new Point(rect.Left, rect.Top));
            var b = m.Transform(new Point(rect.Right, rect.Top));
            var c = m.Transform(new Point(rect.Left, rect.Bottom));
            var d = m.Transform(new Point(rect.Right, rect.Bottom));
            var left = Math.Min(Math.Min(a.X, b.X), Math.Min(c.X, d.X));
            var top = Math.Min(Math.Min(a.Y, b.Y), Math.Min(c.Y, d.Y));
            var right = Math.Max(Math.Max(a.X, b.X), Math.Max(c.X, d.X));
            var bottom = Math.Max(Math.Max(a.Y, b.Y), Math.Max(c.Y, d.Y));
            return new Rect(left, top, right - left, bottom - top);
        }
    }
}
