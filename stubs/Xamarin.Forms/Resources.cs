// Stand-in for Xamarin.Forms 4.8 (not the real package): resource dictionaries, styles, setters, triggers, conditions, behaviors and trigger actions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    /// <summary>
    /// Holds a minimal imitation of the Xamarin.Forms resource and styling types. Resources sit in
    /// a string-keyed dictionary, and lookups fall back to merged dictionaries from last to first.
    /// A style, or a trigger whose conditions become true, writes each setter's value into a layer
    /// entry on the target object. Property and binding conditions re-check the trigger when the
    /// watched value changes. Behaviors and triggers attach and detach as their owning collection
    /// changes.
    /// </summary>
    public class ResourceDictionary : IDictionary<string, object>
    {
        internal static bool HasImplicitStyles;

        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        ObservableCollection<ResourceDictionary> _merged;

        public ICollection<ResourceDictionary> MergedDictionaries
        {
            get
            {
                if (_merged == null)
                {
                    _merged = new ObservableCollection<ResourceDictionary>();
                    _merged.CollectionChanged += (s, e) => OnValuesChanged(null);
                }
                return _merged;
            }
        }

        /// <summary>
        /// Setting Source or MergedWith here loads nothing, and lookups ignore both. In
        /// Xamarin.Forms, the dictionary they name is merged in and searched.
        /// </summary>
        public Uri Source { get; set; }
        public Type MergedWith { get; set; }

        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

        public object this[string index]
        {
            get
            {
                if (TryGetValue(index, out var value)) return value;
                throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            }
            set
            {
                _inner[index] = value;
                if (value is Style) HasImplicitStyles |= IsImplicitKey(index);
                OnValuesChanged(index);
            }
        }

        static bool IsImplicitKey(string key) => key != null && key.Contains(".");

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _inner.Add(key, value);
            if (value is Style) HasImplicitStyles |= IsImplicitKey(key);
            OnValuesChanged(key);
        }

        public void Add(Style style)
        {
            if (style == null) throw new ArgumentNullException(nameof(style));
            if (style.TargetType == null) throw new ArgumentException("An implicit style needs a TargetType", nameof(style));
            var key = string.IsNullOrEmpty(style.Class) ? style.TargetType.FullName : "Xamarin.Forms.StyleClass." + style.Class;
            _inner[key] = style;
            HasImplicitStyles = true;
            OnValuesChanged(key);
        }

        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);

        public void Clear()
        {
            _inner.Clear();
            OnValuesChanged(null);
        }

        public bool ContainsKey(string key) => _inner.ContainsKey(key);

        public bool Remove(string key)
        {
            if (!_inner.Remove(key)) return false;
            OnValuesChanged(key);
            return true;
        }

        public bool TryGetValue(string key, out object value)
        {
            if (key != null && _inner.TryGetValue(key, out value)) return true;
            if (_merged != null)
                for (int i = _merged.Count - 1; i >= 0; i--)
                    if (_merged[i] != null && _merged[i].TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item) && Remove(item.Key);

        internal event Action<string> ValuesChanged;

        void OnValuesChanged(string key)
        {
            ValuesChanged?.Invoke(key);
            DynamicResources.Changed(key);
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        /// <summary>
        /// This stub adds a parameterless constructor and a public TargetType setter. Xamarin.Forms
        /// sets TargetType only through the constructor.
        /// </summary>
        public Style() { }
        public Style(Type targetType) { TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType)); }

        public Type TargetType { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }
        public IList<Behavior> Behaviors { get; } = new List<Behavior>();
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public string TargetName { get; set; }
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        // Puts a setter's value into one layer entry of the target: a binding, a dynamic resource, or a (converted) plain value.
        internal static void ApplyTo(BindableObject target, BindableProperty property, BindableObject.LayerEntry entry, object value)
        {
            if (value is BindingBase binding) { target.SetEntryBinding(property, entry, binding); return; }
            if (value is Internals.DynamicResource dr) { target.SetDynamicResourceCore(property, dr.Key, entry); return; }
            entry.Binding?.Unapply();
            entry.Binding = null;
            entry.DynamicKey = null;
            if (value is string text && property.ReturnType != typeof(string) && PropertyConverter(property) is TypeConverter pc)
            {
                try { value = pc.ConvertFromInvariantString(text); }
                catch (Exception) { return; }
            }
            if (!ValueConversion.TryConvert(value, property.ReturnType, true, out var converted)) return;
            target.SetEntryValue(property, entry, converted);
        }

        // A [TypeConverter] on the property's CLR wrapper (FontSize → FontSizeConverter, Source → ImageSourceConverter...).
        static TypeConverter PropertyConverter(BindableProperty property)
        {
            var clr = property.DeclaringType.GetProperty(property.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            var name = clr?.GetCustomAttribute<TypeConverterAttribute>()?.ConverterTypeName;
            if (string.IsNullOrEmpty(name)) return null;
            var type = Type.GetType(name);
            return type == null ? null : Activator.CreateInstance(type) as TypeConverter;
        }
    }

    internal interface IAttachedObject
    {
        void AttachTo(BindableObject bindable);
        void DetachFrom(BindableObject bindable);
    }

    internal class AttachedCollection<T> : ObservableCollection<T> where T : BindableObject, IAttachedObject
    {
        readonly BindableObject _owner;
        public AttachedCollection(BindableObject owner) { _owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.AttachTo(_owner);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.DetachFrom(_owner);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            old.DetachFrom(_owner);
            item.AttachTo(_owner);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var item in old) item.DetachFrom(_owner);
        }
    }

    // ---------- behaviors ----------

    public abstract class Behavior : BindableObject, IAttachedObject
    {
        internal Behavior(Type associatedType) { AssociatedType = associatedType ?? throw new ArgumentNullException(nameof(associatedType)); }

        protected Type AssociatedType { get; }

        void IAttachedObject.AttachTo(BindableObject bindable)
        {
            if (bindable == null) throw new ArgumentNullException(nameof(bindable));
            if (!AssociatedType.IsInstanceOfType(bindable)) throw new InvalidOperationException("bindable not an instance of AssociatedType");
            OnAttachedTo(bindable);
        }

        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            OnAttachedTo((T)bindable);
        }

        protected virtual void OnAttachedTo(T bindable) { }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            OnDetachingFrom((T)bindable);
            base.OnDetachingFrom(bindable);
        }

        protected virtual void OnDetachingFrom(T bindable) { }
    }

    // ---------- trigger actions ----------

    public abstract class TriggerAction
    {
        internal TriggerAction(Type associatedType) { AssociatedType = associatedType ?? throw new ArgumentNullException(nameof(associatedType)); }
        protected Type AssociatedType { get; }
        protected abstract void Invoke(object sender);
        internal void DoInvoke(object sender) => Invoke(sender);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : BindableObject
    {
        protected TriggerAction() : base(typeof(T)) { }
        protected override void Invoke(object sender) => Invoke((T)sender);
        protected abstract void Invoke(T sender);
    }

    // ---------- conditions ----------

    public abstract class Condition
    {
        internal Condition() { }
        internal abstract void Attach(BindableObject target, Action changed);
        internal abstract void Detach(BindableObject target);
        internal abstract bool IsTrue(BindableObject target);
    }

    public sealed class PropertyCondition : Condition
    {
        readonly Dictionary<BindableObject, PropertyChangedEventHandler> _handlers = new Dictionary<BindableObject, PropertyChangedEventHandler>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Property and Value here can be changed after the condition has been applied.
        /// Xamarin.Forms throws InvalidOperationException once the condition is sealed.
        /// </summary>
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal override void Attach(BindableObject target, Action changed)
        {
            PropertyChangedEventHandler h = (s, e) => { if (Property != null && (e.PropertyName == Property.PropertyName || string.IsNullOrEmpty(e.PropertyName))) changed(); };
            _handlers[target] = h;
            target.PropertyChanged += h;
        }

        internal override void Detach(BindableObject target)
        {
            if (_handlers.TryGetValue(target, out var h)) { target.PropertyChanged -= h; _handlers.Remove(target); }
        }

        internal override bool IsTrue(BindableObject target) => Property != null && ValueConversion.ValueEquals(target.GetValue(Property), Value);
    }

    public sealed class BindingCondition : Condition
    {
        static int s_count;
        readonly BindableProperty _bound;
        readonly Dictionary<BindableObject, Action> _callbacks = new Dictionary<BindableObject, Action>(ReferenceEqualityComparer.Instance);

        public BindingCondition()
        {
            _bound = BindableProperty.CreateAttached("__BindingCondition" + System.Threading.Interlocked.Increment(ref s_count), typeof(object), typeof(BindingCondition), null,
                propertyChanged: (b, o, n) => { if (_callbacks.TryGetValue(b, out var cb)) cb(); });
        }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void Attach(BindableObject target, Action changed)
        {
            _callbacks[target] = changed;
            if (Binding != null) target.SetBinding(_bound, Binding);
        }

        internal override void Detach(BindableObject target)
        {
            _callbacks.Remove(target);
            target.RemoveBinding(_bound);
            target.ClearValue(_bound);
        }

        internal override bool IsTrue(BindableObject target) => ValueConversion.ValueEquals(target.GetValue(_bound), Value);
    }

    // ---------- triggers ----------

    public abstract class TriggerBase : BindableObject, IAttachedObject
    {
        sealed class State { public bool Active; }
        readonly Dictionary<BindableObject, State> _states = new Dictionary<BindableObject, State>(ReferenceEqualityComparer.Instance);

        internal TriggerBase(Type targetType) { TargetType = targetType; }

        public IList<TriggerAction> EnterActions { get; } = new List<TriggerAction>();
        public IList<TriggerAction> ExitActions { get; } = new List<TriggerAction>();
        /// <summary>
        /// Sealing only sets this flag in the stub, and Setters, EnterActions and ExitActions stay
        /// writable. Xamarin.Forms makes those lists throw on change once the trigger is sealed.
        /// </summary>
        public bool IsSealed { get; private set; }
        public Type TargetType { get; set; }

        internal virtual IList<Setter> SetterList => Array.Empty<Setter>();
        internal virtual IEnumerable<Condition> GetConditions() => Array.Empty<Condition>();

        void IAttachedObject.AttachTo(BindableObject bindable)
        {
            IsSealed = true;
            OnAttachedTo(bindable);
        }

        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        internal virtual void OnAttachedTo(BindableObject bindable)
        {
            if (_states.ContainsKey(bindable)) return;
            _states[bindable] = new State();
            foreach (var c in GetConditions()) c.Attach(bindable, () => Evaluate(bindable));
            Evaluate(bindable);
        }

        internal virtual void OnDetachingFrom(BindableObject bindable)
        {
            if (!_states.TryGetValue(bindable, out var st)) return;
            foreach (var c in GetConditions()) c.Detach(bindable);
            if (st.Active)
            {
                foreach (var s in SetterList) if (s.Property != null) bindable.RemoveTriggerEntry(s.Property, s);
                foreach (var a in ExitActions) a.DoInvoke(bindable);
            }
            _states.Remove(bindable);
        }

        void Evaluate(BindableObject bindable)
        {
            if (!_states.TryGetValue(bindable, out var st)) return;
            var conditions = GetConditions().ToList();
            bool now = conditions.Count > 0 && conditions.All(c => c.IsTrue(bindable));
            if (now == st.Active) return;
            st.Active = now;
            if (now)
            {
                foreach (var s in SetterList)
                    if (s.Property != null) Setter.ApplyTo(bindable, s.Property, bindable.AddTriggerEntry(s.Property, s), s.Value);
                foreach (var a in EnterActions) a.DoInvoke(bindable);
            }
            else
            {
                foreach (var s in SetterList) if (s.Property != null) bindable.RemoveTriggerEntry(s.Property, s);
                foreach (var a in ExitActions) a.DoInvoke(bindable);
            }
        }
    }

    [ContentProperty("Setters")]
    public sealed class Trigger : TriggerBase
    {
        readonly PropertyCondition _condition = new PropertyCondition();
        public Trigger() : base(null) { }
        public Trigger(Type targetType) : base(targetType) { }
        public BindableProperty Property { get => _condition.Property; set => _condition.Property = value; }
        public object Value { get => _condition.Value; set => _condition.Value = value; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal override IList<Setter> SetterList => Setters;
        internal override IEnumerable<Condition> GetConditions() { yield return _condition; }
    }

    [ContentProperty("Setters")]
    public sealed class DataTrigger : TriggerBase
    {
        readonly BindingCondition _condition = new BindingCondition();
        public DataTrigger() : base(null) { }
        public DataTrigger(Type targetType) : base(targetType) { }
        public BindingBase Binding { get => _condition.Binding; set => _condition.Binding = value; }
        public object Value { get => _condition.Value; set => _condition.Value = value; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal override IList<Setter> SetterList => Setters;
        internal override IEnumerable<Condition> GetConditions() { yield return _condition; }
    }

    [ContentProperty("Setters")]
    public sealed class MultiTrigger : TriggerBase
    {
        public MultiTrigger() : base(null) { }
        public MultiTrigger(Type targetType) : base(targetType) { }
        public IList<Condition> Conditions { get; } = new List<Condition>();
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal override IList<Setter> SetterList => Setters;
        internal override IEnumerable<Condition> GetConditions() => Conditions;
    }

    [ContentProperty("Actions")]
    public sealed class EventTrigger : TriggerBase
    {
        sealed class Hook
        {
            public EventTrigger Owner;
            public void Handle(object sender, EventArgs e) { foreach (var a in Owner.Actions.ToList()) a.DoInvoke(sender); }
        }

        readonly Dictionary<BindableObject, (EventInfo ev, Delegate d)> _hooks = new Dictionary<BindableObject, (EventInfo, Delegate)>(ReferenceEqualityComparer.Instance);

        public EventTrigger() : base(typeof(BindableObject)) { }
        public IList<TriggerAction> Actions { get; } = new List<TriggerAction>();
        public string Event { get; set; }

        internal override void OnAttachedTo(BindableObject bindable)
        {
            if (string.IsNullOrEmpty(Event) || _hooks.ContainsKey(bindable)) return;
            var ev = bindable.GetType().GetEvent(Event, BindingFlags.Public | BindingFlags.Instance);
            if (ev == null) throw new InvalidOperationException($"No event named {Event} on type {bindable.GetType()}");
            var hook = new Hook { Owner = this };
            var d = Delegate.CreateDelegate(ev.EventHandlerType, hook, typeof(Hook).GetMethod(nameof(Hook.Handle)));
            ev.AddEventHandler(bindable, d);
            _hooks[bindable] = (ev, d);
        }

        internal override void OnDetachingFrom(BindableObject bindable)
        {
            if (!_hooks.TryGetValue(bindable, out var h)) return;
            h.ev.RemoveEventHandler(bindable, h.d);
            _hooks.Remove(bindable);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public class DynamicResource
    {
        public DynamicResource(string key) { Key = key; }
        public string Key { get; private set; }
    }
}
