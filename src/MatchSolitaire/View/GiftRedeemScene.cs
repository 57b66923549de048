/*
 * Screen where the player types a numeric gift code on an on-screen keypad and redeems it. Keypad
 * edits flow through NumberKeypad_TextChanged into the large code label, which shows the digits in
 * dash-separated groups of four. The redeem button reads the keypad's numeric value and picks a
 * claim call by the range that number falls in. Layout runs in Measure and then Arrange, and the
 * top bar is placed last because the code label's position depends on the keypad's bounds.
 */
using System;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using System.Text;

namespace MatchSolitaire.View
{
    public sealed class GiftRedeemScene : PopoverScene
    {
        #region LayoutElements

        private RoundButton _backButton;
        private Label _codeLabel;
        private TextButton _sendButton;

        private NumberKeypad _numberKeypad;

        #endregion

        public GiftRedeemScene(GameBase game) : base(game)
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

            _sendButton = new TextButton {
                Font = Theme.LargeFont,
                Text = LocalizableString.Localize("REDEEM"),
                BorderWidth = 1, Origin = Origin.Center, TextOrigin = Origin.Center, TappedAction = RedeemButton_Tapped,
                AutoDisable = false
            };
            AddChild(_sendButton);

            // Thirteen digits is enough for every value in the promo range, all of which have 13
            // digits, and for the whole invitation range.
            _numberKeypad = new NumberKeypad { Origin = Origin.BottomCenter, MaxLength = 13 };
            _numberKeypad.TextChanged += NumberKeypad_TextChanged;
            AddChild(_numberKeypad);
        }

        public override void Measure()
        {
            base.Measure();
            _backButton.Size = new Size(40);
            _codeLabel.Size = new Size(Size.Width * 3 / 4, 60);
            _sendButton.Size = new Size(220, 50);

            _numberKeypad.Size = new Size(320, 340);
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center.ToVector2();

            // The send button's centre sits half its height plus 25 above the scene bottom.
            // Because the keypad uses a BottomCenter origin, its bottom edge then lands 5 above
            // the button's top.
            _sendButton.Position = new Vector2(center.X, Size.Height - _sendButton.Size.Height / 2 - 25);
            _numberKeypad.Position = new Vector2(center.X, _sendButton.Bounds.Top - 5);

            // This must run after the keypad is positioned, since the code label is centred
            // against the keypad's top edge.
            ArrangeTopBar();
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);
            // Only the top bar is placed again here, and it reuses the keypad bounds from the last
            // Arrange.
            ArrangeTopBar();
        }
        
        private void ArrangeTopBar()
        {
            var windowBounds = WindowBounds;
            var safeAreaBounds = SafeAreaBounds;

            // The left inset is the safe area's offset from the window edge plus 20, which keeps
            // the back button inside the safe area with a 20-pixel margin.
            var topInset = new Thickness(safeAreaBounds.Left - windowBounds.Left + 20, 2, windowBounds.Right - safeAreaBounds.Right + 15, 0);

            // Example: a safe top of 44, an inset of 2 and a 40-high button give a centre y of 44
            // + 2 + 20 + 10 = 76.
            var topY = safeAreaBounds.Top + topInset.Top + _backButton.Size.Height / 2 + 10;
            _backButton.Position = new Vector2(windowBounds.Left + topInset.Left + _backButton.Size.Width / 2, topY);
            // In landscape the label is centred between the back button's top and the keypad's
            // top. In portrait it is centred in the gap between the button's bottom and the
            // keypad.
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
            _sendButton.ForegroundColor = Theme.NormalTextColor;
            _numberKeypad.ApplyThemeMode();
            _numberKeypad.BackgroundColor = Color.Transparent;
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Clearing on every visit drops any code left over from an earlier visit.
            _numberKeypad.Clear();
            ApplyThemeMode();
        }

        #region UI Action Handlers

        /// <summary>
        /// Both a tap and a long press on the back button route here.
        /// </summary>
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

        /// <summary>
        /// This handler is async void. The scene closes only after the claim call finishes, and the
        /// claim's result is not inspected here.
        /// </summary>
        private async void RedeemButton_Tapped()
        {
            // A value that falls in neither range matches no branch, for example 99999999999 with
            // 11 digits. Nothing is sent, and the scene stays open.
            var enteredCode = _numberKeypad.LongValue;

            // First try promo range.
            if(enteredCode >= 3000000000000UL && enteredCode < 5000000000000UL) {
                await InvitationManager.Instance.TryClaimPromoRewardAsync(enteredCode);
                Close();
            }
            // Next try invitation range.
            else if(enteredCode >= 100000000000UL && enteredCode < 3000000000000UL) {
                await InvitationManager.Instance.TryClaimInvitationRewardAsync(enteredCode);
                Close();
            }
        }

        #endregion UI Action Handlers

        private void NumberKeypad_TextChanged(object sender, string text)
        {
            if (string.IsNullOrEmpty(text)) {
                // An empty keypad shows "0" rather than a blank label.
                _codeLabel.Text = "0";
            }
            else {
                _codeLabel.Text = AddDashes(text);
            }
        }

        /// <summary>
        /// Inserts a dash every four characters counting from the right. It works right to left so
        /// that earlier insert positions stay valid. Example: "1234567890123" (13 characters) gets
        /// dashes at 9, 5 and 1, giving "1-2345-6789-0123". A 4-character text gets none, because
        /// the loop starts at 0.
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
    }
}
