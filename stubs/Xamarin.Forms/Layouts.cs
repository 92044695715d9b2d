// Stand-in for Xamarin.Forms 4.8 (not the real package): layouts (Grid, StackLayout, AbsoluteLayout, FlexLayout, ContentView, Frame, ScrollView) and BindableLayout. Nothing is measured or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Xamarin.Forms
{
    public interface IViewContainer<T> where T : VisualElement
    {
        IList<T> Children { get; }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);
        public static readonly BindableProperty CascadeInputTransparentProperty = BindableProperty.Create(nameof(CascadeInputTransparent), typeof(bool), typeof(Layout), true);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness),
            defaultValueCreator: b => ((Layout)b).PaddingDefault);

        protected internal Layout() { }

        internal virtual Thickness PaddingDefault => default;

        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
        public bool CascadeInputTransparent { get => (bool)GetValue(CascadeInputTransparentProperty); set => SetValue(CascadeInputTransparentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IReadOnlyList<Element> Children => LogicalChildren;

        public event EventHandler LayoutChanged;

        /// <summary>
        /// Unlike Xamarin.Forms, where ForceLayout re-runs the layout at the current size, this
        /// stub measures and places nothing and only raises LayoutChanged.
        /// </summary>
        public void ForceLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// Xamarin.Forms moves the view to the front of the children (LowerChild) or to the end
        /// (RaiseChild) and so changes its drawing order. This stub leaves the order unchanged for
        /// both methods, ignores the view argument, and only calls OnChildrenReordered.
        /// </summary>
        public void LowerChild(View view) => OnChildrenReordered();
        public void RaiseChild(View view) => OnChildrenReordered();
        /// <summary>
        /// Both bodies are empty here. In Xamarin.Forms, InvalidateLayout invalidates measure and
        /// arranges the children again, and LayoutChildren is abstract, so every layout positions
        /// its children in its own override.
        /// </summary>
        protected virtual void InvalidateLayout() { }
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        protected void UpdateChildrenLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);
        protected virtual bool ShouldInvalidateOnChildAdded(View child) => true;
        protected virtual bool ShouldInvalidateOnChildRemoved(View child) => true;
        protected virtual void OnChildMeasureInvalidated() { }
        /// <summary>
        /// In this stub the child is laid out to the whole region as given. Xamarin.Forms first
        /// applies the child's Margin and its HorizontalOptions and VerticalOptions inside the
        /// region, so a centred or start-aligned child gets a smaller rectangle.
        /// </summary>
        public static void LayoutChildIntoBoundingRegion(VisualElement child, Rectangle region) => child.Layout(region);
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout, IViewContainer<T> where T : View
    {
        readonly ElementCollection<T> _children;

        protected Layout()
        {
            _children = new ElementCollection<T>(c => { AddLogicalChild(c); OnAdded(c); }, c => { RemoveLogicalChild(c); OnRemoved(c); });
        }

        public new IList<T> Children => _children;
        internal IList<T> InternalList => _children;

        protected virtual void OnAdded(T view) { }
        protected virtual void OnRemoved(T view) { }
    }

    // A list wrapper that forwards to the layout's children and adds the layout-specific Add overloads.
    internal class ChildrenWrapper : IList<View>
    {
        protected readonly IList<View> Inner;
        public ChildrenWrapper(IList<View> inner) { Inner = inner; }
        public View this[int index] { get => Inner[index]; set => Inner[index] = value; }
        public int Count => Inner.Count;
        public bool IsReadOnly => false;
        public void Add(View item) => Inner.Add(item);
        public void Clear() => Inner.Clear();
        public bool Contains(View item) => Inner.Contains(item);
        public void CopyTo(View[] array, int arrayIndex) => Inner.CopyTo(array, arrayIndex);
        public IEnumerator<View> GetEnumerator() => Inner.GetEnumerator();
        public int IndexOf(View item) => Inner.IndexOf(item);
        public void Insert(int index, View item) => Inner.Insert(index, item);
        public bool Remove(View item) => Inner.Remove(item);
        public void RemoveAt(int index) => Inner.RemoveAt(index);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---------- Grid ----------

    public interface IDefinition
    {
        event EventHandler SizeChanged;
    }

    public sealed class RowDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), new GridLength(1, GridUnitType.Star),
            propertyChanged: (b, o, n) => ((RowDefinition)b).SizeChanged?.Invoke(b, EventArgs.Empty));
        public RowDefinition() { }
        public RowDefinition(GridLength height) { Height = height; }
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
        public event EventHandler SizeChanged;
    }

    public sealed class ColumnDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), new GridLength(1, GridUnitType.Star),
            propertyChanged: (b, o, n) => ((ColumnDefinition)b).SizeChanged?.Invoke(b, EventArgs.Empty));
        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) { Width = width; }
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public event EventHandler SizeChanged;
    }

    public class DefinitionCollection<T> : IList<T>, ICollection<T> where T : IDefinition
    {
        readonly List<T> _internalList = new List<T>();
        internal DefinitionCollection() { }

        public void Add(T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            _internalList.Add(item);
            item.SizeChanged += OnItemSizeChanged;
            OnItemSizeChanged(this, EventArgs.Empty);
        }

        public void Clear()
        {
            foreach (var item in _internalList) item.SizeChanged -= OnItemSizeChanged;
            _internalList.Clear();
            OnItemSizeChanged(this, EventArgs.Empty);
        }

        public bool Contains(T item) => _internalList.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _internalList.CopyTo(array, arrayIndex);
        public int Count => _internalList.Count;
        public bool IsReadOnly => false;

        public bool Remove(T item)
        {
            if (item != null) item.SizeChanged -= OnItemSizeChanged;
            bool success = _internalList.Remove(item);
            if (success) OnItemSizeChanged(this, EventArgs.Empty);
            return success;
        }

        IEnumerator IEnumerable.GetEnumerator() => _internalList.GetEnumerator();
        public IEnumerator<T> GetEnumerator() => _internalList.GetEnumerator();
        public int IndexOf(T item) => _internalList.IndexOf(item);

        public void Insert(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            _internalList.Insert(index, item);
            item.SizeChanged += OnItemSizeChanged;
            OnItemSizeChanged(this, EventArgs.Empty);
        }

        public T this[int index]
        {
            get => _internalList[index];
            set
            {
                if (index < _internalList.Count && index >= 0 && _internalList[index] != null) _internalList[index].SizeChanged -= OnItemSizeChanged;
                _internalList[index] = value;
                value.SizeChanged += OnItemSizeChanged;
                OnItemSizeChanged(this, EventArgs.Empty);
            }
        }

        public void RemoveAt(int index)
        {
            T item = _internalList[index];
            _internalList.RemoveAt(index);
            if (item != null) item.SizeChanged -= OnItemSizeChanged;
            OnItemSizeChanged(this, EventArgs.Empty);
        }

        public event EventHandler ItemSizeChanged;
        void OnItemSizeChanged(object sender, EventArgs e) => ItemSizeChanged?.Invoke(this, EventArgs.Empty);
    }

    [TypeConverter(typeof(RowDefinitionCollectionTypeConverter))]
    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
        public RowDefinitionCollection() { }
    }

    [TypeConverter(typeof(ColumnDefinitionCollectionTypeConverter))]
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
        public ColumnDefinitionCollection() { }
    }

    public partial class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), default(int), validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), default(int), validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            validateValue: (b, v) => v != null, defaultValueCreator: b => new ColumnDefinitionCollection());
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            validateValue: (b, v) => v != null, defaultValueCreator: b => new RowDefinitionCollection());

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
            void AddHorizontal(IEnumerable<View> views);
            void AddHorizontal(View view);
            void AddVertical(IEnumerable<View> views);
            void AddVertical(View view);
        }

        sealed class GridChildren : ChildrenWrapper, IGridList<View>
        {
            public GridChildren(IList<View> inner) : base(inner) { }

            public void Add(View view, int left, int top)
            {
                if (left < 0) throw new ArgumentOutOfRangeException(nameof(left));
                if (top < 0) throw new ArgumentOutOfRangeException(nameof(top));
                Add(view, left, left + 1, top, top + 1);
            }

            public void Add(View view, int left, int right, int top, int bottom)
            {
                if (left < 0) throw new ArgumentOutOfRangeException(nameof(left));
                if (top < 0) throw new ArgumentOutOfRangeException(nameof(top));
                if (left >= right) throw new ArgumentOutOfRangeException(nameof(right));
                if (top >= bottom) throw new ArgumentOutOfRangeException(nameof(bottom));
                if (view == null) throw new ArgumentNullException(nameof(view));
                SetRow(view, top);
                SetRowSpan(view, bottom - top);
                SetColumn(view, left);
                SetColumnSpan(view, right - left);
                Inner.Add(view);
            }

            int Columns() => Inner.Count == 0 ? 0 : Inner.Max(v => GetColumn(v) + GetColumnSpan(v));
            int Rows() => Inner.Count == 0 ? 0 : Inner.Max(v => GetRow(v) + GetRowSpan(v));

            public void AddHorizontal(IEnumerable<View> views) { foreach (var v in views.ToList()) AddHorizontal(v); }
            public void AddHorizontal(View view) { var c = Columns(); Add(view, c, c + 1, 0, 1); }
            public void AddVertical(IEnumerable<View> views) { foreach (var v in views.ToList()) AddVertical(v); }
            public void AddVertical(View view) { var r = Rows(); Add(view, 0, 1, r, r + 1); }
        }

        readonly GridChildren _gridChildren;

        public Grid() { _gridChildren = new GridChildren(InternalList); }

        public new IGridList<View> Children => _gridChildren;

        [TypeConverter(typeof(ColumnDefinitionCollectionTypeConverter))]
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        [TypeConverter(typeof(RowDefinitionCollectionTypeConverter))]
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }

        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
    }

    // ---------- StackLayout ----------

    public enum StackOrientation { Vertical, Horizontal }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    // ---------- AbsoluteLayout ----------

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1 << 0, YProportional = 1 << 1, WidthProportional = 1 << 2, HeightProportional = 1 << 3,
        PositionProportional = 1 | 1 << 1, SizeProportional = 1 << 2 | 1 << 3, All = ~0
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));

        public interface IAbsoluteList<T> : IList<T> where T : View
        {
            void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
            void Add(View view, Point position);
        }

        sealed class AbsoluteChildren : ChildrenWrapper, IAbsoluteList<View>
        {
            public AbsoluteChildren(IList<View> inner) : base(inner) { }
            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
            {
                SetLayoutBounds(view, bounds);
                SetLayoutFlags(view, flags);
                Inner.Add(view);
            }
            public void Add(View view, Point position) => Add(view, new Rectangle(position.X, position.Y, AutoSize, AutoSize));
        }

        readonly AbsoluteChildren _absoluteChildren;
        public AbsoluteLayout() { _absoluteChildren = new AbsoluteChildren(InternalList); }

        public static double AutoSize => -1;
        public new IAbsoluteList<View> Children => _absoluteChildren;

        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        [TypeConverter(typeof(BoundsTypeConverter))]
        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
    }

    // ---------- FlexLayout ----------

    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum FlexJustify { Start = 1, Center = 2, End = 3, SpaceBetween = 4, SpaceAround = 5, SpaceEvenly = 6 }
    public enum FlexAlignContent { Stretch = 1, Center = 2, Start = 3, End = 4, SpaceBetween = 5, SpaceAround = 6, SpaceEvenly = 7 }
    public enum FlexAlignItems { Stretch = 1, Center = 2, Start = 3, End = 4 }
    public enum FlexAlignSelf { Auto = 0, Stretch = 1, Center = 2, Start = 3, End = 4 }
    public enum FlexWrap { NoWrap = 0, Wrap = 1, Reverse = 2 }
    public enum FlexPosition { Relative = 0, Absolute = 1 }

    public struct FlexBasis
    {
        bool _isLength;
        public static FlexBasis Auto = new FlexBasis();
        public FlexBasis(float length, bool isRelative = false)
        {
            if (length < 0) throw new ArgumentException("should be a positive value", nameof(length));
            if (isRelative && length > 1) throw new ArgumentException("relative length should be in [0, 1]", nameof(length));
            _isLength = !isRelative;
            IsRelative = isRelative;
            Length = length;
        }
        public bool IsRelative { get; }
        public float Length { get; }
        public static implicit operator FlexBasis(float length) => new FlexBasis(length);
    }

    public class FlexLayout : Layout<View>
    {
        public static readonly BindableProperty DirectionProperty = BindableProperty.Create(nameof(Direction), typeof(FlexDirection), typeof(FlexLayout), FlexDirection.Row);
        public static readonly BindableProperty JustifyContentProperty = BindableProperty.Create(nameof(JustifyContent), typeof(FlexJustify), typeof(FlexLayout), FlexJustify.Start);
        public static readonly BindableProperty AlignContentProperty = BindableProperty.Create(nameof(AlignContent), typeof(FlexAlignContent), typeof(FlexLayout), FlexAlignContent.Stretch);
        public static readonly BindableProperty AlignItemsProperty = BindableProperty.Create(nameof(AlignItems), typeof(FlexAlignItems), typeof(FlexLayout), FlexAlignItems.Stretch);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(FlexPosition), typeof(FlexLayout), FlexPosition.Relative);
        public static readonly BindableProperty WrapProperty = BindableProperty.Create(nameof(Wrap), typeof(FlexWrap), typeof(FlexLayout), FlexWrap.NoWrap);
        public static readonly BindableProperty OrderProperty = BindableProperty.CreateAttached("Order", typeof(int), typeof(FlexLayout), 0);
        public static readonly BindableProperty GrowProperty = BindableProperty.CreateAttached("Grow", typeof(float), typeof(FlexLayout), 0f);
        public static readonly BindableProperty ShrinkProperty = BindableProperty.CreateAttached("Shrink", typeof(float), typeof(FlexLayout), 1f);
        public static readonly BindableProperty AlignSelfProperty = BindableProperty.CreateAttached("AlignSelf", typeof(FlexAlignSelf), typeof(FlexLayout), FlexAlignSelf.Auto);
        public static readonly BindableProperty BasisProperty = BindableProperty.CreateAttached("Basis", typeof(FlexBasis), typeof(FlexLayout), FlexBasis.Auto);

        public FlexDirection Direction { get => (FlexDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
        public FlexJustify JustifyContent { get => (FlexJustify)GetValue(JustifyContentProperty); set => SetValue(JustifyContentProperty, value); }
        public FlexAlignContent AlignContent { get => (FlexAlignContent)GetValue(AlignContentProperty); set => SetValue(AlignContentProperty, value); }
        public FlexAlignItems AlignItems { get => (FlexAlignItems)GetValue(AlignItemsProperty); set => SetValue(AlignItemsProperty, value); }
        public FlexPosition Position { get => (FlexPosition)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public FlexWrap Wrap { get => (FlexWrap)GetValue(WrapProperty); set => SetValue(WrapProperty, value); }

        public static int GetOrder(BindableObject bindable) => (int)bindable.GetValue(OrderProperty);
        public static void SetOrder(BindableObject bindable, int value) => bindable.SetValue(OrderProperty, value);
        public static float GetGrow(BindableObject bindable) => (float)bindable.GetValue(GrowProperty);
        public static void SetGrow(BindableObject bindable, float value) => bindable.SetValue(GrowProperty, value);
        public static float GetShrink(BindableObject bindable) => (float)bindable.GetValue(ShrinkProperty);
        public static void SetShrink(BindableObject bindable, float value) => bindable.SetValue(ShrinkProperty, value);
        public static FlexAlignSelf GetAlignSelf(BindableObject bindable) => (FlexAlignSelf)bindable.GetValue(AlignSelfProperty);
        public static void SetAlignSelf(BindableObject bindable, FlexAlignSelf value) => bindable.SetValue(AlignSelfProperty, value);
        public static FlexBasis GetBasis(BindableObject bindable) => (FlexBasis)bindable.GetValue(BasisProperty);
        public static void SetBasis(BindableObject bindable, FlexBasis value) => bindable.SetValue(BasisProperty, value);
    }

    /// <summary>
    /// This class is empty here. The Xamarin.Forms RelativeLayout has X, Y, width and height
    /// constraint attached properties, and a Children list whose Add overloads take constraints.
    /// </summary>
    public class RelativeLayout : Layout<View> { }

    // ---------- content views ----------

    public class ElementTemplate
    {
        internal ElementTemplate() { }
        internal ElementTemplate(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            LoadTemplate = () => Activator.CreateInstance(type);
        }
        internal ElementTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }

        public Func<object> LoadTemplate { get; set; }

        public virtual object CreateContent()
        {
            if (LoadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            return LoadTemplate();
        }
    }

    public class ControlTemplate : ElementTemplate
    {
        public ControlTemplate() { }
        public ControlTemplate(Type type) : base(type) { }
        public ControlTemplate(Func<object> createTemplate) : base(createTemplate) { }
    }

    public class TemplatedView : Layout
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedView), null);
        /// <summary>
        /// There is no property-changed callback in this stub, so setting a ControlTemplate builds
        /// no children. Xamarin.Forms instantiates the template as the view's logical children and
        /// hosts the content through a ContentPresenter.
        /// </summary>
        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }
    }

    [ContentProperty("Content")]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) =>
            {
                var cv = (ContentView)b;
                if (o is View old) cv.RemoveLogicalChild(old);
                if (n is View now) cv.AddLogicalChild(now);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        [Obsolete("OutlineColorProperty is obsolete as of version 3.0.0. Please use BorderColorProperty instead.")]
        public static readonly BindableProperty OutlineColorProperty = BorderColorProperty;
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1.0f,
            validateValue: (b, v) => (float)v == -1f || (float)v >= 0f);

        internal override Thickness PaddingDefault => new Thickness(20);

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        [Obsolete("OutlineColor is obsolete as of version 3.0.0. Please use BorderColor instead.")]
        public Color OutlineColor { get => BorderColor; set => BorderColor = value; }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    // ---------- ScrollView ----------

    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollToPosition { MakeVisible = 0, Start = 1, Center = 2, End = 3 }
    public enum ScrollBarVisibility { Default, Always, Never }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y) { ScrollX = x; ScrollY = y; }
        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        static readonly BindablePropertyKey ScrollXPropertyKey = BindableProperty.CreateReadOnly(nameof(ScrollX), typeof(double), typeof(ScrollView), 0d);
        public static readonly BindableProperty ScrollXProperty = ScrollXPropertyKey.BindableProperty;
        static readonly BindablePropertyKey ScrollYPropertyKey = BindableProperty.CreateReadOnly(nameof(ScrollY), typeof(double), typeof(ScrollView), 0d);
        public static readonly BindableProperty ScrollYProperty = ScrollYPropertyKey.BindableProperty;
        static readonly BindablePropertyKey ContentSizePropertyKey = BindableProperty.CreateReadOnly(nameof(ContentSize), typeof(Size), typeof(ScrollView), default(Size));
        public static readonly BindableProperty ContentSizeProperty = ContentSizePropertyKey.BindableProperty;
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

        View _content;

        public View Content
        {
            get => _content;
            set
            {
                if (ReferenceEquals(_content, value)) return;
                OnPropertyChanging();
                if (_content != null) RemoveLogicalChild(_content);
                _content = value;
                if (_content != null) AddLogicalChild(_content);
                OnPropertyChanged();
            }
        }

        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double ScrollX => (double)GetValue(ScrollXProperty);
        public double ScrollY => (double)GetValue(ScrollYProperty);
        public Size ContentSize => (Size)GetValue(ContentSizeProperty);
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        public event EventHandler<ScrolledEventArgs> Scrolled;

        /// <summary>
        /// Xamarin.Forms hands the request to the platform and completes the task only when the
        /// scroll (animated or not) finishes. This stub ignores animated, sets ScrollX and ScrollY
        /// at once, raises Scrolled, and returns a task that is already complete.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated)
        {
            SetScrolledPosition(x, y);
            return Task.CompletedTask;
        }

        /// <summary>
        /// In this stub the offset is the element's own X and Y, and position is ignored. A
        /// non-visual element leaves both offsets unchanged. Xamarin.Forms computes the offset from
        /// the element's position within the content and the ScrollToPosition value. It also throws
        /// when the element does not belong to this ScrollView, a check this stub does not make.
        /// </summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            var ve = element as VisualElement;
            SetScrolledPosition(ve?.X ?? ScrollX, ve?.Y ?? ScrollY);
            return Task.CompletedTask;
        }

        // What the platform does when the user scrolls: records the offset and raises Scrolled.
        public void SetScrolledPosition(double x, double y)
        {
            SetValue(ScrollXPropertyKey, x);
            SetValue(ScrollYPropertyKey, y);
            Scrolled?.Invoke(this, new ScrolledEventArgs(x, y));
        }

        /// <summary>
        /// The body is empty here. In Xamarin.Forms, SendScrollFinished completes the task returned
        /// by a pending ScrollToAsync; this stub's ScrollToAsync tasks are already complete.
        /// </summary>
        public void SendScrollFinished() { }
    }

    // ---------- BindableLayout ----------

    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout<View>), default(IEnumerable),
            propertyChanged: (b, o, n) => Controller(b)?.SetItemsSource((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout<View>), default(DataTemplate),
            propertyChanged: (b, o, n) => Controller(b)?.Rebuild());
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(Layout<View>), default(DataTemplateSelector),
            propertyChanged: (b, o, n) => Controller(b)?.Rebuild());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.CreateAttached("EmptyView", typeof(object), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => Controller(b)?.Rebuild());
        public static readonly BindableProperty EmptyViewTemplateProperty = BindableProperty.CreateAttached("EmptyViewTemplate", typeof(DataTemplate), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => Controller(b)?.Rebuild());
        static readonly BindableProperty ControllerProperty = BindableProperty.CreateAttached("BindableLayoutController", typeof(LayoutController), typeof(Layout<View>), null,
            defaultValueCreator: b => b is Layout<View> l ? new LayoutController(l) : null);

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
        public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector value) => b.SetValue(ItemTemplateSelectorProperty, value);
        public static object GetEmptyView(BindableObject b) => b.GetValue(EmptyViewProperty);
        public static void SetEmptyView(BindableObject b, object value) => b.SetValue(EmptyViewProperty, value);
        public static DataTemplate GetEmptyViewTemplate(BindableObject b) => (DataTemplate)b.GetValue(EmptyViewTemplateProperty);
        public static void SetEmptyViewTemplate(BindableObject b, DataTemplate value) => b.SetValue(EmptyViewTemplateProperty, value);

        static LayoutController Controller(BindableObject b) => (LayoutController)b.GetValue(ControllerProperty);

        // Keeps a layout's children in step with its ItemsSource: one templated view per item (rebuilt on every collection change).
        sealed class LayoutController
        {
            readonly WeakReference<Layout<View>> _layout;
            INotifyCollectionChanged _observed;

            public LayoutController(Layout<View> layout) { _layout = new WeakReference<Layout<View>>(layout); }

            public void SetItemsSource(IEnumerable oldSource, IEnumerable newSource)
            {
                if (_observed != null) _observed.CollectionChanged -= OnCollectionChanged;
                _observed = newSource as INotifyCollectionChanged;
                if (_observed != null) _observed.CollectionChanged += OnCollectionChanged;
                Rebuild();
            }

            /// <summary>
            /// Xamarin.Forms applies each change incrementally, inserting, removing or moving only
            /// the affected child views. This stub throws away every child and rebuilds the whole
            /// list on any change. When the stub's UI loop is running and the event arrives from
            /// another thread, the rebuild is posted to that loop.
            /// </summary>
            void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (UiLoop.IsStarted && !UiLoop.IsOnLoop) UiLoop.Post(Rebuild);
                else Rebuild();
            }

            public void Rebuild()
            {
                if (!_layout.TryGetTarget(out var layout)) return;
                var source = GetItemsSource(layout);
                var children = layout.Children;
                children.Clear();
                if (source == null) return;
                var items = source.Cast<object>().ToList();
                if (items.Count == 0)
                {
                    var empty = CreateEmptyView(layout);
                    if (empty != null) children.Add(empty);
                    return;
                }
                var template = GetItemTemplate(layout);
                var selector = GetItemTemplateSelector(layout);
                foreach (var item in items)
                {
                    var t = selector != null ? selector.SelectTemplate(item, layout) : template;
                    children.Add(CreateItemView(item, t));
                }
            }

            static View CreateItemView(object item, DataTemplate template)
            {
                View view = null;
                if (template != null)
                {
                    var content = template.CreateContent();
                    view = content as View ?? (content as ViewCell)?.View;
                }
                view ??= new Label { Text = item?.ToString(), HorizontalTextAlignment = TextAlignment.Center };
                view.BindingContext = item;
                return view;
            }

            static View CreateEmptyView(Layout<View> layout)
            {
                var empty = GetEmptyView(layout);
                var template = GetEmptyViewTemplate(layout);
                if (template != null)
                {
                    var v = template.CreateContent() as View;
                    if (v != null) v.BindingContext = empty;
                    return v;
                }
                if (empty is View ev) return ev;
                if (empty != null) return new Label { Text = empty.ToString(), HorizontalTextAlignment = TextAlignment.Center };
                return null;
            }
        }
    }
}
