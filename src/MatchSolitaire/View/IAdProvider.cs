/*
 * Contract for an ad backend covering interstitial, rewarded and offerwall ads. Each kind has an
 * availability check and an async show that returns a bool. Initialize passes the delegate that
 * OnCreditsReceived reaches with a total credit count.
 */
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
    public interface IAdProvider
    {
        void Initialize(IAdManagerDelegate adManagerDelegate);

        void LoadInterstitialAd();

        bool CanShowInterstitialAd { get; }

        Task<bool> ShowInterstitialAdAsync();

        void LoadRewardedAd();

        bool CanShowRewardedAd { get; }

        Task<bool> ShowRewardedAdAsync();

        bool Muted { get; set; }

        bool IsOfferwallSupported { get; }

        Task<bool> ShowOfferwallAsync();

        void ProcessOfferwallRewards();
    }

    public interface IAdManagerDelegate
    {
        void OnCreditsReceived(int totalCredits);
    }
}
