using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
    /// <summary>
    /// A touch shown by the developer touch overlay.
    /// </summary>
    public sealed class TouchPoint
    {
        public Vector2 Position { get; set; }

        internal TimeSpan Age;
    }

    /// <summary>
    /// The touches shown by the developer touch overlay, keyed by touch id, in window pixels.
    /// </summary>
    public sealed class TouchPoints : Dictionary<int, TouchPoint>
    {
        private static readonly TimeSpan FadeInDuration = TimeSpan.FromMilliseconds(100);

        private TextureAsset _texture;

        public bool Enabled { get; private set; }

        /// <summary>
        /// Shows the touches with the specified texture.
        /// </summary>
        public void Show(TextureAsset texture)
        {
            _texture = texture;
            Enabled = true;
        }

        public void Update(GameTime gameTime)
        {
            foreach (var touchPoint in Values)
            {
                touchPoint.Age += gameTime.ElapsedGameTime;
            }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 scale)
        {
            var texture = _texture?.Texture2D;
            if (texture == null)
                return;

            var origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            foreach (var touchPoint in Values)
            {
                var opacity = (float)Math.Min(1, touchPoint.Age.TotalMilliseconds / FadeInDuration.TotalMilliseconds);
                spriteBatch.Draw(texture, touchPoint.Position, null, Color.White * opacity, 0f, origin, scale, SpriteEffects.None, 0f);
            }
        }
    }
}
