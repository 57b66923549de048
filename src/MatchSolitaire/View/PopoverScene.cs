/*
 * Base for the popover screens: it takes the scene background colour from the theme and fills the
 * whole window bounds with it on every draw.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public class PopoverScene : Scene
    {
        public PopoverScene(GameBase game) : base(game)
        {
            BackgroundColor = Theme.SceneBackgroundColor;
        }

        protected ThemeManager Theme => ThemeManager.Instance;

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }
    }
}
