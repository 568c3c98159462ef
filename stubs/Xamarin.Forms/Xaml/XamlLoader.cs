// Stand-in for Xamarin.Forms.Xaml's runtime XAML loader (Extensions.LoadFromXaml and XamlLoader):
// reads the embedded .xaml of a class and builds its object tree onto the existing root object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public static partial class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }

        // What the generated InitializeComponent fills its x:Name fields with (no extension method:
        // Xamarin.Forms has its own FindByName<T>).
        public static T FindByName<T>(object root, string name)
        {
            return (T)XamlLoader.ScopeOf(root).FindByName(name);
        }
    }

    sealed class XamlLoader
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";

        static readonly Dictionary<Type, XElement> s_documents = new Dictionary<Type, XElement>();
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, INameScope> s_scopes = new System.Runtime.CompilerServices.ConditionalWeakTable<object, INameScope>();

        readonly object _root;
        readonly Assembly _assembly;
        // the objects enclosing the node being built, nearest last (StaticResource lookup, TargetType of setters)
        readonly List<object> _parents;
        // the name scopes, innermost last (x:Name, x:Reference)
        readonly List<INameScope> _scopes;

        XamlLoader(object root, Assembly assembly, List<object> parents, List<INameScope> scopes)
        {
            _root = root;
            _assembly = assembly;
            _parents = parents;
            _scopes = scopes;
        }

        public static void Load(object root, Type callingType)
        {
            var xaml = FindXaml(callingType);
            var scope = new NameScope();
            s_scopes.AddOrUpdate(root, scope);
            if (root is BindableObject)
                NameScope.SetNameScope((BindableObject)root, scope);
            var loader = new XamlLoader(root, callingType.Assembly, new List<object>(), new List<INameScope> { scope });
            try
            {
                loader.Fill(root, xaml);
            }
            catch (XamlParseException ex) when (ex.XamlClass == null)
            {
                ex.XamlClass = callingType.FullName;
                throw;
            }
        }

        public static INameScope ScopeOf(object root)
        {
            INameScope scope;
            s_scopes.TryGetValue(root, out scope);
            return scope;
        }

        static XElement FindXaml(Type callingType)
        {
            lock (s_documents)
            {
                XElement found;
                if (s_documents.TryGetValue(callingType, out found))
                    return found;
                var assembly = callingType.Assembly;
                foreach (var resource in assembly.GetManifestResourceNames())
                {
                    if (!resource.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                        continue;
                    string text;
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
                        text = reader.ReadToEnd();
                    if (!text.Contains("\"" + callingType.FullName + "\""))
                        continue;
                    var doc = XDocument.Parse(text, LoadOptions.SetLineInfo);
                    if ((string)doc.Root.Attribute(XName.Get("Class", XNs)) != callingType.FullName)
                        continue;
                    s_documents[callingType] = doc.Root;
                    return doc.Root;
                }
                throw new XamlParseException("No embedded XAML found for " + callingType.FullName, null);
            }
        }

        // ---------- elements

        // Builds the value of a (non-root) element.
        object Build(XElement e, Type targetType)
        {
            var ns = e.Name.NamespaceName;
            var name = e.Name.LocalName;
            if (ns == XNs)
                return BuildX(e);
            if (ns == FormsNs && (name == "OnPlatform" || name == "OnIdiom"))
                return BuildOn(e, targetType);
            if (ns == FormsNs && (name == "DataTemplate" || name == "ControlTemplate"))
                return BuildTemplate(e);

            var type = ResolveType(e.Name, e);
            object obj = Create(type, e);
            if (obj is IMarkupExtension)
            {
                Fill(obj, e);
                return ((IMarkupExtension)obj).ProvideValue(new ServiceProvider(_parents.LastOrDefault(), null, _root));
            }
            if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value) && type.IsValueType)
                return FromString(e.Value.Trim(), type, null, e);
            Fill(obj, e);
            return obj;
        }

        object Create(Type type, XElement e)
        {
            var args = e.Element(XName.Get("Arguments", XNs));
            if (args != null)
            {
                var values = args.Elements().Select(a => Build(a, null)).ToArray();
                foreach (var ctor in type.GetConstructors())
                {
                    var ps = ctor.GetParameters();
                    if (ps.Length != values.Length)
                        continue;
                    try
                    {
                        return ctor.Invoke(ps.Select((p, i) => ConvertValue(values[i], p.ParameterType, p.Name, e)).ToArray());
                    }
                    catch (XamlParseException)
                    {
                    }
                }
                throw new XamlParseException("No constructor of " + type.Name + " takes these x:Arguments", e);
            }
            var targetType = e.Attribute("TargetType");
            if (targetType != null && type.GetConstructor(Type.EmptyTypes) == null && type.GetConstructor(new[] { typeof(Type) }) != null)
            {
                var target = ConvertValue(ValueOf(targetType.Value, e, null), typeof(Type), "TargetType", targetType);
                return Invoke(() => Activator.CreateInstance(type, target));
            }
            if (type.IsAbstract || (!type.IsValueType && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null))
                throw new XamlParseException("Can not create an instance of " + type.FullName, e);
            return Invoke(() => Activator.CreateInstance(type, true));
        }

        // x:String, x:Double ..., x:Array, x:Static, x:Type, x:Reference, x:Null as elements
        object BuildX(XElement e)
        {
            switch (e.Name.LocalName)
            {
            case "Array":
                {
                    var itemType = (Type)AttributeValue(e, "Type", typeof(Type));
                    var items = e.Elements().Select(c => ConvertValue(Build(c, itemType), itemType, null, c)).ToList();
                    var array = Array.CreateInstance(itemType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        array.SetValue(items[i], i);
                    return array;
                }
            case "Static":
                return ProvideStatic((string)AttributeValue(e, "Member", typeof(string)), e);
            case "Type":
                return ResolveTypeName((string)AttributeValue(e, "TypeName", typeof(string)), e);
            case "Reference":
                return ProvideReference((string)AttributeValue(e, "Name", typeof(string)), e);
            case "Null":
                return null;
            }
            var type = XType(e.Name.LocalName, e);
            var text = e.Value.Trim();
            if (type == typeof(object))
                return new object();
            if (type == typeof(string))
                return e.Value;
            return FromString(text, type, null, e);
        }

        object AttributeValue(XElement e, string name, Type type)
        {
            var a = e.Attribute(name);
            if (a == null)
                throw new XamlParseException("Missing " + name + " on " + e.Name.LocalName, e);
            return ConvertValue(ValueOf(a.Value, e, null), type, name, e);
        }

        // OnPlatform / OnIdiom: the Android / Phone value (else Default)
        object BuildOn(XElement e, Type targetType)
        {
            var typeArgs = e.Attribute(XName.Get("TypeArguments", XNs));
            if (typeArgs != null)
                targetType = ResolveTypeName(typeArgs.Value, e);
            bool platform = e.Name.LocalName == "OnPlatform";
            // This stub always picks the Android value for OnPlatform and the Phone value for
            // OnIdiom, falling back to Default, whatever device it runs on; Xamarin.Forms instead
            // picks the value matching the running platform (Device.RuntimePlatform) and the
            // device idiom (Device.Idiom).
            string wanted = platform ? "Android" : "Phone";
            var known = platform ? new[] { "Default", "iOS", "Android", "UWP", "WinPhone", "macOS", "GTK", "Tizen", "WPF" } : new[] { "Default", "Phone", "Tablet", "Desktop", "TV", "Watch" };
            object value = null;
            bool set = false;
            foreach (var a in e.Attributes())
            {
                if (a.IsNamespaceDeclaration || a.Name.Namespace == XNs)
                    continue;
                var n = a.Name.LocalName;
                if (!known.Contains(n))
                    throw new XamlParseException("No property " + n + " on " + e.Name.LocalName, a);
                if (n == wanted)
                {
                    value = ValueOf(a.Value, e, null);
                    set = true;
                }
                else if (n == "Default" && !set)
                    value = ValueOf(a.Value, e, null);
            }
            foreach (var c in e.Elements())
            {
                if (c.Name.LocalName == e.Name.LocalName + ".Default")
                {
                    if (!set)
                        value = BuildPropertyValue(c, targetType);
                    continue;
                }
                if (c.Name.LocalName == e.Name.LocalName + "." + wanted)
                {
                    value = BuildPropertyValue(c, targetType);
                    set = true;
                    continue;
                }
                if (c.Name.LocalName != "On" || c.Name.NamespaceName != FormsNs)
                    throw new XamlParseException("Unexpected " + c.Name.LocalName + " in " + e.Name.LocalName, c);
                var platforms = ((string)c.Attribute("Platform") ?? "").Split(',').Select(p => p.Trim());
                if (!platforms.Contains(wanted))
                    continue;
                var v = c.Attribute("Value");
                value = v != null ? ValueOf(v.Value, c, null) : BuildPropertyValue(c.Elements().Single(), targetType);
                set = true;
            }
            return targetType != null ? ConvertValue(value, targetType, null, e) : value;
        }

        object BuildPropertyValue(XElement propertyElement, Type targetType)
        {
            var children = propertyElement.Elements().ToList();
            if (children.Count == 0)
                return propertyElement.Value.Trim();
            return Build(children.Single(), targetType);
        }

        // DataTemplate / ControlTemplate: a factory that builds a fresh tree, with its own name scope, on each CreateContent()
        object BuildTemplate(XElement e)
        {
            var content = e.Elements().Where(c => !c.Name.LocalName.Contains(".")).ToList();
            if (content.Count != 1)
                throw new XamlParseException(e.Name.LocalName + " needs exactly one element", e);
            var node = content[0];
            var parents = new List<object>(_parents);
            var scopes = new List<INameScope>(_scopes);
            Func<object> factory = () => {
                var scope = new NameScope();
                var loader = new XamlLoader(_root, _assembly, new List<object>(parents), new List<INameScope>(scopes) { scope });
                object result;
                try
                {
                    result = loader.Build(node, null);
                }
                catch (XamlParseException ex) when (ex.XamlClass == null)
                {
                    ex.XamlClass = _root.GetType().FullName;
                    throw;
                }
                if (result is BindableObject)
                    NameScope.SetNameScope((BindableObject)result, scope);
                return result;
            };
            object template;
            if (e.Name.LocalName == "DataTemplate")
                template = new DataTemplate(factory);
            else
                template = new ControlTemplate(factory);
            foreach (var a in e.Attributes())
                if (!a.IsNamespaceDeclaration && a.Name.Namespace != XNs)
                    SetMember(template, a.Name, a.Value, a);
            return template;
        }

        // Applies the attributes, property elements and content of e to obj.
        void Fill(object obj, XElement e)
        {
            _parents.Add(obj);
            try
            {
                foreach (var a in e.Attributes())
                {
                    if (a.IsNamespaceDeclaration)
                        continue;
                    if (a.Name.Namespace == XNs)
                    {
                        switch (a.Name.LocalName)
                        {
                        case "Name":
                            _scopes[_scopes.Count - 1].RegisterName(a.Value, obj);
                            if (obj is Element && ((Element)obj).StyleId == null)
                                ((Element)obj).StyleId = a.Value;
                            break;
                        case "Key":
                        case "Class":
                        case "TypeArguments":
                        case "FieldModifier":
                        case "ClassModifier":
                            break;
                        // Any other x: attribute throws here, including x:DataType, which
                        // Xamarin.Forms accepts for compiled bindings.
                        default:
                            throw new XamlParseException("Unknown attribute x:" + a.Name.LocalName, a);
                        }
                    }
                }
                var children = e.Elements().Where(c => c.Name.Namespace != XNs || c.Name.LocalName != "Arguments").ToList();
                // resources first, so that the element's own attributes can use them
                foreach (var c in children.Where(c => IsPropertyElement(c) && c.Name.LocalName.EndsWith(".Resources")))
                    SetPropertyElement(obj, c);
                // Style and Property before the values they rule (local values win over the style's)
                var attributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != XNs && !(a.Name.LocalName == "TargetType" && IsTargetTypeCtor(obj)))
                    .OrderBy(a => a.Name.LocalName == "Style" || a.Name.LocalName == "Property" ? 0 : 1).ToList();
                foreach (var a in attributes)
                    SetMember(obj, a.Name, a.Value, a);

                var content = new List<XElement>();
                foreach (var c in children)
                {
                    if (IsPropertyElement(c))
                    {
                        if (!c.Name.LocalName.EndsWith(".Resources"))
                            SetPropertyElement(obj, c);
                    }
                    else
                        content.Add(c);
                }
                if (content.Count > 0)
                    SetContent(obj, e, content);
                else if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value))
                {
                    var cp = ContentPropertyName(obj.GetType());
                    if (cp == null)
                        throw new XamlParseException("No content property on " + obj.GetType().Name + " for the text " + e.Value.Trim(), e);
                    SetMember(obj, XName.Get(cp, e.Name.NamespaceName), e.Value.Trim(), e);
                }
            }
            finally
            {
                _parents.RemoveAt(_parents.Count - 1);
            }
        }

        static bool IsTargetTypeCtor(object obj)
        {
            var type = obj.GetType();
            return type.GetConstructor(Type.EmptyTypes) == null && type.GetConstructor(new[] { typeof(Type) }) != null;
        }

        static bool IsPropertyElement(XElement c)
        {
            return c.Name.LocalName.Contains(".");
        }

        void SetContent(object obj, XElement e, List<XElement> content)
        {
            if (obj is ResourceDictionary)
            {
                foreach (var c in content)
                    AddResource((ResourceDictionary)obj, c);
                return;
            }
            var cp = ContentPropertyName(obj.GetType());
            if (cp == null)
            {
                // a collection element: its children are its items
                foreach (var c in content)
                    if (!AddToCollection(obj, Build(c, null)))
                        throw new XamlParseException("No content property on " + obj.GetType().Name, c);
                return;
            }
            SetPropertyValues(obj, cp, content, e);
        }

        // <Type.Property> children
        void SetPropertyElement(object obj, XElement c)
        {
            var local = c.Name.LocalName;
            int dot = local.IndexOf('.');
            var ownerType = ResolveType(XName.Get(local.Substring(0, dot), c.Name.NamespaceName), c);
            var member = local.Substring(dot + 1);
            if (!ownerType.IsInstanceOfType(obj))
            {
                // attached property as element
                var bp = FindBindableProperty(ownerType, member);
                if (bp == null)
                    throw new XamlParseException("No attached property " + local, c);
                SetBindable(obj, bp, BuildPropertyValue(c, bp.ReturnType), c);
                return;
            }
            SetPropertyValues(obj, member, c.Elements().ToList(), c);
        }

        // sets the property from child elements: one value, or items added to the property's collection
        void SetPropertyValues(object obj, string member, List<XElement> children, XElement e)
        {
            var type = obj.GetType();
            var prop = FindProperty(type, member);
            var bp = FindBindableProperty(type, member);
            if (prop == null && bp == null)
                throw new XamlParseException("No property " + member + " on " + type.Name, e);
            var propertyType = prop != null ? prop.PropertyType : bp.ReturnType;
            if (children.Count == 0)
            {
                SetMember(obj, XName.Get(member, e.Name.NamespaceName), e.Value.Trim(), e);
                return;
            }

            if (typeof(ResourceDictionary).IsAssignableFrom(propertyType))
            {
                if (children.Count == 1 && children[0].Name.LocalName == "ResourceDictionary" && children[0].Name.NamespaceName == FormsNs && children[0].Attribute(XName.Get("Key", XNs)) == null)
                {
                    var rd = GetValue(obj, prop, bp) as ResourceDictionary;
                    if (rd == null)
                    {
                        rd = new ResourceDictionary();
                        SetValue(obj, prop, bp, rd, e);
                    }
                    Fill(rd, children[0]);
                    return;
                }
                var existing = (ResourceDictionary)GetValue(obj, prop, bp);
                foreach (var c in children)
                    AddResource(existing, c);
                return;
            }

            bool writable = (prop != null && prop.GetSetMethod() != null) || bp != null;
            if (children.Count == 1 && writable)
            {
                var setterProperty = SetterProperty(obj, member);
                var value = Build(children[0], setterProperty != null ? setterProperty.ReturnType : propertyType);
                if (value == null || value is BindingBase || propertyType.IsInstanceOfType(value) || value is string || !(GetValue(obj, prop, bp) is IEnumerable))
                {
                    Apply(obj, member, value, children[0]);
                    return;
                }
                if (!AddToCollection(GetValue(obj, prop, bp), value))
                    throw new XamlParseException("Can not set " + member + " of " + type.Name + " to " + value.GetType().Name, children[0]);
                return;
            }
            var collection = GetValue(obj, prop, bp);
            if (collection == null)
                throw new XamlParseException(member + " of " + type.Name + " takes one value", e);
            foreach (var c in children)
            {
                var value = Build(c, null);
                if (!AddToCollection(collection, value))
                    throw new XamlParseException("Can not add " + (value == null ? "null" : value.GetType().Name) + " to " + member + " of " + type.Name, c);
            }
        }

        void AddResource(ResourceDictionary rd, XElement c)
        {
            var value = Build(c, null);
            var key = (string)c.Attribute(XName.Get("Key", XNs));
            if (key != null)
            {
                rd.Add(key, value);
                return;
            }
            if (value is Style)
            {
                rd.Add((Style)value);
                return;
            }
            throw new XamlParseException("Resources need an x:Key", c);
        }

        static bool AddToCollection(object collection, object value)
        {
            if (collection == null)
                return false;
            if (collection is IList && !((IList)collection).IsFixedSize)
            {
                Invoke(() => ((IList)collection).Add(value));
                return true;
            }
            foreach (var i in collection.GetType().GetInterfaces())
            {
                if (!i.IsGenericType || i.GetGenericTypeDefinition() != typeof(ICollection<>))
                    continue;
                var itemType = i.GetGenericArguments()[0];
                if (value != null && !itemType.IsInstanceOfType(value))
                    continue;
                Invoke(() => i.GetMethod("Add").Invoke(collection, new[] { value }));
                return true;
            }
            var add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
            if (add == null)
                return false;
            Invoke(() => add.Invoke(collection, new[] { value }));
            return true;
        }

        // ---------- attributes

        void SetMember(object obj, XName name, string text, IXmlLineInfo line)
        {
            var local = name.LocalName;
            var type = obj.GetType();
            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                var nsName = name.NamespaceName == "" ? NamespaceOf(line) : name.NamespaceName;
                var ownerType = ResolveType(XName.Get(local.Substring(0, dot), nsName), line);
                var member = local.Substring(dot + 1);
                if (ownerType.IsInstanceOfType(obj) && (FindProperty(type, member) != null || type.GetEvent(member) != null))
                {
                    SetMember(obj, XName.Get(member), text, line);
                    return;
                }
                var bp = FindBindableProperty(ownerType, member);
                if (bp == null)
                    throw new XamlParseException("No attached property " + local + " found", line);
                var value = ValueOf(text, ElementOf(line), obj, bp);
                SetBindable(obj, bp, value, line);
                return;
            }

            var ev = type.GetEvent(local, BindingFlags.Instance | BindingFlags.Public);
            if (ev != null && !text.StartsWith("{"))
            {
                AddHandler(obj, ev, text, line);
                return;
            }
            var prop = FindProperty(type, local);
            var bindable = FindBindableProperty(type, local);
            if (prop == null && bindable == null)
                throw new XamlParseException("No property, bindable property, or event found for '" + local + "' on " + type.Name, line);
            var v = ValueOf(text, ElementOf(line), obj, (object)bindable ?? prop);
            Apply(obj, local, v, line);
        }

        string NamespaceOf(IXmlLineInfo line)
        {
            var e = ElementOf(line);
            return e != null ? e.GetDefaultNamespace().NamespaceName : FormsNs;
        }

        static XElement ElementOf(IXmlLineInfo line)
        {
            if (line is XElement)
                return (XElement)line;
            if (line is XAttribute)
                return ((XAttribute)line).Parent;
            return null;
        }

        // Setter.Value / Trigger.Value / Condition.Value take the type of their Property
        static BindableProperty SetterProperty(object obj, string member)
        {
            if (member != "Value")
                return null;
            var p = obj.GetType().GetProperty("Property", BindingFlags.Instance | BindingFlags.Public);
            if (p == null || p.PropertyType != typeof(BindableProperty))
                return null;
            return (BindableProperty)p.GetValue(obj);
        }

        void AddHandler(object obj, EventInfo ev, string handler, IXmlLineInfo line)
        {
            MethodInfo method = null;
            for (var t = _root.GetType(); t != null && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == handler);
            if (method == null)
                throw new XamlParseException("No method " + handler + " found on type " + _root.GetType().FullName, line);
            var del = Delegate.CreateDelegate(ev.EventHandlerType, method.IsStatic ? null : _root, method, false);
            if (del == null)
                throw new XamlParseException("Signature of " + handler + " does not match event " + ev.Name, line);
            ev.AddEventHandler(obj, del);
        }

        void Apply(object obj, string member, object value, IXmlLineInfo line)
        {
            var type = obj.GetType();
            var prop = FindProperty(type, member);
            var bp = FindBindableProperty(type, member);
            var setterProperty = SetterProperty(obj, member);
            if (value is BindingBase && setterProperty == null && (prop == null || !prop.PropertyType.IsInstanceOfType(value)))
            {
                if (bp == null || !(obj is BindableObject))
                    throw new XamlParseException("No bindable property " + member + " on " + type.Name + " for a binding", line);
                ((BindableObject)obj).SetBinding(bp, (BindingBase)value);
                return;
            }
            if (prop != null && prop.GetSetMethod() != null)
            {
                var v = setterProperty != null ? ConvertValue(value, setterProperty.ReturnType, setterProperty, line) : value;
                v = ConvertValue(v, prop.PropertyType, prop, line);
                Invoke(() => prop.SetValue(obj, v));
                return;
            }
            if (bp != null)
            {
                SetBindable(obj, bp, value, line);
                return;
            }
            throw new XamlParseException("Property " + member + " of " + type.Name + " can not be set", line);
        }

        void SetBindable(object obj, BindableProperty bp, object value, IXmlLineInfo line)
        {
            var bindable = obj as BindableObject;
            if (bindable == null)
                throw new XamlParseException(bp.PropertyName + " needs a bindable object, not " + obj.GetType().Name, line);
            if (value is BindingBase)
            {
                bindable.SetBinding(bp, (BindingBase)value);
                return;
            }
            var v = ConvertValue(value, bp.ReturnType, bp, line);
            Invoke(() => bindable.SetValue(bp, v));
        }

        static object GetValue(object obj, PropertyInfo prop, BindableProperty bp)
        {
            if (prop != null && prop.GetGetMethod() != null)
                return Invoke(() => prop.GetValue(obj));
            return ((BindableObject)obj).GetValue(bp);
        }

        void SetValue(object obj, PropertyInfo prop, BindableProperty bp, object value, IXmlLineInfo line)
        {
            if (prop != null && prop.GetSetMethod() != null)
                Invoke(() => prop.SetValue(obj, value));
            else
                SetBindable(obj, bp, value, line);
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0)
                    return p;
            }
            return null;
        }

        static BindableProperty FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null && typeof(BindableProperty).IsAssignableFrom(f.FieldType))
                    return (BindableProperty)f.GetValue(null);
            }
            return null;
        }

        // ---------- values and markup extensions

        // The value of attribute text: a markup extension's value, or the text itself (converted later)
        object ValueOf(string text, XElement e, object target, object targetProperty = null)
        {
            if (text.StartsWith("{}"))
                return text.Substring(2);
            if (text.StartsWith("{"))
                return ProvideMarkup(text, e, target, targetProperty);
            return text;
        }

        object ProvideMarkup(string text, XElement e, object target, object targetProperty)
        {
            var t = text.Trim();
            if (!t.EndsWith("}"))
                throw new XamlParseException("Markup extension not closed: " + text, e);
            t = t.Substring(1, t.Length - 2).Trim();
            int sp = 0;
            while (sp < t.Length && !char.IsWhiteSpace(t[sp]) && t[sp] != ',')
                sp++;
            var name = t.Substring(0, sp);
            var args = SplitArguments(t.Substring(sp), e);
            var positional = new List<string>();
            var named = new List<KeyValuePair<string, string>>();
            foreach (var arg in args)
            {
                int eq = IndexOfTopLevel(arg, '=');
                if (eq < 0)
                    positional.Add(arg.Trim());
                else
                    named.Add(new KeyValuePair<string, string>(arg.Substring(0, eq).Trim(), arg.Substring(eq + 1).Trim()));
            }

            string prefix = "";
            var local = name;
            int colon = name.IndexOf(':');
            if (colon >= 0)
            {
                prefix = name.Substring(0, colon);
                local = name.Substring(colon + 1);
            }
            var ns = prefix == "" ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(prefix);
            if (ns == null)
                throw new XamlParseException("Undeclared xmlns prefix " + prefix, e);

            if (ns.NamespaceName == XNs)
            {
                var arg = Single(positional, named, local == "Static" ? "Member" : local == "Type" ? "TypeName" : "Name", e);
                switch (local)
                {
                case "Static":
                    return ProvideStatic(arg, e);
                case "Type":
                    return ResolveTypeName(arg, e);
                case "Reference":
                    return ProvideReference(arg, e);
                case "Null":
                    return null;
                }
                throw new XamlParseException("Unknown markup extension x:" + local, e);
            }
            if (ns.NamespaceName == FormsNs)
            {
                switch (local)
                {
                case "StaticResource":
                    return ProvideStaticResource(Single(positional, named, "Key", e), e);
                case "Binding":
                    {
                        var binding = new Binding();
                        FillExtension(binding, "Path", positional, named, e);
                        return binding;
                    }
                }
            }
            var type = ResolveMarkupType(ns.NamespaceName, local, e);
            var ext = Create(type, e);
            var cp = ContentPropertyName(type) ?? SingleStringProperty(type);
            FillExtension(ext, cp, positional, named, e);
            var provider = new ServiceProvider(target, targetProperty, _root);
            return ((IMarkupExtension)ext).ProvideValue(provider);
        }

        void FillExtension(object ext, string contentProperty, List<string> positional, List<KeyValuePair<string, string>> named, XElement e)
        {
            if (positional.Count > 1 || (positional.Count == 1 && contentProperty == null))
                throw new XamlParseException("Too many positional arguments for " + ext.GetType().Name, e);
            var all = new List<KeyValuePair<string, string>>();
            if (positional.Count == 1)
                all.Add(new KeyValuePair<string, string>(contentProperty, positional[0]));
            all.AddRange(named);
            foreach (var kv in all)
            {
                var prop = FindProperty(ext.GetType(), kv.Key);
                if (prop == null || prop.GetSetMethod() == null)
                    throw new XamlParseException("No property " + kv.Key + " on " + ext.GetType().Name, e);
                var value = ArgumentValue(kv.Value, e, ext, prop);
                var v = ConvertValue(value, prop.PropertyType, prop, e);
                Invoke(() => prop.SetValue(ext, v));
            }
        }

        object ArgumentValue(string raw, XElement e, object target, object targetProperty)
        {
            if (raw.Length >= 2 && (raw[0] == '\'' || raw[0] == '"') && raw[raw.Length - 1] == raw[0])
                return raw.Substring(1, raw.Length - 2);
            if (raw.StartsWith("{"))
                return ValueOf(raw, e, target, targetProperty);
            return raw;
        }

        static string Single(List<string> positional, List<KeyValuePair<string, string>> named, string name, XElement e)
        {
            if (positional.Count == 1 && named.Count == 0)
                return Unquote(positional[0]);
            if (positional.Count == 0 && named.Count == 1 && named[0].Key == name)
                return Unquote(named[0].Value);
            throw new XamlParseException("Expected one argument " + name, e);
        }

        static string Unquote(string s)
        {
            if (s.Length >= 2 && (s[0] == '\'' || s[0] == '"') && s[s.Length - 1] == s[0])
                return s.Substring(1, s.Length - 2);
            return s;
        }

        static List<string> SplitArguments(string s, XElement e)
        {
            var result = new List<string>();
            int depth = 0, start = 0;
            char quote = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (quote != '\0')
                {
                    if (c == '\\')
                        i++;
                    else if (c == quote)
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
                    result.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
            }
            if (quote != '\0' || depth != 0)
                throw new XamlParseException("Unbalanced markup extension arguments: " + s, e);
            result.Add(s.Substring(start));
            return result.Where(a => a.Trim().Length > 0).ToList();
        }

        static int IndexOfTopLevel(string s, char what)
        {
            int depth = 0;
            char quote = '\0';
            for (int i = 0; i < s.Length; i++)
            {
                var c = s[i];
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
                else if (c == what && depth == 0)
                    return i;
            }
            return -1;
        }

        // the element's own resources, then those of the enclosing elements, then the application's
        object ProvideStaticResource(string key, XElement e)
        {
            for (int i = _parents.Count - 1; i >= 0; i--)
            {
                var rd = _parents[i] as ResourceDictionary ?? ResourcesOf(_parents[i]);
                object value;
                if (rd != null && rd.TryGetValue(key, out value))
                    return value;
            }
            if (Application.Current != null && Application.Current.Resources != null)
            {
                object value;
                if (Application.Current.Resources.TryGetValue(key, out value))
                    return value;
            }
            throw new XamlParseException("StaticResource not found for key " + key, e);
        }

        static ResourceDictionary ResourcesOf(object obj)
        {
            if (obj == null)
                return null;
            var p = FindProperty(obj.GetType(), "Resources");
            if (p == null || !typeof(ResourceDictionary).IsAssignableFrom(p.PropertyType))
                return null;
            return (ResourceDictionary)p.GetValue(obj);
        }

        object ProvideReference(string name, XElement e)
        {
            for (int i = _scopes.Count - 1; i >= 0; i--)
            {
                var found = _scopes[i].FindByName(name);
                if (found != null)
                    return found;
            }
            throw new XamlParseException("Can not find the object referenced by " + name, e);
        }

        object ProvideStatic(string member, XElement e)
        {
            int dot = member.LastIndexOf('.');
            if (dot < 0)
                throw new XamlParseException("x:Static needs Type.Member: " + member, e);
            var type = ResolveTypeName(member.Substring(0, dot), e);
            var name = member.Substring(dot + 1);
            var f = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (f != null)
                return f.GetValue(null);
            var p = type.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (p != null)
                return p.GetValue(null);
            throw new XamlParseException("No static member " + member, e);
        }

        // ---------- conversion

        // member: the PropertyInfo or BindableProperty set (its [TypeConverter] and name), or a name
        object ConvertValue(object value, Type type, object member, IXmlLineInfo line)
        {
            if (value == null || type == null || type == typeof(object) || type.IsInstanceOfType(value) || value is BindingBase)
                return value;
            if (value is string)
                return FromString((string)value, type, member, line);
            var u = Nullable.GetUnderlyingType(type) ?? type;
            if (value is IConvertible && (u.IsPrimitive || u == typeof(decimal)))
                return Convert.ChangeType(value, u, CultureInfo.InvariantCulture);
            var op = FindImplicit(value.GetType(), u);
            if (op != null)
                return op.Invoke(null, new[] { value });
            throw new XamlParseException("Can not assign " + value.GetType().Name + " to " + (member ?? "") + " of type " + type.Name, line);
        }

        static MethodInfo FindImplicit(Type from, Type to)
        {
            foreach (var t in new[] { to, from })
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public))
                    if ((m.Name == "op_Implicit") && m.ReturnType == to && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
                        return m;
            return null;
        }

        /// <summary>
        /// FontSize names map to these fixed numbers in this stub; Xamarin.Forms asks the running
        /// platform for a named size (Device.GetNamedSize), so its values differ by platform and by
        /// the control.
        /// </summary>
        static readonly Dictionary<string, double> s_namedSizes = new Dictionary<string, double> {
            { "Default", 14 }, { "Micro", 10 }, { "Small", 14 }, { "Medium", 17 }, { "Large", 22 },
            { "Body", 16 }, { "Header", 96 }, { "Title", 24 }, { "Subtitle", 16 }, { "Caption", 12 }
        };

        object FromString(string text, Type type, object member, IXmlLineInfo line)
        {
            var u = Nullable.GetUnderlyingType(type) ?? type;
            var s = text.Trim();
            // the property's or the type's own converter (FontSize, ImageSource, Color ...)
            var converter = ConverterOf(member) ?? ConverterOf(u);
            if (converter != null)
            {
                try
                {
                    return Invoke(() => converter.GetType().GetMethod("ConvertFromInvariantString", new[] { typeof(string) }).Invoke(converter, new object[] { s }));
                }
                catch (Exception)
                {
                }
            }
            try
            {
                if (u == typeof(string) || u == typeof(object))
                    return text;
                if (u.IsEnum)
                {
                    long bits = 0;
                    foreach (var part in s.Split(',', '|'))
                        bits |= Convert.ToInt64(Enum.Parse(u, part.Trim(), true));
                    return Enum.ToObject(u, bits);
                }
                if (u == typeof(bool))
                    return bool.Parse(s);
                if (u == typeof(double) && MemberName(member) == "FontSize" && s_namedSizes.ContainsKey(s))
                    return s_namedSizes[s];
                if (u.IsPrimitive || u == typeof(decimal))
                    return Convert.ChangeType(s, u, CultureInfo.InvariantCulture);
                if (u == typeof(Type))
                    return ResolveTypeName(s, ElementOf(line));
                if (u == typeof(TimeSpan))
                    return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
                if (u == typeof(DateTime))
                    return DateTime.Parse(s, CultureInfo.InvariantCulture);
                if (u == typeof(Uri))
                    return new Uri(s, UriKind.RelativeOrAbsolute);
                if (u == typeof(BindableProperty))
                    return ResolveBindableProperty(s, line);
            }
            catch (FormatException ex)
            {
                throw new XamlParseException("Can not convert \"" + text + "\" into " + u.Name, line, ex);
            }
            catch (ArgumentException ex)
            {
                throw new XamlParseException("Can not convert \"" + text + "\" into " + u.Name, line, ex);
            }
            catch (OverflowException ex)
            {
                throw new XamlParseException("Can not convert \"" + text + "\" into " + u.Name, line, ex);
            }

            // named values: Color.White, LayoutOptions.FillAndExpand, Keyboard.Numeric, GridLength.Auto ...
            var field = u.GetField(s, BindingFlags.Static | BindingFlags.Public);
            if (field != null && u.IsAssignableFrom(field.FieldType))
                return field.GetValue(null);
            var prop = u.GetProperty(s, BindingFlags.Static | BindingFlags.Public);
            if (prop != null && u.IsAssignableFrom(prop.PropertyType) && prop.GetIndexParameters().Length == 0)
                return prop.GetValue(null);

            // Color "#rrggbb"
            if (s.StartsWith("#"))
            {
                var fromHex = u.GetMethod("FromHex", BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(string) }, null);
                if (fromHex != null)
                    return fromHex.Invoke(null, new object[] { s });
            }
            // Thickness "1" "1,2" "1,2,3,4", Rectangle "x,y,w,h", GridLength "40"
            var parts = s.Split(',').Select(p => p.Trim()).ToArray();
            double d;
            if (parts.All(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out d)))
            {
                var numbers = parts.Select(p => (object)double.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
                var ctor = u.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == numbers.Length && c.GetParameters().All(p => p.ParameterType == typeof(double)));
                if (ctor != null)
                    return ctor.Invoke(numbers);
            }
            // GridLength "*" "2*"
            if (s.EndsWith("*"))
            {
                var n = s.Substring(0, s.Length - 1).Trim();
                if (n.Length == 0 || double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    var ctor = u.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 2 && c.GetParameters()[0].ParameterType == typeof(double) && c.GetParameters()[1].ParameterType.IsEnum);
                    if (ctor != null)
                        return ctor.Invoke(new[] { n.Length == 0 ? 1.0 : double.Parse(n, NumberStyles.Float, CultureInfo.InvariantCulture), Enum.Parse(ctor.GetParameters()[1].ParameterType, "Star") });
                }
            }
            // ImageSource from a file name
            var fromFile = u.GetMethod("FromFile", BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(string) }, null);
            if (fromFile != null && u.IsAssignableFrom(fromFile.ReturnType))
                return fromFile.Invoke(null, new object[] { s });
            var op = FindImplicit(typeof(string), u);
            if (op != null)
                return op.Invoke(null, new object[] { text });
            throw new XamlParseException("Can not convert \"" + text + "\" into " + u.Name + (member != null ? " for " + MemberName(member) : ""), line);
        }

        static string MemberName(object member)
        {
            if (member is MemberInfo)
                return ((MemberInfo)member).Name;
            if (member is BindableProperty)
                return ((BindableProperty)member).PropertyName;
            return (string)member;
        }

        // a [TypeConverter] (System.ComponentModel's or the stand-in's own) on a property, its bindable property's CLR property, or a type
        static object ConverterOf(object member)
        {
            if (member is BindableProperty)
            {
                var bp = (BindableProperty)member;
                member = bp.DeclaringType != null ? FindProperty(bp.DeclaringType, bp.PropertyName) : null;
            }
            var provider = member as MemberInfo;
            if (provider == null)
                return null;
            foreach (var a in provider.GetCustomAttributes(true))
            {
                if (a.GetType().Name != "TypeConverterAttribute")
                    continue;
                var typeProperty = a.GetType().GetProperty("ConverterType");
                var converterType = typeProperty != null ? (Type)typeProperty.GetValue(a) : null;
                if (converterType == null)
                {
                    var nameProperty = a.GetType().GetProperty("ConverterTypeName");
                    if (nameProperty != null)
                        converterType = Type.GetType((string)nameProperty.GetValue(a));
                }
                if (converterType != null && converterType.GetMethod("ConvertFromInvariantString", new[] { typeof(string) }) != null)
                    return Activator.CreateInstance(converterType);
            }
            return null;
        }

        // Setter/Trigger Property="FontSize" (of the enclosing TargetType) or "Grid.Row"
        BindableProperty ResolveBindableProperty(string s, IXmlLineInfo line)
        {
            Type owner = null;
            var name = s;
            int dot = s.LastIndexOf('.');
            if (dot > 0)
            {
                owner = ResolveTypeName(s.Substring(0, dot), ElementOf(line));
                name = s.Substring(dot + 1);
            }
            else
            {
                for (int i = _parents.Count - 1; i >= 0 && owner == null; i--)
                {
                    var p = _parents[i].GetType().GetProperty("TargetType", BindingFlags.Instance | BindingFlags.Public);
                    if (p != null && p.PropertyType == typeof(Type))
                        owner = (Type)p.GetValue(_parents[i]);
                }
                if (owner == null)
                    throw new XamlParseException("No TargetType for property " + s, line);
            }
            var bp = FindBindableProperty(owner, name);
            if (bp == null)
                throw new XamlParseException("No bindable property " + name + " on " + owner.Name, line);
            return bp;
        }

        // ---------- types

        static Type XType(string name, IXmlLineInfo line)
        {
            switch (name)
            {
            case "String": return typeof(string);
            case "Double": return typeof(double);
            case "Single": return typeof(float);
            case "Int32": return typeof(int);
            case "Int64": return typeof(long);
            case "Int16": return typeof(short);
            case "Byte": return typeof(byte);
            case "Boolean": return typeof(bool);
            case "Char": return typeof(char);
            case "Decimal": return typeof(decimal);
            case "TimeSpan": return typeof(TimeSpan);
            case "DateTime": return typeof(DateTime);
            case "Uri": return typeof(Uri);
            case "Object": return typeof(object);
            }
            throw new XamlParseException("Unknown type x:" + name, line);
        }

        // "Label", "local:Foo", "x:String"
        Type ResolveTypeName(string s, XElement e)
        {
            s = s.Trim();
            int colon = s.IndexOf(':');
            var prefix = colon < 0 ? "" : s.Substring(0, colon);
            var ns = prefix == "" ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(prefix);
            if (ns == null)
                throw new XamlParseException("Undeclared xmlns prefix " + prefix, e);
            return ResolveType(XName.Get(s.Substring(colon + 1), ns.NamespaceName), e);
        }

        Type ResolveType(XName name, IXmlLineInfo line)
        {
            var type = FindType(name.NamespaceName, name.LocalName, line);
            if (type == null)
                throw new XamlParseException("Type " + name.LocalName + " not found in xmlns " + name.NamespaceName, line);
            return type;
        }

        Type ResolveMarkupType(string ns, string name, IXmlLineInfo line)
        {
            var type = FindType(ns, name + "Extension", line) ?? FindType(ns, name, line);
            if (type == null || !typeof(IMarkupExtension).IsAssignableFrom(type))
                throw new XamlParseException("Markup extension " + name + " not found in xmlns " + ns, line);
            return type;
        }

        Type FindType(string ns, string name, IXmlLineInfo line)
        {
            if (ns == XNs)
                return XType(name, line);
            // For the Forms xmlns, this stub only looks in the Xamarin.Forms CLR namespace of the
            // assembly holding BindableObject; Xamarin.Forms resolves this xmlns through its
            // XmlnsDefinition attributes, which can map it to more than one CLR namespace.
            if (ns == FormsNs)
                return typeof(BindableObject).Assembly.GetType("Xamarin.Forms." + name);
            if (!ns.StartsWith("clr-namespace:"))
                throw new XamlParseException("Unknown xmlns " + ns, line);
            string clrNs = null;
            Assembly assembly = _assembly;
            foreach (var part in ns.Split(';'))
            {
                if (part.StartsWith("clr-namespace:"))
                    clrNs = part.Substring("clr-namespace:".Length).Trim();
                else if (part.StartsWith("assembly="))
                {
                    var an = part.Substring("assembly=".Length).Trim();
                    if (an != _assembly.GetName().Name)
                        assembly = Assembly.Load(an);
                }
            }
            return assembly.GetType(clrNs + "." + name);
        }

        // [ContentProperty] of the type or its bases, else the names Xamarin.Forms gives its types
        static readonly Dictionary<string, string> s_contentProperties = new Dictionary<string, string> {
            { "ContentPage", "Content" }, { "ContentView", "Content" }, { "ScrollView", "Content" }, { "Frame", "Content" },
            { "ContentPresenter", "Content" }, { "Layout`1", "Children" }, { "Label", "Text" }, { "Span", "Text" },
            { "FormattedString", "Spans" }, { "Style", "Setters" }, { "Setter", "Value" }, { "TriggerBase", "Setters" },
            { "Trigger", "Setters" }, { "DataTrigger", "Setters" }, { "MultiTrigger", "Setters" }, { "ViewCell", "View" },
            { "TableView", "Root" }
        };

        static string ContentPropertyName(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var a in t.GetCustomAttributes(false))
                {
                    if (a.GetType().Name != "ContentPropertyAttribute")
                        continue;
                    var p = a.GetType().GetProperty("Name");
                    if (p != null)
                        return (string)p.GetValue(a);
                }
                string name;
                if (s_contentProperties.TryGetValue(t.Name, out name))
                    return name;
            }
            return null;
        }

        static string SingleStringProperty(Type type)
        {
            var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.PropertyType == typeof(string) && p.GetSetMethod() != null).ToList();
            return props.Count == 1 ? props[0].Name : null;
        }

        static object Invoke(Func<object> f)
        {
            try
            {
                return f();
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        static void Invoke(Action a)
        {
            Invoke(() => { a(); return null; });
        }

        sealed class ServiceProvider : IServiceProvider, IProvideValueTarget, IRootObjectProvider
        {
            public ServiceProvider(object target, object property, object root)
            {
                TargetObject = target;
                TargetProperty = property;
                RootObject = root;
            }

            public object TargetObject { get; private set; }
            public object TargetProperty { get; private set; }
            public object RootObject { get; private set; }

            /// <summary>
            /// This stub only answers for IProvideValueTarget and IRootObjectProvider and gives
            /// null for any other service; the Xamarin.Forms XAML loader also offers services such
            /// as IXamlTypeResolver and IXmlLineInfoProvider, so a markup extension that asks for
            /// those gets null here.
            /// </summary>
            public object GetService(Type serviceType)
            {
                return serviceType.IsInstanceOfType(this) ? this : null;
            }
        }
    }
}
