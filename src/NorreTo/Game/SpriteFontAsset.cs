/*
 * Wraps a SpriteFont loaded through the content manager as a font asset, measuring and drawing
 * text with it. Load must run before MeasureString or DrawString, since both use the font field
 * that Load sets and Unload clears.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game {
    /******
     * SpriteFontAsset class
     ******/

    /// <summary>
    /// Class for sprite font assets.
    /// </summary>
    public sealed class SpriteFontAsset : FontAsset {
        #region Fields
        private SpriteFont _font;
        #endregion Fields

        #region Constructor

        internal SpriteFontAsset(AssetManager assetManager, string name)
            : base(assetManager, name) {
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Always null: this font kind supplies no effect instance.
        /// </summary>
        internal override EffectInstance Effect {
            get {
                return null;
            }
        }

        public override Vector2 MeasureString(string text) {
            return _font.MeasureString(text);
        }

        internal override void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) {
            spriteBatch.DrawString(_font, text, position, color, rotation, origin, scale, effects, layerDepth);
        }
        #endregion Methods

        #region Loads and Unloads

        /// <summary>
        /// Loads only when no font is held, so repeated calls do nothing.
        /// </summary>
        internal override void Load(CustomContentManager contentManager) {
            if (_font == null) {
                _font = contentManager.Load<SpriteFont>(this);
            }
        }

        /// <summary>
        /// Acts only when loaded, so a second Unload leaves the content manager untouched.
        /// </summary>
        public override void Unload() {
            if (_font != null) {
                _font = null;
                ContentManager.Unload(Name);
            }
        }
        #endregion Loads and Unloads
    }
}
