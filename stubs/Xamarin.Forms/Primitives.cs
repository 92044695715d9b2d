// Stand-in for Xamarin.Forms 4.8 (not the real package): value types (Color, Thickness, GridLength, LayoutOptions, geometry, Font, Keyboard), image sources, brushes and enums.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ColorTypeConverter))]
    public readonly struct Color
    {
        /// <summary>
        /// A zero-initialised Color, such as default(Color), has _isDefault false here and reads as
        /// transparent black, whereas in Xamarin.Forms a zero-initialised Color counts as
        /// Color.Default.
        /// </summary>
        readonly bool _isDefault;
        readonly float _a, _r, _g, _b;

        Color(double r, double g, double b, double a, bool isDefault)
        {
            _isDefault = isDefault;
            if (isDefault) { _r = _g = _b = _a = -1; return; }
            _r = (float)Math.Min(1, Math.Max(0, r));
            _g = (float)Math.Min(1, Math.Max(0, g));
            _b = (float)Math.Min(1, Math.Max(0, b));
            _a = (float)Math.Min(1, Math.Max(0, a));
        }

        public Color(double r, double g, double b, double a) : this(r, g, b, a, false) { }
        public Color(double r, double g, double b) : this(r, g, b, 1, false) { }
        public Color(double value) : this(value, value, value, 1, false) { }

        public bool IsDefault => _isDefault;
        public double A => _a;
        public double R => _r;
        public double G => _g;
        public double B => _b;

        public static Color Default => new Color(-1, -1, -1, -1, true);
        public static Color Accent { get; internal set; } = FromRgb(0x33, 0x99, 0xFF);

        void ToHsl(out double h, out double s, out double l)
        {
            double r = _r, g = _g, b = _b;
            double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            l = (max + min) / 2;
            if (max == min) { h = s = 0; return; }
            double d = max - min;
            s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
            if (max == r) h = (g - b) / d + (g < b ? 6 : 0);
            else if (max == g) h = (b - r) / d + 2;
            else h = (r - g) / d + 4;
            h /= 6;
        }

        public double Hue { get { ToHsl(out var h, out _, out _); return h; } }
        public double Saturation { get { ToHsl(out _, out var s, out _); return s; } }
        public double Luminosity { get { ToHsl(out _, out _, out var l); return l; } }

        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);
        /// <summary>
        /// On Color.Default this stub clamps the -1 channels and returns an ordinary color, whereas
        /// Xamarin.Forms throws InvalidOperationException when AddLuminosity is called on
        /// Color.Default.
        /// </summary>
        public Color AddLuminosity(double delta) { ToHsl(out var h, out var s, out var l); return FromHsla(h, s, l + delta, A); }
        public Color WithHue(double hue) { ToHsl(out _, out var s, out var l); return FromHsla(hue, s, l, A); }
        public Color WithSaturation(double saturation) { ToHsl(out var h, out _, out var l); return FromHsla(h, saturation, l, A); }
        public Color WithLuminosity(double luminosity) { ToHsl(out var h, out var s, out _); return FromHsla(h, s, luminosity, A); }

        public static Color FromHsla(double h, double s, double l, double a = 1.0)
        {
            h = Math.Min(1, Math.Max(0, h)); s = Math.Min(1, Math.Max(0, s)); l = Math.Min(1, Math.Max(0, l));
            if (s == 0) return new Color(l, l, l, a);
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
            double p = 2 * l - q;
            return new Color(HueToRgb(p, q, h + 1.0 / 3), HueToRgb(p, q, h), HueToRgb(p, q, h - 1.0 / 3), a);
        }

        static double HueToRgb(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1.0 / 6) return p + (q - p) * 6 * t;
            if (t < 1.0 / 2) return q;
            if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }

        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromUint(uint argb) => FromRgba((int)((argb & 0x00ff0000) >> 16), (int)((argb & 0x0000ff00) >> 8), (int)(argb & 0x000000ff), (int)((argb & 0xff000000) >> 24));

        static int Hex(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return 0;
        }

        public static Color FromHex(string hex)
        {
            if (hex == null) return Default;
            hex = hex.Trim();
            if (hex.StartsWith("#", StringComparison.Ordinal)) hex = hex.Substring(1);
            switch (hex.Length)
            {
                case 3: return FromRgb(Hex(hex[0]) * 17, Hex(hex[1]) * 17, Hex(hex[2]) * 17);
                case 4: return FromRgba(Hex(hex[1]) * 17, Hex(hex[2]) * 17, Hex(hex[3]) * 17, Hex(hex[0]) * 17);
                case 6: return FromRgb(Hex(hex[0]) * 16 + Hex(hex[1]), Hex(hex[2]) * 16 + Hex(hex[3]), Hex(hex[4]) * 16 + Hex(hex[5]));
                case 8:
                    return FromRgba(Hex(hex[2]) * 16 + Hex(hex[3]), Hex(hex[4]) * 16 + Hex(hex[5]), Hex(hex[6]) * 16 + Hex(hex[7]), Hex(hex[0]) * 16 + Hex(hex[1]));
                default: return Default;
            }
        }

        public string ToHex()
        {
            int C(double v) => (int)Math.Round(v * 255);
            return $"#{C(A):X2}{C(R):X2}{C(G):X2}{C(B):X2}";
        }

        public override bool Equals(object obj) => obj is Color c && c._isDefault == _isDefault && c._r == _r && c._g == _g && c._b == _b && c._a == _a;
        public override int GetHashCode() => HashCode.Combine(_isDefault, _r, _g, _b, _a);
        public static bool operator ==(Color color1, Color color2) => color1.Equals(color2);
        public static bool operator !=(Color color1, Color color2) => !color1.Equals(color2);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}, Hue={4}, Saturation={5}, Luminosity={6}]", A, R, G, B, Hue, Saturation, Luminosity);

        public static implicit operator System.Drawing.Color(Color color)
            => color.IsDefault ? System.Drawing.Color.Empty : System.Drawing.Color.FromArgb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
        public static implicit operator Color(System.Drawing.Color color)
            => color.IsEmpty ? Default : FromRgba(color.R, color.G, color.B, color.A);

        public static readonly Color AliceBlue = FromRgb(240, 248, 255);
        public static readonly Color AntiqueWhite = FromRgb(250, 235, 215);
        public static readonly Color Aqua = FromRgb(0, 255, 255);
        public static readonly Color Aquamarine = FromRgb(127, 255, 212);
        public static readonly Color Azure = FromRgb(240, 255, 255);
        public static readonly Color Beige = FromRgb(245, 245, 220);
        public static readonly Color Bisque = FromRgb(255, 228, 196);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color BlanchedAlmond = FromRgb(255, 235, 205);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color BlueViolet = FromRgb(138, 43, 226);
        public static readonly Color Brown = FromRgb(165, 42, 42);
        public static readonly Color BurlyWood = FromRgb(222, 184, 135);
        public static readonly Color CadetBlue = FromRgb(95, 158, 160);
        public static readonly Color Chartreuse = FromRgb(127, 255, 0);
        public static readonly Color Chocolate = FromRgb(210, 105, 30);
        public static readonly Color Coral = FromRgb(255, 127, 80);
        public static readonly Color CornflowerBlue = FromRgb(100, 149, 237);
        public static readonly Color Cornsilk = FromRgb(255, 248, 220);
        public static readonly Color Crimson = FromRgb(220, 20, 60);
        public static readonly Color Cyan = FromRgb(0, 255, 255);
        public static readonly Color DarkBlue = FromRgb(0, 0, 139);
        public static readonly Color DarkCyan = FromRgb(0, 139, 139);
        public static readonly Color DarkGoldenrod = FromRgb(184, 134, 11);
        public static readonly Color DarkGray = FromRgb(169, 169, 169);
        public static readonly Color DarkGreen = FromRgb(0, 100, 0);
        public static readonly Color DarkKhaki = FromRgb(189, 183, 107);
        public static readonly Color DarkMagenta = FromRgb(139, 0, 139);
        public static readonly Color DarkOliveGreen = FromRgb(85, 107, 47);
        public static readonly Color DarkOrange = FromRgb(255, 140, 0);
        public static readonly Color DarkOrchid = FromRgb(153, 50, 204);
        public static readonly Color DarkRed = FromRgb(139, 0, 0);
        public static readonly Color DarkSalmon = FromRgb(233, 150, 122);
        public static readonly Color DarkSeaGreen = FromRgb(143, 188, 143);
        public static readonly Color DarkSlateBlue = FromRgb(72, 61, 139);
        public static readonly Color DarkSlateGray = FromRgb(47, 79, 79);
        public static readonly Color DarkTurquoise = FromRgb(0, 206, 209);
        public static readonly Color DarkViolet = FromRgb(148, 0, 211);
        public static readonly Color DeepPink = FromRgb(255, 20, 147);
        public static readonly Color DeepSkyBlue = FromRgb(0, 191, 255);
        public static readonly Color DimGray = FromRgb(105, 105, 105);
        public static readonly Color DodgerBlue = FromRgb(30, 144, 255);
        public static readonly Color Firebrick = FromRgb(178, 34, 34);
        public static readonly Color FloralWhite = FromRgb(255, 250, 240);
        public static readonly Color ForestGreen = FromRgb(34, 139, 34);
        public static readonly Color Fuchsia = FromRgb(255, 0, 255);
        public static readonly Color Gainsboro = FromRgb(220, 220, 220);
        public static readonly Color GhostWhite = FromRgb(248, 248, 255);
        public static readonly Color Gold = FromRgb(255, 215, 0);
        public static readonly Color Goldenrod = FromRgb(218, 165, 32);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color GreenYellow = FromRgb(173, 255, 47);
        public static readonly Color Honeydew = FromRgb(240, 255, 240);
        public static readonly Color HotPink = FromRgb(255, 105, 180);
        public static readonly Color IndianRed = FromRgb(205, 92, 92);
        public static readonly Color Indigo = FromRgb(75, 0, 130);
        public static readonly Color Ivory = FromRgb(255, 255, 240);
        public static readonly Color Khaki = FromRgb(240, 230, 140);
        public static readonly Color Lavender = FromRgb(230, 230, 250);
        public static readonly Color LavenderBlush = FromRgb(255, 240, 245);
        public static readonly Color LawnGreen = FromRgb(124, 252, 0);
        public static readonly Color LemonChiffon = FromRgb(255, 250, 205);
        public static readonly Color LightBlue = FromRgb(173, 216, 230);
        public static readonly Color LightCoral = FromRgb(240, 128, 128);
        public static readonly Color LightCyan = FromRgb(224, 255, 255);
        public static readonly Color LightGoldenrodYellow = FromRgb(250, 250, 210);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color LightGreen = FromRgb(144, 238, 144);
        public static readonly Color LightPink = FromRgb(255, 182, 193);
        public static readonly Color LightSalmon = FromRgb(255, 160, 122);
        public static readonly Color LightSeaGreen = FromRgb(32, 178, 170);
        public static readonly Color LightSkyBlue = FromRgb(135, 206, 250);
        public static readonly Color LightSlateGray = FromRgb(119, 136, 153);
        public static readonly Color LightSteelBlue = FromRgb(176, 196, 222);
        public static readonly Color LightYellow = FromRgb(255, 255, 224);
        public static readonly Color Lime = FromRgb(0, 255, 0);
        public static readonly Color LimeGreen = FromRgb(50, 205, 50);
        public static readonly Color Linen = FromRgb(250, 240, 230);
        public static readonly Color Magenta = FromRgb(255, 0, 255);
        public static readonly Color Maroon = FromRgb(128, 0, 0);
        public static readonly Color MediumAquamarine = FromRgb(102, 205, 170);
        public static readonly Color MediumBlue = FromRgb(0, 0, 205);
        public static readonly Color MediumOrchid = FromRgb(186, 85, 211);
        public static readonly Color MediumPurple = FromRgb(147, 112, 219);
        public static readonly Color MediumSeaGreen = FromRgb(60, 179, 113);
        public static readonly Color MediumSlateBlue = FromRgb(123, 104, 238);
        public static readonly Color MediumSpringGreen = FromRgb(0, 250, 154);
        public static readonly Color MediumTurquoise = FromRgb(72, 209, 204);
        public static readonly Color MediumVioletRed = FromRgb(199, 21, 133);
        public static readonly Color MidnightBlue = FromRgb(25, 25, 112);
        public static readonly Color MintCream = FromRgb(245, 255, 250);
        public static readonly Color MistyRose = FromRgb(255, 228, 225);
        public static readonly Color Moccasin = FromRgb(255, 228, 181);
        public static readonly Color NavajoWhite = FromRgb(255, 222, 173);
        public static readonly Color Navy = FromRgb(0, 0, 128);
        public static readonly Color OldLace = FromRgb(253, 245, 230);
        public static readonly Color Olive = FromRgb(128, 128, 0);
        public static readonly Color OliveDrab = FromRgb(107, 142, 35);
        public static readonly Color Orange = FromRgb(255, 165, 0);
        public static readonly Color OrangeRed = FromRgb(255, 69, 0);
        public static readonly Color Orchid = FromRgb(218, 112, 214);
        public static readonly Color PaleGoldenrod = FromRgb(238, 232, 170);
        public static readonly Color PaleGreen = FromRgb(152, 251, 152);
        public static readonly Color PaleTurquoise = FromRgb(175, 238, 238);
        public static readonly Color PaleVioletRed = FromRgb(219, 112, 147);
        public static readonly Color PapayaWhip = FromRgb(255, 239, 213);
        public static readonly Color PeachPuff = FromRgb(255, 218, 185);
        public static readonly Color Peru = FromRgb(205, 133, 63);
        public static readonly Color Pink = FromRgb(255, 192, 203);
        public static readonly Color Plum = FromRgb(221, 160, 221);
        public static readonly Color PowderBlue = FromRgb(176, 224, 230);
        public static readonly Color Purple = FromRgb(128, 0, 128);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color RosyBrown = FromRgb(188, 143, 143);
        public static readonly Color RoyalBlue = FromRgb(65, 105, 225);
        public static readonly Color SaddleBrown = FromRgb(139, 69, 19);
        public static readonly Color Salmon = FromRgb(250, 128, 114);
        public static readonly Color SandyBrown = FromRgb(244, 164, 96);
        public static readonly Color SeaGreen = FromRgb(46, 139, 87);
        public static readonly Color SeaShell = FromRgb(255, 245, 238);
        public static readonly Color Sienna = FromRgb(160, 82, 45);
        public static readonly Color Silver = FromRgb(192, 192, 192);
        public static readonly Color SkyBlue = FromRgb(135, 206, 235);
        public static readonly Color SlateBlue = FromRgb(106, 90, 205);
        public static readonly Color SlateGray = FromRgb(112, 128, 144);
        public static readonly Color Snow = FromRgb(255, 250, 250);
        public static readonly Color SpringGreen = FromRgb(0, 255, 127);
        public static readonly Color SteelBlue = FromRgb(70, 130, 180);
        public static readonly Color Tan = FromRgb(210, 180, 140);
        public static readonly Color Teal = FromRgb(0, 128, 128);
        public static readonly Color Thistle = FromRgb(216, 191, 216);
        public static readonly Color Tomato = FromRgb(255, 99, 71);
        public static readonly Color Turquoise = FromRgb(64, 224, 208);
        public static readonly Color Violet = FromRgb(238, 130, 238);
        public static readonly Color Wheat = FromRgb(245, 222, 179);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color WhiteSmoke = FromRgb(245, 245, 245);
        public static readonly Color Yellow = FromRgb(255, 255, 0);
        public static readonly Color YellowGreen = FromRgb(154, 205, 50);
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public bool IsDefault => Left == 0 && Top == 0 && Right == 0 && Bottom == 0;

        public static implicit operator Thickness(Size size) => new Thickness(size.Width, size.Height, size.Width, size.Height);
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public override bool Equals(object obj) => obj is Thickness t && t.Left == Left && t.Top == Top && t.Right == Right && t.Bottom == Bottom;
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static bool operator ==(Thickness left, Thickness right) => left.Equals(right);
        public static bool operator !=(Thickness left, Thickness right) => !left.Equals(right);
        public void Deconstruct(out double left, out double top, out double right, out double bottom) { left = Left; top = Top; right = Right; bottom = Bottom; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
    }

    [TypeConverter(typeof(CornerRadiusTypeConverter))]
    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
        {
            TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight;
        }
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }
        public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);
        public override bool Equals(object obj) => obj is CornerRadius c && c.TopLeft == TopLeft && c.TopRight == TopRight && c.BottomLeft == BottomLeft && c.BottomRight == BottomRight;
        public override int GetHashCode() => HashCode.Combine(TopLeft, TopRight, BottomLeft, BottomRight);
        public static bool operator ==(CornerRadius left, CornerRadius right) => left.Equals(right);
        public static bool operator !=(CornerRadius left, CornerRadius right) => !left.Equals(right);
        public void Deconstruct(out double topLeft, out double topRight, out double bottomLeft, out double bottomRight) { topLeft = TopLeft; topRight = TopRight; bottomLeft = BottomLeft; bottomRight = BottomRight; }
    }

    public enum GridUnitType { Absolute, Star, Auto }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength
    {
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);

        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value)) throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            if ((int)type < (int)GridUnitType.Absolute || (int)type > (int)GridUnitType.Auto) throw new ArgumentException("type is not a valid GridUnitType", nameof(type));
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public override bool Equals(object obj) => obj is GridLength g && g.GridUnitType == GridUnitType && Math.Abs(g.Value - Value) < double.Epsilon;
        public override int GetHashCode() => GridUnitType.GetHashCode() * 397 ^ Value.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Value, GridUnitType);
    }

    public enum LayoutAlignment { Start = 0, Center = 1, End = 2, Fill = 3 }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public override bool Equals(object obj) => obj is LayoutOptions o && o.Alignment == Alignment && o.Expands == Expands;
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
        public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
    }

    [TypeConverter(typeof(PointTypeConverter))]
    public struct Point
    {
        public static Point Zero = new Point();
        public Point(double x, double y) { X = x; Y = y; }
        public Point(Size sz) { X = sz.Width; Y = sz.Height; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsEmpty => X == 0 && Y == 0;
        public Point Offset(double dx, double dy) => new Point(X + dx, Y + dy);
        public Point Round() => new Point(Math.Round(X), Math.Round(Y));
        public double Distance(Point other) => Math.Sqrt(Math.Pow(X - other.X, 2) + Math.Pow(Y - other.Y, 2));
        public static Point operator +(Point pt, Size sz) => new Point(pt.X + sz.Width, pt.Y + sz.Height);
        public static Point operator -(Point pt, Size sz) => new Point(pt.X - sz.Width, pt.Y - sz.Height);
        public static bool operator ==(Point ptA, Point ptB) => ptA.X == ptB.X && ptA.Y == ptB.Y;
        public static bool operator !=(Point ptA, Point ptB) => !(ptA == ptB);
        public override bool Equals(object o) => o is Point p && p == this;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1}}}", X, Y);
        public void Deconstruct(out double x, out double y) { x = X; y = Y; }
    }

    public struct Size
    {
        public static readonly Size Zero;
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsZero => Width == 0 && Height == 0;
        public static Size operator +(Size s1, Size s2) => new Size(s1.Width + s2.Width, s1.Height + s2.Height);
        public static Size operator -(Size s1, Size s2) => new Size(s1.Width - s2.Width, s1.Height - s2.Height);
        public static Size operator *(Size s1, double value) => new Size(s1.Width * value, s1.Height * value);
        public static bool operator ==(Size s1, Size s2) => s1.Width == s2.Width && s1.Height == s2.Height;
        public static bool operator !=(Size s1, Size s2) => !(s1 == s2);
        public static explicit operator Point(Size size) => new Point(size.Width, size.Height);
        public override bool Equals(object obj) => obj is Size s && s == this;
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{Width={0} Height={1}}}", Width, Height);
        public void Deconstruct(out double width, out double height) { width = Width; height = Height; }
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public struct Rectangle
    {
        public static Rectangle Zero = new Rectangle();
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rectangle(Point loc, Size sz) : this(loc.X, loc.Y, sz.Width, sz.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get => X; set => X = value; }
        public double Top { get => Y; set => Y = value; }
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public Point Location { get => new Point(X, Y); set { X = value.X; Y = value.Y; } }
        public Size Size { get => new Size(Width, Height); set { Width = value.Width; Height = value.Height; } }
        public Point Center => new Point(X + Width / 2, Y + Height / 2);
        public bool IsEmpty => Width <= 0 || Height <= 0;
        public static Rectangle FromLTRB(double left, double top, double right, double bottom) => new Rectangle(left, top, right - left, bottom - top);
        public bool Contains(Point pt) => pt.X >= X && pt.X < Right && pt.Y >= Y && pt.Y < Bottom;
        public bool Contains(double x, double y) => Contains(new Point(x, y));
        public bool IntersectsWith(Rectangle r) => !(r.X >= Right || r.Right <= X || r.Y >= Bottom || r.Bottom <= Y);
        public Rectangle Inflate(double width, double height) => new Rectangle(X - width, Y - height, Width + 2 * width, Height + 2 * height);
        public Rectangle Offset(double dx, double dy) => new Rectangle(X + dx, Y + dy, Width, Height);
        public static bool operator ==(Rectangle r1, Rectangle r2) => r1.X == r2.X && r1.Y == r2.Y && r1.Width == r2.Width && r1.Height == r2.Height;
        public static bool operator !=(Rectangle r1, Rectangle r2) => !(r1 == r2);
        public override bool Equals(object obj) => obj is Rectangle r && r == this;
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1} Width={2} Height={3}}}", X, Y, Width, Height);
        public void Deconstruct(out double x, out double y, out double width, out double height) { x = X; y = Y; width = Width; height = Height; }
    }

    // ---------- text & fonts ----------

    [Flags, TypeConverter(typeof(FontAttributesConverter))]
    public enum FontAttributes { None = 0, Bold = 1 << 0, Italic = 1 << 1 }

    public enum NamedSize { Default = 0, Micro = 1, Small = 2, Medium = 3, Large = 4, Body = 5, Header = 6, Title = 7, Subtitle = 8, Caption = 9 }

    [TypeConverter(typeof(TextAlignmentConverter))]
    public enum TextAlignment { Start, Center, End }

    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

    [Flags, TypeConverter(typeof(TextDecorationConverter))]
    public enum TextDecorations { None = 0, Underline = 1 << 0, Strikethrough = 1 << 1 }

    public enum TextTransform { None, Default, Lowercase, Uppercase }
    public enum TextType { Text, Html }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }
    public enum ClearButtonVisibility { Never, WhileEditing }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum EditorAutoSizeOption { Disabled = 0, TextChanges = 1 }

    public struct Font
    {
        public string FontFamily { get; private set; }
        public double FontSize { get; private set; }
        public NamedSize NamedSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }
        public bool UseNamedSize => FontSize <= 0;
        public bool IsDefault => FontFamily == null && FontSize == 0 && NamedSize == NamedSize.Default && FontAttributes == FontAttributes.None;
        public static Font Default => default;

        public Font WithSize(double size) => new Font { FontFamily = FontFamily, FontSize = size, NamedSize = 0, FontAttributes = FontAttributes };
        public Font WithSize(NamedSize size) => new Font { FontFamily = FontFamily, FontSize = 0, NamedSize = size, FontAttributes = FontAttributes };
        public Font WithAttributes(FontAttributes fontAttributes) => new Font { FontFamily = FontFamily, FontSize = FontSize, NamedSize = NamedSize, FontAttributes = fontAttributes };
        public static Font OfSize(string name, double size) => new Font { FontFamily = name, FontSize = size };
        public static Font OfSize(string name, NamedSize size) => new Font { FontFamily = name, NamedSize = size };
        public static Font SystemFontOfSize(double size, FontAttributes attributes = FontAttributes.None) => new Font { FontSize = size, FontAttributes = attributes };
        public static Font SystemFontOfSize(NamedSize size, FontAttributes attributes = FontAttributes.None) => new Font { NamedSize = size, FontAttributes = attributes };
        public static Font BoldSystemFontOfSize(double size) => SystemFontOfSize(size, FontAttributes.Bold);
        public static Font BoldSystemFontOfSize(NamedSize size) => SystemFontOfSize(size, FontAttributes.Bold);
        public override bool Equals(object obj) => obj is Font f && f.FontFamily == FontFamily && f.FontSize == FontSize && f.NamedSize == NamedSize && f.FontAttributes == FontAttributes;
        public override int GetHashCode() => HashCode.Combine(FontFamily, FontSize, NamedSize, FontAttributes);
        public static bool operator ==(Font left, Font right) => left.Equals(right);
        public static bool operator !=(Font left, Font right) => !left.Equals(right);
    }

    [Flags]
    public enum KeyboardFlags
    {
        None = 0, CapitalizeSentence = 1, Spellcheck = 1 << 1, Suggestions = 1 << 2, CapitalizeWord = 1 << 3, CapitalizeCharacter = 1 << 4,
        CapitalizeNone = 1 << 5, All = ~0
    }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public class Keyboard
    {
        sealed class Named : Keyboard
        {
            readonly string _name;
            public Named(string name) { _name = name; }
            public override string ToString() => _name;
        }

        internal Keyboard() { }

        public static Keyboard Plain { get; } = new Named("Plain");
        public static Keyboard Chat { get; } = new Named("Chat");
        public static Keyboard Default { get; } = new Named("Default");
        public static Keyboard Email { get; } = new Named("Email");
        public static Keyboard Numeric { get; } = new Named("Numeric");
        public static Keyboard Telephone { get; } = new Named("Telephone");
        public static Keyboard Text { get; } = new Named("Text");
        public static Keyboard Url { get; } = new Named("Url");

        public static Keyboard Create(KeyboardFlags flags) => new CustomKeyboard(flags);
    }

    public sealed class CustomKeyboard : Keyboard
    {
        internal CustomKeyboard(KeyboardFlags flags) { Flags = flags; }
        public KeyboardFlags Flags { get; }
    }

    // ---------- images ----------

    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        protected ImageSource() { }

        public virtual bool IsEmpty => false;
        /// <summary>
        /// Always completes with false here and cancels nothing, whereas in Xamarin.Forms it
        /// cancels a load that is in progress and reports whether one was running.
        /// </summary>
        public virtual Task<bool> Cancel() => Task.FromResult(false);

        internal event EventHandler SourceChanged;
        protected void OnSourceChanged() => SourceChanged?.Invoke(this, EventArgs.Empty);

        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ImageSource FromResource(string resource, Assembly sourceAssembly = null)
        {
            sourceAssembly ??= Assembly.GetCallingAssembly();
            return FromStream(() => sourceAssembly.GetManifestResourceStream(resource));
        }

        public static ImageSource FromResource(string resource, Type resolvingType) => FromResource(resource, resolvingType.Assembly);

        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = token => Task.Run(stream, token) };

        public static ImageSource FromUri(Uri uri)
        {
            if (uri != null && !uri.IsAbsoluteUri) throw new ArgumentException("uri is relative");
            return new UriImageSource { Uri = uri };
        }

        public static implicit operator ImageSource(string source)
        {
            if (source == null) return null;
            return Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        }

        public static implicit operator ImageSource(Uri uri)
        {
            if (uri == null) return null;
            if (!uri.IsAbsoluteUri) throw new ArgumentException("uri is relative");
            return FromUri(uri);
        }
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), default(string));
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public override bool IsEmpty => string.IsNullOrEmpty(File);
        public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);
        public static implicit operator string(FileImageSource file) => file?.File;
        public override string ToString() => $"File: {File}";
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), default(Uri),
            validateValue: (b, v) => v == null || ((Uri)v).IsAbsoluteUri);
        public static readonly BindableProperty CacheValidityProperty = BindableProperty.Create(nameof(CacheValidity), typeof(TimeSpan), typeof(UriImageSource), TimeSpan.FromDays(1));
        public static readonly BindableProperty CachingEnabledProperty = BindableProperty.Create(nameof(CachingEnabled), typeof(bool), typeof(UriImageSource), true);

        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        public TimeSpan CacheValidity { get => (TimeSpan)GetValue(CacheValidityProperty); set => SetValue(CacheValidityProperty, value); }
        public bool CachingEnabled { get => (bool)GetValue(CachingEnabledProperty); set => SetValue(CachingEnabledProperty, value); }
        public override bool IsEmpty => Uri == null;
        public override string ToString() => $"Uri: {Uri}";
    }

    public class StreamImageSource : ImageSource
    {
        public static readonly BindableProperty StreamProperty = BindableProperty.Create(nameof(Stream), typeof(Func<CancellationToken, Task<Stream>>), typeof(StreamImageSource), null);
        public virtual Func<CancellationToken, Task<Stream>> Stream
        {
            get => (Func<CancellationToken, Task<Stream>>)GetValue(StreamProperty);
            set => SetValue(StreamProperty, value);
        }
        public override bool IsEmpty => Stream == null;
    }

    public class FontImageSource : ImageSource
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(FontImageSource), default(Color));
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(FontImageSource), default(string));
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(FontImageSource), default(string));
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(FontImageSource), 30d);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double Size { get => (double)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public override bool IsEmpty => string.IsNullOrEmpty(Glyph);
    }

    // ---------- brushes ----------

    public abstract class Brush : Element
    {
        public static Brush Default => new SolidColorBrush(Color.Default);
        public abstract bool IsEmpty { get; }
        public static bool IsNullOrEmpty(Brush brush) => brush == null || brush.IsEmpty;
        public static implicit operator Brush(Color color) => new SolidColorBrush(color);

        public static readonly SolidColorBrush Transparent = new SolidColorBrush(Color.Transparent);
        public static readonly SolidColorBrush White = new SolidColorBrush(Color.White);
        public static readonly SolidColorBrush Black = new SolidColorBrush(Color.Black);
        public static readonly SolidColorBrush Gray = new SolidColorBrush(Color.Gray);
        public static readonly SolidColorBrush LightGray = new SolidColorBrush(Color.LightGray);
        public static readonly SolidColorBrush Red = new SolidColorBrush(Color.Red);
        public static readonly SolidColorBrush Green = new SolidColorBrush(Color.Green);
        public static readonly SolidColorBrush Blue = new SolidColorBrush(Color.Blue);
    }

    public class SolidColorBrush : Brush
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SolidColorBrush), Color.Default);
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public virtual Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public override bool IsEmpty => Color.IsDefault;
        public override bool Equals(object obj) => obj is SolidColorBrush b && b.Color == Color;
        public override int GetHashCode() => Color.GetHashCode();
    }

    [ContentProperty("Color")]
    public sealed class GradientStop : Element
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(GradientStop), Color.Default);
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(float), typeof(GradientStop), 0f);
        public GradientStop() { }
        public GradientStop(Color color, float offset) { Color = color; Offset = offset; }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public float Offset { get => (float)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
    }

    public sealed class GradientStopCollection : ObservableCollection<GradientStop> { }

    [ContentProperty("GradientStops")]
    public abstract class GradientBrush : Brush
    {
        public static readonly BindableProperty GradientStopsProperty = BindableProperty.Create(nameof(GradientStops), typeof(GradientStopCollection), typeof(GradientBrush), null,
            defaultValueCreator: b => new GradientStopCollection());
        public GradientStopCollection GradientStops { get => (GradientStopCollection)GetValue(GradientStopsProperty); set => SetValue(GradientStopsProperty, value); }
    }

    public class LinearGradientBrush : GradientBrush
    {
        public static readonly BindableProperty StartPointProperty = BindableProperty.Create(nameof(StartPoint), typeof(Point), typeof(LinearGradientBrush), new Point(0, 0));
        public static readonly BindableProperty EndPointProperty = BindableProperty.Create(nameof(EndPoint), typeof(Point), typeof(LinearGradientBrush), new Point(1, 1));
        public LinearGradientBrush() { }
        public LinearGradientBrush(GradientStopCollection gradientStops) { GradientStops = gradientStops; }
        public LinearGradientBrush(GradientStopCollection gradientStops, Point startPoint, Point endPoint) { GradientStops = gradientStops; StartPoint = startPoint; EndPoint = endPoint; }
        public override bool IsEmpty => GradientStops == null || GradientStops.Count == 0;
        public Point StartPoint { get => (Point)GetValue(StartPointProperty); set => SetValue(StartPointProperty, value); }
        public Point EndPoint { get => (Point)GetValue(EndPointProperty); set => SetValue(EndPointProperty, value); }
    }

    public class RadialGradientBrush : GradientBrush
    {
        public static readonly BindableProperty CenterProperty = BindableProperty.Create(nameof(Center), typeof(Point), typeof(RadialGradientBrush), new Point(0.5, 0.5));
        public static readonly BindableProperty RadiusProperty = BindableProperty.Create(nameof(Radius), typeof(double), typeof(RadialGradientBrush), 0.5d);
        public override bool IsEmpty => GradientStops == null || GradientStops.Count == 0;
        public Point Center { get => (Point)GetValue(CenterProperty); set => SetValue(CenterProperty, value); }
        public double Radius { get => (double)GetValue(RadiusProperty); set => SetValue(RadiusProperty, value); }
    }
}
