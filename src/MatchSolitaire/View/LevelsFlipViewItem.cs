/*
 * Shows seven level tiles in a vertical scroll view, each wired to start its own level generator
 * when tapped, and plays a coin-reward animation from the last tapped tile. Load builds the tiles
 * and registers them in _tileViews along with a slot-to-tile index map. Measure sizes the scroll
 * content from the tile count, and Arrange stacks the tiles down the centre in slot order. Tile
 * statistics are re-read on navigation and whenever GameClient reports a progress sync. Delays and
 * reward effects run on _gameTimer, so Update must keep ticking it for the intro and coin
 * sequences to advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Client;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MatchSolitaire.Analytics;

namespace MatchSolitaire.View
{
    public sealed class LevelsFlipViewItem : FlipViewItem
    {
        private ScrollView _scrollView;
        /// <summary>
        /// Last tile the player tapped. The reward animation starts from it, or from the first
        /// registered tile when nothing has been tapped yet.
        /// </summary>
        private AdventureTileView _selectedTileView = null;

        private ThemeManager Theme => ThemeManager.Instance;

        private AdventureTileView _level1TileView;
        private LevelGenerator _level1 = LevelGenerator.Level1;
        private AdventureTileView _level2TileView;
        private LevelGenerator _level2 = LevelGenerator.Level2;
        private AdventureTileView _level3TileView;
        private LevelGenerator _level3 = LevelGenerator.Level3;
        private AdventureTileView _level4TileView;
        private LevelGenerator _level4 = LevelGenerator.Level4;
        private AdventureTileView _level5TileView;
        private LevelGenerator _level5 = LevelGenerator.Level5;
        private AdventureTileView _level6TileView;
        private LevelGenerator _level6 = LevelGenerator.Level6;
        private AdventureTileView _level7TileView;
        private LevelGenerator _level7 = LevelGenerator.Level7;

        /// <summary>
        /// _tileViews holds the tiles in registration order, and _tileViewIndexes maps each layout
        /// slot to an entry in it. AddTileView fills both with the identity mapping, so slot 0
        /// holds level 1.
        /// </summary>
        private List<AdventureTileView> _tileViews = new List<AdventureTileView>();
        private List<int> _tileViewIndexes = new List<int>();

        private FastRandom _fastRandom;
        /// <summary>
        /// Local timer behind every delayed action here; it only advances when Update calls it.
        /// </summary>
        private GameTimer _gameTimer;
        private SpriteBatchControl<RewardSprite> _rewardSpriteBatch;
        private CardParticleEmitter _particleEmitter;

        public LevelsFlipViewItem()
        {
        }

        public override void Load()
        {
            base.Load();

            _fastRandom = new FastRandom();
            _gameTimer = new GameTimer();

            _scrollView = new ScrollView
            {
                ShowTouchScrollbars = false,
                ShowScrollbars = true,
                SmallIncrement = Theme.SmallScrollIncrement
            };
            AddChild(_scrollView);

            var content = _scrollView.Content;

            // Each tile's tap action captures both its view and its generator, so OnStartLevel can
            // remember which tile launched the level.
            _level1TileView = new AdventureTileView(LevelGenerator.Level1.LevelName)
            {
                Image = Theme.Level1TileTexture,
                Origin = Origin.Center,
                TappedAction = () => OnStartLevel(_level1TileView, _level1)
            };
            content.AddChild(_level1TileView);

            _level2TileView = new AdventureTileView(LevelGenerator.Level2.LevelName)
            {
                Image = Theme.Level2TileTexture,
                Origin = Origin.Center,
                TappedAction = () => OnStartLevel(_level2TileView, _level2)
            };
            content.AddChild(_level2TileView);

            _level3TileView = new AdventureTileView(LevelGenerator.Level3.LevelName)
            {
                Image = Theme.Level3TileTexture,
                Origin = Origin.Center,
                TappedAction = () => OnStartLevel(_level3TileView, _level3)
            };
            content.AddChild(_level3TileView);

            _level4TileView = new AdventureTileView(LevelGenerator.Level4.LevelName)
            {
                Image = Theme.Level4TileTexture,
                Origin = Origin.Center,
                TappedAction = () => OnStartLevel(_level4TileView, _level4)
            };
            content.AddChild(_level4TileView);

            _level5TileView = new AdventureTileView(LevelGenerator.Level5.LevelName)
            {
                Image = Theme.Level5TileTexture,
                Origin = Origin.Center,
                TappedAction = () => OnStartLevel(_level5TileView, _level5)
            };
            content.AddChild(_level5TileView);

            _level6TileView = new AdventureTileView(LevelGenerator.Level6.LevelName)
            {
                Image = Theme.Level6TileTexture,
                Origin = Origin.Center,
                TappedAction = () => OnStartLevel(_level6TileView, _level6)
            };
            content.AddChild(_level6TileView);

            _level7TileView = new AdventureTileView(LevelGenerator.Level7.LevelName)
            {
                Image = Theme.Level7TileTexture,
                Origin = Origin.Center,
                TappedAction = () => OnStartLevel(_level7TileView, _level7)
            };
            content.AddChild(_level7TileView);

            // The reward sprites and particle emitter are direct children of this item, not of the
            // scroll content, so they draw in this item's coordinates. GetNestedControlBounds
            // converts tile bounds into that space.
            _rewardSpriteBatch = new SpriteBatchControl<RewardSprite>();
            AddChild(_rewardSpriteBatch);

            _particleEmitter = new CardParticleEmitter(500);
            AddChild(_particleEmitter);


            // Clearing first keeps the lists from gaining duplicate entries if Load runs again.
            ClearTileViews();
            AddTileView(_level1TileView);
            AddTileView(_level2TileView);
            AddTileView(_level3TileView);
            AddTileView(_level4TileView);
            AddTileView(_level5TileView);
            AddTileView(_level6TileView);
            AddTileView(_level7TileView);

            // Refreshes the tiles whenever progress is synced, not only on navigation.
            GameClient.Instance.ProgressSynced += GameClient_ProgressSynced;
        }

        public override void Measure()
        {
            base.Measure();

            _scrollView.Size = Size;
            // Content height is one TilesSpacing slot per tile; for example, 7 tiles with a
            // spacing of 200 give 1400 pixels of scrollable height.
            _scrollView.Content.Size = new Size(Size.Width, LayoutMetrics.Current.TilesSpacing * _tileViews.Count);
            var tileSize = LayoutMetrics.Current.TileSize;
            foreach (var tileView in _tileViews)
            {
                tileView.Size = tileSize;
            }
        }

        public override void Arrange()
        {
            base.Arrange();

            var viewportCenter = RenderBounds.Center.ToVector2();

            int tilesTop = LayoutMetrics.Current.TilesTop;
            int tilesSpacing = LayoutMetrics.Current.TilesSpacing;
            // Tiles use a centre origin, so starting half a slot down puts each tile's centre in
            // the middle of its slot. With TilesTop 0 and spacing 200, the centres land at 100,
            // 300, … 1300.
            tilesTop += tilesSpacing / 2;

            _scrollView.Position = Vector2.Zero;

            var snapPoints = new List<SnapPoint>();
            for (int i = 0; i < _tileViews.Count; i++)
            {
                // Slot i is filled through _tileViewIndexes, so reordering that list changes the
                // vertical order without touching _tileViews.
                _tileViews[_tileViewIndexes[i]].Position = new Vector2(viewportCenter.X, tilesTop);
                tilesTop += tilesSpacing;
                snapPoints.Add(new SnapPoint(viewportCenter.X, i * tilesSpacing));
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            // While a reward sprite is still flying it may shed a gold sparkle at a small random
            // offset. Once its animation stops, it is removed from the batch.
            foreach (var rewardSprite in _rewardSpriteBatch)
            {
                if (rewardSprite.IsAnimating)
                {
                    // The random draw is compared with 0.3 × uint.MaxValue, so a sparkle is
                    // emitted on some frames rather than every frame.
                    if (_fastRandom.Next() <= (0.3 * uint.MaxValue))
                    {
                        _particleEmitter.EmitSparkle(rewardSprite.Position + new Vector2(_fastRandom.Next(-5, 6), _fastRandom.Next(-5, 6)), Theme.GoldStarColor);
                    }
                }
                else
                {
                    _rewardSpriteBatch.Remove(rewardSprite);
                }
            }
        }

        public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {
            base.OnNavigatedTo(navigationEventArgs);

            // Tiles are refreshed before the intro, so its instructions appear over current
            // statistics.
            UpdateState();

            if (!HintFlags.IsLevelsPageIntroComplete.Value)
            {
                HintFlags.IsLevelsPageIntroComplete.Value = true;
                DoIntro();
            }

            AnalyticsManager.Instance.NavigateTo("LevelsScreen");
        }

        public void OnDeactivated()
        {
        }

        private void GameClient_ProgressSynced(object sender, EventArgs e)
        {
            UpdateState();
        }

        private async void DoIntro()
        {
            // The quarter-second delay runs on _gameTimer, so it only elapses while Update is
            // being called. The two instructions are then shown one after the other, each awaited.
            await _gameTimer.DelayAsync(TimeSpan.FromSeconds(0.25));
            await StartScene.ShowInstructions(LocalizableString.Localize(@"HERE YOU'LL FIND LEVELS RANGING FROM CASUAL RELAX TO MIND-BENDING OVERLOAD"), voiceOverKey: VoiceOverKey.Levels_Description);
            await StartScene.ShowInstructions(LocalizableString.Localize(@"YOU CAN ALWAYS SWIPE BACK TO PLAY THE MAIN JOURNEY!"), new Vector2(), buttonText: LocalizableString.Localize(@"GOT IT"));
        }

        private static void UpdateTile(AdventureTileView tileView, LevelGenerator levelGenerator)
        {
            // Sync comes first so that GetStatistics reads values after any pending sync. The
            // generator derives the streak rating from the streak count, and the tile is always
            // left enabled.
            levelGenerator.SyncStatistics();
            var levelStatistics = levelGenerator.GetStatistics();
            tileView.StarRating = levelStatistics.Rating;
            tileView.StreakCount = levelStatistics.StreakCount;
            tileView.StreakRating = levelGenerator.CalculateStreakRating(levelStatistics.StreakCount);
            tileView.CompletedCount = levelStatistics.CompletedCount;
            tileView.SkippedCount = levelStatistics.SkippedCount;
            tileView.LevelIndex = levelStatistics.CurrentSeed;
            tileView.Enabled = true;
        }

        private void UpdateState()
        {
            UpdateTile(_level1TileView, _level1);
            UpdateTile(_level2TileView, _level2);
            UpdateTile(_level3TileView, _level3);
            UpdateTile(_level4TileView, _level4);
            UpdateTile(_level5TileView, _level5);
            UpdateTile(_level6TileView, _level6);
            UpdateTile(_level7TileView, _level7);
        }

        private void OnStartLevel(AdventureTileView tileView, LevelGenerator levelGenerator)
        {
            // Remembered so that a later coin reward animation starts from this tile.
            _selectedTileView = tileView;
            StartScene.StartLevel(levelGenerator);
        }

        /// <summary>
        /// Assumes the hosting scene is a JourneyStartScene; the cast throws otherwise.
        /// </summary>
        private JourneyStartScene StartScene => (JourneyStartScene)Scene;

        private void ClearTileViews()
        {
            _tileViews.Clear();
            _tileViewIndexes.Clear();
        }

        private void AddTileView(AdventureTileView tileView)
        {
            // The new tile's index equals the list length before adding, so the index map stays
            // the identity 0, 1, 2, ….
            int tileIndex = _tileViews.Count;
            _tileViews.Add(tileView);
            _tileViewIndexes.Add(tileIndex);
        }

        /// <summary>
        /// Plays the coin reward. The source tile pulses and sparkles, one coin sprite per reward
        /// unit flies to the coin counter, and each arrival plays a sound and adds one to the
        /// displayed total. Returns the time until the sequence is over; for example, Count 3 gives
        /// (1000 + 450) × 0.8 = 1160 ms.
        /// </summary>
        public TimeSpan DoCollectCoinRewardAnimation(Reward reward)
        {
            // Scales every duration below; 0.8 makes the whole sequence 20% shorter.
            float speedMultiplier = 0.8f;
            var sourceControl = _selectedTileView ?? _tileViews[0];

            // Bounds are captured once, before the pulse, so the sparkle covers the tile's
            // unscaled area.
            var sourceControlBounds = GetNestedControlBounds(sourceControl);
            var rewardStart = sourceControlBounds.Center.ToVector2();

            // Shrinks to 80% over 400 ms, springs back over 80 ms, and only then sparkles.
            sourceControl.ScaleTo(new Vector2(0.8f), TimeSpan.Zero, TimeSpan.FromMilliseconds(500 * speedMultiplier), ease: new CubicEase(EasingMode.EaseOut), endAction: () =>
                sourceControl.ScaleTo(Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(100 * speedMultiplier), ease: new CubicEase(EasingMode.EaseIn), endAction: () =>
                {
                    _particleEmitter.TriggerSparkleEffect(sourceControlBounds, Color.White);
                })
            );

            var coinPosition = StartScene.GetCoinFlyToPosition(_rewardSpriteBatch);
            // Coin i is launched at 150·i·0.8 ms and counted at (1000 + 150·i)·0.8 ms. For Count 3
            // that means launches at 0, 120 and 240 ms, and sounds at 800, 920 and 1040 ms. With
            // Count 0 nothing flies, but the tile still pulses.
            for (int i = reward.Count - 1; i >= 0; --i)
            {
                var rewardSprite = new RewardSprite(reward)
                {
                    Position = rewardStart + new Vector2(_fastRandom.Next(-40, 40 + 1), -20 - _fastRandom.Next(0, 20 + 1)),
                    Origin = Origin.Center,
                    Scale = new Vector2(0.5f)
                };

                // The sprite is only added to the batch when its delay fires, so Update does not
                // animate or remove it before launch.
                _gameTimer.Delay(TimeSpan.FromMilliseconds(150 * i * speedMultiplier), () =>
                {
                    _rewardSpriteBatch.Add(rewardSprite);
                    rewardSprite.FlyTo(coinPosition, speedMultiplier);
                });

                var delay = TimeSpan.FromMilliseconds((1000 + 150 * i) * speedMultiplier);
                _gameTimer.Delay(delay, () =>
                {
                    SoundService.Instance.Play(Theme.CollectCoinSound);
                });

                // The counter increment is queued with the same delay as the sound, so the
                // displayed total rises as each coin is heard.
                StartScene.CoinView.EnqueueDisplayIncrement(1, delay);
            }

            // Ends 150 × 0.8 = 120 ms after the last coin's sound.
            return TimeSpan.FromMilliseconds((1000 + 150 * reward.Count) * speedMultiplier);
        }

        /// <summary>
        /// Maps a possibly nested control's local corners to viewport space and back into this
        /// item's space. This gives a tile inside scrolled content bounds in the coordinates the
        /// particle emitter uses. The origin is rounded down and the size rounded up.
        /// </summary>
        private Rectangle GetNestedControlBounds(Control control)
        {
            var topLeft = control.ToViewportPosition(Vector2.Zero);
            var bottomRight = control.ToViewportPosition(new Vector2(control.Size.Width, control.Size.Height));
            var pos1 = FromViewportPosition(topLeft);
            var pos2 = FromViewportPosition(bottomRight);

            return new Rectangle(
                (int)Math.Floor(pos1.X),
                (int)Math.Floor(pos1.Y),
                (int)Math.Ceiling(pos2.X - pos1.X),
                (int)Math.Ceiling(pos2.Y - pos1.Y));
        }
    }
}
