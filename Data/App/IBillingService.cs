/*
 * Contract for checking subscription state, showing the payment dialog, fetching purchase details
 * and listing in-app items other than donations.
 */
using Android.App;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    public interface IBillingService
    {
        bool DoesUserHaveActiveSubscription(bool showBuyDialogIfNot);
        void ShowPaymentDialog();
        Task FetchPurchaseDetailsAsync(bool getSkuDetails);
        void Dispose();
        List<string> InAppListOtherThanDonation { get; }
    }
}
