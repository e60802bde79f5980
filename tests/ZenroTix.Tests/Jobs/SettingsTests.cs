/*
 * Exercises the settings tab and the offline page on a launched app, reading results back from
 * Firestore, Firebase Auth and the push-notification plugin. OpenSettingsTabAsync switches the
 * tabbed main page to the settings tab and returns its view model. From that view model, tests
 * open each sub-page by name through NavigateToPageCommand. Actions go through TestDevice.TapAsync
 * with a condition marking when the app has settled, and the assertions then read the stored user
 * document, the auth state or the subscribed topics. Refusing the next Firestore write, cutting
 * network access or deleting the user document drives the failure paths.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using Plugin.FirebaseAuth;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.ViewModels;

namespace ZenroTix.Tests.Jobs
{
    /// <summary>
    /// Jobs 6, 18 and 19: the settings tab, and going offline.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// The cast requires MainPage to be a TabbedPage at call time. Single throws unless exactly
        /// one tab has a SettingsPageViewModel binding context. The switch runs on the UI thread
        /// before the view model is fetched.
        /// </summary>
        static async Task<SettingsPageViewModel> OpenSettingsTabAsync()
        {
            await Phone.RunAsync(() =>
            {
                var tabs = (TabbedPage)Phone.App.MainPage;
                tabs.CurrentPage = tabs.Children.Single(page => page.BindingContext is SettingsPageViewModel);
            });
            return await TestDevice.ViewModelAsync<SettingsPageViewModel>();
        }

        /// <summary>
        /// Edits three settings on one signed-in user in turn: first name, gender and the articles
        /// notification. It checks each change in the stored user document.
        /// </summary>
        [Fact]
        public async Task Settings_EditTheFirstNameTheGenderAndANotification()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var settings = await OpenSettingsTabAsync();
            var user = TestDevice.UserDocument(couple.UserId);

            await Phone.RunAsync(() => settings.NavigateToPageCommand.Execute("EditFirstName"));
            var firstName = await TestDevice.ViewModelAsync<EditFirstNameViewModel>();
            await TestDevice.TapAsync(() =>
            {
                firstName.FirstName = "Alex";
                firstName.SubmitCommand.Execute();
            }, () => PopupNavigation.Instance.PopupStack.Count == 0);
            Assert.Equal("Alex", (await TestDevice.ReadAsync<FirebaseUser>(user)).FirstName);

            await Phone.RunAsync(() => settings.NavigateToPageCommand.Execute("GenderPage"));
            var gender = await TestDevice.ViewModelAsync<GenderPageViewModel>();
            // Female is selected before Continue, and the wait ends once the app has gone back to
            // the settings tab.
            await TestDevice.TapAsync(() =>
            {
                gender.SelectFemaleCommand.Execute();
                gender.ContinueCommand.Execute();
            }, () => Phone.Describe() == "CustomTabbedPage > SettingsPage");
            Assert.Equal("female", (await TestDevice.ReadAsync<FirebaseUser>(user)).Gender);

            await Phone.RunAsync(() => settings.NavigateToPageCommand.Execute("NotificationSettingsPage"));
            var notifications = await TestDevice.ViewModelAsync<NotificationSettingsPageViewModel>();
            // The articles switch must read as on, and switches must be enabled, before it is
            // turned off. Otherwise the change could meet values that are still loading.
            await Phone.WaitUntil(() => notifications.IsNewArticlesNotificationsEnabled && notifications.AreSwitchesEnabled);
            await TestDevice.TapAsync(() => notifications.IsNewArticlesNotificationsEnabled = false, () => notifications.AreSwitchesEnabled);
            // WaitUntil takes a synchronous condition, so the read blocks on .Result and is
            // repeated until the stored articles flag is false.
            await Phone.WaitUntil(() => !TestDevice.ReadAsync<FirebaseUser>(user).Result.NotificationSettings.Articles);
            // Turning articles off must also leave the "new_articles" topic out of the
            // subscriptions.
            Assert.DoesNotContain("new_articles", CrossFirebasePushNotification.Current.SubscribedTopics);
        }

        /// <summary>
        /// Creates a fresh anonymous user with its own document, then links it to a new e-mail from
        /// the create-account page.
        /// </summary>
        [Fact]
        public async Task Account_LinksTheAnonymousAccountToAnEmail()
        {
            // A manual anonymous sign-in is used in place of LaunchSignedInAsync, so the account
            // starts out anonymous.
            TestDevice.Start();
            var userId = (await CrossFirebaseAuth.Current.Instance.SignInAnonymouslyAsync()).User.Uid;
            await new AuthenticationService(new FirebaseService()).AddNewUserAsync(userId, "male", "Sam", "female", "");
            await TestDevice.LaunchAppAsync("CustomTabbedPage > MainDashboardPage");
            var settings = await OpenSettingsTabAsync();
            // A GUID in "N" format (32 hex digits, no hyphens) gives each run an unused address.
            var email = $"{Guid.NewGuid():N}@example.com";

            await Phone.RunAsync(() => settings.NavigateToPageCommand.Execute("CreateAccountPage"));
            var account = await TestDevice.ViewModelAsync<CreateAccountViewModel>();
            await TestDevice.TapAsync(() =>
            {
                account.SignUpEmailAddress = email;
                account.SignUpPassword = "Longer-Password-1";
                account.SignUpCommand.Execute();
            }, () => Phone.Describe() == "CustomTabbedPage > SettingsPage");

            // The e-mail reaches the same uid's user document, and the uid itself is unchanged
            // while IsAnonymous turns false. Together these show the account was linked, not
            // replaced.
            Assert.Equal(email, (await TestDevice.ReadAsync<FirebaseUser>(TestDevice.UserDocument(userId))).Email);
            Assert.Equal(userId, CrossFirebaseAuth.Current.Instance.CurrentUser.Uid);
            Assert.False(CrossFirebaseAuth.Current.Instance.CurrentUser.IsAnonymous);
        }

        /// <summary>
        /// Makes the next Firestore write fail during sign-up and expects the loading popup to
        /// close and the app to stay on CreateAccountPage.
        /// </summary>
        [Fact]
        public async Task Account_SignUpThatTheServerRefuses_HidesTheLoadingPage()
        {
            TestDevice.Start();
            var userId = (await CrossFirebaseAuth.Current.Instance.SignInAnonymouslyAsync()).User.Uid;
            await new AuthenticationService(new FirebaseService()).AddNewUserAsync(userId, "male", "Sam", "female", "");
            await TestDevice.LaunchAppAsync("CustomTabbedPage > MainDashboardPage");
            var settings = await OpenSettingsTabAsync();
            await Phone.RunAsync(() => settings.NavigateToPageCommand.Execute("CreateAccountPage"));
            var account = await TestDevice.ViewModelAsync<CreateAccountViewModel>();
            // The refusal is set only after the page is open, so it hits the sign-up write and not
            // the setup before it.
            Plugin.CloudFirestore.CrossCloudFirestore.Current.RefuseNextWrite("UNAVAILABLE");

            await TestDevice.TapAsync(() =>
            {
                account.SignUpEmailAddress = $"{Guid.NewGuid():N}@example.com";
                account.SignUpPassword = "Longer-Password-1";
                account.SignUpCommand.Execute();
            }, () => account.CanNavigate && PopupNavigation.Instance.PopupStack.Count == 0);

            Assert.EndsWith("CreateAccountPage", await Phone.RunAsync(Phone.Describe));
        }

        /// <summary>
        /// Logs in with another user's e-mail and a wrong password. It expects the error text, the
        /// current user still signed in, and the invite code made beforehand still stored.
        /// </summary>
        [Fact]
        public async Task Account_LogInWithAWrongPassword_KeepsTheUsersInviteCodes()
        {
            var other = await TestDevice.NewUserAsync();
            var couple = await TestDevice.LaunchSignedInAsync();
            // The returned code is used below as the invite code's document id.
            var code = await new PartnerService().AddPartnerInviteCode(couple.Partner.ID, couple.UserId);
            var settings = await OpenSettingsTabAsync();
            await Phone.RunAsync(() => settings.NavigateToPageCommand.Execute("CreateAccountPage"));
            var account = await TestDevice.ViewModelAsync<CreateAccountViewModel>();

            await TestDevice.TapAsync(() =>
            {
                account.LoginEmailAddress = other.Email;
                account.LoginPassword = "wrong-password";
                account.LoginCommand.Execute();
            }, () => account.GenericErrorText == "Invalid username/password" && account.CanNavigate);

            Assert.True((await TestDevice.Firestore.GetCollection(InviteCode.CollectionPath).GetDocument(code).GetDocumentAsync()).Exists);
            // The service still reports the original user id, so the failed login did not switch
            // accounts.
            Assert.Equal(couple.UserId, TestDevice.Resolve<IFirebaseService>().UserId.Value);
        }

        /// <summary>
        /// With no network the app shows NoInternetPage. Checking again while offline keeps it
        /// there, and checking after the network is back returns to the dashboard.
        /// </summary>
        [Fact]
        public async Task Offline_ShowsTheNoInternetPage_AndCheckingAgainReturns()
        {
            await TestDevice.LaunchSignedInAsync();

            await Phone.SetNetworkAccess(NetworkAccess.None);
            // The page's view model is only fetched after network access is cut, so the wait
            // covers the app reacting to the change.
            var offline = await TestDevice.ViewModelAsync<NoInternetPageViewModel>();
            await Phone.RunAsync(() => offline.CheckInternetCommand.Execute());
            // The delay gives the check time to act before the test asserts that the page has not
            // changed.
            await Task.Delay(200);
            Assert.Equal("NoInternetPage", await Phone.RunAsync(Phone.Describe));

            await Phone.SetNetworkAccess(NetworkAccess.Internet);
            // The tap is repeated under the wait until the described stack is the dashboard inside
            // the tabs.
            await TestDevice.TapAsync(() => offline.CheckInternetCommand.Execute(), () => Phone.Describe() == "CustomTabbedPage > MainDashboardPage");
        }

        /// <summary>
        /// The "app_updates" topic must be subscribed after launch. Turning that switch off must
        /// remove it from the subscribed topics.
        /// </summary>
        [Fact]
        public async Task Notifications_TurningAppUpdatesOff_LeavesTheTopicSignUpJoined()
        {
            await TestDevice.LaunchSignedInAsync();
            Assert.Contains("app_updates", CrossFirebasePushNotification.Current.SubscribedTopics);
            var settings = await OpenSettingsTabAsync();

            await Phone.RunAsync(() => settings.NavigateToPageCommand.Execute("NotificationSettingsPage"));
            var notifications = await TestDevice.ViewModelAsync<NotificationSettingsPageViewModel>();
            await Phone.WaitUntil(() => notifications.IsAppUpdatesNotificationsEnabled && notifications.AreSwitchesEnabled);
            await TestDevice.TapAsync(() => notifications.IsAppUpdatesNotificationsEnabled = false, () => notifications.AreSwitchesEnabled);

            Assert.DoesNotContain("app_updates", CrossFirebasePushNotification.Current.SubscribedTopics);
        }

        /// <summary>
        /// An unknown e-mail given to Forgot password must end with the error text "Invalid email
        /// address".
        /// </summary>
        [Fact]
        public async Task Account_ForgotPassword_OfAnUnknownEmail_SaysItWasNotSent()
        {
            await TestDevice.LaunchSignedInAsync();
            var settings = await OpenSettingsTabAsync();
            await Phone.RunAsync(() => settings.NavigateToPageCommand.Execute("CreateAccountPage"));
            var account = await TestDevice.ViewModelAsync<CreateAccountViewModel>();

            await TestDevice.TapAsync(() =>
            {
                account.LoginEmailAddress = $"{Guid.NewGuid():N}@example.com";
                account.ForgotPasswordCommand.Execute();
            }, () => !string.IsNullOrEmpty(account.GenericErrorText) && account.CanNavigate);

            Assert.Equal("Invalid email address", account.GenericErrorText);
        }

        /// <summary>
        /// Deletes the user's document while the edit page is open, then submits a new first name.
        /// It expects MainPage to be replaced and no popup left.
        /// </summary>
        [Fact]
        public async Task EditFirstName_WithoutTheUsersDocument_GoesBackToTheSplash()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var settings = await OpenSettingsTabAsync();
            await Phone.RunAsync(() => settings.NavigateToPageCommand.Execute("EditFirstName"));
            var firstName = await TestDevice.ViewModelAsync<EditFirstNameViewModel>();
            await TestDevice.UserDocument(couple.UserId).DeleteDocumentAsync();
            // The submit waits until the service has dropped its current user, so it runs against
            // a missing document and not a stale copy.
            await Phone.WaitUntil(() => TestDevice.Resolve<IFirebaseService>().CurrentFirebaseUser.Value == null);
            // The current root page is kept so the wait can tell when a different root page has
            // been set.
            var tabs = await Phone.RunAsync(() => Phone.App.MainPage);

            await TestDevice.TapAsync(() =>
            {
                firstName.FirstName = "Alex";
                firstName.SubmitCommand.Execute();
            }, () => Phone.App.MainPage != tabs && PopupNavigation.Instance.PopupStack.Count == 0);
        }
    }
}
