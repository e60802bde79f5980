/*
 * Asks which kind of challenge to send and reports the choice to the page beneath when the popup
 * closes. Each command records one choice in a private flag and goes back, and OnNavigatedFrom
 * then turns the flags into a NavigateToPage parameter naming the page to open. A purchased choice
 * is redirected to the upgrade page when the current user is not upgraded.
 */
using System;
using Prism.Commands;
using Prism.Navigation;
using ZenroTix.Services;

namespace ZenroTix.ViewModels
{
    public class SendChallengeTypePopupViewModel : BaseViewModel
    {
        private readonly IFirebaseService _firebaseService;

        /// <summary>
        /// Each command sets one flag. If several were ever set, OnNavigatedFrom would pick Custom,
        /// then Matches, then Purchased, then NeedsUpgrade.
        /// </summary>
        private bool CustomSelected;
        private bool MatchesSelected;
        private bool PurchasedSelected;
        private bool NeedsUpgrade;

        public SendChallengeTypePopupViewModel(
            INavigationService navigationService,
            IFirebaseService firebaseService)
            : base(navigationService)
        {
            _firebaseService = firebaseService;
        }

        #region Commands

        public DelegateCommand CustomChallengePageCommand => 
            new DelegateCommand(ExecuteCustomChallengePageCommand).ObservesCanExecute(() => CanNavigate);
        private async void ExecuteCustomChallengePageCommand()
        {
            CanNavigate = false;
            // The flag is set before going back because OnNavigatedFrom runs as part of
            // GoBackAsync and reads it.
            CustomSelected = true;

            await _navigationService.GoBackAsync(null, false);

            CanNavigate = true;
        }

        public DelegateCommand MatchChallengePageCommand => 
            new DelegateCommand(ExecuteMatchChallengePageCommand).ObservesCanExecute(() => CanNavigate);
        private async void ExecuteMatchChallengePageCommand()
        {
            CanNavigate = false;
            MatchesSelected = true;

            await _navigationService.GoBackAsync(null, true);

            CanNavigate = true;
        }
        
        public DelegateCommand PurchasedChallengePageCommand => 
            new DelegateCommand(ExecutePurchasedChallengePageCommand).ObservesCanExecute(() => CanNavigate);
        private async void ExecutePurchasedChallengePageCommand()
        {
            CanNavigate = false;

            // Checks the upgrade status of the current user held by the Firebase service.
            if (!_firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded)
            {
                NeedsUpgrade = true;
            }
            else
            {
                PurchasedSelected = true;
            }

            await _navigationService.GoBackAsync(null, true);

            CanNavigate = true;
        }

        #endregion

        #region PageEvents

        public override void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (CustomSelected)
            {
                parameters.Add("NavigateToPage", "CustomChallengePage");
            }
            else if (MatchesSelected)
            {
                parameters.Add("NavigateToPage", "MatchesChallengePage");
            }
            else if (PurchasedSelected)
            {
                parameters.Add("NavigateToPage", "PurchasedChallengesPage");
            }
            else if (NeedsUpgrade)
            {
                parameters.Add("NavigateToPage", "UpgradePage");
            }
            else
            {
                // With no choice recorded, as when the popup is closed without a command, the page
                // beneath receives an empty page name.
                parameters.Add("NavigateToPage", "");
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
