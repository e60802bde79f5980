/*
 * Shows the challenge categories in which the current user and the selected partner have matching
 * questionnaire answers. The user can open a category, pick a suggested challenge text and carry
 * it to the custom challenge page for sending. A full refresh runs on arrival unless the page is
 * being returned to from a sending page; it updates answers, reads the category catalogue from
 * bundled JSON and keeps only the matched categories. Challenge texts for a category are fetched
 * lazily the first time an expanded category turns out to be empty. Challenges sent on pages above
 * are collected in SentChallenges and passed on when this page is left.
 */
using System;
using System.Collections.Generic;

using Prism.Commands;
using Prism.Navigation;
using Prism.AppModel;

using ZenroTix.Models;
using System.Linq;
using System.Threading.Tasks;
using ZenroTix.Services;
using Xamarin.Essentials;
using ZenroTix.Helpers;
using Plugin.CloudFirestore;

namespace ZenroTix.ViewModels
{
    public class MatchesChallengePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Callback assigned from outside this class and called with a category id after that
        /// category's challenge list is replaced; when it is unassigned, the call throws and the
        /// command's catch logs it.
        /// </summary>
        public Action<string> ForceUpdateExpander;

        private readonly IChallengeService _challengeService;
        private readonly IQuestionnaireService _questionnaireService;
        private readonly IFirebaseService _firebaseService;

        public MatchesChallengePageViewModel(
            INavigationService navigationService,
            IFirebaseService firebaseService,
            IChallengeService challengeService,
            IQuestionnaireService questionnaireService)
            : base(navigationService)
        {
            _challengeService = challengeService;
            _firebaseService = firebaseService;
            _questionnaireService = questionnaireService;

            SentChallenges = new List<PartnerChallenge>();
        }

        #region Commands

