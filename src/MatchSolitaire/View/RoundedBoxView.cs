/*
 * Draws the theme's rounded box texture over the control's render bounds, tinted with the theme's
 * normal text color, on top of the base control's drawing.
 */
using NorreTo.Game;

namespace MatchSolitaire.View
{
    public sealed class RoundedBoxView : Control
    {
        public RoundedBoxView()
        {
        }

        public override void Draw(DrawContext context, Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Draw(context, gameTime);
            context.DrawTexture(ThemeManager.Instance.RoundedBoxTexture, RenderBounds, ThemeManager.Instance.NormalTextColor);
        }
    }
}
