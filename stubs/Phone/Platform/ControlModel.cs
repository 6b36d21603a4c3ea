// Stand-in for the phone platform's control model (System.Windows.Controls): Control with its
// template, ContentControl, ContentPresenter and UserControl. A control builds its Template's
// elements when it enters the shown tree (there is no measure pass), then calls
// OnApplyTemplate; GetTemplateChild finds the template's named parts. Setting DefaultStyleKey
// applies the style of that key from the control's assembly's themes/generic.xaml at once (see
// Xaml.cs). A content control without a template shows its content itself; with one, the
// template's first ContentPresenter does.
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public abstract class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(null, OnTemplateChanged));
        /// <summary>
        /// A plain value here. The platform also disables a control whose parent control is
        /// disabled and raises IsEnabledChanged, and neither happens in this stub.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(Media.FontFamily), typeof(Control), new PropertyMetadata(null));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(20.0));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Media.Brush), typeof(Control), new PropertyMetadata(null));
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), new PropertyMetadata(HorizontalAlignment.Center));

        private UIElement _templateRoot;
        private object _defaultStyleKey;

        public ControlTemplate Template
        {
            get { return (ControlTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public Media.FontFamily FontFamily
        {
            get { return (Media.FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public Media.Brush Foreground
        {
            get { return (Media.Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        /// <summary>
        /// The key of the control's default style in its assembly's themes/generic.xaml: setting
        /// it (in the control's constructor) sets that style's values.
        /// </summary>
        protected object DefaultStyleKey
        {
            get { return _defaultStyleKey; }
            set
            {
                _defaultStyleKey = value;
                var style = Markup.XamlLoader.GetDefaultStyle(value as Type);
                if (style != null)
                    style.Apply(this);
            }
        }

        internal UIElement TemplateRoot
        {
            get { return _templateRoot; }
        }

        /// <summary>
        /// Builds the template's elements once, makes them this control's child and calls
        /// OnApplyTemplate. False when there is no template or it is built already.
        /// </summary>
        public bool ApplyTemplate()
        {
            if (_templateRoot != null || Template == null)
                return false;
            _templateRoot = Template.CreateContent(this) as UIElement;
            if (_templateRoot == null)
                return false;
            AddVisualChild(_templateRoot);
            OnTemplateApplied(_templateRoot);
            OnApplyTemplate();
            return true;
        }

        public virtual void OnApplyTemplate()
        {
        }

        /// <summary>
        /// The template's element of that name, or null.
        /// </summary>
        protected DependencyObject GetTemplateChild(string childName)
        {
            var root = _templateRoot as FrameworkElement;
            if (root == null)
                return null;
            object found;
            if (root.NameScope != null && root.NameScope.TryGetValue(childName, out found))
                return found as DependencyObject;
            return (root.Name == childName ? root : FindDescendant(root, childName)) as DependencyObject;
        }

        /// <summary>
        /// Called once the template's elements are this control's child, before OnApplyTemplate.
        /// </summary>
        internal virtual void OnTemplateApplied(UIElement root)
        {
        }

        internal override void OnLoadedInternal()
        {
            ApplyTemplate();
        }

        /// <summary>
        /// The new template is built at once if the control is loaded, not on the next layout pass
        /// as on the platform.
        /// </summary>
        private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Control)d;
            if (control._templateRoot != null)
            {
                control.RemoveVisualChild(control._templateRoot);
                control._templateRoot = null;
            }
            if (control.IsLoaded)
                control.ApplyTemplate();
        }

        /// <summary>
        /// Gives this control the focus: the element that had it gets LostFocus, this one GotFocus.
        /// </summary>
        public bool Focus()
        {
            // Checks only IsEnabled and Visibility. The platform's Focus also returns false for a
            // control whose IsTabStop is false or that is not in the shown tree.
            if (!IsEnabled || Visibility != Visibility.Visible)
                return false;
            Input.FocusManager.SetFocusedElement(this);
            return true;
        }

        protected virtual void OnMouseEnter(Input.MouseEventArgs e)
        {
        }

        protected virtual void OnMouseLeave(Input.MouseEventArgs e)
        {
        }

        internal override void OnMouseEnterInternal(Input.MouseEventArgs e)
        {
            OnMouseEnter(e);
        }

        internal override void OnMouseLeaveInternal(Input.MouseEventArgs e)
        {
            OnMouseLeave(e);
        }

        /// <summary>
        /// The elements shown for a content: itself when it is an element; else the template's
        /// elements with the content as their DataContext; else its text in a TextBlock.
        /// </summary>
        internal static UIElement CreateContentVisual(object content, DataTemplate template)
        {
            var element = content as UIElement;
            if (element != null)
                return element;
            if (template != null)
            {
                var root = template.LoadContent() as FrameworkElement;
                if (root != null)
                    root.DataContext = content;
                return root;
            }
            return content == null ? null : new TextBlock { Text = content.ToString() };
        }
    }

    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, OnContentChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata(null, OnContentChanged));

        private UIElement _shown;
        private ContentPresenter _presenter;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentControl)d).ShowContent();
        }

        private void ShowContent()
        {
            RemoveVisualChild(_shown);
            _shown = null;
            if (_presenter != null)
            {
                _presenter.Content = Content;
                _presenter.ContentTemplate = ContentTemplate;
            }
            else if (TemplateRoot == null)
            {
                _shown = CreateContentVisual(Content, ContentTemplate);
                AddVisualChild(_shown);
            }
        }

        /// <summary>
        /// The template's first ContentPresenter without its own content shows this control's.
        /// </summary>
        internal override void OnTemplateApplied(UIElement root)
        {
            _presenter = FindPresenter(root);
            ShowContent();
        }

        private static ContentPresenter FindPresenter(UIElement element)
        {
            var presenter = element as ContentPresenter;
            if (presenter != null && presenter.ReadLocalValue(ContentPresenter.ContentProperty) == DependencyProperty.UnsetValue)
                return presenter;
            foreach (var child in new List<UIElement>(element.VisualChildren))
            {
                presenter = FindPresenter(child);
                if (presenter != null)
                    return presenter;
            }
            return null;
        }
    }

    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null, OnContentChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(null, OnContentChanged));

        private UIElement _shown;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var presenter = (ContentPresenter)d;
            presenter.RemoveVisualChild(presenter._shown);
            presenter._shown = Control.CreateContentVisual(presenter.Content, presenter.ContentTemplate);
            presenter.AddVisualChild(presenter._shown);
        }
    }

    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null, OnContentChanged));

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (UserControl)d;
            control.RemoveVisualChild(e.OldValue as UIElement);
            control.AddVisualChild(e.NewValue as UIElement);
        }
    }
}
