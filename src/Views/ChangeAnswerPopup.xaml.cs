/*
 * Popup page whose constructor only builds its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeAnswerPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ChangeAnswerPopup()
        {
            // Named XAML elements stay null until this call.
            InitializeComponent();
        }
    }
}
