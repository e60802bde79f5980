/*
 * Caches the app's "AccentColor" resource in a static nullable field. The field is looked up in
 * Application.Current.Resources on first read, and again whenever it is empty or holds
 * default(Color). InvalidateCache clears the field so the next read fetches the resource again.
 */
using Xamarin.Forms;

namespace ZenroTix.Helpers
{
    public static partial class ColorCache
    {
        private static Color? _accentColor;

        public static Color AccentColor
        {
            get
            {
               if (!_accentColor.HasValue || _accentColor.Value == default)
                {
                    if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue("AccentColor", out var color) && color != null)
                    {
                        // A resource that is not a Color resolves to default(Color), and the next
                        // read treats that as a miss and looks the resource up again.
                        _accentColor = ResolveResourceColor(color);
                    }
                    else
                    {
                        _accentColor = null;
                    }
                }
                if (!_accentColor.HasValue)
                {
                    return default(Color);
                }
                return _accentColor.Value;
            }
        }

        public static void InvalidateCache()
        {
            _accentColor = null;
        }

        private static Color ResolveResourceColor(object resource)
        {
            if (resource is Color color)
            {
                return color;
            }

            return default(Color);
        }
    }

}
