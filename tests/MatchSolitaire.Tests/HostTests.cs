/*
 * Checks the Android host end to end: that the game runs from the journey start scene, and that a
 * view intent sent to MainActivity opens the matching deal in the play scene.
 */
using Android.Content;
using MatchSolitaire.Android;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using Microsoft.Xna.Framework;
using Xunit;

namespace MatchSolitaire.Tests
{
    [Collection("Game")]
    public class HostTests
    {
        private readonly GameFixture _fixture;

        public HostTests(GameFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void MainActivityStartsTheGameOnJourneyStartScene()
        {
            // A first start goes on to play by itself, and other tests navigate: back to the root of the navigation.
            _fixture.Invoke(() =>
            {
                // Steps back until the navigation has no more history, so the root scene becomes
                // current.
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
            // The intent's link carries the parameters 4x4x13 and the seed 4242, which the
            // assertions below expect to find in the started deal.
            _fixture.Invoke(() => ((MainActivity)Game.Activity).PerformNewIntent(intent));

            // Deal is read with ?. because it can be null until the play scene has started a game.
            Assert.True(_fixture.StepUntil(() => _fixture.Game.Navigation.CurrentScene == SceneManager.PlayScene && GameFixture.Deal?.Seed == 4242));
            Assert.True(_fixture.Invoke(() => GameFixture.Deal.Parameters == CardGameParameters.Create(4, 4, 13)));
        }
    }
}
