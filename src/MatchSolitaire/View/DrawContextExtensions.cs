/*
 * Draws a rectangle's outline as four lines of the given width. The lines go clockwise on screen
 * from the top-left corner through each corner and back to the start.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public static class DrawContextExtensions
    {
        public static void DrawRectangleOutline(this DrawContext context, Rectangle rectangle, Color color, float lineWidth)
        {
            // Each line ends where the next one begins, so the corners join, and the same
            // lineWidth is used for every edge.
            context.DrawLine(new Vector2(rectangle.Left, rectangle.Top), new Vector2(rectangle.Right, rectangle.Top), color, lineWidth);
            context.DrawLine(new Vector2(rectangle.Right, rectangle.Top), new Vector2(rectangle.Right, rectangle.Bottom), color, lineWidth);
            context.DrawLine(new Vector2(rectangle.Right, rectangle.Bottom), new Vector2(rectangle.Left, rectangle.Bottom), color, lineWidth);
            context.DrawLine(new Vector2(rectangle.Left, rectangle.Bottom), new Vector2(rectangle.Left, rectangle.Top), color, lineWidth);
        }
    }
}
