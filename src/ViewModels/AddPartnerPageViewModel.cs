using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZenroTix.Enums;
using ZenroTix.Models;
using ZenroTix.Services;
using Plugin.CloudFirestore;
using Plugin.CloudFirestore.Extensions;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Reactive.Bindings.Extensions;

namespace ZenroTix.ViewModels
{
    /// <summary>
    /// Modal page where the user shares their own invite code for the selected partner slot or
    /// enters the partner's code. It closes itself when the connection completes, either locally or
    /// through a Firestore change.
    /// </summary>
    public class AddPartnerPageViewModel : BaseViewModel
    {
        //SERVICES
        readonly IPartnerService _partnerService;
        readonly IFirebaseService _firebaseService;

        /// <summary>
        /// Holds the Firestore subscription made in the constructor; Destroy disposes it so
        /// modified events stop arriving after the page is gone.
        /// </summary>
        readonly CompositeDisposable _disposables = new();

        #region COMMANDS
        /// <summary>
        /// The command properties create a new DelegateCommand on every get. ObservesCanExecute
        /// disables them while CanNavigate is false, for example during a share.
        /// </summary>
        public DelegateCommand SendInviteLinkCommand => new DelegateCommand(ExecuteSendInviteLink).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand SubmitPartnerCodeCommand => new DelegateCommand(ExecuteSubmitPartnerCode).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);
        #endregion

        #region VARIABLES
        string _partnerInviteCode;
        string _inviteCode;
        Partner _selectedPartner;
        #endregion

        public string PartnerInviteCode
        {
            get => _partnerInviteCode;
            set => SetProperty(ref _partnerInviteCode, value);
        }

        public string InviteCode
        {
            get => _inviteCode;
            set => SetProperty(ref _inviteCode, value);
        }

        /// <summary>
        /// SelectedPartner is supplied through navigation parameters. OnNavigatedTo and the
        /// Firestore handler read its ID, so the page needs it before they run.
        /// </summary>
        [AutoInitialize(false)]
        /// <summary>
        /// The partner that was selected from the Partners page
        /// </summary>
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        //CONSTRUCTOR
        public AddPartnerPageViewModel(
            INavigationService navigationService,
            IPartnerService partnerService,
            IFirebaseService firebaseService
            ) : base(navigationService)
        {
            //SERVICES
            _partnerService = partnerService;
            _firebaseService = firebaseService;

            // Watch for changes to this Partner. 
            CrossCloudFirestore.Current.Instance.GetCollection(FirebaseUser.CollectionPath)
                .GetDocument(_firebaseService.UserId.Value).GetCollection(Models.Partner.CollectionPath)
                .ObserveModified().Select(d =>
                {
                    // Each modified partner document under the current user's partner collection
                    // is mapped to a Partner object.
                    return d.Document.ToObject<Partner>();
                })
                .Subscribe(async partner =>
                {
                    //If the modified partner is the selected one and it is now connected then the partner was connected to us
                    if (partner.ID == SelectedPartner.ID
                        && partner.IsConnected)
                    {
                        // This path covers the other side completing the connection; the submit
                        // path below handles a code entered locally.
                        await _navigationService.GoBackAsync();

                        DisplayToast("You've connected with a new partner!", ToastType.Success);
                    }
                }).AddTo(_disposables);
        }

        /// <summary>
        /// Close the modal
        /// </summary>
        async void ExecuteCloseModalCommand()
        {
            //Set the navigation flag to false so that no other page can be navigated to
            CanNavigate = false;

            //Close the modal
            await _navigationService.GoBackAsync(null, true, true);

            //Reset the CanNavigate flag
            CanNavigate = true;
        }

        /// <summary>
        /// Executes the SendInviteLink command which will share the invite code
        /// </summary>
        async void ExecuteSendInviteLink()
        {
            //Set the navigation flag to false so that no other pages can be navigated to
            CanNavigate = false;

            try
            {
                // InviteCode comes from OnNavigatedTo and may still be empty if that has not
                // finished yet.
                await _partnerService.SendInviteLink(InviteCode);
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException fnsEx)
            {
                // Sharing not supported on the device is logged and shown as a toast, while other
                // errors are only logged.
                CrossFirebaseCrashlytics.Current.LogException(fnsEx);

                DisplayToast("Feature not supported on your device", ToastType.Error);
            }
            catch (Exception e)
            {
                LogError(e);
            }

            //Reset the CanNavigate flag
            CanNavigate = true;
        }

