using Xamarin.Forms;

namespace ZenroTix.Controls
{
    /// <summary>
    /// The fade the FadeTo controls run: the view starts transparent and fades to fully opaque.
    /// </summary>
    internal static class FadeIn
    {
        private const uint Length = 250;

        public static void Start(VisualElement view)
        {
            view.Opacity = 0;
            view.FadeTo(1, Length);
        }
    }
}
