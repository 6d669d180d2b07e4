// Part of the Xamarin.Forms stand-in (XAML): builds the element tree of an embedded .xaml at run time, as Xamarin.Forms does without XamlC.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        // Finds the XAML of callingType and applies it to view (properties, content, resources, names, handlers).
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    internal sealed class XamlLoader
    {
        private const string FormsUri = "http://xamarin.com/schemas/2014/forms";
        private const string XUri = "http://schemas.microsoft.com/winfx/2009/xaml";
        private const BindingFlags StaticMembers = BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly;

        // Result of a {StaticResource} whose key is defined nowhere: the assignment is skipped.
        private static readonly object Unset = new object();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        private static readonly HashSet<Assembly> _referencesLoaded = new HashSet<Assembly>();

        private readonly object _root;
        private readonly string _file;
        private readonly List<object> _parents;
        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        private readonly XamlLoader _outer;

        private XamlLoader(object root, string file, List<object> parents, XamlLoader outer)
        {
            _root = root;
            _file = file;
            _parents = parents;
            _outer = outer;
        }

        internal static void Load(object view, Type callingType)
        {
            var assembly = callingType.Assembly;
            lock (_types)
            {
                if (_referencesLoaded.Add(assembly))
                {
                    // Types used only from XAML live in assemblies nothing may have loaded yet.
                    foreach (var reference in assembly.GetReferencedAssemblies())
                    {
                        try
                        {
                            Assembly.Load(reference);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            var id = assembly.GetCustomAttributes<XamlResourceIdAttribute>().FirstOrDefault(a => a.Type == callingType)?.ResourceId
                ?? assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)
                    && (string)XDocument.Parse(Read(assembly, n)).Root.Attribute(XName.Get("Class", XUri)) == callingType.FullName)
                ?? throw new XamlParseException($"No embedded XAML for {callingType.FullName}");
            var loader = new XamlLoader(view, id, new List<object>(), null);
            NameScopeExtensions.Scopes.Remove(view);
            NameScopeExtensions.Scopes.Add(view, loader._names);
            loader.Fill(view, XDocument.Parse(Read(assembly, id), LoadOptions.SetLineInfo).Root, new HashSet<string>());
        }

        private static string Read(Assembly assembly, string id)
        {
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(id)))
            {
                return reader.ReadToEnd();
            }
        }

        private object Create(XElement e)
        {
            var type = ResolveType(e.Name.Namespace, e.Name.LocalName, false);
            if (type == typeof(DataTemplate))
            {
                // Built again from the XML for each item, in its own name scope, seeing the resources in scope here.
                var content = e.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains("."));
                var parents = _parents.ToList();
                return new DataTemplate(() => new XamlLoader(_root, _file, parents.ToList(), this).CreateScoped(content));
            }
            var text = e.HasElements ? "" : e.Value.Trim();
            if (text.Length > 0 && ContentMember(type, e) == null)
            {
                return Convert(text, type, null, e);
            }
            var used = new HashSet<string>();
            var obj = New(type, e, used);
            Fill(obj, e, used);
            // ProvideValue gets a null service provider here. Xamarin.Forms passes one that offers
            // the target object and property, a type resolver and the name scope, so an extension
            // that asks for those services finds none in this stub.
            return obj is IMarkupExtension extension ? extension.ProvideValue(null) : obj;
        }

        private object CreateScoped(XElement e)
        {
            var obj = e == null ? null : Create(e);
            if (obj != null && !NameScopeExtensions.Scopes.TryGetValue(obj, out _))
            {
                NameScopeExtensions.Scopes.Add(obj, _names);
            }
            return obj;
        }

        // Parameterless constructor, else one whose parameters are all given as attributes (Style/DataTrigger TargetType).
        private object New(Type type, XElement e, HashSet<string> used)
        {
            if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            foreach (var ctor in type.GetConstructors())
            {
                var parameters = ctor.GetParameters();
                var attributes = parameters.Select(p => e.Attributes().FirstOrDefault(a => a.Name.Namespace == XNamespace.None
                    && string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                if (attributes.All(a => a != null))
                {
                    used.UnionWith(attributes.Select(a => a.Name.LocalName));
                    return ctor.Invoke(parameters.Select((p, i) => Convert(Value(attributes[i].Value, e), p.ParameterType, p, e)).ToArray());
                }
            }
            throw new InvalidOperationException($"{type} has no constructor the XAML can call");
        }

        private void Fill(object obj, XElement e, HashSet<string> used)
        {
            _parents.Add(obj);
            var name = (string)e.Attribute(XName.Get("Name", XUri));
            if (name != null)
            {
                _names[name] = obj;
                // VisualStateGroup/VisualState take their Name from x:Name (RuntimeNameProperty in Xamarin.Forms).
                var nameProperty = obj is Element ? null : obj.GetType().GetProperty("Name");
                if (nameProperty?.PropertyType == typeof(string) && nameProperty.CanWrite)
                {
                    nameProperty.SetValue(obj, name);
                }
            }
            Member content;
            if (obj is Setter setter)
            {
                // Property is resolved against the enclosing Style/Trigger TargetType; Value converts to that property's type.
                var target = ResolveMember(TargetTypeInScope(), (string)e.Attribute("Property"), e.GetDefaultNamespace(), e);
                setter.Property = target.Bp ?? throw new InvalidOperationException($"{target.Name} is not a bindable property");
                content = new Member { Name = "Value", Prop = typeof(Setter).GetProperty("Value"), Type = target.Type, Attrs = target.Attrs };
                used.Add("Property");
                var value = e.Attribute("Value");
                if (value != null)
                {
                    used.Add("Value");
                    Try(value, () => Set(obj, content, Value(value.Value, e), e));
                }
            }
            else
            {
                content = ContentMember(obj.GetType(), e);
            }
            foreach (var a in e.Attributes())
            {
                var local = a.Name.LocalName;
                var ns = a.Name.Namespace;
                if (a.IsNamespaceDeclaration || ns == XNamespace.None && used.Contains(local) || ns != XNamespace.None && !local.Contains("."))
                {
                    continue; // x:Name/x:Key/x:Class/x:DataType, d:, mc: and constructor arguments
                }
                Try(a, () => SetMember(obj, ns == XNamespace.None ? e.GetDefaultNamespace() : ns, local, a.Value, e));
            }
            var contentCount = e.Elements().Count(c => !c.Name.LocalName.Contains("."));
            foreach (var c in e.Elements())
            {
                if (c.Name.LocalName.Contains("."))
                {
                    // Property element: <Grid.RowDefinitions>, <views:HasBackNotificationPage.Resources>, attached owner types.
                    Try(c, () =>
                    {
                        var member = ResolveMember(obj.GetType(), c.Name.LocalName, c.Name.Namespace, c);
                        var count = c.Elements().Count();
                        foreach (var child in c.Elements())
                        {
                            Try(child, () => Add(obj, member, Create(child), child, count == 1));
                        }
                    });
                }
                else
                {
                    Try(c, () => Add(obj, content, Create(c), c, contentCount == 1));
                }
            }
            var text = e.HasElements ? "" : e.Value.Trim();
            if (text.Length > 0)
            {
                Try(e, () => Set(obj, content, text, e));
            }
            _parents.RemoveAt(_parents.Count - 1);
        }

        // A single child that fits the property is assigned; otherwise each child is added to the property's collection
        // (or to the object itself when it is a collection without a content property, e.g. VisualStateGroupList).
        private void Add(object obj, Member m, object value, XElement child, bool single)
        {
            if (value == Unset)
            {
                return;
            }
            if (m != null && single && (value == null || m.Type.IsInstanceOfType(value)))
            {
                Set(obj, m, value, child);
                return;
            }
            var collection = obj;
            if (m != null)
            {
                collection = m.Prop != null ? m.Prop.GetValue(obj) : ((BindableObject)obj).GetValue(m.Bp);
                if (collection == null)
                {
                    collection = Activator.CreateInstance(m.Type);
                    Set(obj, m, collection, child);
                }
            }
            var key = (string)child.Attribute(XName.Get("Key", XUri));
            if (collection is ResourceDictionary resources)
            {
                if (key != null)
                {
                    resources.Add(key, value);
                }
                else
                {
                    resources.Add(value as Style ?? throw new InvalidOperationException("resource without x:Key"));
                }
            }
            else if (collection is IList list)
            {
                list.Add(value);
            }
            else
            {
                var add = collection.GetType().GetMethods().FirstOrDefault(mi => mi.Name == "Add" && mi.GetParameters().Length == 1
                    && mi.GetParameters()[0].ParameterType.IsInstanceOfType(value));
                if (add == null)
                {
                    throw new InvalidOperationException($"{obj.GetType().Name} takes no content {value?.GetType().Name}");
                }
                add.Invoke(collection, new[] { value });
            }
        }

        private void SetMember(object obj, XNamespace ns, string name, string raw, XElement e)
        {
            var m = ResolveMember(obj.GetType(), name, ns, e);
            if (m.Event == null)
            {
                Set(obj, m, Value(raw, e), e);
                return;
            }
            // Event handler named in XAML: a method of the x:Class object, any accessibility.
            MethodInfo handler = null;
            for (var t = _root.GetType(); t != null && handler == null; t = t.BaseType)
            {
                handler = t.GetMethod(raw, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            }
            if (handler == null)
            {
                throw new InvalidOperationException($"no method {raw} on {_root.GetType()}");
            }
            m.Event.AddEventHandler(obj, Delegate.CreateDelegate(m.Event.EventHandlerType, _root, handler));
        }

        private void Set(object obj, Member m, object value, XElement e)
        {
            if (value == Unset)
            {
                return;
            }
            if (m == null)
            {
                throw new InvalidOperationException($"{obj.GetType().Name} has no content property");
            }
            if (value is DynamicResourceKey dynamic)
            {
                ((Element)obj).SetDynamicResource(m.Bp, dynamic.Key);
                return;
            }
            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(m.Type))
            {
                ((BindableObject)obj).SetBinding(m.Bp ?? throw new InvalidOperationException($"{m.Name} is not bindable"), binding);
                return;
            }
            value = Convert(value, m.Type, m.Attrs, e);
            if (m.Bp != null && obj is BindableObject bindable)
            {
                bindable.SetValue(m.Bp, value);
            }
            else if (m.StaticSetter != null)
            {
                m.StaticSetter.Invoke(null, new[] { obj, value });
            }
            else
            {
                m.Prop.SetValue(obj, value);
            }
        }

        // "Name", "Owner.Name" or "prefix:Owner.Name". Owner not in the object's type hierarchy means an attached property.
        private static Member ResolveMember(Type type, string name, XNamespace ns, XElement e)
        {
            var colon = name.IndexOf(':');
            if (colon > 0)
            {
                ns = e.GetNamespaceOfPrefix(name.Substring(0, colon));
                name = name.Substring(colon + 1);
            }
            var dot = name.LastIndexOf('.');
            var attached = false;
            if (dot > 0)
            {
                var owner = ResolveType(ns, name.Substring(0, dot), false, false);
                name = name.Substring(dot + 1);
                if (owner != null && !owner.IsAssignableFrom(type))
                {
                    type = owner;
                    attached = true;
                }
            }
            var m = new Member { Name = name, Bp = Find(type, t => t.GetField(name + "Property", StaticMembers))?.GetValue(null) as BindableProperty };
            if (attached)
            {
                var getter = Find(type, t => t.GetMethod("Get" + name, StaticMembers));
                m.StaticSetter = Find(type, t => t.GetMethod("Set" + name, StaticMembers));
                m.Attrs = getter;
                m.Type = m.Bp?.ReturnType ?? getter?.ReturnType;
            }
            else
            {
                m.Prop = Find(type, t => t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly));
                m.Event = type.GetEvent(name);
                m.Attrs = m.Prop;
                m.Type = m.Prop?.PropertyType ?? m.Bp?.ReturnType;
            }
            if (m.Type == null && m.Event == null)
            {
                throw new InvalidOperationException($"{type.Name} has no property {name}");
            }
            return m;
        }

        private static T Find<T>(Type type, Func<Type, T> find)
            where T : class
        {
            for (; type != null; type = type.BaseType)
            {
                var found = find(type);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static Member ContentMember(Type type, XElement e)
        {
            var name = type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
            return name == null ? null : ResolveMember(type, name, e.GetDefaultNamespace(), e);
        }

        private Type TargetTypeInScope()
        {
            for (var i = _parents.Count - 1; i >= 0; i--)
            {
                if (_parents[i].GetType().GetProperty("TargetType")?.GetValue(_parents[i]) is Type type)
                {
                    return type;
                }
            }
            throw new InvalidOperationException("Setter outside a Style or Trigger");
        }

        // String to the target type: Type by XAML name, [TypeConverter] on the property or the type, enum, primitives, Nullable.
        private object Convert(object value, Type type, ICustomAttributeProvider attrs, XElement e)
        {
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            if (!(value is string s) || type == typeof(object) || type == typeof(string))
            {
                return value == null && type.IsValueType && plain == type ? Activator.CreateInstance(type) : value;
            }
            if (plain == typeof(Type))
            {
                var colon = s.IndexOf(':');
                return ResolveType(colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(s.Substring(0, colon)), s.Substring(colon + 1), false);
            }
            var converter = (TypeConverterAttribute)attrs?.GetCustomAttributes(typeof(TypeConverterAttribute), true).FirstOrDefault()
                ?? plain.GetCustomAttribute<TypeConverterAttribute>(true);
            if (converter != null)
            {
                return ((TypeConverter)Activator.CreateInstance(Type.GetType(converter.ConverterTypeName, true))).ConvertFromInvariantString(s);
            }
            return plain.IsEnum ? Enum.Parse(plain, s, true) : System.Convert.ChangeType(s, plain, CultureInfo.InvariantCulture);
        }

        private object Value(string raw, XElement e)
        {
            if (!raw.StartsWith("{"))
            {
                return raw;
            }
            return raw.StartsWith("{}") ? raw.Substring(2) : Markup(raw.Trim(), e);
        }

        // {Name positional, Key=value, Key={Nested ...}, Key='quoted, {0}'}
        private object Markup(string s, XElement e)
        {
            var i = 1;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}')
            {
                i++;
            }
            var name = s.Substring(1, i - 1);
            var args = new List<KeyValuePair<string, object>>();
            while (i < s.Length && s[i] != '}')
            {
                var token = ReadArgument(s, ref i, out var quoted);
                if (i < s.Length && s[i] == '=')
                {
                    i++;
                    var value = ReadArgument(s, ref i, out quoted);
                    args.Add(new KeyValuePair<string, object>(token, quoted ? value : Value(value, e)));
                }
                else if (token.Length > 0 || quoted)
                {
                    args.Add(new KeyValuePair<string, object>(null, quoted ? token : Value(token, e)));
                }
                if (i < s.Length && s[i] == ',')
                {
                    i++;
                }
            }
            var colon = name.IndexOf(':');
            var ns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(name.Substring(0, colon));
            var local = name.Substring(colon + 1);
            var first = args.Count > 0 ? args[0].Value : null;
            if (ns == XUri && local == "Null")
            {
                return null;
            }
            if (ns == XUri && local == "Reference")
            {
                for (var scope = this; scope != null; scope = scope._outer)
                {
                    if (scope._names.TryGetValue((string)first, out var found))
                    {
                        return found;
                    }
                }
                throw new InvalidOperationException($"x:Reference {first} not found");
            }
            if (local == "StaticResource")
            {
                // Xamarin.Forms throws a XamlParseException when neither the dictionaries in scope
                // nor the application hold the key, rather than skipping the assignment.
                return FindResource((string)first);
            }
            if (local == "DynamicResource")
            {
                return new DynamicResourceKey { Key = (string)first };
            }
            // Any other extension class (XxxExtension or Xxx); Binding takes its positional argument as Path.
            var type = ResolveType(ns, local, true);
            var obj = Activator.CreateInstance(type);
            foreach (var arg in args)
            {
                Set(obj, ResolveMember(type, arg.Key ?? type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name ?? "Path", e.GetDefaultNamespace(), e), arg.Value, e);
            }
            // As in Create, the extension gets no service provider, unlike in Xamarin.Forms.
            return obj is IMarkupExtension extension ? extension.ProvideValue(null) : obj;
        }

        // One argument: up to ',', '=' or the closing '}' outside nested braces; quotes delimit literal text.
        private static string ReadArgument(string s, ref int i, out bool quoted)
        {
            var text = new StringBuilder();
            var depth = 0;
            quoted = false;
            for (; i < s.Length; i++)
            {
                var c = s[i];
                if (depth == 0 && (c == '\'' || c == '"'))
                {
                    quoted = true;
                    text.Clear();
                    for (i++; i < s.Length && s[i] != c; i++)
                    {
                        text.Append(s[i] == '\\' ? s[++i] : s[i]);
                    }
                    while (i + 1 < s.Length && char.IsWhiteSpace(s[i + 1]))
                    {
                        i++;
                    }
                    continue;
                }
                if (depth == 0 && (c == ',' || c == '=' || c == '}'))
                {
                    break;
                }
                depth += c == '{' ? 1 : c == '}' ? -1 : 0;
                text.Append(c);
            }
            return quoted ? text.ToString() : text.ToString().Trim();
        }

        // The innermost resource dictionary in scope that holds the key (including ones still being built), then the app's.
        private object FindResource(string key)
        {
            for (var i = _parents.Count - 1; i >= 0; i--)
            {
                var p = _parents[i];
                var resources = p as ResourceDictionary ?? (p as VisualElement)?.Resources ?? (p as Application)?.Resources;
                if (resources != null && resources.TryGetValue(key, out var value))
                {
                    return value;
                }
            }
            var app = Application.Current?.Resources;
            return app != null && app.TryGetValue(key, out var found) ? found : Unset;
        }

        // Element name with its XML namespace: the forms URI, other XmlnsDefinition URIs, or clr-namespace:Ns[;assembly=...].
        private static Type ResolveType(XNamespace ns, string name, bool markup, bool required = true)
        {
            var uri = ns.NamespaceName;
            var key = uri + "|" + name + "|" + markup;
            Type type;
            lock (_types)
            {
                _types.TryGetValue(key, out type);
            }
            if (type == null)
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                var namespaces = uri.StartsWith("clr-namespace:")
                    ? new List<string> { uri.Substring(14).Split(';')[0] }
                    : assemblies.SelectMany(XmlnsDefinitions).Where(d => d.XmlNamespace == uri).Select(d => d.ClrNamespace).ToList();
                if (uri == FormsUri)
                {
                    namespaces.AddRange(new[] { "Xamarin.Forms", "Xamarin.Forms.Xaml" });
                }
                type = (from suffix in markup ? new[] { "Extension", "" } : new[] { "" }
                        from n in namespaces
                        from a in assemblies
                        let t = a.GetType(n + "." + name + suffix)
                        where t != null
                        select t).FirstOrDefault();
                if (type != null)
                {
                    lock (_types)
                    {
                        _types[key] = type;
                    }
                }
            }
            return type != null || !required ? type : throw new InvalidOperationException($"Type {name} not found in {uri}");
        }

        private static IEnumerable<XmlnsDefinitionAttribute> XmlnsDefinitions(Assembly assembly)
        {
            try
            {
                return assembly.GetCustomAttributes<XmlnsDefinitionAttribute>();
            }
            catch (Exception)
            {
                return Enumerable.Empty<XmlnsDefinitionAttribute>();
            }
        }

        private void Try(XObject node, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                var inner = ex is TargetInvocationException ? ex.InnerException : ex;
                var info = (IXmlLineInfo)node;
                throw new XamlParseException($"{_file}({info.LineNumber},{info.LinePosition}): {inner.Message}", inner);
            }
        }

        private sealed class Member
        {
            public string Name;
            public BindableProperty Bp;
            public PropertyInfo Prop;
            public MethodInfo StaticSetter;
            public EventInfo Event;
            public Type Type;
            public ICustomAttributeProvider Attrs;
        }

        private sealed class DynamicResourceKey
        {
            public string Key;
        }
    }
}
