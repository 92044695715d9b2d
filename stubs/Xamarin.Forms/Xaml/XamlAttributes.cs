// Stand-in for Xamarin.Forms 4.8 (not the real package): XAML attributes, XamlParseException and using-only namespaces.
using System;

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions
    {
        Skip = 1 << 0,
        Compile = 1 << 1,
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute([System.Runtime.CompilerServices.CallerFilePath] string filePath = "") { FilePath = filePath; }
        public string FilePath { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type) { ResourceId = resourceId; Path = path; Type = type; }
        public string ResourceId { get; set; }
        public string Path { get; set; }
        public Type Type { get; set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace Xamarin.Forms.Xaml.Internals
{
    // The loader's service provider; markup extensions ask it for IProvideValueTarget, IXamlTypeResolver, IReferenceProvider...
    public class XamlServiceProvider : IServiceProvider
    {
        readonly System.Collections.Generic.Dictionary<Type, object> services = new System.Collections.Generic.Dictionary<Type, object>();
        public void Add(Type type, object service) => services[type] = service;
        public object GetService(Type serviceType) => services.TryGetValue(serviceType, out var s) ? s : null;
    }
}

namespace Xamarin.Forms.Xaml.Diagnostics
{
    public static class VisualDiagnostics
    {
        /// <summary>
        /// Always null in this stub. In Xamarin.Forms it returns the XAML source info (file and
        /// position) recorded for the object while debugging, and null only when nothing was
        /// recorded.
        /// </summary>
        public static object GetXamlSourceInfo(object obj) => null;
    }
}
