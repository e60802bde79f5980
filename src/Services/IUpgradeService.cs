/*
 * Declares the in-app upgrade flow: fetch the price, charge for an upgrade level, apply that level
 * to the current user or a chosen partner, and restore earlier purchases. The level is a plain int
 * whose valid values are left to implementations.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenroTix.Models;

namespace ZenroTix.Services
{
    public interface IUpgradeService
    {
        Task<AppPrice> GetAppPriceAsync();
        Task<PaymentResponse> UpgradeApp(int upgradeLevel, AppPrice appPrice);
        Task PerformUserUpgrade(FirebaseUser currentUser, List<Partner> currentUserPartnerList, int upgradeLevel);
        Task UpgradeSelectedPartner(Partner selectedPartner, string currentUserId, int upgradeLevel);
        Task PerformPartnerUpgrade(FirebaseUser currentUser, List<Partner> currentUserPartnerList, int upgradeLevel);
        Task<RestorePurchasesResponse> RestorePurchasesAsync();
    }
}
