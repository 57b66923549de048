using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game {
    /******
     * EffectAsset class
     ******/

    /// <summary>
    /// Class for effect assets.
    /// </summary>
    public class EffectAsset : Asset {
        #region Fields
        private Effect _effect;
        #endregion Fields

        #region Constructors

        // <summary>
        // Initializes a new instance of the EffectAsset class.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="name">The asset name.</param>
        // <param name="overridesColorParameter">Whether the effect applies a custom color.</param>
        internal EffectAsset(AssetManager assetManager, string name, bool overridesColorParameter)
            : base(assetManager, name, null) {
            OverridesColorParameter = overridesColorParameter;
        }
        #endregion Constructors

        #region Internal properties

        /// <summary>
        /// Gets whether the effect applies a custom color.
        /// </summary>
        public bool OverridesColorParameter {
            get;
        }

        /// <summary>
        /// Null until loaded and again after Unload.
        /// </summary>
        internal Effect InternalEffect {
            get {
                return _effect;
            }
        }
        #endregion Internal properties

        #region Public methods

        // <summary>
        // Creates a new instance of the effect asset.
        // </summary>        
        // <returns>The new effect instance.</returns>
        public virtual EffectInstance CreateInstance() {
            return new EffectInstance(this);
        }
        #endregion Public methods

        #region Loads and Unloads

        internal override void Load(CustomContentManager contentManager) {
            // Repeated Load calls keep the first effect.
            if (_effect == null) {
                _effect = contentManager.Load<Effect>(this);
            }
        }

        public override void Unload() {
            var effect = _effect;
            if (effect != null) {
                // Disposed here because removing the cache entry below does not dispose it.
                effect.Dispose();
                _effect = null;
                // Removing the entry makes a later Load read a fresh effect instead of returning
                // the disposed one.
                ContentManager.Unload(Name);
            }
        }
        #endregion Loads and Unloads
    }
}
