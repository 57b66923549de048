/*
 * Hosts one play view, sized to the safe area and centered, plus an optional background texture
 * scaled to cover the window. Each Start method picks a save name, restores an unfinished saved
 * game from SaveManager when it matches what is being started, and otherwise starts fresh. The
 * save name is remembered, and SaveActiveGame writes the view's game under it on deactivation and
 * when navigating away. A null name means nothing is saved. Dark mode changes from settings are
 * forwarded to the view while the scene is loaded.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using NorreTo.Diagnostics;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Size = NorreTo.Game.Size;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace MatchSolitaire.View
{
    public class PlayScene : Scene
    {
        PlayView _playView;

        string _backgroundResourcePath;
        TextureAsset _backgroundTexture;
        Vector2 _backgroundScale;
        Vector2 _backgroundPosition;

        /// <summary>
        /// Save name for the game now on screen. It is null when no game has started or after
        /// navigating away, which stops later saves.
        /// </summary>
        string _gameSaveName;

        GameTimer _gameTimer = new GameTimer();

        /// <summary>
        /// Serializes SaveActiveGame calls so two saves never run at the same time.
        /// </summary>
        readonly object _syncLock = new object();

        public PlayScene(GameBase game) : base(game)
        {
        }

        ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            base.Load();

            _playView = new PlayView();
            _playView.Origin = Origin.Center;
            AddChild(_playView);

            // Subscribed on load and removed on unload, so theme changes reach the view only while
            // the scene is loaded.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
        }

        public override void Unload()
        {
            base.Unload();

            Settings.Instance.PropertyChanged -= Settings_PropertyChanged;
        }

        public override void Measure()
        {
            base.Measure();

            _playView.Size = new Size(SafeAreaBounds.Width, SafeAreaBounds.Height);
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);

            _playView.Size = new Size(SafeAreaBounds.Width, SafeAreaBounds.Height);
            // On resize the view is re-centered in the safe area and laid out again, and the
            // background cover scale is recomputed for the new window.
            _playView.Position = SafeAreaBounds.Center.ToVector2();
            _playView.InvalidateLayout();

            ArrangeBackground();
        }

        public override void Arrange()
        {
            base.Arrange();

            var position = RenderBounds.Center.ToVector2();
            _playView.Position = position;
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            _playView.OnNavigatedTo(e);
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            _playView.OnNavigatedFrom(e);

            // The game is saved unless the scene is being uninstalled. The save name is then
            // cleared, so a later deactivation writes nothing.
            if (e.NavigationMode != NavigationMode.Uninstall)
            {
                SaveActiveGame();
                _gameSaveName = null;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            var texture = _backgroundTexture;
            if (texture != null)
            {
                // Drawn at the window center, with the theme's tint and the cover scale computed
                // in ArrangeBackground.
                context.DrawTexture(texture, _backgroundPosition, Theme.BackgroundTint, Angle.Zero, Origin.Center, _backgroundScale);
            }
        }

        /// <summary>
        /// The body is empty, so a back press in this scene does nothing instead of running the
        /// base handling.
        /// </summary>
        protected override void OnBackPressed()
        {
        }

        void ApplyThemeMode()
        {
            _playView.ApplyThemeMode();
        }

        #region Event Handlers

        void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Settings.DarkMode))
            {
                ApplyThemeMode();
            }
        }

        #endregion

        public void StartFreePlay(int seed = 0)
        {
            var gameParameters = Settings.Instance.GetGameParameters();
            StartFreePlay(gameParameters, seed);
        }

        public void StartFreePlay(CardGameParameters gameParameters, int seed = 0)
        {
            // The identifier form of the parameters doubles as the save name, so each parameter
            // set has one save slot.
            var saveName = gameParameters.ToString(CardGameParametersFormat.Identifier);
            var restoreUnfinishedGame = false;

            if (saveName != null)
            {
                CardGame unfinishedGame;
                if (SaveManager.Instance.TryReadGame(saveName, out unfinishedGame) &&
                    !unfinishedGame.IsComplete &&
                    unfinishedGame.Parameters == gameParameters)
                {
                    // A seed of 0 accepts the saved game's seed. Any other seed restores only on a
                    // match; for example, seed 7 against a saved seed of 9 starts a fresh deal.
                    if (seed == 0 || seed == unfinishedGame.Seed)
                    {
                        _playView.StartFreePlay(unfinishedGame);
                        restoreUnfinishedGame = true;
                    }
                }
            }

            if (!restoreUnfinishedGame)
            {
                _playView.StartFreePlay(gameParameters, seed);
            }

            _gameSaveName = saveName;
        }

        public void StartSeries(GameSeries series)
        {
            var saveName = series.SaveName;
            var restoreUnfinishedGame = false;

            if (saveName != null)
            {
                CardGame unfinishedGame;
                if (SaveManager.Instance.TryReadGame(saveName, out unfinishedGame))
                {
                    var levelInfo = series.GetLevelInfo();
                    // A series save is resumed only if it is unfinished and still matches the
                    // current level's seed and parameters. Otherwise the view starts the series
                    // with no saved game.
                    if (levelInfo != null && 
                        levelInfo.Seed == unfinishedGame.Seed &&
                        levelInfo.GameParameters == unfinishedGame.Parameters &&
                        !unfinishedGame.IsComplete)
                    {
                        _playView.StartSeries(series, unfinishedGame);
                        restoreUnfinishedGame = true;
                    }
                }
            }

            if (!restoreUnfinishedGame)
            {
                _playView.StartSeries(series, null);
            }

            _gameSaveName = saveName;
        }

        public void StartLevel(LevelGenerator levelGenerator)
        {
            var saveName = levelGenerator.SaveName;
            var restoreUnfinishedGame = false;

            if (saveName != null)
            {
                CardGame unfinishedGame;
                if (SaveManager.Instance.TryReadGame(saveName, out unfinishedGame))
                {
                    // A level save is checked only for completion, not for its seed or parameters.
                    if (!unfinishedGame.IsComplete)
                    {
                        _playView.StartLevel(levelGenerator, unfinishedGame);
                        restoreUnfinishedGame = true;
                    }
                }
            }

            if (!restoreUnfinishedGame)
            {
                _playView.StartLevel(levelGenerator, null);
            }

            _gameSaveName = saveName;
        }

        public void StartJourney()
        {
            var journey = Journey.Main;
            Trace.Write(WellKnownTraceSource.Debug, FormattableString.Invariant($"StartJourney {journey.CurrentLevelIndex}/{journey.FurthestLevelIndex}"));

            // Playing the furthest level uses the main journey save. Replaying an earlier level
            // uses the separate replay save.
            var saveName = Journey.Main.CurrentLevelIndex == Journey.Main.FurthestLevelIndex
                ? Journey.Main.SaveName
                : Journey.Main.ReplaySaveName;

            JourneySection section;
            if (!journey.TryGetCurrentSection(out section))
            {
                throw new Exception(FormattableString.Invariant($"Can't get current section. ({journey.CurrentLevelIndex}/{journey.FurthestLevelIndex})"));
            }

            JourneyLevel level;
            if (!section.TryGetCurrentLevel(out level))
            {
                throw new Exception(FormattableString.Invariant($"Can't get current level. ({journey.CurrentLevelIndex}/{journey.FurthestLevelIndex})"));
            }

            CardGame savedGame = null;
            // Saved games are looked up only when the current level index is above 3; at 3 or
            // below, the level starts with no saved game. A save whose seed or parameters differ
            // from the level's is discarded.
            if (journey.CurrentLevelIndex > 3 &&
                SaveManager.Instance.TryReadGame(saveName, out savedGame) &&
                (savedGame.Seed != level.Seed || savedGame.Parameters != level.GameParameters))
            {
                savedGame = null; // Save file seems out of date. This shouldn't happen.
            }

            _playView.StartJourney(section, level, savedGame);

            _gameSaveName = saveName;
        }

        public void OnDeactivated()
        {
            SaveActiveGame();
        }

        private void SaveActiveGame()
        {
            lock (_syncLock)
            {
                if (null != _gameSaveName)
                {
                    _playView.Save(_gameSaveName);
                }
            }
        }

        public void ChangeBackground(string resourcePath)
        {
            // Asking for the path that is already loaded, including null twice, does nothing.
            // Otherwise the old texture is unloaded before the new one loads.
            if (resourcePath == _backgroundResourcePath) return;

            // Release the previous texture first
            var oldTexture = _backgroundTexture;
            if (oldTexture != null)
            {
                _backgroundTexture = null;
                oldTexture.Unload();
            }

            if (resourcePath == null)
            {
                _backgroundTexture = null;
                _backgroundResourcePath = null;
            }
            else
            {
                _backgroundTexture = Theme.LoadExternalTextureAsset(resourcePath);
                _backgroundResourcePath = resourcePath;
            }

            ArrangeBackground();
        }

        private void ArrangeBackground()
        {
            if (_backgroundTexture != null)
            {
                var bounds = WindowBounds;
                _backgroundPosition = bounds.Center.ToVector2();
                // The scale is the larger of the width and height ratios plus 0.01, so the texture
                // covers the window. For example, a 360x640 window and a 720x1080 texture give
                // max(0.5, 0.593) + 0.01 = 0.603.
                _backgroundScale = new Vector2(System.Math.Max((float)bounds.Width / _backgroundTexture.Width, (float)bounds.Height / _backgroundTexture.Height) + 0.01F);
            }
        }
    }
}
