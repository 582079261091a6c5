using Android.BillingClient.Api;
using System;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Result of one billing fetch: the products (only when they were asked for) and the user's
    /// purchases of every product type.
    /// </summary>
    public class BillingDataEventArgs : EventArgs
    {
        public bool ContainsSkuDetails { get; set; }
        public IList<ProductDetails> SkuDetails { get; set; }
        public List<Purchase> PurchaseDetails { get; set; }
    }
}
