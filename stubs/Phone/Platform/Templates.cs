// Stand-in for the phone platform's styles, templates, resources and visual states
// (System.Windows, System.Windows.Markup): styles set their values when assigned, control
// templates build their elements when the control is loaded (see ControlModel.cs), visual states
// run their storyboards. ResourceDictionary.Source and XamlReader read XAML with the reader in
// Xaml.cs.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public abstract class SetterBase : DependencyObject
    {
    }

    public sealed class Setter : SetterBase
    {
        public Setter()
        {
        }

        public Setter(DependencyProperty property, object value)
        {
            Property = property;
            Value = value;
        }

        public DependencyProperty Property { get; set; }

        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : Collection<SetterBase>
    {
    }

    public sealed class Style : DependencyObject
    {
        private readonly SetterBaseCollection _setters = new SetterBaseCollection();

        public Style()
        {
        }

        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }

        public Style BasedOn { get; set; }

        public SetterBaseCollection Setters
        {
            get { return _setters; }
        }

        /// <summary>
        /// Sets the values of BasedOn's setters, then its own.
        /// </summary>
        internal void Apply(FrameworkElement element)
        {
            if (BasedOn != null)
                BasedOn.Apply(element);
            foreach (var setter in _setters)
            {
                var s = setter as Setter;
                if (s != null && s.Property != null)
                    element.SetValue(s.Property, s.Value);
            }
        }
    }

    public partial class FrameworkElement
    {
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(null, OnStyleChanged));

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        private ResourceDictionary _resources;

        /// <summary>
        /// The element's own resources (XAML's Resources property element), made on first read.
        /// </summary>
        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        /// <summary>
        /// The resources if the element has any, without making them.
        /// </summary>
        internal ResourceDictionary LocalResources
        {
            get { return _resources; }
        }

        private static void OnStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var style = e.NewValue as Style;
            if (style != null)
                style.Apply((FrameworkElement)d);
        }
    }

    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    /// <summary>
    /// Keyed resources, then those of the merged dictionaries (the last merged first). A missing
    /// key reads as null.
    /// </summary>
    public class ResourceDictionary : DependencyObject
    {
        private readonly Dictionary<object, object> _values = new Dictionary<object, object>();
        private readonly Collection<ResourceDictionary> _mergedDictionaries = new Collection<ResourceDictionary>();
        private Uri _source;

        public object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { _values[key] = value; }
        }

        internal bool TryGetValue(object key, out object value)
        {
            if (_values.TryGetValue(key, out value))
                return true;
            for (int i = _mergedDictionaries.Count - 1; i >= 0; i--)
            {
                if (_mergedDictionaries[i].TryGetValue(key, out value))
                    return true;
            }
            return false;
        }

        public Collection<ResourceDictionary> MergedDictionaries
        {
            get { return _mergedDictionaries; }
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public void Add(object key, object value)
        {
            _values.Add(key, value);
        }

        public bool Contains(object key)
        {
            return _values.ContainsKey(key);
        }

        public void Remove(object key)
        {
            _values.Remove(key);
        }

        /// <summary>
        /// The XAML file (a /Assembly;component/path address) whose resources this dictionary
        /// holds: setting it reads them in.
        /// </summary>
        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                if (value != null)
                    Markup.XamlLoader.LoadDictionary(this, value);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }

        public Type Type { get; set; }
    }

    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }

        public Storyboard Storyboard { get; set; }
    }

    public sealed class VisualStateGroup : DependencyObject
    {
        private readonly Collection<VisualState> _states = new Collection<VisualState>();

        public string Name { get; set; }

        public IList States
        {
            get { return _states; }
        }

        public VisualState CurrentState { get; internal set; }
    }

    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), new PropertyMetadata(null));

        /// <summary>
        /// The groups declared on the element (a template's root), made empty on first read.
        /// </summary>
        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = obj.GetValue(VisualStateGroupsProperty) as IList;
            if (groups == null)
                obj.SetValue(VisualStateGroupsProperty, groups = new Collection<VisualStateGroup>());
            return groups;
        }

        /// <summary>
        /// Finds the state in the groups of the control's template root, makes it the group's
        /// current state and begins its storyboard. False when the template has no such state.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            var root = control.TemplateRoot as FrameworkElement;
            if (root == null)
                return false;
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                foreach (VisualState state in group.States)
                {
                    if (state.Name != stateName)
                        continue;
                    if (group.CurrentState != state)
                    {
                        group.CurrentState = state;
                        if (state.Storyboard != null)
                            state.Storyboard.Begin();
                    }
                    return true;
                }
            }
            return false;
        }
    }
}

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        /// <summary>
        /// Builds the object that the XAML text describes (its root needs the xmlns declarations).
        /// </summary>
        public static object Load(string xaml)
        {
            return XamlLoader.Load(xaml);
        }
    }
}
