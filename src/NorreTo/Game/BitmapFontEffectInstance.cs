using Microsoft.Xna.Framework;

namespace NorreTo.Game {
    /******
     * BitmapFontEffectInstance class
     ******/

    /// <summary>
    /// Class for effects rendering textual content using bitmap fonts.
    /// </summary>
    public sealed class BitmapFontEffectInstance : EffectInstance {
        #region Fields
        /// <summary>
        /// Kept as the derived type to reach the cached parameters, which EffectInstance does not
        /// expose.
        /// </summary>
        private BitmapFontEffectAsset _effect;
        #endregion Fields

        #region Constructors

        // <summary>
        // Initializes a new instance of the BitmapFontEffectInstance class.
        // </summary>
        // <param name="effectAsset">The bitmap font effect asset.</param>
        // <param name="pixelRange">Number of pixels as represented on a source distance field texture.</param>
        // <param name="textureSize">Dimensions of the source distance field texture.</param>
        // <param name="thickness">Optional thickness value for control of outline positioning.</param>
        public BitmapFontEffectInstance(BitmapFontEffectAsset effectAsset, int pixelRange, Size textureSize, float thickness) : base(effectAsset) {
            if (effectAsset == null)
                throw new System.ArgumentNullException("effectAsset");

            _effect = effectAsset;

            // Stored as a float so the shader parameter is set through the float overload.
            PixelRange = pixelRange;
            // Converted once here; for example, a Size of 512 x 256 becomes Vector2(512, 256).
            TextureSize = new Vector2(textureSize.Width, textureSize.Height);
            Thickness = thickness;
        }
        #endregion Constructors

        #region Properties
        // <summary>
        // Gets the number of pixels as represented on a source distance field texture.
        // </summary>
        internal float PixelRange {
            get;
            set;
        }

        // <summary>
        // Gets the dimensions of the source distance field texture.
        // </summary>
        internal Vector2 TextureSize {
            get;
            set;
        }

        // <summary>
        // Controls outline thickness.
        // </summary>
        public float Thickness;
        #endregion Properties

        #region Public methods

        // <summary>
        // Starts using the effect.
        // </summary>
        public override void Begin() {
            // Values are pushed on every Begin because all instances share one effect. Each set is
            // skipped when its parameter is null.
            _effect._pxRangeParameter?.SetValue(PixelRange);
            _effect._textureSizeParameter?.SetValue(TextureSize);
            _effect._thicknessParameter?.SetValue(Thickness);
        }
        #endregion Public methods
    }
}
