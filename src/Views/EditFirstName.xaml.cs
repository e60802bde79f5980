/*
 * A popup page that moves keyboard focus to its first-name entry each time it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFirstName : PopupPage
    {
        public EditFirstName()
        {
            // Builds the controls declared in XAML, including FirstNameEntry, which OnAppearing
            // then focuses.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            FirstNameEntry.Focus();
        }
    }
}
