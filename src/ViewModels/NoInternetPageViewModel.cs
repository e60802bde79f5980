/*
 * Page view model for the no-connection page. Its command goes back only when Xamarin.Essentials
 * reports Internet access and otherwise does nothing. It does not derive from BaseViewModel, so it
 * holds its own navigation service.
 */
using Prism.Commands;
using Prism.Navigation;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ZenroTix.ViewModels
{
    public class NoInternetPageViewModel
    {
        private readonly INavigationService _navigationService;
        public DelegateCommand CheckInternetCommand => new DelegateCommand(async () => await ExecuteCheckInternetCommand());

        public NoInternetPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private async Task ExecuteCheckInternetCommand()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                await _navigationService.GoBackAsync(null, true, true);
            }
        }
    }
}
