/*
 * Hosts a SpriteBatch of one sprite type as a control: adding, removing, clearing, snapshotting
 * and enumerating pass straight to the batch. Update and Draw run the control's own logic first
 * and then the batch's. Visible and Enabled are stored only in the batch, so the control and the
 * batch share one visibility and enabled state.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Represents a control that updates and draws a batch of sprites in its coordinate space.
    /// </summary>
    public class SpriteBatchControl<TSprite> : Control, IEnumerable<TSprite> where TSprite : Sprite
    {
        private readonly SpriteBatch<TSprite> _batch;

        /// <summary>
        /// The capacity goes to the batch unchanged; the default is 0.
        /// </summary>
        public SpriteBatchControl(int capacity = 0)
        {
            _batch = new SpriteBatch<TSprite>(capacity);
        }

        public override bool Visible
        {
            get { return _batch.Visible; }
            set { _batch.Visible = value; }
        }

        public override bool Enabled
        {
            get { return _batch.Enabled; }
            set { _batch.Enabled = value; }
        }

        public void Add(TSprite sprite)
        {
            _batch.Add(sprite);
        }

        public bool Remove(TSprite sprite)
        {
            return _batch.Remove(sprite);
        }

        public void Clear()
        {
            _batch.Clear();
        }

        public void Snapshot()
        {
            _batch.Snapshot();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _batch.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            // Sprites are drawn after the control's own drawing.
            _batch.Draw(context, gameTime);
        }

        public IEnumerator<TSprite> GetEnumerator()
        {
            return _batch.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _batch.GetEnumerator();
        }
    }
}
