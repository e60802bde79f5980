/*
 * Popup view model for renaming a partner. Submit ignores empty input and an unchanged name, and
 * otherwise saves the new nickname through the partner service and closes the popup. Cancel only
 * closes the popup.
 */
using ZenroTix.Services;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;

namespace ZenroTix.ViewModels
{
    public class EditNicknamePopupViewModel : BaseViewModel
    {
        private readonly IPartnerService _partnerService;
        private readonly IFirebaseService _firebaseService;

        private string _nickname;
        private Models.Partner _selectedPartner;

        /// <summary>
        /// Both commands observe CanNavigate, but Submit never changes CanNavigate itself.
        /// </summary>
        public DelegateCommand SubmitCommand => new DelegateCommand(ExecuteSubmitCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand CancelCommand => new DelegateCommand(ExecuteCancelCommand).ObservesCanExecute(() => CanNavigate);

        public string Nickname
        {
            get => _nickname;
            set => SetProperty(ref _nickname, value);
        }

        [AutoInitialize(false)]
        public Models.Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        public EditNicknamePopupViewModel(
            INavigationService navigationService,
            IPartnerService partnerService,
            IFirebaseService firebaseService)
            : base(navigationService)
        {
            _partnerService = partnerService;
            _firebaseService = firebaseService;
        }

        private async void ExecuteSubmitCommand()
        {
            // Null or empty input returns with the popup still open. A name of only spaces passes
            // this check.
            if (string.IsNullOrEmpty(Nickname))
            {
                return;
            }

            // An unchanged name does nothing and the popup stays open.
            if (SelectedPartner.Nickname != Nickname)
            {
                try
                {
                    IsBusy = true;

                    // SelectedPartner.Nickname is not assigned here. Any change to the local
                    // object depends on EditPartnerNicknameAsync, which receives the partner
                    // object itself.
                    await _partnerService.EditPartnerNicknameAsync(SelectedPartner, _firebaseService.UserId.Value, Nickname);

                    IsBusy = false;

                    await _navigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    // On failure the popup still closes; IsBusy is not reset in this path. No
                    // loading page was shown, so none is hidden.
                    await _navigationService.GoBackAsync();

                    // The error is logged only after the back navigation has completed.
                    LogError(ex);
                }
            }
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
        }

        public override void OnResume()
        {
        }
    }
}
