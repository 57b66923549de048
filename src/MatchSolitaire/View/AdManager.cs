/*
 * Singleton that gates interstitial, rewarded and offerwall ads behind the app's ad settings and
 * forwards the allowed calls to one IAdProvider. Initialize stores the provider and starts it only
 * when advertising is not disabled; the Load methods otherwise start it lazily, and the CanShow
 * and Show members refuse until it has started. After a successful interstitial the next one is
 * held back by a remote interval, and both Show methods resume on the game thread before
 * returning. As the provider's delegate it turns rising offerwall credit totals into coin rewards
 * on the game thread.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchSolitaire.Analytics;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class AdManager : IAdManagerDelegate
    {
        public static readonly AdManager Instance = new AdManager();
        
        private IAdProvider _provider;
        private bool _initialized;
        
        /// <summary>
        /// Earliest UTC time an interstitial may show while suppression applies; set to now at
        /// startup and pushed forward after each successful interstitial.
        /// </summary>
        private DateTime _nextInterstitialShowTime;
        
        private AdManager()
        {
        }
        
        public bool IsInitialized => _initialized;
        
        public bool Muted
        {
            get { return _provider.Muted; }
            set { _provider.Muted = value; }
        }
        
        public void Initialize(IAdProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            
            _provider = provider;
            if (!IsAdvertisingDisabled)
            {
                EnsureInitialize();
            }
        }
        
        /// <summary>
        /// Starts the provider at most once and passes this instance as its delegate; the show time
        /// starts at now so the first interstitial is not held back.
        /// </summary>
        private bool EnsureInitialize()
        {
            if (!_initialized)
            {
                _provider.Initialize(this);
                
                _nextInterstitialShowTime = DateTime.UtcNow;
                
                _initialized = true;
            }
            
            return _initialized;
        }
        
        #region Interstitial Ads

        public void LoadInterstitialAd()
        {
            if (IsAdvertisingDisabled)
            {
                return;
            }
            
            EnsureInitialize();
            _provider.LoadInterstitialAd();
        }
        
        private bool IsInterstitialAdSuppressed
        {
            get
            {
                // An override explicitly set to false lifts the interval limit entirely; with no
                // override the time check applies.
                if (Settings.Instance.IsAdvertisingDisabledOverride == false)
                {
                    return false;
                }
                
                return DateTime.UtcNow < _nextInterstitialShowTime;
            }
        }
        
        public bool CanShowInterstitialAd
        {
            get
            {
                if (!IsInitialized || IsAdvertisingDisabled || IsInterstitialAdSuppressed)
                {
                    return false;
                }
                
                return _provider.CanShowInterstitialAd;
            }
        }
        
        public async Task<bool> ShowInterstitialAdAsync()
        {
            if (!IsInitialized || IsAdvertisingDisabled || IsInterstitialAdSuppressed)
            {
                return false;
            }
            
            var success = await _provider.ShowInterstitialAdAsync();
            if (success)
            {
                // Only a successful show starts the interval; for example, with a 3-minute
                // interval, a show finishing at time T blocks interstitials until T plus 3
                // minutes.
                _nextInterstitialShowTime = DateTime.UtcNow + Settings.Instance.RemoteAdInterval;
            }
            
            // The provider's task may complete on another thread, so this returns the caller to
            // the game thread before the result is handed back.
            await GameMain.GameInstance.ContinueOnGameThreadAsync();
            return success;
        }

        #endregion
        
        #region Rewarded Ads
        
        public void LoadRewardedAd()
        {
            if (IsAdvertisingDisabled)
            {
                return;
            }
            
            EnsureInitialize();
            _provider.LoadRewardedAd();
        }
        
        public bool CanShowRewardedAd
        {
            get
            {
                if (!IsInitialized || IsAdvertisingDisabled)
                {
                    return false;
                }
                
                return _provider.CanShowRewardedAd;
            }
        }
        
        /// <summary>
        /// Unlike interstitials, rewarded ads are not limited by the show interval.
        /// </summary>
        public async Task<bool> ShowRewardedAdAsync()
        {
            if (!IsInitialized || IsAdvertisingDisabled)
            {
                return false;
            }
            
            var success = await _provider.ShowRewardedAdAsync();
            await GameMain.GameInstance.ContinueOnGameThreadAsync();
            return success;
        }
        
        #endregion
        
        #region Offerwalls

        public bool IsOfferwallSupported => false;
        /// <summary>
        /// IsOfferwallSupported is false, so this returns a completed false task without touching
        /// the provider.
        /// </summary>
        public Task<bool> ShowOfferwallAsync()
        {
            if (!IsOfferwallSupported)
            {
                return Task.FromResult(false);
            }
            
            EnsureInitialize();
            return _provider.ShowOfferwallAsync();
        }
        
        public void ProcessOfferwallRewards()
        {
            if (IsOfferwallSupported)
            {
                _provider.ProcessOfferwallRewards();
            }
        }
        
        void IAdManagerDelegate.OnCreditsReceived(int totalCredits)
        {
            // Journey state is changed on the game thread by queuing this delegate there instead
            // of running it on the provider's callback.
            GameMain.GameInstance.ExecuteOnGameThreadAsync(delegate (object state)
            {
                var job = MatchSolitaire.ViewModel.Journey.Main;
                if (job.OfferwallCreditsCount < 0)
                {
                    // This is the first time offerwall credits have been checked, so record the current credit
                    // count as the baseline before any uncollected offerwall credits; this prevents us from
                    // immediately granting credits earned in a previous session.
                    job.OfferwallCreditsCount = totalCredits;
                }
                else
                {
                    // Credits arrive as cumulative totals: with a stored baseline of 100 and a
                    // reported total of 130, 30 coins are granted and the baseline moves to 130; a
                    // total at or below the baseline grants nothing and leaves it unchanged.
                    var creditsReceived = totalCredits - job.OfferwallCreditsCount;
                    if (creditsReceived > 0)
                    {
                        var reward = Reward.CreateCoinReward(creditsReceived, null, MatchSolitaire.ViewModel.RewardSource.Unspecified);
                        reward.Source = MatchSolitaire.ViewModel.RewardSource.Offerwall;
                        // The reward is queued for display and collected, and the baseline is
                        // updated at once so a repeated report of the same total grants nothing
                        // more.
                        job.QueueRewardForDisplay(reward);
                        job.CollectReward(reward);
                        job.OfferwallCreditsCount = totalCredits;
                        SceneManager.JourneyStartScene.ApplyQueuedRewardsIfFocused();
                        
                        // Record analytics event for offerwall reward
                        AnalyticsManager.Instance.EarnReward(reward, SourceCategory.OfferwallReward, "offerwall");
                    }
                }
            });
        }
        
        #endregion
        
        #region Private Methods
        
        private bool IsAdvertisingDisabled
        {
            get
            {
                // Precedence: an explicit override wins, then a remote flag set to false disables
                // ads, and otherwise the ads-removed purchase decides.
                if (Settings.Instance.IsAdvertisingDisabledOverride != null)
                {
                    return Settings.Instance.IsAdvertisingDisabledOverride.Value;
                }
                
                if (Settings.Instance.IsRemoteAdsEnabled == false)
                {
                    return true;
                }
                
                return MatchSolitaire.ViewModel.Journey.Main.IsAdsRemovedPurchased;
            }
        }
        
        #endregion
    }
}
