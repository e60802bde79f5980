// Stand-in for the Prism.Forms package and its popup plugin (not served here): navigation by page
// name. As in Prism, a failed navigation does not throw to the caller; it is logged and kept in
// Errors.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public class PageNavigationService : INavigationService
    {
        readonly Container _container;

        public PageNavigationService(Container container)
        {
            _container = container;
        }

        /// <summary>
        /// Every navigation that failed, for whoever looks at the phone's log.
        /// </summary>
        public static ConcurrentQueue<Exception> Errors { get; } = new ConcurrentQueue<Exception>();

        /// <summary>
        /// The page whose view model this service belongs to; null for the application's.
        /// </summary>
        public Page Page { get; set; }

        static Page MainPage => Application.Current.MainPage;

        /// <summary>
        /// Pushes in this stub ignore animated and always use the platform's default animation,
        /// unlike Prism, which passes animated on to each page and popup push.
        /// </summary>
        public async Task NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                var segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (name.StartsWith("/") || MainPage == null)
                    await NavigateFromRoot(segments, parameters, useModalNavigation);
                else
                    await NavigateFrom(Page ?? PageUtilities.GetCurrentPage(MainPage), segments, parameters, useModalNavigation);
            }
            catch (Exception ex)
            {
                Errors.Enqueue(ex);
                Console.WriteLine($"[prism] navigation to {name} failed: {ex}");
            }
        }

        async Task NavigateFromRoot(string[] segments, INavigationParameters parameters, bool? useModalNavigation)
        {
            var fromPage = MainPage == null ? null : PageUtilities.GetCurrentPage(MainPage);
            var oldPages = MainPage == null ? new Page[0] : MainPage.Navigation.ModalStack.Reverse().Concat(new[] { MainPage }).ToArray();

            var segmentParameters = SegmentParameters(segments[0], parameters);
            var page = CreatePage(segments[0]);
            PageUtilities.OnInitialized(page, segmentParameters);
            Application.Current.MainPage = page;
            if (fromPage != null)
                PageUtilities.OnNavigatedFrom(fromPage, segmentParameters);
            OnNavigatedTo(page, segmentParameters);

            foreach (var oldPage in oldPages)
                PageUtilities.DestroyPage(oldPage);

            await NavigateFrom(page, segments.Skip(1).ToArray(), parameters, useModalNavigation);
        }

        /// <summary>
        /// Each segment's page is pushed from the one before: onto it when it is a NavigationPage,
        /// onto its NavigationPage when it has one, else modally; popups go on the popup stack.
        /// </summary>
        async Task NavigateFrom(Page fromPage, string[] segments, INavigationParameters parameters, bool? useModalNavigation)
        {
            foreach (var segment in segments)
            {
                var segmentParameters = SegmentParameters(segment, parameters);
                var page = CreatePage(segment);
                var leftPage = PageUtilities.GetLeaf(fromPage);
                PageUtilities.OnInitialized(page, segmentParameters);

                if (page is PopupPage popup)
                {
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                else
                {
                    var pushFrom = fromPage is PopupPage ? PageUtilities.GetCurrentPage(MainPage) : fromPage;
                    if (pushFrom is NavigationPage navigationPage)
                        await navigationPage.PushAsync(page);
                    else if (useModalNavigation ?? (page is NavigationPage || !(pushFrom.Parent is NavigationPage)))
                        await pushFrom.Navigation.PushModalAsync(page);
                    else
                        await pushFrom.Navigation.PushAsync(page);
                }

                PageUtilities.OnNavigatedFrom(leftPage, segmentParameters);
                OnNavigatedTo(page, segmentParameters);
                fromPage = page;
            }
        }

        public async Task GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true)
        {
            try
            {
                var segmentParameters = SegmentParameters(null, parameters);
                var popups = PopupNavigation.Instance.PopupStack;
                if (popups.Count > 0)
                {
                    var popup = popups[popups.Count - 1];
                    await PopupNavigation.Instance.PopAsync(animated);
                    PageUtilities.OnNavigatedFrom(popup, segmentParameters);
                    PageUtilities.OnNavigatedTo(PageUtilities.GetTopPage(MainPage), segmentParameters);
                    PageUtilities.DestroyPage(popup);
                    return;
                }

                var page = Page == null || Page is PopupPage ? PageUtilities.GetCurrentPage(MainPage) : Page;
                var navigationPage = page.Parent as NavigationPage;
                var useModal = useModalNavigation
                    ?? (navigationPage == null || (navigationPage.CurrentPage == navigationPage.RootPage && navigationPage != MainPage));

                var poppedPage = useModal
                    ? await page.Navigation.PopModalAsync(animated)
                    : await page.Navigation.PopAsync(animated);
                if (poppedPage == null)
                    throw new InvalidOperationException("There is no page to go back from.");

                PageUtilities.OnNavigatedFrom(page, segmentParameters);
                PageUtilities.OnNavigatedTo(PageUtilities.GetTopPage(MainPage), segmentParameters);
                PageUtilities.DestroyPage(poppedPage);
            }
            catch (Exception ex)
            {
                Errors.Enqueue(ex);
                Console.WriteLine($"[prism] going back failed: {ex}");
            }
        }

        public async Task GoBackToRootAsync(INavigationParameters parameters = null)
        {
            try
            {
                var segmentParameters = SegmentParameters(null, parameters);
                var page = Page ?? PageUtilities.GetCurrentPage(MainPage);
                var pagesToDestroy = page.Navigation.NavigationStack.Skip(1).Reverse().ToList();
                await page.Navigation.PopToRootAsync();
                foreach (var destroyPage in pagesToDestroy)
                {
                    PageUtilities.OnNavigatedFrom(destroyPage, segmentParameters);
                    PageUtilities.DestroyPage(destroyPage);
                }
                PageUtilities.OnNavigatedTo(PageUtilities.GetCurrentPage(MainPage), segmentParameters);
            }
            catch (Exception ex)
            {
                Errors.Enqueue(ex);
                Console.WriteLine($"[prism] going back to the root failed: {ex}");
            }
        }

        /// <summary>
        /// A new parameters object per navigation: the segment's query, then the given parameters.
        /// The page left and the page shown get the same object.
        /// </summary>
        static INavigationParameters SegmentParameters(string segment, INavigationParameters parameters)
        {
            var query = segment?.Contains("?") == true ? segment.Substring(segment.IndexOf('?') + 1) : string.Empty;
            var segmentParameters = new NavigationParameters(query);
            foreach (var entry in parameters ?? new NavigationParameters())
                segmentParameters.Add(entry.Key, entry.Value);
            return segmentParameters;
        }

        Page CreatePage(string segment)
        {
            var name = segment.Split('?')[0];
            if (!_container.Pages.TryGetValue(name, out var viewType))
                throw new InvalidOperationException($"No page is registered for navigation as {name}.");

            var page = (Page)_container.Resolve(viewType, new PageNavigationService(_container));
            PageUtilities.ConfigurePage(page, _container);
            return page;
        }

        /// <summary>
        /// A TabbedPage's selected child hears of the navigation too.
        /// </summary>
        static void OnNavigatedTo(Page page, INavigationParameters parameters)
        {
            PageUtilities.OnNavigatedTo(page, parameters);
            if (page is TabbedPage tabbedPage && tabbedPage.CurrentPage != null)
                PageUtilities.OnNavigatedTo(tabbedPage.CurrentPage, parameters);
        }
    }
}
