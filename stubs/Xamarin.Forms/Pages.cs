// Stands in for Xamarin.Forms' pages (Page, ContentPage, NavigationPage, MasterDetailPage), written from InstantApp's
// callers: Appearing/Disappearing for the page that becomes / stops being visible, the back key, DisplayAlert
// as a task the device answers (through DeviceHost), toolbar items and the navigation bar settings.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public partial class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create("IconImageSource", typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Page), default(Thickness));

        private bool _hasAppeared;
        private readonly ElementCollection<ToolbarItem> _toolbarItems;

        public Page()
        {
            _toolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public event EventHandler Appearing;

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public ImageSource IconImageSource { get { return (ImageSource)GetValue(IconImageSourceProperty); } set { SetValue(IconImageSourceProperty, value); } }
        public FileImageSource Icon { get { return IconImageSource as FileImageSource; } set { IconImageSource = value; } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }

        public IList<ToolbarItem> ToolbarItems
        {
            get { return _toolbarItems; }
        }

        /// <summary>The pages shown inside this one (a navigation page's current page, a master/detail page's two).</summary>
        internal virtual IEnumerable<Page> ShownPages
        {
            get { return Enumerable.Empty<Page>(); }
        }

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        /// <summary>The page became visible: Appearing here, then on the pages shown inside it.</summary>
        public void SendAppearing()
        {
            if (!_hasAppeared)
            {
                _hasAppeared = true;
                OnAppearing();
                Appearing?.Invoke(this, EventArgs.Empty);
            }
            // Xamarin.Forms returns at once for a page that has already appeared. Here the pages
            // shown inside are visited on every call, so a newly shown inner page still gets
            // Appearing when this page was already up.
            foreach (var page in ShownPages.ToList())
                page.SendAppearing();
        }

        /// <summary>The page stopped being visible: Disappearing on the pages shown inside it, then here.</summary>
        public void SendDisappearing()
        {
            foreach (var page in ShownPages.ToList())
                page.SendDisappearing();
            if (!_hasAppeared)
                return;
            _hasAppeared = false;
            OnDisappearing();
        }

        /// <summary>The phone's back key; true when the page handled it.</summary>
        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        /// <summary>By default a modal page closes; other pages leave the key to the page around them.</summary>
        protected virtual bool OnBackButtonPressed()
        {
            var application = Parent as Application;
            if (application == null || this == application.MainPage)
                return false;
            NavigationModel.PopModal();
            return true;
        }

        /// <summary>
        /// The body is empty here, since no layout runs. In Xamarin.Forms it makes the page's
        /// content be measured and placed again.
        /// </summary>
        public void ForceLayout()
        {
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            var done = new TaskCompletionSource<bool>();
            DeviceHost.Show("alert", title, message, new[] { cancel }, answer => done.TrySetResult(false));
            return done.Task;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var done = new TaskCompletionSource<bool>();
            DeviceHost.Show("alert", title, message, new[] { accept, cancel }, answer => done.TrySetResult(answer == accept));
            return done.Task;
        }

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform
        {
            return new PlatformElementConfiguration<T, Page>(this);
        }
    }

    public partial class TemplatedPage : Page
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create("ControlTemplate", typeof(ControlTemplate), typeof(TemplatedPage), null);

        public ControlTemplate ControlTemplate { get { return (ControlTemplate)GetValue(ControlTemplateProperty); } set { SetValue(ControlTemplateProperty, value); } }
    }

    [ContentProperty("Content")]
    public partial class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) =>
            {
                var page = (ContentPage)b;
                page.RemoveLogicalChild((View)o);
                page.AddLogicalChild((View)n);
            });

        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
    }

    public partial class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create("BarBackgroundColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create("BarTextColor", typeof(Color), typeof(NavigationPage), Color.Default);

        private readonly List<Page> _stack = new List<Page>();
        private readonly NavigationModel _navigation;

        public NavigationPage()
        {
            _navigation = new NavigationModel(this);
        }

        public NavigationPage(Page root) : this()
        {
            Add(_stack.Count, root);
        }

        public Color BarBackgroundColor { get { return (Color)GetValue(BarBackgroundColorProperty); } set { SetValue(BarBackgroundColorProperty, value); } }
        public Color BarTextColor { get { return (Color)GetValue(BarTextColorProperty); } set { SetValue(BarTextColorProperty, value); } }

        public Page CurrentPage
        {
            get { return _stack.Count == 0 ? null : _stack[_stack.Count - 1]; }
        }

        internal IReadOnlyList<Page> Stack
        {
            get { return _stack; }
        }

        internal INavigation OwnNavigation
        {
            get { return _navigation; }
        }

        internal override IEnumerable<Page> ShownPages
        {
            get { return CurrentPage == null ? Enumerable.Empty<Page>() : new[] { CurrentPage }; }
        }

        public static void SetHasNavigationBar(BindableObject page, bool value) { page.SetValue(HasNavigationBarProperty, value); }

        public Task PushAsync(Page page)
        {
            return PushAsync(page, true);
        }

        public Task PushAsync(Page page, bool animated)
        {
            // as in Xamarin.Forms, a page already in the stack is not pushed again
            if (_stack.Contains(page))
                return Task.CompletedTask;
            var shown = NavigationModel.IsShown(this);
            var old = CurrentPage;
            if (shown && old != null)
                old.SendDisappearing();
            Add(_stack.Count, page);
            if (shown)
                page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            return PopAsync(true);
        }

        /// <summary>
        /// The animated flag is ignored here: the pages change at once and the returned task is
        /// already complete. Xamarin.Forms animates the pop when the flag is true.
        /// </summary>
        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.FromResult<Page>(null);
            var shown = NavigationModel.IsShown(this);
            var page = CurrentPage;
            Remove(page);
            if (shown)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            return Task.FromResult(page);
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            if (!_stack.Contains(before))
                throw new ArgumentException("before must be in the navigation stack");
            if (_stack.Contains(page))
                throw new ArgumentException("Cannot insert page which is already in the navigation stack");
            Add(_stack.IndexOf(before), page);
        }

        internal void RemovePage(Page page)
        {
            // When the page is both the root and the current page, the stack holds one page, so
            // PopAsync here does nothing and no error is raised. Xamarin.Forms throws
            // InvalidOperationException in that case, because the root page cannot be removed
            // while it is displayed.
            if (page == CurrentPage)
            {
                PopAsync();
                return;
            }
            if (!_stack.Contains(page))
                throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            Remove(page);
        }

        private void Add(int index, Page page)
        {
            _stack.Insert(index, page);
            AddLogicalChild(page);
        }

        private void Remove(Page page)
        {
            _stack.Remove(page);
            RemoveLogicalChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
                return true;
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    public enum MasterBehavior
    {
        Default,
        Popover
    }

    public partial class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create("IsPresented", typeof(bool), typeof(MasterDetailPage), false, BindingMode.TwoWay);
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create("MasterBehavior", typeof(MasterBehavior), typeof(MasterDetailPage), MasterBehavior.Default);

        private Page _master;
        private Page _detail;

        public bool IsPresented { get { return (bool)GetValue(IsPresentedProperty); } set { SetValue(IsPresentedProperty, value); } }
        public MasterBehavior MasterBehavior { get { return (MasterBehavior)GetValue(MasterBehaviorProperty); } set { SetValue(MasterBehaviorProperty, value); } }

        public Page Master
        {
            get { return _master; }
            set { Replace(ref _master, value); }
        }

        public Page Detail
        {
            get { return _detail; }
            set { Replace(ref _detail, value); }
        }

        internal override IEnumerable<Page> ShownPages
        {
            get { return new[] { _master, _detail }.Where(p => p != null); }
        }

        /// <summary>
        /// Setting Master or Detail to null here removes the old page and leaves the slot empty.
        /// Xamarin.Forms throws ArgumentNullException when either is set to null after a page has
        /// been set.
        /// </summary>
        private void Replace(ref Page slot, Page value)
        {
            if (slot == value)
                return;
            var old = slot;
            var shown = NavigationModel.IsShown(this);
            if (old != null)
            {
                if (shown)
                    old.SendDisappearing();
                RemoveLogicalChild(old);
            }
            slot = value;
            AddLogicalChild(value);
            if (shown && value != null)
                value.SendAppearing();
            OnPropertyChanged(value == _master ? "Master" : "Detail");
        }

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented && MasterBehavior == MasterBehavior.Popover)
            {
                IsPresented = false;
                return true;
            }
            if (_detail != null && _detail.SendBackButtonPressed())
                return true;
            return base.OnBackButtonPressed();
        }
    }

    public partial interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    /// <summary>
    /// The navigation an element's calls go to: its nearest navigation page's stack (none for a page outside any),
    /// and the application's one modal stack.
    /// </summary>
    internal partial class NavigationModel : INavigation
    {
        private static readonly List<Page> _modal = new List<Page>();
        private static readonly NavigationModel _global = new NavigationModel(null);
        private readonly NavigationPage _owner;

        public NavigationModel(NavigationPage owner)
        {
            _owner = owner;
        }

        public static INavigation For(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is NavigationPage navigation)
                    return navigation.OwnNavigation;
            return _global;
        }

        /// <summary>A fresh application starts without modal pages.</summary>
        public static void Reset()
        {
            _modal.Clear();
        }

        /// <summary>Whether the page is on the screen: the top modal page or, without one, the main page, and down the pages shown inside.</summary>
        public static bool IsShown(Page page)
        {
            for (var p = page; ;)
            {
                var parent = p.Parent;
                if (parent is Application application)
                    return _modal.Count > 0 ? _modal[_modal.Count - 1] == p : application.MainPage == p;
                if (parent is Page container && container.ShownPages.Contains(p))
                {
                    p = container;
                    continue;
                }
                return false;
            }
        }

        private static Page Top
        {
            get { return _modal.Count > 0 ? _modal[_modal.Count - 1] : Application.Current?.MainPage; }
        }

        public static Page PopModal()
        {
            if (_modal.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = _modal[_modal.Count - 1];
            _modal.RemoveAt(_modal.Count - 1);
            page.SendDisappearing();
            Top?.SendAppearing();
            return page;
        }

        private NavigationPage Owner
        {
            get
            {
                if (_owner == null)
                    throw new InvalidOperationException("Navigation outside a NavigationPage is not supported, please use a NavigationPage.");
                return _owner;
            }
        }

        public IReadOnlyList<Page> NavigationStack
        {
            get { return _owner == null ? (IReadOnlyList<Page>)new Page[0] : _owner.Stack.ToList(); }
        }

        public IReadOnlyList<Page> ModalStack
        {
            get { return _modal.ToList(); }
        }

        public void InsertPageBefore(Page page, Page before) { Owner.InsertPageBefore(page, before); }
        public Task<Page> PopAsync() { return Owner.PopAsync(true); }
        public Task<Page> PopAsync(bool animated) { return Owner.PopAsync(animated); }
        public Task PushAsync(Page page) { return Owner.PushAsync(page, true); }
        public Task PushAsync(Page page, bool animated) { return Owner.PushAsync(page, animated); }
        public void RemovePage(Page page) { Owner.RemovePage(page); }

        public Task<Page> PopModalAsync()
        {
            return Task.FromResult(PopModal());
        }

        public Task PushModalAsync(Page page) { return PushModalAsync(page, true); }

        /// <summary>The modal page covers what was on the screen: that disappears, the modal page appears.</summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            // The animated flag is ignored here: the covered page disappears and the modal page
            // appears at once, and the returned task is already complete. Xamarin.Forms animates
            // the push when the flag is true.
            if (_modal.Contains(page))
                throw new InvalidOperationException("Page is already shown modally");
            Top?.SendDisappearing();
            _modal.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Forms
{
    public partial interface IConfigPlatform
    {
    }

    public partial interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    internal partial class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element)
        {
            Element = element;
        }

        public TElement Element { get; private set; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed partial class iOS : IConfigPlatform
    {
    }

    public sealed partial class Android : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Xamarin.Forms.Page;

    public enum UIModalPresentationStyle
    {
        FullScreen,
        FormSheet
    }

    /// <summary>iOS-only page settings: kept on the page, nothing on this phone reads them.</summary>
    public static partial class Page
    {
        public static readonly BindableProperty ModalPresentationStyleProperty = BindableProperty.Create("ModalPresentationStyle", typeof(UIModalPresentationStyle), typeof(Page), UIModalPresentationStyle.FullScreen);

        public static void SetModalPresentationStyle(BindableObject element, UIModalPresentationStyle value)
        {
            element.SetValue(ModalPresentationStyleProperty, value);
        }

        public static IPlatformElementConfiguration<iOS, FormsElement> SetModalPresentationStyle(this IPlatformElementConfiguration<iOS, FormsElement> config, UIModalPresentationStyle value)
        {
            SetModalPresentationStyle(config.Element, value);
            return config;
        }
    }
}
