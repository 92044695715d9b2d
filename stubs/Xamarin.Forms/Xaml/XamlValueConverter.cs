// Stand-in for Xamarin.Forms 4.8 (not the real package): converts XAML attribute/text strings to property types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    // What a string is being converted for: the member (for [TypeConverter]), the element type (named font sizes),
    // the xmlns context (type names) and the enclosing Style/Trigger TargetType (Setter.Property).
    sealed class ConvertContext
    {
        /// <summary>
        /// Turns XAML attribute text into property values by trying, in order, a converter named on
        /// the member, built-in parsers for common framework types, a converter on the type, static
        /// members, implicit operators, x:Name references, IConvertible and a string constructor;
        /// Coerce handles values that are not strings.
        /// </summary>
        public MemberInfo Member;
        public string PropertyName;
        public Type ElementType;
        public Type StyleTargetType;
        public XElement Node;
        public Func<string, object> FindName;
    }

    static class XamlValueConverter
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static object ConvertTo(string s, Type t, ConvertContext c)
        {
            if (t == null || t == typeof(string) || t == typeof(object)) return s;
            var u = Nullable.GetUnderlyingType(t);
            if (u != null) return string.IsNullOrWhiteSpace(s) || s.Trim() == "null" ? null : ConvertTo(s, u, c);

            if (c?.Member != null && TryAttributeConverter(c.Member, s, t, out var byMember)) return byMember;
            if (TryBuiltIn(s, t, c, out var builtIn)) return builtIn;
            if (TryAttributeConverter(t, s, t, out var byType)) return byType;
            if (TryStaticMember(t, s, out var member)) return member;
            var implicitOp = FindImplicit(typeof(string), t);
            if (implicitOp != null) return implicitOp.Invoke(null, new object[] { s });
            // x:Name reference, e.g. CarouselView IndicatorView="indicator" (XF's ReferenceTypeConverter)
            if (c?.FindName != null && typeof(Element).IsAssignableFrom(t) && IsName(s.Trim()) && c.FindName(s.Trim()) is object named && t.IsInstanceOfType(named)) return named;
            if (typeof(IConvertible).IsAssignableFrom(t)) return Convert.ChangeType(s, t, Inv);
            var ctor = t.GetConstructor(new[] { typeof(string) });
            if (ctor != null) return ctor.Invoke(new object[] { s });
            throw new FormatException($"cannot convert \"{s}\" to {t.FullName}");
        }

        // Non-string values (markup results, OnPlatform picks) to the property type.
        public static object Coerce(object v, Type t, ConvertContext c)
        {
            if (v == null || t == null || t.IsInstanceOfType(v)) return v;
            if (v is string s) return ConvertTo(s, t, c);
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (u.IsInstanceOfType(v)) return v;
            var op = FindImplicit(v.GetType(), u);
            if (op != null) return op.Invoke(null, new[] { v });
            if (u.IsEnum && v is IConvertible) return Enum.ToObject(u, v);
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(u)) return Convert.ChangeType(v, u, Inv);
            throw new InvalidCastException($"cannot use a {v.GetType().FullName} as {t.FullName}");
        }

        static bool IsName(string s) => s.Length > 0 && (char.IsLetter(s[0]) || s[0] == '_') && s.All(ch => char.IsLetterOrDigit(ch) || ch == '_');

        static MethodInfo FindImplicit(Type from, Type to)
        {
            foreach (var holder in new[] { to, from })
                foreach (var m in holder.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if ((m.Name == "op_Implicit") && m.ReturnType == to && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
                        return m;
            return null;
        }

        static bool TryAttributeConverter(MemberInfo m, string s, Type t, out object result)
        {
            result = null;
            foreach (var ad in SafeAttributes(m))
            {
                if (ad.AttributeType.Name != "TypeConverterAttribute") continue;
                Type ct = null;
                if (ad.ConstructorArguments.Count == 1)
                {
                    var arg = ad.ConstructorArguments[0].Value;
                    ct = arg as Type ?? (arg is string n ? Type.GetType(n, false) ?? XamlTypes.FindType(n.Split(',')[0].Trim()) : null);
                }
                if (ct == null) continue;
                try
                {
                    var conv = Activator.CreateInstance(ct);
                    var mi = ct.GetMethod("ConvertFromInvariantString", new[] { typeof(string) });
                    if (mi == null) continue;
                    result = mi.Invoke(conv, new object[] { s });
                    if (result == null || t.IsInstanceOfType(result)) return true;
                    result = Coerce(result, t, null);
                    return true;
                }
                catch { }
            }
            return false;
        }

        static IEnumerable<CustomAttributeData> SafeAttributes(MemberInfo m)
        {
            try { return m.GetCustomAttributesData(); } catch { return Enumerable.Empty<CustomAttributeData>(); }
        }

        static bool TryStaticMember(Type t, string s, out object value)
        {
            value = null;
            var name = s.Trim();
            if (name.StartsWith(t.Name + ".", StringComparison.Ordinal)) name = name.Substring(t.Name.Length + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase | BindingFlags.FlattenHierarchy;
            var f = t.GetField(name, flags);
            if (f != null && t.IsAssignableFrom(f.FieldType)) { value = f.GetValue(null); return true; }
            var p = t.GetProperty(name, flags);
            if (p != null && t.IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0) { value = p.GetValue(null); return true; }
            return false;
        }

        static double D(string s) => double.Parse(s.Trim(), NumberStyles.Float, Inv);

        static double[] Numbers(string s, int min, int max, string what)
        {
            var parts = s.Split(',');
            if (parts.Length < min || parts.Length > max) throw new FormatException($"\"{s}\" is not a {what}");
            return parts.Select(D).ToArray();
        }

        static bool TryBuiltIn(string s, Type t, ConvertContext c, out object r)
        {
            r = null;
            string v = s.Trim();
            if (t.IsEnum) { r = ParseEnum(v, t); return true; }
            if (t == typeof(bool)) { r = bool.Parse(v); return true; }
            if (t == typeof(double))
            {
                if (double.TryParse(v, NumberStyles.Float, Inv, out var d)) { r = d; return true; }
                if (c?.PropertyName == "FontSize") { r = NamedFontSize(v, c.ElementType); return true; }
                return false;
            }
            if (t == typeof(float) || t == typeof(decimal)) { r = Convert.ChangeType(D(v), t, Inv); return true; }
            if (t.IsPrimitive && t != typeof(char) && t != typeof(IntPtr) && t != typeof(UIntPtr))
            {
                if (long.TryParse(v, NumberStyles.Integer, Inv, out var l)) r = Convert.ChangeType(l, t, Inv);
                else r = Convert.ChangeType(Math.Truncate(D(v)), t, Inv);
                return true;
            }
            if (t == typeof(char)) { r = s.Length == 1 ? s[0] : v[0]; return true; }
            if (t == typeof(TimeSpan)) { r = TimeSpan.Parse(v, Inv); return true; }
            if (t == typeof(DateTime)) { r = DateTime.Parse(v, Inv); return true; }
            if (t == typeof(Uri)) { r = new Uri(v, UriKind.RelativeOrAbsolute); return true; }
            if (t == typeof(Type)) { r = XamlTypes.ResolveQualified(v, c?.Node) ?? throw new FormatException($"type {v} not found"); return true; }
            if (t == typeof(BindableProperty)) { r = ResolveBindableProperty(v, c) ?? throw new FormatException($"bindable property {v} not found"); return true; }
            if (t == typeof(Color)) { r = ParseColor(v); return true; }
            if (t == typeof(Thickness))
            {
                var n = Numbers(v, 1, 4, "Thickness");
                r = n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : n.Length == 4 ? new Thickness(n[0], n[1], n[2], n[3])
                    : throw new FormatException($"\"{v}\" is not a Thickness");
                return true;
            }
            if (t == typeof(CornerRadius))
            {
                var n = Numbers(v, 1, 4, "CornerRadius");
                r = n.Length == 1 ? new CornerRadius(n[0]) : n.Length == 4 ? new CornerRadius(n[0], n[1], n[2], n[3])
                    : throw new FormatException($"\"{v}\" is not a CornerRadius");
                return true;
            }
            if (t == typeof(GridLength)) { r = ParseGridLength(v); return true; }
            if (t == typeof(RowDefinitionCollection))
            {
                var rows = new RowDefinitionCollection();
                foreach (var p in v.Split(',')) rows.Add(new RowDefinition { Height = ParseGridLength(p.Trim()) });
                r = rows; return true;
            }
            if (t == typeof(ColumnDefinitionCollection))
            {
                var cols = new ColumnDefinitionCollection();
                foreach (var p in v.Split(',')) cols.Add(new ColumnDefinition { Width = ParseGridLength(p.Trim()) });
                r = cols; return true;
            }
            if (t == typeof(LayoutOptions))
            {
                if (!TryStaticMember(t, v.Replace("LayoutOptions.", ""), out r)) throw new FormatException($"\"{v}\" is not a LayoutOptions");
                return true;
            }
            if (t == typeof(Rectangle))
            {
                var p = v.Split(',').Select(x => x.Trim().Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? -1 : D(x)).ToArray();
                if (p.Length != 4) throw new FormatException($"\"{v}\" is not a Rectangle");
                r = new Rectangle(p[0], p[1], p[2], p[3]); return true;
            }
            if (t == typeof(Point)) { var n = Numbers(v, 2, 2, "Point"); r = new Point(n[0], n[1]); return true; }
            if (t == typeof(Size)) { var n = Numbers(v, 2, 2, "Size"); r = new Size(n[0], n[1]); return true; }
            if (t == typeof(Keyboard))
            {
                if (!TryStaticMember(t, v, out r)) throw new FormatException($"\"{v}\" is not a Keyboard");
                return true;
            }
            if (typeof(ImageSource).IsAssignableFrom(t) && t.IsAssignableFrom(typeof(UriImageSource)))
            {
                r = Uri.TryCreate(v, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https")
                    ? ImageSource.FromUri(uri) : ImageSource.FromFile(v);
                return true;
            }
            if (t == typeof(WebViewSource) || t == typeof(UrlWebViewSource)) { r = new UrlWebViewSource { Url = v }; return true; }
            if (t.FullName == "Xamarin.Forms.IVisual")
            {
                var marker = XamlTypes.FindType("Xamarin.Forms.VisualMarker");
                r = marker?.GetProperty(v, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null);
                if (t.IsInstanceOfType(r)) return true;
                r = null;
                return false;
            }
            if (t.IsAssignableFrom(typeof(List<string>)) && t != typeof(object))
            {
                r = v.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                return true;
            }
            return false;
        }

        static object ParseEnum(string v, Type t)
        {
            if (t == typeof(TextAlignment))
                switch (v.ToLowerInvariant())
                {
                    case "left": return TextAlignment.Start;
                    case "right": return TextAlignment.End;
                    case "middle": return TextAlignment.Center;
                }
            var parts = v.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(p =>
            {
                var name = p.Trim();
                if (name.StartsWith(t.Name + ".", StringComparison.Ordinal)) name = name.Substring(t.Name.Length + 1);
                return name;
            }).ToArray();
            if (parts.Length == 0) throw new FormatException($"\"{v}\" is not a {t.Name}");
            long acc = 0;
            foreach (var p in parts) acc |= Convert.ToInt64(Enum.Parse(t, p, true), Inv);
            return Enum.ToObject(t, acc);
        }

        public static GridLength ParseGridLength(string v)
        {
            v = v.Trim();
            if (v.Equals("auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (v == "*") return new GridLength(1, GridUnitType.Star);
            if (v.EndsWith("*", StringComparison.Ordinal)) return new GridLength(D(v.Substring(0, v.Length - 1)), GridUnitType.Star);
            return new GridLength(D(v), GridUnitType.Absolute);
        }

        public static Color ParseColor(string v)
        {
            v = v.Trim();
            if (v.StartsWith("#", StringComparison.Ordinal))
            {
                var h = v.Substring(1);
                int X(int i, int len) => Convert.ToInt32(len == 1 ? new string(h[i], 2) : h.Substring(i, 2), 16);
                switch (h.Length)
                {
                    case 3: return Color.FromRgba(X(0, 1), X(1, 1), X(2, 1), 255);
                    case 4: return Color.FromRgba(X(1, 1), X(2, 1), X(3, 1), X(0, 1));
                    case 6: return Color.FromRgba(X(0, 2), X(2, 2), X(4, 2), 255);
                    case 8: return Color.FromRgba(X(2, 2), X(4, 2), X(6, 2), X(0, 2));
                }
                throw new FormatException($"\"{v}\" is not a Color");
            }
            if (v.StartsWith("Color.", StringComparison.Ordinal)) v = v.Substring(6);
            // "Accent" gives Color.Default here, unlike Xamarin.Forms, which gives Color.Accent.
            if (v.Equals("Accent", StringComparison.OrdinalIgnoreCase) || v.Equals("Default", StringComparison.OrdinalIgnoreCase)) return Color.Default;
            if (TryStaticMember(typeof(Color), v, out var named)) return (Color)named;
            throw new FormatException($"\"{v}\" is not a Color");
        }

        /// <summary>
        /// NamedFontSize uses these fixed sizes when Device.GetNamedSize is absent, fails or gives
        /// zero or less, whereas Xamarin.Forms takes named font sizes from the platform.
        /// </summary>
        static readonly Dictionary<string, double> NamedSizes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            ["Default"] = 14, ["Micro"] = 10, ["Small"] = 14, ["Medium"] = 17, ["Large"] = 22,
            ["Body"] = 16, ["Header"] = 96, ["Title"] = 24, ["Subtitle"] = 16, ["Caption"] = 12,
        };

        static double NamedFontSize(string v, Type elementType)
        {
            if (v.StartsWith("NamedSize.", StringComparison.Ordinal)) v = v.Substring(10);
            var size = (NamedSize)Enum.Parse(typeof(NamedSize), v, true);
            try
            {
                var m = typeof(Device).GetMethod("GetNamedSize", new[] { typeof(NamedSize), typeof(Type) });
                if (m != null)
                {
                    var d = (double)m.Invoke(null, new object[] { size, elementType ?? typeof(Label) });
                    if (d > 0) return d;
                }
            }
            catch { }
            return NamedSizes.TryGetValue(size.ToString(), out var fallback) ? fallback : 14;
        }

        // "TextColor" against the Style/Trigger TargetType, or "Owner.Prop".
        public static BindableProperty ResolveBindableProperty(string v, ConvertContext c)
        {
            v = v.Trim();
            int dot = v.LastIndexOf('.');
            Type owner = c?.StyleTargetType;
            string name = v;
            if (dot > 0)
            {
                owner = XamlTypes.ResolveQualified(v.Substring(0, dot), c?.Node);
                name = v.Substring(dot + 1);
            }
            return owner == null ? null : XamlMembers.FindBindableProperty(owner, name);
        }
    }
}
