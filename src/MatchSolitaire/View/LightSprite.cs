/*
 * Draws one light of a ring with the theme's win-light texture, sized to the sprite's width and
 * shifted by the ring's translation so the whole ring moves as one.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// One light of a <see cref="LightRingView"/>.
    /// </summary>
    public sealed class LightSprite : Sprite
    {
        public readonly LightRingView Parent;

        public LightSprite(LightRingView parent)
        {
            Parent = parent;
        }

        ThemeManager Theme { get { return ThemeManager.Instance; } }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            var texture = Theme.WinLightTexture;
            // Turns the pixel width into a scale factor: a sprite 32 wide, a 64-pixel texture and
            // Scale 1 draw at 0.5.
            var scale = Scale * ((float)Size.Width / texture.Width);
            context.DrawTexture(texture, Position + Parent.Translation, Color * Opacity, Rotation, Origin, scale);
        }
    }
}
