using Xamarin.Forms;

namespace ZenroTix
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The colour as ARGB, one byte each.
        /// </summary>
        public static int ToInt(this Color color)
        {
            return ((int)(color.A * 255) << 24) | ((int)(color.R * 255) << 16) | ((int)(color.G * 255) << 8) | (int)(color.B * 255);
        }

        /// <summary>
        /// The colour as #AARRGGBB.
        /// </summary>
        public static string ToHexString(this Color color)
        {
            return color.ToHex();
        }
    }
}
