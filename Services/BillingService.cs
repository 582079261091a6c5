/*
 * Connects to Google Play Billing, reads the user's products and purchases, and turns them into a
 * stored paid flag plus a BillingDataFetched event. The constructor builds the client with this
 * object as its listener and starts the connection. A successful setup calls
 * FetchPurchaseDetailsAsync, which queries subscription and in-app purchases, acknowledges
 * unacknowledged ones, consumes an older donation and raises the event on the UI thread. A
 * purchase starts from the payment dialog through PaymentCallback. Its result comes back in
 * OnPurchasesUpdated, and a successful acknowledgment marks the user as paid. The isDisposed
 * field, set by Dispose, stops the async entry points once the object is disposed.
 */
using Android.App;
using Android.BillingClient.Api;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.Fragment.App;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// The billing client calls back into this same Java-peer object through the listener
    /// interfaces it implements. That is why it derives from Java.Lang.Object.
    /// </summary>
    public class BillingService : Java.Lang.Object, IBillingService, IPurchasesUpdatedListener, IBillingClientStateListener, IAcknowledgePurchaseResponseListener
    {
        #region Constants

        /// <summary>
        /// The first two IDs are queried as "inapp" products and the annual ID as a "subs" product,
        /// per InAppList and SubscriptionList.
        /// </summary>
        public const string PREMIUM_MEMBERSHIP_SKU = "com.talmerex.launcher.winx.inapp.professional";
        public const string DONATION_SKU = "com.talmerex.launcher.winx.inapp.donation";
        public const string PREMIUM_ANNUAL_SKU = "com.talmerex.launcher.winx.subscription.annual.professional";

        /// <summary>
        /// This is the age, in days, past which ConsumeDonationAsync consumes an active donation so
        /// it can be bought again.
        /// </summary>
        public const int DAYS_TO_CONSUME_DONATION = 7;
        private const bool CONSUME_ALL_PURCHASES = false;

        #endregion Constants

        #region Fields

        private static readonly string TAG = "TalmeRexWinX_" + typeof(BillingService).Name;

        /// <summary>
        /// The client is created only by the public constructor. Several callers use
        /// null-conditional access because the JNI constructor leaves it null.
        /// </summary>
        private BillingClient billingClient;
        /// <summary>
        /// Debugging Purposes. Must false for Release
        /// </summary>
        private bool bypassPaymentConditionForDebugging = false;
        /// <summary>
        /// Set once by Dispose. Public and callback entry points check it so that work queued after
        /// disposal does nothing.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Reset to null at the start of each fetch and filled only when product details are
        /// requested. It is passed on as the event's SkuDetails.
        /// </summary>
        private IList<ProductDetails> skuDetailsList;
        /// <summary>
        /// Remembers the flag from the latest fetch so the event can report whether SkuDetails was
        /// requested.
        /// </summary>
        private bool shouldFetchSkuDetails;
        private readonly List<string> SubscriptionList = new() { PREMIUM_ANNUAL_SKU };
        private readonly List<string> InAppList = new() { PREMIUM_MEMBERSHIP_SKU, DONATION_SKU };

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised inside RunOnUiThread, so handlers run on the UI thread. Dispose clears all
        /// subscribers.
        /// </summary>
        public event BillingDataEventHandler BillingDataFetched;

        public delegate void BillingDataEventHandler(object sender, BillingDataEventArgs e);

        #endregion Events

        /// <summary>
        /// Resolved through the static instance on every access. The public constructor therefore
        /// needs MainActivityInstance to be set already.
        /// </summary>
        MainActivity MainActivity => MainActivity.MainActivityInstance;

        /// <summary>
        /// A new one-item list is built on every read, so changing it never affects later reads.
        /// </summary>
        public List<string> InAppListOtherThanDonation => new List<string>() { BillingService.PREMIUM_MEMBERSHIP_SKU };

        #region Constructors
        /// <summary>
        /// The runtime uses this when it wraps an existing Java object. It creates no billing
        /// client and starts no connection.
        /// </summary>
        protected BillingService(nint javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public BillingService()
        {
            BillingServicePrivate();
        }

        #endregion Constructors

        #region Helper Methods

        /// <summary>
        /// EnablePendingPurchases lets the client accept purchases that are not yet paid.
        /// StartConnection returns at once, and its outcome arrives in OnBillingSetupFinished.
        /// </summary>
        private void BillingServicePrivate()
        {
            Log.Info(TAG, "Inside BillingServicePrivate");
            billingClient = BillingClient
                            .NewBuilder(this.MainActivity)
                            .SetListener(this)
                            .EnablePendingPurchases()
                            .Build();

            billingClient.StartConnection(this);
        }

        /// <summary>
        /// Returns an empty list if the client is not ready or if any query throws, since the
        /// exception is swallowed. Otherwise it contains subscription details followed by in-app
        /// details.
        /// </summary>
        private async Task<IList<ProductDetails>> LoadPurchaseDetailsAsync()
        {
            var productDetailsList = new List<ProductDetails>();
            try
            {
                if (billingClient.IsReady)
                {
                    await QueryProductDetailsAsync("subs", SubscriptionList, productDetailsList);
                    await QueryProductDetailsAsync("inapp", InAppList, productDetailsList);
                    // OrderBy on a bool key puts false before true and keeps the original order
                    // within each group. For example, [donation, premium, annual] becomes
                    // [premium, annual, donation], so the donation is always listed last.
                    productDetailsList = productDetailsList.OrderBy(t => t.ProductId == DONATION_SKU).ToList();
                }
            }
            catch
            {
            }

            return productDetailsList;
        }

        /// <summary>
        /// Appends the results to the caller's list, which is how LoadPurchaseDetailsAsync merges
        /// two product types into one list. A disposed object, a non-OK response or an exception
        /// leaves the list unchanged; exceptions are logged.
        /// </summary>
        public async Task QueryProductDetailsAsync(string productType, List<string> productIdList, List<ProductDetails> productDetailsList)
        {
            if (isDisposed)
            {
                return;
            }

            try
            {
                var productList = new List<QueryProductDetailsParams.Product>();
                foreach (string productId in productIdList)
                {
                    var product = QueryProductDetailsParams.Product.NewBuilder()
                        .SetProductId(productId)
                        .SetProductType(productType)
                        .Build();
                    productList.Add(product);
                }

                var queryProductDetailsParams = QueryProductDetailsParams.NewBuilder()
                    .SetProductList(productList)
                    .Build();

                var skuDetailsResult = await billingClient.QueryProductDetailsAsync(queryProductDetailsParams);
                if (skuDetailsResult.Result.ResponseCode == BillingResponseCode.Ok)
                {
                    productDetailsList.AddRange(skuDetailsResult.ProductDetails);
                }
            }
            catch (Exception exc)
            {
                Log.Error(TAG, $"QueryProductDetailsAsync. Exception: {exc}");
            }
        }

        private void InitiateUpgradePurchaseFlow(ProductDetails skuDetails, string oldSkuPurchaseToken)
        {
        }

        /// <summary>
        /// Subscriptions need an offer token, so the first offer of the product is used. In-app
        /// products pass an empty token. The purchase result is delivered later to
        /// OnPurchasesUpdated, not through the return value.
        /// </summary>
        private void InitiatePurchaseFlow(ProductDetails skuDetails)
        {
            var offerToken = skuDetails.ProductType == "subs" ? skuDetails.GetSubscriptionOfferDetails()[0].OfferToken : string.Empty;
            var productParamsList = new[] {
                BillingFlowParams.ProductDetailsParams.NewBuilder()
                                                        .SetProductDetails(skuDetails)
                                                        .SetOfferToken(offerToken)
                                                        .Build()
                                            }.ToList();
            var billingFlowParams = BillingFlowParams.NewBuilder()
                                                            .SetProductDetailsParamsList(productParamsList)
                                                            .Build();

            var responseCode = billingClient.LaunchBillingFlow(this.MainActivity, billingFlowParams);
        }

        /// <summary>
        /// The payment dialog calls this with the chosen product. A null product does nothing. A
        /// null or empty old token starts a new purchase, and any other token goes to the upgrade
        /// path.
        /// </summary>
        private void PaymentCallback(ProductDetails skuDetails, string oldSkuPurchaseToken)
        {
            if (skuDetails is not null)
            {
                if (string.IsNullOrEmpty(oldSkuPurchaseToken))
                {
                    InitiatePurchaseFlow(skuDetails);
                }
                else
                {
                    InitiateUpgradePurchaseFlow(skuDetails, oldSkuPurchaseToken);
                }
            }
        }

        #region IPurchasesUpdatedListener

        /// <summary>
        /// On Ok, each returned purchase is acknowledged, and a null list is ignored. Every other
        /// response code only shows a toast, with a specific message for cancellation and for an
        /// item already owned.
        /// </summary>
        void IPurchasesUpdatedListener.OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchaseList)
        {
            if (billingResult.ResponseCode == BillingResponseCode.Ok)
            {
                if (purchaseList is not null)
                {
                    foreach (var purchase in purchaseList)
                    {
                        AcknowledePurchase(purchase);
                    }
                }
            }
            else if (billingResult.ResponseCode == BillingResponseCode.UserCanceled)
            {
                // Handle an error caused by a user cancelling the purchase flow.
                this.MainActivity.ShowToast(Resource.String.paymentService_userCancelledPurchase);
            }
            else if (billingResult.ResponseCode == BillingResponseCode.ItemAlreadyOwned)
            {
                // Handle an error caused by an item already owned
                this.MainActivity.ShowToast(Resource.String.paymentService_subscriptionAlreadyPurchased);
            }
            else
            {
                // Handle any other error codes.
                this.MainActivity.ShowToast(Resource.String.paymentService_otherErrorFormat);
            }
        }

        #endregion IPurchasesUpdatedListener

        /// <summary>
        /// Only purchases in the Purchased state that are not yet acknowledged are sent, so pending
        /// purchases wait for a later query. The answer arrives in OnAcknowledgePurchaseResponse. A
        /// null purchase or a thrown exception ends the method silently.
        /// </summary>
        private void AcknowledePurchase(Purchase purchase)
        {
            if (purchase is null)
            {
                return;
            }

            try
            {
                if (purchase.PurchaseState == PurchaseState.Purchased)
                {
                    if (!purchase.IsAcknowledged)
                    {
                        var acknowledgePurchaseParams = AcknowledgePurchaseParams.NewBuilder()
                            .SetPurchaseToken(purchase.PurchaseToken)
                            .Build();
                        billingClient?.AcknowledgePurchase(acknowledgePurchaseParams, this);
                    }
                }
            }
            catch
            {
            }
        }

        #region IAcknowledgePurchaseResponseListener

        /// <summary>
        /// Any successful acknowledgment sets the paid setting to true, whatever the product, and
        /// shows a thank-you toast. A failed acknowledgment changes nothing and shows nothing.
        /// </summary>
        void IAcknowledgePurchaseResponseListener.OnAcknowledgePurchaseResponse(BillingResult billingResult)
        {
            if (billingResult.ResponseCode == BillingResponseCode.Ok)
            {
                this.MainActivity.LauncherSettings.UpdateHasUserPaidSetting(true);
                this.MainActivity.ShowToast(Resource.String.paymentService_thankYou_paid);
            }
        }

        #endregion IAcknowledgePurchaseResponseListener

        #region ConsumingPurchases

        /// <summary>
        /// A donation is a type of purchase that needs to be consumed so that the customer can
        /// donate again. All other purchases are different and should NOT be consumed so that a
        /// product can be purchased only once.
        /// </summary>
        private async Task ConsumeDonationAsync(IList<Purchase> activePurchases, int daysToConsume)
        {
            if (isDisposed || activePurchases is null)
            {
                return;
            }

            // Only the first donation in the Purchased state is considered, so pending donations
            // are never consumed here.
            var activeDonationPurchase = activePurchases.FirstOrDefault(t => t.Products.Contains(DONATION_SKU) && t.PurchaseState == PurchaseState.Purchased);
            if (activeDonationPurchase is not null)
            {
                var purchaseDateTime = activeDonationPurchase.PurchaseTime.ConvertLongToDateTime(false);
                // With the default of 7 days this span is 7.00:00:00. The donation is consumed
                // only when IsTimeWithinThreshold reports that the purchase time falls outside
                // this span.
                var thresholdTimeSpan = new TimeSpan(daysToConsume, 0, 0, 0);
                if (!purchaseDateTime.IsTimeWithinThreshold(thresholdTimeSpan, false))
                {
                    await ConsumePurchaseAsync(activeDonationPurchase);
                }
            }
        }

        /// <summary>
        /// Consuming the purchase token lets the same product be bought again.
        /// </summary>
        private async Task ConsumePurchaseAsync(Purchase purchaseToConsume)
        {

            var consumeParams = ConsumeParams.NewBuilder()
                                            .SetPurchaseToken(purchaseToConsume.PurchaseToken)
                                            .Build();

            await billingClient.ConsumeAsync(consumeParams);
        }

        #endregion ConsumingPurchases

        #endregion Helper Methods

        #region Public Methods

        /// <summary>
        /// Confirming the dialog calls ShowPaymentDialog. The second argument is null.
        /// </summary>
        private void ShowPurchaseSubscriptionDialogForConfirmation()
        {
            this.MainActivity.ShowDialogForConfirmation(new Action(ShowPaymentDialog),
                null, Resource.String.paymentService_thankYou_notPaid, Resource.String.paymentService_buyPremiumMembership);
        }

        /// <summary>
        /// Opens the payment dialog with PaymentCallback as its result handler. Any exception while
        /// showing it is swallowed.
        /// </summary>
        public void ShowPaymentDialog()
        {
            try
            {
                var tag = "payment_fragment";
                var paymentControl = new PaymentDialog(PaymentCallback);
                paymentControl.Show(this.MainActivity.SupportFragmentManager, tag);
            }
            catch
            {
            }
        }

        #region IBillingClientStateListener

        /// <summary>
        /// Reconnects immediately with the same listener, so the next setup result comes back
        /// through OnBillingSetupFinished.
        /// </summary>
        void IBillingClientStateListener.OnBillingServiceDisconnected()
        {
            try
            {
                billingClient?.StartConnection(this);
            }
            catch
            {

            }
        }

        /// <summary>
        /// After a successful setup, purchases are fetched without product details. The task is not
        /// awaited, so this callback returns at once and errors are caught inside
        /// FetchPurchaseDetailsAsync.
        /// </summary>
        void IBillingClientStateListener.OnBillingSetupFinished(BillingResult billingResult)
        {
            try
            {
                Log.Debug(TAG, $"Thread - '{Thread.CurrentThread.ManagedThreadId}' Billing setup finished");
                if (isDisposed)
                {
                    return;
                }

                if (billingResult.ResponseCode == BillingResponseCode.Ok)
                {
                    FetchPurchaseDetailsAsync(false);
                }
            }
            catch
            {
            }
        }

        #endregion IBillingClientStateListener

        /// <summary>
        /// Fetches user's purchase details from Billing client.
        /// </summary>
        /// <param name="shouldFetchSkuDetails"></param>
        /// <returns></returns>
        public async Task FetchPurchaseDetailsAsync(bool shouldFetchSkuDetails)
        {
            if (isDisposed)
            {
                return;
            }

            try
            {
                // Clearing the list first means a fetch that skips product details reports null
                // instead of details from an earlier fetch.
                skuDetailsList = null;
                this.shouldFetchSkuDetails = shouldFetchSkuDetails;
                if (shouldFetchSkuDetails)
                {
                    skuDetailsList = await LoadPurchaseDetailsAsync();
                }

                // Subscriptions are queried before in-app purchases, and both are appended to one
                // list. Each query also acknowledges what it returns.
                var combinedPurchaseList = new List<Purchase>();
                await QueryPurchasesAsync("subs", combinedPurchaseList);
                await QueryPurchasesAsync("inapp", combinedPurchaseList);
                // The consumption task is not awaited, so the event below can fire before
                // consumption finishes.
                ConsumeDonationAsync(combinedPurchaseList, DAYS_TO_CONSUME_DONATION);

                InvokeBillingDataFetchedOnUIThread(combinedPurchaseList);
            }
            catch (Exception exc)
            {
                Log.Error(TAG, $"FetchPurchaseDetailsAsync. Exception: {exc}");
            }
        }

        /// <summary>
        /// A null client or a non-OK response adds nothing. Otherwise every returned purchase is
        /// sent to AcknowledePurchase before being appended to the combined list.
        /// </summary>
        private async Task QueryPurchasesAsync(string productType, List<Purchase> combinedPurchaseList)
        {
            if (billingClient is null)
            {
                return;
            }

            var queryPurchasesParams = QueryPurchasesParams.NewBuilder()
                                                            .SetProductType(productType)
                                                            .Build();
            var purchases = await billingClient.QueryPurchasesAsync(queryPurchasesParams);
            if (purchases is not null && purchases.Result.ResponseCode == BillingResponseCode.Ok)
            {
                if (purchases.Purchases is not null)
                {
                    foreach (var purchase in purchases.Purchases)
                    {
                        AcknowledePurchase(purchase);
                    }

                    combinedPurchaseList.AddRange(purchases.Purchases);
                }
            }
        }

        /// <summary>
        /// userHasSubscription is true if any purchase of any product is in the Purchased state, or
        /// if the debug bypass is on. The stored paid flag is only overwritten when product details
        /// were fetched and are non-empty. For example, the setup path passes false, skuDetailsList
        /// stays null, and the flag is left as it was while the event still fires.
        /// </summary>
        private void InvokeBillingDataFetchedOnUIThread(List<Purchase> totalPurchaseList)
        {
            try
            {
                if (isDisposed)
                {
                    return;
                }

                var billingData = new BillingDataEventArgs()
                {
                    ContainsSkuDetails = shouldFetchSkuDetails,
                    SkuDetails = skuDetailsList,
                    PurchaseDetails = totalPurchaseList,
                };

                var userHasSubscription = billingData.PurchaseDetails is not null && billingData.PurchaseDetails.Any(t => t.PurchaseState == PurchaseState.Purchased);
                userHasSubscription = userHasSubscription || bypassPaymentConditionForDebugging;

                // Both the setting update and the event handlers run on the UI thread.
                this.MainActivity.RunOnUiThread(() =>
                {
                    if (bypassPaymentConditionForDebugging || (billingData.SkuDetails is not null && billingData.SkuDetails.Count > 0))
                    {
                        this.MainActivity.LauncherSettings.UpdateHasUserPaidSetting(userHasSubscription);
                    }
                    BillingDataFetched?.Invoke(this, billingData);
                });
            }
            catch (Exception exc)
            {
                Log.Error(TAG, $"InvokeBillingDataFetched. Exception: {exc}");
            }
        }

        /// <summary>
        /// Reads the stored paid flag rather than querying the client. When the flag is false and
        /// showBuyDialogIfNot is true, the user is also offered the purchase dialog.
        /// </summary>
        public bool DoesUserHaveActiveSubscription(bool showBuyDialogIfNot)
        {
            if (bypassPaymentConditionForDebugging)
            {
                return true;
            }

            var hasUserPaid = this.MainActivity.LauncherSettings.HasUserPaid;
            if (!hasUserPaid && showBuyDialogIfNot)
            {
                ShowPurchaseSubscriptionDialogForConfirmation();
            }

            return hasUserPaid;
        }

        #endregion Public Methods

        #region Dispose

        /// <summary>
        /// Repeated calls return early. Only the managed path disposes the client and clears event
        /// subscribers, but isDisposed is set on both paths before the base Java object is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                Log.Debug(TAG, "Disposing");
                billingClient?.Dispose();
                BillingDataFetched = null;
                Log.Debug(TAG, "Disposed");
            }

            isDisposed = true;
            base.Dispose(disposing);
        }

        #endregion Dispose
    }
}
