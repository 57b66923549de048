using System.Linq;
using System.Reflection;
using System.Threading;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>The home screen and the menu scenes, driven by taps the way GameBase dispatches them.</summary>
    [Collection("Game")]
    public class ScreensTests
    {
        private readonly GameFixture _game;

        public ScreensTests(GameFixture game)
        {
            _game = game;
        }

        [Fact]
        public void SoundButtonOnTheHomeScreenTogglesSound()
        {
            var home = GoHome();
            bool before = _game.Invoke(() => Settings.Instance.SoundEnabled);

            Tap(Field<Control>(home, "_soundButton"));
            Assert.Equal(!before, _game.Invoke(() => Settings.Instance.SoundEnabled));

            Thread.Sleep(300); // a button ignores a second tap within its minimum tap time
            Tap(Field<Control>(home, "_soundButton"));
            Assert.Equal(before, _game.Invoke(() => Settings.Instance.SoundEnabled));
        }

        [Fact]
        public void LevelsPageTileStartsThatTiersGame()
        {
            var home = GoHome();
            HintFlags.IsLevelsPageIntroComplete.Value = true; // the page's first-visit tips were seen
            _game.Invoke(() => Field<FlipView>(home, "_flipView").ScrollToPage(JourneyStartScene.LevelsFlipViewIndex, System.TimeSpan.Zero));
            _game.Step(30);
            var levels = Field<LevelsFlipViewItem>(home, "_levelsFlipViewItem");

            Tap(Field<Control>(levels, "_level2TileView"));
            Assert.True(_game.StepUntil(() => _game.Game.Navigation.CurrentScene == SceneManager.PlayScene));

            var playView = Field<PlayView>(SceneManager.PlayScene, "_playView");
            Assert.Same(LevelGenerator.Level2, Field<LevelGenerator>(playView, "_levelGenerator"));
            Assert.Equal(LevelGenerator.Level2.GenerateGame().Parameters, Field<Model.CardGame>(playView, "_game").Parameters);
        }

        [Fact]
        public void LanguageChosenInTheSettingsSceneBecomesTheLocale()
        {
            var home = GoHome();
            string before = _game.Invoke(() => Settings.Instance.Locale);
            try
            {
                _game.Invoke(() => home.ShowSettingsView()); // the Title page's SETTINGS button
                Assert.True(_game.StepUntil(() => _game.Game.Navigation.CurrentScene is SettingsScene));
                var settings = (SettingsScene)_game.Invoke(() => _game.Game.Navigation.CurrentScene);
                _game.Step(30);

                Tap(Field<Control>(settings, "_localeButton"));
                var languages = Field<LanguageView>(settings, "_languageView");
                Assert.True(_game.Invoke(() => languages.Visible));

                var french = _game.Invoke(() => Field<StackLayout>(languages, "_layout").Children.OfType<TextButton>().Single(b => b.Text == "Français"));
                Tap(french);
                Assert.Equal("fr", _game.Invoke(() => Settings.Instance.Locale));
                Assert.Equal("fr", _game.Invoke(() => LocalizableString.CurrentCulture.Name));
            }
            finally
            {
                _game.Invoke(() =>
                {
                    Settings.Instance.Locale = before;
                    GameMain.GameInstance.SetLocale();
                    GameMain.GameInstance.Restart();
                });
                _game.Step(30);
            }
        }

        private JourneyStartScene GoHome()
        {
            while (_game.Invoke(() => _game.Game.Navigation.CurrentScene != SceneManager.JourneyStartScene && _game.Game.Navigation.NavigateBack()))
            {
                _game.Step(30);
            }

            _game.Step(30);
            Assert.Same(SceneManager.JourneyStartScene, _game.Invoke(() => _game.Game.Navigation.CurrentScene));
            return SceneManager.JourneyStartScene;
        }

        /// <summary>Presses and releases the pointer over the middle of the control, on the current scene.</summary>
        private void Tap(Control control)
        {
            foreach (var state in new[] { TouchLocationState.Pressed, TouchLocationState.Released })
            {
                _game.Invoke(() =>
                {
                    var position = control.ToViewportPosition(new Vector2(control.Size.Width / 2f, control.Size.Height / 2f));
                    int touchCount = state == TouchLocationState.Pressed ? 1 : 0;
                    _game.Game.Navigation.CurrentScene.DispatchPointerEvent(new PointerEventArgs(state, 1, position, false, 0, touchCount, 0));
                });
                _game.Step(2);
            }
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
