/*
 * Shows a modal end-of-game overlay: a tinted stage with the theme's character, a light ring, a
 * headline and optional subtitle, a details label the player can cycle or copy, and buttons to
 * continue, replay or watch a rewarded ad. Each ShowAsync overload builds a GameOverDetail from
 * the finished game, makes this control the scene's modal control, starts the fade, slide and
 * timed sounds through DoGameOverAnimation, and returns a Task. Update advances the timer and
 * animations every frame and pushes the slide offset onto the children, while Draw paints the
 * stage from geometry cached by Measure and Arrange. A button tap records ButtonPressed and calls
 * Hide, which runs the reward or interstitial ad flow, releases the modal, resets state and
 * completes the Task. Load must run while Parent is a PlayView, and Measure must run before
 * Arrange and Draw because both read _stageScale.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using PlatformServices = NorreTo.PlatformServices;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Full-screen overlay control. Children are created in Load; the light ring is not a child, so
    /// this class drives that ring's Load, Measure, Arrange, Update and Draw itself.
    /// </summary>
    public sealed class GameOverView : Control
    {
        /// <summary>
        /// Headline; its opacity follows _fadeAnimation together with the subtitle.
        /// </summary>
        private NotificationView _titleLabel;
        private ShadowLabel _subtitleLabel;
        private Label _nameLabel;
        private Image _leftArrow;
        private Image _rightArrow;
        private TextButton _leftButton;
        private TextButton _rightButton;
        private TextButton _characterButton;
        private ShadowLabel _perfectLabel;
        private TextButton _nextButton;
        private TextButton _rewardButton;
        private TextButton _replayButton;
        /// <summary>
        /// Cleared by OnHide, so a caller must set IsReplayEnabled again before each ShowAsync.
        /// OnShow reads it to decide whether the right arrow appears.
        /// </summary>
        private bool _isReplayEnabled;
        /// <summary>
        /// Lets Hide try the interstitial ad flow. The first overload always sets it; the journey
        /// overload sets it only after Journey.FirstAdLevelIndex. The remove-ads offer can clear
        /// it.
        /// </summary>
        private bool _showAd;
        /// <summary>
        /// Decides whether the coin reward button is shown; it is only set by the journey overload.
        /// </summary>
        private bool _showRewardedAd;
        /// <summary>
        /// Passed to analytics when a reward is earned. It is null after the non-journey overload.
        /// </summary>
        private LevelName _levelName;
        private Label _movesCount;
        /// <summary>
        /// Rebuilt by SetGameDetails on every show. Holds the texts that the name label cycles
        /// through and the strings that a long press copies.
        /// </summary>
        private GameOverDetail _gameDetails;
        private TextButton _seedView;
        /// <summary>
        /// Created at the end of each ShowAsync. Hide completes it and then clears it; WaitForClose
        /// awaits it.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        /// <summary>
        /// Vertical offset of the win circle and light ring from the stage center; -30 draws both
        /// 30 units higher.
        /// </summary>
        private const int RingDeltaPosition = -30;
        /// <summary>
        /// Schedules the delayed win sound and music. Update advances it, and StopAnimation and
        /// OnHide clear it.
        /// </summary>
        private GameTimer _gameTimer;
        /// <summary>
        /// Fades the title and subtitle from 0 to 1; Update copies its value into _fadeOpacity.
        /// </summary>
        private FloatAnimation _fadeAnimation = new FloatAnimation();
        private float _fadeOpacity;
        /// <summary>
        /// Slides the stage up from 500 units below its rest position to 0. Its value becomes
        /// _characterTranslation.
        /// </summary>
        private FloatAnimation _characterAnimation = new FloatAnimation();
        private LightRingView _lightRing;
        /// <summary>
        /// _stageCenter, _stageScale and _stageTop are cached by Measure and Arrange so that Draw
        /// can reuse them without recomputing layout.
        /// </summary>
        private Vector2 _stageCenter;
        private Vector2 _stageScale;
        private float _stageTop;
        /// <summary>
        /// Vertical slide offset. Draw adds it to every stage texture, and Update copies it to the
        /// children's Translation.
        /// </summary>
        private float _characterTranslation;
        private SpriteSheetAnimation _spriteSheetAnimation;
        private TextureAsset _gameOverCharacterTexture;
        /// <summary>
        /// _rating and _streakRating are passed to the light ring; both ShowAsync overloads reset
        /// them to 0 before the animation starts.
        /// </summary>
        private float _rating;
        private float _streakRating;
        /// <summary>
        /// Tint for the circle, stage and base textures. It is white when no theme is given.
        /// </summary>
        private Color _accentColor;
        private ProgressView _progressView;
        /// <summary>
        /// _sceneWindowBounds is the last scene window seen, kept to detect resizes. _windowBounds
        /// is that window in this control's coordinates; Draw uses it to size the stage base.
        /// </summary>
        private Rectangle _sceneWindowBounds;
        private Rectangle _windowBounds;
        /// <summary>
        /// Anchor for the vertical stack of progress view and buttons built in Arrange.
        /// </summary>
        private Vector2 _topButtonPosition;
        /// <summary>
        /// Kept for the character tap and long-press handlers, which play this theme's sounds.
        /// </summary>
        private CollectibleTheme _collectibleTheme;
        private RemoveAdsView _removeAdsView;

        /// <summary>
        /// Only the timer and flags are set here; children need the theme fonts and the parent, so
        /// they are created in Load.
        /// </summary>
        public GameOverView()
        {
            _gameTimer = new GameTimer();
            HitTestVisible = true;
            BackgroundColor = Color.Transparent;
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        /// <summary>
        /// Must be set before ShowAsync: OnShow reads it to show the right arrow, and
        /// RotateNameLabel reads it to reveal the replay button.
        /// </summary>
        public bool IsReplayEnabled
        {
            get { return _isReplayEnabled; }
            set { _isReplayEnabled = value; }
        }

        /// <summary>
        /// Records which button dismissed the view. OnShow resets it to None, and Hide branches on
        /// Reward. Callers can read it after the returned Task completes.
        /// </summary>
        public GameOverButton ButtonPressed;

        /// <summary>
        /// Creates every child once. Each ShowAsync afterwards only changes their text, visibility
        /// and values.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // The ring is loaded here but never added as a child, so Measure, Arrange, Update and
            // Draw each call into it by hand.
            _lightRing = new LightRingView(24);
            _lightRing.Load();

            _titleLabel = new NotificationView()
            {
                Origin = Origin.Center,
            };
            AddChild(_titleLabel);

            _subtitleLabel = new ShadowLabel()
            {
                Font = Theme.TitleFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_subtitleLabel);

            _nameLabel = new Label()
            {
                Font = Theme.NormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_nameLabel);

            _leftArrow = new Image()
            {
                Origin = Origin.MiddleRight,
                ImageOrigin = Origin.MiddleRight,
                Source = Theme.FlipViewPreviousTexture,
            };
            AddChild(_leftArrow);

            _rightArrow = new Image()
            {
                Origin = Origin.MiddleLeft,
                ImageOrigin = Origin.MiddleLeft,
                Source = Theme.FlipViewNextTexture,
            };
            AddChild(_rightArrow);

            // Transparent button over the character area. A tap switches the label to the theme
            // name and plays a sound; a long press toggles the loop music.
            _characterButton = new TextButton()
            {
                Origin = Origin.BottomCenter,
                TappedAction = CharacterButton_Tapped,
                LongPressAction = CharacterButton_LongPressed,
            };
            AddChild(_characterButton);

            // The left and right buttons both sit over the name label, each twice its height. Both
            // share the long press that copies the game link.
            _leftButton = new TextButton()
            {
                Origin = Origin.MiddleRight,
                TappedAction = LeftButton_Tapped,
                LongPressAction = NameLabel_LongPressed,
            };
            AddChild(_leftButton);

            _rightButton = new TextButton()
            {
                Origin = Origin.MiddleLeft,
                TappedAction = RightButton_Tapped,
                LongPressAction = NameLabel_LongPressed,
            };
            AddChild(_rightButton);

            _perfectLabel = new ShadowLabel()
            {
                Font = Theme.NormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_perfectLabel);

            _nextButton = new TextButton()
            {
                Font = Theme.LargeFont,
                BorderWidth = 1,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = NextButton_Tapped,
                AutoDisable = true,
            };
            AddChild(_nextButton);

            // The amount shown here matches the 10 coins that Hide awards after a rewarded ad.
            _rewardButton = new TextButton()
            {
                Font = Theme.LargeFont,
                BorderWidth = 1,
                Text = "+" + LocalizableString.FormatPlural(
                    "{0} COIN",
                    "{0} COINS",
                    10),
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = RewardButton_Tapped,
            };
            AddChild(_rewardButton);

            _replayButton = new TextButton()
            {
                Font = Theme.LargeFont,
                Text = LocalizableString.Localize("REPLAY"),
                BorderWidth = 1,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = ReplayButton_Tapped,
            };
            AddChild(_replayButton);

            // Stays hidden unless the journey overload is called with showProgress; Arrange gives
            // it a slot only while it is visible.
            _progressView = new ProgressView()
            {
                Origin = Origin.Center,
                Enabled = false,
                Visible = false,
            };
            AddChild(_progressView);

            // Used only by Hide's ad-options flow, which shows it once to eligible players.
            _removeAdsView = new RemoveAdsView()
            {
                Origin = Origin.Center,
                Visible = false,
            };
            AddChild(_removeAdsView);

            _movesCount = new Label()
            {
                Font = Theme.NormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_movesCount);

            _seedView = new TextButton()
            {
                Origin = Origin.Center,
            };
            AddChild(_seedView);
            // The cast throws unless Parent is a PlayView at the time Load runs, so this view must
            // be added to its PlayView before it loads.
            _seedView.TappedAction = ((PlayView)Parent).SeedView_Tapped;
        }

        /// <summary>
        /// Sizes are scaled by the stage scale so the stage fits narrow screens. The fixed-size
        /// buttons are not scaled.
        /// </summary>
        public override void Measure()
        {
            base.Measure();

            // Adjust for tablets
            _stageScale = new Vector2(Math.Min((float)Size.Width / (float)Theme.WinCircleTexture.Width, 0.6f));

            _titleLabel.Size = new Size(Size.Width - 40, 80);
            // At scale 0.6 the label is 132 by 28, because 48 × 0.6 = 28.8 is truncated by the int
            // cast.
            _nameLabel.Size = new Size((int)(220 * _stageScale.X), (int)(48 * _stageScale.Y));
            _leftArrow.Size = new Size((int)(30 * _stageScale.X), (int)(48 * _stageScale.Y));
            _rightArrow.Size = _leftArrow.Size;
            // Each tap target is twice as tall as the name label, so it is easier to hit than the
            // text itself.
            _leftButton.Size = new Size((int)(200 * _stageScale.X), _nameLabel.Size.Height * 2);
            _rightButton.Size = _leftButton.Size;
            _perfectLabel.Size = new Size((int)(260 * _stageScale.X), (int)(48 * _stageScale.Y));
            _nextButton.Size = new Size(180, 50);
            _rewardButton.Size = new Size(180, 50);
            _replayButton.Size = new Size(180, 50);
            _characterButton.Size = new Size((int)(320 * _stageScale.X), (int)(360 * _stageScale.Y));

            // Radius and light size are given in unscaled units; the ring's Scale applies the
            // stage scale to them.
            _lightRing.Radius = 220;
            _lightRing.LightSize = new Size(32);
            _lightRing.Scale = _stageScale;
            _lightRing.Measure();

            _progressView.Size = new Size(220, 50);

            // Shrink the title if landscape
            if (LayoutMetrics.Current.IsLandscape)
            {
                // In landscape the title and subtitle are drawn at half scale and the subtitle box
                // is shorter. Portrait restores scale 1.
                _titleLabel.Scale = new Vector2(
                    0.5f);
                _subtitleLabel.Size = new Size(Size.Width - 40, 35);
                _subtitleLabel.Scale = new Vector2(
                    0.5f);
            }
            else
            {
                _subtitleLabel.Size = new Size(Size.Width - 40, 65);
                _subtitleLabel.Scale = new Vector2(1, 1);
                _titleLabel.Scale = new Vector2(1, 1);
            }

            // The remove-ads panel is 10 units larger than this control in each dimension, so it
            // covers the whole overlay.
            _removeAdsView.Size = new Size(Size.Width + 10, Size.Height + 10);
            _movesCount.Size = new Size(180, 25);

            // Full-width strip; Arrange centers it on the top edge.
            _seedView.Size = new Size(Size.Width, 100);
        }

        /// <summary>
        /// Positions depend on _stageScale from Measure and on the visibility of the progress, next
        /// and reward controls. ShowAsync calls InvalidateLayout after changing those visibilities.
        /// </summary>
        public override void Arrange()
        {
            base.Arrange();

            // Align all wetsuits at the same horiztonal position
            Rectangle renderBounds = RenderBounds;
            // The stage center sits 20 units below the middle of the render bounds.
            Vector2 wetsuitPosition = renderBounds.Center.ToVector2() + new Vector2(0, 20);
            _stageCenter = wetsuitPosition;
            // At scale 0.6 the stage top is 38.4 units below the stage center. Draw computes the
            // same value again.
            _stageTop = _stageCenter.Y + 64 * _stageScale.Y;

            // Place the title just above the stage
            float stageAreaTop = _stageCenter.Y - 290 * _stageScale.Y;
            // Both branches compute the same position; the landscape difference comes only from
            // the scale set in Measure.
            if (LayoutMetrics.Current.IsLandscape)
            {
                _titleLabel.Position = new Vector2(wetsuitPosition.X, 10 + ((stageAreaTop + (renderBounds.Top + 10)) / 2));
            }
            else
            {
                _titleLabel.Position = new Vector2(wetsuitPosition.X, 10 + ((stageAreaTop + (renderBounds.Top + 10)) / 2));
            }

            _subtitleLabel.Position = _titleLabel.Position;

            // The arrows sit on the label's left and right edges and use opposite origins, so they
            // point outward from the text.
            _nameLabel.Position = new Vector2(wetsuitPosition.X, _stageTop + 36 * _stageScale.Y);
            _leftArrow.Position = new Vector2(wetsuitPosition.X - _nameLabel.Size.Width / 2, _nameLabel.Position.Y);
            _rightArrow.Position = new Vector2(wetsuitPosition.X + _nameLabel.Size.Width / 2, _nameLabel.Position.Y);
            _leftButton.Position = _nameLabel.Position;
            _rightButton.Position = _nameLabel.Position;
            // The button is anchored at its bottom center on the stage top, so it covers the
            // character drawn above the stage.
            _characterButton.Position = new Vector2(wetsuitPosition.X, _stageTop);

            // Top button
            _topButtonPosition = new Vector2(wetsuitPosition.X, _stageTop + 90);

            _perfectLabel.Position = _topButtonPosition - new Vector2(0, 45);

            // Each visible item takes the next slot, 60 units below the previous one. Replay
            // always takes a slot even when hidden. Example: with progress hidden and reward
            // visible, next is at the anchor, replay is 60 below and reward is 120 below.
            Vector2 buttonPosition = _topButtonPosition;
            if (_progressView.Visible)
            {
                _progressView.Position = buttonPosition;
                buttonPosition += new Vector2(0, 60);
            }

            if (_nextButton.Visible)
            {
                _nextButton.Position = buttonPosition;
                buttonPosition += new Vector2(0, 60);
            }

            _replayButton.Position = buttonPosition;
            buttonPosition += new Vector2(0, 60);

            if (_rewardButton.Visible)
            {
                _rewardButton.Position = buttonPosition;
                buttonPosition += new Vector2(0, 60);
            }

            _lightRing.Position = wetsuitPosition + new Vector2(0, RingDeltaPosition);
            _lightRing.Arrange();

            _removeAdsView.Position = renderBounds.Center.ToVector2();
            // Placed 45 units above the next button, whether or not the next button is visible.
            _movesCount.Position = _nextButton.Position - new Vector2(0, 45);

            // Top center of the control; Size.Width / 2 uses integer division.
            _seedView.Position = new Vector2(Size.Width / 2, 0);
        }

        /// <summary>
        /// Runs every frame. The window bounds are recomputed only when the scene window changes,
        /// because the unprojection in GetWindowBounds is not needed otherwise.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (Scene.WindowBounds != _sceneWindowBounds)
            {
                _windowBounds = GetWindowBounds();
                _sceneWindowBounds = Scene.WindowBounds;
            }

            // Advancing the timer here is what fires the delayed win sound and music from
            // DoGameOverAnimation.
            _gameTimer.Update(gameTime);

            if ( _spriteSheetAnimation != null )
            {
                _spriteSheetAnimation.Update(gameTime);
            }

            // The offset is copied only while the slide runs, and the last value stays applied
            // afterward. The title, subtitle, replay button and character button are not shifted.
            if (_characterAnimation.IsRunning)
            {
                _characterAnimation.Update(gameTime);
                _characterTranslation = _characterAnimation.Value;

                Vector2 animationTranslation = new Vector2(0, _characterTranslation);
                _lightRing.Translation = animationTranslation;
                _nameLabel.Translation = animationTranslation;
                _leftArrow.Translation = animationTranslation;
                _rightArrow.Translation = animationTranslation;
                _perfectLabel.Translation = animationTranslation;
                _nextButton.Translation = animationTranslation;
                _rewardButton.Translation = animationTranslation;
                _progressView.Translation = animationTranslation;
                _movesCount.Translation = animationTranslation;
            }

            // The fade affects only the title and subtitle.
            if (_fadeAnimation.IsRunning)
            {
                _fadeAnimation.Update(gameTime);
                _fadeOpacity = _fadeAnimation.Value;
                _titleLabel.Opacity = _fadeOpacity;
                _subtitleLabel.Opacity = _fadeOpacity;
            }

            _lightRing.Update(gameTime);
        }

        /// <summary>
        /// Draw order is circle, ring, character, stage, then base, so the stage overlaps the
        /// bottom of the character.
        /// </summary>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            Vector2 stageCenter = _stageCenter;
            Vector2 stageScale = _stageScale;
            float stageTop = stageCenter.Y + 64 * stageScale.Y;
            // The base starts 72 scaled units below the stage top.
            float baseTop = stageTop + 72 * stageScale.Y;
            // The distance from the base top to the window bottom, plus 1, is used as the base
            // texture's vertical scale so the base reaches the window bottom. Example: bottom 800
            // and baseTop 500 give 301.
            float baseHeight = _windowBounds.Bottom - baseTop + 1;

            float backgroundOpacity = 1f;
            Color stageColor = _accentColor;

            // The circle shares RingDeltaPosition with the light ring, so the two stay aligned
            // while the stage slides.
            context.DrawTexture(
                Theme.WinCircleTexture,
                stageCenter + new Vector2(0, _characterTranslation + RingDeltaPosition),
                stageColor * backgroundOpacity,
                Angle.Zero,
                Origin.Center,
                new Vector2(stageScale.X, stageScale.Y));

            _lightRing.Draw(context, gameTime);

            // A running sprite sheet takes precedence over the static cut-scene texture. The
            // character is drawn at a fixed 0.75 scale, not the stage scale, anchored at the frame
            // origin plus (160, 304).
            if (_spriteSheetAnimation != null && _spriteSheetAnimation.IsAnimating)
            {
                float characterOpacity = 1f;
                SpriteSheetAnimation animation = _spriteSheetAnimation;
                context.DrawTexture(
                    animation.Texture,
                    new Vector2(stageCenter.X, stageTop + _characterTranslation),
                    Theme.ImageTintColor * characterOpacity,
                    Angle.Zero,
                    animation.CurrentFrame.Origin + new Vector2(160, 304),
                    new Vector2(0.75f, 0.75f),
                    FlipOptions.None,
                    animation.CurrentFrame.SourceRectangle);
            }
            else if (_gameOverCharacterTexture != null)
            {
                float characterOpacity = 1f;
                // The static texture uses origin (160, 384), so its anchor point lands on the
                // stage top.
                context.DrawTexture(
                    _gameOverCharacterTexture,
                    new Vector2(stageCenter.X, stageTop + _characterTranslation),
                    Theme.ImageTintColor * characterOpacity,
                    Angle.Zero,
                    new Vector2(160, 384),
                    new Vector2(0.75f, 0.75f));
            }

            context.DrawTexture(
                Theme.WinStageTexture,
                new Vector2(stageCenter.X, stageTop + _characterTranslation),
                stageColor * backgroundOpacity,
                Angle.Zero,
                Origin.TopCenter,
                stageScale);

            // The base uses the stage's horizontal scale but stretches vertically by baseHeight.
            context.DrawTexture(
                Theme.WinStageBaseTexture,
                new Vector2(stageCenter.X, baseTop + _characterTranslation),
                stageColor * backgroundOpacity,
                Angle.Zero,
                Origin.TopCenter,
                new Vector2(stageScale.X, baseHeight));
        }

        /// <summary>
        /// Drops any pending delayed sounds, fades the queued music out over 1.5 seconds, and
        /// resets the title fade and the ring.
        /// </summary>
        public override void StopAnimation()
        {
            base.StopAnimation();
            _gameTimer.Clear();
            StopGameOverSounds();
            _fadeAnimation.Stop();
            _fadeOpacity = 0;
            _lightRing.StopAnimation();
        }

        /// <summary>
        /// Inactive elements use the accent color at full strength in dark mode and at 65%
        /// otherwise; for example, an alpha of 255 in light mode becomes about 166.
        /// </summary>
        internal void ApplyThemeMode()
        {
            Color inactiveArrowColor = Theme.AccentColor * (Settings.Instance.DarkMode ? 1.0f : 0.65f);
            _titleLabel.ForegroundColor = Theme.NormalTextColor;
            _subtitleLabel.ForegroundColor = Theme.AccentColor2;
            _nameLabel.ForegroundColor = inactiveArrowColor;
            _leftArrow.ForegroundColor = inactiveArrowColor;
            _rightArrow.ForegroundColor = inactiveArrowColor;
            _perfectLabel.ForegroundColor = Theme.AccentColor2;
            _nextButton.ForegroundColor = Theme.NormalTextColor;
            _rewardButton.ForegroundColor = Theme.NormalTextColor;
            _replayButton.ForegroundColor = Theme.NormalTextColor;
            _movesCount.ForegroundColor = inactiveArrowColor;
        }

        /// <summary>
        /// Non-journey overload. The ad flow is always allowed, no reward is offered, and no record
        /// text is shown. The game must be non-null, because SetGameDetails reads its moves.
        /// </summary>
        public Task ShowAsync(
            CollectibleTheme collectibleTheme,
            float rating,
            float streakRating,
            CardGame game)
        {
            _collectibleTheme = collectibleTheme;

            _rating = 0;
            _streakRating = 0;
            _showAd = true;
            _showRewardedAd = false;
            _levelName = null;

            // This tolerates a null game, but SetGameDetails on the next line does not.
            bool isPerfect = game?.IsPerfect == true;

            // Must run before SetNameLabel, which reads the _gameDetails built here.
            SetGameDetails(collectibleTheme, game);
            Scene.IsModalBlurEnabled = false;
            // Makes this control the scene's modal control until Hide sets the modal control back
            // to null.
            Scene.ModalControl = this;

            _accentColor = collectibleTheme == null ? Color.White : collectibleTheme.AccentColor;

            // OnShow clears the previous character texture and sprite sheet. DoGameOverAnimation,
            // which follows, installs the new ones, so this order matters.
            OnShow();

            _fadeAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
            // Fades in from 0 to 1 over 250 ms with no delay.
            _fadeAnimation.Start(0, 1, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(250));

            DoGameOverAnimation(collectibleTheme);

            SetNameLabel(GameOverMessage.Moves);
            _titleLabel.Show(
                collectibleTheme?.Quote ?? LocalizableString.Localize("YOU DID IT!"),
                false,
                false);

            ShowDelayedMessage(isPerfect);

            _movesCount.Visible = false;
            _nextButton.Text = LocalizableString.Localize("CONTINUE");
            _nextButton.Enabled = true;
            _rewardButton.Visible = false;
            _progressView.Visible = false;
            InvalidateLayout();

            Visible = true;

            // A fresh source for each show; Hide completes the returned Task.
            _tcs = new TaskCompletionSource<bool>();
            return _tcs.Task;
        }

        /// <summary>
        /// Journey overload. It adds ad eligibility, the rewarded-ad button, record detection, the
        /// progress view and review prompts.
        /// </summary>
        public Task ShowAsync(
            CollectibleTheme collectibleTheme,
            int currentProgress,
            int maxProgress,
            JourneySection nextSection,
            int nextLevel,
            bool showProgress,
            bool showRewardedAd,
            LevelName levelName,
            CardGame game,
            JourneyLevel level)
        {
            _collectibleTheme = collectibleTheme;

            _rating = 0;
            _streakRating = 0;
            _showAd = nextLevel > Journey.FirstAdLevelIndex;
            // The reward button also needs the caller's flag and an available rewarded ad. The
            // first operand uses non-short-circuit &, so it is always evaluated.
            _showRewardedAd = nextLevel > Journey.FirstAdLevelIndex & showRewardedAd && AdManager.Instance.CanShowRewardedAd;
            _levelName = levelName;

            bool isPerfect = false;
            // A perfect game is announced only after the first few levels, when LevelIndex is
            // above 3.
            if ( game.IsPerfect && level.LevelIndex > 3 )
            {
                isPerfect = true;
            }

            SetGameDetails(collectibleTheme, game);
            Scene.IsModalBlurEnabled = false;
            Scene.ModalControl = this;

            _accentColor = collectibleTheme == null ? Color.White : collectibleTheme.AccentColor;

            // Set before OnShow, which does not touch this button.
            _rewardButton.Visible = _showRewardedAd;

            OnShow();

            _fadeAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
            _fadeAnimation.Start(0, 1, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(250));

            DoGameOverAnimation(collectibleTheme);

            // The title and subtitle start hidden. The subtitle becomes visible only through
            // ShowDelayedMessage's fade callback.
            _titleLabel.Visible = false;
            _subtitleLabel.Visible = false;
            _movesCount.Visible = false;

            // If we're past the tutorial, show good/bad message and also set up result info for copying
            bool isNewBestGame = false;
            // Record statistics apply only after level 10. A new best needs minMovesLevel == 0 and
            // minMoves < maxMoves. Example: 0, 40 and 52 give a moves text of "40 MOVES" and a
            // record text of "40/52 MOVES".
            if (level.LevelIndex > 10)
            {
                int minMovesLevel;
                int minMoves;
                int maxMoves;

                Journey.Main.GetCompletionStatistics(level, game, out minMovesLevel, out minMoves, out maxMoves);

                if ( minMovesLevel == 0 && minMoves < maxMoves )
                {
                    isNewBestGame = true;
                }

                if (isNewBestGame)
                {
                    _gameDetails.MovesText = LocalizableString.Formattable($"{minMoves} MOVES");
                    // This stops RotateNameLabel from revealing replay. The right arrow was
                    // already set from the earlier value in OnShow.
                    IsReplayEnabled = false;
                }

                _gameDetails.RecordText = LocalizableString.Formattable($"{minMoves}/{maxMoves} MOVES");
            }

            // The final level takes precedence over a record. Neither of these two branches calls
            // ShowDelayedMessage, so no perfect subtitle appears.
            if (level.LevelIndex >= Journey.Main.FinalLevelIndex)
            {
                _titleLabel.Show(
                    LocalizableString.Localize("GAME OVER"),
                    true,
                    true);
            }
            else if (isNewBestGame)
            {
                _titleLabel.Show(
                    LocalizableString.Localize("NEW WORLD RECORD!"),
                    true,
                    true);
            }
            else
            {
                _titleLabel.Show(
                    collectibleTheme?.Quote ?? LocalizableString.Localize("YOU DID IT!"),
                    false,
                    false);

                ShowDelayedMessage(isPerfect);
            }

            SetNameLabel(GameOverMessage.Moves);

            {
                _nextButton.Text = LocalizableString.Localize("CONTINUE");
                _nextButton.Enabled = true;

                if (showProgress)
                {
                    if (nextSection != null)
                    {
                        // The next section's collectible is looked up by id, and its unlock
                        // texture is shown in the progress bar.
                        CollectibleTheme collectible = ThemeManager.Instance.CollectibleThemes[nextSection.CollectibleId];
                        _progressView.Image = collectible.UnlockTexture;
                    }
                    else
                    {
                        _progressView.Image = null;
                    }

                    _progressView.MaxValue = maxProgress;
                    _progressView.CurrentValue = currentProgress;
                    _progressView.Visible = true;
                }
                else
                {
                    _progressView.Visible = false;
                }

                InvalidateLayout();
            }

            Visible = true;

            // A review is requested only when the next level is 11 or 26.
            if (nextLevel == 11 || nextLevel == 26)
            {
                FeedbackManager.Instance.RequestReview();
            }

            _tcs = new TaskCompletionSource<bool>();
            return _tcs.Task;
        }

        /// <summary>
        /// If the game was perfect, shows the subtitle after 2750 ms with a 500 ms fade. Visibility
        /// is switched on in the fade's start callback, so the label stays hidden until then.
        /// </summary>
        private void ShowDelayedMessage(bool isPerfect)
        {
            _subtitleLabel.Visible = false;
            _perfectLabel.Visible = false;

            string delayedMessage = null;
            if (isPerfect)
            {
                delayedMessage = LocalizableString.Localize("PERFECT GAME!");
            }

            if (delayedMessage != null)
            {
                _subtitleLabel.Text = delayedMessage;

                _subtitleLabel
                    .FadeFrom(
                        0f,
                        1.0f,
                        TimeSpan.FromMilliseconds(2750),
                        TimeSpan.FromMilliseconds(500),
                        () => _subtitleLabel.Visible = true,
                        null,
                        new CubicEase(EasingMode.EaseIn));
            }
        }

        /// <summary>
        /// Async void, called from the button handlers. The ad branches hide the whole scene while
        /// the ad plays, and the cleanup and Task completion after them run only once those awaits
        /// finish.
        /// </summary>
        private async void Hide()
        {
            if (ButtonPressed == GameOverButton.Reward)
            {
                // Fades the music out over a second before the ad takes over.
                SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1.0));
                Scene.Visible = false;

                bool wasShown = await AdManager.Instance.ShowRewardedAdAsync();
                // Coins are awarded only when the ad service reports the ad was shown.
                if (wasShown)
                {
                    // Award ten coins for watching an ad
                    Reward reward = Reward.CreateCoinReward(10);
                    Journey.Main.CollectReward(reward);

                    AnalyticsManager.Instance.EarnReward(
                        reward,
                        SourceCategory.LevelAdReward,
                        _levelName);
                }

                Scene.Visible = true;
            }
            else if (_showAd && AdManager.Instance.CanShowInterstitialAd)
            {
                // Ad options flow

                // Passthrough if we've already shown ad options
                if (!HintFlags.HasShownAdOptions.Value)
                {
                    // First check if we are eligible to remove ads
                    if (await _removeAdsView.CanShow())
                    {
                        // The next button is hidden while the offer is open and restored once it
                        // closes.
                        _nextButton.Visible = false;

                        bool adRemoved = await _removeAdsView.ShowAsync();

                        _nextButton.Visible = true;
                        HintFlags.HasShownAdOptions.Value = true;
                        _showAd = !adRemoved;
                    }
                }

                if (_showAd)
                {
                    SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1.0));
                    Scene.Visible = false;

                    await AdManager.Instance.ShowInterstitialAdAsync();

                    Scene.Visible = true;
                }
            }

            // Cleanup runs on every path, whether or not an ad played.
            Scene.ModalControl = null;
            Visible = false;
            OnHide();

            // _tcs is copied and cleared before SetResult, so any continuation that runs inside
            // SetResult already sees no pending show; WaitForClose then returns at once.
            TaskCompletionSource<bool> tcs = _tcs;
            _tcs = null;
            tcs?.SetResult(true);
        }

        /// <summary>
        /// Returns immediately when no show is pending; otherwise waits until Hide completes the
        /// current show.
        /// </summary>
        public async Task WaitForClose()
        {
            var task = _tcs;

            if (_tcs == null)
            {
                return;
            }

            await task.Task;
        }

        /// <summary>
        /// Resets per-show state. The previous sprite sheet is unloaded, replay stays hidden until
        /// the label is rotated, and the right arrow appears only when replay is enabled.
        /// </summary>
        private void OnShow()
        {
            _gameOverCharacterTexture = null;
            _spriteSheetAnimation?.Unload();
            _spriteSheetAnimation = null;
            _replayButton.Visible = false;
            _leftArrow.Visible = false;
            _rightArrow.Visible = IsReplayEnabled;
            ButtonPressed = GameOverButton.None;
        }

        /// <summary>
        /// Undoes the show state. It also clears IsReplayEnabled, so the next show starts with
        /// replay off.
        /// </summary>
        private void OnHide()
        {
            _isReplayEnabled = false;
            _fadeAnimation.Stop();
            _fadeOpacity = 0;
            _gameTimer.Clear();
            _spriteSheetAnimation?.Unload();
            _spriteSheetAnimation = null;
        }

        /// <summary>
        /// Each button handler records its choice before Hide runs, because Hide reads
        /// ButtonPressed. Hide is async void, so the handler returns before any ad completes.
        /// </summary>
        private void NextButton_Tapped()
        {
            ButtonPressed = GameOverButton.Next;
            Hide();
        }

        private void RewardButton_Tapped()
        {
            ButtonPressed = GameOverButton.Reward;
            Hide();
        }

        private void ReplayButton_Tapped()
        {
            ButtonPressed = GameOverButton.Replay;
            Hide();
        }

        /// <summary>
        /// Switches the label to the theme name and plays the theme's next sound, if it has one.
        /// </summary>
        private void CharacterButton_Tapped()
        {
            SetNameLabel(GameOverMessage.Name);

            if (_collectibleTheme != null)
            {
                SoundEffectAsset sound = _collectibleTheme.GetNextSound();

                if (sound != null)
                {
                    SoundService.Instance.Play(sound);
                }
            }
        }

        /// <summary>
        /// Turns the sound setting on, then toggles the theme's loop sound: it stops the queue if
        /// the sound is playing and starts it otherwise.
        /// </summary>
        private void CharacterButton_LongPressed()
        {
            if (_collectibleTheme != null)
            {
                Settings.Instance.SoundEnabled = true;

                if (_collectibleTheme.LoopSound != null)
                {
                    if (_collectibleTheme.LoopSound.IsPlaying)
                    {
                        SoundPlayerQueue.Default.Stop();
                    }
                    else
                    {
                        SoundPlayerQueue.Default.Play(_collectibleTheme.LoopSound, _collectibleTheme.IsLoopedAudio);
                    }
                }
            }
        }

        /// <summary>
        /// Both arrows advance one step forward through the messages and hide the right arrow hint.
        /// </summary>
        private void LeftButton_Tapped()
        {
            _rightArrow.Visible = false;
            RotateNameLabel(1);
        }

        private void RightButton_Tapped()
        {
            _rightArrow.Visible = false;
            RotateNameLabel(1);
        }

        /// <summary>
        /// Steps CurrentMessage with wraparound and skips empty texts. Going past Record lands on
        /// Moves, and going below Moves lands on Record, so rotation alternates between the moves
        /// and record texts; the name appears only through CharacterButton_Tapped. Example: from
        /// Moves with RecordText null, 2 is empty, then 3 wraps to Moves. The loop ends only when
        /// one of the texts it reaches is non-empty.
        /// </summary>
        private void RotateNameLabel(int direction)
        {
            GameOverDetail gameDetails = _gameDetails;
            if (gameDetails != null)
            {
                string message;
                do
                {
                    gameDetails.CurrentMessage += direction;
                    if (gameDetails.CurrentMessage > GameOverMessage.Record)
                    {
                        gameDetails.CurrentMessage = GameOverMessage.Moves;
                    }
                    else if (gameDetails.CurrentMessage < GameOverMessage.Moves)
                    {
                        gameDetails.CurrentMessage = GameOverMessage.Record;
                    }

                    if (gameDetails.CurrentMessage == GameOverMessage.Moves)
                    {
                        message = gameDetails.MovesText;
                    }
                    else if (gameDetails.CurrentMessage == GameOverMessage.Record)
                    {
                        message = gameDetails.RecordText;
                    }
                    else
                    {
                        message = gameDetails.NameText;
                    }
                } while (string.IsNullOrEmpty(message));

                _nameLabel.Text = message;
            }

            // The first rotation reveals replay with a 250 ms fade, if replay is enabled.
            if (IsReplayEnabled && !_replayButton.Visible)
            {
                _replayButton.FadeFrom(0f, 1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(250));
                _replayButton.Visible = true;
            }
        }

        /// <summary>
        /// Unlike RotateNameLabel, this does not skip empty texts, so the label can end up blank.
        /// </summary>
        private void SetNameLabel(GameOverMessage message)
        {
            GameOverDetail gameDetails = _gameDetails;
            if (gameDetails != null)
            {
                gameDetails.CurrentMessage = message;
                if (message == GameOverMessage.Moves)
                {
                    _nameLabel.Text = gameDetails.MovesText;
                    return;
                }

                if (message == GameOverMessage.Record)
                {
                    _nameLabel.Text = gameDetails.RecordText;
                    return;
                }

                _nameLabel.Text = gameDetails.NameText;
            }
        }

        /// <summary>
        /// Copies "link [hint] solution" to the clipboard; the bracketed hint and the solution are
        /// left out when they are empty. It relies on _gameDetails having been set by a ShowAsync
        /// call. The arrows are hidden because the label now shows a confirmation.
        /// </summary>
        private async void NameLabel_LongPressed()
        {
            var sb = new StringBuilder();
            sb.Append(_gameDetails.GameLink ?? "");

            if (!string.IsNullOrEmpty(_gameDetails.HintString))
            {
                sb.Append(" [" + _gameDetails.HintString + "]");
            }

            if (!string.IsNullOrEmpty(_gameDetails.SolutionString))
            {
                sb.Append(" " + _gameDetails.SolutionString);
            }

            await PlatformServices.ClipboardService.CopyTextAsync(sb.ToString());

            _nameLabel.Text = LocalizableString.Localize("COPIED TO CLIPBOARD");
            _leftArrow.Visible = false;
            _rightArrow.Visible = false;
        }

        /// <summary>
        /// Starts the ring with the current ratings, slides the stage in, loads the theme's
        /// character, and schedules the sounds on _gameTimer.
        /// </summary>
        private void DoGameOverAnimation(CollectibleTheme collectibleTheme)
        {
            // Start animation
            _lightRing.SetRating(_rating, _streakRating);
            _lightRing.StartAnimation();

            // Ease the wetsuit into position
            _characterAnimation.EasingFunction = new CubicEase(EasingMode.EaseOut);
            // Moves from 500 to 0 after a 200 ms delay over 750 ms with ease-out. The completion
            // callback snaps the offset to exactly 0.
            _characterAnimation.Start(500, 0, TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(750),
                () => { _characterTranslation = 0; });

            if (collectibleTheme != null)
            {
                _gameOverCharacterTexture = collectibleTheme.CutSceneTexture;

                if (collectibleTheme.AnimationSpriteSheet != null)
                {
                    // Any earlier sprite sheet is unloaded before the theme's sheet is loaded and
                    // started.
                    if (_spriteSheetAnimation != null)
                    {
                        _spriteSheetAnimation.Unload();
                        _spriteSheetAnimation = null;
                    }

                    _spriteSheetAnimation = collectibleTheme.AnimationSpriteSheet;
                    _spriteSheetAnimation.Load();
                    _spriteSheetAnimation.StartAnimation(true);
                }

                // Play theme music some time later

                TimeSpan soundDelay = TimeSpan.FromMilliseconds(350);

                SoundEffectAsset winSound = collectibleTheme.WinSound ?? collectibleTheme.UnlockSound;
                if (winSound != null)
                {
                    soundDelay += collectibleTheme.GetMusicIntroDelay(winSound);

                    _gameTimer.Delay(TimeSpan.FromMilliseconds(350), () =>
                    {
                        SoundService.Instance.Play(winSound);
                    });

                    // Prevent the UnlockView or "Try it" logic from playing
                    // the same sound twice
                    _collectibleTheme.SkipWinSound();
                }

                SoundEffectAsset music = collectibleTheme.LoopSound ?? collectibleTheme.IntroSound;
                if (music != null)
                {
                    // Looping is used only when the chosen music is the theme's loop sound and the
                    // theme marks its audio as looped; an intro sound plays once.
                    bool loop = music == collectibleTheme.LoopSound && collectibleTheme.IsLoopedAudio;
                    _gameTimer.Delay(soundDelay, () =>
                    {
                        QueueAndPlayGameOverSound(music, loop);
                    });
                }
            }
        }

        private void QueueAndPlayGameOverSound(SoundEffectAsset sound, bool loop = false)
        {
            SoundPlayerQueue queue = SoundPlayerQueue.Default;
            queue.Play(sound, loop);
        }

        private void StopGameOverSounds()
        {
            SoundPlayerQueue queue = SoundPlayerQueue.Default;
            queue.Stop(TimeSpan.FromSeconds(1.5f));
        }

        /// <summary>
        /// Unprojects the game window's corners from screen space into this control's space. The
        /// origin is floored and the size rounded up, so the rectangle covers every partial pixel.
        /// </summary>
        private Rectangle GetWindowBounds()
        {
            Vector2 tl = UnprojectFromScreen(
                new Vector2(
                    Scene.Game.WindowBounds.Left,
                    Scene.Game.WindowBounds.Top));
            Vector2 br = UnprojectFromScreen(
                new Vector2(
                    Scene.Game.WindowBounds.Right,
                    Scene.Game.WindowBounds.Bottom));

            return new Rectangle(
                (int)Math.Floor(tl.X),
                (int)Math.Floor(tl.Y),
                (int)Math.Ceiling(br.X - tl.X),
                (int)Math.Ceiling(br.Y - tl.Y));
        }

        /// <summary>
        /// Counts moves whose type is not Move, Match or Deal. A hint and solution are built only
        /// when that count is zero. Any exception from them is traced and swallowed, leaving the
        /// hint as built so far and the solution possibly empty.
        /// </summary>
        private void SetGameDetails(CollectibleTheme collectibleTheme, CardGame game)
        {
            CardMove[] moves = game.GetMoves();

            int f = 0;
            foreach (CardMove move in moves)
            {
                if (move.MoveType != CardMoveType.Move
                    && move.MoveType != CardMoveType.Match
                    && move.MoveType != CardMoveType.Deal)
                {
                    f++;
                }
            }

            // Prepare for copy text
            var hintString = new StringBuilder();
            var solutionString = string.Empty;

            if (f == 0)
            {
                try
                {
                    GameSolver.BuildHint(game, hintString);
                    solutionString = SolutionEncoding.Default.ToString(game);
                }
                catch (Exception ex)
                {
                    Trace.Write(796938557u, ex);
                }
            }

            // RecordText is not set here. It stays null unless the journey overload finds
            // statistics past level 10. NameText is null when there is no theme.
            _gameDetails = new GameOverDetail
            {
                NameText = collectibleTheme?.Name,
                MovesText = LocalizableString.Formattable($"{game.MoveCount} MOVES"),
                GameName = game.ToString(CardGameParametersFormat.Display) ?? "",
                GameLink = game.ToString(CardGameParametersFormat.Link) ?? "",
                SolutionString = solutionString,
                HintString = hintString.ToString(),
            };
        }

        /// <summary>
        /// Per-show texts and copy strings; CurrentMessage tracks which text the name label is
        /// showing.
        /// </summary>
        private sealed class GameOverDetail
        {
            public string NameText;

            public string MovesText;

            public string RecordText;

            public GameOverMessage CurrentMessage;

            public string GameName;

            public string GameLink;

            public string SolutionString;

            public string HintString;
        }

        /// <summary>
        /// RotateNameLabel does arithmetic on these values, so Moves and Record must stay the
        /// lowest and highest values it wraps between.
        /// </summary>
        private enum GameOverMessage
        {
            Name = 0,

            Moves = 1,

            Record = 2
        }
    }
}
