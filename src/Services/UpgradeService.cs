/*
 * Handles paid upgrades: it reads pricing from Firestore, runs and restores in-app purchases
 * through the billing plugin, and records upgrade status in Firestore. UpgradeApp and
 * RestorePurchasesAsync talk to the store and report results as response objects rather than
 * throwing. The Perform and UpgradeSelectedPartner methods then write an "upgrade_status" field to
 * user and partner documents. Each of them queues its writes in one Firestore batch, so the
 * documents are updated together when the batch commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenroTix.Models;
using Plugin.CloudFirestore;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace ZenroTix.Services
{
    public class UpgradeService : IUpgradeService
    {
        /// <summary>
        /// Both handles are taken once from the plugins' shared singletons in the constructor, and
        /// every method of this instance uses them.
        /// </summary>
        private readonly IInAppBilling _billing;
        private readonly IFirestore _firestore;

        public UpgradeService()
        {
            _billing = CrossInAppBilling.Current;
            _firestore = CrossCloudFirestore.Current.Instance;
        }

        /// <summary>
        /// Reads the single "pricing" document in the "metadatas" collection and maps its fields
        /// onto AppPrice.
        /// </summary>
        public async Task<AppPrice> GetAppPriceAsync()
        {
            var snapshot = await _firestore.GetCollection("metadatas")
                                           .GetDocument("pricing")
                                           .GetDocumentAsync().ConfigureAwait(false);
            return snapshot.ToObject<AppPrice>();
        }

        public async Task<PaymentResponse> UpgradeApp(int upgradeLevel, AppPrice appPrice)
        {
            // This check sits outside the try block, so an unsupported device returns before any
            // connect or disconnect call.
            if (CrossInAppBilling.IsSupported == false)
            {
                return new PaymentResponse
                {
                    IsSuccessful = false,
                    Message = "Feature not supported on your device"
                };
            }

            var response = new PaymentResponse();

            try
            {
                string productNumber = string.Empty;
                // Levels 1 and 2 both resolve to appPrice.UpgradeName, and any other level leaves
                // productNumber empty, which leads to the error response further down.
                switch (upgradeLevel)
                {
                    case 1:
                        productNumber = appPrice.UpgradeName;
                        break;
                    case 2:
                        productNumber = appPrice.UpgradeName;
                        break;
                }

                var connected = await _billing.ConnectAsync();
                // This early return is inside the try, so the finally block still calls
                // DisconnectAsync.
                if (!connected)
                {
                    return new PaymentResponse
                    {
                        IsSuccessful = false,
                        Message = "Device is offline or can't connect to App Store. Please try again!"
                    };
                }

                var purchases = await _billing.GetPurchasesAsync(ItemType.InAppPurchase);
                // The null-conditional operator makes this a bool?, so a null purchase list gives
                // null and does not count as a restore.
                var purchase = purchases?.Any(p => p.ProductId == productNumber);

                // An existing purchase of the same product counts as success, and no new purchase
                // is started.
                if (purchase == true)
                {
                    response.IsSuccessful = true;
                    response.Message = "Previous purchase restored. Enjoy the additional benefits you've unlocked!";
                    return response;
                }

                if (!string.IsNullOrEmpty(productNumber))
                {
                    InAppBillingPurchase purchased = await _billing.PurchaseAsync(productNumber, ItemType.InAppPurchase,
                                                                                        "zenrotix", null);
                    if (purchased == null)
                    {
                        response.IsSuccessful = false;
                        response.Message = "Unfortunately an error has occurred. Please try again!";
                    }
                    else
                    {
                        // When the returned purchase has any state other than Purchased, no field
                        // of the response is set here and it is returned as constructed.
                        if (purchased.State == PurchaseState.Purchased)
                        {
                            response.IsSuccessful = true;
                            response.Message = "Upgrade successful. Enjoy the additional benefits you've unlocked!";
                            CrossInAppBilling.Dispose();
                        }
                    }

                }
                else
                {
                    response.IsSuccessful = false;
                    response.Message = "Unfortunately an error has occurred. Please try again!";
                }
                return response;
            }
            catch (InAppBillingPurchaseException pEx)
            {
                var errorMesage = string.Empty;
                // Maps known store errors to user-facing text, and any other PurchaseError leaves
                // the message empty.
                switch (pEx.PurchaseError)
                {
                    case PurchaseError.AppStoreUnavailable:
                        errorMesage = "The app store seems to be unavailable. Try again later.";
                        break;
                    case PurchaseError.BillingUnavailable:
                        errorMesage = "Billing seems to be unavailable, please try again later.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        errorMesage = "Payment invalid, please try again.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        errorMesage = "Payment method is not enabled/allowed, please try again.";
                        break;
                    case PurchaseError.UserCancelled:
                        errorMesage = "Cancelled";
                        break;
                }

                // An empty message falls through to the generic error text, so every billing
                // exception yields a failed response with some message.
                if (!string.IsNullOrWhiteSpace(errorMesage))
                {
                    return new PaymentResponse
                    {
                        IsSuccessful = false,
                        Message = errorMesage
                    };
                }
                else
                {
                    return new PaymentResponse
                    {
                        IsSuccessful = false,
                        Message = "Unfortunately an error has occurred. Please try again!"
                    };
                }

            }
            catch (Exception ex)
            {
                // Errors that are not billing errors are logged to Crashlytics before the generic
                // failure response is returned.
                CrossFirebaseCrashlytics.Current.LogException(ex);
                return new PaymentResponse
                {
                    IsSuccessful = false,
                    Message = "Unfortunately an error has occurred. Please try again!"
                };
            }
            finally
            {
                // Runs after every return inside the try, both successful and failed, so each
                // connection opened by ConnectAsync is closed.
                await _billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Reports whether any known product was bought earlier, and connection failure is
        /// signalled through HasError rather than an exception.
        /// </summary>
        public async Task<RestorePurchasesResponse> RestorePurchasesAsync()
        {
            var connected = await _billing.ConnectAsync();
            if (!connected)
            {
                return new RestorePurchasesResponse
                {
                    HasError = true,
                    ErrorMessage = "Device is offline or can't connect to App Store. Please try again!"
                };
            }

            var purchases = await _billing.GetPurchasesAsync(ItemType.InAppPurchase);

            string[] productIds = { "zenrotix.1", "zenrotix.2", "zenrotix.3", "zenrotix.5" };
            var restoreReponse = new RestorePurchasesResponse();

            // Array order sets the priority: a user who owns both "zenrotix.2" and "zenrotix.5" is
            // reported with "zenrotix.2", because the loop breaks on the first match.
            foreach (var productNumber in productIds)
            {
                if (purchases != null && purchases.Any(p => p.ProductId == productNumber))
                {
                    restoreReponse.HasPurchasedPreviously = true;
                    restoreReponse.PreviouslyPurchasesProductId = productNumber;
                    break;
                }
            }
            return restoreReponse;
        }

        /// <summary>
        /// Records the current user's upgrade and mirrors it onto the first partner's documents,
        /// queuing every write in one batch.
        /// </summary>
        public async Task PerformUserUpgrade(FirebaseUser currentUser, List<Partner> currentUserPartnerList, int upgradeLevel)
        {
            // Only the first partner is used, and an empty list makes the List indexer throw
            // ArgumentOutOfRangeException before anything is written.
            var partser = currentUserPartnerList[0];
            UpgradeStatus upgradeStatus = new UpgradeStatus
            {
                IsUpgraded = true,
                UpgradedByUserId = currentUser.ID,
                UpgradeLevel = upgradeLevel
            };

            var currentUserReference = _firestore.GetCollection(FirebaseUser.CollectionPath)
                                                 .GetDocument(currentUser.ID);

            var currentUserPartnerReference = _firestore.GetCollection(FirebaseUser.CollectionPath)
                                                        .GetDocument(currentUser.ID)
                                                        .GetCollection(Partner.CollectionPath)
                                                        .GetDocument(partser.ID);

            IDocumentReference partnersCurrentUserObjectReference = null;
            IDocumentSnapshot paretnerSnapshotTask = null;
            FirebaseUser partnerUserObject = null;

            // The partner's own documents can be reached only when the partner is connected, so
            // otherwise both references stay null and only the current user's documents are
            // written.
            if (partser.IsConnected)
            {
                partnersCurrentUserObjectReference = _firestore.GetCollection(FirebaseUser.CollectionPath)
                                                               .GetDocument(partser.UserId)
                                                               .GetCollection(Partner.CollectionPath)
                                                               .GetDocument(partser.CurrentUserDocumentId);

                paretnerSnapshotTask = await _firestore.GetCollection(FirebaseUser.CollectionPath)
                                                       .GetDocument(partser.UserId)
                                                       .GetDocumentAsync().ConfigureAwait(false);

                partnerUserObject = paretnerSnapshotTask.ToObject<FirebaseUser>();
            }

            var batch = _firestore.CreateBatch();
            batch.UpdateData(currentUserReference, new FieldPath("upgrade_status"), upgradeStatus);

            if (partnerUserObject != null)
            {
                // When the partner already has a recorded upgrader, the current user's entry for
                // the partner takes over the partner's existing status instead of the new one.
                if (!string.IsNullOrEmpty(partnerUserObject.UpgradeStatus.UpgradedByUserId)
                    || partnerUserObject.UpgradeStatus.UpgradedByUserId == partnerUserObject.ID)
                {
                    batch.UpdateData(currentUserPartnerReference, new FieldPath("upgrade_status"), partnerUserObject.UpgradeStatus);
                }
            }

            if (partnersCurrentUserObjectReference != null)
                batch.UpdateData(partnersCurrentUserObjectReference, new FieldPath("upgrade_status"), upgradeStatus);

            if (partnerUserObject != null)
            {
                // A connected partner with no upgrader is given level 1 on both the partner's user
                // document and the current user's entry for that partner.
                if (string.IsNullOrEmpty(partnerUserObject.UpgradeStatus.UpgradedByUserId))
                {
                    upgradeStatus.UpgradeLevel = 1;
                    batch.UpdateData(paretnerSnapshotTask.Reference, new FieldPath("upgrade_status"), upgradeStatus);
                    batch.UpdateData(currentUserPartnerReference, new FieldPath("upgrade_status"), upgradeStatus);
                }
            }
            else
            {
                upgradeStatus.UpgradeLevel = 1;
                batch.UpdateData(currentUserPartnerReference, new FieldPath("upgrade_status"), upgradeStatus);
            }

            // The queued updates are committed together, and nothing is written if this call
            // fails.
            await batch.CommitAsync().ConfigureAwait(false);

        }

        /// <summary>
        /// Unlike PerformUserUpgrade, this writes the same status object, at the requested level,
        /// to the current user and, if the partner is connected, to the partner's copy of the
        /// current user. It does not read or change the partner's own documents.
        /// </summary>
        public async Task PerformPartnerUpgrade(FirebaseUser currentUser, List<Partner> currentUserPartnerList, int upgradeLevel)
        {
            var partner = currentUserPartnerList[0];
            UpgradeStatus upgradeStatus = new UpgradeStatus
            {
                IsUpgraded = true,
                UpgradedByUserId = currentUser.ID,
                UpgradeLevel = upgradeLevel
            };

            var currentUserReference = _firestore.GetCollection(FirebaseUser.CollectionPath)
                                                 .GetDocument(currentUser.ID);

            IDocumentReference partnersCurrentUserObjectReference = null;

            if (partner.IsConnected)
            {
                partnersCurrentUserObjectReference = _firestore.GetCollection(FirebaseUser.CollectionPath)
                                                               .GetDocument(partner.UserId)
                                                               .GetCollection(Partner.CollectionPath)
                                                               .GetDocument(partner.CurrentUserDocumentId);
            }


            var batch = _firestore.CreateBatch();
            batch.UpdateData(currentUserReference, new FieldPath("upgrade_status"), upgradeStatus);

            if (partnersCurrentUserObjectReference != null)
                batch.UpdateData(partnersCurrentUserObjectReference, new FieldPath("upgrade_status"), upgradeStatus);

            await batch.CommitAsync().ConfigureAwait(false);
        }

        public async Task UpgradeSelectedPartner(Partner selectedPartner, string currentUserId, int upgradeLevel)
        {
            // A level of 0 or below builds a not-upgraded status with an empty upgrader id, so the
            // same method also removes a partner's upgrade.
            UpgradeStatus upgradeStatus = new UpgradeStatus
            {
                IsUpgraded = upgradeLevel > 0,
                UpgradedByUserId = upgradeLevel > 0 ? currentUserId : string.Empty,
                UpgradeLevel = upgradeLevel
            };

            var partnerReference = _firestore.GetCollection(FirebaseUser.CollectionPath)
                                             .GetDocument(selectedPartner.UserId);

            var currentUserPartnerReference = _firestore.GetCollection(FirebaseUser.CollectionPath)
                                                        .GetDocument(currentUserId)
                                                        .GetCollection(Partner.CollectionPath)
                                                        .GetDocument(selectedPartner.ID);

            // Both the partner's user document and the current user's entry for that partner get
            // the same status in one batch, so the two copies stay in step.
            var batch = _firestore.CreateBatch();
            batch.UpdateData(currentUserPartnerReference, new FieldPath("upgrade_status"), upgradeStatus);
            batch.UpdateData(partnerReference, new FieldPath("upgrade_status"), upgradeStatus);

            await batch.CommitAsync().ConfigureAwait(false);
        }
    }
}
