// Stand-in for Xamarin.Forms 4.8 (not the real package): Application, pages, NavigationPage and INavigation as real stacks, with Appearing/Disappearing; dialogs answered through StandIn.Dialogs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.StandIn;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    public interface IPageContainer<out T> where T : Page
    {
        T CurrentPage { get; }
    }

    // An element's Navigation: the nearest NavigationPage's stack (itself included); modal pages are the application's.
    // Under the Application with no NavigationPage, stack operations throw (as on the phones); on a detached element
    // (not in any tree: not yet shown, or already popped) they do nothing, as Xamarin.Forms' unattached proxy does.
    internal sealed class NavigationProxy : INavigation
    {
        readonly Element _owner;
        public NavigationProxy(Element owner) { _owner = owner; }

        NavigationPage Nav
        {
            get
            {
                for (var e = _owner; e != null; e = e.Parent)
                    if (e is NavigationPage np) return np;
                return null;
            }
        }

        Element Root
        {
            get
            {
                var e = _owner;
                while (e.Parent != null) e = e.Parent;
                return e;
            }
        }

        bool Detached => !(Root is Application);

        NavigationPage RequireNav(string op)
        {
            var nav = Nav;
            if (nav != null || Detached) return nav;
            throw new InvalidOperationException($"{op} is not supported globally on {Device.RuntimePlatform}, please use a NavigationPage.");
        }

        Application App
        {
            get
            {
                if (Detached) return null;
                return Application.Current ?? throw new InvalidOperationException("There is no Application.Current for modal navigation");
            }
        }

        public IReadOnlyList<Page> NavigationStack
        {
            get
            {
                var nav = Nav;
                if (nav != null) return nav.Stack;
                if (Detached) return new List<Page>();
                Page top = null;
                for (var e = _owner; e != null; e = e.Parent) if (e is Page p) top = p;
                return top == null ? new List<Page>() : new List<Page> { top };
            }
        }

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalPages ?? (IReadOnlyList<Page>)new List<Page>();

        public void InsertPageBefore(Page page, Page before) => RequireNav(nameof(InsertPageBefore))?.InsertPageBeforeCore(page, before);
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => RequireNav(nameof(PopAsync))?.PopCore(animated) ?? Task.FromResult<Page>(null);
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated) => App?.PopModalCore(animated) ?? Task.FromResult<Page>(null);
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => RequireNav(nameof(PopToRootAsync))?.PopToRootCore(animated) ?? Task.CompletedTask;
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => RequireNav(nameof(PushAsync))?.PushCore(page, animated) ?? Task.CompletedTask;
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task PushModalAsync(Page page, bool animated) => App?.PushModalCore(page, animated) ?? Task.CompletedTask;
        public void RemovePage(Page page) => RequireNav(nameof(RemovePage))?.RemovePageCore(page);
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page ?? throw new ArgumentNullException(nameof(page)); }
        public Page Page { get; }
    }

    public class PoppedToRootEventArgs : NavigationEventArgs
    {
        public PoppedToRootEventArgs(Page page, IEnumerable<Page> poppedPages) : base(page) { PoppedPages = poppedPages ?? throw new ArgumentNullException(nameof(poppedPages)); }
        public IEnumerable<Page> PoppedPages { get; }
    }

    public class ModalEventArgs : EventArgs
    {
        public ModalEventArgs(Page modal) { Modal = modal; }
        public Page Modal { get; }
    }

    public class ModalPushingEventArgs : ModalEventArgs { public ModalPushingEventArgs(Page modal) : base(modal) { } }
    public class ModalPushedEventArgs : ModalEventArgs { public ModalPushedEventArgs(Page modal) : base(modal) { } }
    public class ModalPoppedEventArgs : ModalEventArgs { public ModalPoppedEventArgs(Page modal) : base(modal) { } }
    public class ModalPoppingEventArgs : ModalEventArgs
    {
        public ModalPoppingEventArgs(Page modal) : base(modal) { }
        public bool Cancel { get; set; }
    }

    // ---------- menu & toolbar items ----------

    public class BaseMenuItem : Element { }

    public class MenuItem : BaseMenuItem
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null,
            propertyChanged: (b, o, n) => ((MenuItem)b).OnCommandChanged((ICommand)o, (ICommand)n));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null,
            propertyChanged: (b, o, n) => ((MenuItem)b).RefreshEnabled());
        public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem), default(ImageSource));
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public event EventHandler Clicked;

        void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null) oldCommand.CanExecuteChanged -= OnCanExecuteChanged;
            if (newCommand != null) newCommand.CanExecuteChanged += OnCanExecuteChanged;
            RefreshEnabled();
        }

        void OnCanExecuteChanged(object sender, EventArgs e) => RefreshEnabled();
        void RefreshEnabled() => SetValueCore(IsEnabledProperty, Command?.CanExecute(CommandParameter) ?? true, false);

        protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);

        // What a tap on the item does.
        public void Activate()
        {
            if (!IsEnabled) return;
            Command?.Execute(CommandParameter);
            OnClicked();
        }
    }

    public enum ToolbarItemOrder { Default, Primary, Secondary }

    public class ToolbarItem : MenuItem
    {
        public static readonly BindableProperty OrderProperty = BindableProperty.Create(nameof(Order), typeof(ToolbarItemOrder), typeof(ToolbarItem), ToolbarItemOrder.Default);
        public static readonly BindableProperty PriorityProperty = BindableProperty.Create(nameof(Priority), typeof(int), typeof(ToolbarItem), 0);

        public ToolbarItem() { }
        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = name;
            IconImageSource = icon;
            if (activated != null) Clicked += (s, e) => activated();
            Order = order;
            Priority = priority;
        }

        public ToolbarItemOrder Order { get => (ToolbarItemOrder)GetValue(OrderProperty); set => SetValue(OrderProperty, value); }
        public int Priority { get => (int)GetValue(PriorityProperty); set => SetValue(PriorityProperty, value); }
    }

    // ---------- pages ----------

    public class Page : VisualElement, IElementConfiguration<Page>
    {
        public const string BusySetSignalName = "Xamarin.BusySet";
        public const string AlertSignalName = "Xamarin.SendAlert";
        public const string PromptSignalName = "Xamarin.SendPrompt";
        public const string ActionSheetSignalName = "Xamarin.ShowActionSheet";

        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page), default(ImageSource));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), default(ImageSource));

        readonly ElementCollection<ToolbarItem> _toolbarItems;
        readonly PlatformConfigurationRegistry<Page> _platformConfigurationRegistry;
        bool _hasAppeared;

        public Page()
        {
            _toolbarItems = new ElementCollection<ToolbarItem>(t => t.Parent = this, t => { if (ReferenceEquals(t.Parent, this)) t.Parent = null; });
            _platformConfigurationRegistry = new PlatformConfigurationRegistry<Page>(this);
        }

        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }
        [Obsolete("Obsolete in Xamarin.Forms.")] public string BackgroundImage { get => (BackgroundImageSource as FileImageSource)?.File; set => BackgroundImageSource = value; }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        [Obsolete("Obsolete in Xamarin.Forms.")] public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public IList<ToolbarItem> ToolbarItems => _toolbarItems;
        public Rectangle ContainerArea { get; set; }
        public bool IgnoresContainerArea { get; set; }

        // Whether the page is on screen (between SendAppearing and SendDisappearing).
        public bool HasAppeared => _hasAppeared;

        internal override IEnumerable<Element> ContextChildren => base.ContextChildren.Concat(_toolbarItems);

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => _platformConfigurationRegistry.On<T>();

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            if (string.IsNullOrEmpty(cancel)) throw new ArgumentNullException(nameof(cancel));
            var buttons = accept == null ? new[] { cancel } : new[] { accept, cancel };
            var answer = Dialogs.Answer("alert", title, message, buttons);
            return Task.FromResult(accept != null && answer == accept);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var all = (buttons ?? Array.Empty<string>()).Concat(new[] { destruction, cancel }).ToArray();
            return Task.FromResult(Dialogs.Answer("actionsheet", title, null, all));
        }

        /// <summary>
        /// The placeholder, maxLength and keyboard arguments are ignored in this stub. In
        /// Xamarin.Forms they are passed to the platform prompt, which shows the placeholder,
        /// limits the length and picks the keyboard.
        /// </summary>
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null,
            int maxLength = -1, Keyboard keyboard = default(Keyboard), string initialValue = "")
            => Task.FromResult(Dialogs.Prompt(title, message, accept, cancel, initialValue));

        /// <summary>
        /// Here ForceLayout only raises LayoutChanged and runs no layout pass. In Xamarin.Forms it
        /// re-runs size allocation at the page's current size, which lays out the children.
        /// </summary>
        public void ForceLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);

        internal virtual Page VisibleChild => null;

        // What the platform does when the page comes on screen.
        public void SendAppearing()
        {
            if (_hasAppeared) return;
            _hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            VisibleChild?.SendAppearing();
            Application.Current?.OnPageAppearing(this);
        }

        // What the platform does when the page leaves the screen (covered, popped or replaced).
        public void SendDisappearing()
        {
            if (!_hasAppeared) return;
            _hasAppeared = false;
            VisibleChild?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
            Application.Current?.OnPageDisappearing(this);
        }

        // What the hardware back button does; false means nothing handled it.
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        /// <summary>
        /// Here this returns true even when a ModalPopping handler sets Cancel and the modal page
        /// stays. In Xamarin.Forms the override returns false when the pop is cancelled.
        /// </summary>
        protected virtual bool OnBackButtonPressed()
        {
            if (!(RealParent is Application application) || ReferenceEquals(this, application.MainPage)) return false;
            _ = application.PopModalCore(true);
            return true;
        }

        protected override void OnSizeAllocated(double width, double height) => base.OnSizeAllocated(width, height);
        /// <summary>
        /// The body is empty in this stub, so children are never positioned. Xamarin.Forms lays out
        /// each child inside the given area, honouring Padding.
        /// </summary>
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        protected virtual void OnChildMeasureInvalidated(object sender, EventArgs e) { }
        protected void UpdateChildrenLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);
        protected override void OnParentSet() => base.OnParentSet();
    }

    public class TemplatedPage : Page
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedPage), null);
        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }
    }

    [ContentProperty("Content")]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) =>
            {
                var page = (ContentPage)b;
                if (o is View old) page.RemoveLogicalChild(old);
                if (n is View now) page.AddLogicalChild(now);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        protected override void OnBindingContextChanged() => base.OnBindingContextChanged();
    }

    public class NavigationPage : Page, IPageContainer<Page>
    {
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(Page), null);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarBackgroundProperty = BindableProperty.Create(nameof(BarBackground), typeof(Brush), typeof(NavigationPage), default(Brush));
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty TitleIconImageSourceProperty = BindableProperty.CreateAttached("TitleIconImageSource", typeof(ImageSource), typeof(NavigationPage), default(ImageSource));
        public static readonly BindableProperty IconColorProperty = BindableProperty.CreateAttached("IconColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanging: (b, o, n) => { if (o is View old && ReferenceEquals(old.Parent, b)) old.Parent = null; },
            propertyChanged: (b, o, n) => { if (n is View now && b is Element e) now.Parent = e; });
        static readonly BindablePropertyKey CurrentPagePropertyKey = BindableProperty.CreateReadOnly(nameof(CurrentPage), typeof(Page), typeof(NavigationPage), null);
        public static readonly BindableProperty CurrentPageProperty = CurrentPagePropertyKey.BindableProperty;
        static readonly BindablePropertyKey RootPagePropertyKey = BindableProperty.CreateReadOnly(nameof(RootPage), typeof(Page), typeof(NavigationPage), null);
        public static readonly BindableProperty RootPageProperty = RootPagePropertyKey.BindableProperty;

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage() { }

        public NavigationPage(Page root) { PushCore(root, false); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Brush BarBackground { get => (Brush)GetValue(BarBackgroundProperty); set => SetValue(BarBackgroundProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => (Page)GetValue(CurrentPageProperty);
        public Page RootPage => (Page)GetValue(RootPageProperty);
        internal IReadOnlyList<Page> Stack => _stack.ToList();
        internal override Page VisibleChild => CurrentPage;

        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;
        public event EventHandler<NavigationEventArgs> Pushed;

        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(Page page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);
        public static ImageSource GetTitleIconImageSource(BindableObject bindable) => (ImageSource)bindable.GetValue(TitleIconImageSourceProperty);
        public static void SetTitleIconImageSource(BindableObject bindable, ImageSource value) => bindable.SetValue(TitleIconImageSourceProperty, value);
        public static Color GetIconColor(BindableObject bindable) => (Color)bindable.GetValue(IconColorProperty);
        public static void SetIconColor(BindableObject bindable, Color value) => bindable.SetValue(IconColorProperty, value);

        public Task PushAsync(Page page) => PushCore(page, true);
        public Task PushAsync(Page page, bool animated) => PushCore(page, animated);
        public Task<Page> PopAsync() => PopCore(true);
        public Task<Page> PopAsync(bool animated) => PopCore(animated);
        public Task PopToRootAsync() => PopToRootCore(true);
        public Task PopToRootAsync(bool animated) => PopToRootCore(animated);

        void SetCurrent(Page page)
        {
            SetValue(CurrentPagePropertyKey, page);
            SetValue(RootPagePropertyKey, _stack.Count > 0 ? _stack[0] : null);
        }

        internal Task PushCore(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            // This stub only rejects a page that is already in this stack. A page parented
            // elsewhere, such as another NavigationPage, is accepted and re-parented.
            // Xamarin.Forms throws for any page that already has a parent.
            if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            var old = CurrentPage;
            _stack.Add(page);
            AddLogicalChild(page);
            SetCurrent(page);
            if (HasAppeared)
            {
                old?.SendDisappearing();
                page.SendAppearing();
            }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        internal Task<Page> PopCore(bool animated)
        {
            if (_stack.Count <= 1) return Task.FromResult<Page>(null);
            var popped = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            SetCurrent(_stack[_stack.Count - 1]);
            if (HasAppeared)
            {
                popped.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            RemoveLogicalChild(popped);
            Popped?.Invoke(this, new NavigationEventArgs(popped));
            return Task.FromResult(popped);
        }

        internal Task PopToRootCore(bool animated)
        {
            if (_stack.Count <= 1) return Task.CompletedTask;
            var current = CurrentPage;
            var removed = _stack.Skip(1).ToList();
            _stack.RemoveRange(1, _stack.Count - 1);
            SetCurrent(_stack[0]);
            if (HasAppeared)
            {
                current.SendDisappearing();
                _stack[0].SendAppearing();
            }
            foreach (var p in removed) RemoveLogicalChild(p);
            PoppedToRoot?.Invoke(this, new PoppedToRootEventArgs(_stack[0], removed));
            return Task.CompletedTask;
        }

        internal void InsertPageBeforeCore(Page page, Page before)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (before == null) throw new ArgumentNullException(nameof(before));
            int index = _stack.IndexOf(before);
            if (index < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            if (_stack.Contains(page)) throw new ArgumentException("Cannot insert page which is already in the navigation stack");
            _stack.Insert(index, page);
            AddLogicalChild(page);
            SetCurrent(CurrentPage);
        }

        internal void RemovePageCore(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (ReferenceEquals(page, CurrentPage) && ReferenceEquals(CurrentPage, RootPage))
                throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (ReferenceEquals(page, CurrentPage))
            {
                _ = PopCore(false);
                return;
            }
            if (!_stack.Remove(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            RemoveLogicalChild(page);
            SetCurrent(CurrentPage);
        }

        protected override bool OnBackButtonPressed()
        {
            var current = CurrentPage;
            if (current != null && current.SendBackButtonPressed()) return true;
            if (_stack.Count > 1)
            {
                _ = PopCore(true);
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    public class Shell : Page
    {
        public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty TabBarIsVisibleProperty = BindableProperty.CreateAttached("TabBarIsVisible", typeof(bool), typeof(Shell), true);
        public static Shell Current => Application.Current?.MainPage as Shell;
        public static bool GetNavBarIsVisible(BindableObject obj) => (bool)obj.GetValue(NavBarIsVisibleProperty);
        public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);
        public static bool GetTabBarIsVisible(BindableObject obj) => (bool)obj.GetValue(TabBarIsVisibleProperty);
        public static void SetTabBarIsVisible(BindableObject obj, bool value) => obj.SetValue(TabBarIsVisibleProperty, value);
    }

    // ---------- Application ----------

    public enum OSAppTheme { Unspecified, Light, Dark }

    public class AppThemeChangedEventArgs : EventArgs
    {
        public AppThemeChangedEventArgs(OSAppTheme appTheme) { RequestedTheme = appTheme; }
        public OSAppTheme RequestedTheme { get; }
    }

    public class Application : Element, IElementConfiguration<Application>
    {
        static Application s_current;

        readonly List<Page> _modalStack = new List<Page>();
        readonly PlatformConfigurationRegistry<Application> _platformConfigurationRegistry;
        ResourceDictionary _resources;
        Page _mainPage;
        bool _started;
        OSAppTheme _userAppTheme;

        public Application()
        {
            _platformConfigurationRegistry = new PlatformConfigurationRegistry<Application>(this);
            SetCurrentApplication(this);
        }

        public static Application Current { get => s_current; set => s_current = value; }
        public static void SetCurrentApplication(Application value) => Current = value;

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (ReferenceEquals(_mainPage, value)) return;
                OnPropertyChanging();
                TopPage?.SendDisappearing();
                _mainPage?.SendDisappearing();
                foreach (var modal in _modalStack.ToList()) modal.Parent = null;
                _modalStack.Clear();
                if (_mainPage != null) RemoveLogicalChild(_mainPage);
                _mainPage = value;
                AddLogicalChild(value);
                if (_started) value.SendAppearing();
                OnPropertyChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (_resources == null) Resources = new ResourceDictionary();
                return _resources;
            }
            set
            {
                if (ReferenceEquals(_resources, value)) return;
                OnPropertyChanging();
                if (_resources != null) _resources.ValuesChanged -= OnOwnResourcesChanged;
                _resources = value;
                if (_resources != null) _resources.ValuesChanged += OnOwnResourcesChanged;
                OnResourcesChanged(null);
                DynamicResources.Changed(null);
                OnPropertyChanged();
            }
        }

        internal bool HasResources => _resources != null;
        void OnOwnResourcesChanged(string key) => OnResourcesChanged(key);
        internal override ResourceDictionary OwnResources => _resources;

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        /// <summary>
        /// This stub writes nothing, so Properties last only as long as this Application object.
        /// Xamarin.Forms saves Properties to persistent storage and loads them again on the next
        /// launch.
        /// </summary>
        public Task SavePropertiesAsync() => Task.CompletedTask;

        /// <summary>
        /// With no UserAppTheme set, this stub always reports Light. Xamarin.Forms asks the
        /// platform for the system theme and can return Dark.
        /// </summary>
        public OSAppTheme RequestedTheme => _userAppTheme != OSAppTheme.Unspecified ? _userAppTheme : OSAppTheme.Light;
        public OSAppTheme UserAppTheme
        {
            get => _userAppTheme;
            set
            {
                _userAppTheme = value;
                RequestedThemeChanged?.Invoke(this, new AppThemeChangedEventArgs(RequestedTheme));
            }
        }

        // The page on screen: the top modal page, else MainPage.
        internal Page TopPage => _modalStack.Count > 0 ? _modalStack[_modalStack.Count - 1] : _mainPage;
        internal IReadOnlyList<Page> ModalPages => _modalStack.ToList();

        public event EventHandler<AppThemeChangedEventArgs> RequestedThemeChanged;
        public event EventHandler<Page> PageAppearing;
        public event EventHandler<Page> PageDisappearing;
        public event EventHandler<ModalPushingEventArgs> ModalPushing;
        public event EventHandler<ModalPushedEventArgs> ModalPushed;
        public event EventHandler<ModalPoppingEventArgs> ModalPopping;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;

        public IPlatformElementConfiguration<T, Application> On<T>() where T : IConfigPlatform => _platformConfigurationRegistry.On<T>();

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        protected virtual void OnAppLinkRequestReceived(Uri uri) { }

        // What the platform does at launch: OnStart, then the page on screen appears.
        public void SendStart()
        {
            OnStart();
            if (_started) return;
            _started = true;
            TopPage?.SendAppearing();
        }

        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
        public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri);

        internal void OnPageAppearing(Page page) => PageAppearing?.Invoke(this, page);
        internal void OnPageDisappearing(Page page) => PageDisappearing?.Invoke(this, page);

        internal Task PushModalCore(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_modalStack.Contains(page)) throw new InvalidOperationException("The page is already in the modal stack");
            ModalPushing?.Invoke(this, new ModalPushingEventArgs(page));
            var covered = TopPage;
            page.Parent = this;
            _modalStack.Add(page);
            if (_started)
            {
                covered?.SendDisappearing();
                page.SendAppearing();
            }
            ModalPushed?.Invoke(this, new ModalPushedEventArgs(page));
            return Task.CompletedTask;
        }

        internal Task<Page> PopModalCore(bool animated)
        {
            if (_modalStack.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = _modalStack[_modalStack.Count - 1];
            var args = new ModalPoppingEventArgs(page);
            ModalPopping?.Invoke(this, args);
            if (args.Cancel) return Task.FromResult<Page>(null);
            _modalStack.RemoveAt(_modalStack.Count - 1);
            if (_started)
            {
                page.SendDisappearing();
                TopPage?.SendAppearing();
            }
            if (ReferenceEquals(page.Parent, this)) page.Parent = null;
            ModalPopped?.Invoke(this, new ModalPoppedEventArgs(page));
            return Task.FromResult(page);
        }
    }
}
