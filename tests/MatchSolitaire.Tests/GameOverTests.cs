using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>A won journey level, its result screen, leaving and resuming a game, and deep links.</summary>
    [Collection("Game")]
    public class GameOverTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly GameFixture _game;

        public GameOverTests(GameFixture game)
        {
            _game = game;
        }

        private static PlayView View => Field<PlayView>(SceneManager.PlayScene, "_playView");

        private static CardGame Game => Field<CardGame>(View, "_game");

        private static GameOverView Over => Field<GameOverView>(View, "_gameOverView");

        private int Furthest => Math.Max(12, _game.Invoke(() => Journey.Main.FurthestLevelIndex));

        private NavigationService Navigation => _game.Game.Navigation;

        [Fact]
        public void WonJourneyLevelShowsItsResultsReplaysAndContinuesHome()
        {
            var level = Furthest;
            StartJourney(level);
            var seed = Game.Seed;
            Play(int.MaxValue);
            Assert.True(_game.StepUntil(() => Over.Visible, 1800));
            Assert.Equal(level + 1, _game.Invoke(() => Journey.Main.CurrentLevelIndex));
            Assert.Equal(level + 1, _game.Invoke(() => Journey.Main.FurthestLevelIndex));

            // C3: the arrow cycles the label from the moves to the record; C2: it reveals REPLAY.
            var name = Field<Label>(Over, "_nameLabel");
            Assert.Equal(Game.MoveCount + " MOVES", name.Text);
            Tap(Field<Control>(Over, "_rightButton"));
            Assert.Matches("^[0-9]+/[0-9]+ MOVES$", name.Text);
            Assert.True(Field<Control>(Over, "_replayButton").Visible);

            // C4: a long press copies the game link.
            Tap(Field<Control>(Over, "_leftButton"), 45);
            Assert.Equal("COPIED TO CLIPBOARD", name.Text);
            Assert.StartsWith(Game.ToString(CardGameParametersFormat.Link), NorreTo.PlatformServices.ClipboardService.GetTextAsync().Result);

            // C5: the character says its name; a long press turns the sound on.
            _game.Invoke(() => Settings.Instance.SoundEnabled = false);
            Tap(Field<Control>(Over, "_characterButton"));
            Assert.Equal(Field<CollectibleTheme>(Over, "_collectibleTheme").Name, name.Text);
            Tap(Field<Control>(Over, "_characterButton"), 45);
            Assert.True(_game.Invoke(() => Settings.Instance.SoundEnabled));

            // C2: the same deal again, from the start.
            Tap(Field<Control>(Over, "_replayButton"));
            Assert.True(_game.StepUntil(() => !Over.Visible && View.Enabled));
            Assert.Equal(seed, Game.Seed);
            Assert.Equal(0, Game.MoveCount);

            // C1: won again, CONTINUE goes back to the home screen.
            Play(int.MaxValue);
            Assert.True(_game.StepUntil(() => Over.Visible, 1800));
            var premium = _game.Invoke(() => Journey.Main.IsAdsRemovedPurchased);
            Tap(Field<Control>(Over, "_nextButton"));
            Assert.True(_game.StepUntil(() => Navigation.CurrentScene == SceneManager.JourneyStartScene));
            Assert.Equal(premium, _game.Invoke(() => Journey.Main.IsAdsRemovedPurchased)); // C6: no purchase, no premium
        }

        [Fact]
        public void LeftOrDeactivatedGameIsSavedAndResumed()
        {
            var level = Furthest;
            StartJourney(level);
            Play(1);

            // B8: menu, EXIT: home, and the next start resumes the game.
            Tap(Field<Control>(View, "_menuButton"));
            Tap(Field<Control>(Field<GameMenu>(View, "_gameMenu"), "_quitButton"));
            Assert.True(_game.StepUntil(() => Navigation.CurrentScene == SceneManager.JourneyStartScene));
            StartJourney(level);
            Assert.Equal(1, Game.MoveCount);

            // D6: the app loses focus: the game is saved as it is.
            Play(1);
            _game.Invoke(() => Call(_game.Game, "OnDeactivated", null, EventArgs.Empty));
            Assert.True(SaveManager.Instance.TryReadGame(Journey.Main.SaveName, out var saved));
            Assert.Equal(2, saved.MoveCount);
            _game.Invoke(() => Call(_game.Game, "OnActivated", null, EventArgs.Empty));
        }

        [Fact]
        public void FinishedJourneyShowsItsCutSceneAndGoesHome()
        {
            StartJourney(Furthest);
            _game.Invoke(() => Call(View, "OnJourneyComplete"));
            var cutScene = Field<CutSceneView>(View, "_cutSceneView");
            Assert.True(_game.StepUntil(() => cutScene.Visible));
            Assert.Equal("JOURNEY COMPLETE!", Field<TextBlock>(cutScene, "_headerTextBlock").Text);
            _game.Step(60);
            Tap(Field<Control>(cutScene, "_nextButton"));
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
                Journey.Main.UpdateSettings(((JourneySettings)Call(Journey.Main, "GetSettings")).SetHintItemCount(-2));
                Settings.Instance.InvitationCode = 1234;
                Call(_game.Game, "OnUpgrade", new Version(1, 0), new Version(2, 0));
            });
            Assert.Equal(0, Journey.Main.GetItemCount(PowerUp.Hint));
            Assert.Equal(0ul, Settings.Instance.InvitationCode);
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
            InvitationManager.Instance.TryClaimInvitationRewardAsync(invitation).Wait();
            InvitationManager.Instance.TryClaimPromoRewardAsync(gift).Wait();
            _game.Step(60);
            Assert.Equal(coins, Journey.Main.CoinCount);
            Assert.False(Journey.Main.HasQueuedRewards);
        }

        [Fact]
        public void HelpButtonFromLevelSixShowsTheAvailableMoves()
        {
            StartJourney(Journey.FirstHelpLevelIndex);
            var help = Field<PowerUpButton>(View, "_helpButton");
            Assert.True(help.Visible);
            _game.Invoke(() => HintFlags.HasShownHelpButtonHint.Value = true);
            Tap(help);
            Assert.True(_game.Invoke(() => Field<Animation>(View, "_availableMovesAnimation")?.IsRunning ?? false));
        }

        private void StartJourney(int level)
        {
            GoHome();
            _game.Invoke(() =>
            {
                Journey.Main.SetCurrentLevelIndex(level);
                SceneManager.JourneyStartScene.StartJourney();
            });
            Assert.True(_game.StepUntil(() =>
            {
                (SceneManager.PlayScene.ModalControl as InstructionsView)?.Hide();
                return Navigation.CurrentScene == SceneManager.PlayScene && View.Enabled && !Field<bool>(View, "_isStarting");
            }));
            _game.Step(30);
        }

        /// <summary>Plays the next moves of the level's stored solution, as the autoplay button does.</summary>
        private void Play(int count)
        {
            Task task = null;
            _game.Invoke(() =>
            {
                var level = Field<JourneyLevel>(View, "_journeyLevel");
                var moves = SolutionEncoding.Default.FromBytes(Game, level.SolutionBytes).Skip(Game.MoveCount).Take(count);
                task = (Task)Call(View, "PlaybackMoves", moves, 0.02);
            });
            Assert.True(_game.StepUntil(() => task.IsCompleted, 3000));
            task.GetAwaiter().GetResult();
            _game.Step(30);
        }

        private void GoHome()
        {
            while (_game.Invoke(() => Navigation.CurrentScene != SceneManager.JourneyStartScene && Navigation.NavigateBack()))
            {
                _game.Step(30);
            }

            Assert.True(_game.StepUntil(() => Navigation.CurrentScene == SceneManager.JourneyStartScene));
            _game.Step(30);
        }

        /// <summary>Presses the control; held 30 frames or more, it is a long press.</summary>
        private void Tap(Control control, int frames = 2)
        {
            foreach (var state in new[] { TouchLocationState.Pressed, TouchLocationState.Released })
            {
                _game.Invoke(() =>
                {
                    var position = control.ToViewportPosition(new Vector2(control.Size.Width / 2f, control.Size.Height / 2f));
                    Navigation.CurrentScene.DispatchPointerEvent(new PointerEventArgs(state, 1, position, false, 0, state == TouchLocationState.Pressed ? 1 : 0, 0));
                });
                _game.Step(state == TouchLocationState.Pressed ? frames : 20);
            }
        }

        private static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, Private).Invoke(owner, args);
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Private).GetValue(owner);
        }
    }
}
