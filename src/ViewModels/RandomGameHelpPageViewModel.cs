/*
 * A help page whose only behaviour is, on leaving, adding ViewedHelp = true to the navigation
 * parameters so the page navigated to can tell help was seen.
 */
using Prism.Commands;
using Prism.Navigation;

namespace ZenroTix.ViewModels
{
    public class RandomGameHelpPageViewModel : BaseViewModel
    {
        public RandomGameHelpPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            parameters.Add("ViewedHelp", true);
        }

        public override void OnResume()
        {
        }

        public override void Destroy()
        {
        }
    }
}
