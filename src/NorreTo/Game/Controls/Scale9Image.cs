using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Represents a control that stretches a nine-slice texture over its bounds.
    /// </summary>
    public class Scale9Image : Control
    {
        public Scale9Image()
        {
            ForegroundColor = Color.White;
        }

        public Scale9TextureAsset Source { get; set; }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            if (Source != null)
                context.DrawTexture(Source, RenderBounds, ForegroundColor);
        }
    }
}
