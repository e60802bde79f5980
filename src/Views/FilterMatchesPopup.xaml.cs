/*
 * A popup page whose content is defined entirely in its compiled XAML markup.
 */
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterMatchesPopup : PopupPage
    {
        public FilterMatchesPopup() 
        {
            // Builds the page's elements from that XAML, so named elements can be used only after
            // this call.
            InitializeComponent();
        }
    }
}
