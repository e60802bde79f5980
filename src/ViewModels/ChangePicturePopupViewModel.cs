/*
 * Popup view model for a partner's self-uploaded picture. The user can switch whether that picture
 * is the default, or pick and upload a new one. The upload path checks or requests the platform
 * photo permission and picks a medium-size photo. It then stores the photo in Firebase Storage
 * under the partner ID with a "-self" suffix and writes the download URL and default flag to the
 * partner's Firestore document under the current user. It grants achievement 13 if missing and
 * only then updates the local model. CanNavigate is false while either operation runs, which
 * disables all three commands.
 */
using Acr.UserDialogs;
using FFImageLoading.Transformations;
using Newtonsoft.Json;
using ZenroTix.Enums;
using ZenroTix.Models;
using ZenroTix.Services;
using Plugin.CloudFirestore;
using Plugin.FirebaseStorage;
using Plugin.Media;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenroTix.ViewModels
{
    public class ChangePicturePopupViewModel : BaseViewModel
    {
        private readonly IPartnerService _partnerService;
        private readonly Plugin.CloudFirestore.IFirestore _firestore;
        private readonly IFirebaseService _firebaseService;

        private string _nickname;
        private Models.Partner _selectedPartner;

        public DelegateCommand<object> SelectSelfUploadedPictureCommand => new DelegateCommand<object>(ExecuteSelectSelfUploadedPictureCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand UploadSelfUploadedPictureCommand => new DelegateCommand(ExecuteUploadSelfUploadedPictureCommand).ObservesCanExecute(() => CanNavigate);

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

        public ChangePicturePopupViewModel(
            INavigationService navigationService,
            IPartnerService partnerService,
            IFirebaseService firebaseService)
            : base(navigationService)
        {
            _partnerService = partnerService;
            _firestore = CrossCloudFirestore.Current.Instance;
            _firebaseService = firebaseService;
        }

        private async void ExecuteSelectSelfUploadedPictureCommand(object selfUploadedSelected)
        {
            // The view passes the choice as a string. Only "true" selects the self-uploaded
            // picture; any other string, such as "false", selects the other one.
            var setSelfUploaded = (string)selfUploadedSelected == "true";

            // Picking the current setting returns before CanNavigate changes, so no dialog
            // appears.
            if (setSelfUploaded == SelectedPartner.SelfUploadedPictureDefault)
            {
                return;
            }

            CanNavigate = false;

            var confirmDefaultSelection = await UserDialogs.Instance.ConfirmAsync($"Set this as the default photo for {SelectedPartner.Nickname}?", null, "Yes", "No");

            if (confirmDefaultSelection)
            {
                try
                {
                    await _partnerService.SetSelfUploadedPictureDefault(_firebaseService.UserId.Value, SelectedPartner.ID, setSelfUploaded);
                    // The local flag changes only after the service call succeeds. On failure the
                    // error is logged and the flag keeps its old value, and CanNavigate is still
                    // restored below.
                    SelectedPartner.SelfUploadedPictureDefault = setSelfUploaded;
                }
                catch (Exception ex)
                {
                    LogError(ex);
                }
            }

            CanNavigate = true;
        }

        private async void ExecuteUploadSelfUploadedPictureCommand()
        {
            CanNavigate = false;
            // Both flags are reset in the finally block, including on the early returns inside the
            // try.
            IsBusy = true;

            await CrossMedia.Current.Initialize();
            var permissionStatus = PermissionStatus.Unknown;

            try
            {
                // Android checks StorageRead and iOS checks Photos. On any other platform the
                // status stays Unknown, the request switch below also matches nothing,
                // accessGranted stays false, and the method ends without changes.
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                        permissionStatus = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
                        break;
                    case "iOS":
                        permissionStatus = await Permissions.CheckStatusAsync<Permissions.Photos>();
                        break;
                }

                var accessGranted = false;

                // A request is made only when the current status is not Granted. A refused request
                // leaves accessGranted false, so nothing is picked.
                if (permissionStatus != PermissionStatus.Granted)
                {
                    switch (Device.RuntimePlatform)
                    {
                        case "Android":
                            var requestStatus = await Permissions.RequestAsync<Permissions.StorageRead>();

                            if (requestStatus == PermissionStatus.Granted)
                            {
                                accessGranted = true;
                            }

                            break;
                        case "iOS":
                            var requestPhotoStatus = await Permissions.RequestAsync<Permissions.Photos>();

                            if (requestPhotoStatus == PermissionStatus.Granted)
                            {
                                accessGranted = true;
                            }

                            break;
                    }
                }
                else
                {
                    accessGranted = true;
                }

                // url stays empty unless the upload and the download URL lookup both finish. The
                // check near the end relies on that to decide whether to touch the local model.
                string url = string.Empty;

                if (accessGranted)
                {
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        // This return is inside the try, so the finally block still clears the
                        // preference and resets CanNavigate and IsBusy.
                        DisplayToast("Feature not supported on your device", ToastType.Warning);

                        CanNavigate = true;

                        return;
                    }

                    // The "SelectingPicture" preference is set only while the picker and upload
                    // run. The finally block removes it on every exit from the try.
                    Preferences.Set("SelectingPicture", true);

                    var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions { PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium });

                    // A cancelled pick returns null and ends the method with nothing uploaded.
                    if (file == null)
                    {
                        CanNavigate = true;
                        return;
                    }

                    // The stream is taken with the image rotation applied before the media file is
                    // disposed. The using declaration disposes the stream when the method ends.
                    using var fileStream = file.GetStreamWithImageRotatedForExternalStorage();

                    var bucket = CrossFirebaseStorage.Current.Instance.RootReference.Bucket;

                    file.Dispose();

                    var metadata = new MetadataChange
                    {
                        ContentType = "image/jpeg"
                    };

                    // The object name depends only on the partner ID, so each new upload for the
                    // same partner is written to the same storage path.
                    var reference = CrossFirebaseStorage.Current.Instance.RootReference.GetChild(SelectedPartner.ID + "-self");

                    await reference.PutStreamAsync(fileStream, metadata);

                    var uri = await reference.GetDownloadUrlAsync();
                    url = uri.OriginalString;

                    // A failing write is caught below, and the local model is then left as it was.
                    await _firestore.GetCollection(FirebaseUser.CollectionPath)
                        .GetDocument(_firebaseService.UserId.Value)
                        .GetCollection(Partner.CollectionPath)
                        .GetDocument(SelectedPartner.ID)
                        .UpdateDataAsync(new FieldPath("self_uploaded_picture"), url, new FieldPath("self_uploaded_picture_default"), true);

                    // Get the additional achievements to add
                    var achievementSetList = new List<int>();

                    // The list holds at most achievement 13, and only if the current user's list
                    // lacks it. AddAchievement is called only when the list is non-empty.
                    if (!_firebaseService.CurrentFirebaseUser.Value.AchievementList.Contains(13))
                    {
                        achievementSetList.Add(13);
                    }

                    // Add the additional achievements if there are any
                    if (achievementSetList.Count > 0)
                    {
                        await _firebaseService.AddAchievement(achievementSetList.ToArray());
                    }
                }

                // This is reached only if every awaited step above completed. A throw from the
                // achievement step also skips it, even though the Firestore write has already
                // happened.
                if (!string.IsNullOrEmpty(url))
                {
                    SelectedPartner.SelfUploadedPicture = url;
                    SelectedPartner.SelfUploadedPictureDefault = true;
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
            finally
            {
                // This runs on success, on the early returns and after a caught error.
                Preferences.Remove("SelectingPicture");

                CanNavigate = true;
                IsBusy = false;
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
