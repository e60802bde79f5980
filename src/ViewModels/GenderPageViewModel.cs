/*
 * Page view model where the current user picks their own sex. The select commands only toggle the
 * two mutually exclusive flags. Continue needs one flag set and compares the choice with the
 * stored value. A confirmed change shows a loading page, saves the value, deletes the
 * questionnaire of every listed partner in modify mode, then goes back, passing NavigateToPage
 * unless modifying. An unchanged choice just goes back.
 */
using Acr.UserDialogs;
using ZenroTix.Services;
using Plugin.FirebaseAnalytics;
using Plugin.FirebasePushNotification;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;

namespace ZenroTix.ViewModels
{
    public class GenderPageViewModel : BaseViewModel
    {
        private readonly IFirebaseService _firebaseService;
        private readonly IPartnerService _partnerService;
        private readonly IQuestionnaireService _questionnaireService;
        private bool _isMaleSelected;
        private bool _isFemaleSelected;

        public DelegateCommand ContinueCommand => new DelegateCommand(ExecuteContinueCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand SelectMaleCommand => new DelegateCommand(ExecuteSelectMaleCommand);

        public DelegateCommand SelectFemaleCommand => new DelegateCommand(ExecuteSelectFemaleCommand);

        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);

        public bool IsMaleSelected
        {
            get => _isMaleSelected;
            set
            {
                // Setting one flag true clears the other through its setter, so at most one is
                // true.
                if (value)
                {
                    IsFemaleSelected = false;
                }

                SetProperty(ref _isMaleSelected, value);
            }
        }

        public bool IsFemaleSelected
        {
            get => _isFemaleSelected;
            set
            {
                if (value)
                {
                    IsMaleSelected = false;
                }

                SetProperty(ref _isFemaleSelected, value);
            }
        }

        [AutoInitialize(false)]
        public bool IsModifyingGender { get; set; }

        [AutoInitialize(false)]
        public string NavigatingToPage { get; set; }

        public GenderPageViewModel(
            INavigationService navigationService,
            IPartnerService partnerService,
            IFirebaseService firebaseService,
            IQuestionnaireService questionnaireService)
            : base(navigationService)
        {
            _firebaseService = firebaseService;
            _partnerService = partnerService;
            _questionnaireService = questionnaireService;
        }

        private async void ExecuteCloseModalCommand()
        {
            CanNavigate = false;
            await _navigationService.GoBackAsync(null, true, true);
            CanNavigate = true;
        }

        private void ExecuteSelectMaleCommand()
        {
            // Tapping the selected option again clears it and leaves neither selected, which
            // Continue then rejects.
            IsMaleSelected = !IsMaleSelected;
        }

        private void ExecuteSelectFemaleCommand()
        {
            IsFemaleSelected = !IsFemaleSelected;
        }

        private async void ExecuteContinueCommand()
        {
            CanNavigate = false;
            // With nothing selected the page stays open and CanNavigate is restored.
            if (!IsMaleSelected && !IsFemaleSelected)
            {
                CanNavigate = true;

                return;
            }

            NavigationParameters navParameters = null;

            try
            {
                // Since the flags are exclusive, female is chosen only when male is not set.
                var currentUserGender = IsMaleSelected ? "male" : "female";

                // When the choice matches the stored value, navParameters is still null. So the
                // page goes back without NavigateToPage, even in first-time mode.
                if (currentUserGender != _firebaseService.CurrentFirebaseUser.Value.Gender)
                {
                    var confirmSelection = await UserDialogs.Instance.ConfirmAsync(
                        IsMaleSelected ? "You have a penis. Is that correct?" : "You have a vagina. Is that correct?",
                        null,
                        "Yes",
                        "No");

                    // Declining leaves the page open, and CanNavigate is restored at the end.
                    if (confirmSelection)
                    {
                        await ShowLoadingPage();

                        // Set the current user's gender
                        await _partnerService.UpdateCurrentUserGender(_firebaseService.UserId.Value, currentUserGender);

                        // If the current user is changing their gender, we need to remake their questionnaires for their partners
                        if (IsModifyingGender)
                        {
                            // The partners are deleted one at a time after the gender is saved. A
                            // throw midway ends the loop with the new gender stored and only the
                            // earlier partners' questionnaires removed.
                            foreach (var partner in _firebaseService.CurrentFirebaseUserPartnerList.Value)
                            {
                                await _questionnaireService.DeleteQuestionnaire(_firebaseService.UserId.Value, partner);
                            }
                        }

                        await HideLoadingPage();

                        if (!IsModifyingGender)
                        {
                            navParameters = new NavigationParameters()
                            {
                                { "NavigateToPage", NavigatingToPage }
                            };
                        }

                        await _navigationService.GoBackAsync(navParameters, true, true);
                    }
                }
                else
                {
                    await _navigationService.GoBackAsync(navParameters, true, true);
                }
            }
            catch (Exception ex)
            {
                // Any throw from the dialog, the saves or the navigation ends here. The page goes
                // back without parameters and the error is logged.
                await _navigationService.GoBackAsync(null, true, true);
                LogError(ex);
            }

            CanNavigate = true;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The options are pre-selected only in modify mode, from the current user's stored
            // value. Any other value leaves both unselected.
            if (IsModifyingGender)
            {
                if (_firebaseService.CurrentFirebaseUser.Value.Gender == "male")
                {
                    IsMaleSelected = true;
                }
                else if (_firebaseService.CurrentFirebaseUser.Value.Gender == "female")
                {
                    IsFemaleSelected = true;
                }
            }
        }

        public override void OnResume()
        {
        }
    }
}
