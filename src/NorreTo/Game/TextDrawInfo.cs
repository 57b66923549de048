/*
 * Keeps a font and one line of text with its measured size, recomputed on every Text assignment.
 * Placement in a rectangle maps an origin fraction to a point in the bounds, and the text's
 * matching fraction of its measure is used as the draw origin, so an origin of (0.5, 0.5) centres
 * the text. One Draw overload colours each character from a TextDrawAttributes sequence.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
    /// <summary>
    /// A single line of text in a font, measured once for each change of the text.
    /// </summary>
    public sealed class TextDrawInfo
    {
        string _text;

        public TextDrawInfo(FontAsset font)
        {
            Font = font;
        }

        public FontAsset Font { get; }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // A null text is measured as the empty string.
                Measure = Font.MeasureString(value ?? string.Empty);
            }
        }

        /// <summary>
        /// Gets the width and line height of the text.
        /// </summary>
        public Vector2 Measure { get; private set; }

        /// <summary>
        /// E.g. bounds X 0 width 200, measured width 100, scale 1 and origin X 0.5 give a left edge
        /// of 50.
        /// </summary>
        public Rectangle GetTextBounds(Rectangle bounds, Origin origin, Vector2 scale)
        {
            var size = Measure * scale;
            return new Rectangle(
                (int)(bounds.X + origin.X * (bounds.Width - size.X)),
                (int)(bounds.Y + origin.Y * (bounds.Height - size.Y)),
                (int)size.X, (int)size.Y);
        }

        internal void Draw(SpriteBatch spriteBatch, Vector2 position, Color color, Origin textOrigin, Vector2 scale, float rotation)
        {
            if (string.IsNullOrEmpty(_text))
                return;

            // The origin is in unscaled text units, so the text's anchor point lands on position.
            Font.DrawString(spriteBatch, _text, position, color, rotation, textOrigin.Vector2 * Measure, scale, SpriteEffects.None, 0);
        }

        internal void Draw(SpriteBatch spriteBatch, Rectangle bounds, Color color, Origin textOrigin, Vector2 scale)
        {
            Draw(spriteBatch, GetPosition(bounds, textOrigin), color, textOrigin, scale, 0);
        }

        internal void Draw(SpriteBatch spriteBatch, Rectangle bounds, TextDrawAttributes attributes, float opacity, Origin textOrigin, Vector2 scale)
        {
            if (string.IsNullOrEmpty(_text))
                return;

            // Draw character by character to color each with its attributes.
            var position = GetPosition(bounds, textOrigin);
            // Every character is drawn at the same position; shifting the origin left by the width
            // of the preceding characters places it after them, e.g. "b" in "ab" is offset by the
            // width of "a".
            var origin = textOrigin.Vector2 * Measure;
            attributes.Reset();
            for (int i = 0; i < _text.Length; i++)
            {
                // The attributes are advanced once per character before its color is read.
                attributes.MoveNext();
                var offset = new Vector2(Font.MeasureString(_text.Substring(0, i)).X, 0);
                Font.DrawString(spriteBatch, _text.Substring(i, 1), position, attributes.Color * opacity, 0, origin - offset, scale, SpriteEffects.None, 0);
            }
        }

        static Vector2 GetPosition(Rectangle bounds, Origin textOrigin)
        {
            return new Vector2(bounds.X + textOrigin.X * bounds.Width, bounds.Y + textOrigin.Y * bounds.Height);
        }
    }
}
