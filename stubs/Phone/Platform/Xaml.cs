// Stand-in for the phone platform's XAML runtime (System.Windows.Markup): the one reader behind
// Application.LoadComponent, XamlReader.Load, ResourceDictionary.Source and the default styles
// of each assembly's themes/generic.xaml. It builds the objects by reflection: element names by
// xmlns (the presentation namespace is the stand-in's System.Windows.* types, clr-namespace: a
// namespace in any loaded assembly), attributes converted from text, attached properties, events
// hooked to the loaded component's methods, x:Name, x:Key, property elements, content
// properties, {Binding}, {StaticResource}, {TemplateBinding}, {x:Null}. Templates keep their XAML
// and build a fresh tree, with its own names, each time they are used.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Names the property that an element's XAML content (its child elements or text) sets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        /// <summary>
        /// Reads XAML into objects by reflection over element and attribute names, not through the
        /// phone's parser and type converters, so only what the code below handles will load.
        /// Presentation-namespace types come only from the assembly that holds UIElement. Markup
        /// extensions are matched by their literal text. A type without ContentPropertyAttribute
        /// takes content through the first name in ContentPropertyNames that it has. Text for a
        /// type with no known conversion becomes a value through that type's own static properties,
        /// Parse method, constructors or factories.
        /// </summary>
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message)
            : base(message)
        {
        }

        public XamlParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Reads XAML into objects.
    /// </summary>
    internal static class XamlLoader
    {
        #region Namespaces
        internal static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly XNamespace Compatibility = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        private static readonly XNamespace Blend = "http://schemas.microsoft.com/expression/blend/2008";

        /// <summary>
        /// Properties that hold an element's content when its type names none: the first one the
        /// type has.
        /// </summary>
        private static readonly string[] ContentPropertyNames =
        {
            "Children", "Items", "Content", "Child", "Setters", "States", "Storyboard", "KeyFrames",
            "Buttons", "ApplicationLifetimeObjects", "Inlines", "Text"
        };

        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        private static readonly Dictionary<Assembly, ResourceDictionary> _themes = new Dictionary<Assembly, ResourceDictionary>();
        #endregion

        /// <summary>
        /// What one load (or one use of a template) reads with: the component whose methods the
        /// events call, the name scope, the templated parent, and the objects being filled, whose
        /// resources {StaticResource} looks in (innermost last).
        /// </summary>
        private sealed class Context
        {
            public object Component;
            public Dictionary<string, object> Names = new Dictionary<string, object>();
            public DependencyObject TemplatedParent;
            public List<object> Holders = new List<object>();
        }

        #region Entry points
        /// <summary>
        /// The object that the XAML text describes.
        /// </summary>
        internal static object Load(string xaml)
        {
            var root = XDocument.Parse(xaml).Root;
            var context = new Context();
            object key;
            var result = ReadElement(root, context, null, out key);
            SetNameScope(result, context.Names);
            return result;
        }

        /// <summary>
        /// Reads the XAML at the component address onto the component (its x:Class object): the
        /// root element's attributes and children, with the component as name scope and event target.
        /// </summary>
        internal static void LoadComponent(object component, Uri uri)
        {
            var root = OpenComponent(uri, component.GetType().Assembly).Root;
            var context = new Context { Component = component };
            var element = component as FrameworkElement;
            if (element != null)
                context.Names = element.NameScope ?? (element.NameScope = new Dictionary<string, object>());
            object key;
            ReadElement(root, context, component, out key);
        }

        /// <summary>
        /// Fills the dictionary with the resources of the XAML at the address.
        /// </summary>
        internal static void LoadDictionary(ResourceDictionary dictionary, Uri uri)
        {
            var root = OpenComponent(uri, Application.Current == null ? null : Application.Current.GetType().Assembly).Root;
            object key;
            ReadElement(root, new Context(), dictionary, out key);
        }

        /// <summary>
        /// The style keyed by the control type in that type's assembly's themes/generic.xaml
        /// (read once per assembly), or null.
        /// </summary>
        internal static Style GetDefaultStyle(Type key)
        {
            if (key == null)
                return null;
            var assembly = key.Assembly;
            ResourceDictionary theme;
            lock (_themes)
            {
                if (!_themes.TryGetValue(assembly, out theme))
                {
                    _themes[assembly] = theme = new ResourceDictionary();
                    if (FindResourceName(assembly, "themes/generic.xaml") != null)
                    {
                        object ignored;
                        using (var stream = assembly.GetManifestResourceStream(FindResourceName(assembly, "themes/generic.xaml")))
                            ReadElement(XDocument.Load(stream).Root, new Context(), theme, out ignored);
                    }
                }
            }
            return theme[key] as Style;
        }

        /// <summary>
        /// The XAML embedded at a component address: "/Assembly;component/path" is resource
        /// "path" of that assembly; an address without an assembly is in the given one (the app's).
        /// </summary>
        internal static XDocument OpenComponent(Uri uri, Assembly defaultAssembly)
        {
            var address = uri.OriginalString.TrimStart('/');
            var assembly = defaultAssembly;
            int marker = address.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (marker >= 0)
            {
                assembly = FindAssembly(address.Substring(0, marker));
                address = address.Substring(marker + ";component/".Length);
            }
            var name = assembly == null ? null : FindResourceName(assembly, address);
            if (name == null)
                throw new XamlParseException("No XAML resource at " + uri.OriginalString + ".");
            using (var stream = assembly.GetManifestResourceStream(name))
                return XDocument.Load(stream);
        }

        private static Assembly FindAssembly(string name)
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
                return loaded;
            try
            {
                return Assembly.Load(new AssemblyName(name));
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static string FindResourceName(Assembly assembly, string path)
        {
            return assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
        }

        private static void SetNameScope(object root, Dictionary<string, object> names)
        {
            var element = root as FrameworkElement;
            if (element != null && names.Count > 0)
                element.NameScope = names;
        }
        #endregion

        #region Elements
        /// <summary>
        /// Builds the element's object (or fills the given instance): attributes first, then
        /// property elements and content in their order. The key is its x:Key, else its x:Name,
        /// else a keyless style's TargetType.
        /// </summary>
        private static object ReadElement(XElement element, Context context, object instance, out object key)
        {
            key = null;
            var type = instance != null ? instance.GetType() : ResolveType(element.Name.Namespace, element.Name.LocalName);
            if (instance == null && typeof(FrameworkTemplate).IsAssignableFrom(type))
                return ReadTemplate(element, type, context, out key);
            if (instance == null && !element.HasElements && !HasContent(type))
                return ConvertText(element.Value.Trim(), type, element, context);
            if (instance == null)
                instance = Activator.CreateInstance(type, true);
            var timeline = instance as Timeline;
            if (timeline != null)
                timeline.NameScope = context.Names;

            string name = null;
            foreach (var attribute in element.Attributes().OrderBy(a => IsFirst(a) ? 0 : 1))
            {
                if (attribute.IsNamespaceDeclaration || IsIgnorable(attribute.Name.Namespace, element))
                    continue;
                if (attribute.Name.Namespace == X)
                {
                    if (attribute.Name.LocalName == "Key")
                        key = attribute.Value;
                    else if (attribute.Name.LocalName == "Name")
                        name = SetName(instance, attribute.Value, context);
                    continue;
                }
                if (attribute.Name == "Name" && instance is FrameworkElement)
                    name = SetName(instance, attribute.Value, context);
                else
                    SetAttribute(instance, element, attribute, context);
            }

            context.Holders.Add(instance);
            try
            {
                ReadChildren(instance, element, context);
            }
            finally
            {
                context.Holders.RemoveAt(context.Holders.Count - 1);
            }
            var style = instance as Style;
            if (key == null)
                key = name != null ? name : style != null ? (object)style.TargetType : null;
            return instance;
        }

        /// <summary>
        /// Names and target types are read first: setters and other attributes depend on them.
        /// </summary>
        private static bool IsFirst(XAttribute attribute)
        {
            var name = attribute.Name.LocalName;
            return name == "Name" || name == "TargetType" || name == "Property";
        }

        private static string SetName(object instance, string name, Context context)
        {
            context.Names[name] = instance;
            var property = FindProperty(instance.GetType(), "Name");
            if (property != null && property.CanWrite && property.PropertyType == typeof(string))
                property.SetValue(instance, name, null);
            return name;
        }

        private static bool IsIgnorable(XNamespace ns, XElement element)
        {
            // The markup-compatibility and Blend namespaces are skipped whether or not
            // mc:Ignorable lists them, so their attributes and elements never fail here; on the
            // phone only prefixes listed in mc:Ignorable are skipped.
            if (ns == Compatibility || ns == Blend)
                return true;
            if (ns == XNamespace.None)
                return false;
            for (var e = element; e != null; e = e.Parent)
            {
                var ignorable = e.Attribute(Compatibility + "Ignorable");
                if (ignorable == null)
                    continue;
                foreach (var prefix in ignorable.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (e.GetNamespaceOfPrefix(prefix) == ns)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Property elements set (or add to) their property; other child elements and text are
        /// the content.
        /// </summary>
        private static void ReadChildren(object instance, XElement element, Context context)
        {
            string contentName = null;
            var text = "";
            foreach (var node in element.Nodes())
            {
                var child = node as XElement;
                if (child == null)
                {
                    var xtext = node as XText;
                    if (xtext != null)
                        text += xtext.Value;
                    continue;
                }
                if (IsIgnorable(child.Name.Namespace, child))
                    continue;
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0)
                {
                    var owner = ResolveType(child.Name.Namespace, child.Name.LocalName.Substring(0, dot));
                    ReadPropertyElement(instance, owner, child.Name.LocalName.Substring(dot + 1), child, context);
                    continue;
                }
                contentName = contentName ?? ContentPropertyName(instance);
                object key;
                var value = ReadElement(child, context, null, out key);
                if (instance is ResourceDictionary)
                    AddItem(instance, value, key);
                else if (contentName == null)
                    throw new XamlParseException(instance.GetType().Name + " takes no content (" + child.Name.LocalName + ").");
                else
                    AddOrSet(instance, instance.GetType(), contentName, value, key, element, context);
            }
            text = text.Trim();
            if (text.Length > 0)
            {
                contentName = contentName ?? ContentPropertyName(instance);
                if (contentName == null)
                    throw new XamlParseException(instance.GetType().Name + " takes no text.");
                Assign(instance, instance.GetType(), contentName, text, element, context);
            }
        }

        private static void ReadPropertyElement(object instance, Type owner, string name, XElement element, Context context)
        {
            foreach (var child in element.Elements())
            {
                if (IsIgnorable(child.Name.Namespace, child))
                    continue;
                object key;
                var value = ReadElement(child, context, null, out key);
                AddOrSet(instance, owner, name, value, key, element, context);
            }
        }

        /// <summary>
        /// Adds the value to the property's collection (a list or a resource dictionary) unless
        /// the value is itself of the property's type; sets the property otherwise.
        /// </summary>
        private static void AddOrSet(object instance, Type owner, string name, object value, object key, XElement element, Context context)
        {
            Type propertyType;
            var current = GetCurrent(instance, owner, name, out propertyType);
            if ((current is IList || current is ResourceDictionary) && !(propertyType.IsInstanceOfType(value) && !(value is IList)))
                AddItem(current, value, key);
            else
                Assign(instance, owner, name, value, element, context);
        }

        private static void AddItem(object collection, object value, object key)
        {
            var dictionary = collection as ResourceDictionary;
            if (dictionary != null)
            {
                if (key == null)
                    throw new XamlParseException("A resource (" + value.GetType().Name + ") has no x:Key.");
                dictionary.Add(key, value);
            }
            else
                ((IList)collection).Add(value);
        }

        /// <summary>
        /// The property's value now (a collection to add to), and its type.
        /// </summary>
        private static object GetCurrent(object instance, Type owner, string name, out Type propertyType)
        {
            if (owner.IsInstanceOfType(instance))
            {
                var property = FindProperty(instance.GetType(), name);
                if (property != null)
                {
                    propertyType = property.PropertyType;
                    return property.CanRead ? property.GetValue(instance, null) : null;
                }
            }
            var getter = owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (getter != null && getter.GetParameters().Length == 1 && getter.GetParameters()[0].ParameterType.IsInstanceOfType(instance))
            {
                propertyType = getter.ReturnType;
                return getter.Invoke(null, new[] { instance });
            }
            var dp = FindDependencyProperty(owner, name);
            var d = instance as DependencyObject;
            propertyType = dp == null ? typeof(object) : dp.PropertyType;
            return dp == null || d == null ? null : d.GetValue(dp);
        }

        private static string ContentPropertyName(object instance)
        {
            var type = instance.GetType();
            var attribute = (ContentPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(ContentPropertyAttribute), true);
            if (attribute != null)
                return attribute.Name;
            // A type with no ContentPropertyAttribute still takes content here when it has a
            // public property named in ContentPropertyNames, using the first match in that list's
            // order; for example, a type with both Items and Content takes its content into Items.
            return ContentPropertyNames.FirstOrDefault(n => FindProperty(type, n) != null);
        }

        /// <summary>
        /// Whether an element of the type can have content; one that cannot (a colour, a number,
        /// a string) is made from its text.
        /// </summary>
        private static bool HasContent(Type type)
        {
            if (type.IsValueType || type == typeof(string) || type.IsAbstract)
                return false;
            return type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null;
        }

        /// <summary>
        /// A template keeps its element (with its namespaces), the component and the resources in
        /// reach, and builds a fresh tree with its own name scope each time it is used.
        /// </summary>
        private static object ReadTemplate(XElement element, Type type, Context context, out object key)
        {
            var template = (FrameworkTemplate)Activator.CreateInstance(type, true);
            key = null;
            foreach (var attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || IsIgnorable(attribute.Name.Namespace, element))
                    continue;
                if (attribute.Name == X + "Key")
                    key = attribute.Value;
                else if (attribute.Name.Namespace != X)
                    SetAttribute(template, element, attribute, context);
            }
            var root = element.Elements().FirstOrDefault(e => !IsIgnorable(e.Name.Namespace, e));
            var component = context.Component;
            var holders = new List<object>(context.Holders);
            if (root != null)
            {
                template.Build = templatedParent =>
                {
                    var use = new Context { Component = component, TemplatedParent = templatedParent, Holders = new List<object>(holders) };
                    object ignored;
                    var content = ReadElement(root, use, null, out ignored);
                    SetNameScope(content, use.Names);
                    return content as DependencyObject;
                };
            }
            return template;
        }
        #endregion

        #region Properties and events
        private static void SetAttribute(object instance, XElement element, XAttribute attribute, Context context)
        {
            var name = attribute.Name.LocalName;
            int dot = name.IndexOf('.');
            if (dot < 0)
            {
                var ev = instance.GetType().GetEvent(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (ev != null)
                    HookEvent(instance, ev, attribute.Value, context);
                else
                    Assign(instance, instance.GetType(), name, ReadValue(attribute.Value, element, context), element, context);
                return;
            }
            var ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
            var owner = ResolveType(ns, name.Substring(0, dot));
            name = name.Substring(dot + 1);
            var ownEvent = owner.IsInstanceOfType(instance) ? instance.GetType().GetEvent(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) : null;
            if (ownEvent != null)
                HookEvent(instance, ownEvent, attribute.Value, context);
            else
                Assign(instance, owner, name, ReadValue(attribute.Value, element, context), element, context);
        }

        /// <summary>
        /// Hooks the component's method of that name, whatever its access, with the event's
        /// handler type.
        /// </summary>
        private static void HookEvent(object instance, EventInfo ev, string handlerName, Context context)
        {
            if (context.Component == null)
                throw new XamlParseException("The event " + ev.Name + "=\"" + handlerName + "\" has no component to call.");
            Delegate handler = null;
            for (var type = context.Component.GetType(); type != null && handler == null; type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(m => m.Name == handlerName))
                {
                    handler = Delegate.CreateDelegate(ev.EventHandlerType, context.Component, method, false);
                    if (handler != null)
                        break;
                }
            }
            if (handler == null)
                throw new XamlParseException(context.Component.GetType().Name + " has no method " + handlerName + " for " + ev.Name + ".");
            ev.GetAddMethod(true).Invoke(instance, new object[] { handler });
        }

        /// <summary>
        /// Sets the property (a CLR property, a dependency property or an attached property of
        /// the owner) to the value, converting text; a binding becomes the element's binding.
        /// </summary>
        private static void Assign(object instance, Type owner, string name, object value, XElement element, Context context)
        {
            var binding = value as Binding;
            var own = owner.IsInstanceOfType(instance);
            var property = own ? FindProperty(instance.GetType(), name) : null;
            var dp = FindDependencyProperty(own ? instance.GetType() : owner, name);
            if (binding != null)
            {
                var target = instance as FrameworkElement;
                if (dp != null && target != null)
                {
                    target.SetBinding(dp, binding);
                    return;
                }
                if (binding.Source == null || !(binding is TemplateBindingValue))
                    throw new XamlParseException("Cannot bind " + instance.GetType().Name + "." + name + ": only dependency properties of elements are bound.");
                // A {TemplateBinding} on anything but an element's dependency property (a setter's
                // value, a brush's colour, a plain property) takes the templated parent's current
                // value once, at load time; unlike a template binding on an element, it does not
                // follow later changes of the parent's property.
                value = PropertyPath.GetStep(binding.Source, binding.Path.Path);
            }
            var setter = instance as Setter;
            if (setter != null && name == "Value" && setter.Property != null)
            {
                setter.Value = Convert(value, setter.Property.PropertyType, element, context);
                return;
            }
            if (property != null && property.CanWrite)
            {
                property.SetValue(instance, Convert(value, property.PropertyType, element, context), null);
                return;
            }
            if (!own)
            {
                var set = owner.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(instance));
                if (set != null)
                {
                    set.Invoke(null, new[] { instance, Convert(value, set.GetParameters()[1].ParameterType, element, context) });
                    return;
                }
            }
            var d = instance as DependencyObject;
            if (dp != null && d != null)
            {
                d.SetValue(dp, Convert(value, dp.PropertyType, element, context));
                return;
            }
            throw new XamlParseException(instance.GetType().Name + " has no settable property " + (own ? "" : owner.Name + ".") + name + ".");
        }

        /// <summary>
        /// The most derived public instance property of that name (a "new" property hides its base's).
        /// </summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }

        private static DependencyProperty FindDependencyProperty(Type owner, string name)
        {
            var dp = DependencyProperty.Find(owner, name);
            if (dp != null)
                return dp;
            var field = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field == null ? null : field.GetValue(null) as DependencyProperty;
        }
        #endregion

        #region Markup extensions
        /// <summary>
        /// A {TemplateBinding}: a one-way binding to the templated parent's property.
        /// </summary>
        private sealed class TemplateBindingValue : Binding
        {
            public TemplateBindingValue(DependencyObject source, string path)
                : base(path)
            {
                Source = source;
            }
        }

        /// <summary>
        /// The attribute's text, or the value of its markup extension ("{}" escapes a brace).
        /// </summary>
        private static object ReadValue(string text, XElement element, Context context)
        {
            if (text.StartsWith("{}"))
                return text.Substring(2);
            if (!text.StartsWith("{"))
                return text;
            if (!text.EndsWith("}"))
                throw new XamlParseException("Unclosed markup extension: " + text);
            var body = text.Substring(1, text.Length - 2).Trim();
            int space = body.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
            var name = space < 0 ? body : body.Substring(0, space);
            var args = SplitArguments(space < 0 ? "" : body.Substring(space + 1));
            // Extension names are matched as literal text, so {x:Null} works only when the prefix
            // is spelled x, and a prefixed Binding or StaticResource is unknown; the phone's
            // parser resolves the prefix through the element's namespaces. Any other extension,
            // {RelativeSource} among them, throws XamlParseException.
            switch (name)
            {
                case "Binding":
                    return ReadBinding(args, element, context);
                case "StaticResource":
                    return FindResource(args.Count > 0 ? args[0] : "", context);
                case "TemplateBinding":
                    if (context.TemplatedParent == null)
                        throw new XamlParseException("{TemplateBinding} outside a control template.");
                    return new TemplateBindingValue(context.TemplatedParent, args[0]);
                case "x:Null":
                    return null;
                default:
                    throw new XamlParseException("Unknown markup extension {" + name + "}.");
            }
        }

        /// <summary>
        /// Splits "a, b=c, d={E f, g}" at the commas outside braces and quotes.
        /// </summary>
        private static List<string> SplitArguments(string text)
        {
            var result = new List<string>();
            int depth = 0, start = 0;
            char quote = '\0';
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : ',';
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '{')
                    depth++;
                else if (c == '}')
                    depth--;
                else if (c == ',' && depth == 0)
                {
                    var part = text.Substring(start, i - start).Trim();
                    if (part.Length > 0)
                        result.Add(part);
                    start = i + 1;
                }
            }
            return result;
        }

        private static Binding ReadBinding(List<string> args, XElement element, Context context)
        {
            var binding = new Binding();
            foreach (var arg in args)
            {
                int equals = arg.IndexOf('=');
                if (equals < 0 || arg.StartsWith("{"))
                {
                    binding.Path = new PropertyPath(arg);
                    continue;
                }
                var value = arg.Substring(equals + 1).Trim().Trim('\'');
                // Only Path, Mode, Converter, ConverterParameter and Source are read; ElementName,
                // RelativeSource, StringFormat, FallbackValue and the other options the phone's
                // Binding accepts throw here. A bare argument is the path, so {Binding Name,
                // Mode=TwoWay} sets Path to Name and Mode to TwoWay.
                switch (arg.Substring(0, equals).Trim())
                {
                    case "Path":
                        binding.Path = new PropertyPath(value);
                        break;
                    case "Mode":
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value, true);
                        break;
                    case "Converter":
                        binding.Converter = (IValueConverter)ReadValue(value, element, context);
                        break;
                    case "ConverterParameter":
                        binding.ConverterParameter = ReadValue(value, element, context);
                        break;
                    case "Source":
                        binding.Source = ReadValue(value, element, context);
                        break;
                    default:
                        throw new XamlParseException("The stand-in's bindings have no " + arg + ".");
                }
            }
            return binding;
        }

        /// <summary>
        /// The resource of that key in the objects being read (innermost first), the resources
        /// in reach where a template was declared, the application's, then the phone theme's.
        /// </summary>
        private static object FindResource(string key, Context context)
        {
            object value;
            for (int i = context.Holders.Count - 1; i >= 0; i--)
            {
                var holder = context.Holders[i];
                var dictionary = holder as ResourceDictionary;
                var element = holder as FrameworkElement;
                var application = holder as Application;
                if (element != null)
                    dictionary = element.LocalResources;
                else if (application != null)
                    dictionary = application.Resources;
                if (dictionary != null && dictionary.TryGetValue(key, out value))
                    return value;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            if (PhoneTheme.TryGetValue(key, out value))
                return value;
            throw new XamlParseException("No resource with the key " + key + ".");
        }
        #endregion

        #region Types and conversions
        /// <summary>
        /// The type of an element name: in the presentation namespace, a public type of the
        /// stand-in under System.Windows; in "clr-namespace:N;assembly=A", type N.name in any
        /// loaded assembly (A is loaded first when it exists).
        /// </summary>
        internal static Type ResolveType(XNamespace ns, string name)
        {
            var cacheKey = ns.NamespaceName + "|" + name;
            lock (_types)
            {
                Type cached;
                if (_types.TryGetValue(cacheKey, out cached))
                    return cached;
            }
            Type type = null;
            if (ns == Presentation)
            {
                type = typeof(UIElement).Assembly.GetExportedTypes()
                    .FirstOrDefault(t => t.Name == name && t.Namespace != null && t.Namespace.StartsWith("System.Windows"));
            }
            else if (ns == X)
            {
                type = Type.GetType("System." + name);
            }
            else if (ns.NamespaceName.StartsWith("clr-namespace:"))
            {
                var parts = ns.NamespaceName.Substring("clr-namespace:".Length).Split(';');
                var fullName = parts[0].Trim() + "." + name;
                // The full type name is first looked for in every loaded non-dynamic assembly, and
                // assembly= is used only when none of them has it, so the first loaded assembly
                // holding that name wins; the phone's parser looks in the named assembly, or in
                // the page's own when none is named.
                type = FindLoadedType(fullName);
                var assemblyPart = parts.Skip(1).FirstOrDefault(p => p.Trim().StartsWith("assembly="));
                if (type == null && assemblyPart != null)
                {
                    var assembly = FindAssembly(assemblyPart.Trim().Substring("assembly=".Length));
                    type = assembly == null ? null : assembly.GetType(fullName);
                }
            }
            if (type == null)
                throw new XamlParseException("Unknown type " + name + " in " + ns.NamespaceName + ".");
            lock (_types)
                _types[cacheKey] = type;
            return type;
        }

        private static Type FindLoadedType(string fullName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                var type = assembly.GetType(fullName);
                if (type != null)
                    return type;
            }
            return null;
        }

        /// <summary>
        /// A "prefix:Name" type reference in an attribute's text, by the element's namespaces.
        /// </summary>
        private static Type ResolveTypeName(string text, XElement element)
        {
            int colon = text.IndexOf(':');
            var ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(text.Substring(0, colon));
            if (ns == null)
                throw new XamlParseException("Unknown prefix in " + text + ".");
            return ResolveType(ns, text.Substring(colon + 1));
        }

        /// <summary>
        /// A setter's property: "Owner.Name", or Name on the enclosing style's TargetType.
        /// </summary>
        private static DependencyProperty ResolveDependencyProperty(string text, XElement element, Context context)
        {
            Type owner;
            int dot = text.IndexOf('.');
            if (dot > 0)
            {
                owner = ResolveTypeName(text.Substring(0, dot), element);
                text = text.Substring(dot + 1);
            }
            else
            {
                var style = context.Holders.OfType<Style>().LastOrDefault();
                owner = style == null ? null : style.TargetType;
            }
            var dp = owner == null ? null : FindDependencyProperty(owner, text);
            if (dp == null)
                throw new XamlParseException("No dependency property " + text + " on " + (owner == null ? "a style without TargetType" : owner.Name) + ".");
            return dp;
        }

        /// <summary>
        /// A value kept as XAML text until its target is known (an object key frame's Value)
        /// converted to the target's type as an attribute's text would be.
        /// </summary>
        internal static object ConvertValue(object value, Type type)
        {
            return Convert(value, type, null, new Context());
        }

        /// <summary>
        /// The value as the property's type: objects as they are (a colour becomes a brush, a
        /// number another number), text converted.
        /// </summary>
        private static object Convert(object value, Type type, XElement element, Context context)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                return Convert(value, underlying, element, context);
            var text = value as string;
            if (text != null)
                return ConvertText(text, type, element, context);
            // A Color object given to a Brush property becomes a new SolidColorBrush here, so a
            // colour resource can fill a brush property; the phone's parser does not turn a Color
            // into a brush this way.
            if (value is Color && typeof(Brush).IsAssignableFrom(type))
                return new SolidColorBrush((Color)value);
            if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal)))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return value;
        }

        private static object ConvertText(string text, Type type, XElement element, Context context)
        {
            var culture = CultureInfo.InvariantCulture;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                type = underlying;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(double) || type == typeof(float))
            {
                var number = text == "Auto" ? double.NaN : double.Parse(text, NumberStyles.Float, culture);
                return System.Convert.ChangeType(number, type, culture);
            }
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(text, type, culture);
            if (type == typeof(Thickness))
            {
                var n = Numbers(text);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Point))
            {
                var n = Numbers(text);
                return new Point(n[0], n[1]);
            }
            if (type == typeof(Color))
                return ParseColor(text);
            if (type == typeof(Brush) || type == typeof(SolidColorBrush))
                return new SolidColorBrush(ParseColor(text));
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, culture);
            if (type == typeof(Duration))
                return text == "Automatic" || text == "Forever" ? new Duration() : new Duration(TimeSpan.Parse(text, culture));
            if (type == typeof(FontFamily))
                return new FontFamily(text);
            if (type == typeof(PropertyPath))
                return new PropertyPath(text);
            if (type == typeof(ImageSource) || type == typeof(BitmapSource) || type == typeof(BitmapImage))
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(Type))
                return ResolveTypeName(text, element);
            if (type == typeof(DependencyProperty))
                return ResolveDependencyProperty(text, element, context);
            return ConvertByMembers(text, type);
        }

        /// <summary>
        /// Other types by their own members: a static property of that name on the type or on its
        /// plural (FontWeights.Bold), a static Parse, a constructor or a static factory taking
        /// the text, a number or a time span; "2*" as a (number, Star) constructor.
        /// </summary>
        private static object ConvertByMembers(string text, Type type)
        {
            var culture = CultureInfo.InvariantCulture;
            // Where the phone uses each type's converter, this guesses from the type's members.
            // For FontWeight with the text Bold, it tries a static FontWeight.Bold, then
            // FontWeights.Bold in the same assembly, then the steps below; a type that matches
            // none of them throws.
            foreach (var holder in new[] { type, type.Assembly.GetType(type.FullName + "s") })
            {
                var named = holder == null ? null : holder.GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (named != null && type.IsAssignableFrom(named.PropertyType))
                    return named.GetValue(null, null);
            }
            if (text.EndsWith("*"))
            {
                var star = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 2 && c.GetParameters()[0].ParameterType == typeof(double) && c.GetParameters()[1].ParameterType.IsEnum);
                if (star != null)
                {
                    var factor = text == "*" ? 1.0 : double.Parse(text.TrimEnd('*'), NumberStyles.Float, culture);
                    return star.Invoke(new[] { factor, Enum.Parse(star.GetParameters()[1].ParameterType, "Star") });
                }
            }
            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null)
                return parse.Invoke(null, new object[] { text });
            double number;
            TimeSpan span;
            var arguments = new List<object> { text };
            if (double.TryParse(text, NumberStyles.Float, culture, out number))
                arguments.Add(number);
            if (TimeSpan.TryParse(text, culture, out span))
                arguments.Add(span);
            foreach (var argument in arguments)
            {
                var constructor = type.GetConstructor(new[] { argument.GetType() });
                if (constructor != null)
                    return constructor.Invoke(new[] { argument });
                var factory = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.ReturnType == type && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == argument.GetType());
                if (factory != null)
                    return factory.Invoke(null, new[] { argument });
            }
            throw new XamlParseException("Cannot make a " + type.Name + " from \"" + text + "\".");
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// "#AARRGGBB", "#RRGGBB", "#ARGB", "#RGB", or a colour's name.
        /// </summary>
        internal static Color ParseColor(string text)
        {
            text = text.Trim();
            if (text.StartsWith("#"))
            {
                var hex = text.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                    hex = string.Concat(hex.Select(c => new string(c, 2)));
                if (hex.Length == 6)
                    hex = "FF" + hex;
                uint argb;
                if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
                    throw new XamlParseException("Not a colour: " + text);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            // Colour names are whatever System.Drawing.Color.FromName knows, system colour names
            // included, rather than only the phone's Colors names.
            var known = System.Drawing.Color.FromName(text);
            if (!known.IsKnownColor)
                throw new XamlParseException("Not a colour: " + text);
            return Color.FromArgb(known.A, known.R, known.G, known.B);
        }
        #endregion
    }
}
