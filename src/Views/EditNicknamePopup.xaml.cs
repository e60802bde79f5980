/*
 * Code-behind for a Rg.Plugins.Popup popup page whose layout is declared in XAML compiled at build
 * time.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class EditNicknamePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public EditNicknamePopup ()
        {
            // Builds the XAML-declared controls, so named elements can only be used after this
            // call.
            InitializeComponent ();
        }
    }
}
