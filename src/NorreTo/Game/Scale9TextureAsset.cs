using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game {
    /******
     * Scale9TextureAsset class
     ******/

    /// <summary>
    /// Class for nine-slice scaling texture assets.
    /// </summary>
    public sealed class Scale9TextureAsset : Asset {
        #region Fields
        private readonly Size _capSize;
        private Texture2D _texture;
        #endregion Fields

        #region Constructors

        // <summary>
        // Initializes a new instance of the Scale9TextureAsset class loaded by the content manager.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="name">The asset name.</param>
        // <param name="capSize">The size of the corners.</param>
        internal Scale9TextureAsset(AssetManager assetManager, string name, Size capSize)
            : base(assetManager, name, null) {
            _capSize = capSize;
        }

        // <summary>
        // Initializes a new instance of the Scale9TextureAsset class for a frame of a parent texture.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="name">The asset name.</param>
        // <param name="drawInfo">The drawing parameters of the frame.</param>
        internal Scale9TextureAsset(AssetManager assetManager, string name, Scale9TextureDrawInfo drawInfo)
            : base(assetManager, name, null) {
            DrawInfo = drawInfo;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the drawing parameters; null until loaded.
        /// </summary>
        public Scale9TextureDrawInfo DrawInfo {
            get;
            private set;
        }
        #endregion Properties

        #region Loads and Unloads

        internal override void Load(CustomContentManager contentManager) {
            if (DrawInfo == null) {
                _texture = contentManager.Load<Texture2D>(this);
                DrawInfo = new Scale9TextureDrawInfo(_texture, _texture.Bounds, _capSize);
            }
        }

        public override void Unload() {
            var texture = _texture;
            if (texture != null) {
                texture.Dispose();
                _texture = null;
                DrawInfo = null;
                ContentManager.Unload(Name);
            }
        }
        #endregion Loads and Unloads
    }
}
