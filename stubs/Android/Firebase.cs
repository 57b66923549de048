// Stand-in for Firebase (Xamarin.Firebase.*): Crashlytics writes to standard error; Remote Config fetches nothing and
// answers the no-value defaults (false, "", 0); Analytics accepts events and sends them nowhere.
using System;
using System.Threading.Tasks;

namespace Firebase.Crashlytics
{
    public sealed class FirebaseCrashlytics
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        public void Log(string message)
        {
            Console.Error.WriteLine("Crashlytics: " + message);
        }

        public void RecordException(Java.Lang.Throwable throwable)
        {
            Console.Error.WriteLine("Crashlytics exception: " + throwable);
        }
    }
}

namespace Firebase.RemoteConfig
{
    public sealed class FirebaseRemoteConfig
    {
        public static FirebaseRemoteConfig Instance { get; } = new FirebaseRemoteConfig();

        /// <summary>Completes at once: there is nothing to fetch, so nothing is activated.</summary>
        public Task<bool> FetchAndActivate() => Task.FromResult(false);

        public bool GetBoolean(string key) => false;

        public string GetString(string key) => "";

        public long GetLong(string key) => 0;

        public double GetDouble(string key) => 0;
    }
}

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics
    {
        private static readonly FirebaseAnalytics Instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => Instance;

        public void LogEvent(string name, Android.OS.Bundle parameters) { }
    }
}
