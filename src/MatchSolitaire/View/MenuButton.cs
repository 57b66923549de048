namespace MatchSolitaire.View
{
    using System;
    using NorreTo.Game;
    using Microsoft.Xna.Framework;
    using MatchSolitaire.ViewModel;

    /// <summary>
    /// Provides a button control with text similar to those shown on the title screen.
    /// </summary>
    public sealed class MenuButton : Control, ITapGestureDelegate
    {
        private TextDrawInfo _mainTextDrawInfo;
        private TextDrawInfo _subTextDrawInfo;
        private string _mainText;
        private string _subText;
        private TapGestureRecognizer _tapRecognizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuButton"/> class.
        /// </summary>
        public MenuButton()
        {
            this.HitTestVisible = true;
            this.AnimatePressedAction = true;
            _tapRecognizer = new TapGestureRecognizer(this)
            {
                MinimumTapTime = TimeSpan.FromMilliseconds(250),
            };
        }

        /// <summary>
        /// Gets or sets the texture used to display the left icon image.
        /// </summary>
        public TextureAsset IconTexture { get; set; }

        /// <summary>
        /// Gets or sets the main button text.
        /// </summary>
        public string MainText
        {
            get
            {
                return _mainText;
            }

            set
            {
                // Text set before Load is kept here and copied in Load. After Load it goes
                // straight to the draw info, so the order of setting and loading does not matter.
                _mainText = value;

                if (_mainTextDrawInfo != null)
                {
                    _mainTextDrawInfo.Text = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the sub button text.
        /// </summary>
        public string SubText
        {
            get
            {
                return _subText;
            }

            set
            {
                _subText = value;

                if (_subTextDrawInfo != null)
                {
                    _subTextDrawInfo.Text = value;
                }
            }
        }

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

        private ThemeManager Theme
        {
            get
            {
                return ThemeManager.Instance;
            }
        }

        /// <summary>
        /// Loads text textures.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // The fonts come from the theme, so the text exists only after Load. Until then Draw
            // skips both lines.
            _mainTextDrawInfo = new TextDrawInfo(this.Theme.XLargeFont)
            {
                Text = _mainText,
            };

            _subTextDrawInfo = new TextDrawInfo(this.Theme.MediumFont)
            {
                Text = _subText,
            };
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
                float effectiveOpacity = this.Opacity;

                // Render grayed out when disabled
                if (!this.Enabled)
                {
                    effectiveOpacity *= 0.25f;
                }

                Rectangle renderBounds = this.RenderBounds;

                // For example, 400 by 100 render bounds at the origin become 390 by 90 at (5, 5),
                // with centre Y 50.
                renderBounds.Inflate(-5, -5);
                Point center = renderBounds.Center;
                // The text column is fixed at x 80 to 240, whatever the button's width. The icon
                // is centred at x 40, to its left.
                Rectangle iconBounds = new Rectangle(80, 0, 160, renderBounds.Height);

                // Draw background
                context.DrawRectangle(renderBounds, this.Theme.AccentColor * effectiveOpacity);

                // Draw icon
                TextureAsset iconTexture = this.IconTexture;
                if (iconTexture != null)
                {
                    context.DrawTexture(iconTexture, new Vector2(40, center.Y), this.Theme.ImageTintColor * effectiveOpacity, Angle.Zero, Origin.Center, new Vector2(0.5f));
                }

                // Draw main font text
                if (_mainTextDrawInfo != null)
                {
                    // The main text sits on a baseline 10 below centre. In the example above, its
                    // box spans 0 to 60.
                    Rectangle mainTextBounds = new Rectangle(iconBounds.Left, 0, iconBounds.Width, center.Y + 10);
                    context.DrawText(_mainTextDrawInfo, mainTextBounds, this.Theme.NormalTextColor * effectiveOpacity, Origin.BottomCenter);
                }

                // Draw sub font text
                if (_subTextDrawInfo != null)
                {
                    // The sub text is bottom-aligned from the centre to 4 above the inset bottom.
                    // In the example above, its box spans 50 to 86.
                    Rectangle subTextBounds = new Rectangle(iconBounds.Left, center.Y, iconBounds.Width, renderBounds.Height - center.Y - 4);
                    context.DrawText(_subTextDrawInfo, subTextBounds, this.Theme.ControlBackgroundColor * effectiveOpacity, Origin.BottomCenter);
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
                // The press shrinks the button to 90% in 100 ms. OnEndGesture restores it in 50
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
    }
}
