// Stands in for Xamarin.Forms' bindable property system (BindableObject, BindableProperty, BindingMode),
// written from InstantApp's callers: properties with defaults, binding modes, change callbacks,
// local values over style values, and the BindingContext handed down the element tree.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    public sealed partial class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }

        internal ValidateValueDelegate _validate;
        internal BindingPropertyChangedDelegate _changed;
        internal BindingPropertyChangingDelegate _changing;
        internal CoerceValueDelegate _coerce;
        internal CreateDefaultValueDelegate _defaultCreator;

        /// <summary>
        /// Unlike Xamarin.Forms, which throws ArgumentNullException for a null propertyName or
        /// returnType and ArgumentException when defaultValue does not match returnType, this stub
        /// checks neither.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            if (defaultValue == null && returnType.IsValueType)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName,
                ReturnType = returnType,
                DeclaringType = declaringType,
                DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                _validate = validateValue,
                _changed = propertyChanged,
                _changing = propertyChanging,
                _coerce = coerceValue,
                _defaultCreator = defaultValueCreator,
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
        }

        public override string ToString()
        {
            return DeclaringType.Name + "." + PropertyName;
        }
    }

    public abstract partial class BindableObject : INotifyPropertyChanged
    {
        private partial class Slot
        {
            public object Value;
            public bool IsSet;
            public bool FromStyle;
            public BindingExpression Binding;
        }

        private readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        private bool _contextInherited = true;
        internal object _inheritedContext;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.BindingContextChangedCore());

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get { return GetValue(BindingContextProperty); }
            set { SetValue(BindingContextProperty, value); }
        }

        public object GetValue(BindableProperty property)
        {
            Slot slot;
            if (_slots.TryGetValue(property, out slot) && slot.IsSet)
                return slot.Value;
            if (property._defaultCreator != null)
            {
                slot = Get(property);
                slot.Value = property._defaultCreator(this);
                // A created default is stored as set here, so IsSet returns true afterwards; in
                // Xamarin.Forms a value from defaultValueCreator still counts as a default and
                // IsSet stays false.
                slot.IsSet = true;
                slot.FromStyle = true;
                return slot.Value;
            }
            return property.DefaultValue;
        }

        public bool IsSet(BindableProperty property)
        {
            Slot slot;
            return _slots.TryGetValue(property, out slot) && slot.IsSet;
        }

        /// <summary>Sets a local value: a one-way binding on the property goes, a two-way one passes the value to its source.</summary>
        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty)
                _contextInherited = false;
            Slot slot;
            if (_slots.TryGetValue(property, out slot) && slot.Binding != null && !slot.Binding.WritesToSource)
                RemoveBinding(property);
            SetValueCore(property, value, false, false);
        }

        public void ClearValue(BindableProperty property)
        {
            Slot slot;
            if (!_slots.TryGetValue(property, out slot) || !slot.IsSet)
                return;
            var old = slot.Value;
            property._changing?.Invoke(this, old, property.DefaultValue);
            OnPropertyChanging(property.PropertyName);
            slot.IsSet = false;
            slot.FromStyle = false;
            slot.Value = null;
            if (!Equals(old, property.DefaultValue))
            {
                property._changed?.Invoke(this, old, property.DefaultValue);
                OnPropertyChanged(property.PropertyName);
            }
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            // Only Binding is accepted: any other BindingBase fails this cast with
            // InvalidCastException, whereas Xamarin.Forms applies every kind of BindingBase.
            var expression = new BindingExpression((Binding)binding, this, targetProperty);
            Get(targetProperty).Binding = expression;
            expression.Apply(targetProperty == BindingContextProperty ? _inheritedContext : BindingContext);
        }

        public void RemoveBinding(BindableProperty property)
        {
            Slot slot;
            if (_slots.TryGetValue(property, out slot) && slot.Binding != null)
            {
                slot.Binding.Unapply();
                slot.Binding = null;
            }
        }

        /// <summary>The binding context a parent hands down; kept out when the object has its own.</summary>
        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            bindable._inheritedContext = value;
            Slot slot;
            if (bindable._slots.TryGetValue(BindingContextProperty, out slot) && slot.Binding != null)
            {
                slot.Binding.Apply(value);
                return;
            }
            if (!bindable._contextInherited && bindable.IsSet(BindingContextProperty))
                return;
            bindable.SetValueCore(BindingContextProperty, value, false, false);
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        private Slot Get(BindableProperty property)
        {
            Slot slot;
            if (!_slots.TryGetValue(property, out slot))
                _slots[property] = slot = new Slot();
            return slot;
        }

        private void BindingContextChangedCore()
        {
            var context = BindingContext;
            foreach (var pair in new List<KeyValuePair<BindableProperty, Slot>>(_slots))
                if (pair.Key != BindingContextProperty && pair.Value.Binding != null)
                    pair.Value.Binding.Apply(context);
            OnBindingContextChanged();
        }

        /// <summary>
        /// Stores a value. From a binding: the binding stays. From a style: only where no local value is set.
        /// </summary>
        internal void SetValueCore(BindableProperty property, object value, bool fromBinding, bool fromStyle)
        {
            // A value that cannot be converted throws InvalidCastException in this stub;
            // Xamarin.Forms logs a warning and leaves the property unchanged.
            value = TypeConversion.ConvertTo(value, property.ReturnType);
            // Coercion runs before validation here, so validateValue sees the coerced value;
            // Xamarin.Forms validates the value first and coerces it afterwards.
            if (property._coerce != null)
                value = property._coerce(this, value);
            if (property._validate != null && !property._validate(this, value))
                throw new ArgumentException("Value is an invalid value for " + property.PropertyName, "value");
            var slot = Get(property);
            if (fromStyle && slot.IsSet && !slot.FromStyle)
                return;
            var old = slot.IsSet ? slot.Value : property.DefaultValue;
            var same = property == BindingContextProperty ? ReferenceEquals(old, value) : Equals(old, value);
            slot.FromStyle = fromStyle;
            if (!same)
            {
                property._changing?.Invoke(this, old, value);
                OnPropertyChanging(property.PropertyName);
            }
            slot.Value = value;
            slot.IsSet = true;
            if (!same)
            {
                property._changed?.Invoke(this, old, value);
                OnPropertyChanged(property.PropertyName);
            }
            if (!fromBinding && !same && slot.Binding != null && slot.Binding.WritesToSource)
                slot.Binding.ApplyToSource(value);
        }

        /// <summary>Takes a style's value back: the property returns to its default unless a local value was set since.</summary>
        internal void ClearStyleValue(BindableProperty property)
        {
            Slot slot;
            if (_slots.TryGetValue(property, out slot) && slot.IsSet && slot.FromStyle)
                ClearValue(property);
        }
    }
}
