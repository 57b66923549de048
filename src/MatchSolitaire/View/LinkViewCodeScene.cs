/*
 * Screen on the old device that asks the game client for a link code and shows it with a
 * five-minute countdown while the player enters it on the new device. Each arrival resets the code
 * to a "..." placeholder and clears the countdown, then starts the request without waiting for it.
 * When the request finishes, the code label shows the check-digit-encoded code and the countdown
 * starts, or the label shows "---" on failure. The Done button just navigates back.
 */
using System;
using System.Threading.Tasks;
using MatchSolitaire.Client;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class LinkViewCodeScene : PopoverScene
    {
        #region LayoutElements

        private TextBlock _instructionsTextBlock;
        private Label _codeHeading;
        private Label _codeLabel;
        private Label _timeHeading;
        private CountdownLabel _timeLabel;
        private TextButton _doneButton;

        #endregion

        public LinkViewCodeScene(GameBase game) : base(game)
        {
        }

        #region Element Construction

        public override void Load()
        {
            base.Load();

            _instructionsTextBlock = new TextBlock
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("LEAVE THIS SCREEN OPEN AND ENTER THE LINK CODE ON THE NEW DEVICE"),
            };
            AddChild(_instructionsTextBlock);

            _codeHeading = new Label { Font = Theme.SmallFont, Origin = Origin.Center, TextOrigin = Origin.Center, Text = LocalizableString.Localize("LINK CODE") };
            AddChild(_codeHeading);
            
            _codeLabel = new Label { Font = Theme.LargeFont, Origin = Origin.Center, TextOrigin = Origin.Center };
            AddChild(_codeLabel);

            _timeHeading = new Label { Font = Theme.SmallFont, Origin = Origin.Center, TextOrigin = Origin.Center, Text = LocalizableString.Localize("TIME REMAINING") };
            AddChild(_timeHeading);

            _timeLabel = new CountdownLabel { Font = Theme.NormalFont, Origin = Origin.Center, TextOrigin = Origin.Center };
            AddChild(_timeLabel);

            _doneButton = new TextButton {
                Font = Theme.LargeFont,
                Text = LocalizableString.Localize("DONE"),
                BorderWidth = 1,
                Origin = Origin.Center, TextOrigin = Origin.Center, TappedAction = DoneButton_Tapped,
                AutoDisable = false
            };
            AddChild(_doneButton);
        }

        public override void Measure()
        {
            base.Measure();

            // The text width is three quarters of the scene but never more than 300, for example
            // 270 on a 360-wide scene.
            _instructionsTextBlock.Size = new Size(Math.Min(300, Size.Width * 3 / 4), 120);
            _codeHeading.Size = new Size(Size.Width / 2, 20);
            _codeLabel.Size = new Size(Size.Width * 3 / 4, 60);
            _timeHeading.Size = new Size(Size.Width / 2, 20);
            _timeLabel.Size = new Size(Size.Width * 3 / 4, 40);
            _doneButton.Size = new Size(220, 50);
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center.ToVector2();

            // The screen is laid out in vertical bands: instructions at a quarter of the height,
            // the code pair at half, the timer pair at two thirds, and Done at five sixths. On a
            // 600-high scene that gives 150, then 288 and 316, then 390 and 415, then 500.
            _instructionsTextBlock.Position = new Vector2(center.X, Size.Height / 4);
            var codeCenter = new Vector2(center.X, Size.Height / 2);
            _codeHeading.Position = codeCenter + new Vector2(0, -12);
            _codeLabel.Position = codeCenter + new Vector2(0, 16);
            var timeCenter = new Vector2(center.X, Size.Height * 2 / 3);
            _timeHeading.Position = timeCenter + new Vector2(0, -10);
            _timeLabel.Position = timeCenter + new Vector2(0, 15);
            _doneButton.Position = new Vector2(center.X, Size.Height * 5 / 6);
        }

        #endregion Element Construction

        internal void ApplyThemeMode()
        {
            _instructionsTextBlock.ForegroundColor = Theme.AccentColor2;
            _codeHeading.ForegroundColor = Theme.AccentColor2;
            _codeLabel.ForegroundColor = Theme.NormalTextColor;
            _timeHeading.ForegroundColor = Theme.AccentColor2;
            _timeLabel.ForegroundColor = Theme.NormalTextColor;
            _doneButton.ForegroundColor = Theme.NormalTextColor;
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Clear the code
            ApplyThemeMode();
            // The placeholder is set before the request, so a code from a previous visit is not
            // shown while the new one loads.
            _codeLabel.Text = "...";
            // Setting default(DateTime) clears the countdown target until a new code arrives.
            _timeLabel.UtcEventTime = default(DateTime);

            // Create the link code
            CreateLinkCodeAsync();
        }

        /// <summary>
        /// Only a Success result fills in the code and the deadline. The deadline is 5 minutes
        /// after the response arrives, in UTC.
        /// </summary>
        private async Task CreateLinkCodeAsync()
        {
            var result = await MatchSolitaire.Client.GameClient.Instance.TryCreateLinkCodeAsync();
            if (result.ErrorCode == ErrorCode.Success) {
                // The displayed code includes a check digit, which the entering screen verifies
                // with TryDecodeValueWithCheckDigit before sending.
                _codeLabel.Text = VerhoeffCheckDigitEncoding.EncodeValueWithCheckDigit(result.LinkCode);
                _timeLabel.UtcEventTime = DateTime.UtcNow + TimeSpan.FromMinutes(5);
            }
            else {
                _codeLabel.Text = "---";
            }
        }

        #region UI Action Handlers

        private void DoneButton_Tapped()
        {
            Close();
        }

        private void Close()
        {
            if (Navigation.CanNavigateBack) {
                Navigation.NavigateBack();
            }
        }

        #endregion UI Action Handlers

        /// <summary>
        /// Splits text into dash-separated groups of four from the right, for example "12345678"
        /// becomes "1234-5678".
        /// </summary>
        private string AddDashes(string text)
        {
            if(string.IsNullOrEmpty(text)) {
                return text;
            }
            var sb = new System.Text.StringBuilder(text);
            for (int i = sb.Length - 4; i > 0; i-=4) {
                sb.Insert(i, "-");
            }
            return sb.ToString();
        }
    }
}
