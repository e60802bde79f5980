/*
 * Shows the questionnaire categories for a selected partner and leads into them. Refresh builds
 * the list once from the category data, after syncing the user's latest answers. Later calls only
 * recompute two things per category: its side color, set by whether every question has a local
 * answer, and whether a premium category may be opened. Opening a category goes to
 * QuestionnairePage, or to UpgradePage when a non-upgraded user picks a premium one. Deleting
 * clears the partner's answers and refreshes, and each arrival refreshes and then awards
 * achievements from local answer counts.
 */
using Acr.UserDialogs;
using ZenroTix.Enums;
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.Views;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ZenroTix.ViewModels
{
    public class QuestionnaireCategoryPageViewModel : BaseViewModel
    {
        private readonly IFirebaseService _firebaseService;
        private readonly IQuestionnaireService _questionnaireService;

        public DelegateCommand<Category> NavigateToQuestionnaireCategoryCommand => 
            new DelegateCommand<Category>(ExecuteNavigateToQuestionnaireCategoryCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand DeleteQuestionnaireCommand => new DelegateCommand(ExecuteDeleteQuestionnaireCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);

        private ObservableRangeCollection<Category> _categoryList = new ObservableRangeCollection<Category>();
        public ObservableRangeCollection<Category> CategoryList
        {
            get => _categoryList;
            set => SetProperty(ref _categoryList, value);
        }

        private Partner _selectedPartner;
        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        public QuestionnaireCategoryPageViewModel(INavigationService navigationService,
                                                  IFirebaseService firebaseService,
                                                  IQuestionnaireService questionnaireService) 
            : base(navigationService)
        {
            _firebaseService = firebaseService;
            _questionnaireService = questionnaireService;
        }

        private async void ExecuteCloseModalCommand()
        {
            CanNavigate = false;
            await _navigationService.GoBackAsync();
            CanNavigate = true;
        }

        /// <summary>
        /// Premium categories need an upgraded user; otherwise UpgradePage opens modally in its own
        /// NavigationPage. The return inside try still runs the finally, so CanNavigate is restored
        /// on every path.
        /// </summary>
        private async void ExecuteNavigateToQuestionnaireCategoryCommand(Category selectedCategory)
        {
            CanNavigate = false;

            try
            {
                if (selectedCategory.IsPremium && !_firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded)
                {
                    await _navigationService.NavigateAsync($"NavigationPage/{nameof(UpgradePage)}", useModalNavigation: true);
                    return;
                }

                // The keys come from nameof, so they are "Category" and "SelectedPartner".
                var navigationParameters = new NavigationParameters
                {
                    { nameof(Category), selectedCategory },
                    { nameof(SelectedPartner), SelectedPartner }
                };
                await _navigationService.NavigateAsync(nameof(QuestionnairePage), navigationParameters);
                return;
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

        /// <summary>
        /// Asks for confirmation first, and "No" does nothing. After deletion, Refresh sees a
        /// filled list and only recomputes colors and access, so the category data isn't read
        /// again. A failure hides the loading page, goes back and logs.
        /// </summary>
        private async void ExecuteDeleteQuestionnaireCommand()
        {
            if (await UserDialogs.Instance.ConfirmAsync("Are you sure? (This will clear all saved answers for the questionnaire)",
                                                        okText: "Yes",
                                                        cancelText: "No"))
            {
                try
                {
                    await ShowLoadingPage();
                    await _questionnaireService.DeleteQuestionnaire(_firebaseService.UserId.Value, SelectedPartner);
                    await Refresh();
                    await HideLoadingPage();
                    DisplayToast("Success!", ToastType.Success);
                }
                catch (Exception ex)
                {
                    await HideLoadingPage();
                    await _navigationService.GoBackAsync();
                    LogError(ex);
                }
            }
        }

        private async Task Refresh()
        {
            try
            {
                // An empty list means a first load, where answers are synced and categories are
                // read in full. A filled list keeps its Category objects and only recomputes their
                // values, with no sync.
                if (CategoryList.Count == 0)
                {
                    await ShowLoadingPage();

                    // The AnswersRefreshed preference persists between launches, so local answers
                    // are deleted before syncing only the first time this branch runs on a device.
                    if (!Preferences.ContainsKey("AnswersRefreshed"))
                    {
                        await _questionnaireService.DeleteLocalAnswersAsync();
                        Preferences.Set("AnswersRefreshed", true);
                    }

                    // The sync runs before the counting, so the colors below reflect the latest
                    // stored answers.
                    await _questionnaireService.UpdateCurrentUserLatestAnswersAsync(_firebaseService.UserId.Value, SelectedPartner.ID);
                    List<Category> categoryList = JsonHelper.Instance.Populate<List<Category>>("categories");

                    foreach (var category in categoryList)
                    {
                        var localAnswerCount = await _questionnaireService.GetLocalAnswerCountByCategoryAsync(category.ID, SelectedPartner.ID);
                        // The question total depends on both the user's gender and the partner's
                        // gender.
                        var totalQuestions = QuestionnaireHelpers.GetCategoryQuestionCount(category,
                                                                                            _firebaseService.CurrentFirebaseUser.Value.Gender,
                                                                                            SelectedPartner.Gender);
                        // The test is exact equality. With 12 questions, 12 local answers give the
                        // first color, while 11, or any other count, give the second.
                        category.SideColor = localAnswerCount == totalQuestions ? "#22C064" : "#6FCF97";
                        // Non-premium categories are viewable by everyone; premium ones only by
                        // upgraded users.
                        category.UserCanViewCategory = !category.IsPremium || _firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded;
                    }

                    // The collection is filled in one AddRange, only after every category has its
                    // values.
                    CategoryList.Clear();
                    CategoryList.AddRange(categoryList);
                    await HideLoadingPage();
                }
                else
                {
                    foreach (var category in CategoryList)
                    {
                        var localAnswerCount = await _questionnaireService.GetLocalAnswerCountByCategoryAsync(category.ID, SelectedPartner.ID);
                        var totalQuestions = QuestionnaireHelpers.GetCategoryQuestionCount(category,
                                                                                            _firebaseService.CurrentFirebaseUser.Value.Gender,
                                                                                            SelectedPartner.Gender);
                        category.SideColor = localAnswerCount == totalQuestions ? "#22C064" : "#6FCF97";
                        category.UserCanViewCategory = !category.IsPremium || _firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in either branch hides the loading page and leaves this page.
                await HideLoadingPage();
                await _navigationService.GoBackAsync();
                LogError(ex);
            }
        }

        #region -- Overrides
        /// <summary>
        /// Achievement checks run after Refresh, and only for achievements the user doesn't hold
        /// yet. CurrentFirebaseUser must have a value here.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            await Refresh();

            var achievementList = new List<int>();

            if (!_firebaseService.CurrentFirebaseUser.Value.AchievementList.Contains(1))
            {
                // Achievement 1 needs at least 50 local answers for the selected partner, and
                // achievement 2 needs at least 250. With 260 answers and neither achievement held,
                // both are added and sent in one call.
                int localAnswerCount = await _questionnaireService.GetLocalAnswerCountAsync(SelectedPartner.ID);

                if (localAnswerCount >= 50)
                {
                    achievementList.Add(1);
                }
            }

            if (!_firebaseService.CurrentFirebaseUser.Value.AchievementList.Contains(2))
            {
                int localAnswerCount = await _questionnaireService.GetLocalAnswerCountAsync(SelectedPartner.ID);

                if (localAnswerCount >= 250)
                {
                    achievementList.Add(2);
                }
            }

            if (!_firebaseService.CurrentFirebaseUser.Value.AchievementList.Contains(3))
            {
                // Uses GetLocalImIntoItAnswerCountAsync, which takes no partner id, and needs at
                // least 200.
                int localImIntoItCount = await _questionnaireService.GetLocalImIntoItAnswerCountAsync();

                if (localImIntoItCount >= 200)
                {
                    achievementList.Add(3);
                }
            }

            if (achievementList.Count > 0)
            {
                try
                {
                    // A failed save is only logged. The navigation finishes either way, and the
                    // check runs again on the next arrival.
                    await _firebaseService.AddAchievement(achievementList.ToArray());
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
            }

            // The base handler runs last, after the refresh and the achievement work.
            base.OnNavigatedTo(parameters);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
           
        }

        public override void OnResume()
        {
            
        }
        #endregion
    }
}
