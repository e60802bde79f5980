using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenroTix.Services;
using ZenroTix.Models;
using Prism;
using Prism.Commands;
using Prism.Navigation;

namespace ZenroTix.ViewModels
{
    /// <summary>
    /// Tab page view model that rebuilds the achievement list each time the tab becomes active and
    /// marks which entries the current user has earned. IActiveAware lets the tab host set
    /// IsActive, which drives the refresh.
    /// </summary>
    public class AchievementsPageViewModel : BaseViewModel, IActiveAware
    {
        //SERVICES
        readonly IFirebaseService _firebaseService;

        #region EVENTS
        //Notify pages that the ActivePage has changed
        public event EventHandler IsActiveChanged;
        #endregion

        #region COMMANDS
        //COMMANDS
        public DelegateCommand<string> SwitchViewCommand => new(ExecuteSwitchViewCommand);

        #endregion

        #region VARIABLES
        //VARIABLES
        ObservableRangeCollection<Achievement> _achievementList = new();
        /// <summary>
        /// Changing this through the IsActive setter raises IsActiveChanged, so the field is only
        /// assigned through the property.
        /// </summary>
        bool _isActive; 
        #endregion

        #region PROPERTIES
        /// <summary>
        /// The achievement list
        /// </summary>
        public ObservableRangeCollection<Achievement> AchievementList
        {
            get => _achievementList;
            // Replacing the collection raises PropertyChanged so bindings follow the new instance;
            // Refresh clears and refills the existing one instead.
            set => SetProperty(ref _achievementList, value);
        }

        /// <summary>
        /// Active state of this child page. This property will be set when this page is being navigated to or away
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            // The callback runs only when the value actually changes, so setting the same value
            // twice does not refresh twice.
            set => SetProperty(ref _isActive, value, RaiseIsActiveChanged, nameof(IsActive));          
        } 
        #endregion

        //CONSTRUCTOR
        public AchievementsPageViewModel(
            INavigationService navigationService,
            IFirebaseService firebaseService
            ) : base(navigationService)
        {
            //SERVICES
            _firebaseService = firebaseService;

            // Event subscriptions
            IsActiveChanged += HandleIsActiveTrue;
            // Both handlers see every change; each checks IsActive itself to decide whether it
            // applies. Destroy removes both.
            IsActiveChanged += HandleIsActiveFalse;
        }

        /// <summary>
        /// Executes the SwitchViewCommand which will navigate to the view clicked on the menu bar
        /// </summary>
        /// <param name="selectedViewIndex"></param>
        void ExecuteSwitchViewCommand(object selectedViewIndex)
        {
            //Set the navigation flag to false so that no other pages can be navigated to
            CanNavigate = false;

            //Reset the CanNavigate flag
            CanNavigate = true;
        }

        /// <summary>
        /// Populate the achievement list
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<List<Achievement>> PopulateAchievementList(string userId)
        {
            // A new list is built on every call, so the entries never carry HasEarned from a
            // previous refresh.
            List<Achievement> achievementList = new();

            // The list is filled on a thread-pool thread; it is not touched by anything else until
            // the await completes, so no locking is needed.
            await Task.Run(() =>
            {
                // ID is the key matched against the user's stored AchievementList, while Order is
                // the display position. The two differ, for example ID 11 is shown first with
                // Order 1, so IDs must never be reassigned to match the order.
                achievementList.Add(new()
                {
                    ID = 11,
                    Name = "Setting Up Shop",
                    Order = 1,
                    UserId = userId,
                    Description = "Create an account"
                });

                // IDs 11 to 13 are the account and picture achievements, listed ahead of the
                // question achievements that use IDs 1 to 3.
                achievementList.Add(new()
                {
                    ID = 12,
                    Name = "Now You See Me",
                    Order = 2,
                    UserId = userId,
                    Description = "Upload a profile picture"
                });

                achievementList.Add(new()
                {
                    ID = 13,
                    Name = "I see you!",
                    Order = 3,
                    UserId = userId,
                    Description = "Upload a picture of your partner"
                });

                // Order continues at 4 here while ID restarts at 1, so the entries are sorted by
                // insertion and Order, not by ID.
                achievementList.Add(new()
                {
                    ID = 1,
                    Name = "Questionnaire Novice",
                    Order = 4,
                    UserId = userId,
                    Description = "Answer 50 questions"
                });

                achievementList.Add(new()
                {
                    ID = 2,
                    Name = "Questionnaire Master",
                    Order = 5,
                    UserId = userId,
                    Description = "Answer 250 questions"
                });

                achievementList.Add(new()
                {
                    ID = 3,
                    Name = "I'm Totally Into It!",
                    Order = 6,
                    UserId = userId,
                    Description = "Answer I'm into it! to 200 questions"
                });

                achievementList.Add(new()
                {
                    ID = 4,
                    Name = "Wink Novice",
                    Order = 7,
                    UserId = userId,
                    Description = "Send 10 winks"
                });

                achievementList.Add(new()
                {
                    ID = 5,
                    Name = "Winking Is All I Do Now",
                    Order = 8,
                    UserId = userId,
                    Description = "Send 100 winks"
                });

                achievementList.Add(new()
                {
                    ID = 6,
                    Name = "Experimentor",
                    Order = 9,
                    UserId = userId,
                    Description = "Mark 10 matches as Done (thumbs up)"
                });

                achievementList.Add(new()
                {
                    ID = 7,
                    Name = "What WON'T You Do?!",
                    Order = 10,
                    UserId = userId,
                    Description = "Mark 200 matches as Done (thumbs up)"
                });

                achievementList.Add(new()
                {
                    ID = 8,
                    Name = "Gettin' Random With It",
                    Order = 11,
                    UserId = userId,
                    Description = "Play the random match game 5 times"
                });

                achievementList.Add(new()
                {
                    ID = 9,
                    Name = "Completely Random",
                    Order = 12,
                    UserId = userId,
                    Description = "Play the random match game 75 times"
                });

                // ID 10 and ID 14 are the last two entries, so Order 13 and 14 map back onto IDs
                // that are not contiguous with their neighbours.
                achievementList.Add(new()
                {
                    ID = 10,
                    Name = "Spread The Love!",
                    Order = 13,
                    UserId = userId,
                    Description = "Share the app with a friend"
                });

                achievementList.Add(new()
                {
                    ID = 14,
                    Name = "Love It Or Hate It?",
                    Order = 14,
                    UserId = userId,
                    Description = "Rate the app and leave a review (settings tab)"
                });

            });

            // Returned in insertion order, which matches ascending Order; Refresh adds them in
            // this same sequence.
            return achievementList;
        }

