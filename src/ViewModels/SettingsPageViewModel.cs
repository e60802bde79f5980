using Prism.Commands;
using Prism.Navigation;

namespace ZenroTix.ViewModels
{
    /// <summary>
    /// The settings tab: each entry opens its page by name.
    /// </summary>
    public class SettingsPageViewModel : BaseViewModel
    {
        public DelegateCommand<string> NavigateToPageCommand => new DelegateCommand<string>(ExecuteNavigateToPageCommand).ObservesCanExecute(() => CanNavigate);

        public SettingsPageViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        /// <summary>
        /// The first name is edited in a popup; the other pages open modally, GenderPage to change
        /// the user's own gender.
        /// </summary>
        private async void ExecuteNavigateToPageCommand(string pageName)
        {
            CanNavigate = false;

            switch (pageName)
            {
                case "EditFirstName":
                    await _navigationService.NavigateAsync(pageName);
                    break;
                case "GenderPage":
                    await _navigationService.NavigateAsync($"NavigationPage/{pageName}", new NavigationParameters { { "IsModifyingGender", true } }, true);
                    break;
                default:
                    await _navigationService.NavigateAsync($"NavigationPage/{pageName}", null, true);
                    break;
            }

            CanNavigate = true;
        }
    }
}
