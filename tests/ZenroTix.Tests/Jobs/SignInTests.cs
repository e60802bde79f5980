/*
 * Covers onboarding sign-in and sign-up starting from a signed-out app. StartSignedOutAsync starts
 * the device, signs out, launches the app and waits for the Firebase service to initialize. It
 * returns that service, so tests can watch IsLoggedIn and UserId. Each test then opens an
 * onboarding page modally by Prism URI, drives its commands through TestDevice.TapAsync, and
 * checks the auth state, error text or stored user document. A preset Facebook profile, a preset
 * web-authenticator result and a refused Firestore write drive the third-party and failure paths.
 */
using System;
using System.Threading.Tasks;
using DeviceHost;
using Plugin.FacebookClient;
using Plugin.FirebaseAuth;
using Prism.Navigation;
using System.Collections.Generic;
using System.Linq;
using Prism.Common;
using Xamarin.Essentials;
using ZenroTix.Controls;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.ViewModels;

namespace ZenroTix.Tests.Jobs
{
    /// <summary>
    /// Jobs 3 to 5: signing in and creating an account from the onboarding.
    /// </summary>
    public class SignInTests
    {
        /// <summary>
        /// Signing out before the launch makes the app start with no user. Waiting on IsInitialized
        /// keeps callers from reading IsLoggedIn before the service has its first state.
        /// </summary>
        static async Task<IFirebaseService> StartSignedOutAsync()
        {
            TestDevice.Start();
            CrossFirebaseAuth.Current.Instance.SignOut();
            await TestDevice.LaunchAppAsync("");
            var firebaseService = TestDevice.Resolve<IFirebaseService>();
            await Phone.WaitUntil(() => firebaseService.IsInitialized.Value);
            return firebaseService;
        }

        /// <summary>
        /// One account, two attempts: the wrong password shows the error and leaves IsLoggedIn
        /// false, then TestDevice.Password signs in as the same user id.
        /// </summary>
        [Fact]
        public async Task LogIn_WithEmailAndPassword_SignsTheUserIn_AndAWrongPasswordShowsAnError()
        {
            // The user is created before the signed-out start, so the account exists when the app
            // launches without anyone signed in.
            var user = await TestDevice.NewUserAsync();
            var firebaseService = await StartSignedOutAsync();
            var login = await TestDevice.NavigateAsync<OnBoardingLoginPageViewModel>("NavigationPage/OnBoardingLoginPage", useModalNavigation: true);

            await TestDevice.TapAsync(() =>
            {
                login.LoginEmailAddress = user.Email;
                login.LoginPassword = "wrong-password";
                login.LoginCommand.Execute();
            }, () => login.GenericErrorText == "Invalid username/password");
            Assert.False(firebaseService.IsLoggedIn.Value);

            await TestDevice.TapAsync(() =>
            {
                login.LoginPassword = TestDevice.Password;
                login.LoginCommand.Execute();
            }, () => firebaseService.IsLoggedIn.Value);
            Assert.Equal(user.UserId, firebaseService.UserId.Value);
        }

        [Fact]
        public async Task CreateAccount_DuringOnboarding_MakesTheAccountAndTheUserDocument()
        {
            await StartSignedOutAsync();
            // These onboarding answers reach the new account. The gender appears on the user
            // document and the nickname on its single partner.
            var parameters = new NavigationParameters { { "PartnerNickname", "Robin" }, { "CurrentUserGender", "female" }, { "PartnerGender", "male" } };
            var createAccount = await TestDevice.NavigateAsync<OnBoardingCreateAccountPageViewModel>("NavigationPage/OnBoardingCreateAccountPage", parameters, true);
            var email = $"{Guid.NewGuid():N}@example.com";

            await TestDevice.TapAsync(() =>
            {
                createAccount.SignUpEmailAddress = email;
                createAccount.SignUpPassword = "Longer-Password-1";
                createAccount.SignUpCommand.Execute();
            }, () => Phone.App.MainPage.Navigation.ModalStack.Count == 0);

            var userId = CrossFirebaseAuth.Current.Instance.CurrentUser.Uid;
            var user = await TestDevice.ReadAsync<FirebaseUser>(TestDevice.UserDocument(userId));
            Assert.Equal(email, user.Email);
            Assert.Equal("female", user.Gender);
            var partners = await TestDevice.UserDocument(userId).GetCollection(Partner.CollectionPath).GetDocumentsAsync();
            // Assert.Single fails unless exactly one partner document was written under the new
            // user.
            Assert.Equal("Robin", Assert.Single(partners.ToObjects<Partner>()).Nickname);
        }

