// Stand-in for the Prism.Forms package (not served here): the application base that sets up the
// container, lets the app register its types and pages, and starts it.
using Prism.AppModel;
using Prism.Common;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplication : Application
    {
        protected PrismApplication()
        {
            var container = new Container();
            Container = container;
            container.Register<INavigationService, PageNavigationService>();
            container.RegisterInstance(container);
            RegisterTypes(container);
            NavigationService = new PageNavigationService(container);
            OnInitialized();
        }

        public IContainerProvider Container { get; }

        /// <summary>
        /// The application's own navigation: relative to the page in view.
        /// </summary>
        protected INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnSleep()
        {
            PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(MainPage), a => a.OnSleep());
        }

        protected override void OnResume()
        {
            PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(MainPage), a => a.OnResume());
        }
    }
}
