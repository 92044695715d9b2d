// Stand-in for Xamarin.Forms 4.8 (not the real package): templates, list views (ListView, CollectionView, CarouselView), cells, SwipeView, Expander and RefreshView. Lists keep ItemsSource/selection and raise events; they create no cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    // ---------- templates ----------

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }

        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();

        public void SetBinding(BindableProperty property, BindingBase binding)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            Values.Remove(property);
            Bindings[property] = binding;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            Bindings.Remove(property);
            Values[property] = value;
        }

        public override object CreateContent()
        {
            var content = base.CreateContent();
            if (content is BindableObject bindable)
            {
                foreach (var kv in Values) bindable.SetValue(kv.Key, kv.Value);
                foreach (var kv in Bindings) bindable.SetBinding(kv.Key, kv.Value);
            }
            return content;
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            if (template is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    // ---------- event args ----------

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) : this(selectedItem, -1) { }
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item) : this(group, item, -1) { }
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public sealed class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item, int itemIndex) { Item = item; ItemIndex = itemIndex; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        static readonly IReadOnlyList<object> s_empty = new List<object>(0);

        public SelectionChangedEventArgs(object previousSelection, object currentSelection)
        {
            PreviousSelection = previousSelection != null ? new List<object> { previousSelection } : s_empty;
            CurrentSelection = currentSelection != null ? new List<object> { currentSelection } : s_empty;
        }

        public SelectionChangedEventArgs(IList<object> previousSelection, IList<object> currentSelection)
        {
            PreviousSelection = new List<object>(previousSelection ?? throw new ArgumentNullException(nameof(previousSelection)));
            CurrentSelection = new List<object>(currentSelection ?? throw new ArgumentNullException(nameof(currentSelection)));
        }

        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public class CurrentItemChangedEventArgs : EventArgs
    {
        public CurrentItemChangedEventArgs(object previousItem, object currentItem) { PreviousItem = previousItem; CurrentItem = currentItem; }
        public object PreviousItem { get; }
        public object CurrentItem { get; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int previousPosition, int currentPosition) { PreviousPosition = previousPosition; CurrentPosition = currentPosition; }
        public int PreviousPosition { get; }
        public int CurrentPosition { get; }
    }

    public class ItemsViewScrolledEventArgs : EventArgs
    {
        public double HorizontalDelta { get; set; }
        public double VerticalDelta { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public int FirstVisibleItemIndex { get; set; }
        public int CenterItemIndex { get; set; }
        public int LastVisibleItemIndex { get; set; }
    }

    public class ScrollToRequestEventArgs : EventArgs
    {
        public ScrollToRequestEventArgs(object item, object group, ScrollToPosition position, bool isAnimated)
        {
            Item = item; Group = group; ScrollToPosition = position; IsAnimated = isAnimated; Mode = ScrollToMode.Element;
        }
        public ScrollToRequestEventArgs(int index, int groupIndex, ScrollToPosition position, bool isAnimated)
        {
            Index = index; GroupIndex = groupIndex; ScrollToPosition = position; IsAnimated = isAnimated; Mode = ScrollToMode.Position;
        }
        public ScrollToMode Mode { get; }
        public ScrollToPosition ScrollToPosition { get; }
        public bool IsAnimated { get; }
        public int Index { get; }
        public int GroupIndex { get; }
        public object Item { get; }
        public object Group { get; }
    }

    public enum ScrollToMode { Element, Position }

    internal static class ItemsHelper
    {
        public static int IndexOf(IEnumerable source, object item)
        {
            if (source == null) return -1;
            if (source is IList list) return list.IndexOf(item);
            int i = 0;
            foreach (var o in source) { if (Equals(o, item)) return i; i++; }
            return -1;
        }

        public static object ElementAt(IEnumerable source, int index)
        {
            if (source == null || index < 0) return null;
            if (source is IList list) return index < list.Count ? list[index] : null;
            return source.Cast<object>().Skip(index).FirstOrDefault();
        }

        public static int Count(IEnumerable source) => source == null ? 0 : source is ICollection c ? c.Count : source.Cast<object>().Count();
    }

    // ---------- ListView ----------

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null);

        internal ItemsView() { }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        protected virtual TVisual CreateDefault(object item) => null;
    }

    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1 << 0, RecycleElementAndDataTemplate = 1 << 1 | RecycleElement }
    public enum ListViewSelectionMode { None, Single }
    public enum SeparatorVisibility { Default = 0, None = 1 }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null, propertyChanged: ReplaceChild);
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ListView), null);
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null, propertyChanged: ReplaceChild);
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(ListView), null);
        /// <summary>
        /// The index given to ItemSelected is the item's position in ItemsSource itself, so with
        /// grouping on, an item inside a group is not found and the index is -1; Xamarin.Forms
        /// gives the item's index counted across all groups instead.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(n, ItemsHelper.IndexOf(((ListView)b).ItemsSource, n))));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single,
            propertyChanged: (b, o, n) => { if ((ListViewSelectionMode)n == ListViewSelectionMode.None) ((ListView)b).SelectedItem = null; });
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), null);
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty RefreshControlColorProperty = BindableProperty.Create(nameof(RefreshControlColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);

        BindingBase _groupDisplayBinding;
        BindingBase _groupShortNameBinding;

        public ListView() { }
        public ListView(ListViewCachingStrategy cachingStrategy) { CachingStrategy = cachingStrategy; }

        public ListViewCachingStrategy CachingStrategy { get; private set; }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public Color RefreshControlColor { get => (Color)GetValue(RefreshControlColorProperty); set => SetValue(RefreshControlColorProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public BindingBase GroupDisplayBinding { get => _groupDisplayBinding; set { OnPropertyChanging(); _groupDisplayBinding = value; OnPropertyChanged(); } }
        public BindingBase GroupShortNameBinding { get => _groupShortNameBinding; set { OnPropertyChanging(); _groupShortNameBinding = value; OnPropertyChanged(); } }

        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler Refreshing;
        public event EventHandler<ScrolledEventArgs> Scrolled;
        public event EventHandler<ScrollToRequestedEventArgs> ScrollToRequested;

        bool RefreshAllowed => RefreshCommand == null || RefreshCommand.CanExecute(null);

        public void BeginRefresh()
        {
            if (!RefreshAllowed) return;
            SetValueCore(IsRefreshingProperty, true, false);
            Refreshing?.Invoke(this, EventArgs.Empty);
            RefreshCommand?.Execute(null);
        }

        public void EndRefresh() => SetValueCore(IsRefreshingProperty, false, false);

        // What the user's pull-to-refresh does.
        public void SendRefreshing() => BeginRefresh();

        public void ScrollTo(object item, ScrollToPosition position, bool animated)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestedEventArgs(item, null, position, animated));

        /// <summary>
        /// This stub raises the request even when IsGroupingEnabled is false, whereas Xamarin.Forms
        /// throws InvalidOperationException from this overload when grouping is not enabled.
        /// </summary>
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestedEventArgs(item, group, position, animated));

        // Stand-in helpers: what the user's tap on a row, or a row coming into view, does.
        public void SendItemTapped(object item) => SendItemTapped(item, null);

        /// <summary>
        /// No cell exists here, so a tap reaches no cell's OnTapped, and a TextCell's Command never
        /// runs through the list; Xamarin.Forms also calls OnTapped on the tapped row's cell.
        /// </summary>
        public void SendItemTapped(object item, object group)
        {
            if (!IsEnabled) return;
            if (SelectionMode != ListViewSelectionMode.None) SetValueCore(SelectedItemProperty, item, false);
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item, ItemsHelper.IndexOf(ItemsSource, item)));
        }

        public void SendItemAppearing(object item) => ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item, ItemsHelper.IndexOf(ItemsSource, item)));
        public void SendItemDisappearing(object item) => ItemDisappearing?.Invoke(this, new ItemVisibilityEventArgs(item, ItemsHelper.IndexOf(ItemsSource, item)));
        public void SendScrolled(ScrolledEventArgs args) => Scrolled?.Invoke(this, args);

        protected override Cell CreateDefault(object item) => new TextCell { Text = item?.ToString() };

        // A header or footer view is the list's child: it takes the list's binding context.
        static void ReplaceChild(BindableObject list, object oldView, object newView)
        {
            if (oldView is View old) ((ListView)list).RemoveLogicalChild(old);
            if (newView is View now) ((ListView)list).AddLogicalChild(now);
        }
    }

    public class ScrollToRequestedEventArgs : EventArgs
    {
        public ScrollToRequestedEventArgs(object item, object group, ScrollToPosition position, bool shouldAnimate)
        {
            Item = item; Group = group; Position = position; ShouldAnimate = shouldAnimate;
        }
        public object Item { get; }
        public object Group { get; }
        public ScrollToPosition Position { get; }
        public bool ShouldAnimate { get; }
    }

    // ---------- cells ----------

    public abstract class Cell : Element
    {
        public const int DefaultCellHeight = 40;
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        readonly ObservableCollection<MenuItem> _contextActions = new ObservableCollection<MenuItem>();
        double _height = -1;

        protected Cell()
        {
            _contextActions.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (MenuItem m in e.NewItems) m.Parent = this;
                if (e.OldItems != null) foreach (MenuItem m in e.OldItems) if (ReferenceEquals(m.Parent, this)) m.Parent = null;
            };
        }

        public IList<MenuItem> ContextActions => _contextActions;
        public bool HasContextActions => _contextActions.Count > 0 && IsEnabled;
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get => _height; set { if (_height == value) return; OnPropertyChanging(); _height = value; OnPropertyChanged(); } }
        /// <summary>
        /// In this stub the parent list is ignored, so it gives Height when it is positive and
        /// otherwise 40. Xamarin.Forms looks at the parent ListView or TableView: it uses Height
        /// only when that parent has HasUnevenRows and Height is positive, and otherwise uses the
        /// parent's RowHeight.
        /// </summary>
        public double RenderHeight => Height > 0 ? Height : DefaultCellHeight;

        internal override IEnumerable<Element> ContextChildren => base.ContextChildren.Concat(_contextActions);

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler Tapped;
        public event EventHandler ForceUpdateSizeRequested;

        /// <summary>
        /// This stub raises ForceUpdateSizeRequested on every call. Xamarin.Forms raises it only
        /// when the parent ListView or TableView has HasUnevenRows, and skips the call while an
        /// earlier request is still queued.
        /// </summary>
        public void ForceUpdateSize() => ForceUpdateSizeRequested?.Invoke(this, EventArgs.Empty);
        public void SendAppearing() { OnAppearing(); Appearing?.Invoke(this, EventArgs.Empty); }
        public void SendDisappearing() { OnDisappearing(); Disappearing?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected internal virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected override void OnBindingContextChanged() => base.OnBindingContextChanged();
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View _view;

        public View View
        {
            get => _view;
            set
            {
                if (ReferenceEquals(_view, value)) return;
                OnPropertyChanging();
                if (_view != null) RemoveLogicalChild(_view);
                _view = value;
                if (_view != null) AddLogicalChild(_view);
                OnPropertyChanged();
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), default(ICommand));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), default(object));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), default(string));
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), default(string));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty DetailColorProperty = BindableProperty.Create(nameof(DetailColor), typeof(Color), typeof(TextCell), Color.Default);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }

        /// <summary>
        /// Here IsEnabled stays as set, whatever the command reports. Xamarin.Forms listens to the
        /// Command's CanExecuteChanged and sets the cell's IsEnabled to
        /// CanExecute(CommandParameter).
        /// </summary>
        protected internal override void OnTapped()
        {
            base.OnTapped();
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
        }
    }

    // ---------- CollectionView family ----------

    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum SnapPointsType { None, Mandatory, MandatorySingle }
    public enum SnapPointsAlignment { Start, Center, End }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }
    public enum ItemsUpdatingScrollMode { KeepItemsInView = 0, KeepScrollOffset, KeepLastItemInView }
    public enum SelectionMode { None, Single, Multiple }

    [TypeConverter(typeof(ItemsLayoutTypeConverter))]
    public interface IItemsLayout : System.ComponentModel.INotifyPropertyChanged { }

    public abstract class ItemsLayout : BindableObject, IItemsLayout
    {
        public static readonly BindableProperty SnapPointsAlignmentProperty = BindableProperty.Create(nameof(SnapPointsAlignment), typeof(SnapPointsAlignment), typeof(ItemsLayout), SnapPointsAlignment.Start);
        public static readonly BindableProperty SnapPointsTypeProperty = BindableProperty.Create(nameof(SnapPointsType), typeof(SnapPointsType), typeof(ItemsLayout), SnapPointsType.None);

        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }

        public ItemsLayoutOrientation Orientation { get; }
        public SnapPointsAlignment SnapPointsAlignment { get => (SnapPointsAlignment)GetValue(SnapPointsAlignmentProperty); set => SetValue(SnapPointsAlignmentProperty, value); }
        public SnapPointsType SnapPointsType { get => (SnapPointsType)GetValue(SnapPointsTypeProperty); set => SetValue(SnapPointsTypeProperty, value); }
    }

    public class LinearItemsLayout : ItemsLayout
    {
        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(double), typeof(LinearItemsLayout), default(double),
            validateValue: (b, v) => (double)v >= 0);

        public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public static readonly IItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        public static readonly IItemsLayout CarouselVertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { SnapPointsType = SnapPointsType.MandatorySingle, SnapPointsAlignment = SnapPointsAlignment.Center };
        public static readonly IItemsLayout CarouselDefault = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { SnapPointsType = SnapPointsType.MandatorySingle, SnapPointsAlignment = SnapPointsAlignment.Center };

        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }

        public double ItemSpacing { get => (double)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
    }

    public class GridItemsLayout : ItemsLayout
    {
        public static readonly BindableProperty SpanProperty = BindableProperty.Create(nameof(Span), typeof(int), typeof(GridItemsLayout), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty VerticalItemSpacingProperty = BindableProperty.Create(nameof(VerticalItemSpacing), typeof(double), typeof(GridItemsLayout), default(double),
            validateValue: (b, v) => (double)v >= 0);
        public static readonly BindableProperty HorizontalItemSpacingProperty = BindableProperty.Create(nameof(HorizontalItemSpacing), typeof(double), typeof(GridItemsLayout), default(double),
            validateValue: (b, v) => (double)v >= 0);

        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) { Span = span; }

        public int Span { get => (int)GetValue(SpanProperty); set => SetValue(SpanProperty, value); }
        public double VerticalItemSpacing { get => (double)GetValue(VerticalItemSpacingProperty); set => SetValue(VerticalItemSpacingProperty, value); }
        public double HorizontalItemSpacing { get => (double)GetValue(HorizontalItemSpacingProperty); set => SetValue(HorizontalItemSpacingProperty, value); }
    }

    public class ItemsLayoutTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value?.Trim() ?? "";
            if (v == "VerticalList") return LinearItemsLayout.Vertical;
            if (v == "HorizontalList") return LinearItemsLayout.Horizontal;
            var parts = v.Split(',');
            int span = parts.Length > 1 ? int.Parse(parts[1].Trim(), System.Globalization.CultureInfo.InvariantCulture) : 1;
            if (parts[0].Trim() == "VerticalGrid") return new GridItemsLayout(span, ItemsLayoutOrientation.Vertical);
            if (parts[0].Trim() == "HorizontalGrid") return new GridItemsLayout(span, ItemsLayoutOrientation.Horizontal);
            throw ConverterHelpers.Fail(value, typeof(IItemsLayout));
        }
    }

    public class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null);
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null);
        public static readonly BindableProperty EmptyViewTemplateProperty = BindableProperty.Create(nameof(EmptyViewTemplate), typeof(DataTemplate), typeof(ItemsView), null);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);
        public static readonly BindableProperty RemainingItemsThresholdProperty = BindableProperty.Create(nameof(RemainingItemsThreshold), typeof(int), typeof(ItemsView), -1,
            validateValue: (b, v) => (int)v >= -1);
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty = BindableProperty.Create(nameof(RemainingItemsThresholdReachedCommand), typeof(ICommand), typeof(ItemsView), null);
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandParameterProperty = BindableProperty.Create(nameof(RemainingItemsThresholdReachedCommandParameter), typeof(object), typeof(ItemsView), default(object));
        public static readonly BindableProperty ItemsUpdatingScrollModeProperty = BindableProperty.Create(nameof(ItemsUpdatingScrollMode), typeof(ItemsUpdatingScrollMode), typeof(ItemsView), default(ItemsUpdatingScrollMode));

        protected internal ItemsView() { }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public DataTemplate EmptyViewTemplate { get => (DataTemplate)GetValue(EmptyViewTemplateProperty); set => SetValue(EmptyViewTemplateProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public int RemainingItemsThreshold { get => (int)GetValue(RemainingItemsThresholdProperty); set => SetValue(RemainingItemsThresholdProperty, value); }
        public ICommand RemainingItemsThresholdReachedCommand { get => (ICommand)GetValue(RemainingItemsThresholdReachedCommandProperty); set => SetValue(RemainingItemsThresholdReachedCommandProperty, value); }
        public object RemainingItemsThresholdReachedCommandParameter { get => GetValue(RemainingItemsThresholdReachedCommandParameterProperty); set => SetValue(RemainingItemsThresholdReachedCommandParameterProperty, value); }
        public ItemsUpdatingScrollMode ItemsUpdatingScrollMode { get => (ItemsUpdatingScrollMode)GetValue(ItemsUpdatingScrollModeProperty); set => SetValue(ItemsUpdatingScrollModeProperty, value); }

        public event EventHandler RemainingItemsThresholdReached;
        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;
        public event EventHandler<ScrollToRequestEventArgs> ScrollToRequested;

        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestEventArgs(index, groupIndex, position, animate));

        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestEventArgs(item, group, position, animate));

        // What the platform does when the user scrolls near the end of the list.
        public void SendRemainingItemsThresholdReached()
        {
            RemainingItemsThresholdReached?.Invoke(this, EventArgs.Empty);
            var cmd = RemainingItemsThresholdReachedCommand;
            var p = RemainingItemsThresholdReachedCommandParameter;
            if (cmd != null && cmd.CanExecute(p)) cmd.Execute(p);
            OnRemainingItemsThresholdReached();
        }

        public void SendScrolled(ItemsViewScrolledEventArgs e)
        {
            Scrolled?.Invoke(this, e);
            OnScrolled(e);
        }

        protected virtual void OnRemainingItemsThresholdReached() { }
        protected virtual void OnScrolled(ItemsViewScrolledEventArgs e) { }
        internal virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue) { }
    }

    public class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(StructuredItemsView), null);
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(StructuredItemsView), null);
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(StructuredItemsView), null);
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(StructuredItemsView), null);
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(StructuredItemsView), LinearItemsLayout.Vertical);
        public static readonly BindableProperty ItemSizingStrategyProperty = BindableProperty.Create(nameof(ItemSizingStrategy), typeof(ItemSizingStrategy), typeof(StructuredItemsView), ItemSizingStrategy.MeasureAllItems);

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public ItemSizingStrategy ItemSizingStrategy { get => (ItemSizingStrategy)GetValue(ItemSizingStrategyProperty); set => SetValue(ItemSizingStrategyProperty, value); }
    }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).OnSelectionModeChanged((SelectionMode)o, (SelectionMode)n));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), default(object), BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).RaiseSelectionChanged(new SelectionChangedEventArgs(o, n)));
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList<object>), typeof(SelectableItemsView), null, BindingMode.OneWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).OnSelectedItemsReplaced((IList<object>)o, (IList<object>)n),
            defaultValueCreator: b => ((SelectableItemsView)b).NewSelectionList());
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SelectableItemsView));
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SelectableItemsView));

        List<object> _lastSelection = new List<object>();

        ObservableCollection<object> NewSelectionList()
        {
            var list = new ObservableCollection<object>();
            list.CollectionChanged += OnSelectedItemsChanged;
            return list;
        }

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList<object> SelectedItems { get => (IList<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public void UpdateSelectedItems(IList<object> newSelection)
        {
            var selected = SelectedItems;
            if (selected is INotifyCollectionChanged ncc) ncc.CollectionChanged -= OnSelectedItemsChanged;
            selected.Clear();
            foreach (var item in newSelection) selected.Add(item);
            if (selected is INotifyCollectionChanged n2) n2.CollectionChanged += OnSelectedItemsChanged;
            OnSelectedItemsChanged(selected, null);
        }

        void OnSelectedItemsReplaced(IList<object> oldList, IList<object> newList)
        {
            if (oldList is INotifyCollectionChanged o) o.CollectionChanged -= OnSelectedItemsChanged;
            if (newList is INotifyCollectionChanged n) n.CollectionChanged += OnSelectedItemsChanged;
            OnSelectedItemsChanged(newList, null);
        }

        void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var current = (SelectedItems ?? new List<object>()).ToList();
            var previous = _lastSelection;
            _lastSelection = current;
            RaiseSelectionChanged(new SelectionChangedEventArgs(previous, current));
        }

        void OnSelectionModeChanged(SelectionMode oldMode, SelectionMode newMode)
        {
            if (oldMode == SelectionMode.Single && newMode != SelectionMode.Single) SelectedItem = null;
            else if (oldMode == SelectionMode.Multiple && newMode != SelectionMode.Multiple && SelectedItems.Count > 0) SelectedItems.Clear();
        }

        void RaiseSelectionChanged(SelectionChangedEventArgs args)
        {
            var cmd = SelectionChangedCommand;
            var p = SelectionChangedCommandParameter;
            if (cmd != null && cmd.CanExecute(p)) cmd.Execute(p);
            SelectionChanged?.Invoke(this, args);
            OnSelectionChanged(args);
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs args) { }
    }

    public class GroupableItemsView : SelectableItemsView
    {
        public static readonly BindableProperty IsGroupedProperty = BindableProperty.Create(nameof(IsGrouped), typeof(bool), typeof(GroupableItemsView), false);
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(GroupableItemsView), default(DataTemplate));
        public static readonly BindableProperty GroupFooterTemplateProperty = BindableProperty.Create(nameof(GroupFooterTemplate), typeof(DataTemplate), typeof(GroupableItemsView), default(DataTemplate));

        public bool IsGrouped { get => (bool)GetValue(IsGroupedProperty); set => SetValue(IsGroupedProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public DataTemplate GroupFooterTemplate { get => (DataTemplate)GetValue(GroupFooterTemplateProperty); set => SetValue(GroupFooterTemplateProperty, value); }
    }

    public class CollectionView : GroupableItemsView { }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PeekAreaInsetsProperty = BindableProperty.Create(nameof(PeekAreaInsets), typeof(Thickness), typeof(CarouselView), default(Thickness));
        public static readonly BindableProperty IsBounceEnabledProperty = BindableProperty.Create(nameof(IsBounceEnabled), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty IsScrollAnimatedProperty = BindableProperty.Create(nameof(IsScrollAnimated), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(CarouselView), default(object), BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnCurrentItemChanged(o, n));
        public static readonly BindableProperty CurrentItemChangedCommandProperty = BindableProperty.Create(nameof(CurrentItemChangedCommand), typeof(ICommand), typeof(CarouselView));
        public static readonly BindableProperty CurrentItemChangedCommandParameterProperty = BindableProperty.Create(nameof(CurrentItemChangedCommandParameter), typeof(object), typeof(CarouselView));
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), default(int), BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnPositionChanged((int)o, (int)n));
        public static readonly BindableProperty PositionChangedCommandProperty = BindableProperty.Create(nameof(PositionChangedCommand), typeof(ICommand), typeof(CarouselView));
        public static readonly BindableProperty PositionChangedCommandParameterProperty = BindableProperty.Create(nameof(PositionChangedCommandParameter), typeof(object), typeof(CarouselView));
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(LinearItemsLayout), typeof(CarouselView), LinearItemsLayout.CarouselDefault);
        public static readonly BindableProperty IndicatorViewProperty = BindableProperty.Create(nameof(IndicatorView), typeof(IndicatorView), typeof(CarouselView),
            propertyChanged: (b, o, n) => { if (n is IndicatorView iv) iv.SetItemsSourceBy((CarouselView)b); });
        /// <summary>
        /// The key is never used in this stub, so IsDragging always reads false. In Xamarin.Forms
        /// the platform sets it while the user drags the carousel.
        /// </summary>
        static readonly BindablePropertyKey IsDraggingPropertyKey = BindableProperty.CreateReadOnly(nameof(IsDragging), typeof(bool), typeof(CarouselView), false);
        public static readonly BindableProperty IsDraggingProperty = IsDraggingPropertyKey.BindableProperty;
        public static readonly BindableProperty NumberOfSideItemsProperty = BindableProperty.Create(nameof(NumberOfSideItems), typeof(int), typeof(CarouselView), 0);

        bool _syncing;
        INotifyCollectionChanged _observed;

        public Thickness PeekAreaInsets { get => (Thickness)GetValue(PeekAreaInsetsProperty); set => SetValue(PeekAreaInsetsProperty, value); }
        public bool IsBounceEnabled { get => (bool)GetValue(IsBounceEnabledProperty); set => SetValue(IsBounceEnabledProperty, value); }
        public bool IsSwipeEnabled { get => (bool)GetValue(IsSwipeEnabledProperty); set => SetValue(IsSwipeEnabledProperty, value); }
        public bool IsScrollAnimated { get => (bool)GetValue(IsScrollAnimatedProperty); set => SetValue(IsScrollAnimatedProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public ICommand CurrentItemChangedCommand { get => (ICommand)GetValue(CurrentItemChangedCommandProperty); set => SetValue(CurrentItemChangedCommandProperty, value); }
        public object CurrentItemChangedCommandParameter { get => GetValue(CurrentItemChangedCommandParameterProperty); set => SetValue(CurrentItemChangedCommandParameterProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public ICommand PositionChangedCommand { get => (ICommand)GetValue(PositionChangedCommandProperty); set => SetValue(PositionChangedCommandProperty, value); }
        public object PositionChangedCommandParameter { get => GetValue(PositionChangedCommandParameterProperty); set => SetValue(PositionChangedCommandParameterProperty, value); }
        [TypeConverter(typeof(ItemsLayoutTypeConverter))]
        public LinearItemsLayout ItemsLayout { get => (LinearItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public IndicatorView IndicatorView { get => (IndicatorView)GetValue(IndicatorViewProperty); set => SetValue(IndicatorViewProperty, value); }
        public bool IsDragging => (bool)GetValue(IsDraggingProperty);
        public int NumberOfSideItems { get => (int)GetValue(NumberOfSideItemsProperty); set => SetValue(NumberOfSideItemsProperty, value); }
        public ObservableCollection<View> VisibleViews { get; } = new ObservableCollection<View>();

        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;
        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        internal override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (_observed != null) _observed.CollectionChanged -= OnCollectionChanged;
            _observed = newValue as INotifyCollectionChanged;
            if (_observed != null) _observed.CollectionChanged += OnCollectionChanged;
            Resync();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Resync();

        void Resync()
        {
            int count = ItemsHelper.Count(ItemsSource);
            if (count == 0) { CurrentItem = null; return; }
            int index = ItemsHelper.IndexOf(ItemsSource, CurrentItem);
            if (index < 0) index = Math.Min(Math.Max(0, Position), count - 1);
            Position = index;
            CurrentItem = ItemsHelper.ElementAt(ItemsSource, index);
        }

        void OnPositionChanged(int oldPosition, int newPosition)
        {
            if (!_syncing)
            {
                _syncing = true;
                try { CurrentItem = ItemsHelper.ElementAt(ItemsSource, newPosition); }
                finally { _syncing = false; }
            }
            var cmd = PositionChangedCommand;
            var p = PositionChangedCommandParameter;
            if (cmd != null && cmd.CanExecute(p)) cmd.Execute(p);
            PositionChanged?.Invoke(this, new PositionChangedEventArgs(oldPosition, newPosition));
            OnPositionChanged(new PositionChangedEventArgs(oldPosition, newPosition));
        }

        void OnCurrentItemChanged(object oldItem, object newItem)
        {
            if (!_syncing)
            {
                int index = ItemsHelper.IndexOf(ItemsSource, newItem);
                if (index >= 0)
                {
                    _syncing = true;
                    try { Position = index; }
                    finally { _syncing = false; }
                }
            }
            var cmd = CurrentItemChangedCommand;
            var p = CurrentItemChangedCommandParameter;
            if (cmd != null && cmd.CanExecute(p)) cmd.Execute(p);
            CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs(oldItem, newItem));
            OnCurrentItemChanged(new CurrentItemChangedEventArgs(oldItem, newItem));
        }

        protected virtual void OnPositionChanged(PositionChangedEventArgs args) { }
        protected virtual void OnCurrentItemChanged(EventArgs args) { }
    }

    public enum IndicatorShape { Circle, Square }

    public class IndicatorView : TemplatedView
    {
        public static readonly BindableProperty IndicatorsShapeProperty = BindableProperty.Create(nameof(IndicatorsShape), typeof(IndicatorShape), typeof(IndicatorView), IndicatorShape.Circle);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(IndicatorView), default(int), BindingMode.TwoWay);
        public static readonly BindableProperty CountProperty = BindableProperty.Create(nameof(Count), typeof(int), typeof(IndicatorView), default(int));
        public static readonly BindableProperty MaximumVisibleProperty = BindableProperty.Create(nameof(MaximumVisible), typeof(int), typeof(IndicatorView), int.MaxValue);
        public static readonly BindableProperty IndicatorTemplateProperty = BindableProperty.Create(nameof(IndicatorTemplate), typeof(DataTemplate), typeof(IndicatorView), default(DataTemplate));
        public static readonly BindableProperty HideSingleProperty = BindableProperty.Create(nameof(HideSingle), typeof(bool), typeof(IndicatorView), true);
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(IndicatorView), Color.Default);
        public static readonly BindableProperty SelectedIndicatorColorProperty = BindableProperty.Create(nameof(SelectedIndicatorColor), typeof(Color), typeof(IndicatorView), Color.Default);
        public static readonly BindableProperty IndicatorSizeProperty = BindableProperty.Create(nameof(IndicatorSize), typeof(double), typeof(IndicatorView), 6.0);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(IndicatorView), null,
            propertyChanged: (b, o, n) => ((IndicatorView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        INotifyCollectionChanged _observed;

        public IndicatorShape IndicatorsShape { get => (IndicatorShape)GetValue(IndicatorsShapeProperty); set => SetValue(IndicatorsShapeProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public int Count { get => (int)GetValue(CountProperty); set => SetValue(CountProperty, value); }
        public int MaximumVisible { get => (int)GetValue(MaximumVisibleProperty); set => SetValue(MaximumVisibleProperty, value); }
        public DataTemplate IndicatorTemplate { get => (DataTemplate)GetValue(IndicatorTemplateProperty); set => SetValue(IndicatorTemplateProperty, value); }
        public bool HideSingle { get => (bool)GetValue(HideSingleProperty); set => SetValue(HideSingleProperty, value); }
        public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
        public Color SelectedIndicatorColor { get => (Color)GetValue(SelectedIndicatorColorProperty); set => SetValue(SelectedIndicatorColorProperty, value); }
        public double IndicatorSize { get => (double)GetValue(IndicatorSizeProperty); set => SetValue(IndicatorSizeProperty, value); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        internal void SetItemsSourceBy(ItemsView itemsView)
        {
            SetBinding(ItemsSourceProperty, new Binding(nameof(ItemsView.ItemsSource), source: itemsView));
            if (itemsView is CarouselView) SetBinding(PositionProperty, new Binding(nameof(CarouselView.Position), source: itemsView));
        }

        void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (_observed != null) _observed.CollectionChanged -= OnCollectionChanged;
            _observed = newValue as INotifyCollectionChanged;
            if (_observed != null) _observed.CollectionChanged += OnCollectionChanged;
            Count = ItemsHelper.Count(newValue);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Count = ItemsHelper.Count(ItemsSource);
    }

    // ---------- SwipeView ----------

    public enum SwipeMode { Reveal, Execute }
    public enum SwipeBehaviorOnInvoked { Auto, Close, RemainOpen }
    public enum OpenSwipeItem { LeftItems, TopItems, RightItems, BottomItems }

    public interface ISwipeItem
    {
        ICommand Command { get; set; }
        object CommandParameter { get; set; }
        event EventHandler<EventArgs> Invoked;
        void OnInvoked();
    }

    public class SwipeItems : Element, IList<ISwipeItem>, INotifyCollectionChanged
    {
        public static readonly BindableProperty ModeProperty = BindableProperty.Create(nameof(Mode), typeof(SwipeMode), typeof(SwipeItems), SwipeMode.Reveal);
        public static readonly BindableProperty SwipeBehaviorOnInvokedProperty = BindableProperty.Create(nameof(SwipeBehaviorOnInvoked), typeof(SwipeBehaviorOnInvoked), typeof(SwipeItems), SwipeBehaviorOnInvoked.Auto);

        readonly ElementCollection<ISwipeItem> _items;

        public SwipeItems()
        {
            _items = new ElementCollection<ISwipeItem>(i => { if (i is Element e) e.Parent = this; }, i => { if (i is Element e && ReferenceEquals(e.Parent, this)) e.Parent = null; });
            _items.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
        }

        public SwipeItems(IEnumerable<ISwipeItem> swipeItems) : this()
        {
            foreach (var item in swipeItems ?? throw new ArgumentNullException(nameof(swipeItems))) _items.Add(item);
        }

        public SwipeMode Mode { get => (SwipeMode)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }
        public SwipeBehaviorOnInvoked SwipeBehaviorOnInvoked { get => (SwipeBehaviorOnInvoked)GetValue(SwipeBehaviorOnInvokedProperty); set => SetValue(SwipeBehaviorOnInvokedProperty, value); }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        internal override IEnumerable<Element> ContextChildren => base.ContextChildren.Concat(_items.OfType<Element>());

        public ISwipeItem this[int index] { get => _items[index]; set => _items[index] = value; }
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public void Add(ISwipeItem item) => _items.Add(item);
        public void Clear() => _items.Clear();
        public bool Contains(ISwipeItem item) => _items.Contains(item);
        public void CopyTo(ISwipeItem[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<ISwipeItem> GetEnumerator() => _items.GetEnumerator();
        public int IndexOf(ISwipeItem item) => _items.IndexOf(item);
        public void Insert(int index, ISwipeItem item) => _items.Insert(index, item);
        public bool Remove(ISwipeItem item) => _items.Remove(item);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SwipeItem : MenuItem, ISwipeItem
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(SwipeItem), Color.Default);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(SwipeItem), true);

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }

        public event EventHandler<EventArgs> Invoked;

        public void OnInvoked()
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Invoked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class SwipeItemView : ContentView, ISwipeItem
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwipeItemView));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SwipeItemView));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler<EventArgs> Invoked;

        public void OnInvoked()
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Invoked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
        public SwipeStartedEventArgs(SwipeDirection swipeDirection) { SwipeDirection = swipeDirection; }
        public SwipeDirection SwipeDirection { get; }
    }

    public class SwipeChangingEventArgs : EventArgs
    {
        public SwipeChangingEventArgs(SwipeDirection swipeDirection, double offset) { SwipeDirection = swipeDirection; Offset = offset; }
        public SwipeDirection SwipeDirection { get; }
        public double Offset { get; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public SwipeEndedEventArgs(SwipeDirection swipeDirection) { SwipeDirection = swipeDirection; }
        public SwipeDirection SwipeDirection { get; }
    }

    public class SwipeView : ContentView
    {
        public static readonly BindableProperty ThresholdProperty = BindableProperty.Create(nameof(Threshold), typeof(double), typeof(SwipeView), default(double));
        public static readonly BindableProperty LeftItemsProperty = ItemsProperty(nameof(LeftItems));
        public static readonly BindableProperty RightItemsProperty = ItemsProperty(nameof(RightItems));
        public static readonly BindableProperty TopItemsProperty = ItemsProperty(nameof(TopItems));
        public static readonly BindableProperty BottomItemsProperty = ItemsProperty(nameof(BottomItems));

        static BindableProperty ItemsProperty(string name) => BindableProperty.Create(name, typeof(SwipeItems), typeof(SwipeView), null, BindingMode.OneWay,
            propertyChanged: (b, o, n) =>
            {
                if (o is SwipeItems old && ReferenceEquals(old.Parent, b)) old.Parent = null;
                if (n is SwipeItems now) now.Parent = (Element)b;
            },
            defaultValueCreator: b => { var items = new SwipeItems(); items.Parent = (Element)b; return items; });

        public double Threshold { get => (double)GetValue(ThresholdProperty); set => SetValue(ThresholdProperty, value); }
        public SwipeItems LeftItems { get => (SwipeItems)GetValue(LeftItemsProperty); set => SetValue(LeftItemsProperty, value); }
        public SwipeItems RightItems { get => (SwipeItems)GetValue(RightItemsProperty); set => SetValue(RightItemsProperty, value); }
        public SwipeItems TopItems { get => (SwipeItems)GetValue(TopItemsProperty); set => SetValue(TopItemsProperty, value); }
        public SwipeItems BottomItems { get => (SwipeItems)GetValue(BottomItemsProperty); set => SetValue(BottomItemsProperty, value); }

        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
        public event EventHandler<SwipeChangingEventArgs> SwipeChanging;
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        /// <summary>
        /// Both methods do nothing in this stub, and SwipeStarted, SwipeChanging and SwipeEnded are
        /// never raised here. In Xamarin.Forms, Open raises OpenRequested and Close raises
        /// CloseRequested for the platform to act on.
        /// </summary>
        public void Open(OpenSwipeItem openSwipeItem) { }
        public void Close() { }

        internal override IEnumerable<Element> ContextChildren
            => base.ContextChildren.Concat(new[] { LeftItems, RightItems, TopItems, BottomItems }.Where(i => i != null));
    }

    // ---------- Expander ----------

    public enum ExpanderState { Expanding, Expanded, Collapsing, Collapsed }

    [ContentProperty(nameof(Content))]
    public class Expander : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), default(View),
            propertyChanged: (b, o, n) => ((Expander)b).ReplaceChild((View)o, (View)n));
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(Expander), default(DataTemplate));
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), default(View),
            propertyChanged: (b, o, n) => ((Expander)b).OnHeaderChanged((View)o, (View)n));
        /// <summary>
        /// This stub moves State straight to Expanded or Collapsed. Xamarin.Forms passes through
        /// Expanding or Collapsing while the animation runs, and reaches the final state only once
        /// it ends.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), default(bool), BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Expander)b).State = (bool)n ? ExpanderState.Expanded : ExpanderState.Collapsed);
        public static readonly BindableProperty ExpandAnimationLengthProperty = BindableProperty.Create(nameof(ExpandAnimationLength), typeof(uint), typeof(Expander), 250u);
        public static readonly BindableProperty CollapseAnimationLengthProperty = BindableProperty.Create(nameof(CollapseAnimationLength), typeof(uint), typeof(Expander), 250u);
        public static readonly BindableProperty ExpandAnimationEasingProperty = BindableProperty.Create(nameof(ExpandAnimationEasing), typeof(Easing), typeof(Expander), default(Easing));
        public static readonly BindableProperty CollapseAnimationEasingProperty = BindableProperty.Create(nameof(CollapseAnimationEasing), typeof(Easing), typeof(Expander), default(Easing));
        public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State), typeof(ExpanderState), typeof(Expander), ExpanderState.Collapsed, BindingMode.OneWayToSource);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Expander), default(object));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Expander), default(ICommand));

        readonly TapGestureRecognizer _headerTap;

        public Expander()
        {
            _headerTap = new TapGestureRecognizer();
            _headerTap.Tapped += (s, e) => SendTapped();
        }

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public uint ExpandAnimationLength { get => (uint)GetValue(ExpandAnimationLengthProperty); set => SetValue(ExpandAnimationLengthProperty, value); }
        public uint CollapseAnimationLength { get => (uint)GetValue(CollapseAnimationLengthProperty); set => SetValue(CollapseAnimationLengthProperty, value); }
        public Easing ExpandAnimationEasing { get => (Easing)GetValue(ExpandAnimationEasingProperty); set => SetValue(ExpandAnimationEasingProperty, value); }
        public Easing CollapseAnimationEasing { get => (Easing)GetValue(CollapseAnimationEasingProperty); set => SetValue(CollapseAnimationEasingProperty, value); }
        public ExpanderState State { get => (ExpanderState)GetValue(StateProperty); set => SetValue(StateProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public event EventHandler Tapped;

        public void ForceUpdateSize() => InvalidateMeasure();

        // What a tap on the header does (the header carries a tap recognizer that calls this, as in Xamarin.Forms).
        public void SendTapped()
        {
            if (!IsEnabled) return;
            IsExpanded = !IsExpanded;
            Command?.Execute(CommandParameter);
            Tapped?.Invoke(this, EventArgs.Empty);
        }

        void OnHeaderChanged(View oldHeader, View newHeader)
        {
            oldHeader?.GestureRecognizers.Remove(_headerTap);
            ReplaceChild(oldHeader, newHeader);
            newHeader?.GestureRecognizers.Add(_headerTap);
        }

        void ReplaceChild(View oldView, View newView)
        {
            if (oldView != null) RemoveLogicalChild(oldView);
            if (newView != null) AddLogicalChild(newView);
        }
    }

    // ---------- RefreshView ----------

    public class RefreshView : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RefreshView)b).OnIsRefreshingChanged((bool)n));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView),
            propertyChanged: (b, o, n) => ((RefreshView)b)._link.Update());
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RefreshView), null,
            propertyChanged: (b, o, n) => ((RefreshView)b)._link.Update());
        public static readonly BindableProperty RefreshColorProperty = BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(RefreshView), Color.Default);

        readonly CommandLink _link;

        public RefreshView() { _link = new CommandLink(this, () => Command, () => CommandParameter); }

        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color RefreshColor { get => (Color)GetValue(RefreshColorProperty); set => SetValue(RefreshColorProperty, value); }

        public event EventHandler Refreshing;

        void OnIsRefreshingChanged(bool value)
        {
            if (!value) return;
            Refreshing?.Invoke(this, EventArgs.Empty);
            Command?.Execute(CommandParameter);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public static class DataTemplateExtensions
    {
        public static DataTemplate SelectDataTemplate(this DataTemplate self, object item, BindableObject container)
            => self is DataTemplateSelector selector ? selector.SelectTemplate(item, container) : self;

        public static object CreateContent(this DataTemplate self, object item, BindableObject container)
            => self.SelectDataTemplate(item, container)?.CreateContent();
    }
}
