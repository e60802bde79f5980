namespace ZenroTix.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SettingsPage : global::Xamarin.Forms.ContentPage
    {
        
        public SettingsPage()
        {
            // Builds the layout from the compiled XAML; named elements stay null until this runs.
            this.InitializeComponent();
        }
    }
}
