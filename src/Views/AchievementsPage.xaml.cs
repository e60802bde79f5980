/*
 * Code-behind for a XAML content page whose constructor only loads its build-time-compiled markup.
 */
using ZenroTix.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AchievementsPage : ContentPage
    {
        public AchievementsPage()
        {
            // Creates the controls declared in the XAML; they don't exist before this call.
            InitializeComponent();
        }
    }
}
