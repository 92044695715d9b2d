// Stand-in for Xamarin.Forms 4.8 (not the real package): bindable objects and properties, with layered values (trigger > local > style > inherited > default).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);

    public class PropertyChangingEventArgs : EventArgs
    {
        public PropertyChangingEventArgs(string propertyName) { PropertyName = propertyName; }
        public virtual string PropertyName { get; }
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) { BindableProperty = property; }
        public BindableProperty BindableProperty { get; }
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        public static readonly object UnsetValue = new object();

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly, bool isAttached)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType ?? throw new ArgumentNullException(nameof(declaringType));
            if (defaultBindingMode != BindingMode.Default && !Enum.IsDefined(typeof(BindingMode), defaultBindingMode))
                throw new ArgumentException("Not a valid type of BindingMode", nameof(defaultBindingMode));
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue))
            {
                // A default value of another type is run through the conversion here and throws
                // only if that fails. Xamarin.Forms converts nothing: it throws ArgumentException
                // for any non-null default that is not an instance of the return type.
                if (!ValueConversion.TryConvert(defaultValue, returnType, false, out var converted))
                    throw new ArgumentException($"Default value did not match return type. Property: {returnType} {declaringType.Name}.{propertyName} Default value type: {defaultValue.GetType().Name}", nameof(defaultValue));
                defaultValue = converted;
            }
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsReadOnly = isReadOnly;
            IsAttached = isAttached;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        internal bool IsAttached { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public override string ToString() => $"{DeclaringType.Name}.{PropertyName}";

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged,
                propertyChanging, coerceValue, defaultValueCreator, false, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged,
                propertyChanging, coerceValue, defaultValueCreator, false, true);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, false));

        public static BindablePropertyKey CreateAttachedReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, true));
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null);

        // One layer of a property's value: the local value, the style's, or one active trigger's.
        internal sealed class LayerEntry
        {
            public object Owner;
            public object Value = BindableProperty.UnsetValue;
            public BindingExpression Binding;
            public string DynamicKey;
            public bool HasValue => Value != BindableProperty.UnsetValue;
        }

        internal sealed class Slot
        {
            public BindableProperty Property;
            public object Effective;
            public object Default;
            public LayerEntry Local;
            public LayerEntry Style;
            public List<LayerEntry> Triggers;
            public object Inherited = BindableProperty.UnsetValue;
            public IEnumerable<LayerEntry> Entries()
            {
                if (Local != null) yield return Local;
                if (Style != null) yield return Style;
                if (Triggers != null) foreach (var t in Triggers.ToArray()) yield return t;
            }
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        internal bool HasDynamicResources;
        internal bool HasRelativeBindings;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        // ---------- values ----------

        Slot FindSlot(BindableProperty p) => _slots.TryGetValue(p, out var s) ? s : null;

        internal Slot GetOrCreateSlot(BindableProperty p)
        {
            if (_slots.TryGetValue(p, out var s)) return s;
            s = new Slot { Property = p };
            _slots[p] = s;
            s.Default = p.DefaultValueCreator != null ? p.DefaultValueCreator(this) : p.DefaultValue;
            s.Effective = s.Default;
            return s;
        }

        internal IEnumerable<Slot> Slots => _slots.Values.ToArray();

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            var s = FindSlot(property);
            if (s != null) return s.Effective;
            if (property.DefaultValueCreator == null) return property.DefaultValue;
            return GetOrCreateSlot(property).Effective;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            SetValueCore(property, value, true);
        }

        public void SetValue(BindablePropertyKey propertyKey, object value)
        {
            if (propertyKey == null) throw new ArgumentNullException(nameof(propertyKey));
            SetValueCore(propertyKey.BindableProperty, value, true);
        }

        // manual: a SetValue from code (drops OneWay bindings and dynamic resources, pushes TwoWay bindings back to their source).
        internal void SetValueCore(BindableProperty property, object value, bool manual)
        {
            // A value that cannot be converted to the return type is dropped silently here.
            // Xamarin.Forms also ignores it but logs a warning first.
            if (!ValueConversion.TryConvertForProperty(ref value, property)) return;
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            var slot = GetOrCreateSlot(property);
            var local = slot.Local ??= new LayerEntry();
            local.DynamicKey = null;
            var binding = local.Binding;
            if (manual && binding != null && binding.RealizedMode == BindingMode.OneWay)
            {
                binding.Unapply();
                local.Binding = binding = null;
            }
            local.Value = value;
            Recompute(slot);
            if (manual && binding != null && (binding.RealizedMode == BindingMode.TwoWay || binding.RealizedMode == BindingMode.OneWayToSource))
                binding.PushToSource();
        }

        // Value written by a binding, a dynamic resource, a style or a trigger into one of the layers.
        internal void SetEntryValue(BindableProperty property, LayerEntry entry, object value)
        {
            if (property.ValidateValue != null && value != BindableProperty.UnsetValue && !property.ValidateValue(this, value)) return;
            if (property.CoerceValue != null && value != BindableProperty.UnsetValue) value = property.CoerceValue(this, value);
            entry.Value = value;
            Recompute(GetOrCreateSlot(property));
        }

        public void ClearValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            ClearValueCore(property);
        }

        public void ClearValue(BindablePropertyKey propertyKey)
        {
            if (propertyKey == null) throw new ArgumentNullException(nameof(propertyKey));
            ClearValueCore(propertyKey.BindableProperty);
        }

        void ClearValueCore(BindableProperty property)
        {
            var slot = FindSlot(property);
            if (slot?.Local == null) return;
            slot.Local.Value = BindableProperty.UnsetValue;
            slot.Local.DynamicKey = null;
            Recompute(slot);
        }

        public bool IsSet(BindableProperty targetProperty)
        {
            var slot = FindSlot(targetProperty);
            return slot != null && slot.Entries().Any(e => e.HasValue);
        }

        internal void Recompute(Slot slot)
        {
            var p = slot.Property;
            object next = slot.Default;
            bool found = false;
            if (slot.Triggers != null)
                for (int i = slot.Triggers.Count - 1; i >= 0 && !found; i--)
                    if (slot.Triggers[i].HasValue) { next = slot.Triggers[i].Value; found = true; }
            if (!found && slot.Local != null && slot.Local.HasValue) { next = slot.Local.Value; found = true; }
            if (!found && slot.Style != null && slot.Style.HasValue) { next = slot.Style.Value; found = true; }
            if (!found && slot.Inherited != BindableProperty.UnsetValue) next = slot.Inherited;

            var old = slot.Effective;
            bool same = ReferenceEquals(p, BindingContextProperty) ? ReferenceEquals(old, next) : Equals(old, next);
            if (same) return;
            p.PropertyChanging?.Invoke(this, old, next);
            OnPropertyChanging(p.PropertyName);
            slot.Effective = next;
            p.PropertyChanged?.Invoke(this, old, next);
            if (ReferenceEquals(p, BindingContextProperty))
            {
                ApplyBindingsCore(false);
                OnBindingContextChanged();
            }
            OnPropertyChanged(p.PropertyName);
        }

        // ---------- binding context ----------

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null) return;
            var slot = bindable.GetOrCreateSlot(BindingContextProperty);
            if (ReferenceEquals(slot.Inherited, value)) return;
            slot.Inherited = value;
            var b = slot.Local?.Binding;
            if (b != null) b.Apply(value);
            bindable.Recompute(slot);
        }

        internal object InheritedBindingContext
        {
            get
            {
                var slot = FindSlot(BindingContextProperty);
                return slot == null || slot.Inherited == BindableProperty.UnsetValue ? null : slot.Inherited;
            }
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected void ApplyBindings() => ApplyBindingsCore(true);

        void ApplyBindingsCore(bool includeContextBinding)
        {
            var context = BindingContext;
            foreach (var slot in Slots)
                foreach (var e in slot.Entries())
                {
                    var b = e.Binding;
                    if (b == null || !b.UsesContext) continue;
                    if (ReferenceEquals(slot.Property, BindingContextProperty))
                    {
                        if (includeContextBinding) b.Apply(InheritedBindingContext);
                        continue;
                    }
                    b.Apply(context);
                }
        }

        internal void ReapplyRelativeBindings()
        {
            if (!HasRelativeBindings) return;
            foreach (var slot in Slots)
                foreach (var e in slot.Entries())
                    if (e.Binding != null && e.Binding.IsRelative) e.Binding.Apply(ContextFor(slot.Property));
        }

        internal object ContextFor(BindableProperty p) => ReferenceEquals(p, BindingContextProperty) ? InheritedBindingContext : BindingContext;

        // ---------- bindings ----------

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var slot = GetOrCreateSlot(targetProperty);
            var local = slot.Local ??= new LayerEntry();
            local.Binding?.Unapply();
            local.DynamicKey = null;
            local.Binding = BindingExpression.Create(this, targetProperty, local, binding);
            local.Binding.Apply(ContextFor(targetProperty));
        }

        internal void SetEntryBinding(BindableProperty targetProperty, LayerEntry entry, BindingBase binding)
        {
            entry.Binding?.Unapply();
            entry.Binding = BindingExpression.Create(this, targetProperty, entry, binding);
            entry.Binding.Apply(ContextFor(targetProperty));
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            var local = FindSlot(property)?.Local;
            if (local?.Binding == null) return;
            local.Binding.Unapply();
            local.Binding = null;
        }

        internal BindingBase GetBinding(BindableProperty property) => FindSlot(property)?.Local?.Binding?.Binding;

        // ---------- layers used by styles, triggers and dynamic resources ----------

        internal LayerEntry GetStyleEntry(BindableProperty p) => (GetOrCreateSlot(p).Style ??= new LayerEntry());

        internal void ClearEntry(BindableProperty p, LayerEntry entry)
        {
            entry.Binding?.Unapply();
            entry.Binding = null;
            entry.DynamicKey = null;
            entry.Value = BindableProperty.UnsetValue;
            Recompute(GetOrCreateSlot(p));
        }

        internal LayerEntry AddTriggerEntry(BindableProperty p, object owner)
        {
            var slot = GetOrCreateSlot(p);
            slot.Triggers ??= new List<LayerEntry>();
            var e = new LayerEntry { Owner = owner };
            slot.Triggers.Add(e);
            return e;
        }

        internal void RemoveTriggerEntry(BindableProperty p, object owner)
        {
            var slot = FindSlot(p);
            if (slot?.Triggers == null) return;
            var e = slot.Triggers.FirstOrDefault(t => ReferenceEquals(t.Owner, owner));
            if (e == null) return;
            e.Binding?.Unapply();
            slot.Triggers.Remove(e);
            Recompute(slot);
        }

        internal void SetDynamicResourceCore(BindableProperty property, string key, LayerEntry entry)
        {
            entry.Binding?.Unapply();
            entry.Binding = null;
            entry.DynamicKey = key;
            HasDynamicResources = true;
            DynamicResources.Register(this);
            if (TryFindResource(key, out var value)) SetDynamicValue(property, entry, value);
        }

        internal void SetDynamicValue(BindableProperty property, LayerEntry entry, object value)
        {
            if (value is Internals.DynamicResource) return;
            if (!ValueConversion.TryConvert(value, property.ReturnType, true, out var converted)) return;
            SetEntryValue(property, entry, converted);
        }

        internal void RefreshDynamicResources(string key)
        {
            if (!HasDynamicResources) return;
            foreach (var slot in Slots)
                foreach (var e in slot.Entries())
                    if (e.DynamicKey != null && (key == null || e.DynamicKey == key) && TryFindResource(e.DynamicKey, out var v))
                        SetDynamicValue(slot.Property, e, v);
        }

        internal virtual bool TryFindResource(string key, out object value)
        {
            var app = Application.Current;
            if (app != null && app.HasResources && app.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        // ---------- notifications ----------

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        public void UnapplyBindings()
        {
            foreach (var slot in Slots)
                foreach (var e in slot.Entries())
                    e.Binding?.Unapply();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        }
    }

    // Elements that hold {DynamicResource} values, so a changed dictionary entry reaches them.
    internal static class DynamicResources
    {
        static readonly List<WeakReference<BindableObject>> s_users = new List<WeakReference<BindableObject>>();
        static readonly ConditionalWeakTable<BindableObject, object> s_registered = new ConditionalWeakTable<BindableObject, object>();

        public static void Register(BindableObject o)
        {
            lock (s_users)
            {
                if (s_registered.TryGetValue(o, out _)) return;
                s_registered.Add(o, null);
                s_users.Add(new WeakReference<BindableObject>(o));
            }
        }

        public static void Changed(string key)
        {
            List<BindableObject> alive = new List<BindableObject>();
            lock (s_users)
            {
                s_users.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var w in s_users) if (w.TryGetTarget(out var o)) alive.Add(o);
            }
            foreach (var o in alive) o.RefreshDynamicResources(key);
        }
    }
}
