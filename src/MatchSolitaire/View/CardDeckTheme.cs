/*
 * Builds a card deck's look from one sprite sheet and picks a color for each card part from its
 * view state. FromTexture sets three light-mode base colors, derives the dark and disabled
 * variants by scaling HSV brightness, gives each suit a SuitColor, and cuts the value, face, suit
 * and card-part sprites out of fixed rectangles. The Get*Color methods read the dark-mode,
 * enabled, selected, highlighted, drop-target and wild flags of a CardViewState and return one of
 * those precomputed colors, so nothing is computed per frame. SuitColor expands a single RGB value
 * into eight colors, and its MultiplyBrightness helper is shared with the theme.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Holds information about the textures and other rendering details for a given game card deck.
    /// </summary>
    public sealed class CardDeckTheme
    {
        /// <summary>
        /// Brightness factors applied to the HSV value component; disabled factors stack on the
        /// dark one, so a value of 1.0 becomes 0.85 in dark mode and 0.51 when dark and disabled
        /// (0.85 × 0.6).
        /// </summary>
        public const float DarkBrightnessMultiplier = 0.85f;
        public const float LightDisabledBrightnessMultiplier = 0.6f;
        public const float DarkDisabledBrightnessMultiplier = 0.6f;

        /// <summary>
        /// Gets the background texture of cards.
        /// </summary>
        public TextureAsset BackgroundTexture { get; private set; }

        /// <summary>
        /// Gets the frame texture of cards.
        /// </summary>
        public TextureAsset FrameTexture { get; private set; }

        /// <summary>
        /// Gets the card shadow texture.
        /// </summary>
        public TextureAsset ShadowTexture { get; private set; }

        /// <summary>
        /// Gets the card color texture.
        /// </summary>
        public TextureAsset ColorTexture { get; private set; }

        /// <summary>
        /// Gets the card hightlight-frame texture.
        /// </summary>
        public TextureAsset HighlightFrameTexture { get; private set; }

        /// <summary>
        /// Gets the back of cards texture.
        /// </summary>
        public TextureAsset BackTexture { get; private set; }

        /// <summary>
        /// Gets the full-size card background texture.
        /// </summary>
        public TextureAsset StackBackgroundTexture { get; private set; }


        /// <summary>
        /// Gets the texture for when a hint is presented.
        /// </summary>
        public TextureAsset HintOverlayTexture { get; private set; }

        /// <summary>
        /// Gets the suit texture for wild cards.
        /// </summary>
        public TextureAsset WildSuitTexture { get; private set; }

        /// <summary>
        /// Names read as mode (Light or Dark), then optional Disabled, then role; all of these are
        /// set only inside FromTexture.
        /// </summary>
        public Color LightLightColor { get; private set; }

        public Color LightDisabledLightColor { get; private set; }

        public Color LightHighlightColor { get; private set; }

        public Color LightDisabledHighlightColor { get; private set; }

        public Color LightDarkColor { get; private set; }

        public Color LightDisabledDarkColor { get; private set; }

        public Color DarkLightColor { get; private set; }

        public Color DarkDisabledLightColor { get; private set; }

        public Color DarkHighlightColor { get; private set; }

        public Color DarkDisabledHighlightColor { get; private set; }

        public Color DarkDarkColor { get; private set; }

        public Color DarkDisabledDarkColor { get; private set; }

        public Color LightTextureTint { get; private set; }

        public Color LightDisabledTextureTint { get; private set; }

        public Color DarkTextureTint { get; private set; }

        public Color DarkDisabledTextureTint { get; private set; }


        /// <summary>
        /// Public field starting at 2; it is separate from the private TextureScale constant that
        /// CreateSprite multiplies by.
        /// </summary>
        public int Scale = 2;

        // Values [Ace, 2, 3, ..., 9, 10, Jack, Queen, King]
        public readonly TextureAsset[] ValueTextures = new TextureAsset[13];

        // Values [Diamonds, Spades, Hearts, Clubs]
        public readonly TextureAsset[] SuitTextures = new TextureAsset[4];

        // Values [Ace, 2, 3, ..., 9, 10, Jack, Queen, King]
        public readonly TextureAsset[] FaceTextures = new TextureAsset[13];

        /// <summary>
        /// Indexed like SuitTextures (0 diamonds, 1 spades, 2 hearts, 3 clubs), so the same suit
        /// index selects both the texture and its colors.
        /// </summary>
        public readonly SuitColor[] SuitColors = new SuitColor[4];

        /// <summary>
        /// Private, so a theme can only be obtained through FromTexture, which fills every color
        /// and texture before returning it.
        /// </summary>
        private CardDeckTheme()
        {
        }

        /// <summary>
        /// Builds a complete theme from one sprite sheet; each sprite is cut from it through
        /// CreateSprite.
        /// </summary>
        public static CardDeckTheme FromTexture(TextureAsset spritesheet)
        {
            // A null sheet fails here rather than later inside CreateSprite.
            if (spritesheet == null) throw new ArgumentNullException(nameof(spritesheet));

            var theme = new CardDeckTheme();
            theme.LightLightColor = Color.FromNonPremultiplied(255, 248, 240, 255);
            // In light mode the highlight color is the same as the light color, so highlighted
            // values and frames use the card's light tone.
            theme.LightHighlightColor = theme.LightLightColor;
            theme.LightDarkColor = Color.FromNonPremultiplied(31, 8, 65, 255);

            // Disabled light-mode colors are the enabled ones with their brightness scaled by 0.6.
            theme.LightDisabledLightColor = SuitColor.MultiplyBrightness(theme.LightLightColor, LightDisabledBrightnessMultiplier);
            theme.LightDisabledHighlightColor = SuitColor.MultiplyBrightness(theme.LightHighlightColor, LightDisabledBrightnessMultiplier);
            theme.LightDisabledDarkColor = SuitColor.MultiplyBrightness(theme.LightDarkColor, LightDisabledBrightnessMultiplier);

            // Dark-mode colors are derived from the light ones rather than set directly, and the
            // dark disabled colors below are derived from these dark results, so the two factors
            // compound.
            theme.DarkLightColor = SuitColor.MultiplyBrightness(theme.LightLightColor, DarkBrightnessMultiplier);
            theme.DarkHighlightColor = theme.DarkLightColor;
            theme.DarkDarkColor = SuitColor.MultiplyBrightness(theme.LightDarkColor, DarkBrightnessMultiplier);

            theme.DarkDisabledLightColor = SuitColor.MultiplyBrightness(theme.DarkLightColor, DarkDisabledBrightnessMultiplier);
            theme.DarkDisabledHighlightColor = SuitColor.MultiplyBrightness(theme.DarkHighlightColor, DarkDisabledBrightnessMultiplier);
            theme.DarkDisabledDarkColor = SuitColor.MultiplyBrightness(theme.DarkDarkColor, DarkDisabledBrightnessMultiplier);

            // The light tint is white, so light, enabled textures draw with their own colors;
            // every other tint is white dimmed by the same factors.
            theme.LightTextureTint = Color.White;
            theme.DarkTextureTint = SuitColor.MultiplyBrightness(theme.LightTextureTint, DarkBrightnessMultiplier);

            theme.LightDisabledTextureTint = SuitColor.MultiplyBrightness(theme.LightTextureTint, LightDisabledBrightnessMultiplier);
            theme.DarkDisabledTextureTint = SuitColor.MultiplyBrightness(theme.DarkTextureTint, DarkDisabledBrightnessMultiplier);



            // Each suit's eight colors come from one 0xRRGGBB value through SuitColor.Create; the
            // indices match the suit order of SuitTextures.
            theme.SuitColors[0] = SuitColor.Create(0x21c4bc);
            theme.SuitColors[3] = SuitColor.Create(0x8cb369);
            theme.SuitColors[1] = SuitColor.Create(0xe6c05a);
            theme.SuitColors[2] = SuitColor.Create(0xcf676d);



            // Rectangles here are in half-size sheet units and CreateSprite doubles them; the 13
            // value glyphs are 40×40 cells in one row at y 0, stepping 40 along x.
            theme.ValueTextures[0] = CreateSprite(spritesheet, "value_A", new Rectangle(0, 0, 40, 40));
            theme.ValueTextures[1] = CreateSprite(spritesheet, "value_2", new Rectangle(40, 0, 40, 40));
            theme.ValueTextures[2] = CreateSprite(spritesheet, "value_3", new Rectangle(80, 0, 40, 40));
            theme.ValueTextures[3] = CreateSprite(spritesheet, "value_4", new Rectangle(120, 0, 40, 40));
            theme.ValueTextures[4] = CreateSprite(spritesheet, "value_5", new Rectangle(160, 0, 40, 40));
            theme.ValueTextures[5] = CreateSprite(spritesheet, "value_6", new Rectangle(200, 0, 40, 40));
            theme.ValueTextures[6] = CreateSprite(spritesheet, "value_7", new Rectangle(240, 0, 40, 40));
            theme.ValueTextures[7] = CreateSprite(spritesheet, "value_8", new Rectangle(280, 0, 40, 40));
            theme.ValueTextures[8] = CreateSprite(spritesheet, "value_9", new Rectangle(320, 0, 40, 40));
            theme.ValueTextures[9] = CreateSprite(spritesheet, "value_10", new Rectangle(360, 0, 40, 40));
            theme.ValueTextures[10] = CreateSprite(spritesheet, "value_J", new Rectangle(400, 0, 40, 40));
            theme.ValueTextures[11] = CreateSprite(spritesheet, "value_Q", new Rectangle(440, 0, 40, 40));
            theme.ValueTextures[12] = CreateSprite(spritesheet, "value_K", new Rectangle(480, 0, 40, 40));

            // Faces are 80×100 cells, seven to a row: Ace to 7 at y 40, then 8 to King starting
            // again at x 0 with y 140.
            theme.FaceTextures[0] = CreateSprite(spritesheet, "face_A", new Rectangle(0, 40, 80, 100));
            theme.FaceTextures[1] = CreateSprite(spritesheet, "face_2", new Rectangle(80, 40, 80, 100));
            theme.FaceTextures[2] = CreateSprite(spritesheet, "face_3", new Rectangle(160, 40, 80, 100));
            theme.FaceTextures[3] = CreateSprite(spritesheet, "face_4", new Rectangle(240, 40, 80, 100));
            theme.FaceTextures[4] = CreateSprite(spritesheet, "face_5", new Rectangle(320, 40, 80, 100));
            theme.FaceTextures[5] = CreateSprite(spritesheet, "face_6", new Rectangle(400, 40, 80, 100));
            theme.FaceTextures[6] = CreateSprite(spritesheet, "face_7", new Rectangle(480, 40, 80, 100));
            theme.FaceTextures[7] = CreateSprite(spritesheet, "face_8", new Rectangle(0, 140, 80, 100));
            theme.FaceTextures[8] = CreateSprite(spritesheet, "face_9", new Rectangle(80, 140, 80, 100));
            theme.FaceTextures[9] = CreateSprite(spritesheet, "face_10", new Rectangle(160, 140, 80, 100));
            theme.FaceTextures[10] = CreateSprite(spritesheet, "face_J", new Rectangle(240, 140, 80, 100));
            theme.FaceTextures[11] = CreateSprite(spritesheet, "face_Q", new Rectangle(320, 140, 80, 100));
            theme.FaceTextures[12] = CreateSprite(spritesheet, "face_K", new Rectangle(400, 140, 80, 100));

            // The four suit icons form a 2×2 block of 80×40 cells at x 0 or 80 and y 240 or 280,
            // filled in the same index order as SuitColors.
            theme.SuitTextures[0] = CreateSprite(spritesheet, "suit_diamonds", new Rectangle(0, 240, 80, 40));
            theme.SuitTextures[3] = CreateSprite(spritesheet, "suit_clubs", new Rectangle(80, 240, 80, 40));
            theme.SuitTextures[1] = CreateSprite(spritesheet, "suit_spades", new Rectangle(0, 280, 80, 40));
            theme.SuitTextures[2] = CreateSprite(spritesheet, "suit_hearts", new Rectangle(80, 280, 80, 40));

            // Card-part cells sit in the row starting at y 241 and are spaced 81 units apart along
            // x.
            theme.BackgroundTexture = CreateSprite(spritesheet, "card_background", new Rectangle(161, 241, 80, 100));
            theme.FrameTexture = CreateSprite(spritesheet, "card_frame", new Rectangle(242, 241, 80, 100));
            theme.ColorTexture = CreateSprite(spritesheet, "card_color", new Rectangle(323, 241, 80, 50));
            theme.ShadowTexture = CreateSprite(spritesheet, "card_shadow", new Rectangle(323, 292, 80, 30));
            theme.HighlightFrameTexture = CreateSprite(spritesheet, "card_highlightframe", new Rectangle(404, 241, 80, 100));

            theme.HintOverlayTexture = CreateSprite(spritesheet, "card_highlight", new Rectangle(480, 180, 80, 40));
            theme.WildSuitTexture = CreateSprite(spritesheet, "suit_wild", new Rectangle(480, 140, 80, 40));
            // Back and stack background share one rectangle, so both draw the same region of the
            // sheet.
            theme.BackTexture = CreateSprite(spritesheet, "card_back", new Rectangle(485, 241, 80, 100));
            theme.StackBackgroundTexture = CreateSprite(spritesheet, "stack_background", new Rectangle(485, 241, 80, 100));
            return theme;
        }

        /// <summary>
        /// Multiplier applied to every rectangle coordinate in CreateSprite.
        /// </summary>
        private const int TextureScale = 2;

        /// <summary>
        /// Scales the source rectangle by TextureScale and passes a second rectangle with the same
        /// scaled origin but a fixed 160×200 size; for example value_2 (40, 0, 40, 40) becomes (80,
        /// 0, 80, 80) and (80, 0, 160, 200).
        /// </summary>
        private static TextureAsset CreateSprite(TextureAsset spritesheet, string name, Rectangle sourceRectangle, int textureScale = 2)
        {
            return spritesheet.CreateSprite(name,
                                            new Rectangle(sourceRectangle.X * TextureScale, sourceRectangle.Y * TextureScale, sourceRectangle.Width * TextureScale, sourceRectangle.Height * TextureScale),
                                            new Rectangle(sourceRectangle.X * TextureScale, sourceRectangle.Y * TextureScale, 160, 200));
        }

        /// <summary>
        /// Gets whether or not this theme uses different colors for faces than it does for values and suits.
        /// </summary>
        public bool UseSuitColorForFaces { get; private set; }



        /// <summary>
        /// Gets the background color of the card.
        /// </summary>
        public Color GetBackgroundColor(CardViewState state)
        {
            // The background inverts between modes: dark mode uses the dark tone, light mode the
            // light tone.
            if (state.IsDarkMode)
            {
                return state.IsEnabled ? DarkDarkColor : DarkDisabledDarkColor;
            }

            return state.IsEnabled ? LightLightColor : LightDisabledLightColor;
        }

        /// <summary>
        /// Gets the color of the suit texture.
        /// </summary>
        public Color GetSuitColor(CardViewState state)
        {
            // Selected cards and drop targets use the suit's highlight variants; other cards use
            // its base variants, each then split by mode and enabled state.
            if (state.IsSelected || state.IsDropTarget)
            {
                if (state.IsDarkMode)
                {
                    return state.IsEnabled ? state.SuitColor.DarkHighlightColor : state.SuitColor.DarkDisabledHighlightColor;
                }
                else
                {
                    return state.IsEnabled ? state.SuitColor.LightHighlightColor : state.SuitColor.LightDisabledHighlightColor;
                }
            }
            else
            {
                if (state.IsDarkMode)
                {
                    return state.IsEnabled ? state.SuitColor.DarkBaseColor : state.SuitColor.DarkDisabledNormalColor;
                }
                else
                {
                    return state.IsEnabled ? state.SuitColor.LightBaseColor : state.SuitColor.LightDisabledNormalColor;
                }
            }
        }

        /// <summary>
        /// Gets the color of the card value textures.
        /// </summary>
        public Color GetValueColor(CardViewState state)
        {
            // Unhighlighted values draw in the dark tone of the current mode; highlighted ones
            // switch to the highlight tone, which in light mode equals the card's light color.
            if (state.IsDarkMode)
            {
                if (state.IsHighlighted)
                {
                    return state.IsEnabled ? DarkHighlightColor : DarkDisabledHighlightColor;
                }
                return state.IsEnabled ? DarkDarkColor : DarkDisabledDarkColor;
            }

            if (state.IsHighlighted)
            {
                return state.IsEnabled ? LightHighlightColor : LightDisabledHighlightColor;
            }
            return state.IsEnabled ? LightDarkColor : LightDisabledDarkColor;
        }

        /// <summary>
        /// Gets the color to use when rendering the suit icon (wild or not).
        /// </summary>
        public Color GetSuitIconColor(CardViewState state)
        {
            // Only in dark mode does a wild card's icon use the light tone, and only while it is
            // neither selected nor highlighted; light mode always returns the dark tone.
            if (state.IsDarkMode)
            {
                if (state.IsWild && !state.IsSelected && !state.IsHighlighted)
                    return state.IsEnabled ? DarkLightColor : DarkDisabledLightColor;

                return state.IsEnabled ? DarkDarkColor : DarkDisabledDarkColor;
            }

            return state.IsEnabled ? LightDarkColor : LightDisabledDarkColor;
        }

        /// <summary>
        /// Gets the color of face texture.
        /// </summary>
        public Color GetFaceColor(CardViewState state)
        {
            // In dark mode a face uses the light tone unless selected, when it switches to the
            // dark tone; light mode ignores selection.
            if (state.IsDarkMode)
            {
                return state.IsSelected ? (state.IsEnabled ? DarkDarkColor : DarkDisabledDarkColor) : (state.IsEnabled ? DarkLightColor : DarkDisabledLightColor);
            }
            else
            {
                return state.IsEnabled ? LightDarkColor : LightDisabledDarkColor;
            }
        }

        /// <summary>
        /// Gets the color of the card frame texture.
        /// </summary>
        public Color GetFrameColor(CardViewState state)
        {
            // Only dark mode reacts to highlighting; light mode frames always use the light tone.
            if (state.IsDarkMode)
            {
                if (state.IsHighlighted)
                {
                    return state.IsEnabled ? DarkHighlightColor : DarkDisabledHighlightColor;
                }
                return state.IsEnabled ? DarkLightColor : DarkDisabledLightColor;
            }

            return state.IsEnabled ? LightLightColor : LightDisabledLightColor;
        }

        /// <summary>
        /// Gets the color to tint the textures when rendering.
        /// </summary>
        public Color GetTextureTint(CardViewState state)
        {
            // Tint depends only on mode and enabled state.
            if (state.IsDarkMode)
            {
                return state.IsEnabled ? DarkTextureTint : DarkDisabledTextureTint;
            }
            return state.IsEnabled ? LightTextureTint : LightDisabledTextureTint;
        }
    }


    /// <summary>
    /// Eight colors for one suit: four stored for the light and dark base and highlight, and four
    /// disabled versions derived from them.
    /// </summary>
    public sealed class SuitColor
    {
        public readonly Color LightBaseColor;
        public readonly Color LightHighlightColor;
        public readonly Color LightDisabledNormalColor;
        public readonly Color LightDisabledHighlightColor;
        public readonly Color DarkBaseColor;
        public readonly Color DarkHighlightColor;
        public readonly Color DarkDisabledNormalColor;
        public readonly Color DarkDisabledHighlightColor;

        /// <summary>
        /// The disabled colors use the same factors as CardDeckTheme, so suit colors dim in step
        /// with the rest of the card.
        /// </summary>
        private SuitColor(Color lightBaseColor, Color lightHighlightColor, Color darkBaseColor, Color darkHighlightColor)
        {
            LightBaseColor = lightBaseColor;
            LightHighlightColor = lightHighlightColor;
            DarkBaseColor = darkBaseColor;
            DarkHighlightColor = darkHighlightColor;
            LightDisabledNormalColor = MultiplyBrightness(lightBaseColor, CardDeckTheme.LightDisabledBrightnessMultiplier);
            LightDisabledHighlightColor = MultiplyBrightness(lightHighlightColor, CardDeckTheme.LightDisabledBrightnessMultiplier);
            DarkDisabledNormalColor = MultiplyBrightness(darkBaseColor, CardDeckTheme.DarkDisabledBrightnessMultiplier);
            DarkDisabledHighlightColor = MultiplyBrightness(darkHighlightColor, CardDeckTheme.DarkDisabledBrightnessMultiplier);
        }



        /// <summary>
        /// Worked example for a color with brightness 0.8: the second argument becomes min(1, 0.8 ×
        /// 1.25) = 1.0, dark base is 0.68, and dark highlight is 0.68 × 1.25 = 0.85.
        /// </summary>
        public static SuitColor Create(int baseRgb)
        {
            var highlightColor = ColorFromRgb(baseRgb);
            var lightBaseColor = MultiplyBrightness(highlightColor, 1.25f);
            var darkBase = MultiplyBrightness(highlightColor, 0.85f);
            var darkHighlightColor = MultiplyBrightness(darkBase, 1.25f);
            // Arguments are positional: the raw RGB color becomes LightBaseColor and its 1.25
            // brightening becomes LightHighlightColor.
            return new SuitColor(highlightColor, lightBaseColor, darkBase, darkHighlightColor);
        }

        /// <summary>
        /// Reads red from bits 16 to 23, green from 8 to 15 and blue from 0 to 7; higher bits are
        /// dropped and alpha is always 255.
        /// </summary>
        private static Color ColorFromRgb(int rgb)
        {
            var r = (rgb >> 16) & 0xff;
            var g = (rgb >> 8) & 0xff;
            var b = (rgb & 0xff);
            return new Color(r, g, b, (int)byte.MaxValue);
        }

        /// <summary>
        /// Keeps the first two components of the HSV conversion and replaces the third with
        /// brightLevel; fully transparent colors come back unchanged.
        /// </summary>
        public static Color SetBrightness(Color color, float brightLevel)
        {
            if (color.A == 0) return color;

            var hsv = HsvColorConverter.ColorToHsv(color);
            return HsvColorConverter.HsvToColor(hsv.X, hsv.Y, brightLevel);
        }
        /// <summary>
        /// Scales the brightness component and caps it at 1, so brightening saturates: 0.9 × 1.25 =
        /// 1.125 becomes 1. Fully transparent colors are returned as they are.
        /// </summary>
        public static Color MultiplyBrightness(Color color, float percentage)
        {
            if (color.A == 0) return color;

            var hsv = HsvColorConverter.ColorToHsv(color);
            return HsvColorConverter.HsvToColor(hsv.X, hsv.Y, Math.Min(1f, hsv.Z * percentage));
        }
    }
}
