using System;
using System.Linq;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Xunit;
using static MatchSolitaire.Tests.GameFixture;

namespace MatchSolitaire.Tests
{
    /// <summary>A won journey level, its result screen, leaving and resuming a game, and deep links.</summary>
    [Collection("Game")]
    public class GameOverTests
    {
        private readonly GameFixture _game;

        public GameOverTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// The result screen is a private field of the play area, so it is read by reflection.
        /// </summary>
        private static GameOverView Over => Field<GameOverView>(PlayArea, "_gameOverView");

        /// <summary>
        /// Never below 12, and otherwise the furthest level, so a win moves both the current and
        /// the furthest index on by one, as the first test asserts.
        /// </summary>
        private int Furthest => Math.Max(12, _game.Invoke(() => Journey.Main.FurthestLevelIndex));

        private NavigationService Navigation => _game.Game.Navigation;

        [Fact]
        public void WonJourneyLevelShowsItsResultsReplaysAndContinuesHome()
        {
            var level = Furthest;
            _game.StartJourney(level);
            // Kept before playing, to check that REPLAY deals the very same game.
            var seed = Deal.Seed;
            // int.MaxValue plays the rest of the stored solution, whatever its length.
            Play(int.MaxValue);
            // The longer limit leaves room for the win sequence before the result screen appears.
            Assert.True(_game.StepUntil(() => Over.Visible, 1800));
            Assert.Equal(level + 1, _game.Invoke(() => Journey.Main.CurrentLevelIndex));
            Assert.Equal(level + 1, _game.Invoke(() => Journey.Main.FurthestLevelIndex));

            // C3: the arrow cycles the label from the moves to the record; C2: it reveals REPLAY.
            var name = Field<Label>(Over, "_nameLabel");
            Assert.Equal(Deal.MoveCount + " MOVES", name.Text);
            _game.Tap(Field<Control>(Over, "_rightButton"));
            Assert.Matches("^[0-9]+/[0-9]+ MOVES$", name.Text);
            Assert.True(Field<Control>(Over, "_replayButton").Visible);

            // C4: a long press copies the game link.
            _game.Tap(Field<Control>(Over, "_leftButton"), 45);
            Assert.Equal("COPIED TO CLIPBOARD", name.Text);
            // StartsWith, not Equal: the copied text only has to begin with the deal's link.
            Assert.StartsWith(Deal.ToString(CardGameParametersFormat.Link), NorreTo.PlatformServices.ClipboardService.GetTextAsync().Result);

            // C5: the character says its name; a long press turns the sound on.
            _game.Invoke(() => Settings.Instance.SoundEnabled = false);
            _game.Tap(Field<Control>(Over, "_characterButton"));
            Assert.Equal(Field<CollectibleTheme>(Over, "_collectibleTheme").Name, name.Text);
            _game.Tap(Field<Control>(Over, "_characterButton"), 45);
            Assert.True(_game.Invoke(() => Settings.Instance.SoundEnabled));

            // C2: the same deal again, from the start.
            _game.Tap(Field<Control>(Over, "_replayButton"));
            // Waits for the screen to close and the play area to take input before reading the new
            // deal.
            Assert.True(_game.StepUntil(() => !Over.Visible && PlayArea.Enabled));
            Assert.Equal(seed, Deal.Seed);
            Assert.Equal(0, Deal.MoveCount);

            // C1: won again, CONTINUE goes back to the home screen.
            Play(int.MaxValue);
            Assert.True(_game.StepUntil(() => Over.Visible, 1800));
            _game.Tap(Field<Control>(Over, "_nextButton"));
            Assert.True(_game.StepUntil(() => Navigation.CurrentScene == SceneManager.JourneyStartScene));
            Assert.False(_game.Invoke(() => Journey.Main.IsAdsRemovedPurchased)); // C6: no purchase, no premium
        }

        [Fact]
        public void GameLeftFromTheMenuIsResumed()
        {
            var level = Furthest;
            _game.StartJourney(level);
            // One move, so that a resumed game can be told from a fresh deal by its move count of
            // 1.
            Play(1);

            // B8: menu, EXIT: home, and the next start resumes the game.
            _game.Tap(Field<Control>(PlayArea, "_menuButton"));
            _game.Tap(Field<Control>(Field<GameMenu>(PlayArea, "_gameMenu"), "_quitButton"));
            Assert.True(_game.StepUntil(() => Navigation.CurrentScene == SceneManager.JourneyStartScene));
            // Starting the same level again resumes the saved game instead of dealing a new one.
            _game.StartJourney(level);
            Assert.Equal(1, Deal.MoveCount);
        }

