/*
 * Copies remote configuration values into the shared settings object. Update does nothing until
 * _isInitialized has been set, which it reads under _syncObject. Once initialized, Update fetches
 * and activates the remote values. It then copies the ad switch, ad provider, first ad level and
 * ad interval into ViewModel.Settings.Instance, and traces any failure instead of throwing.
 */
using System;
using System.Text;

using Firebase.RemoteConfig;
using NorreTo.Diagnostics;

namespace MatchSolitaire.Android
{
    public sealed partial class FirebaseRemoteConfigProvider
    {
        public static readonly FirebaseRemoteConfigProvider Instance = new FirebaseRemoteConfigProvider();

        private bool _isInitialized;

        private readonly object _syncObject = new object();

        public readonly TimeSpan MinimumFetchInterval;

        private FirebaseRemoteConfigProvider()
        {
            MinimumFetchInterval = TimeSpan.FromMinutes(30.0);
        }

        public void Initialize()
        {
            InitializeAsync();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or observe errors, so every fault
        /// after the await is caught and traced here.
        /// </summary>
        public async void Update()
        {
            lock (_syncObject) {
                if (!_isInitialized) {
                    return;
                }
            }

            try {
                await FirebaseRemoteConfig.Instance.FetchAndActivate();

                UpdateSettings();
            }
            catch (Exception ex) {
                Trace.Write(0xDD659505, ex);
            }
        }

        private void UpdateSettings()
        {
            bool isRemoteAdsEnabled = FirebaseRemoteConfig.Instance.GetBoolean("ads_enabled");
            ViewModel.Settings.Instance.IsRemoteAdsEnabled = isRemoteAdsEnabled;

            string remoteAdProvider = FirebaseRemoteConfig.Instance.GetString("ad_provider");
            ViewModel.Settings.Instance.RemoteAdProvider = remoteAdProvider;

            // The remote value arrives as a long and is narrowed to int for the settings property.
            int firstAdsLevel = (int)FirebaseRemoteConfig.Instance.GetLong("ads_level");
            ViewModel.Settings.Instance.RemoteFirstAdsLevel = firstAdsLevel;

            double adIntervalSeconds = FirebaseRemoteConfig.Instance.GetDouble("ad_interval_seconds");
            // The remote value is in seconds: 90.0 becomes a 90-second interval.
            ViewModel.Settings.Instance.RemoteAdInterval = TimeSpan.FromSeconds(adIntervalSeconds);
        }
    }
}
