// Stands in for Xamarin.Forms' element tree (Element, VisualElement, View, name scopes, the log),
// written from InstantApp's callers: Parent, StyleId, FindByName, resources looked up the tree and then in the
// application, styles (explicit and implicit), triggers, behaviors, gesture recognizers, focus and Navigation.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract partial class Element : BindableObject
    {
        private Element _parent;
        internal readonly List<Element> _logicalChildren = new List<Element>();

        public string StyleId { get; set; }
        public string AutomationId { get; set; }

        public Element Parent
        {
            get { return _parent; }
            set
            {
                if (_parent == value)
                    return;
                OnPropertyChanging();
                _parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnParentSet();
                OnPropertyChanged();
            }
        }

        protected virtual void OnParentSet()
        {
        }

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (child.Parent == this)
                child.Parent = null;
        }

        internal void AddLogicalChild(Element child)
        {
            if (child == null)
                return;
            _logicalChildren.Add(child);
            OnChildAdded(child);
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null || !_logicalChildren.Remove(child))
                return;
            OnChildRemoved(child);
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in _logicalChildren.ToList())
                SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }

        /// <summary>The named element of the nearest name scope up the tree; null outside any name scope.</summary>
        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null)
                    return scope.FindByName(name);
            }
            // Outside any name scope this stub gives null, unlike Xamarin.Forms, which throws
            // InvalidOperationException when the element is not in a name scope.
            return null;
        }

        /// <summary>A resource by key: own resources and those up the tree, then the application's.</summary>
        public bool TryGetResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var resources = e.OwnResources;
                if (resources != null && resources.TryGetValue(key, out value))
                    return true;
            }
            var application = Application.Current;
            if (application != null && application._resources != null && application._resources.TryGetValue(key, out value))
                return true;
            value = null;
            return false;
        }

        internal virtual ResourceDictionary OwnResources
        {
            get { return null; }
        }
    }

    public partial class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public bool IsFocused { get; private set; }
        public VisualElement VisualElement { get; private set; }
    }

    public partial class VisualElement : Element, IAnimatable
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create("Opacity", typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create("MinimumWidthRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create("MinimumHeightRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create("TranslationX", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create("TranslationY", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create("Scale", typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create("IsFocused", typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create("Style", typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).OnStyleChanged((Style)o, (Style)n));

        private ResourceDictionary _resources;
        private Style _implicitStyle;
        private ObservableCollection<TriggerBase> _triggers;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public Color BackgroundColor { get { return (Color)GetValue(BackgroundColorProperty); } set { SetValue(BackgroundColorProperty, value); } }
        public double WidthRequest { get { return (double)GetValue(WidthRequestProperty); } set { SetValue(WidthRequestProperty, value); } }
        public double HeightRequest { get { return (double)GetValue(HeightRequestProperty); } set { SetValue(HeightRequestProperty, value); } }
        public double MinimumWidthRequest { get { return (double)GetValue(MinimumWidthRequestProperty); } set { SetValue(MinimumWidthRequestProperty, value); } }
        public double MinimumHeightRequest { get { return (double)GetValue(MinimumHeightRequestProperty); } set { SetValue(MinimumHeightRequestProperty, value); } }
        public double TranslationX { get { return (double)GetValue(TranslationXProperty); } set { SetValue(TranslationXProperty, value); } }
        public double TranslationY { get { return (double)GetValue(TranslationYProperty); } set { SetValue(TranslationYProperty, value); } }
        public double Scale { get { return (double)GetValue(ScaleProperty); } set { SetValue(ScaleProperty, value); } }
        public bool IsFocused { get { return (bool)GetValue(IsFocusedProperty); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }

        /// <summary>Bounds as last laid out (no layout runs here).</summary>
        public Rectangle Bounds { get; } = new Rectangle(0, 0, -1, -1);
        /// <summary>
        /// Bounds stays at (0, 0, -1, -1) here because nothing lays out. X and Y therefore read 0,
        /// and Width and Height read -1. In Xamarin.Forms, layout moves and sizes the element, and
        /// these values follow it.
        /// </summary>
        public double X { get { return Bounds.X; } }
        public double Y { get { return Bounds.Y; } }
        public double Width { get { return Bounds.Width; } }
        public double Height { get { return Bounds.Height; } }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        internal override ResourceDictionary OwnResources
        {
            get { return _resources; }
        }

        public IList<TriggerBase> Triggers
        {
            get
            {
                if (_triggers == null)
                {
                    _triggers = new ObservableCollection<TriggerBase>();
                    _triggers.CollectionChanged += (s, e) => Attach(e, (TriggerBase t) => t.AttachTo(this), (TriggerBase t) => t.DetachFrom(this));
                }
                return _triggers;
            }
        }

        private static void Attach<T>(NotifyCollectionChangedEventArgs e, Action<T> attach, Action<T> detach)
        {
            if (e.OldItems != null)
                foreach (T item in e.OldItems)
                    detach(item);
            if (e.NewItems != null)
                foreach (T item in e.NewItems)
                    attach(item);
        }

        /// <summary>Where Navigation calls of this element go: the navigation of the page it is on.</summary>
        public INavigation Navigation
        {
            get { return NavigationModel.For(this); }
        }

        public bool Focus()
        {
            // Focus here always succeeds: IsFocused is set, Focused is raised with no platform
            // view involved, and the result is always true. In Xamarin.Forms the request goes to
            // the platform, which can refuse it and make Focus return false.
            if (IsFocused)
                return true;
            SetValueCore(IsFocusedProperty, true, false, false);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            // As with Focus, the flag is cleared and Unfocused is raised directly, with no
            // platform view to ask.
            if (!IsFocused)
                return;
            SetValueCore(IsFocusedProperty, false, false, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>Applies the implicit style (a Style without key for this type) found up the tree, unless a Style is set.</summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (IsSet(StyleProperty) && _implicitStyle == null)
                return;
            object found;
            // Only this exact type's full name is looked up, once each time the parent is set, so
            // resources added later do not restyle the element. Xamarin.Forms also follows
            // resource changes and applies implicit styles of base types marked
            // ApplyToDerivedTypes.
            var style = TryGetResource(GetType().FullName, out found) ? found as Style : null;
            if (style != _implicitStyle)
            {
                var old = _implicitStyle;
                _implicitStyle = style;
                OnStyleChanged(old, style);
            }
        }

        private void OnStyleChanged(Style oldStyle, Style newStyle)
        {
            if (oldStyle != null)
                oldStyle.UnApply(this);
            if (newStyle != null)
                newStyle.Apply(this);
        }
    }

    public partial class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(View), default(Thickness));

        private readonly ObservableCollection<IGestureRecognizer> _gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            _gestureRecognizers.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (var g in e.OldItems.OfType<Element>())
                        RemoveLogicalChild(g);
                if (e.NewItems != null)
                    foreach (var g in e.NewItems.OfType<Element>())
                        AddLogicalChild(g);
            };
        }

        public LayoutOptions HorizontalOptions { get { return (LayoutOptions)GetValue(HorizontalOptionsProperty); } set { SetValue(HorizontalOptionsProperty, value); } }
        public LayoutOptions VerticalOptions { get { return (LayoutOptions)GetValue(VerticalOptionsProperty); } set { SetValue(VerticalOptionsProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }

        public IList<IGestureRecognizer> GestureRecognizers
        {
            get { return _gestureRecognizers; }
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public partial interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public partial class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public object FindByName(string name)
        {
            object found;
            return _names.TryGetValue(name, out found) ? found : null;
        }

        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name))
                throw new ArgumentException("An element with the name \"" + name + "\" already exists in this NameScope");
            _names[name] = scopedElement;
        }

        public static INameScope GetNameScope(BindableObject bindable)
        {
            return (INameScope)bindable.GetValue(NameScopeProperty);
        }

        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            bindable.SetValue(NameScopeProperty, value);
        }
    }

    public abstract partial class LogListener
    {
        public abstract void Warning(string category, string message);
    }

    public partial class DelegateLogListener : LogListener
    {
        private readonly Action<string, string> _log;

        public DelegateLogListener(Action<string, string> log)
        {
            _log = log;
        }

        public override void Warning(string category, string message)
        {
            _log(category, message);
        }
    }

    public static partial class Log
    {
        public static IList<LogListener> Listeners { get; } = new List<LogListener>();

        public static void Warning(string category, string message)
        {
            foreach (var listener in Listeners.ToList())
                listener.Warning(category, message);
        }
    }
}
