/*
 * Splits a region of a texture into a 3×3 grid and draws it into a target rectangle, so the
 * corners keep their size while the edges and the center stretch. The two constructors take
 * different inputs: one takes a plain texture and a uniform cap size, the other a texture asset
 * with trimmed and untrimmed rectangles and cap insets. Each constructor works out a center
 * rectangle and hands it to Initialize, which derives the eight surrounding source pieces. Draw
 * insets the target by any trim padding and shrinks the borders when they don't fit. It then
 * issues nine SpriteBatch draws that share one color.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
    /// <summary>
    /// Represent the visual parameters used when drawing a Scale9Texture.
    /// </summary>
    public sealed class Scale9TextureDrawInfo
    {
        /// <summary>
        /// Set only by the first constructor; the second leaves it null and sets _textureAsset
        /// instead.
        /// </summary>
        private Texture2D _texture;
        private TextureAsset _textureAsset;
        /// <summary>
        /// Transparent margin trimmed off the asset on each side. It is zero for a plain texture,
        /// so Draw's inset has no effect in that case.
        /// </summary>
        private Thickness _borderPadding;

        private Rectangle _topLeftSourceRectangle;
        private Rectangle _topSourceRectangle;
        private Rectangle _topRightSourceRectangle;

        private Rectangle _leftSourceRectangle;
        private Rectangle _centerSourceRectangle;
        private Rectangle _rightSourceRectangle;

        private Rectangle _bottomLeftSourceRectangle;
        private Rectangle _bottomSourceRectangle;
        private Rectangle _bottomRightSourceRectangle;

        internal Scale9TextureDrawInfo(Texture2D source, Rectangle sourceRectangle, Size capSize)
        {
            if (source == null)
                throw new System.ArgumentNullException("source");

            _texture = source;
            _textureAsset = null;
            _borderPadding = Thickness.None;

            // Both caps are taken off each axis, so for a source of (0,0,30,30) and a cap of 8×8
            // the center is (8,8,14,14).
            Rectangle centerRectangle = new Rectangle(sourceRectangle.Left + capSize.Width,
                sourceRectangle.Top + capSize.Height,
                sourceRectangle.Width - 2 * capSize.Width, sourceRectangle.Height - 2 * capSize.Height);

            Initialize(sourceRectangle, centerRectangle);
        }

        internal Scale9TextureDrawInfo(TextureAsset source, Rectangle sourceRectangle, Rectangle sourceUntrimmedRectangle, Thickness capInsets)
        {
            if (source == null)
                throw new System.ArgumentNullException("source");

            _texture = null;
            _textureAsset = source;
            // The gap between the untrimmed and trimmed rectangles on each side. For example,
            // untrimmed (0,0,40,40) and trimmed (4,2,32,36) give a padding of left 4, top 2, right
            // 40−36=4 and bottom 40−38=2.
            _borderPadding = new Thickness(
                sourceRectangle.X - sourceUntrimmedRectangle.X,
                sourceRectangle.Y - sourceUntrimmedRectangle.Y,
                sourceUntrimmedRectangle.Right - sourceRectangle.Right,
                sourceUntrimmedRectangle.Bottom - sourceRectangle.Bottom);

            // The cap insets are measured on the untrimmed image, so the padding is subtracted to
            // make them relative to the trimmed rectangle. An inset of 10 with a left padding of 4
            // leaves a 6-pixel left cap.
            Thickness deflatedCaps = new Thickness(
                capInsets.Left - _borderPadding.Left,
                capInsets.Top - _borderPadding.Top,
                capInsets.Right - _borderPadding.Right,
                capInsets.Bottom - _borderPadding.Bottom);

            // The center begins after the left and top caps, and its size loses the caps on both
            // sides of each axis.
            Rectangle centerRectangle = new Rectangle(sourceRectangle.Left + (int)deflatedCaps.Left,
                sourceRectangle.Top + (int)deflatedCaps.Top,
                sourceRectangle.Width - (int)deflatedCaps.Horizontal, sourceRectangle.Height - (int)deflatedCaps.Vertical);

            Initialize(sourceRectangle, centerRectangle);
        }

        /// <summary>
        /// Resolved on every Draw: from the asset when there is one, otherwise from the stored
        /// texture. A null result makes Draw return without drawing.
        /// </summary>
        private Texture2D Texture2D
        {
            get
            {
                if (_textureAsset != null)
                    return _textureAsset?.Texture2D;

                return _texture;
            }
        }

        /// <summary>
        /// The grid lines are the edges of borderRectangle and centerRectangle. With a border of
        /// (0,0,30,30) and a center of (8,8,14,14), the top-left piece is (0,0,8,8), the top piece
        /// is (8,0,14,8), the top-right piece is (22,0,8,8) and the bottom-right piece is
        /// (22,22,8,8).
        /// </summary>
        private void Initialize(Rectangle borderRectangle, Rectangle centerRectangle)
        {
            _centerSourceRectangle = centerRectangle;
            _topLeftSourceRectangle = new Rectangle(borderRectangle.Left, borderRectangle.Top,
                centerRectangle.Left - borderRectangle.Left, centerRectangle.Top - borderRectangle.Top);

            _topSourceRectangle = new Rectangle(centerRectangle.Left, borderRectangle.Top,
                centerRectangle.Width, centerRectangle.Top - borderRectangle.Top);

            _topRightSourceRectangle = new Rectangle(centerRectangle.Right, borderRectangle.Top,
                borderRectangle.Right - centerRectangle.Right, centerRectangle.Top - borderRectangle.Top);

            _leftSourceRectangle = new Rectangle(borderRectangle.Left, centerRectangle.Top,
                centerRectangle.Left - borderRectangle.Left, centerRectangle.Height);

            _rightSourceRectangle = new Rectangle(centerRectangle.Right, centerRectangle.Top,
                borderRectangle.Right - centerRectangle.Right, centerRectangle.Height);

            _bottomLeftSourceRectangle = new Rectangle(borderRectangle.Left, centerRectangle.Bottom,
                centerRectangle.Left - borderRectangle.Left, borderRectangle.Bottom - centerRectangle.Bottom);

            _bottomSourceRectangle = new Rectangle(centerRectangle.Left, centerRectangle.Bottom,
                centerRectangle.Width, borderRectangle.Bottom - centerRectangle.Bottom);

            _bottomRightSourceRectangle = new Rectangle(centerRectangle.Right, centerRectangle.Bottom,
                borderRectangle.Right - centerRectangle.Right, borderRectangle.Bottom - centerRectangle.Bottom);
        }

        internal void Draw(SpriteBatch spriteBatch, Rectangle bounds, Color color)
        {
            Texture2D texture = Texture2D;
            // A missing batch, a missing texture, or a zero or negative size means nothing is
            // drawn.
            if (spriteBatch == null || texture == null || bounds.Width <= 0 || bounds.Height <= 0)
                return;

            // Callers pass bounds sized for the untrimmed image, so the trimmed pieces are inset
            // by the padding to land where they sit in the full image.
            bounds = new Rectangle(bounds.Left + (int)_borderPadding.Left, bounds.Top + (int)_borderPadding.Top,
                bounds.Width - (int)_borderPadding.Horizontal, bounds.Height - (int)_borderPadding.Vertical);

            Rectangle centerBounds;
            Vector2 borderScale = Vector2.One;
            // The native border sizes are wider or taller than the target, so the borders are
            // shrunk instead of overlapping.
            if (_leftSourceRectangle.Width + _rightSourceRectangle.Width > bounds.Width ||
                _topSourceRectangle.Height + _bottomSourceRectangle.Height > bounds.Height)
            {
                // The smaller of the two axis ratios is used for both axes, so the corners keep
                // their proportions. For left+right borders of 16 and top+bottom borders of 16 in
                // 12×40 bounds, the ratios are 0.75 and 2.5, so the scale is 0.75.
                borderScale = new Vector2(System.Math.Min(
                    (float)bounds.Width / (float)(_leftSourceRectangle.Width + _rightSourceRectangle.Width),
                    (float)bounds.Height / (float)(_topSourceRectangle.Height + _bottomSourceRectangle.Height)));

                // The scaled border sizes are truncated to whole pixels. With the example above,
                // each side becomes 6, which leaves a center width of 0.
                int left = (int)(_leftSourceRectangle.Width * borderScale.X);
                int top = (int)(_topSourceRectangle.Height * borderScale.Y);
                int right = (int)(_rightSourceRectangle.Width * borderScale.X);
                int bottom = (int)(_bottomSourceRectangle.Height * borderScale.Y);

                // centerBounds is relative to the bounds origin; the draw positions below add
                // bounds.Left and bounds.Top.
                centerBounds = new Rectangle(left, top, bounds.Width - left - right, bounds.Height - top - bottom);

                // The scale is recomputed from the truncated pixel sizes so that the drawn borders
                // end exactly where the center starts. Borders of 7+7 in a width of 10 give 4+4
                // pixels, so the X scale becomes 8/14≈0.571, and the two axes may now differ.
                borderScale = new Vector2((left + right) / (float)(_leftSourceRectangle.Width + _rightSourceRectangle.Width),
                    (top + bottom) / (float)(_topSourceRectangle.Height + _bottomSourceRectangle.Height));
            }
            else
            {
                // Everything fits, so the borders are drawn at native size (borderScale stays 1)
                // and the center takes the remaining space.
                int left = _leftSourceRectangle.Width;
                int top = _topSourceRectangle.Height;
                int right = _rightSourceRectangle.Width;
                int bottom = _bottomSourceRectangle.Height;

                centerBounds = new Rectangle(left, top, bounds.Width - left - right, bounds.Height - top - bottom);
            }

            // Stretches the center source to fill the leftover space. A 14-wide source center in
            // 100-wide bounds with 8+8 borders gives (100−16)/14=6.
            Vector2 centerScale = new Vector2((float)centerBounds.Width / _centerSourceRectangle.Width,
                (float)centerBounds.Height / _centerSourceRectangle.Height);

            // The corners use borderScale on both axes. The top and bottom edges stretch
            // horizontally by centerScale.X, and the left and right edges stretch vertically by
            // centerScale.Y.
            spriteBatch.Draw(texture, new Vector2(bounds.Left, bounds.Top), _topLeftSourceRectangle,
                color, 0, Vector2.Zero, borderScale, SpriteEffects.None, 0);

            spriteBatch.Draw(texture, new Vector2(bounds.Left + centerBounds.Left, bounds.Top), _topSourceRectangle,
                color, 0, Vector2.Zero, new Vector2(centerScale.X, borderScale.Y), SpriteEffects.None, 0);

            spriteBatch.Draw(texture, new Vector2(bounds.Left + centerBounds.Right, bounds.Top), _topRightSourceRectangle,
                color, 0, Vector2.Zero, borderScale, SpriteEffects.None, 0);

            spriteBatch.Draw(texture, new Vector2(bounds.Left, bounds.Top + centerBounds.Top), _leftSourceRectangle,
                color, 0, Vector2.Zero, new Vector2(borderScale.X, centerScale.Y), SpriteEffects.None, 0);


            // The center piece is the only one scaled by centerScale on both axes.
            spriteBatch.Draw(texture, new Vector2(bounds.Left + centerBounds.Left, bounds.Top + centerBounds.Top), _centerSourceRectangle,
                color, 0, Vector2.Zero, centerScale, SpriteEffects.None, 0);

            spriteBatch.Draw(texture, new Vector2(bounds.Left + centerBounds.Right, bounds.Top + centerBounds.Top), _rightSourceRectangle,
                color, 0, Vector2.Zero, new Vector2(borderScale.X, centerScale.Y), SpriteEffects.None, 0);


            spriteBatch.Draw(texture, new Vector2(bounds.Left, bounds.Top + centerBounds.Bottom), _bottomLeftSourceRectangle,
                color, 0, Vector2.Zero, borderScale, SpriteEffects.None, 0);

            spriteBatch.Draw(texture, new Vector2(bounds.Left + centerBounds.Left, bounds.Top + centerBounds.Bottom), _bottomSourceRectangle,
                color, 0, Vector2.Zero, new Vector2(centerScale.X, borderScale.Y), SpriteEffects.None, 0);

            spriteBatch.Draw(texture, new Vector2(bounds.Left + centerBounds.Right, bounds.Top + centerBounds.Bottom), _bottomRightSourceRectangle,
                color, 0, Vector2.Zero, borderScale, SpriteEffects.None, 0);
        }
    }
}
