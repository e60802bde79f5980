/*
 * Lists the answer categories for one partner and opens the matches page for a tapped category. On
 * an arrival while CategoryList is empty, it reads the categories through JsonHelper from
 * "categories". It then refreshes the current user's latest answers for the partner, and the
 * partner's own answers as well if the partner is connected, running these in parallel before
 * adding the categories. SelectedPartner must be set before the page is reached, because Refresh
 * reads its ID and IsConnected and it is forwarded with every category. While the
 * "AnswersRefreshed" preference is absent, local answers are deleted before the refresh.
 */
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services;
using Plugin.CloudFirestore;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ZenroTix.ViewModels
{
    public class ViewMatchesCategoryPageViewModel : BaseViewModel
    {
        private readonly IFirebaseService _firebaseService;
        private readonly IQuestionnaireService _questionnaireService;
        private readonly IFirestore _firestore;
        /// <summary>
        /// Created empty so that the Count check in OnNavigatedTo works on first arrival.
        /// </summary>
        private ObservableRangeCollection<Category> _categoryList = new ObservableRangeCollection<Category>();
        private Partner _selectedPartner;

        /// <summary>
        /// Disabled while CanNavigate is false. The handler clears it during navigation and
        /// restores it in finally.
        /// </summary>
        public DelegateCommand<Category> NavigateToViewMatchesByCategoryCommand => new DelegateCommand<Category>(ExecuteNavigateToViewMatchesByCategoryCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);

        public ObservableRangeCollection<Category> CategoryList
        {
            get => _categoryList;
            set => SetProperty(ref _categoryList, value);
        }

        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        public ViewMatchesCategoryPageViewModel(INavigationService navigationService, IFirebaseService firebaseService, IQuestionnaireService questionnaireService) : base(navigationService)
        {
            _firebaseService = firebaseService;
            _firestore = CrossCloudFirestore.Current.Instance;
            _questionnaireService = questionnaireService;
        }

        async void ExecuteCloseModalCommand()
        {
            CanNavigate = false;

            await _navigationService.GoBackAsync();

            CanNavigate = true;
        }

        async void ExecuteNavigateToViewMatchesByCategoryCommand(Category category)
        {
            try
            {
                CanNavigate = false;

                var parameters = new NavigationParameters
                {
                    { "Category", category },
                    { "SelectedPartner", SelectedPartner }
                };

                // Passes both the tapped category and the partner, because the matches page needs
                // both.
                await _navigationService.NavigateAsync("ViewMatchesPage", parameters, false);
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async Task Refresh()
        {
            try
            {
                // The preference is set only after the deletion succeeds. If
                // DeleteLocalAnswersAsync throws, the key stays absent and the deletion is tried
                // again on the next refresh.
                if (!Preferences.ContainsKey("AnswersRefreshed"))
                {
                    await _questionnaireService.DeleteLocalAnswersAsync();
                    Preferences.Set("AnswersRefreshed", true);
                }

                var categoryList = JsonHelper.Instance.Populate<List<Category>>("categories");

                // The current user's answers are always updated. The partner's answers are added
                // to the batch only when IsConnected is true, so the batch holds one or two tasks.
                List<Task> tasks = new List<Task> { _questionnaireService.UpdateCurrentUserLatestAnswersAsync(_firebaseService.UserId.Value, SelectedPartner.ID) };

                if (SelectedPartner.IsConnected)
                {
                    tasks.Add(_questionnaireService.UpdateSelectedPartnersLatestAnswersAsync(SelectedPartner));
                }

                // If either task fails, control goes to the catch block and no categories are
                // added.
                await Task.WhenAll(tasks.ToArray());

                // Categories appear only after every answer update has finished.
                CategoryList.AddRange(categoryList, NotifyCollectionChangedAction.Add);
            }
            catch (Exception ex)
            {
                // On failure it hides the loading page and leaves this page, so a partly loaded
                // list is never shown.
                await HideLoadingPage();
                await _navigationService.GoBackAsync();
                LogError(ex);
            }
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Returning from the matches page calls this method again, and a filled list skips the
            // reload. A failed refresh leaves the list empty, so the next arrival tries again.
            if (CategoryList.Count == 0)
            {
                await ShowLoadingPage();
                await Refresh();
                await HideLoadingPage();
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public override void OnResume()
        {
        }

        public override void Destroy()
        {
        }
    }
}
