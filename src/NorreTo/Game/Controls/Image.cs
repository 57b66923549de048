using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Represents a control that displays a texture fitted uniformly into its bounds.
    /// </summary>
    public class Image : Control
    {
        public Image()
        {
            ForegroundColor = Color.White;
        }

        /// <summary>
        /// Gets or sets the texture to display.
        /// </summary>
        public TextureAsset Source { get; set; }

        /// <summary>
        /// Gets or sets the alignment of the texture within the control.
        /// </summary>
        public Origin ImageOrigin { get; set; }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            var image = Source;
            if (image == null || image.Width == 0 || image.Height == 0)
                return;

            var bounds = RenderBounds;
            var scale = Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height);
            var position = new Vector2(
                ImageOrigin.X * (bounds.Width - scale * image.Width),
                ImageOrigin.Y * (bounds.Height - scale * image.Height));
            context.DrawTexture(image, position, ForegroundColor, Angle.Zero, Origin.TopLeft, new Vector2(scale));
        }
    }
}
