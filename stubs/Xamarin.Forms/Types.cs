// Stands in for Xamarin.Forms' value types and their XAML text converters (Color, Thickness, LayoutOptions, GridLength,
// Rectangle, Keyboard, named font sizes, TypeConverter, TypeConverterAttribute, ContentPropertyAttribute),
// written from InstantApp's callers and the attribute values of its XAML files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed partial class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed partial class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type)
        {
            ConverterType = type;
        }

        public Type ConverterType { get; private set; }
    }

    public abstract partial class TypeConverter
    {
        public abstract object ConvertFromInvariantString(string value);

        internal static double[] Numbers(string value)
        {
            return value.Split(',').Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
        }
    }

    [TypeConverter(typeof(ColorTypeConverter))]
    public partial struct Color
    {
        private readonly int _mode;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
            _mode = 1;
        }

        public double R { get; private set; }
        public double G { get; private set; }
        public double B { get; private set; }
        public double A { get; private set; }

        /// <summary>The platform's own color (nothing set).</summary>
        public static Color Default
        {
            // default(Color) leaves R, G, B and A at 0, so Default reads 0 in each of them. In
            // Xamarin.Forms, Color.Default reads -1 in all four.
            get { return default(Color); }
        }

        public bool IsDefault
        {
            get { return _mode == 0; }
        }

        private static double Clamp(double v)
        {
            return Math.Min(1, Math.Max(0, v));
        }

        public static Color FromRgba(int r, int g, int b, int a) { return new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0); }
        public static Color FromRgb(int r, int g, int b) { return FromRgba(r, g, b, 255); }
        public static Color FromUint(uint argb) { return FromRgba((int)((argb >> 16) & 0xff), (int)((argb >> 8) & 0xff), (int)(argb & 0xff), (int)(argb >> 24)); }

        /// <summary>"#rgb", "#argb", "#rrggbb" or "#aarrggbb".</summary>
        public static Color FromHex(string hex)
        {
            var h = hex.Trim().TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
                h = string.Concat(h.Select(c => new string(c, 2)));
            if (h.Length == 6)
                h = "ff" + h;
            if (h.Length != 8)
                return Default;
            // A character that is not a hex digit makes uint.Parse throw FormatException here.
            // Xamarin.Forms reads such a digit as 0 and does not throw.
            return FromUint(uint.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        public override bool Equals(object obj)
        {
            return obj is Color other && other._mode == _mode && other.R == R && other.G == G && other.B == B && other.A == A;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_mode, R, G, B, A);
        }

        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }

        public override string ToString()
        {
            // Xamarin.Forms' Color.ToString gives a bracketed list of A, R, G, B, Hue, Saturation
            // and Luminosity. Here it gives "Default", the name of a matching static field such as
            // "Red", or "#AARRGGBB". For example, Color(1, 0.5, 0, 1) rounds G to 128 and gives
            // "#FFFF8000".
            if (IsDefault)
                return "Default";
            var self = this;
            var name = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(Color) && self.Equals((Color)f.GetValue(null)));
            return name != null ? name.Name : string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}",
                (int)Math.Round(A * 255), (int)Math.Round(R * 255), (int)Math.Round(G * 255), (int)Math.Round(B * 255));
        }

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color Silver = FromRgb(192, 192, 192);
        public static readonly Color Aqua = FromRgb(0, 255, 255);
        public static readonly Color Pink = FromRgb(255, 192, 203);
        public static readonly Color PaleVioletRed = FromRgb(219, 112, 147);
        public static readonly Color DarkRed = FromRgb(139, 0, 0);
    }

    public partial class ColorTypeConverter : TypeConverter
    {
        /// <summary>A color's name, "#hex", or "r,g,b[,a]" in 0..1.</summary>
        public override object ConvertFromInvariantString(string value)
        {
            var text = value.Trim();
            if (text.StartsWith("#"))
                return Color.FromHex(text);
            if (text.Equals("Default", StringComparison.OrdinalIgnoreCase))
                return Color.Default;
            // Only a bare field name is looked up, ignoring case. Xamarin.Forms also accepts the
            // name after a "Color." prefix. Here "Color.Red" finds no field, so it falls through
            // to Numbers, where double.Parse throws FormatException.
            var field = typeof(Color).GetField(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field != null && field.FieldType == typeof(Color))
                return field.GetValue(null);
            var n = Numbers(text);
            if (n.Length == 3 || n.Length == 4)
                return new Color(n[0], n[1], n[2], n.Length == 4 ? n[3] : 1);
            throw new InvalidOperationException("Cannot convert \"" + value + "\" into Xamarin.Forms.Color");
        }
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public partial struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize)
        {
            return new Thickness(uniformSize);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }

    public partial class ThicknessTypeConverter : TypeConverter
    {
        /// <summary>"u", "h,v" or "l,t,r,b".</summary>
        public override object ConvertFromInvariantString(string value)
        {
            var n = Numbers(value);
            switch (n.Length)
            {
                case 1: return new Thickness(n[0]);
                case 2: return new Thickness(n[0], n[1]);
                case 4: return new Thickness(n[0], n[1], n[2], n[3]);
            }
            throw new InvalidOperationException("Cannot convert \"" + value + "\" into Xamarin.Forms.Thickness");
        }
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill
    }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public partial struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public override string ToString()
        {
            return Alignment + (Expands ? "AndExpand" : "");
        }
    }

    public partial class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var text = value.Trim();
            if (text.StartsWith("LayoutOptions."))
                text = text.Substring("LayoutOptions.".Length);
            var field = typeof(LayoutOptions).GetField(text, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
                throw new InvalidOperationException("Cannot convert \"" + value + "\" into Xamarin.Forms.LayoutOptions");
            return field.GetValue(null);
        }
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto
    }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public partial struct GridLength
    {
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            // A negative or NaN value is kept as given here. The Xamarin.Forms constructor throws
            // ArgumentException for either.
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public bool IsAuto { get { return GridUnitType == GridUnitType.Auto; } }
        public bool IsStar { get { return GridUnitType == GridUnitType.Star; } }

        public static implicit operator GridLength(double absoluteValue)
        {
            return new GridLength(absoluteValue);
        }

        public override string ToString()
        {
            return IsAuto ? "Auto" : IsStar ? Value.ToString(CultureInfo.InvariantCulture) + "*" : Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public partial class GridLengthTypeConverter : TypeConverter
    {
        /// <summary>"Auto", "*", "2*" or a number.</summary>
        public override object ConvertFromInvariantString(string value)
        {
            var text = value.Trim();
            if (text.Equals("auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (text == "*")
                return GridLength.Star;
            if (text.EndsWith("*"))
                return new GridLength(double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public partial struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height);
        }
    }

    public partial class RectangleTypeConverter : TypeConverter
    {
        /// <summary>"x,y,w,h"; AutoSize (-1) is written as a number too.</summary>
        public override object ConvertFromInvariantString(string value)
        {
            var n = Numbers(value);
            if (n.Length != 4)
                throw new InvalidOperationException("Cannot convert \"" + value + "\" into Xamarin.Forms.Rectangle");
            return new Rectangle(n[0], n[1], n[2], n[3]);
        }
    }

    public enum NamedSize
    {
        Default,
        Micro,
        Small,
        Medium,
        Large
    }

    public partial class FontSizeConverter : TypeConverter
    {
        /// <summary>A number, or a named size ("Micro", "Small", "Medium", "Large" ...) as this phone shows it.</summary>
        public override object ConvertFromInvariantString(string value)
        {
            double size;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                return size;
            NamedSize named;
            if (Enum.TryParse(value.Trim(), true, out named))
                return Device.GetNamedSize(named, typeof(Label));
            throw new InvalidOperationException("Cannot convert \"" + value + "\" into font size");
        }
    }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public partial class Keyboard
    {
        private readonly string _name;

        private Keyboard(string name)
        {
            _name = name;
        }

        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Email { get; } = new Keyboard("Email");

        public override string ToString()
        {
            return _name;
        }
    }

    public partial class KeyboardTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var text = value.Trim();
            if (text.StartsWith("Keyboard."))
                text = text.Substring("Keyboard.".Length);
            var property = typeof(Keyboard).GetProperty(text, BindingFlags.Public | BindingFlags.Static);
            if (property == null)
                throw new InvalidOperationException("Cannot convert \"" + value + "\" into Xamarin.Forms.Keyboard");
            return property.GetValue(null);
        }
    }

    public partial class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return (ImageSource)value;
        }
    }

    public partial class ListStringTypeConverter : TypeConverter
    {
        /// <summary>"a, b, c" to a list of strings.</summary>
        public override object ConvertFromInvariantString(string value)
        {
            return value.Split(',').Select(s => s.Trim()).ToList();
        }
    }
}
