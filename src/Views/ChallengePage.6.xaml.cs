using ZenroTix.Models;
using ZenroTix.ViewModels;
using Prism.Behaviors;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChallengePage : ContentPage, IDestructible
    {
    }
}
