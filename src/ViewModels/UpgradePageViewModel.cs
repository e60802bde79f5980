/*
 * Runs the upgrade screen. On arrival it sets the price from a promo AppPrice passed back by the
 * promo-code popup, or fetches it from IUpgradeService. If the fetch fails, it falls back to a
 * fixed 2.99 price, and it then builds the button text from the price. The two upgrade commands
 * make the same purchase call, UpgradeApp. They differ only in whether PerformUserUpgrade or
 * PerformPartnerUpgrade follows, and in whether an analytics purchase event is logged. The
 * "IsUpgrading" preference exists only for the span of a purchase attempt. On leaving, the page
 * reports under "DidUpgrade" whether the current user is the one recorded as having done the
 * upgrade.
 */
using ZenroTix.Enums;
using ZenroTix.Models;
using ZenroTix.Services;
using Plugin.CloudFirestore;
using Plugin.FirebaseAnalytics;
using Plugin.FirebasePushNotification;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using Xamarin.Essentials;

namespace ZenroTix.ViewModels
{
    public class UpgradePageViewModel : BaseViewModel
    {
        private readonly IFirebaseService _firebaseService;
        private readonly IUpgradeService _upgradeService;
        private decimal _upgradeFee;
        private string _upgradeButtonText;
        private bool _isManagingPartner;
        private bool _isPartnerUpgrading;

