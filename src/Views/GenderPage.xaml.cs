/*
 * Only loads the compiled XAML; settings opens it modally with IsModifyingGender true.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenderPage : ContentPage
    {
        public GenderPage()
        {
            InitializeComponent();
        }
    }
}
