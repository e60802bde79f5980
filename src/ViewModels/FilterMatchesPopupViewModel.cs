/*
 * Returns the user's choice of match filter to the previous page by going back with a "FilterBy"
 * parameter. The parameter holds one of five fixed strings: DoneIt, NotDoneIt, IncludedInGame,
 * NotIncludedInGame or Clear. Each command raises DidSelectFilter before navigating back, and
 * OnNavigatedFrom reads that flag to tell a chosen filter apart from any other way of leaving.
 * OnNavigatedTo takes the filter currently in use from "PreviousFilter" so the view can show it.
 */
using Prism.Commands;
using Prism.Navigation;

namespace ZenroTix.ViewModels
{
    public class FilterMatchesPopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts false and is set to true only by the five commands. It is never reset, so once
        /// one command has run it stays true for the lifetime of this instance.
        /// </summary>
        bool DidSelectFilter;
        private string _currentFilter;

        /// <summary>
        /// Every command property is expression-bodied, so each read builds a new DelegateCommand
        /// around the same handler.
        /// </summary>
        public DelegateCommand FilterByDoneItCommand => new DelegateCommand(ExecuteFilterByDoneItCommand);

        public DelegateCommand FilterByNotDoneItCommand => new DelegateCommand(ExecuteFilterByNotDoneItCommand);

        public DelegateCommand FilterByIncludedInGameCommand => new DelegateCommand(ExecuteFilterByIncludedInGameCommand);

        public DelegateCommand FilterByNotIncludedInGameCommand => new DelegateCommand(ExecuteFilterByNotIncludedInGameCommand);

        public DelegateCommand ClearFilterCommand => new DelegateCommand(ExecuteClearFilterCommand);

        public string CurrentFilter
        {
            get => _currentFilter;
            set => SetProperty(ref _currentFilter, value);
        }

        public FilterMatchesPopupViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        async void ExecuteFilterByDoneItCommand()
        {
            // This must be set before GoBackAsync, because OnNavigatedFrom is called as part of
            // that navigation and must see the flag in order to leave out SkipRefresh.
            DidSelectFilter = true;

            var parameters = new NavigationParameters
            {
                { "FilterBy", "DoneIt" },
            };
            await _navigationService.GoBackAsync(parameters, false);
        }

        async void ExecuteFilterByNotDoneItCommand()
        {
            DidSelectFilter = true;

            var parameters = new NavigationParameters
            {
                { "FilterBy", "NotDoneIt" }
            };
            await _navigationService.GoBackAsync(parameters, false);
        }

        async void ExecuteFilterByIncludedInGameCommand()
        {
            DidSelectFilter = true;

            var parameters = new NavigationParameters
            {
                { "FilterBy", "IncludedInGame" }
            };
            await _navigationService.GoBackAsync(parameters, false);
        }

        async void ExecuteFilterByNotIncludedInGameCommand()
        {
            DidSelectFilter = true;

            var parameters = new NavigationParameters
            {
                { "FilterBy", "NotIncludedInGame" }
            };
            await _navigationService.GoBackAsync(parameters, false);
        }

        async void ExecuteClearFilterCommand()
        {
            DidSelectFilter = true;

            var parameters = new NavigationParameters
            {
                { "FilterBy", "Clear" }
            };
            await _navigationService.GoBackAsync(parameters, false);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // HACK
            // Prevents page from refreshing when using the back button to go back instead
            // of the "Back" button
            if (!DidSelectFilter)
            {
                // A key added to these parameters reaches the page being returned to. After a
                // command has run, that page receives only the FilterBy entry the command built.
                parameters.Add("SkipRefresh", true);
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Arriving without "PreviousFilter" leaves CurrentFilter as it was, which is null on a
            // new instance. A stored null value also becomes null through the ?. operator.
            if (parameters != null && parameters.ContainsKey("PreviousFilter"))
            {
                CurrentFilter = parameters["PreviousFilter"]?.ToString();
            }
        }

        public override void OnResume()
        {
        }
    }
}
