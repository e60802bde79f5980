// Stand-in for the Plugin.InAppBilling package (not served here). Billing: plain stand-in, unpaid. The
// store's interface, purchases and errors.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.InAppBilling.Abstractions
{
    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();

        Task DisconnectAsync();

        /// <summary>
        /// The purchases this user owns.
        /// </summary>
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);

        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, object verifyPurchase);
    }

    public sealed class InAppBillingPurchase
    {
        internal InAppBillingPurchase(string productId, PurchaseState state)
        {
            ProductId = productId;
            State = state;
        }

        public string ProductId { get; }

        public PurchaseState State { get; }
    }

    /// <summary>
    /// Only one kind here; the library's ItemType also has Subscription.
    /// </summary>
    public enum ItemType
    {
        InAppPurchase
    }

    /// <summary>
    /// Only Purchased here; the library's PurchaseState also has others, such as Canceled and
    /// Restored.
    /// </summary>
    public enum PurchaseState
    {
        Purchased
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
        UserCancelled
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message)
            : base(message)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
