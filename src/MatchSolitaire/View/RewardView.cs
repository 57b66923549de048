/*
 * Shows a modal reward popup and resolves a task when it closes. ShowAsync fills the labels and
 * image from the reward and decides whether the streak badge, ad icon and decline button appear.
 * It then starts a fade-in and music and returns the task of a fresh completion source. Update
 * drives the fade and the timer each frame, while Measure and Arrange size and place the controls
 * for the current orientation. Collecting may show a rewarded ad before granting the multiplied
 * reward, declining may show a streak hint for three seconds, and both paths end in Hide, which
 * releases the modal slot and completes the task.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MatchSolitaire.Analytics;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Presents performing a reward, including the animation for the reward.
    /// </summary>
    public sealed class RewardView : Control
    {
        private TextBlock _titleTextBlock;
        private TextBlock _detailLabel;
        private Image _rewardImage;
        private Image _unitsBackground;
        private Label _unitsLabel;
        private Image _multiplierBackground;
        private Label _multiplierLabel;
        private TextButton _collectButton;
        private Image _rewardedAdImage;
        private TextButton _noButton;
        private TextBlock _hintLabel;

        /// <summary>
        /// Completion source for the current showing. ShowAsync creates it, WaitForClose reads it,
        /// and Hide clears it and then completes it.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        /// <summary>
        /// Advanced with game time in Update. ShowStreakHint delays on it, and both OnHide and
        /// StopAnimation clear it.
        /// </summary>
        private GameTimer _gameTimer = new GameTimer();
        /// <summary>
        /// Fade-in driven from Update; while it runs, its value is copied to the opacity of each
        /// top-level control.
        /// </summary>
        private FloatAnimation _fadeAnimation = new FloatAnimation();
        private float _fadeOpacity;

        /// <summary>
        /// Reads the shared ThemeManager instance on each access, so textures and colors come from
        /// the theme current at that moment.
        /// </summary>
        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// The result of Reward.Multiply with the streak multiplier. It is computed in ShowAsync
        /// and granted only on the collect path.
        /// </summary>
        private Reward _collectReward;
        private string _levelName;
        /// <summary>
        /// A value of 1 means no streak bonus. The multiplier badge is then hidden, the caption
        /// promises a bonus tomorrow, and declining shows the hint.
        /// </summary>
        private int _streakMultiplier;

        /// <summary>
        /// Initializes a new instance of the <see cref="RewardView"/> class.
        /// </summary>
        public RewardView()
        {
            HitTestVisible = true;
        }

        /// <inheritdoc/>
        public override void Load()
        {
            base.Load();

            _titleTextBlock = new TextBlock
            {
                Font = Theme.TitleFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                LineBreakMode = LocalizableString.LineBreakMode,
            };
            AddChild(_titleTextBlock);

            _detailLabel = new TextBlock
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                LineBreakMode = LocalizableString.LineBreakMode,
            };
            AddChild(_detailLabel);

            _rewardImage = new Image
            {
                Origin = Origin.Center,
                ImageOrigin = Origin.Center,
                ForegroundColor = Color.White,
            };
            AddChild(_rewardImage);

            _unitsBackground = new Image
            {
                Source = Theme.CounterBackgroundTexture,
                Origin = Origin.Center,
            };
            AddChild(_unitsBackground);

            _unitsLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_unitsLabel);

            _collectButton = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("COLLECT"),
                TappedAction = CollectButton_Tapped,
            };
            AddChild(_collectButton);

            _multiplierBackground = new Image
            {
                Source = Theme.CounterBackgroundTexture,
                Origin = Origin.Center,
            };
            AddChild(_multiplierBackground);

            _multiplierLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_multiplierLabel);

            // The ad icon is a child of the collect button, not of this view, and it is not in the
            // fade loop in Update.
            _rewardedAdImage = new Image
            {
                Source = Theme.RewardedAdTexture,
                Origin = Origin.MiddleLeft,
            };
            _collectButton.AddChild(_rewardedAdImage);

            _noButton = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("NO THANKS"),
                TappedAction = NoButton_Tapped,
            };
            AddChild(_noButton);

            _hintLabel = new TextBlock
            {
                Font = Theme.LargeFont,
                Origin = Origin.BottomCenter,
                TextOrigin = Origin.Center,
                Padding = new Thickness(20),
                Text = LocalizableString.Localize("WIN AGAIN TOMORROW FOR A 2X BONUS!"),
                LineBreakMode = LocalizableString.LineBreakMode
            };
            AddChild(_hintLabel);
        }

        /// <inheritdoc/>
        public override void Measure()
        {
            // Fixed pixel sizes, except that the two text blocks follow the view width with 20
            // pixels of margin on each side.
            base.Measure();
            _titleTextBlock.Size = new Size(Size.Width - 40, 100);
            _detailLabel.Size = new Size(Size.Width - 40, 80);
            _rewardImage.Size = new Size(120);
            _unitsBackground.Size = new Size(50);
            _unitsLabel.Size = new Size(50, 40);
            _multiplierBackground.Size = new Size(50);
            _multiplierLabel.Size = new Size(50, 40);
            _collectButton.Size = new Size(260, 70);
            _rewardedAdImage.Size = new Size(80, 70);
            _noButton.Size = new Size(260, 50);
            _hintLabel.Size = new Size(340, 0);
        }

        /// <inheritdoc/>
        public override void Arrange()
        {
            base.Arrange();

            var renderBounds = RenderBounds;
            var renderCenter = renderBounds.Center.ToVector2();
            Vector2 rewardImagePosition;

            // In landscape, the title and detail move up and shrink, and the reward image sits at
            // the exact center. In portrait, positions are fractions of the height, so an 800-high
            // view puts the detail at y 320 and the image at 480.
            if (LayoutMetrics.Current.IsLandscape)
            {
                _titleTextBlock.Position = new Vector2(renderCenter.X, 50);
                _titleTextBlock.Scale = new Vector2(.7f);
                _detailLabel.Position = new Vector2(renderCenter.X, 135);
                _detailLabel.Scale = new Vector2(.8f);

                rewardImagePosition = renderCenter;
            }
            else
            {
                _titleTextBlock.Position = new Vector2(renderCenter.X, 100);
                _titleTextBlock.Scale = Vector2.One;
                _detailLabel.Position = new Vector2(renderCenter.X, MathF.Floor(Size.Height * .4f));
                _detailLabel.Scale = Vector2.One;

                rewardImagePosition = new Vector2(renderCenter.X, MathF.Floor(Size.Height * .6f));
            }

            _rewardImage.Position = rewardImagePosition;
            // The count badge sits 40 pixels right and 40 down from the image center, over its
            // lower-right corner. The label shares that position and is added after the
            // background.
            _unitsBackground.Position = rewardImagePosition + new Vector2(40, 40);
            _unitsLabel.Position = _unitsBackground.Position;
            // The collect and decline buttons are anchored 120 and 50 pixels above the bottom edge
            // in both orientations.
            _collectButton.Position = new Vector2(renderCenter.X, renderBounds.Bottom - 120);
            _rewardedAdImage.Position = new Vector2(0, _collectButton.Bounds.Center.Y);
            _noButton.Position = new Vector2(renderCenter.X, renderBounds.Bottom - 50);

            _hintLabel.Position = new Vector2(renderCenter.X, _collectButton.Bounds.Bottom + 5);
            // The multiplier badge sits 90 right and 15 up from the center of the 260-wide collect
            // button, near its upper-right corner.
            _multiplierBackground.Position = _collectButton.Position + new Vector2(90, -15);
            _multiplierLabel.Position = _multiplierBackground.Position;
        }

        /// <inheritdoc/>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            // Opacity is pushed only while the animation runs; once it stops, the last applied
            // value stays on the controls.
            if (_fadeAnimation.IsRunning)
            {
                _fadeAnimation.Update(gameTime);
                _fadeOpacity = _fadeAnimation.Value;
                _titleTextBlock.Opacity = _fadeOpacity;
                _detailLabel.Opacity = _fadeOpacity;
                _rewardImage.Opacity = _fadeOpacity;
                _unitsBackground.Opacity = _fadeOpacity;
                _unitsLabel.Opacity = _fadeOpacity;
                _multiplierBackground.Opacity = _fadeOpacity;
                _multiplierLabel.Opacity = _fadeOpacity;
                _hintLabel.Opacity = _fadeOpacity;
                _collectButton.Opacity = _fadeOpacity;
                _noButton.Opacity = _fadeOpacity;
            }
        }

        /// <inheritdoc/>
        public override void StopAnimation()
        {
            base.StopAnimation();

            // Resetting _fadeOpacity to 0 keeps it in step with the start value of the next fade.
            // The queued sound fades out over one second.
            _gameTimer.Clear();
            _fadeAnimation.Stop();
            _fadeOpacity = 0;

            SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Sets the colors and the collect button border from the current theme. ShowAsync does not
        /// call this, so colors change only when it is invoked.
        /// </summary>
        internal void ApplyThemeMode()
        {
            _titleTextBlock.ForegroundColor = Theme.NormalTextColor;
            _titleTextBlock.ShadowColor = Theme.AccentColor2;
            _detailLabel.ForegroundColor = Theme.DialogTextColor;
            _unitsBackground.ForegroundColor = Theme.NormalTextColor;
            _unitsLabel.ForegroundColor = Color.Black;
            _multiplierBackground.ForegroundColor = Theme.AccentColor;
            _multiplierLabel.ForegroundColor = Theme.NormalTextColor;
            _collectButton.ForegroundColor = Theme.NormalTextColor;
            _collectButton.BorderWidth = 1f;
            _noButton.ForegroundColor = Theme.NormalTextColor;
            _hintLabel.BackgroundColor = Theme.NormalTextColor;
            _hintLabel.ForegroundColor = Color.Black;
        }

        /// <summary>
        /// Shows the view modally asynchronously with the specified view model.
        /// </summary>
        /// <param name="rewardInfo">
        /// Detailed information about the reward.
        /// </param>
        /// <param name="levelName">
        /// Name of the level.
        /// </param>
        /// <param name="completed">
        /// Number of levels completed.
        /// </param>
        /// <param name="streak">
        /// Number of consecutive levels won in sequence.
        /// </param>
        /// <param name="streakMultiplier">
        /// Reward multiplier for the win streak.
        /// </param>
        public Task ShowAsync(
            RewardInfo rewardInfo,
            LevelName levelName,
            int completed,
            int streak,
            int streakMultiplier)
        {
            // Both arguments are required. levelName is converted to a string here for the
            // analytics call made when the reward is collected.
            if (rewardInfo == null)
            {
                throw new ArgumentNullException(nameof(rewardInfo));
            }

            if (levelName == null)
            {
                throw new ArgumentNullException(nameof(levelName));
            }

            _levelName = (string)levelName;

            // disable modal blur and make this the modal control
            Scene.IsModalBlurEnabled = false;
            Scene.ModalControl = this;

            // fade-in animation over 250 ms
            _fadeAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
            _fadeAnimation.Start(0, 1, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(250));

            // play challenge passed sound
            SoundPlayerQueue.Default.Play(Theme.ChallengeWinMusic);

            // Stored before the labels are filled, because the badge text, the caption branch
            // below and ShowStreakHint all read it.
            _streakMultiplier = streakMultiplier;

            // populate reward
            var reward = rewardInfo.Reward;

            _titleTextBlock.Text = rewardInfo.Title;
            _detailLabel.Text = rewardInfo.Detail;
            // The count label shows the reward's own count, and the badge shows the multiplier: a
            // count of 5 with multiplier 3 reads +5 and X3. Invariant formatting keeps the digits
            // independent of culture.
            _unitsLabel.Text = FormattableString.Invariant($"+{reward.Count}");
            _multiplierLabel.Text = FormattableString.Invariant($"X{_streakMultiplier}");

            // Reset on each showing, because an earlier decline may have shown the hint and the
            // tap handlers disable both buttons.
            _hintLabel.Visible = false;

            _collectButton.Enabled = true;
            _noButton.Enabled = true;

            // The two branches differ only in badge visibility and caption. In both, the ad icon
            // and the decline button appear only when a rewarded ad can be shown; otherwise
            // collect is the single choice.
            if (_streakMultiplier == 1)
            {
                _multiplierBackground.Visible = false;
                _multiplierLabel.Visible = false;
                _collectButton.Caption = LocalizableString.Localize("2X BONUS TOMORROW!");

                if (!AdManager.Instance.CanShowRewardedAd)
                {
                    _collectButton.Icon = default;
                    _noButton.Visible = false;
                }
                else
                {
                    _collectButton.Icon = Theme.RewardedAdTexture;
                    _noButton.Visible = true;
                }
            }
            else
            {
                _multiplierBackground.Visible = true;
                _multiplierLabel.Visible = true;
                // The caption is built from the streak count through the localized format.
                _collectButton.Caption = LocalizableString.Formattable($"{streak} DAY STREAK!");

                if (!AdManager.Instance.CanShowRewardedAd)
                {
                    _collectButton.Icon = default;
                    _noButton.Visible = false;
                }
                else
                {
                    _collectButton.Icon = Theme.RewardedAdTexture;
                    _noButton.Visible = true;
                }
            }

            // Computed here, so the collect path grants the multiplied reward even though the
            // count label shows the reward's own count.
            _collectReward = Reward.Multiply(reward, _streakMultiplier);

            _rewardImage.Visible = true;
            // Visible is reset to true first, since an earlier showing may have hidden the image.
            // Power-ups map to their own button textures and coins map to the large coin texture;
            // any other reward hides the image.
            if (reward.IsPowerUp)
            {
                if (reward.PowerUp == PowerUp.Swap)
                {
                    _rewardImage.Source = Theme.SwapPowerUpButtonTexture;
                }
                else if (reward.PowerUp == PowerUp.Sink)
                {
                    _rewardImage.Source = Theme.SinkPowerUpButtonTexture;
                }
                else if (reward.PowerUp == PowerUp.Shuffle)
                {
                    _rewardImage.Source = Theme.ShufflePowerUpButtonTexture;
                }
                else if (reward.PowerUp == PowerUp.Wild)
                {
                    _rewardImage.Source = Theme.WildPowerUpButtonTexture;
                }
                else if (reward.PowerUp == PowerUp.Collect)
                {
                    _rewardImage.Source = Theme.CollectPowerUpButtonTexture;
                }
                else if (reward.PowerUp == PowerUp.Hint)
                {
                    _rewardImage.Source = Theme.HintItemTexture;
                }
            }
            else if (reward.IsCoins)
            {
                _rewardImage.Source = Theme.LargeCoinTexture;
            }
            else
            {
                _rewardImage.Visible = false;
            }

            Visible = true;

            // A fresh source for each showing; Hide completes it with true, whichever button
            // closes the view.
            var tcs = new TaskCompletionSource<bool>();
            _tcs = tcs;
            return tcs.Task;
        }

        /// <summary>
        /// Releases the modal slot, hides the view, stops the fade and the timer, then completes
        /// the pending task.
        /// </summary>
        private void Hide()
        {
            Scene.ModalControl = default;
            Visible = false;

            OnHide();

            // The field is cleared before SetResult, so continuations that run inline see no
            // pending task, and a ShowAsync they start keeps its new source.
            var tcs = _tcs;
            _tcs = default;

            tcs?.SetResult(true);
        }

        /// <summary>
        /// Returns a <see cref="Task"/> that will be completed when the
        /// reward is collected and the reward view hides.
        /// </summary>
        public async Task WaitForClose()
        {
            // Returns at once when nothing is showing; otherwise it waits on the same task that
            // ShowAsync returned.
            var tcs = _tcs;

            if (_tcs == default)
            {
                return;
            }

            await tcs.Task;
        }

        private void OnHide()
        {
            _fadeAnimation.Stop();
            _fadeOpacity = 0;

            _gameTimer.Clear();
        }

        /// <summary>
        /// Async void tap handler. It disables both buttons first, so repeated taps cannot start a
        /// second ad or grant the reward twice while the await is pending.
        /// </summary>
        private async void CollectButton_Tapped()
        {
            _collectButton.Enabled = false;
            _noButton.Enabled = false;

            bool showReward;

            // Without a rewarded ad, the reward is granted directly. Otherwise the music fades,
            // the scene is hidden while the ad shows and restored afterwards, and the reward is
            // granted only if the ad call returns true; Hide runs either way.
            if (!AdManager.Instance.CanShowRewardedAd)
            {
                showReward = true;
            }
            else
            {
                SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1));

                Scene.Visible = false;
                showReward = await AdManager.Instance.ShowRewardedAdAsync(); // will show an ad
                Scene.Visible = true;
            }

            if (showReward)
            {
                // Queues the reward for display, then adds it through CollectReward. Coin rewards
                // also credit their count as team points, and the earning is logged with the level
                // name.
                Journey.Main.QueueRewardForDisplay(_collectReward);
                Journey.Main.CollectReward(_collectReward);

                if (_collectReward.IsCoins)
                {
                    EventManager.Instance.QueueTeamPoints(_collectReward.Count);
                }

                AnalyticsManager.Instance.EarnReward(
                    _collectReward,
                    SourceCategory.LevelReward,
                    _levelName);
            }

            Hide();
        }

        /// <summary>
        /// Declining grants nothing; it waits for the optional streak hint and then closes the
        /// view.
        /// </summary>
        private async void NoButton_Tapped()
        {
            _collectButton.Enabled = false;
            _noButton.Enabled = false;

            await ShowStreakHint();

            Hide();
        }

        /// <summary>
        /// Only with multiplier 1 does this remove the decline button, scale the hint in from zero
        /// over 250 ms with ease-out, and wait three seconds on the game timer. With any other
        /// multiplier it completes immediately, so declining closes the view at once.
        /// </summary>
        private async Task ShowStreakHint()
        {
            if (_streakMultiplier == 1)
            {
                _noButton.Visible = false;
                _hintLabel.ScaleFrom(
                    Vector2.Zero,
                    Vector2.One,
                    TimeSpan.Zero,
                    TimeSpan.FromMilliseconds(250),
                    default,
                    default,
                    new CubicEase(EasingMode.EaseOut),
                    false);

                _hintLabel.Visible = true;

                await _gameTimer.DelayAsync(TimeSpan.FromSeconds(3));
            }
        }
    }
}
