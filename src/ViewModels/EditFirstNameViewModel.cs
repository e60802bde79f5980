/*
 * Saves a first-name edit to the signed-in user's Firestore document. The submit command first
 * checks the cached user and user id from IFirebaseService and sends the app to the splash page
 * when either is missing. Otherwise it writes the name only if it differs from the cached value,
 * then navigates back on success. The cancel command and the failure path both clear the popup
 * stack, and the two navigation hooks do nothing.
 */
using ZenroTix.Models;
using ZenroTix.Services;
using System;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Plugin.CloudFirestore;
using Xamarin.Essentials;

namespace ZenroTix.ViewModels
{
    public class EditFirstNameViewModel : BaseViewModel
    {
        private readonly IFirestore _firestore;
        private readonly IFirebaseService _firebaseService;

        private string _firstName;

        /// <summary>
        /// Both commands are expression-bodied properties, so each read creates a new
        /// DelegateCommand instance rather than returning a shared one.
        /// </summary>
        public DelegateCommand SubmitCommand => new DelegateCommand(ExecuteSubmitCommand);

        public DelegateCommand CancelCommand => new DelegateCommand(ExecuteCancelCommand);

        //Properties

        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }

        //Constructors
        public EditFirstNameViewModel(INavigationService navigationService, IFirebaseService firebaseService) : base(navigationService)
        {
            _firestore = Plugin.CloudFirestore.CrossCloudFirestore.Current.Instance;
            _firebaseService = firebaseService;
        }

        #region Commands

        private async void ExecuteSubmitCommand()
        {
            // Without a cached user or a non-empty user id there is no document to update, so all
            // popups are closed and the absolute "/SplashScreenPage" path resets the Prism
            // navigation stack.
            if (_firebaseService.CurrentFirebaseUser.Value == null ||
                String.IsNullOrEmpty(_firebaseService.UserId.Value))
            {
                await PopupNavigation.Instance.PopAllAsync();
                await _navigationService.NavigateAsync("/SplashScreenPage", useModalNavigation: false);
                return;
            }

            // An unchanged name skips the write and leaves the page open; for example, a cached
            // "Ana" and an entered "Ana" does nothing.
            if (_firebaseService.CurrentFirebaseUser.Value.FirstName != FirstName)
            {
                try
                {
                    await ShowLoadingPage();
                    // Only the first_name field is updated, so the other fields of the user
                    // document are left as they are.
                    await _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(_firebaseService.UserId.Value)
                             .UpdateDataAsync(new FieldPath("first_name"), FirstName);
                    await HideLoadingPage();
                    await _navigationService.GoBackAsync(useModalNavigation: false);
                }
                catch(Exception ex)
                {
                    // When the update throws, HideLoadingPage and GoBackAsync are not reached, so
                    // the popup stack is cleared here before the error is logged.
                    await _navigationService.ClearPopupStackAsync();
                    LogError(ex);
                }
            }
        }

        private async void ExecuteCancelCommand()
        {
            await _navigationService.ClearPopupStackAsync();
        }

        #endregion

        #region Navigation Methods

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            return;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            return;
        }

        #endregion
    }
}
