/*
 * Backs a modal sign-up page that creates an account with email and password, Facebook or Apple,
 * carrying the onboarding answers (nickname and both genders) into the new account. A successful
 * creation returns to the previous page with "DidCreateAccount" set to true. When the provider
 * account already exists, the user is signed in and sent to "/CustomTabbedPage" instead. Errors
 * are shown through GenericErrorText, which the email and password setters clear on every edit.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZenroTix.Models;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;
using ZenroTix.Services;
using ZenroTix.Views;
using Plugin.FirebaseAuth;
using ZenroTix.Enums;
using ZenroTix.Helpers;
using Rg.Plugins.Popup.Services;

namespace ZenroTix.ViewModels
{
	public class OnBoardingCreateAccountPageViewModel : BaseViewModel
	{
		readonly IAuthenticationService _authenticationService;
		readonly IQuestionnaireService _questionnaireService;

		public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);
		public DelegateCommand SignUpCommand => new DelegateCommand(ExecuteSignUpCommand).ObservesCanExecute(() => CanNavigate);
		public DelegateCommand FacebookLoginCommand => new DelegateCommand(ExecuteFacebookLoginCommand);
		public DelegateCommand ToggleOldPasswordHiddenCommand => new DelegateCommand(ExecuteToggleOldPasswordHiddenCommand);
		public DelegateCommand AppleLoginCommand => new DelegateCommand(ExecuteAppleLoginCommand);

		string _signUpEmailAddress;
		public string SignUpEmailAddress
		{
			get => _signUpEmailAddress;
			set 
			{
				GenericErrorText = string.Empty;
				SetProperty(ref _signUpEmailAddress, value);
			}
		}

		string _signUpPassword;
		public string SignUpPassword
		{
			get => _signUpPassword;
			set
			{
				GenericErrorText = string.Empty;
				SetProperty(ref _signUpPassword, value);
			}
		}

		bool _isPasswordValid;
		public bool IsPasswordValid
		{
			get => _isPasswordValid;
			set => SetProperty(ref _isPasswordValid, value);
		}

		string _genericErrorText;
		public string GenericErrorText
		{
			get => _genericErrorText;
			set => SetProperty(ref _genericErrorText, value);
		}

		bool _oldPasswordHidden;
		public bool OldPasswordHidden
		{
			get => _oldPasswordHidden;
			set => SetProperty(ref _oldPasswordHidden, value);
		}

		/// <summary>
		/// The names of these three properties match the navigation parameter keys sent by the
		/// onboarding dashboard.
		/// </summary>
		string _partnerNickname;
		[AutoInitialize(false)]
		public string PartnerNickname
		{
			get => _partnerNickname;
			set => SetProperty(ref _partnerNickname, value);
		}

		string _currentUserGender;
		[AutoInitialize(false)]
		public string CurrentUserGender
		{
			get => _currentUserGender;
			set => SetProperty(ref _currentUserGender, value);
		}

		string _partnerGender;
		[AutoInitialize(false)]
		public string PartnerGender
		{
			get => _partnerGender;
			set => SetProperty(ref _partnerGender, value);
		}

		/// <summary>
		/// These flags are set when a sign-in reused an existing provider account, which tells the
		/// command to go to the tabbed page instead of returning with "DidCreateAccount".
		/// </summary>
		bool _usedExistingFacebookAccount;
		bool _usedExistingAppleAccount;

		public OnBoardingCreateAccountPageViewModel(INavigationService navigationService,
			IAuthenticationService authenticationService,
			IQuestionnaireService questionnaireService)
			: base(navigationService)
		{
			// Services
			_authenticationService = authenticationService;
			_questionnaireService = questionnaireService;

			// Set password hidden to true on page load
			OldPasswordHidden = true;
		}

		void ExecuteToggleOldPasswordHiddenCommand()
		{
			OldPasswordHidden = !OldPasswordHidden;
		}

		async void ExecuteCloseModalCommand()
		{
			CanNavigate = false;
			await _navigationService.GoBackAsync();
			CanNavigate = true;
		}

		/// <summary>
		/// The loading page is shown only after the Facebook login reports a logged-in state. A
		/// cancelled or failed login with no exception leaves the page unchanged.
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
						var navigationParams = new NavigationParameters
						{
							{ "DidCreateAccount", true },
						};
						await _navigationService.GoBackAsync(navigationParams);
					}
					else
					{
						if (_usedExistingFacebookAccount)
						{
							await _navigationService.NavigateAsync("/CustomTabbedPage", useModalNavigation: false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				await HideLoadingPage();

				// The exact-type comparison means subclasses of FirebaseAuthException go to the
				// final branch and are only logged.
				if (ex.GetType() == typeof(FirebaseAuthException))
				{
					if ((ex as FirebaseAuthException).ErrorType == ErrorType.EmailAlreadyInUse || (ex as FirebaseAuthException).ErrorType == ErrorType.InvalidEmail)
					{
						GenericErrorText = "Email address already in use";
						return;
					}
					else
					{
						CrossFirebaseCrashlytics.Current.LogException(ex);
					}
				}
				else if (ex.GetType() == typeof(FacebookUserServiceException))
				{
					// Only a message containing "wrong credentials", compared case-insensitively,
					// becomes inline text; any other Facebook service error is both logged and
					// shown as an error toast.
					if ((ex as FacebookUserServiceException).CustomErrorMessage.ToLower().Contains("wrong credentials"))
					{
						GenericErrorText = "Invalid facebook credentials";
						return;
					}

					CrossFirebaseCrashlytics.Current.LogException(ex);

					DisplayToast((ex as FacebookUserServiceException).CustomErrorMessage, ToastType.Error);
				}
				else
				{
					CrossFirebaseCrashlytics.Current.LogException(ex);
				}
			}
		}

		/// <summary>
		/// Returns true only when a new account was created with the onboarding answers. It returns
		/// false when the email belongs to another provider, which sets the error text, or when it
		/// already has a Facebook account, which signs in, deletes local answers and sets
		/// _usedExistingFacebookAccount.
		/// </summary>
		async Task<bool> LoginFacebookFirebase(FacebookProfile facebookProfile)
		{
			if (!string.IsNullOrEmpty(facebookProfile.Email))
			{
				var signUpMethods = await _authenticationService.GetUserSignUpMethods(facebookProfile.Email);

				// Email and Apple registrations are checked before Facebook, so an address that
				// has both Apple and Facebook methods is rejected as in use rather than signed in.
				if (signUpMethods.Contains(UserSignUpMethod.Email) || signUpMethods.Contains(UserSignUpMethod.Apple))
				{
					GenericErrorText = "Email address already in use";
					return false;
				}
				else if (signUpMethods.Contains(UserSignUpMethod.Facebook))
				{
					await _authenticationService.SignInWithFacebook(_authenticationService.AccessData.ActiveToken);
					await _questionnaireService.DeleteLocalAnswersAsync();
					_usedExistingFacebookAccount = true;
					return false;
				}
				else
				{
					await _authenticationService.SignInWithFacebookOnBoarding(_authenticationService.AccessData.ActiveToken, facebookProfile.Email, CurrentUserGender, PartnerNickname, PartnerGender);
				}
			}
			else
			{
				// With no email from the profile, the account is always created as new, with an
				// empty address and no sign-up-method check.
				await _authenticationService.SignInWithFacebookOnBoarding(_authenticationService.AccessData.ActiveToken, "", CurrentUserGender, PartnerNickname, PartnerGender);
			}

			return true;
		}


		/// <summary>
		/// Mirrors the Facebook flow, gated instead on a non-empty IdToken from the Apple sign-in.
		/// </summary>
		public async void ExecuteAppleLoginCommand()
		{
			try
			{
				var appleAccount = await _authenticationService.SignInAppleAsync();

				if (!string.IsNullOrEmpty(appleAccount.IdToken))
				{
					await ShowLoadingPage();
					bool success = await LoginAppleFirebase(appleAccount);
					await HideLoadingPage();

					if (success)
					{
						var navigationParams = new NavigationParameters
						{
							{ "DidCreateAccount", true },
						};
						await _navigationService.GoBackAsync(navigationParams);
					}
					else
					{
						if (_usedExistingAppleAccount)
						{
							await _navigationService.NavigateAsync("/CustomTabbedPage", useModalNavigation: false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				await HideLoadingPage();

				// Exceptions whose message mentions the Apple authentication services domain
				// return without logging or error text.
				if (ex.Message.ToLower().Contains("com.apple.authenticationservices"))
				{
					return;
				}

				// Every remaining exception ends with the same "Email address already in use"
				// text; only the non-matching cases are also logged.
				if (ex.GetType() == typeof(FirebaseAuthException))
				{
					if ((ex as FirebaseAuthException).ErrorType == ErrorType.EmailAlreadyInUse || (ex as FirebaseAuthException).ErrorType == ErrorType.InvalidEmail)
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

		/// <summary>
		/// Unlike the Facebook flow, an Apple account without an email is signed in as an existing
		/// account and returns false, so the command then navigates to the tabbed page instead of
		/// creating an onboarding account.
		/// </summary>
		async Task<bool> LoginAppleFirebase(AppleAccount appleAccount)
		{
			if (!string.IsNullOrEmpty(appleAccount.Email))
			{
				var signUpMethods = await _authenticationService.GetUserSignUpMethods(appleAccount.Email);

				if (signUpMethods.Contains(UserSignUpMethod.Email) || signUpMethods.Contains(UserSignUpMethod.Facebook))
				{
					GenericErrorText = "Email address already in use";
					return false;
				}
				else if (signUpMethods.Contains(UserSignUpMethod.Apple))
				{
					await _authenticationService.SignInWithAppleFirebase(appleAccount.IdToken, appleAccount.AccessToken);
					await _questionnaireService.DeleteLocalAnswersAsync();
					_usedExistingAppleAccount = true;
					return false;
				}
				else
				{
					await _authenticationService.SignInWithAppleFirebaseOnBoarding(appleAccount.IdToken, appleAccount.AccessToken, appleAccount.Email, CurrentUserGender, PartnerNickname, PartnerGender);
				}
			}
			else
			{
				await _authenticationService.SignInWithAppleFirebase(appleAccount.IdToken, appleAccount.AccessToken);
				_usedExistingAppleAccount = true;
				return false;
			}

			return true;
		}

		/// <summary>
		/// CanNavigate is restored after both success and failure, since both catch blocks fall
		/// through to the last line.
		/// </summary>
		async void ExecuteSignUpCommand()
		{
			CanNavigate = false;
			try
			{
				if (PageIsValid())
				{
					await ShowLoadingPage();
					await _authenticationService.SignUpWithEmailAndPasswordOnBoarding(SignUpEmailAddress, SignUpPassword, CurrentUserGender, PartnerNickname, PartnerGender);
					await HideLoadingPage();
					// Return to success page
					var navigationParams = new NavigationParameters
					{
						{ "DidCreateAccount", true },
					};
					await _navigationService.GoBackAsync(navigationParams);
				}
			}
			catch (FirebaseAuthException ex)
			{
				await HideLoadingPage();
				// Any auth error other than "in use" or a message containing "already been linked"
				// is reported as an invalid email address.
				if (ex.ErrorType == ErrorType.EmailAlreadyInUse || ex.Message.ToLower().Contains("already been linked"))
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
				await HideLoadingPage();
				LogError(ex);
			}
			CanNavigate = true;
		}

		/// <summary>
		/// With both fields filled and IsPasswordValid true, validation passes at once. A missing
		/// field fails with "required". Otherwise only a strength score of Weak or lower fails, so
		/// a filled password with IsPasswordValid false but a stronger score still returns true.
		/// </summary>
		bool PageIsValid()
		{
			bool isValid = true;

			if (!string.IsNullOrEmpty(SignUpEmailAddress) &&
				!string.IsNullOrEmpty(SignUpPassword) &&
				IsPasswordValid)
			{
				return true;
			}

			if (string.IsNullOrEmpty(SignUpEmailAddress) || string.IsNullOrEmpty(SignUpPassword))
			{
				GenericErrorText = "Email and password are required";
				return false;
			}

			if (PasswordStrength.CheckStrength(SignUpPassword) <= PasswordScore.Weak)
			{
				isValid = false;
				GenericErrorText = "Password is too weak";
			}

			return isValid;
		}

		public override void OnNavigatedFrom(INavigationParameters parameters) { }

		public override void OnNavigatedTo(INavigationParameters parameters) { }

		public override void OnResume() { }

		public override void OnSleep() { }
	}
}
