/*
 * Popup page that focuses its promo code entry each time it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromoCodePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PromoCodePopup() : base()
        {
            // Creates PromoCodeEntry, which OnAppearing focuses.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            PromoCodeEntry.Focus();
        }
    }
}
