// Stand-in for Xamarin.Forms 4.8 (not the real package): finds bindable/CLR/attached properties, events and content properties for the XAML loader.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    // One settable thing on an object: a BindableProperty, a CLR property, an attached Set{Name}, or an event.
    sealed class XamlMember
    {
        public string Name;
        public BindableProperty Bindable;
        public PropertyInfo Property;
        public MethodInfo AttachedGetter, AttachedSetter;
        public EventInfo Event;

        public Type Type => Bindable?.ReturnType ?? Property?.PropertyType ?? AttachedSetter?.GetParameters()[1].ParameterType ?? AttachedGetter?.ReturnType;
        public MemberInfo AttributeSource => (MemberInfo)Property ?? AttachedGetter;
        public bool CanRead => Bindable != null || Property?.GetGetMethod() != null || AttachedGetter != null;

        public object GetValue(object target)
        {
            if (Property?.GetGetMethod() != null) return Property.GetValue(target);
            if (Bindable != null && target is BindableObject bo) return bo.GetValue(Bindable);
            if (AttachedGetter != null) return AttachedGetter.Invoke(null, new[] { target });
            return null;
        }

        public bool CanWrite(object target) => (Bindable != null && target is BindableObject && !Bindable.IsReadOnly) || Property?.GetSetMethod() != null || AttachedSetter != null;

        public void SetValue(object target, object value)
        {
            if (Bindable != null && target is BindableObject bo && !Bindable.IsReadOnly) bo.SetValue(Bindable, value);
            else if (Property?.GetSetMethod() != null) Property.SetValue(target, value);
            else if (AttachedSetter != null) AttachedSetter.Invoke(null, new[] { target, value });
            else throw new InvalidOperationException($"{Name} is read-only");
        }
    }

    static class XamlMembers
    {
        static readonly ConcurrentDictionary<(Type, Type, string), XamlMember> cache = new ConcurrentDictionary<(Type, Type, string), XamlMember>();
        static readonly ConcurrentDictionary<Type, string> contentProps = new ConcurrentDictionary<Type, string>();

        public static BindableProperty FindBindableProperty(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", flags);
                if (f != null && typeof(BindableProperty).IsAssignableFrom(f.FieldType)) return f.GetValue(null) as BindableProperty;
                var p = t.GetProperty(name + "Property", flags);
                if (p != null && typeof(BindableProperty).IsAssignableFrom(p.PropertyType)) return p.GetValue(null) as BindableProperty;
            }
            return null;
        }

        public static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(x => x.Name == name && x.GetIndexParameters().Length == 0);
                if (p != null) return p;
            }
            return null;
        }

        static MethodInfo FindStatic(Type owner, string name, int args)
        {
            for (var t = owner; t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
                if (m != null) return m;
            }
            return null;
        }

        // attachedOwner == null: a member of target's own type; otherwise Owner.Name attached to target.
        public static XamlMember Find(Type targetType, Type attachedOwner, string name)
        {
            return cache.GetOrAdd((targetType, attachedOwner, name), key =>
            {
                var (tt, owner, n) = key;
                var m = new XamlMember { Name = n };
                if (owner != null)
                {
                    m.Bindable = FindBindableProperty(owner, n);
                    m.AttachedGetter = FindStatic(owner, "Get" + n, 1);
                    m.AttachedSetter = FindStatic(owner, "Set" + n, 2);
                    return m.Bindable != null || m.AttachedSetter != null || m.AttachedGetter != null ? m : null;
                }
                m.Bindable = FindBindableProperty(tt, n);
                m.Property = FindProperty(tt, n);
                if (m.Bindable != null || m.Property != null) return m;
                m.Event = tt.GetEvent(n, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                return m.Event != null ? m : null;
            });
        }

        // [ContentProperty] on the type or a base; else the XF 4.8 defaults for types whose stand-in lacks it.
        public static string ContentPropertyName(Type type)
        {
            return contentProps.GetOrAdd(type, t =>
            {
                for (var b = t; b != null; b = b.BaseType)
                {
                    foreach (var ad in b.GetCustomAttributesData())
                        if (ad.AttributeType.Name == "ContentPropertyAttribute" && ad.ConstructorArguments.Count == 1 && ad.ConstructorArguments[0].Value is string s)
                            return s;
                }
                // This fallback matches on the simple type name alone, so a type with one of these
                // names in any namespace gets that content property. A [ContentProperty] anywhere
                // in the base chain wins over every name match, because the attribute pass above
                // walks the whole chain first.
                for (var b = t; b != null; b = b.BaseType)
                {
                    string n = b.IsGenericType ? b.Name.Substring(0, b.Name.IndexOf('`')) : b.Name;
                    switch (n)
                    {
                        case "Layout" when b.IsGenericType: return "Children";
                        case "ContentPage": case "ContentView": case "ScrollView": case "Frame": case "SwipeView":
                        case "RefreshView": case "Expander": case "SwipeItemView": case "TemplatedView": case "TemplatedPage":
                            return "Content";
                        case "ViewCell": return "View";
                        case "Style": case "TriggerBase": case "Trigger": case "DataTrigger": case "MultiTrigger": return "Setters";
                        case "FormattedString": return "Spans";
                        case "OnPlatform": case "OnIdiom": return "Platforms";
                        case "On": return "Value";
                        case "Label": case "Span": return "Text";
                    }
                }
                return null;
            });
        }

        public static bool IsCollection(object value) => value is IList || (value != null && FindAdd(value.GetType(), null) != null);

        static MethodInfo FindAdd(Type collectionType, Type itemType)
        {
            foreach (var m in collectionType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.Name != "Add") continue;
                var ps = m.GetParameters();
                if (ps.Length == 1 && (itemType == null || ps[0].ParameterType.IsAssignableFrom(itemType))) return m;
            }
            foreach (var i in collectionType.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.ICollection<>)
                    && (itemType == null || i.GetGenericArguments()[0].IsAssignableFrom(itemType)))
                    return i.GetMethod("Add");
            return null;
        }

        public static void AddToCollection(object collection, object item)
        {
            var add = item == null ? null : FindAdd(collection.GetType(), item.GetType());
            if (add != null) { add.Invoke(collection, new[] { item }); return; }
            if (collection is IList list) { list.Add(item); return; }
            throw new InvalidOperationException($"cannot add a {item?.GetType().Name ?? "null"} to {collection.GetType().Name}");
        }
    }
}