        /// <summary>
        /// Executes the SubmitPartnerCode command which will take the PartnerInviteCode the user typed into the entry and attempt to connect the partners with it
        /// </summary>
        async void ExecuteSubmitPartnerCode()
        {
            //Presuming the partners invite code is not null
            if (!string.IsNullOrEmpty(PartnerInviteCode))
            {
                //Remove leading and trailing whitespace from the code
                string formattedPartnerInviteCode = PartnerInviteCode.Trim();

                // See if the user tried to send themselves an invite code
                if (formattedPartnerInviteCode == InviteCode)
                {
                    // Compares against the trimmed text, so the user's own code with padding
                    // spaces is still rejected.
                    DisplayToast("There are better ways to play with yourself ;)", ToastType.Warning);
                    // Empty or null input makes the whole method do nothing, with no toast.
                    PartnerInviteCode = string.Empty; // Clear out the invite code because they tried to be funny
                    return;

                }

                //If the code meets the minimum length requirements
                if (formattedPartnerInviteCode.Length >= 6)
                {
                    // Codes shorter than 6 characters are rejected locally, without a backend
                    // call, and the entry is not cleared.
                    try
                    {
                        // Show the Loading page since this is a backend operation
                        await ShowLoadingPage();

                        // Attempt to connect the partners and assign the result to the bool
                        bool isConnected = await _partnerService.ConnectPartners(
                            formattedPartnerInviteCode, _firebaseService.CurrentFirebaseUser.Value, SelectedPartner, _firebaseService.CurrentFirebaseUserPartnerList.Value);

                        // Close loading page, whether we connected or not
                        await HideLoadingPage();

                        // If connected, display message and close the page 
                        if (isConnected)
                        {
                            // The same modal close and toast as the remote-connection handler;
                            // whichever runs first closes the page.
                            await _navigationService.GoBackAsync(null, true, true);

                            DisplayToast("You've connected with a new partner!", ToastType.Success);
                        }
                        else //Let the user know that the invite code they entered was invalid
                        {
                            DisplayToast("Invalid invite code", ToastType.Error);

                            PartnerInviteCode = string.Empty;
                        }
                    }
                    catch (Exception e)
                    {
                        // Close loading page, something went wrong
                        await HideLoadingPage();

                        // Only an offline Firestore exception leads to the no-internet page. Every
                        // other failure is reported to the user as an invalid code.
                        if (e.GetType() == typeof(CloudFirestoreException) && e.Message.Contains("client is offline"))
                        {
                            await NavigateToNoInternetPage();
                        }
                        else
                        {
                            DisplayToast("Invalid invite code", ToastType.Error);

                            PartnerInviteCode = string.Empty;
                        }
                    }
                }
                else
                {
                    DisplayToast("Invalid invite code", ToastType.Error);
                }
            }
        }

        #region PAGE DESTROY METHODS
        /// <summary>
        /// Raised when this page is being navigated away from
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        { }

        /// <summary>
        /// When we are navigated to this page, get or create the invite code for the selected partner
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reuses an existing unaccepted code if one exists, otherwise creates a new one, so
            // each partner slot keeps a single code.
            try
            {
                // Show the Loading page since this will call some backend
                await ShowLoadingPage();

                // Attempt to get the customers invite code
                string currentInviteCode = await _partnerService.GetSelectedPartnerInviteCode(SelectedPartner.ID);

                //CASE 1. The customer already has an invite code and the partner has YET to connect
                if (!string.IsNullOrEmpty(currentInviteCode))
                {
                    InviteCode = currentInviteCode;
                }
                //CASE 2. There is no invite code for this partner yet
                else
                {
                    //Generate a brand new invite code
                    string newInviteCode = await _partnerService.AddPartnerInviteCode(SelectedPartner.ID, _firebaseService.UserId.Value);

                    //Set the invite code
                    InviteCode = newInviteCode;
                }

                // Close the Loading page
                await HideLoadingPage();
            }
            catch (Exception e)
            {
                // On failure the modal is closed, because without an invite code the page cannot
                // be used.
                await HideLoadingPage();

                // Close the modal
                await _navigationService.GoBackAsync();

                // Log the error
                LogError(e);
            }
        }

        /// <summary>
        /// Clean up the instance when it's destroyed, release event handlers, subscribers, etc.
        /// </summary>
        public override void Destroy()
        {
            // Disposing ends the Firestore observation started in the constructor.
            _disposables.Dispose();
        }

        public override void OnResume()
        {
        }
        #endregion
    }
}
