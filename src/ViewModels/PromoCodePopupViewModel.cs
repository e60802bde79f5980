/*
 * Looks up a typed promo code in the Firestore "metadatas" collection by its "code" field. If a
 * match is found whose expiration date has not passed, it goes back with an AppPrice built from
 * that code under "AppPricePromo" and shows a success toast. Otherwise it sets
 * PromoCodeSubmitMessage. It routes to the no-internet page when Firestore reports the client
 * offline, and for other errors it closes every popup and logs the exception. Cancel closes all
 * popups through the Rg popup stack rather than through Prism navigation.
 */
using ZenroTix.Enums;
using ZenroTix.Models;
using Plugin.CloudFirestore;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;

namespace ZenroTix.ViewModels
{
    public class PromoCodePopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken from CrossCloudFirestore in the constructor instead of being injected like the
        /// navigation service.
        /// </summary>
        private readonly IFirestore _firestore;
        private string _promoCode;
        private string _promoCodeSubmitMessage;

        public DelegateCommand SubmitCommand => new DelegateCommand(ExecuteSubmitCommand);

        public DelegateCommand CancelCommand => new DelegateCommand(ExecuteCancelCommand);

        public string PromoCode
        {
            get => _promoCode;
            set => SetProperty(ref _promoCode, value);
        }

        public string PromoCodeSubmitMessage
        {
            get => _promoCodeSubmitMessage;
            set => SetProperty(ref _promoCodeSubmitMessage, value);
        }

        public PromoCodePopupViewModel(INavigationService navigationService) : base(navigationService)
        {
            _firestore = CrossCloudFirestore.Current.Instance;
        }

        async void ExecuteSubmitCommand()
        {
            // A null or empty code does nothing at all: no query runs and no message is shown.
            if (!string.IsNullOrEmpty(PromoCode))
            {
                try
                {
                    await ShowLoadingPage();
                    // When the query throws, the HideLoadingPage call below is skipped, so the
                    // Firestore catch block hides the loading page itself.
                    var promoCodeDocument = await _firestore.GetCollection("metadatas")
                                            .WhereEqualsTo(new FieldPath("code"), PromoCode)
                                            .GetDocumentsAsync();
                    await HideLoadingPage();

                    if (!promoCodeDocument.IsEmpty)
                    {
                        // If several documents share the same code, only the first one returned is
                        // used.
                        var promoCode = promoCodeDocument.ToObjects<PromoCode>().First();

                        // Only calendar dates are compared, so a code stays valid for its whole
                        // last day. With an expiration of the 10th, a submit on the 10th succeeds
                        // and one on the 11th falls through to the expired message.
                        if (DateTime.Today.Date <= promoCode.ExpirationDate.Date)
                        {
                            var appPricePromo = new AppPrice()
                            {
                                Amount = promoCode.AppPrice,
                                UpgradeName = promoCode.UpgradeName
                            };
                            var parameters = new NavigationParameters
                            {
                                { "AppPricePromo", appPricePromo }
                            };

                            // The toast is shown after going back, so it appears over the page
                            // that receives AppPricePromo.
                            await _navigationService.GoBackAsync(parameters);

                            DisplayToast("Success!", ToastType.Success);

                            return;
                        }
                    }

                    // This line is reached both when no document matched and when the code is past
                    // its date, so an unknown code also gets this message.
                    PromoCodeSubmitMessage = "Promo code has expired";
                }
                catch (CloudFirestoreException ex)
                {
                    await HideLoadingPage();
                    // Being offline is detected by a substring of the exception message. Any other
                    // CloudFirestoreException leaves the popup open with no message set.
                    if (ex.Message.Contains("client is offline"))
                    {
                        await NavigateToNoInternetPage();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Closes every popup on the popup stack, this one included, before logging the
                    // error.
                    await PopupNavigation.Instance.PopAllAsync();
                    LogError(ex);
                }
            }
        }

        async void ExecuteCancelCommand()
        {
            await PopupNavigation.Instance.PopAllAsync();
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
