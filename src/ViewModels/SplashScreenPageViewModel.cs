using Prism.Navigation;
using ZenroTix.Services;

namespace ZenroTix.ViewModels
{
    /// <summary>
    /// Waits for the session to be known, then opens the main tabs for a signed-in user and the
    /// onboarding for anyone else.
    /// </summary>
    public class SplashScreenPageViewModel : BaseViewModel
    {
        private readonly IFirebaseService _firebaseService;

        public SplashScreenPageViewModel(INavigationService navigationService, IFirebaseService firebaseService) : base(navigationService)
        {
            _firebaseService = firebaseService;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            await _firebaseService.Initialize();
            await _navigationService.NavigateAsync(_firebaseService.IsLoggedIn.Value ? "/CustomTabbedPage" : "/DashboardOnBoardingPage");
        }
    }
}
