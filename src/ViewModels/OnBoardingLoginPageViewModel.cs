/*
 * Signs the user in by email and password, by Facebook or by Apple, and sends password reset
 * emails. Each successful sign-in is followed by ResubscribeToNotification, which matches push
 * topic subscriptions to the signed-in user's settings, and then by an absolute navigation to
 * CustomTabbedPage. The Facebook and Apple paths first ask which sign-up methods the email already
 * has, and refuse with a message when it belongs to another method. Errors either become
 * GenericErrorText or go to Crashlytics. CanNavigate gates the close, login and reset commands
 * while they run.
 */
using ZenroTix.Enums;
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.Views;
using Plugin.FirebaseAuth;
using Plugin.FirebasePushNotification;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenroTix.ViewModels
{
    public class OnBoardingLoginPageViewModel : BaseViewModel
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IQuestionnaireService _questionnaireService;
        private readonly IFirebaseService _firebaseService;

        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);

        /// <summary>
        /// Disabled while CanNavigate is false, which the login, reset and close handlers set
        /// during their awaited work.
        /// </summary>
        public DelegateCommand LoginCommand =>
            new DelegateCommand(ExecuteLoginCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand FacebookLoginCommand =>
            new DelegateCommand(ExecuteFacebookLoginCommand);

        public DelegateCommand ForgotPasswordCommand =>
            new DelegateCommand(ExecuteForgotPasswordCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand ToggleOldPasswordHiddenCommand => new DelegateCommand(ExecuteToggleOldPasswordHiddenCommand);
        public DelegateCommand AppleLoginCommand => new DelegateCommand(ExecuteAppleLoginCommand);

        private string _loginEmailAddress;
        public string LoginEmailAddress
        {
            get => _loginEmailAddress;
            set
            {
                // The error is cleared before SetProperty runs, so any assignment, even one with
                // the same value, removes the current message.
                GenericErrorText = string.Empty;
                SetProperty(ref _loginEmailAddress, value);
            }
        }

        private string _loginPassword;
        public string LoginPassword
        {
            get => _loginPassword;
            set
            {
                GenericErrorText = string.Empty;
                SetProperty(ref _loginPassword, value);
            }
        }

        private string _genericErrorText;
        public string GenericErrorText
        {
            get => _genericErrorText;
            set => SetProperty(ref _genericErrorText, value);
        }

        /// <summary>
        /// True from the constructor and flipped only by ToggleOldPasswordHiddenCommand.
        /// </summary>
        private bool _oldPasswordHidden;
        public bool OldPasswordHidden
        {
            get => _oldPasswordHidden;
            set => SetProperty(ref _oldPasswordHidden, value);
        }

        public OnBoardingLoginPageViewModel(INavigationService navigationService,
            IAuthenticationService authenticationService,
            IQuestionnaireService questionnaireService,
            IFirebaseService firebaseService)
            : base(navigationService)
        {
            _authenticationService = authenticationService;
            _questionnaireService = questionnaireService;
            _firebaseService = firebaseService;

            OldPasswordHidden = true;
        }

        void ExecuteToggleOldPasswordHiddenCommand()
        {
            OldPasswordHidden = !OldPasswordHidden;
        }

        private async void ExecuteCloseModalCommand()
        {
            CanNavigate = false;
            await _navigationService.GoBackAsync();
            CanNavigate = true;
        }

        /// <summary>
        /// Needs an email address. An empty one sets a prompt and re-enables commands without
        /// calling the service.
        /// </summary>
        private async void ExecuteForgotPasswordCommand()
        {
            CanNavigate = false;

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
                // Both outcomes are written to GenericErrorText, so the success notice uses the
                // same field as the errors. A thrown exception only hides the loading page and
                // logs, leaving the text as it was.
                GenericErrorText = isSent ? "Password reset email sent" : "Invalid email address";
                await HideLoadingPage();
            }
            catch (Exception ex)
            {
                await HideLoadingPage();
                CrossFirebaseCrashlytics.Current.LogException(ex);
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Runs only when both email and password are non-empty. Otherwise it just re-enables
        /// commands and shows no message.
        /// </summary>
        public async void ExecuteLoginCommand()
        {
            CanNavigate = false;

            if (!string.IsNullOrEmpty(LoginEmailAddress) && !string.IsNullOrEmpty(LoginPassword))
            {
                try
                {
                    await ShowLoadingPage();
                    await _authenticationService.SignInWithEmailAndPassword(LoginEmailAddress, LoginPassword, true);
                    await HideLoadingPage();
                    // Runs after sign-in and before navigation. If CurrentFirebaseUser is still
                    // null at this point, no topic is changed.
                    ResubscribeToNotification();
                    // The leading slash makes Prism reset the navigation stack, so going back
                    // can't return to this login page.
                    await _navigationService.NavigateAsync("/CustomTabbedPage");
                }
                catch (FirebaseAuthException ex)
                {
                    await HideLoadingPage();

                    // Only a wrong user id or password becomes a visible message. Any other auth
                    // error is logged without telling the user.
                    if (ex.ErrorType == ErrorType.InvalidUserid || ex.ErrorType == ErrorType.InvalidPassword)
                    {
                        GenericErrorText = "Invalid username/password";
                    }
                    else
                    {
                        CrossFirebaseCrashlytics.Current.LogException(ex);
                    }
                }
                catch (Exception ex)
                {
                    await HideLoadingPage();
                    CrossFirebaseCrashlytics.Current.LogException(ex);
                }
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Opens the Facebook login and continues only when AccessData reports a logged-in session.
        /// Navigation happens only when LoginFacebookFirebase returns true.
        /// </summary>
        public async void ExecuteFacebookLoginCommand()
        {
            try
            {
                await _authenticationService.LoginToFacebookAsync();

                if (_authenticationService.AccessData.IsLoggedIn)
                {
                    await ShowLoadingPage();
                    bool success = await LoginFacebookFirebase(_authenticationService.Profile);
                    await HideLoadingPage();

                    if (success)
                    {
                        ResubscribeToNotification();
                        await _navigationService.NavigateAsync("/CustomTabbedPage");
                    }
                }
            }
            catch (Exception ex)
            {
                await HideLoadingPage();
                // The type is compared exactly, so a subclass of either exception type falls to
                // the last branch and is only logged.
                if (ex.GetType() == typeof(FirebaseAuthException))
                {
                    // An expired credential or an invalid user id is reported as an email already
                    // in use.
                    if (((FirebaseAuthException)ex).ErrorType == ErrorType.ExpiredCredential || ((FirebaseAuthException)ex).ErrorType == ErrorType.InvalidUserid)
                    {
                        GenericErrorText = "Email address already in use";
                    }
                    else
                    {
                        CrossFirebaseCrashlytics.Current.LogException(ex);
                    }
                }
                else if (ex.GetType() == typeof(FacebookUserServiceException))
                {
                    // The message is lower-cased before the substring test, so "Wrong Credentials"
                    // also matches. Other Facebook errors are logged and shown as an error toast
                    // with their own message.
                    if (((FacebookUserServiceException)ex).CustomErrorMessage.ToLower().Contains("wrong credentials"))
                    {
                        GenericErrorText = "Invalid facebook credentials";
                    }
                    else
                    {
                        CrossFirebaseCrashlytics.Current.LogException(ex);
                        BaseViewModel.DisplayToast(((FacebookUserServiceException)ex).CustomErrorMessage, ToastType.Error);
                    }
                }
                else
                {
                    CrossFirebaseCrashlytics.Current.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Returns false only when the Facebook email is registered through Email or Apple but not
        /// through Facebook. A Facebook registration signs in with the active access token.
        /// </summary>
        private async Task<bool> LoginFacebookFirebase(FacebookProfile facebookProfile)
        {
            if (!string.IsNullOrEmpty(facebookProfile.Email))
            {
                List<UserSignUpMethod> result = await _authenticationService.GetUserSignUpMethods(facebookProfile.Email);

                if (result.Contains(UserSignUpMethod.Facebook))
                {
                    await _authenticationService.SignInWithFacebook(_authenticationService.AccessData.ActiveToken);
                    // Local answers are deleted only after the Firebase sign-in call returns; if
                    // that call throws, they stay.
                    await _questionnaireService.DeleteLocalAnswersAsync();
                }
                else if (result.Contains(UserSignUpMethod.Email) || result.Contains(UserSignUpMethod.Apple))
                {
                    GenericErrorText = "Email address already in use";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts the Apple sign-in. An empty IdToken ends the command without showing the loading
        /// page or a message.
        /// </summary>
        public async void ExecuteAppleLoginCommand()
        {
            try
            {
                AppleAccount result = await _authenticationService.SignInAppleAsync();

                if (!string.IsNullOrEmpty(result.IdToken))
                {
                    await ShowLoadingPage();
                    bool success = await LoginAppleFirebase(result);
                    await HideLoadingPage();

                    if (success)
                    {
                        ResubscribeToNotification();
                        await _navigationService.NavigateAsync("/CustomTabbedPage");
                    }
                }
            }
            catch (Exception ex)
            {
                await HideLoadingPage();

                // Exceptions whose lower-cased message contains com.apple.authenticationservices
                // are dropped with no message and no log. All other exceptions show the
                // email-in-use text, and only expired credential and invalid user id errors skip
                // LogError.
                if (!ex.Message.ToLower().Contains("com.apple.authenticationservices"))
                {
                    if (ex.GetType() == typeof(FirebaseAuthException))
                    {
                        if (((FirebaseAuthException)ex).ErrorType == ErrorType.ExpiredCredential || ((FirebaseAuthException)ex).ErrorType == ErrorType.InvalidUserid)
                        {
                            GenericErrorText = "Email address already in use";
                        }
                        else
                        {
                            LogError(ex);
                            GenericErrorText = "Email address already in use";
                        }
                    }
                    else
                    {
                        LogError(ex);
                        GenericErrorText = "Email address already in use";
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the Facebook path, an Apple account without an email still signs in with its id
        /// and access tokens. With an email, an Apple registration signs in, while Email or
        /// Facebook without Apple returns false with the conflict message.
        /// </summary>
        private async Task<bool> LoginAppleFirebase(AppleAccount appleAccount)
        {
            if (!string.IsNullOrEmpty(appleAccount.Email))
            {
                List<UserSignUpMethod> result = await _authenticationService.GetUserSignUpMethods(appleAccount.Email);

                if (result.Contains(UserSignUpMethod.Apple))
                {
                    await _authenticationService.SignInWithAppleFirebase(appleAccount.IdToken, appleAccount.AccessToken);
                    await _questionnaireService.DeleteLocalAnswersAsync();
                }
                else if (result.Contains(UserSignUpMethod.Email) || result.Contains(UserSignUpMethod.Facebook))
                {
                    GenericErrorText = "Email address already in use";
                    return false;
                }
            }
            else
            {
                await _authenticationService.SignInWithAppleFirebase(appleAccount.IdToken, appleAccount.AccessToken);
                await _questionnaireService.DeleteLocalAnswersAsync();
            }

            return true;
        }

        /// <summary>
        /// Does nothing while CurrentFirebaseUser has no value. Otherwise each of the five topics
        /// is explicitly subscribed or unsubscribed. These topics therefore end up matching the
        /// signed-in user's settings, whatever earlier sessions left.
        /// </summary>
        private void ResubscribeToNotification()
        {
            if (_firebaseService.CurrentFirebaseUser.Value != null)
            {
                if (_firebaseService.CurrentFirebaseUser.Value.NotificationSettings.AppUpdates)
                {
                    CrossFirebasePushNotification.Current.Subscribe("app_updates");
                }
                else
                {
                    CrossFirebasePushNotification.Current.Unsubscribe("app_updates");
                }

                if (_firebaseService.CurrentFirebaseUser.Value.NotificationSettings.Articles)
                {
                    CrossFirebasePushNotification.Current.Subscribe("new_articles");
                }
                else
                {
                    CrossFirebasePushNotification.Current.Unsubscribe("new_articles");
                }

                if (_firebaseService.CurrentFirebaseUser.Value.NotificationSettings.General)
                {
                    CrossFirebasePushNotification.Current.Subscribe("general");
                }
                else
                {
                    CrossFirebasePushNotification.Current.Unsubscribe("general");
                }

                if (_firebaseService.CurrentFirebaseUser.Value.NotificationSettings.Questions)
                {
                    CrossFirebasePushNotification.Current.Subscribe("new_questions");
                }
                else
                {
                    CrossFirebasePushNotification.Current.Unsubscribe("new_questions");
                }

                // The logic is inverted here: an upgraded user leaves not_upgraded, and anyone
                // else joins it.
                if (_firebaseService.CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded)
                {
                    CrossFirebasePushNotification.Current.Unsubscribe("not_upgraded");
                }
                else
                {
                    CrossFirebasePushNotification.Current.Subscribe("not_upgraded");
                }
            }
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

        public override void OnSleep()
        {
            
        }
    }
}
