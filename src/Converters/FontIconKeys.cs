using System.Globalization;

namespace ZenroTix.Converters
{
    /// <summary>
    /// Icon keys are a glyph's code in hex, e.g. "e902". e900 to e904 are the brand icons of the
    /// app's features and question categories, drawn in the BrandIcon style's font; any other key
    /// (e.g. "e920") is a glyph of the filled app icon font (style FontIconFill).
    /// </summary>
    internal static class FontIconKeys
    {
        public static bool TryGetCode(object key, out int code)
        {
            return int.TryParse(key as string, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code);
        }

        public static bool IsBrandIcon(object key)
        {
            return TryGetCode(key, out var code) && code >= 0xE900 && code <= 0xE904;
        }
    }
}
