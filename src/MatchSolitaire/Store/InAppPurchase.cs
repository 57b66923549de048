/*
 * Wraps a billing purchase for the game's purchase callback, exposing its product id and a fixed
 * quantity of one while keeping the underlying purchase for internal use.
 */
using System;
using Android.BillingClient.Api;

namespace MatchSolitaire.Store
{
    public sealed class InAppPurchase
    {
        internal readonly Purchase Purchase;

        public readonly string ProductId;
        public readonly int Quantity;

        internal InAppPurchase(Purchase purchase)
        {
            if (purchase == null)
                throw new ArgumentNullException(nameof(purchase));

            this.Purchase = purchase;

            this.ProductId = purchase.Sku;
            this.Quantity = 1;
        }
    }
}
