/*
 * Drives a combined sign-up and login screen: email sign-up, email login, password reset, and
 * Facebook and Apple sign-in. Each of these ends in GoBackAsync when it succeeds. Most commands
 * turn the shared CanNavigate flag off while they run and back on afterwards, and the commands
 * that observe that flag are disabled in the meantime. Text entered by the user goes through
 * setters that clear GenericErrorText, the single message the page shows for validation and auth
 * failures. Successful logins call ResubscribeToNotification so push topics match the signed-in
 * user's settings. Paths that sign in to an existing account also clear local questionnaire
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenroTix.Enums;
using ZenroTix.Models;
using ZenroTix.Services;
using Plugin.FirebaseAuth;
using Plugin.FirebasePushNotification;
using Prism.Commands;
using Prism.Navigation;

namespace ZenroTix.ViewModels
{
    /// <summary>
    /// Relies on the base class for CanNavigate, navigation, the loading page, logging and toasts.
    /// </summary>
    public class CreateAccountViewModel : BaseViewModel
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IPartnerService _partnerService;
        private readonly IFirebaseService _firebaseService;
        private readonly IQuestionnaireService _questionnaireService;

        /// <summary>
        /// The two forms keep separate email and password fields. The sign-up email setter also
        /// copies its value into the login email, but the login email never copies back.
        /// </summary>
        private string _signUpEmailAddress;
        private string _loginEmailAddress;
        private string _signUpPassword;
        private string _loginPassword;

        private string _genericErrorText;

        private bool _isPasswordValid;
        private bool _isLoggingIn;

        /// <summary>
        /// Both hidden flags start true in the constructor, so the password fields open masked.
        /// </summary>
        private bool _oldPasswordHidden;
        private bool _loginPasswordHidden;

        /// <summary>
        /// Each getter builds a new DelegateCommand on every read. ObservesCanExecute ties these
        /// three to the base class CanNavigate, so they go disabled while any command that clears
        /// CanNavigate is running.
        /// </summary>
        public DelegateCommand SignUpCommand => new DelegateCommand(ExecuteSignUpCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand LoginCommand => new DelegateCommand(ExecuteLoginCommand).ObservesCanExecute(() => CanNavigate);

        /// <summary>
        /// These commands do not observe CanNavigate, so they stay enabled while other commands
        /// run. The Facebook and Apple commands never clear CanNavigate themselves.
        /// </summary>
        public DelegateCommand FacebookLoginCommand => new DelegateCommand(ExecuteFacebookLoginCommand);
        public DelegateCommand ForgotPasswordCommand => new DelegateCommand(ExecuteForgotPasswordCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand<string> SwitchAccountTypesCommand => new DelegateCommand<string>(ExecuteSwitchAccountTypesCommand);
        public DelegateCommand ToggleOldPasswordHiddenCommand => new DelegateCommand(ExecuteToggleOldPasswordHiddenCommand);
        public DelegateCommand ToggleLoginPasswordHiddenCommand => new DelegateCommand(ExecuteToggleLoginPasswordHiddenCommand);
        public DelegateCommand AppleLoginCommand => new DelegateCommand(ExecuteAppleLoginCommand);

        public string SignUpEmailAddress
        {
            get => _signUpEmailAddress;
            set
            {
                SetProperty(ref _signUpEmailAddress, value);
                // Copying into LoginEmailAddress keeps the address when the user switches to the
                // login form, and that setter clears the error text too.
                LoginEmailAddress = value;
                GenericErrorText = string.Empty;
            }
        }

        public string LoginEmailAddress
        {
            get => _loginEmailAddress;
            set
            {
                // Clearing the error on every edit removes a stale failure message as soon as the
                // user types.
                GenericErrorText = string.Empty;
                SetProperty(ref _loginEmailAddress, value);
            }
        }

        public string SignUpPassword
        {
            get => _signUpPassword;
            set
            {
                GenericErrorText = string.Empty;
                SetProperty(ref _signUpPassword, value);
            }
        }

        public string LoginPassword
        {
            get => _loginPassword;
            set
            {
                GenericErrorText = string.Empty;
                SetProperty(ref _loginPassword, value);
            }
        }

        public string GenericErrorText
        {
            get => _genericErrorText;
            set => SetProperty(ref _genericErrorText, value);
        }

        public bool IsPasswordValid
        {
            get => _isPasswordValid;
            set => SetProperty(ref _isPasswordValid, value);
        }

        public bool IsLoggingIn
        {
            get => _isLoggingIn;
            set => SetProperty(ref _isLoggingIn, value);
        }

        public bool OldPasswordHidden
        {
            get => _oldPasswordHidden;
            set => SetProperty(ref _oldPasswordHidden, value);
        }

        public bool LoginPasswordHidden
        {
            get => _loginPasswordHidden;
            set => SetProperty(ref _loginPasswordHidden, value);
        }

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event EventHandler OnSignIn = (sender, e) => { };

        public CreateAccountViewModel(INavigationService navigationService, IFirebaseService firebaseService, IAuthenticationService authenticationService, IPartnerService partnerService, IQuestionnaireService questionnaireService) : base(navigationService)
        {
            _authenticationService = authenticationService;
            _partnerService = partnerService;
            _questionnaireService = questionnaireService;
            _firebaseService = firebaseService;
            // Set through the properties so that bound views get change notifications when the
            // view model is created.
            OldPasswordHidden = true;
            LoginPasswordHidden = true;
        }

        private async void ExecuteCloseModalCommand()
        {
            // Clearing CanNavigate before the await disables the observed commands, so a second
            // tap cannot start another back navigation.
            CanNavigate = false;
            await _navigationService.GoBackAsync();
            CanNavigate = true;
        }

        private void ExecuteToggleOldPasswordHiddenCommand()
        {
            OldPasswordHidden = !OldPasswordHidden;
        }

        private void ExecuteToggleLoginPasswordHiddenCommand()
        {
            LoginPasswordHidden = !LoginPasswordHidden;
        }

        private void ExecuteSwitchAccountTypesCommand(string accountType)
        {
            CanNavigate = false;
            // Any argument other than the exact string "Login", null included, sets IsLoggingIn to
            // true; "Login" sets it to false.
            IsLoggingIn = accountType != "Login";
            CanNavigate = true;
        }

        private async void ExecuteForgotPasswordCommand()
        {
            CanNavigate = false;

            // An empty address stops here with a message. CanNavigate has to be restored before
            // returning, or the observed commands would stay disabled.
            if (string.IsNullOrEmpty(LoginEmailAddress))
            {
                GenericErrorText = "Enter email address";
                CanNavigate = true;
                return;
            }

            try
            {
                await ShowLoadingPage();
                var isSent = await _authenticationService.SendResetPasswordEmail(LoginEmailAddress);

                // The service's boolean picks the message. Both outcomes go to GenericErrorText,
                // so even the success message disappears at the next edit of any field.
                GenericErrorText = isSent ? "Password reset email sent" : "Invalid email address";

                await HideLoadingPage();
            }
            catch (Exception ex)
            {
                // Failures are logged but set no message. The loading page is hidden in both
                // branches before CanNavigate is restored below.
                await HideLoadingPage();
                LogError(ex);
            }

            CanNavigate = true;
        }

        public async void ExecuteLoginCommand()
        {
            CanNavigate = false;

            // If either field is empty, nothing is sent and no message is set; the command only
            // re-enables.
            if (!string.IsNullOrEmpty(LoginEmailAddress) && !string.IsNullOrEmpty(LoginPassword))
            {
                try
                {
                    await ShowLoadingPage();

                    // Invite codes belong to the user signed in before this login, so they are
                    // read before SignIn switches accounts and deleted once it has succeeded.
                    var partners = _authenticationService.GetCurrentUserPartnerList();

                    await _authenticationService.SignInWithEmailAndPassword(LoginEmailAddress, LoginPassword, true);

                    // Codes are deleted one partner at a time, in list order. A failure partway
                    // leaves the later codes in place and lands in the general catch, which only
                    // logs it, even though the account has already switched.
                    foreach (var partner in partners)
                    {
                        await _partnerService.DeletePartnerInviteCode(partner.ID);
                    }
                    await _questionnaireService.DeleteLocalAnswersAsync();
                    // Runs after sign-in so the topics follow the new user's notification
                    // settings.
                    ResubscribeToNotification();
                    await HideLoadingPage();
                    await _navigationService.GoBackAsync();
                }
                catch (FirebaseAuthException)
                {
                    // Every auth failure, whatever its error type, is shown as the same
                    // credentials message; other exceptions are only logged.
                    await HideLoadingPage();
                    GenericErrorText = "Invalid username/password";
                }
                catch (Exception ex)
                {
                    await HideLoadingPage();
                    LogError(ex);
                }
            }

            CanNavigate = true;
        }

        public async void ExecuteFacebookLoginCommand()
        {
            try
            {
                // Only a logged-in access state continues past this point; otherwise the command
                // ends quietly, with no loading page and no message.
                await _authenticationService.LoginToFacebookAsync();

                if (_authenticationService.AccessData.IsLoggedIn)
                {
                    await ShowLoadingPage();
                    var success = await LoginFacebookFirebase(_authenticationService.Profile);
                    await HideLoadingPage();
                    // A false result means the email belongs to another sign-up method. The error
                    // text is already set, and the page stays open.
                    if (success)
                    {
                        ResubscribeToNotification();
                        await _navigationService.GoBackAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await HideLoadingPage();
                // Compares exact types, so a subclass of either exception falls through to the
                // last branch and is only logged.
                if (ex.GetType() == typeof(FirebaseAuthException))
                {
                    // ACCOUNT_EXISTS_WITH_DIFFERENT_CREDENTIAL and WEAK_PASSWORD both show the
                    // email-in-use message; any other auth error type is logged without a message.
                    if (((FirebaseAuthException)ex).ErrorType == ErrorType.ACCOUNT_EXISTS_WITH_DIFFERENT_CREDENTIAL || ((FirebaseAuthException)ex).ErrorType == ErrorType.WEAK_PASSWORD)
                    {
                        GenericErrorText = "Email address already in use";
                    }
                    else
                    {
                        LogError(ex);
                    }
                }
                else if (ex.GetType() == typeof(FacebookUserServiceException))
                {
                    // The match on CustomErrorMessage ignores case. Any other Facebook service
                    // message is logged and also shown as an error toast.
                    if (((FacebookUserServiceException)ex).CustomErrorMessage.ToLower().Contains("wrong credentials"))
                    {
                        GenericErrorText = "Invalid facebook credentials";
                    }
                    else
                    {
                        LogError(ex);
                        DisplayToast(((FacebookUserServiceException)ex).CustomErrorMessage, ToastType.Error);
                    }
                }
                else
                {
                    LogError(ex);
                }
            }
        }

        /// <summary>
        /// Returns false only when the profile email is already registered with the email or Apple
        /// method. Every other path returns true after signing in or signing up, and exceptions
        /// propagate to ExecuteFacebookLoginCommand's catch.
        /// </summary>
        private async Task<bool> LoginFacebookFirebase(FacebookProfile facebookProfile)
        {
            // To login or create a new account
            if (!string.IsNullOrEmpty(facebookProfile.Email))
            {
                var signUpMethods = await _authenticationService.GetUserSignUpMethods(facebookProfile.Email);

                // Sign-in happens only if this email was registered with Facebook. Old invite
                // codes are cleared once it succeeds, as in email login.
                if (signUpMethods.Contains(UserSignUpMethod.Facebook))
                {
                    var partners = _authenticationService.GetCurrentUserPartnerList();

                    await _authenticationService.SignInWithFacebook(_authenticationService.AccessData.ActiveToken);

                    foreach (var partner in partners)
                    {
                        await _partnerService.DeletePartnerInviteCode(partner.ID);
                    }

                    await _questionnaireService.DeleteLocalAnswersAsync();
                }
                else // No account or account is already registered with email or apple ID
                {
                    if (signUpMethods.Contains(UserSignUpMethod.Email) || signUpMethods.Contains(UserSignUpMethod.Apple))
                    {
                        GenericErrorText = "Email address already in use";
                        return false;
                    }

                    // No account already registered
                    await _authenticationService.SignUpWithFacebook(_authenticationService.AccessData.ActiveToken, facebookProfile);
                    // The list always holds one entry, so the Count check passes and
                    // AddAchievement runs after each sign-up on this branch.
                    var achievements = new List<int> { 11 };
                    if (achievements.Count > 0)
                    {
                        await _firebaseService.AddAchievement(achievements.ToArray());
                    }
                }
            }
            else
            {
                // Without an email, no sign-up methods are looked up and the token goes straight
                // to SignUpWithFacebook. This branch adds no achievement and keeps the local
                // answers.
                await _authenticationService.SignUpWithFacebook(_authenticationService.AccessData.ActiveToken, facebookProfile);
            }
            return true;
        }

        public async void ExecuteAppleLoginCommand()
        {
            try
            {
                // Call the login method
                var appleAccount = await _authenticationService.SignInAppleAsync();

                // An empty IdToken ends the command with no loading page and no message.
                if (!string.IsNullOrEmpty(appleAccount.IdToken))
                {
                    await ShowLoadingPage();
                    var success = await LoginAppleFirebase(appleAccount);
                    await HideLoadingPage();
                    if (success)
                    {
                        ResubscribeToNotification();
                        await _navigationService.GoBackAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await HideLoadingPage();
                // An exception whose message contains this text, in any letter case, is neither
                // logged nor shown.
                if (!ex.Message.ToLower().Contains("com.apple.authenticationservices"))
                {
                    if (ex.GetType() == typeof(FirebaseAuthException))
                    {
                        // Auth errors of these two types skip logging, while other auth errors and
                        // non-auth exceptions are logged. All of them then show the same
                        // email-in-use message.
                        if (((FirebaseAuthException)ex).ErrorType != ErrorType.ACCOUNT_EXISTS_WITH_DIFFERENT_CREDENTIAL && ((FirebaseAuthException)ex).ErrorType != ErrorType.WEAK_PASSWORD)
                        {
                            LogError(ex);
                        }
                    }
                    else
                    {
                        LogError(ex);
                    }

                    GenericErrorText = "Email address already in use";
                }
            }
        }

        /// <summary>
        /// Returns false only when the email is already registered with the email or Facebook
        /// method; exceptions propagate to ExecuteAppleLoginCommand.
        /// </summary>
        private async Task<bool> LoginAppleFirebase(AppleAccount appleAccount)
        {
            // To login or create a new account
            if (!string.IsNullOrEmpty(appleAccount.Email))
            {
                var signUpMethods = await _authenticationService.GetUserSignUpMethods(appleAccount.Email);

                // Unlike the Facebook path, Apple sign-in does not delete partner invite codes.
                if (signUpMethods.Contains(UserSignUpMethod.Apple))
                {
                    await _authenticationService.SignInWithAppleFirebase(appleAccount.IdToken, appleAccount.AccessToken);
                    await _questionnaireService.DeleteLocalAnswersAsync();
                }
                else // No account or account is already registered with email or facebook ID
                {
                    if (signUpMethods.Contains(UserSignUpMethod.Email) || signUpMethods.Contains(UserSignUpMethod.Facebook))
                    {
                        GenericErrorText = "Email address already in use";
                        return false;
                    }

                    // No account already registered
                    await _authenticationService.SignUpWithAppleFirebase(appleAccount.IdToken, appleAccount.AccessToken, appleAccount.Email);

                    var achievements = new List<int> { 11 };
                    if (achievements.Count > 0)
                    {
                        await _firebaseService.AddAchievement(achievements.ToArray());
                    }
                }
            }
            else // No email is provided
            {
                // Without an email this path always signs in, never signs up, and adds no
                // achievement, unlike the Facebook path, which signs up in that case.
                await _authenticationService.SignInWithAppleFirebase(appleAccount.IdToken, appleAccount.AccessToken);
                await _questionnaireService.DeleteLocalAnswersAsync();
            }
            return true;
        }

        private async void ExecuteSignUpCommand()
        {
            CanNavigate = false;

            // Check all fields have input
            try
            {
                // PageIsValid sets its own message when it fails, so nothing else is shown and no
                // loading page appears.
                if (PageIsValid())
                {
                    await ShowLoadingPage();
                    await _authenticationService.SignUpWithEmailAndPassword(SignUpEmailAddress, SignUpPassword);

                    // One fixed entry, so AddAchievement runs after every successful email
                    // sign-up, before the page closes.
                    var achievements = new List<int> { 11 };
                    if (achievements.Count > 0)
                    {
                        await _firebaseService.AddAchievement(achievements.ToArray());
                    }

                    await HideLoadingPage();
                    await _navigationService.GoBackAsync();
                }
            }
            catch (FirebaseAuthException ex)
            {
                await HideLoadingPage();
                // An existing-account error, or a message containing "already been linked" in any
                // letter case, shows the in-use text. Every other auth error is reported as an
                // invalid email.
                if (ex.ErrorType == ErrorType.ACCOUNT_EXISTS_WITH_DIFFERENT_CREDENTIAL || ex.Message.ToLower().Contains("already been linked"))
                {
                    GenericErrorText = "Email address already in use";
                }
                else
                {
                    GenericErrorText = "Invalid email address";
                }
            }
            catch (Exception ex)
            {
                // Failures that are not auth errors are only logged, so the page shows no message
                // for them.
                await HideLoadingPage();
                LogError(ex);
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Returns true at once when both fields are filled and IsPasswordValid is set. If either
        /// field is empty, it fails with the required-fields message. When both are filled but
        /// IsPasswordValid is false, the result rests on PasswordStrength alone: a score of Medium
        /// or lower fails with the weak-password message, and anything higher passes. Example: both
        /// fields filled, IsPasswordValid false, score above Medium; the first two checks are
        /// skipped and true is returned.
        /// </summary>
        private bool PageIsValid()
        {
            var isValid = true;
            if (!string.IsNullOrEmpty(SignUpEmailAddress) && !string.IsNullOrEmpty(SignUpPassword) && IsPasswordValid)
            {
                return true;
            }
            // Check email and password have input
            if (string.IsNullOrEmpty(SignUpEmailAddress) || string.IsNullOrEmpty(SignUpPassword))
            {
                GenericErrorText = "Email and password are required";
                return false;
            }
            // Validate password strength
            if (PasswordStrength.CheckStrength(SignUpPassword) <= PasswordScore.Medium)
            {
                isValid = false;
                GenericErrorText = "Password is too weak";
                return isValid;
            }

            return isValid;
        }

        private void ResubscribeToNotification()
        {
            // Reads whichever user CurrentFirebaseUser holds when called; if there is none, no
            // topic changes.
            var firebaseUser = _firebaseService.CurrentFirebaseUser.Value;

            if (firebaseUser != null)
            {
                // Disable / Enable Notification trigger for current user
                if (firebaseUser.NotificationSettings.AppUpdates)
                {
                    CrossFirebasePushNotification.Current.Subscribe("app_updates");
                }
                else
                {
                    CrossFirebasePushNotification.Current.Unsubscribe("app_updates");
                }

                if (firebaseUser.NotificationSettings.Articles)
                {
                    CrossFirebasePushNotification.Current.Subscribe("new_articles");
                }
                else
                {
                    CrossFirebasePushNotification.Current.Unsubscribe("new_articles");
                }

                if (firebaseUser.NotificationSettings.General)
                {
                    CrossFirebasePushNotification.Current.Subscribe("general");
                }
                else
                {
                    CrossFirebasePushNotification.Current.Unsubscribe("general");
                }

                if (firebaseUser.NotificationSettings.Questions)
                {
                    CrossFirebasePushNotification.Current.Subscribe("new_questions");
                }
                else
                {
                    CrossFirebasePushNotification.Current.Unsubscribe("new_questions");
                }

                // The sense is reversed here: an upgraded user leaves the not_upgraded topic, and
                // a user who is not upgraded joins it.
                if (firebaseUser.UpgradeStatus.IsUpgraded)
                {
                    CrossFirebasePushNotification.Current.Unsubscribe("not_upgraded");
                }
                else
                {
                    CrossFirebasePushNotification.Current.Subscribe("not_upgraded");
                }
            }
        }

        /// <summary>
        /// The navigation and lifecycle overrides do nothing; all the work runs from the commands.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public override void Destroy()
        {
        }

        public override void OnResume()
        {
        }
    }
}