        public DelegateCommand<string> CategorySelectedCommand =>
            new DelegateCommand<string>(ExecuteCategorySelectedCommand).ObservesCanExecute(() => CanNavigate);
        private async void ExecuteCategorySelectedCommand(string categoryId)
        {
            CanNavigate = false;
            try
            {
                // An id that matches no group leaves selectedGroup null, so the next line throws
                // and the catch logs it.
                MatchChallengeCategoryGroup selectedGroup = ChallengeCategoryGroupList.FirstOrDefault(x => x.Id == categoryId);
                
                // Fetches only when the group is shown expanded and has no challenges yet, so
                // reopening a category that is already loaded makes no service call.
                if (selectedGroup.IsDetailVisible && selectedGroup.ChallengeList.Count == 0 && CategoryList.Count > 0)
                {
                    Category selectedCategory = CategoryList.FirstOrDefault(x => x.ID == categoryId);

                    if (selectedCategory != null)
                    {
                        List<string> challengeTextList = await _challengeService.GetMatchChallengeListByCategory(
                            _firebaseService.UserId.Value, 
                            SelectedPartner, 
                            selectedCategory.ID);
                        
                        List<MatchChallenge> challengeList = new List<MatchChallenge>();

                        foreach (string item in challengeTextList)
                        {
                            challengeList.Add(new MatchChallenge
                            {
                                Text = item
                            });
                        }

                        // An empty result leaves the group's list empty, so the next time the
                        // category is expanded the fetch is tried again.
                        if (challengeList.Count > 0)
                        {
                            selectedGroup.ChallengeList = challengeList;
                            ForceUpdateExpander(categoryId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        public DelegateCommand<string> SendChallengeCommand =>
            new DelegateCommand<string>(ExecuteSendChallengeCommand).ObservesCanExecute(() => CanNavigate);
        private async void ExecuteSendChallengeCommand(string challengeText)
        {
            CanNavigate = false;
            try
            {
                // The keys match property names on the custom challenge page, which reads them as
                // its ChallengeText and SelectedPartner.
                INavigationParameters p = new NavigationParameters
                {
                    { "ChallengeText", challengeText },
                    { "SelectedPartner", SelectedPartner }
                };

                await _navigationService.NavigateAsync("CustomChallengePage", p, false, true);
            }
            catch (Exception e)
            {
                LogError(e);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Needs SelectedPartner to be set, since it reads the partner's ID, connection state and
        /// CurrentUserDocumentId. It adds to CategoryList and ChallengeCategoryGroupList without
        /// clearing them.
        /// </summary>
        private async Task Refresh()
        {
            await ShowLoadingPage();

            // Preferences persist across launches, so local answers are deleted only once, until
            // that key is removed.
            if (!Preferences.ContainsKey("AnswersRefreshed"))
            {
                await _questionnaireService.DeleteLocalAnswersAsync();
                Preferences.Set("AnswersRefreshed", true);
            }

            // The current user's answers are always updated, and the partner's only when the
            // partner is connected. Both updates run in parallel and finish before matches are
            // read.
            List<Task> taskList = new List<Task>
            {
                _questionnaireService.UpdateCurrentUserLatestAnswersAsync(_firebaseService.UserId.Value, SelectedPartner.ID)
            };

            if (SelectedPartner.IsConnected)
            {
                taskList.Add(_questionnaireService.UpdateSelectedPartnersLatestAnswersAsync(SelectedPartner));
            }
            
            await Task.WhenAll(taskList.ToArray());

            List<Category> categoryList = JsonHelper.Instance.Populate<List<Category>>("categories");

            List<string> matchesCategoryIdList = await _challengeService.GetMatchesCategoryIdList(SelectedPartner.ID, SelectedPartner.CurrentUserDocumentId);

            // Categories keep the order of the JSON catalogue. A category is kept when its ID is
            // in the matched id list; FirstOrDefault returns null for a missing ID, which
            // IsNullOrEmpty treats as no match.
            foreach (var category in categoryList)
            {
                if (!String.IsNullOrEmpty(matchesCategoryIdList.FirstOrDefault(x => x == category.ID)))
                {
                    CategoryList.Add(category);
                    ChallengeCategoryGroupList.Add(new MatchChallengeCategoryGroup
                    {
                        Id = category.ID,
                        CategoryName = category.Name,
                        BrandIcon = category.FontIconText,
                        ChallengeList = new List<MatchChallenge>()
                    });
                }
            }

            // The loading page is hidden on both branches; after an exception above the caller
            // hides it, and HasMatches stays unchanged.
            if (CategoryList.Count > 0)
            {
                await HideLoadingPage();
                HasMatches = true;
            }
            else
            {
                await HideLoadingPage();
                HasMatches = false;
            }
        }

        #region Props

        public ObservableRangeCollection<Category> CategoryList
        {
            get => _categoryList;
            set => SetProperty(ref _categoryList, value, () => CategoryList);
        }
        ObservableRangeCollection<Category> _categoryList = new ObservableRangeCollection<Category>();

        public ObservableRangeCollection<MatchChallengeCategoryGroup> ChallengeCategoryGroupList
        {
            get => _challengeCategoryGroupList;
            set => SetProperty(ref _challengeCategoryGroupList, value, () => ChallengeCategoryGroupList);
        }
        ObservableRangeCollection<MatchChallengeCategoryGroup> _challengeCategoryGroupList = new ObservableRangeCollection<MatchChallengeCategoryGroup>();

        public string ChallengeText
        {
            get => _challengeText;
            set => SetProperty(ref _challengeText, value, () => ChallengeText);
        }
        string _challengeText;

        public bool HasMatches
        {
            get => _hasMatches;
            set => SetProperty(ref _hasMatches, value, () => HasMatches);
        }
        bool _hasMatches;

        [AutoInitialize(false)]
        public List<PartnerChallenge> SentChallenges { get; set; }

        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value, () => SelectedPartner);
        }
        Partner _selectedPartner;

        #endregion
        #endregion

        #region PageEvents

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Coming back from a sending page keeps the categories already loaded and skips the
            // loading page and the service calls.
            if (!parameters.ContainsKey("FromSentChallengePage"))
            {
                try
                {
                    await Refresh();
                }
                catch (Exception e)
                {
                    // Refresh can fail while the loading page is still shown, so it is hidden here
                    // before the error is logged.
                    await HideLoadingPage();
                    LogError(e);
                }
            }

            // A returning page hands over its sent list, which is appended to this page's own list
            // rather than replacing it.
            if (parameters.ContainsKey("SentChallenges"))
            {
                SentChallenges.AddRange((List<PartnerChallenge>)parameters["SentChallenges"]);
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Adds the flag and this page's accumulated list, so the page this navigation leads to
            // sees the flag and receives the sent challenges.
            parameters.Add("FromSentChallengePage", true); 
            parameters.Add("SentChallenges", SentChallenges);
        }

        public override void OnResume()
        {

        }

        public override void Destroy()
        {

        }
        #endregion
    }
}
