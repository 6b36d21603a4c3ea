// Stand-in for the phone platform's data binding (System.Windows.Data, PropertyPath,
// FrameworkElement.SetBinding): a binding reads its path from Source, or from the element's
// DataContext (a binding of DataContext itself: the parent's), through the converter into the
// element's property, and again whenever a property on the path changes (INotifyPropertyChanged
// or a dependency property change). A two-way binding also writes the element's changes back to
// the source.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace System.Windows
{
    public sealed class PropertyPath
    {
        /// <summary>
        /// pathParameters is ignored in this stub; the platform uses them to fill numbered steps
        /// such as "(0)" in the path string.
        /// </summary>
        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>
        /// The path's steps; "(Owner.Name)" steps are read as Name.
        /// </summary>
        internal string[] Steps
        {
            get
            {
                if (string.IsNullOrEmpty(Path) || Path == ".")
                    return new string[0];
                var steps = Path.Split('.');
                var result = new List<string>();
                for (int i = 0; i < steps.Length; i++)
                {
                    var step = steps[i];
                    // Steps are split only at dots, so an indexer step such as Items[0] stays one
                    // name that GetStep cannot find, and the path reads null; the platform's
                    // bindings index into collections.
                    if (step.StartsWith("(") && !step.EndsWith(")") && i + 1 < steps.Length)
                        step = steps[++i];
                    result.Add(step.Trim('(', ')'));
                }
                return result.ToArray();
            }
        }

        /// <summary>
        /// The value of the named property on the object: a dependency property of its type, or
        /// a public property. Null when there is none.
        /// </summary>
        internal static object GetStep(object source, string name)
        {
            var d = source as DependencyObject;
            var dp = d == null ? null : DependencyProperty.Find(d.GetType(), name);
            if (dp != null)
                return d.GetValue(dp);
            var property = source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            return property == null ? null : property.GetValue(source, null);
        }

        internal static void SetStep(object source, string name, object value)
        {
            var d = source as DependencyObject;
            var dp = d == null ? null : DependencyProperty.Find(d.GetType(), name);
            if (dp != null)
            {
                d.SetValue(dp, value);
                return;
            }
            var property = source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanWrite)
                property.SetValue(source, value, null);
        }

        internal static Type GetStepType(object source, string name)
        {
            var d = source as DependencyObject;
            var dp = d == null ? null : DependencyProperty.Find(d.GetType(), name);
            if (dp != null)
                return dp.PropertyType;
            var property = source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            return property == null ? typeof(object) : property.PropertyType;
        }
    }

    public partial class FrameworkElement
    {
        private Dictionary<DependencyProperty, BindingExpression> _bindings;

        /// <summary>
        /// Binds the property, replacing an earlier binding of it, and sets its value now.
        /// </summary>
        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            if (_bindings == null)
                _bindings = new Dictionary<DependencyProperty, BindingExpression>();
            BindingExpression old;
            if (_bindings.TryGetValue(dp, out old))
                old.Detach();
            var expression = new BindingExpression(this, dp, binding);
            _bindings[dp] = expression;
            expression.Attach();
            return expression;
        }

        /// <summary>
        /// A binding of DataContext itself reads the parent's DataContext: it reads again when
        /// the element gets another parent.
        /// </summary>
        internal void RebindDataContext()
        {
            BindingExpression expression;
            if (_bindings != null && _bindings.TryGetValue(DataContextProperty, out expression))
                expression.Refresh();
        }
    }
}

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay = 1,
        OneTime = 2,
        TwoWay = 3
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class Binding
    {
        public Binding()
        {
            Mode = BindingMode.OneWay;
        }

        public Binding(string path)
            : this()
        {
            Path = new PropertyPath(path);
        }

        public PropertyPath Path { get; set; }

        public object Source { get; set; }

        public BindingMode Mode { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }
    }

    public sealed class BindingExpression
    {
        private readonly FrameworkElement _target;
        private readonly DependencyProperty _property;
        private readonly Binding _binding;
        private readonly List<object> _listened = new List<object>();
        private FrameworkElement _contextParent;
        private object _leaf;
        private string _leafName;
        private bool _updating;

        internal BindingExpression(FrameworkElement target, DependencyProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            _binding = binding;
        }

        public Binding ParentBinding
        {
            get { return _binding; }
        }

        internal void Attach()
        {
            _target.ValueChanged += OnTargetChanged;
            UpdateTarget();
        }

        internal void Detach()
        {
            _target.ValueChanged -= OnTargetChanged;
            Unlisten();
            if (_contextParent != null)
                _contextParent.ValueChanged -= OnContextParentChanged;
        }

        internal void Refresh()
        {
            UpdateTarget();
        }

        /// <summary>
        /// Where a binding without Source reads: the element's DataContext; for a binding of
        /// DataContext itself, the parent's, followed while it changes.
        /// </summary>
        private object Context()
        {
            if (_property != FrameworkElement.DataContextProperty)
                return _target.DataContext;
            var parent = _target.InheritanceParent as FrameworkElement;
            if (parent != _contextParent)
            {
                if (_contextParent != null)
                    _contextParent.ValueChanged -= OnContextParentChanged;
                _contextParent = parent;
                if (parent != null)
                    parent.ValueChanged += OnContextParentChanged;
            }
            return parent == null ? null : parent.DataContext;
        }

        private void OnContextParentChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!_updating && e.Property == FrameworkElement.DataContextProperty)
                UpdateTarget();
        }

        private void OnTargetChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_updating)
                return;
            // A local SetValue on the bound property leaves a OneWay binding in place here, so the
            // next source change overwrites that value; on the platform a local value replaces a
            // OneWay binding.
            if (e.Property == FrameworkElement.DataContextProperty && _binding.Source == null)
                UpdateTarget();
            else if (e.Property == _property && _binding.Mode == BindingMode.TwoWay)
                UpdateSource();
        }

        /// <summary>
        /// Reads the path from the source, listening to every object on it, and sets the
        /// converted value on the element (the property's default when the path breaks).
        /// </summary>
        private void UpdateTarget()
        {
            Unlisten();
            object value = _binding.Source ?? Context();
            var steps = _binding.Path == null ? new string[0] : _binding.Path.Steps;
            _leaf = null;
            _leafName = null;
            bool broken = false;
            for (int i = 0; i < steps.Length && !broken; i++)
            {
                if (value == null)
                {
                    broken = true;
                    break;
                }
                if (_binding.Mode != BindingMode.OneTime)
                    Listen(value);
                _leaf = value;
                _leafName = steps[i];
                value = PropertyPath.GetStep(value, steps[i]);
            }
            if (!broken && _binding.Converter != null)
                value = _binding.Converter.Convert(value, _property.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentCulture);
            if (broken || (value == null && _property.PropertyType.IsValueType))
                value = _property.Metadata.DefaultValue;
            _updating = true;
            try
            {
                _target.SetValue(_property, value);
            }
            finally
            {
                _updating = false;
            }
        }

        private void UpdateSource()
        {
            if (_leaf == null)
                return;
            // This runs on every change of the element's property, TextBox.Text included, whereas
            // the platform by default writes TextBox.Text back only when the box loses focus.
            object value = _target.GetValue(_property);
            if (_binding.Converter != null)
                value = _binding.Converter.ConvertBack(value, PropertyPath.GetStepType(_leaf, _leafName), _binding.ConverterParameter, CultureInfo.CurrentCulture);
            _updating = true;
            try
            {
                PropertyPath.SetStep(_leaf, _leafName, value);
            }
            finally
            {
                _updating = false;
            }
        }

        private void Listen(object source)
        {
            var notifying = source as INotifyPropertyChanged;
            if (notifying != null)
                notifying.PropertyChanged += OnSourcePropertyChanged;
            var d = source as DependencyObject;
            if (d != null)
                d.ValueChanged += OnSourceValueChanged;
            _listened.Add(source);
        }

        private void Unlisten()
        {
            foreach (var source in _listened)
            {
                var notifying = source as INotifyPropertyChanged;
                if (notifying != null)
                    notifying.PropertyChanged -= OnSourcePropertyChanged;
                var d = source as DependencyObject;
                if (d != null)
                    d.ValueChanged -= OnSourceValueChanged;
            }
            _listened.Clear();
        }

        private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_updating && (string.IsNullOrEmpty(e.PropertyName) || OnPath(e.PropertyName)))
                UpdateTarget();
        }

        private void OnSourceValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!_updating && OnPath(e.Property.Name))
                UpdateTarget();
        }

        private bool OnPath(string name)
        {
            // A name matching any step refreshes the binding, whichever object on the path raised
            // it, so the stub may read again where the platform would not; the value read is the
            // same.
            return _binding.Path != null && Array.IndexOf(_binding.Path.Steps, name) >= 0;
        }
    }
}
