// Stand-in for Xamarin.Forms 4.8 (not the real package): LoadFromXaml, which finds a class's embedded .xaml and loads it onto the instance.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Loads XAML onto an existing view: by type it finds the .xaml resource whose root x:Class
    /// matches, scanning each assembly once and caching the result; by string it loads the given
    /// text directly.
    /// </summary>
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            var found = XamlResources.Find(callingType ?? view.GetType());
            if (found == null)
            {
                // A type with no matching XAML only logs a warning and returns the view unloaded,
                // unlike Xamarin.Forms, which throws a XamlParseException.
                XamlLoader.Warn($"no embedded .xaml with x:Class=\"{(callingType ?? view.GetType()).FullName}\"; nothing loaded");
                return view;
            }
            XamlLoader.Load(view, found.Value.Text, found.Value.Name);
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            XamlLoader.Load(view, xaml, view.GetType().Name + ".xaml");
            return view;
        }
    }

    // Every manifest resource ending in .xaml, indexed by its root x:Class, once per assembly.
    static class XamlResources
    {
        static readonly ConcurrentDictionary<Assembly, Dictionary<string, (string Name, string Text)>> maps =
            new ConcurrentDictionary<Assembly, Dictionary<string, (string, string)>>();

        public static (string Name, string Text)? Find(Type type)
        {
            var map = maps.GetOrAdd(type.Assembly, Scan);
            if (map.TryGetValue(type.FullName, out var hit)) return hit;
            foreach (var attr in type.Assembly.GetCustomAttributes<XamlResourceIdAttribute>())
                if (attr.Type == type && Read(type.Assembly, attr.ResourceId) is string text) return (attr.Path ?? attr.ResourceId, text);
            return null;
        }

        static string Read(Assembly asm, string name)
        {
            using (var stream = asm.GetManifestResourceStream(name))
            {
                if (stream == null) return null;
                using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
            }
        }

        static Dictionary<string, (string, string)> Scan(Assembly asm)
        {
            var map = new Dictionary<string, (string, string)>();
            string[] names;
            try { names = asm.GetManifestResourceNames(); } catch { return map; }
            foreach (var name in names)
            {
                if (!name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)) continue;
                var text = Read(asm, name);
                var cls = text == null ? null : RootClass(text);
                if (cls == null) continue;
                if (map.ContainsKey(cls)) XamlLoader.Warn($"x:Class {cls} is in both {map[cls].Item1} and {name}; the first is used");
                else map[cls] = (name, text);
            }
            return map;
        }

        static string RootClass(string text)
        {
            try
            {
                using (var r = XmlReader.Create(new StringReader(text), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    while (r.Read())
                        if (r.NodeType == XmlNodeType.Element)
                            return (r.GetAttribute("Class", XamlTypes.XNs) ?? r.GetAttribute("Class", XamlTypes.XNs2006))?.Trim();
                }
            }
            catch (XmlException) { }
            return null;
        }
    }
}
