/*
 * Runs the game's start screen: a paged flip view (title, main, levels, free play) drawn over a
 * cover-scaled background, whose parallax layer and hanging star gleams shift as the pages scroll,
 * plus sound, dark-mode and coin controls and several popup views. Load builds the controls and
 * subscribes to settings, journey and page events, and Unload removes those subscriptions.
 * Navigating forward restores the saved page and starts the stars. Navigating back drains queued
 * coin rewards into fly-to-coin animations, then refreshes the stars and button state. One
 * GameTimer, advanced in Update, schedules page animations, the star start, coin sprites and coin
 * sounds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public class JourneyStartScene : Scene
    {
        /// <summary>
        /// Page positions inside the flip view. The title and store pages are never restored as a
        /// start page, and the levels page decides the default source of unlabelled coin rewards.
        /// </summary>
        const int TitleFlipViewIndex = 0;
        public const int LevelsFlipViewIndex = 2;
        const int StoreFlipViewIndex = 4;

        FlipView _flipView;
        MainFlipViewItem _mainFlipViewItem;
        LevelsFlipViewItem _levelsFlipViewItem;
        GameTimer _gameTimer;
        RoundButton _soundButton;
        RoundButton _darkModeButton;
        CoinView _coinView;
        Vector2 _backgroundScale;
        Vector2 _backgroundPosition;

        /// <summary>
        /// Horizontal pixels the parallax layer and gleams move per unit of flip-view scroll
        /// position. It also serves as the allowance in MakeStarRectangle and as the sprite cap in
        /// DoCollectCoinRewardAnimationAsync.
        /// </summary>
        const int ParallaxFactor = 100;

        /// <summary>
        /// Sum of the widths in _starBounds. InitializeGleam samples across this width, so it must
        /// be rebuilt together with the list in UpdateStars.
        /// </summary>
        int _totalStarBoundsWidth;
        /// <summary>
        /// Becomes true after the first UpdateStars. Until then, a forward navigation starts the
        /// stars after a delay and a window resize does not rebuild them.
        /// </summary>
        bool _starsVisible;
        SpriteBatch<GleamSprite> _gleamSpriteBatch;
        Random _random;
        FastRandom _fastRandom;

        InstructionsView _instructionsView;
        DeveloperView _developerView;
        StatisticsView _statisticsView;
        EventView _eventView;
        SpriteBatchControl<RewardSprite> _rewardSpriteBatch;
        CardParticleEmitter _particleEmitter;
        List<Rectangle> _starBounds = new List<Rectangle>();

        ThemeManager Theme => ThemeManager.Instance;

        public JourneyStartScene(GameBase game) : base(game)
        {
        }

        /// <summary>
        /// Falls back to the title page while the flip view has not been created yet.
        /// </summary>
        public int PageIndex => _flipView?.SelectedPageIndex ?? TitleFlipViewIndex;

        public CoinView CoinView => _coinView;

        /// <summary>
        /// Aims 16 pixels to the right of the coin view's anchor. The point is converted from scene
        /// space to screen space and then into the coordinate space of relativeTo, so sprites
        /// hosted by that control fly onto the coin counter.
        /// </summary>
        public Vector2 GetCoinFlyToPosition(Control relativeTo)
        {
            if (relativeTo == null)
            {
                throw new ArgumentNullException(nameof(relativeTo));
            }

            Vector2 coinViewPosition = new Vector2(_coinView.Position.X + 16, _coinView.Position.Y);
            Vector2 screenCoin = ProjectToViewport(coinViewPosition);
            return relativeTo.UnprojectFromScreen(screenCoin);
        }

        public override void Load()
        {
            base.Load();

            _random = new Random();
            _fastRandom = new FastRandom();

            // Tapping the coin counter opens the store scene.
            _coinView = new CoinView(true) { Origin = Origin.MiddleLeft, TappedAction = CoinView_Tapped };
            AddChild(_coinView);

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

            // Page order follows the child order here: title 0, main 1, levels 2, free play 3,
            // which matches the index constants above.
            _flipView.AddChild(new TitleFlipViewItem());

            _mainFlipViewItem = new MainFlipViewItem();
            _flipView.AddChild(_mainFlipViewItem);

            _levelsFlipViewItem = new LevelsFlipViewItem();
            _flipView.AddChild(_levelsFlipViewItem);

            _flipView.AddChild(new FreePlayFlipViewItem());

            // HitTestScale enlarges the touch target beyond the 40-pixel button drawn.
            _soundButton = new RoundButton {
                Origin = Origin.Center,
                TappedAction = SoundButton_Pressed,
                HitTestScale = 1.68f
            };
            AddChild(_soundButton);
            _darkModeButton = new RoundButton {
                Origin = Origin.Center,
                TappedAction = DarkModeButton_Pressed,
                HitTestScale = 1.68f
            };
            AddChild(_darkModeButton);

            _instructionsView = new InstructionsView {
                Origin = Origin.Center,
                Visible = false
            };
            AddChild(_instructionsView);

            _statisticsView = new StatisticsView {
                Origin = Origin.Center,
                Visible = false
            };
            AddChild(_statisticsView);
            _eventView = new EventView {
                Origin = Origin.Center,
                Visible = false
            };
            AddChild(_eventView);
            _developerView = new DeveloperView {
                Origin = Origin.Center,
                Visible = false
            };
            AddChild(_developerView);

            // Reward sprites and the particle emitter are added after every popup view, so coin
            // flights and sparkles are added on top of them in child order.
            _rewardSpriteBatch = new SpriteBatchControl<RewardSprite>();
            AddChild(_rewardSpriteBatch);
            _particleEmitter = new CardParticleEmitter(500);
            AddChild(_particleEmitter);

            _gameTimer = new GameTimer();

            // These three subscriptions are undone in Unload. Adding another one here needs a
            // matching removal there.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
            _flipView.NavigatedToPage += FlipView_NavigatedToPage;
            Journey.Main.SettingsChanged += Journey_SettingsChanged;

            // Sets the button colours and images once at load. Later changes come through
            // Settings_PropertyChanged.
            ApplyThemeMode();
            UpdateState();
        }

        public override void Unload()
        {
            _flipView.NavigatedToPage -= FlipView_NavigatedToPage;
            Settings.Instance.PropertyChanged -= Settings_PropertyChanged;
            Journey.Main.SettingsChanged -= Journey_SettingsChanged;
            base.Unload();
        }

        public override void Measure()
        {
            base.Measure();

            // The reward sprite layer covers the whole scene, so coin sprites can fly from the
            // centre to the coin counter anywhere on screen.
            _rewardSpriteBatch.Size = Size;

            Size buttonSize = new Size(40);
            _soundButton.Size = buttonSize;
            _darkModeButton.Size = buttonSize;
            _coinView.Size = new Size(160, 40);
            // Only the width of the instructions view is fixed; its current height is kept.
            _instructionsView.Size = new Size(320, _instructionsView.Size.Height);
            _statisticsView.Size = new Size(300, 400);
            _eventView.Size = new Size(300, 400);
            _developerView.Size = new Size(300, 400);
        }

        public override void Arrange()
        {
            base.Arrange();

            Vector2 renderCenter = RenderBounds.Center.ToVector2();
            Vector2 windowCenter = WindowBounds.Center.ToVector2();
            // In landscape the instructions view sits a quarter of the way down the screen, in
            // portrait a third, horizontally centred in both.
            if (LayoutMetrics.Current.IsLandscape)
            {
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 4);
            }
            else
            {
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 3);
            }

            _statisticsView.Position = renderCenter - new Vector2(0, 10);
            _eventView.Position = windowCenter;
            _developerView.Position = renderCenter - new Vector2(0, 10);
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);

            // Cover scaling takes the larger of the two axis ratios, so the background fills the
            // window and is cropped on one axis. For example, a 1000x800 window over a 500x500
            // texture gives ratios 2 and 1.6, so the scale is 2, the drawn size is 1000x1000, and
            // the top is offset by -(1000-800)/2 = -100 to centre the crop.
            Vector2 scale = new Vector2((float)WindowBounds.Width / Theme.StartBackgroundTexture.Width, (float)WindowBounds.Height / Theme.StartBackgroundTexture.Height);
            _backgroundScale = new Vector2(Math.Max(scale.X, scale.Y));
            Vector2 backgroundSize = new Vector2(Theme.StartBackgroundTexture.Width * _backgroundScale.X, Theme.StartBackgroundTexture.Height * _backgroundScale.Y);
            _backgroundPosition = new Vector2(WindowBounds.Left - (backgroundSize.X - WindowBounds.Width) / 2, WindowBounds.Top - (backgroundSize.Y - WindowBounds.Height) / 2);

            const float margin1 = 25;
            // Horizontal margins add 15 pixels to the safe-area inset on each side, so the buttons
            // and coin view clear any notch.
            Thickness margin2 = new Thickness(
                SafeAreaBounds.Left - WindowBounds.Left + 15,
                2,
                WindowBounds.Right - SafeAreaBounds.Right + 15,
                0);
            // Centres the row of buttons vertically. With the 40-pixel buttons that Measure sets,
            // this lands 2 + 20 + 10 = 32 pixels below the safe-area top.
            float top = SafeAreaBounds.Top + margin2.Top + _soundButton.Size.Height / 2 + 10;
            _soundButton.Position = new Vector2(windowBounds.Right - margin2.Right - _soundButton.Size.Width / 2, top);
            // The dark-mode button sits to the left of the sound button, separated by one button
            // width plus 25 pixels.
            _darkModeButton.Position = new Vector2(_soundButton.Position.X - _darkModeButton.Size.Width - margin1, top);
            _coinView.Position = new Vector2(windowBounds.Left + margin2.Left, top);

            // The flip view starts 52 pixels below the safe-area top, leaving room for the button
            // row.
            int flipViewTop = SafeAreaBounds.Top + 52;
            int bottomMargin = SafeAreaBounds.Bottom - WindowBounds.Bottom;
            // The bottom margin is at least 10 pixels.
            if (bottomMargin < 10)
            {
                bottomMargin = 10;
            }

            _flipView.Position = new Vector2(RenderBounds.Center.X, flipViewTop);
            _flipView.Size = new Size(WindowBounds.Width, SafeAreaBounds.Bottom - flipViewTop - bottomMargin);
            _flipView.InvalidateLayout();

            // Star hotspots depend on the background position and scale just computed, so stars
            // that are already shown are rebuilt for the new size.
            if (_starsVisible)
            {
                ResetStars();
            }
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Any navigation mode other than Forward is treated as a return to this scene.
            if (e.NavigationMode == NavigationMode.Forward)
            {
                OnNavigatedForwardTo();
            }
            else
            {
                OnNavigatedBackTo();
            }
            _flipView.NotifyNavigatedTo();
        }

        void OnNavigatedForwardTo()
        {
            _mainFlipViewItem.ScrollToSelectedSection();
            _mainFlipViewItem.UpdateChallengeButtons();
            ApplyThemeMode();

            // Restores the last saved page. An index that is out of range, or that points to the
            // title or store page, falls back to page 1, the main page. The scroll is instant
            // because the duration is zero.
            int ndx = Settings.Instance.StartPageIndex;
            if (ndx < 0 || ndx >= _flipView.PageCount || ndx == TitleFlipViewIndex || ndx == StoreFlipViewIndex)
            {
                ndx = 1;
            }
            _flipView.ScrollToPage(ndx, TimeSpan.Zero);

            // On the first visit the stars start 500 ms later through the game timer. Later visits
            // refresh them straight away.
            if (_starsVisible)
            {
                UpdateStars();
            }
            else
            {
                _gameTimer.DelayMilliseconds(500, UpdateStars);
            }

            UpdateState();

            // A player whose furthest level index is 1 or less goes straight into the journey's
            // play scene; anyone else hears the intro music.
            if (Journey.Main.FurthestLevelIndex <= 1)
            {
                StartJourney();
            }
            else
            {
                SoundPlayerQueue.Default.Play(ThemeManager.Instance.IntroMusic, loop: false);
            }
        }

        /// <summary>
        /// Runs as async void from OnNavigatedTo, so its awaited steps finish after navigation has
        /// returned.
        /// </summary>
        async void OnNavigatedBackTo()
        {
            BoostStars();
            // Lets the game timer advance before rewards are applied, so the remaining steps run
            // from a later timer update rather than inside the navigation call.
            await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(1));
            await ApplyQueuedRewards();
            _mainFlipViewItem.UpdateChallengeButtons();
            // Star and button state are refreshed only after the coin animations and the section
            // scroll have finished.
            await _mainFlipViewItem.ScrollToFurthestSectionAsync();
            UpdateStars();
            UpdateState();
            _mainFlipViewItem.UpdateTutorialState();
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            _flipView.NotifyNavigatedFrom();
        }

        /// <summary>
        /// Empty override: this scene takes no action of its own on a back press.
        /// </summary>
        protected override void OnBackPressed()
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The game timer must be advanced every frame. Every delayed action in this class
            // (page scrolls, star start, coin sprites and sounds) runs from this call.
            _gameTimer.Update(gameTime);
            _gleamSpriteBatch.Update(gameTime);
            // Reward sprites that are no longer visible are removed from the batch.
            foreach (var spr in _rewardSpriteBatch)
            {
                if (!spr.IsVisible)
                {
                    _rewardSpriteBatch.Remove(spr);
                }
                else if (spr.IsAnimating)
                {
                    // Compares a random unsigned value against 30% of its range, so each animating
                    // coin sprite emits a gold sparkle on roughly 30% of frames. The sparkle is
                    // offset by up to 5 pixels on each axis.
                    if (_fastRandom.Next() <= (uint)(uint.MaxValue * 0.3))
                    {
                        _particleEmitter.EmitSparkle(spr.Position + new Vector2(_fastRandom.Next(-5, 5 + 1), _fastRandom.Next(-5, 5 + 1)), Theme.GoldStarColor);
                    }
                }
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            Color color = Theme.BackgroundTint;

            Vector2 position = _backgroundPosition;
            Vector2 scale = _backgroundScale;
            // Scrolling one page moves the parallax layer and the gleams 100 pixels left. The base
            // background layer stays still.
            Vector2 parallax = new Vector2(_flipView.ScrollPosition * -ParallaxFactor, 0);
            context.DrawTexture(Theme.StartBackgroundTexture, position, color, Angle.Zero, Origin.TopLeft, scale);
            // Each visible gleam gets the current parallax as its translation, and its string is
            // drawn as a faint white line from its string top, before the batch draws the sprites.
            foreach (GleamSprite spr in _gleamSpriteBatch)
            {
                if (spr.IsVisible)
                {
                    spr.Translation = parallax;
                    context.DrawLine(spr.StringTop + parallax, spr.StringAngle, spr.StringLength, Color.White * 0.25f, 1);
                }
            }
            _gleamSpriteBatch.Draw(context, gameTime);
            // The parallax texture is drawn last, over the gleams, at the same scale and offset by
            // the same parallax as them.
            context.DrawTexture(Theme.StartParallaxTexture, position + parallax, color, Angle.Zero, Origin.TopLeft, scale);
        }

        public void AnimateToPage(int pageIndex, TimeSpan delay, TimeSpan duration)
        {
            // Page indices outside the flip view's range are ignored.
            if (pageIndex < 0 || pageIndex >= _flipView.PageCount)
            {
                return;
            }
            // The scroll happens later, from the shared game timer.
            _gameTimer.Delay(delay, () => {
                _flipView.ScrollToPage(pageIndex, duration);
            });
        }

        public void StopAnimationToPage()
        {
            // Clears the scene's one game timer, which also holds the delayed star start and the
            // coin-reward sprite and sound actions scheduled elsewhere in this class.
            _gameTimer.Clear();
        }

        public void AttractFlipView()
        {
            _flipView.Attract();
        }

        public async Task ShowInstructions(
            string text,
            Vector2 translation = default(Vector2),
            VoiceOverKey voiceOverKey = VoiceOverKey.None,
            bool lightDismiss = false,
            string buttonText = null,
            bool? blurBackground = null,
            TimeSpan closeAfter = default(TimeSpan),
            bool isTriviaStyle = false)
        {
            // The voice-over starts before the view opens. A view that is already open is hidden
            // first, so the new text replaces it.
            if (voiceOverKey != VoiceOverKey.None)
            {
                Theme.VoiceOverManager.Play(voiceOverKey);
            }

            if (_instructionsView.Visible)
            {
                _instructionsView.Hide();
            }
            // Awaiting this returns only when the instructions view's ShowAsync completes.
            // ApplyQueuedRewards relies on that to wait for the player to press the collect
            // button.
            await _instructionsView.ShowAsync(text, translation, lightDismiss, buttonText, blurBackground, closeAfter, isTriviaStyle);
        }

        public void HideInstructions()
        {
            _instructionsView.Hide();
        }

        public bool IsInstructionsVisible => _instructionsView.Visible;

        public void ShowAboutView()
        {
            // Popover scenes are created fresh each time and marked as not cached.
            var scene = new AboutScene(Game);
            scene.IsCached = false;
            Navigation.NavigateTo(scene, new PopoverSceneTransition());
        }

        public void ShowCommunityView()
        {
            var scene = new CommunityScene(Game);
            scene.IsCached = false;
            Navigation.NavigateTo(scene, new PopoverSceneTransition());
        }

        public void ShowStatisticsView()
        {
            _statisticsView.Show();
        }

        public async Task ShowEventView()
        {
            // The team event opens only when the furthest level index is above 50. Once the view
            // closes, any queued rewards are applied. Otherwise a dismissable message shows the
            // required level.
            if (Journey.Main.FurthestLevelIndex > 50)
            {
                await _eventView.ShowAsync();
                ApplyQueuedRewards();
            }
            else
            {
                ShowInstructions(LocalizableString.Formattable(FormattableStringFactory.Create("COMPLETE LEVEL {0} TO PLAY IN THE TEAM EVENT!", 50)), lightDismiss: true);
            }
        }

        public void ShowSettingsView()
        {
            var scene = new SettingsScene(Game);
            scene.IsCached = false;
            Navigation.NavigateTo(scene, new PopoverSceneTransition());
        }

        public void ShowDeveloperView()
        {
            _developerView.Show();
        }

        public void StartFreePlay(int seed)
        {
            // Each Start method navigates to the shared play scene with a fade and then starts the
            // requested mode on it.
            Navigation.NavigateTo(SceneManager.PlayScene, new FadeSceneTransition());
            SceneManager.PlayScene.StartFreePlay(seed);
        }

        public void StartSeries(GameSeries gameSeries)
        {
            Navigation.NavigateTo(SceneManager.PlayScene, new FadeSceneTransition());
            SceneManager.PlayScene.StartSeries(gameSeries);
        }

        public void StartLevel(LevelGenerator levelGenerator)
        {
            Navigation.NavigateTo(SceneManager.PlayScene, new FadeSceneTransition());
            SceneManager.PlayScene.StartLevel(levelGenerator);
        }

        public void StartJourney()
        {
            Navigation.NavigateTo(SceneManager.PlayScene, new FadeSceneTransition());
            SceneManager.PlayScene.StartJourney();
        }

        /// <summary>
        /// Accepts only a URI that has the play-launch base URI as a prefix and whose path starts
        /// with the base path. The remaining path must parse into game parameters and a seed;
        /// anything else returns false.
        /// </summary>
        public bool StartFreePlay(Uri url)
        {
            if (null == url)
            {
                return false;
            }
            Uri baseUri = GameMain.PlayLaunchUriBase;
            if (!baseUri.IsPrefixOf(url, true))
            {
                return false;
            }

            string query = url.AbsolutePath;
            if (!query.StartsWith(baseUri.AbsolutePath))
            {
                return false;
            }

            if (!CardGameParameters.TryParse(query.Substring(baseUri.AbsolutePath.Length), out CardGameParameters gameParameters, out int gameSeed))
            {
                return false;
            }

            // port to main thread
            Game.SynchronizationContext?.Post(delegate(object state)
            {
                // Inside the posted callback, any scene above this one is popped first, so the
                // play scene opens from a known navigation state. If the game has no
                // synchronization context, nothing is posted.
                if (Navigation.CanNavigateBack)
                {
                    Navigation.NavigateBack();
                }

                Navigation.NavigateTo(SceneManager.PlayScene, new FadeSceneTransition());
                SceneManager.PlayScene.StartFreePlay(gameParameters, gameSeed);
            }, null);

            return true;
        }

        public void ApplyQueuedRewardsIfFocused()
        {
            // Rewards are applied only when this scene has focus and no modal control is open, so
            // reward popups do not stack over another dialog.
            if (HasFocus && ModalControl == null)
            {
                ApplyQueuedRewards();
            }
        }

        async Task ApplyQueuedRewards()
        {
            Trace.Write(0u, nameof(ApplyQueuedRewards));
            Journey journey = Journey.Main;

            RewardSource defaultRewardSource;
            // Coin rewards with no source count as level rewards while the levels page is
            // selected. On any other page they stay unspecified and go to the main page's
            // animation.
            if (_flipView.SelectedPageIndex == LevelsFlipViewIndex)
            {
                defaultRewardSource = RewardSource.Levels;
            }
            else
            {
                defaultRewardSource = RewardSource.Unspecified;
            }

            int totalCoins = 0;
            var coinRewards = new Dictionary<RewardSource, Reward>();
            // Drains the whole queue. Coin rewards are merged per source by adding their counts
            // and keeping the newer text when it is not null. For example, two Gift rewards of 10
            // and 5 become one Gift reward of 15. Non-coin rewards are dequeued with no further
            // handling here.
            while (journey.HasQueuedRewards)
            {
                Reward reward = journey.DequeueReward();
                if (reward.IsCoins)
                {
                    if (coinRewards.TryGetValue(reward.Source, out Reward existingReward))
                    {
                        coinRewards[reward.Source] = Reward.CreateCoinReward(existingReward.Count + reward.Count, reward.Text ?? existingReward.Text, reward.Source);
                    }
                    else
                    {
                        coinRewards.Add(reward.Source, reward);
                    }

                    totalCoins += reward.Count;
                }
            }

            // Nothing is animated when the queue held no coins. Otherwise the coin view receives
            // the total up front, and EndAnimatedCount closes the count after every source's
            // animation has been awaited.
            if (totalCoins > 0)
            {
                _coinView.BeginAnimatedCount(totalCoins);
                foreach (Reward reward in coinRewards.Values)
                {
                    RewardSource rewardSource;
                    if (reward.Source == RewardSource.Unspecified)
                    {
                        rewardSource = defaultRewardSource;
                    }
                    else
                    {
                        rewardSource = reward.Source;
                    }

                    // Invitation, referral and gift rewards each show a message with a collect
                    // button and wait for it to close before playing the coin flight. Their texts
                    // use singular or plural by count.
                    if (rewardSource == RewardSource.Invitation)
                    {
                        string instructionsText = LocalizableString.FormatPlural("THANKS FOR PLAYING MATCH SOLITAIRE! HERE'S {0} COIN FOR USING YOUR FRIEND'S INVITATION LINK!",
                            "THANKS FOR PLAYING MATCH SOLITAIRE! HERE'S {0} COINS FOR USING YOUR FRIEND'S INVITATION LINK!", reward.Count);
                        string buttonText = LocalizableString.Localize("COLLECT");
                        await ShowInstructions(instructionsText, buttonText: buttonText);

                        await DoCollectCoinRewardAnimationAsync(reward);
                    }
                    else if (rewardSource == RewardSource.Referral)
                    {
                        string instructionsText = LocalizableString.FormatPlural("THANKS FOR INVITING YOUR FRIEND! HERE'S {0} COIN!",
                            "THANKS FOR INVITING YOUR FRIEND! HERE'S {0} COINS!", reward.Count);
                        string buttonText = LocalizableString.Localize("COLLECT");
                        await ShowInstructions(instructionsText, buttonText: buttonText);

                        await DoCollectCoinRewardAnimationAsync(reward);
                    }
                    else if (rewardSource == RewardSource.Gift)
                    {
                        string instructionsText = LocalizableString.FormatPlural("HERE'S {0} COIN FROM YOUR FRIEND!",
                            "HERE'S {0} COINS FROM YOUR FRIEND!", reward.Count);
                        string buttonText = LocalizableString.Localize("COLLECT");
                        await ShowInstructions(instructionsText, buttonText: buttonText);

                        await DoCollectCoinRewardAnimationAsync(reward);
                    }
                    else if (rewardSource == RewardSource.Levels)
                    {
                        // Level rewards and all other sources use the animation of their flip-view
                        // page. The scene waits only when that animation returns a non-zero
                        // duration.
                        TimeSpan delay = _levelsFlipViewItem.DoCollectCoinRewardAnimation(reward);
                        if (delay != TimeSpan.Zero)
                        {
                            await _gameTimer.DelayAsync(delay);
                        }
                    }
                    else
                    {
                        TimeSpan delay = _mainFlipViewItem.DoCollectCoinRewardAnimation(reward);
                        if (delay != TimeSpan.Zero)
                        {
                            await _gameTimer.DelayAsync(delay);
                        }
                    }
                }

                _coinView.EndAnimatedCount();
            }
        }

        async Task DoCollectCoinRewardAnimationAsync(Reward reward)
        {
            // Every delay below is scaled by 0.8, so the coin flight plays faster.
            float speedMultiplier = 0.8f;

            Vector2 inviteLocation = RenderBounds.Center.ToVector2();

            Rectangle sparkleRect = new Rectangle(-10, -10, 20, 20);
            _particleEmitter.TriggerSparkleEffect(sparkleRect, Color.White);

            Vector2 flyToPosition = GetCoinFlyToPosition(_rewardSpriteBatch);
            // Flies one sprite per coin, minus one, capped at 100 sprites. When capped, each
            // sprite stands for reward.Count/100 coins. For example, 250 coins gives 100 sprites
            // with a multiplier of 2.5.
            int count = reward.Count - 1;
            double multiplier = 1;

            if (count > ParallaxFactor)
            {
                multiplier = reward.Count / 100.0;
                count = ParallaxFactor;
            }

            const int coinSpacing = 150;
            double prevDisplayValue = 0;
            // Sprite i appears at 120*i ms and its collect sound plays at 800 + 120*i ms. Sprites
            // are queued from the last index down to 0.
            for (int i = count - 1; i >= 0; i--)
            {
                var randomiserSprite = new RewardSprite(reward);
                randomiserSprite.Position = new Vector2(inviteLocation.X + _fastRandom.Next(-40, 40 + 1), inviteLocation.Y - 20 - _fastRandom.Next(0, 20 + 1));
                randomiserSprite.Origin = Origin.Center;
                randomiserSprite.Scale = new Vector2(0.5f);

                _gameTimer.Delay(
                    duration: TimeSpan.FromMilliseconds(coinSpacing * i * speedMultiplier),
                    action: () => {
                        _rewardSpriteBatch.Add(randomiserSprite);
                        randomiserSprite.FlyTo(flyToPosition, speedMultiplier);
                    });

                TimeSpan delay = TimeSpan.FromMilliseconds((1000 + coinSpacing * i) * speedMultiplier);
                _gameTimer.Delay(
                    duration: delay,
                    action: () => {
                        SoundService.Instance.Play(Theme.CollectCoinSound);
                    });

                // Splits fractional multipliers into whole increments whose running total stays
                // exact. With a multiplier of 2.5 the increments alternate 2, 3, 2, 3..., so 100
                // sprites add 250.
                int increment = (int)(prevDisplayValue + multiplier) - (int)prevDisplayValue;
                prevDisplayValue += multiplier;

                // Each increment is queued to show on the coin view at the same moment as its
                // sprite's collect sound.
                this.CoinView.EnqueueDisplayIncrement(increment, delay);
            }

            // Waits until the last sound has played. With 100 sprites that is (1000 + 150*100)*0.8
            // = 12800 ms.
            TimeSpan finalDelay = TimeSpan.FromMilliseconds((1000 + coinSpacing * count) * speedMultiplier);
            await _gameTimer.DelayAsync(finalDelay);
        }

        /// <summary>
        /// Refreshes state, livens the stars, lets the main page resume, and applies any rewards
        /// queued while the game was away, provided the scene is focused.
        /// </summary>
        public void OnResume()
        {
            UpdateState();

            BoostStars();

            _mainFlipViewItem.OnResume();

            ApplyQueuedRewardsIfFocused();
        }

        public void OnDeactivated()
        {
            // Saves the current page as the start page unless it is the title or store page,
            // matching the filter used when the page is restored.
            if (PageIndex != TitleFlipViewIndex && PageIndex != StoreFlipViewIndex)
            {
                Settings.Instance.StartPageIndex = PageIndex;
            }

            int selectedSectionIndex = _mainFlipViewItem.GetSelectedSectionIndex();
            Settings.Instance.SelectedSectionIndex = selectedSectionIndex;
        }

        void UpdateState()
        {
            _soundButton.Image = Settings.Instance.SoundEnabled ? Theme.SoundOnButtonTexture : Theme.SoundOffButtonTexture;

            _darkModeButton.Image = Settings.Instance.DarkMode ? Theme.DarkModeButtonTexture : Theme.LightModeButtonTexture;

            Journey journey = Journey.Main;
            // The coin view's display queue is synced only while no rewards are queued, leaving
            // pending coins to the animation ApplyQueuedRewards runs.
            this.CoinView.SetCount(journey.CoinCount);
            if (!journey.HasQueuedRewards)
            {
                this.CoinView.SyncDisplayQueue();
            }
        }

        private void ApplyThemeMode()
        {
            _soundButton.ForegroundColor = Theme.AccentColor2;
            _darkModeButton.ForegroundColor = Theme.AccentColor2;
            _flipView.ForegroundColor = Theme.NormalTextColor;
        }

        void UpdateStars()
        {
            // Rebuilds the star hotspots and then the gleam set, matching counts from player
            // statistics.
            PlayerStatistics stats = PlayerStatistics.GetCurrent();
            _starBounds.Clear();
            _totalStarBoundsWidth = 0;
            // The three hotspots are given in background-texture pixels. Each is kept only if,
            // after clipping to the window, it is wider and taller than 25 pixels.
            Rectangle rect = MakeStarRectangle(115, 220, 375, 200);
            if (rect.Height > 25 && rect.Width > 25)
            {
                _starBounds.Add(rect);
                _totalStarBoundsWidth += rect.Width;
            }
            rect = MakeStarRectangle(594, 310, 303, 200);
            if (rect.Height > 25 && rect.Width > 25)
            {
                _starBounds.Add(rect);
                _totalStarBoundsWidth += rect.Width;
            }
            rect = MakeStarRectangle(144, 500, 232, 135);
            if (rect.Height > 25 && rect.Width > 25)
            {
                _starBounds.Add(rect);
                _totalStarBoundsWidth += rect.Width;
            }
            _gleamSpriteBatch.Snapshot();

            // Ordinary stars are StarCount minus GoldCount, because gold stars are counted among
            // all stars.
            int goodStars = stats.StarCount - stats.GoldCount;
            int goldStars = stats.GoldCount;

            int visibleGoodStarCount = 0;
            int visibleGoldStarCount = 0;
            // Keeps the first N gold and the first M ordinary gleams, restarting their animation,
            // and removes any extras. For example, with 7 stars of which 2 are gold, a batch
            // holding 3 gold and 1 ordinary gleam loses its third gold gleam, and the loop below
            // adds 4 ordinary ones.
            foreach (GleamSprite gleam in _gleamSpriteBatch)
            {
                if (gleam.IsGold)
                {
                    visibleGoldStarCount++;
                    if (visibleGoldStarCount > goldStars)
                    {
                        _gleamSpriteBatch.Remove(gleam);
                    }
                    else
                    {
                        gleam.IsVisible = true;
                        gleam.StartAnimation(InitializeGleam);
                    }
                }
                else
                {
                    visibleGoodStarCount++;
                    if (visibleGoodStarCount > goodStars)
                    {
                        _gleamSpriteBatch.Remove(gleam);
                    }
                    else
                    {
                        gleam.IsVisible = true;
                        gleam.StartAnimation(InitializeGleam);
                    }
                }
            }

            int missingGoodStars = goodStars - visibleGoodStarCount;
            if (missingGoodStars > 0)
            {
                for (int i = 0; i < missingGoodStars; i++)
                {
                    var gleam = new GleamSprite { IsGold = false };
                    gleam.StartAnimation(InitializeGleam);
                    _gleamSpriteBatch.Add(gleam);
                }
            }
            int missingGoldStars = goldStars - visibleGoldStarCount;
            if (missingGoldStars > 0)
            {
                for (int i = 0; i < missingGoldStars; i++)
                {
                    var gleam = new GleamSprite { IsGold = true };
                    gleam.StartAnimation(InitializeGleam);
                    _gleamSpriteBatch.Add(gleam);
                }
            }

            _starsVisible = true;
        }

        Rectangle MakeStarRectangle(int left, int top, int width, int height)
        {
            // Maps texture coordinates to screen coordinates using the background's scale and
            // position, moved up 8 pixels.
            Rectangle screenBounds = new Rectangle((int)(_backgroundPosition.X + left * _backgroundScale.X), (int)(_backgroundPosition.Y + top * _backgroundScale.Y) - 8, (int)(width * _backgroundScale.X), (int)(height * _backgroundScale.Y));

            Thickness border = new Thickness(10);
            int parallaxFactor = ParallaxFactor;
            // Clips to the window inset by 10 pixels, with a horizontal allowance derived from
            // ParallaxFactor and the page count. With four pages the left edge moves in by 100/3 =
            // 33 pixels and the width grows by 100 - 200/3 = 34 pixels.
            Rectangle allowedBounds = new Rectangle(WindowBounds.X + (int)border.Left + parallaxFactor / (_flipView.PageCount - 1),
                WindowBounds.Y + (int)border.Top, WindowBounds.Width - (int)border.Horizontal + parallaxFactor - 200 / (_flipView.PageCount - 1),
                WindowBounds.Height - (int)border.Vertical);

            return Rectangle.Intersect(screenBounds, allowedBounds);
        }

        void InitializeGleam(GleamSprite gleam)
        {
            // Only gleams not yet initialized are placed. When there are no hotspots, the gleam is
            // left unchanged.
            if (!gleam.IsInitalized)
            {
                if (_starBounds.Count > 0)
                {
                    // Chooses a hotspot weighted by its width. A sample over the total width is
                    // reduced by each rectangle's width until it fits, and the leftover is the x
                    // offset inside that hotspot. For example, widths 300, 200 and 100 with a
                    // sample of 450 select the second hotspot at offset 150.
                    int sampleX = _random.Next(0, _totalStarBoundsWidth);
                    Rectangle b = Rectangle.Empty;
                    foreach(Rectangle rc in _starBounds)
                    {
                        if (sampleX < rc.Width)
                        {
                            b = rc;
                            break;
                        }

                        sampleX -= rc.Width;
                    }

                    // The gleam hangs on a vertical string from the hotspot's top edge to a random
                    // point at least 20 pixels below it. It drops in over 750 to 1250 ms with a
                    // back ease and swings by 10 to 20 degrees.
                    Vector2 stringBottom = new Vector2(b.Left + sampleX, _random.Next(b.Top + 20, b.Bottom));
                    Vector2 stringTop = new Vector2(stringBottom.X, b.Top);
                    gleam.StringTop = stringTop;
                    gleam.TranslateFrom(stringTop, stringBottom, TimeSpan.Zero, TimeSpan.FromMilliseconds(_random.Next(750, 1250)), easing: new BackEase(EasingMode.EaseInOut));
                    gleam.Swing(Angle.FromDegrees(_random.Next(10, 20)), TimeSpan.FromMilliseconds(_random.Next(0, 750)));
                    float distanceFromCenter = stringBottom.Y - stringTop.Y;
                    // Longer strings allow larger gleams. The scale ranges from 0.5 up to 0.5 plus
                    // twice the string length as a fraction of the window height.
                    gleam.Scale = new Vector2((float)(0.5 + 2f * (distanceFromCenter / WindowBounds.Height) * _random.NextDouble()));
                    gleam.Rotation = Angle.FromDegrees(_random.Next(0, 360));
                }
            }
        }

        public void ResetStars()
        {
            // Stops and resets every gleam, then rebuilds the hotspots and places the gleams again
            // for the current layout.
            foreach (GleamSprite gleam in _gleamSpriteBatch)
            {
                gleam.StopAnimation();
                gleam.Reset();
            }
            UpdateStars();
        }

        public void RetractStars()
        {
            foreach (GleamSprite gleam in _gleamSpriteBatch)
            {
                // Each gleam pulls back up to its string top over 350 ms, then stops, resets and
                // hides. A later UpdateStars makes the kept gleams visible again.
                gleam.TranslateFrom(gleam.Position, gleam.StringTop, TimeSpan.Zero, TimeSpan.FromMilliseconds(350), easing: new BackEase(EasingMode.EaseIn), action: () =>
                {
                    gleam.StopAnimation();
                    gleam.Reset();
                    gleam.IsVisible = false;
                });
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
            // Called after page changes, on resume and on returning to this scene, so the stars
            // react to those events.
            foreach (var gleam in _gleamSpriteBatch)
            {
                gleam.Boost();
            }
        }

        private void FlipView_NavigatedToPage(object sender, FlipViewNavigationEventArgs e)
        {
            BoostStars();
        }

        void SoundButton_Pressed()
        {
            // Both toggles only flip the setting. The button images update through
            // Settings_PropertyChanged.
            Settings.Instance.SoundEnabled = !Settings.Instance.SoundEnabled;
        }

        void DarkModeButton_Pressed()
        {
            Settings.Instance.DarkMode = !Settings.Instance.DarkMode;
        }

        void CoinView_Tapped()
        {
            Navigation.NavigateTo(SceneManager.StoreScene);
        }

        void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A dark-mode change needs both new colours and new images. A sound change needs only
            // the images, and other settings are ignored.
            if (e.PropertyName == nameof(Settings.DarkMode))
            {
                ApplyThemeMode();
                UpdateState();
            }
            else if (e.PropertyName == nameof(Settings.SoundEnabled))
            {
                UpdateState();
            }
        }

        private void Journey_SettingsChanged(object sender, EventArgs e)
        {
            // Journey settings changes may change the coin count, so the coin view and buttons are
            // refreshed.
            UpdateState();
        }
    }
}
