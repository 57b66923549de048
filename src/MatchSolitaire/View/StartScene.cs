/*
 * Runs the start screen: a paged flip view with five pages (title, levels, adventures,
 * collectibles, free play), corner buttons for sound and dark mode, a star counter, instructions
 * and credits overlays, and a layered background with hanging gleam sprites. Load builds the
 * controls and subscribes to settings and page events, and Unload removes those subscriptions.
 * OnWindowSizeChanged computes the background scale and position that Draw and MakeStarRectangle
 * read. UpdateStars keeps one gleam per earned star, split into plain and gold. The Start methods
 * navigate to PlayScene first and then start the chosen game on it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

using NorreTo.Game;
using MatchSolitaire.ViewModel;
using MatchSolitaire.Model;
using NorreTo.Game.Controls;

namespace MatchSolitaire.View
{
    public class StartScene : Scene
    {
        #region HELPER METHODS

        /// <summary>
        /// Shortcut to the theme singleton that supplies every texture and color used here.
        /// </summary>
        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }


        #endregion

        #region CONTRUCTORS

        public StartScene(GameBase game)
            : base(game)
        {
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Saved by OnDeactivated into Settings.StartPageIndex, which OnNavigatedTo scrolls back to
        /// on forward navigation.
        /// </summary>
        public int PageIndex
        {
            get { return _flipView.SelectedPageIndex; }
        }

        #endregion

        #region METHODS

        public override void Load()
        {
            base.Load();

            _fastRandom = new FastRandom();

            // Holds the gleam sprites. UpdateStars adds and removes them, Update ticks them and
            // Draw renders them along with their strings.
            _gleamSpriteBatch = new SpriteBatch<GleamSprite>(0);

            _flipView = new FlipView()
            {
                Origin = Origin.TopCenter,
                ForegroundColor = Theme.NormalTextColor,
                IndicatorHeight = 36,
                IndicatorTexture = Theme.FlipViewIndicatorTexture,
                UnselectedIndicatorTexture = Theme.FlipViewUnselectedIndicatorTexture,
                Clip = false,
            };

            _flipView.PreviousPageTexture = Theme.FlipViewPreviousTexture;
            _flipView.NextPageTexture = Theme.FlipViewNextTexture;

            AddChild(_flipView);

            // Page order sets the indices used elsewhere: 0 is the title, 1 is levels (the page
            // OnNavigatedTo scrolls to after the tutorial), then adventures, collectibles and free
            // play.
            _flipView.AddChild(new TitleFlipViewItem());

            // Levels and adventures pages are kept in fields because OnResume and OnDeactivated
            // forward calls to them.
            _levelsItem = new LevelsFlipViewItem();
            _flipView.AddChild(_levelsItem);

            _adventuresItem = new AdventuresFlipViewItem();
            _flipView.AddChild(_adventuresItem);

            _flipView.AddChild(new CollectiblesFlipViewItem());

            _flipView.AddChild(new FreePlayFlipViewItem());

            // initialize settings button and dropdown menu

            _settingsButton = new RoundButton()
            {
                Image = Theme.SettingsButtonTexture,
                Origin = Origin.Center,
                TappedAction = () => SettingsButton_Pressed(),
                ForegroundColor = Settings.Instance.DarkMode ? Theme.SubtleTextColor : Theme.NormalTextColor,
            };

            _settingsMenu = new SettingsMenu()
            {
                Origin = Origin.Center,
                Visible = false,
            };
            AddChild(_settingsMenu);

            _soundButton = new RoundButton()
            {
                Origin = Origin.Center,
                TappedAction = () => SoundButton_Pressed()
            };
            AddChild(_soundButton);

            _darkModeButton = new RoundButton()
            {
                Origin = Origin.Center,
                TappedAction = () => DarkModeButton_Pressed()
            };
            AddChild(_darkModeButton);

            // initialize stats counter
            _starsHeader = new StarsHeaderView()
            {
                Origin = Origin.Center,
            };
            AddChild(_starsHeader);

            // initialize instructions
            _instructionsView = new InstructionsView()
            {
                Origin = Origin.Center,
                Visible = false,
            };
            AddChild(_instructionsView);

            // initialize credits
            _creditsView = new CreditsView()
            {
                Origin = Origin.Center,
                Visible = false,
            };
            AddChild(_creditsView);

            // One timer carries both the delayed page scrolls from AnimateToPage and the delayed
            // first UpdateStars call from OnNavigatedTo.
            _gameTimer = new GameTimer();

            // Settings is a singleton that outlives this scene, so this handler must be removed in
            // Unload, or it keeps a reference to the scene and keeps running.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;

            _flipView.NavigatedToPage += FlipView_NavigatedToPage;

            // Sets the initial colors and button images, which after this only change through
            // Settings_PropertyChanged.
            ApplyThemeMode();

            UpdateState();
        }

      

        public override void Unload()
        {
            _flipView.NavigatedToPage -= FlipView_NavigatedToPage;

            Settings.Instance.PropertyChanged -= Settings_PropertyChanged;

            base.Unload();
        }

        public override void Measure()
        {
            base.Measure();

            _settingsButton.Size = new Size(40);
            _settingsMenu.Size = new Size(200, 140);

            _soundButton.Size = new Size(40);

            _darkModeButton.Size = new Size(40);

            _starsHeader.Size = new Size(60, 50);

            // Only the width is fixed, so the instructions view keeps whatever height it already
            // has.
            _instructionsView.Size = new Size(320, _instructionsView.Size.Height);

            _creditsView.Size = new Size(300, 350);
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = this.RenderBounds.Center.ToVector2();
            // Places the settings button 5 px in from the right edge and 3 px below the top,
            // measured from its center. With a 40 px button that is Right - 25 and y = 23.
            _settingsButton.Position = new Vector2(RenderBounds.Right - _settingsButton.Size.Width / 2 - 5, _settingsButton.Size.Height / 2 + 3);

            _settingsMenu.Position = new Vector2(center.X, center.Y);

            // Landscape windows have less height, so the instructions are centered a quarter of
            // the way down instead of a third.
            if (LayoutMetrics.Current.IsLandscape)
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 4);
            else
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 3);
            _creditsView.Position = center - new Vector2(0, 10);
        }

        protected override void OnWindowSizeChanged(Microsoft.Xna.Framework.Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);

            // Top of the flip view sits 52 px below the safe area's top edge, which leaves room
            // for the row of corner buttons.
            int top = SafeAreaBounds.Top + 52; // centered at 52
            // Gives zero or less when the safe area reaches the window bottom, and is then raised
            // to a 10 px minimum. The flip view height is the safe bottom minus top minus this
            // gap.
            int bottom = SafeAreaBounds.Bottom - WindowBounds.Bottom; // centered in wp safe area
            if (bottom < 10)
                bottom = 10;
            _flipView.Position = new Vector2(RenderBounds.Center.X, top);
            _flipView.Size = new Size(WindowBounds.Width, SafeAreaBounds.Bottom - top - bottom);
            _flipView.InvalidateLayout();

            // calculate background properties
            var scale = new Vector2((float)WindowBounds.Width / (float)Theme.StartBackgroundTexture.Width, (float)WindowBounds.Height / (float)Theme.StartBackgroundTexture.Height);

            // Takes the larger of the two axis ratios so the background covers the whole window.
            // For an 800x600 window and a 1000x1000 texture the ratios are 0.8 and 0.6, so 0.8 is
            // used and the texture draws 800x800 with the bottom cropped.
            _backgroundScale = new Vector2(Math.Max(scale.X, scale.Y));
            _backgroundPosition = new Vector2(WindowBounds.Left, WindowBounds.Top);

            Thickness buttonMargin;

            if (LayoutMetrics.Current.IsLandscape)
            {
                buttonMargin = new Thickness(20);
            }
            else
            {
                buttonMargin = new Thickness(10);
            }
            // Side padding is the safe-area inset on each side plus 5 px, so the icons clear
            // notches. The top padding is a fixed 2 px.
            var iconPadding = new Thickness(SafeAreaBounds.Left - WindowBounds.Left + 5, 2, WindowBounds.Right - SafeAreaBounds.Right + 5, 0);


            float buttonTop = SafeAreaBounds.Top + iconPadding.Top + _soundButton.Size.Height / 2 + 2;

            // update sound button
            _soundButton.Position = new Vector2(
                windowBounds.Right - iconPadding.Right - _soundButton.Size.Width / 2,
                buttonTop);

            // update dark mode button
            _darkModeButton.Position = new Vector2(_soundButton.Position.X - _darkModeButton.Size.Width - buttonMargin.Right, buttonTop);

            // update stars header
            _starsHeader.Position = new Vector2(
                windowBounds.Left + iconPadding.Left + _starsHeader.Size.Width / 2,
                buttonTop + 7);

            // reset the stars otherwise their location will be wide off
            if (_starsVisible)
                ResetStars();
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            _flipView.NotifyNavigatedTo();

            // Forward arrival is the app's first showing of this scene. A player who has never
            // started the tutorial is sent straight into it. Otherwise intro music plays and the
            // saved page is scrolled to over half a second.
            if (e.NavigationMode == NavigationMode.Forward)
            {
                ApplyThemeMode();

                if (!HintFlags.HasStartedTutorial.Value)
                {
                    StartTutorial();
                }
                else
                {
                    SoundPlayerQueue.Default.Play(ThemeManager.Instance.IntroMusic, false);
                    AnimateToPage(Settings.Instance.StartPageIndex, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(0.5));
                }
            }
            else if (!HintFlags.HasStartedTutorial.Value)
            {
                HintFlags.HasStartedTutorial.Value = true;
                AnimateToPage(1, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(0.5));
            }

            // The first time, the gleams are built after a 500 ms delay on _gameTimer. Afterwards
            // they are resynced at once, so new stars show when returning from a game.
            if (_starsVisible)
                UpdateStars();
            else
                _gameTimer.DelayMilliseconds(500, () => UpdateStars());

            UpdateState();
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            _flipView.NotifyNavigatedFrom();

            StopStars();

        }

        /// <summary>
        /// Overrides without calling the base, so a back press on this scene does nothing here.
        /// </summary>
        protected override void OnBackPressed()
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // _gameTimer and the gleam batch are ticked only here, so the delayed scrolls, the
            // delayed UpdateStars call and the gleam animations advance only while this scene gets
            // Update calls.
            _gameTimer.Update(gameTime);

            _gleamSpriteBatch.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // draw background
            var color = Theme.BackgroundTint;
            var position = _backgroundPosition;
            var scale = _backgroundScale;
            // Shifts the gleams, their strings and the front layer 100 px left per unit of
            // flip-view scroll while the back texture stays fixed, which gives the parallax. A
            // ScrollPosition of 1.5 gives an offset of -150.
            var backgroundOffset = new Vector2(_flipView.ScrollPosition * -100, 0);

            context.DrawTexture(Theme.StartBackgroundTexture, position, color, Angle.Zero, Origin.TopLeft, scale, FlipOptions.None, null);

            // draw stars
            foreach (var sprite in _gleamSpriteBatch)
            {
                // Hidden gleams (retracted ones) get neither a string nor a new translation.
                if (!sprite.IsVisible)
                    continue;
                sprite.Translation = backgroundOffset;
                var lineLocation = sprite.StringTop + backgroundOffset;
                // Each string is drawn as a 1 px white line at 25% opacity from the gleam's
                // shifted StringTop, at the gleam's own angle and length.
                context.DrawLine(lineLocation, sprite.StringAngle, sprite.StringLength, Color.White * 0.25f, 1);
            }
            _gleamSpriteBatch.Draw(context, gameTime);

            // Front parallax layer is drawn last so it covers the gleams and strings.
            context.DrawTexture(Theme.StartParallaxTexture, backgroundOffset + position, color, Angle.Zero, Origin.TopLeft, scale, FlipOptions.None, null);
        }

        public void AnimateToPage(int pageIndex, TimeSpan delay, TimeSpan duration)
        {
            // An out-of-range index is ignored silently rather than scheduled.
            if (pageIndex < 0 || pageIndex >= _flipView.PageCount)
                return;
            _gameTimer.Delay(delay,
                () =>
                {
                    _flipView.ScrollToPage(pageIndex, duration);
                }
            );
        }

        public void StopAnimationToPage()
        {
            // Clears the shared timer, which also holds the delayed first UpdateStars call if that
            // is still pending.
            _gameTimer.Clear();
        }

        public void AttractFlipView()
        {
            _flipView.Attract();
        }

        public async Task ShowInstructions(string text, VoiceOverKey voiceOverKey = VoiceOverKey.None)
        {
            // show the voiceover
            if (voiceOverKey != VoiceOverKey.None)
            {
                // Voice-over goes through MusicService, while the intro music in OnNavigatedTo
                // goes through SoundPlayerQueue.
                var song = Theme.VoiceOvers[voiceOverKey];
                MusicService.Instance.Play(song);
            }

            // Passes a default (zero) position, and the returned task is awaited so callers can
            // continue once the view's ShowAsync completes.
            await _instructionsView.ShowAsync(text, default(Vector2), true);
        }

        public void ShowCredits()
        {
            _creditsView.Show();
        }

        public void StartFreePlay(int seed)
        {
            // Navigation happens before the game is started, so the play scene already has its
            // navigation call when StartFreePlay runs.
            Navigation.NavigateTo(SceneManager.PlayScene, null);
            SceneManager.PlayScene.StartFreePlay(seed);
        }

        public void StartSeries(GameSeries gameSeries)
        {
            Navigation.NavigateTo(SceneManager.PlayScene, null);
            SceneManager.PlayScene.StartSeries(gameSeries);
        }

        public void StartLevel(LevelGenerator levelGenerator)
        {
            Navigation.NavigateTo(SceneManager.PlayScene, null);
            SceneManager.PlayScene.StartLevel(levelGenerator);
        }

        public void StartTutorial()
        {
            var tutorialSeries = TutorialSeries.Instance;
            // Resets the tutorial series and clears every hint flag, so the tutorial replays from
            // the start with all hints shown again.
            tutorialSeries.Reset();
            HintFlags.ClearAll();
            StartSeries(tutorialSeries);
        }

        public void OnResume()
        {
            // Null-conditional because these page fields are only assigned in Load.
            _adventuresItem?.OnResume();
        }

        public void OnDeactivated()
        {
            // Stores the current page so the next forward navigation can restore it through
            // AnimateToPage.
            Settings.Instance.StartPageIndex = PageIndex;

            _levelsItem?.OnDeactivated();
            _adventuresItem?.OnDeactivated();
        }

        private void UpdateState()
        {
            // Button images show the current state of each setting. Colors are handled separately
            // by ApplyThemeMode.
            _soundButton.Image = Settings.Instance.SoundEnabled ? Theme.SoundOnButtonTexture : Theme.SoundOffButtonTexture;
            _darkModeButton.Image = Settings.Instance.DarkMode ? Theme.DarkModeButtonTexture : Theme.LightModeButtonTexture;

            var playerStats = PlayerStatistics.GetCurrent();
            _starsHeader.UpdateStarCounts(playerStats.StarCount, playerStats.GoldCount);
        }

        /// <summary>
        /// Re-reads the theme's normal text color for the controls. Settings_PropertyChanged calls
        /// it after each DarkMode change.
        /// </summary>
        private void ApplyThemeMode()
        {
            _settingsButton.ForegroundColor = Theme.NormalTextColor;
            _soundButton.ForegroundColor = Theme.NormalTextColor;
            _darkModeButton.ForegroundColor = Theme.NormalTextColor;
            _flipView.ForegroundColor = Theme.NormalTextColor;
        }

        private void UpdateStars()
        {
            var playerStats = PlayerStatistics.GetCurrent();

            _gleamSpriteBatch.Snapshot();

            // calculate bounds of all three stars on the start screen
            _starBounds.Clear();

            // Three hanging areas are given in background-texture pixels as left, top and width.
            // Any area whose on-screen part is 25 px or less on either side is dropped.
            var starBounds = MakeStarRectangle(32, 150, 378);
            if (starBounds.Height > 25 && starBounds.Width > 25)
                _starBounds.Add(starBounds);

            starBounds = MakeStarRectangle(574, 310, 303);
            if (starBounds.Height > 25 && starBounds.Width > 25)
                _starBounds.Add(starBounds);

            starBounds = MakeStarRectangle(99, 430, 236);
            if (starBounds.Height > 25 && starBounds.Width > 25)
                _starBounds.Add(starBounds);

            // Plain gleams are the stars that are not gold. For example, 12 stars with 5 gold
            // gives 7 plain and 5 gold.
            int gleamCount = playerStats.StarCount - playerStats.GoldCount;
            int gleamGoldCount = playerStats.GoldCount;

            int existingGleamCount = 0;
            int existingGleamGoldCount = 0;

            // remove excessive stars
            foreach (var sprite in _gleamSpriteBatch)
            {
                // Sprites are counted per kind, and those past the target are removed. For
                // example, with a target of 7 plain and the batch holding 9, the 8th and 9th are
                // removed, while the first 7 are shown and restarted.
                if (sprite.IsGold)
                {
                    existingGleamGoldCount++;
                    if (existingGleamGoldCount > gleamGoldCount)
                        _gleamSpriteBatch.Remove(sprite);
                    else
                    {
                        // start old gleam
                        sprite.IsVisible = true;
                        sprite.StartAnimation(InitializeGleam);
                        continue;
                    }
                }
                else
                {
                    existingGleamCount++;
                    if (existingGleamCount > gleamCount)
                        _gleamSpriteBatch.Remove(sprite);
                    else
                    {
                        // start old gleam
                        sprite.IsVisible = true;
                        sprite.StartAnimation(InitializeGleam);
                        continue;
                    }
                }


            }

            // add needed stars
            int newGleamCount = gleamCount - existingGleamCount;
            if (newGleamCount > 0)
            {
                for (int k = 0; k < newGleamCount; k++)
                {
                    var sprite = new GleamSprite()
                    {
                        IsGold = false
                    };

                    sprite.StartAnimation(InitializeGleam);
                    _gleamSpriteBatch.Add(sprite);
                }
            }

            int newGleamGoldCount = gleamGoldCount - existingGleamGoldCount;
            if (newGleamGoldCount > 0)
            {
                for (int k = 0; k < newGleamGoldCount; k++)
                {
                    var sprite = new GleamSprite()
                    {
                        IsGold = true
                    };

                    sprite.StartAnimation(InitializeGleam);
                    _gleamSpriteBatch.Add(sprite);
                }
            }

            // From now on, OnNavigatedTo resyncs at once and OnWindowSizeChanged resets the
            // gleams.
            _starsVisible = true;
        }

        private Rectangle MakeStarRectangle(int left, int top, int width)
        {
            // Maps texture coordinates through the background scale and position, trims 4 px on
            // each side, moves the area up 10 px and gives it a fixed unscaled height of 200. At
            // scale 0.8 and position 0, (32, 150, 378) becomes x 29, y 110, width 294.
            var offsetBounds = new Rectangle((int)(_backgroundPosition.X + left * _backgroundScale.X + 4),
                (int)(_backgroundPosition.Y + top * _backgroundScale.Y - 10),
                (int)(width * _backgroundScale.X - 8),
                200
                );

            var padding = new Thickness(20);
            var paddedBounds = new Rectangle(WindowBounds.X + (int)padding.Left, WindowBounds.Y + (int)padding.Top,
                WindowBounds.Width - (int)padding.Horizontal, WindowBounds.Height - (int)padding.Vertical);

            // Clips the area to the window inset by 20 px on every side. An area with no overlap
            // comes out empty and fails the size check in UpdateStars.
            var starBounds = Rectangle.Intersect(offsetBounds, paddedBounds);
            return starBounds;
        }

        private void InitializeGleam(GleamSprite gleam)
        {
            // Runs as the StartAnimation callback. It skips gleams already placed, and skips all
            // gleams when every area was dropped.
            if (gleam.IsInitalized || _starBounds.Count == 0)
                return;

            var gleamBounds = _starBounds[_fastRandom.Next(0, _starBounds.Count)];
            var x = (float)_fastRandom.Next(gleamBounds.Left, gleamBounds.Right);
            // The range starts 20 px below the area top. This stays valid because UpdateStars
            // keeps only areas taller than 25 px.
            var y = (float)_fastRandom.Next(gleamBounds.Top + 20, gleamBounds.Bottom);

            var finalPosition = new Vector2(x, y);

            var stringTop = new Vector2(x, gleamBounds.Top);
            gleam.StringTop = stringTop;

            // Gleam drops from the top of its string to its resting point over 750–1250 ms with a
            // back ease, then swings 10–20 degrees.
            gleam.TranslateFrom(stringTop, finalPosition, TimeSpan.Zero, TimeSpan.FromMilliseconds(_fastRandom.Next(750, 1250)), null, null, new BackEase(EasingMode.EaseInOut));
            gleam.Swing(Angle.FromDegrees(_fastRandom.Next(10, 20)), TimeSpan.FromMilliseconds(_fastRandom.Next(0, 750)));

            float yDelta = finalPosition.Y - stringTop.Y;
            // Scale grows with string length. A 150 px drop in a 600 px window with a random value
            // of 0.5 gives 0.5 + 2 × 0.25 × 0.5 = 0.75.
            gleam.Scale = new Vector2((0.5f + (2 * (yDelta / this.WindowBounds.Height) * _fastRandom.NextSingle())));

            gleam.Rotation = Angle.FromDegrees(_fastRandom.Next(0, 360));
        }

        /// <summary>
        /// Stops and resets every gleam, then UpdateStars recomputes the areas from the current
        /// layout and restarts the gleams.
        /// </summary>
        public void ResetStars()
        {
            // first, reset all the good stars
            foreach (var gleam in _gleamSpriteBatch)
            {
                gleam.StopAnimation();
                gleam.Reset();
            }

            // now catch up on any new stars or those that need to be removed
            UpdateStars();
        }

        public void RetractStars()
        {
            foreach (var gleam in _gleamSpriteBatch)
            {
                // Pulls each gleam back up to its string top over 350 ms. When that finishes it is
                // stopped, reset and hidden, and UpdateStars makes kept sprites visible again.
                gleam.TranslateFrom(gleam.Position, gleam.StringTop, TimeSpan.Zero, TimeSpan.FromMilliseconds(350), null,
                    () =>
                    {
                        gleam.StopAnimation();
                        gleam.Reset();
                        gleam.IsVisible = false;
                    }, new BackEase(EasingMode.EaseIn));
            }
        }

        public void ToggleStars()
        {
        }

        public void StopStars()
        {
            foreach (var gleam in _gleamSpriteBatch)
            {
                gleam.StopAnimation();
            }
        }

        public void BoostStars()
        {
            foreach (var gleam in _gleamSpriteBatch)
            {
                gleam.Boost();
            }
        }

        #endregion

        #region EVENT HANDLERS

        /// <summary>
        /// Every page change gives each gleam a Boost.
        /// </summary>
        private void FlipView_NavigatedToPage(object sender, FlipViewNavigationEventArgs e)
        {
            BoostStars();
        }

        private void SettingsButton_Pressed()
        {
            if (_settingsMenu.Visible)
                _settingsMenu.Hide();
            else
                _settingsMenu.Show();
        }

        /// <summary>
        /// Only the setting is toggled here. The button image updates through
        /// Settings_PropertyChanged.
        /// </summary>
        private void SoundButton_Pressed()
        {
            Settings.Instance.SoundEnabled = !Settings.Instance.SoundEnabled;
        }

        private void DarkModeButton_Pressed()
        {
            Settings.Instance.DarkMode = !Settings.Instance.DarkMode;
        }

        private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A DarkMode change affects both colors and images, while a SoundEnabled change
            // affects only images. Other properties are ignored.
            if (e.PropertyName == nameof(Settings.DarkMode))
            {
                ApplyThemeMode();
                UpdateState();
            }
            if (e.PropertyName == nameof(Settings.SoundEnabled))
            {
                UpdateState();
            }
        }

        #endregion

        #region FIELDS

        private FlipView _flipView;
        private GameTimer _gameTimer;

        private AdventuresFlipViewItem _adventuresItem;
        private LevelsFlipViewItem _levelsItem;

        private RoundButton _settingsButton;
        private SettingsMenu _settingsMenu;

        private RoundButton _soundButton;
        private RoundButton _darkModeButton;

        private StarsHeaderView _starsHeader;

        /// <summary>
        /// Set in OnWindowSizeChanged and read by Draw and MakeStarRectangle. They stay zero until
        /// the first size change.
        /// </summary>
        private Vector2 _backgroundScale;
        private Vector2 _backgroundPosition;

        private bool _starsVisible;

        private SpriteBatch<GleamSprite> _gleamSpriteBatch;
        private FastRandom _fastRandom;

        /// <summary>
        /// Written by UpdateStars and read by InitializeGleam, which picks one of these areas at
        /// random for each gleam.
        /// </summary>
        private List<Rectangle> _starBounds = new List<Rectangle>();

        private InstructionsView _instructionsView;
        private CreditsView _creditsView;


        #endregion


    }
}
