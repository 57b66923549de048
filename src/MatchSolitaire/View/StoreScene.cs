/*
 * Shows the in-app store as a popover scene: a scrolling column of product tiles, a back button,
 * an instructions overlay and a sparkle effect for animating reward sprites. Load builds every
 * tile once, in a fixed order. UpdateTiles then shows or hides tiles from purchase state and
 * settings, and Measure and Arrange stack the visible ones using that same order. TryLoadPrices
 * fetches store products and attaches each one to the tile with the same product id, which is what
 * lets a tile show a price and be bought. A tap goes to an invite-and-share flow, to the gift
 * scene, or to a purchase. StoreTileView draws one tile, and ProgressView draws a labelled fill
 * bar.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Store;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The tile lists are created in the constructor rather than in Load, so they already exist
    /// before Load runs and are kept across Unload and Load cycles.
    /// </summary>
    public sealed class StoreScene : PopoverScene
    {
        public StoreScene(GameBase game)
            : base(game)
        {
            _tileViews = new List<StoreTileView>();
            _largePurchaseTileViews = new List<StoreTileView>();
        }

        public override void Load()
        {
            base.Load();

            // The random source and the reward sprite batch are used only by Update, to scatter
            // sparkles around reward sprites that are still animating.
            _fastRandom = new FastRandom();
            _gameTimer = new GameTimer();

            // Clip is off, so tiles can draw outside the scroll viewport. The viewport is moved 50
            // units down in Arrange to leave room for the back button bar.
            _scrollView = new ScrollView()
            {
                ShowTouchScrollbars = false,
                ShowScrollbars = true,
                SmallIncrement = Theme.SmallScrollIncrement,
                Clip = false
            };
            AddChild(_scrollView);

            // Tiles go into the scroll view's content in the order they are added. That order is
            // also their order in _tileViews, which Measure and Arrange walk to stack them.
            var layout = _scrollView.Content;

            // Make sure the invitation tile is first.
            _invitationTileView = AddTile(layout, StoreProductInfo.Invitation);
            // The invitation has no store listing, so it gets a hand-made product with a localized
            // "FREE!" label as its price. A non-null Product is what makes StoreTile_Tapped treat
            // a tile as actionable.
            _invitationTileView.Product = new InAppPurchaseProduct(StoreProductInfo.Invitation.ProductId, LocalizableString.Localize("FREE!"));

            // Send Coins - Put near the top for visibility/navigation
            _sendCoinsTileView = AddTile(layout, StoreProductInfo.SendCoins);
            // Set a fake product so it shows as "available"
            _sendCoinsTileView.Product = new InAppPurchaseProduct(StoreProductInfo.SendCoins.ProductId, string.Empty);
            
            // Remove Ads tile visibility managed in UpdateTiles
            _removeAdsTileView = AddTile(layout, StoreProductInfo.RemoveAds);

            // Bundle tiles
            _starterBundleTileView = AddTile(layout, StoreProductInfo.StarterBundle1);
            // IsSale writes to the tile's sale label, which the tile creates in its own Load.
            // Setting it therefore depends on the tile having been loaded by this point.
            _starterBundleTileView.IsSale = true;
            // The starter bundle and the relax bundle are kept in fields because UpdateTiles shows
            // exactly one of them, depending on whether anything has been purchased.
            _relaxBundleTileView = AddTile(layout, StoreProductInfo.Bundle1);
            AddTile(layout, StoreProductInfo.Bundle2);
            AddTile(layout, StoreProductInfo.Bundle3);

            // Large purchases
            AddTile(layout, StoreProductInfo.Bundle4, isLargePurchase: true);
            AddTile(layout, StoreProductInfo.Bundle5, isLargePurchase: true);
            AddTile(layout, StoreProductInfo.Bundle6, isLargePurchase: true);

            // Coin tiles
            AddTile(layout, StoreProductInfo.Coins150);
            AddTile(layout, StoreProductInfo.Coins500);
            AddTile(layout, StoreProductInfo.Coins1000);
            
            AddTile(layout, StoreProductInfo.Coins2000, isLargePurchase: true);
            AddTile(layout, StoreProductInfo.Coins4000, isLargePurchase: true);
            AddTile(layout, StoreProductInfo.Coins8000, isLargePurchase: true);

            _backButton = new RoundButton()
            {
                Image = Theme.BackButtonTexture,
                Origin = Origin.Center,
                TappedAction = BackButton_Pressed,
                LongPressAction = BackButton_Pressed,
                HitTestShapeIsRound = false,
            };
            AddChild(_backButton);

            // The batch starts with a count of 0. Update removes each sprite once it stops
            // animating.
            _rewardSpriteBatch = new SpriteBatchControl<RewardSprite>(0);
            AddChild(_rewardSpriteBatch);

            _instructionsView = new InstructionsView()
            {
                Origin = Origin.Center,
                Visible = false,
            };
            AddChild(_instructionsView);

            _particleEmitter = new CardParticleEmitter(500);
            AddChild(_particleEmitter);

            // Tile visibility is set once here, before the first layout. OnNavigatedTo and the
            // settings-changed handler run it again, so the store follows purchases made later.
            UpdateTiles();
            // The call is not awaited, because TryLoadPrices is async void. Tiles draw without a
            // price until products arrive.
            TryLoadPrices();

            Journey.Main.SettingsChanged += Journey_SettingsChanged;
        }

        public override void Unload()
        {
            base.Unload();

            // Only the flat tile list and the loaded flag are reset. Prices are then fetched again
            // after the next Load.
            _tileViews.Clear();
            _pricesLoaded = false;

            Journey.Main.SettingsChanged -= Journey_SettingsChanged;
        }

        /// <summary>
        /// The texture is looked up by product id in Theme.StoreTileTextures, so every product
        /// added here needs an entry there. Any image whose height is not 340 marks the tile as
        /// narrow, which changes its size, spacing and text positions.
        /// </summary>
        private StoreTileView AddTile(Control layout, StoreProductInfo productInfo, bool isLargePurchase = false)
        {
            var image = Theme.StoreTileTextures[productInfo.ProductId];
            var tileView = new StoreTileView(productInfo)
            {
                Image = image,
                Origin = Origin.Center,
                IsNarrow = image.Height != 340 // HACK
            };
            // The lambda captures this tile, so the tap handler knows which product was tapped
            // without looking it up by id.
            tileView.TappedAction = () => StoreTile_Tapped(tileView);
            layout.AddChild(tileView);
            _tileViews.Add(tileView);
            if (isLargePurchase)
            {
                _largePurchaseTileViews.Add(tileView);
            }
            return tileView;
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Records that the store has been shown and scrolls back to the top. Theme, tile
            // visibility and prices are then refreshed on every visit, not only on the first load.
            HintFlags.HasShownStorePage.Value = true;
            _scrollView.Reset();

            ApplyThemeMode();
            UpdateTiles();
            TryLoadPrices();
            AdManager.Instance.ProcessOfferwallRewards();

            Analytics.AnalyticsManager.Instance.NavigateTo("StoreScreen");
        }

        /// <summary>
        /// Linear search by ordinal string equality. It returns the first match, so if two tiles
        /// shared an id, only the earlier one would receive a product.
        /// </summary>
        private bool TryGetTileView(string productId, out StoreTileView tileView)
        {
            var found = false;
            tileView = null;
            foreach (var i in _tileViews)
            {
                if (i.ProductId == productId)
                {
                    found = true;
                    tileView = i;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Disables the whole scene and the tapped tile for the duration of the async work, so
        /// repeated taps cannot start a second flow. The finally block turns both back on on every
        /// exit path, including the early returns.
        /// </summary>
        private async void StoreTile_Tapped(StoreTileView tileView)
        {
            Enabled = false;
            tileView.Enabled = false;
            try
            {
                if (tileView.ProductId == StoreProductInfo.Invitation.ProductId)
                {
                    // The invitation URL request starts before the instructions are shown, so it
                    // runs while the user reads the message. It is awaited only after the dialog
                    // is dismissed.
                    var urlTask = InvitationManager.Instance.TryGetRewardedInvitationUrlAsync();
                    // The scene is enabled just while a dialog is up, so the dialog can take
                    // input, and disabled again while the URL request or the share sheet is
                    // pending.
                    Enabled = true;
                    await ShowInstructionsAsync(LocalizableString.FormatPlural(
                        "INVITE A FRIEND AND EACH OF YOU WILL GET {0} COIN WHEN THEY TRY MATCH SOLITAIRE!",
                        "INVITE A FRIEND AND EACH OF YOU WILL GET {0} COINS WHEN THEY TRY MATCH SOLITAIRE!",
                        100),
                        lightDismiss: true,
                        buttonText: LocalizableString.Localize("GOT IT"));
                    Enabled = false;

                    var urlResult = await urlTask;
                    if (urlResult.Success)
                    {
                        var shared = await ShareManager.TryShareUrlAsync(urlResult.Value.ToString(),
                            "Match Solitaire",
                            LocalizableString.Localize("Have you met your match? Check out Match Solitaire!"));

                        if (shared)
                        {
                            Enabled = true;
                            await ShowInstructionsAsync(LocalizableString.Localize(
                                "DONE!\n" +
                                "YOU'LL GET YOUR REWARD WHEN YOUR FRIEND USES YOUR LINK TO PLAY THE GAME. "),
                                buttonText: LocalizableString.Localize("GOT IT"));
                            Enabled = false;
                        }
                    }
                    // The scene closes whether or not the URL was obtained or the link was shared.
                    // A failed URL request skips the share step without telling the user.
                    Close();
                    return;
                }
                
                if (tileView.ProductId == StoreProductInfo.SendCoins.ProductId)
                {
                     // Sending coins is not a purchase. The scene navigates to the gift scene and
                     // returns, and the finally block still re-enables the tile.
                     Navigation.NavigateTo(SceneManager.GiftSendScene, new PopoverSceneTransition());
                     return;
                }
                
                // A tile whose Product is still null, because prices have not loaded or the store
                // did not list it, does nothing when tapped. The scene closes only when the
                // purchase reports InProgress; for any other result it stays open.
                if (tileView.Product != null)
                {
                    var result = await InAppPurchaseManager.Instance.PurchaseProductAsync(tileView.Product);
                    if (result == InAppPurchaseResult.InProgress)
                    {
                        Close();
                    }
                }
            }
            finally
            {
                tileView.Enabled = true;
                Enabled = true;
            }
        }

        public override void Measure()
        {
            base.Measure();
            _backButton.Size = new Size(40);

            // Content height is 5, plus the spacing of each visible tile, plus 20 at the end. For
            // example, three visible wide tiles with a spacing of 200 give y = 605 and a content
            // height of 625. Hidden tiles add nothing.
            var y = 5;
            foreach (var tileView in _tileViews)
            {
                if (tileView.Visible)
                {
                    // Use different sizes if the tile is narrow.
                    if (tileView.IsNarrow)
                    {
                        tileView.Size = LayoutMetrics.Current.NarrowTileSize;
                        y += LayoutMetrics.Current.NarrowTilesSpacing;
                    }
                    else
                    {
                        tileView.Size = LayoutMetrics.Current.TileSize;
                        y += LayoutMetrics.Current.TilesSpacing;
                    }
                }
            }

            // The viewport is the scene height less the 50-unit top bar. Scrolling is possible
            // when the content is taller than that.
            _scrollView.Size = new Size(Size.Width, Size.Height - 50);
            _scrollView.Content.Size = new Size(Size.Width, y + 20);

            // The overlay keeps its current height and gets a fixed width of 320.
            _instructionsView.Size = new Size(320, _instructionsView.Size.Height);
        }

        public override void Arrange()
        {
            base.Arrange();

            var rect = RenderBounds;
            var center = rect.Center.ToVector2();

            _scrollView.Position = new Vector2(0, 50);

            // Each visible tile is centered in a slot as tall as its spacing, using integer
            // division. For example, with TilesTop 10 and spacings 200 then 150, the centers land
            // at 110 and 285.
            var y = LayoutMetrics.Current.TilesTop;
            for (var i = 0; i < _tileViews.Count; i++)
            {
                var tile = _tileViews[i];
                if (tile.Visible)
                {
                    int spacing;
                    if (tile.IsNarrow)
                    {
                        spacing = LayoutMetrics.Current.NarrowTilesSpacing;
                    }
                    else
                    {
                        spacing = LayoutMetrics.Current.TilesSpacing;
                    }

                    tile.Position = new Vector2(center.X, y + spacing / 2);
                    y += spacing;
                }
            }

            // The overlay sits a quarter of the way down in landscape and a third of the way down
            // in portrait, centered horizontally.
            if (LayoutMetrics.Current.IsLandscape)
            {
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 4);
            }
            else
            {
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 3);
            }

            ArrangeTopBar();
        }

        /// <summary>
        /// The back button follows window and safe-area bounds rather than scene layout, so it is
        /// also repositioned when the window size changes.
        /// </summary>
        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);
            ArrangeTopBar();
        }

        private void ArrangeTopBar()
        {
            var windowBounds = WindowBounds;
            var safeArea = SafeAreaBounds;
            // The horizontal margins add the safe-area insets, so the button stays clear of
            // notches. The left margin is the left inset plus 20.
            var margin = new Thickness(safeArea.Left - windowBounds.Left + 20, 2, windowBounds.Right - safeArea.Right + 15, 0);
            // For the 40-unit button, the center lands at the safe-area top plus 2 + 20 + 10 = 32.
            // With no left inset, the x position is the window's left edge plus 20 + 20 = 40.
            var buttonY = safeArea.Top + margin.Top + _backButton.Size.Height / 2 + 10f;
            _backButton.Position = new Vector2(windowBounds.Left + _backButton.Size.Width / 2 + margin.Left, buttonY);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            foreach (var sprite in _rewardSpriteBatch)
            {
                if (sprite.IsAnimating)
                {
                    // The threshold is 0.6 × int.MaxValue. If Next() yields values spread evenly
                    // up to int.MaxValue, each animating sprite emits a sparkle on about six
                    // frames in ten. The offsets use Next(-5, 6), which gives -5 to 5 when the
                    // upper bound is exclusive as in System.Random.
                    const double SparkleChance = 0.6;
                    if (_fastRandom.Next() <= SparkleChance * int.MaxValue)
                    {
                        _particleEmitter.EmitSparkle(sprite.Position + new Vector2(_fastRandom.Next(-5, 6), _fastRandom.Next(-5, 6)), Theme.GoldStarColor);
                    }
                }
                else
                {
                    _rewardSpriteBatch.Remove(sprite);
                }
            }
        }

        /// <summary>
        /// _pricesLoaded makes the fetch happen once per Load, and _pricesLoading stops calls that
        /// overlap while a request is pending. On an exception both stay false, so the next visit
        /// tries again.
        /// </summary>
        private async void TryLoadPrices()
        {
            if (_pricesLoaded)
            {
                return;
            }

            // Load iAP prices.
            if (!_pricesLoading)
            {
                _pricesLoading = true;
                try
                {
                    var products = await InAppPurchaseManager.Instance.GetProductsAsync();
                    foreach (var product in products)
                    {
                        StoreTileView tile;
                        // Products are matched to tiles by id. Products with no matching tile are
                        // ignored, and tiles with no matching product keep whatever Product they
                        // already had.
                        if (TryGetTileView(product.ProductId, out tile))
                        {
                            tile.Product = product;
                        }
                    }
                    _pricesLoaded = true;
                }
                catch (Exception)
                {
                    // Pass silently.
                }
                // This runs after success and after a swallowed exception alike, so a later call
                // can start a new fetch.
                _pricesLoading = false;
            }
        }

        private void UpdateTiles()
        {
            // Check if remove ads has already been purchased.
            var hideRemoveAds = Journey.Main.IsAdsRemovedPurchased;

            // The tile is visible exactly when ads have not been removed. Layout is invalidated
            // only when visibility actually changes, here and in the blocks below.
            if (_removeAdsTileView.Visible == hideRemoveAds)
            {
                _removeAdsTileView.Visible = !hideRemoveAds;
                InvalidateLayout();
            }

            // Only show starter bundle if the user hasn't purchased anything else.
            if (Settings.Instance.HasPurchased)
            {
                if (_starterBundleTileView.Visible)
                {
                    _starterBundleTileView.Visible = false;
                    InvalidateLayout();
                }
                if (!_relaxBundleTileView.Visible)
                {
                    _relaxBundleTileView.Visible = true;
                    InvalidateLayout();
                }
            }
            else
            {
                if (!_starterBundleTileView.Visible)
                {
                    _starterBundleTileView.Visible = true;
                    InvalidateLayout();
                }
                if (_relaxBundleTileView.Visible)
                {
                    _relaxBundleTileView.Visible = false;
                    InvalidateLayout();
                }
            }

            // Show large purchases?
            var show = Settings.Instance.EnableLargePurchases;
            // Every large-purchase tile follows the EnableLargePurchases setting together.
            foreach (var tile in _largePurchaseTileViews)
            {
                if (tile.Visible != show)
                {
                    tile.Visible = show;
                    InvalidateLayout();
                }
            }

            // Re-enables every tile, including any left disabled from an earlier tap.
            foreach (var tile in _tileViews)
            {
                tile.Enabled = true;
            }
        }

        private void BackButton_Pressed()
        {
            Close();
        }

        private void Close()
        {
            // Closing does nothing when there is no page to go back to.
            if (Navigation.CanNavigateBack)
            {
                Navigation.NavigateBack();
            }
        }

        internal void ApplyThemeMode()
        {
            _backButton.ForegroundColor = Theme.NormalTextColor;
            foreach (var tile in _tileViews)
            {
                tile.ApplyThemeMode();
            }
        }

        /// <summary>
        /// A visible overlay is hidden first, so the new text replaces it instead of stacking. The
        /// returned task completes when ShowAsync completes.
        /// </summary>
        private async Task ShowInstructionsAsync(string text, bool lightDismiss = false, string buttonText = null, bool? blurBackground = null)
        {
            if (_instructionsView.Visible)
            {
                _instructionsView.Hide();
            }
            await _instructionsView.ShowAsync(text, lightDismiss: lightDismiss, buttonText: buttonText, blurBackground: blurBackground);
        }

        /// <summary>
        /// Settings changes refresh both the colors and the tile visibility. The handler is added
        /// in Load and removed in Unload.
        /// </summary>
        private void Journey_SettingsChanged(object sender, EventArgs e)
        {
            ApplyThemeMode();
            UpdateTiles();
        }

        private RoundButton _backButton;
        private ScrollView _scrollView;
        private List<StoreTileView> _tileViews;
        /// <summary>
        /// These fields point to tiles that are also in _tileViews. They exist so UpdateTiles and
        /// the tap handler can reach specific tiles directly.
        /// </summary>
        private StoreTileView _removeAdsTileView;
        private StoreTileView _starterBundleTileView;
        private StoreTileView _relaxBundleTileView;
        private StoreTileView _invitationTileView;
        private StoreTileView _sendCoinsTileView;
        /// <summary>
        /// A subset of _tileViews whose visibility all follows the large-purchase setting.
        /// </summary>
        private List<StoreTileView> _largePurchaseTileViews;
        private InstructionsView _instructionsView;
        /// <summary>
        /// Both flags are read and written only in TryLoadPrices, apart from the reset of
        /// _pricesLoaded in Unload.
        /// </summary>
        private bool _pricesLoading;
        private bool _pricesLoaded;
        
        private FastRandom _fastRandom;
        private GameTimer _gameTimer;
        private SpriteBatchControl<RewardSprite> _rewardSpriteBatch;
        private CardParticleEmitter _particleEmitter;
    }

    /// <summary>
    /// One store tile. It draws its image scaled to fit, the product title, and the price once a
    /// Product is set, and it turns taps into a call to TappedAction through a tap gesture
    /// recognizer.
    /// </summary>
    public sealed class StoreTileView : Control, ITapGestureDelegate
    {
        public StoreTileView(StoreProductInfo productInfo)
        {
            if (productInfo == null)
            {
                throw new ArgumentNullException("productInfo");
            }
            _productInfo = productInfo;
            ProductId = productInfo.ProductId;
            ForegroundColor = Color.White;
            HitTestVisible = true;

            // The recognizer gets this tile as its delegate. The explicit ITapGestureDelegate
            // members below forward pointer capture and deliver taps.
            _tapRecognizer = new TapGestureRecognizer(this)
            {
                MinimumTapTime = TimeSpan.FromMilliseconds(250),
            };
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public string ProductId { get; }

        public InAppPurchaseProduct Product
        {
            get { return _product; }
            // A null value clears the price text, so Draw shows no price. A non-null value lays
            // out its Price string in the price font.
            set
            {
                // Clients can input null IF they are waiting for delegate callback.
                _product = value;
                if (value == null)
                {
                    _priceTextDrawInfo = null;
                }
                else
                {
                    _priceTextDrawInfo = new TextDrawInfo(Theme.PriceFont)
                    {
                        Text = value.Price
                    };
                }
            }
        }

        public TextureAsset Image { get; set; }

        public bool IsNarrow { get; set; }

        /// <summary>
        /// The label is created in Load, so setting this property before Load would find no label.
        /// </summary>
        public bool IsSale
        {
            get { return _isSale; }
            set
            {
                _isSale = value;
                _saleLabel.Visible = value;
            }
        }

        public Action TappedAction { get; set; }

        public override void Load()
        {
            base.Load();

            // The description is added as a child only when it is non-null. Measure and Arrange
            // still size and place the block either way.
            _titleDrawInfo = new TextDrawInfo(Theme.LargeFont)
            {
                Text = _productInfo.ProductName
            };

            _descriptionBlock = new TextBlock()
            {
                Font = Theme.NormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                LineBreakMode = LocalizableString.LineBreakMode,
            };
            var desc = _productInfo.ProductDescription;
            if (desc != null)
            {
                _descriptionBlock.Text = desc;
                AddChild(_descriptionBlock);
            }

            _saleLabel = new Label()
            {
                Font = Theme.XLargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Rotation = Angle.FromDegrees(25),
                Text = LocalizableString.Localize("SALE!"),
                Visible = false
            };
            AddChild(_saleLabel);
        }

        public override void Measure()
        {
            base.Measure();

            // The description is 40 units narrower than the tile, leaving 20 on each side. Its
            // height is 0.
            _descriptionBlock.Size = new Size(Size.Width - 40, 0);
            _saleLabel.Size = new Size(100);
        }

        public override void Arrange()
        {
            base.Arrange();

            _descriptionBlock.Position = new Vector2(Size.Width / 2, 75);
            // The sale label sits near the top-right corner: 57 units in from the right edge and
            // 52 down.
            _saleLabel.Position = new Vector2(Size.Width - 57, 52);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            var image = Image;
            if (image != null)
            {
                var renderRect = RenderBounds;
                // A single scale, the smaller of the width and height ratios, fits the image
                // inside the bounds without distorting it. For example, a 640×340 image in a
                // 320×340 rect gives a scale of 0.5, so it is drawn at 320×170.
                var scale = new Vector2(System.Math.Min(renderRect.Width / (float)image.Width, renderRect.Height / (float)image.Height));
                // Origin's X and Y act as fractions of the space left over around the scaled
                // image. That places the image within the bounds the same way the control's own
                // Origin places the control.
                var drawPos = new Vector2(renderRect.X + Origin.X * (renderRect.Width - scale.X * image.Width),
                    renderRect.Y + Origin.Y * (renderRect.Height - scale.Y * image.Height));
                context.DrawTexture(image, drawPos, ForegroundColor * Opacity, Angle.Zero, Origin.TopLeft, scale);

                if (_titleDrawInfo != null)
                {
                    Rectangle titleRect;
                    // Narrow tiles put the title lower and with a wider inset than wide tiles.
                    if (IsNarrow)
                    {
                        titleRect = new Rectangle(65, 26, renderRect.Width - 130, 26);
                    }
                    else
                    {
                        titleRect = new Rectangle(20, 8, renderRect.Width - 40, 30);
                    }
                    context.DrawText(_titleDrawInfo, titleRect, Theme.NormalTextColor, Origin.Center);
                }
                if (_priceTextDrawInfo != null)
                {
                    Rectangle priceRect;
                    // The price box is 110×35 at x = 202. It sits 65 units above the bottom on
                    // narrow tiles and 52 units above on wide ones.
                    if (IsNarrow)
                    {
                        priceRect = new Rectangle(202, renderRect.Height - 65, 110, 35);
                    }
                    else
                    {
                        priceRect = new Rectangle(202, renderRect.Height - 52, 110, 35);
                    }
                    context.DrawText(_priceTextDrawInfo, priceRect, Theme.NormalTextColor, Origin.Center);
                }
            }
        }

        public void ApplyThemeMode()
        {
            _descriptionBlock.ForegroundColor = Theme.AccentColor2;
            _saleLabel.ForegroundColor = Theme.NormalTextColor;
        }

        #region Input

        /// <summary>
        /// All pointer input goes to the recognizer, and its return value says whether the event
        /// was handled.
        /// </summary>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.CapturePointer(int pointerId)
        {
            CapturePointer(pointerId);
        }

        void ITapGestureDelegate.ReleasePointer(int pointerId)
        {
            ReleasePointer(pointerId);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
        }

        void ITapGestureDelegate.OnEndGesture()
        {
        }

        /// <summary>
        /// OnTapped calls TappedAction only when one has been set.
        /// </summary>
        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            if (TappedAction != null)
            {
                TappedAction();
            }
        }

        #endregion

        private TapGestureRecognizer _tapRecognizer;
        private InAppPurchaseProduct _product;
        private TextDrawInfo _priceTextDrawInfo;
        private TextDrawInfo _titleDrawInfo;
        private StoreProductInfo _productInfo;
        private TextBlock _descriptionBlock;
        private Label _saleLabel;
        private bool _isSale;
    }

    /// <summary>
    /// A horizontal progress bar with a "current/max" label and an optional image at its right end.
    /// Any change to MaxValue or CurrentValue updates the fill fraction and the label text.
    /// </summary>
    public sealed class ProgressView : Control
    {
        public ProgressView()
        {
            _minValue = 0;
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            base.Load();

            _textDrawInfo = new TextDrawInfo(Theme.NormalFont);
        }

        /// <summary>
        /// The setter calls UpdatePercentComplete, which writes to the draw info created in Load,
        /// so this value must not be set before Load.
        /// </summary>
        public int MaxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                UpdatePercentComplete();
            }
        }

        public int CurrentValue
        {
            get { return _currentValue; }
            set
            {
                _currentValue = value;
                UpdatePercentComplete();
            }
        }

        public TextureAsset Image { get; set; }

        /// <summary>
        /// The fill is current divided by the range, clamped to the 0 to 1 range. For example, max
        /// 10 and current 4 give 0.4 and the text "4/10", while current 15 gives a full bar with
        /// "15/10". A range of zero gives an empty bar instead of a division by zero.
        /// </summary>
        private void UpdatePercentComplete()
        {
            var range = _maxValue - _minValue;
            if (range == 0)
            {
                _percentComplete = 0;
            }
            else
            {
                _percentComplete = MathHelper.Clamp((float)_currentValue / range, 0f, 1f);
            }

            _textDrawInfo.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}/{1}", _currentValue, _maxValue);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            var renderRect = RenderBounds;
            // The bar is the bottom 8 units of the bounds. The fill width is truncated to whole
            // units, so 0.4 of a 101-unit bar is 40.
            var barRect = new Rectangle(renderRect.X, renderRect.Bottom - 8, renderRect.Width, 8);
            var fillRect = new Rectangle(barRect.X, barRect.Y, (int)(barRect.Width * _percentComplete), barRect.Height);
            context.DrawTexture(Theme.ProgressOutlineTexture, barRect, Theme.AccentColor);
            context.DrawTexture(Theme.ProgressFillTexture, fillRect, Theme.NormalTextColor);
            context.DrawText(_textDrawInfo, renderRect, Theme.NormalTextColor, Origin.Center);

            if (Image != null)
            {
                // The image is as wide as the control is tall and 1.5 times as high. For example,
                // a height of 40 gives a 40×60 image, aligned to the right edge and raised 4 units
                // above the bottom.
                var size = new Size(renderRect.Height, renderRect.Height * 3 / 2);
                var imageRect = new Rectangle(renderRect.Right - size.Width, renderRect.Bottom - size.Height - 4, size.Width, size.Height);
                context.DrawTexture(Image, imageRect, Color.White, Origin.Center);
            }
        }

        private int _minValue;
        private int _maxValue;
        private int _currentValue;
        private float _percentComplete;
        private TextDrawInfo _textDrawInfo;
    }
}
