using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class DashboardOnBoardingPage : ContentPage
	{
	}
}
