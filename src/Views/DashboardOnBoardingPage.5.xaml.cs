using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardOnBoardingPage : ContentPage
    {
		
    }
}
