/*
 * Sends analytics events to Firebase Analytics on Android, copying each parameter into an Android
 * Bundle according to its runtime type.
 */
using System.Collections.Generic;

using Android.OS;
using Firebase.Analytics;
using MatchSolitaire.Analytics;

namespace MatchSolitaire.Android
{
    public sealed class FirebaseAnalyticsProvider : IAnalyticsProvider
    {
        public void LogEvent(string eventName, IDictionary<string, object> parameters)
        {
            var bundle = new Bundle();
            foreach (var parameter in parameters) {
                // long and double keep their numeric type; anything else, including int, is stored
                // as a string, and null as a null string.
                if (parameter.Value is long longValue) {
                    bundle.PutLong(parameter.Key, longValue);
                }
                else if (parameter.Value is double doubleValue) {
                    bundle.PutDouble(parameter.Key, doubleValue);
                }
                else {
                    bundle.PutString(parameter.Key, parameter.Value?.ToString());
                }
            }

            FirebaseAnalytics.GetInstance(global::Android.App.Application.Context).LogEvent(eventName, bundle);
        }
    }
}
