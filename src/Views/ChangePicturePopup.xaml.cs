/*
 * Code-behind for a popup page whose content comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using ZenroTix.ViewModels;
using ZenroTix.Models;
using Rg.Plugins.Popup.Animations;
using ZenroTix.Services;
using Rg.Plugins.Popup.Enums;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePicturePopup : PopupPage
    {
        public ChangePicturePopup()
        {
            // Builds the XAML-defined content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
