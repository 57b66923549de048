/*
 * Shows frames drawn per second: Draw counts each frame, and Update, once more than a second of
 * game time has built up, publishes the count and resets it. The text is drawn twice, black one
 * pixel down and right under white, as a shadow.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    public sealed class FrameCounter : Control
    {
        TimeSpan _elapsedTime = TimeSpan.Zero;
        int this_frameRate;
        int _frameCounter;
        static readonly TimeSpan OneSecond = TimeSpan.FromSeconds(1);

        public FrameCounter(FontAsset font)
        {
            if (font == null)
                throw new ArgumentNullException("font");

            Font = font;
        }

        public FontAsset Font
        {
            get;
            set;
        }
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            _elapsedTime += gameTime.ElapsedGameTime;

            if (_elapsedTime > OneSecond)
            {
                // Subtracting one second keeps the overshoot, so 1.02 s carries 0.02 s into the
                // next window.
                _elapsedTime -= OneSecond;
                this_frameRate = _frameCounter;
                _frameCounter = 0;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            _frameCounter++;

            string fps = string.Format("fps: {0}", this_frameRate);

            context.DrawText(Font, fps, new Vector2(1, 1), Vector2.Zero, Color.Black);
            context.DrawText(Font, fps, Vector2.Zero, Vector2.Zero, Color.White);
        }
    }
}
