/*
 * Serves the main dashboard. It builds a fixed list of feature tiles, tracks one selected partner
 * with the other partners in a separate list, and sends tile taps and partner-management commands
 * to Prism navigation or to the partner and upgrade services. The constructor subscribes to the
 * Firebase service's partner-list observable. Each non-empty emission picks the selection through
 * SelectedPartnerChanged, then rebuilds PartnerList from the remaining partners. The commands
 * share CanNavigate as their enable flag, and most handlers clear it while their awaited work
 * runs. Most handlers first call CanAccessPage and fall back to the splash screen when the session
 * data is incomplete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZenroTix.Models;
using ZenroTix.Services;
using Prism.Commands;
using Prism.Navigation;
using Reactive.Bindings.Extensions;
using Xamarin.Essentials;

namespace ZenroTix.ViewModels
{
    public class MainDashboardPageViewModel : BaseViewModel
    {
        #region -- Public properties --

        /// <summary>
        /// Every command here is enabled only while CanNavigate is true. ObservesCanExecute
        /// re-queries it on each change notification, so a handler that clears CanNavigate disables
        /// all six commands together.
        /// </summary>
        public DelegateCommand<string> NavigateToPageCommand => new DelegateCommand<string>(ExecuteNavigateToPageCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand AddPartnerCommand => new DelegateCommand(ExecuteAddPartnerCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand DeletePartnerCommand => new DelegateCommand(ExecuteDeletePartnerCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand OpenManagePartnerCommand => new DelegateCommand(ExecuteOpenManagePartnerCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand UpgradeSelectedPartnerCommand => new DelegateCommand(ExecuteUpgradeSelectedPartnerCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand<string> ChangePartnerCommand => new DelegateCommand<string>(ExecuteChangePartnerCommand).ObservesCanExecute(() => CanNavigate);

        /// <summary>
        /// Holds every partner except SelectedPartner. The subscription rebuilds it, and
        /// ExecuteChangePartnerCommand swaps entries in place, so the selected partner is never
        /// listed here.
        /// </summary>
        public ObservableRangeCollection<Partner> PartnerList
        {
            get => _partnerList;
            set => SetProperty(ref _partnerList, value);
        }

        public ObservableCollection<DashboardOptionList> DashboardOptions
        {
            get => _dashboardOptions;
            set => SetProperty(ref _dashboardOptions, value);
        }

        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        public bool DeletingPartner
        {
            get => _deletingPartner;
            set => SetProperty(ref _deletingPartner, value);
        }

        public bool UpgradingPartner
        {
            get => _upgradingPartner;
            set => SetProperty(ref _upgradingPartner, value);
        }

        public bool IsPartnerUpgradeButtonDisabled
        {
            get => _isPartnerUpgradeButtonDisabled;
            set => SetProperty(ref _isPartnerUpgradeButtonDisabled, value);
        }

        #endregion

        #region -- Private helper methods --

        /// <summary>
        /// Called once from the constructor, and entries appear in the order they are added. Each
        /// PageName is the string ExecuteNavigateToPageCommand switches on, so a new tile needs a
        /// matching case there; otherwise a tap only toggles CanNavigate.
        /// </summary>
        private void PopulateDashboardOptions()
        {
            DashboardOptions.Add(new DashboardOptionList
            {
                Name = "Questions",
                HelpText = new List<string>
                {
                    "Answer questions from various categories",
                    "Most other features (Matches, Winks, Random Commands) rely on your answers (and matches) from this questionnaire, while the Honey Do List can use them but aren't required"
                },
                BrandIcon = "e902",
                PageName = "QuestionnaireCategoryPage"
            });

            DashboardOptions.Add(new DashboardOptionList
            {
                Name = "Matches",
                HelpText = new List<string>
                {
                    "View the questionnaire matches you've made with your partner. Only the questions you've both provided a \"yes\" answer to will be shown",
                    "Choose whether you want to include a match in the Random Commands game and track which match activities you've done with your partner"
                },
                BrandIcon = "e904",
                PageName = "ViewMatchesCategoryPage"
            });
            DashboardOptions.Add(new DashboardOptionList
            {
                Name = "Winks",
                HelpText = new List<string>
                {
                    "Flirt with your partner by sending them playful messages based on your matches",
                    "Sometimes letting your partner know what you want or like in a text message can be difficult, so let us help you take that first step!"
                },
                BrandIcon = "e900",
                PageName = "WinksPage"
            });

            DashboardOptions.Add(new DashboardOptionList
            {
                Name = "Random Commands",
                HelpText = new List<string>
                {
                    "Have a night of random fun!",
                    "Let us show you random commands that are obtained from your pool of matches",
                    "Tell your partner \"Whatever the commands say, we do!\""
                },
                BrandIcon = "e903",
                PageName = "RGCategorySelectPage"
            });

            DashboardOptions.Add(new DashboardOptionList
            {
                Name = "Confessions",
                HelpText = new List<string>
                {
                    "Discover more about your partner and further open the lines of communication by answering open ended questions on a variety of topics",
                    "After you've answered a question you will be able to view to your partner's answer (if they have answered the same question)",
                    "Share your answers with the community, or spend some time reading answers that have been shared by other users"
                },
                BrandIcon = "e901",
                PageName = "ConfessionsPage"
            });

            DashboardOptions.Add(new DashboardOptionList
            {
                Name = "Honey Do List",
                HelpText = new List<string>
                {
                    "Challenge your partner to perform various tasks to earn rewards",
                    "Complete challenges to earn points, then cash in those points on rewards your partner has created for you!"
                },
                BrandIcon = "e920",
                PageName = "ChallengePage"
            });
        }

        /// <summary>
        /// A null partner leaves everything unchanged. Otherwise it becomes the selection and the
        /// upgrade button state is recomputed. DisplayPicture is set to the self-uploaded picture
        /// when SelfUploadedPictureDefault is set, else to ProfilePicture. A partner that is not
        /// connected but has both UserId and CurrentUserDocumentId is passed to DeletePartner with
        /// the current partner count. Failures are only logged, so the subscription keeps running.
        /// </summary>
        private async Task SelectedPartnerChanged(Partner selectedPartner)
        {
            if (selectedPartner is null)
            {
                return;
            }

            SelectedPartner = selectedPartner;
            // Must follow the assignment above, because SetUpgradeButtonDisplayValues reads
            // SelectedPartner.
            SetUpgradeButtonDisplayValues();
            SelectedPartner.DisplayPicture = selectedPartner.SelfUploadedPictureDefault ? selectedPartner.SelfUploadedPicture : selectedPartner.ProfilePicture;

            try
            {
                if (!selectedPartner.IsConnected && !string.IsNullOrEmpty(selectedPartner.UserId) && !string.IsNullOrEmpty(selectedPartner.CurrentUserDocumentId))
                {
                    await _partnerService.DeletePartner(_firebaseService.UserId.Value, _firebaseService.CurrentFirebaseUserPartnerList.Value.Count, selectedPartner);
                }
            }
            catch (Exception ex)
            {
                LogError(ex, new[] { "Error on SelectedPartnerChanged event." });
            }
        }

        /// <summary>
        /// Returns false when there is no current user, the user id is empty, nothing is selected,
        /// or the partner list is empty. In those cases it also closes the Firebase service before
        /// returning.
        /// </summary>
        private bool CanAccessPage()
        {
            if (_firebaseService.CurrentFirebaseUser.Value == null || string.IsNullOrEmpty(_firebaseService.UserId.Value) || SelectedPartner == null || _firebaseService.CurrentFirebaseUserPartnerList.Value.Count == 0)
            {
                _firebaseService.Close();
                return false;
            }

            return true;
        }

        private async void ExecuteNavigateToPageCommand(string pageName)
        {
            if (!CanAccessPage())
            {
                // The leading slash makes this an absolute Prism route, so the splash page
                // replaces the navigation stack instead of being pushed onto it.
                await _navigationService.NavigateAsync($"/{nameof(Views.SplashScreenPage)}", null, false);
                return;
            }

            // Cleared for the whole awaited navigation so a second tap cannot start another
            // navigation, and restored after the switch whichever case ran.
            CanNavigate = false;

            // Every route, including popups and the AddPartnerPage fallbacks, receives the current
            // selection under "SelectedPartner".
            var navParams = new NavigationParameters { { "SelectedPartner", SelectedPartner } };

            switch (pageName)
            {
                case "QuestionnaireCategoryPage":
                    // Added before the gender check, so both the gender popup and the
                    // questionnaire route carry "NavigatingToPage".
                    navParams.Add("NavigatingToPage", "QuestionnairePage");
                    // A partner with no gender is sent to ChangeGenderPopup instead of the
                    // questionnaire.
                    if (string.IsNullOrEmpty(SelectedPartner.Gender))
                    {
                        await _navigationService.NavigateAsync("ChangeGenderPopup", navParams, false);
                        break;
                    }
                    // The "useTransparency=true" segment passes a query parameter to
                    // CustomNavigationPage, which then hosts the target page.
                    await _navigationService.NavigateAsync($"CustomNavigationPage?useTransparency=true/{pageName}", navParams, true);
                    break;
                case "AddPartnerPage":
                case "ViewMatchesCategoryPage":
                case "WinksPage":
                case "RGCategorySelectPage":
                    await _navigationService.NavigateAsync($"NavigationPage/{pageName}", navParams, true);
                    break;
                // Confessions and ChallengePage open only for a connected partner. An unconnected
                // partner is routed to AddPartnerPage with the same parameters.
                case "ConfessionsPage":
                    if (SelectedPartner.IsConnected)
                    {
                        await _navigationService.NavigateAsync($"CustomNavigationPage?useTransparency=true/{pageName}", navParams, true);
                        break;
                    }
                    await _navigationService.NavigateAsync($"NavigationPage/{nameof(Views.AddPartnerPage)}", navParams, true);
                    break;
                case "EditNicknamePopup":
                case "ChangePicturePopup":
                    // Popups are navigated to by name alone, without a wrapping navigation page.
                    await _navigationService.NavigateAsync(pageName, navParams, false);
                    break;
                case "ChangeGenderPopup":
                    // Marks this as a direct gender edit. The questionnaire gate above opens the
                    // same popup with "NavigatingToPage" and without this flag.
                    navParams.Add("IsModifyingGender", true);
                    await _navigationService.NavigateAsync(pageName, navParams, false);
                    break;
                case "ChallengePage":
                    if (SelectedPartner.IsConnected)
                    {
                        await _navigationService.NavigateAsync($"CustomNavigationPage?useTransparency=true/{pageName}", navParams, true);
                    }
                    else
                    {
                        await _navigationService.NavigateAsync($"NavigationPage/{nameof(Views.AddPartnerPage)}", navParams, true);
                    }
                    break;
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Only clears open popups and performs no further navigation.
        /// </summary>
        private async void ExecuteOpenManagePartnerCommand()
        {
            await _navigationService.ClearPopupStackAsync();
        }

        /// <summary>
        /// Swaps the chosen partner out of PartnerList and puts the previous selection at the same
        /// index, so list order stays stable. Example: list [B, C] with A selected and partnerId C
        /// gives index 1, then [B], then [B, A], with C selected. First throws if no partner has
        /// that ID. The stored "SelectedPartnerId" lets the subscription restore this choice on a
        /// later load.
        /// </summary>
        private void ExecuteChangePartnerCommand(string partnerId)
        {
            var tempPartner = PartnerList.First(x => x.ID == partnerId);
            var index = PartnerList.IndexOf(tempPartner);
            PartnerList.Remove(tempPartner);
            PartnerList.Insert(index, SelectedPartner);
            SelectedPartner = tempPartner;
            SelectedPartner.DisplayPicture = tempPartner.SelfUploadedPictureDefault ? tempPartner.SelfUploadedPicture : tempPartner.ProfilePicture;
            Preferences.Set("SelectedPartnerId", tempPartner.ID);
            SetUpgradeButtonDisplayValues();
        }

        private async void ExecuteAddPartnerCommand()
        {
            if (!CanAccessPage())
            {
                await _navigationService.NavigateAsync($"/{nameof(Views.SplashScreenPage)}", null, false);
                return;
            }

            // Partner count is capped at three; at three or more the command returns without any
            // message.
            if (_firebaseService.CurrentFirebaseUserPartnerList.Value.Count >= 3) { return; }

            try
            {
                // Users who are not upgraded get the upgrade popup in partner-management mode
                // instead of a new partner.
                if (!_firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded)
                {
                    var navParams = new NavigationParameters { { "IsManagingPartner", true } };
                    await _navigationService.NavigateAsync("UpgradePopup", navParams, false);
                    return;
                }
                // The first check already guarantees IsUpgraded here; this branch covers an
                // upgrade granted by a different user id, which adds "IsPartnerUpgrading" to the
                // popup parameters.
                if (_firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded && _firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.UpgradedByUserId != _firebaseService.UserId.Value)
                {
                    var navParams = new NavigationParameters { { "IsManagingPartner", true }, { "IsPartnerUpgrading", true } };
                    await _navigationService.NavigateAsync("UpgradePopup", navParams, false);
                    return;
                }

                var response = await UserDialogs.Instance.ConfirmAsync("Add another partner?", null, "Yes", "No");
                if (response)
                {
                    IsBusy = true;
                    // Set before the service call so the next non-empty partner-list emission
                    // selects the newest partner by ConnectedAt; the subscription clears it
                    // afterwards.
                    AddingNewPartner = true;
                    await _partnerService.AddTemporaryPartnerToCurrentUserAsync(_firebaseService.UserId.Value);
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                // Both flags are reset here because IsBusy and AddingNewPartner were set only in
                // the confirmed branch above.
                IsBusy = false;
                AddingNewPartner = false;
                LogError(ex);
            }
        }

        /// <summary>
        /// Asks for confirmation, then calls DeletePartner with the user id, the current partner
        /// count and the selection. CanNavigate stays false through the dialog as well as the call.
        /// DeletingPartner is reset in finally, so it clears whether the call succeeds or throws.
        /// </summary>
        private async void ExecuteDeletePartnerCommand()
        {
            if (!CanAccessPage())
            {
                await _navigationService.NavigateAsync($"/{nameof(Views.SplashScreenPage)}", null, false);
                return;
            }

            CanNavigate = false;

            var response = await UserDialogs.Instance.ConfirmAsync("Are you sure? (This will clear all of your answers and matches)", null, "Yes", "No");
            if (response)
            {
                try
                {
                    DeletingPartner = true;
                    await _partnerService.DeletePartner(_firebaseService.UserId.Value, _firebaseService.CurrentFirebaseUserPartnerList.Value.Count, SelectedPartner);
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
                finally
                {
                    DeletingPartner = false;
                }
            }
            CanNavigate = true;
        }

        /// <summary>
        /// Toggles the selected partner's upgrade. It requires the current user to be upgraded and
        /// the partner to be connected; an unconnected partner is sent to AddPartnerPage. Each
        /// early return restores CanNavigate itself, because the final line is not reached.
        /// </summary>
        private async void ExecuteUpgradeSelectedPartnerCommand()
        {
            if (!CanAccessPage())
            {
                await _navigationService.NavigateAsync($"/{nameof(Views.SplashScreenPage)}", null, false);
                return;
            }

            CanNavigate = false;

            if (!_firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded)
            {
                var navParams = new NavigationParameters { { "IsManagingPartner", true } };
                await _navigationService.NavigateAsync("UpgradePopup", navParams, false);
                CanNavigate = true;
                return;
            }

            if (!SelectedPartner.IsConnected)
            {
                var navParams = new NavigationParameters { { "SelectedPartner", SelectedPartner } };
                await _navigationService.NavigateAsync($"NavigationPage/{nameof(Views.AddPartnerPage)}", navParams, true);
                CanNavigate = true;
                return;
            }

            // The prompt wording follows the partner's current state: "Remove upgrade" when
            // already upgraded, "Upgrade" otherwise.
            var response = await UserDialogs.Instance.ConfirmAsync(SelectedPartner.UpgradeStatus.IsUpgraded ? $"Remove upgrade for {SelectedPartner.Nickname}?" : $"Upgrade {SelectedPartner.Nickname}?", null, "Yes", "No");
            if (response)
            {
                try
                {
                    // Level 0 removes an upgrade and 1 grants one. Example: a partner with
                    // IsUpgraded true gets level 0, and after the call IsUpgraded becomes 0 > 0,
                    // which is false.
                    int upgradeLevel = SelectedPartner.UpgradeStatus.IsUpgraded ? 0 : 1;
                    UpgradingPartner = true;
                    await _upgradeService.UpgradeSelectedPartner(SelectedPartner, _firebaseService.UserId.Value, upgradeLevel);
                    // Runs only after the service call returns; if it throws, the local flag keeps
                    // its old value.
                    SelectedPartner.UpgradeStatus.IsUpgraded = upgradeLevel > 0;
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
                finally
                {
                    UpgradingPartner = false;
                }
            }
            CanNavigate = true;
        }

        /// <summary>
        /// Disables the button when the current user is upgraded with UpgradeLevel below 2.
        /// Otherwise it is disabled when the selected partner was upgraded by someone else, or when
        /// this user already upgraded a different partner. Example: level 2 with A upgraded by this
        /// user: selecting B disables the button, selecting A enables it.
        /// </summary>
        private void SetUpgradeButtonDisplayValues()
        {
            if (_firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded && _firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.UpgradeLevel < 2)
            {
                IsPartnerUpgradeButtonDisabled = true;
                return;
            }

            var isPartnerUpgraded = SelectedPartner.UpgradeStatus.IsUpgraded && !SelectedPartner.UpgradeStatus.UpgradedByUserId.Equals(_firebaseService.UserId.Value);
            var hasUpgradedPartner = HasUpgradedPartner();

            IsPartnerUpgradeButtonDisabled = isPartnerUpgraded || hasUpgradedPartner;
        }

        /// <summary>
        /// Looks only at the first partner in list order whose UpgradedByUserId matches this user.
        /// It returns true only when such a partner exists and is not the selection.
        /// </summary>
        private bool HasUpgradedPartner()
        {
            var partnerId = _firebaseService.CurrentFirebaseUserPartnerList.Value.Where(x => x.UpgradeStatus.UpgradedByUserId == _firebaseService.UserId.Value).Select(x => x.ID).FirstOrDefault();
            return !string.IsNullOrEmpty(partnerId) && partnerId != SelectedPartner.ID;
        }

        #endregion

        #region -- INavigatedAware implementation --

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The incoming key is "NavigateToPage". The outgoing key set in
            // ExecuteNavigateToPageCommand is "NavigatingToPage".
            var navParam = parameters.ContainsKey("NavigateToPage") ? parameters["NavigateToPage"].ToString() : string.Empty;

            if (navParam == "QuestionnairePage")
            {
                // Runs the same handler as a tile tap, so the CanAccessPage and gender checks
                // still apply.
                NavigateToPageCommand.Execute("QuestionnaireCategoryPage");
            }

            base.OnNavigatedTo(parameters);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        #endregion

        #region -- IPageLifecycleAware implementation --

        public override void OnSleep() { }
        public override void OnResume()
        {
            // Only the presence of these preference keys is checked, not their values; either key
            // skips the base resume handling.
            if (Preferences.ContainsKey("SelectingPicture") || Preferences.ContainsKey("IsUpgrading")) { return; }

            base.OnResume();
        }
        public override void OnAppearing()
        {
            // Paired with the removal in OnDisappearing, so the handler is attached once per
            // appearance and only while the page is shown.
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }
        public override void OnDisappearing() 
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }
        public override void Destroy()
        {
            // Disposing ends the partner-list subscription added in the constructor; no further
            // emissions reach this instance.
            _disposables?.Dispose();
        }

        #endregion

        private readonly IFirebaseService _firebaseService;
        private readonly IPartnerService _partnerService;
        private readonly IUpgradeService _upgradeService;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private ObservableRangeCollection<Partner> _partnerList = new ObservableRangeCollection<Partner>();
        private ObservableCollection<DashboardOptionList> _dashboardOptions = new ObservableCollection<DashboardOptionList>();
        private Partner _selectedPartner;
        private bool _deletingPartner;
        private bool _upgradingPartner;
        private bool _isPartnerUpgradeButtonDisabled;
        /// <summary>
        /// Public field with no change notification. It is set by ExecuteAddPartnerCommand and
        /// cleared after the next non-empty emission or in that handler's catch.
        /// </summary>
        public bool AddingNewPartner;
        public MainDashboardPageViewModel(INavigationService navigationService,
                                          IFirebaseService firebaseService,
                                          IPartnerService partnerService,
                                          IUpgradeService upgradeService) : base(navigationService)
        {
            _firebaseService = firebaseService;
            _partnerService = partnerService;
            _upgradeService = upgradeService;

            PopulateDashboardOptions();

            // ObserveOn posts emissions to the synchronization context captured at construction,
            // so selection and collection updates are raised there. Null or empty lists are
            // ignored and the current state is kept.
            _firebaseService.CurrentFirebaseUserPartnerList.ObserveOn(SynchronizationContext.Current).Subscribe(async (List<Partner> partnerList) =>
            {
                if (partnerList != null && partnerList.Count > 0)
                {
                    if (AddingNewPartner)
                    {
                        // Reads the service's current Value rather than the emitted list and picks
                        // the entry with the latest ConnectedAt as the new partner.
                        await SelectedPartnerChanged(_firebaseService.CurrentFirebaseUserPartnerList.Value.OrderByDescending(x => x.ConnectedAt).First());
                        Preferences.Set("SelectedPartnerId", SelectedPartner.ID);
                    }
                    else if (SelectedPartner is null)
                    {
                        // First selection after load: the stored id wins if that partner is still
                        // present. Example: stored "p2" with only p1 and p3 present falls back to
                        // whichever has the later ConnectedAt.
                        if (Preferences.ContainsKey("SelectedPartnerId"))
                        {
                            var tempPartner = partnerList.FirstOrDefault(x => x.ID == Preferences.Get("SelectedPartnerId", ""));
                            await SelectedPartnerChanged(tempPartner ?? partnerList.OrderByDescending(x => x.ConnectedAt).First());
                        }
                        else
                        {
                            var tempPartner = partnerList.OrderByDescending(x => x.ConnectedAt).First();
                            await SelectedPartnerChanged(tempPartner);

                            // With a single partner on first load, no id is stored.
                            if (partnerList.Count > 1)
                            {
                                Preferences.Set("SelectedPartnerId", tempPartner.ID);
                            }
                        }
                    }
                    else
                    {
                        // Later emissions keep the same selection by ID but switch to the fresh
                        // instance from the new list. If that partner is gone, the newest is
                        // chosen.
                        var tempPartner = partnerList.FirstOrDefault(x => x.ID == SelectedPartner.ID);
                        await SelectedPartnerChanged(tempPartner ?? partnerList.OrderByDescending(x => x.ConnectedAt).First());
                    }

                    // Must run after SelectedPartnerChanged, because the filter reads the updated
                    // SelectedPartner.ID. AddRange with the Add action raises an Add notification
                    // for the new items rather than a reset.
                    PartnerList.Clear();
                    PartnerList.AddRange(partnerList.Where(x => x.ID != SelectedPartner.ID), System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                    AddingNewPartner = false;
                }
            }).AddTo(_disposables);
        }
    }
}
