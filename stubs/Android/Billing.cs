// Stand-in for Google Play Billing (Android.BillingClient.Api, Xamarin binding of billing 3): there is no Play Store
// here, so the client is never ready and answers every request, through that request's listener, with
// BillingUnavailable; it reports no purchase and never calls a listener on its own. Purchase reads its fields from
// its original JSON, as the real one does.
using System.Collections.Generic;
using System.Text.Json;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        Ok = 0,
        UserCanceled = 1,
        BillingUnavailable = 3,
        ItemAlreadyOwned = 7,
    }

    public enum PurchaseState
    {
        Purchased = 1,
        Pending = 2,
    }

    public sealed class BillingResult
    {
        public BillingResponseCode ResponseCode { get; internal set; }

        public string DebugMessage { get; internal set; }
    }

    public sealed class BillingClient : System.IDisposable
    {
        private static readonly BillingResult Unavailable = new BillingResult { ResponseCode = BillingResponseCode.BillingUnavailable, DebugMessage = "Billing is unavailable: there is no Play Store here." };

        private IPurchasesUpdatedListener _purchasesUpdatedListener;

        public static Builder NewBuilder(Content.Context context) => new Builder();

        /// <summary>
        /// The library reports true once a connection succeeds; this stub never connects, so it
        /// stays false.
        /// </summary>
        public bool IsReady => false;

        public void StartConnection(IBillingClientStateListener listener) => listener.OnBillingSetupFinished(Unavailable);

        public void EndConnection() { }

        public void Dispose() { }

        /// <summary>
        /// Whatever the type, the result's PurchasesList is null here, while the library lists the
        /// purchases it finds.
        /// </summary>
        public Purchase.PurchasesResult QueryPurchases(string skuType) => new Purchase.PurchasesResult();

        public void QuerySkuDetails(SkuDetailsParams skuDetailsParams, ISkuDetailsResponseListener listener) => listener.OnSkuDetailsResponse(Unavailable, null);

        public BillingResult LaunchBillingFlow(App.Activity activity, BillingFlowParams billingFlowParams)
        {
            _purchasesUpdatedListener?.OnPurchasesUpdated(Unavailable, null);
            return Unavailable;
        }

        public void Consume(ConsumeParams consumeParams, IConsumeResponseListener listener) => listener.OnConsumeResponse(Unavailable, null);

        public void AcknowledgePurchase(AcknowledgePurchaseParams acknowledgeParams, IAcknowledgePurchaseResponseListener listener) => listener.OnAcknowledgePurchaseResponse(Unavailable);

        public static class SkuType
        {
            public const string Inapp = "inapp";
        }

        public sealed class Builder
        {
            private readonly BillingClient _client = new BillingClient();

            /// <summary>
            /// Does nothing, and Build checks nothing, while the library's build throws unless
            /// pending purchases were enabled and a listener was set.
            /// </summary>
            public Builder EnablePendingPurchases() => this;

            public Builder SetListener(IPurchasesUpdatedListener listener)
            {
                _client._purchasesUpdatedListener = listener;
                return this;
            }

            public BillingClient Build() => _client;
        }
    }

    public sealed class Purchase
    {
        public Purchase(string originalJson, string signature)
        {
            OriginalJson = originalJson;
            Signature = signature;
        }

        public string OriginalJson { get; }

        public string Signature { get; }

        public string Sku => Read("productId")?.GetString();

        public string PurchaseToken => (Read("token") ?? Read("purchaseToken"))?.GetString();

        public string OrderId => Read("orderId")?.GetString();

        public bool IsAcknowledged => Read("acknowledged")?.GetBoolean() ?? true;

        public PurchaseState PurchaseState => Read("purchaseState")?.GetInt32() == 4 ? PurchaseState.Pending : PurchaseState.Purchased;

        private JsonElement? Read(string name)
        {
            return JsonDocument.Parse(OriginalJson).RootElement.TryGetProperty(name, out var value) ? value : null;
        }

        public sealed class PurchasesResult
        {
            public IList<Purchase> PurchasesList => null;
        }
    }

    /// <summary>
    /// Nothing fills these, so every property is null or zero here, while the library reads them
    /// from the product's JSON.
    /// </summary>
    public sealed class SkuDetails
    {
        public string Sku { get; }

        public string Price { get; }

        public string PriceCurrencyCode { get; }

        public long PriceAmountMicros { get; }
    }

    public sealed class SkuDetailsParams
    {
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder
        {
            /// <summary>
            /// These builders discard every argument, so the built params carry nothing, while the
            /// library's builders keep them for the request.
            /// </summary>
            public Builder SetSkusList(IList<string> skus) => this;

            public Builder SetType(string type) => this;

            public SkuDetailsParams Build() => new SkuDetailsParams();
        }
    }

    public sealed class BillingFlowParams
    {
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder
        {
            public Builder SetSkuDetails(SkuDetails skuDetails) => this;

            public BillingFlowParams Build() => new BillingFlowParams();
        }
    }

    public sealed class ConsumeParams
    {
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder
        {
            public Builder SetPurchaseToken(string purchaseToken) => this;

            public ConsumeParams Build() => new ConsumeParams();
        }
    }

    public sealed class AcknowledgePurchaseParams
    {
        public static Builder NewBuilder() => new Builder();

        public sealed class Builder
        {
            public Builder SetPurchaseToken(string purchaseToken) => this;

            public AcknowledgePurchaseParams Build() => new AcknowledgePurchaseParams();
        }
    }

    public interface IBillingClientStateListener
    {
        void OnBillingSetupFinished(BillingResult result);
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases);
    }

    public interface ISkuDetailsResponseListener
    {
        void OnSkuDetailsResponse(BillingResult result, IList<SkuDetails> skuDetailsList);
    }

    public interface IConsumeResponseListener
    {
        void OnConsumeResponse(BillingResult result, string purchaseToken);
    }

    public interface IAcknowledgePurchaseResponseListener
    {
        void OnAcknowledgePurchaseResponse(BillingResult result);
    }
}
