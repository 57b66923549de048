namespace NorreTo.Game {
    /******
     * BitmapFontEffectAsset class
     ******/

    /// <summary>
    /// Class for bitmap font effect assets.
    /// </summary>
    public sealed class BitmapFontEffectAsset : EffectAsset {
        #region Fields
        /// <summary>
        /// Looked up once per load so that each instance's Begin can set values without a name
        /// lookup. All three are null while the effect is unloaded.
        /// </summary>
        internal Microsoft.Xna.Framework.Graphics.EffectParameter _pxRangeParameter;
        internal Microsoft.Xna.Framework.Graphics.EffectParameter _textureSizeParameter;
        internal Microsoft.Xna.Framework.Graphics.EffectParameter _thicknessParameter;
        #endregion Fields

        #region Constructor

        // <summary>
        // Initializes a new instance of the BitmapFontEffectAsset class.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="name">The asset name.</param>
        internal BitmapFontEffectAsset(AssetManager assetManager, string name)
            : base(assetManager, name, false) {
        }

        #endregion Constructor

        #region Public methods

        // <summary>
        // Creates a new bitmap font effect instance.
        // </summary>
        // <param name="pixelRange">Number of pixels as represented on a source distance field texture.</param>
        // <param name="textureSize">Dimensions of the source distance field texture.</param>
        // <param name="thickness">Optional thickness value for control of outline positioning.</param>
        // <returns>The new bitmap font effect instance.</returns>
        public BitmapFontEffectInstance CreateInstance(int pixelRange, Size textureSize, float thickness = 0) {
            return new BitmapFontEffectInstance(this, pixelRange, textureSize, thickness);
        }

        // <summary>
        // Loads the effect.
        // </summary>
        public override void Load() {
            // Must run first so that InternalEffect is available for the parameter lookups below.
            base.Load();

            var effect = InternalEffect;
            // These names must match the parameter names declared in the shader.
            _pxRangeParameter = effect.Parameters["PxRange"];
            _textureSizeParameter = effect.Parameters["TextureSize"];
            _thicknessParameter = effect.Parameters["Thickness"];
        }

        // <summary>
        // Unloads the asset.
        // </summary>
        public override void Unload() {
            // Cleared once the effect is gone; Begin skips null parameters, so instances stop
            // writing to a disposed effect.
            base.Unload();

            _pxRangeParameter = null;
            _textureSizeParameter = null;
            _thicknessParameter = null;
        }

        #endregion Public methods
    }
}
