/*
 * Shows cards for confession questions the current user has not answered yet, plus a paged history
 * of given answers, for the user and a selected partner. OnNavigatedTo drives
 * RefreshNewConfessions, which first loads both users' metadata and fills two id lists of answered
 * Order values. It then unlocks confessions earned through achievements, builds the card list from
 * the free tier or the upgraded series, and loads the answered history. The two id lists are
 * shared state: cards from every source are filtered by AnsweredConfessionIdList and flagged from
 * PartnerAnsweredConfessionIdList. A card answered on AnswerConfessionPage comes back as a
 * navigation parameter and is moved from the card list to the top of the history.
 */
using Acr.UserDialogs;
using ZenroTix.Enums;
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services;
using Prism.AppModel;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ZenroTix.ViewModels
{
    public class ConfessionsPageViewModel : BaseViewModel
    {
        readonly IConfessionService _confessionService;
        readonly IFirebaseService _firebaseService;

        /// <summary>
        /// Order values of confessions the current user has answered, and cards with these values
        /// are left out. The list is replaced on every refresh and extended when an answer comes
        /// back from AnswerConfessionPage.
        /// </summary>
        List<int> AnsweredConfessionIdList
        {
            get;
            set;
        } = new List<int>();

        /// <summary>
        /// Order values the selected partner has answered. Matching cards and answers get
        /// HasPartnerAnswered set.
        /// </summary>
        List<int> PartnerAnsweredConfessionIdList
        {
            get;
            set;
        } = new List<int>();

        /// <summary>
        /// Gates OnLoadMore for the history. It turns false once a page of fewer than 8 answers
        /// arrives, and after that every load returns an empty list.
        /// </summary>
        bool HasMoreAnsweredConfessions = true;

        /// <summary>
        /// Each command property builds a new command on every read. Only CloseModalCommand follows
        /// CanNavigate.
        /// </summary>
        public DelegateCommand<ConfessionAnswer> ViewConfessionCommand => new DelegateCommand<ConfessionAnswer>(ExecuteViewConfessionCommand);
        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand AnswerConfessionCommand => new DelegateCommand(ExecuteAnswerConfessionCommand);

        public DelegateCommand UpgradeCommand => new DelegateCommand(ExecuteUpgradeCommand);

        ObservableRangeCollection<Confession> _confessionList = new ObservableRangeCollection<Confession>();
        InfiniteScrollCollection<ConfessionAnswer> _answeredConfessionList = new InfiniteScrollCollection<ConfessionAnswer>();

        /// <summary>
        /// Index of the shown card in ConfessionList. The answer command sends the card at this
        /// index, and a returning answer removes the card at this index.
        /// </summary>
        int _currentConfessionPosition;
        Confession _currentConfession;
        string _emptyConfessionsListText;
        bool _isLoading;
        private Partner _selectedPartner;

        public ObservableRangeCollection<Confession> ConfessionList
        {
            get { return _confessionList; }
            set
            {
                SetProperty(ref _confessionList, value);
            }
        }

        public InfiniteScrollCollection<ConfessionAnswer> AnsweredConfessionList
        {
            get { return _answeredConfessionList; }
            set
            {
                SetProperty(ref _answeredConfessionList, value);
            }
        }

        public int CurrentConfessionPosition
        {
            get { return _currentConfessionPosition; }
            set
            {
                SetProperty(ref _currentConfessionPosition, value);
            }
        }

        public Confession CurrentConfession
        {
            get { return _currentConfession; }
            set
            {
                SetProperty(ref _currentConfession, value);
            }
        }

        public string EmptyConfessionsListText
        {
            get { return _emptyConfessionsListText; }
            set
            {
                SetProperty(ref _emptyConfessionsListText, value);
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get { return _selectedPartner; }
            set { SetProperty(ref _selectedPartner, value); }
        }
        #region Constructors

        public ConfessionsPageViewModel(INavigationService navigationService,
                              IFirebaseService firebaseService,
                                        IConfessionService confessionsService) : base(navigationService)
        {
            _confessionService = confessionsService;
            _firebaseService = firebaseService;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Closes the page with modal back navigation. CanNavigate is false while this runs, which
        /// disables the command.
        /// </summary>
        async void ExecuteCloseModalCommand()
        {
            CanNavigate = false;
            await _navigationService.GoBackAsync(null, true, true);
            CanNavigate = true;
        }

        async void ExecuteUpgradeCommand()
        {
            try
            {
                CanNavigate = false;
                // Users who have already upgraded get no navigation. Others open UpgradePage
                // modally inside a navigation page.
                if (!_firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded)
                {
                    await _navigationService.NavigateAsync("NavigationPage/UpgradePage", null, true);
                }

                CanNavigate = true;
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }


        async void ExecuteAnswerConfessionCommand()
        {
            try
            {
                CanNavigate = false;

                // The card at CurrentConfessionPosition and the partner go to AnswerConfessionPage
                // under keys matching its property names. Its reply arrives in OnNavigatedTo under
                // "ConfessionAnswer".
                var navigationParams = new NavigationParameters
                {
                    {"Confession", ConfessionList[CurrentConfessionPosition] },
                    { "SelectedPartner", SelectedPartner }
                };
                await _navigationService.NavigateAsync("AnswerConfessionPage", navigationParams, false, true);
                CanNavigate = true;
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        async void ExecuteViewConfessionCommand(ConfessionAnswer answeredConfession)
        {
            try
            {
                var navigationParams = new NavigationParameters
                {
                    {"ConfessionAnswer", answeredConfession },
                    { "SelectedPartner", SelectedPartner }
                };
                // Opens the chosen answer for viewing, non-modal and animated.
                await _navigationService.NavigateAsync("ViewConfessionAnswerPage", navigationParams, false, true);
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        /// <summary>
        /// Appends to ConfessionList without clearing it; the upgrade path in OnNavigatedTo clears
        /// it first. A failure before the history step is logged and closes the page with modal
        /// back navigation. A failure inside the history step is only logged, and the cards stay.
        /// IsLoading is reset on every path.
        /// </summary>
        async Task RefreshNewConfessions()
        {
            try
            {
                try
                {
                    IsLoading = true;

                    EmptyConfessionsListText = "Loading Confessions...";
                    var combinedMetadata = await _confessionService.GetConfessionUserMetadata(_firebaseService.UserId.Value, SelectedPartner);

                    // Must run before any filtering below, because every card source checks the
                    // two id lists.
                    PopulateAnsweredIdLists(combinedMetadata);

                    // Example: with 5 achievements and 3 purchased confessions, UnlockConfessions
                    // receives 3 and 5. Whatever it returns is appended to the user's purchased
                    // list so that GetCurrentUserUnlockedConfessions includes it, and the toast
                    // shows only when something came back.
                    if (_firebaseService.CurrentFirebaseUser.Value.AchievementList.Count > combinedMetadata.CurrentUserMetadata.PurchasedConfessions.Count)
                    {
                        var confessions = await _confessionService.UnlockConfessions(_firebaseService.UserId.Value, combinedMetadata.CurrentUserMetadata.PurchasedConfessions.Count, _firebaseService.CurrentFirebaseUser.Value.AchievementList.Count);

                        if (confessions.Count > 0)
                        {
                            combinedMetadata.CurrentUserMetadata.PurchasedConfessions.AddRange(confessions);
                            DisplayToast("New Confessions have been unlocked!", ToastType.Success);
                        }
                    }

                    var confessionList = new List<Confession>();
                    // Free users get the free series minus answered cards, followed by one
                    // Confession with UpgradeCard set. That card is a placeholder, not a question.
                    if (!_firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded)
                    {
                        var freetierQuestions = await _confessionService.GetFreeConfessionSeries();

                        foreach (var item in freetierQuestions)
                        {
                            if (PartnerAnsweredConfessionIdList.Contains(item.Order))
                            {
                                item.HasPartnerAnswered = true;
                            }
                        }

                        confessionList.AddRange(freetierQuestions.Where(x => { return !AnsweredConfessionIdList.Contains(x.Order); }));

                        confessionList.Add(new Confession() { UpgradeCard = true });
                    }
                    else
                    {
                        // Upgraded users get series 1 minus answered cards. Series 2 is fetched
                        // only when every card of series 1 has been answered.
                        var confessionSeries = await _confessionService.GetConfessionSeries(1);
                        confessionList.AddRange(confessionSeries.ConfessionList.Where(x => { return !AnsweredConfessionIdList.Contains(x.Order); }));
                        if (confessionList.Count == 0)
                        {
                            confessionSeries = await _confessionService.GetConfessionSeries(2);
                            confessionList.AddRange(confessionSeries.ConfessionList.Where(x => { return !AnsweredConfessionIdList.Contains(x.Order); }));
                        }
                    }

                    // Unlocked cards come after the series cards, and for free users after the
                    // upgrade card. The current user's cards come first, then the partner's cards
                    // that the user does not own.
                    confessionList.AddRange(GetCurrentUserUnlockedConfessions(combinedMetadata));

                    confessionList.AddRange(GetSelectedPartnerUnlockedConfessions(combinedMetadata));

                    foreach (var confession in confessionList)
                    {
                        ConfessionList.Add(confession);
                    }

                    // The empty text reflects the whole ConfessionList, including cards kept from
                    // earlier refreshes.
                    if (ConfessionList.Count > 0)
                    {
                        EmptyConfessionsListText = string.Empty;
                    }
                    else
                    {
                        EmptyConfessionsListText = "No more questions available right now";
                    }

                    try
                    {
                        var answeredConfessions = await _confessionService.GetAnsweredConfessionList(_firebaseService.UserId.Value, SelectedPartner);

                        foreach (var item in answeredConfessions)
                        {
                            if (PartnerAnsweredConfessionIdList.Contains(item.ConfessionOrder))
                            {
                                item.HasPartnerAnswered = true;
                            }
                        }

                        HasMoreAnsweredConfessions = true;

                        // A new collection replaces the old history so that OnLoadMore is attached
                        // when it is created. The first page is added after the assignment.
                        AnsweredConfessionList = new InfiniteScrollCollection<ConfessionAnswer>
                        {
                            OnLoadMore = async () =>
                            {
                                if (HasMoreAnsweredConfessions)
                                {
                                    var answeredConfession = AnsweredConfessionList.Last();

                                    var oldAnsweredConfessionList = await _confessionService.GetMoreAnsweredConfessionList(_firebaseService.UserId.Value, SelectedPartner);

                                    // Pages are taken to hold 8 answers. A page of 5 marks the
                                    // end, so the next OnLoadMore returns an empty list without
                                    // calling the service.
                                    if (oldAnsweredConfessionList.Count < 8)
                                    {
                                        HasMoreAnsweredConfessions = false;
                                    }

                                    foreach (var item in oldAnsweredConfessionList)
                                    {
                                        if (PartnerAnsweredConfessionIdList.Contains(item.ConfessionOrder))
                                        {
                                            item.HasPartnerAnswered = true;
                                        }
                                    }

                                    return oldAnsweredConfessionList;
                                }

                                return new List<ConfessionAnswer>();
                            }
                        };

                        AnsweredConfessionList.AddRange(answeredConfessions);

                        // Same end check for the first page: 8 or more answers leaves paging on.
                        if (answeredConfessions.Count < 8)
                        {
                            HasMoreAnsweredConfessions = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError(ex);
                    }
                    finally
                    {
                        IsLoading = false;
                    }
                }
                catch (Exception ex)
                {
                    // Leaves the page when loading the metadata or the cards fails.
                    IsLoading = false;
                    LogError(ex);
                    await _navigationService.GoBackAsync(null, true, true);
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// There are three kinds of arrival. If the "ConfessionAnswer" key is present, the lists
        /// are updated in place and the method returns with no refresh and no base call;
        /// AnswerConfessionPageViewModel adds that key on every departure. If "DidUpgrade" is true,
        /// the cards are cleared and refreshed once. If there is no "DidUpgrade" key, the cards are
        /// refreshed. With "DidUpgrade" false nothing is reloaded.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("ConfessionAnswer"))
            {
                // this is from the answered confession page

                if (parameters["ConfessionAnswer"] != null)
                {
                    // Reached only when a saved answer came back. The card at
                    // CurrentConfessionPosition is taken as the answered one and is removed by
                    // reference.
                    var currentQuestion = ConfessionList[CurrentConfessionPosition];

                    ConfessionList.Remove(currentQuestion);

                    if (ConfessionList.Count <= 0)
                    {
                        EmptyConfessionsListText = "No more questions available right now";
                    }

                    var answeredConfession = (ConfessionAnswer)parameters["ConfessionAnswer"];
                    if (PartnerAnsweredConfessionIdList.Contains(answeredConfession.ConfessionOrder))
                    {
                        answeredConfession.HasPartnerAnswered = true;
                    }

                    // The new answer goes to the top of the history. Its Order is added to
                    // AnsweredConfessionIdList so the card stays filtered until the next refresh
                    // rebuilds the list.
                    AnsweredConfessionList.Insert(0, answeredConfession);

                    AnsweredConfessionIdList.Add(currentQuestion.Order);
                }

                return;
            }
            else if (parameters.ContainsKey("DidUpgrade") && (bool)parameters["DidUpgrade"])
            {
                // this is from the upgrade page

                ConfessionList.Clear();
                await RefreshNewConfessions();
            }

            if (!parameters.ContainsKey("DidUpgrade"))
            {
                await RefreshNewConfessions();
            }

            base.OnNavigatedTo(parameters);
        }

        /// <summary>
        /// Cards the current user unlocked and has not answered. Insert(0) reverses the source
        /// order.
        /// </summary>
        List<Confession> GetCurrentUserUnlockedConfessions(ConfessionUserMetadataCombined combinedMetadata)
        {
            var confessionList = new List<Confession>();

            // Sets HasPartnerAnswered on the metadata objects themselves. Example: purchased
            // Orders 10, 11 and 12 with 11 answered returns 12 and then 10.
            foreach (var confession in combinedMetadata.CurrentUserMetadata.PurchasedConfessions.Where(x => { return !AnsweredConfessionIdList.Contains(x.Order); }))
            {
                if (PartnerAnsweredConfessionIdList.Contains(confession.Order))
                {
                    confession.HasPartnerAnswered = true;
                }

                confessionList.Insert(0, confession);
            }

            return confessionList;
        }

        /// <summary>
        /// Rebuilds both id lists from the metadata. A null at any level yields an empty list, so
        /// that side filters or flags no card.
        /// </summary>
        private void PopulateAnsweredIdLists(ConfessionUserMetadataCombined combinedMetadata)
        {
            if (combinedMetadata != null && combinedMetadata.CurrentUserMetadata != null && combinedMetadata.CurrentUserMetadata.AnsweredConfessionsByPartner != null)
            {
                AnsweredConfessionIdList = combinedMetadata.CurrentUserMetadata.AnsweredConfessionsByPartner.Select(x => { return x.ConfessionOrder; }).ToList();
            }
            else
            {
                AnsweredConfessionIdList = new List<int>();
            }

            if (combinedMetadata != null && combinedMetadata.SelectedPartnerMetadata != null && combinedMetadata.SelectedPartnerMetadata.AnsweredConfessionsByPartner != null)
            {
                PartnerAnsweredConfessionIdList = combinedMetadata.SelectedPartnerMetadata.AnsweredConfessionsByPartner.Select(x => { return x.ConfessionOrder; }).ToList();
            }
            else
            {
                PartnerAnsweredConfessionIdList = new List<int>();
            }
        }

        /// <summary>
        /// Returns cards the partner unlocked that the current user has neither answered nor
        /// purchased, so a confession owned by both appears once, through
        /// GetCurrentUserUnlockedConfessions. Example: the partner owns 20 and 21 and the user owns
        /// 21, so only 20 is added. Insert(0) reverses the order. Both metadata objects and their
        /// purchased lists must be non-null here.
        /// </summary>
        List<Confession> GetSelectedPartnerUnlockedConfessions(ConfessionUserMetadataCombined combinedMetadata)
        {
            var confessionList = new List<Confession>();

            foreach (var confession in combinedMetadata.SelectedPartnerMetadata.PurchasedConfessions.Where(x => { return !AnsweredConfessionIdList.Contains(x.Order); }))
            {
                var hasPurchasedCurrentConfession = combinedMetadata.CurrentUserMetadata.PurchasedConfessions.FirstOrDefault(x => x.Order == confession.Order);
                if (hasPurchasedCurrentConfession == null)
                {
                    if (PartnerAnsweredConfessionIdList.Contains(confession.Order))
                    {
                        confession.HasPartnerAnswered = true;
                    }

                    confessionList.Insert(0, confession);

                }
            }

            return confessionList;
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
        #endregion Methods
    }
}
