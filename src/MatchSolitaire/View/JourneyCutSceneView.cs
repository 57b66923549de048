/*
 * Shows a full-screen modal announcing an unlocked episode: a title, the theme's name, an animated
 * collectible and a Continue button. ShowAsync fills in the content, starts a 250 ms fade-in,
 * schedules the theme's sounds on a GameTimer and returns a task. Update advances the timer and
 * the fade each frame, so neither the sounds nor the fade progress unless the scene keeps calling
 * Update. Tapping Continue runs Hide, which clears the modal, stops animations and fades out the
 * sound queue, then completes the task with true.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class JourneyCutSceneView : Control
    {
        private Label _titleLabel;
        private Label _descriptionLabel;
        private CollectibleView _collectibleView;
        private TextButton _continueButton;

        /// <summary>
        /// Pending result for the current showing; ShowAsync creates it and Hide completes it and
        /// sets it back to null, so it is null while the view is hidden.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        /// <summary>
        /// Holds the delayed sound callbacks; it is advanced only from Update and emptied by
        /// StopAnimation.
        /// </summary>
        private GameTimer _gameTimer;

        private float _fadeOpacity;
        private FloatAnimation _fadeAnimation = new FloatAnimation();

        public JourneyCutSceneView()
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

            _descriptionLabel = new Label()
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_descriptionLabel);

            _collectibleView = new CollectibleView(CollectibleTheme.None)
            {
                Origin = Origin.Center,
            };
            AddChild(_collectibleView);

            _continueButton = new TextButton()
            {
                Font = Theme.LargeFont,
                BorderWidth = 1,
                Text = "CONTINUE",
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = ContinueButton_Tapped,
            };
            AddChild(_continueButton);
        }

        public override void Measure()
        {
            base.Measure();

            // Labels span the width minus 40 and are center-origin, leaving a 20-pixel margin on
            // each side.
            _titleLabel.Size = new Size(Size.Width - 40, 80);
            _descriptionLabel.Size = new Size(Size.Width - 40, 80);
            _collectibleView.Size = new Size(300, 400);
            _continueButton.Size = new Size(180, 50);
        }

        public override void Arrange()
        {
            base.Arrange();

            var rect = RenderBounds;
            var center = rect.Center.ToVector2();

            _titleLabel.Position = new Vector2(center.X, 60);
            _descriptionLabel.Position = new Vector2(center.X, 120);
            // The collectible is centered vertically and the button's center sits 60 above the
            // bottom edge.
            _collectibleView.Position = new Vector2(center.X, rect.Height / 2);
            _continueButton.Position = new Vector2(center.X, rect.Bottom - 60);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            // Opacity is pushed to the children only while the fade runs, so the last value stays
            // in place afterwards; the Continue button is not part of the fade.
            if (_fadeAnimation.IsRunning)
            {
                _fadeAnimation.Update(gameTime);
                _fadeOpacity = _fadeAnimation.Value;

                _titleLabel.Opacity = _fadeOpacity;
                _descriptionLabel.Opacity = _fadeOpacity;
                _collectibleView.Opacity = _fadeOpacity;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
        }

        public override void StopAnimation()
        {
            base.StopAnimation();

            // Clearing the timer drops any sound callback that ShowAsync scheduled but that has
            // not fired yet, so closing early plays nothing late.
            _gameTimer.Clear();
            _fadeAnimation.Stop();
            _fadeOpacity = 0;

            _collectibleView.StopAnimation();

            // Fades the looping sound out over one second instead of cutting it off.
            SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1));
        }

        internal void ApplyThemeMode()
        {
            _titleLabel.ForegroundColor = Theme.NormalTextColor;
            _descriptionLabel.ForegroundColor = Theme.NormalTextColor;

            _continueButton.ForegroundColor = Theme.NormalTextColor;
            _continueButton.BackgroundColor = Theme.AccentColor;
            _continueButton.BorderColor = Theme.AccentColor;
        }

        public Task ShowAsync(CollectibleTheme collectibleTheme)
        {
            // A null theme throws before any modal or animation state is changed.
            if (collectibleTheme == null) { throw new ArgumentNullException("collectibleTheme"); }

            // Becomes the scene's modal control without the blur used by the game menu.
            Scene.IsModalBlurEnabled = false;
            Scene.ModalControl = this;

            _fadeAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
            // Fades from 0 to 1 with no start delay over 250 ms.
            _fadeAnimation.Start(0, 1, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(250));

            _titleLabel.Text = "Episode Unlocked!";
            _descriptionLabel.Text = collectibleTheme.Name;
            _collectibleView.CollectibleTheme = collectibleTheme;
            _collectibleView.StartAnimation();
            _collectibleView.Visible = true;

            if (collectibleTheme.WinSound != null)
            {
                // The win sound is delayed 350 ms and the loop 150 ms, so the loop starts first
                // and the win sound plays over it.
                _gameTimer.Delay(TimeSpan.FromMilliseconds(350), () =>
                {
                    SoundService.Instance.Play(collectibleTheme.WinSound);
                });
            }

            if (collectibleTheme.LoopSound != null)
            {
                _gameTimer.Delay(TimeSpan.FromMilliseconds(150), () =>
                {
                    SoundPlayerQueue.Default.Play(collectibleTheme.LoopSound, true);
                });
            }

            Visible = true;

            // Each call creates a new source; Hide completes only the one stored most recently.
            _tcs = new TaskCompletionSource<bool>();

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
                tcs.SetResult(true);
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
            // Routes through StopAnimation so that hiding also stops the collectible, the timer
            // and the sound.
            StopAnimation();
        }

        private void ContinueButton_Tapped()
        {
            Hide();
        }
    }
}
