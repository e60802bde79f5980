// Stand-in for the Rg.Plugins.Popup package (not served here): a popup is a ContentPage shown over
// the app's pages; with no renderer, its animation is only a setting.
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        public IPopupAnimation Animation { get; set; }
    }
}
