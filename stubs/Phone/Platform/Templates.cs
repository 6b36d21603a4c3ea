// Stand-in for the phone platform's styles, templates, resources and visual states
// (System.Windows, System.Windows.Markup): styles set their values when assigned, control
// templates build their elements when the control is loaded (see ControlModel.cs), visual states
// run their storyboards. Reading XAML (ResourceDictionary.Source, XamlReader) is the XAML
// runtime's work, which this stand-in does not have yet.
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
    /// Keyed resources. A missing key reads as null.
    /// </summary>
    public class ResourceDictionary : DependencyObject
    {
        private readonly Dictionary<object, object> _values = new Dictionary<object, object>();

        public object this[object key]
        {
            get
            {
                object value;
                return _values.TryGetValue(key, out value) ? value : null;
            }
            set { _values[key] = value; }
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
        /// holds; reading it is the XAML runtime's work.
        /// </summary>
        public Uri Source { get; set; }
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
        /// Builds the object that the XAML text describes: the XAML runtime's work, not in this
        /// stand-in yet.
        /// </summary>
        public static object Load(string xaml)
        {
            throw new NotSupportedException("The platform stand-in has no XAML runtime yet.");
        }
    }
}
