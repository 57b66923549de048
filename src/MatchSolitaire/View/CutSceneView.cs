/*
 * Shows a modal cut-scene panel with a header, main text, a win count, a day-streak line and one
 * button. ShowAsync fills the texts from a CutSceneInfo and the daily challenge counts, makes the
 * view the scene's modal control, starts music and an optional voice-over, and returns a task.
 * That task completes when the button is tapped and Hide runs; WaitForClose lets other code await
 * the same task. Load creates the children, so it must run before ShowAsync, Measure, Arrange or
 * ApplyThemeMode, and Arrange relies on the sizes that Measure sets.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using MatchSolitaire.ViewModel;
using System;
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
    public sealed class CutSceneView : Control
    {
        private TextBlock _headerTextBlock;
        private TextButton _nextButton;
        private TextBlock _mainTextBlock;
        private Label _streakLabel;
        private Label _multiplierLabel;
        private Rectangle _panelBounds;
        /// <summary>
        /// Holds the pending show; Hide completes it with true, and it is null while nothing is
        /// showing, which makes WaitForClose return at once.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        private GameTimer _gameTimer;

        public CutSceneView()
        {
            _gameTimer = new GameTimer();
            HitTestVisible = true;
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            _headerTextBlock = new TextBlock
            {
                Font = Theme.TitleFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                LineBreakMode = LocalizableString.LineBreakMode,
            };
            AddChild(_headerTextBlock);

            _nextButton = new TextButton
            {
                Font = Theme.LargeFont,
                Text = LocalizableString.Localize("THAT'S RIGHT"),
                BorderWidth = 1,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = OkButton_Tapped,
            };
            AddChild(_nextButton);

            _mainTextBlock = new TextBlock
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                LineBreakMode = LocalizableString.LineBreakMode,
            };
            AddChild(_mainTextBlock);

            _streakLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_streakLabel);

            _multiplierLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_multiplierLabel);
        }

        public override void Measure()
        {
            base.Measure();

            // The header width follows the view but is capped at 500, e.g. a 400-wide view gives
            // 340 and a 900-wide view gives 500.
            _headerTextBlock.Size = new Size(Math.Min(Size.Width - 60, 500), 120);
            _mainTextBlock.Size = new Size(260, 0);
            _streakLabel.Size = new Size(260, 40);
            _multiplierLabel.Size = new Size(260, 40);
            _nextButton.Size = new Size(220, 50);
        }

        public override void Arrange()
        {
            base.Arrange();

            var centerPoint = RenderBounds.Center.ToVector2();
            _headerTextBlock.Position = new Vector2(centerPoint.X, 60);
            _mainTextBlock.Position = new Vector2(centerPoint.X, centerPoint.Y);

            // The labels sit about two thirds of the way down, e.g. a height of 900 puts the
            // streak label at 575 and the multiplier label at 620.
            var labelY = Size.Height * 2 / 3 - 25;
            _streakLabel.Position = new Vector2(centerPoint.X, labelY);
            _multiplierLabel.Position = new Vector2(centerPoint.X, labelY + 45);

            _nextButton.Position = new Vector2(centerPoint.X, Size.Height - 60);

            // The panel runs from the main text down to the multiplier label and grows by 20 on
            // every side. It uses the positions set just above, so it must stay after them.
            _panelBounds = Rectangle.Union(_mainTextBlock.Bounds, _multiplierLabel.Bounds);
            _panelBounds.Inflate(20, 20);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);
        }

        public Task ShowAsync(CutSceneInfo info)
        {
            // The view stays the scene's modal control, without blur, until Hide sets it back to
            // null.
            Scene.IsModalBlurEnabled = false;
            Scene.ModalControl = this;

            _headerTextBlock.Text = info.HeaderText;
            _mainTextBlock.Text = info.MainText;
            _nextButton.Text = info.ButtonText;

            var challenge = DailyChallenge.Instance;
            var completedCount = challenge.GetCompletedCount();
            // The singular or plural form is chosen by the count, e.g. 1 gives "1 WIN" and 3 gives
            // "3 WINS".
            _streakLabel.Text = LocalizableString.FormatPlural("{0} WIN", "{0} WINS", completedCount);
            _multiplierLabel.Text = LocalizableString.Formattable($"{challenge.GetStreakCount()} DAY STREAK!");
            // The texts have just changed, so the layout is invalidated for new sizes and
            // positions.
            InvalidateLayout();

            OnShow();

            Visible = true;

            if (info.VoiceOverKey != VoiceOverKey.None)
            {
                Theme.VoiceOverManager.Play(info.VoiceOverKey);
            }

            // The source is created after the view is shown, and its task finishes only when Hide
            // runs.
            _tcs = new TaskCompletionSource<bool>();
            return _tcs.Task;
        }

        void Hide()
        {
            Scene.ModalControl = null;

            Visible = false;
            OnHide();

            // _tcs is cleared before SetResult, so continuations that run during SetResult see no
            // pending show, and a new source they create is not wiped.
            var tcs = _tcs;
            _tcs = null;
            tcs?.SetResult(true);
        }

        public async Task WaitForClose()
        {
            // Takes a snapshot of the pending task: it returns at once when nothing is showing and
            // otherwise waits until Hide completes it.
            var tcs = _tcs;

            if (_tcs == null)
            {
                return;
            }

            await tcs.Task;
        }

        void OnShow()
        {
            // Play music.
            SoundPlayerQueue.Default.Play(Theme.ChallengeWinMusic, loop: false);
        }

        void OnHide()
        {
        }

        void OkButton_Tapped()
        {
            // Tapping the button only closes the view, which also completes the task from
            // ShowAsync.
            Hide();
        }

        internal void ApplyThemeMode()
        {
            // Colours are read from the theme at call time, so a later theme change shows only
            // after this is called again.
            _headerTextBlock.ForegroundColor = Theme.NormalTextColor;
            _headerTextBlock.ShadowColor = Theme.AccentColor2;
            var textColor = Theme.DialogTextColor;
            _mainTextBlock.ForegroundColor = textColor;
            _streakLabel.ForegroundColor = textColor;
            _multiplierLabel.ForegroundColor = textColor;
            _nextButton.ForegroundColor = Theme.NormalTextColor;
        }
    }
}
