/*
 * Base scene for menus: it takes the menu background colour from the theme and fills the whole
 * window bounds with it on every draw.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public class MenuScene : Scene
    {
        public MenuScene(GameBase game) : base(game)
        {
            BackgroundColor = Theme.MenuBackgroundColor;
        }

        protected ThemeManager Theme => ThemeManager.Instance;

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }
    }
}
