/*
 * Shows the wink thread between the current user and SelectedPartner as WinkMessage items in
 * Messages, and handles the commands to open the send page or close the modal. OnNavigatedTo takes
 * one of two paths. When "ShouldRefresh" is present and false, it appends the latest winks plus
 * any passed "SentWinkList". Otherwise it reloads the whole thread behind a loading page. Both
 * paths end by checking the sent-wink achievements. The view must assign RefreshScrollDown before
 * navigation reaches this page, because it is called without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZenroTix.Models;
using ZenroTix.Services;
using Plugin.CloudFirestore;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;

namespace ZenroTix.ViewModels
{
    public class WinkPageViewModel : BaseViewModel
    {
        private readonly IFirebaseService _firebaseService;
        private readonly IFirestore _firestore;
        private readonly IWinksService _winksService;
        private bool _hasWinks;
        private ObservableCollection<object> _messages = new ObservableCollection<object>();
        private Partner _selectedPartner;

        public WinkPageViewModel(INavigationService navigationService, IFirebaseService firebaseService, IWinksService winksService) : base(navigationService)
        {
            _firebaseService = firebaseService;
            _winksService = winksService;
            _firestore = CrossCloudFirestore.Current.Instance;
        }

        /// <summary>
        /// Invoked after messages are added so the view can scroll to the newest one; it is called
        /// directly and must not be null at that point.
        /// </summary>
        public Action RefreshScrollDown;

        #region -- Public Command --

        /// <summary>
        /// Each read of a command property builds a new command. ObservesCanExecute keeps the
        /// command disabled while CanNavigate is false.
        /// </summary>
        public DelegateCommand<string> DeleteWinkCommand => new DelegateCommand<string>(ExecuteDeleteWinkCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand OpenSendWinkPageCommand => new DelegateCommand(ExecuteOpenSendWinkPageCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);


        #endregion

        #region -- Public Properties --
        public bool HasWinks
        {
            get => _hasWinks;
            set => SetProperty(ref _hasWinks, value);
        }

        public ObservableCollection<object> Messages
        {
            get => _messages;
            set => SetProperty(ref _messages, value);
        }

        [AutoInitialize(false)] public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }
        #endregion

        private async void ExecuteCloseModalCommand()
        {
            // CanNavigate is cleared while the navigation runs, which disables every command
            // observing it, so a second tap cannot start another navigation.
            CanNavigate = false;
            await _navigationService.GoBackAsync(null, true, true);
            CanNavigate = true;
        }

        private async void ExecuteOpenSendWinkPageCommand()
        {
            CanNavigate = false;
            // SelectedPartner is passed under the "SelectedPartner" key so the send page knows
            // which partner it is for.
            var navParams = new NavigationParameters
            {
                {"SelectedPartner", SelectedPartner}
            };
            await _navigationService.NavigateAsync("WinkListPage", navParams, false, true);
            CanNavigate = true;
        }

        private void ExecuteDeleteWinkCommand(string winkId)
        {
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // The current user's label is the partner's nickname for them, resolved through
                // GetDisplayName with the user's first name. It falls back to "You" when that
                // result is null or empty.
                var currentUserData = new WinkUserData
                {
                    Name = string.IsNullOrEmpty(SelectedPartner.CurrentUserNickname.GetDisplayName(_firebaseService.CurrentFirebaseUser.Value.FirstName)) ? "You" : SelectedPartner.CurrentUserNickname.GetDisplayName(_firebaseService.CurrentFirebaseUser.Value.FirstName),
                    Avatar = _firebaseService.CurrentFirebaseUser.Value.ProfilePicture
                };

                // When SelfUploadedPictureDefault is true the partner's uploaded picture is used;
                // otherwise their profile picture is.
                var partnerUserData = new WinkUserData
                {
                    Name = SelectedPartner.Nickname,
                    Avatar = SelectedPartner.SelfUploadedPictureDefault
                                                     ? SelectedPartner.SelfUploadedPicture
                                                     : SelectedPartner.ProfilePicture
                };
                // Reload View With New Sent Wink
                if (parameters.ContainsKey("ShouldRefresh") && !(bool) parameters["ShouldRefresh"])
                {
                    if (parameters.ContainsKey("SentWinkList"))
                    {
                        // Messages is not cleared on this path, so the latest winks and the sent
                        // ones are added after what is already shown. They are sorted by DateSent
                        // first so they appear in time order.
                        var latestWinkList = await _winksService.GetLatestWinksList(_firebaseService.UserId.Value, SelectedPartner.UserId);

                        foreach (var wink in (List<Wink>) parameters["SentWinkList"])
                        {
                            latestWinkList.Add(wink);
                        }

                        latestWinkList = latestWinkList.OrderBy(x => x.DateSent).ToList();

                        foreach (var wink in latestWinkList)
                        {
                            // On this path a wink counts as inbound when its sender is the
                            // partner.
                            Messages.Add(new WinkMessage
                            {
                                From = wink.FromUserId == _firebaseService.UserId.Value ? currentUserData : partnerUserData,
                                Body = wink.Text,
                                When = wink.DateSent.ToLocalTime().ToString("M/dd/yy hh:mm tt"),
                                IsInbound = wink.FromUserId == SelectedPartner.UserId
                            });
                        }
                        // Setting HasWinks switches the view out of its empty state, because this
                        // thread now has at least the sent winks.
                        if (!HasWinks) HasWinks = true;
                        RefreshScrollDown();
                    }

                    // Returning here skips the full reload and the loading page below.
                    await CheckAndAddWinkAchievements();
                    return;
                }

                await ShowLoadingPage();

                var winkList = await _winksService.GetWinksList(_firebaseService.UserId.Value, SelectedPartner.UserId);

                // With an empty thread, HasWinks turns off and the loading page is hidden.
                // Messages is left as it was.
                if (winkList.Count <= 0)
                {
                    HasWinks = false;
                    await HideLoadingPage();
                    return;
                }

                HasWinks = true;

                // The whole thread is loaded, so what was shown before is cleared first.
                Messages.Clear();
                foreach (var wink in winkList)
                {
                    // On this path any sender other than the current user counts as inbound.
                    Messages.Add(new WinkMessage
                    {
                        From = wink.FromUserId == _firebaseService.UserId.Value ? currentUserData : partnerUserData,
                        Body = wink.Text,
                        When = wink.DateSent.ToLocalTime().ToString("M/dd/yy hh:mm tt"),
                        IsInbound = wink.FromUserId != _firebaseService.UserId.Value
                    });
                }

                await CheckAndAddWinkAchievements();

                // Small Delay
                await Task.Delay(1000);

                RefreshScrollDown();

                await HideLoadingPage();
            }
            catch (Exception ex)
            {
                await HideLoadingPage();
                await _navigationService.GoBackAsync();
                LogError(ex);
            }
        }

        /// <summary>
        /// Awards achievement 4 at 10 or more sent winks and achievement 5 at 100 or more, checking
        /// only the ids the user does not already have. For example, a user with 150 sent winks and
        /// neither id gets both 4 and 5 in one AddAchievement call, while a user with 50 gets only
        /// 4.
        /// </summary>
        private async Task CheckAndAddWinkAchievements()
        {
            var achievementList = new List<int>();
            if (!_firebaseService.CurrentFirebaseUser.Value.AchievementList.Contains(4))
            {
                // The sent count is fetched separately for each missing achievement.
                var winkCount = await _winksService.GetSentWinksCount(_firebaseService.UserId.Value);

                if (winkCount >= 10)
                {
                    achievementList.Add(4);
                }
            }

            if (!_firebaseService.CurrentFirebaseUser.Value.AchievementList.Contains(5))
            {
                var winkCount = await _winksService.GetSentWinksCount(_firebaseService.UserId.Value);

                if (winkCount >= 100)
                {
                    achievementList.Add(5);
                }
            }

            // The service is called only when at least one new achievement was earned.
            if (achievementList.Count > 0)
            {
                await _firebaseService.AddAchievement(achievementList.ToArray());
            }
        }

        public override void OnResume()
        {
        }

        public override void Destroy()
        {
        }
    }
}
