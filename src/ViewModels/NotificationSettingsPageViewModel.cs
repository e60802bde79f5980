/*
 * Shows and changes the four push-notification preferences of the signed-in user. OnNavigatedTo
 * copies the cached NotificationSettings from IFirebaseService into the switch properties and then
 * enables the switches. Each toggle command treats its bound property's current value as the
 * requested state. It disables all switches, writes that bool to a nested notification_settings
 * field of the user's Firestore document, then subscribes or unsubscribes the matching push topic.
 * On failure the switch is reset from the cached settings, and the switches are re-enabled whether
 * or not the write succeeded.
 */
using ZenroTix.Services;
using Prism.Commands;
using Prism.Navigation;
using Plugin.CloudFirestore;
using System;
using ZenroTix.Models;
using Plugin.FirebasePushNotification;

namespace ZenroTix.ViewModels
{
    public class NotificationSettingsPageViewModel : BaseViewModel
    {
        private readonly IFirebaseService _firebaseService;
        private readonly IFirestore _firestore;
        
        /// <summary>
        /// Backing fields for the switches; they stay false until OnNavigatedTo loads the cached
        /// settings.
        /// </summary>
        private bool _isGeneralNotificationsEnabled;
        private bool _isNewQuestionsNotificationsEnabled;
        private bool _isNewArticlesNotificationsEnabled;
        private bool _isAppUpdatesNotificationsEnabled;
        /// <summary>
        /// One flag is shared by all four commands, so whichever toggle is running locks every
        /// switch, not just its own.
        /// </summary>
        private bool _areSwitchesEnabled;
        
        /// <summary>
        /// Expression-bodied, so a new DelegateCommand is created on every read of each property.
        /// </summary>
        public DelegateCommand ToggleGeneralNotificationsCommand => new DelegateCommand(ExecuteToggleGeneralNotificationsCommand);
        public DelegateCommand ToggleNewQuestionsNotificationsCommand => new DelegateCommand(ExecuteToggleNewQuestionsNotificationsCommand);
        public DelegateCommand ToggleNewArticlesNotificationsCommand => new DelegateCommand(ExecuteToggleNewArticlesNotificationsCommand);
        public DelegateCommand ToggleAppUpdatesNotificationsCommand => new DelegateCommand(ExecuteToggleAppUpdatesNotificationsCommand);

        //Properties
        public bool IsGeneralNotificationsEnabled
        {
            get { return _isGeneralNotificationsEnabled; }
            set { SetProperty(ref _isGeneralNotificationsEnabled, value); }
        }

        public bool IsNewQuestionsNotificationsEnabled
        {
            get { return _isNewQuestionsNotificationsEnabled; }
            set { SetProperty(ref _isNewQuestionsNotificationsEnabled, value); }
        }

        public bool IsNewArticlesNotificationsEnabled
        {
            get { return _isNewArticlesNotificationsEnabled; }
            set { SetProperty(ref _isNewArticlesNotificationsEnabled, value); }
        }

        public bool IsAppUpdatesNotificationsEnabled
        {
            get { return _isAppUpdatesNotificationsEnabled; }
            set { SetProperty(ref _isAppUpdatesNotificationsEnabled, value); }
        }

        public bool AreSwitchesEnabled //This is set to fix the bug where the switch would un-toggle when being toggled quickly
        {
            get { return _areSwitchesEnabled; }
            set { SetProperty(ref _areSwitchesEnabled, value); }
        }

        //Constructors
        public NotificationSettingsPageViewModel(INavigationService navigationService, IFirebaseService firebaseService) : base(navigationService)
        {
            _firebaseService = firebaseService;
            _firestore = Plugin.CloudFirestore.CrossCloudFirestore.Current.Instance;
        }

        #region Commands

        private async void ExecuteToggleGeneralNotificationsCommand()
        {
            try
            {
                // The lock is set before the first await, so it is in place for the whole time the
                // Firestore write is pending.
                AreSwitchesEnabled = false;

                // The property already holds the value the switch was moved to, so true means
                // enable: the "general" field is set true and the "general" topic subscribed.
                if (IsGeneralNotificationsEnabled)
                {
                    // Firestore is written before the topic call, so if the write throws, the
                    // subscribe call is never reached.
                    await _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(_firebaseService.UserId.Value)
                                 .UpdateDataAsync(new FieldPath("notification_settings", "general"), true);
                    CrossFirebasePushNotification.Current.Subscribe("general");
                }
                else
                {
                    await _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(_firebaseService.UserId.Value)
                                 .UpdateDataAsync(new FieldPath("notification_settings", "general"), false);
                    CrossFirebasePushNotification.Current.Unsubscribe("general");
                }
            }
            catch (Exception ex)
            {
                // The rollback takes the value from the cached user settings, not from a value
                // saved before the write, so the switch shows whatever the service currently
                // holds.
                IsGeneralNotificationsEnabled = _firebaseService.CurrentFirebaseUser.Value.NotificationSettings.General;
                LogError(ex);
            }
            finally
            {
                // Runs on success and failure alike, so the switches are never left disabled after
                // a toggle.
                AreSwitchesEnabled = true;
            }
        }

