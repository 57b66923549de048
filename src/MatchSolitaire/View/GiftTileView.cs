/*
 * Tappable tile that shows one promo entry: the weekday and date it was created, its coin amount
 * with a coin icon, and a background texture marking it complete or in progress. The constructor
 * only stores the PromoInfo. Load builds the child elements and then copies the info's values
 * through the property setters, which write straight into those elements, so the setters cannot
 * run before Load. Pointer events go entirely to a TapGestureRecognizer, which calls back through
 * the ITapGestureDelegate methods to shrink the tile while pressed and to invoke TappedAction on a
 * tap.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using MatchSolitaire.Protocol;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class GiftTileView : Control, ITapGestureDelegate
    {
        #region Elements

        private Image _background;
        private Label _dateLabel1, _dateLabel2;
        private Image _coinIcon;
        private Label _coinsLabel;

        #endregion

        private TapGestureRecognizer _tapRecognizer;

        private PromoInfo _promoInfo;
        /// <summary>
        /// Public field copied from the PromoInfo in Load, so a tap handler can read it.
        /// </summary>
        public ulong PromoCode;
        private bool _isComplete;
        private DateTime _created;
        private int _coins;
        public Action TappedAction;

        public GiftTileView(PromoInfo tileInfo)
        {
            _promoInfo = tileInfo;
            HitTestVisible = true;
            _tapRecognizer = new TapGestureRecognizer(this);
        }

        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// A complete tile gets the complete texture and is disabled. Otherwise it shows the
        /// in-progress texture and is enabled.
        /// </summary>
        public bool IsComplete
        {
            get { return _isComplete; }
            set
            {
                _isComplete = value;
                if (value) {
                    _background.Source = Theme.GiftCompleteTileTexture;
                    Enabled = false;
                }
                else {
                    _background.Source = Theme.GiftInProgressTileTexture;
                    Enabled = true;
                }
            }
        }

        public DateTime Created
        {
            set {
                _created = value;
                // The format patterns themselves go through Localize before being applied with the
                // current culture. Both results are then upper-cased, giving a weekday line and a
                // month-day-year line.
                _dateLabel1.Text = LocalizableString.ToUpper(string.Format(LocalizableString.CurrentCulture, LocalizableString.Localize("{0:dddd}"), value));
                _dateLabel2.Text = LocalizableString.ToUpper(string.Format(LocalizableString.CurrentCulture, LocalizableString.Localize("{0:MMMM d, yyyy}"), value));
            }
            get { return _created; }
        }

        public int Coins
        {
            get { return _coins; }
            set
            {
                _coins = value;
                // Invariant formatting of an int gives plain digits such as "1500", with no group
                // separator.
                _coinsLabel.Text = value.ToString(CultureInfo.InvariantCulture);
                // The label's text width changes, and Arrange places the coin icon against the
                // text's left edge, so layout is requested again.
                InvalidateLayout();
            }
        }

        #region Element Construction

        public override void Load()
        {
            base.Load();

            _background = new Image { Origin = Origin.Center, ImageOrigin = Origin.Center };
            AddChild(_background);

            _dateLabel1 = new Label {
                Font = Theme.NormalFont, Origin = Origin.MiddleLeft, TextOrigin = Origin.MiddleLeft
            };
            AddChild(_dateLabel1);

            _dateLabel2 = new Label {
                Font = Theme.SmallFont, Origin = Origin.MiddleLeft, TextOrigin = Origin.MiddleLeft
            };
            AddChild(_dateLabel2);

            _coinIcon = new Image {
                Origin = Origin.MiddleRight, ImageOrigin = Origin.Center, Source = Theme.LargeCoinTexture
            };
            AddChild(_coinIcon);

            _coinsLabel = new Label { Font = Theme.LargeFont, Origin = Origin.MiddleRight, TextOrigin = Origin.MiddleRight };
            AddChild(_coinsLabel);

            // These setters write into the child elements created above, so they must come last.
            Created = _promoInfo.Created;
            Coins = _promoInfo.Coins;
            IsComplete = _promoInfo.IsComplete;
            PromoCode = _promoInfo.PromoCode;
        }

        public override void Measure()
        {
            base.Measure();

            _background.Size = Size;

            _dateLabel1.Size = new Size(130, 40);
            _dateLabel2.Size = new Size(130, 30);
            _coinsLabel.Size = new Size(70, 40);
            _coinIcon.Size = new Size(25);
        }

        public override void Arrange()
        {
            base.Arrange();

            // The labels are placed in a fixed 320 by 75 box rather than the tile's Size. Only the
            // background follows Size.
            var bounds = new Rectangle(0, 0, 320, 75);
            var center = bounds.Center.ToVector2();


            _background.Position = new Vector2(Size.Width / 2, Size.Height / 2);

            // The date lines start 70 in from the left, and the coin amount is right-aligned 15 in
            // from the right edge.
            var offsetX = bounds.Left + 70;
            var right = bounds.Right - 15;

            _dateLabel1.Position = new Vector2(offsetX, center.Y - 10 + 2);
            _dateLabel2.Position = new Vector2(offsetX, center.Y + 16 + 2); ;
            _coinsLabel.Position = new Vector2(right, center.Y);
            // The icon's right edge sits 5 to the left of where the text starts. Example: a label
            // with its right edge at 305 and a width of 70 has Bounds.Left 235, and a
            // TextRenderBounds.Left of 30 puts the icon's right edge at 260.
            _coinIcon.Position = new Vector2(_coinsLabel.Bounds.Left + _coinsLabel.TextRenderBounds.Left - 5, center.Y);
        }

        #endregion Element Construction

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The recognizer is advanced every frame alongside the control's own update.
            _tapRecognizer.Update(gameTime);
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Every pointer event is handed to the recognizer, and its return value is the
            // control's answer.
            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.CapturePointer(int pointerId)
        {
            CapturePointer(pointerId);
        }

        void ITapGestureDelegate.ReleasePointer(int pointerId)
        {
            ReleasePointer(pointerId);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
            // Press feedback: the tile shrinks to 90% over 100 ms on an ease-out curve, starting
            // immediately.
            ScaleTo(new Vector2(0.9f), TimeSpan.Zero, TimeSpan.FromMilliseconds(100), null, null, new CubicEase(EasingMode.EaseOut), false);
        }

        void ITapGestureDelegate.OnEndGesture()
        {
            // The tile returns to full size over 50 ms when the gesture ends.
            ScaleTo(Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(50), null, null, null, false);
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            // Nothing happens when no handler is set.
            TappedAction?.Invoke();
        }

        internal void ApplyThemeMode()
        {
            _background.ForegroundColor = Theme.ImageTintColor;
            _dateLabel1.ForegroundColor = Theme.NormalTextColor;
            _dateLabel2.ForegroundColor = Theme.NormalTextColor;
            _coinIcon.ForegroundColor = Theme.ImageTintColor;
            _coinsLabel.ForegroundColor = Theme.NormalTextColor;
        }
    }
}
