// Stand-in for Xamarin.Forms 4.8 (not the real package): bindings, the binding engine (paths, INotifyPropertyChanged, modes, converters) and value conversion.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.StandIn;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1)
        {
            if ((mode == RelativeBindingSourceMode.FindAncestor || mode == RelativeBindingSourceMode.FindAncestorBindingContext) && ancestorType == null)
                throw new InvalidOperationException($"{nameof(RelativeBindingSourceMode.FindAncestor)} and {nameof(RelativeBindingSourceMode.FindAncestorBindingContext)} require non-null {nameof(AncestorType)}");
            Mode = mode;
            AncestorType = ancestorType;
            AncestorLevel = ancestorLevel;
        }
        public RelativeBindingSourceMode Mode { get; }
        public Type AncestorType { get; }
        public int AncestorLevel { get; }
        public static RelativeBindingSource Self { get; } = new RelativeBindingSource(RelativeBindingSourceMode.Self);
        public static RelativeBindingSource TemplatedParent { get; } = new RelativeBindingSource(RelativeBindingSourceMode.TemplatedParent);
    }

    public abstract class BindingBase
    {
        BindingMode _mode = BindingMode.Default;
        internal BindingBase() { }

        /// <summary>
        /// Mode, StringFormat, TargetNullValue and FallbackValue can be changed at any time in this
        /// stub. In Xamarin.Forms each of these setters throws InvalidOperationException once the
        /// binding is applied.
        /// </summary>
        public BindingMode Mode
        {
            get => _mode;
            set
            {
                if (value != BindingMode.Default && !Enum.IsDefined(typeof(BindingMode), value))
                    throw new ArgumentException("mode is not a valid BindingMode", nameof(value));
                _mode = value;
            }
        }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        /// <summary>
        /// Registers nothing and accepts a null collection. Xamarin.Forms throws
        /// ArgumentNullException for a null collection and records the collection with its context
        /// and callback, so list views reach the collection through that callback.
        /// </summary>
        public static void EnableCollectionSynchronization(IEnumerable collection, object context, CollectionSynchronizationCallback callback) { }
        /// <summary>
        /// Does nothing here either. Xamarin.Forms throws ArgumentNullException for a null
        /// collection and removes the recorded registration.
        /// </summary>
        public static void DisableCollectionSynchronization(IEnumerable collection) { }

        internal virtual object GetSourceValue(object value, Type targetPropertyType)
        {
            if (value == null && TargetNullValue != null) return TargetNullValue;
            if (StringFormat != null) return string.Format(StringFormat, value);
            return value;
        }

        internal virtual object GetTargetValue(object value, Type sourcePropertyType) => value;
    }

    public delegate void CollectionSynchronizationCallback(IEnumerable collection, object context, Action accessMethod, bool writeAccess);

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public static readonly object DoNothing = new object();
        string _path;

        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("path can not be an empty string", nameof(path));
            Path = path;
            Converter = converter;
            ConverterParameter = converterParameter;
            Mode = mode;
            StringFormat = stringFormat;
            Source = source;
        }

        /// <summary>
        /// Converter, ConverterParameter, Path and Source can be reassigned after the binding is
        /// applied in this stub. In Xamarin.Forms their setters throw InvalidOperationException at
        /// that point.
        /// </summary>
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string Path { get => _path; set => _path = value; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }

        internal override object GetSourceValue(object value, Type targetPropertyType)
        {
            if (Converter != null)
                value = Converter.Convert(value, targetPropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == DoNothing) return value;
            return base.GetSourceValue(value, targetPropertyType);
        }

        internal override object GetTargetValue(object value, Type sourcePropertyType)
        {
            if (Converter != null)
                value = Converter.ConvertBack(value, sourcePropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
            return base.GetTargetValue(value, sourcePropertyType);
        }
    }

    // One applied binding: a target property's layer entry fed from a source path.
    internal sealed class BindingExpression
    {
        sealed class Part
        {
            public string Name;
            public bool IsSelf;
            public bool IsIndexer;
            public string Index;
        }

        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly BindableObject.LayerEntry _entry;
        readonly Binding _binding;
        readonly List<Part> _parts;
        readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler handler)> _subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object _root;
        bool _active;
        bool _applying;
        int _generation;

        BindingExpression(BindableObject target, BindableProperty property, BindableObject.LayerEntry entry, Binding binding)
        {
            _target = target;
            _property = property;
            _entry = entry;
            _binding = binding;
            _parts = Parse(binding.Path);
        }

        public static BindingExpression Create(BindableObject target, BindableProperty property, BindableObject.LayerEntry entry, BindingBase binding)
        {
            // Only Binding is accepted, so a TemplateBinding or any other BindingBase given to
            // SetBinding throws NotSupportedException here, while Xamarin.Forms applies it.
            if (!(binding is Binding b))
                throw new NotSupportedException($"stand-in: binding type {binding.GetType().Name} is not supported");
            var e = new BindingExpression(target, property, entry, b);
            if (e.IsRelative) target.HasRelativeBindings = true;
            return e;
        }

        public BindingBase Binding => _binding;
        public bool UsesContext => _binding.Source == null || _binding.Source is RelativeBindingSource;
        public bool IsRelative => _binding.Source is RelativeBindingSource;
        public BindingMode RealizedMode => _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode;

        static List<Part> Parse(string path)
        {
            var parts = new List<Part>();
            path = path?.Trim();
            if (string.IsNullOrEmpty(path) || path == Xamarin.Forms.Binding.SelfPath)
            {
                parts.Add(new Part { IsSelf = true });
                return parts;
            }
            var tokens = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < path.Length; i++)
            {
                char c = path[i];
                if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == '.' && depth == 0) { tokens.Add(path.Substring(start, i - start)); start = i + 1; }
            }
            tokens.Add(path.Substring(start));
            foreach (var raw in tokens)
            {
                var t = raw.Trim();
                if (t.Length == 0) { parts.Add(new Part { IsSelf = true }); continue; }
                int b = t.IndexOf('[');
                if (b < 0) { parts.Add(new Part { Name = t }); continue; }
                if (b > 0) parts.Add(new Part { Name = t.Substring(0, b).Trim() });
                while (b >= 0 && b < t.Length)
                {
                    int e = t.IndexOf(']', b);
                    if (e < 0) throw new FormatException($"Indexer did not contain closing bracket in binding path '{path}'");
                    parts.Add(new Part { IsIndexer = true, Index = t.Substring(b + 1, e - b - 1).Trim() });
                    b = t.IndexOf('[', e);
                }
            }
            return parts;
        }

        object ResolveSource(object context)
        {
            var src = _binding.Source;
            if (src == null) return context;
            if (!(src is RelativeBindingSource rel)) return src;
            switch (rel.Mode)
            {
                case RelativeBindingSourceMode.Self: return _target;
                case RelativeBindingSourceMode.FindAncestor:
                case RelativeBindingSourceMode.FindAncestorBindingContext:
                    int level = 0;
                    for (var e = (_target as Element)?.Parent; e != null; e = e.Parent)
                    {
                        object candidate = rel.Mode == RelativeBindingSourceMode.FindAncestor ? e : e.BindingContext;
                        if (candidate != null && rel.AncestorType.IsInstanceOfType(candidate) && ++level >= rel.AncestorLevel) return candidate;
                    }
                    return null;
                // TemplatedParent lands here and gives a null source, so its bindings never see a
                // value. Xamarin.Forms resolves it to the control whose template holds the target.
                default: return null;
            }
        }

        public void Apply(object context)
        {
            Unsubscribe();
            _generation++;
            _active = true;
            _root = ResolveSource(context);
            if (RealizedMode == BindingMode.OneWayToSource) { PushToSource(); return; }
            Refresh();
        }

        public void Unapply()
        {
            _active = false;
            _generation++;
            Unsubscribe();
            _root = null;
        }

        void Unsubscribe()
        {
            foreach (var (obj, h) in _subscriptions) obj.PropertyChanged -= h;
            _subscriptions.Clear();
        }

        void Refresh()
        {
            if (!_active) return;
            Unsubscribe();
            var mode = RealizedMode;
            bool subscribe = mode == BindingMode.OneWay || mode == BindingMode.TwoWay;
            bool ok = Evaluate(subscribe, true, out var value, out _, out _);
            object v;
            if (ok)
            {
                v = _binding.GetSourceValue(value, _property.ReturnType);
                if (v == Xamarin.Forms.Binding.DoNothing) return;
            }
            else v = _binding.FallbackValue ?? _property.DefaultValue;
            if (!ValueConversion.TryConvert(v, _property.ReturnType, true, out var converted)) return;
            _applying = true;
            try { _target.SetEntryValue(_property, _entry, converted); }
            finally { _applying = false; }
        }

        // Walks the path from the source. readLast: read the last part too (else stop at its owner).
        bool Evaluate(bool subscribe, bool readLast, out object value, out object lastOwner, out Part lastPart)
        {
            value = null;
            lastOwner = null;
            lastPart = null;
            object current = _root;
            for (int i = 0; i < _parts.Count; i++)
            {
                var part = _parts[i];
                bool isLast = i == _parts.Count - 1;
                lastPart = part;
                lastOwner = current;
                if (part.IsSelf) continue;
                if (current == null) return false;
                if (subscribe && current is INotifyPropertyChanged inpc) Subscribe(inpc, part);
                if (isLast && !readLast) return true;
                if (!TryGetPart(current, part, out var next)) return false;
                current = next;
            }
            value = current;
            return true;
        }

        void Subscribe(INotifyPropertyChanged inpc, Part part)
        {
            int generation = _generation;
            PropertyChangedEventHandler h = (s, e) => OnSourceChanged(part, e, generation);
            inpc.PropertyChanged += h;
            _subscriptions.Add((inpc, h));
        }

        void OnSourceChanged(Part part, PropertyChangedEventArgs e, int generation)
        {
            var name = e?.PropertyName;
            if (!string.IsNullOrEmpty(name))
            {
                if (part.IsIndexer) { if (!name.StartsWith("Item", StringComparison.Ordinal) && name != "[" + part.Index + "]") return; }
                else if (name != part.Name) return;
            }
            if (UiLoop.IsStarted && !UiLoop.IsOnLoop)
                UiLoop.Post(() => { if (generation == _generation) Refresh(); });
            else if (generation == _generation) Refresh();
        }

        public void PushToSource()
        {
            if (!_active || _applying) return;
            var mode = RealizedMode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) return;
            if (!Evaluate(false, false, out _, out var owner, out var part) || owner == null || part == null || part.IsSelf) return;
            if (!TryGetSetter(owner, part, out var setterType, out var setter)) return;
            var value = _binding.GetTargetValue(_target.GetValue(_property), setterType);
            if (value == Xamarin.Forms.Binding.DoNothing) return;
            if (!ValueConversion.TryConvertBack(value, setterType, out var converted)) return;
            try { setter(converted); }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        // ---------- reflection over path parts ----------

        static readonly ConcurrentDictionary<(Type, string), PropertyInfo> s_props = new ConcurrentDictionary<(Type, string), PropertyInfo>();
        static readonly ConcurrentDictionary<Type, PropertyInfo[]> s_indexers = new ConcurrentDictionary<Type, PropertyInfo[]>();

        static PropertyInfo FindProperty(Type type, string name) => s_props.GetOrAdd((type, name), k =>
        {
            for (var t = k.Item1; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(k.Item2, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            if (k.Item1.IsInterface)
                foreach (var i in k.Item1.GetInterfaces())
                {
                    var p = i.GetProperty(k.Item2);
                    if (p != null) return p;
                }
            return null;
        });

        static PropertyInfo[] Indexers(Type type) => s_indexers.GetOrAdd(type, t =>
        {
            var name = t.GetCustomAttribute<DefaultMemberAttribute>(true)?.MemberName ?? "Item";
            var list = t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 1).ToList();
            return list.OrderBy(p => p.Name == name ? 0 : 1).ThenBy(p => p.GetIndexParameters()[0].ParameterType == typeof(string) ? 1 : 0).ToArray();
        });

        static bool TryIndexArg(string index, Type paramType, out object arg)
        {
            arg = null;
            if (paramType == typeof(string) || paramType == typeof(object)) { arg = index; return true; }
            return ValueConversion.TryConvert(index, paramType, true, out arg) && arg != null;
        }

        static bool TryGetPart(object obj, Part part, out object value)
        {
            value = null;
            try
            {
                if (!part.IsIndexer)
                {
                    var p = FindProperty(obj.GetType(), part.Name);
                    if (p == null || p.GetMethod == null || !p.GetMethod.IsPublic) return false;
                    value = p.GetValue(obj);
                    return true;
                }
                if (obj is Array arr)
                {
                    if (!int.TryParse(part.Index, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) || i < 0 || i >= arr.Length) return false;
                    value = arr.GetValue(i);
                    return true;
                }
                foreach (var ix in Indexers(obj.GetType()))
                {
                    if (ix.GetMethod == null) continue;
                    if (!TryIndexArg(part.Index, ix.GetIndexParameters()[0].ParameterType, out var arg)) continue;
                    if (obj is IList list && arg is int li && (li < 0 || li >= list.Count)) return false;
                    try { value = ix.GetValue(obj, new[] { arg }); return true; }
                    catch (TargetInvocationException ex) when (ex.InnerException is KeyNotFoundException || ex.InnerException is ArgumentOutOfRangeException) { return false; }
                }
                return false;
            }
            catch (TargetInvocationException) { return false; }
        }

        static bool TryGetSetter(object obj, Part part, out Type type, out Action<object> setter)
        {
            type = null;
            setter = null;
            if (!part.IsIndexer)
            {
                var p = FindProperty(obj.GetType(), part.Name);
                if (p == null || p.SetMethod == null || !p.SetMethod.IsPublic) return false;
                type = p.PropertyType;
                setter = v => p.SetValue(obj, v);
                return true;
            }
            if (obj is Array arr && int.TryParse(part.Index, NumberStyles.Integer, CultureInfo.InvariantCulture, out var ai))
            {
                type = arr.GetType().GetElementType();
                setter = v => arr.SetValue(v, ai);
                return true;
            }
            foreach (var ix in Indexers(obj.GetType()))
            {
                if (ix.SetMethod == null) continue;
                if (!TryIndexArg(part.Index, ix.GetIndexParameters()[0].ParameterType, out var arg)) continue;
                type = ix.PropertyType;
                setter = v => ix.SetValue(obj, v, new[] { arg });
                return true;
            }
            return false;
        }
    }

    // Conversions used by SetValue, bindings, setters and OnPlatform: implicit operators, [TypeConverter]s, enums and numbers.
    internal static class ValueConversion
    {
        static readonly ConcurrentDictionary<Type, object> s_converters = new ConcurrentDictionary<Type, object>();
        static readonly HashSet<Type> s_numeric = new HashSet<Type>
        {
            typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong),
            typeof(float), typeof(double), typeof(decimal)
        };
        static readonly HashSet<Type> s_decimalTypes = new HashSet<Type> { typeof(float), typeof(double), typeof(decimal) };

        public static bool TryConvertForProperty(ref object value, BindableProperty p)
        {
            if (value == null) return !p.ReturnType.IsValueType || Nullable.GetUnderlyingType(p.ReturnType) != null;
            if (p.ReturnType.IsInstanceOfType(value)) return true;
            if (!TryConvert(value, p.ReturnType, false, out var c)) return false;
            value = c;
            return true;
        }

        public static bool TryConvertBack(object value, Type type, out object result)
        {
            result = value;
            var t = type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
            if (value is string s && t != null && s_decimalTypes.Contains(t) && (s.EndsWith(".", StringComparison.Ordinal) || s == "-0")) return false;
            if (value is string empty && empty.Length == 0 && t != null && s_numeric.Contains(t) && type != t) { result = null; return true; }
            return TryConvert(value, type, true, out result);
        }

        public static bool TryConvert(object value, Type target, bool lenient, out object result) => TryConvert(value, target, lenient, out result, 0);

        static bool TryConvert(object value, Type target, bool lenient, out object result, int depth)
        {
            result = value;
            if (target == null || target == typeof(object)) return true;
            if (value == null) return !target.IsValueType || Nullable.GetUnderlyingType(target) != null;
            if (target.IsInstanceOfType(value)) return true;
            var t = Nullable.GetUnderlyingType(target) ?? target;
            if (t.IsInstanceOfType(value)) return true;
            try
            {
                if (TryImplicit(value, t, out result)) return true;
                if (depth < 2 && TryAnyImplicit(value, out var intermediate) && TryConvert(intermediate, target, lenient, out result, depth + 1)) return true;
                if (value is string s && TryFromString(s, t, out result)) return true;
                if (t.IsEnum && s_numeric.Contains(value.GetType())) { result = Enum.ToObject(t, value); return true; }
                if (t == typeof(string))
                {
                    result = value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
                    return true;
                }
                if (s_numeric.Contains(value.GetType()) && s_numeric.Contains(t))
                {
                    result = System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
                    return true;
                }
                if (value is Enum && s_numeric.Contains(t)) { result = System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture); return true; }
                if (lenient && value is IConvertible && (t.IsPrimitive || t == typeof(decimal) || t == typeof(DateTime)))
                {
                    result = System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            result = value;
            return false;
        }

        static IEnumerable<MethodInfo> ImplicitOps(Type t)
        {
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
                foreach (var m in x.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    if (m.Name == "op_Implicit" && m.GetParameters().Length == 1) yield return m;
        }

        static bool TryImplicit(object value, Type t, out object result)
        {
            var vt = value.GetType();
            foreach (var m in ImplicitOps(vt).Concat(ImplicitOps(t)))
                if (t.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(vt))
                {
                    result = m.Invoke(null, new[] { value });
                    return true;
                }
            result = null;
            return false;
        }

        // OnPlatform<T>/OnIdiom<T> and the like: a type whose only job is to turn into something else.
        static bool TryAnyImplicit(object value, out object result)
        {
            result = null;
            var vt = value.GetType();
            if (!vt.IsGenericType) return false;
            var def = vt.GetGenericTypeDefinition();
            if (def != typeof(OnPlatform<>) && def != typeof(OnIdiom<>)) return false;
            var m = ImplicitOps(vt).FirstOrDefault(o => o.GetParameters()[0].ParameterType.IsAssignableFrom(vt));
            if (m == null) return false;
            result = m.Invoke(null, new[] { value });
            return true;
        }

        internal static object ConverterFor(Type t) => s_converters.GetOrAdd(t, type =>
        {
            var xf = type.GetCustomAttribute<TypeConverterAttribute>(false);
            string name = xf?.ConverterTypeName;
            if (name == null)
            {
                var cm = type.GetCustomAttribute<System.ComponentModel.TypeConverterAttribute>(false);
                name = cm?.ConverterTypeName;
            }
            if (string.IsNullOrEmpty(name)) return null;
            var ct = Type.GetType(name) ?? typeof(ValueConversion).Assembly.GetType(name.Split(',')[0].Trim());
            return ct == null ? null : Activator.CreateInstance(ct);
        });

        public static bool TryFromString(string s, Type t, out object result)
        {
            result = null;
            var conv = ConverterFor(t);
            if (conv is TypeConverter xc) { result = xc.ConvertFromInvariantString(s); return result != null || !t.IsValueType; }
            if (conv is System.ComponentModel.TypeConverter sc && sc.CanConvertFrom(typeof(string))) { result = sc.ConvertFromInvariantString(s); return true; }
            var inv = CultureInfo.InvariantCulture;
            s = s.Trim();
            if (t.IsEnum) { result = Enum.Parse(t, s, true); return true; }
            if (t == typeof(bool)) { if (bool.TryParse(s, out var b)) { result = b; return true; } return false; }
            if (t == typeof(int)) { result = int.Parse(s, NumberStyles.Integer, inv); return true; }
            if (t == typeof(long)) { result = long.Parse(s, NumberStyles.Integer, inv); return true; }
            if (t == typeof(double)) { result = double.Parse(s, NumberStyles.Float | NumberStyles.AllowThousands, inv); return true; }
            if (t == typeof(float)) { result = float.Parse(s, NumberStyles.Float | NumberStyles.AllowThousands, inv); return true; }
            if (t == typeof(decimal)) { result = decimal.Parse(s, NumberStyles.Number, inv); return true; }
            if (s_numeric.Contains(t)) { result = System.Convert.ChangeType(s, t, inv); return true; }
            if (t == typeof(TimeSpan)) { result = TimeSpan.Parse(s, inv); return true; }
            if (t == typeof(DateTime)) { result = DateTime.Parse(s, inv); return true; }
            if (t == typeof(Guid)) { result = Guid.Parse(s); return true; }
            if (t == typeof(char) && s.Length == 1) { result = s[0]; return true; }
            if (t == typeof(Uri)) { result = new Uri(s, UriKind.RelativeOrAbsolute); return true; }
            return false;
        }

        // Equality used by triggers: the condition's value (often a XAML string) converted to the other's type.
        public static bool ValueEquals(object actual, object expected)
        {
            if (Equals(actual, expected)) return true;
            if (actual == null || expected == null) return false;
            if (TryConvert(expected, actual.GetType(), true, out var c) && Equals(actual, c)) return true;
            return expected is string s && string.Equals(actual.ToString(), s, StringComparison.OrdinalIgnoreCase) && (actual is bool || actual is Enum);
        }
    }
}
