// Stand-in for Xamarin.Forms 4.8 (not the real package): XAML type resolution (xmlns → CLR types in any loaded assembly).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    static class XamlTypes
    {
        public const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        public const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        public const string XNs2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        public const string DesignNs = "http://xamarin.com/schemas/2014/forms/design";
        public const string McNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        static readonly string[] FormsClrNamespaces = { "Xamarin.Forms", "Xamarin.Forms.Xaml", "Xamarin.Forms.Shapes" };

        public static readonly Dictionary<string, Type> XPrimitives = new Dictionary<string, Type>
        {
            ["Object"] = typeof(object), ["Boolean"] = typeof(bool), ["String"] = typeof(string), ["Char"] = typeof(char),
            ["Byte"] = typeof(byte), ["SByte"] = typeof(sbyte), ["Int16"] = typeof(short), ["UInt16"] = typeof(ushort),
            ["Int32"] = typeof(int), ["UInt32"] = typeof(uint), ["Int64"] = typeof(long), ["UInt64"] = typeof(ulong),
            ["Single"] = typeof(float), ["Double"] = typeof(double), ["Decimal"] = typeof(decimal),
            ["TimeSpan"] = typeof(TimeSpan), ["DateTime"] = typeof(DateTime), ["Uri"] = typeof(Uri), ["Type"] = typeof(Type),
        };

        static readonly object gate = new object();
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
        static readonly Dictionary<string, int> misses = new Dictionary<string, int>();
        static bool scannedDisk;

        public static bool IsX(string ns) => ns == XNs || ns == XNs2006;

        // A full CLR name (Ns.Name or Ns.Name`1) in any loaded assembly; then referenced/hinted/on-disk assemblies.
        public static Type FindType(string fullName, string assemblyHint = null)
        {
            lock (gate)
            {
                if (cache.TryGetValue(fullName, out var t)) return t;
                int count = AppDomain.CurrentDomain.GetAssemblies().Length;
                if (misses.TryGetValue(fullName, out var at) && at == count && scannedDisk) return null;
                t = Scan(fullName);
                if (t == null && assemblyHint != null)
                {
                    try { Assembly.Load(new AssemblyName(assemblyHint)); } catch { }
                    t = Scan(fullName);
                }
                if (t == null && !scannedDisk)
                {
                    scannedDisk = true;
                    LoadEverything();
                    t = Scan(fullName);
                }
                if (t != null) { cache[fullName] = t; misses.Remove(fullName); }
                else misses[fullName] = AppDomain.CurrentDomain.GetAssemblies().Length;
                return t;
            }
        }

        static Type Scan(string fullName)
        {
            var own = typeof(XamlTypes).Assembly.GetType(fullName, false);
            if (own != null) return own;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = null;
                try { t = a.GetType(fullName, false); } catch { }
                if (t != null) return t;
            }
            return null;
        }

        static void LoadEverything()
        {
            var seen = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            while (queue.Count > 0)
            {
                AssemblyName[] refs;
                try { refs = queue.Dequeue().GetReferencedAssemblies(); } catch { continue; }
                foreach (var r in refs)
                {
                    if (!seen.Add(r.Name) || r.Name.StartsWith("System", StringComparison.Ordinal) || r.Name.StartsWith("Microsoft", StringComparison.Ordinal)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); } catch { }
                }
            }
            string dir = AppContext.BaseDirectory;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;
            foreach (var file in Directory.GetFiles(dir, "*.dll"))
            {
                try
                {
                    var name = AssemblyName.GetAssemblyName(file);
                    if (name.Name.StartsWith("System.", StringComparison.Ordinal) || name.Name.StartsWith("Microsoft.", StringComparison.Ordinal)
                        || name.Name.StartsWith("xunit", StringComparison.OrdinalIgnoreCase) || name.Name.StartsWith("testhost", StringComparison.OrdinalIgnoreCase)) continue;
                    if (seen.Add(name.Name)) Assembly.Load(name);
                }
                catch { }
            }
        }

        static IEnumerable<string> ClrNamespacesFor(string xmlns, out string assemblyHint)
        {
            assemblyHint = null;
            if (xmlns == FormsNs) return FormsClrNamespaces;
            if (IsX(xmlns)) return new[] { "Xamarin.Forms.Xaml" };
            if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal) || xmlns.StartsWith("using:", StringComparison.Ordinal))
            {
                var parts = xmlns.Substring(xmlns.IndexOf(':') + 1).Split(';');
                foreach (var p in parts.Skip(1))
                    if (p.Trim().StartsWith("assembly=", StringComparison.Ordinal)) assemblyHint = p.Trim().Substring(9).Trim();
                return new[] { parts[0].Trim() };
            }
            return XmlnsDefinitions(xmlns);
        }

        // Third-party URI xmlns declared with [assembly: XmlnsDefinition(uri, clrNamespace)].
        static IEnumerable<string> XmlnsDefinitions(string xmlns)
        {
            var list = new List<string>();
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                IEnumerable<CustomAttributeData> attrs;
                try { attrs = a.GetCustomAttributesData(); } catch { continue; }
                foreach (var ad in attrs)
                    if (ad.AttributeType.Name == "XmlnsDefinitionAttribute" && ad.ConstructorArguments.Count >= 2
                        && (ad.ConstructorArguments[0].Value as string) == xmlns && ad.ConstructorArguments[1].Value is string clr)
                        list.Add(clr);
            }
            return list;
        }

        // Element or markup type: xmlns + local name (+ generic arguments); markup also tries Name + "Extension".
        public static Type Resolve(string xmlns, string local, IList<Type> typeArgs = null, bool markup = false)
        {
            if (IsX(xmlns) && XPrimitives.TryGetValue(local, out var prim) && !markup) return prim;
            int arity = typeArgs?.Count ?? 0;
            var names = markup ? new[] { local + "Extension", local } : new[] { local, local + "Extension" };
            var nss = ClrNamespacesFor(xmlns, out var hint).ToList();
            foreach (var n in names)
                foreach (var ns in nss)
                {
                    var t = FindType(ns + "." + n + (arity > 0 ? "`" + arity : ""), hint);
                    if (t == null) continue;
                    if (n != local && !typeof(IMarkupExtension).IsAssignableFrom(t)) continue;
                    if (arity > 0)
                    {
                        try { t = t.MakeGenericType(typeArgs.ToArray()); } catch { continue; }
                    }
                    return t;
                }
            return null;
        }

        // "prefix:Name" or "Name" (default xmlns) as written in TargetType, x:Type, x:Static, x:TypeArguments.
        public static Type ResolveQualified(string qualified, XElement context, bool markup = false)
        {
            if (string.IsNullOrWhiteSpace(qualified)) return null;
            qualified = qualified.Trim();
            int colon = qualified.IndexOf(':');
            string prefix = colon < 0 ? null : qualified.Substring(0, colon);
            string local = colon < 0 ? qualified : qualified.Substring(colon + 1);
            XNamespace ns = prefix == null ? context?.GetDefaultNamespace() : context?.GetNamespaceOfPrefix(prefix);
            if (ns == null || ns == XNamespace.None) ns = prefix == "x" ? XNs : FormsNs;
            return Resolve(ns.NamespaceName, local, null, markup);
        }

        public static List<Type> ResolveTypeArguments(string text, XElement context)
        {
            var list = new List<Type>();
            foreach (var part in text.Split(','))
            {
                var t = ResolveQualified(part, context);
                if (t == null) return null;
                list.Add(t);
            }
            return list;
        }
    }
}
