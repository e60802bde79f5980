using ZenroTix.Controls;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ContentPage = Xamarin.Forms.ContentPage;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainDashboardPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Through IDestructible, Prism releases this page when navigation destroys it, after
        /// listeners set here.
        /// </summary>
        public MainDashboardPage()
        {
            Setlisteners();            
        }
        
    }
}
