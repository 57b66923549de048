/*
 * Shows one tile per collectible theme in a vertically scrolling page, with one page-height slot
 * per tile and a snap point at each slot, plus a full-window game-over overlay used to preview a
 * win animation. Load builds the children, Measure sizes them, and Arrange places them and
 * rebuilds the snap points, so Arrange relies on the sizes set in Measure. On navigation the page
 * sets its snap index to the first tile that is not unlocked, refreshes every tile from the
 * current player statistics, and shows a one-time instruction. A pointer with touch index 4
 * toggles a flag; while it is set, tapping a tile hides it and plays the overlay after a delay run
 * by the shared GameTimer.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchSolitaire.View
{
    public sealed class CollectiblesFlipViewItem : FlipViewItem
    {
        ScrollView _scrollView;
        GameOverView _gameOverView;
        /// <summary>
        /// Toggled by a pointer with touch index 4. When true, tapping a tile schedules the
        /// win-animation preview.
        /// </summary>
        bool _playWinAnimation;
        /// <summary>
        /// Runs the delayed preview actions, and only advances when Update is called each frame.
        /// </summary>
        GameTimer _gameTimer;
        List<CollectibleView> _collectibleViews;
        /// <summary>
        /// Fixed tile size, set in Measure and read by Arrange to centre each tile in its slot.
        /// </summary>
        Size _collectibleSize;

        public CollectiblesFlipViewItem()
        {
            _collectibleViews = new List<CollectibleView>();
            _gameTimer = new GameTimer();
        }

        ThemeManager Theme => ThemeManager.Instance;

        StartScene StartScene => (StartScene)Scene;

        public override void Load()
        {
            base.Load();
            _scrollView = new ScrollView
            {
                ShowTouchScrollbars = false,
                ShowScrollbars = true,
                SmallIncrement = Theme.SmallScrollIncrement,
            };
            AddChild(_scrollView);

            var scrollViewContentLayout = _scrollView.Content;

            // Clearing stops the list from holding tiles from an earlier load, since the
            // constructor creates the list only once.
            _collectibleViews.Clear();

            foreach (var nextCollectibleThemePair in Theme.CollectibleThemes)
            {
                var tile = new CollectibleView(nextCollectibleThemePair.Value)
                {
                    Origin = Origin.TopCenter,
                };
                // The lambda captures this iteration's tile, so each tap handler receives its own
                // view.
                tile.TappedAction = () => CollectibleView_Tapped(tile);
                _collectibleViews.Add(tile);
                scrollViewContentLayout.AddChild(tile);
            }

            // Hidden until a preview runs, and sized to the whole window in Measure.
            _gameOverView = new GameOverView()
            {
                Origin = Origin.Center,
                Visible = false,
            };
            AddChild(_gameOverView);
        }

        public override void Measure()
        {
            base.Measure();

            _collectibleSize = new Size(320, 320);

            _scrollView.Size = Size;
            // Each collectible gets a slot as tall as the page. For example, 5 themes on a
            // 600-high page give scroll content 3000 high.
            _scrollView.Content.Size = new Size(Size.Width, Size.Height * _collectibleViews.Count);

            foreach (var next in _collectibleViews)
            {
                next.Size = _collectibleSize;
            }

            // The overlay covers the game window, not just this item, so it is sized from the
            // window bounds mapped into this control's space.
            var windowBounds = GetWindowBounds();
            _gameOverView.Size = new Size(windowBounds.Width, windowBounds.Height);
        }

        /// <summary>
        /// Maps the window's corners from screen space into this control's coordinates. It floors
        /// the top-left and rounds the width and height up, so the rectangle never falls short of
        /// the window by a fraction of a pixel.
        /// </summary>
        Rectangle GetWindowBounds()
        {
            var topLeft = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Left, Scene.Game.WindowBounds.Top));
            var bottomRight = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Right, Scene.Game.WindowBounds.Bottom));
            return new Rectangle((int)Math.Floor(topLeft.X), (int)Math.Floor(topLeft.Y), (int)Math.Ceiling(bottomRight.X - topLeft.X), (int)Math.Ceiling(bottomRight.Y - topLeft.Y));
        }

        public override void Arrange()
        {
            base.Arrange();

            var listPosition = RenderBounds.Center.ToVector2();
            var itemHeight = (float)Size.Height;
            // Centres the first tile vertically in its slot. A 600-high page with a 320 tile gives
            // y = 300 - 160 = 140, and each later tile moves down one page height.
            var y = itemHeight * 1 / 2f - _collectibleSize.Height / 2;

            var snapPoints = new List<SnapPoint>();

            for (int i = 0; i < _collectibleViews.Count; i++)
            {
                _collectibleViews[i].Position = new Vector2(listPosition.X, y);
                // Snap point i sits at i page heights, which is the scroll offset that shows slot
                // i, matching the tile positions set just above.
                snapPoints.Add(new SnapPoint(listPosition.X, i * itemHeight));
                y += itemHeight;
            }

            _scrollView.SnapPoints = snapPoints;

            // The overlay has a centre origin, so placing it at this item's centre centres it on
            // the item.
            _gameOverView.Position = listPosition;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Drives the delayed preview actions queued in CollectibleView_Tapped.
            _gameTimer.Update(gameTime);
        }

        public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {
            base.OnNavigatedTo(navigationEventArgs);

            ScrollToFirstUnlockedItem();
            UpdateState();

            // Reaching this page switches the flip-view hint setting off.
            if (Settings.Instance.IsFlipViewHintEnabled)
                Settings.Instance.IsFlipViewHintEnabled = false;

            // The persistent flag is set before the intro is awaited, so the instruction shows
            // only once even if the page is left before it closes.
            if (HintFlags.IsCollectiblesPageIntroComplete.Value == false)
            {
                HintFlags.IsCollectiblesPageIntroComplete.Value = true;
                DoIntro();
            }
        }

        public void OnDeactivated()
        {
        }

        /// <summary>
        /// Sets the snap index to the first tile whose IsUnlocked is false. If every tile is
        /// unlocked, offset stays -1 and the scroll position is left unchanged.
        /// </summary>
        void ScrollToFirstUnlockedItem()
        {
            // Scroll to first locked item
            var offset = -1;
            for (int i = 0; i < _collectibleViews.Count; i++)
            {
                // The offset == -1 test keeps the first match, so later locked tiles do not
                // overwrite it.
                if (offset == -1 && !_collectibleViews[i].IsUnlocked)
                {
                    offset = i;
                }
            }

            if (offset >= 0)
            {
                _scrollView.SnapPointIndex = offset;
            }
        }

        /// <summary>
        /// Because this is async void, OnNavigatedTo returns without waiting for the instruction to
        /// be dismissed.
        /// </summary>
        async void DoIntro()
        {
            await StartScene.ShowInstructions("Win stars to unlock new characters!", VoiceOverKey.None);
        }

        /// <summary>
        /// Reads the statistics once and passes the same snapshot to every tile.
        /// </summary>
        void UpdateState()
        {
            var playerStatistics = PlayerStatistics.GetCurrent();
            foreach (var collectibleView in _collectibleViews)
            {
                collectibleView.UpdatePlayerStatistics(playerStatistics);
            }
        }

        void AddCollectibleView(CollectibleView collectibleView)
        {
            var index = _collectibleViews.Count;
            _collectibleViews.Add(collectibleView);
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            if (e.State == PointerEventState.Began)
            {
                if (e.TouchIndex == 4)
                {
                    if (!Settings.Instance.IsDebugCollectiblesModeEnabled)
                    {
                        Settings.Instance.IsDebugCollectiblesModeEnabled = true;
                    }

                    // Each new touch with index 4 flips the preview flag. The event still goes on
                    // to the base handler below.
                    _playWinAnimation = !_playWinAnimation;
                }
            }

            return base.HandlePointerEvent(e);
        }

        void CollectibleView_Tapped(CollectibleView collectibleView)
        {
            if (_playWinAnimation)
            {
                // Clearing first drops any preview still waiting, so only the most recently tapped
                // tile's preview runs.
                _gameTimer.Clear();

                // Waits for the tile's own animation plus 250 ms before the preview starts.
                var delay = collectibleView.GetTotalAnimationDuration() + TimeSpan.FromMilliseconds(250);

                _gameTimer.Delay(delay, async () =>
                {
                    // The tile is disabled and hidden while the overlay plays, and restored once
                    // ShowAsync completes.
                    collectibleView.Enabled = false;
                    collectibleView.Visible = false;

                    _gameOverView.ApplyThemeMode();

                    // Note: Win animation only uses picture from winner theme
                    await _gameOverView.ShowAsync(collectibleView.CollectibleTheme, 0, 0, null);

                    _gameOverView.StopAnimation();
                    collectibleView.Visible = true;
                    collectibleView.Enabled = true;
                });
            }
        }
    }
}
