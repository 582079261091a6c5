/*
 * Builds a title and an empty product list in code, then subscribes to the billing service's
 * BillingDataFetched event and starts a fetch without awaiting it. When an event brings product
 * details, the list is rebuilt as one button per product, titled with the product title and
 * disabled when a purchased purchase lists its id. A tap dismisses the dialog and passes the
 * product and a null token to the callback. OnDestroyView unsubscribes and drops the list, so
 * later events are ignored.
 */
using Android.BillingClient.Api;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Services;
using System;
using System.Linq;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// Lists the premium products the store offers, one button each; a product the user already
    /// owns is shown disabled. Choosing a product closes the dialog and hands it to the payment
    /// callback (the old purchase token is for an upgrade, which is not offered, so it is null).
    /// The products are fetched when the dialog opens.
    /// </summary>
    public class PaymentDialog : DialogFragment
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(PaymentDialog).Name;

        private readonly Action<ProductDetails, string> paymentCallback;
        private LinearLayout productsLayout;
        private BillingService billingService;

        public PaymentDialog(Action<ProductDetails, string> paymentCallback)
        {
            this.paymentCallback = paymentCallback;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var context = inflater.Context;
            var rootLayout = new LinearLayout(context) { Orientation = Orientation.Vertical };
            var titleView = new TextView(context);
            titleView.SetText(Resource.String.paymentService_buyPremiumMembership);
            rootLayout.AddView(titleView);
            productsLayout = new LinearLayout(context) { Orientation = Orientation.Vertical };
            rootLayout.AddView(productsLayout);

            try
            {
                // The as cast yields null when there is no activity or its billing service is of
                // another type; then no product buttons ever appear.
                billingService = MainActivityBase.MainActivityInstance?.BillingService as BillingService;
                if (billingService != null)
                {
                    billingService.BillingDataFetched += BillingService_BillingDataFetched;
                    // Not awaited: the results come back through the event, and the discard lets
                    // the view be returned at once.
                    _ = billingService.FetchPurchaseDetailsAsync(true);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnCreateView. Exception: {exception}");
            }

            return rootLayout;
        }

        private void BillingService_BillingDataFetched(object sender, BillingDataEventArgs e)
        {
            try
            {
                // Events without product details, or ones that come after the view is gone, leave
                // the list as it is.
                if (productsLayout == null || !e.ContainsSkuDetails)
                {
                    return;
                }

                // Cleared before the null check, so an event with a null product list leaves no
                // buttons.
                productsLayout.RemoveAllViews();
                if (e.SkuDetails == null)
                {
                    return;
                }

                foreach (var productDetails in e.SkuDetails)
                {
                    // Only purchases in the Purchased state count. For example, a product whose id
                    // is in the Products of a Purchased purchase gets a disabled button, while a
                    // pending purchase leaves it enabled.
                    bool owned = e.PurchaseDetails != null && e.PurchaseDetails.Any(t => t.PurchaseState == PurchaseState.Purchased && t.Products.Contains(productDetails.ProductId));
                    var button = new Button(productsLayout.Context)
                    {
                        Text = productDetails.Title,
                        Enabled = !owned,
                    };
                    button.Click += (s, args) =>
                    {
                        // Dismiss comes first, so the callback runs with the dialog already
                        // closing.
                        Dismiss();
                        paymentCallback?.Invoke(productDetails, null);
                    };
                    productsLayout.AddView(button);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"BillingService_BillingDataFetched. Exception: {exception}");
            }
        }

        public override void OnDestroyView()
        {
            if (billingService != null)
            {
                billingService.BillingDataFetched -= BillingService_BillingDataFetched;
                billingService = null;
            }
            // Nulling the list makes any event handled after this return early.
            productsLayout = null;
            base.OnDestroyView();
        }
    }
}
