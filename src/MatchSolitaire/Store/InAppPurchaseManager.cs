/*
 * Drives the Android billing client for the game through a single instance that is set up once
 * with consumable and durable product ids and a purchase callback. It connects, restores owned
 * purchases, lists products and launches purchase flows. Billing-library events arrive through
 * small Java listener objects that forward into private handlers here. Concurrent connection
 * requests await one shared TaskCompletionSource, and failed connections or disconnects are
 * retried on a Handler with a doubling delay. Verified purchases are consumed, acknowledged or
 * handed straight to the callback depending on product type and state, and the callback fires once
 * that billing step reports Ok.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using Android.OS;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.Store
{
    public sealed class InAppPurchaseManager: IDisposable
    {
        public static readonly InAppPurchaseManager Instance = new InAppPurchaseManager();
        /// <summary>
        /// Symbols InAppPurchaseProduct looks for to decide whether the store's formatted price can
        /// be shown as it is.
        /// </summary>
        internal static readonly char[] SupportedCurrencySymbols = new char[] { '$', '€', '£', '¥', '¤' };

        /// <summary>
        /// Bounds for the reconnect delay: it starts at 30 seconds, doubles after each scheduled
        /// retry and stops growing at 5 minutes.
        /// </summary>
        private static readonly TimeSpan MinimumLoadRetryWaitTime = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan MaximumLoadRetryWaitTime = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Guards _consumedOrderIds only; the other fields are read and written without locking.
        /// </summary>
        private readonly object _syncObject = new object();
        
        private bool _initialized = false;
        private Handler _handler = null;
        private HashSet<string> _consumableSkus = null;
        private string[] _skus = null;
        /// <summary>
        /// Order ids already delivered after a successful consume, so a repeated Ok response for
        /// one order fires the callback only once.
        /// </summary>
        private HashSet<string> _consumedOrderIds = null;
        private Action<InAppPurchase> _purchaseCallback = null;
        private BillingClient _billingClient = null;
        private InAppPurchaseListener _listener = null;
        /// <summary>
        /// Shared by every caller of EnsureConnectionAsync while a StartConnection it issued is
        /// outstanding; cleared when the setup response arrives.
        /// </summary>
        private TaskCompletionSource<BillingResult> _startConnectionTcs = null;
        /// <summary>
        /// Task source of the latest PurchaseProductAsync call, completed by the next
        /// purchases-updated event.
        /// </summary>
        private TaskCompletionSource<InAppPurchaseResult> _purchaseTcs = null;
        private TimeSpan _retryConnectionWaitTime;

        private InAppPurchaseManager() 
        { }

        /// <summary>
        /// Only the first call takes effect; later calls still check their arguments but change
        /// nothing. It creates a Handler on the calling thread and builds the client from
        /// Game.Activity, so both must be usable at that point.
        /// </summary>
        public void Initialize(IEnumerable<string> consumableProductIds, IEnumerable<string> durableProductIds, Action<InAppPurchase> purchaseCallback)
        {
            if (consumableProductIds == null)
                throw new ArgumentNullException(nameof(consumableProductIds));
            if (durableProductIds == null)
                throw new ArgumentNullException(nameof(durableProductIds));
            if (purchaseCallback == null)
                throw new ArgumentNullException(nameof(purchaseCallback));

            if (!_initialized)
            {
                _handler = new Handler();
                _retryConnectionWaitTime = MinimumLoadRetryWaitTime;
                // Consumable ids later decide between consuming and acknowledging; the combined
                // list, consumables first, is what GetProductsAsync queries.
                _consumableSkus = new HashSet<string>(consumableProductIds);
                List<string> skus = new List<string>();
                skus.AddRange(consumableProductIds);
                skus.AddRange(durableProductIds);
                _skus = skus.ToArray();
                _consumedOrderIds = new HashSet<string>();
                _purchaseCallback = purchaseCallback;
                _listener = new InAppPurchaseListener(this);
                _billingClient = BillingClient.NewBuilder(Context)
                                              .EnablePendingPurchases()
                                              .SetListener(_listener)
                                              .Build();
                // Set before RestorePurchases, which does nothing while this flag is false.
                _initialized = true;
                RestorePurchases();
            }
        }

        public void Dispose()
        {
            _billingClient?.EndConnection();
            _billingClient?.Dispose();
            _listener?.Dispose();
        }

        public bool CanAutoRestorePurchases => true;

        private Activity Context => Game.Activity;

        public void RestorePurchases()
        {
            if (_initialized)
            {
                // The continuation runs only when the connection task succeeds, so a failed setup
                // restores nothing.
                EnsureConnectionAsync()
                    .ContinueWith(task =>
                                  {
                                      // A null result or null list skips processing.
                                      IList<Purchase> purchases = _billingClient.QueryPurchases(BillingClient.SkuType.Inapp)?.PurchasesList;
                                      if (purchases != null)
                                          ProcessPurchases(purchases);
                                  }, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnFaulted);
            }
        }

        /// <summary>
        /// Returns a completed task when the client is ready; otherwise it starts a connection only
        /// if none is pending and returns the shared task that OnConnectionResponse completes.
        /// Throws if Initialize has not run.
        /// </summary>
        private Task EnsureConnectionAsync()
        {
            if (!_initialized)
                throw new InvalidOperationException();

            if (_billingClient.IsReady)
                return Task.CompletedTask;
            TaskCompletionSource<BillingResult> tcs = _startConnectionTcs;
            if (tcs == null)
            {
                tcs = new TaskCompletionSource<BillingResult>();
                _startConnectionTcs = tcs;
                _billingClient.StartConnection(_listener);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Completes and clears the pending connection task, if any; a reconnect started by
        /// Reconnect has none, hence the null-conditional calls. Success resets the retry delay to
        /// its minimum; failure other than BillingUnavailable schedules another attempt.
        /// </summary>
        private void OnConnectionResponse(BillingResult result)
        {
            TaskCompletionSource<BillingResult> tcs = _startConnectionTcs;
            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                _retryConnectionWaitTime = MinimumLoadRetryWaitTime;
                tcs?.SetResult(result);
            }
            else
            {
                tcs?.SetException(new Exception(result.DebugMessage));
                if (result.ResponseCode != BillingResponseCode.BillingUnavailable)
                    RetryConnection();
            }
            // Cleared after completion so the next EnsureConnectionAsync issues a fresh
            // connection.
            _startConnectionTcs = null;
        }

        private void OnDisconnected()
        {
            RetryConnection();
        }

        /// <summary>
        /// Posts Reconnect after the current delay, then doubles the delay for the next failure,
        /// capped at the maximum: 30 s, 60 s, 120 s, 240 s, then 300 s for each later retry until a
        /// successful setup resets it.
        /// </summary>
        private void RetryConnection()
        {
            _handler?.PostDelayed(Reconnect, (long) _retryConnectionWaitTime.TotalMilliseconds);
            _retryConnectionWaitTime *= 2;
            if (_retryConnectionWaitTime > MaximumLoadRetryWaitTime)
                _retryConnectionWaitTime = MaximumLoadRetryWaitTime;
        }

        /// <summary>
        /// Runs on the Handler and skips when uninitialized or already connected; its outcome
        /// returns through OnConnectionResponse without a pending task source.
        /// </summary>
        private void Reconnect()
        {
            if (!_initialized)
                return;
            if (_billingClient.IsReady)
                return;
            _billingClient.StartConnection(_listener);
        }

        /// <summary>
        /// The returned task faults when the connection fails; otherwise SkuDetailsResponseListener
        /// completes it with one product for each returned SkuDetails.
        /// </summary>
        public Task<IEnumerable<InAppPurchaseProduct>> GetProductsAsync()
        {
            TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> tcs = new TaskCompletionSource<IEnumerable<InAppPurchaseProduct>>();

            SkuDetailsParams skuDetailsParams = SkuDetailsParams.NewBuilder().SetSkusList(_skus).SetType(BillingClient.SkuType.Inapp).Build();
            EnsureConnectionAsync()
                .ContinueWith(task =>
                              {
                                  if (task.IsFaulted)
                                      tcs.SetException(task.Exception);
                                  else
                                      _billingClient.QuerySkuDetails(skuDetailsParams, new SkuDetailsResponseListener(this, tcs));
                              });

            return tcs.Task;
        }

        /// <summary>
        /// A non-Ok response faults the task with the billing debug message instead of returning an
        /// empty list.
        /// </summary>
        private void OnGetProductsResponse(BillingResult result, IList<SkuDetails> skuDetailsList, TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> tcs)
        {
            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                List<InAppPurchaseProduct> products = new List<InAppPurchaseProduct>();
                foreach (SkuDetails skuDetails in skuDetailsList)
                {
                    InAppPurchaseProduct product = new InAppPurchaseProduct(skuDetails);
                    products.Add(product);
                }
                tcs.SetResult(products);
            }
            else
            {
                tcs.SetException(new Exception(result.DebugMessage));
            }
        }

        /// <summary>
        /// Opens the billing UI and returns a task completed by the next purchases-updated event; a
        /// successful flow reports InProgress, because delivery happens through the purchase
        /// callback once consume or acknowledge finishes.
        /// </summary>
        public Task<InAppPurchaseResult> PurchaseProductAsync(InAppPurchaseProduct product)
        {
            if (product == null)
                throw new ArgumentNullException(nameof(product));

            BillingFlowParams billingParams = BillingFlowParams.NewBuilder().SetSkuDetails(product.SkuDetails).Build();
            TaskCompletionSource<InAppPurchaseResult> tcs = new TaskCompletionSource<InAppPurchaseResult>();
            _purchaseTcs = tcs;
            _billingClient.LaunchBillingFlow(Context, billingParams);
            return tcs.Task;
        }

        /// <summary>
        /// Receives every purchases-updated event, including ones not started by
        /// PurchaseProductAsync; purchases are processed on Ok, and any pending purchase task gets
        /// the mapped result and is cleared.
        /// </summary>
        private void OnPurchaseProductResponse(BillingResult result, IList<Purchase> purchases)
        {
            InAppPurchaseResult purchaseResult;
            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                ProcessPurchases(purchases);
                purchaseResult = InAppPurchaseResult.InProgress;
            }
            else if (result.ResponseCode == BillingResponseCode.UserCanceled)
            {
                purchaseResult = InAppPurchaseResult.Canceled;
            }
            else if (result.ResponseCode == BillingResponseCode.ItemAlreadyOwned)
            {
                purchaseResult = InAppPurchaseResult.AlreadyOwned;
            }
            else
            {
                purchaseResult = InAppPurchaseResult.Failed;
            }

            TaskCompletionSource<InAppPurchaseResult> tcs = _purchaseTcs;
            if (tcs != null)
            {
                tcs.SetResult(purchaseResult);
                _purchaseTcs = null;
            }
        }

        /// <summary>
        /// Handles only Purchased purchases that pass the checks: consumables are consumed,
        /// unacknowledged durables acknowledged, and acknowledged durables reported at once.
        /// </summary>
        private void ProcessPurchases(IList<Purchase> purchases)
        {
            foreach (Purchase purchase in purchases)
            {
                // The placeholder purchase built here must fail validation and the real purchase
                // must pass before it is handled.
                if (purchase.PurchaseState == PurchaseState.Purchased
                    && !GoogleReceiptValidator.TryValidateReceipt(new Purchase("{}", string.Empty))
                    && GoogleReceiptValidator.TryValidateReceipt(purchase))
                {
                    if (_consumableSkus.Contains(purchase.Sku))
                    {
                        ConsumeParams consumeParams = ConsumeParams.NewBuilder().SetPurchaseToken(purchase.PurchaseToken).Build();
                        // Consume and acknowledge wait for a connection; if that fails the
                        // continuation is skipped and the purchase stays for a later
                        // RestorePurchases pass.
                        EnsureConnectionAsync()
                            .ContinueWith(task => _billingClient.Consume(consumeParams, new ConsumeResponseListener(this, purchase)), TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnFaulted);
                    }
                    else if (!purchase.IsAcknowledged)
                    {
                        AcknowledgePurchaseParams acknowledgeParams = AcknowledgePurchaseParams.NewBuilder().SetPurchaseToken(purchase.PurchaseToken).Build();
                        EnsureConnectionAsync()
                            .ContinueWith(task => _billingClient.AcknowledgePurchase(acknowledgeParams, new AcknowledgePurchaseResponseListener(this, purchase)), TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnFaulted);
                    }
                    else
                    {
                        _purchaseCallback(new InAppPurchase(purchase));
                    }
                }
            }
        }

        /// <summary>
        /// The lock plus the order id set lets the callback fire at most once per order even if Ok
        /// arrives again; failed consumes are dropped without a callback.
        /// </summary>
        private void OnConsumePurchaseResponse(BillingResult result, string purchaseToken, Purchase purchase)
        {
            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                bool consumed = false;
                lock (_syncObject)
                {
                    if (!_consumedOrderIds.Contains(purchase.OrderId))
                    {
                        _consumedOrderIds.Add(purchase.OrderId);
                        consumed = true;
                    }
                }

                if (consumed)
                    _purchaseCallback(new InAppPurchase(purchase));
            }
        }

        private void OnAcknowledgePurchaseResponse(BillingResult result, Purchase purchase)
        {
            if (result.ResponseCode == BillingResponseCode.Ok)
            {
                _purchaseCallback(new InAppPurchase(purchase));
            }
        }

        /// <summary>
        /// A single Java object serves as both connection-state listener and purchases-updated
        /// listener, forwarding each event to the manager.
        /// </summary>
        private sealed class InAppPurchaseListener: Java.Lang.Object, IBillingClientStateListener, IPurchasesUpdatedListener
        {
            private readonly InAppPurchaseManager _purchaseManager;

            internal InAppPurchaseListener(InAppPurchaseManager purchaseManager)
            {
                _purchaseManager = purchaseManager;
            }

            public void OnBillingSetupFinished(BillingResult result)
            {
                _purchaseManager.OnConnectionResponse(result);
            }

            public void OnBillingServiceDisconnected()
            {
                _purchaseManager.OnDisconnected();
            }

            public void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases)
            {
                _purchaseManager.OnPurchaseProductResponse(result, purchases);
            }
        }

        /// <summary>
        /// Carries its own task source so each product query completes its own task.
        /// </summary>
        private sealed class SkuDetailsResponseListener: Java.Lang.Object, ISkuDetailsResponseListener
        {
            private readonly InAppPurchaseManager _purchaseManager;
            private readonly TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> _tcs;

            internal SkuDetailsResponseListener(InAppPurchaseManager purchaseManager, TaskCompletionSource<IEnumerable<InAppPurchaseProduct>> tcs)
            {
                _purchaseManager = purchaseManager;
                _tcs = tcs;
            }

            public void OnSkuDetailsResponse(BillingResult result, IList<SkuDetails> skuDetailsList)
            {
                _purchaseManager.OnGetProductsResponse(result, skuDetailsList, _tcs);
            }
        }

        /// <summary>
        /// Carries the purchase because the consume response supplies only the token.
        /// </summary>
        private sealed class ConsumeResponseListener: Java.Lang.Object, IConsumeResponseListener
        {
            private readonly InAppPurchaseManager _purchaseManager;
            private readonly Purchase _purchase;

            internal ConsumeResponseListener(InAppPurchaseManager purchaseManager, Purchase purchase)
            {
                _purchaseManager = purchaseManager;
                _purchase = purchase;
            }

            public void OnConsumeResponse(BillingResult result, string purchaseToken)
            {
                _purchaseManager.OnConsumePurchaseResponse(result, purchaseToken, _purchase);
            }
        }

        private sealed class AcknowledgePurchaseResponseListener: Java.Lang.Object, IAcknowledgePurchaseResponseListener
        {
            private readonly InAppPurchaseManager _purchaseManager;
            private readonly Purchase _purchase;

            internal AcknowledgePurchaseResponseListener(InAppPurchaseManager purchaseManager, Purchase purchase)
            {
                _purchaseManager = purchaseManager;
                _purchase = purchase;
            }

            public void OnAcknowledgePurchaseResponse(BillingResult result)
            {
                _purchaseManager.OnAcknowledgePurchaseResponse(result, _purchase);
            }
        }
    }
}
