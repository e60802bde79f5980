/*
 * Drives a six-step onboarding carousel whose steps are the entries of ContentViews, indexed by
 * OnBoardingViewPosition. It collects a partner nickname, the user's gender and the partner's
 * gender, and finally signs the user in, either through an account created on the modal
 * create-account page or through a new anonymous Firebase user. The commands share the CanNavigate
 * flag: each handler clears it while it runs and restores it afterwards, which disables the
 * observing commands meanwhile. The create-account page reports success back through the
 * "DidCreateAccount" navigation parameter, which sets AccountCreated and changes how the final
 * step signs in.
 */
using System;
using System.Collections.ObjectModel;
using ZenroTix.Models;
using Prism.Commands;
using Prism.Navigation;
using Plugin.CloudFirestore;
using Xamarin.Essentials;
using Acr.UserDialogs;
using ZenroTix.Services;
using Plugin.FirebaseAuth;

namespace ZenroTix.ViewModels
{
	public class DashboardOnBoardingPageViewModel : BaseViewModel
	{
		readonly IFirestore _firestore;
		readonly IFirebaseService _firebaseService;
		readonly IAuthenticationService _authenticationService;

		/// <summary>
		/// NavigateNext, Login, Skip and CreateAccount observe CanNavigate, so they are disabled
		/// while any handler that clears the flag is still awaiting; the gender-selection commands
		/// are never disabled.
		/// </summary>
		public DelegateCommand NavigateNextCommand => new DelegateCommand(ExecuteNavigateNextCommand).ObservesCanExecute(() => CanNavigate);
		public DelegateCommand LoginCommand => new DelegateCommand(ExecuteLoginCommand).ObservesCanExecute(() => CanNavigate);
		public DelegateCommand SelectCurrentUserMaleCommand => new DelegateCommand(ExecuteCurrentUserSelectMaleCommand);
		public DelegateCommand SelectCurrentUserFemaleCommand => new DelegateCommand(ExecuteCurrentUserSelectFemaleCommand);
		public DelegateCommand SelectPartnerMaleCommand => new DelegateCommand(ExecutePartnerSelectMaleCommand);
		public DelegateCommand SelectPartnerFemaleCommand => new DelegateCommand(ExecutePartnerSelectFemaleCommand);
		public DelegateCommand SkipCommand => new DelegateCommand(ExecuteSkipCommand).ObservesCanExecute(() => CanNavigate);
		public DelegateCommand CreateAccountCommand => new DelegateCommand(ExecuteCreateAccountCommand).ObservesCanExecute(() => CanNavigate);

		/// <summary>
		/// The order of these views matters because OnBoardingViewPosition is used as the index: 0
		/// SetUp, 1 Nickname, 2 GenderSelect, 3 PartnerGender, 4 CreateAccount, 5 Confirmation.
		/// </summary>
		ObservableCollection<OnBoardingContentView> _contentViews;
		public ObservableCollection<OnBoardingContentView> ContentViews
		{
			get => _contentViews;
			set => SetProperty(ref _contentViews, value);
		}

		int _onBoardingViewPosition;
		public int OnBoardingViewPosition
		{
			get => _onBoardingViewPosition;
			set => SetProperty(ref _onBoardingViewPosition, value);
		}
		
		string _partnerNickname;
		public string PartnerNickname
		{
			get => _partnerNickname;
			set => SetProperty(ref _partnerNickname, value);
		}

		/// <summary>
		/// Setting true first clears the opposite flag, so at most one of the pair is true;
		/// clearing that flag with false does not call back into this setter, so there is no
		/// recursion.
		/// </summary>
		bool _isCurrentUserMaleSelected;
		public bool IsCurrentUserMaleSelected 
		{
			get => _isCurrentUserMaleSelected;
			set 
			{
				if(value) { IsCurrentUserFemaleSelected = false; }
				SetProperty(ref _isCurrentUserMaleSelected, value); 
			}
		}
		
		bool _isCurrentUserFemaleSelected;
		public bool IsCurrentUserFemaleSelected
		{
			get => _isCurrentUserFemaleSelected;
			set 
			{
				if(value) { IsCurrentUserMaleSelected = false; }
				SetProperty(ref _isCurrentUserFemaleSelected, value); 
			}
		}

		bool _isPartnerMaleSelected;
		public bool IsPartnerMaleSelected
		{
			get => _isPartnerMaleSelected;
			set 
			{
				if(value) { IsPartnerFemaleSelected = false; }
				SetProperty(ref _isPartnerMaleSelected, value); 
			}
		}
		
		bool _isPartnerFemaleSelected;
		public bool IsPartnerFemaleSelected
		{
			get => _isPartnerFemaleSelected;
			set 
			{
				if(value) { IsPartnerMaleSelected = false; }
				SetProperty(ref _isPartnerFemaleSelected, value); 
			}
		}

