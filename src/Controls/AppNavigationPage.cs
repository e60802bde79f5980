using Xamarin.Forms;

namespace ZenroTix.Controls
{
    /// <summary>
    /// Navigation page settings that Xamarin.Forms itself has no property for; the platform's
    /// renderer reads them.
    /// </summary>
    public static class AppNavigationPage
    {
        /// <summary>
        /// When true, the navigation bar is drawn without a background, so the page shows
        /// through it.
        /// </summary>
        public static readonly BindableProperty IsBarTransparentProperty =
            BindableProperty.CreateAttached("IsBarTransparent", typeof(bool), typeof(AppNavigationPage), false);

        public static bool GetIsBarTransparent(BindableObject view) => (bool)view.GetValue(IsBarTransparentProperty);

        public static void SetIsBarTransparent(BindableObject view, bool value) => view.SetValue(IsBarTransparentProperty, value);
    }
}
