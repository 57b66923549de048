// Stand-in for the IronSource mediation SDK (Com.Ironsource.*, Xamarin binding): no ad is ever ready or available,
// loading and showing do nothing, and it never calls a listener (so the listener interfaces declare nothing).
namespace Com.Ironsource.Mediationsdk
{
    public static class IronSource
    {
        public enum AD_UNIT
        {
            RewardedVideo,
            Interstitial,
        }

        public static bool IsInterstitialReady => false;

        public static bool IsRewardedVideoAvailable => false;

        public static bool IsOfferwallAvailable => false;

        /// <summary>
        /// Ignores the app key and ad units and starts nothing, whereas the SDK initializes its
        /// mediation with them.
        /// </summary>
        public static void Init(Android.App.Activity activity, string appKey, AD_UNIT[] adUnits) { }

        public static void ShouldTrackNetworkState(Android.Content.Context context, bool track) { }

        public static void SetInterstitialListener(Sdk.IInterstitialListener listener) { }

        public static void SetRewardedVideoListener(Sdk.IRewardedVideoListener listener) { }

        public static void SetOfferwallListener(Sdk.IOfferwallListener listener) { }

        public static void LoadInterstitial() { }

        public static void ShowInterstitial(string placementName) { }

        public static void ShowRewardedVideo(string placementName) { }

        public static void ShowOfferwall(string placementName) { }

        public static void GetOfferwallCredits() { }

        public static void OnPause(Android.App.Activity activity) { }

        public static void OnResume(Android.App.Activity activity) { }
    }
}

namespace Com.Ironsource.Mediationsdk.Sdk
{
    public interface IInterstitialListener
    {
    }

    public interface IRewardedVideoListener
    {
    }

    public interface IOfferwallListener
    {
    }
}

namespace Com.Ironsource.Mediationsdk.Logger
{
    /// <summary>
    /// Nothing sets these, so an instance would carry code 0 and a null message, unlike the SDK's
    /// errors, which report a failure.
    /// </summary>
    public sealed class IronSourceError
    {
        public int ErrorCode { get; }

        public string ErrorMessage { get; }
    }
}

namespace Com.Ironsource.Mediationsdk.Model
{
    public sealed class Placement
    {
    }
}

namespace Com.Ironsource.Mediationsdk.Config
{
    public sealed class ConfigFile
    {
        private static readonly ConfigFile Instance = new ConfigFile();

        public static ConfigFile GetConfigFile() => Instance;

        public void SetPluginData(string pluginType, string pluginVersion, string pluginFrameworkVersion) { }
    }
}

namespace Com.Ironsource.Mediationsdk.Utils
{
    public static class IronSourceUtils
    {
        public const string SDKVersion = "";
    }
}

namespace Com.Ironsource.Adapters.Supersonicads
{
    public sealed class SupersonicConfig
    {
        public static SupersonicConfig ConfigObj { get; } = new SupersonicConfig();

        public bool ClientSideCallbacks { get; set; }
    }
}
