using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Represents a control that displays one line of text.
    /// </summary>
    public class Label : Control
    {
        private FontAsset _font;
        private string _text;
        private TextDrawInfo _drawInfo;

        /// <summary>
        /// Gets or sets the font used to display the text.
        /// </summary>
        public FontAsset Font
        {
            get { return _font; }
            set
            {
                if (value == _font)
                    return;
                _font = value;
                _drawInfo = value == null ? null : new TextDrawInfo(value) { Text = _text };
            }
        }

        /// <summary>
        /// Gets or sets the text to display.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                if (value == _text)
                    return;
                _text = value;
                if (_drawInfo != null)
                    _drawInfo.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the alignment of the text within the control.
        /// </summary>
        public Origin TextOrigin { get; set; }

        /// <summary>
        /// Gets the bounds of the text, relative to the control.
        /// </summary>
        public Rectangle TextRenderBounds
        {
            get { return _drawInfo == null ? Rectangle.Empty : _drawInfo.GetTextBounds(RenderBounds, TextOrigin, Scale); }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            if (_drawInfo != null && _text != null)
                context.DrawText(_drawInfo, RenderBounds, ForegroundColor, TextOrigin);
        }
    }
}
