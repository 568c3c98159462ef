// Stands in for Xamarin.Forms' resources, styles, triggers and behaviors (ResourceDictionary, Style, Setter,
// DataTrigger, Behavior<T>), written from InstantApp's callers: keyed and implicit resources, styles,
// data triggers whose setters apply while their binding equals their value and are taken back when it does not.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public partial class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public int Count
        {
            get { return _values.Count; }
        }

        public void Add(string key, object value)
        {
            if (_values.ContainsKey(key))
                throw new ArgumentException("A resource with the key '" + key + "' is already present in the ResourceDictionary.");
            _values.Add(key, value);
        }

        /// <summary>An implicit style: keyed by its target type, it applies to every element of that type below.</summary>
        public void Add(Style style)
        {
            // A second implicit style for the same target type replaces the first here.
            // Xamarin.Forms adds it under the type's full name through Add(string, object), which
            // throws on a duplicate key.
            _values[style.TargetType.FullName] = style;
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return _values.Remove(key);
        }

        public void Clear()
        {
            _values.Clear();
        }

        public object this[string key]
        {
            get
            {
                object value;
                if (TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException("The resource '" + key + "' is not present in the dictionary.");
            }
            set { _values[key] = value; }
        }

        public bool TryGetValue(string key, out object value)
        {
            return _values.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    [ContentProperty("Setters")]
    public sealed partial class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; private set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        internal void Apply(BindableObject target)
        {
            foreach (var setter in Setters)
                target.SetValueCore(setter.Property, setter.Value, false, true);
            if (target is VisualElement visual)
                foreach (var trigger in Triggers)
                    trigger.AttachTo(visual);
        }

        internal void UnApply(BindableObject target)
        {
            if (target is VisualElement visual)
                foreach (var trigger in Triggers)
                    trigger.DetachFrom(visual);
            foreach (var setter in Setters)
                target.ClearStyleValue(setter.Property);
        }
    }

    [ContentProperty("Value")]
    public sealed partial class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public abstract partial class TriggerBase
    {
        private readonly Dictionary<VisualElement, List<KeyValuePair<BindableProperty, object>>> _saved =
            new Dictionary<VisualElement, List<KeyValuePair<BindableProperty, object>>>();

        protected TriggerBase(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; private set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal abstract void AttachTo(VisualElement element);
        internal abstract void DetachFrom(VisualElement element);

        /// <summary>Applies the setters while the condition holds and puts the earlier values back once it does not.</summary>
        internal void SetActive(VisualElement element, bool active)
        {
            var on = _saved.ContainsKey(element);
            if (active == on)
                return;
            if (active)
            {
                var saved = Setters.Select(s => new KeyValuePair<BindableProperty, object>(s.Property, element.GetValue(s.Property))).ToList();
                _saved[element] = saved;
                foreach (var setter in Setters)
                    element.SetValueCore(setter.Property, setter.Value, true, false);
            }
            else
            {
                foreach (var pair in _saved[element])
                    element.SetValueCore(pair.Key, pair.Value, true, false);
                _saved.Remove(element);
            }
        }

        /// <summary>The trigger's Value (often XAML text) against the current value, in the current value's type.</summary>
        internal static bool Matches(object current, object expected)
        {
            if (Equals(current, expected))
                return true;
            if (current == null || expected == null)
                return false;
            object converted;
            if (TypeConversion.TryConvertTo(expected, current.GetType(), out converted) && Equals(current, converted))
                return true;
            // Comparing the two values' text while ignoring case goes beyond Xamarin.Forms. There
            // a data trigger matches only on equality, either directly or after its Value is
            // converted to the bound value's type. So here a bound "TRUE" string matches a Value
            // of "true", while in Xamarin.Forms it does not.
            return string.Equals(current.ToString(), expected.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }

    [ContentProperty("Setters")]
    public sealed partial class DataTrigger : TriggerBase
    {
        /// <summary>Holds the trigger's binding for one element, in that element's binding context.</summary>
        private partial class Probe : BindableObject
        {
            public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(object), typeof(Probe), null);
        }

        private readonly Dictionary<VisualElement, Probe> _probes = new Dictionary<VisualElement, Probe>();

        public DataTrigger(Type targetType) : base(targetType)
        {
        }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void AttachTo(VisualElement element)
        {
            if (_probes.ContainsKey(element))
                return;
            var probe = new Probe();
            _probes[element] = probe;
            probe.BindingContext = element.BindingContext;
            element.BindingContextChanged += OnContextChanged;
            probe.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Value")
                    SetActive(element, Matches(probe.GetValue(Probe.ValueProperty), Value));
            };
            probe.SetBinding(Probe.ValueProperty, Binding);
            SetActive(element, Matches(probe.GetValue(Probe.ValueProperty), Value));
        }

        internal override void DetachFrom(VisualElement element)
        {
            Probe probe;
            if (!_probes.TryGetValue(element, out probe))
                return;
            element.BindingContextChanged -= OnContextChanged;
            probe.RemoveBinding(Probe.ValueProperty);
            _probes.Remove(element);
            SetActive(element, false);
        }

        private void OnContextChanged(object sender, EventArgs e)
        {
            var element = (VisualElement)sender;
            _probes[element].BindingContext = element.BindingContext;
        }
    }

    public abstract partial class Behavior<T> : BindableObject where T : BindableObject
    {
        protected virtual void OnAttachedTo(T bindable)
        {
        }

        protected virtual void OnDetachingFrom(T bindable)
        {
        }
    }
}
