using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;

namespace NorreTo.Game {
    /******
     * FontAsset class
     ******/

    /// <summary>
    /// Base class for font assets.
    /// </summary>
    public abstract class FontAsset : Asset {
        #region Constructor

        internal FontAsset(AssetManager assetManager, string name)
            : base(assetManager, name, null) {
        }
        #endregion Constructor

        #region Properties

        // <summary>
        // Gets the effect the text is drawn with, or null.
        // </summary>
        internal abstract EffectInstance Effect {
            get;
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Measures the width and line height of a text.
        /// </summary>
        public abstract Vector2 MeasureString(string text);

        /// <summary>
        /// Measures the width and line height of a text.
        /// </summary>
        public Vector2 MeasureString(StringBuilder text) {
            return MeasureString(text.ToString());
        }

        internal abstract void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth);
        #endregion Methods
    }
}
