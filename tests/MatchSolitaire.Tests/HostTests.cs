using System;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using MatchSolitaire.Android;
using MatchSolitaire.Model;
using MatchSolitaire.Store;
using MatchSolitaire.View;
using Microsoft.Xna.Framework;
using Xunit;

namespace MatchSolitaire.Tests
{
    public class HostTests
    {
        [Fact]
        public async Task StoreAnswersBillingUnavailableAndGrantsNoPurchase()
        {
            InAppPurchase granted = null;
            InAppPurchaseManager.Instance.Initialize(new[] { "coins_1000" }, new[] { "remove_ads" }, purchase => granted = purchase);

            await Assert.ThrowsAnyAsync<Exception>(() => InAppPurchaseManager.Instance.GetProductsAsync());
            Assert.Equal(InAppPurchaseResult.Failed, await InAppPurchaseManager.Instance.PurchaseProductAsync(new InAppPurchaseProduct("remove_ads", "$1.99")));
            Assert.Null(granted);
        }

        [Fact]
        public async Task AdsAskedForAreNeverShownAndGiveNoReward()
        {
            var provider = new IronSourceAdProvider("key", "interstitial", "rewarded", "offerwall");
            provider.Initialize(null);
            provider.LoadInterstitialAd();
            provider.LoadRewardedAd();

            Assert.False(provider.CanShowInterstitialAd);
            Assert.False(await provider.ShowInterstitialAdAsync());
            Assert.False(provider.CanShowRewardedAd);
            Assert.False(await provider.ShowRewardedAdAsync());
        }
    }

    [Collection("Game")]
    public class HostGameTests
    {
        private readonly GameFixture _fixture;

        public HostGameTests(GameFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void MainActivityStartsTheGameOnJourneyStartScene()
        {
            Assert.IsType<MainActivity>(Game.Activity);

            // A first start goes on to play by itself, and other tests navigate: back to the root of the navigation.
            _fixture.Invoke(() =>
            {
                while (_fixture.Game.Navigation.CanNavigateBack)
                {
                    _fixture.Game.Navigation.NavigateBack();
                }
            });
            Assert.True(_fixture.StepUntil(() => _fixture.Game.Navigation.CurrentScene == SceneManager.JourneyStartScene));
        }

        [Fact]
        public void DeepLinkIntentOpensTheSharedDealInPlayScene()
        {
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("https://links.example/play/4x4x13+4242"));
            _fixture.Invoke(() => ((MainActivity)Game.Activity).PerformNewIntent(intent));

            Assert.True(_fixture.StepUntil(() => _fixture.Game.Navigation.CurrentScene == SceneManager.PlayScene && PlayedGame()?.Seed == 4242));
            Assert.True(_fixture.Invoke(() => PlayedGame().Parameters == CardGameParameters.Create(4, 4, 13)));
        }

        private static CardGame PlayedGame()
        {
            var playView = typeof(PlayScene).GetField("_playView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SceneManager.PlayScene);
            return (CardGame)typeof(PlayView).GetField("_game", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(playView);
        }
    }
}