        /// <summary>
        /// ObservesCanExecute disables each command while CanNavigate is false. Every handler
        /// clears it on entry and restores it when done, so double taps do nothing.
        /// </summary>
        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand UpgradeAppCommand => new DelegateCommand(ExecuteUpgradeAppCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand UpgradePartnerAppCommand => new DelegateCommand(ExecuteUpgradePartnerAppCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand AddPromoCodeCommand => new DelegateCommand(ExecuteAddPromoCodeCommand).ObservesCanExecute(() => CanNavigate);

        /// <summary>
        /// A plain auto-property with no change notification, so UpgradeFee is what carries the
        /// price to bindings.
        /// </summary>
        public AppPrice AppPrice { get; set; }

        public decimal UpgradeFee
        {
            get => _upgradeFee;
            set => SetProperty(ref _upgradeFee, value);
        }

        public string UpgradeButtonText
        {
            get => _upgradeButtonText;
            set => SetProperty(ref _upgradeButtonText, value);
        }

        [AutoInitialize(false)]
        public bool IsManagingPartner
        {
            get => _isManagingPartner;
            set => SetProperty(ref _isManagingPartner, value);
        }

        [AutoInitialize(false)]
        public bool IsPartnerUpgrading
        {
            get => _isPartnerUpgrading;
            set => SetProperty(ref _isPartnerUpgrading, value);
        }

        public UpgradePageViewModel(INavigationService navigationService, IFirebaseService firebaseService, IUpgradeService upgradeService) : base(navigationService)
        {
            _firebaseService = firebaseService;
            _upgradeService = upgradeService;
        }

        async void ExecuteCloseModalCommand()
        {
            CanNavigate = false;

            await _navigationService.GoBackAsync(useModalNavigation: true, animated: true);

            CanNavigate = true;
        }

        async void ExecuteAddPromoCodeCommand()
        {
            CanNavigate = false;

            await _navigationService.NavigateAsync("PromoCodePopup", useModalNavigation: true);

            CanNavigate = true;
        }

        async void ExecuteUpgradeAppCommand()
        {
            CanNavigate = false;

            // The loading page is shown only when IsManagingPartner is false, and every later hide
            // checks the same condition, so show and hide stay paired.
            if (!IsManagingPartner)
            {
                await ShowLoadingPage();
            }

            IsBusy = true;
            try
            {
                // Set before the purchase and removed in finally, so the preference is cleared
                // whether the purchase succeeds, fails or throws.
                Preferences.Set("IsUpgrading", true);

                // Uses the AppPrice set in OnNavigatedTo, so a promo price accepted in the popup
                // is the one charged here.
                var response = await _upgradeService.UpgradeApp(1, AppPrice);

                if (response.IsSuccessful)
                {
                    // Account changes are made only after UpgradeApp reports success.
                    await _upgradeService.PerformUserUpgrade(_firebaseService.CurrentFirebaseUser.Value, _firebaseService.CurrentFirebaseUserPartnerList.Value, 2);

                    // Leaves the "not_upgraded" push topic so that an upgraded user stops
                    // receiving messages sent to it.
                    CrossFirebasePushNotification.Current.Unsubscribe("not_upgraded");

                    CrossFirebaseAnalytics.Current.LogEvent(
                        EventName.EcommercePurchase,
                        new Parameter(ParameterName.ItemId, _firebaseService.UserId.Value));

                    if (!IsManagingPartner)
                    {
                        // The loading page is hidden before the modal closes so that it does not
                        // stay over the page underneath.
                        await HideLoadingPage();
                    }

                    await _navigationService.GoBackAsync(useModalNavigation: true, animated: true);

                    DisplayToast(response.Message, ToastType.Success);
                }
                else
                {
                    if (!IsManagingPartner)
                    {
                        await HideLoadingPage();
                    }

                    // A failed response whose message is exactly "Cancelled" counts as a
                    // cancellation by the user and shows no toast.
                    if (response.Message != "Cancelled")
                    {
                        DisplayToast(response.Message, ToastType.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsManagingPartner)
                {
                    await HideLoadingPage();
                }

                LogError(ex);
            }
            finally
            {
                Preferences.Remove("IsUpgrading");
            }

            // This runs after every path, because neither catch block rethrows. The buttons
            // therefore become usable again even after an error.
            IsBusy = false;
            CanNavigate = true;
        }

        /// <summary>
        /// Mirrors ExecuteUpgradeAppCommand step for step, except that it calls
        /// PerformPartnerUpgrade and logs no analytics event.
        /// </summary>
        async void ExecuteUpgradePartnerAppCommand()
        {
            CanNavigate = false;

            if (!IsManagingPartner)
            {
                await ShowLoadingPage();
            }

            IsBusy = true;
            try
            {
                Preferences.Set("IsUpgrading", true);

                var response = await _upgradeService.UpgradeApp(1, AppPrice);

                if (response.IsSuccessful)
                {
                    await _upgradeService.PerformPartnerUpgrade(_firebaseService.CurrentFirebaseUser.Value, _firebaseService.CurrentFirebaseUserPartnerList.Value, 2);

                    CrossFirebasePushNotification.Current.Unsubscribe("not_upgraded");

                    if (!IsManagingPartner)
                    {
                        await HideLoadingPage();
                    }

                    await _navigationService.GoBackAsync(useModalNavigation: true, animated: true);

                    DisplayToast(response.Message, ToastType.Success);
                }
                else
                {
                    if (!IsManagingPartner)
                    {
                        await HideLoadingPage();
                    }

                    if (response.Message != "Cancelled")
                    {
                        DisplayToast(response.Message, ToastType.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsManagingPartner)
                {
                    await HideLoadingPage();
                }

                LogError(ex);
            }
            finally
            {
                Preferences.Remove("IsUpgrading");
            }

            IsBusy = false;
            CanNavigate = true;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            var userId = _firebaseService.UserId.Value;
            var user = _firebaseService.CurrentFirebaseUser.Value;
            // True only when the account is upgraded and the upgrading user ID equals the current
            // user ID. An upgrade made by the partner yields false.
            var wasUpgradedByTheCurrentUser = user.UpgradeStatus.IsUpgraded && user.UpgradeStatus.UpgradedByUserId == userId;

            // This value reaches the page this modal returns to.
            parameters.Add("DidUpgrade", wasUpgradedByTheCurrentUser);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // The promo popup goes back to this page with "AppPricePromo", so this method runs
                // again and replaces the fetched price. On that path it also skips the fetch and
                // the loading page.
                if (parameters.ContainsKey("AppPricePromo"))
                {
                    AppPrice = (AppPrice)parameters["AppPricePromo"];
                }
                else
                {
                    if (!IsManagingPartner)
                    {
                        await ShowLoadingPage();
                    }

                    IsBusy = true;
                    AppPrice = await _upgradeService.GetAppPriceAsync();

                    if (!IsManagingPartner)
                    {
                        await HideLoadingPage();
                    }
                }

                // For example, a promo Amount of 1.99 sets UpgradeFee to 1.99, which the button
                // text below then shows.
                UpgradeFee = AppPrice.Amount;
            }
            catch (CloudFirestoreException ex)
            {
                if (!IsManagingPartner)
                {
                    await HideLoadingPage();
                }
                // When offline it navigates away and returns at once, so the button text is not
                // built. Any other CloudFirestoreException falls through with the previous fee.
                if (ex.Message.Contains("client is offline"))
                {
                    await NavigateToNoInternetPage();
                    return;
                }
            }
            catch (Exception ex)
            {
                if (!IsManagingPartner)
                {
                    await HideLoadingPage();
                }
                LogError(ex);

                // The fallback price used when fetching fails for any reason other than a
                // Firestore exception.
                AppPrice = new AppPrice()
                {
                    Amount = 2.99m,
                    UpgradeName = "zenrotix.3"
                };

                UpgradeFee = 2.99m;
            }

            IsBusy = false;
            // The first "$" marks string interpolation and the second is a literal dollar sign.
            // With an Amount of 2.99 and a culture that uses a period as the decimal separator,
            // this gives "Upgrade Now - $2.99".
            UpgradeButtonText = $"Upgrade Now - ${UpgradeFee}";
        }

        public override void OnResume()
        {
        }
    }
}
