using NorreTo.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Trace = NorreTo.Diagnostics.Trace;
using System;
using System.Globalization;

namespace NorreTo.Game {
    /******
     * CustomContentManager class
     ******/

    /// <summary>
    /// Class for working with content in an asset manager.
    /// </summary>
    internal sealed class CustomContentManager : ContentManager {
        #region Fields
        /// <summary>
        /// The culture the unsuffixed asset files are written in. CultureInfo is the culture being
        /// requested.
        /// </summary>
        internal CultureInfo DefaultCultureInfo;
        internal CultureInfo CultureInfo;
        #endregion Fields

        #region Constructor

        // <summary>
        // Initializes a new instance of the CustomContentManager class.
        // </summary>
        public CustomContentManager(GameBase game) : base(game.Services, game.Content.RootDirectory) {
        }
        #endregion Constructor

        #region Public members

        private bool IsDefaultCulture {
            get {
                // Compares only the two-letter language, so en-US and en-GB count as the same
                // culture. Returns false when either culture is null.
                return CultureInfo != null && DefaultCultureInfo != null && CultureInfo.TwoLetterISOLanguageName == DefaultCultureInfo.TwoLetterISOLanguageName;
            }
        }
        #endregion Public members

        #region Methods

        // <summary>
        // Checks whether the given asset has already been loaded.
        // </summary>
        // <param name="asset">The asset to check.</param>
        // <returns>Whether the asset has already been loaded.</returns>
        internal bool IsLoaded(Asset asset) {
            var key = GetAssetKey(asset.Name);
            return LoadedAssets.ContainsKey(key);
        }

        // <summary>
        // Loads the given asset, preferring its localized version for the current culture.
        // </summary>
        // <typeparam name="T">The runtime type of the asset.</typeparam>        
        // <param name="asset">The asset to load.</param>
        // <returns>The asset if found.</returns>
        internal T Load<T>(Asset asset) {
            T result;
            if (asset.IsLocalized && !IsDefaultCulture) {
                var key = GetAssetKey(asset.Name);
                // For example, asset "ui/title" with a French culture tries "ui/title.fr".
                var localizedName = asset.Name + "." + CultureInfo.TwoLetterISOLanguageName;
                var localizedKey = GetAssetKey(localizedName);

                // Try to load the localized asset.
                if (TryLoad<T>(localizedName, out result)) {
                    // The localized content is cached under the plain key so that IsLoaded and
                    // Unload(asset.Name) find it. The localized key is removed so only one entry
                    // remains.
                    LoadedAssets[key] = result;
                    LoadedAssets.Remove(localizedKey);
                } else if (asset.FallbackToDefaultCulture) {
                    // If the localized asset is missing and fallback is off, result stays
                    // default(T).
                    result = Load<T>(asset.Name);
                }
            } else {
                result = Load<T>(asset.Name);
            }

            return result;
        }

        private bool TryLoad<T>(String assetName, out T asset) {
            var key = GetAssetKey(assetName);

            // Try to get the asset (cast it too to make sure it is the expected type).
            if (LoadedAssets.TryGetValue(key, out var loadedAsset) && loadedAsset is T) {
                asset = (T)loadedAsset;
                return true;
            }

            var result = false;
            try {
                asset = this.Load<T>(assetName);
                result = true;
            } catch (ContentLoadException) {
                asset = default(T);
            }

            // If the asset wasn't loaded then remove the key to make sure it isn't hanging 
            // around waiting to get an invalid cast exception.
            if (!result) {
                LoadedAssets.Remove(key);
            }

            return result;
        }

        // <summary>
        // Unloads the given asset.
        // </summary>
        // <param name="asset">Name of the asset to unload.</param>
        public new void Unload(String assetName) {
            // Drops the cache entry only and does not dispose the content. This hides the base
            // Unload(string) rather than overriding it, so a call through a ContentManager
            // reference runs the base version.
            var key = GetAssetKey(assetName);
            LoadedAssets.Remove(key);
        }

        private String GetAssetKey(String assetName) {
            // Make sure we only have proper directory separators to compare.
            return assetName.Replace('\\', '/');
        }
        #endregion Methods
    }
}
