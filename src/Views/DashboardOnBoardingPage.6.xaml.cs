using Xamarin.Forms;

namespace ZenroTix.Views
{
    public partial class DashboardOnBoardingPage : ContentPage
    {
        /// <summary>
        /// Returns object so callers can hand it straight to templated content.
        /// </summary>
        private object LoadAllSetTemplate()
        {
            Label label = new Label();
            label.Text = "You're all set!";
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.VerticalTextAlignment = TextAlignment.Center;
            // Medium resolves to a per-platform point size at runtime, so the text scales with
            // each device's platform conventions.
            label.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            return label;
        }
    }
}
