// Stand-in for the vendor libraries the app binds: Google Play Billing (answers unpaid),
// Xamarin.Essentials' Android build, Syncfusion.Licensing and Android-Query.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode { Ok = 0, UserCanceled = 1, ItemAlreadyOwned = 7 }
    public enum PurchaseState { Purchased = 1 }

    public partial class BillingResult : Java.Lang.Object
    {
        public BillingResult(BillingResponseCode code) { ResponseCode = code; }
        public BillingResponseCode ResponseCode { get; }
    }

    public partial interface IPurchasesUpdatedListener : IJavaObject { void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases); }
    public partial interface IBillingClientStateListener : IJavaObject { void OnBillingSetupFinished(BillingResult billingResult); void OnBillingServiceDisconnected(); }
    public partial interface IAcknowledgePurchaseResponseListener : IJavaObject { void OnAcknowledgePurchaseResponse(BillingResult billingResult); }

    public partial class Purchase : Java.Lang.Object
    {
        /// <summary>
        /// The token comes from the product id, so two test purchases of one product share it and
        /// are acknowledged or consumed together, whereas Play gives each purchase its own token.
        /// </summary>
        public Purchase(string productId, long purchaseTime) { Products = new List<string> { productId }; PurchaseTime = purchaseTime; PurchaseToken = "token-" + productId; }
        public IList<string> Products { get; }
        public PurchaseState PurchaseState { get; set; } = PurchaseState.Purchased;
        public string PurchaseToken { get; }
        public long PurchaseTime { get; }
        public bool IsAcknowledged { get; internal set; }
    }

    public partial class ProductDetails : Java.Lang.Object
    {
        internal ProductDetails(string id, string type) { ProductId = id; ProductType = type; }
        public string ProductId { get; }
        public string ProductType { get; }
        /// <summary>
        /// The title is the product id here, not the title set for the product in the Play Console.
        /// </summary>
        public string Title => ProductId;
        public IList<SubscriptionOfferDetails> GetSubscriptionOfferDetails() => ProductType == "subs" ? new List<SubscriptionOfferDetails> { new SubscriptionOfferDetails() } : null;
        public partial class SubscriptionOfferDetails : Java.Lang.Object { public string OfferToken => "offer"; }
    }

    public partial class ProductDetailsResult : Java.Lang.Object
    {
        public BillingResult Result { get; internal set; }
        public IList<ProductDetails> ProductDetails { get; internal set; }
    }

    public partial class QueryPurchasesResult : Java.Lang.Object
    {
        public BillingResult Result { get; internal set; }
        public IList<Purchase> Purchases { get; internal set; }
    }

    public partial class QueryProductDetailsParams : Java.Lang.Object
    {
        internal List<Product> Products;
        public static Builder NewBuilder() => new Builder();
        public partial class Builder : Java.Lang.Object
        {
            private readonly QueryProductDetailsParams value = new QueryProductDetailsParams();
            public Builder SetProductList(IList<Product> list) { value.Products = list.ToList(); return this; }
            public QueryProductDetailsParams Build() => value;
        }

        public partial class Product : Java.Lang.Object
        {
            internal string Id, Type;
            public static Builder NewBuilder() => new Builder();
            public partial class Builder : Java.Lang.Object
            {
                private readonly Product value = new Product();
                public Builder SetProductId(string id) { value.Id = id; return this; }
                public Builder SetProductType(string type) { value.Type = type; return this; }
                public Product Build() => value;
            }
        }
    }

    public partial class QueryPurchasesParams : Java.Lang.Object
    {
        internal string Type;
        public static Builder NewBuilder() => new Builder();
        public partial class Builder : Java.Lang.Object
        {
            private readonly QueryPurchasesParams value = new QueryPurchasesParams();
            public Builder SetProductType(string type) { value.Type = type; return this; }
            public QueryPurchasesParams Build() => value;
        }
    }

    public partial class BillingFlowParams : Java.Lang.Object
    {
        internal List<ProductDetailsParams> Products;
        public static Builder NewBuilder() => new Builder();
        public partial class Builder : Java.Lang.Object
        {
            private readonly BillingFlowParams value = new BillingFlowParams();
            public Builder SetProductDetailsParamsList(IList<ProductDetailsParams> list) { value.Products = list.ToList(); return this; }
            public BillingFlowParams Build() => value;
        }

        public partial class ProductDetailsParams : Java.Lang.Object
        {
            internal ProductDetails Details;
            public static Builder NewBuilder() => new Builder();
            public partial class Builder : Java.Lang.Object
            {
                private readonly ProductDetailsParams value = new ProductDetailsParams();
                public Builder SetProductDetails(ProductDetails details) { value.Details = details; return this; }
                /// <summary>
                /// The offer token is dropped here, although Play Billing uses it to choose the
                /// subscription offer being bought.
                /// </summary>
                public Builder SetOfferToken(string token) => this;
                public ProductDetailsParams Build() => value;
            }
        }
    }

    public partial class AcknowledgePurchaseParams : Java.Lang.Object
    {
        internal string Token;
        public static Builder NewBuilder() => new Builder();
        public partial class Builder : Java.Lang.Object
        {
            private readonly AcknowledgePurchaseParams value = new AcknowledgePurchaseParams();
            public Builder SetPurchaseToken(string token) { value.Token = token; return this; }
            public AcknowledgePurchaseParams Build() => value;
        }
    }

    public partial class ConsumeParams : Java.Lang.Object
    {
        internal string Token;
        public static Builder NewBuilder() => new Builder();
        public partial class Builder : Java.Lang.Object
        {
            private readonly ConsumeParams value = new ConsumeParams();
            public Builder SetPurchaseToken(string token) { value.Token = token; return this; }
            public ConsumeParams Build() => value;
        }
    }

    /// <summary>The store answers unpaid: products exist, no purchase is owned, every purchase flow
    /// ends with USER_CANCELED. Only a test's own code may put purchases in TestPurchases.</summary>
    public partial class BillingClient : Java.Lang.Object
    {
        public static readonly List<Purchase> TestPurchases = new List<Purchase>();
        private IPurchasesUpdatedListener listener;
        public bool IsReady { get; private set; }

        public static Builder NewBuilder(Android.Content.Context context) => new Builder();

        public partial class Builder : Java.Lang.Object
        {
            private readonly BillingClient value = new BillingClient();
            public Builder SetListener(IPurchasesUpdatedListener listener) { value.listener = listener; return this; }
            public Builder EnablePendingPurchases() => this;
            public BillingClient Build() => value;
        }

        /// <summary>
        /// Ready at once, posting OK through the main looper; unlike the Play service connection it
        /// never fails or reports a disconnection.
        /// </summary>
        public void StartConnection(IBillingClientStateListener listener)
        {
            IsReady = true;
            new Handler(Looper.MainLooper).Post(() => listener.OnBillingSetupFinished(new BillingResult(BillingResponseCode.Ok)));
        }

        /// <summary>
        /// Every product asked for comes back with the type it was asked with, even ids Play would
        /// not know.
        /// </summary>
        public Task<ProductDetailsResult> QueryProductDetailsAsync(QueryProductDetailsParams query) => Task.FromResult(new ProductDetailsResult
        {
            Result = new BillingResult(BillingResponseCode.Ok),
            ProductDetails = query.Products.Select(p => new ProductDetails(p.Id, p.Type)).ToList(),
        });

        public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams query)
        {
            // A copy of all TestPurchases is returned whatever product type the query names, while
            // Play returns only purchases of that type.
            lock (TestPurchases) return Task.FromResult(new QueryPurchasesResult { Result = new BillingResult(BillingResponseCode.Ok), Purchases = TestPurchases.ToList() });
        }

        public BillingResult LaunchBillingFlow(Android.App.Activity activity, BillingFlowParams flow)
        {
            Android.Runtime.Phone.Print("[activity] billing " + string.Join(",", flow.Products.Select(p => p.Details.ProductId)));
            // The cancel reaches the listener later through the main looper, after OK has been
            // returned, and with null purchases.
            new Handler(Looper.MainLooper).Post(() => listener?.OnPurchasesUpdated(new BillingResult(BillingResponseCode.UserCanceled), null));
            return new BillingResult(BillingResponseCode.Ok);
        }

        public void AcknowledgePurchase(AcknowledgePurchaseParams ack, IAcknowledgePurchaseResponseListener responseListener)
        {
            // Answers OK even when no test purchase holds the token.
            lock (TestPurchases) foreach (var p in TestPurchases.Where(p => p.PurchaseToken == ack.Token)) p.IsAcknowledged = true;
            new Handler(Looper.MainLooper).Post(() => responseListener.OnAcknowledgePurchaseResponse(new BillingResult(BillingResponseCode.Ok)));
        }

        public Task ConsumeAsync(ConsumeParams consume)
        {
            lock (TestPurchases) TestPurchases.RemoveAll(p => p.PurchaseToken == consume.Token);
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Essentials
{
    public static partial class Platform
    {
        public static void Init(global::Android.App.Activity activity, Bundle bundle) { }
    }

    public partial class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public static partial class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            global::Android.Runtime.Phone.Print($"[activity] share {request.Title}: {request.Text}");
            return Task.CompletedTask;
        }
    }
}

namespace Syncfusion.Licensing
{
    public static partial class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey) { }
    }
}

namespace Com.Androidquery
{
    /// <summary>Nothing scrolls fast here, so loading is never delayed.</summary>
    public partial class AQuery : Java.Lang.Object
    {
        public AQuery(Android.Views.View view) { }
        public bool ShouldDelay(int groupPosition, int childPosition, bool isLastChild, Android.Views.View convertView, Android.Views.ViewGroup parent, string url) => false;
    }
}
