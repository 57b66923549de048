/*
 * Draws a button with a main text, an optional half-size caption under it and an optional icon at
 * its left. Setting Font builds one TextDrawInfo per text so each is measured in that font; Text
 * and Caption keep those in step. Measure can widen the button to its text, and Draw lays out
 * border, icon, text and caption inside the padded bounds, dimming them when disabled.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Represents a button with a text, an optional smaller caption below it and an optional icon on its left.
    /// </summary>
    public class TextButton : Button
    {
        private const int Padding = 10;

        private FontAsset _font;
        private TextDrawInfo _textDrawInfo;
        private TextDrawInfo _captionDrawInfo;
        private string _text;
        private string _caption;

        public TextButton()
        {
            IconTint = Color.White;
        }

        public FontAsset Font
        {
            get { return _font; }
            set
            {
                _font = value;
                // Each new draw info is given the current text, so it is measured again in the new
                // font; a null font drops both and Draw then shows no text.
                _textDrawInfo = value == null ? null : new TextDrawInfo(value) { Text = _text };
                _captionDrawInfo = value == null ? null : new TextDrawInfo(value) { Text = _caption };
                InvalidateLayout();
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // Before a font is set only the string is kept; the Font setter copies it later.
                if (_textDrawInfo != null)
                    _textDrawInfo.Text = value;
                InvalidateLayout();
            }
        }

        /// <summary>
        /// Gets or sets the second, smaller line of text.
        /// </summary>
        public string Caption
        {
            get { return _caption; }
            set
            {
                // Measure uses only the main text, so changing the caption leaves the layout as
                // is.
                _caption = value;
                if (_captionDrawInfo != null)
                    _captionDrawInfo.Text = value;
            }
        }

        public Origin TextOrigin { get; set; }

        public TextureAsset Icon { get; set; }

        public Color IconTint { get; set; }

        public float BorderWidth { get; set; }

        public Color BorderColor { get; set; }

        /// <summary>
        /// Gets or sets whether the width fits the text, up to MaxSize when that is set.
        /// </summary>
        public bool AutoSize { get; set; }

        public Size MaxSize { get; set; }

        public override void Measure()
        {
            base.Measure();
            if (AutoSize && _textDrawInfo != null && _text != null)
            {
                // Adds 4 * Padding to the measured width, twice the horizontal padding Draw
                // removes; e.g. text 123.4 wide gives 124 + 40 = 164, capped at 150 by a MaxSize
                // width of 150.
                var width = (int)Math.Ceiling(_textDrawInfo.Measure.X) + 4 * Padding;
                // An empty MaxSize means no cap; the height is never changed here.
                if (MaxSize != Size.Empty)
                    width = Math.Min(width, MaxSize.Width);
                Size = new Size(width, Size.Height);
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            if (BackgroundColor != Color.Transparent)
                context.DrawRectangle(RenderBounds, BackgroundColor);

            // Disabled buttons draw border, icon and text at a quarter opacity; the background
            // above is not dimmed.
            var opacity = Enabled ? 1f : 0.25f;
            var bounds = RenderBounds;
            if (BorderWidth > 0)
            {
                // An unset BorderColor falls back to the foreground color.
                var color = (BorderColor == default(Color) ? ForegroundColor : BorderColor) * opacity;
                context.DrawLine(new Vector2(bounds.Left, bounds.Top), new Vector2(bounds.Right, bounds.Top), color, BorderWidth);
                context.DrawLine(new Vector2(bounds.Right, bounds.Top), new Vector2(bounds.Right, bounds.Bottom), color, BorderWidth);
                context.DrawLine(new Vector2(bounds.Right, bounds.Bottom), new Vector2(bounds.Left, bounds.Bottom), color, BorderWidth);
                context.DrawLine(new Vector2(bounds.Left, bounds.Bottom), new Vector2(bounds.Left, bounds.Top), color, BorderWidth);
            }

            // Shrinks by Padding on each side, e.g. width 200 becomes 180 starting 10 further
            // right.
            bounds.Inflate(-Padding, 0);
            var icon = Icon;
            if (icon != null)
            {
                // Fits the icon's larger side to the bounds height without enlarging it, e.g.
                // 64x48 in height 40 gives 0.625.
                var scale = Math.Min(1f, (float)bounds.Height / Math.Max(icon.Width, icon.Height));
                context.DrawTexture(icon, new Vector2(bounds.Left + bounds.Height / 2f, bounds.Center.Y), IconTint * opacity, Angle.Zero, Origin.Center, new Vector2(scale));
                // The icon takes a square as wide as the bounds are high; the text gets the rest
                // to its right.
                bounds = new Rectangle(bounds.Left + bounds.Height, bounds.Top, bounds.Width - bounds.Height, bounds.Height);
            }

            if (_textDrawInfo != null && _text != null)
            {
                var textBounds = bounds;
                if (_caption != null)
                {
                    // The text gets the top three fifths by integer division, e.g. height 50 gives
                    // 30 for the text and 20 for the caption.
                    textBounds.Height = bounds.Height * 3 / 5;
                    var captionBounds = new Rectangle(bounds.Left, textBounds.Bottom, bounds.Width, bounds.Height - textBounds.Height);
                    // Drawn at half scale and top-aligned, keeping the text's horizontal
                    // alignment; the caption draw info exists whenever the text one does, as Font
                    // sets both.
                    context.DrawText(_captionDrawInfo, captionBounds, ForegroundColor * opacity, new Origin(TextOrigin.X, 0), new Vector2(0.5f));
                }
                context.DrawText(_textDrawInfo, textBounds, ForegroundColor * opacity, TextOrigin);
            }
        }
    }
}
