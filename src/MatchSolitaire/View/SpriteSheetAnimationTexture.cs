/*
 * Loads a frame-animation texture and its frame table through ThemeManager, both named after one
 * base resource id with the extension swapped to .png and .txt. Load runs only while Texture is
 * null, so repeated calls do nothing after a successful load. Frames keeps file order, so the
 * array index is the frame number. Unload releases the texture and clears Texture and Frames, so a
 * later Load reads both again.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class SpriteSheetAnimationTexture
    {
        public struct Frame
        {
            public static readonly Frame Empty = new Frame();

            public Rectangle SourceRectangle;
            public Vector2 Origin;
        }

        private string _textureResourceId;
        private Frame[] _frames;

        public SpriteSheetAnimationTexture(string textureResourceId)
        {
            if (textureResourceId == null)
            {
                throw new ArgumentNullException(nameof(textureResourceId));
            }
            _textureResourceId = textureResourceId;
        }

        public bool IsLoaded { get; private set; }

        public TextureAsset Texture { get; private set; }

        /// <summary>
        /// Null before Load and after Unload.
        /// </summary>
        public Frame[] Frames => _frames;
 
        public void Load()
        {
            if (Texture == null)
            {
                // For example, "effects/burst" or "effects/burst.txt" both become
                // "effects/burst.png".
                string textureResourceId = Path.ChangeExtension(_textureResourceId, "png");
                Texture = ThemeManager.Instance.LoadExternalTextureAsset(textureResourceId);
                string textureDataResourceId = Path.ChangeExtension(_textureResourceId, "txt");
                ReadAnimationData(textureDataResourceId);
                IsLoaded = true;
            }
        }

        public void Unload()
        {
            Texture?.Unload();
            Texture = null;
            _frames = null;
            IsLoaded = false;
        }

        private void ReadAnimationData(string resourceId)
        {
            var delimeters = new[] { ',' };
            var frames = new List<Frame>();
            using (var inputStream = ThemeManager.Instance.OpenAssetStream(resourceId))
            using (var streamReader = new StreamReader(inputStream))
            {
                while (!streamReader.EndOfStream)
                {
                    var line = streamReader.ReadLine();
                    // Skips empty lines and lines starting with "$". Each remaining line holds six
                    // unnamed integers.
                    if (!string.IsNullOrEmpty(line) && !line.StartsWith("$"))
                    {
                        var values = line.Split(delimeters);
                        var numbers = new int[6];
                        for (int i = 0; i < 6; i++)
                        {
                            // Fewer than six fields throw IndexOutOfRangeException, and
                            // non-integers throw FormatException.
                            numbers[i] = int.Parse(values[i], NumberStyles.Integer, CultureInfo.InvariantCulture);
                        }
                        var frame = new Frame
                        {
                            SourceRectangle = new Rectangle(numbers[0], numbers[1], numbers[2], numbers[3]),
                            Origin = new Vector2(-numbers[4], -numbers[5]),
                        };
                        frames.Add(frame);
                    }
                }
            }
            _frames = frames.ToArray();
        }
    }
}
