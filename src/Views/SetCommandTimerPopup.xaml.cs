/*
 * Defines a popup page whose constructor only builds its compiled XAML layout.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// ReSharper disable once CheckNamespace
namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetCommandTimerPopup : PopupPage
    {
        public SetCommandTimerPopup()
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}
