namespace MatchSolitaire.View
{
    using System;
    using NorreTo.Game;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Provides a button control with an image.
    /// </summary>
    public sealed class ImageButton : Control, ITapGestureDelegate
    {
        private TapGestureRecognizer _tapRecognizer;

        /// <summary>
        /// The action delegate that is executed when the button is long pressed.
        /// </summary>
        public Action LongPressedAction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageButton"/> class.
        /// </summary>
        public ImageButton()
        {
            this.HitTestVisible = true;
            this.AnimatePressedAction = true;
            this.ForegroundColor = Color.White;

            _tapRecognizer = new TapGestureRecognizer(this);
            // The recognizer belongs to this button, so the handler is attached once for its
            // lifetime.
            _tapRecognizer.LongPressed += TapRecognizer_LongPressed;
        }

        /// <summary>
        /// Gets or sets the image to display.
        /// </summary>
        public TextureAsset Image { get; set; }

        /// <summary>
        /// Gets or sets the action delegate that is executed when a tap gesture is begun.
        /// </summary>
        public Action BeginTapAction { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the tap gesture is animated.
        /// </summary>
        public bool AnimatePressedAction { get; set; }

        /// <summary>
        /// Gets or sets the action delegate that is executed when the button is tapped.
        /// </summary>
        public Action TappedAction { get; set; }

        /// <summary>
        /// Blink the image.
        /// </summary>
        public void Flash()
        {
            // This fades to 75% over 750 ms, then back to full over 500 ms. The completion calls
            // Flash again, so the blink repeats every 1.25 s while each fade completes.
            this.FadeTo(0.75F, TimeSpan.Zero, TimeSpan.FromMilliseconds(750), null, delegate
            {
                this.FadeTo(1, TimeSpan.Zero, TimeSpan.FromMilliseconds(500), null, Flash, new CubicEase(EasingMode.None));
            }, new CubicEase(EasingMode.EaseIn));
        }

        /// <summary>
        /// Updates the control.
        /// </summary>
        /// <param name="gameTime">Time elapsed since the last update.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _tapRecognizer.Update(gameTime);
        }

        /// <summary>
        /// Draws the control.
        /// </summary>
        /// <param name="context">The draw context used to draw the control.</param>
        /// <param name="gameTime">Time elapsed since the last frame.</param>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            if (this.Opacity > 0F)
            {
                TextureAsset image = this.Image;

                if (image != null)
                {
                    Color finalForegroundColor = this.ForegroundColor * this.Opacity;
                    if (!this.Enabled)
                    {
                        // Disabled buttons are drawn at a quarter strength.
                        finalForegroundColor *= 0.25f;
                    }

                    Rectangle bounds = this.RenderBounds;
                    // Both axes use the smaller ratio, so the image fits without distortion. For
                    // example, 200 by 100 bounds and a 100 by 100 image give a scale of 1.
                    Vector2 scale = new Vector2(Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height));
                    // Origin places the image in the spare space. With Origin.X at 0.5 and 100
                    // units spare, the image moves 50 to the right.
                    Vector2 origin = new Vector2(
                        bounds.X + this.Origin.X * (bounds.Width - (scale.X * image.Width)),
                        bounds.Y + this.Origin.Y * (bounds.Height - (scale.Y * image.Height)));

                    // Opacity is multiplied in here as well as above. An Opacity of 0.5 therefore
                    // draws at 0.25.
                    context.DrawTexture(image, origin, finalForegroundColor * this.Opacity, Angle.Zero, NorreTo.Game.Origin.TopLeft, scale);
                }
            }
        }

        /// <summary>
        /// Handles a pointer event.
        /// </summary>
        /// <param name="e">The pointer event arguments.</param>
        /// <returns>A value indicating whether the event was handled.</returns>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.CapturePointer(int pointerId)
        {
            this.CapturePointer(pointerId);
        }

        void ITapGestureDelegate.ReleasePointer(int pointerId)
        {
            this.ReleasePointer(pointerId);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
            // Animate pressing the button
            if (this.AnimatePressedAction)
            {
                // The press shrinks the button to 90% in 100 ms. The reset below restores it in 50
                // ms.
                this.ScaleTo(new Vector2(0.9f), TimeSpan.Zero, TimeSpan.FromMilliseconds(100), null, null, new CubicEase(EasingMode.EaseOut));
            }

            this.BeginTapAction?.Invoke();
        }

        void ITapGestureDelegate.OnEndGesture()
        {
            // Animate reset
            if (this.AnimatePressedAction)
            {
                this.ScaleTo(Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(50));
            }
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            this.TappedAction?.Invoke();
        }

        private void TapRecognizer_LongPressed(object sender, EventArgs e)
        {
            if (this.LongPressedAction != null)
            {
                this.LongPressedAction();
            }
        }
    }
}
