using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game {
    /******
     * TextureAsset class
     ******/

    /// <summary>
    /// Class for texture assets: a whole texture, or a frame cut from a parent texture (a sprite).
    /// </summary>
    public class TextureAsset : Asset {
        #region Fields
        private Texture2D _texture;
        private readonly TextureOwner _owner;
        private readonly TextureAsset _parent;
        private readonly Rectangle _untrimmedRectangle;
        #endregion Fields

        #region Constructors

        // <summary>
        // Initializes a new instance of the TextureAsset class loaded by the content manager.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="name">The asset name.</param>
        internal TextureAsset(AssetManager assetManager, string name)
            : base(assetManager, name, null) {
            _owner = TextureOwner.ContentManager;
        }

        // <summary>
        // Initializes a new instance of the TextureAsset class for an already created texture.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="texture">The texture.</param>
        // <param name="owner">The owner that disposes the texture.</param>
        // <param name="name">The asset name, or null.</param>
        internal TextureAsset(AssetManager assetManager, Texture2D texture, TextureOwner owner, string name)
            : base(assetManager, name, null) {
            _texture = texture;
            _owner = owner;
        }

        // <summary>
        // Initializes a new instance of the TextureAsset class for a frame of a parent texture.
        // </summary>
        // <param name="parent">The parent texture.</param>
        // <param name="name">The sprite name.</param>
        // <param name="sourceRectangle">The trimmed frame in the parent texture.</param>
        // <param name="untrimmedRectangle">The untrimmed frame in the parent texture.</param>
        private TextureAsset(TextureAsset parent, string name, Rectangle sourceRectangle, Rectangle untrimmedRectangle)
            : base(parent.AssetManager, name, null) {
            _owner = TextureOwner.Parent;
            _parent = parent;
            SourceRectangle = sourceRectangle;
            _untrimmedRectangle = untrimmedRectangle;
        }
        #endregion Constructors

        #region Properties

        internal Texture2D Texture2D {
            get {
                return _parent != null ? _parent.Texture2D : _texture;
            }
        }

        /// <summary>
        /// Gets the untrimmed width of the texture.
        /// </summary>
        public int Width {
            get {
                return _parent != null ? _untrimmedRectangle.Width : _texture.Width;
            }
        }

        /// <summary>
        /// Gets the untrimmed height of the texture.
        /// </summary>
        public int Height {
            get {
                return _parent != null ? _untrimmedRectangle.Height : _texture.Height;
            }
        }

        /// <summary>
        /// Gets the trimmed frame in the parent texture; null for a whole texture.
        /// </summary>
        public Rectangle? SourceRectangle {
            get;
        }

        /// <summary>
        /// Gets the untrimmed frame in the parent texture.
        /// </summary>
        public Rectangle SourceUntrimmedRectangle {
            get {
                return _parent != null ? _untrimmedRectangle : new Rectangle(0, 0, Width, Height);
            }
        }

        /// <summary>
        /// Gets the offset from the trimmed frame's corner to the untrimmed frame's corner.
        /// </summary>
        public Vector2 SourceCornerOffset {
            get {
                return _parent != null ? new Vector2(_untrimmedRectangle.X - SourceRectangle.Value.X, _untrimmedRectangle.Y - SourceRectangle.Value.Y) : Vector2.Zero;
            }
        }

        /// <summary>
        /// Gets whether the frame was trimmed from its untrimmed frame.
        /// </summary>
        public bool IsSourceRectangleTrimmed {
            get {
                return _parent != null && SourceRectangle.Value != _untrimmedRectangle;
            }
        }
        #endregion Properties

        #region Sprites

        /// <summary>
        /// Creates a sprite from a frame of this texture.
        /// </summary>
        public TextureAsset CreateSprite(string name, Rectangle sourceRectangle) {
            return CreateSprite(name, sourceRectangle, sourceRectangle);
        }

        /// <summary>
        /// Creates a sprite from a trimmed frame of this texture.
        /// </summary>
        public TextureAsset CreateSprite(string name, Rectangle sourceRectangle, Rectangle untrimmedRectangle) {
            return new TextureAsset(this, name, sourceRectangle, untrimmedRectangle);
        }

        /// <summary>
        /// Creates the nine-slice drawing parameters for a frame of this texture.
        /// </summary>
        public Scale9TextureDrawInfo CreateScale9TextureDrawInfo(string name, Rectangle sourceRectangle, Thickness capInsets) {
            return CreateScale9TextureDrawInfo(name, sourceRectangle, sourceRectangle, capInsets);
        }

        /// <summary>
        /// Creates the nine-slice drawing parameters for a trimmed frame of this texture.
        /// </summary>
        public Scale9TextureDrawInfo CreateScale9TextureDrawInfo(string name, Rectangle sourceRectangle, Rectangle untrimmedRectangle, Thickness capInsets) {
            return new Scale9TextureDrawInfo(this, sourceRectangle, untrimmedRectangle, capInsets);
        }

        /// <summary>
        /// Creates a nine-slice texture from a trimmed frame of this texture.
        /// </summary>
        public Scale9TextureAsset CreateScale9Texture(string name, Rectangle sourceRectangle, Rectangle untrimmedRectangle, Thickness capInsets) {
            return new Scale9TextureAsset(AssetManager, name, CreateScale9TextureDrawInfo(name, sourceRectangle, untrimmedRectangle, capInsets));
        }
        #endregion Sprites

        #region Loads and Unloads

        internal override void Load(CustomContentManager contentManager) {
            if (_owner == TextureOwner.ContentManager && _texture == null) {
                _texture = contentManager.Load<Texture2D>(this);
            }
        }

        public override void Unload() {
            var texture = _texture;
            if (texture != null && _owner != TextureOwner.Parent) {
                texture.Dispose();
                _texture = null;
                if (_owner == TextureOwner.ContentManager) {
                    ContentManager.Unload(Name);
                }
            }
        }
        #endregion Loads and Unloads
    }
}