        [Fact]
        public void FinishedJourneyShowsItsCutSceneAndGoesHome()
        {
            _game.StartJourney(Furthest);
            // Calls the completion handler directly, so the test need not play every level.
            _game.Invoke(() => Call(PlayArea, "OnJourneyComplete"));
            var cutScene = Field<CutSceneView>(PlayArea, "_cutSceneView");
            Assert.True(_game.StepUntil(() => cutScene.Visible));
            Assert.Equal("JOURNEY COMPLETE!", Field<TextBlock>(cutScene, "_headerTextBlock").Text);
            // Gives the cut scene time to finish appearing before its button is tapped.
            _game.Step(60);
            _game.Tap(Field<Control>(cutScene, "_nextButton"));
            Assert.True(_game.StepUntil(() => Navigation.CurrentScene == SceneManager.JourneyStartScene));
        }

        [Fact]
        public void UpgradeRepairsSettingsAndLinksWithoutTheServerGrantNothing()
        {
            // D7: an upgrade from an old version repairs a negative hint count and drops the invitation code.
            var hints = Journey.Main.GetItemCount(PowerUp.Hint);
            var code = Settings.Instance.InvitationCode;
            _game.Invoke(() =>
            {
                // Writes a negative count straight into the journey settings.
                Journey.Main.UpdateSettings(((JourneySettings)Call(Journey.Main, "GetSettings")).SetHintItemCount(-2));
                Settings.Instance.InvitationCode = 1234;
                // An upgrade from 1.0 to 2.0 must clamp the count to 0 and reset the code to 0.
                Call(_game.Game, "OnUpgrade", new Version(1, 0), new Version(2, 0));
            });
            Assert.Equal(0, Journey.Main.GetItemCount(PowerUp.Hint));
            Assert.Equal(0ul, Settings.Instance.InvitationCode);
            // Puts back the original count and code.
            _game.Invoke(() =>
            {
                Journey.Main.UpdateSettings(((JourneySettings)Call(Journey.Main, "GetSettings")).SetHintItemCount(hints));
                Settings.Instance.InvitationCode = code;
            });

            // D2, D3: invitation and gift links are taken, but with the server out of reach nothing is granted.
            var coins = Journey.Main.CoinCount;
            var invitation = new Uri("https://links.example/download/?ref=123456789012");
            var gift = new Uri("https://links.example/redeem/?code=3000000000001");
            Assert.True(_game.Invoke(() => _game.Game.HandleDeepLink(invitation) && _game.Game.HandleDeepLink(gift)));
            // Both claims are awaited here; with no server they must fail without crediting coins
            // or queuing rewards.
            InvitationManager.Instance.TryClaimInvitationRewardAsync(invitation).Wait();
            InvitationManager.Instance.TryClaimPromoRewardAsync(gift).Wait();
            // Steps frames so that any reward the claims might have queued would be processed
            // before the checks.
            _game.Step(60);
            Assert.Equal(coins, Journey.Main.CoinCount);
            Assert.False(Journey.Main.HasQueuedRewards);
        }

        [Fact]
        public void HelpButtonFromLevelSixShowsTheAvailableMoves()
        {
            _game.StartJourney(Journey.FirstHelpLevelIndex);
            var help = Field<PowerUpButton>(PlayArea, "_helpButton");
            Assert.True(help.Visible);
            _game.Invoke(() => HintFlags.HasShownHelpButtonHint.Value = true);
            _game.Tap(help);
            // The animation field may be null until it first runs; null counts as not running.
            Assert.True(_game.Invoke(() => Field<Animation>(PlayArea, "_availableMovesAnimation")?.IsRunning ?? false));
        }

        /// <summary>Plays the next moves of the level's stored solution, as the autoplay button does.</summary>
        private void Play(int count)
        {
            // Skip(MoveCount) continues from the current position, so repeated calls and a
            // replayed deal both play on from where the game stands.
            _game.Play(game => SolutionEncoding.Default.FromBytes(game, Field<JourneyLevel>(PlayArea, "_journeyLevel").SolutionBytes).Skip(game.MoveCount).Take(count));
        }
    }
}