		bool _accountCreated;
		public bool AccountCreated
		{
			get => _accountCreated;
			set => SetProperty(ref _accountCreated, value);
		}

		/// <summary>
		/// Holds "male" or "female" once the partner step is confirmed, string.Empty when that step
		/// is skipped, and null if neither has happened.
		/// </summary>
		public string PartnerGender { get; set; }

		public DashboardOnBoardingPageViewModel(INavigationService navigationService, 
			IFirebaseService firebaseService,
			IAuthenticationService authenticationService)
			: base(navigationService)
		{
			_firestore = CrossCloudFirestore.Current.Instance;
			_firebaseService = firebaseService;
			_authenticationService = authenticationService;
			
			// Add content views to the onboarding
			ContentViews = new ObservableCollection<OnBoardingContentView>
			{
				new OnBoardingContentView { ViewName = "SetUp" },
				new OnBoardingContentView { ViewName = "Nickname" },
				new OnBoardingContentView { ViewName = "GenderSelect" },
				new OnBoardingContentView { ViewName = "PartnerGender" },
				new OnBoardingContentView { ViewName = "CreateAccount" },
				new OnBoardingContentView { ViewName = "Confirmation" }
			};

			// Connectivity changed listener
			Connectivity.ConnectivityChanged += OnConnectivityChanged;
		}

		/// <summary>
		/// Each branch advances only when its step's input is present; otherwise the position stays
		/// put. For example, at position 1 with an empty nickname nothing changes, and CanNavigate
		/// is simply restored at the end.
		/// </summary>
		async void ExecuteNavigateNextCommand()
		{
			CanNavigate = false;
			if(OnBoardingViewPosition == 0)
			{
				OnBoardingViewPosition += 1;
			}
			else if(OnBoardingViewPosition == 1 && !string.IsNullOrEmpty(PartnerNickname))
			{
				OnBoardingViewPosition += 1;
			}
			else if(OnBoardingViewPosition == 2 && (IsCurrentUserMaleSelected || IsCurrentUserFemaleSelected))
			{
				// A "No" answer restores CanNavigate and returns before the position changes, so
				// the user stays on the gender step.
				bool confirmation = await UserDialogs.Instance.ConfirmAsync(IsCurrentUserMaleSelected ? "You have a penis. Is that correct?" : "You have a vagina. Is that correct?",
					null,
					"Yes",
					"No");
				if(!confirmation) { CanNavigate = true; return; }
				OnBoardingViewPosition += 1;
			}
			else if(OnBoardingViewPosition == 3 && (IsPartnerMaleSelected || IsPartnerFemaleSelected))
			{
				bool confirmation = await UserDialogs.Instance.ConfirmAsync(IsPartnerMaleSelected ? $"{PartnerNickname} has a penis. Is that correct?" : $"{PartnerNickname} has a vagina. Is that correct?",
					null,
					"Yes",
					"No");
				if(!confirmation) { CanNavigate = true; return; }
				// PartnerGender is derived only here and in ExecuteSkipCommand; the selection
				// flags themselves are not sent anywhere else.
				PartnerGender = IsPartnerMaleSelected ? "male" : "female";
				OnBoardingViewPosition += 1;
			}
			else if(OnBoardingViewPosition == 4)
			{
				OnBoardingViewPosition += 1;
			}
			else if(OnBoardingViewPosition == 5)
			{
				// On the last step the result depends on AccountCreated. If it is false, a new
				// anonymous user is created and registered. If it is true, the stored auth id
				// completes the login, and an anonymous user is created only when that id is
				// empty.
				try
				{
					await ShowLoadingPage();
					// Sign in anonymously if user didn't already create an account
					if(!AccountCreated)
					{
						var anonymousAuthResult = await CrossFirebaseAuth.Current.Instance.SignInAnonymouslyAsync();

						// Register new user
						if (!string.IsNullOrEmpty(anonymousAuthResult.User.Uid))
						{
							// The user's gender falls back to "female" whenever the male flag is
							// false, so an unset selection is recorded as "female".
							await _authenticationService.AddNewUserAsync(anonymousAuthResult.User.Uid, IsCurrentUserMaleSelected ? "male" : "female", PartnerNickname, PartnerGender, "");
							await _authenticationService.CompleteLogIn(anonymousAuthResult.User.Uid, PartnerNickname, PartnerGender);
						}
					}
					else
					{
						// An account created on the modal page should already have left an
						// authenticated user, whose id is reused here instead of creating a new
						// one.
						string authUserId = _authenticationService.GetAuthenticationUserId();

						// validate session preferences
						if (!string.IsNullOrEmpty(authUserId))
						{
							await _authenticationService.CompleteLogIn(authUserId, PartnerNickname, PartnerGender);
						}
						else
						{
							var anonymousAuthResult = await CrossFirebaseAuth.Current.Instance.SignInAnonymouslyAsync();

							// Register new user
							if (!string.IsNullOrEmpty(anonymousAuthResult.User.Uid))
							{
								await _authenticationService.AddNewUserAsync(anonymousAuthResult.User.Uid, IsCurrentUserMaleSelected ? "male" : "female", PartnerNickname, PartnerGender, "");
								await _authenticationService.CompleteLogIn(anonymousAuthResult.User.Uid, PartnerNickname, PartnerGender);
							}
						}
					}

					await HideLoadingPage();
				}
				catch (FirebaseAuthException ex)
				{
					await HideLoadingPage();
					var anonymousAuthResult = await CrossFirebaseAuth.Current.Instance.SignInAnonymouslyAsync();

					// Register new user
					if (!string.IsNullOrEmpty(anonymousAuthResult.User.Uid))
					{
						await _authenticationService.AddNewUserAsync(anonymousAuthResult.User.Uid, IsCurrentUserMaleSelected ? "male" : "female", PartnerNickname, PartnerGender, "");
						await _authenticationService.CompleteLogIn(anonymousAuthResult.User.Uid, PartnerNickname, PartnerGender);
					}
					LogError(ex);
				}
				catch (CloudFirestoreException ex)
				{
					// A Firestore failure logs out first, so the anonymous sign-in below replaces
					// the current session.
					await HideLoadingPage();
					_firebaseService.Logout();
					// Sign in anonymously when logging out
					var anonymousAuthResult = await CrossFirebaseAuth.Current.Instance.SignInAnonymouslyAsync();

					// Register new user
					if (!string.IsNullOrEmpty(anonymousAuthResult.User.Uid))
					{
						await _authenticationService.AddNewUserAsync(anonymousAuthResult.User.Uid, IsCurrentUserMaleSelected ? "male" : "female", PartnerNickname, PartnerGender, "");
						await _authenticationService.CompleteLogIn(anonymousAuthResult.User.Uid, PartnerNickname, PartnerGender);
					}
					LogError(ex);
				}
			}
			// This is reached on every path except a declined confirmation, which has already
			// restored the flag and returned.
			CanNavigate = true;
		}

