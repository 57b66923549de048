/*
 * Shows a modal panel of instruction text with an optional OK button, sized to the text and popped
 * in with a scale animation. Load must run before Show, since it creates the text block and button
 * that Show sets up. A showing ends through Close, reached from the button, a light-dismiss press,
 * Hide, or the close-after timer. Close clears the scene's modal control, hides the view and, if
 * ShowAsync started the showing, completes its task with the button id. ShowAsync allows only one
 * pending showing at a time.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Diagnostics;
using Microsoft.Xna.Framework;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    /// <summary>
    /// A modal view that displays text instructions to the player
    /// </summary>
    public sealed class InstructionsView : Control
    {
        /// <summary>
        /// Result of a showing: Ok for the button, None for light dismiss, Hide or the close-after
        /// timer.
        /// </summary>
        public enum ButtonId
        {
            None,
            Ok
        }

        private TextBlock _textBlock;
        private TextButton _okButton;
        /// <summary>
        /// True when a press can dismiss the view. Show sets it from lightDismiss or, when that is
        /// null, from whether there is no button.
        /// </summary>
        private bool _lightDismissEnabled;
        private GameTimer _gameTimer;
        /// <summary>
        /// Trivia style changes the text color, the background texture and the minimum padding in
        /// Autosize.
        /// </summary>
        private bool IsTriviaStyle;

        /// <summary>
        /// Creates an instance of InstructionsView
        /// </summary>
        public InstructionsView()
        {
            HitTestVisible = true;
            Visible = false;
        }

        /// <summary>
        /// Gets the ThemeManager singleton instance
        /// </summary>
        ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            base.Load();

            _gameTimer = new GameTimer();

            // Instruction text
            _textBlock = new TextBlock
            {
                Font = Theme.LargeFont,
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                LineBreakMode = LocalizableString.LineBreakMode
            };
            AddChild(_textBlock);

            // Ok button
            _okButton = new TextButton
            {
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Font = Theme.LargeFont,
                TappedAction = OkButton_Tapped,
                AutoDisable = true,
                AutoSize = true,
                Visible = false
            };
            AddChild(_okButton);
        }

        /// <summary>
        /// Gives the text block a 20 px margin on each side and holds the button to three quarters
        /// of the width and 45 px of height.
        /// </summary>
        public override void Measure()
        {
            base.Measure();

            // Text block
            _textBlock.Size = new Size(Size.Width - 40, _textBlock.Size.Height);

            // Ok button
            _okButton.MaxSize = new Size((Size.Width * 3) / 4, 45);
            _okButton.Size = _okButton.MaxSize;
        }

        public override void Arrange()
        {
            base.Arrange();
            // Height depends on the measured text, so sizing runs here after the base arrange and
            // again from Show.
            Autosize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // The trivia background starts at the control's own top-left and is 30 px taller than
            // the view, so its tail reaches below the panel.
            if(IsTriviaStyle)
            {
                Rectangle backgroundRect = new Rectangle(0, 0, Size.Width, Size.Height + 30);
                context.DrawTexture(Theme.DialogBackgroundWithTailTexture, backgroundRect, Theme.ControlBackgroundColor);
            }
            else
            {
                context.DrawTexture(Theme.DialogBackgroundTexture, RenderBounds, Theme.DialogBackgroundColor);
            }
        }

        void Autosize()
        {
            _textBlock.Measure();

            // With the button, the height is the text height plus 110. For example, text 100 px
            // high gives a 210 px panel, the text centered at y 75, and the button's top at 145,
            // so its 45 px height ends 20 px above the bottom.
            if (_okButton.Visible)
            {
                // Expand for ok button
                Size = new Size(Size.Width, _textBlock.Size.Height + 20 + 90);

                Vector2 center = RenderBounds.Center.ToVector2();
                _textBlock.Position = new Vector2(center.X, (Size.Height - 60) / 2);
                _okButton.Position = new Vector2(center.X, Size.Height - 65);
            }
            else
            {
                // Without a button, the panel is at least 70 px high. Text 25 px high gives 70,
                // and text 60 px high gives 90, or 100 in trivia style.
                Size = new Size(Size.Width, Math.Max(70, _textBlock.Size.Height + (IsTriviaStyle ? 40 : 30)));
                Vector2 center = RenderBounds.Center.ToVector2();
                _textBlock.Position = center;
            }

            // If the translated top would be above zero, the translation is reset so the top sits
            // at y 10. This also sets any horizontal translation back to zero.
            if (Bounds.Top + Translation.Y < 0)
            {
                Translation = new Vector2(0, -Bounds.Top + 10);
            }
        }

        void OkButton_Tapped()
        {
            Close(ButtonId.Ok);
        }

        void LightDismiss()
        {
            Close(ButtonId.None);
        }

        /// <summary>
        /// Closes the modal view
        /// </summary>
        void Close(ButtonId result)
        {
            Trace.Write(WellKnownTraceSource.Debug, "Closed modal instructions view.");

            if (Scene.ModalControl != null)
                Scene.ModalControl = null;
            Visible = false;
            _gameTimer.Clear();

            // _tcs is cleared before the task completes, so a continuation that calls ShowAsync
            // again at once does not hit the already-displayed check.
            TaskCompletionSource<ButtonId> tcs = _tcs;
            if(tcs != null)
            {
                _tcs = null;
                tcs.TrySetResult(result);
            }
        }

        TaskCompletionSource<ButtonId> _tcs;

        public Task<ButtonId> ShowAsync(string text, Vector2 translation = default(Vector2), bool? lightDismiss = null, string buttonText = null, bool? blurBackground = null, TimeSpan closeAfter = default, bool isTriviaStyle = false)
        {
            // Only one awaited showing is allowed at a time. A second call before Close throws,
            // naming the text and button text currently shown.
            if (_tcs != null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Modal instructions already displayed. '{_textBlock?.Text}'/'{_okButton?.Text}'"));
            }

            Show(text, translation, lightDismiss, buttonText, blurBackground, closeAfter, isTriviaStyle);

            // The task is created after Show, so if Show throws, no pending task is left behind.
            _tcs = new TaskCompletionSource<ButtonId>();
            return _tcs.Task;
        }

        /// <summary>
        /// Displays a modal view
        /// </summary>
        /// <param name="text">text to display</param>
        /// <param name="translation">the view's translation</param>
        /// <param name="lightDismiss">true if the view can be dismissed by tapping outside the boundary</param>
        /// <param name="buttonText">the text displayed on the button at the bottom of the view</param>
        public void Show(string text, Vector2 translation = default(Vector2), bool? lightDismiss = false, string buttonText = null, bool? blurBackground = null, TimeSpan closeAfter = default(TimeSpan), bool isTriviaStyle = false)
        {
            Translation = translation;
            IsTriviaStyle = isTriviaStyle;

            if (IsTriviaStyle)
            {
                _textBlock.ForegroundColor = Theme.NormalTextColor;
            }
            else
            {
                _textBlock.ForegroundColor = Theme.DialogTextColor;
            }
            
            _textBlock.LineBreakMode = LocalizableString.LineBreakMode;
            _textBlock.Text = text;
            Trace.Write(WellKnownTraceSource.Debug, $"Showing modal instructions view, '{text}'...");

            // When lightDismiss is null, a view without a button can be dismissed by a press and a
            // view with one cannot. Show's own default is false, while ShowAsync passes null by
            // default.
            _lightDismissEnabled = lightDismiss.HasValue ? lightDismiss.Value : buttonText == null;

            // Default is to blur the backgound if we're presenting a button.  The iOS review
            // team disagreed with the blur effect for the invite dialog because they
            // couldn't tell what the dialog was going to do.
            if (!blurBackground.HasValue)
                blurBackground = buttonText != null;

            // The view becomes modal only when the player can dismiss it, by a press or by the
            // button. Otherwise any modal control is cleared, and the view stays up until Hide or
            // the close-after delay.
            if (_lightDismissEnabled || buttonText != null)
                Scene.SetModalControl(this, blurBackground.Value, Theme.ControlBackgroundColor, true);
            else
                Scene.ModalControl = null;

            // Ok button
            if (buttonText != null)
            {
                _okButton.Text = buttonText;
                _okButton.BorderWidth = 1.0f;
                _okButton.ForegroundColor = Theme.NormalTextColor;
                _okButton.Visible = true;
                _okButton.Enabled = true;

                Trace.Write(WellKnownTraceSource.Debug, $"Added button with text '{buttonText}'");
            }
            else
            {
                _okButton.Visible = false;
            }

            // Automatically close if specified
            if(closeAfter != default(TimeSpan))
            {
                // A zero closeAfter means no automatic close. Otherwise Hide runs after the delay
                // and completes any pending task with None.
                _gameTimer.Delay(closeAfter, Hide);
            }

            // The size is final before the view becomes visible, so the 250 ms ease-out scale from
            // zero animates the final layout.
            Autosize();
            Visible = true;

            ScaleFrom(Vector2.Zero, Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, null, new CubicEase(EasingMode.EaseOut), false);
        }

        public void Hide()
        {
            Close(ButtonId.None);
        }

        /// <inheritdoc/>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Only the first press of a gesture, on an enabled view that allows light dismiss, is
            // checked here. Everything else goes to the base handler.
            if(Enabled && e.State == PointerEventState.Began &&
                _lightDismissEnabled)
            {
                bool handled = false;
                // With the button visible, only a press outside the panel dismisses it, so presses
                // on the panel still reach the button. Without the button, any press dismisses.
                if (_okButton.Visible)
                {
                    if(!HitTest(e))
                    {
                        handled = true;
                    }
                }else
                {
                    handled = true;
                }

                if (handled)
                {
                    // Returning true consumes the press, so it does not also reach controls
                    // beneath the modal view.
                    LightDismiss();
                    return true;
                }
            }

            return base.HandlePointerPressed(e);
        }
    }
}
