/*
 * Lists wink categories for a selected partner and sends a chosen wink to that partner. On arrival
 * it syncs the latest answers, creates one expandable group for every category in the "categories"
 * JSON, and adds to CategoryList only the categories that appear among the partner's match
 * category ids. Expanding a group loads its winks on demand, then asks the view to redraw that
 * group through ForceUpdateExpander. Sending asks the user for confirmation, saves the wink and
 * pushes a notification in parallel, then records the wink in SentWinkList, which is handed to the
 * previous page on navigating away.
 */
#region Using Directives

using Acr.UserDialogs;
using ZenroTix.Enums;
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services;
using Plugin.CloudFirestore;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

#endregion

namespace ZenroTix.ViewModels
{
    public class WinkListPageViewModel : BaseViewModel
    {
        #region -- Public Fields --

        /// <summary>
        /// Set by the view and invoked with a category id after that group's wink list has been
        /// filled. If it is unassigned, the invocation throws and the error is logged with the
        /// ForceUpdateExpander message.
        /// </summary>
        public Action<string> ForceUpdateExpander;

        #endregion

        #region -- Private Fields --

        private ObservableRangeCollection<Category> _categoryList = new ObservableRangeCollection<Category>();
        private ObservableRangeCollection<WinkCategoryGroup> _winkCategoryGroupList = new ObservableRangeCollection<WinkCategoryGroup>();

        private readonly IFirebaseService _firebaseService;
        private readonly IWinksService _winksService;
        private readonly IQuestionnaireService _questionnaireService;
        /// <summary>
        /// Accumulates the winks sent during this visit; OnNavigatedFrom passes it back in the
        /// navigation parameters.
        /// </summary>
        private readonly List<Wink> SentWinkList = new List<Wink>();

        #endregion

        #region -- Public Commands --

