/*
 * Splits each gesture between two actions: on pointer down the button records whether the press
 * landed in the strip to the right of its round face, and the base tap and long-press handlers
 * then run the primary or the secondary action. While expanded, that strip is also hit-tested and
 * drawn. Drawing dims everything when IsDimmed is set and adds a badge. The badge appears only
 * after Load has created its text info.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// A power-up button in play: shows the item count (or its price when none is left) and, when expanded, a second
    /// half on its right (redo, autoplay) with its own actions.
    /// </summary>
    public sealed class PowerUpButton : RoundButton
    {
        /// <summary>
        /// Width in pixels of the secondary strip, which sits at the right edge of RenderBounds
        /// with the same top and height.
        /// </summary>
        private const int SecondaryWidth = 47;

        private TextDrawInfo _badgeTextDrawInfo;
        /// <summary>
        /// Set only when a pointer press begins, so it holds for the whole gesture even if the
        /// pointer crosses between halves before the tap or long press fires.
        /// </summary>
        private bool _isSecondaryPressed;

        public PowerUpButton()
        {
            // The new-declared properties hide the base ones, so callers set the hidden actions
            // and these lambdas choose between them when the base raises its events.
            base.TappedAction = () => (_isSecondaryPressed ? SecondaryTappedAction : TappedAction)?.Invoke();
            base.LongPressAction = () => (_isSecondaryPressed ? SecondaryLongPressAction : LongPressAction)?.Invoke();
        }

        public new Action TappedAction { get; set; }

        public new Action LongPressAction { get; set; }

        public Action SecondaryTappedAction { get; set; }

        public Action SecondaryLongPressAction { get; set; }

        public TextureAsset SecondaryImage { get; set; }

        public int Count { get; set; }

        public int Price { get; set; }

        public bool IsFree { get; set; }

        public bool IsActive { get; set; }

        public bool IsDimmed { get; set; }

        public bool IsExpanded { get; private set; }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public void Expand(bool isVisible = false)
        {
            IsExpanded = true;
            if (isVisible)
            {
                Visible = true;
            }
        }

        public void Collapse()
        {
            IsExpanded = false;
        }

        /// <summary>
        /// Pulses the button after the delay until the animation is stopped.
        /// </summary>
        public void Flash(TimeSpan delay)
        {
            // Each half of the pulse takes 500 ms, and finishing the fade back up calls Flash with
            // zero delay, so the pulse repeats every second for as long as the chain continues.
            FadeTo(0.5f, delay, TimeSpan.FromMilliseconds(500), null,
                () => FadeTo(1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(500), null, () => Flash(TimeSpan.Zero), new CubicEase(EasingMode.EaseInOut)),
                new CubicEase(EasingMode.EaseInOut));
        }

        public override void Load()
        {
            base.Load();

            _badgeTextDrawInfo = new TextDrawInfo(Theme.SmallFont);
        }

        public override bool HitTest(Vector2 point)
        {
            return base.HitTest(point) || (IsExpanded && GetSecondaryBounds().Contains(point));
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            if (e.State == PointerEventState.Began)
            {
                // The screen position is unprojected into the space of RenderBounds before it is
                // tested against the strip.
                _isSecondaryPressed = IsExpanded && GetSecondaryBounds().Contains(UnprojectFromScreen(e.ScreenPosition));
            }

            return base.HandlePointerEvent(e);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            var opacity = IsDimmed ? 0.4f : 1f;
            var foregroundColor = ForegroundColor;
            // The colour is scaled only for the base draw and then restored, so dimming does not
            // compound frame after frame (0.4, then 0.16, and so on).
            ForegroundColor = foregroundColor * opacity;
            base.Draw(context, gameTime);
            ForegroundColor = foregroundColor;

            var bounds = RenderBounds;
            if (IsExpanded && (SecondaryImage != null))
            {
                var secondaryBounds = GetSecondaryBounds();
                // The image is fitted inside the strip: a 94x47 image in a 47x60 strip gets
                // min(0.5, 1.28) = 0.5.
                var scale = Math.Min((float)secondaryBounds.Width / SecondaryImage.Width, (float)secondaryBounds.Height / SecondaryImage.Height);
                context.DrawTexture(SecondaryImage, secondaryBounds.Center.ToVector2(), foregroundColor * opacity, Angle.Zero, Origin.Center, new Vector2(scale));
            }

            // Badge: the items left, else the price of one
            if (_badgeTextDrawInfo != null && !IsFree && (Count > 0 || Price > 0))
            {
                // A count of 3 shows "3"; a count of 0 with a price of 20 shows "20" in the accent
                // colour.
                _badgeTextDrawInfo.Text = (Count > 0 ? Count : Price).ToString(CultureInfo.CurrentCulture);
                var badgeBounds = new Rectangle(bounds.Right - 24, bounds.Bottom - 20, 24, 20);
                context.DrawText(_badgeTextDrawInfo, badgeBounds, (Count > 0 ? foregroundColor : Theme.AccentColor2) * opacity, Origin.Center);
            }
        }

        private Rectangle GetSecondaryBounds()
        {
            var bounds = RenderBounds;
            return new Rectangle(bounds.Right, bounds.Top, SecondaryWidth, bounds.Height);
        }
    }
}