        private async void ExecuteToggleNewQuestionsNotificationsCommand()
        {
            try
            {
                AreSwitchesEnabled = false;

                // Same flow as the general toggle, but the stored field is "questions" while the
                // push topic is "new_questions".
                if (IsNewQuestionsNotificationsEnabled)
                {
                    await _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(_firebaseService.UserId.Value)
                                 .UpdateDataAsync(new FieldPath("notification_settings", "questions"), true);
                    CrossFirebasePushNotification.Current.Subscribe("new_questions");
                }
                else
                {
                    await _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(_firebaseService.UserId.Value)
                                 .UpdateDataAsync(new FieldPath("notification_settings", "questions"), false);
                    CrossFirebasePushNotification.Current.Unsubscribe("new_questions");
                }
            }
            catch (Exception ex)
            {
                // Resets from the cached Questions setting, matching the field written above.
                IsNewQuestionsNotificationsEnabled = _firebaseService.CurrentFirebaseUser.Value.NotificationSettings.Questions;
                LogError(ex);
            }
            finally
            {
                AreSwitchesEnabled = true;
            }
        }

        private async void ExecuteToggleNewArticlesNotificationsCommand()
        {
            try
            {
                AreSwitchesEnabled = false;

                // Same flow again, with the stored field "articles" and the push topic
                // "new_articles".
                if (IsNewArticlesNotificationsEnabled)
                {
                    await _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(_firebaseService.UserId.Value)
                                 .UpdateDataAsync(new FieldPath("notification_settings", "articles"), true);
                    CrossFirebasePushNotification.Current.Subscribe("new_articles");
                }
                else
                {
                    await _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(_firebaseService.UserId.Value)
                                 .UpdateDataAsync(new FieldPath("notification_settings", "articles"), false);
                    CrossFirebasePushNotification.Current.Unsubscribe("new_articles");
                }
            }
            catch (Exception ex)
            {
                // Resets from the cached Articles setting.
                IsNewArticlesNotificationsEnabled = _firebaseService.CurrentFirebaseUser.Value.NotificationSettings.Articles;
                LogError(ex);
            }
            finally
            {
                AreSwitchesEnabled = true;
            }
        }

        private async void ExecuteToggleAppUpdatesNotificationsCommand()
        {
            try
            {
                AreSwitchesEnabled = false;

                if (IsAppUpdatesNotificationsEnabled)
                {
                    // The field is "updates", while the model property is AppUpdates and the push
                    // topic is "app_updates", the one sign-up subscribes.
                    await _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(_firebaseService.UserId.Value)
                                 .UpdateDataAsync(new FieldPath("notification_settings", "updates"), true);
                    CrossFirebasePushNotification.Current.Subscribe("app_updates");
                }
                else
                {
                    await _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(_firebaseService.UserId.Value)
                                 .UpdateDataAsync(new FieldPath("notification_settings", "updates"), false);
                    CrossFirebasePushNotification.Current.Unsubscribe("app_updates");
                }
            }
            catch (Exception ex)
            {
                // Resets from AppUpdates, the model property behind the "updates" field.
                IsAppUpdatesNotificationsEnabled = _firebaseService.CurrentFirebaseUser.Value.NotificationSettings.AppUpdates;
                LogError(ex);
            }
            finally
            {
                AreSwitchesEnabled = true;
            }
        }

        #endregion

        #region Navigation Methods

        /// <summary>
        /// Leaving the page needs no cleanup; the toggles write straight to Firestore, so there is
        /// nothing left to save.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            return;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // All four reads dereference CurrentFirebaseUser.Value without a null check, so this
            // page expects a signed-in user with settings already cached.
            IsGeneralNotificationsEnabled = _firebaseService.CurrentFirebaseUser.Value.NotificationSettings.General;
            IsNewQuestionsNotificationsEnabled = _firebaseService.CurrentFirebaseUser.Value.NotificationSettings.Questions;
            IsNewArticlesNotificationsEnabled = _firebaseService.CurrentFirebaseUser.Value.NotificationSettings.Articles;
            IsAppUpdatesNotificationsEnabled = _firebaseService.CurrentFirebaseUser.Value.NotificationSettings.AppUpdates;

            // The switches become usable only after all four values have been loaded from the
            // cache.
            AreSwitchesEnabled = true;
        }

        /// <summary>
        /// Nothing is disposed here because the view model holds only injected services and plain
        /// fields.
        /// </summary>
        public override void Destroy()
        {
            return;
        }

        #endregion
    }
}