		void ExecuteCurrentUserSelectMaleCommand()
		{
			// Each tap toggles the flag, so tapping the selected option again deselects it and
			// leaves neither option chosen.
			IsCurrentUserMaleSelected = !IsCurrentUserMaleSelected;
		}
		
		void ExecuteCurrentUserSelectFemaleCommand()
		{
			IsCurrentUserFemaleSelected = !IsCurrentUserFemaleSelected;
		}

		void ExecutePartnerSelectMaleCommand()
		{
			IsPartnerMaleSelected = !IsPartnerMaleSelected;
		}
		
		void ExecutePartnerSelectFemaleCommand()
		{
			IsPartnerFemaleSelected = !IsPartnerFemaleSelected;
		}

		async void ExecuteLoginCommand()
		{
			CanNavigate = false;
			await _navigationService.NavigateAsync("NavigationPage/OnBoardingLoginPage", useModalNavigation: true);
			CanNavigate = true;
		}

		/// <summary>
		/// Skipping is effective only on the nickname and partner-gender steps. At position 1 the
		/// nickname becomes "Your Partner" and the position moves to 2, so the second check, which
		/// needs position 3, does not also fire.
		/// </summary>
		void ExecuteSkipCommand()
		{
			CanNavigate = false;
			if (OnBoardingViewPosition == 1)
			{
				PartnerNickname = "Your Partner";
				OnBoardingViewPosition += 1;
			}
			
			if (OnBoardingViewPosition == 3)
			{
				// An empty PartnerGender is what the registration calls receive when the partner's
				// gender was skipped.
				PartnerGender = string.Empty;
				OnBoardingViewPosition += 1;
			}
			CanNavigate = true;
		}

		async void ExecuteCreateAccountCommand()
		{
			CanNavigate = false;
			// These keys carry the answers to the create-account page, where properties of the
			// same names exist. The current gender is derived the same way as in registration, so
			// it defaults to "female".
			var onBoardingCreateAccountPageNavigationParams = new NavigationParameters
			{
				{ "PartnerNickname", PartnerNickname },
				{ "CurrentUserGender", IsCurrentUserMaleSelected ? "male" : "female" },
				{ "PartnerGender", PartnerGender },
			};
			await _navigationService.NavigateAsync("NavigationPage/OnBoardingCreateAccountPage", onBoardingCreateAccountPageNavigationParams, useModalNavigation: true);
			CanNavigate = true;
		}

		public override void OnNavigatedFrom(INavigationParameters parameters) { }

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			// The create-account page returns with this flag only after a new account was made, so
			// the final step then reuses that session instead of creating an anonymous user.
			if(parameters.ContainsKey("DidCreateAccount") && (bool)parameters["DidCreateAccount"])
			{
				AccountCreated = true;
			}
		}

		public override void OnResume() { }

		public override void OnSleep() { }
	}
}
