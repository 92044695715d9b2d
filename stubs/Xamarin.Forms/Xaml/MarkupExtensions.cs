// Stand-in for Xamarin.Forms 4.8 (not the real package): markup extension interfaces and the built-in {…} extensions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Declares the markup extension and service interfaces and implements the built-in {…}
    /// extensions, which read the resource provider, type resolver, name references and target
    /// property from the IServiceProvider that the loader passes to ProvideValue.
    /// </summary>
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IValueProvider
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    public interface IRootObjectProvider
    {
        object RootObject { get; }
    }

    public interface IXamlTypeResolver
    {
        Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null);
        bool TryResolve(string qualifiedTypeName, out Type type);
    }

    public interface IReferenceProvider
    {
        object FindByName(string name);
    }

    // Resource lookup along the tree being built (own dictionaries, root, Application.Current).
    internal interface IXamlResourceProvider
    {
        bool TryGetResource(string key, out object value);
    }

    static class MarkupHelpers
    {
        public static T Service<T>(IServiceProvider sp) where T : class => sp?.GetService(typeof(T)) as T;

        public static Type ResolveType(string name, IServiceProvider sp)
        {
            var r = Service<IXamlTypeResolver>(sp);
            if (r != null && r.TryResolve(name, out var t)) return t;
            t = XamlTypes.FindType("Xamarin.Forms." + name) ?? XamlTypes.FindType(name);
            if (t == null) throw new XamlParseException($"Type {name} not found");
            return t;
        }

        public static Type TargetType(IServiceProvider sp)
        {
            var target = Service<IProvideValueTarget>(sp)?.TargetProperty;
            if (target is BindableProperty bp) return bp.ReturnType;
            if (target is PropertyInfo pi) return pi.PropertyType;
            return typeof(object);
        }

        public static object Unset(IServiceProvider sp)
        {
            if (Service<IProvideValueTarget>(sp)?.TargetProperty is BindableProperty bp) return bp.DefaultValue;
            return XamlLoader.Skip;
        }
    }

    [ContentProperty("Key")]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null) throw new XamlParseException("StaticResource: you must specify a Key");
            var rp = MarkupHelpers.Service<IXamlResourceProvider>(serviceProvider);
            if (rp != null ? rp.TryGetResource(Key, out var value) : XamlLoader.TryGetApplicationResource(Key, out value)) return value;
            throw new XamlParseException($"StaticResource not found for key {Key}");
        }
    }

    // Yields Internals.DynamicResource: the loader turns it into SetDynamicResource; Setters keep it for the style engine.
    [ContentProperty("Key")]
    public sealed class DynamicResourceExtension : IMarkupExtension<global::Xamarin.Forms.Internals.DynamicResource>
    {
        public string Key { get; set; }

        public global::Xamarin.Forms.Internals.DynamicResource ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null) throw new XamlParseException("DynamicResource: you must specify a Key");
            return new global::Xamarin.Forms.Internals.DynamicResource(Key);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Path")]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = ".";
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            var b = new Binding(string.IsNullOrEmpty(Path) ? "." : Path, Mode, Converter, ConverterParameter, StringFormat, Source);
            if (UpdateSourceEventName != null) b.UpdateSourceEventName = UpdateSourceEventName;
            if (TargetNullValue != null) b.TargetNullValue = TargetNullValue;
            if (FallbackValue != null) b.FallbackValue = FallbackValue;
            return b;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Name")]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Name)) throw new XamlParseException("x:Reference: you must specify a Name");
            object value = MarkupHelpers.Service<IReferenceProvider>(serviceProvider)?.FindByName(Name);
            if (value == null && MarkupHelpers.Service<IRootObjectProvider>(serviceProvider)?.RootObject is BindableObject root)
                value = global::Xamarin.Forms.Internals.NameScope.GetNameScope(root)?.FindByName(Name);
            return value ?? throw new XamlParseException($"Can not find the object referenced by `{Name}`");
        }
    }

    [ContentProperty("Member")]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            int dot = Member?.LastIndexOf('.') ?? -1;
            if (dot <= 0) throw new XamlParseException("x:Static: syntax is {x:Static Type.Member}");
            var type = MarkupHelpers.ResolveType(Member.Substring(0, dot), serviceProvider);
            var name = Member.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var f = type.GetField(name, flags);
            if (f != null) return f.GetValue(null);
            var p = type.GetProperty(name, flags);
            if (p != null) return p.GetValue(null);
            throw new XamlParseException($"x:Static: no static member {name} on {type.FullName}");
        }
    }

    [ContentProperty("TypeName")]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }
        public Type ProvideValue(IServiceProvider serviceProvider) => MarkupHelpers.ResolveType(TypeName, serviceProvider);
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public sealed class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    [ContentProperty("Items")]
    public sealed class ArrayExtension : IMarkupExtension<Array>
    {
        public Type Type { get; set; }
        public IList Items { get; } = new ArrayList();

        public Array ProvideValue(IServiceProvider serviceProvider)
        {
            // With no Type set, the array is created with object elements, unlike Xamarin.Forms,
            // whose x:Array throws when Type is missing.
            var a = Array.CreateInstance(Type ?? typeof(object), Items.Count);
            for (int i = 0; i < Items.Count; i++) a.SetValue(Items[i], i);
            return a;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    // Values are picked by key; an unset key falls back to Default, then to the target's default value.
    public abstract class OnValueExtensionBase
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        protected object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        protected void Set(string key, object value) => values[key] = value;
        public object Default { get => Get("Default"); set => Set("Default", value); }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        protected object Pick(string key, IServiceProvider sp)
        {
            if (!values.TryGetValue(key, out var v) && !values.TryGetValue("Default", out v)) return MarkupHelpers.Unset(sp);
            if (Converter != null) v = Converter.Convert(v, MarkupHelpers.TargetType(sp), ConverterParameter, CultureInfo.CurrentUICulture);
            return v;
        }
    }

    public sealed class OnPlatformExtension : OnValueExtensionBase, IMarkupExtension
    {
        public object Android { get => Get("Android"); set => Set("Android", value); }
        public object iOS { get => Get("iOS"); set => Set("iOS", value); }
        public object UWP { get => Get("UWP"); set => Set("UWP", value); }
        public object Windows { get => Get("UWP"); set => Set("UWP", value); }
        public object macOS { get => Get("macOS"); set => Set("macOS", value); }
        public object GTK { get => Get("GTK"); set => Set("GTK", value); }
        public object Tizen { get => Get("Tizen"); set => Set("Tizen", value); }
        public object WPF { get => Get("WPF"); set => Set("WPF", value); }
        public object ProvideValue(IServiceProvider serviceProvider) => Pick(Device.RuntimePlatform ?? "", serviceProvider);
    }

    public sealed class OnIdiomExtension : OnValueExtensionBase, IMarkupExtension
    {
        public object Phone { get => Get("Phone"); set => Set("Phone", value); }
        public object Tablet { get => Get("Tablet"); set => Set("Tablet", value); }
        public object Desktop { get => Get("Desktop"); set => Set("Desktop", value); }
        public object TV { get => Get("TV"); set => Set("TV", value); }
        public object Watch { get => Get("Watch"); set => Set("Watch", value); }
        public object ProvideValue(IServiceProvider serviceProvider) => Pick(XamlLoader.Idiom(), serviceProvider);
    }

    [ContentProperty("TypeName")]
    public sealed class DataTemplateExtension : IMarkupExtension<DataTemplate>
    {
        public string TypeName { get; set; }
        public DataTemplate ProvideValue(IServiceProvider serviceProvider) => new DataTemplate(MarkupHelpers.ResolveType(TypeName, serviceProvider));
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
