// Stand-in for the Prism.Forms package (not served here): what Prism does to a page and its view
// model as they are made, shown, left and removed.
using System;
using System.Linq;
using System.Reflection;
using Prism.AppModel;
using Prism.Ioc;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Common
{
    public static class PageUtilities
    {
        /// <summary>
        /// Runs the action on the page and on its view model, for each that implements T.
        /// </summary>
        public static void InvokeViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
                action(viewAsT);
            if (view is BindableObject bindable && bindable.BindingContext is T viewModelAsT && !ReferenceEquals(viewModelAsT, view))
                action(viewModelAsT);
        }

        /// <summary>
        /// The page in view under the popups: the top modal or the main page, and within it the
        /// current page of each NavigationPage or TabbedPage.
        /// </summary>
        public static Page GetCurrentPage(Page mainPage)
        {
            var page = mainPage?.Navigation.ModalStack.LastOrDefault() ?? mainPage;
            return GetLeaf(page);
        }

        public static Page GetLeaf(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }

        /// <summary>
        /// The page in view: the top popup, else the page under the popups.
        /// </summary>
        public static Page GetTopPage(Page mainPage)
        {
            return (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? GetCurrentPage(mainPage);
        }

        /// <summary>
        /// Gives a new page its view model, made through the container with a navigation service of
        /// its own, and hooks the page's lifecycle; a TabbedPage's children too.
        /// </summary>
        internal static void ConfigurePage(Page page, Container container)
        {
            if (page.BindingContext == null && !(page is NavigationPage) && !(page is TabbedPage))
            {
                var viewModelType = container.FindViewModel(page.GetType());
                if (viewModelType != null)
                    page.BindingContext = container.Resolve(viewModelType, new PageNavigationService(container) { Page = page });
            }

            page.Appearing += (sender, e) => InvokeViewAndViewModelAction<IPageLifecycleAware>(page, a => a.OnAppearing());
            page.Disappearing += (sender, e) => InvokeViewAndViewModelAction<IPageLifecycleAware>(page, a => a.OnDisappearing());

            if (page is TabbedPage tabbedPage)
            {
                foreach (var child in tabbedPage.Children)
                    ConfigurePage(child, container);

                var activePage = tabbedPage.CurrentPage;
                SetIsActive(activePage, true);
                tabbedPage.CurrentPageChanged += (sender, e) =>
                {
                    SetIsActive(activePage, false);
                    activePage = tabbedPage.CurrentPage;
                    SetIsActive(activePage, true);
                };
            }
        }

        static void SetIsActive(Page page, bool isActive)
        {
            InvokeViewAndViewModelAction<IActiveAware>(page, a => a.IsActive = isActive);
        }

        /// <summary>
        /// Fills the view model's public properties from the parameters of the same names, then
        /// calls IInitialize.
        /// </summary>
        internal static void OnInitialized(Page page, INavigationParameters parameters)
        {
            InvokeViewAndViewModelAction<IAutoInitialize>(page, target =>
            {
                foreach (var property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
                {
                    var entry = parameters.FirstOrDefault(p => string.Equals(p.Key, property.Name, StringComparison.OrdinalIgnoreCase));
                    if (entry.Key != null)
                        property.SetValue(target, Convert(entry.Value, property.PropertyType));
                    else if (property.GetCustomAttribute<AutoInitializeAttribute>()?.IsRequired == true)
                        throw new ArgumentNullException(property.Name, $"The parameter {property.Name} is required.");
                }
            });
            InvokeViewAndViewModelAction<IInitialize>(page, i => i.Initialize(parameters));
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            var targetType = Nullable.GetUnderlyingType(type) ?? type;
            return targetType.IsEnum ? Enum.Parse(targetType, value.ToString()) : System.Convert.ChangeType(value, targetType);
        }

        public static void OnNavigatedFrom(Page page, INavigationParameters parameters)
        {
            InvokeViewAndViewModelAction<INavigatedAware>(page, a => a.OnNavigatedFrom(parameters));
        }

        public static void OnNavigatedTo(Page page, INavigationParameters parameters)
        {
            InvokeViewAndViewModelAction<INavigatedAware>(page, a => a.OnNavigatedTo(parameters));
        }

        /// <summary>
        /// A removed page and the pages it holds are destroyed, and lose their view models.
        /// </summary>
        public static void DestroyPage(Page page)
        {
            if (page is NavigationPage navigationPage)
            {
                foreach (var child in navigationPage.Navigation.NavigationStack.Reverse())
                    DestroyPage(child);
            }
            else if (page is TabbedPage tabbedPage)
            {
                foreach (var child in tabbedPage.Children.Reverse())
                    DestroyPage(child);
            }

            InvokeViewAndViewModelAction<IDestructible>(page, d => d.Destroy());
            page.BindingContext = null;
        }
    }
}
