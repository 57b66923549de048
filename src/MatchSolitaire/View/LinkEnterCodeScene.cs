/*
 * Screen on the new device where the player enters a 14-digit link code shown on the old device
 * and links the two devices. On arrival it clears the keypad and shows two instruction panels one
 * after the other, and keypad edits echo into the code label in dashed groups of four. The link
 * button checks the code's length and check digit locally, then asks the game client to link, and
 * reports the outcome through the same instruction view via ShowInstructions. On success it pops
 * the whole navigation stack and starts a progress sync. Any other server outcome closes this
 * scene, while a malformed code leaves it open for another try.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using MatchSolitaire.Client;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class LinkEnterCodeScene : PopoverScene
    {
        #region LayoutElements

        private RoundButton _backButton;
        private Label _codeLabel;
        private TextButton _linkButton;

        private NumberKeypad _numberKeypad;
        private InstructionsView _instructionsView;

        #endregion

        public LinkEnterCodeScene(GameBase game) : base(game)
        {
        }

        #region Element Construction

        public override void Load()
        {
            base.Load();

            _backButton = new RoundButton
                { Image = Theme.BackButtonTexture, Origin = Origin.Center, TappedAction = BackButton_Pressed, LongPressAction = BackButton_Pressed, HitTestShapeIsRound = false };
            AddChild(_backButton);

            _codeLabel = new Label { Font = Theme.XLargeFont, Origin = Origin.Center, TextOrigin = Origin.Center };
            AddChild(_codeLabel);

            _linkButton = new TextButton {
                Font = Theme.LargeFont,
                Text = LocalizableString.Localize("LINK"),
                BorderWidth = 1, Origin = Origin.Center, TextOrigin = Origin.Center, TappedAction = LinkButton_Tapped,
                AutoDisable = false
            };
            AddChild(_linkButton);

            // Fourteen digits matches the exact length that LinkButton_Tapped requires before
            // decoding.
            _numberKeypad = new NumberKeypad { Origin = Origin.BottomCenter, MaxLength = 14 };
            _numberKeypad.TextChanged += NumberKeypad_TextChanged;
            AddChild(_numberKeypad);

            // The view starts hidden, and ShowInstructions displays it for every message on this
            // screen.
            _instructionsView = new InstructionsView
            {
                Origin = Origin.Center,
                Visible = false
            };
            AddChild(_instructionsView);
        }

        public override void Measure()
        {
            base.Measure();
            _backButton.Size = new Size(40);
            _codeLabel.Size = new Size(Size.Width * 3 / 4, 60);
            _linkButton.Size = new Size(220, 50);

            _numberKeypad.Size = new Size(320, 340);
            // The width is fixed at 320, and the view keeps whatever height it already has.
            _instructionsView.Size = new Size(320, _instructionsView.Size.Height);
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center.ToVector2();

            _linkButton.Position = new Vector2(center.X, Size.Height - _linkButton.Size.Height / 2 - 25);
            _numberKeypad.Position = new Vector2(center.X, _linkButton.Bounds.Top - 5);

            // The instructions sit at a quarter of the height in landscape and a third in
            // portrait, for example 150 or 200 on a 600-high scene.
            if (LayoutMetrics.Current.IsLandscape) {
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 4);
            }
            else {
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 3);
            }
            // This runs after the keypad is placed, because the code label is centred against the
            // keypad's top.
            ArrangeTopBar();
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);
            ArrangeTopBar();
        }
        
        private void ArrangeTopBar()
        {
            var windowBounds = WindowBounds;
            var safeAreaBounds = SafeAreaBounds;

            // The back button is placed 20 inside the safe area's left edge, with its centre 12
            // plus half its height below the safe top.
            var topInset = new Thickness(safeAreaBounds.Left - windowBounds.Left + 20, 2, windowBounds.Right - safeAreaBounds.Right + 15, 0);

            var topY = safeAreaBounds.Top + topInset.Top + _backButton.Size.Height / 2 + 10;
            _backButton.Position = new Vector2(windowBounds.Left + topInset.Left + _backButton.Size.Width / 2, topY);
            if (LayoutMetrics.Current.IsLandscape) {
                _codeLabel.Position = new Vector2(windowBounds.Center.X, (_backButton.Bounds.Top + _numberKeypad.Bounds.Top) / 2);
            }
            else {
                _codeLabel.Position = new Vector2(windowBounds.Center.X, (_backButton.Bounds.Bottom + _numberKeypad.Bounds.Top) / 2);
            }
        }

        #endregion Element Construction

        internal void ApplyThemeMode()
        {
            _backButton.ForegroundColor = Theme.NormalTextColor;
            _codeLabel.ForegroundColor = Theme.NormalTextColor;
            _linkButton.ForegroundColor = Theme.NormalTextColor;
            _numberKeypad.ApplyThemeMode();
            _numberKeypad.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// This method is async void, so navigation returns before the panels close. The second
        /// panel appears only after the first panel's ShowAsync completes.
        /// </summary>
        public override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            _numberKeypad.Clear();
            ApplyThemeMode();

            // Show the instructions
            string text = LocalizableString.Localize("LINKING A DEVICE IS A PERMANENT OPERATION THAT CANNOT BE UNDONE.");
            string buttonText = LocalizableString.Localize("GOT IT");
            await ShowInstructions(text, buttonText: buttonText);
            text = LocalizableString.Localize("ENTER THE LINK CODE SHOWN ON YOUR OLD DEVICE AND PRESS THE LINK BUTTON.");
            buttonText = LocalizableString.Localize("GOT IT");
            await ShowInstructions(text, buttonText: buttonText);
        }

        #region UI Action Handlers

        private void BackButton_Pressed()
        {
            Close();
        }

        private void Close()
        {
            if (Navigation.CanNavigateBack) {
                Navigation.NavigateBack();
            }
        }

        private async void LinkButton_Tapped()
        {
            // The button is disabled first, so a second tap cannot start another request while
            // this one is awaited. Only the malformed-code path turns it back on; every other path
            // closes the scene.
            _linkButton.Enabled = false;

            // Verify check digit and try to decode code
            string codeText = _numberKeypad.StringValue;
            ulong linkCode;
            // The length is checked before decoding, so a 13-digit entry is rejected without
            // calling the decoder. linkCode is used only when the decoder returns true.
            if (codeText.Length == 14 && VerhoeffCheckDigitEncoding.TryDecodeValueWithCheckDigit(codeText, out linkCode)) {
                // Try linking device
                ErrorCode errorCode = await MatchSolitaire.Client.GameClient.Instance.TryLinkDeviceAsync(linkCode);
                if (errorCode == ErrorCode.Success) {
                    // Show confirm
                    var text = LocalizableString.Localize("DEVICE SUCCESSFULLY LINKED.");
                    var buttonText = LocalizableString.Localize("OK");
                    await ShowInstructions(text, buttonText: buttonText);

                    // Go back to menu
                    while (Navigation.CanNavigateBack) {
                        Navigation.NavigateBack();
                    }

                    // Process sync
                    MatchSolitaire.Client.GameClient.Instance.ResetSyncTimer();
                    MatchSolitaire.Client.GameClient.Instance.SyncProgressAsync();
                }
                else if (errorCode == ErrorCode.LinkingLimitExceeded) {
                    var text = LocalizableString.Localize("THIS IS THE OLD DEVICE. GO BACK AND CHOOSE THE \"OLD DEVICE\" OPTION TO COMPLETE THE LINK.");
                    var buttonText = LocalizableString.Localize("GOT IT");
                    await ShowInstructions(text, buttonText: buttonText);
                }
                else if (errorCode > ErrorCode.Success) {
                    // Show alert
                    var text = LocalizableString.Localize("THAT LINK CODE ISN'T VALID.");
                    var buttonText = LocalizableString.Localize("GOT IT");
                    await ShowInstructions(text, buttonText: buttonText);
                }
                else if (errorCode != ErrorCode.Success) {
                    // Show alert
                    var text = LocalizableString.Localize("UH-OH. SOMETHING WENT WRONG. TRY AGAIN LATER.");
                    var buttonText = LocalizableString.Localize("GOT IT");
                    await ShowInstructions(text, buttonText: buttonText);
                }

                // This is reached after any server response. On success it has no effect, because
                // the navigation stack was already emptied.
                Close();
            }
            else {
                var text = LocalizableString.Localize("THAT ISN'T A VALID LINK CODE. MAKE SURE YOU ENTERED IT CORRECTLY.");
                var buttonText = LocalizableString.Localize("GOT IT");
                await ShowInstructions(text, buttonText: buttonText);

                // Reenable link button
                _linkButton.Enabled = true;
            }
        }

        #endregion UI Action Handlers

        /// <summary>
        /// Empty text shows "0". Otherwise the text is grouped with dashes, for example
        /// "12345678901234" becomes "12-3456-7890-1234".
        /// </summary>
        private void NumberKeypad_TextChanged(object sender, string text)
        {
            if (string.IsNullOrEmpty(text)) {
                _codeLabel.Text = "0";
            }
            else {
                _codeLabel.Text = AddDashes(text);
            }
        }

        /// <summary>
        /// Groups the text in fours from the right, inserting from right to left so earlier
        /// positions don't shift.
        /// </summary>
        private string AddDashes(string text)
        {
            if(string.IsNullOrEmpty(text)) {
                return text;
            }
            var sb = new StringBuilder(text);
            for (int i = sb.Length - 4; i > 0; i-=4) {
                sb.Insert(i, "-");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Plays the voice-over only when a key is given, and hides an already visible panel so the
        /// new text replaces it. The returned task completes when ShowAsync's task completes. All
        /// options pass straight through; this scene only ever sets text and buttonText.
        /// </summary>
        private async Task ShowInstructions(string text, Vector2 translation = default(Vector2), VoiceOverKey voiceOverKey = VoiceOverKey.None, bool lightDismiss = false, string buttonText = null, bool? blurBackground = null, TimeSpan closeAfter = default(TimeSpan), bool isTriviaStyle = false)
        {
            if (voiceOverKey != VoiceOverKey.None) {
                Theme.VoiceOverManager.Play(voiceOverKey);
            }

            if (_instructionsView.Visible) {
                _instructionsView.Hide();
            }

            await _instructionsView.ShowAsync(text, translation, lightDismiss, buttonText, blurBackground, closeAfter, isTriviaStyle);
        }
    }
}
