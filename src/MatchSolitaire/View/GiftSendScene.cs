/*
 * Lets the player enter a coin amount on a number keypad and send it as a gift. Send asks the game
 * client to create a promo code for that amount, shares a redeem link when creation succeeds, and
 * then navigates back. The top bar holds the back button, a history button that opens a fresh
 * GiftHistoryScene, and the current coin balance. The large amount label mirrors the keypad text,
 * and the coin icon is kept just left of the rendered digits. OnNavigatedTo re-enables Send,
 * clears the keypad and reloads the coin count.
 */
using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Client;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class GiftSendScene : PopoverScene
    {
        private RoundButton _backButton;
        private RoundButton _historyButton;
        private Image _coinIcon;
        private Label _amountLabel;
        private TextButton _sendButton;
        /// <summary>
        /// MaxLength 5 caps the amount at five digits, so at most 99999.
        /// </summary>
        private NumberKeypad _numberKeypad;
        private CoinView _coinView;

        public GiftSendScene(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

            _backButton = new RoundButton
            {
                Image = Theme.BackButtonTexture,
                Origin = Origin.Center,
                TappedAction = BackButton_Pressed,
                LongPressAction = BackButton_Pressed,
                HitTestShapeIsRound = false,
            };
            AddChild(_backButton);

            _historyButton = new RoundButton
            {
                Image = Theme.HistoryButtonTexture,
                Origin = Origin.Center,
                TappedAction = HistoryButton_Tapped,
                HitTestShapeIsRound = false,
            };
            AddChild(_historyButton);

            // With a MiddleRight origin, the icon's position is its right edge, which lets it be
            // placed just left of the amount text.
            _coinIcon = new Image
            {
                Origin = Origin.MiddleRight,
                ImageOrigin = Origin.MiddleRight,
                Source = Theme.LargeCoinTexture,
            };
            AddChild(_coinIcon);
            _amountLabel = new Label
            {
                Font = Theme.TitleFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_amountLabel);

            _sendButton = new TextButton
            {
                Font = Theme.LargeFont,
                Text = LocalizableString.Localize("SEND"),
                BorderWidth = 1,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = SendButton_Tapped,
                AutoDisable = false,
            };
            AddChild(_sendButton);

            _numberKeypad = new NumberKeypad
            {
                Origin = Origin.BottomCenter,
                MaxLength = 5,
            };
            // Every keypad edit updates the amount label and moves the coin icon next to it.
            _numberKeypad.TextChanged += NumberKeypad_TextChanged;
            AddChild(_numberKeypad);
            
            // The MiddleRight origin lets the coin view be placed by its right edge against the
            // window's right margin.
            _coinView = new CoinView(false)
            {
                Origin = Origin.MiddleRight,
            };
            AddChild(_coinView);

        }

        #region PopoverScene

        public override void Measure()
        {
            base.Measure();
            _backButton.Size = new Size(40);
            _historyButton.Size = new Size(40);
            _coinIcon.Size = new Size(50);
            // The label is three quarters of the scene width with centered text, so the start of
            // the text moves as digits are added.
            _amountLabel.Size = new Size(Size.Width * 3 / 4, 60);
            _sendButton.Size = new Size(220, 50);
            _numberKeypad.Size = new Size(320, 340);
            _coinView.Size = new Size(160, 40);
        }

        public override void Arrange()
        {
            base.Arrange();
            Vector2 center = RenderBounds.Center.ToVector2();
            
            // The Send button's bottom edge is 25 pixels above the scene bottom, and the keypad's
            // bottom edge (BottomCenter origin) is 5 pixels above Send's top; for a height of 800,
            // Send is centered at 750 with its top at 725, and the keypad ends at 720.
            _sendButton.Position = new Vector2(center.X, Size.Height - _sendButton.Size.Height / 2 - 25);
            _numberKeypad.Position = new Vector2(center.X, _sendButton.Bounds.Top - 5);
            
            // Runs after the keypad is placed, because the amount label's Y is computed from the
            // keypad's top edge.
            ArrangeTopBar();
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);
            ArrangeTopBar();
        }

        private void ArrangeTopBar()
        {
            Rectangle winRect = WindowBounds;
            Rectangle safeRect = SafeAreaBounds;
            Thickness wmargin = new Thickness //HACK
            {
                Left = safeRect.Left - winRect.Left + 20,
                Top = 2,
                Right = winRect.Right - safeRect.Right + 15,
                Bottom = 0,
            };
            float backButtonY = safeRect.Top + wmargin.Top + _backButton.Size.Height / 2 + 10; //HACK
            _backButton.Position = new Vector2(winRect.Left + wmargin.Left + _backButton.Size.Width / 2, backButtonY);
            // The history button sits 25 pixels right of the back button, on the same center line.
            _historyButton.Position = new Vector2(_backButton.Bounds.Right + 25 + _historyButton.Size.Width / 2, backButtonY);
            // The coin view's right edge sits at the window's right edge, inset by the safe-area
            // margin plus 15.
            _coinView.Position = new Vector2(winRect.Right - wmargin.Right, backButtonY);

            // In landscape the label is centered vertically between the back button's top and the
            // keypad's top; in portrait, between the coin view's bottom and the keypad's top.
            if (LayoutMetrics.Current.IsLandscape)
            {
                // Shifting right by half of the icon width plus its 10-pixel gap ((50 + 10) / 2 =
                // 30) centers the icon and text together on the window.
                _amountLabel.Position = new Vector2(winRect.Center.X + (_coinIcon.Size.Width + 10) / 2, (_backButton.Bounds.Top + _numberKeypad.Bounds.Top) / 2);
            }
            else
            {
                _amountLabel.Position = new Vector2(winRect.Center.X + (_coinIcon.Size.Width + 10) / 2, (_coinView.Bounds.Bottom + _numberKeypad.Bounds.Top) / 2);
            }
            // The icon's right edge is placed 10 pixels left of where the rendered text starts
            // (label X plus text offset).
            _coinIcon.Position = new Vector2(_amountLabel.Bounds.X + _amountLabel.TextRenderBounds.X - 10, _amountLabel.Position.Y);
        }

        #endregion

        #region Private

        internal void ApplyThemeMode()
        {
            _backButton.ForegroundColor = Theme.NormalTextColor;
            _historyButton.ForegroundColor = Theme.NormalTextColor;
            _amountLabel.ForegroundColor = Theme.NormalTextColor;
            _sendButton.ForegroundColor = Theme.NormalTextColor;

            _numberKeypad.ApplyThemeMode();
            // A transparent keypad background lets the scene background show through.
            _numberKeypad.BackgroundColor = Color.Transparent;
        }

        #endregion

        #region PopoverScene

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Send disables itself when tapped and stays disabled until the scene is shown again.
            _sendButton.Enabled = true;
            _numberKeypad.Clear();
            // The coin view restarts from the player's current balance in Journey.Main.
            _coinView.ResetCount(Journey.Main.CoinCount);
            ApplyThemeMode();
        }

        #endregion

        private void BackButton_Pressed()
        {
            Close();
        }

        private void Close()
        {
            if (Navigation.CanNavigateBack)
            {
                Navigation.NavigateBack();
            }
        }

        private async void SendButton_Tapped()
        {
            // The button is disabled first so repeat taps cannot create extra codes while the
            // request and the share are awaited; the button was created with AutoDisable set to
            // false, so this step is done by hand.
            _sendButton.Enabled = false;
            int amount = _numberKeypad.Value;
            // An empty or zero amount skips the request entirely and just closes the scene.
            if (amount > 0)
            {
                CreatePromoCodeResult result = await GameClient.Instance.TryCreatePromoCodeAsync(amount);
                // On failure nothing is shared, but the scene still closes below.
                if (result.ErrorCode == ErrorCode.Success)
                {
                    ulong promoCode = result.PromoCode;
                    Uri url = new Uri($"https://gifts.example/redeem?code={promoCode}");
                    await ShareManager.TryShareUrlAsync(url.ToString(), "Match Solitaire", LocalizableString.Localize("Enjoy this Match Solitaire gift!"));
                }
            }
            // Closing runs in every case, after any share attempt has finished.
            Close();
        }

        private void NumberKeypad_TextChanged(object sender, string e)
        {
            // An empty keypad displays "0" rather than a blank label.
            if (string.IsNullOrEmpty(e))
            {
                _amountLabel.Text = "0";
            }
            else
            {
                _amountLabel.Text = e;
            }
            // The label width is fixed while the text width changes, so the icon is repositioned
            // on every edit.
            _coinIcon.Position = new Vector2(_amountLabel.Bounds.X + _amountLabel.TextRenderBounds.X - 10, _amountLabel.Position.Y);
        }

        private void HistoryButton_Tapped()
        {
            GiftHistoryScene scene = new GiftHistoryScene(Game);
            // A new history scene is built for each tap and marked not cached.
            scene.IsCached = false;
            Navigation.NavigateTo(scene, new PopoverSceneTransition());
        }
    }
}
