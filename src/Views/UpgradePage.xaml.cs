using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    /// <summary>
    /// The upgrade offer as a page of its own, with the promo code; UpgradePopup offers it over the
    /// dashboard.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradePage : ContentPage
    {
        public UpgradePage()
        {
            InitializeComponent();
        }
    }
}