        /// <summary>
        /// Makes the next Firestore write fail during onboarding sign-up, then expects the loading
        /// popup to close and the page to stay on OnBoardingCreateAccountPage.
        /// </summary>
        [Fact]
        public async Task CreateAccount_DuringOnboarding_ThatTheServerRefuses_HidesTheLoadingPage()
        {
            await StartSignedOutAsync();
            var parameters = new NavigationParameters { { "PartnerNickname", "Robin" }, { "CurrentUserGender", "female" }, { "PartnerGender", "male" } };
            var createAccount = await TestDevice.NavigateAsync<OnBoardingCreateAccountPageViewModel>("NavigationPage/OnBoardingCreateAccountPage", parameters, true);
            // The refusal is set after the page is open, so it hits the sign-up write.
            Plugin.CloudFirestore.CrossCloudFirestore.Current.RefuseNextWrite("UNAVAILABLE");

            await TestDevice.TapAsync(() =>
            {
                createAccount.SignUpEmailAddress = $"{Guid.NewGuid():N}@example.com";
                createAccount.SignUpPassword = "Longer-Password-1";
                createAccount.SignUpCommand.Execute();
            }, () => createAccount.CanNavigate && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0);

            Assert.EndsWith("OnBoardingCreateAccountPage", await Phone.RunAsync(Phone.Describe));
        }

        [Fact]
        public async Task FacebookSignIn_WithTheUsersProfile_CreatesTheAccount_AndACancelledAppleSignInChangesNothing()
        {
            await StartSignedOutAsync();
            var email = $"{Guid.NewGuid():N}@example.com";
            // Doubled braces in the interpolated string become literal JSON braces. The profile
            // carries a fresh id, the new e-mail, a first name and a gender.
            FacebookClientImplementation.SetProfile($"{{\"id\":\"{Guid.NewGuid():N}\",\"email\":\"{email}\",\"first_name\":\"Kim\",\"gender\":\"female\"}}");
            var parameters = new NavigationParameters { { "PartnerNickname", "Robin" }, { "CurrentUserGender", "female" }, { "PartnerGender", "male" } };
            var createAccount = await TestDevice.NavigateAsync<OnBoardingCreateAccountPageViewModel>("NavigationPage/OnBoardingCreateAccountPage", parameters, true);

            // The Facebook login counts as finished once the modal stack is empty, and its e-mail
            // must then be on the new user's document.
            await TestDevice.TapAsync(() => createAccount.FacebookLoginCommand.Execute(), () => Phone.App.MainPage.Navigation.ModalStack.Count == 0);

            var userId = CrossFirebaseAuth.Current.Instance.CurrentUser.Uid;
            Assert.Equal(email, (await TestDevice.ReadAsync<FirebaseUser>(TestDevice.UserDocument(userId))).Email);

            CrossFirebaseAuth.Current.Instance.SignOut();
            var login = await TestDevice.NavigateAsync<OnBoardingLoginPageViewModel>("NavigationPage/OnBoardingLoginPage", useModalNavigation: true);
            // The Apple command is started without waiting on its result. The delay gives it time
            // before the check that no user is signed in.
            await Phone.RunAsync(() => login.AppleLoginCommand.Execute());
            await Task.Delay(500);
            Assert.Null(CrossFirebaseAuth.Current.Instance.CurrentUser);
        }

        /// <summary>
        /// Forgot password with an unknown e-mail gives "Invalid email address", and with the known
        /// user's e-mail gives "Password reset email sent".
        /// </summary>
        [Fact]
        public async Task ForgotPassword_SaysWhetherTheEmailWasSent()
        {
            var user = await TestDevice.NewUserAsync();
            await StartSignedOutAsync();
            var login = await TestDevice.NavigateAsync<OnBoardingLoginPageViewModel>("NavigationPage/OnBoardingLoginPage", useModalNavigation: true);

            await TestDevice.TapAsync(() =>
            {
                login.LoginEmailAddress = $"{Guid.NewGuid():N}@example.com";
                login.ForgotPasswordCommand.Execute();
            }, () => !string.IsNullOrEmpty(login.GenericErrorText) && login.CanNavigate);
            Assert.Equal("Invalid email address", login.GenericErrorText);

            await TestDevice.TapAsync(() =>
            {
                login.LoginEmailAddress = user.Email;
                login.ForgotPasswordCommand.Execute();
            }, () => login.GenericErrorText == "Password reset email sent");
        }

        [Fact]
        public async Task AppleSignIn_OneTapSignsInOnce()
        {
            await StartSignedOutAsync();
            var login = await TestDevice.NavigateAsync<OnBoardingLoginPageViewModel>("NavigationPage/OnBoardingLoginPage", useModalNavigation: true);
            // As on a later authorization, Apple returns neither the e-mail nor the name.
            WebAuthenticator.NextResult = new WebAuthenticatorResult(new Dictionary<string, string> { { "id_token", Guid.NewGuid().ToString("N") }, { "access_token", "apple-access" } });

            // The tap goes through the only AppleSignInButton under the top page; Single throws if
            // there are none or several. It waits until the dashboard is shown inside the tabs.
            await TestDevice.TapAsync(() => TestDevice.FindViews<AppleSignInButton>(PageUtilities.GetTopPage(Phone.App.MainPage)).Single().SendSignIn(),
                () => Phone.Describe() == "CustomTabbedPage > MainDashboardPage");

            Assert.NotNull(CrossFirebaseAuth.Current.Instance.CurrentUser);
            // An empty error text shows the sign-in reported no failure on the login page.
            Assert.True(string.IsNullOrEmpty(login.GenericErrorText));
        }
    }
}
