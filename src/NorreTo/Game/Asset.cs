using Microsoft.Xna.Framework;
using System;

namespace NorreTo.Game {
    /******
     * Asset class
     ******/

    /// <summary>
    /// Base class for assets managed by an asset manager.
    /// </summary>
    public abstract class Asset {
        #region Constructor

        // <summary>
        // Initializes a new instance of the Asset class.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="name">The asset name; null for assets not loaded by name.</param>
        // <param name="instance">The instance name for this asset, or null.</param>
        internal Asset(AssetManager assetManager, string name, string instance) {
            AssetManager = assetManager;
            Name = name;
            Key = name == null ? Guid.NewGuid().ToString("N") : instance == null ? name : name + "#" + instance;
        }
        #endregion Constructor

        #region Properties

        internal AssetManager AssetManager {
            get;
        }

        internal CustomContentManager ContentManager {
            get {
                return AssetManager.ContentManager;
            }
        }

        /// <summary>
        /// Gets the asset name.
        /// </summary>
        public string Name {
            get;
        }

        internal string Key {
            get;
        }

        /// <summary>
        /// Gets or sets whether the asset is loaded in the current culture's version when there is one.
        /// </summary>
        public bool IsLocalized {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether a localized asset falls back to its default version when the current culture has none.
        /// </summary>
        public bool FallbackToDefaultCulture {
            get;
            set;
        }
        #endregion Properties

        #region Loads and Unloads

        // <summary>
        // Loads the asset.
        // </summary>
        public virtual void Load() {
            Load(ContentManager);
        }

        internal abstract void Load(CustomContentManager contentManager);

        // <summary>
        // Unloads the asset.
        // </summary>
        public abstract void Unload();
        #endregion Loads and Unloads

        #region Updates
        internal virtual void Update(GameTime gameTime) {
        }
        #endregion Updates
    }
}
