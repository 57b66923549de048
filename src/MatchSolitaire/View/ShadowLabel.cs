/*
 * A text label drawn twice to fake a drop shadow. The first pass uses the theme's control
 * background colour at the render bounds. The second uses the foreground colour moved 2 units up
 * and left, so the first pass shows below and to the right. Text and font are kept in a
 * TextDrawInfo that is rebuilt when the font changes.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public class ShadowLabel : Control
    {
        private FontAsset _font;
        private string _text;
        private TextDrawInfo _drawInfo;

        public ShadowLabel()
        {
        }

        public FontAsset Font
        {
            get => _font;
            set
            {
                if (value == _font)
                {
                    return;
                }
                _font = value;
                // Rebuilding the draw info carries over the current text, so Text may be set
                // before or after Font.
                _drawInfo = new TextDrawInfo(value) { Text = _text };
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                if (value == _text)
                {
                    return;
                }
                _text = value;
                // Before a font is set there is no draw info; the text is kept in _text until Font
                // creates one.
                if (_drawInfo != null)
                {
                    _drawInfo.Text = value;
                }
            }
        }

        public Origin TextOrigin { get; set; }

        public Rectangle TextBounds =>
            _drawInfo.GetTextBounds(RenderBounds, TextOrigin, Scale);

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            var renderBounds = RenderBounds;
            context.DrawText(_drawInfo, renderBounds, ThemeManager.Instance.ControlBackgroundColor, TextOrigin);
            renderBounds.Offset(-2, -2);
            context.DrawText(_drawInfo, renderBounds, ForegroundColor, TextOrigin);
        }
    }
}
