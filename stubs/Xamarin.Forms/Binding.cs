// Stands in for Xamarin.Forms' bindings (BindingBase, Binding, IValueConverter and the binding expression behind them),
// written from InstantApp's callers: dotted paths and indexers, converters with parameters, StringFormat, Source,
// updates through INotifyPropertyChanged of the source and of every part of the path, two-way write-back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public partial interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract partial class BindingBase
    {
        /// <summary>
        /// These setters take a new value at any time in this stub; Xamarin.Forms throws
        /// InvalidOperationException once the binding has been applied.
        /// </summary>
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
    }

    public sealed partial class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            // A null or blank path is kept here and later read as the binding context itself; the
            // Xamarin.Forms constructor throws ArgumentNullException for a null path and
            // ArgumentException for an empty or whitespace one.
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    public static partial class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
        {
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        }
    }

    /// <summary>
    /// One binding applied to one target property: follows the path from the source, listens to every object on it.
    /// </summary>
    internal partial class BindingExpression
    {
        private partial class Part
        {
            public string Name;
            public string Index;
        }

        private readonly Binding _binding;
        private readonly BindableObject _target;
        private readonly BindableProperty _property;
        private readonly List<Part> _parts;
        private readonly List<INotifyPropertyChanged> _listened = new List<INotifyPropertyChanged>();
        private object _context;
        private bool _applying;

        public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
        {
            _binding = binding;
            _target = target;
            _property = property;
            _parts = Parse(binding.Path);
        }

        private BindingMode Mode
        {
            get { return _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode; }
        }

        public bool WritesToSource
        {
            get { return Mode == BindingMode.TwoWay || Mode == BindingMode.OneWayToSource; }
        }

        private static List<Part> Parse(string path)
        {
            var parts = new List<Part>();
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == Binding.SelfPath)
                return parts;
            foreach (var raw in path.Trim().Split('.'))
            {
                var text = raw.Trim();
                var open = text.IndexOf('[');
                if (open < 0)
                {
                    parts.Add(new Part { Name = text });
                    continue;
                }
                if (open > 0)
                    parts.Add(new Part { Name = text.Substring(0, open) });
                while (open >= 0)
                {
                    var close = text.IndexOf(']', open);
                    parts.Add(new Part { Index = text.Substring(open + 1, close - open - 1) });
                    open = text.IndexOf('[', close);
                }
            }
            return parts;
        }

        public void Apply(object context)
        {
            _context = context;
            Unlisten();
            var source = _binding.Source ?? context;
            if (Mode == BindingMode.OneWayToSource)
            {
                Resolve(source, true);
                ApplyToSource(_target.GetValue(_property));
                return;
            }
            object value;
            if (!Resolve(source, Mode != BindingMode.OneTime, out value))
            {
                SetTarget(_binding.FallbackValue ?? _property.DefaultValue);
                return;
            }
            try
            {
                if (value == null && _binding.TargetNullValue != null)
                    value = _binding.TargetNullValue;
                if (_binding.Converter != null)
                    value = _binding.Converter.Convert(value, _property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (_binding.StringFormat != null && value != null)
                    value = string.Format(_binding.StringFormat, value);
                SetTarget(value);
            }
            catch (Exception ex)
            {
                Log.Warning("Binding", "'" + _binding.Path + "' on " + _target.GetType().Name + ": " + ex.Message);
            }
        }

        public void Unapply()
        {
            Unlisten();
            _context = null;
        }

        private void SetTarget(object value)
        {
            _applying = true;
            try { _target.SetValueCore(_property, value, true, false); }
            catch (Exception ex) { Log.Warning("Binding", "'" + _binding.Path + "' cannot set " + _property + ": " + ex.Message); }
            finally { _applying = false; }
        }

        /// <summary>Writes the target's value back to the last part of the path.</summary>
        public void ApplyToSource(object value)
        {
            if (_applying || _parts.Count == 0)
                return;
            object owner;
            var source = _binding.Source ?? _context;
            if (!Resolve(source, false, out owner, _parts.Count - 1) || owner == null)
                return;
            var last = _parts[_parts.Count - 1];
            try
            {
                var type = MemberType(owner, last);
                if (type == null)
                    return;
                if (_binding.Converter != null)
                    value = _binding.Converter.ConvertBack(value, type, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
                value = TypeConversion.ConvertTo(value, type);
                _applying = true;
                SetMember(owner, last, value);
            }
            catch (Exception ex)
            {
                Log.Warning("Binding", "'" + _binding.Path + "' cannot write back: " + ex.Message);
            }
            finally
            {
                _applying = false;
            }
        }

        private bool Resolve(object source, bool listen)
        {
            object ignored;
            return Resolve(source, listen, out ignored);
        }

        private bool Resolve(object source, bool listen, out object value, int count = -1)
        {
            value = source;
            if (count < 0)
                count = _parts.Count;
            if (source == null)
                return false;
            for (var i = 0; i < count; i++)
            {
                if (value == null)
                    return false;
                if (listen && value is INotifyPropertyChanged notifying)
                {
                    notifying.PropertyChanged += OnSourceChanged;
                    _listened.Add(notifying);
                }
                if (!TryGetMember(value, _parts[i], out value))
                {
                    Log.Warning("Binding", "'" + _parts[i].Name + _parts[i].Index + "' not found on " + value);
                    return false;
                }
            }
            return true;
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_applying)
                return;
            var index = _listened.IndexOf(sender as INotifyPropertyChanged);
            if (index < 0 || index >= _parts.Count)
                return;
            var part = _parts[index];
            var name = e.PropertyName;
            if (!string.IsNullOrEmpty(name) && name != part.Name && !(part.Index != null && (name == "Item[]" || name == "Item")))
                return;
            if (DeviceHost.HasUiThread && !DeviceHost.IsUiThread)
                DeviceHost.Post(() => Apply(_context));
            else
                Apply(_context);
        }

        private void Unlisten()
        {
            foreach (var notifying in _listened)
                notifying.PropertyChanged -= OnSourceChanged;
            _listened.Clear();
        }

        private static PropertyInfo Property(Type type, string name)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
                .OrderBy(p => Depth(type, p.DeclaringType))
                .FirstOrDefault();
        }

        private static int Depth(Type type, Type declaring)
        {
            var depth = 0;
            for (var t = type; t != null && t != declaring; t = t.BaseType)
                depth++;
            return depth;
        }

        private static PropertyInfo Indexer(Type type, out object key, string index)
        {
            key = index;
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var parameters = p.GetIndexParameters();
                if (parameters.Length != 1)
                    continue;
                object converted;
                if (TypeConversion.TryConvertFromString(index, parameters[0].ParameterType, out converted))
                {
                    key = converted;
                    return p;
                }
            }
            return null;
        }

        private static bool TryGetMember(object owner, Part part, out object value)
        {
            value = null;
            if (part.Name != null)
            {
                var property = Property(owner.GetType(), part.Name);
                if (property == null || !property.CanRead)
                    return false;
                value = property.GetValue(owner);
                return true;
            }
            object key;
            if (owner is IList list && int.TryParse(part.Index, out var i))
            {
                if (i < 0 || i >= list.Count)
                    return false;
                value = list[i];
                return true;
            }
            var indexer = Indexer(owner.GetType(), out key, part.Index);
            if (indexer == null)
                return false;
            try { value = indexer.GetValue(owner, new[] { key }); }
            catch (Exception) { return false; }
            return true;
        }

        private static Type MemberType(object owner, Part part)
        {
            if (part.Name != null)
            {
                var property = Property(owner.GetType(), part.Name);
                return property != null && property.CanWrite ? property.PropertyType : null;
            }
            object key;
            return Indexer(owner.GetType(), out key, part.Index)?.PropertyType;
        }

        private static void SetMember(object owner, Part part, object value)
        {
            if (part.Name != null)
            {
                Property(owner.GetType(), part.Name).SetValue(owner, value);
                return;
            }
            object key;
            Indexer(owner.GetType(), out key, part.Index).SetValue(owner, value, new[] { key });
        }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>
    /// Turns a value (a bound value, a setter's value, XAML attribute text) into the type a property wants.
    /// </summary>
    public static partial class TypeConversion
    {
        public static object ConvertTo(object value, Type type)
        {
            object converted;
            if (TryConvertTo(value, type, out converted))
                return converted;
            throw new InvalidCastException("Cannot convert '" + value + "' (" + value.GetType().Name + ") to " + type.Name);
        }

        public static bool TryConvertTo(object value, Type type, out object converted)
        {
            converted = value;
            if (type == typeof(object))
                return true;
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                converted = type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
                return true;
            }
            if (type.IsInstanceOfType(value))
                return true;
            if (underlying != null)
                type = underlying;
            var implicitOp = Implicit(value.GetType(), value.GetType(), type) ?? Implicit(type, value.GetType(), type);
            if (implicitOp != null)
            {
                converted = implicitOp.Invoke(null, new[] { value });
                return true;
            }
            if (type == typeof(string))
            {
                converted = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
                return true;
            }
            if (value is string text)
                return TryConvertFromString(text, type, out converted);
            try
            {
                if (type.IsEnum)
                {
                    converted = Enum.ToObject(type, value);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    converted = System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>Attribute-style text to a type: the type's TypeConverter, enums, numbers, booleans, DateTime, TimeSpan.</summary>
        public static bool TryConvertFromString(string text, Type type, out object converted)
        {
            converted = text;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                type = underlying;
            if (type == typeof(string) || type == typeof(object))
                return true;
            try
            {
                var attribute = type.GetCustomAttribute<TypeConverterAttribute>();
                if (attribute != null)
                {
                    converted = ((TypeConverter)Activator.CreateInstance(attribute.ConverterType)).ConvertFromInvariantString(text);
                    return true;
                }
                if (type.IsEnum)
                {
                    converted = Enum.Parse(type, text.Trim(), true);
                    return true;
                }
                if (type == typeof(TimeSpan))
                {
                    converted = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                    return true;
                }
                if (type == typeof(Uri))
                {
                    converted = new Uri(text, UriKind.RelativeOrAbsolute);
                    return true;
                }
                if (typeof(IConvertible).IsAssignableFrom(type))
                {
                    converted = System.Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            converted = null;
            return false;
        }

        private static MethodInfo Implicit(Type on, Type from, Type to)
        {
            return on.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => (m.Name == "op_Implicit") && m.ReturnType == to
                    && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
        }
    }
}
