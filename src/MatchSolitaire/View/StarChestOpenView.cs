/*
 * Shows a star-chest reward as a blurred modal popup: a title, a congratulation line, the reward's
 * icon and count, and Collect and Triple Reward buttons. ShowAsync fills in the content, starts a
 * 250 ms fade-in and returns a task that completes with the reward that was actually credited.
 * Collect credits the reward as it is. The ad button plays a rewarded ad with the scene hidden,
 * triples the reward if the ad succeeds, and then credits it. Both paths disable both buttons
 * first, credit Journey.Main, log the reward to analytics and then call Hide, which completes the
 * task.
 */
using System;
using System.Threading.Tasks;
using MatchSolitaire.Analytics;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MatchSolitaire.View
{
    public sealed class StarChestOpenView : Control
    {
        private Label _titleLabel;
        private Label _congratsLabel;
        private Image _rewardImage;
        private Label _unitsLabel;
        private TextButton _collectButton;
        private TextButton _rewardedAdButton;

        /// <summary>
        /// Completed by Hide with _reward, so a caller awaiting ShowAsync receives the tripled
        /// reward when the ad was watched.
        /// </summary>
        private TaskCompletionSource<Reward> _tcs;
        private GameTimer _gameTimer;

        private float _fadeOpacity;
        private FloatAnimation _fadeAnimation = new FloatAnimation();
        /// <summary>
        /// Replaced with the tripled reward after a successful ad, so the credited amount, the
        /// analytics entry and the task result all agree.
        /// </summary>
        private Reward _reward;

        public StarChestOpenView()
        {
            _gameTimer = new GameTimer();
            HitTestVisible = true;
        }

        private ThemeManager Theme { get { return ThemeManager.Instance; } }

        public override void Load()
        {
            base.Load();

            _titleLabel = new Label()
            {
                Font = Theme.XLargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_titleLabel);

            _congratsLabel = new Label()
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_congratsLabel);

            _rewardImage = new Image()
            {
                Origin = Origin.Center,
                ImageOrigin = Origin.Center,
                ForegroundColor = Color.White,
            };
            AddChild(_rewardImage);

            _unitsLabel = new Label()
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_unitsLabel);

            _collectButton = new TextButton()
            {
                Font = Theme.LargeFont,
                BorderWidth = 1,
                Text = "COLLECT",
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = CollectButton_Tapped,
            };
            AddChild(_collectButton);

            _rewardedAdButton = new TextButton()
            {
                Font = Theme.LargeFont,
                BorderWidth = 1,
                Text = "TRIPLE REWARD",
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = RewardedAdButton_Tapped,
            };
            AddChild(_rewardedAdButton);
        }

        public override void Measure()
        {
            base.Measure();

            // Full-width labels minus 40, which leaves a 20-pixel margin on each side because they
            // are center-origin.
            _titleLabel.Size = new Size(Size.Width - 40, 80);
            _congratsLabel.Size = new Size(Size.Width - 40, 80);
            _rewardImage.Size = new Size(100);
            _unitsLabel.Size = new Size(200, 40);
            _collectButton.Size = new Size(200, 50);
            _rewardedAdButton.Size = new Size(200, 50);
        }

        public override void Arrange()
        {
            base.Arrange();

            var rect = RenderBounds;
            var center = rect.Center.ToVector2();

            _titleLabel.Position = new Vector2(center.X, 60);
            _congratsLabel.Position = new Vector2(center.X, 120);
            _rewardImage.Position = center;
            // With 50-tall center-origin buttons, Collect spans from bottom minus 145 to bottom
            // minus 95 and the ad button from bottom minus 75 to bottom minus 25, leaving a
            // 20-pixel gap between them.
            _unitsLabel.Position = center + new Vector2(0, 80);
            _collectButton.Position = new Vector2(center.X, rect.Bottom - 120);
            _rewardedAdButton.Position = new Vector2(center.X, rect.Bottom - 50);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            // The fade covers the labels and the image; the two buttons stay fully opaque
            // throughout.
            if (_fadeAnimation.IsRunning)
            {
                _fadeAnimation.Update(gameTime);
                _fadeOpacity = _fadeAnimation.Value;

                _titleLabel.Opacity = _fadeOpacity;
                _congratsLabel.Opacity = _fadeOpacity;
                _rewardImage.Opacity = _fadeOpacity;
                _unitsLabel.Opacity = _fadeOpacity;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
        }

        public override void StopAnimation()
        {
            base.StopAnimation();

            _gameTimer.Clear();
            _fadeAnimation.Stop();
            _fadeOpacity = 0;

            SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1));
        }

        internal void ApplyThemeMode()
        {
            _titleLabel.ForegroundColor = Theme.NormalTextColor;
            _congratsLabel.ForegroundColor = Theme.NormalTextColor;
            _unitsLabel.ForegroundColor = Theme.NormalTextColor;

            _collectButton.ForegroundColor = Theme.NormalTextColor;
            _collectButton.BackgroundColor = Theme.AccentColor;
            _collectButton.BorderColor = Theme.AccentColor;

            _rewardedAdButton.ForegroundColor = Theme.NormalTextColor;
            _rewardedAdButton.BackgroundColor = Theme.AccentColor;
            _rewardedAdButton.BorderColor = Theme.AccentColor;
        }

        public Task<Reward> ShowAsync(Reward reward)
        {
            // A null reward throws before any modal or animation state is changed.
            if (reward == null) { throw new ArgumentNullException("reward"); }

            _reward = reward;

            Scene.IsModalBlurEnabled = true;
            Scene.ModalControl = this;

            _fadeAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
            _fadeAnimation.Start(0, 1, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(250));

            _titleLabel.Text = "Star Chest Reward";
            _congratsLabel.Text = "Congratulations!";
            // A reward with Count 5 reads "+5".
            _unitsLabel.Text = string.Format("+{0}", reward.Count);
            // The ad button is offered only if an ad can be shown at the moment ShowAsync runs;
            // this is not rechecked later.
            _rewardedAdButton.Visible = AdManager.Instance.CanShowRewardedAd;

            _rewardImage.Visible = true;
            // Power-ups pick the texture for their kind. A kind with no branch keeps whatever
            // Source was set before, coins use the coin texture, and any other reward hides the
            // image.
            if (reward.IsPowerUp)
            {
                if (reward.PowerUp == PowerUp.Swap)
                    _rewardImage.Source = Theme.SwapPowerUpButtonTexture;
                else if (reward.PowerUp == PowerUp.Sink)
                    _rewardImage.Source = Theme.SinkPowerUpButtonTexture;
                else if (reward.PowerUp == PowerUp.Shuffle)
                    _rewardImage.Source = Theme.ShufflePowerUpButtonTexture;
                else if (reward.PowerUp == PowerUp.Wild)
                    _rewardImage.Source = Theme.WildPowerUpButtonTexture;
                else if (reward.PowerUp == PowerUp.Collect)
                    _rewardImage.Source = Theme.CollectPowerUpButtonTexture;
            }
            else if (reward.IsCoins)
            {
                _rewardImage.Source = Theme.CoinTexture;
            }
            else
            {
                _rewardImage.Visible = false;
            }

            // Both buttons are re-enabled because the previous showing disabled them on tap.
            _collectButton.Enabled = true;
            _rewardedAdButton.Enabled = true;

            Visible = true;

            // Each call creates a new source; Hide completes only the one stored most recently.
            _tcs = new TaskCompletionSource<Reward>();

            return _tcs.Task;
        }

        private void Hide()
        {
            Scene.ModalControl = null;
            Visible = false;

            OnHide();

            // The field is copied and cleared before SetResult, so a continuation that runs inline
            // sees the view as closed and a second Hide completes nothing.
            var tcs = _tcs;
            _tcs = null;

            if (tcs != null)
            {
                tcs.SetResult(_reward);
            }
        }

        /// <summary>
        /// Returns at once when nothing is showing; otherwise awaits the same task that ShowAsync
        /// returned.
        /// </summary>
        public async Task WaitForClose()
        {
            var tcs = _tcs;
            if (_tcs == null) return;
            await tcs.Task;
        }

        private void OnHide()
        {
            // Stops the fade and the timer but, unlike StopAnimation, leaves the sound queue
            // playing.
            _fadeAnimation.Stop();
            _fadeOpacity = 0;
            _gameTimer.Clear();
        }

        private void CollectButton_Tapped()
        {
            // Both buttons are disabled before crediting, so a second tap in the same showing
            // cannot grant the reward twice.
            _collectButton.Enabled = false;
            _rewardedAdButton.Enabled = false;

            Journey.Main.CollectReward(_reward);

            AnalyticsManager.Instance.EarnReward(_reward, SourceCategory.ChestReward, "star_chest");

            Hide();
        }

        /// <summary>
        /// As an async void tap handler it returns at the await; the rest runs once the ad task
        /// completes, and both buttons stay disabled meanwhile.
        /// </summary>
        private async void RewardedAdButton_Tapped()
        {
            _collectButton.Enabled = false;
            _rewardedAdButton.Enabled = false;

            // Fade out sound effects
            SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1));

            // Ad interrupts game, so block out rendering
            Scene.Visible = false;

            // Show ad to user and give them a reward.
            var result = await AdManager.Instance.ShowRewardedAdAsync();

            // Restore rendering
            Scene.Visible = true;

            // Earn multiplied rewards if they watched the ad
            if (result)
            {
                // The reward is tripled only when the ad reports success; otherwise the original
                // reward is still credited.
                _reward = Reward.Multiply(_reward, 3);
            }

            Journey.Main.CollectReward(_reward);

            AnalyticsManager.Instance.EarnReward(_reward, SourceCategory.ChestReward, "star_chest");

            Hide();
        }

        private Rectangle GetWindowBounds()
        {
            var topLeft = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Left, Scene.Game.WindowBounds.Top));
            var bottomRight = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Right, Scene.Game.WindowBounds.Bottom));
            return new Rectangle((int)Math.Floor(topLeft.X), (int)Math.Floor(topLeft.Y), (int)Math.Ceiling(bottomRight.X - topLeft.X), (int)Math.Ceiling(bottomRight.Y - topLeft.Y));
        }
    }
}
