// Stand-in for the Plugin.InAppBilling package (not served here). Billing: plain stand-in, unpaid. The
// store owns no purchases and takes no payment: PurchaseAsync always fails with PaymentNotAllowed.
// Only a test's own call to InAppBillingImplementation.AddOwnedPurchase gives it a purchase.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        private static readonly object _gate = new object();
        private static IInAppBilling _current;

        public static bool IsSupported => true;

        public static IInAppBilling Current
        {
            get
            {
                lock (_gate)
                {
                    return _current ?? (_current = new InAppBillingImplementation());
                }
            }
        }

        /// <summary>
        /// Drops the current instance; the next read of Current makes a new one.
        /// </summary>
        public static void Dispose()
        {
            lock (_gate)
            {
                _current = null;
            }
        }
    }

    public sealed class InAppBillingImplementation : IInAppBilling
    {
        private static readonly object _gate = new object();
        private static readonly List<string> _ownedProductIds = new List<string>();

        /// <summary>
        /// For tests only: the store reports this product as bought earlier by this user, as
        /// GetPurchasesAsync answers it from then on. Nothing in the app calls this.
        /// </summary>
        public static void AddOwnedPurchase(string productId)
        {
            lock (_gate)
            {
                _ownedProductIds.Add(productId);
            }
        }

        public Task<bool> ConnectAsync()
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (_gate)
            {
                var purchases = _ownedProductIds.Select(id => new InAppBillingPurchase(id, PurchaseState.Purchased)).ToList();
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases);
            }
        }

        /// <summary>
        /// No payment is taken here, so no purchase is ever made.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, object verifyPurchase)
        {
            return Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed, "This store takes no payment."));
        }
    }
}
