/*
 * Draws one rating star whose fill shows two progress values, Rating in silver and StreakRating in
 * gold. A value of 1 or more draws the complete star in that color, with gold taking precedence.
 * Otherwise an empty star is drawn, and any fractional value adds a fill strip cut from the
 * progress texture that grows from the bottom up. Every draw is offset by the optional parent's
 * Translation so the star moves with it.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    public sealed class StarSprite : Sprite
    {
        /// <summary>
        /// Optional; when set, its Translation is added to every draw position.
        /// </summary>
        public readonly LightRingView Parent;
        public float Rating, StreakRating;
        public bool IsBackgroundVisible;

        public StarSprite(LightRingView parent = null)
        {
            Parent = parent;
        }

        ThemeManager Theme { get { return ThemeManager.Instance; } }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            var translation = Parent == null ? Vector2.Zero : Parent.Translation;
            var origin = Origin;
            var scale = Scale;

            if (IsBackgroundVisible)
            {
                // The star itself shrinks to 80 percent while the black background uses the
                // unreduced Scale, so the background shows around its edge.
                scale *= 0.8f;
                context.DrawTexture(Theme.StarCompleteTexture, Position + translation, Color.Black * Opacity, Rotation, origin, Scale);
            }

            var silverColor = Theme.SilverStarColor;

            if (StreakRating >= 1)
            {
                // Complete Perfect
                context.DrawTexture(Theme.StarCompleteTexture, Position + translation, Theme.GoldStarColor * Opacity, Rotation, origin, scale);
            }
            else if (Rating >= 1)
            {
                // Complete 
                context.DrawTexture(Theme.StarCompleteTexture, Position + translation, silverColor * Opacity, Rotation, origin, scale);
            }
            else
            {
                // Incomplete
                var multiplier = Rating > 0 ? 1.0f : 0.45f;
                // An empty star with no progress at all is drawn at 45 percent of the opacity.
                context.DrawTexture(Theme.StarEmptyTexture, Position + translation, silverColor * Opacity * multiplier, Rotation, origin, scale);
            }

            var width = (int)Theme.StarCompleteTexture.Width;

            // Silver
            if (Rating > 0 && Rating < 1)
            {
                // Example: Rating 0.5 gives height 40 and a source strip from row 47 to 87, so the
                // visible fill rises as Rating grows.
                var height = (int)(80 * Rating);
                var bounds = new Rectangle(0, 87 - height, width, height);
                var translation3 = new Vector2(-width * origin.X * scale.X, (bounds.Top - width * origin.Y) * scale.Y);
                
                // With rotation, the offset to the strip's top-left corner is rotated through the
                // matrix, so the strip stays aligned with the rotated star.
                if (Rotation.Radians != 0)
                {
                    var matrix = Matrix.CreateTranslation(translation3.X, translation3.Y, 0) * Matrix.CreateRotationZ(Rotation.Radians);
                    translation3 = Vector2.Transform(Vector2.Zero, matrix);
                }

                context.DrawTexture(Theme.StarProgressTexture, Position + translation + translation3, silverColor * Opacity, Rotation, Origin.TopLeft, scale, FlipOptions.None, sourceRectangle: bounds);
            }

            // Gold
            if (StreakRating > 0 && StreakRating < 1)
            {
                // Same strip calculation for StreakRating; it is drawn in gold after the silver
                // strip, so it lies on top.
                var height = (int)(80 * StreakRating);
                var bounds = new Rectangle(0, 87 - height, width, height);
                var translation3 = new Vector2(-width * origin.X * scale.X, (bounds.Top - width * origin.Y) * scale.Y);

                if (Rotation.Radians != 0)
                {
                    var matrix = Matrix.CreateTranslation(translation3.X, translation3.Y, 0) * Matrix.CreateRotationZ(Rotation.Radians);
                    translation3 = Vector2.Transform(Vector2.Zero, matrix);
                }

                context.DrawTexture(Theme.StarProgressTexture, Position + translation + translation3, Theme.GoldStarColor * Opacity, Rotation, Origin.TopLeft, scale, FlipOptions.None, sourceRectangle: bounds);
            }
        }
    }
}
