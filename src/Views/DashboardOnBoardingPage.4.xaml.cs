using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardOnBoardingPage : ContentPage
    {
        public DashboardOnBoardingPage()
        {
            // Builds the page's controls from the compiled XAML; referencing them before this
            // fails.
            InitializeComponent();
        }
    }
}
