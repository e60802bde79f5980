// Stand-in for the Prism.Forms package (not served here): the navigation service the view models
// get, and the interfaces a page or view model implements to hear about navigation.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        /// <summary>
        /// name is a page name, a path such as "NavigationPage/X" or "A?key=value/B", or an
        /// absolute path "/X" that replaces the app's pages. Without useModalNavigation, a page
        /// inside a NavigationPage is pushed onto it and any other is shown modally.
        /// </summary>
        Task NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);

        /// <summary>
        /// Closes the popup on top, if any, else the page: popped from its NavigationPage, or
        /// closed as a modal when it is the root of one or when useModalNavigation says so.
        /// </summary>
        Task GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);

        Task GoBackToRootAsync(INavigationParameters parameters = null);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public static class PopupNavigationExtensions
    {
        /// <summary>
        /// Closes every popup, each as GoBackAsync would, so the page under them gets the
        /// parameters.
        /// </summary>
        public static async Task ClearPopupStackAsync(this INavigationService navigationService, INavigationParameters parameters = null)
        {
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                await navigationService.GoBackAsync(parameters);
        }
    }
}
