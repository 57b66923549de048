/*
 * Describes a purchasable product for display and for launching a purchase, holding the store
 * SkuDetails when built from a query, along with the product id and a display price string.
 */
using System;
using Android.BillingClient.Api;

namespace MatchSolitaire.Store
{
    public sealed class InAppPurchaseProduct
    {
        internal InAppPurchaseProduct(SkuDetails skuDetails)
        {
            if (skuDetails == null)
                throw new ArgumentNullException(nameof(skuDetails));

            this.SkuDetails = skuDetails;
            this.ProductId = skuDetails.Sku;
            this.Price = GetLocalizedPrice(skuDetails);
        }

        /// <summary>
        /// Sets only id and price, leaving SkuDetails null.
        /// </summary>
        internal InAppPurchaseProduct(string productId, string price)
        {
            this.ProductId = productId;
            this.Price = price;
        }

        internal SkuDetails SkuDetails { get; }
        public string ProductId { get; }
        public string Price { get; }

        /// <summary>
        /// Uses the store's formatted price when it contains a listed currency symbol; otherwise
        /// shows the currency code and the micros amount as a two-decimal number in the current
        /// culture, for example CHF with 4500000 micros giving "CHF 4.50".
        /// </summary>
        private static string GetLocalizedPrice(SkuDetails skuDetails)
        {
            string localizedPrice;
            if (skuDetails.Price.IndexOfAny(InAppPurchaseManager.SupportedCurrencySymbols) >= 0)
                localizedPrice = skuDetails.Price;
            else
                localizedPrice = string.Format(
#pragma warning disable CA1305
                    "{0} {1:N2}", skuDetails.PriceCurrencyCode, skuDetails.PriceAmountMicros / 1000000m);
#pragma warning restore CA1305 
            return localizedPrice;
        }
    }
}
