/*
 * Builds and holds the game's shared visual and audio theme: colors, scaled fonts, sprite regions
 * cut from packed textures, sound effects, voice-overs and per-collectible character themes. One
 * process-wide instance is reached through a static field, and Initialize registers every asset
 * with the game's asset manager and fills the public fields that views read directly. The call
 * order matters: Initialize must run first, then SetMode (its team colors read deck themes that
 * Initialize creates), then LoadContent to load what was registered. UnloadContent frees the
 * loaded content and empties the collectible table, and OnLocaleChanged reloads only the
 * voice-overs. The current deck theme follows the persisted settings: it is applied at the end of
 * Initialize and again whenever the settings object reports a change to its deck theme property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using IO = System.IO;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Single shared theme holder. The constructor is private, so the static Instance field is the
    /// only object of this type and all theme state is global. Most members are plain public fields
    /// written by Initialize or SetMode; readers see null or default values until those have run.
    /// </summary>
    public sealed class ThemeManager
    {
        /// <summary>
        /// Exception type for callers that need theme content before it has been loaded. It always
        /// carries the same fixed message, and being an InvalidOperationException it can be caught
        /// by handlers for that base type.
        /// </summary>
        public sealed class ThemeContentNotLoadedException : InvalidOperationException
        {
            public ThemeContentNotLoadedException() : base("Theme content not loaded.") { }
        }

        /// <summary>
        /// Eagerly created when the class is first touched; since the constructor sets nothing,
        /// every field starts at its default until Initialize and SetMode fill it.
        /// </summary>
        public static readonly ThemeManager Instance = new ThemeManager();
        /// <summary>
        /// Asset manager borrowed from the game in Initialize. It stays null until then, so every
        /// method that dereferences it (texture creation, stream opening, LoadContent,
        /// UnloadContent) needs Initialize to have run first; only OnLocaleChanged checks for null.
        /// </summary>
        private AssetManager _assetManager;

        /// <summary>
        /// Short private alias for the asset manager, used throughout Initialize to keep the
        /// registration calls brief; it returns the same reference as the field.
        /// </summary>
        private AssetManager Assets { get { return _assetManager; } }

        /// <summary>
        /// Registers a texture by content name and hands back the asset object without loading it.
        /// The texture's data comes in on the next asset-manager LoadContent pass or an explicit
        /// Load call, so drawing it before either happens has nothing behind it.
        /// </summary>
        public TextureAsset CreateTextureAsset(string name)
        {
            return _assetManager.AddTexture(name);
        }
        
        /// <summary>
        /// Same registration as CreateTextureAsset, followed straight away by Load, so the returned
        /// asset is ready without waiting for a full LoadContent pass. Use this for textures needed
        /// after the main content load has already run.
        /// </summary>
        public TextureAsset LoadTextureAsset(string name)
        {
            TextureAsset texture = _assetManager.AddTexture(name);
            texture.Load();
            return texture;
        }

        /// <summary>
        /// Loads a texture from a file beside the content files rather than through the content
        /// pipeline. The relative path is joined onto the content manager's root directory with
        /// Path.Combine, which puts the platform separator between them; for a root of "Content"
        /// and "Backgrounds/x.png" the file opened is "Content" joined to "Backgrounds/x.png". An
        /// absolute path argument replaces the root entirely, as Path.Combine does.
        /// </summary>
        public TextureAsset LoadExternalTextureAsset(string path)
        {
            // The using block disposes the stream as soon as LoadTexture returns, so the texture
            // must be read completely inside that call; nothing can keep the stream for later
            // reading.
            using (var stream = TitleContainer.OpenStream(IO.Path.Combine(_assetManager.ContentManager.RootDirectory, path)))
                return _assetManager.LoadTexture(stream);            
        }

        /// <summary>
        /// Opens the same kind of root-relative stream as the path overload of
        /// LoadExternalTextureAsset but returns it unread. The caller owns the stream and must
        /// dispose it; TitleContainer throws if the file is absent.
        /// </summary>
        public IO.Stream OpenAssetStream(string path)
        {
            return TitleContainer.OpenStream(IO.Path.Combine(_assetManager.ContentManager.RootDirectory, path));
        }

        /// <summary>
        /// Stream overload for data that is already open, for instance from OpenAssetStream. Unlike
        /// the path overload it does not dispose the stream, so ownership stays with the caller.
        /// </summary>
        public TextureAsset LoadExternalTextureAsset(IO.Stream stream)
        {
            return _assetManager.LoadTexture(stream);
        }

        /// <summary>
        /// Last mode passed to SetMode. It is assigned only after all colors have been written, so
        /// its value always matches the colors currently in the fields; before the first SetMode
        /// call it holds the enum's default.
        /// </summary>
        public ThemeMode Mode { get; private set; }
        /// <summary>
        /// Writes the whole color palette for the given mode. Any value other than Light falls into
        /// the second branch, so that branch is the palette for every non-light mode. Because the
        /// team colors read DeckThemes[0], which Initialize fills, this must be called after
        /// Initialize; DeckThemes[0] is null before then. The counter colors at the end are written
        /// the same way in both modes.
        /// </summary>
        public void SetMode(ThemeMode mode)
        {
            // Only an exact Light value takes this branch; every other enum value, including any
            // added later, gets the second palette.
            if (mode == ThemeMode.Light)
            {
                // FromNonPremultiplied takes straight 0 to 255 channels and premultiplies the
                // color by its alpha, which is what alpha-blended sprite drawing expects. With
                // full alpha (255) the channels come out unchanged.
                NormalTextColor = Color.FromNonPremultiplied(255, 248, 240, 255);
                // Dialog text is dark here while normal text is light, which pairs with the
                // near-opaque light dialog background set below.
                DialogTextColor = Color.FromNonPremultiplied(31, 8, 65, 255);
                // Alpha 128 is about half opacity; after premultiplying, the stored channels come
                // out at roughly half their given values, around (128, 124, 120, 128), so this
                // draws as a faded copy of the normal text color.
                SubtleTextColor = Color.FromNonPremultiplied(255, 248, 240, 128);
                ForegroundColor = Color.FromNonPremultiplied(255, 248, 240, 255);
                // The XNA named colors are already opaque, so Black and White need no
                // premultiplying and can be assigned directly.
                BackgroundColor = Color.Black;
                // White tint leaves textures at their own colors when used as a draw tint; the
                // other mode uses grey 187 to darken them.
                BackgroundTint = Color.White;
                AccentColor = Color.FromNonPremultiplied(229, 115, 115, 255);
                AccentColor2 = Color.FromNonPremultiplied(255, 215, 93, 255);
                ImageTintColor = Color.FromNonPremultiplied(255, 248, 240, 255);
                SilverStarColor = Color.FromNonPremultiplied(255, 248, 240, 255);
                GoldStarColor = Color.FromNonPremultiplied(255, 215, 93, 255);
                // Alpha 192 is about 75 percent opacity, letting the scene show through control
                // backgrounds; the menu background below uses the same value.
                ControlBackgroundColor = Color.FromNonPremultiplied(31, 8, 65, 192);
                // Alpha 208 is roughly 82 percent opacity, a little more solid than the control
                // and menu backgrounds.
                DialogBackgroundColor = Color.FromNonPremultiplied(255, 248, 240, 208);
                MenuBackgroundColor = Color.FromNonPremultiplied(31, 8, 65, 192);
                // Fully opaque scene background; its channels equal DefaultLetterboxColor, so in
                // this mode the scene and letterbox bars share one color.
                SceneBackgroundColor = Color.FromNonPremultiplied(31, 8, 65, 255);
                // Team colors come from the first deck theme's light suit base colors, crossed
                // over: team 0 takes suit 2, team 1 suit 1, team 2 suit 3, team 3 suit 0. The team
                // colors are tied to deck theme 0 regardless of which deck is current.
                TeamColors[0] = DeckThemes[0].SuitColors[2].LightBaseColor;
                TeamColors[1] = DeckThemes[0].SuitColors[1].LightBaseColor;
                TeamColors[2] = DeckThemes[0].SuitColors[3].LightBaseColor;
                TeamColors[3] = DeckThemes[0].SuitColors[0].LightBaseColor;            
            }
            else
            {
                // Second palette: used for every mode other than Light. Text colors are a light
                // grey (224) instead of the warm off-white, while SubtleTextColor below keeps the
                // same half-alpha value as the light palette.
                NormalTextColor = Color.FromNonPremultiplied(224, 224, 224, 255);
                SubtleTextColor = Color.FromNonPremultiplied(255, 248, 240, 128);
                DialogTextColor = Color.FromNonPremultiplied(18, 5, 38, 255);
                // Foreground and background swap roles compared with the light palette: black
                // foreground on an opaque off-white background.
                ForegroundColor = Color.Black;
                BackgroundColor = Color.FromNonPremultiplied(255, 248, 240, 255);
                // Grey 187 tint scales each channel of a tinted texture to about 73 percent of its
                // value (187 / 255), darkening images drawn with this tint.
                BackgroundTint = Color.FromNonPremultiplied(187, 187, 187, 255);
                AccentColor = Color.FromNonPremultiplied(194, 97, 97, 255);
                AccentColor2 = Color.FromNonPremultiplied(233, 195, 73, 255);
                ImageTintColor = Color.FromNonPremultiplied(224, 224, 224, 255);
                // Silver star color becomes a grey (204) here, whereas the light palette uses the
                // off-white text color for it.
                SilverStarColor = Color.FromNonPremultiplied(204, 204, 204, 255);
                GoldStarColor = Color.FromNonPremultiplied(225, 178, 74, 255);
                // Same alpha values as the light palette (192, 208, 192, 255); only the base
                // colors are darker.
                ControlBackgroundColor = Color.FromNonPremultiplied(18, 5, 38, 192);
                DialogBackgroundColor = Color.FromNonPremultiplied(224, 224, 224, 208);
                MenuBackgroundColor = Color.FromNonPremultiplied(18, 5, 38, 192);
                SceneBackgroundColor = Color.FromNonPremultiplied(18, 5, 38, 255);
                // Same crossed suit-to-team mapping as the light branch, but taking each suit's
                // dark base color from deck theme 0.
                TeamColors[0] = DeckThemes[0].SuitColors[2].DarkBaseColor;
                TeamColors[1] = DeckThemes[0].SuitColors[1].DarkBaseColor;
                TeamColors[2] = DeckThemes[0].SuitColors[3].DarkBaseColor;
                TeamColors[3] = DeckThemes[0].SuitColors[0].DarkBaseColor;
            }
            // Counter colors sit outside the branch, so both palettes share them; the foreground
            // matches the light mode's off-white text and the background matches the light mode's
            // accent color.
            CounterForegroundColor = Color.FromNonPremultiplied(255, 248, 240, 255);
            CounterBackgroundColor = Color.FromNonPremultiplied(229, 115, 115, 255);
            // A darkened variant of the counter background, fully opaque, for counters shown in a
            // dimmed state.
            DimmedCounterBackgroundColor = Color.FromNonPremultiplied(86, 27, 27, 255);
            // Assigned last so Mode never reports a mode whose colors have not yet been written.
            Mode = mode;
        }

        /// <summary>
        /// Selects the current card deck theme from DeckThemes by index. Any index outside 0 to
        /// Length-1 falls back to the first theme instead of throwing: with two themes, index 1
        /// picks the second, while 5 or -1 both pick DeckThemes[0]. Called from Initialize and
        /// whenever the settings' deck theme changes.
        /// </summary>
        public void SetDeckTheme(int index)
        {
            // Bounds check against the array length, so a stale or corrupt stored setting still
            // yields a usable theme; if DeckThemes[0] has not been filled by Initialize the
            // fallback is null.
            if (index >= 0 && index < DeckThemes.Length)
                CurrentDeckTheme = DeckThemes[index];
            else
                CurrentDeckTheme = DeckThemes[0];
        }

        /// <summary>
        /// The three palette colors exposed as properties have private setters, so only SetMode
        /// changes them; the public Color fields below can be written by any code.
        /// </summary>
        public Color ForegroundColor { get; private set; }
        public Color BackgroundColor { get; private set; }
        /// <summary>
        /// Per-mode draw tint: White in light mode, grey 187 otherwise.
        /// </summary>
        public Color BackgroundTint { get; private set; }

        /// <summary>
        /// Fixed letterbox color, the same for both modes; its channels equal the light mode's
        /// SceneBackgroundColor.
        /// </summary>
        public readonly Color DefaultLetterboxColor = Color.FromNonPremultiplied(31, 8, 65, 255);
        /// <summary>
        /// Palette fields written by SetMode. They are public fields rather than properties, so
        /// other code can overwrite them until the next SetMode call resets them.
        /// </summary>
        public Color NormalTextColor;
        public Color DialogTextColor;
        public Color SubtleTextColor;
        public Color AccentColor;
        public Color AccentColor2;
        public Color ImageTintColor;
        public Color SilverStarColor;
        public Color GoldStarColor;
        public Color ControlBackgroundColor;
        public Color DialogBackgroundColor;
        public Color MenuBackgroundColor;
        public Color SceneBackgroundColor;
        public Color CounterForegroundColor;
        public Color CounterBackgroundColor;
        public Color DimmedCounterBackgroundColor;
        /// <summary>
        /// Font effect registered first in Initialize because the base font is created with an
        /// instance of it.
        /// </summary>
        public BitmapFontEffectAsset MsdfEffect;
        /// <summary>
        /// Unscaled font all public fonts derive from; it is private, so views use only the scaled
        /// variants.
        /// </summary>
        private BitmapFontAsset BaseFont;
        public BitmapFontAsset XSmallFont;
        public BitmapFontAsset SmallFont;
        public BitmapFontAsset MediumFont;
        public BitmapFontAsset NormalFont;
        public BitmapFontAsset LargeFont;
        public BitmapFontAsset XLargeFont;
        public BitmapFontAsset TitleFont;
        public BitmapFontAsset CardFont;
        public BitmapFontAsset PriceFont;
        public TextureAsset TouchPointTexture;
        public TextureAsset StartBackgroundTexture;
        public TextureAsset StartParallaxTexture;
        public TextureAsset TitleLogoTexture;
        /// <summary>
        /// Main packed UI texture. Most button, icon and particle sprites below are regions cut
        /// from it by name.
        /// </summary>
        private SpriteSheet SpriteSheet;
        public TextureAsset BackButtonTexture;
        public TextureAsset UndoButtonTexture;
        public TextureAsset MenuButtonTexture;
        public TextureAsset GoalCardShadowTexture;
        public TextureAsset GoalCardBackgroundTexture;
        public TextureAsset GoalCardFrameTexture;
        public TextureAsset MoveIndicatorTexture;
        public TextureAsset FlipViewIndicatorTexture;
        public TextureAsset FlipViewUnselectedIndicatorTexture;
        public TextureAsset FlipViewPreviousTexture;
        public TextureAsset FlipViewNextTexture;
        public TextureAsset ShardParticleTexture;
        public TextureAsset SparkleParticleTexture;
        public TextureAsset StarParticleTexture;
        public TextureAsset CircleEdgeTexture;
        public TextureAsset FingerUpTexture;
        public TextureAsset FingerDownTexture;
        public TextureAsset FingerTapTexture;
        public TextureAsset GoalCircleTexture;
        public TextureAsset CardBackTexture;
        public TextureAsset ArrowTexture;
        /// <summary>
        /// Scale9 entries describe a texture region with fixed borders so it can stretch to any
        /// size without distorting its corners; the Thickness passed when creating each one gives
        /// those borders.
        /// </summary>
        public Scale9TextureDrawInfo RoundedBoxTexture;
        public TextureAsset HelpButtonTexture;
        public TextureAsset SkipGameIconTexture;
        public TextureAsset RestartGameIconTexture;
        public TextureAsset QuitGameIconTexture;
        public TextureAsset LightModeButtonTexture;
        public TextureAsset DarkModeButtonTexture;
        public TextureAsset SoundOnButtonTexture;
        public TextureAsset SoundOffButtonTexture;
        public TextureAsset StoreButtonTexture;
        public TextureAsset StarEmptyTexture;
        public TextureAsset StarCompleteTexture;
        public TextureAsset StarProgressTexture;
        public TextureAsset RatingStarTexture;
        public TextureAsset SolidRatingStarTexture;
        public TextureAsset GoldRatingStarTexture;
        public TextureAsset Match2Texture;
        public TextureAsset Match3Texture;
        public TextureAsset Match4Texture;
        public TextureAsset SuitDiamondsTexture;
        public TextureAsset SuitSpadesTexture;
        public TextureAsset SuitHeartsTexture;
        public TextureAsset SuitClubsTexture;
        public TextureAsset GameTypeBlindTexture;
        public TextureAsset DealOpenTexture;
        /// <summary>
        /// The section textures are Scale9TextureAsset objects, while several others are
        /// Scale9TextureDrawInfo; they come from two different creation calls on the sprite sheet.
        /// </summary>
        public Scale9TextureAsset SectionTopTexture;
        public Scale9TextureAsset SectionBottomTexture;
        public Scale9TextureAsset SectionMiddleTexture;
        public TextureAsset CollectPowerUpButtonTexture;
        public TextureAsset SwapPowerUpButtonTexture;
        public TextureAsset ShufflePowerUpButtonTexture;
        public TextureAsset WildPowerUpButtonTexture;
        public TextureAsset SinkPowerUpButtonTexture;
        public TextureAsset CoinTexture;
        public TextureAsset LargeCoinTexture;
        public Scale9TextureDrawInfo ProgressOutlineTexture;
        public Scale9TextureDrawInfo ProgressFillTexture;
        public TextureAsset RoundButtonTexture;
        public TextureAsset ButtonCircleTexture;
        public TextureAsset CounterBackgroundTexture;
        public Scale9TextureDrawInfo ButtonBackgroundTexture;
        public Scale9TextureDrawInfo ButtonBackgroundTopTexture;
        public Scale9TextureDrawInfo ButtonBackgroundBottomTexture;
        public Scale9TextureDrawInfo ButtonBackgroundLeftTexture;
        public Scale9TextureDrawInfo ButtonBackgroundRightTexture;
        public TextureAsset ProgressArcTexture;
        public TextureAsset RewardedAdTexture;
        public TextureAsset FacebookIconTexture;
        public TextureAsset EmailIconTexture;
        public TextureAsset DiscordIconTexture;
        public TextureAsset RateIconTexture;
        public TextureAsset TwitchIconTexture;
        public TextureAsset RedoButtonTexture;
        public TextureAsset DeleteButtonTexture;
        public TextureAsset HintButtonTexture;
        public TextureAsset HintButtonActiveTexture;
        public TextureAsset HintButtonPlayTexture;
        public TextureAsset HintButtonRewindTexture;
        public TextureAsset StatisticsButtonTexture;
        public TextureAsset HistogramPointerTexture;
        public Scale9TextureDrawInfo DialogBackgroundTexture;
        public Scale9TextureDrawInfo DialogBackgroundWithTailTexture;
        /// <summary>
        /// Seven slots filled in Initialize with index 0 as Sunday through 6 as Saturday, which
        /// matches the integer values of System.DayOfWeek.
        /// </summary>
        public TextureAsset[] DailyButtonTextures = new TextureAsset[7];
        public TextureAsset TicketTexture;
        public TextureAsset CoinBackgroundTexture;
        public Scale9TextureDrawInfo HorizontalBarTexture;
        /// <summary>
        /// Fixed scroll step of 40 units on the vertical axis only; the X component is zero.
        /// </summary>
        public readonly Vector2 SmallScrollIncrement = new Vector2(0, 40);
        public TextureAsset CommunityIconTexture;
        public TextureAsset SettingsIconTexture;
        public TextureAsset SettingsButtonTexture;
        public TextureAsset CreditsIconTexture;
        public TextureAsset HistoryButtonTexture;
        public TextureAsset GiftIconTexture;
        public TextureAsset RedeemIconTexture;
        public TextureAsset InviteIconTexture;
        public TextureAsset HelpIconTexture;
        public TextureAsset AboutIconTexture;
        public TextureAsset LanguageIconTexture;
        public Scale9TextureAsset TitleBackgroundTexture;
        public TextureAsset PasteIconTexture;
        public TextureAsset LinkIconTexture;
        public TextureAsset GamesIconTexture;

        /// <summary>
        /// Packed texture for the win screen; only the sprites cut from it are public.
        /// </summary>
        private TextureAsset WinSpritesheetTexture;
        public TextureAsset WinCircleTexture;
        public TextureAsset WinStageTexture;
        public TextureAsset WinStageBaseTexture;
        public TextureAsset WinLightTexture;
        /// <summary>
        /// Both four-slot team arrays use the order hearts, spades, clubs, diamonds, as filled in
        /// Initialize.
        /// </summary>
        public TextureAsset[] TeamIconTextures = new TextureAsset[4];
        public TextureAsset[] TeamSuitTextures = new TextureAsset[4];
        /// <summary>
        /// Four team colors written by SetMode from deck theme 0's suit colors; until SetMode runs
        /// they are all the default (transparent black) Color.
        /// </summary>
        public Color[] TeamColors = new Color[4];
        public TextureAsset TilesSpritesheetTexture;
        public TextureAsset TileCompleteOverlayTexture;
        public TextureAsset TileProgressOverlayTexture;
        public TextureAsset Level1TileTexture;
        public TextureAsset Level2TileTexture;
        public TextureAsset Level3TileTexture;
        public TextureAsset Level4TileTexture;
        public TextureAsset Level5TileTexture;
        public TextureAsset Level6TileTexture;
        public TextureAsset Level7TileTexture;
        public TextureAsset DailyTileTexture;
        public TextureAsset DailyBonusTileTexture;
        public TextureAsset DailyTwosTileTexture;
        public TextureAsset DailyThreesTileTexture;
        public TextureAsset WeeklyTileTexture;
        public TextureAsset JourneyTilesSpritesheetTexture;
        public TextureAsset JourneyTileCompleteOverlayTexture;
        public TextureAsset JourneyTileProgressOverlayTexture;
        /// <summary>
        /// Created in Initialize with eleven slots; the slots not assigned there stay null.
        /// </summary>
        public TextureAsset[] JourneyTileTextures;
        private TextureAsset StoreTilesSpritesheetTexture;
        /// <summary>
        /// Store tile sprites keyed by store product id string; created fresh in each Initialize
        /// call.
        /// </summary>
        public Dictionary<string, TextureAsset> StoreTileTextures;
        public TextureAsset GiftInProgressTileTexture;
        public TextureAsset GiftCompleteTileTexture;
        public SoundEffectAsset IntroMusic;
        public SoundEffectAsset ChallengeWinMusic;
        public SoundEffectAsset MatchSound;
        public SoundEffectAsset ShatterSound;
        public SoundEffectAsset MenuSwipeSound;
        public SoundEffectAsset CardDropSound;
        public SoundEffectAsset CardsFallingSound;
        public SoundEffectAsset CollectItemSound;
        public SoundEffectAsset CollectCoinSound;
        public SoundEffectAsset JackpotIntroSound;
        public SoundEffectAsset PoofSound;
        /// <summary>
        /// Voice-over manager created in Initialize around the same asset manager; it is loaded,
        /// unloaded and reloaded alongside the main assets.
        /// </summary>
        private VoiceOverManager _voiceOverManager;
        /// <summary>
        /// Read-only reference to a dictionary that starts empty; Initialize registers voice-overs
        /// with VoiceOverManager instead of adding them here.
        /// </summary>
        public readonly Dictionary<VoiceOverKey, SongAsset> VoiceOvers = new Dictionary<VoiceOverKey, SongAsset>();
        public VoiceOverManager VoiceOverManager { get { return _voiceOverManager; } }
        /// <summary>
        /// Collectible id to theme table filled by AddCollectibleTheme in Initialize and emptied by
        /// UnloadContent. Its Add call throws on a duplicate id, so the table must be cleared
        /// before Initialize can fill it again.
        /// </summary>
        public readonly Dictionary<CollectibleId, CollectibleTheme> CollectibleThemes = new Dictionary<CollectibleId, CollectibleTheme>();
        public SpriteSheetAnimationTexture SmokeAnimationTexture;
        /// <summary>
        /// Packed texture for collectible items and characters; every character, mythical stage and
        /// power-up sprite is cut from it by name.
        /// </summary>
        private SpriteSheet CollectiblesSpriteSheet;
        public TextureAsset BlockerTexture;
        public TextureAsset PlanterTexture;
        public TextureAsset HintItemTexture;
        public TextureAsset TrophyTexture;
        private TextureAsset ThinDeckSpritesheetTexture;
        private TextureAsset RoundDeckSpritesheetTexture;
        /// <summary>
        /// Two slots, filled in Initialize from the thin and round deck textures. SetDeckTheme
        /// falls back to slot 0, and SetMode reads slot 0's suit colors, so slot 0 must be filled
        /// before either runs.
        /// </summary>
        public CardDeckTheme[] DeckThemes = new CardDeckTheme[2];
        /// <summary>
        /// Public setter, so code outside can assign any theme directly; SetDeckTheme is the path
        /// that applies the range check.
        /// </summary>
        public CardDeckTheme CurrentDeckTheme { get; set; }

        /// <summary>
        /// Private so that Instance remains the only object; all setup happens in Initialize rather
        /// than here.
        /// </summary>
        private ThemeManager()
        {
        }

        /// <summary>
        /// Registers every theme asset with the game's asset manager and fills the public fields;
        /// it loads nothing itself, so LoadContent must follow before assets are drawn or played.
        /// Steps run in dependency order: the font effect before fonts, each packed texture before
        /// the sprites cut from it, deck themes before SetDeckTheme at the end. Calling it a second
        /// time without UnloadContent in between makes the collectible table's Add throw on the
        /// first duplicate id, and each call subscribes another settings handler.
        /// </summary>
        public void Initialize(GameBase game)
        {
            // The asset manager is taken only on the first call; a later call with a different
            // game keeps the first game's manager.
            if (_assetManager == null)
            {
                _assetManager = game.Assets;
            }

            // Font effect path registered first because the base font below is built with an
            // instance of this effect.
            MsdfEffect = Assets.AddBitmapFontEffect("Effects/msdf");
            // The base font is registered once; every public font below is a named scaled view of
            // it, not a separate font file.
            BaseFont = Assets.AddBitmapFont("Fonts/basefont", MsdfEffect.CreateInstance(4, Size.PNG));
            // Scale factors relative to the base font run from 0.4 for x-small up to 2.5 for card
            // text; for example NormalFont draws at 0.75 of the base size and TitleFont at 1.75.
            XSmallFont = BaseFont.CreateScale("x-small", 0.4f);
            SmallFont = BaseFont.CreateScale("small", 0.5f);
            MediumFont = BaseFont.CreateScale("medium", 0.6f);
            // Normal text is three quarters of the base size, with medium at 0.6 just below it and
            // price text at 0.7 between them.
            NormalFont = BaseFont.CreateScale("normal", 0.75f);
            LargeFont = BaseFont.CreateScale("large", 0.9f);
            XLargeFont = BaseFont.CreateScale("x-large", 1.25f);
            TitleFont = BaseFont.CreateScale("title", 1.75f);
            CardFont = BaseFont.CreateScale("card", 2.5f);
            PriceFont = BaseFont.CreateScale("price", 0.7f);
            // These four start-screen textures are standalone files registered directly, not
            // regions of the sprite sheet.
            TouchPointTexture = Assets.AddTexture("Textures/touchpoint");            
            StartBackgroundTexture = Assets.AddTexture("Textures/start_background");
            StartParallaxTexture = Assets.AddTexture("Textures/start_parallax");
            TitleLogoTexture = Assets.AddTexture("Textures/title_logo");
            // Creates the main sprite sheet wrapper; the field name shadows the SpriteSheet type
            // here, so SpriteSheet.Create resolves to the static call and the CreateSprite calls
            // after it go to this instance.
            SpriteSheet = SpriteSheet.Create(Assets, "Textures/spritesheet");
            // Each CreateSprite call looks up a named region in the main sheet; the names are
            // lookup keys into the sheet and must match its entries.
            BackButtonTexture = SpriteSheet.CreateSprite("button_back");
            UndoButtonTexture = SpriteSheet.CreateSprite("button_undo");
            MenuButtonTexture = SpriteSheet.CreateSprite("button_menu");
            GoalCardBackgroundTexture = SpriteSheet.CreateSprite("goal_card_background");
            GoalCardFrameTexture = SpriteSheet.CreateSprite("goal_card_frame");
            GoalCardShadowTexture = SpriteSheet.CreateSprite("goal_card_shadow");
            GoalCircleTexture = SpriteSheet.CreateSprite("goal_circle");
            MoveIndicatorTexture = SpriteSheet.CreateSprite("move_indicator");
            FlipViewIndicatorTexture = SpriteSheet.CreateSprite("flipview_indicator");
            FlipViewUnselectedIndicatorTexture = SpriteSheet.CreateSprite("flipview_unselectedindicator");
            FlipViewPreviousTexture = SpriteSheet.CreateSprite("flipview_previous");
            FlipViewNextTexture = SpriteSheet.CreateSprite("flipview_next");
            FingerUpTexture = SpriteSheet.CreateSprite("finger_up");
            FingerDownTexture = SpriteSheet.CreateSprite("finger_down");
            FingerTapTexture = SpriteSheet.CreateSprite("finger_tap");
            CardBackTexture = SpriteSheet.CreateSprite("card_back");
            ArrowTexture = SpriteSheet.CreateSprite("tutorial_arrow");
            // Scale9 version with a uniform 20-unit border, so only the center stretches when the
            // box is resized.
            RoundedBoxTexture = SpriteSheet.CreateScale9TextureDrawInfo("rounded_box", new Thickness(20));
            HelpButtonTexture = SpriteSheet.CreateSprite("button_help");
            SkipGameIconTexture = SpriteSheet.CreateSprite("icon_skipgame");
            QuitGameIconTexture = SpriteSheet.CreateSprite("icon_quitgame");
            RestartGameIconTexture = SpriteSheet.CreateSprite("icon_restartgame");
            LightModeButtonTexture = SpriteSheet.CreateSprite("button_lightmode");
            DarkModeButtonTexture = SpriteSheet.CreateSprite("button_darkmode");
            SoundOnButtonTexture = SpriteSheet.CreateSprite("button_soundon");
            SoundOffButtonTexture = SpriteSheet.CreateSprite("button_soundoff");
            StoreButtonTexture = SpriteSheet.CreateSprite("button_store");
            ShardParticleTexture = SpriteSheet.CreateSprite("shard_particle");
            SparkleParticleTexture = SpriteSheet.CreateSprite("sparkle_particle");
            StarParticleTexture = SpriteSheet.CreateSprite("star_particle");
            CircleEdgeTexture = SpriteSheet.CreateSprite("circle_edge");
            StarEmptyTexture = SpriteSheet.CreateSprite("star_empty");
            StarCompleteTexture = SpriteSheet.CreateSprite("star_complete");
            StarProgressTexture = SpriteSheet.CreateSprite("star_progress");
            RatingStarTexture = SpriteSheet.CreateSprite("star_rating");
            SolidRatingStarTexture = SpriteSheet.CreateSprite("star_rating_solid");
            GoldRatingStarTexture = SpriteSheet.CreateSprite("star_rating_gold");
            Match2Texture = SpriteSheet.CreateSprite("match_2");
            Match3Texture = SpriteSheet.CreateSprite("match_3");
            Match4Texture = SpriteSheet.CreateSprite("match_4");
            SuitDiamondsTexture = SpriteSheet.CreateSprite("suit_diamonds");
            SuitSpadesTexture = SpriteSheet.CreateSprite("suit_spades");
            SuitHeartsTexture = SpriteSheet.CreateSprite("suit_hearts");
            SuitClubsTexture = SpriteSheet.CreateSprite("suit_clubs");
            GameTypeBlindTexture = SpriteSheet.CreateSprite("deal_blind");
            DealOpenTexture = SpriteSheet.CreateSprite("deal_open");
            // The three section pieces share a uniform 25-unit border so stacked top, middle and
            // bottom pieces line up at their edges.
            SectionTopTexture = SpriteSheet.CreateScale9Texture("section_top", new Thickness(25));
            SectionBottomTexture = SpriteSheet.CreateScale9Texture("section_bottom", new Thickness(25));
            SectionMiddleTexture = SpriteSheet.CreateScale9Texture("section_middle", new Thickness(25));
            CollectPowerUpButtonTexture = SpriteSheet.CreateSprite("powerup_collect");
            SwapPowerUpButtonTexture = SpriteSheet.CreateSprite("powerup_swap");
            ShufflePowerUpButtonTexture = SpriteSheet.CreateSprite("powerup_shuffle");
            WildPowerUpButtonTexture = SpriteSheet.CreateSprite("powerup_wild");
            SinkPowerUpButtonTexture = SpriteSheet.CreateSprite("powerup_sink");
            CoinTexture = SpriteSheet.CreateSprite("coin");
            LargeCoinTexture = SpriteSheet.CreateSprite("coin_large");
            // Outline and fill use the same 6-unit border so the fill stretches in step with its
            // outline.
            ProgressOutlineTexture = SpriteSheet.CreateScale9TextureDrawInfo("progress_outline", new Thickness(6));
            ProgressFillTexture = SpriteSheet.CreateScale9TextureDrawInfo("progress_fill", new Thickness(6));
            RoundButtonTexture = SpriteSheet.CreateSprite("button_round");
            ButtonCircleTexture = SpriteSheet.CreateSprite("button_circle");
            CounterBackgroundTexture = SpriteSheet.CreateSprite("powerup_counter_background");
            // Whole button background as one scale9 with a uniform 64-unit border; the four halves
            // below are cut from the same region by hand.
            ButtonBackgroundTexture = SpriteSheet.CreateScale9TextureDrawInfo("button_background", new Thickness(64));
            // Creates an extra sprite only to read its source rectangle, the position of the
            // button background inside the sheet. Nullable.Value throws if the sprite has no
            // source rectangle.
            Rectangle area = SpriteSheet.CreateSprite("button_background").SourceRectangle.Value;
            // The four halves below treat the source as 130 by 130 and split it at 65. If the
            // region sits at (100, 200), the top half is (100, 200, 130, 65) and the bottom half
            // is (100, 265, 130, 65). Reading each Thickness as left, top, right, bottom, the zero
            // always falls on the cut edge: the top half has no bottom border, so only its top
            // corners stay fixed.
            ButtonBackgroundTopTexture = SpriteSheet.Texture.CreateScale9TextureDrawInfo("button_background_top", new Rectangle(area.X, area.Y, 130, 65), new Thickness(64, 64, 64, 0));
            // Bottom half starts 65 rows lower; its top border is zero because that is where the
            // region was cut.
            ButtonBackgroundBottomTexture = SpriteSheet.Texture.CreateScale9TextureDrawInfo("button_background_bottom", new Rectangle(area.X, area.Y + 65, 130, 65), new Thickness(64, 0, 64, 64));
            // Left half is 65 wide and the full 130 tall, with a zero right border on the cut
            // side.
            ButtonBackgroundLeftTexture = SpriteSheet.Texture.CreateScale9TextureDrawInfo("button_background_left", new Rectangle(area.X, area.Y, 65, 130), new Thickness(64, 64, 0, 64));
            // Right half starts 65 columns in, with a zero left border; together with the left
            // half it covers the same 130-wide region.
            ButtonBackgroundRightTexture = SpriteSheet.Texture.CreateScale9TextureDrawInfo("button_background_right", new Rectangle(area.X + 65, area.Y, 65, 130), new Thickness(0, 64, 64, 64));
            ProgressArcTexture = SpriteSheet.CreateSprite("progress_arc");
            RewardedAdTexture = SpriteSheet.CreateSprite("rewarded_ad");
            // Weekday buttons fill slots 1 to 6 first and Sunday last in slot 0, so the array
            // index matches the integer value of System.DayOfWeek (Sunday 0, Monday 1, up to
            // Saturday 6).
            DailyButtonTextures[1] = SpriteSheet.CreateSprite("button_monday");
            DailyButtonTextures[2] = SpriteSheet.CreateSprite("button_tuesday");
            DailyButtonTextures[3] = SpriteSheet.CreateSprite("button_wednesday");
            DailyButtonTextures[4] = SpriteSheet.CreateSprite("button_thursday");
            DailyButtonTextures[5] = SpriteSheet.CreateSprite("button_friday");
            DailyButtonTextures[6] = SpriteSheet.CreateSprite("button_saturday");
            // Sunday goes in slot 0; assigning it last does not change the index order.
            DailyButtonTextures[0] = SpriteSheet.CreateSprite("button_sunday");
            FacebookIconTexture = SpriteSheet.CreateSprite("icon_facebook");
            EmailIconTexture = SpriteSheet.CreateSprite("icon_email");
            DiscordIconTexture = SpriteSheet.CreateSprite("icon_discord");
            RateIconTexture = SpriteSheet.CreateSprite("icon_rate");
            TwitchIconTexture = SpriteSheet.CreateSprite("icon_twitch");
            RedoButtonTexture = SpriteSheet.CreateSprite("button_redo");
            DeleteButtonTexture = SpriteSheet.CreateSprite("button_delete");
            HintButtonTexture = SpriteSheet.CreateSprite("button_hint");
            HintButtonActiveTexture = SpriteSheet.CreateSprite("button_hint_active");
            HintButtonPlayTexture = SpriteSheet.CreateSprite("button_hint_play");
            HintButtonRewindTexture = SpriteSheet.CreateSprite("button_hint_rewind");
            StatisticsButtonTexture = SpriteSheet.CreateSprite("button_stats");
            HistogramPointerTexture = SpriteSheet.CreateSprite("histogram_pointer");
            DialogBackgroundTexture = SpriteSheet.CreateScale9TextureDrawInfo("dialog_background", new Thickness(35));
            // Dialog with a tail uses uneven borders, so its corners keep different sizes when
            // stretched.
            DialogBackgroundWithTailTexture = SpriteSheet.CreateScale9TextureDrawInfo("dialog_backgroundwithtail", new Thickness(30, 30, 100, 60));
            // Team icons fill slots 0 to 3 as hearts, spades, clubs, diamonds; the suit textures
            // below use the same order so the same index selects the matching icon and suit.
            TeamIconTextures[0] = SpriteSheet.CreateSprite("team_hearts");
            TeamIconTextures[1] = SpriteSheet.CreateSprite("team_spades");
            TeamIconTextures[2] = SpriteSheet.CreateSprite("team_clubs");
            TeamIconTextures[3] = SpriteSheet.CreateSprite("team_diamonds");
            // These reuse the sprite names already used for the single suit textures, creating a
            // second set of assets for the same regions in team order.
            TeamSuitTextures[0] = SpriteSheet.CreateSprite("suit_hearts");
            TeamSuitTextures[1] = SpriteSheet.CreateSprite("suit_spades");
            TeamSuitTextures[2] = SpriteSheet.CreateSprite("suit_clubs");
            TeamSuitTextures[3] = SpriteSheet.CreateSprite("suit_diamonds");
            TicketTexture = SpriteSheet.CreateSprite("icon_ticket");
            CoinBackgroundTexture = SpriteSheet.CreateSprite("coin_background");
            // Horizontal bar with a zero first border value and 16 elsewhere, so one end has no
            // fixed-size cap.
            HorizontalBarTexture = SpriteSheet.CreateScale9TextureDrawInfo("horizontal_bar", new Thickness(0, 16, 16, 16));
            CommunityIconTexture = SpriteSheet.CreateSprite("icon_community");
            SettingsIconTexture = SpriteSheet.CreateSprite("icon_settings");
            SettingsButtonTexture = SpriteSheet.CreateSprite("button_settings");
            CreditsIconTexture = SpriteSheet.CreateSprite("icon_credits");
            HistoryButtonTexture = SpriteSheet.CreateSprite("button_history");
            GiftIconTexture = SpriteSheet.CreateSprite("icon_gift");
            RedeemIconTexture = SpriteSheet.CreateSprite("icon_redeem");
            InviteIconTexture = SpriteSheet.CreateSprite("icon_invite");
            HelpIconTexture = SpriteSheet.CreateSprite("icon_help");
            AboutIconTexture = SpriteSheet.CreateSprite("icon_about");
            LanguageIconTexture = SpriteSheet.CreateSprite("icon_language");
            // Title background keeps a 199-unit first border, a zero third border and 30 on the
            // other two sides, so only part of the image stretches.
            TitleBackgroundTexture = SpriteSheet.CreateScale9Texture("title_background", new Thickness(199, 30, 0, 30));
            PasteIconTexture = SpriteSheet.CreateSprite("icon_paste");
            LinkIconTexture = SpriteSheet.CreateSprite("icon_link");
            GamesIconTexture = SpriteSheet.CreateSprite("icon_games");
            // Win screen sprites are cut by explicit rectangles from their own texture rather than
            // by name lookup.
            WinSpritesheetTexture = Assets.AddTexture("Textures/win_spritesheet");
            // Circle fills the 512 by 512 top-left square; the stage pieces lie below it starting
            // at row 512.
            WinCircleTexture = WinSpritesheetTexture.CreateSprite("win_circle", new Rectangle(0, 0, 512, 512));
            WinStageTexture = WinSpritesheetTexture.CreateSprite("win_stage", new Rectangle(0, 512, 448, 72));
            // Stage base is the single row at 512 + 71 = 583, which is the last row of the 72-row
            // stage above (rows 512 to 583), giving a one-row strip that can be stretched
            // vertically.
            WinStageBaseTexture = WinSpritesheetTexture.CreateSprite("win_stagebase", new Rectangle(0, 512+71, 448, 1));
            // Light sprite sits just right of the 448-wide stage at column 448, a 34 by 34 square.
            WinLightTexture = WinSpritesheetTexture.CreateSprite("win_light", new Rectangle(448, 512, 34, 34));

            // Tile sheet laid out as a grid of 660 by 340 cells in three columns at x = 0, 660 and
            // 1320, with rows at y = 0, 340, 680, 1020 and 1360; the top-left cell holds the two
            // overlays instead of a tile.
            TilesSpritesheetTexture = Assets.AddTexture("Textures/tiles_spritesheet");
            // Complete overlay fills the first 180 rows of the top-left cell.
            TileCompleteOverlayTexture = TilesSpritesheetTexture.CreateSprite("tile_complete", new Rectangle(0, 0, 660, 180));
            // Progress overlay starts at 180 + 1 = 181, one row after the complete overlay ends,
            // and is 60 rows tall.
            TileProgressOverlayTexture = TilesSpritesheetTexture.CreateSprite("tile_progress", new Rectangle(0, 180 + 1, 660, 60));
            // Level tiles take the grid cells in row order, except level 5, which comes from the
            // fourth-row cell at (1320, 1020).
            Level1TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level1", new Rectangle(660, 0, 660, 340));
            Level2TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level2", new Rectangle(1320, 0, 660, 340));
            Level3TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level3", new Rectangle(0, 340, 660, 340));
            Level4TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level4", new Rectangle(660, 340, 660, 340));
            // Level 5 reads column 1320, row 1020; the cell at (1320, 340) in the second row goes
            // to level 6 instead.
            Level5TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level5", new Rectangle(1320, 1020, 660, 340));
            Level6TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level6", new Rectangle(1320, 340, 660, 340));
            Level7TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level7", new Rectangle(0, 680, 660, 340));
            DailyTileTexture = TilesSpritesheetTexture.CreateSprite("tile_daily", new Rectangle(660, 680, 660, 340));
            DailyBonusTileTexture = TilesSpritesheetTexture.CreateSprite("tile_dailybonus", new Rectangle(1320, 680, 660, 340));
            DailyTwosTileTexture = TilesSpritesheetTexture.CreateSprite("tile_dailytwos", new Rectangle(0, 1020, 660, 340));
            DailyThreesTileTexture = TilesSpritesheetTexture.CreateSprite("tile_dailythrees", new Rectangle(0, 1360, 660, 340));
            WeeklyTileTexture = TilesSpritesheetTexture.CreateSprite("tile_weekly", new Rectangle(660, 1020, 660, 340));

            // Journey tile sheet uses the same grid and overlay layout as the level tile sheet.
            JourneyTilesSpritesheetTexture = Assets.AddTexture("Textures/journey_tiles");
            JourneyTileCompleteOverlayTexture = JourneyTilesSpritesheetTexture.CreateSprite("tile_complete", new Rectangle(0, 0, 660, 180));
            JourneyTileProgressOverlayTexture = JourneyTilesSpritesheetTexture.CreateSprite("tile_progress", new Rectangle(0, 180 + 1, 660, 60));
            // Eleven slots are allocated but only slots 0 to 9 are assigned below, so slot 10
            // holds null.
            JourneyTileTextures = new TextureAsset[11];
            JourneyTileTextures[0] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile1", new Rectangle(660, 0, 660, 340));
            JourneyTileTextures[1] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile2", new Rectangle(1320, 0, 660, 340));
            JourneyTileTextures[2] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile3", new Rectangle(0, 340, 660, 340));
            JourneyTileTextures[3] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile4", new Rectangle(660, 340, 660, 340));
            // Sprite names skip journey_tile5, so from here the slot index and the number in the
            // name differ by two: slot 4 holds journey_tile6, slot 9 holds journey_tile11.
            JourneyTileTextures[4] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile6", new Rectangle(0, 680, 660, 340));
            JourneyTileTextures[5] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile7", new Rectangle(660, 680, 660, 340));
            JourneyTileTextures[6] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile8", new Rectangle(1320, 680, 660, 340));
            JourneyTileTextures[7] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile9", new Rectangle(0, 1020, 660, 340));
            JourneyTileTextures[8] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile10", new Rectangle(660, 1020, 660, 340));
            // Slot 9 is the last slot assigned; slot 10 is left null.
            JourneyTileTextures[9] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile11", new Rectangle(1320, 1020, 660, 340));

            // Store tile sheet uses 660-wide columns; bundle tiles are full 340-row cells and coin
            // tiles are half-height 170-row cells.
            StoreTilesSpritesheetTexture = Assets.AddTexture("Textures/store_tiles");
            StoreTileTextures = new Dictionary<string, TextureAsset>();
            // Keyed by each product's id string; the dictionary indexer replaces an existing
            // entry, so two products with the same id would end up sharing the later tile.
            StoreTileTextures[StoreProductInfo.Bundle1.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_1", new Rectangle(0, 0, 660, 340));
            StoreTileTextures[StoreProductInfo.Bundle2.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_2", new Rectangle(660, 0, 660, 340));
            StoreTileTextures[StoreProductInfo.Bundle3.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_3", new Rectangle(1320, 0, 660, 340));
            StoreTileTextures[StoreProductInfo.Bundle4.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_4", new Rectangle(0, 340, 660, 340));
            StoreTileTextures[StoreProductInfo.Bundle5.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_5", new Rectangle(660, 340, 660, 340));
            StoreTileTextures[StoreProductInfo.Bundle6.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_6", new Rectangle(1320, 340, 660, 340));
            // Coin tiles are 170 rows high, two per 340-row band: 150, 500 and 1000 fill the top
            // half of the band at 680.
            StoreTileTextures[StoreProductInfo.Coins150.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_150", new Rectangle(0, 680, 660, 170));
            StoreTileTextures[StoreProductInfo.Coins500.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_500", new Rectangle(660, 680, 660, 170));
            StoreTileTextures[StoreProductInfo.Coins1000.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_1000", new Rectangle(1320, 680, 660, 170));
            // Second half of the band: 680 + 170 = 850.
            StoreTileTextures[StoreProductInfo.Coins2000.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_2000", new Rectangle(0, 680 + 170, 660, 170));
            StoreTileTextures[StoreProductInfo.Coins4000.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_4000", new Rectangle(660, 680 + 170, 660, 170));
            StoreTileTextures[StoreProductInfo.Coins8000.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_8000", new Rectangle(1320, 680 + 170, 660, 170));
            StoreTileTextures[StoreProductInfo.RemoveAds.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("remove_ads", new Rectangle(0, 1020, 660, 340));
            StoreTileTextures[StoreProductInfo.StarterBundle1.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("starter_1", new Rectangle(1320, 1020, 660, 340));
            StoreTileTextures[StoreProductInfo.Invitation.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("invitation", new Rectangle(660, 1020, 660, 340));
            // Send-coins tile starts at 1020 + 340 = 1360, the same band as the two gift tiles
            // below.
            StoreTileTextures[StoreProductInfo.SendCoins.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("send_coins", new Rectangle(0, 1020 + 340, 660, 170));
            // Gift tiles are half-height like the coin tiles and sit beside the send-coins tile at
            // y = 1360.
            GiftInProgressTileTexture = StoreTilesSpritesheetTexture.CreateSprite("gift_accepted", new Rectangle(660, 1360, 660, 170));
            GiftCompleteTileTexture = StoreTilesSpritesheetTexture.CreateSprite("gift_pending", new Rectangle(1320, 1360, 660, 170));

            // Deck textures are registered before the deck themes are built from them; each theme
            // is created from its whole texture.
            ThinDeckSpritesheetTexture = Assets.AddTexture("Textures/deck_thin");
            RoundDeckSpritesheetTexture = Assets.AddTexture("Textures/deck_round");
            // Slot 0 holds the thin deck and is the fallback for SetDeckTheme and the source of
            // team colors in SetMode.
            DeckThemes[0] = CardDeckTheme.FromTexture(ThinDeckSpritesheetTexture);
            DeckThemes[1] = CardDeckTheme.FromTexture(RoundDeckSpritesheetTexture);

            // Sound effects are registered by content path here and loaded with the rest of the
            // assets in LoadContent.
            IntroMusic = Assets.AddSoundEffect("Audio/intro");
            ChallengeWinMusic = Assets.AddSoundEffect("Audio/challenge_win");
            MatchSound = Assets.AddSoundEffect("Audio/match");
            ShatterSound = Assets.AddSoundEffect("Audio/shatter");
            MenuSwipeSound = Assets.AddSoundEffect("Audio/menu_swipe");
            CardDropSound = Assets.AddSoundEffect("Audio/card_drop");
            CardsFallingSound = Assets.AddSoundEffect("Audio/cards_falling");
            CollectItemSound = Assets.AddSoundEffect("Audio/collect");
            CollectCoinSound = Assets.AddSoundEffect("Audio/coin");
            JackpotIntroSound = Assets.AddSoundEffect("Audio/jackpot_intro");
            PoofSound = Assets.AddSoundEffect("Audio/poof");

            // Voice-over manager shares the same asset manager; each Add pairs a key with a
            // content path, and its content is loaded separately through LoadContent and
            // OnLocaleChanged.
            _voiceOverManager = new VoiceOverManager(_assetManager);
            // Each key must be added once; lookups for keys not added here find nothing in the
            // manager.
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_Goal, "Audio/Tutorial/Tutorial1_Goal");
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_CollectFours, "Audio/Tutorial/Tutorial1_CollectFours");
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_SelectFours, "Audio/Tutorial/Tutorial1_SelectFours");
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_CollectNext, "Audio/Tutorial/Tutorial1_CollectNext");
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_TwoRemaining, "Audio/Tutorial/Tutorial1_TwoRemaining");
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_OneRemaining, "Audio/Tutorial/Tutorial1_OneRemaining");
            _voiceOverManager.Add(VoiceOverKey.Tutorial2_DragTwo, "Audio/Tutorial/Tutorial2_DragTwo");
            _voiceOverManager.Add(VoiceOverKey.Tutorial2_MoveThreeUncoverAce, "Audio/Tutorial/Tutorial2_MoveThreeUncoverAce");
            _voiceOverManager.Add(VoiceOverKey.Tutorial2_CollectAces, "Audio/Tutorial/Tutorial2_CollectAces");
            _voiceOverManager.Add(VoiceOverKey.Tutorial2_MoveThreeUncoverTwo, "Audio/Tutorial/Tutorial2_MoveThreeUncoverTwo");
            _voiceOverManager.Add(VoiceOverKey.Tutorial2_CollectMatches, "Audio/Tutorial/Tutorial2_CollectMatches");
            _voiceOverManager.Add(VoiceOverKey.Tutorial3_DragThree, "Audio/Tutorial/Tutorial3_DragThree");
            _voiceOverManager.Add(VoiceOverKey.Tutorial3_Collect, "Audio/Tutorial/Tutorial3_Collect");
            _voiceOverManager.Add(VoiceOverKey.Tutorial3_KeepCollecting, "Audio/Tutorial/Tutorial3_KeepCollecting");
            _voiceOverManager.Add(VoiceOverKey.Levels_Description, "Audio/Tutorial/Levels_Description");
            _voiceOverManager.Add(VoiceOverKey.Hint_Winnable, "Audio/Tutorial/Hint_Winnable");
            _voiceOverManager.Add(VoiceOverKey.Tutorial3_BottomRows, "Audio/Tutorial/Tutorial3_BottomRows");

            // Animations
            SmokeAnimationTexture = new SpriteSheetAnimationTexture("Animations/animation_smoke");

            // Collectibles
            CollectiblesSpriteSheet = SpriteSheet.Create(Assets, "Textures/collectibles_spritesheet");
            // Item sprites cut from the collectibles sheet by name; "item_hint" is cut again later
            // for the hint power-up theme, giving two assets for one region.
            BlockerTexture = CollectiblesSpriteSheet.CreateSprite("item_blocker");
            PlanterTexture = CollectiblesSpriteSheet.CreateSprite("item_planter");
            HintItemTexture = CollectiblesSpriteSheet.CreateSprite("item_hint");
            TrophyTexture = CollectiblesSpriteSheet.CreateSprite("item_trophy");

            // Each character theme is built the same way: textures cut from the collectibles
            // sheet, four sound effects registered, an animation and background path, then quotes,
            // and finally AddCollectibleTheme stores it. The single local is reused, so every
            // theme must be handed to AddCollectibleTheme before the next one replaces the
            // reference.
            CollectibleTheme collectibleTheme = new CollectibleTheme(Collectible.MagicBear);
            // Names are written already uppercase; AddCollectibleTheme uppercases only the Quotes
            // array, not Name or Quote.
            collectibleTheme.Name = "HUGO";
            // Single short quote; the longer lines go in the Quotes array below.
            collectibleTheme.Quote = "VOILÀ!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("bear_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("bear_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/bear_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/bear_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/bear_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/bear_win");
            // Animation built from a single sheet name; other themes pass an array of sheet names
            // or an extra number.
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_bear");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_bear.png";
            // AddCollectibleTheme rewrites each of these strings to uppercase in place with
            // invariant culture, so what is stored differs from what is written here.
            collectibleTheme.Quotes = new string[] {
                "Hugo is the world's best magician. The world's best magician who is also a bear.",
                "Hugo has sold more tickets to his Las Vegas residency than any other performer in history.",
                "Hugo's paw prints can be found in front of Grauman's Chinese Theatre.",
            };
            // Stores the finished theme under its collectible id; a second theme with the same id
            // would throw here.
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.TutuPig);
            collectibleTheme.Name = "TWYLA";
            collectibleTheme.Quote = "BRAVO!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pig_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pig_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pig_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pig_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pig_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/pig_win");
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_pig");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_pig.png";
            collectibleTheme.Quotes = new string[] {
                "Twyla is a renowned prima ballerina. She has starred as Odette, Giselle and Juliet on the world's most famous stages.",
                "Twyla once received a 129-minute standing ovation. The ovation was 8 minutes longer than the ballet.",
                "Twyla's tutus are all hand-made by the finest Parisian ateliers.",
                "The recent world-wide shortage of red roses has been attributed to the bouquets from Twyla's admirers.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.PartyPlatypus);
            collectibleTheme.Name = "PIP";
            collectibleTheme.Quote = "CHEERS!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("platypus_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("platypus_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/platypus_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/platypus_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/platypus_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/platypus_win");
            // This overload takes several sheet names for one animation; here two sheets follow
            // each other.
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_platypus_0",
                "Animations/animation_platypus_1",
            });
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_platypus.png";
            collectibleTheme.Quotes = new string[] {
                "Pip is a party animal! Wait! Is a platypus even a real animal?",
                "Pip invented the toga party even though the toga doesn't flatter his figure.",
                "Every wish Pip has ever made on a birthday cake has come true.",
                "Pip's favorite party game is \"pin the tail on kangaroo\".",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.SoccerElephant);
            collectibleTheme.Name = "BLOSSOM";
            collectibleTheme.Quote = "GOOOAAAL!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("elephant_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("elephant_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/elephant_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/elephant_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/elephant_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/elephant_win");
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_elephant");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_elephant.png";
            collectibleTheme.Quotes = new string[] {
                "Blossom is the world's best soccer player. She is also the best futbol player.",
                "Blossom scored a hat trick in the World Cup! One goal was with her trunk!",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.JugglingSloth);
            collectibleTheme.Name = "RINGO";
            collectibleTheme.Quote = "STELLAR!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("sloth_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("sloth_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/sloth_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/sloth_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/sloth_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/sloth_win");
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_sloth");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_sloth.png";
            collectibleTheme.Quotes = new string[] {
                "Ringo believes in three things: peace, love and gravity.",
                "Ringo once juggled flaming chainsaws. Just the once.",
                "Ringo once juggled eggs for so long the chicks hatched.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.BusinessDeer);
            collectibleTheme.Name = "CARL";
            collectibleTheme.Quote = "GREAT WORK!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("deer_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("deer_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/deer_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/deer_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/deer_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/deer_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_deer.png";
            // The extra integer argument appears on some animations only; its meaning is set
            // inside SpriteSheetAnimation.
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_reindeer", 25);
            collectibleTheme.Quotes = new string[] {
                "Carl isn't one of those reindeer. He cannot get your name onto the nice list.",
                "Carl does not need another desk calendar. He has 17 desk calendars and at least some of them are for the current year.",
                "Carl recently achieved diamond medallion status with his frequent flyer miles.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.UnicycleHippo);
            collectibleTheme.Name = "FIONA";
            collectibleTheme.Quote = "STUNNING!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("hippo_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("hippo_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/hippo_theme");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/hippo_unlock");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/hippo_loop");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/hippo_win");
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_hippo_0",
                "Animations/animation_hippo_1",
            });
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_hippo.png";
            collectibleTheme.Quotes = new string[] {
                "Often imitated! Never duplicated! The one! The only! Fiona!",
                "Seriously, have you seen another hippo riding a unicycle?",
                "A hippo! On a unicycle! Do you need more?",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.SkateboardDog);
            collectibleTheme.Name = "OLLIE";
            collectibleTheme.Quote = "GNARLY!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("dog_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("dog_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/dog_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/dog_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/dog_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/dog_win");
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_dog");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_dog.png";
            collectibleTheme.Quotes = new string[] {
                "Ollie has a famous trick named after him. It's called \"Skateboard Dog\".",
                "Ollie has won 17 X-game medals.",
                "Ollie coined the term tubular. Totally.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.BasketballGiraffe);
            collectibleTheme.Name = "DUNCAN";
            collectibleTheme.Quote = "SLAM DUNK!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("giraffe_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("giraffe_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/giraffe_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/giraffe_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/giraffe_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/giraffe_win");
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_giraffe");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_giraffe.png";
            collectibleTheme.Quotes = new string[] {
                "Duncan's grace, athleticism, and leadership make him a champion on the court.",
                "Duncan shoots all of his free throws under-handed. 3-pointers too.",
                "Duncan can spin 6 basketballs at once. 7 when he uses his tail.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.KaraokeChicken);
            collectibleTheme.Name = "GLADYS";
            collectibleTheme.Quote = "ROCK ON!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("chicken_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("chicken_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/chicken_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/chicken_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/chicken_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/chicken_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_chicken.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_chicken");
            collectibleTheme.Quotes = new string[] {
                "Gladys' musical inspirations are Dolly Parton, Gloria Gaynor and Chanticleer from the film \"Rock-A-Doodle\".",
                "Gladys is always up for karaoke. But you probably guessed that.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Penguin);
            collectibleTheme.Name = "DAVE";
            collectibleTheme.Quote = "SUPER!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("penguin_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("penguin_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/penguin_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/penguin_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/penguin_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/penguin_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_penguin.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_penguin");
            collectibleTheme.Quotes = new string[] {
                "Some say penguins can't fly. Tell that to Dave!",
                "Dave has never met an obstacle he can't jump.",
                "Dave appeared as an egg in March of the Penguins.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Pigeon);
            collectibleTheme.Name = "SALLY";
            collectibleTheme.Quote = "LIFTOFF!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pigeon_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pigeon_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pigeon_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pigeon_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pigeon_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/pigeon_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_pigeon.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_pigeon");
            collectibleTheme.Quotes = new string[] {
                "Sally was the first pigeon to fly in space.",
                "Houston, we have a national hero!",
                "Sally still enjoys the occasional sidewalk breadcrumb.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Owl);
            collectibleTheme.Name = "HOOT";
            collectibleTheme.Quote = "SPLENDID!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("owl_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("owl_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/owl_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/owl_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/owl_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/owl_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_owl.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_owl_0",
                "Animations/animation_owl_1",
            });
            collectibleTheme.Quotes = new string[] {
                "Hoot discovered our 10th planet but kept it to himself.",
                "Hoot is still searching for signs of intelligent life on this planet.",
                "Hoot's telescope is named Trubble.",
                "Hoot's Comet will be visible in our sky in 2027.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Crane);
            collectibleTheme.Name = "SANDY";
            collectibleTheme.Quote = "NICE PLAY!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("crane_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("crane_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/crane_theme");
            // The two markers are sample positions at 44,100 per second: 817,855 is about 18.55
            // seconds and 1,587,600 is exactly 36 seconds into the loop sound.
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/crane_loop", AudioMarker.Create(817855, 44100), AudioMarker.Create(1587600, 44100));
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/crane_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/crane_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_crane.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_crane");
            collectibleTheme.Quotes = new string[] {
                "The term \"birdie\" is named after Sandy.",
                "If Sandy calls you subpar, it's a good thing.",
                "Sandy won the Triple Crown thrice before retiring to give other players a chance.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Camel);
            collectibleTheme.Name = "MULDER";
            collectibleTheme.Quote = "CASE CLOSED!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("camel_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("camel_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/camel_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/camel_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/camel_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/camel_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_camel.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_camel", 25);
            collectibleTheme.Quotes = new string[] {
                "The truth is out there and only Mulder knows where.",
                "When convention and science offer us no answers, Mulder does.",
                "Mulder always gets his man. Or being.",
                "Mulder once saw Elvis in a potato chip.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Rhino);
            collectibleTheme.Name = "DUKE";
            collectibleTheme.Quote = "JAZZY!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("rhino_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("rhino_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/rhino_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/rhino_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/rhino_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/rhino_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_rhino.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_rhino");
            collectibleTheme.Quotes = new string[] {
                "You can find Duke performing at Cozy's Bar in Eagleton.",
                "Duke never plays anything the same way twice.",
                "Duke's motto is \"Blow that horn!\"",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Goat);
            collectibleTheme.Name = "VERNON";
            collectibleTheme.Quote = "GRAND!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("goat_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("goat_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/goat_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/goat_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/goat_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/goat_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_goat.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_goat");
            collectibleTheme.Quotes = new string[] {
                "Vernon's climbing nickname is El Capitan.",
                "Vernon climbed K2 so fast he calls it K1.5.",
                "The mountains are calling and Vernon must go!",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Rabbit);
            collectibleTheme.Name = "JACK";
            collectibleTheme.Quote = "ROCKIN'!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("rabbit_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("rabbit_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/rabbit_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/rabbit_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/rabbit_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/rabbit_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_rabbit.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_rabbit");
            collectibleTheme.Quotes = new string[] {
                "Jack's fans are totally rabid.",
                "Jack smashes at least 3 guitars per concert.",
                "Jack's band is called The Headliner. They're always the headliner.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Beaver);
            collectibleTheme.Name = "NIKOLA";
            collectibleTheme.Quote = "ELECTRIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("beaver_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("beaver_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/beaver_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/beaver_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/beaver_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/beaver_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_beaver.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_beaver");
            collectibleTheme.Quotes = new string[] {
                "Nikola's specialty is hydroelectic power.",
                "40th & 6th is Nikola's corner in New York City.",
                "Nikola is a dam good scientist.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Bison);
            collectibleTheme.Name = "GORDON";
            collectibleTheme.Quote = "MARVELOUS!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("bison_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("bison_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/bison_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/bison_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/bison_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/bison_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_bison.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_bison");
            collectibleTheme.Quotes = new string[] {
                "Gordon holds the record for the highest pancake flip at 10.24 meters.",
                "Gordon purchased a maple grove in Vermont where he plans to retire.",
                "Gordon's family tree includes Babe the Blue Ox.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Lion);
            collectibleTheme.Name = "MAC";
            collectibleTheme.Quote = "GAME. SET. MATCH!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("lion_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("lion_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/lion_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/lion_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/lion_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/lion_win");
            // Extra sounds go into a list on the theme; this one gets seven, while most characters
            // get none or a few.
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_1"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_2"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_3"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_4"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_5"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_6"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_7"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_lion.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_lion_0",
                "Animations/animation_lion_1",
            });
            collectibleTheme.Quotes = new string[] {
                "Mac recorded the fastest ever serve at Wimbledon at 265.2 km/h.",
                "Mac's legions of fans are known as the mane-iacs.",
                "Mac's forepaw is considered the best shot in tennis.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Turtle);
            collectibleTheme.Name = "AMELIA";
            collectibleTheme.Quote = "YOU'RE AN ACE!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("turtle_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("turtle_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/turtle_theme");
            // Marker positions in samples at 44,100 per second: 641,455 is about 14.55 seconds and
            // 1,282,910 is exactly twice that, about 29.09 seconds.
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/turtle_loop", new AudioMarker { Sample = 641455, SampleRate = 44100}, 
                new AudioMarker { Sample = 1282910, SampleRate = 44100});
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/turtle_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/turtle_win");
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/turtle_1"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_turtle.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_turtle");
            collectibleTheme.Quotes = new string[] {
                "Amelia is such a graceful flyer her nickname is The Turtle Dove.",
                "Amelia's aircraft is known as the Spirit of the Galápagos.",
                "Amelia is Match Solitaire's flying Ace.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Dragon);
            collectibleTheme.Name = "GEORGE";
            collectibleTheme.Quote = "HUZZAH!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("dragon_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("dragon_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/dragon_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/dragon_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/dragon_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/dragon_win");
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dragon_1"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dragon_2"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dragon_3"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_dragon.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_dragon");
            collectibleTheme.Quotes = new string[] {
                "George's favorite subject is a loyal royal subject.",
                "As the world's largest lizard, George hardly needs a fully armed battalion.",
                "You'll be back! Well probably not... George's bite is venomous after all.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Dolphin);
            collectibleTheme.Name = "ELVIN";
            collectibleTheme.Quote = "I'M ALL SHOOK UP!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("dolphin_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("dolphin_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/dolphin_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/dolphin_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/dolphin_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/dolphin_win");
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dolphin_1"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dolphin_2"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dolphin_3"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_dolphin.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_dolphin");
            collectibleTheme.Quotes = new string[] {
                "Elvin was the first performer to have a Las Vegas residency in the Bellagio fountain.",
                "Elvin calls his ocean residence 'Gracewater'.",
                "'Blue Suede Fins' has been Elvin's biggest hit to date.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Kangaroo);
            collectibleTheme.Name = "INIGO";
            collectibleTheme.Quote = "INCONCEIVABLE!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("kangaroo_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("kangaroo_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/kangaroo_theme");
            // 37,800 samples at 44,100 per second is about 0.86 seconds and 642,600 is about 14.57
            // seconds.
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/kangaroo_loop", new AudioMarker { Sample = 37800, SampleRate = 44100},
                new AudioMarker { Sample = 642600, SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/kangaroo_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/kangaroo_win");
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/kangaroo_1"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/kangaroo_2"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_kangaroo.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_kangaroo_0",
                "Animations/animation_kangaroo_1",
            }, 25);
            collectibleTheme.Quotes = new string[] {
                "What Inigo lacks in thrust, he makes up for in lunge. En garde!",
                "Inigo is an expert in foil, epee, and sabre with both the left and right hands.",
                "Inigo doesn't think inconceivable means what you think it does.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Snail);
            collectibleTheme.Name = "TINY";
            collectibleTheme.Quote = "NICE LANDING!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("snail_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("snail_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/snail_theme");
            // Marker samples are built as multiples of 4410, one tenth of a second at 44,100 per
            // second: 4410 × 2 gives 0.2 seconds and 4410 × 114 gives 11.4 seconds.
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/snail_loop", new AudioMarker { Sample = 4410 * 2, SampleRate = 44100 },
                new AudioMarker { Sample = 4410 * 114, SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/snail_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/snail_win");
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/snail_1"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_snail.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_snail");
            collectibleTheme.Quotes = new string[] {
                "Tiny pioneered the sport of parashelling.",
                "Tiny's lucky parachute uses the same pattern as her shell.",
                "On her jumps Tiny can reach a terminal velocity of 436 km/h.",
                "Both her parachute and her snail filtrate always ensure a soft landing.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Octopus);
            collectibleTheme.Name = "ALICE";
            collectibleTheme.Quote = "COOL BEANS!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("octopus_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("octopus_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/octopus_theme");
            // 588,000 samples is about 13.33 seconds; 88,200 × 12 = 1,058,400 samples is 24
            // seconds, since 88,200 samples is two seconds at this rate.
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/octopus_loop", new AudioMarker { Sample = 588000, SampleRate = 44100 },
                new AudioMarker { Sample = (int)(88200 * 12), SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/octopus_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/octopus_win");
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/octopus_1"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/octopus_2"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/octopus_3"));
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/octopus_4"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_octopus.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_octopus_0",
                "Animations/animation_octopus_1",
            });
            collectibleTheme.Quotes = new string[] {
                "Alice can pull 16 espresso shots at once.",
                "Brazil produces about one-third of the world's coffee and Alice produces about 90% of Quentin's mocha breves.",
                "Alice can pull a shot, steam the milk, and write your name on your cup all at the same time.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Chameleon);
            collectibleTheme.Name = "PABLO";
            collectibleTheme.Quote = "WHAT A MASTERPIECE!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("chameleon_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("chameleon_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/chameleon_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/chameleon_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/chameleon_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/chameleon_win");
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/chameleon_1"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_chameleon.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_chameleon");
            collectibleTheme.Quotes = new string[] {
                "Pablo considers the entire world to be his canvas.",
                "Pablo's Abstract No. 18 recently sold at auction for $18.7 million.",
                "As a chameleon, Pablo can swivel his eyes in two different directions simultaneously. A unique perspective indeed!",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Hedgehog);
            collectibleTheme.Name = "PENNY";
            collectibleTheme.Quote = "HOOP ON!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("hedgehog_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("hedgehog_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/hedgehog_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/hedgehog_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/hedgehog_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/hedgehog_win");
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/hedgehog_1"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_hedgehog.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_hedgehog");
            collectibleTheme.Quotes = new string[] {
                "Penny can spin her hoop 185 times per minute without breaking a spine.",
                "The Ancient Greeks had a saying: 'The fox knows many tricks, the hedgehog, one good one.' Presumably, hooping.",
                "Penny has 'no comment' regarding any alleged romantic relationship with Sonic.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Husky);
            collectibleTheme.Name = "REX";
            collectibleTheme.Quote = "RIPPIN' GOOD GAME!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("husky_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("husky_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/husky_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/husky_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/husky_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/husky_win");
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/husky_1"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_husky.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_husky", 25);
            collectibleTheme.Quotes = new string[] {
                "Rex set a new big wave world record when he rode a 24-meter wave face.",
                "Rex invented the Hang Ten + Tail.",
                "Billabong has named this swim trunk print the Radical Rex.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Otters);
            collectibleTheme.Name = "JUNE & THELMA";
            collectibleTheme.Quote = "A PERFECT 10!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("otters_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("otters_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/otters_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/otters_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/otters_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/otters_win");
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/otters_1"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_otters.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_otters");
            collectibleTheme.Quotes = new string[] {
                "June and Thelma hold hands while sleeping so they don't drift apart.",
                "June  and Thelma can perform choreograph routines underwater for up to 8 minutes.",
                "While June and Thelma do not need the swimming caps, they do consider style a necessity.",
            };
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Orangutan);
            collectibleTheme.Name = "MARCEL";
            collectibleTheme.Quote = "MAGNIFIQUE!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("orangutan_static");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("orangutan_unlocked");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/orangutan_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/orangutan_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/orangutan_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/orangutan_win");
            collectibleTheme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/orangutan_1"));
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_orangutan.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_orangutan_0",
                "Animations/animation_orangutan_1",
            });
            collectibleTheme.Quotes = new string[] {
                "Marcel graduated from the prestigious balloon craft program at the Sorbonne.",
                "Marcel once recreated the Arc de Triomphe entirely of balloons.",
                "The sculptures of Jeff Koons were based on the balloons of Marcel.",
            };
            AddCollectibleTheme(collectibleTheme);

            // Mythical themes are flagged with IsMythical and carry no Quotes array, so
            // AddCollectibleTheme skips their uppercasing; the three earlier stages also leave
            // WinSound unset.
            collectibleTheme = new CollectibleTheme(Collectible.Nessie1);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A SMALL SHIP";
            collectibleTheme.Quote = "LEGENDARY!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("nessie1");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("nessie1");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/nessie1_theme");
            // Markers at about 2.18 seconds (96,218 samples) and 19.64 seconds (865,964 samples);
            // the same pair is repeated for the next two stages.
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/nessie1_loop", new AudioMarker { Sample = 96218, SampleRate = 44100 },
                new AudioMarker { Sample = 865964, SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/nessie1_unlock");
            // All four stages of this line share one background image path.
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_nessie.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_nessie1");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Nessie2);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A LOCH BAIRN";
            collectibleTheme.Quote = "LEGENDARY!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("nessie2");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("nessie2");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/nessie2_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/nessie2_loop", new AudioMarker { Sample = 96218, SampleRate = 44100 },
                new AudioMarker { Sample = 865964, SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/nessie2_unlock");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_nessie.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_nessie2");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Nessie3);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A LOCH LASS";
            collectibleTheme.Quote = "LEGENDARY!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("nessie3");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("nessie3");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/nessie3_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/nessie3_loop", new AudioMarker { Sample = 96218, SampleRate = 44100 },
                new AudioMarker { Sample = 865964, SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/nessie3_unlock");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_nessie.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_nessie3");
            AddCollectibleTheme(collectibleTheme);

            // Final stage of this line: it gets a WinSound and turns looping audio off, unlike the
            // three stages before it.
            collectibleTheme = new CollectibleTheme(Collectible.Nessie);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "NESSIE";
            collectibleTheme.Quote = "LEGENDARY!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("nessie");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("nessie");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/nessie_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/nessie_loop");
            // Set after the loop sound is assigned; the other final stages and the trophy set the
            // same flag to false.
            collectibleTheme.IsLoopedAudio = false;
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/nessie_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/nessie_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_nessie.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_nessie_0",
                "Animations/animation_nessie_1",
            });
            AddCollectibleTheme(collectibleTheme);

            // These stages register their loop sounds with no markers, unlike the other mythical
            // lines.
            collectibleTheme = new CollectibleTheme(Collectible.MythicDragon1);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A LARGE EGG";
            collectibleTheme.Quote = "MYTHIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon1");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon1");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon1_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon1_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon1_unlock");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_mythicdragon.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_mythicdragon1");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.MythicDragon2);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A DRAGON HATCHLING";
            collectibleTheme.Quote = "MYTHIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon2");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon2");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon2_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon2_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon2_unlock");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_mythicdragon.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_mythicdragon2");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.MythicDragon3);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A FLETCHLING DRAGON";
            collectibleTheme.Quote = "MYTHIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon3");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon3");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon3_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon3_loop");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon3_unlock");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_mythicdragon.png";
            // The only stage in this line that passes the extra animation number.
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_mythicdragon3", 25);
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.MythicDragon);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "ROSALIND";
            collectibleTheme.Quote = "MYTHIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon_loop");
            collectibleTheme.IsLoopedAudio = false;
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_mythicdragon.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_mythicdragon_0",
                "Animations/animation_mythicdragon_1",
            });
            AddCollectibleTheme(collectibleTheme);

            // Markers at 88,200 and 793,800 samples, exactly 2 and 18 seconds at 44,100 per
            // second; shared by the three stages of this line.
            collectibleTheme = new CollectibleTheme(Collectible.Pegasus1);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A FOUNTAIN";
            collectibleTheme.Quote = "GLORIOUS!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pegasus1");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pegasus1");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pegasus1_theme");
            // Same marker pair is repeated in the next two stages of this line.
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pegasus1_loop", new AudioMarker { Sample = 88200, SampleRate = 44100 },
                new AudioMarker { Sample = 793800, SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pegasus1_unlock");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_pegasus.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_pegasus1");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Pegasus2);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A PEGASUS FOAL";
            collectibleTheme.Quote = "GLORIOUS!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pegasus2");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pegasus2");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pegasus2_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pegasus2_loop", new AudioMarker { Sample = 88200, SampleRate = 44100 },
                new AudioMarker { Sample = 793800, SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pegasus2_unlock");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_pegasus.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_pegasus2");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Pegasus3);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A PEGASUS FILLY";
            collectibleTheme.Quote = "GLORIOUS!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pegasus3");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pegasus3");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pegasus3_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pegasus3_loop", new AudioMarker { Sample = 88200, SampleRate = 44100 },
                new AudioMarker { Sample = 793800, SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pegasus3_unlock");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_pegasus.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_pegasus3");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Pegasus);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "GLORIEL";
            collectibleTheme.Quote = "GLORIOUS!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pegasus");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pegasus");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pegasus_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pegasus_loop");
            collectibleTheme.IsLoopedAudio = false;
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pegasus_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/pegasus_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_pegasus.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_pegasus_0",
                "Animations/animation_pegasus_1",
            });
            AddCollectibleTheme(collectibleTheme);

            // Here the unlock sound is registered before the intro sound; registration order does
            // not matter since each call only adds an entry.
            collectibleTheme = new CollectibleTheme(Collectible.Lloodle1);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A FLUFFY CLOUD";
            collectibleTheme.Quote = "IDYLLIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("lloodle1");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("lloodle1");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/lloodle1_unlock");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/lloodle1_theme");
            // 100,800 samples is about 2.29 seconds and 907,200 about 20.57 seconds at 44,100 per
            // second.
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/lloodle1_loop", new AudioMarker { Sample = 100800, SampleRate = 44100 },
                new AudioMarker { Sample = 907200, SampleRate = 44100 });
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_lloodle.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_lloodle1");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Lloodle2);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A LLOODLE KIT";
            collectibleTheme.Quote = "IDYLLIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("lloodle2");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("lloodle2");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/lloodle2_unlock");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/lloodle2_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/lloodle2_loop", new AudioMarker { Sample = 100800, SampleRate = 44100 },
                new AudioMarker { Sample = 907200, SampleRate = 44100 });
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_lloodle.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_lloodle2");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Lloodle3);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A LLOODLE YEARLING";
            collectibleTheme.Quote = "IDYLLIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("lloodle3");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("lloodle3");
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/lloodle3_unlock");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/lloodle3_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/lloodle3_loop", new AudioMarker { Sample = 100800, SampleRate = 44100 },
                new AudioMarker { Sample = 907200, SampleRate = 44100 });
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_lloodle.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_lloodle3");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Lloodle);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "LLEWYN";
            collectibleTheme.Quote = "IDYLLIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("lloodle");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("lloodle");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/lloodle_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/lloodle_loop");
            collectibleTheme.IsLoopedAudio = false;
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/lloodle_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/lloodle_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_lloodle.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_lloodle");
            AddCollectibleTheme(collectibleTheme);

            // This line's stages use markers at 151,200 and 756,000 samples, about 3.43 and 17.14
            // seconds.
            collectibleTheme = new CollectibleTheme(Collectible.Phoenix1);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "FLAMING ASHES";
            collectibleTheme.Quote = "EPIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("phoenix1");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("phoenix1");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/phoenix1_theme");
            // Same marker pair is repeated for stages 2 and 3 below.
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/phoenix1_loop", new AudioMarker { Sample = 151200, SampleRate = 44100 },
                new AudioMarker { Sample = 756000, SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/phoenix1_unlock");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_phoenix.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_phoenix1");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Phoenix2);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A PHOENIX NESTLING";
            collectibleTheme.Quote = "EPIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("phoenix2");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("phoenix2");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/phoenix2_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/phoenix2_loop", new AudioMarker { Sample = 151200, SampleRate = 44100 },
                new AudioMarker { Sample = 756000, SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/phoenix2_unlock");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_phoenix.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_phoenix2");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Phoenix3);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "A FLEDGLING PHOENIX";
            collectibleTheme.Quote = "EPIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("phoenix3");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("phoenix3");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/phoenix3_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/phoenix3_loop", new AudioMarker { Sample = 151200, SampleRate = 44100 },
                new AudioMarker { Sample = 756000, SampleRate = 44100 });
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/phoenix3_unlock");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_phoenix.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_phoenix3");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Phoenix);
            collectibleTheme.IsMythical = true;
            collectibleTheme.Name = "RUBICON";
            collectibleTheme.Quote = "EPIC!";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("phoenix");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("phoenix");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/phoenix_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/phoenix_loop");
            collectibleTheme.IsLoopedAudio = false;
            collectibleTheme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/phoenix_unlock");
            collectibleTheme.WinSound = Assets.AddSoundEffect("Audio/Characters/phoenix_win");
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_phoenix.png";
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_phoenix_0",
                "Animations/animation_phoenix_1",
            });
            AddCollectibleTheme(collectibleTheme);

            // Not flagged mythical and given no unlock or win sound; it reuses the phoenix
            // background path.
            collectibleTheme = new CollectibleTheme(Collectible.FinalTrophy);
            collectibleTheme.Name = "TROPHY";
            collectibleTheme.Quote = "GAME OVER";
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("final_trophy");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("final_trophy");
            collectibleTheme.IntroSound = Assets.AddSoundEffect("Audio/Characters/final_theme");
            collectibleTheme.LoopSound = Assets.AddSoundEffect("Audio/Characters/final_loop");
            // Looping turned off like the mythical final stages.
            collectibleTheme.IsLoopedAudio = false;
            collectibleTheme.BackgroundResourceId = "Backgrounds/background_phoenix.png";
            // Three animation sheets plus two extra numbers, the only animation here created with
            // that overload.
            collectibleTheme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[] {
                "Animations/animation_trophy_0",
                "Animations/animation_trophy_1",
                "Animations/animation_trophy_2",
            }, 30, 254);
            AddCollectibleTheme(collectibleTheme);

            // Powerups
            collectibleTheme = new CollectibleTheme(Collectible.Coin);
            // Power-up themes set only textures, with the same sprite as both primary and unlock
            // image; name, quotes and sounds stay at their defaults.
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("item_coin");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("item_coin");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Sink);
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("item_sink");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("item_sink");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Wildcard);
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("item_wild");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("item_wild");
            AddCollectibleTheme(collectibleTheme);

            collectibleTheme = new CollectibleTheme(Collectible.Collect);
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("item_collect");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("item_collect");
            AddCollectibleTheme(collectibleTheme);

            // Hint power-up cuts "item_hint" again, the same region already used for
            // HintItemTexture, as a separate asset.
            collectibleTheme = new CollectibleTheme(Collectible.Hint);
            collectibleTheme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("item_hint");
            collectibleTheme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("item_hint");
            AddCollectibleTheme(collectibleTheme);

            // Applied only now because SetDeckTheme needs DeckThemes filled; a stored index
            // outside 0 to 1 falls back to the thin deck.
            SetDeckTheme(Settings.Instance.DeckTheme);
            // Subscribes to settings changes so later deck changes apply without another
            // Initialize; each Initialize call adds one more subscription.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
        }

        /// <summary>
        /// Uppercases a theme's quotes in place and adds the theme to the table under its
        /// collectible id.
        /// </summary>
        private void AddCollectibleTheme(CollectibleTheme collectibleTheme)
        {
            // Mythical and power-up themes never set Quotes, so it can be null and is skipped.
            if (collectibleTheme.Quotes != null)
            {
                // ToUpperInvariant ignores the current culture, so accented letters such as À map
                // the same on every device. The array is changed in place, so anything else
                // holding it sees the uppercase text too.
                for (int i = 0; i < collectibleTheme.Quotes.Length; i++)
                    collectibleTheme.Quotes[i] = collectibleTheme.Quotes[i].ToUpperInvariant();
            }
            // Dictionary.Add throws ArgumentException on a duplicate id, which also happens if
            // Initialize runs again before UnloadContent clears the table.
            CollectibleThemes.Add(collectibleTheme.CollectibleId, collectibleTheme);
        }

        /// <summary>
        /// Settings change handler: reacts only to the deck theme property and ignores every other
        /// property name.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Compared by exact property name string, so it must match the name the settings
            // object raises.
            if (e.PropertyName == "DeckTheme")
            {
                SetDeckTheme(Settings.Instance.DeckTheme);
            }
        }
        /// <summary>
        /// Loads everything registered in Initialize, assets first, then voice-overs. Both managers
        /// are set in Initialize, so calling this first dereferences null.
        /// </summary>
        public void LoadContent()
        {
            // Loads each registered texture, font, and sound.
            _assetManager.LoadContent();
            // Loads the voice-over clips registered with the manager in Initialize.
            _voiceOverManager.LoadContent();
        }

        /// <summary>
        /// Unloads assets and voice-overs and clears the collectible table. The field references
        /// and the settings subscription stay in place, and the collectible themes are gone until
        /// Initialize rebuilds them.
        /// </summary>
        public void UnloadContent()
        {
            _assetManager.UnloadContent();
            _voiceOverManager.UnloadContent();
            // Clearing the table is what lets a later Initialize add every collectible again
            // without a duplicate-key exception.
            CollectibleThemes.Clear();
        }

        /// <summary>
        /// Reloads only the voice-overs when the locale changes; textures, fonts and sounds are
        /// left as they are.
        /// </summary>
        public void OnLocaleChanged()
        {
            // Skips the work when Initialize has never set the asset manager, so this can be
            // called safely before setup.
            if (_assetManager == null)
                return;
            // Unload before load so that the voice-overs are loaded again from scratch rather than
            // reusing what is already in memory.
            _voiceOverManager.UnloadContent();
            _voiceOverManager.LoadContent();
        }
    }
}
