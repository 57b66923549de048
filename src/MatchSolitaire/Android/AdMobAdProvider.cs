/*
 * Wraps the mobile ads SDK so the game can keep one interstitial ad and one rewarded ad loading in
 * the background and show them as awaitable tasks. Loading starts from InitializeInterstitialAd or
 * InitializeRewardedAd. SDK events arrive through the nested callback classes, which forward into
 * the private On… methods. A show call stores a TaskCompletionSource that the closed or
 * failed-to-show event completes and clears before the next ad is requested. Failed loads are
 * retried through a Handler, with a wait that starts at 30 seconds and doubles up to 5 minutes.
 */
namespace MatchSolitaire.Android
{
    using global::Android.Gms.Ads;
    using global::Android.Gms.Ads.Rewarded;
    using global::Android.OS;
    using Microsoft.Xna.Framework;
    using MatchSolitaire.View;
    using System;
    using System.Threading.Tasks;

    public sealed class AdMobAdProvider : IAdProvider
    {
        /// <summary>
        /// First retry delay, and the value each delay resets to after a successful load.
        /// </summary>
        private static readonly TimeSpan MinimumLoadRetryWaitTime = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Upper limit for the doubling retry delay.
        /// </summary>
        private static readonly TimeSpan MaximumLoadRetryWaitTime = TimeSpan.FromMinutes(5);

        private string _appId;

        /// <summary>
        /// Set once EnsureInitialize has run, so the SDK and the Handler are set up only on the
        /// first load attempt.
        /// </summary>
        private bool _isInitialized;

        private bool _isMuted;

        private InterstitialAd _interstitialAd;

        private string _interstitialAdUnitId;

        /// <summary>
        /// Wait before the next interstitial retry; RetryLoadInterstitialAd doubles it and
        /// OnInterstitialAdLoaded resets it.
        /// </summary>
        private TimeSpan _interstitialLoadRetryWaitTime = MinimumLoadRetryWaitTime;

        /// <summary>
        /// Non-null while an interstitial is showing; during that time show requests return false
        /// and CanShowInterstitialAd reports false.
        /// </summary>
        private TaskCompletionSource<bool> _interstitialAdTaskCompletionSource;

        /// <summary>
        /// True from the SDK's loaded event until the next show, checked together with IsLoaded.
        /// </summary>
        private bool _interstitialAdReady;

        private RewardedAd _rewardedAd;

        private string _rewardedAdUnitId;

        private TimeSpan _rewardedLoadRetryWaitTime = MinimumLoadRetryWaitTime;

        /// <summary>
        /// Same role for rewarded ads; when the ad closes it is completed with the earned-reward
        /// flag.
        /// </summary>
        private TaskCompletionSource<bool> _rewardedAdTaskCompletionSource;

        /// <summary>
        /// Cleared before each show and set by the reward event, so the closed event can report
        /// whether the reward was earned.
        /// </summary>
        private bool _rewardedAdEarned;

        /// <summary>
        /// Created in EnsureInitialize; retries are posted through it, so while it is still null no
        /// retry gets scheduled.
        /// </summary>
        private Handler _handler;

        /// <summary>
        /// All three arguments must be non-null; the ad unit ids are only stored here and used when
        /// ad objects are created.
        /// </summary>
        public AdMobAdProvider(string appId, string interstitialAdUnitId = "ca-app-pub-3940256099942544/1033173712", string rewardedAdUnitId = "ca-app-pub-3940256099942544/5224354917")
        {
            if (appId == null)
            {
                throw new ArgumentNullException("appId");
            }
            if (interstitialAdUnitId == null)
            {
                throw new ArgumentNullException("interstitialAdUnitId");
            }
            if (rewardedAdUnitId == null)
            {
                throw new ArgumentNullException("rewardedAdUnitId");
            }
            _appId = appId;
            _interstitialAdUnitId = interstitialAdUnitId;
            _rewardedAdUnitId = rewardedAdUnitId;
        }

        /// <summary>
        /// SDK calls need an Activity, read from the game each time rather than cached.
        /// </summary>
        private global::Android.App.Activity Context
        {
            get
            {
                return Game.Activity;
            }
        }

        public bool Muted
        {
            get
            {
                return _isMuted;
            }
            set
            {
                // The SDK is told first and the cached flag is updated after, so the getter
                // returns the value last passed on.
                MobileAds.SetAppMuted(value);
                _isMuted = value;
            }
        }

        /// <summary>
        /// Called just before each LoadAd, so nothing is initialized until the first ad is
        /// requested. new Handler() binds to the looper of the calling thread, which means posted
        /// retries run on the thread that first loads an ad.
        /// </summary>
        private void EnsureInitialize()
        {
            if (!_isInitialized)
            {
                _handler = new Handler();
                MobileAds.Initialize(Context, _appId);
                _isInitialized = true;
            }
        }

        private AdRequest CreateAdRequest()
        {
            return new AdRequest.Builder().Build();
        }