        /// <summary>
        /// Refresh the achievements
        /// </summary>
        /// <returns></returns>
        async Task Refresh()
        {
            // Any failure, including a missing current user or achievement list, is caught so the
            // loading page is always hidden.
            try
            {
                await ShowLoadingPage();

                // Cleared before the awaited load, so the page shows an empty list while the data
                // is being rebuilt.
                AchievementList.Clear();

                //Get the customer achievement list
                List<Achievement> achievementList = await PopulateAchievementList(_firebaseService.UserId.Value);

                foreach (Achievement achievement in achievementList)
                {
                    // Membership of the numeric ID in the user's earned list is the only thing
                    // that sets HasEarned. An ID not in the list stays unearned.
                    if (_firebaseService.CurrentFirebaseUser.Value.AchievementList.Contains(achievement.ID))
                        achievement.HasEarned = true;

                    //Add the achievement to the achievementlist collection
                    AchievementList.Add(achievement);
                }

                //Close loading page
                await HideLoadingPage();
            }
            catch (Exception e)
            {
                // Hidden again on failure because the earlier hide call in the try block was
                // skipped.
                await HideLoadingPage();

                //Log the error
                LogError(e);
            }
        }

        #region ISACTIVE METHODS
        //Raise the event for IsActive being changed
        protected virtual void RaiseIsActiveChanged()
        {
            // Invoked synchronously, so both handlers run inside the IsActive setter;
            // HandleIsActiveTrue then continues asynchronously after its first await.
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handle what to perform when the IsActiveChanged has been changed to true i.e. the page has been selected by the user from the tab menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            //If tab is active, refresh all data associated with this page
            if (IsActive)
            {
                // Make sure it's valid to be on this page.
                // If the user is logged out or we are not initialized,
                // go back to the SplashscreenPage to rehydrate
                if (_firebaseService.CurrentFirebaseUser.Value == null ||
                    string.IsNullOrEmpty(_firebaseService.UserId.Value))
                {
                    // Force a reinitialization of the app data
                    _firebaseService.SetIsInitialized(false);

                    // The leading slash resets the navigation stack, so the user cannot go back
                    // into the tabs without reinitialising.
                    await _navigationService.NavigateAsync("/SplashScreenPage", null, false, true);

                    // Returns without refreshing, because there is no user id to load achievements
                    // for.
                    return;
                }

                // Refreshes on every activation. The list is always rebuilt, never cached between
                // tab switches.
                await Refresh();
                
            }

        }

        //Don't perform any actions if the IsActive was changed to false, aka page was navigated away from
        void HandleIsActiveFalse(object sender, EventArgs args)
        {
            // Intentionally does nothing when the page becomes inactive.
            if (!IsActive)
            { }
        }
        #endregion

        #region DESTROY METHODS
        /// <summary>
        /// Raised by the Tabs view when it is being destroyed by a login/logout event
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        { }

        /// <summary>
        /// Raised by the Tabs view when it is being created by a login/logout event
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        { }

        /// <summary>
        /// Clean up the instance when it's destroyed, release event handlers, subscribers, etc.
        /// </summary>
        public override void Destroy()
        {
            // Unsubscribing the same handlers added in the constructor releases the self-reference
            // held by the event.
            IsActiveChanged -= HandleIsActiveTrue;
            IsActiveChanged -= HandleIsActiveFalse;
        }

        public override void OnResume()
        {
        }

        public override void OnSleep()
        {
        }
        #endregion
    }
}
