using ZenroTix.Services.Auth;
using Plugin.FirebaseAnalytics;
using Prism.Navigation;
using System.Buffers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    public partial class CreateAccountPage : ContentPage
    {
    }
}