        /// <summary>
        /// The interstitial object and its listener are created only once; later calls reuse them
        /// and just request a load.
        /// </summary>
        public void InitializeInterstitialAd()
        {
            if (null == _interstitialAd)
            {
                var interstitialAd = new InterstitialAd(Context);
                interstitialAd.AdUnitId = _interstitialAdUnitId;
                interstitialAd.AdListener = new InterstitialAdListener(this);
                _interstitialAd = interstitialAd;
            }
            LoadNextInterstitialAd();
        }

        private void LoadNextInterstitialAd()
        {
            InterstitialAd interstitialAd = _interstitialAd;
            if (interstitialAd != null)
            {
                // Skips the request while a loaded ad is still waiting to be shown, so a ready ad
                // is not replaced.
                if (!interstitialAd.IsLoaded || !_interstitialAdReady)
                {
                    try
                    {
                        EnsureInitialize();
                        var adRequest = CreateAdRequest();
                        interstitialAd.LoadAd(adRequest);
                    }
                    catch
                    {
                        // An exception from initialization or LoadAd is handled the same way as a
                        // failed load and retried.
                        RetryLoadInterstitialAd();
                    }
                }
            }
        }

        /// <summary>
        /// True only when no show is pending and the ad is both loaded according to the SDK and
        /// marked ready by OnInterstitialAdLoaded.
        /// </summary>
        public bool CanShowInterstitialAd
        {
            get
            {
                var result = false;
                if (null == _interstitialAdTaskCompletionSource)
                {
                    InterstitialAd interstitialAd = _interstitialAd;
                    if (interstitialAd != null && interstitialAd.IsLoaded && _interstitialAdReady)
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns an already completed false task if a show is pending, no ad is loaded, or Show
        /// throws. Otherwise it returns a task that completes with true when the ad closes.
        /// </summary>
        public Task<bool> ShowInterstitialAdAsync()
        {
            var task = Task.FromResult(false);
            
            if (null == _interstitialAdTaskCompletionSource)
            {
                InterstitialAd interstitialAd = _interstitialAd;
                if (interstitialAd != null && interstitialAd.IsLoaded)
                {
                    try
                    {
                        interstitialAd.Show();
                        // Cleared after showing so the load that follows the close goes ahead.
                        _interstitialAdReady = false;
                        var tcs = new TaskCompletionSource<bool>();
                        _interstitialAdTaskCompletionSource = tcs;
                        task = tcs.Task;
                    }
                    catch
                    {
                    }
                }
            }
            return task;
        }

        private void OnInterstitialAdClosed()
        {
            // Completes the pending show with true and clears it so another show can start, then
            // requests the next ad.
            _interstitialAdTaskCompletionSource?.SetResult(true);
            _interstitialAdTaskCompletionSource = null;
            LoadNextInterstitialAd();
        }

        private void OnInterstitialAdLoaded()
        {
            _interstitialLoadRetryWaitTime = MinimumLoadRetryWaitTime;
            _interstitialAdReady = true;
        }

        private void OnInterstitialAdFailedToLoad(int errorCode)
        {
            RetryLoadInterstitialAd();
        }

        /// <summary>
        /// Posts a delayed load using the current wait, then doubles the wait for the next failure:
        /// 30 s, 60 s, 120 s, 240 s, then 300 s for every later retry.
        /// </summary>
        private void RetryLoadInterstitialAd()
        {
            // We're going to retry
            _handler?.PostDelayed(LoadNextInterstitialAd, (long)_interstitialLoadRetryWaitTime.TotalMilliseconds);
            _interstitialLoadRetryWaitTime *= 2;
            if (_interstitialLoadRetryWaitTime > MaximumLoadRetryWaitTime)
            {
                _interstitialLoadRetryWaitTime = MaximumLoadRetryWaitTime;
            }
        }

        /// <summary>
        /// Each call builds a new rewarded ad and starts loading it.
        /// </summary>
        public void InitializeRewardedAd()
        {
            LoadNextRewardedAd();
        }

        /// <summary>
        /// A fresh RewardedAd is created for each load. It becomes _rewardedAd only if LoadAd does
        /// not throw, and from then on CanShowRewardedAd depends on its IsLoaded.
        /// </summary>
        private void LoadNextRewardedAd()
        {
            var rewardedAd = new RewardedAd(Context, _rewardedAdUnitId);
            var adRequest = CreateAdRequest();
            try
            {
                EnsureInitialize();
                rewardedAd.LoadAd(adRequest, new InternalRewardedAdLoadCallback(this));
                _rewardedAd = rewardedAd;
            }
            catch
            {
                RetryLoadRewardedAd();
            }
        }

        public bool CanShowRewardedAd
        {
            get
            {
                var rewardedAd = _rewardedAd;
                // Same rule as for interstitials, but without a separate ready flag; IsLoaded
                // alone decides.
                return null == _rewardedAdTaskCompletionSource && rewardedAd != null && rewardedAd.IsLoaded;
            }
        }

        /// <summary>
        /// Returns a completed false task if a show is pending or no loaded ad exists. Otherwise
        /// the task completes with the earned flag on close, or with false if the SDK reports a
        /// failure to show.
        /// </summary>
        public Task<bool> ShowRewardedAdAsync()
        {
            var task = Task.FromResult(false);
            if (null == _rewardedAdTaskCompletionSource)
            {
                var rewardedAd = _rewardedAd;
                if (rewardedAd != null && rewardedAd.IsLoaded)
                {
                    _rewardedAdEarned = false;
                    rewardedAd.Show(Context, new InternalRewardedAdCallback(this));
                    var tcs = new TaskCompletionSource<bool>();
                    _rewardedAdTaskCompletionSource = tcs;
                    task = tcs.Task;
                }
            }
            return task;
        }

        /// <summary>
        /// Completes the pending show with false, clears it, and loads a replacement ad.
        /// </summary>
        private void OnRewardedAdFailedToShow(int errorCode)
        {
            _rewardedAdTaskCompletionSource?.SetResult(false);
            _rewardedAdTaskCompletionSource = null;
            LoadNextRewardedAd();
        }

        /// <summary>
        /// The result is true only if OnUserEarnedReward arrived before the close.
        /// </summary>
        private void OnRewardedAdClosed()
        {
            _rewardedAdTaskCompletionSource?.SetResult(_rewardedAdEarned);
            _rewardedAdTaskCompletionSource = null;
            LoadNextRewardedAd();
        }

        /// <summary>
        /// Only resets the retry delay; whether the ad can be shown comes from its IsLoaded.
        /// </summary>
        private void OnRewardedAdLoaded()
        {
            _rewardedLoadRetryWaitTime = MinimumLoadRetryWaitTime;
        }

        private void OnRewardedAdFailedToLoad(int errorCode)
        {
            RetryLoadRewardedAd();
        }

        /// <summary>
        /// Drops the current ad so CanShowRewardedAd is false until a retry loads one, then
        /// schedules the retry on the same doubling schedule as interstitials.
        /// </summary>
        private void RetryLoadRewardedAd()
        {
            _rewardedAd = null;
            _handler?.PostDelayed(LoadNextRewardedAd, (long)_rewardedLoadRetryWaitTime.TotalMilliseconds);
            _rewardedLoadRetryWaitTime *= 2;
            if (_rewardedLoadRetryWaitTime > MaximumLoadRetryWaitTime)
            {
                _rewardedLoadRetryWaitTime = MaximumLoadRetryWaitTime;
            }
        }

        private void OnRewardedAdEarned(IRewardItem rewardItem)
        {
            _rewardedAdEarned = true;
        }

        /// <summary>
        /// Forwards interstitial load, load-failure and close events to the owning provider.
        /// </summary>
        private sealed class InterstitialAdListener : AdListener
        {
            private AdMobAdProvider _adProvider;

            public InterstitialAdListener(AdMobAdProvider adProvider)
            {
                if (adProvider == null)
                {
                    throw new ArgumentNullException("adProvider");
                }
                _adProvider = adProvider;
            }

            public override void OnAdLoaded()
            {
                _adProvider.OnInterstitialAdLoaded();
            }

            public override void OnAdFailedToLoad(int errorCode)
            {
                _adProvider.OnInterstitialAdFailedToLoad(errorCode);
            }

            public override void OnAdClosed()
            {
                _adProvider.OnInterstitialAdClosed();
            }
        }

        /// <summary>
        /// Forwards the load result of one rewarded ad to the provider.
        /// </summary>
        private sealed class InternalRewardedAdLoadCallback : RewardedAdLoadCallback
        {
            private AdMobAdProvider _adProvider;

            internal InternalRewardedAdLoadCallback(AdMobAdProvider adProvider)
            {
                if (adProvider == null)
                {
                    throw new ArgumentNullException("adProvider");
                }
                _adProvider = adProvider;
            }

            public override void OnRewardedAdLoaded()
            {
                _adProvider.OnRewardedAdLoaded();
            }

            public override void OnRewardedAdFailedToLoad(int errorCode)
            {
                _adProvider.OnRewardedAdFailedToLoad(errorCode);
            }
        }

        /// <summary>
        /// Forwards show-time events of a rewarded ad: reward earned, closed, and failed to show.
        /// </summary>
        private sealed class InternalRewardedAdCallback : RewardedAdCallback
        {
            private AdMobAdProvider _adProvider;

            internal InternalRewardedAdCallback(AdMobAdProvider adProvider)
            {
                if (adProvider == null)
                {
                    throw new ArgumentNullException("adProvider");
                }
                _adProvider = adProvider;
            }

            public override void OnRewardedAdClosed()
            {
                _adProvider.OnRewardedAdClosed();
            }

            public override void OnUserEarnedReward(IRewardItem rewardItem)
            {
                _adProvider.OnRewardedAdEarned(rewardItem);
            }

            public override void OnRewardedAdFailedToShow(int errorCode)
            {
                _adProvider.OnRewardedAdFailedToShow(errorCode);
            }
        }
    }
}
