// Part of the Xamarin.Forms stand-in: value types, enums and their XAML string converters.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

[assembly: Xamarin.Forms.XmlnsDefinition("http://xamarin.com/schemas/2014/forms", "Xamarin.Forms")]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmlnsDefinitionAttribute : Attribute
    {
        public XmlnsDefinitionAttribute(string xmlNamespace, string clrNamespace)
        {
            XmlNamespace = xmlNamespace;
            ClrNamespace = clrNamespace;
        }

        public string XmlNamespace { get; }
        public string ClrNamespace { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type)
        {
            ConverterTypeName = type.AssemblyQualifiedName;
        }

        public string ConverterTypeName { get; }
    }

    public abstract class TypeConverter
    {
        /// <summary>
        /// The base throws NotSupportedException in this stub, whereas in Xamarin.Forms it falls
        /// through to the obsolete ConvertFrom, which returns null.
        /// </summary>
        public virtual object ConvertFromInvariantString(string value) => throw new NotSupportedException();
    }

    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }
    public enum GridUnitType { Absolute, Star, Auto }
    public enum LayoutAlignment { Start, Center, End, Fill }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum StackOrientation { Vertical, Horizontal }
    public enum SeparatorVisibility { Default, None }
    public enum ItemsUpdatingScrollMode { KeepItemsInView, KeepScrollOffset, KeepLastItemInView }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color
    {
        readonly bool _set;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
            _set = true;
        }

        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        /// <summary>
        /// Default here is the all-zero struct told apart only by the unset flag, whereas
        /// Xamarin.Forms gives Color.Default the components -1 for R, G, B and A, so code reading
        /// the channels of Default sees 0 here.
        /// </summary>
        public static Color Default => default(Color);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Orange = FromRgb(255, 165, 0);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color Aquamarine = FromRgb(127, 255, 212);

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

        public static Color FromHex(string hex)
        {
            var h = (hex ?? "").Trim().TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
            {
                h = string.Concat(h.Select(c => new string(c, 2)));
            }
            if (h.Length != 6 && h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
            {
                return Default;
            }
            var a = h.Length == 8 ? (int)(v >> 24) : 255;
            return FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, a);
        }

        public string ToHex() => $"#{To255(A):X2}{To255(R):X2}{To255(G):X2}{To255(B):X2}";

        static int To255(double v) => (int)Math.Round(v * 255);

        public static bool operator ==(Color a, Color b) => a.Equals(b);

        public static bool operator !=(Color a, Color b) => !a.Equals(b);

        public override bool Equals(object obj) => obj is Color c && c._set == _set && (!_set || c.R == R && c.G == G && c.B == B && c.A == A);

        public override int GetHashCode() => _set ? ToHex().GetHashCode() : 0;

        /// <summary>
        /// Gives a hex string or "Default" in this stub, unlike Xamarin.Forms, whose Color.ToString
        /// lists A, R, G, B, hue, saturation and luminosity in brackets.
        /// </summary>
        public override string ToString() => _set ? ToHex() : "Default";
    }

    public sealed class ColorTypeConverter : TypeConverter
    {
        /// <summary>
        /// Only hex strings and named static fields are understood here, whereas Xamarin.Forms also
        /// parses rgb(), rgba(), hsl() and hsla() forms, so those throw InvalidOperationException
        /// in this stub.
        /// </summary>
        public override object ConvertFromInvariantString(string value)
        {
            var s = (value ?? "").Trim();
            if (s.StartsWith("#"))
            {
                return Color.FromHex(s);
            }
            if (s.StartsWith("Color.", StringComparison.Ordinal))
            {
                s = s.Substring(6);
            }
            if (s.Equals("Default", StringComparison.OrdinalIgnoreCase))
            {
                return Color.Default;
            }
            var f = typeof(Color).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return f != null ? f.GetValue(null) : throw new InvalidOperationException($"Cannot convert \"{value}\" into Color");
        }
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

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

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);

        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);

        public override bool Equals(object obj) => obj is Thickness t && t.Left == Left && t.Top == Top && t.Right == Right && t.Bottom == Bottom;

        public override int GetHashCode() => (Left, Top, Right, Bottom).GetHashCode();
    }

    public sealed class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var p = Parse.Doubles(value);
            switch (p.Length)
            {
                case 1: return new Thickness(p[0]);
                case 2: return new Thickness(p[0], p[1]);
                case 4: return new Thickness(p[0], p[1], p[2], p[3]);
                default: throw new InvalidOperationException($"Cannot convert \"{value}\" into Thickness");
            }
        }
    }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength
    {
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        /// <summary>
        /// Negative or NaN values are stored as given here, whereas Xamarin.Forms throws
        /// ArgumentException for them.
        /// </summary>
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        public override string ToString() => IsAuto ? "auto" : IsStar ? Value.ToString(CultureInfo.InvariantCulture) + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var s = (value ?? "").Trim();
            if (s.Equals("auto", StringComparison.OrdinalIgnoreCase))
            {
                return GridLength.Auto;
            }
            if (s.EndsWith("*"))
            {
                s = s.TrimEnd('*').Trim();
                return new GridLength(s.Length == 0 ? 1 : Parse.Double(s), GridUnitType.Star);
            }
            return new GridLength(Parse.Double(s));
        }
    }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
    }

    public sealed class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var s = (value ?? "").Trim();
            s = s.StartsWith("LayoutOptions.") ? s.Substring(14) : s;
            var f = typeof(LayoutOptions).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return f != null ? f.GetValue(null) : throw new InvalidOperationException($"Cannot convert \"{value}\" into LayoutOptions");
        }
    }

    public sealed class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
            {
                return d;
            }
            var s = (value ?? "").Trim();
            s = s.StartsWith("NamedSize.") ? s.Substring(10) : s;
            return Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), s, true), typeof(Label));
        }
    }

    public struct Rectangle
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
    }

    // Only the type of RotateTo's easing argument: animations finish at once.
    public class Easing
    {
    }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public class Keyboard
    {
        readonly string _name;

        Keyboard(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Only three keyboards exist in this stub, unlike Xamarin.Forms, which also has Chat,
        /// Email, Plain, Telephone and Text, so those names make the converter throw
        /// InvalidOperationException here.
        /// </summary>
        public static Keyboard Default { get; } = new Keyboard(nameof(Default));
        public static Keyboard Numeric { get; } = new Keyboard(nameof(Numeric));
        public static Keyboard Url { get; } = new Keyboard(nameof(Url));

        public override string ToString() => _name;
    }

    public sealed class KeyboardTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var s = (value ?? "").Trim();
            s = s.StartsWith("Keyboard.") ? s.Substring(9) : s;
            var p = typeof(Keyboard).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return p != null ? p.GetValue(null) : throw new InvalidOperationException($"Cannot convert \"{value}\" into Keyboard");
        }
    }

    [TypeConverter(typeof(BrushTypeConverter))]
    public abstract class Brush : Element
    {
    }

    public class SolidColorBrush : Brush
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SolidColorBrush), Color.Default);

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }

    public sealed class BrushTypeConverter : TypeConverter
    {
        /// <summary>
        /// Every string becomes a solid brush through the color converter here, whereas
        /// Xamarin.Forms also parses CSS-style linear and radial gradient strings into gradient
        /// brushes.
        /// </summary>
        public override object ConvertFromInvariantString(string value) => new SolidColorBrush((Color)new ColorTypeConverter().ConvertFromInvariantString(value));
    }

    static class Parse
    {
        public static double Double(string s) => double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

        public static double[] Doubles(string s) => (s ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Double).ToArray();
    }

    // String, enum, IConvertible, TypeConverter and implicit-operator conversion used by bindings, setters and SetValue.
    static class Conv
    {
        public static bool TryConvert(ref object value, Type type)
        {
            if (type == null || type == typeof(object))
            {
                return true;
            }
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
            {
                return !type.IsValueType || t != type;
            }
            if (t.IsInstanceOfType(value))
            {
                return true;
            }
            try
            {
                var vt = value.GetType();
                if (value is string s)
                {
                    var ca = (TypeConverterAttribute)Attribute.GetCustomAttribute(t, typeof(TypeConverterAttribute));
                    if (ca != null)
                    {
                        value = ((TypeConverter)Activator.CreateInstance(Type.GetType(ca.ConverterTypeName, true))).ConvertFromInvariantString(s);
                        return true;
                    }
                    if (t.IsEnum)
                    {
                        value = Enum.Parse(t, s.Substring(s.LastIndexOf('.') + 1), true);
                        return true;
                    }
                    if (t == typeof(double) && !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    {
                        value = new FontSizeConverter().ConvertFromInvariantString(s);
                        return true;
                    }
                    if (t == typeof(Type))
                    {
                        value = Type.GetType(s, true);
                        return true;
                    }
                }
                var op = vt.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == t && m.GetParameters()[0].ParameterType.IsAssignableFrom(vt));
                if (op != null)
                {
                    value = op.Invoke(null, new[] { value });
                    return true;
                }
                if (t.IsEnum)
                {
                    value = Enum.ToObject(t, value);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                {
                    value = System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
                    return true;
                }
                if (t == typeof(string))
                {
                    value = value.ToString();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static object Default(Type t) => t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;
    }
}