        /// <summary>
        /// ObservesCanExecute ties these commands to CanNavigate, so they are disabled while the
        /// close or category handlers hold it false.
        /// </summary>
        public DelegateCommand<string> SendWinkCommand => new DelegateCommand<string>(ExecuteSendWinkCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand<string> CategorySelectedCommand => new DelegateCommand<string>(ExecuteSelectedCategoryChangedCommand);

        #endregion

        #region -- Public Properties --

        public ObservableRangeCollection<Category> CategoryList
        {
            get => _categoryList;
            set => SetProperty(ref _categoryList, value);
        }

        public ObservableRangeCollection<WinkCategoryGroup> WinkCategoryGroupList
        {
            get => _winkCategoryGroupList;
            set => SetProperty(ref _winkCategoryGroupList, value);
        }

        private bool _hasMatches;
        public bool HasMatches
        {
            get => _hasMatches;
            set => SetProperty(ref _hasMatches, value);
        }

        private int _selectedViewIndex;
        public int SelectedViewIndex
        {
            get => _selectedViewIndex;
            set => SetProperty(ref _selectedViewIndex, value);
        }

        private Partner _selectedPartner;
        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        #endregion

        #region -- Constructor --

        public WinkListPageViewModel(INavigationService navigationService, IFirebaseService firebaseService, 
            IWinksService winksService, IQuestionnaireService questionnaireService)
            : base(navigationService)
        {
            _firebaseService = firebaseService;
            _winksService = winksService;
            _questionnaireService = questionnaireService;
        }

        #endregion

        #region -- Private Command Helpers --


        private async void ExecuteCloseModalCommand()
        {
            // CanNavigate stays false for the whole back navigation, which keeps the observing
            // commands disabled until it completes.
            CanNavigate = false;
            await _navigationService.GoBackAsync(useModalNavigation: true);
            CanNavigate = true;
        }


        /// <summary>
        /// Winks are fetched lazily, only when the group is expanded and its list is still empty,
        /// so later toggles reuse the loaded items. If the service returns no winks, WinkList stays
        /// empty and the next expansion tries the fetch again.
        /// </summary>
        private async void ExecuteSelectedCategoryChangedCommand(string categoryId)
        {
            CanNavigate = false;
            // Records how far the method got, so the error log can state that the failure came
            // from ForceUpdateExpander.
            int debugLocation = 0;
            try
            {
                var group = WinkCategoryGroupList.FirstOrDefault(x => x.Id == categoryId);
                if (group.IsDetailVisible && group.WinkList.Count == 0)
                {
                    if (CategoryList.Count > 0)
                    {
                        var category = CategoryList.FirstOrDefault(x => x.ID == categoryId);
                        if (category != null)
                        {
                            var winkList = await _winksService.GetAvailableWinks(_firebaseService.UserId.Value, SelectedPartner, category.ID);
                            List<WinkItem> winks = new List<WinkItem>();
                            foreach (var item in winkList)
                            {
                                winks.Add(new WinkItem { Text = item });
                            }
                            if (winks.Count > 0)
                            {
                                group.WinkList = winks;
                                debugLocation = 1;
                                ForceUpdateExpander(categoryId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                List<string> errorMsgs = new List<string>
                {
                    "Error on Wink List Page ViewModel"
                };

                if(String.IsNullOrEmpty(categoryId))
                {
                    errorMsgs.Add("categoryId parameter is empty");
                }
                if(debugLocation == 1)
                {
                    errorMsgs.Add("Error when calling ForceUpdateExpander");
                }

                LogError(ex, errorMsgs.ToArray());
            }
            // Re-enables the observing commands after either success or a logged error.
            CanNavigate = true;
        }

        private async void ExecuteSendWinkCommand(string winkText)
        {
            try
            {
                // ConfirmAsync is called with a null title, so only the message and the Yes and No
                // buttons are shown.
                var answer = await UserDialogs.Instance.ConfirmAsync($"Send Wink to {SelectedPartner.Nickname}?\n\n{winkText}", null,
                        "Yes", "No");
                if (answer)
                {
                    await ShowLoadingPage();
                    // The " ;)" suffix is stripped before the lookup; for example "Kiss me ;)" is
                    // looked up as "Kiss me". When no answer is found, the question, category and
                    // command fields fall back to empty strings.
                    var answerModel = await _questionnaireService.GetLocalAnswersByWinkTextAsync(SelectedPartner.ID, winkText.Replace(" ;)", ""));

                    var newWink = new Wink
                    {
                        Text = winkText,
                        FromUserId = _firebaseService.UserId.Value,
                        ToUserId = SelectedPartner.UserId,
                        ServerDateSent = new Timestamp(DateTime.Now),
                        DateSent = new Timestamp(DateTime.Now).ToDateTime(),
                        QuestionId = answerModel != null ? answerModel.QuestionId : String.Empty,
                        CategoryId = answerModel != null ? answerModel.CategoryId : String.Empty,
                        HasRead = false,
                        CommandText = answerModel != null ? answerModel.Command : String.Empty
                    };
                    // The seconds and nanoseconds are copied out of ServerDateSent, so the wink
                    // carries the same instant as plain numbers.
                    newWink.TimestampSeconds = newWink.ServerDateSent.Seconds;
                    newWink.TimestampNanoseconds = newWink.ServerDateSent.Nanoseconds;

                    var fcmClient = new FCMClient();
                    // Addressed to the topic named after the partner's user id. The "wink"
                    // collapse key and tag let a newer wink notification replace a pending or
                    // displayed one.
                    var message = new Message
                    {
                        To = $"/topics/{SelectedPartner.UserId}",
                        Notification = new Notification
                        {
                            Title = "New Wink",
                            Body = winkText,
                            Icon = "ic_stat_notification",
                            Badge = "1",
                            Tag = "wink"
                        },
                        ContentAvailable = true,
                        CollapseKey = "wink",
                        Priority = MessagePriority.High,
                        RestrictedPackageName = "com.DRADETRA.ZenroTix"
                    };

                    // The push and the save run concurrently. If either fails, WhenAll throws and
                    // the catch navigates back, so the wink is added to SentWinkList and the toast
                    // shown only after both succeed.
                    var messageTask = fcmClient.SendMessageAsync(message);
                    var winkTask = _winksService.SaveWink(newWink);
                    await Task.WhenAll(messageTask, winkTask);

                    await HideLoadingPage();
                    SentWinkList.Add(newWink);
                    DisplayToast("Wink sent!", ToastType.Success);
                }
            }
            catch (Exception ex)
            {
                await _navigationService.GoBackAsync(useModalNavigation: false);
                LogError(ex);
            }

        }

        #endregion

        #region -- Overrides --

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // The previous page receives ShouldRefresh false together with the winks sent, so it
            // can update itself without reloading.
            parameters.Add("ShouldRefresh", false);
            parameters.Add("SentWinkList", SentWinkList);
        }

        /// <summary>
        /// SelectedPartner must already be set, because it is dereferenced for the answer sync and
        /// for the match lookup.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                await ShowLoadingPage();
                // The "AnswersRefreshed" preference makes the local answer deletion run once, the
                // first time this page opens after the flag is absent; later visits skip it.
                if(!Preferences.ContainsKey("AnswersRefreshed"))
                {
                    await _questionnaireService.DeleteLocalAnswersAsync();
                    Preferences.Set("AnswersRefreshed", true);
                }

                // The current user's answers are always updated; the partner's are updated
                // alongside them only when the partner is connected, and both finish before
                // categories are built.
                List<Task> tasks = new List<Task>
                {
                    _questionnaireService.UpdateCurrentUserLatestAnswersAsync(_firebaseService.UserId.Value, SelectedPartner.ID)
                };
                if (SelectedPartner.IsConnected)
                {
                    tasks.Add(_questionnaireService.UpdateSelectedPartnersLatestAnswersAsync(SelectedPartner));
                }
                await Task.WhenAll(tasks.ToArray());

                var categoryList = JsonHelper.Instance.Populate<List<Category>>("categories");
                var matchCategoryIdList = await _questionnaireService.GetMatchesCategoryIdList(SelectedPartner.ID, SelectedPartner.CurrentUserDocumentId);

                // Every category gets a group, but CategoryList receives only categories whose id
                // is in matchCategoryIdList. FirstOrDefault returns the id when it is present and
                // null otherwise, so a non-empty result means a match.
                foreach(var category in categoryList)
                {
                    if (!String.IsNullOrEmpty(matchCategoryIdList.FirstOrDefault(x => x == category.ID)))
                    {
                        CategoryList.Add(category);
                    }

                    WinkCategoryGroupList.Add(new WinkCategoryGroup
                    {
                        Id = category.ID,
                        CategoryName = category.Name,
                        BrandIcon = category.FontIconText,
                        WinkList = new List<WinkItem>()
                    });
                }

                // HasMatches drives the empty state and depends only on whether any category had
                // matches; the loading page is hidden in both branches.
                if (CategoryList.Count <= 0)
                {
                    await HideLoadingPage();
                    HasMatches = false;
                }
                else
                {
                    await HideLoadingPage();
                    HasMatches = true;
                }
            }
            catch (Exception ex)
            {
                await HideLoadingPage();
                await _navigationService.GoBackAsync(useModalNavigation: false);
                LogError(ex);
            }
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
