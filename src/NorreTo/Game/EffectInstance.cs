using Microsoft.Xna.Framework.Graphics;
using System;

namespace NorreTo.Game {
    /******
     * EffectInstance class
     ******/

    /// <summary>
    /// Class for effect instances.
    /// </summary>
    public class EffectInstance {
        #region Fields
        /// <summary>
        /// Holds the asset rather than the Effect, so the instance follows it across unload and
        /// reload.
        /// </summary>
        private EffectAsset _effect;
        #endregion Fields

        #region Constructors
        // <summary>
        // Initializes a new instance of the EffectInstance class.
        // </summary>
        // <param name="effect">The effect asset for this instance.</param>
        public EffectInstance(EffectAsset effect) {
            if (effect == null) {
                throw new ArgumentNullException("effect");
            }

            _effect = effect;
        }
        #endregion Constructors

        #region Internal properties

        /// <summary>
        /// Null while the asset is unloaded.
        /// </summary>
        internal Effect InternalEffect {
            get {
                return _effect.InternalEffect;
            }
        }
        #endregion Internal members

        #region Public properties

        /// <summary>
        /// Gets whether the effect applies a custom color.
        /// </summary>
        public bool OverridesColorParameter {
            get {
                return _effect.OverridesColorParameter;
            }
        }
        #endregion Public properties

        #region Public methods
        // <summary>
        // Starts using the effect.
        // </summary>
        public virtual void Begin() {
        }
        #endregion Public methods
    }
}
