/*
 * Creates rewards for the selected partner, each with text and a point cost that must be a
 * multiple of 5, and saves them one at a time through the challenge service. The PointCost setter
 * keeps a validation message in MessageText as the user types, and the send command checks the
 * same rule again before saving. Each saved reward is kept with its new id in SentRewards, and
 * after the third one the page goes back. When the page is left, the list travels back with a
 * marker flag.
 */
using System;
using System.Collections.Generic;

using Prism.Commands;
using Prism.Navigation;
using Prism.AppModel;

using ZenroTix.Models;
using ZenroTix.Enums;
using System.Linq.Expressions;
using Plugin.CloudFirestore;
using ZenroTix.Services;

namespace ZenroTix.ViewModels
{
    public class SendRewardPageViewModel : BaseViewModel
    {
        private readonly IChallengeService _challengeService;
        private readonly IFirebaseService _firebaseService;

        public SendRewardPageViewModel(
            INavigationService navigationService,
            IFirebaseService firebaseService,
            IChallengeService challengeService)
            : base(navigationService)
        {
            _challengeService = challengeService;
            _firebaseService = firebaseService;

            SentRewards = new List<ChallengeReward>();
        }

        #region Commands

        public DelegateCommand SendRewardCommand => 
            new DelegateCommand(ExecuteSendRewardCommand).ObservesCanExecute(() => CanNavigate);
        private async void ExecuteSendRewardCommand()
        {
            CanNavigate = false;
            try
            {
                // Example: "15" passes; "12" fails silently, with the message already set by the
                // PointCost setter; non-numeric text makes Int32.Parse throw, and the catch logs
                // it.
                if (!String.IsNullOrEmpty(RewardText) && !String.IsNullOrEmpty(PointCost) && Int32.Parse(PointCost) % 5 == 0)
                {
                    ChallengeReward newReward = new ChallengeReward
                    {
                        Text = RewardText,
                        CreatedUserId = _firebaseService.UserId.Value,
                        ForPartnerUserId = SelectedPartner.UserId,
                        PointCost = int.Parse(PointCost),
                        DateAdded = new Timestamp(DateTime.Now.Date)
                    };

                    // The returned id is written onto the local copy after saving; a failed save
                    // adds nothing and leaves the form filled.
                    string newRewardId = await _challengeService.SaveSentReward(newReward);

                    DisplayToast("Reward saved!", ToastType.Success);

                    newReward.Id = newRewardId;
                    SentRewards.Add(newReward);
                    CurrentRewardCount++;

                    // The count covers rewards saved while this view model lives. The page goes
                    // back only when the count reaches exactly 3, and the fields are still cleared
                    // afterwards.
                    if (CurrentRewardCount == 3)
                        await _navigationService.GoBackAsync(null, false);

                    RewardText = string.Empty;
                    PointCost = string.Empty;
                    MessageText = string.Empty;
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

        #region Props

        public string RewardText
        {
            get => _rewardText;
            set => SetProperty(ref _rewardText, value, () => RewardText);
        }
        string _rewardText;

        public string PointCost
        {
            get => _pointCost;
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    MessageText = string.Empty;
                }
                else
                {
                    // TryParse leaves point at 0 for non-numeric text, and 0 is a multiple of 5,
                    // so "abc" shows no message; "7" gives 7 % 5 = 2 and shows it.
                    Int32.TryParse(value, out int point);

                    if (point % 5 != 0)
                    {
                        MessageText = "Points should be a multiple of 5";
                    }
                    else
                    {
                        MessageText = string.Empty;
                    }
                }

                // MessageText is updated before the new value is stored, so the message already
                // matches when PointCost raises its change.
                SetProperty(ref _pointCost, value, () => PointCost);
            }
        }
        string _pointCost;

        public string MessageText
        {
            get => _messageText;
            set => SetProperty(ref _messageText, value, () => MessageText);
        }
        string _messageText;

        public List<ChallengeReward> SentRewards { get; set; }

        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value, () => SelectedPartner);
        }
        Partner _selectedPartner;

        [AutoInitialize(false)]
        public int CurrentRewardCount
        {
            get => _currentRewardCount;
            set => SetProperty(ref _currentRewardCount, value, () => CurrentRewardCount);
        }
        int _currentRewardCount;
        #endregion
        #endregion

        #region PageEvents

        public override void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Hands the saved rewards and the return flag to the page this navigation leads to.
            parameters.Add("FromSentChallengePage", true);
            parameters.Add("SentRewards", SentRewards);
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
