using Microsoft.Xna.Framework.Media;
using System;

namespace NorreTo.Game {
    /******
     * SongAsset class
     ******/

    /// <summary>
    /// Class for background music assets.
    /// </summary>
    ///<remarks>
    /// Numerical manipulation of the volume of an audio file is not currently supported.
    /// For better control of loudness, use an external tool to increase base volume at the asset generation stage.
    /// </remarks>
    public class SongAsset : Asset {
        #region Private fields
        private Song _song;
        #endregion Private fields

        #region Constructors

        // <summary>
        // Initializes a new instance of the SongAsset class.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="name">The asset name.</param>
        internal SongAsset(AssetManager assetManager, string name)
            : base(assetManager, name, null) {
        }
        #endregion Constructors

        #region Internal properties

        internal Song Song {
            get {
                return _song;
            }
        }
        #endregion Internal properties

        #region Public properties
        // <summary>
        // Gets the duration of the underlying song.
        // </summary>
        public TimeSpan Duration {
            get {
                // Only valid while the song is loaded; _song is null before Load and after Unload.
                return _song.Duration;
            }
        }
        #endregion Public properties

        #region Loads and Unloads

        internal override void Load(CustomContentManager contentManager) {
            // Load does nothing while a song is already held.
            if (null == _song) {
                _song = contentManager.Load<Song>(this);
            }
        }

        public override void Unload() {
            var song = _song;
            if (null != song) {
                // The Song is not disposed here. Only the cache entry is removed, so the next Load
                // gets a new Song from the content manager.
                _song = null;
                ContentManager.Unload(Name);
            }
        }
        #endregion Loads and Unloads
    }
}
