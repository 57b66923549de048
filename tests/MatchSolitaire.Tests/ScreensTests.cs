/*
 * UI tests that drive the running game through the GameFixture shared by the Game collection. Each
 * test navigates home, taps controls, steps frames until a scene appears, and reads screen state
 * through _game.Invoke. Controls are reached by their field names with Field<T>. The sound and
 * language tests put back the settings they change, the first by tapping twice and the second in a
 * finally block, so later tests in the collection find those settings as they were.
 */
using System.Linq;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Game;
using Xunit;
using static MatchSolitaire.Tests.GameFixture;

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
            var home = _game.GoHome();
            bool before = _game.Invoke(() => Settings.Instance.SoundEnabled);

            // The first tap flips sound and the second flips it back, leaving the setting as it
            // was found.
            _game.Tap(Field<Control>(home, "_soundButton"));
            Assert.Equal(!before, _game.Invoke(() => Settings.Instance.SoundEnabled));

            _game.Tap(Field<Control>(home, "_soundButton"));
            Assert.Equal(before, _game.Invoke(() => Settings.Instance.SoundEnabled));
        }

        [Fact]
        public void LevelsPageTileStartsThatTiersGame()
        {
            HintFlags.IsLevelsPageIntroComplete.Value = true; // the page's first-visit tips were seen
            var home = _game.GoHome(JourneyStartScene.LevelsFlipViewIndex);
            var levels = Field<LevelsFlipViewItem>(home, "_levelsFlipViewItem");

            // The tile's stars show its rating: the tile drawn alone differs with the rating.
            var tile = Field<AdventureTileView>(levels, "_level2TileView");
            // Renders the tile alone into a render target the size of the tile at the given
            // rating. It then restores the rating, the device's render target and its viewport so
            // the game's own drawing is left as it was, and returns the pixels.
            Color[] Draw(float rating) => _game.Invoke(() =>
            {
                float before = tile.StarRating;
                var device = _game.Game.GraphicsDevice;
                var viewport = device.Viewport;
                using var target = new RenderTarget2D(device, tile.Size.Width, tile.Size.Height);
                var context = new DrawContext(device);
                context.LoadContent();
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                tile.StarRating = rating;
                context.BeginDraw(Matrix.Identity, 1);
                tile.Draw(context, new GameTime());
                context.EndDraw();
                device.SetRenderTarget(null);
                device.Viewport = viewport;
                tile.StarRating = before;
                context.UnloadContent();
                var pixels = new Color[tile.Size.Width * tile.Size.Height];
                target.GetData(pixels);
                return pixels;
            });
            // A rating of 0 and a rating of 1 must give different pixels, which shows the stars
            // follow StarRating.
            Assert.NotEqual(Draw(0), Draw(1));

            _game.Tap(Field<Control>(levels, "_level2TileView"));
            // The tap starts a scene change that takes several frames, so the test steps until the
            // play scene is current.
            Assert.True(_game.StepUntil(() => _game.Game.Navigation.CurrentScene == SceneManager.PlayScene));

            var playView = Field<PlayView>(SceneManager.PlayScene, "_playView");
            Assert.Same(LevelGenerator.Level2, Field<LevelGenerator>(playView, "_levelGenerator"));
            // The play view's game must come from Level2: its parameters equal those of a game
            // that Level2 generates.
            Assert.Equal(LevelGenerator.Level2.GenerateGame().Parameters, Field<Model.CardGame>(playView, "_game").Parameters);
        }

        [Fact]
        public void LanguageChosenInTheSettingsSceneBecomesTheLocale()
        {
            _game.GoHome(0);
            string before = _game.Invoke(() => Settings.Instance.Locale);
            try
            {
                _game.Tap(Field<Control>(_game.Page<TitleFlipViewItem>(), "_settingsButton"));
                Assert.True(_game.StepUntil(() => _game.Game.Navigation.CurrentScene is SettingsScene));
                var settings = (SettingsScene)_game.Invoke(() => _game.Game.Navigation.CurrentScene);
                // Steps 30 frames after the settings scene opens, before tapping its controls.
                _game.Step(30);

                _game.Tap(Field<Control>(settings, "_localeButton"));
                var languages = Field<LanguageView>(settings, "_languageView");
                Assert.True(_game.Invoke(() => languages.Visible));

                // Finds the language's button among the layout's children by the text it shows.
                var french = _game.Invoke(() => Field<StackLayout>(languages, "_layout").Children.OfType<TextButton>().Single(b => b.Text == "Français"));
                _game.Tap(french);
                Assert.Equal("fr", _game.Invoke(() => Settings.Instance.Locale));
                Assert.Equal("fr", _game.Invoke(() => LocalizableString.CurrentCulture.Name));
            }
            finally
            {
                // Sets the old locale back, applies it and restarts the game, so later tests in
                // the collection run in the language they had before.
                _game.Invoke(() =>
                {
                    Settings.Instance.Locale = before;
                    GameMain.GameInstance.SetLocale();
                    GameMain.GameInstance.Restart();
                });
                _game.Step(30);
            }
        }
    }
}
