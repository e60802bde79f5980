/*
 * Drives the upgrade flow on a simulated phone through its view models. Before sign-in, a pricing
 * document and a promo code are seeded in the metadatas collection. The test then exercises the
 * page's displayed fee, the promo popup and the purchase command, in that order. The second test
 * opens the upgrade popup with different navigation parameters and records which of its buttons
 * are visible. Each test launches its own signed-in session.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.ViewModels;

namespace ZenroTix.Tests.Jobs
{
    /// <summary>
    /// Job 17: the upgrade offer; the store takes no payment here.
    /// </summary>
    public class UpgradeTests
    {
        [Fact]
        public async Task Upgrade_ShowsThePrice_TakesAPromoCode_AndAnUnpaidPurchaseLeavesTheUserNotUpgraded()
        {
            var metadatas = TestDevice.Firestore.GetCollection("metadatas");
            await metadatas.GetDocument("pricing").SetDataAsync(new AppPrice { UpgradeName = "zenrotix.3", Amount = 4.99m });
            // Next(1000, 9999) yields a four-digit suffix from 1000 to 9998, so each run seeds a
            // promo code unlikely to clash with one left by an earlier run.
            var code = "SPRING" + new Random().Next(1000, 9999);
            await metadatas.CreateDocument().SetDataAsync(new PromoCode { Code = code, UpgradeName = "zenrotix.promo", AppPrice = 1.99m, ExpirationDate = DateTime.Today.AddDays(7) });
            await TestDevice.LaunchSignedInAsync();

            var upgrade = await TestDevice.NavigateAsync<UpgradePageViewModel>("NavigationPage/UpgradePage", null, true);
            // The wait ends only once the page shows the seeded Amount, so the promo is applied on
            // top of a loaded price.
            await Phone.WaitUntil(() => upgrade.UpgradeFee == 4.99m);

            await Phone.RunAsync(() => upgrade.AddPromoCodeCommand.Execute());
            var promo = await TestDevice.ViewModelAsync<PromoCodePopupViewModel>();
            await TestDevice.TapAsync(() =>
            {
                promo.PromoCode = code;
                promo.SubmitCommand.Execute();
            }, () => upgrade.UpgradeFee == 1.99m);
            Assert.Equal("zenrotix.promo", upgrade.AppPrice.UpgradeName);

            // Waiting for IsBusy false and CanNavigate true lets the purchase attempt settle
            // before the toast and the user status are read.
            await TestDevice.TapAsync(() => upgrade.UpgradeAppCommand.Execute(), () => !upgrade.IsBusy && upgrade.CanNavigate);
            Assert.Contains("not enabled", Acr.UserDialogs.UserDialogs.LastToast.Message);
            // No payment is taken, so the signed-in user's upgrade status must still read not
            // upgraded.
            Assert.False(TestDevice.Resolve<IFirebaseService>().CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded);
        }

        [Fact]
        public async Task UpgradePopup_ShowsTheSelfUpgradeOrThePartnerUpgradeButton_AsTheDashboardAsks()
        {
            await TestDevice.LaunchSignedInAsync();

            // Opens the popup and captures the IsVisible flag of every Button in the topmost
            // popup, in view order. It then pops all popups so the next call starts from an empty
            // stack.
            async Task<bool[]> VisibleUpgradeButtonsAsync(NavigationParameters parameters)
            {
                await TestDevice.NavigateAsync<UpgradePageViewModel>("UpgradePopup", parameters);
                var visible = await Phone.RunAsync(() => TestDevice.FindViews<Button>(PopupNavigation.Instance.PopupStack.Last()).Select(b => b.IsVisible).ToArray());
                await Phone.RunAsync(() => PopupNavigation.Instance.PopAllAsync());
                return visible;
            }

            // The expected arrays assume exactly two buttons. The first is visible for a managing
            // partner alone; the second is visible once IsPartnerUpgrading is also passed.
            Assert.Equal(new[] { true, false }, await VisibleUpgradeButtonsAsync(new NavigationParameters { { "IsManagingPartner", true } }));
            Assert.Equal(new[] { false, true }, await VisibleUpgradeButtonsAsync(new NavigationParameters { { "IsManagingPartner", true }, { "IsPartnerUpgrading", true } }));
        }
    }
}
