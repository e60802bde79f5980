/*
 * A Rg.Plugins.Popup page whose content comes entirely from its compiled XAML markup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradePopup : PopupPage
    {
        public UpgradePopup()
        {
            // Builds the controls declared in the XAML; without this call the popup would show
            // nothing.
            this.InitializeComponent();
        }
    }
}
