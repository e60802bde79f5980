/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
namespace ZenroTix.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        
        public SettingsPage()
        {
            // Creates the controls declared in XAML, so it must run before they are used.
            this.InitializeComponent();
        }
    }
}
