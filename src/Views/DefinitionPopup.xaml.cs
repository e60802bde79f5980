using Xamarin.Forms.Xaml;
using ZenroTix.ViewModels;

namespace ZenroTix.Views
{
    /// <summary>
    /// Shows what a word in a question means.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefinitionPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public DefinitionPopup(string definitionText)
        {
            InitializeComponent();
            BindingContext = new DefinitionPopupViewModel { DefinitionText = definitionText };
        }
    }
}
