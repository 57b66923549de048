// Font data: the atlas texture <Name>.xnb and the glyph metrics <Name>.txt beside it, plain text, one entry a line,
// integers in atlas pixels, lines starting with '$' are comments. The first line is "lineHeight,distanceRange";
// every other line is a glyph "code,x,y,width,height,offsetX,offsetY,advance": code is the Unicode code point
// (decimal), (x, y, width, height) the glyph's rectangle in the atlas, (offsetX, offsetY) where that rectangle's
// top left is drawn from the pen at the top of the line, advance how far the pen then moves right.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NorreTo.Game {
    /******
     * BitmapFontAsset class
     ******/

    /// <summary>
    /// Class for multi-channel signed distance field fonts, drawn glyph by glyph through a bitmap font effect.
    /// </summary>
    public sealed class BitmapFontAsset : FontAsset {
        #region Nested types
        private struct Glyph {
            public Rectangle SourceRectangle;
            public Vector2 Offset;
            public float Advance;
        }
        #endregion Nested types

        #region Fields
        private readonly BitmapFontEffectInstance _effectInstance;
        private readonly BitmapFontAsset _source;
        private readonly float _scale;
        private Texture2D _texture;
        private Dictionary<int, Glyph> _glyphs;
        private float _lineHeight;
        #endregion Fields

        #region Constructors

        // <summary>
        // Initializes a new instance of the BitmapFontAsset class.
        // </summary>
        // <param name="assetManager">The asset manager.</param>
        // <param name="name">The asset name.</param>
        // <param name="effectInstance">The bitmap font effect, or null.</param>
        internal BitmapFontAsset(AssetManager assetManager, string name, BitmapFontEffectInstance effectInstance)
            : base(assetManager, name) {
            _effectInstance = effectInstance;
            _scale = 1;
        }

        private BitmapFontAsset(BitmapFontAsset source, string name, float scale)
            : base(source.AssetManager, name) {
            _source = source;
            _effectInstance = source._effectInstance;
            _scale = scale;
        }
        #endregion Constructors

        #region Properties

        internal override EffectInstance Effect {
            get {
                return _effectInstance;
            }
        }

        private BitmapFontAsset Source {
            get {
                return _source ?? this;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates a view of this font with every metric multiplied by a scale; it shares this font's content.
        /// </summary>
        public BitmapFontAsset CreateScale(string name, float scale) {
            return new BitmapFontAsset(Source, name, scale);
        }

        public override Vector2 MeasureString(string text) {
            var source = Source;
            float width = 0, lineWidth = 0, height = source._lineHeight;
            foreach (var c in text) {
                if (c == '\n') {
                    lineWidth = 0;
                    height += source._lineHeight;
                } else if (source.TryGetGlyph(c, out var glyph)) {
                    lineWidth += glyph.Advance;
                    width = Math.Max(width, lineWidth);
                }
            }

            return new Vector2(width, height) * _scale;
        }

        internal override void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) {
            var source = Source;
            var pen = Vector2.Zero;
            foreach (var c in text) {
                if (c == '\n') {
                    pen = new Vector2(0, pen.Y + source._lineHeight);
                } else if (source.TryGetGlyph(c, out var glyph)) {
                    // Map the glyph's atlas pixels into the scaled text space the origin is given in.
                    var glyphPosition = (pen + glyph.Offset) * _scale;
                    spriteBatch.Draw(source._texture, position, glyph.SourceRectangle, color, rotation,
                        (origin - glyphPosition) / _scale, scale * _scale, effects, layerDepth);
                    pen.X += glyph.Advance;
                }
            }
        }

        private bool TryGetGlyph(char c, out Glyph glyph) {
            return _glyphs.TryGetValue(c, out glyph) || _glyphs.TryGetValue('?', out glyph);
        }
        #endregion Methods

        #region Loads and Unloads

        internal override void Load(CustomContentManager contentManager) {
            if (_source != null || _texture != null) {
                return;
            }

            _texture = contentManager.Load<Texture2D>(this);
            _glyphs = new Dictionary<int, Glyph>();
            using (var streamReader = new StreamReader(AssetManager.OpenContentStream(Name + ".txt"))) {
                var header = true;
                while (!streamReader.EndOfStream) {
                    var line = streamReader.ReadLine();
                    if (string.IsNullOrEmpty(line) || line.StartsWith("$")) {
                        continue;
                    }

                    var values = Array.ConvertAll(line.Split(','), v => int.Parse(v, NumberStyles.Integer, CultureInfo.InvariantCulture));
                    if (header) {
                        _lineHeight = values[0];
                        if (_effectInstance != null) {
                            _effectInstance.PixelRange = values[1];
                            _effectInstance.TextureSize = new Vector2(_texture.Width, _texture.Height);
                        }
                        header = false;
                    } else {
                        _glyphs[values[0]] = new Glyph {
                            SourceRectangle = new Rectangle(values[1], values[2], values[3], values[4]),
                            Offset = new Vector2(values[5], values[6]),
                            Advance = values[7]
                        };
                    }
                }
            }
        }

        public override void Unload() {
            var texture = _texture;
            if (texture != null) {
                texture.Dispose();
                _texture = null;
                _glyphs = null;
                ContentManager.Unload(Name);
            }
        }
        #endregion Loads and Unloads
    }
}
