/*
 * Wraps a texture atlas and its frame list. Create registers the texture and parses a
 * comma-separated text file with the same name and a .txt extension into a name-to-frame
 * dictionary. The Create methods look up a frame by name and build a sprite or nine-slice texture
 * from its source and untrimmed rectangles. Load and Unload only load or release the texture and
 * set IsLoaded; the frame data is read once, in Create.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class SpriteSheet
    {
        private struct Frame
        {
            public static readonly Frame Empty = new Frame();

            public Rectangle SourceRectangle;
            /// <summary>
            /// Where the trimmed frame's pixels sit within the frame's full, untrimmed extent, as
            /// rebuilt by ReadSpriteSheetData.
            /// </summary>
            public Rectangle UntrimmedRectangle;
        }

        private Dictionary<string, Frame> _frames;

        private SpriteSheet(TextureAsset textureAsset, Dictionary<string, Frame> frames)
        {
            if (textureAsset == null) throw new ArgumentNullException(nameof(textureAsset));
            if (frames == null) throw new ArgumentNullException(nameof(frames));
            Texture = textureAsset;
            _frames = frames;
        }

        public static SpriteSheet Create(AssetManager assetManager, string resourceId)
        {
            var textureAsset = assetManager.AddTexture(resourceId, true);
            // Swaps the extension to find the frame data, so "cards.png" reads "cards.txt".
            string dataResourceId = Path.ChangeExtension(resourceId, "txt");
            ReadSpriteSheetData(assetManager, dataResourceId, out var frames);
            return new SpriteSheet(textureAsset, frames);
        }

        public readonly TextureAsset Texture;

        public bool IsLoaded { get; private set; }

        public TextureAsset CreateSprite(string name)
        {
            if (!_frames.TryGetValue(name, out var frame))
            {
                // An unknown frame name throws instead of returning an empty sprite. The same
                // applies to both scale-9 methods below.
                throw new Exception($"Sprite frame not found. ({name})");
            }
            return Texture.CreateSprite(name, frame.SourceRectangle, frame.UntrimmedRectangle);
        }

        public Scale9TextureDrawInfo CreateScale9TextureDrawInfo(string name, Thickness capInsets)
        {
            if (!_frames.TryGetValue(name, out var frame))
            {
                throw new Exception($"Sprite frame not found. ({name})");
            }
            return Texture.CreateScale9TextureDrawInfo(name, frame.SourceRectangle, frame.UntrimmedRectangle, capInsets);
        }

        public Scale9TextureAsset CreateScale9Texture(string name, Thickness capInsets)
        {
            if (!_frames.TryGetValue(name, out var frame))
            {
                throw new Exception($"Sprite frame not found. ({name})");
            }
            return Texture.CreateScale9Texture(name, frame.SourceRectangle, frame.UntrimmedRectangle, capInsets);
        }

        public void Load()
        {
            Texture.Load();
            IsLoaded = true;
        }

        public void Unload()
        {
            Texture?.Unload();
            IsLoaded = false;
        }

        private static void ReadSpriteSheetData(AssetManager assetManager, string resourceId, 
            out Dictionary<string, Frame> frames)
        {
            var delimeters = new[]{','};
            frames = new Dictionary<string, Frame>();
            using (var inputStream = assetManager.OpenContentStream(resourceId))
            using (var streamReader = new StreamReader(inputStream))
            {
                while (!streamReader.EndOfStream)
                {
                    var line = streamReader.ReadLine();
                    // Empty lines and lines starting with "$" are skipped.
                    if (!string.IsNullOrEmpty(line) && !line.StartsWith("$"))
                    {
                        // Each line holds a name followed by eight integers. Extra fields are
                        // ignored, fewer than eight make values[i + 1] throw
                        // IndexOutOfRangeException, and non-integers throw FormatException.
                        var values = line.Split(delimeters);
                        var name = values[0];
                        var numbers = new int[8];
                        for (int i = 0; i < 8; i++)
                        {
                            numbers[i] = int.Parse(values[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture);
                        }
                        var frame = new Frame
                        {
                            SourceRectangle = new Rectangle(numbers[0], numbers[1], numbers[2], numbers[3]),
                            UntrimmedRectangle = new Rectangle(numbers[0] - numbers[4], numbers[1] - numbers[5], 
                                numbers[6], numbers[7]),
                        };
                        // A name that appears twice makes Dictionary.Add throw ArgumentException.
                        frames.Add(name, frame);
                    }
                }
            }
        }
    }
}
