/*
 * Shows the store's products as a vertical list of tiles in the fixed order added in Load, each
 * normal or narrow depending on its image height. Prices load asynchronously from the in-app
 * purchase manager and attach products to matching tiles by product id; tiles without a product
 * ignore taps. The remove-ads tile is hidden once that purchase is recorded, and Measure and
 * Arrange skip hidden tiles. The page subscribes to the journey's settings-changed event in Load
 * and unsubscribes in Unload.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Store;
using MatchSolitaire.ViewModel;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MatchSolitaire.View
{
    public sealed class StoreFlipViewItem : FlipViewItem
    {
        ScrollView _scrollView;
        List<StoreTileView> _tileViews;
        /// <summary>
        /// Kept separately so UpdateTiles can hide it once ads removal is purchased.
        /// </summary>
        StoreTileView _removeAdsTileView;
        /// <summary>
        /// Together with _pricesLoaded, this keeps price loading to one run at a time and stops it
        /// after the first success.
        /// </summary>
        bool _pricesLoading;
        bool _pricesLoaded;

        public StoreFlipViewItem()
        {
            _tileViews = new List<StoreTileView>();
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

            AddTile(layout, StoreProductInfo.Bundle1);
            AddTile(layout, StoreProductInfo.Bundle2);
            _removeAdsTileView = AddTile(layout, StoreProductInfo.RemoveAds);
            AddTile(layout, StoreProductInfo.Bundle3);
            AddTile(layout, StoreProductInfo.Bundle4);
            AddTile(layout, StoreProductInfo.Bundle5);
            AddTile(layout, StoreProductInfo.Bundle6);
            AddTile(layout, StoreProductInfo.Coins150);
            AddTile(layout, StoreProductInfo.Coins500);
            AddTile(layout, StoreProductInfo.Coins1000);
            AddTile(layout, StoreProductInfo.Coins2000);
            AddTile(layout, StoreProductInfo.Coins4000);
            AddTile(layout, StoreProductInfo.Coins8000);

            UpdateTiles();
            TryLoadPrices();

            // Settings changes rerun UpdateTiles, which can hide the remove-ads tile after a
            // purchase.
            Journey.Main.SettingsChanged += Journey_SettingsChanged;
        }

        public override void Unload()
        {
            base.Unload();
            Journey.Main.SettingsChanged -= Journey_SettingsChanged;
        }

        StoreTileView AddTile(Control layout, StoreProductInfo productInfo)
        {
            var productId = productInfo.ProductId;
            var image = Theme.StoreTileTextures[productId];
            // A texture 120 pixels high marks the tile as narrow, and that flag sets its size and
            // spacing in Measure and Arrange.
            var isNarrow = image.Height == 120;
            var tileView = new StoreTileView(productInfo)
            {
                Image = image,
                Origin = Origin.Center,
                IsNarrow = isNarrow,
            };
            tileView.TappedAction = () => StoreTile_Tapped(tileView);
            layout.AddChild(tileView);
            _tileViews.Add(tileView);
            return tileView;
        }

        public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {
            base.OnNavigatedTo(navigationEventArgs);

            // Returns at once if prices are already loaded or loading; otherwise it retries after
            // an earlier failure.
            TryLoadPrices();
        }

        /// <summary>
        /// A linear search by product id that returns false and a null view when no tile matches.
        /// </summary>
        bool TryGetTileView(string productId, out StoreTileView tileView)
        {
            var found = false;
            tileView = null;

            foreach (var v in _tileViews)
            {
                if (v.ProductId == productId)
                {
                    found = true;
                    tileView = v;
                    break;
                }
            }

            return found;
        }

        async void StoreTile_Tapped(StoreTileView tileView)
        {
            // Tiles whose product has not loaded yet cannot be bought.
            if (tileView.Product == null)
                return;

            // The tile stays disabled while the purchase is awaited, and finally re-enables it
            // even if the purchase throws.
            tileView.Enabled = false;
            try
            {
                await InAppPurchaseManager.Instance.PurchaseProductAsync(tileView.Product);
            }
            finally
            {
                tileView.Enabled = true;
            }
        }

        public override void Measure()
        {
            base.Measure();

            // Only visible tiles are summed; for example, two narrow and three normal tiles give 2
            // × NarrowTilesSpacing + 3 × TilesSpacing, so a hidden remove-ads tile shrinks the
            // content.
            int visibleTilesHeight = 0;
            foreach (var tileView in _tileViews)
            {
                if (tileView.Visible)
                {
                    if (tileView.IsNarrow)
                    {
                        tileView.Size = LayoutMetrics.Current.NarrowTileSize;
                        visibleTilesHeight += LayoutMetrics.Current.NarrowTilesSpacing;
                    }
                    else
                    {
                        tileView.Size = LayoutMetrics.Current.TileSize;
                        visibleTilesHeight += LayoutMetrics.Current.TilesSpacing;
                    }
                }
            }

            _scrollView.Size = Size;
            _scrollView.Content.Size = new Size(Size.Width, visibleTilesHeight);
        }

        public override void Arrange()
        {
            base.Arrange();

            _scrollView.Position = Vector2.Zero;
            var listPosition = RenderBounds.Center.ToVector2();
            var y = LayoutMetrics.Current.TilesTop;
            for (int i = 0; i < _tileViews.Count; i++)
            {
                var tileView = _tileViews[i];
                if (tileView.Visible)
                {
                    int tileHeight;
                    if (tileView.IsNarrow)
                    {
                        tileHeight = LayoutMetrics.Current.NarrowTilesSpacing;
                    }
                    else
                    {
                        tileHeight = LayoutMetrics.Current.TilesSpacing;
                    }
                    // Tiles have a centre origin, so each is placed half its spacing below the
                    // running y, which then grows by the full spacing. tileHeight / 2 uses integer
                    // division.
                    tileView.Position = new Vector2(listPosition.X, y + tileHeight / 2);
                    y += tileHeight;
                }
            }
        }

        async void TryLoadPrices()
        {
            if (_pricesLoaded)
                return;

            if (_pricesLoading)
                return;

            _pricesLoading = true;
            try
            {
                // Products with no matching tile are ignored, and tiles with no matching product
                // keep a null Product.
                var products = await InAppPurchaseManager.Instance.GetProductsAsync();
                foreach (var product in products)
                {
                    StoreTileView tileView;
                    if (TryGetTileView(product.ProductId, out tileView))
                    {
                        tileView.Product = product;
                    }
                }
                // Set only after all products are attached. A thrown exception leaves it false, so
                // the next navigation tries again.
                _pricesLoaded = true;
            }
            catch
            {
                // Failed to load store; try again later
            }
            // Cleared after both success and failure, since the catch swallows the exception.
            _pricesLoading = false;
        }

        void UpdateTiles()
        {
            // Checking Visible first means the tile is hidden and the layout invalidated only
            // once.
            if (_removeAdsTileView.Visible && Journey.Main.IsAdsRemovedPurchased)
            {
                _removeAdsTileView.Visible = false;
                // Invalidating the layout makes Measure and Arrange rerun without the hidden tile.
                InvalidateLayout();
            }
        }

        void Journey_SettingsChanged(object sender, EventArgs e)
        {
            UpdateTiles();
        }
    }
}
