/*
 * A full-screen message that offers playing with ads or buying the ad-removal product. CanShow
 * must be awaited first: it finds that product in the store's list, and without it ShowAsync
 * returns false at once. On show, the text scrolls up in two chained animations, and both buttons
 * stay disabled until the scroll finishes or a press in the scroll area stops it. The task from
 * ShowAsync completes through Hide: false when the free option is chosen, and true after any
 * purchase attempt.
 */
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Store;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
    public sealed class RemoveAdsView : Control
    {
        private ScrollView _scrollView;
        private StackLayout _layout;
        private TextButton _continueButton;
        private TextButton _purchaseButton;

        private TaskCompletionSource<bool> _tcs;

        /// <summary>
        /// Distance in pixels of the quick first scroll step that brings the top of the text into
        /// view.
        /// </summary>
        private const int PeekHeight = 100;
        private InAppPurchaseProduct _removeAdsProduct;
        private FloatAnimation _scrollAnimation;
        private GameTimer _gameTimer;

        public RemoveAdsView()
        {
            HitTestVisible = true;
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            base.Load();

            _scrollView = new ScrollView
            {
                Origin = Origin.TopCenter,
                SmallIncrement = Theme.SmallScrollIncrement,
                ShowTouchScrollbars = false,
                HitTestVisible = true
            };
            AddChild(_scrollView);

            _layout = new StackLayout(this)
            {
                Origin = Origin.TopCenter,
                HitTestVisible = false
            };
            // The layout sits inside the scroll content, which Measure makes one viewport taller
            // than the layout.
            _scrollView.Content.AddChild(_layout);

            AddParagraph("Hi, I'm Sam!".Localize());
            AddParagraph("And I'm super excited you're playing my game!".Localize());
            AddParagraph("It's important that my games are accessible to everyone, so you have the option to play completely free thanks to my advertising sponsors.".Localize());
            AddParagraph("Or if you prefer, you can purchase the premium game and play completely uninterrupted.".Localize());
            AddParagraph("Either way, thank you for supporting indie developers like me who are passionate about bringing unique and innovative gaming experiences to discerning players like you.".Localize());
            AddParagraph("-Sam Rivers, Brightleaf Studio");

            _continueButton = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = "PLAY FREE".Localize(),
                Caption = "WATCH AN AD BETWEEN GAMES".Localize(),
                TappedAction = () => Hide(false)
            };
            AddChild(_continueButton);

            _purchaseButton = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = "PURCHASE PREMIUM".Localize(),
                TappedAction = Purchase
            };
            AddChild(_purchaseButton);

            _gameTimer = new GameTimer();
            _scrollAnimation = new FloatAnimation();
        }

        /// <summary>
        /// Each paragraph is a text block stacked under the previous one with a top margin of
        /// padding pixels, 10 by default.
        /// </summary>
        private void AddParagraph(string heading, int padding = 10)
        {
            var textBlock1 = new TextBlock
            {
                Size = new Size(-1, 20),
                Origin = Origin.TopCenter,
                Font = Theme.NormalFont,
                TextOrigin = Origin.TopLeft,
                Text = heading,
                LineBreakMode = LocalizableString.LineBreakMode
            };
            _layout.AddChild(textBlock1, new Thickness(0, padding, 0, 0));
        }

        public override void Measure()
        {
            base.Measure();

            // The 240 pixels left below the scroll view hold the two buttons.
            _scrollView.Size = new Size(Size.Width, Size.Height - 240);
            _layout.Size = new Size(300, 560);
            // Content height is the layout height plus one viewport; for a 640-high view the
            // viewport is 400, so the content is 560 + 400 = 960.
            _scrollView.Content.Size = new Size(_layout.Size.Width, _layout.Size.Height + _scrollView.Size.Height);

            _continueButton.Size = new Size(280, 70);
            _purchaseButton.Size = new Size(280, 70);
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center;

            _scrollView.Position = new Vector2(center.X, 20);
            // The layout starts one viewport down, so at first the viewport is empty and the text
            // enters from below as the content scrolls up.
            _layout.Position = new Vector2(center.X, _scrollView.Size.Height);

            // With TopCenter origins, the buttons' top edges sit 200 and 120 above the bottom;
            // each is 70 high, which leaves a 10-pixel gap between them.
            _continueButton.Position = new Vector2(center.X, Size.Height - 120 - 80);
            _purchaseButton.Position = new Vector2(center.X, Size.Height - 120);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            // While the animation runs, it sets the content's Y offset directly each frame and
            // keeps X unchanged.
            if (_scrollAnimation.IsRunning)
            {
                _scrollAnimation.Update(gameTime);
                _scrollView.Content.Position = 
                    new Vector2(_scrollView.Content.Position.X, _scrollAnimation.Value);
            }
        }

        public async Task<bool> CanShow()
        {
            // The product is cached for ShowAsync and Purchase; it is null when the product was
            // not found or the lookup threw.
            _removeAdsProduct = await GetRemoveAdsProduct();

            return _removeAdsProduct != null;
        }

        public Task<bool> ShowAsync()
        {
            if (_removeAdsProduct == null)
                return Task.FromResult(false);

            _purchaseButton.Caption = LocalizableString.Formattable($"PLAY UNINTERRUPTED FOR {_removeAdsProduct.Price}");
            
            // The buttons stay disabled until the scroll ends or a press in the scroll area stops
            // it.
            EnableButtons(false);
            // The scroll position is reset because the first animation starts from an offset of 0.
            _scrollView.Reset();
            ApplyTheme();

            Visible = true;

            // Negative when the content is taller than the viewport; with a 400 viewport and 960
            // content it is -560, which ends with the layout's bottom edge at the bottom of the
            // viewport.
            var scrollLength = _scrollView.Size.Height - _scrollView.Content.Size.Height;

            // A short move to -PeekHeight runs first; its completion starts a slower move to
            // scrollLength, and that move's completion enables the buttons.
            _scrollAnimation.Start(0f, -PeekHeight, TimeSpan.Zero, TimeSpan.FromSeconds(0.25),
            () =>
            {
                _scrollAnimation.Start(-PeekHeight, scrollLength, TimeSpan.FromSeconds(2.0), TimeSpan.FromSeconds(20.0),
                () =>
                {
                    EnableButtons(true);
                });
            });

            // The task stays pending until Hide completes it with the user's choice.
            _tcs = new TaskCompletionSource<bool>();
            return _tcs.Task;
        }

        public void Hide(bool result)
        {
            Visible = false;

            // The field is cleared before completing, so a repeated Hide does not call SetResult
            // again on a task that is already completed.
            var tcs = _tcs;
            _tcs = null;
            tcs?.SetResult(result);
        }

        private void EnableButtons(bool enable)
        {
            _continueButton.Enabled = enable;
            _purchaseButton.Enabled = enable;
        }

        /// <summary>
        /// Scans the store's products for the one whose id matches the remove-ads entry; any
        /// exception is logged and gives null, which makes CanShow return false.
        /// </summary>
        private async Task<InAppPurchaseProduct> GetRemoveAdsProduct()
        {
            InAppPurchaseProduct product = null;
            try
            {
                var results = await InAppPurchaseManager.Instance.GetProductsAsync();
                foreach (var p in results)
                {
                    if (p.ProductId == StoreProductInfo.RemoveAds.ProductId)
                    {
                        product = p;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.Write(2556676260u, e);
            }
            return product;
        }

        private async void Purchase()
        {
            try
            {
                await InAppPurchaseManager.Instance.PurchaseProductAsync(_removeAdsProduct);
            }
            catch (Exception e)
            {
                Trace.Write(148721006u, e);
            }
            // Hide(true) runs after every purchase attempt, including one that threw.
            Hide(true);
        }

        private void ApplyTheme()
        {
            // Colors are reapplied on each show, so the current theme is used.
            BackgroundColor = Theme.ControlBackgroundColor;
            _continueButton.ForegroundColor = Theme.NormalTextColor;
            _continueButton.BorderWidth = 1f;
            _purchaseButton.ForegroundColor = Theme.NormalTextColor;
            _purchaseButton.BorderWidth = 1f;

            // Only the text blocks in the layout are recolored.
            foreach (var control in _layout.Children)
            {
                if (control is TextBlock textBlock)
                    textBlock.ForegroundColor = Theme.NormalTextColor;
            }
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            var handled = base.HandlePointerEvent(e);
            // While the scroll is still running, a press inside the scroll view that no child
            // handled stops it and enables the buttons at once, leaving the text where it stopped;
            // presses outside the scroll view stay unhandled.
            if (!handled && e.State == PointerEventState.Began && _scrollAnimation.IsRunning)
            {
                var touchPoint = e.GetPosition(this);
                if (_scrollView.Bounds.Contains(touchPoint))
                {
                    _scrollAnimation.Stop();
                    EnableButtons(true);
                    handled = true;
                }
            }
            return handled;
        }
    }
}
