/*
 * Draws a tappable tile: a background image scaled to fit, an optional completion or
 * partial-progress overlay, text lines, and a row of five star sprites whose fill comes from the
 * star and streak ratings. Property setters refresh the star fills and the text as values change.
 * The star sprites and text objects are only created in Load, which then re-applies the current
 * values, so values set before Load are kept rather than lost. Measure and Arrange dereference
 * every star sprite, so they rely on Load having run. Pointer input goes to a tap recognizer,
 * which calls back through the explicit delegate methods at the bottom.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Displays an Adventure Mode tile
    /// </summary>
    public sealed class AdventureTileView : Control, ITapGestureDelegate
    {
        /// <summary>
        /// Created with this tile as its delegate, so gesture progress reaches the tile through the
        /// ITapGestureDelegate methods below.
        /// </summary>
        TapGestureRecognizer _tapRecognizer;
        public readonly string Title;
        float _starRating;
        float _streakRating;
        int _streakCount;
        float _percentComplete;
        int _completedCount;
        int _skippedCount;
        int _levelIndex;

        TextDrawInfo _titleTextInfo;
        TextDrawInfo _statisticsLine1TextInfo;
        TextDrawInfo _statisticsLine2TextInfo;
        TextDrawInfo _levelTextInfo;
        TextDrawInfo _debugTextInfo;
        SpriteBatch<Sprite> _spriteBatch;
        StarSprite[] _starSprites;

        /// <summary>
        /// Creates an instance of AdventureTileView
        /// </summary>
        public AdventureTileView(string title)
        {
            Title = title;
            ForegroundColor = Color.White;
            HitTestVisible = true;

            _tapRecognizer = new TapGestureRecognizer(this)
            {
                MinimumTapTime = TimeSpan.FromMilliseconds(250)
            };

            // Create stars
            _starSprites = new StarSprite[5];

            // Create our sprite batches
            _spriteBatch = new SpriteBatch<Sprite>(5);
        }

        /// <summary>
        /// Gets the ThemeManager singleton instance
        /// </summary>
        ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        /// <summary>
        /// Indicates if the player has completed the adventure tile
        /// </summary>
        public bool IsComplete { get; set; }

        /// <summary>
        /// The percentage of completion for pending levels
        /// </summary>
        public float PercentComplete
        {
            get { return _percentComplete; }
            set
            {
                _percentComplete = value;
            }
        }

        /// <summary>
        /// The player's rating for the tile
        /// </summary>
        public float StarRating
        {
            get { return _starRating; }
            set
            {
                // Both rating setters refresh the stars and the debug text, because the gold
                // values depend on the star rating and the streak rating together.
                _starRating = value;
                UpdateRating();
                UpdateDebugTextInfo();
            }
        }

        /// <summary>
        /// The player's rating for the tile
        /// </summary>
        public float StreakRating
        {
            get { return _streakRating; }
            set
            {
                _streakRating = value;
                UpdateRating();
                UpdateDebugTextInfo();
            }
        }

        /// <summary>
        /// The player's streak for the query
        /// </summary>
        public int StreakCount
        {
            get { return _streakCount; }
            set
            {
                _streakCount = value;
                UpdateStatisticsTextInfo();
            }
        }

        /// <summary>
        /// The number of times the quer has been completed
        /// </summary>
        public int CompletedCount
        {
            get { return _completedCount; }
            set
            {
                _completedCount = value;
                UpdateStatisticsTextInfo();
            }
        }

        /// <summary>
        /// The number of times the query has been skipped
        /// </summary>
        public int SkippedCount
        {
            get { return _skippedCount; }
            set
            {
                _skippedCount = value;
                UpdateStatisticsTextInfo();
            }
        }

        /// <summary>
        /// The index of the level if the tile is level oriented
        /// </summary>
        public int LevelIndex
        {
            get { return _levelIndex; }
            set
            {
                _levelIndex = value;
                UpdateStatisticsTextInfo();
            }
        }

        void UpdateDebugTextInfo()
        {
            int stars = PlayerStatistics.RatingToStarCount(_starRating);
            int gold = PlayerStatistics.RatingToGoldCount(_starRating, _streakRating);

            // Text is "gold/stars" using invariant culture with no decimals, e.g. gold 2 and stars
            // 4 give "2/4".
            var level = new TextDrawInfo(Theme.NormalFont)
            {
                Text = FormattableString.Invariant($"{gold:n0}/{stars:n0}")
            };
            _debugTextInfo = level;
        }

        void UpdateStatisticsTextInfo()
        {
            // _levelTextInfo is null until Load, so setting statistics earlier changes nothing
            // here; Load calls this method again afterwards.
            if(_levelTextInfo != null)
            {
                // Only indexes above 1 get a label, e.g. 3 gives "LEVEL 3"; 0 and 1 set null text,
                // which Draw skips.
                if (LevelIndex > 1)
                {
                    _levelTextInfo.Text = LocalizableString.Formattable($"LEVEL {LevelIndex}");
                }
                else
                {
                    _levelTextInfo.Text = null;
                }
            }
        }

        public TextureAsset Image { get; set; }

        public Action BeginTapAction { get; set; }

        public Action TappedAction { get; set; }

        /// <summary>
        /// Spreads each fractional rating over the five stars from left to right, taking one whole
        /// unit per star until less than one is left. E.g. a star rating of 3.5 fills the stars as
        /// 1, 1, 1, 0.5, 0. Streak fill is spread the same way but on its own, so a star can show a
        /// different streak fill than star fill.
        /// </summary>
        void UpdateRating()
        {
            float starRating = PlayerStatistics.RatingToStarRating(_starRating);
            float streakRating = PlayerStatistics.RatingToGoldRating(_starRating, _streakRating);

            for (int i = 0; i < 5; i++)
            {
                StarSprite starSprite = _starSprites[i];
                if (starSprite != null)
                {
                    if (starRating >= 1.0f)
                    {
                        starSprite.Rating = 1.0f;
                        starRating--;
                    }
                    else
                    {
                        starSprite.Rating = starRating;
                        starRating = 0.0f;
                    }

                    if (streakRating >= 1.0f)
                    {
                        starSprite.StreakRating = 1.0f;
                        streakRating--;
                    }
                    else
                    {
                        starSprite.StreakRating = streakRating;
                        streakRating = 0.0f;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the five stars and the text objects, then re-applies the ratings and statistics
        /// set before loading.
        /// </summary>
        public override void Load()
        {
            // Create stars
            for (int i = 0; i < 5; i++)
            {
                StarSprite starSprite = new StarSprite(null)
                {
                    Origin = Origin.Center,
                    IsVisible = true
                };
                _starSprites[i] = starSprite;
                _spriteBatch.Add(starSprite);
            }

            _titleTextInfo = new TextDrawInfo(Theme.LargeFont) { Text = Title };
            _statisticsLine1TextInfo = new TextDrawInfo(Theme.NormalFont);
            _statisticsLine2TextInfo = new TextDrawInfo(Theme.NormalFont);
            _levelTextInfo = new TextDrawInfo(Theme.NormalFont);

            // Needed because earlier setter calls found no sprites or level text to update.
            UpdateRating();
            UpdateStatisticsTextInfo();
        }

        public override void Measure()
        {
            foreach (StarSprite starSprite in _starSprites)
            {
                // Every star is drawn at one third of its texture size.
                starSprite.Scale = new Vector2(0.33f);
            }
        }

        public override void Arrange()
        {
            // Places the stars in one row 33 units apart, at x 30, 63, 96, 129 and 162 with y 30.
            Vector2 position = new Vector2(30, 30);
            Vector2 spacing = new Vector2(33, 0);

            for (int i = 0; i < 5; i++)
            {
                _starSprites[i].Position = position;
                position += spacing;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _spriteBatch.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            TextureAsset texture = Image;
            // Nothing is drawn, not even text or stars, until Image is set.
            if (texture != null)
            {
                Color tintColor = Theme.ImageTintColor;
                Rectangle destinationRectangle = RenderBounds;
                // The smaller of the width and height ratios fits the whole image inside the
                // bounds while keeping its aspect. E.g. bounds 300x200 and a 600x300 texture give
                // ratios 0.5 and 0.667, so the scale is 0.5 and the image is drawn at 300x150.
                Vector2 textureScale = new Vector2(Math.Min(destinationRectangle.Width / (float)texture.Width, destinationRectangle.Height / (float)texture.Height));
                // The space left over after scaling is split according to Origin's X and Y.
                // Continuing the example, an Origin.Y of 0.5 moves the image down by 0.5 * (200 -
                // 150) = 25.
                Vector2 textureOrigin = new Vector2(
                    destinationRectangle.X + Origin.X * (destinationRectangle.Width - (textureScale.X * texture.Width)),
                    destinationRectangle.Y + Origin.Y * (destinationRectangle.Height - (textureScale.Y * texture.Height))
                    );

                context.DrawTexture(texture, textureOrigin, tintColor * Opacity, Angle.Zero, Origin.TopLeft, textureScale);
                // The complete overlay takes priority, so a completed tile never shows the
                // progress overlay.
                if (IsComplete)
                {
                    context.DrawTexture(Theme.TileCompleteOverlayTexture, textureOrigin, tintColor * Opacity, Angle.Zero, Origin.TopLeft, textureScale);
                }
                else if (PercentComplete > 0)
                {
                    // Crops the progress overlay to a share of its width, rounded to the nearest
                    // pixel, e.g. width 200 at 0.42 gives 84.5, which becomes 84. It is drawn from
                    // the same origin and scale as the image, so the partial bar lines up with the
                    // tile's left edge.
                    Rectangle sourceRectangle = new Rectangle(0, 0, (int)(Theme.TileProgressOverlayTexture.Width * PercentComplete + 0.5f), Theme.TileProgressOverlayTexture.Height);
                    context.DrawTexture(Theme.TileProgressOverlayTexture, textureOrigin, tintColor * Opacity, Angle.Zero, Origin.TopLeft, textureScale, FlipOptions.None, sourceRectangle);
                }

                // Each text line is drawn only when it has text.
                if (_statisticsLine1TextInfo.Text != null)
                {
                    context.DrawText(_statisticsLine1TextInfo, new Vector2(18, 50), Theme.AccentColor, Origin.TopLeft, Vector2.One);
                }
                if (_statisticsLine2TextInfo.Text != null)
                {
                    context.DrawText(_statisticsLine2TextInfo, new Vector2(18, 77), Theme.AccentColor, Origin.TopLeft, Vector2.One);
                }
                if (_levelTextInfo.Text != null)
                {
                    context.DrawText(_levelTextInfo, new Vector2(20, 20), Theme.AccentColor2, Origin.TopLeft, Vector2.One);
                }

                // The title's bottom-left corner sits 18 units above the bottom of the tile.
                context.DrawText(_titleTextInfo, new Vector2(20, Size.Height - 18), Theme.NormalTextColor, Origin.BottomLeft, Vector2.One);
                // Stars are drawn last, so they appear on top of the image, overlays and text.
                _spriteBatch.Draw(context, gameTime);
            }
        }

        /// <inheritdoc/>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // All pointer handling goes to the recognizer; its result reports whether the event
            // was handled.
            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.CapturePointer(int pointerId)
        {
            // Captures the pointer for the recognizer so the tile keeps receiving that pointer's
            // events during the gesture.
            CapturePointer(pointerId);
        }

        void ITapGestureDelegate.ReleasePointer(int pointerId)
        {
            ReleasePointer(pointerId);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
            // Runs when a gesture starts, before it is known whether it will count as a tap.
            BeginTapAction?.Invoke();
        }

        void ITapGestureDelegate.OnEndGesture()
        {
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            // The tile is disabled before TappedAction runs, so the callback sees it disabled;
            // nothing in this class enables it again.
            Enabled = false;
            TappedAction?.Invoke();
        }
    }
}
