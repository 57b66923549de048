using NorreTo.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NorreTo.Game {
    /******
     * AssetManager class
     ******/

    /// <summary>
    /// Class for managing cross-platform content.
    /// </summary>
    public sealed class AssetManager {
        #region Static fields
        /// <summary>
        /// Set by the first InternalCreate call and never reset, so any later call throws for the
        /// rest of the process.
        /// </summary>
        private static bool WasInstanceCreated;
        #endregion Static fields

        #region Fields
        private GameBase _game;
        /// <summary>
        /// Keyed by Asset.Key. LoadContent loads only this table, and UnloadContent unloads both
        /// this table and the on-demand one.
        /// </summary>
        private Dictionary<String, Asset> _preloadAssets;
        private Dictionary<String, Asset> _onDemandAssets;
        /// <summary>
        /// Every entry has Update called once per frame. This is a list, so an asset registered
        /// twice is updated twice per frame.
        /// </summary>
        private List<Asset> _updatableAssets;
        /// <summary>
        /// Shared by every asset this manager creates. The culture properties below read and write
        /// straight through to it.
        /// </summary>
        internal readonly CustomContentManager ContentManager;
        #endregion Fields

        #region Constructor

        // <summary>
        // Initializes a new instance of the AssetManager class.
        // </summary>
        private AssetManager(GameBase game) {
            if (game == null) {
                throw new ArgumentNullException("game");
            }

            _game = game;
            _preloadAssets = new Dictionary<string, Asset>();
            _onDemandAssets = new Dictionary<string, Asset>();
            _updatableAssets = new List<Asset>();
            ContentManager = new CustomContentManager(game);
        }
        #endregion Constructor

        #region Internal properties

        /// <summary>
        /// This is the only way to get a manager, and a second call throws even if the first
        /// manager is no longer in use.
        /// </summary>
        internal static AssetManager InternalCreate(GameBase game) {
            if (WasInstanceCreated) {
                throw new NotSupportedException("Multiple asset manager instances are not supported.");
            }

            WasInstanceCreated = true;
            return new AssetManager(game);
        }

        internal GameBase Game {
            get {
                return _game;
            }
        }

        internal CultureInfo DefaultCultureInfo {
            get {
                return ContentManager.DefaultCultureInfo;
            }
            set {
                ContentManager.DefaultCultureInfo = value;
            }
        }

        internal CultureInfo CultureInfo {
            get {
                return ContentManager.CultureInfo;
            }
            set {
                ContentManager.CultureInfo = value;
            }
        }
        #endregion Internal properties

        #region Public Load<Asset> methods

        // <summary>
        // Opens a data stream.
        // </summary>
        // <param name="path">The relative path to the stream.</param>
        public Stream OpenContentStream(String path) {
            // The path is resolved under the content root. For example, "ui/logo.png" with root
            // "Content" opens "Content/ui/logo.png".
            return TitleContainer.OpenStream(Path.Combine(ContentManager.RootDirectory, path));
        }

        // <summary>
        // Loads a texture asset from a path.
        // </summary>
        // <param name="path">The texture content path.</param>
        // <param name="name">The name of the texture asset.</param>
        public TextureAsset LoadTexture(String path, String name = null) {
            // The stream is disposed as soon as LoadTexture returns, so the texture must not
            // depend on reading it later.
            using (var stream = OpenContentStream(path)) {
                return LoadTexture(stream, name);
            }
        }

        // <summary>
        // Loads a texture asset from a stream.
        // </summary>
        // <param name="stream">The texture content stream.</param>
        // <param name="name">The name of the texture asset.</param>
        public TextureAsset LoadTexture(Stream stream, String name = null) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }

            // Pixels go through the premultiply-alpha processor as they are read.
            var texture = Texture2D.FromStream(_game.GraphicsDevice, stream, DefaultColorProcessors.PremultiplyAlpha);
            var textureAsset = new TextureAsset(this, texture, TextureOwner.Self, name);
            // Stream-loaded textures always go to the on-demand table, so LoadContent never
            // reloads them but UnloadContent still unloads them.
            AddAsset(textureAsset, false);
            return textureAsset;
        }

        // <summary>
        // Adds a texture.
        // </summary>
        // <param name="name">The asset name.</param>
        // <param name="preload">Whether the asset is preloaded; pass false for on demand assets.</param>
        public TextureAsset AddTexture(String name, bool preload = true) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            // This only registers the asset. Nothing is read until LoadContent runs (preload) or
            // the asset's own Load is called (on demand).
            var textureAsset = new TextureAsset(this, name);
            AddAsset(textureAsset, preload);
            return textureAsset;
        }

        // <summary>
        // Adds an nine-slided scaling texture asset.
        // </summary>
        // <param name="name">The asset name.</param>
        // <param name="preload">Whether the asset is preloaded; pass false for on demand assets.</param>
        public Scale9TextureAsset AddScale9Texture(String name, Size capSize, bool preload = true) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            var scaleTextureAsset = new Scale9TextureAsset(this, name, capSize);
            AddAsset(scaleTextureAsset, preload);
            return scaleTextureAsset;
        }

        // <summary>
        // Adds a sprite font asset.
        // </summary>
        // <param name="name">The asset name.</param>        
        // <param name="preload">Whether the asset is preloaded; pass false for on demand assets.</param>
        public SpriteFontAsset AddSpriteFont(String name, bool preload = true) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            var textAsset = new SpriteFontAsset(this, name);
            AddAsset(textAsset, preload);
            return textAsset;
        }

        // <summary>
        // Adds a bitmap font asset.
        // </summary>
        // <param name="name">The asset name.</param>        
        // <param name="preload">Whether the asset is preloaded; pass false for on demand assets.</param>
        public BitmapFontAsset AddBitmapFont(String name, bool preload = true) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            var textAsset = new BitmapFontAsset(this, name, null);
            AddAsset(textAsset, preload);
            return textAsset;
        }

        // <summary>
        // Adds a bitmap font asset.
        // </summary>
        // <param name="name">The asset name.</param>        
        // <param name="effectInstance">The bitmap font effect.</param>        
        // <param name="preload">Whether the asset is preloaded; pass false for on demand assets.</param>
        public BitmapFontAsset AddBitmapFont(String name, BitmapFontEffectInstance effectInstance, bool preload = true) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            if (effectInstance == null) {
                throw new ArgumentNullException("effectInstance");
            }

            var textAsset = new BitmapFontAsset(this, name, effectInstance);
            AddAsset(textAsset, preload);
            return textAsset;
        }

        // <summary>
        // Adds a bitmap font effect asset.
        // </summary>
        // <param name="name">The asset name.</param>        
        // <param name="preload">Whether the asset is preloaded; pass false for on demand assets.</param>
        public BitmapFontEffectAsset AddBitmapFontEffect(String name, bool preload = true) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            var textAsset = new BitmapFontEffectAsset(this, name);
            AddAsset(textAsset, preload);
            return textAsset;
        }

        // <summary>
        // Adds a sound effect asset.
        // </summary>
        // <param name="name">The asset name.</param>        
        // <param name="preload">Whether the asset is preloaded; pass false for on demand assets.</param>
        public SoundEffectAsset AddSoundEffect(String name, bool preload = true) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            var soundEffectAsset = new SoundEffectAsset(this, name);
            AddAsset(soundEffectAsset, preload);
            // Registered for per-frame updates so that fade-outs started by Stop can advance. This
            // happens even when AddAsset skipped a duplicate key.
            RegisterAssetForUpdate(soundEffectAsset);
            return soundEffectAsset;
        }

        // <summary>
        // Adds a sound effect asset.
        // </summary>
        // <param name="name">The asset name.</param>        
        // <param name="loopStart">Marker for buffer locations after which to not loop wrap to the start but stop playing</param>
        // <param name="loopEnd">Marker for buffer locations beyond which to wrap to the start</param>
        // <param name="preload">Whether the asset is preloaded; pass false for on demand assets.</param>
        public SoundEffectAsset AddSoundEffect(String name, AudioMarker loopStart, AudioMarker loopEnd, bool preload = true) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            var soundEffectAsset = new SoundEffectAsset(this, name, loopStart, loopEnd);
            AddAsset(soundEffectAsset, preload);
            RegisterAssetForUpdate(soundEffectAsset);
            return soundEffectAsset;
        }

        // <summary>
        // Adds a background music asset.
        // </summary>
        // <param name="name">The asset name.</param>        
        // <param name="preload">Whether the asset is preloaded; pass false for on demand assets.</param>
        public SongAsset AddSong(String name, bool preload = true) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            SongAsset songAsset = new SongAsset(this, name);
            AddAsset(songAsset, preload);
            return songAsset;
        }

        // <summary>
        // Adds an effect asset.
        // </summary>
        // <param name="name">The asset name.</param>        
        // <param name="overridesColorParameter">Whether the effect's shaders make use of the color parameter in an override situation.</param>        
        // <param name="preload">Whether the asset is preloaded; pass false for on demand assets.</param>
        public EffectAsset AddEffect(String name, bool overridesColorParameter = false, bool preload = true) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            var effectAsset = new EffectAsset(this, name, overridesColorParameter);
            AddAsset(effectAsset, preload);
            return effectAsset;
        }

        /// <summary>
        /// Returns whether the asset was stored. If the key is already in the chosen table, the
        /// first asset stays and this one is not tracked. The same key may sit in both tables at
        /// once.
        /// </summary>
        private bool AddAsset(Asset asset, bool preload) {
            var added = false;

            if (preload) {
                if (!_preloadAssets.ContainsKey(asset.Key)) {
                    _preloadAssets.Add(asset.Key, asset);
                    added = true;
                }
            } else if (!_onDemandAssets.ContainsKey(asset.Key)) {
                // Load on demand when the game calls Asset.Load.
                _onDemandAssets.Add(asset.Key, asset);
                added = true;
            }

            return added;
        }

        /// <summary>
        /// Appends without any duplicate check.
        /// </summary>
        internal void RegisterAssetForUpdate(Asset asset) {
            _updatableAssets.Add(asset);
        }
        #endregion Public Load<Asset> methods

        #region Public content methods

        // <summary>
        // Loads preloaded assets managed by the asset manager.
        // </summary>
        public void LoadContent() {
            // Dictionary enumeration order is not guaranteed, so a preloaded asset must not rely
            // on another one being loaded before it.
            foreach (var asset in _preloadAssets.Values) {
                if (asset != null) {
                    asset.Load();
                }
            }
        }

        // <summary>
        // Unloads assets managed by the asset manager.
        // </summary>
        public void UnloadContent() {
            // Preloaded assets are unloaded first, then on-demand ones. An asset whose key appears
            // in both tables is unloaded once for each table.
            foreach (var asset in _preloadAssets.Values) {
                if (asset != null) {
                    asset.Unload();
                }
            }

            foreach (var asset in _onDemandAssets.Values) {
                if (asset != null) {
                    asset.Unload();
                }
            }
        }
        #endregion Public content methods

        #region Updates
        // <summary>
        // Allows the asset manager to update itself.
        // </summary>
        /// <param name="gameTime">Snapshot of game timing state.</param>
        internal void Update(GameTime gameTime) {
            // This enumerates the live list, so calling RegisterAssetForUpdate from inside an
            // asset's Update throws InvalidOperationException.
            foreach (var asset in _updatableAssets) {
                asset?.Update(gameTime);
            }
        }
        #endregion Updates
    }
}
