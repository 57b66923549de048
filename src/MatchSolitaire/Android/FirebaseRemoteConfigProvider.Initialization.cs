/*
 * Fetches and activates remote config, applies it with UpdateSettings and traces any exception;
 * the initialized flag is then set under _syncObject, whether or not the fetch succeeded.
 */
using System;

using Firebase.RemoteConfig;
using NorreTo.Diagnostics;

namespace MatchSolitaire.Android
{
    public sealed partial class FirebaseRemoteConfigProvider
    {
        private async void InitializeAsync()
        {
            try {
                await FirebaseRemoteConfig.Instance.FetchAndActivate();

                UpdateSettings();
            }
            catch (Exception ex) {
                Trace.Write(0xDD659504, ex);
            }

            lock (_syncObject) {
                _isInitialized = true;
            }
        }
    }
}
