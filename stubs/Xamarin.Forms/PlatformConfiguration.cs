// Stand-in for Xamarin.Forms 4.8 (not the real package): platform-specific configuration (On<T>()), the platform marker classes and iOSSpecific.Page.UseSafeArea.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public interface IConfigPlatform { }

    public interface IConfigElement<out T> where T : Element
    {
        T Element { get; }
    }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> : IConfigElement<TElement>
        where TPlatform : IConfigPlatform
        where TElement : Element
    {
    }

    public interface IElementConfiguration<out TElement> where TElement : Element
    {
        IPlatformElementConfiguration<T, TElement> On<T>() where T : IConfigPlatform;
    }

    internal sealed class PlatformConfigurationRegistry<TElement> where TElement : Element
    {
        sealed class Configuration<TPlatform> : IPlatformElementConfiguration<TPlatform, TElement> where TPlatform : IConfigPlatform
        {
            public Configuration(TElement element) { Element = element; }
            public TElement Element { get; }
        }

        readonly TElement _element;
        readonly Dictionary<Type, object> _configs = new Dictionary<Type, object>();

        public PlatformConfigurationRegistry(TElement element) { _element = element; }

        public IPlatformElementConfiguration<T, TElement> On<T>() where T : IConfigPlatform
        {
            if (!_configs.TryGetValue(typeof(T), out var config)) _configs[typeof(T)] = config = new Configuration<T>(_element);
            return (IPlatformElementConfiguration<T, TElement>)config;
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform { }
    public sealed class Android : IConfigPlatform { }
    public sealed class Windows : IConfigPlatform { }
    public sealed class Tizen : IConfigPlatform { }
    public sealed class macOS : IConfigPlatform { }
    public sealed class GTK : IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Xamarin.Forms.Page;

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);

        public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);
        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);

        public static IPlatformElementConfiguration<iOS, FormsElement> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsElement> config, bool value)
        {
            SetUseSafeArea(config.Element, value);
            return config;
        }

        public static bool UsingSafeArea(this IPlatformElementConfiguration<iOS, FormsElement> config) => GetUseSafeArea(config.Element);
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    // The app only names this namespace in a using directive.
    public static class StandInNamespaceMarker { }
}

namespace Xamarin.Forms.PlatformConfiguration.TizenSpecific
{
    // The app only names this namespace in a using directive.
    public static class StandInNamespaceMarker { }
}

namespace Xamarin.Forms.Shapes
{
    // The app only names this namespace in a using directive.
    public static class StandInNamespaceMarker { }
}
