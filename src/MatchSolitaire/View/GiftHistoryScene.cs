/*
 * Shows the player's past gifts as a vertical list of tappable tiles inside a scroll view, with a
 * back button in the top bar. Load builds the scroll view and back button once. Each navigation to
 * the scene resets the scroll position, logs the screen to analytics and starts an asynchronous
 * fetch of the promo history. When the fetch returns, every PromoInfo becomes a GiftTileView in
 * the scroll content and in _tileViews, and invalidating the layout lets Measure and Arrange size
 * and stack the tiles. Tapping a tile that is not complete shares a redeem link for its code.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Analytics;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class GiftHistoryScene : PopoverScene
    {
        private RoundButton _backButton;
        private ScrollView _scrollView;
        /// <summary>
        /// Tiles in the order they were added; Measure and Arrange walk this list and skip
        /// invisible tiles, and Unload clears it.
        /// </summary>
        private List<GiftTileView> _tileViews = new List<GiftTileView>();

        public GiftHistoryScene(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            base.Load();
            _scrollView = new ScrollView
            {
                ShowTouchScrollbars = false,
                ShowScrollbars = true,
                SmallIncrement = Theme.SmallScrollIncrement,
                Clip = false,
            };
            AddChild(_scrollView);
            Control layout = _scrollView.Content;

            _backButton = new RoundButton
            {
                Image = Theme.BackButtonTexture,
                Origin = Origin.Center,
                TappedAction = BackButton_Pressed,
                LongPressAction = BackButton_Pressed,
                HitTestShapeIsRound = false,
            };
            AddChild(_backButton);
        }

        public override void Unload()
        {
            base.Unload();
            // Drops the scene's references to the tiles, so later Measure and Arrange passes no
            // longer size or place them.
            _tileViews.Clear();            
        }

        #region PopoverScene

        public override void Measure()
        {
            base.Measure();

            _backButton.Size = new Size(40);

            // Starts with a 5-pixel top pad, and each visible tile adds its 85-pixel height plus a
            // 5-pixel gap; three visible tiles give 5 + 3 * 90 = 275, and the content gets 20 more
            // (295).
            int layoutHeight = 5;

            foreach (var tileView in _tileViews)
            {
                if (tileView.Visible)
                {
                    tileView.Size = new Size(330, 85);
                    layoutHeight += 85 + 5;
                }
            }

            // The scroll view fills the scene below a 50-pixel top bar, and its content takes the
            // scene's width so that tiles can be centered horizontally.
            _scrollView.Size = new Size(Size.Width, Size.Height - 50);
            _scrollView.Content.Size = new Size(Size.Width, layoutHeight + 20);
        }

        public override void Arrange()
        {
            base.Arrange();

            Vector2 center = RenderBounds.Center.ToVector2();
            _scrollView.Position = new Vector2(0, 50);

            {
                // Tiles use Origin.Center, so each position is the tile's midpoint: the first
                // lands at y = 20 + 85 / 2 = 62 (integer division), and the next at 105 + 42 =
                // 147, all at the scene's center X.
                int py = 20;
                for (int i = 0; i < _tileViews.Count; i++)
                {
                    var tileView = _tileViews[i];
                    if (!tileView.Visible)
                    {
                        continue;
                    }
                    int ch = 85;
                    tileView.Position = new Vector2(center.X, py + ch / 2);
                    py += ch;
                }
            }

            // The top bar is placed from WindowBounds and SafeAreaBounds rather than from the
            // scene size, so it is also re-run on window size changes.
            ArrangeTopBar();
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);
            
            ArrangeTopBar();
        }

        private void ArrangeTopBar()
        {
            Rectangle winRect = WindowBounds;
            Rectangle safeRect = SafeAreaBounds;
            // The left margin is the safe area's inset from the window edge plus 20, which keeps
            // the back button clear of notches and rounded corners.
            Thickness wmargin = new Thickness //HACK
            {
                Left = safeRect.Left - winRect.Left + 20,
                Top = 2,
                Right = winRect.Right - safeRect.Right + 15,
                Bottom = 0,
            };
            // With the 40-pixel button, the center Y is safe top + 2 + 20 + 10 = safe top + 32,
            // and the center X is window left + safe inset + 20 + 20.
            float backButtonY = safeRect.Top + wmargin.Top + _backButton.Size.Height / 2 + 10; //HACK
            _backButton.Position = new Vector2(winRect.Left + wmargin.Left + _backButton.Size.Width / 2, backButtonY);
        }

        #endregion

        #region Private

        internal void ApplyThemeMode()
        {
            _backButton.ForegroundColor = Theme.NormalTextColor;
        }

        #endregion

        #region PopoverScene

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            ApplyThemeMode();
            // Each visit starts with the list scrolled to the top.
            _scrollView.Reset();
            AnalyticsManager.Instance.NavigateTo("GiftHistoryScreen");         
            // The returned task is not awaited, so navigation finishes at once and the tiles
            // appear later, when the request completes.
            AddTiles();
        }

        #endregion

        private async Task AddTiles()
        {
            Control layout = _scrollView.Content;

            // On any error code no tiles are added, but the theme pass and layout invalidation
            // below still run.
            PromoHistoryResult result = await GameClient.Instance.TryGetPromoHistoryAsync();
            if (result.ErrorCode == ErrorCode.Success)
            {
                foreach (PromoInfo promoInfo in result.PromoInfos)
                {
                    AddTile(layout, promoInfo);
                }
            }
            foreach (GiftTileView tileView in _tileViews)
            {
                tileView.ApplyThemeMode();
            }
            // The tiles were added outside a layout pass; invalidating triggers Measure and
            // Arrange to size the content height and position them.
            InvalidateLayout();
        }

        private GiftTileView AddTile(Control layout, PromoInfo promoInfo)
        {
            GiftTileView tileView = new GiftTileView(promoInfo)
            {
                Origin = Origin.Center,
            };
            // The lambda captures this tile, so the handler knows which code to share.
            tileView.TappedAction = () => Tile_Tapped(tileView);
            layout.AddChild(tileView);
            _tileViews.Add(tileView);
            return tileView;
        }

        private void BackButton_Pressed()
        {
            Close();
        }

        private void Close()
        {
            // When there is no previous scene, the back action does nothing.
            if (Navigation.CanNavigateBack)
            {
                Navigation.NavigateBack();
            }
        }

        private async void Tile_Tapped(GiftTileView tileView)
        {
            // Completed gifts are ignored; only pending ones can be shared again.
            if (tileView.IsComplete) return;
            ulong promoCode = tileView.PromoCode;
            // The numeric promo code is written into the link's query string as a decimal value.
            Uri url = new Uri($"https://gifts.example/redeem?code={promoCode}");
            await ShareManager.TryShareUrlAsync(url.ToString(), "Match Solitaire", LocalizableString.Localize("Enjoy this Match Solitaire gift!"));
        }
    }
}
