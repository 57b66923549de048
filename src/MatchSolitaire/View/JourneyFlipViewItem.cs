/*
 * Lists one tile per section of the main journey in a vertical scroll view, each with a theme
 * texture chosen by its position, and starts the journey when a tile is tapped. Measure sizes the
 * tiles and scroll content from the current layout metrics, and Arrange stacks the tiles one
 * spacing apart. Navigation and resume refresh every tile's progress, and navigation then scrolls
 * toward the current section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class JourneyFlipViewItem : FlipViewItem
    {
        ScrollView _scrollView;
        List<JourneyTileView> _tileViews;

        public JourneyFlipViewItem()
        {
            _tileViews = new List<JourneyTileView>();
        }

        ThemeManager Theme => ThemeManager.Instance;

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

            var layout = _scrollView.Content;

            var journeyIndex = 0;
            foreach (var section in Journey.Main.Sections)
            {
                var tile = new JourneyTileView(section)
                {
                    Image = Theme.JourneyTileTextures[journeyIndex],
                    Origin = Origin.Center,
                };
                tile.TappedAction = () => StartJourney(section);
                layout.AddChild(tile);
                _tileViews.Add(tile);
                journeyIndex++;
            }
        }

        public override void Measure()
        {
            base.Measure();

            _scrollView.Size = Size;
            // Content height is one spacing per tile; for example, 6 sections with a spacing of
            // 200 give 1200.
            _scrollView.Content.Size = new Size(Size.Width, LayoutMetrics.Current.TilesSpacing * _tileViews.Count);

            var tileSize = LayoutMetrics.Current.TileSize;
            foreach (var tileView in _tileViews)
                tileView.Size = tileSize;
        }

        public override void Arrange()
        {
            base.Arrange();

            var listPosition = RenderBounds.Center.ToVector2();
            // Tiles have a centre origin, so the first is placed half a tile below TilesTop and
            // each later one a spacing lower.
            var y = LayoutMetrics.Current.TilesTop;
            var horizontalSpacing = LayoutMetrics.Current.TilesSpacing;
            y += LayoutMetrics.Current.TileSize.Height / 2;

            _scrollView.Position = Vector2.Zero;

            var snapPoints = new List<SnapPoint>();

            for (int i = 0; i < _tileViews.Count; i++)
            {
                _tileViews[i].Position = new Vector2(listPosition.X, y);
                y += horizontalSpacing;

                snapPoints.Add(new SnapPoint(listPosition.X, i * horizontalSpacing));
            }
        }

        public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {
            base.OnNavigatedTo(navigationEventArgs);

            // Refreshing first makes IsCurrent up to date when ScrollToCurrentLevel reads it.
            UpdateState();

            ScrollToCurrentLevel();
        }

        public void OnResume()
        {
            UpdateState();
        }

        void UpdateState()
        {
            foreach (var tileView in _tileViews)
            {
                tileView.RefreshInfo();
            }
        }

        void StartJourney(JourneySection journeySection)
        {
            StartScene.StartJourney();
        }

        JourneyStartScene StartScene
        {
            get => (JourneyStartScene)Scene;
        }

        /// <summary>
        /// Takes the Y of the tile just before the first current one (0 if the first tile is
        /// current), or the last tile's Y if none is current. It then moves up half a tile, clamps
        /// at 0 and sets the result as the scroll offset through IScrollingRegion.
        /// </summary>
        void ScrollToCurrentLevel()
        {
            float yPosition = 0;
            foreach (var tileView in _tileViews)
            {
                if (tileView.IsCurrent)
                    break;
                yPosition = tileView.Position.Y;
            }
            yPosition -= LayoutMetrics.Current.TileSize.Height / 2;
            if (yPosition < 0)
                yPosition = 0;

            IScrollingRegion scrollingRegion = _scrollView;
            scrollingRegion.Position = new Vector2(scrollingRegion.Position.X, yPosition);
        }
    }
}
