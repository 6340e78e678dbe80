using System.Globalization;
using System.Text.RegularExpressions;

namespace TorbeMex.Components;

/// <summary>
/// The output format of a <see cref="BbColorPicker"/>.
/// </summary>
public enum ColorFormat
{
    /// <summary>#RRGGBB, or #RRGGBBAA with alpha.</summary>
    Hex,
    /// <summary>rgb(r, g, b), or rgba(r, g, b, a) with alpha.</summary>
    RGB,
    /// <summary>hsl(h, s%, l%), or hsla(h, s%, l%, a) with alpha.</summary>
    HSL,
}

/// <summary>
/// Conversions between hex, RGB, HSV and HSL colours. Channels are 0..255, hue is in degrees 0..360,
/// saturation, value and lightness are fractions 0..1.
/// </summary>
public static partial class ColorUtils
{
    [GeneratedRegex("^#([0-9a-fA-F]{6}|[0-9a-fA-F]{8})$")]
    private static partial Regex HexPattern();

    /// <summary>
    /// Whether the text is a hex colour as <see cref="ColorFormat.Hex"/> writes it: '#' and 6 hex
    /// digits, or 8 with the alpha last.
    /// </summary>
    public static bool IsValidHex(string hex) => hex is not null && HexPattern().IsMatch(hex);

    /// <summary>
    /// Reads a hex colour checked by <see cref="IsValidHex"/>; alpha is null when the text has none.
    /// </summary>
    public static (int r, int g, int b, int? a) ParseHex(string hex)
    {
        var digits = hex[1..];
        int Channel(int i) => Convert.ToInt32(digits.Substring(i * 2, 2), 16);
        return (Channel(0), Channel(1), Channel(2), digits.Length == 8 ? Channel(3) : null);
    }

    /// <summary>
    /// Converts RGB to hue, saturation and value.
    /// </summary>
    public static (double h, double s, double v) RgbToHsv(int r, int g, int b)
    {
        double rf = r / 255.0, gf = g / 255.0, bf = b / 255.0;
        var max = Math.Max(rf, Math.Max(gf, bf));
        var delta = max - Math.Min(rf, Math.Min(gf, bf));
        var h = delta == 0 ? 0
            : max == rf ? 60 * ((gf - bf) / delta % 6)
            : max == gf ? 60 * ((bf - rf) / delta + 2)
            : 60 * ((rf - gf) / delta + 4);
        return (h < 0 ? h + 360 : h, max == 0 ? 0 : delta / max, max);
    }

    /// <summary>
    /// Converts hue, saturation and value to RGB.
    /// </summary>
    public static (int r, int g, int b) HsvToRgb(double h, double s, double v)
    {
        double F(int n)
        {
            var k = (n + h / 60) % 6;
            return v - v * s * Math.Max(0, Math.Min(k, Math.Min(4 - k, 1)));
        }
        int Byte(double x) => (int)Math.Round(x * 255);
        return (Byte(F(5)), Byte(F(3)), Byte(F(1)));
    }

    /// <summary>
    /// Formats #RRGGBB, with an alpha byte appended when given.
    /// </summary>
    public static string ToHex(int r, int g, int b, int? alpha = null) =>
        $"#{r:X2}{g:X2}{b:X2}{(alpha.HasValue ? alpha.Value.ToString("X2") : "")}";

    /// <summary>
    /// Formats rgb(r, g, b), or rgba(r, g, b, a) with alpha 0..255 written as a fraction.
    /// </summary>
    public static string ToRgbString(int r, int g, int b, int? alpha) =>
        alpha.HasValue ? $"rgba({r}, {g}, {b}, {Fraction(alpha.Value)})" : $"rgb({r}, {g}, {b})";

    /// <summary>
    /// Formats hsl(h, s%, l%), or hsla(h, s%, l%, a) with alpha 0..255 written as a fraction.
    /// </summary>
    public static string ToHslString(double h, double s, double l, int? alpha)
    {
        var hsl = $"{Math.Round(h)}, {Math.Round(s * 100)}%, {Math.Round(l * 100)}%";
        return alpha.HasValue ? $"hsla({hsl}, {Fraction(alpha.Value)})" : $"hsl({hsl})";
    }

    private static string Fraction(int alpha) => Math.Round(alpha / 255.0, 2).ToString(CultureInfo.InvariantCulture);
}
