// Stand-in for Xamarin.Forms 4.8 (not the real package): the element tree (Element, NavigableElement, VisualElement, View), name scopes, resources lookup and styles.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) { Element = element ?? throw new ArgumentNullException(nameof(element)); }
        public Element Element { get; }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public bool IsFocused { get; }
        public VisualElement VisualElement { get; }
    }

    // An observable list whose items get a parent (and optionally become logical children) when added.
    internal class ElementCollection<T> : ObservableCollection<T>
    {
        readonly Action<T> _added;
        readonly Action<T> _removed;

        public ElementCollection(Action<T> added, Action<T> removed) { _added = added; _removed = removed; }

        protected override void InsertItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            _added?.Invoke(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _removed?.Invoke(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            _removed?.Invoke(old);
            _added?.Invoke(item);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var item in old) _removed?.Invoke(item);
        }
    }

    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);
        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element), null);

        readonly List<Element> _logicalChildren = new List<Element>();
        Element _parent;
        Guid? _id;
        string _styleId;
        ObservableCollection<Effect> _effects;
        Style _explicitStyle;
        Style _implicitStyle;
        HashSet<BindableProperty> _styledProperties;
        List<TriggerBase> _styleTriggers;
        List<Behavior> _styleBehaviors;

        protected Element() { }

        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        public Guid Id => _id ??= Guid.NewGuid();

        public string StyleId
        {
            get => _styleId;
            set
            {
                if (_styleId == value) return;
                OnPropertyChanging();
                _styleId = value;
                OnPropertyChanged();
            }
        }

        public IList<Effect> Effects
        {
            get
            {
                if (_effects == null)
                {
                    _effects = new ObservableCollection<Effect>();
                    _effects.CollectionChanged += (s, e) =>
                    {
                        if (e.OldItems != null) foreach (Effect fx in e.OldItems) fx.DetachFrom(this);
                        if (e.NewItems != null) foreach (Effect fx in e.NewItems) fx.AttachTo(this);
                    };
                }
                return _effects;
            }
        }

        public Element RealParent => _parent;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (ReferenceEquals(_parent, value)) return;
                OnPropertyChanging();
                _parent = value;
                if (value != null) value.SetChildInheritedBindingContext(this, value.BindingContext);
                else SetInheritedBindingContext(this, null);
                OnParentSet();
                OnAttachmentChanged();
                OnPropertyChanged();
            }
        }

        public IReadOnlyList<Element> LogicalChildren => _logicalChildren.AsReadOnly();

        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;
        public event EventHandler<ElementEventArgs> DescendantAdded;
        public event EventHandler<ElementEventArgs> DescendantRemoved;

        // Children that receive this element's binding context (logical children, plus gestures, spans... in subclasses).
        internal virtual IEnumerable<Element> ContextChildren => _logicalChildren;

        protected void AddLogicalChild(Element child)
        {
            if (child == null || _logicalChildren.Contains(child)) return;
            _logicalChildren.Add(child);
            OnChildAdded(child);
        }

        protected void RemoveLogicalChild(Element child)
        {
            if (child == null || !_logicalChildren.Remove(child)) return;
            OnChildRemoved(child);
        }

        internal void AddLogical(Element child) => AddLogicalChild(child);
        internal void RemoveLogical(Element child) => RemoveLogicalChild(child);

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
            OnDescendantAdded(child);
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (ReferenceEquals(child.Parent, this)) child.Parent = null;
            ChildRemoved?.Invoke(this, new ElementEventArgs(child));
            OnDescendantRemoved(child);
        }

        void OnDescendantAdded(Element child)
        {
            DescendantAdded?.Invoke(this, new ElementEventArgs(child));
            _parent?.OnDescendantAdded(child);
        }

        void OnDescendantRemoved(Element child)
        {
            DescendantRemoved?.Invoke(this, new ElementEventArgs(child));
            _parent?.OnDescendantRemoved(child);
        }

        protected virtual void OnParentSet() { }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null) => base.OnPropertyChanged(propertyName);

        protected override void OnBindingContextChanged()
        {
            var context = BindingContext;
            foreach (var child in ContextChildren.ToArray())
                SetChildInheritedBindingContext(child, context);
            base.OnBindingContextChanged();
        }

        protected virtual void SetChildInheritedBindingContext(Element child, object context) => SetInheritedBindingContext(child, context);

        // ---------- names ----------

        public object FindByName(string name)
        {
            var scope = GetNameScope();
            if (scope == null) throw new InvalidOperationException("this element is not in a namescope");
            return scope.FindByName(name);
        }

        internal INameScope GetNameScope()
        {
            for (Element e = this; e != null; e = e._parent)
            {
                var ns = NameScope.GetNameScope(e);
                if (ns != null) return ns;
            }
            return null;
        }

        // ---------- resources ----------

        internal virtual ResourceDictionary OwnResources => null;

        internal override bool TryFindResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e._parent)
            {
                var rd = e.OwnResources;
                if (rd != null && rd.TryGetValue(key, out value)) return true;
            }
            return base.TryFindResource(key, out value);
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));
            var slot = GetOrCreateSlot(property);
            SetDynamicResourceCore(property, key, slot.Local ??= new LayerEntry());
        }

        public void RemoveDynamicResource(BindableProperty property)
        {
            var local = GetOrCreateSlot(property).Local;
            if (local != null) local.DynamicKey = null;
        }

        // The element moved in the tree: dynamic resources, implicit styles and relative bindings may resolve differently.
        internal void OnAttachmentChanged()
        {
            RefreshDynamicResources(null);
            UpdateImplicitStyle();
            ReapplyRelativeBindings();
            foreach (var child in ContextChildren.ToArray()) child.OnAttachmentChanged();
        }

        internal void OnResourcesChanged(string key)
        {
            RefreshDynamicResources(key);
            if (key == null || ResourceDictionary.HasImplicitStyles) UpdateImplicitStyle();
            foreach (var child in ContextChildren.ToArray()) child.OnResourcesChanged(key);
        }

        // ---------- styles ----------

        internal void SetExplicitStyle(Style style)
        {
            _explicitStyle = style;
            ApplyStyles();
        }

        internal void UpdateImplicitStyle()
        {
            if (!ResourceDictionary.HasImplicitStyles && _implicitStyle == null) return;
            Style found = null;
            for (var t = GetType(); t != null && t != typeof(Element) && found == null; t = t.BaseType)
                if (TryFindResource(t.FullName, out var v) && v is Style s && (t == GetType() || s.ApplyToDerivedTypes)) found = s;
            if (ReferenceEquals(found, _implicitStyle)) return;
            _implicitStyle = found;
            ApplyStyles();
        }

        void CollectStyle(Style style, Dictionary<BindableProperty, Setter> setters, List<TriggerBase> triggers, List<Behavior> behaviors, int depth)
        {
            if (style == null || depth > 20) return;
            if (style.BasedOn != null) CollectStyle(style.BasedOn, setters, triggers, behaviors, depth + 1);
            else if (style.BaseResourceKey != null && TryFindResource(style.BaseResourceKey, out var b) && b is Style bs)
                CollectStyle(bs, setters, triggers, behaviors, depth + 1);
            foreach (var setter in style.Setters)
                if (setter?.Property != null) setters[setter.Property] = setter;
            triggers.AddRange(style.Triggers);
            behaviors.AddRange(style.Behaviors);
        }

        void ApplyStyles()
        {
            var setters = new Dictionary<BindableProperty, Setter>();
            var triggers = new List<TriggerBase>();
            var behaviors = new List<Behavior>();
            CollectStyle(_implicitStyle, setters, triggers, behaviors, 0);
            CollectStyle(_explicitStyle, setters, triggers, behaviors, 0);

            if (_styledProperties != null)
                foreach (var p in _styledProperties.ToArray())
                    if (!setters.ContainsKey(p)) ClearEntry(p, GetStyleEntry(p));
            foreach (var kv in setters) Setter.ApplyTo(this, kv.Key, GetStyleEntry(kv.Key), kv.Value.Value);
            _styledProperties = new HashSet<BindableProperty>(setters.Keys);

            foreach (var t in (_styleTriggers ?? new List<TriggerBase>()).Except(triggers).ToList()) ((IAttachedObject)t).DetachFrom(this);
            foreach (var t in triggers.Except(_styleTriggers ?? new List<TriggerBase>()).ToList()) ((IAttachedObject)t).AttachTo(this);
            _styleTriggers = triggers;
            foreach (var b in (_styleBehaviors ?? new List<Behavior>()).Except(behaviors).ToList()) ((IAttachedObject)b).DetachFrom(this);
            foreach (var b in behaviors.Except(_styleBehaviors ?? new List<Behavior>()).ToList()) ((IAttachedObject)b).AttachTo(this);
            _styleBehaviors = behaviors;
        }

        internal IEnumerable<Element> Ancestors()
        {
            for (var e = _parent; e != null; e = e._parent) yield return e;
        }

        internal IEnumerable<Element> Descendants()
        {
            foreach (var c in ContextChildren.ToArray())
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }
    }

    public class NavigableElement : Element
    {
        static readonly BindablePropertyKey NavigationPropertyKey =
            BindableProperty.CreateReadOnly(nameof(Navigation), typeof(INavigation), typeof(NavigableElement), null);
        public static readonly BindableProperty NavigationProperty = NavigationPropertyKey.BindableProperty;
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement), null,
            propertyChanged: (b, o, n) => ((Element)b).SetExplicitStyle((Style)n));

        IList<string> _styleClass;
        NavigationProxy _navigation;

        internal NavigableElement() { }

        /// <summary>
        /// Created lazily by this getter and never stored in NavigationProperty, so
        /// GetValue(NavigationProperty) stays null in this stub, whereas Xamarin.Forms sets that
        /// property to a NavigationProxy when the element is constructed.
        /// </summary>
        public INavigation Navigation => _navigation ??= new NavigationProxy(this);
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        /// <summary>
        /// The list is stored but nothing in the style code reads it, so style classes apply no
        /// style in this stub, unlike Xamarin.Forms, which merges the matching class styles into
        /// the element's styles.
        /// </summary>
        public IList<string> StyleClass { get => _styleClass ??= new List<string>(); set => _styleClass = value; }
        public IList<string> @class { get => StyleClass; set => StyleClass = value; }
    }

    public enum FlowDirection { MatchParent = 0, LeftToRight = 1, RightToLeft = 2 }

    [Flags]
    public enum MeasureFlags { None = 0, IncludeMargins = 1 << 0 }

    public struct SizeRequest
    {
        public SizeRequest(Size request, Size minimum) { Request = request; Minimum = minimum; }
        public SizeRequest(Size request) { Request = request; Minimum = request; }
        public Size Request { get; set; }
        public Size Minimum { get; set; }
        public override string ToString() => $"{{Request={Request} Minimum={Minimum}}}";
    }

    public interface IAnimatable
    {
        void BatchBegin();
        void BatchCommit();
    }

    public interface IVisual { }

    public static class VisualMarker
    {
        sealed class Marker : IVisual
        {
            readonly string _name;
            public Marker(string name) { _name = name; }
            public override string ToString() => _name;
        }
        public static IVisual MatchParent { get; } = new Marker("MatchParent");
        public static IVisual Default { get; } = new Marker("Default");
        public static IVisual Material { get; } = new Marker("Material");
    }

    public class VisualElement : NavigableElement, IAnimatable
    {
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        static readonly BindablePropertyKey XPropertyKey = BindableProperty.CreateReadOnly(nameof(X), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty XProperty = XPropertyKey.BindableProperty;
        static readonly BindablePropertyKey YPropertyKey = BindableProperty.CreateReadOnly(nameof(Y), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty YProperty = YPropertyKey.BindableProperty;
        static readonly BindablePropertyKey WidthPropertyKey = BindableProperty.CreateReadOnly(nameof(Width), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthProperty = WidthPropertyKey.BindableProperty;
        static readonly BindablePropertyKey HeightPropertyKey = BindableProperty.CreateReadOnly(nameof(Height), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = HeightPropertyKey.BindableProperty;
        public static readonly BindableProperty AnchorXProperty = BindableProperty.Create(nameof(AnchorX), typeof(double), typeof(VisualElement), .5d);
        public static readonly BindableProperty AnchorYProperty = BindableProperty.Create(nameof(AnchorY), typeof(double), typeof(VisualElement), .5d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty RotationXProperty = BindableProperty.Create(nameof(RotationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty RotationYProperty = BindableProperty.Create(nameof(RotationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty ScaleXProperty = BindableProperty.Create(nameof(ScaleX), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty ScaleYProperty = BindableProperty.Create(nameof(ScaleY), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty VisualProperty = BindableProperty.Create(nameof(Visual), typeof(IVisual), typeof(VisualElement), VisualMarker.MatchParent);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d,
            coerceValue: (b, v) => Math.Min(1, Math.Max(0, (double)v)));
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement), null);
        static readonly BindablePropertyKey BehaviorsPropertyKey = BindableProperty.CreateReadOnly(nameof(Behaviors), typeof(IList<Behavior>), typeof(VisualElement), null,
            defaultValueCreator: b => new AttachedCollection<Behavior>(b));
        public static readonly BindableProperty BehaviorsProperty = BehaviorsPropertyKey.BindableProperty;
        static readonly BindablePropertyKey TriggersPropertyKey = BindableProperty.CreateReadOnly(nameof(Triggers), typeof(IList<TriggerBase>), typeof(VisualElement), null,
            defaultValueCreator: b => new AttachedCollection<TriggerBase>(b));
        public static readonly BindableProperty TriggersProperty = TriggersPropertyKey.BindableProperty;
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false,
            propertyChanged: (b, o, n) => ((VisualElement)b).OnIsFocusedChanged((bool)n));
        public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;
        public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);
        public static readonly BindableProperty TabIndexProperty = BindableProperty.Create(nameof(TabIndex), typeof(int), typeof(VisualElement), 0);
        public static readonly BindableProperty IsTabStopProperty = BindableProperty.Create(nameof(IsTabStop), typeof(bool), typeof(VisualElement), true);

        static VisualElement s_focused;
        ResourceDictionary _resources;
        int _batched;

        protected internal VisualElement() { }

        public double AnchorX { get => (double)GetValue(AnchorXProperty); set => SetValue(AnchorXProperty, value); }
        public double AnchorY { get => (double)GetValue(AnchorYProperty); set => SetValue(AnchorYProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public IList<Behavior> Behaviors => (IList<Behavior>)GetValue(BehaviorsProperty);
        public IList<TriggerBase> Triggers => (IList<TriggerBase>)GetValue(TriggersProperty);
        public Rectangle Bounds => new Rectangle(X, Y, Width, Height);
        public double Height => (double)GetValue(HeightProperty);
        public double Width => (double)GetValue(WidthProperty);
        public double X => (double)GetValue(XProperty);
        public double Y => (double)GetValue(YProperty);
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double RotationX { get => (double)GetValue(RotationXProperty); set => SetValue(RotationXProperty, value); }
        public double RotationY { get => (double)GetValue(RotationYProperty); set => SetValue(RotationYProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public IVisual Visual { get => (IVisual)GetValue(VisualProperty); set => SetValue(VisualProperty, value); }
        public FlowDirection FlowDirection { get => (FlowDirection)GetValue(FlowDirectionProperty); set => SetValue(FlowDirectionProperty, value); }
        public int TabIndex { get => (int)GetValue(TabIndexProperty); set => SetValue(TabIndexProperty, value); }
        public bool IsTabStop { get => (bool)GetValue(IsTabStopProperty); set => SetValue(IsTabStopProperty, value); }
        public bool Batched => _batched > 0;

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
                OnPropertyChanged();
            }
        }

        internal override ResourceDictionary OwnResources => _resources;

        void OnOwnResourcesChanged(string key) => OnResourcesChanged(key);

        public event EventHandler ChildrenReordered;
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler MeasureInvalidated;
        public event EventHandler SizeChanged;
        public event EventHandler<EventArgs> BatchCommitted;

        public void BatchBegin() => _batched++;
        /// <summary>
        /// Raises BatchCommitted on every call, even while an outer batch is still open.
        /// Xamarin.Forms raises it only once the count drops back to zero. For example, two
        /// BatchBegin calls followed by two BatchCommit calls raise it twice here, but once in
        /// Xamarin.Forms.
        /// </summary>
        public void BatchCommit()
        {
            _batched = Math.Max(0, _batched - 1);
            BatchCommitted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets IsFocused directly, unfocuses the element held in s_focused, and always returns
        /// true. Xamarin.Forms instead sends a focus request to the platform and returns the
        /// platform's answer, which is false when no renderer handles the request.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            var previous = s_focused;
            if (previous != null && !ReferenceEquals(previous, this)) previous.Unfocus();
            SetValue(IsFocusedPropertyKey, true);
            return true;
        }

        /// <summary>
        /// Clears IsFocused directly in this stub. In Xamarin.Forms, Unfocus only sends the request
        /// to the platform, which then updates IsFocused.
        /// </summary>
        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValue(IsFocusedPropertyKey, false);
        }

        void OnIsFocusedChanged(bool focused)
        {
            if (focused) s_focused = this;
            else if (ReferenceEquals(s_focused, this)) s_focused = null;
            if (focused) Focused?.Invoke(this, new FocusEventArgs(this, true));
            else Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>
        /// Takes any width and height, including negative ones. Xamarin.Forms throws an
        /// ArgumentException when the bounds it is given have a negative width or height.
        /// </summary>
        public void Layout(Rectangle bounds)
        {
            bool sizeChanged = bounds.Width != Width || bounds.Height != Height;
            BatchBegin();
            SetValue(XPropertyKey, bounds.X);
            SetValue(YPropertyKey, bounds.Y);
            SetValue(WidthPropertyKey, bounds.Width);
            SetValue(HeightPropertyKey, bounds.Height);
            BatchCommit();
            if (sizeChanged) SizeAllocated(bounds.Width, bounds.Height);
        }

        protected void SizeAllocated(double width, double height)
        {
            OnSizeAllocated(width, height);
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSizeAllocated(double width, double height) { }

        public virtual SizeRequest GetSizeRequest(double widthConstraint, double heightConstraint) => Measure(widthConstraint, heightConstraint);

        /// <summary>
        /// The flags are ignored in this stub, so IncludeMargins adds no Margin to the result. In
        /// Xamarin.Forms, that flag adds the view's margins to the measured size.
        /// </summary>
        public SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
            => OnMeasure(widthConstraint, heightConstraint);

        protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(Math.Max(0, WidthRequest), Math.Max(0, HeightRequest)));

        protected virtual void InvalidateMeasure() => MeasureInvalidated?.Invoke(this, EventArgs.Empty);

        protected virtual void OnChildrenReordered() => ChildrenReordered?.Invoke(this, EventArgs.Empty);

        public class VisibilityConverter : TypeConverter
        {
            public override object ConvertFromInvariantString(string value)
            {
                value = value?.Trim();
                if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "visible", StringComparison.OrdinalIgnoreCase)) return true;
                if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "hidden", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(value, "collapse", StringComparison.OrdinalIgnoreCase)) return false;
                throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(bool)}.");
            }
        }
    }

    public interface IGestureRecognizer : System.ComponentModel.INotifyPropertyChanged { }

    public class View : VisualElement
    {
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        readonly ElementCollection<IGestureRecognizer> _gestureRecognizers;

        protected internal View()
        {
            _gestureRecognizers = new ElementCollection<IGestureRecognizer>(
                g => { if (g is Element e) e.Parent = this; },
                g => { if (g is Element e && ReferenceEquals(e.Parent, this)) e.Parent = null; });
        }

        public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers;
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

        internal override IEnumerable<Element> ContextChildren => base.ContextChildren.Concat(_gestureRecognizers.OfType<Element>());
    }

    public class GestureElement : Element
    {
        readonly ElementCollection<IGestureRecognizer> _gestureRecognizers;

        public GestureElement()
        {
            _gestureRecognizers = new ElementCollection<IGestureRecognizer>(
                g => { if (g is Element e) e.Parent = this; },
                g => { if (g is Element e && ReferenceEquals(e.Parent, this)) e.Parent = null; });
        }

        public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers;

        internal override IEnumerable<Element> ContextChildren => base.ContextChildren.Concat(_gestureRecognizers.OfType<Element>());
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            var o = element.FindByName(name);
            if (o == null) return default;
            try { return (T)o; }
            catch (InvalidCastException ice) { throw new KeyNotFoundException($"Element with name {name} is not of type {typeof(T)}", ice); }
        }
    }

    public static class NumericExtensions
    {
        public static double Clamp(this double self, double min, double max) => Math.Min(max, Math.Max(self, min));
        public static float Clamp(this float self, float min, float max) => Math.Min(max, Math.Max(self, min));
        public static int Clamp(this int self, int min, int max) => Math.Min(max, Math.Max(self, min));
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), default(INameScope));

        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        object INameScope.FindByName(string name) => _names.TryGetValue(name, out var o) ? o : null;

        void INameScope.RegisterName(string name, object scopedElement)
        {
            if (new Guid().ToString() == name) return;
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (name == "") throw new ArgumentException("name was provided as empty string.", nameof(name));
            if (_names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope", nameof(name));
            _names[name] = scopedElement;
        }

        void INameScope.UnregisterName(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (name == "") throw new ArgumentException("name was provided as empty string.", nameof(name));
            if (!_names.ContainsKey(name)) throw new ArgumentException("name provided had not been registered.", nameof(name));
            _names.Remove(name);
        }

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null) bindable.SetValue(NameScopeProperty, value);
        }
    }
}
