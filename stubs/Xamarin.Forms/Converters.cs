// Stand-in for Xamarin.Forms 4.8 (not the real package): TypeConverter, the converter/content-property attributes and the string converters of the value types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public static readonly TypeConverterAttribute Default = new TypeConverterAttribute();
        public TypeConverterAttribute() { ConverterTypeName = ""; }
        public TypeConverterAttribute(string typeName) { ConverterTypeName = typeName; }
        public TypeConverterAttribute(Type type) { ConverterTypeName = type.AssemblyQualifiedName; }
        public string ConverterTypeName { get; }
        public override bool Equals(object obj) => obj is TypeConverterAttribute a && a.ConverterTypeName == ConverterTypeName;
        public override int GetHashCode() => ConverterTypeName?.GetHashCode() ?? 0;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract class TypeConverter
    {
        public virtual bool CanConvertFrom(Type sourceType)
        {
            if (sourceType == null) throw new ArgumentNullException(nameof(sourceType));
            return sourceType == typeof(string);
        }

        [Obsolete("ConvertFrom is obsolete as of version 2.2.0. Please use ConvertFromInvariantString (string) instead.")]
        public virtual object ConvertFrom(object o) => null;

        [Obsolete("ConvertFrom is obsolete as of version 2.2.0. Please use ConvertFromInvariantString (string) instead.")]
        public virtual object ConvertFrom(CultureInfo culture, object o) => ConvertFrom(o);

        public virtual object ConvertFromInvariantString(string value) => ConvertFrom(CultureInfo.InvariantCulture, value);

        public virtual string ConvertToInvariantString(object value) => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();
    }

    public interface IExtendedTypeConverter
    {
        object ConvertFromInvariantString(string value, IServiceProvider serviceProvider);
    }

    internal static class ConverterHelpers
    {
        public static Exception Fail(string value, Type t) => new InvalidOperationException($"Cannot convert \"{value}\" into {t}");

        public static double[] Numbers(string value, Type t)
        {
            var parts = value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Number, CultureInfo.InvariantCulture, out result[i])) throw Fail(value, t);
            return result;
        }

        public static bool TryStatic(Type t, string name, out object value)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            var f = t.GetField(name, flags);
            if (f != null && t.IsAssignableFrom(f.FieldType)) { value = f.GetValue(null); return true; }
            var p = t.GetProperty(name, flags);
            if (p != null && t.IsAssignableFrom(p.PropertyType)) { value = p.GetValue(null); return true; }
            value = null;
            return false;
        }

        public static string StripPrefix(string value, string typeName)
            => value.StartsWith(typeName + ".", StringComparison.Ordinal) ? value.Substring(typeName.Length + 1) : value;
    }

    public class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim();
            if (string.IsNullOrEmpty(value)) throw ConverterHelpers.Fail(value, typeof(Color));
            if (value.StartsWith("#", StringComparison.Ordinal)) return Color.FromHex(value);
            var name = ConverterHelpers.StripPrefix(value, "Color");
            if (name.Equals("Default", StringComparison.OrdinalIgnoreCase)) return Color.Default;
            if (name.Equals("Accent", StringComparison.OrdinalIgnoreCase)) return Color.Accent;
            if (ConverterHelpers.TryStatic(typeof(Color), name, out var c)) return c;
            // Only hex strings, named colors and rgb or rgba with plain numbers are read here; an
            // hsl or hsla string falls through to InvalidOperationException in this stub, unlike
            // Xamarin.Forms, whose ColorTypeConverter accepts those forms too.
            if (name.StartsWith("rgb", StringComparison.OrdinalIgnoreCase) && name.Contains("("))
            {
                var inner = name.Substring(name.IndexOf('(') + 1).TrimEnd(')');
                var n = ConverterHelpers.Numbers(inner, typeof(Color));
                if (n.Length == 3) return Color.FromRgb((int)n[0], (int)n[1], (int)n[2]);
                if (n.Length == 4) return Color.FromRgba(n[0] / 255, n[1] / 255, n[2] / 255, n[3]);
            }
            throw ConverterHelpers.Fail(value, typeof(Color));
        }
    }

    public class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null) throw ConverterHelpers.Fail(value, typeof(Thickness));
            var n = ConverterHelpers.Numbers(value.Trim(), typeof(Thickness));
            switch (n.Length)
            {
                case 1: return new Thickness(n[0]);
                case 2: return new Thickness(n[0], n[1]);
                case 4: return new Thickness(n[0], n[1], n[2], n[3]);
                default: throw ConverterHelpers.Fail(value, typeof(Thickness));
            }
        }
    }

    public class CornerRadiusTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null) throw ConverterHelpers.Fail(value, typeof(CornerRadius));
            var n = ConverterHelpers.Numbers(value.Trim(), typeof(CornerRadius));
            if (n.Length == 1) return new CornerRadius(n[0]);
            if (n.Length == 4) return new CornerRadius(n[0], n[1], n[2], n[3]);
            throw ConverterHelpers.Fail(value, typeof(CornerRadius));
        }
    }

    public class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim();
            if (string.IsNullOrEmpty(value)) throw ConverterHelpers.Fail(value, typeof(GridLength));
            if (value.Equals("auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (value == "*") return new GridLength(1, GridUnitType.Star);
            if (value.EndsWith("*", StringComparison.Ordinal)
                && double.TryParse(value.Substring(0, value.Length - 1), NumberStyles.Number, CultureInfo.InvariantCulture, out var star))
                return new GridLength(star, GridUnitType.Star);
            if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var abs)) return new GridLength(abs);
            throw ConverterHelpers.Fail(value, typeof(GridLength));
        }
    }

    public class RowDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var conv = new GridLengthTypeConverter();
            var coll = new RowDefinitionCollection();
            foreach (var part in (value ?? "").Split(',')) coll.Add(new RowDefinition { Height = (GridLength)conv.ConvertFromInvariantString(part) });
            return coll;
        }
    }

    public class ColumnDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var conv = new GridLengthTypeConverter();
            var coll = new ColumnDefinitionCollection();
            foreach (var part in (value ?? "").Split(',')) coll.Add(new ColumnDefinition { Width = (GridLength)conv.ConvertFromInvariantString(part) });
            return coll;
        }
    }

    public class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim();
            if (value != null && ConverterHelpers.TryStatic(typeof(LayoutOptions), ConverterHelpers.StripPrefix(value, "LayoutOptions"), out var o)) return o;
            throw ConverterHelpers.Fail(value, typeof(LayoutOptions));
        }
    }

    public class PointTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = ConverterHelpers.Numbers(value ?? "", typeof(Point));
            if (n.Length == 2) return new Point(n[0], n[1]);
            throw ConverterHelpers.Fail(value, typeof(Point));
        }
    }

    public class RectangleTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var n = ConverterHelpers.Numbers(value ?? "", typeof(Rectangle));
            if (n.Length == 4) return new Rectangle(n[0], n[1], n[2], n[3]);
            throw ConverterHelpers.Fail(value, typeof(Rectangle));
        }
    }

    public class BoundsTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = (value ?? "").Split(',');
            if (parts.Length != 2 && parts.Length != 4) throw ConverterHelpers.Fail(value, typeof(Rectangle));
            double P(string s) => s.Trim().Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? AbsoluteLayout.AutoSize
                : double.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture);
            return parts.Length == 2
                ? new Rectangle(P(parts[0]), P(parts[1]), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize)
                : new Rectangle(P(parts[0]), P(parts[1]), P(parts[2]), P(parts[3]));
        }
    }

    public class FontAttributesConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var result = FontAttributes.None;
            foreach (var part in (value ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                result |= (FontAttributes)Enum.Parse(typeof(FontAttributes), ConverterHelpers.StripPrefix(part.Trim(), "FontAttributes"), true);
            return result;
        }
    }

    public class TextAlignmentConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = ConverterHelpers.StripPrefix(value?.Trim() ?? "", "TextAlignment");
            if (v.Equals("Left", StringComparison.OrdinalIgnoreCase)) return TextAlignment.Start;
            if (v.Equals("Right", StringComparison.OrdinalIgnoreCase)) return TextAlignment.End;
            if (v.Equals("Middle", StringComparison.OrdinalIgnoreCase)) return TextAlignment.Center;
            if (Enum.TryParse(v, true, out TextAlignment t)) return t;
            throw ConverterHelpers.Fail(value, typeof(TextAlignment));
        }
    }

    public class TextDecorationConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var result = TextDecorations.None;
            foreach (var part in (value ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var p = ConverterHelpers.StripPrefix(part.Trim(), "TextDecorations");
                if (p.Equals("line-through", StringComparison.OrdinalIgnoreCase)) result |= TextDecorations.Strikethrough;
                else result |= (TextDecorations)Enum.Parse(typeof(TextDecorations), p, true);
            }
            return result;
        }
    }

    public class FlowDirectionConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = ConverterHelpers.StripPrefix(value?.Trim() ?? "", "FlowDirection");
            if (v.Equals("ltr", StringComparison.OrdinalIgnoreCase)) return FlowDirection.LeftToRight;
            if (v.Equals("rtl", StringComparison.OrdinalIgnoreCase)) return FlowDirection.RightToLeft;
            if (v.Equals("inherit", StringComparison.OrdinalIgnoreCase)) return FlowDirection.MatchParent;
            return Enum.Parse(typeof(FlowDirection), v, true);
        }
    }

    public class KeyboardTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = ConverterHelpers.StripPrefix(value?.Trim() ?? "", "Keyboard");
            if (ConverterHelpers.TryStatic(typeof(Keyboard), v, out var k)) return k;
            throw ConverterHelpers.Fail(value, typeof(Keyboard));
        }
    }

    public sealed class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null) throw ConverterHelpers.Fail(value, typeof(ImageSource));
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? ImageSource.FromUri(uri) : ImageSource.FromFile(value);
        }
    }

    public class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim();
            if (value != null)
            {
                if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var size)) return size;
                if (Enum.TryParse(ConverterHelpers.StripPrefix(value, "NamedSize"), true, out NamedSize named)) return Device.GetNamedSize(named, typeof(Label), false);
            }
            throw ConverterHelpers.Fail(value, typeof(double));
        }
    }

    public class ListStringTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
            => value == null ? null : (object)value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
    }

    public class UriTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
            => string.IsNullOrWhiteSpace(value) ? null : new Uri(value, UriKind.RelativeOrAbsolute);
    }

    public class EasingTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = ConverterHelpers.StripPrefix(value?.Trim() ?? "", "Easing");
            if (ConverterHelpers.TryStatic(typeof(Easing), v, out var e)) return e;
            throw ConverterHelpers.Fail(value, typeof(Easing));
        }
    }

    public class WebViewSourceTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null) throw ConverterHelpers.Fail(value, typeof(UrlWebViewSource));
            return new UrlWebViewSource { Url = value };
        }
    }
}
