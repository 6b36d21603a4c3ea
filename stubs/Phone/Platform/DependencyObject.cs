// Stand-in for the phone platform's dependency property system (System.Windows): local values,
// defaults, change callbacks, and inherited values (DataContext) looked up through the parent.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
        {
            PropertyChangedCallback = propertyChangedCallback;
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public sealed class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        private static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> _registered = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool isAttached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata(null);
            IsAttached = isAttached;
        }

        internal string Name { get; private set; }

        internal Type PropertyType { get; private set; }

        internal Type OwnerType { get; private set; }

        internal PropertyMetadata Metadata { get; private set; }

        internal bool IsAttached { get; private set; }

        /// <summary>
        /// Values not set locally are taken from the parent (DataContext, font settings).
        /// </summary>
        internal bool Inherits { get; set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        private static DependencyProperty Add(DependencyProperty property)
        {
            lock (_registered)
            {
                Dictionary<string, DependencyProperty> byName;
                if (!_registered.TryGetValue(property.OwnerType, out byName))
                    _registered[property.OwnerType] = byName = new Dictionary<string, DependencyProperty>();
                byName[property.Name] = property;
            }
            return property;
        }

        /// <summary>
        /// The property of that name registered by the type or one of its bases.
        /// </summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            for (; type != null; type = type.BaseType)
            {
                lock (_registered)
                {
                    Dictionary<string, DependencyProperty> byName;
                    DependencyProperty property;
                    if (_registered.TryGetValue(type, out byName) && byName.TryGetValue(name, out property))
                        return property;
                }
            }
            return null;
        }

        internal object GetDefaultValue()
        {
            return Metadata.DefaultValue;
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public bool CheckAccess()
        {
            return _dispatcher.CheckAccess();
        }

        /// <summary>
        /// Raised after any property value changed (bindings listen to it).
        /// </summary>
        internal event EventHandler<DependencyPropertyChangedEventArgs> ValueChanged;

        /// <summary>
        /// Where inherited values come from: the logical or visual parent.
        /// </summary>
        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        /// <summary>
        /// Who inherits from this object.
        /// </summary>
        internal virtual IEnumerable<DependencyObject> InheritanceChildren
        {
            get { yield break; }
        }

        /// <summary>
        /// GetValue and SetValue make no check of the calling thread here; the platform throws when
        /// either is called from a thread other than the object's dispatcher.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_values.TryGetValue(dp, out value))
                return value;
            if (dp.Inherits)
            {
                var parent = InheritanceParent;
                if (parent != null)
                    return parent.GetValue(dp);
            }
            return dp.GetDefaultValue();
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            return _values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            _values[dp] = value;
            Changed(dp, old, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            var old = GetValue(dp);
            _values.Remove(dp);
            Changed(dp, old, GetValue(dp));
        }

        private void Changed(DependencyProperty dp, object old, object value)
        {
            if (Equals(old, value))
                return;
            var e = new DependencyPropertyChangedEventArgs(dp, old, value);
            if (dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, e);
            OnValueChanged(e);
            var handler = ValueChanged;
            if (handler != null)
                handler(this, e);
            if (dp.Inherits)
            {
                foreach (var child in new List<DependencyObject>(InheritanceChildren))
                    if (!child._values.ContainsKey(dp))
                        child.Changed(dp, old, value);
            }
        }

        /// <summary>
        /// Called after a value changed, before ValueChanged listeners.
        /// </summary>
        internal virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Tells this object and its inheriting children that an inherited value may have
        /// changed because the parent changed.
        /// </summary>
        internal void InheritedParentChanged(DependencyProperty dp, object old)
        {
            if (!_values.ContainsKey(dp))
                Changed(dp, old, GetValue(dp));
        }
    }
}
