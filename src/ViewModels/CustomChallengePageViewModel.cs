/*
 * Builds and sends one partner challenge at a time from typed text, a point value and an optional
 * one-, two- or three-day time limit, then keeps every challenge sent during the visit. The three
 * day flags act like a radio group that can also be cleared, and TimeLimit follows whichever flag
 * is on. Sending saves through the challenge service, stores the returned id on the local copy and
 * resets the form for the next challenge. On leaving, the accumulated list and a marker flag go
 * into the navigation parameters, so the page below can skip reloading and collect what was sent.
 */
using System;
using System.Collections.Generic;

using Prism.Commands;
using Prism.Navigation;
using Prism.AppModel;

using ZenroTix.Models;
using ZenroTix.Enums;
using System.Linq.Expressions;
using ZenroTix.Services;
using Plugin.CloudFirestore;

namespace ZenroTix.ViewModels
{
    public class CustomChallengePageViewModel : BaseViewModel
    {
        private readonly IChallengeService _challengeService;
        private readonly IFirebaseService _firebaseService;

        public CustomChallengePageViewModel(
            INavigationService navigationService,
            IFirebaseService firebaseService,
            IChallengeService challengeService)
            : base(navigationService)
        {
            _challengeService = challengeService;
            _firebaseService = firebaseService;

            // Default points for a fresh form; a successful send resets the form to the same 25.
            PointValue = 25;
            SentChallenges = new List<PartnerChallenge>();
        }

        #region Commands

        /// <summary>
        /// ObservesCanExecute ties the command to CanNavigate, so it is disabled while a send is in
        /// progress.
        /// </summary>
        public DelegateCommand<string> SetTimeLimitCommand =>
            new DelegateCommand<string>(ExecuteSetTimeLimitCommand).ObservesCanExecute(() => CanNavigate);
        private void ExecuteSetTimeLimitCommand(string limit)
        {
            try
            {
                // Non-numeric input makes int.Parse throw, and the catch only logs it; zero or
                // negative days change nothing.
                int days = int.Parse(limit);
                if (days > 0)
                {
                    // Tapping a day toggles its own flag and clears the other two, so at most one
                    // of the three is on; tapping the selected day again clears it.
                    switch (days)
                    {
                        case 1:
                            IsOneDaySelected = !IsOneDaySelected;
                            IsTwoDaySelected = false;
                            IsThreeDaySelected = false;
                            break;
                        case 2:
                            IsTwoDaySelected = !IsTwoDaySelected;
                            IsOneDaySelected = false;
                            IsThreeDaySelected = false;
                            break;
                        case 3:
                            IsThreeDaySelected = !IsThreeDaySelected;
                            IsOneDaySelected = false;
                            IsTwoDaySelected = false;
                            break;
                        default:
                            break;
                    }

                    // Example: tapping "2" with nothing selected sets TimeLimit to 2; tapping "2"
                    // again leaves no flag on, and TimeLimit drops to 0, meaning no limit.
                    if (IsOneDaySelected || IsTwoDaySelected || IsThreeDaySelected)
                    {
                        TimeLimit = days;
                    }
                    else
                    {
                        TimeLimit = 0;
                    }
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }

        public DelegateCommand SendChallengeCommand =>
            new DelegateCommand(ExecuteSendChallengeCommand).ObservesCanExecute(() => CanNavigate);
        private async void ExecuteSendChallengeCommand()
        {
            // Turning CanNavigate off blocks this and the other gated commands until the finally
            // block turns it back on, even when saving fails.
            CanNavigate = false;
            try
            {
                // Empty text makes the send do nothing: nothing is saved and no toast shows.
                if (!String.IsNullOrEmpty(ChallengeText))
                {
                    // Both dates use midnight of today's local date. With TimeLimit 3 the due date
                    // is three days later, and with 0 it equals DateAdded while HasTimeLimit is
                    // false. The (int) cast drops any fraction of PointValue, so 37.9 becomes 37.
                    PartnerChallenge newChallenge = new PartnerChallenge
                    {
                        DateAdded = new Timestamp(DateTime.Now.Date),
                        HasTimeLimit = TimeLimit > 0,
                        TimeLimit = TimeLimit,
                        CreatedUserId = _firebaseService.UserId.Value,
                        Text = ChallengeText,
                        ForPartnerUserId = SelectedPartner.UserId,
                        PointValue = (int)PointValue,
                        DueDate = new Timestamp(DateTime.Now.Date.AddDays(TimeLimit))
                    };

                    // The id is only known after the save, so it is written onto the local copy
                    // afterwards; if the save throws, the form keeps its values and nothing is
                    // added to SentChallenges.
                    string newChallengeId = await _challengeService.SaveSentChallenge(newChallenge, _firebaseService.UserId.Value, SelectedPartner);

                    DisplayToast("Challenge sent!", ToastType.Success);
                    newChallenge.Id = newChallengeId;
                    SentChallenges.Add(newChallenge);

                    // Resetting every field, including the day flags, readies the form for another
                    // challenge within the same visit.
                    ChallengeText = string.Empty;
                    PointValue = 25;
                    IsOneDaySelected = false;
                    IsTwoDaySelected = false;
                    IsThreeDaySelected = false;
                    TimeLimit = 0;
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

        /// <summary>
        /// Optional Prism auto-initialization fills this from a navigation parameter of the same
        /// name, which is how the matches and purchased pages pass in a chosen text.
        /// </summary>
        [AutoInitialize(false)]
        public string ChallengeText
        {
            get => _challengeText;
            set => SetProperty(ref _challengeText, value, () => ChallengeText);
        }
        string _challengeText;

        public double PointValue
        {
            get => _pointValue;
            set => SetProperty(ref _pointValue, value, () => PointValue);
        }
        double _pointValue;

        public int TimeLimit
        {
            get => _timeLimit;
            set => SetProperty(ref _timeLimit, value, () => TimeLimit);
        }
        int _timeLimit;

        public bool IsOneDaySelected
        {
            get => _isOneDaySelected;
            set => SetProperty(ref _isOneDaySelected, value, () => IsOneDaySelected);
        }
        bool _isOneDaySelected;

        public bool IsTwoDaySelected
        {
            get => _isTwoDaySelected;
            set => SetProperty(ref _isTwoDaySelected, value, () => IsTwoDaySelected);
        }
        bool _isTwoDaySelected;

        public bool IsThreeDaySelected
        {
            get => _isThreeDaySelected;
            set => SetProperty(ref _isThreeDaySelected, value, () => IsThreeDaySelected);
        }
        bool _isThreeDaySelected;

        [AutoInitialize(false)]
        public List<PartnerChallenge> SentChallenges { get; set; }

        /// <summary>
        /// Filled from the SelectedPartner navigation parameter; sending reads its UserId, so it
        /// must be set before a send.
        /// </summary>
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

        public override void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// The flag tells the page below that it is being returned to from a sending page, and the
        /// list hands over every challenge sent here.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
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
