/*
 * Drives a page that shows the challenges and rewards exchanged between the signed-in user and one
 * selected partner, keeping four bound lists in step with Firestore. On first arrival
 * OnNavigatedTo loads data through the challenge service and then attaches live query listeners
 * that append, replace or remove list items as documents change. Load-more commands page in
 * further items and skip any whose Id is already listed. Commands that call the service or
 * navigate turn CanNavigate off while they run, which disables the commands that observe it, and
 * the view refreshes its expanders through the ForceUpdate actions it assigns. OnSleep drops the
 * listeners, OnResume attaches them again, and Destroy disposes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ZenroTix.Enums;
using ZenroTix.Models;
using ZenroTix.Services;
using Plugin.CloudFirestore;
using Plugin.CloudFirestore.Extensions;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Reactive.Bindings.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenroTix.ViewModels
{
    public class ChallengePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the subscription made by AttachSelectedPartnerListener, kept apart from the
        /// challenge and reward sets so rebuilding those does not end it.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Owns the challenge listeners; AttachChallengeListeners disposes it and puts a new
        /// composite in its place, so calling that method again swaps the subscriptions instead of
        /// stacking duplicates.
        /// </summary>
        private CompositeDisposable _challengeDisposables = new CompositeDisposable();
        /// <summary>
        /// Same replace-on-attach pattern for the reward listeners built by AttachRewardListeners.
        /// </summary>
        private CompositeDisposable _rewardsDisposables = new CompositeDisposable();
        /// <summary>
        /// Items are matched by Id throughout; the load-more commands and the added-listeners check
        /// Id before inserting so a document is not listed twice.
        /// </summary>
        private ObservableRangeCollection<PartnerChallenge> _sentChallengeList = new ObservableRangeCollection<PartnerChallenge>();
        private ObservableRangeCollection<PartnerChallenge> _receivedChallengeList = new ObservableRangeCollection<PartnerChallenge>();
        private ObservableRangeCollection<ChallengeReward> _sentRewardsList = new ObservableRangeCollection<ChallengeReward>();
        private ObservableRangeCollection<ChallengeReward> _receivedRewardsList = new ObservableRangeCollection<ChallengeReward>();
        /// <summary>
        /// Assigned by the view and called after list changes so expanders recount their items;
        /// inside listener callbacks the calls sit in empty catches, so a missing or failing
        /// handler cannot throw out of the callback, while in commands the exception reaches
        /// LogError.
        /// </summary>
        public Action ForceUpdateSentExpander;
        public Action ForceUpdateReceivedExpander;
        public Action ForceUpdateSentRewardExpander;
        public Action ForceUpdateReceivedRewardExpander;
        private readonly IChallengeService _challengeService;
        private readonly IFirebaseService _firebaseService;
        private readonly IFirestore _firestore;
        /// <summary>
        /// A value of 1 is the sent-rewards segment, which triggers the one-time reward load in
        /// ExecuteSegmentControlSelectionCommand.
        /// </summary>
        private int _selectedViewIndex;
        /// <summary>
        /// Tracks whether another reward may be sent, kept in step with the three-reward cap used
        /// further down.
        /// </summary>
        private bool _canSendRewards;
        private Partner _selectedPartner;

        public ChallengePageViewModel(INavigationService navigationService, IFirebaseService firebaseService,
            IChallengeService challengeService) 
            : base(navigationService)
        {
            _challengeService = challengeService;
            _firebaseService = firebaseService;
            // Firestore comes from the plugin's shared instance instead of being injected, and is
            // used here only for the live listeners; one-shot reads and writes go through the
            // services.
            _firestore = CrossCloudFirestore.Current
                .Instance;
        }

        /// <summary>
        /// Fetches sent challenges only while the sent list is empty, so coming back to the page
        /// does not duplicate items; a failure is logged and leaves the lists as they were.
        /// </summary>
        private async Task GetChallengeData()
        {
            try
            {
                if (SentChallengeList.Count == 0)
                {
                    var challenges =
                        await _challengeService.GetSentChallenges(_firebaseService.UserId.Value,
                            SelectedPartner.UserId);
                    SentChallengeList.AddRange(challenges, NotifyCollectionChangedAction.Add);
                }

                if (ReceivedChallengeList.Count == 0)
                {
                    await _challengeService.GetReceivedChallenges(SelectedPartner.UserId,
                        _firebaseService.UserId.Value);
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }

        /// <summary>
        /// Pages in further sent challenges and appends only those whose Id is not listed yet; for
        /// example, a page of five where two are already listed adds three and leaves totalAdded at
        /// 3.
        /// </summary>
        private async void ExecuteLoadMoreSentChallengesCommand()
        {
            try
            {
                var challenges =
                    await _challengeService.LoadMoreSentChallenges(_firebaseService.UserId.Value,
                        SelectedPartner.UserId);

                // An empty page means there is nothing more; after the toast the loop adds
                // nothing, totalAdded stays 0 and neither the listeners nor the expander are
                // touched.
                if (challenges.Count == 0)
                {
                    DisplayToast("All sent challenges are loaded", ToastType.Warning);
                }

                var totalAdded = 0;

                foreach (var challenge in challenges)
                {
                    //check if challenge in list already
                    var existingChallenge = SentChallengeList
                        .FirstOrDefault(x => x.Id == challenge.Id);
                    if (existingChallenge == null)
                    {
                        SentChallengeList.Add(challenge);
                        totalAdded++;
                    }
                }

                //update expander so it updates the number of items and toggle
                if (totalAdded > 0)
                {
                    // Rebuilds every challenge listener, including the received query whose EndAt
                    // bound reads the service's LastReceivedChallenge at build time, so the new
                    // listeners use whatever value the service holds after this page.
                    AttachChallengeListeners();
                    ForceUpdateSentExpander();
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }

        /// <summary>
        /// Same flow as the sent version, but an empty page returns right after the toast.
        /// </summary>
        private async void ExecuteLoadMoreReceivedChallengesCommand()
        {
            try
            {
                var challenges =
                    await _challengeService.LoadMoreReceivedChallenges(SelectedPartner.UserId,
                        _firebaseService.UserId.Value);

                if (challenges.Count == 0)
                {
                    DisplayToast("All received challenges are loaded", ToastType.Warning);
                    return;
                }

                var totalAdded = 0;

                foreach (var challenge in challenges)
                {
                    //check if challenge in list already
                    var existingChallenge = ReceivedChallengeList
                        .FirstOrDefault(x => x.Id == challenge.Id);
                    if (existingChallenge == null)
                    {
                        ReceivedChallengeList.Add(challenge);
                        totalAdded++;
                    }
                }

                //update expander so it updates the number of items and toggle
                if (totalAdded > 0)
                {
                    // The received added-listener is built with EndAt at the service's last
                    // document, so rebuilding it here picks up the range as it stands after this
                    // page was loaded.
                    AttachChallengeListeners();
                    ForceUpdateReceivedExpander();
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }

        /// <summary>
        /// Finds the challenge by Id and asks the service to complete it; the list is not changed
        /// here, since the sent modified-listener removes the item once the document reports
        /// completion.
        /// </summary>
        private async void ExecuteCompleteSentChallengeCommand(string challengeId)
        {
            CanNavigate = false;
            try
            {
                var challenge = SentChallengeList.FirstOrDefault(x => x.Id == challengeId);
                if (challenge is not null)
                {
                    await _challengeService.CompleteChallenge(
                        _firebaseService.UserId.Value, SelectedPartner, challenge);
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }

            CanNavigate = true;
        }

        /// <summary>
        /// For a received challenge the service call is followed by a local change, so the badge
        /// reflects the completion before any listener event arrives.
        /// </summary>
        private async void ExecuteCompleteReceivedChallengeCommand(string challengeId)
        {
            CanNavigate = false;
            try
            {
                var partnerChallenge = ReceivedChallengeList.FirstOrDefault(x => x.Id == challengeId);
                if (partnerChallenge is not null)
                {
                    await _challengeService.CompleteChallenge(
                        _firebaseService.UserId.Value, SelectedPartner, partnerChallenge);
                    // hack to not break bindings for badge of datatriggers
                    var ind = ListHelpers.FindIndexById(ReceivedChallengeList, challengeId);
                    // Skipped once the completion has been accepted. Writing the item back to its
                    // own index raises a replace notification, so bound data triggers re-read it
                    // instead of relying on the property change alone.
                    if (!ReceivedChallengeList[ind].CompletionAccepted)
                    {
                        partnerChallenge.PartnerMarkedComplete = true;
                        ReceivedChallengeList[ind] = partnerChallenge;
                    }
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }

            CanNavigate = true;
        }

        /// <summary>
        /// CanNavigate stays off while the popup navigation is awaited, so the observing command
        /// cannot start it twice.
        /// </summary>
        private async void ExecuteSendChallengeCommand()
        {
            CanNavigate = false;
            await _navigationService.NavigateAsync("SendChallengeTypePopup");
            CanNavigate = true;
        }

        /// <summary>
        /// Deletes on the server first and only then drops the local copy; if the service throws,
        /// the list is left untouched and the error is logged.
        /// </summary>
        private async void ExecuteDeleteChallengeCommand(string id)
        {
            CanNavigate = false;
            try
            {
                await _challengeService.DeleteChallenge(id);
                //update local list
                var challenge = SentChallengeList.FirstOrDefault(x => x.Id == id);
                if (challenge is not null)
                {
                    SentChallengeList.Remove(challenge);
                    ForceUpdateSentExpander();
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }

            CanNavigate = true;
        }
        
        /// <summary>
        /// Rebuilds the challenge listeners for the current user and SelectedPartner. Sent
        /// challenges get only a modified-listener, while received challenges get added, modified
        /// and removed listeners. Every query keeps due_date on or after today's date, which is
        /// taken when the method runs.
        /// </summary>
        public void AttachChallengeListeners()
        {
            // Ends the previous subscriptions before a fresh composite receives the new ones.
            _challengeDisposables?.Dispose();
            _challengeDisposables = new CompositeDisposable();
            
            _firestore.GetCollection(PartnerChallenge.CollectionPath)
                .WhereEqualsTo("created_user_id", _firebaseService.UserId.Value)
                .WhereEqualsTo("for_partner_user_id", SelectedPartner.UserId)
                .WhereGreaterThanOrEqualsTo("due_date", DateTime.Today.Date)
                .ObserveModified()
                .Select(d => d.Document.ToObject<PartnerChallenge>())
                .Subscribe(challenge =>
                {
                    var index = ListHelpers.FindIndexById(SentChallengeList, challenge.Id);
                    // Changes to sent challenges that are not in the list are ignored; a completed
                    // one is removed and any other change replaces the item so bindings see the
                    // new values.
                    if (index > -1)
                    {
                        if (challenge.ChallengeCompleted)
                        {
                            SentChallengeList.RemoveAt(index);
                        }
                        else
                        {
                            SentChallengeList[index] = challenge;
                        }

                        try
                        {
                            ForceUpdateSentExpander();
                        }
                        catch
                        {
                        }
                    }
                }).AddTo(_challengeDisposables);

            // Received, not yet completed challenges, ordered by due_date so the query can be
            // bounded by a document with EndAt.
            var receivedObservableQuery = _firestore.GetCollection(PartnerChallenge.CollectionPath)
                .WhereEqualsTo("created_user_id", SelectedPartner.UserId)
                .WhereEqualsTo("for_partner_user_id", _firebaseService.UserId.Value)
                .WhereEqualsTo("challenge_complete", false)
                .WhereGreaterThanOrEqualsTo("due_date", DateTime.Today.Date)
                .OrderBy("due_date", true);
            // With a last received document the listener stops at it, covering the range already
            // paged in; with none the query has no upper bound.
            if (_challengeService.LastReceivedChallenge is not null)
            {
                receivedObservableQuery = receivedObservableQuery
                    .EndAt(_challengeService.LastReceivedChallenge);
            }

            receivedObservableQuery
                .ObserveAdded()
                .Where(d => ReceivedChallengeList.FirstOrDefault(i => i.Id == d.Document.Id) == null)
                .Subscribe(docs =>
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    var challenge = docs.Document.ToObject<PartnerChallenge>();
                    ReceivedChallengeList.Add(challenge);
                    // Only a server-confirmed document moves the service's last-document marker; a
                    // snapshot served from the local cache leaves it as it was.
                    if (!docs.Document.Metadata.IsFromCache)
                    {
                        _challengeService.LastReceivedChallenge = docs.Document;
                    }

                    try
                    {
                        ForceUpdateReceivedExpander();
                    }
                    catch
                    {
                    }
                }).AddTo(_challengeDisposables);

            // Same participants and date bound but without the completion filter, so an update
            // that marks a challenge complete still arrives and removes the item.
            var receivedModifiedOrRemovedQuery = _firestore.GetCollection(PartnerChallenge.CollectionPath)
                .WhereEqualsTo("created_user_id", SelectedPartner.UserId)
                .WhereEqualsTo("for_partner_user_id", _firebaseService.UserId.Value)
                .WhereGreaterThanOrEqualsTo("due_date", DateTime.Today.Date);

            receivedModifiedOrRemovedQuery
                .ObserveModified()
                .Select(d => d.Document.ToObject<PartnerChallenge>())
                .Subscribe(challenge =>
                {
                    var index = ListHelpers.FindIndexById(ReceivedChallengeList, challenge.Id);
                    if (index > -1)
                    {
                        if (challenge.ChallengeCompleted)
                        {
                            ReceivedChallengeList.RemoveAt(index);
                        }
                        else
                        {
                            ReceivedChallengeList[index] = challenge;
                        }

                        try
                        {
                            ForceUpdateReceivedExpander();
                        }
                        catch
                        {
                        }
                    }
                }).AddTo(_challengeDisposables);

            // A document leaving this query, for example by deletion, is removed by Id; the
            // expander is refreshed even when nothing matched.
            receivedModifiedOrRemovedQuery
                .ObserveRemoved()
                .Select(d => d.Document.ToObject<PartnerChallenge>())
                .Subscribe(challenge =>
                {
                    var index = ListHelpers.FindIndexById(ReceivedChallengeList, challenge.Id);
                    if (index > -1)
                    {
                        ReceivedChallengeList.RemoveAt(index);
                    }

                    try
                    {
                        ForceUpdateReceivedExpander();
                    }
                    catch
                    {
                    }
                }).AddTo(_challengeDisposables);
        }

        /// <summary>
        /// Closes the page as a modal, with CanNavigate off while the navigation is awaited.
        /// </summary>
        private async void ExecuteCloseModalCommand()
        {
            CanNavigate = false;
            await _navigationService.GoBackAsync(useModalNavigation: true);
            CanNavigate = true;
        }

        /// <summary>
        /// Keeps SelectedPartner current: a modified partner document of the user whose ID matches
        /// replaces the whole object, so the point totals read by the reward listeners come from
        /// the latest copy.
        /// </summary>
        public void AttachSelectedPartnerListener()
        {
            _firestore.GetCollection(FirebaseUser.CollectionPath)
                .GetDocument(_firebaseService.UserId.Value)
                .GetCollection(Partner.CollectionPath)
                .ObserveModified()
                .Select(d => d.Document.ToObject<Partner>())
                .Subscribe(partner =>
                {
                    if (partner.ID == SelectedPartner.ID)
                    {
                        SelectedPartner = partner;
                    }
                }).AddTo(_disposables);
        }

        /// <summary>
        /// Branch order matters: NavigateToPage forwards to another page with the partner; without
        /// FromSentChallengePage the page does a full load; with it, SentChallenges or SentRewards
        /// are merged in, and a call carrying neither list does nothing.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("NavigateToPage"))
            {
                var page = parameters["NavigateToPage"].ToString();
                if (!string.IsNullOrEmpty(page))
                {
                    NavigationParameters p = new()
                    {
                        {"SelectedPartner", SelectedPartner}
                    };
                    await _navigationService.NavigateAsync(page, p);
                }
            }
            else if (!parameters.ContainsKey("FromSentChallengePage"))
            {
                // Loading runs before the listeners are attached, so the received query is built
                // with whatever last document the service holds after the load, and the loading
                // page covers the whole sequence.
                await ShowLoadingPage();
                await GetChallengeData();
                AttachSelectedPartnerListener();
                AttachChallengeListeners();
                AttachRewardListeners();
                await HideLoadingPage();
            }
            else if (parameters.ContainsKey("SentChallenges"))
            {
                // The cast needs a List of PartnerChallenge; any other type under this key throws
                // InvalidCastException out of this async void method.
                var sentChallengeList = (List<PartnerChallenge>)parameters["SentChallenges"]!;
                if (sentChallengeList.Count > 0)
                {
                    foreach (var i in sentChallengeList)
                    {
                        // Inserting each at index 0 puts the batch on top in reverse: sending a,
                        // b, c leaves c, b, a above the older items.
                        SentChallengeList.Insert(0, i);
                    }

                    ForceUpdateSentExpander();
                }

                // The received expander is refreshed even when the batch was empty.
                ForceUpdateReceivedExpander();
            }
            else if (parameters.ContainsKey("SentRewards"))
            {
                var sentRewards = (List<ChallengeReward>)parameters["SentRewards"]!;
                foreach (var i in sentRewards)
                {
                    SentRewardsList.Add(i);
                }

                // Three is the sent-reward cap: reaching it here turns sending off, while the
                // segment load with fewer than three and a successful deletion turn it on again.
                if (SentRewardsList.Count == 3)
                {
                    CanSendRewards = false;
                }
                ForceUpdateSentRewardExpander();
            }
        }

        /// <summary>
        /// Nothing is released on leaving; listeners stay attached until OnSleep or Destroy.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Each Attach method builds its queries from the current user and SelectedPartner, so the
        /// listeners restored here match the partner as it was last updated.
        /// </summary>
        public override void OnResume()
        {
            AttachSelectedPartnerListener();
            AttachChallengeListeners();
            AttachRewardListeners();
        }

        public override void OnSleep()
        {
            // Sleeping disposes all subscriptions; OnResume attaches them again. _disposables is
            // readonly, so it is cleared rather than disposed and can take the new ones.
            _disposables.Clear();
            _challengeDisposables.Dispose();
            _rewardsDisposables.Dispose();
        }

        /// <summary>
        /// Unlike OnSleep, _disposables is disposed here, so anything added to it later would be
        /// disposed at once.
        /// </summary>
        public override void Destroy()
        {
            _disposables.Dispose();
            _challengeDisposables.Dispose();
            _rewardsDisposables.Dispose();
        }

        /// <summary>
        /// Passes the partner and the number of rewards already sent to the reward page.
        /// </summary>
        private async void ExecuteSendRewardCommand()
        {
            CanNavigate = false;
            NavigationParameters p = new()
            {
                {"SelectedPartner", SelectedPartner},
                {"CurrentRewardCount", SentRewardsList.Count}
            };
            await _navigationService.NavigateAsync("SendRewardPage", p);
            CanNavigate = true;
        }

        /// <summary>
        /// After a successful delete sending is enabled again, even when the reward was not in the
        /// local list; if the service throws, CanSendRewards keeps its value.
        /// </summary>
        private async void ExecuteDeleteRewardCommand(string id)
        {
            CanNavigate = false;
            try
            {
                await _challengeService.DeleteReward(id);
                //update local list
                var reward = SentRewardsList.FirstOrDefault(x => x.Id == id);
                if (reward is not null)
                {
                    SentRewardsList.Remove(reward);
                    ForceUpdateSentRewardExpander();
                }

                CanSendRewards = true;
            }
            catch (Exception e)
            {
                LogError(e);
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Loads sent rewards once, the first time the sent-rewards segment is shown with an empty
        /// list; this command does not observe CanNavigate, so it stays enabled while other actions
        /// run.
        /// </summary>
        private async void ExecuteSegmentControlSelectionCommand()
        {
            CanNavigate = false;
            //load rewards on select of sent rewards
            try
            {
                if (SelectedViewIndex == 1 && SentRewardsList.Count == 0)
                {
                    SentRewardsList.Clear();
                    var rewards =
                        await _challengeService.GetSentRewards(_firebaseService.UserId.Value, SelectedPartner.UserId);

                    // Two loaded rewards enable sending; three leave CanSendRewards as it was.
                    if (rewards.Count < 3)
                    {
                        CanSendRewards = true;
                    }

                    SentRewardsList.AddRange(rewards, NotifyCollectionChangedAction.Add);
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Reads Id, text and cost from the listed reward and hands them to the service; an Id not
        /// in the list does nothing, and the item itself is updated later by the received
        /// modified-listener.
        /// </summary>
        private async void ExecuteRedeemRewardCommand(string rewardId)
        {
            CanNavigate = false;
            try
            {
                var ind = ListHelpers.FindIndexById(ReceivedRewardsList, rewardId);
                if (ind > -1)
                {
                    var reward = ReceivedRewardsList[ind];
                    await _challengeService.RedeemReward(reward.Id, reward.Text, reward.PointCost, SelectedPartner,
                        _firebaseService.UserId.Value);
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Rebuilds the reward listeners: sent rewards are only updated in place, while received
        /// rewards are appended, updated and removed. None of these queries has a date bound, and
        /// received rewards are ordered by is_redeemed.
        /// </summary>
        public void AttachRewardListeners()
        {
            _rewardsDisposables?.Dispose();
            _rewardsDisposables = new CompositeDisposable();

            _firestore.GetCollection(ChallengeReward.CollectionPath)
                .WhereEqualsTo("created_user_id", _firebaseService.UserId.Value)
                .WhereEqualsTo("for_partner_user_id", SelectedPartner.UserId)
                .ObserveModified()
                .Select(d => d.Document.ToObject<ChallengeReward>())
                .Subscribe(reward =>
                {
                    // Sent rewards not in the list are ignored, so this listener never adds items;
                    // new ones come in through navigation or the segment load.
                    var index = ListHelpers.FindIndexById(SentRewardsList, reward.Id);
                    if (index > -1)
                    {
                        SentRewardsList[index] = reward;
                        try
                        {
                            ForceUpdateSentRewardExpander();
                        }
                        catch
                        {
                        }
                    }
                })
                .AddTo(_rewardsDisposables);

            var receivedObservableQuery = _firestore.GetCollection(ChallengeReward.CollectionPath)
                .WhereEqualsTo("created_user_id", SelectedPartner.UserId)
                .WhereEqualsTo("for_partner_user_id", _firebaseService.UserId.Value)
                .OrderBy("is_redeemed");

            receivedObservableQuery
                .ObserveAdded()
                .Where(d => ReceivedRewardsList.FirstOrDefault(i => i.Id == d.Document.Id) == null)
                .Subscribe(docs =>
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    var reward = docs.Document.ToObject<ChallengeReward>();
                    // HasEnoughPoints is set from the partner's current point total at the moment
                    // the reward arrives; it stays false when the cost is higher. The
                    // modified-listener below makes the same check on the reward it puts in.
                    if (reward.PointCost <= SelectedPartner.CurrentUserChallengePoints)
                    {
                        reward.HasEnoughPoints = true;
                    }

                    ReceivedRewardsList.Add(reward);

                    try
                    {
                        ForceUpdateReceivedRewardExpander();
                    }
                    catch
                    {
                    }
                }).AddTo(_rewardsDisposables);

            receivedObservableQuery
                .ObserveModified()
                .Select(d => d.Document.ToObject<ChallengeReward>())
                .Subscribe(reward =>
                {
                    var index = ListHelpers.FindIndexById(ReceivedRewardsList, reward.Id);
                    if (index > -1)
                    {
                        // Recomputed on every change from the partner's current total; a cost of
                        // 50 gives false with 40 points and true with 60.
                        reward.HasEnoughPoints = reward.PointCost <= SelectedPartner.CurrentUserChallengePoints;
                        ReceivedRewardsList[index] = reward;

                        try
                        {
                            ForceUpdateReceivedRewardExpander();
                        }
                        catch
                        {
                        }
                    }
                })
                .AddTo(_rewardsDisposables);

            receivedObservableQuery
                .ObserveRemoved()
                .Select(d => d.Document.ToObject<ChallengeReward>())
                .Subscribe(reward =>
                {
                    // Removed by Id, with the refresh running even when the reward was not listed.
                    var index = ListHelpers.FindIndexById(ReceivedRewardsList, reward.Id);
                    if (index > -1)
                    {
                        ReceivedRewardsList.RemoveAt(index);
                    }

                    try
                    {
                        ForceUpdateReceivedRewardExpander();
                    }
                    catch
                    {
                    }
                }).AddTo(_rewardsDisposables);
        }
        
        /// <summary>
        /// Each getter builds a new DelegateCommand; those that observe CanNavigate are disabled
        /// while it is false.
        /// </summary>
        public DelegateCommand CloseModalCommand =>
            new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand SegmentControlSelectionCommand =>
            new DelegateCommand(ExecuteSegmentControlSelectionCommand);

        public DelegateCommand<string> CompleteSentChallengeCommand =>
            new DelegateCommand<string>(ExecuteCompleteSentChallengeCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand<string> CompleteReceivedChallengeCommand =>
            new DelegateCommand<string>(ExecuteCompleteReceivedChallengeCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand SendChallengeCommand =>
            new DelegateCommand(ExecuteSendChallengeCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand SendRewardCommand =>
            new DelegateCommand(ExecuteSendRewardCommand).ObservesCanExecute(() => CanNavigate);

        /// <summary>
        /// Load-more commands do not observe CanNavigate, so they can run while another action
        /// holds it off.
        /// </summary>
        public DelegateCommand LoadMoreSentChallengesCommand =>
            new DelegateCommand(ExecuteLoadMoreSentChallengesCommand);

        public DelegateCommand LoadMoreReceivedChallengesCommand =>
            new DelegateCommand(ExecuteLoadMoreReceivedChallengesCommand);

        public DelegateCommand<string> DeleteRewardCommand =>
            new DelegateCommand<string>(ExecuteDeleteRewardCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand<string> RedeemRewardCommand => new DelegateCommand<string>(ExecuteRedeemRewardCommand)
            .ObservesCanExecute(() => CanNavigate);

        public DelegateCommand<string> DeleteChallengeCommand =>
            new DelegateCommand<string>(ExecuteDeleteChallengeCommand).ObservesCanExecute(() => CanNavigate);


        public int SelectedViewIndex
        {
            get => _selectedViewIndex;
            set => SetProperty(ref _selectedViewIndex, value);
        }

        /// <summary>
        /// The listener lambdas read these properties on each event, so a list replaced through the
        /// setter is the one they update.
        /// </summary>
        public ObservableRangeCollection<PartnerChallenge> SentChallengeList
        {
            get => _sentChallengeList;
            set => SetProperty(ref _sentChallengeList, value);
        }

        public ObservableRangeCollection<PartnerChallenge> ReceivedChallengeList
        {
            get => _receivedChallengeList;
            set => SetProperty(ref _receivedChallengeList, value);
        }

        public ObservableRangeCollection<ChallengeReward> SentRewardsList
        {
            get => _sentRewardsList;
            set => SetProperty(ref _sentRewardsList, value);
        }

        public ObservableRangeCollection<ChallengeReward> ReceivedRewardsList
        {
            get => _receivedRewardsList;
            set => SetProperty(ref _receivedRewardsList, value);
        }

        public bool CanSendRewards
        {
            get => _canSendRewards;
            set => SetProperty(ref _canSendRewards, value);
        }

        /// <summary>
        /// Every service call and listener reads SelectedPartner.UserId, so it must be set before
        /// the loading branch of OnNavigatedTo runs; the partner listener swaps in a fresh copy
        /// whenever the document changes.
        /// </summary>
        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }
    }
}
