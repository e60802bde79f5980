// Stand-in for the phone's screen: it keeps the modal pages over the main page and tells each page
// when it comes into view and when it leaves it (Appearing / Disappearing), as a phone's platform
// does, and shows the alerts of the pages in view. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DeviceHost
{
    public class Screen : INavigation
    {
        readonly Application _application;
        readonly List<Page> _modalStack = new List<Page>();
        readonly HashSet<Page> _watched = new HashSet<Page>();
        List<Page> _visible = new List<Page>();

        public Screen(Application application)
        {
            _application = application;
            application.NavigationProxy.Inner = this;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    _modalStack.Clear();
                    Refresh();
                }
            };
            Refresh();
        }

        /// <summary>
        /// The pages in view, outermost first: the top modal or the main page, then the current
        /// page of each NavigationPage or TabbedPage.
        /// </summary>
        public IReadOnlyList<Page> Visible => _visible;

        public IReadOnlyList<Page> ModalStack => _modalStack.ToList();

        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            _modalStack.Add(page);
            Refresh();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            if (_modalStack.Count == 0)
                throw new InvalidOperationException("There is no modal page to pop.");

            var page = _modalStack[_modalStack.Count - 1];
            _modalStack.RemoveAt(_modalStack.Count - 1);
            Refresh();
            return Task.FromResult(page);
        }

        public void Refresh()
        {
            var visible = new List<Page>();
            var page = _modalStack.LastOrDefault() ?? _application.MainPage;
            while (page != null)
            {
                visible.Add(page);
                Watch(page);
                page = (page as IPageContainer<Page>)?.CurrentPage;
            }

            foreach (var left in _visible.AsEnumerable().Reverse().Where(p => !visible.Contains(p)))
                left.SendDisappearing();
            var previous = _visible;
            _visible = visible;
            foreach (var shown in visible.Where(p => !previous.Contains(p)))
            {
                // Nothing renders here, so this is set on appearing; on Android, setting a page's
                // renderer sets it.
                shown.IsPlatformEnabled = true;
                shown.SendAppearing();
            }
        }

        void Watch(Page page)
        {
            if (!_watched.Add(page))
                return;

            if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed += (sender, e) => Refresh();
                navigationPage.Popped += (sender, e) => Refresh();
                navigationPage.PoppedToRoot += (sender, e) => Refresh();
            }
            else if (page is TabbedPage tabbedPage)
            {
                tabbedPage.CurrentPageChanged += (sender, e) => Refresh();
            }
        }

        public Task PushAsync(Page page) => throw NotInNavigationPage();

        public Task PushAsync(Page page, bool animated) => throw NotInNavigationPage();

        public Task<Page> PopAsync() => throw NotInNavigationPage();

        public Task<Page> PopAsync(bool animated) => throw NotInNavigationPage();

        public Task PopToRootAsync() => throw NotInNavigationPage();

        public Task PopToRootAsync(bool animated) => throw NotInNavigationPage();

        public void InsertPageBefore(Page page, Page before) => throw NotInNavigationPage();

        public void RemovePage(Page page) => throw NotInNavigationPage();

        static Exception NotInNavigationPage() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
    }
}
