using Xamarin.Forms;

namespace ZenroTix.Views
{
    /// <summary>
    /// A container drawn on the app's brand gradient (the BrandLinearGradient resource).
    /// </summary>
    public class GradientView : ContentView
    {
        public GradientView()
        {
            SetDynamicResource(BackgroundProperty, "BrandLinearGradient");
        }
    }
}
