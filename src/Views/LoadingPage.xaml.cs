using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    /// <summary>
    /// Covers the page while it waits for data.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public LoadingPage()
        {
            InitializeComponent();
        }
    }
}
