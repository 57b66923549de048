/*
 * Implements IAdProvider on top of the IronSource mediation SDK for interstitial, rewarded and
 * offerwall ads. Nested Java listener classes receive SDK callbacks and forward them to private
 * handlers on the provider. Each Show method keeps a TaskCompletionSource in a field until a close
 * or show-failure callback completes it; while that field is non-null, further shows of that kind
 * are refused. Failed loads are rescheduled on an Android Handler with a doubling delay.
 * EnsureInitialize must run before a retry can be scheduled, because it creates that handler.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.OS;

using IronSource = Com.Ironsource.Mediationsdk;
using Trace = NorreTo.Diagnostics.Trace;
using NorreTo.Diagnostics;
using MatchSolitaire.View;
using MatchSolitaire.Analytics;
using Microsoft.Xna.Framework;
using Com.Ironsource.Mediationsdk;
using Com.Ironsource.Mediationsdk.Logger;
using Com.Ironsource.Adapters.Supersonicads;
using Com.Ironsource.Mediationsdk.Config;
using Com.Ironsource.Mediationsdk.Utils;
using Com.Ironsource.Mediationsdk.Sdk;

namespace MatchSolitaire.Android
{
    public sealed class IronSourceAdProvider : IAdProvider
    {
        /// <summary>
        /// The retry delay starts at 30 seconds and doubles after each failure, capped at 5
        /// minutes: 30, 60, 120, 240, then 300 seconds from then on.
        /// </summary>
        private static readonly TimeSpan MinimumLoadRetryWaitTime = TimeSpan.FromSeconds(30.0);
        private static readonly TimeSpan MaximumLoadRetryWaitTime = TimeSpan.FromMinutes(5.0);

        private string _appKey;
        private bool _isInitialized;

        private string _interstitialAdUnitId;
        /// <summary>
        /// Non-null only while an interstitial is on screen; the closed or show-failed callback
        /// completes it and sets it back to null.
        /// </summary>
        private TaskCompletionSource<bool> _interstitialAdTaskCompletionSource;
        /// <summary>
        /// Set by the SDK ready callback and cleared when an ad is shown; LoadNextInterstitialAd
        /// checks it together with the SDK's own readiness.
        /// </summary>
        private bool _interstitialAdReady;
        private TimeSpan _interstitialLoadRetryWaitTime = MinimumLoadRetryWaitTime;

        private string _rewardedAdUnitId;
        private TaskCompletionSource<bool> _rewardedAdTaskCompletionSource;
        private bool _rewardedAdReady;
        /// <summary>
        /// Set by the reward callback, reset before each rewarded show, and used as that show's
        /// task result.
        /// </summary>
        private bool _rewardedAdEarned;
        private TimeSpan _rewardedLoadRetryWaitTime = MinimumLoadRetryWaitTime;

        private string _offerwallAdUnitId;
        private TaskCompletionSource<bool> _offerwallTaskCompletionSource;

        private IAdManagerDelegate _adManagerDelegate;
        private Handler _handler;

        /// <summary>
        /// All four strings are required and a null throws; the constructor only stores them and
        /// leaves the SDK untouched until Initialize or a Load call.
        /// </summary>
        public IronSourceAdProvider(string appKey, string interstitialAdUnitId, string rewardedAdUnitId, string offerwallAdUnitId)
        {
            if (appKey == null) {
                throw new ArgumentNullException(nameof(appKey));
            }

            if (interstitialAdUnitId == null) {
                throw new ArgumentNullException(nameof(interstitialAdUnitId));
            }

            if (rewardedAdUnitId == null) {
                throw new ArgumentNullException(nameof(rewardedAdUnitId));
            }

            if (offerwallAdUnitId == null) {
                throw new ArgumentNullException(nameof(offerwallAdUnitId));
            }

            _appKey = appKey;

            _interstitialAdUnitId = interstitialAdUnitId;
            _rewardedAdUnitId = rewardedAdUnitId;
            _offerwallAdUnitId = offerwallAdUnitId;
        }
#region Common

        private Activity Context => Microsoft.Xna.Framework.Game.Activity;

        public bool Muted { get; set; }

        /// <summary>
        /// Keeps the delegate that receives offerwall credits, then runs the one-time SDK setup.
        /// </summary>
        public void Initialize(IAdManagerDelegate adManagerDelegate)
        {
            _adManagerDelegate = adManagerDelegate;

            EnsureInitialize();
        }

        /// <summary>
        /// Runs its body once; later calls from the Load methods do nothing. Listeners are
        /// registered before Init so that callbacks raised during init reach this instance. The
        /// parameterless Handler binds to the calling thread's looper, so scheduled retries run on
        /// that thread. Init here requests only the interstitial unit; the rewarded unit is
        /// initialized from LoadNextRewardedAd.
        /// </summary>
        private void EnsureInitialize()
        {
            if (!_isInitialized) {
                _handler = new Handler();

                _interstitialLoadRetryWaitTime = MinimumLoadRetryWaitTime;
                _rewardedLoadRetryWaitTime = MinimumLoadRetryWaitTime;

                ConfigFile.GetConfigFile().SetPluginData("Xamarin", IronSourceUtils.SDKVersion, "1.0");
                SupersonicConfig.ConfigObj.ClientSideCallbacks = true;

                IronSource.IronSource.SetInterstitialListener(new InternalInterstitialAdListener(this));
                IronSource.IronSource.SetRewardedVideoListener(new InternalRewardedAdListener(this));
                IronSource.IronSource.SetOfferwallListener(new InternalOfferwallListener(this));

                IronSource.IronSource.ShouldTrackNetworkState(Context, true);
                IronSource.IronSource.Init(Context, _appKey, new[] { IronSource.IronSource.AD_UNIT.Interstitial });

                _isInitialized = true;
            }
        }

#endregion

#region Interstitial Ad

        public void LoadInterstitialAd()
        {
            EnsureInitialize();
            LoadNextInterstitialAd();
        }

        private void LoadNextInterstitialAd()
        {
            // Skips loading only when both the SDK and this provider consider an interstitial
            // ready; if either one does not, a new load is requested.
            if (!IronSource.IronSource.IsInterstitialReady || !_interstitialAdReady) {
                try {
                    IronSource.IronSource.LoadInterstitial();
                }
                catch {
                    // A synchronous throw from the SDK is treated the same as a load-failure
                    // callback and goes through the backoff.
                    RetryLoadInterstitialAd();
                }
            }
        }

        public bool CanShowInterstitialAd
        {
            get
            {
                var canShowAd = false;

                // Returns false while a show is still pending, even if the SDK already has another
                // interstitial ready.
                if (_interstitialAdTaskCompletionSource == null && IronSource.IronSource.IsInterstitialReady) {
                    canShowAd = true;
                }

                return canShowAd;
            }
        }

        /// <summary>
        /// When nothing can be shown, returns an already-completed false task. Otherwise the task
        /// completes true on close or false on show failure. The source is created only after
        /// ShowInterstitial returns, so a throwing show leaves no pending source and the result
        /// stays false.
        /// </summary>
        public Task<bool> ShowInterstitialAdAsync()
        {
            var result = Task.FromResult(false);

            if (_interstitialAdTaskCompletionSource == null && IronSource.IronSource.IsInterstitialReady) {
                try {
                    IronSource.IronSource.ShowInterstitial(_interstitialAdUnitId);
                    // Clearing the flag lets the next LoadNextInterstitialAd request a fresh ad.
                    _interstitialAdReady = false;

                    var taskCompletionSource = new TaskCompletionSource<bool>();
                    _interstitialAdTaskCompletionSource = taskCompletionSource;
                    result = taskCompletionSource.Task;
                }
                catch (Exception ex) {
                    ReportException(0x1B2EEEA1, ex);
                }
            }

            return result;
        }

        private void OnInterstitialAdFailedToShow(IronSourceError error)
        {
            // Null-conditional, so a failure callback with no pending show only reports the error.
            _interstitialAdTaskCompletionSource?.SetResult(false);
            _interstitialAdTaskCompletionSource = null;

            ReportError(0x1B2EEEA2, error);
        }

        private void OnInterstitialAdLoaded()
        {
            // A successful load resets the backoff, so the next failure waits 30 seconds again.
            _interstitialLoadRetryWaitTime = MinimumLoadRetryWaitTime;
            _interstitialAdReady = true;
        }

        private void OnInterstitialAdClosed()
        {
            _interstitialAdTaskCompletionSource?.SetResult(true);
            _interstitialAdTaskCompletionSource = null;
        }

        private void OnInterstitialAdFailedToLoad(IronSourceError error)
        {
            RetryLoadInterstitialAd();
        }

        private void RetryLoadInterstitialAd()
        {
            // Posts using the current delay and then doubles it. After two failures the third
            // retry waits 120 seconds. If _handler is still null, nothing is scheduled, but the
            // delay still grows.
            _handler?.PostDelayed(LoadNextInterstitialAd, (long)_interstitialLoadRetryWaitTime.TotalMilliseconds);

            _interstitialLoadRetryWaitTime *= 2.0;
            if (_interstitialLoadRetryWaitTime > MaximumLoadRetryWaitTime) {
                _interstitialLoadRetryWaitTime = MaximumLoadRetryWaitTime;
            }
        }

        /// <summary>
        /// A Java-visible listener that forwards interstitial ready, closed, load-failed and
        /// show-failed callbacks to the provider; the clicked, opened and show-succeeded callbacks
        /// are ignored.
        /// </summary>
        private sealed class InternalInterstitialAdListener : Java.Lang.Object, IInterstitialListener
        {
            private IronSourceAdProvider _adProvider;

            public InternalInterstitialAdListener(IronSourceAdProvider adProvider)
            {
                if (adProvider == null) {
                    throw new ArgumentNullException(nameof(adProvider));
                }

                _adProvider = adProvider;
            }

            public void OnInterstitialAdReady()
            {
                _adProvider.OnInterstitialAdLoaded();
            }

            public void OnInterstitialAdClosed()
            {
                _adProvider.OnInterstitialAdClosed();
            }

            public void OnInterstitialAdLoadFailed(IronSourceError error)
            {
                _adProvider.OnInterstitialAdFailedToLoad(error);
            }

            public void OnInterstitialAdClicked() { }

            public void OnInterstitialAdShowFailed(IronSourceError error)
            {
                _adProvider.OnInterstitialAdFailedToShow(error);
            }

            public void OnInterstitialAdOpened() { }

            public void OnInterstitialAdShowSucceeded() { }
        }

#endregion

#region Rewarded Ad

        public void LoadRewardedAd()
        {
            EnsureInitialize();
            LoadNextRewardedAd();
        }

        private void LoadNextRewardedAd()
        {
            // Checks only the provider's own flag, not SDK availability.
            if (!_rewardedAdReady) {
                try {
                    // Requests rewarded ads by initializing the SDK with the rewarded unit;
                    // readiness is then reported through OnRewardedVideoAvailabilityChanged.
                    IronSource.IronSource.Init(Context, _appKey, new[] { IronSource.IronSource.AD_UNIT.RewardedVideo });
                }
                catch {
                    RetryLoadRewardedAd();
                }
            }
        }

        public bool CanShowRewardedAd
        {
            get
            {
                var canShowAd = false;

                // Uses the SDK's availability rather than _rewardedAdReady.
                if (_rewardedAdTaskCompletionSource == null && IronSource.IronSource.IsRewardedVideoAvailable) {
                    canShowAd = true;
                }

                return canShowAd;
            }
        }

        public Task<bool> ShowRewardedAdAsync()
        {
            var result = Task.FromResult(false);

            if (_rewardedAdTaskCompletionSource == null && IronSource.IronSource.IsRewardedVideoAvailable) {
                try {
                    // Reset before showing, so a reward earned in an earlier show cannot make this
                    // show's task return true.
                    _rewardedAdEarned = false;
                    IronSource.IronSource.ShowRewardedVideo(_rewardedAdUnitId);

                    _rewardedAdReady = false;

                    var taskCompletionSource = new TaskCompletionSource<bool>();
                    _rewardedAdTaskCompletionSource = taskCompletionSource;
                    result = taskCompletionSource.Task;
                }
                catch (Exception ex) {
                    ReportException(0x1B2EEEA4, ex);
                }
            }

            return result;
        }

        private void OnRewardedAdFailedToShow(IronSourceError error)
        {
            _rewardedAdTaskCompletionSource?.SetResult(false);
            _rewardedAdTaskCompletionSource = null;

            ReportError(0x1B2EEEA5, error);
        }

        private void OnRewardedAdLoaded()
        {
            _rewardedLoadRetryWaitTime = MinimumLoadRetryWaitTime;

            _rewardedAdReady = true;
        }

        private void OnRewardedAdClosed()
        {
            // The close and reward callbacks may arrive in either order. If no reward has been
            // seen yet, completion is deferred by one posted handler message, so a reward callback
            // delivered right after close can still set _rewardedAdEarned first. With no handler,
            // the task completes at once.
            if (_rewardedAdEarned || _handler == null) {
                CompleteRewardedAd();
            }
            else {
                _handler.Post(CompleteRewardedAd);
            }
        }

        private void CompleteRewardedAd()
        {
            // The result is true only if the reward callback ran since the show began; otherwise
            // it is false.
            _rewardedAdTaskCompletionSource?.SetResult(_rewardedAdEarned);
            _rewardedAdTaskCompletionSource = null;
        }

        private void OnRewardedAdFailedToLoad(IronSourceError error)
        {
            RetryLoadRewardedAd();
        }

        private void OnRewardedAdEarned()
        {
            _rewardedAdEarned = true;
        }

        private void RetryLoadRewardedAd()
        {
            _handler?.PostDelayed(LoadNextRewardedAd, (long)_rewardedLoadRetryWaitTime.TotalMilliseconds);

            _rewardedLoadRetryWaitTime *= 2.0;
            if (_rewardedLoadRetryWaitTime > MaximumLoadRetryWaitTime) {
                _rewardedLoadRetryWaitTime = MaximumLoadRetryWaitTime;
            }
        }

        private sealed class InternalRewardedAdListener : Java.Lang.Object, IRewardedVideoListener
        {
            private IronSourceAdProvider _adProvider;

            internal InternalRewardedAdListener(IronSourceAdProvider adProvider)
            {
                if (adProvider == null) {
                    throw new ArgumentNullException(nameof(adProvider));
                }

               _adProvider = adProvider;
            }

            public void OnRewardedVideoAvailabilityChanged(bool available)
            {
                // Only a change to available is acted on; a change to unavailable leaves
                // _rewardedAdReady unchanged.
                if (available) {
                    _adProvider.OnRewardedAdLoaded();
                }
            }

            public void OnRewardedVideoAdRewarded(Com.Ironsource.Mediationsdk.Model.Placement placement)
            {
                _adProvider.OnRewardedAdEarned();
            }

            public void OnRewardedVideoAdClosed()
            {
                _adProvider.OnRewardedAdClosed();
            }

            public void OnRewardedVideoAdShowFailed(IronSourceError error)
            {
                _adProvider.OnRewardedAdFailedToShow(error);
            }

            public void OnRewardedVideoAdClicked(Com.Ironsource.Mediationsdk.Model.Placement placement) { }

            public void OnRewardedVideoAdOpened() { }

            public void OnRewardedVideoAdStarted() { }

            public void OnRewardedVideoAdEnded() { }
        }
#endregion

#region Offerwall

        public bool IsOfferwallSupported => false;

        /// <summary>
        /// Follows the same pending-source pattern as the other Show methods, but only the closed
        /// callback completes this task, and it completes with true.
        /// </summary>
        public Task<bool> ShowOfferwallAsync()
        {
            var result = Task.FromResult(false);

            if (_offerwallTaskCompletionSource == null && IronSource.IronSource.IsOfferwallAvailable) {
                try {
                    IronSource.IronSource.ShowOfferwall(_offerwallAdUnitId);

                    var taskCompletionSource = new TaskCompletionSource<bool>();
                    _offerwallTaskCompletionSource = taskCompletionSource;
                    result = taskCompletionSource.Task;
                }
                catch (Exception ex) {
                    ReportException(0x1B2EEEA7, ex);
                }
            }

            return result;
        }

        private void OnOfferwallClosed()
        {
            _offerwallTaskCompletionSource?.SetResult(true);
            _offerwallTaskCompletionSource = null;
        }

        /// <summary>
        /// Passes on the running total reported by the SDK, not the credits from this single event.
        /// </summary>
        private void OnOfferwallCreditsReceived(int totalCredits)
        {
            _adManagerDelegate?.OnCreditsReceived(totalCredits);
        }

        private void OnOfferwallFailedToShow(IronSourceError error)
        {
            ReportError(0x1B2EEEA8, error);
        }

        private void OnOfferwallFailedToReceiveCredits(IronSourceError error)
        {
            ReportError(0x1B2EEEA9, error);
        }

        /// <summary>
        /// Does nothing before initialization; any credits then arrive through
        /// OnOfferwallAdCredited.
        /// </summary>
        public void ProcessOfferwallRewards()
        {
            if (_isInitialized) {
                IronSource.IronSource.GetOfferwallCredits();
            }
        }

        private sealed class InternalOfferwallListener : Java.Lang.Object, IOfferwallListener
        {
            private IronSourceAdProvider _adProvider;

            internal InternalOfferwallListener(IronSourceAdProvider adProvider)
            {
                if (adProvider == null) {
                    throw new ArgumentNullException(nameof(adProvider));
                }

                _adProvider = adProvider;
            }

            public void OnOfferwallAvailable(bool isAvailable) { }

            public void OnOfferwallOpened() { }

            public void OnOfferwallShowFailed(IronSourceError error)
            {
                _adProvider.OnOfferwallFailedToShow(error);
            }

            public void OnOfferwallClosed()
            {
                _adProvider.OnOfferwallClosed();
            }

            /// <summary>
            /// Forwards only totalCredits and always returns true to the SDK.
            /// </summary>
            public bool OnOfferwallAdCredited(int credits, int totalCredits, bool totalCreditsFlag)
            {
                _adProvider.OnOfferwallCreditsReceived(totalCredits);

                return true;
            }

            public void OnGetOfferwallCreditsFailed(IronSourceError error)
            {
                _adProvider.OnOfferwallFailedToReceiveCredits(error);
            }
        }

#endregion

#region Private

        private void ReportError(uint tag, IronSourceError error)
        {
            // The message has the form "IronSourceError: code message", or just "IronSourceError"
            // for a null error. It is wrapped in a new managed Exception, so the crash report has
            // no stack trace from the SDK.
            var errorMessage = error != null ? $"IronSourceError: {error.ErrorCode} {error.ErrorMessage}" : "IronSourceError";
            Trace.Write(tag, errorMessage);

            MainActivity.ReportException(new Exception(errorMessage));
        }

        /// <summary>
        /// The tag identifies the calling site in the trace log; the exception itself also goes to
        /// Crashlytics as a non-fatal.
        /// </summary>
        private void ReportException(uint tag, Exception e)
        {
            Trace.Write(tag, e);

            MainActivity.ReportException(e);
        }

#endregion
    }
}
