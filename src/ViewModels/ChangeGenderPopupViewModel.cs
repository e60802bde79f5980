/*
 * Popup view model that sets a partner's sex to "male" or "female". Each select command asks for
 * confirmation and then runs Continue. Continue deletes the partner's questionnaire when
 * IsModifyingGender is set, saves the value through the partner service, copies it onto
 * SelectedPartner and then closes the popup. In first-time mode it clears the popup stack and
 * passes NavigateToPage; when modifying it goes back one level. CanNavigate is false while
 * Continue runs, which disables CancelCommand. The select commands then mark the button from the
 * value actually stored on SelectedPartner.
 */
using Acr.UserDialogs;
using ZenroTix.Services;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;

namespace ZenroTix.ViewModels
{
    public class ChangeGenderPopupViewModel : BaseViewModel
    {
        private readonly IFirebaseService _firebaseService;
        private readonly IPartnerService _partnerService;
        private readonly IQuestionnaireService _questionnaireService;

        private bool _isMaleSelected;
        private bool _isFemaleSelected;
        private bool _isModifyingGender;
        private Models.Partner _selectedPartner;

        /// <summary>
        /// Each read of these properties builds a new command. Only CancelCommand observes
        /// CanNavigate, so the select commands stay enabled while a save is running.
        /// </summary>
        public DelegateCommand CancelCommand => new DelegateCommand(ExecuteCancelCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand SelectMaleCommand => new DelegateCommand(ExecuteSelectMaleCommand);

        public DelegateCommand SelectFemaleCommand => new DelegateCommand(ExecuteSelectFemaleCommand);

        public bool IsMaleSelected
        {
            get => _isMaleSelected;
            set
            {
                // Setting true first clears the other flag through its own setter, so at most one
                // is ever true. The recursion stops because the other setter then receives false
                // and touches nothing else. Setting false changes only this flag.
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
        public bool IsModifyingGender
        {
            get => _isModifyingGender;
            set => SetProperty(ref _isModifyingGender, value);
        }

        [AutoInitialize(false)]
        public string NavigatingToPage { get; set; }

        [AutoInitialize(false)]
        public Models.Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        public ChangeGenderPopupViewModel(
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

        private async void ExecuteSelectMaleCommand()
        {
            // SelectedPartner must be non-null here. Choosing the value the partner already has
            // does nothing: no dialog, no save and no navigation.
            if (SelectedPartner.Gender != "male")
            {
                var confirmSelection = await UserDialogs.Instance.ConfirmAsync(
                    $"{SelectedPartner.Nickname} has a penis. Is that correct?",
                    null,
                    "Yes",
                    "No");

                if (confirmSelection)
                {
                    await Continue("male");
                    // The button is marked only after Continue returns and only if the sex was
                    // saved, so a declined dialog or a failed save leaves the display as it was.
                    IsMaleSelected = SelectedPartner.Gender == "male";
                }
            }
        }

        private async void ExecuteSelectFemaleCommand()
        {
            if (SelectedPartner.Gender != "female")
            {
                var confirmSelection = await UserDialogs.Instance.ConfirmAsync(
                    $"{SelectedPartner.Nickname} has a vagina. Is that correct?",
                    null,
                    "Yes",
                    "No");

                if (confirmSelection)
                {
                    await Continue("female");
                    IsFemaleSelected = SelectedPartner.Gender == "female";
                }
            }
        }

        private async Task Continue(string selectedGender)
        {
            // CanNavigate is restored at the end on both the success path and the caught-failure
            // path.
            CanNavigate = false;
            NavigationParameters navParameters = null;

            try
            {
                IsBusy = true;

                // If the user is changing the gender of a partner, we need to remake the questionnaire
                // It is deleted first, so a failed deletion leaves the old gender with it.
                if (IsModifyingGender)
                {
                    await _questionnaireService.DeleteQuestionnaire(_firebaseService.UserId.Value, SelectedPartner);
                }

                // Set the gender of the selected partner
                await _partnerService.UpdateSelectedPartnerGender(_firebaseService.UserId.Value, selectedGender, SelectedPartner);
                // The local model changes only after the service call returns without throwing.
                // The select commands read this field to decide the button state.
                SelectedPartner.Gender = selectedGender;

                IsBusy = false;

                // In first-time mode the whole popup stack is cleared and NavigatingToPage is
                // passed on. In modify mode only this popup is closed.
                if (!IsModifyingGender)
                {
                    navParameters = new NavigationParameters()
                    {
                        { "NavigateToPage", NavigatingToPage }
                    };

                    await _navigationService.ClearPopupStackAsync(navParameters);
                }
                else
                {
                    await _navigationService.GoBackAsync();
                }
            }
            catch (Exception ex)
            {
                // A throw from the deletion, the update or the navigation lands here. The popup is
                // closed one level back and the error is logged, with SelectedPartner.Gender still
                // holding its old value if the update did not complete.
                await _navigationService.GoBackAsync();
                LogError(ex);
            }

            CanNavigate = true;
        }

        private async void ExecuteCancelCommand()
        {
            await _navigationService.GoBackAsync();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Buttons are pre-marked only in modify mode. A stored value other than "male" or
            // "female" leaves both unmarked.
            if (IsModifyingGender)
            {
                if (SelectedPartner.Gender == "male")
                {
                    IsMaleSelected = true;
                }
                else if (SelectedPartner.Gender == "female")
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
