/*
 * Draws the page dots and previous/next arrows under a FlipView and turns taps on them into
 * PageSelected events; a tap does not change its own selection, since FlipView sets
 * SelectedPageIndex when it handles the event. Measure computes the dot pitch, the first dot's
 * centre and the arrow rectangles; Invalidate restarts the arrow fades and works out which window
 * of pages the dots show; Update advances the fade and dot-scale animations; and Draw renders from
 * those values. With more pages than MaxVisiblePages the window scrolls to keep the selection away
 * from its edges, and the outer two dots on each side shrink to hint at hidden pages.
 */
using System;
using System.Collections.Generic;

namespace NorreTo.Game.Controls
{
    public sealed class FlipViewIndicator : Control
    {
        /// <summary>
        /// Default and minimum size of the dot window; MaxVisiblePages rejects smaller values.
        /// </summary>
        const int DefaultVisiblePages = 7;
        //--------------------------------------------
        private int _pageCount;
        private int _maxVisiblePages = DefaultVisiblePages;
        private int _selectedPageIndex;
        private TextureAsset _pageTexture;
        private TextureAsset _previousPageTexture;
        private TextureAsset _nextPageTexture;
        private TextureAsset _unselectedPageTexture;
        /// <summary>
        /// Arrow areas beside the dot strip, set by Measure and used as draw targets for the arrow
        /// textures.
        /// </summary>
        private Microsoft.Xna.Framework.Rectangle _previousPageRectangle;
        private Microsoft.Xna.Framework.Rectangle _nextPageRectangle;
        /// <summary>
        /// Fade the arrows between DisabledOpacity and full opacity; Update copies their values
        /// into the two opacity fields that Draw uses.
        /// </summary>
        private FloatAnimation _previousPageAnimation;
        private FloatAnimation _nextPageAnimation;
        /// <summary>
        /// Whether each arrow currently has a page to go to; Invalidate starts a fade only when one
        /// of these flips.
        /// </summary>
        private bool _previousPageEnabled;
        private bool _nextPageEnabled;

        private float _previousPageOpacity = DisabledOpacity;
        private float _nextPageOpacity = DisabledOpacity;
        private const float DisabledOpacity = 0.5f;
        private static readonly TimeSpan FadeInOutTimeSpan = TimeSpan.FromMilliseconds(250);

        // current set of items
        private int _firstPageIndex = 0;
        /// <summary>
        /// Dot slots in use, min(PageCount, MaxVisiblePages) from Measure; 0 until Measure runs.
        /// </summary>
        private int _visibleItemCount;
        /// <summary>
        /// Centre of the first dot; each later dot sits _itemSpacing further right.
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 _firstItemPosition;
        private Microsoft.Xna.Framework.Vector2 _itemSize;
        /// <summary>
        /// Uniform scale fitting PageTexture into _itemSize, multiplied per slot by that slot's
        /// scale animation when drawing.
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 _itemScale;
        /// <summary>
        /// Distance between dot centres, the full pitch from Measure rather than the ItemSpacing
        /// gap.
        /// </summary>
        private int _itemSpacing;

        /// <summary>
        /// One scale animation per slot, not per page; Invalidate animates the outer two on each
        /// side and Draw reads every slot's value.
        /// </summary>
        private List<FloatAnimation> _itemScaleAnimations;
        private static readonly TimeSpan ScaleAnimationDuration = TimeSpan.FromMilliseconds(250);

        /// <summary>
        /// Carries the page index the user asked for; FlipView animates to it and updates
        /// SelectedPageIndex.
        /// </summary>
        public event EventHandler<int> PageSelected;
        //-------------------------------------------------------
        public FlipViewIndicator()
        {
            HitTestVisible = true;
            this._previousPageAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
            this._nextPageAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
            this._itemScaleAnimations = new List<FloatAnimation>();
            AddItemAnimations();
        }
        //-------------------------------------------------------
        public TextureAsset PageTexture
        {
            get
            {
                return _pageTexture;
            }
            set
            {
                _pageTexture = value;
                Invalidate();
            }
        }
        public TextureAsset UnselectedPageTexture
        {
            get { return _unselectedPageTexture; }
            set
            {
                _unselectedPageTexture = value;
                Invalidate();
            }
        }
        public TextureAsset PreviousPageTexture
        {
            get
            {
                return _previousPageTexture;
            }
            set
            {
                _previousPageTexture = value;
                Invalidate();
            }
        }

        public TextureAsset NextPageTexture
        {
            get
            {
                return _nextPageTexture;
            }
            set
            {
                _nextPageTexture = value;
                Invalidate();
            }
        }
        //-------------------------------------------------------
        public int MaxVisiblePages
        {
            get
            {
                return _maxVisiblePages;
            }
            set
            {
                if (value < DefaultVisiblePages)
                    // Minimum: first, last, first+1, and last-1 will be scaled down.
                    throw new ArgumentOutOfRangeException("value");

                if (value != _maxVisiblePages)
                {
                    _maxVisiblePages = value;
                    // New slots get animations and existing ones are kept, since AddItemAnimations
                    // only appends; the list therefore has at least MaxVisiblePages entries for
                    // Invalidate's edge indices.
                    AddItemAnimations();
                }
            }
        }

        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                // Changing the count or the selection re-evaluates the arrow fades and the dot
                // window through Invalidate.
                Invalidate();
            }
        }
        public int SelectedPageIndex
        {
            get { return _selectedPageIndex; }
            set
            {
                _selectedPageIndex = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Extra gap in pixels between dots, added to the pitch in Measure; setting it does not
        /// itself trigger a new layout.
        /// </summary>
        public int ItemSpacing { get; set; }
        //-------------------------------------------------------
        void AddItemAnimations()
        {
            while (_itemScaleAnimations.Count < _maxVisiblePages)
            {
                FloatAnimation animation = new FloatAnimation(null)
                {
                    EasingFunction = new CubicEase(EasingMode.EaseOut),
                };
                // Each new slot starts growing from 0 to 1, so its dot scales in when it first
                // appears.
                animation.Start(0, 1, TimeSpan.Zero, ScaleAnimationDuration, null);
                _itemScaleAnimations.Add(animation);
            }
        }
        public override void Invalidate()
        {
            base.Invalidate();
            // The previous arrow fades to full when there is an earlier page and back to
            // DisabledOpacity on the first page; each fade starts from the current opacity so an
            // interrupted fade continues without a jump.
            if (_selectedPageIndex > 0)
            {
                if (!_previousPageEnabled)
                {
                    _previousPageEnabled = true;
                    _previousPageAnimation.EasingFunction.EasingMode = EasingMode.EaseOut;
                    _previousPageAnimation.Start(_previousPageOpacity, 1, TimeSpan.Zero, FadeInOutTimeSpan);
                }
            }
            else
            {
                if (_previousPageEnabled)
                {
                    _previousPageEnabled = false;
                    _previousPageAnimation.EasingFunction.EasingMode = EasingMode.EaseOut;
                    _previousPageAnimation.Start(_previousPageOpacity, DisabledOpacity, TimeSpan.Zero, FadeInOutTimeSpan);
                }
            }
            // The next arrow does the same against the last page; with PageCount 0 or 1 it stays
            // disabled.
            if (_selectedPageIndex < PageCount - 1)
            {
                if (!_nextPageEnabled)
                {
                    _nextPageEnabled = true;
                    _nextPageAnimation.EasingFunction.EasingMode = EasingMode.EaseOut;
                    _nextPageAnimation.Start(_nextPageOpacity, 1, TimeSpan.Zero, FadeInOutTimeSpan);
                }
            }
            else
            {
                if (_nextPageEnabled)
                {
                    _nextPageEnabled = false;
                    _nextPageAnimation.EasingFunction.EasingMode = EasingMode.EaseOut;
                    _nextPageAnimation.Start(_nextPageOpacity, DisabledOpacity, TimeSpan.Zero, FadeInOutTimeSpan);
                }
            }
            //------------------------------------------------------
            // adjust first and last item scale factor.
            if (_pageCount <= MaxVisiblePages ||
                _visibleItemCount < MaxVisiblePages)
            {
                // All pages fit, or Measure has not yet filled the slots, so the window starts at
                // page 0.
                _firstPageIndex = 0;
            }
            else if (_selectedPageIndex < _firstPageIndex + 2)
            {
                // The selection reached the first two slots: shift the window so it sits in slot
                // 2, but not before page 0.
                _firstPageIndex = Math.Max(0, _selectedPageIndex - 2);
            }
            else if (_selectedPageIndex >= _firstPageIndex + _visibleItemCount - 2)
            {
                // The selection reached the last two slots: shift so it sits third from the end
                // with two slots after it, but not past the last page. Example: 20 pages, 7 slots,
                // window at 0 and selection 5 give min(13, 1) = 1, so the window starts at page 1
                // with the selection in slot 4.
                _firstPageIndex = Math.Min(_pageCount - _visibleItemCount, _selectedPageIndex - _visibleItemCount + 1 + 2);
            }
            // Edge shrink for pages hidden before the window: two or more hidden give slots 0 and
            // 1 scales of 0.25 and 0.5, one hidden gives 0.5 and 1, none gives full size. Each
            // call restarts these from the current value, so an unchanged target causes no jump.
            if (_firstPageIndex >= 2)
            {
                _itemScaleAnimations[0].Start(_itemScaleAnimations[0].Value, 0.25f, TimeSpan.Zero, ScaleAnimationDuration);
                _itemScaleAnimations[1].Start(_itemScaleAnimations[1].Value, 0.50f, TimeSpan.Zero, ScaleAnimationDuration);
            }
            else if (_firstPageIndex >= 1)
            {
                _itemScaleAnimations[0].Start(_itemScaleAnimations[0].Value, 0.50f, TimeSpan.Zero, ScaleAnimationDuration);
                _itemScaleAnimations[1].Start(_itemScaleAnimations[1].Value, 1.00f, TimeSpan.Zero, ScaleAnimationDuration);
            }
            else
            {
                _itemScaleAnimations[0].Start(_itemScaleAnimations[0].Value, 1.00f, TimeSpan.Zero, ScaleAnimationDuration);
                _itemScaleAnimations[1].Start(_itemScaleAnimations[1].Value, 1.00f, TimeSpan.Zero, ScaleAnimationDuration);
            }
            // The same shrink for pages hidden after the window, applied to the last two of
            // MaxVisiblePages slots.
            if ((_firstPageIndex + _visibleItemCount) <= (_pageCount - 2))
            {
                _itemScaleAnimations[MaxVisiblePages - 1].Start(_itemScaleAnimations[MaxVisiblePages - 1].Value, 0.25f, TimeSpan.Zero, ScaleAnimationDuration);
                _itemScaleAnimations[MaxVisiblePages - 2].Start(_itemScaleAnimations[MaxVisiblePages - 2].Value, 0.50f, TimeSpan.Zero, ScaleAnimationDuration);
            }
            else if ((_firstPageIndex + _visibleItemCount) <= (_pageCount - 1))
            {
                _itemScaleAnimations[MaxVisiblePages - 1].Start(_itemScaleAnimations[MaxVisiblePages - 1].Value, 0.50f, TimeSpan.Zero, ScaleAnimationDuration);
                _itemScaleAnimations[MaxVisiblePages - 2].Start(_itemScaleAnimations[MaxVisiblePages - 2].Value, 1.00f, TimeSpan.Zero, ScaleAnimationDuration);
            }
            else
            {
                _itemScaleAnimations[MaxVisiblePages - 1].Start(_itemScaleAnimations[MaxVisiblePages - 1].Value, 1.00f, TimeSpan.Zero, ScaleAnimationDuration);
                _itemScaleAnimations[MaxVisiblePages - 2].Start(_itemScaleAnimations[MaxVisiblePages - 2].Value, 1.00f, TimeSpan.Zero, ScaleAnimationDuration);
            }
        }
        public override void Measure()
        {
            base.Measure();
            Thickness margin = new Thickness(5, 5);
            // Fallback sizes when there is no PageTexture: _itemSize becomes 60 wide by 20 tall
            // and the pitch 80 plus ItemSpacing.
            int itemWidth = 20;
            int itemHeight = 60;
            int itemOffset = 20;
            if (_pageTexture != null)
            {
                // Adjust item height to fit in our height, regardless of the actual texture size.
                itemOffset = (int)((this.Size.Height - margin.Vertical) * 0.5f);
                itemHeight = itemOffset;
                itemWidth = itemOffset;
            }
            int itemY = (int)(Size.Height - margin.Vertical);
            // Pitch is height plus width plus ItemSpacing; with the 25-pixel dots of a
            // 60-pixel-high strip the centres are 50 plus ItemSpacing apart.
            int itemPitch = itemHeight + itemWidth + ItemSpacing;
            int itemCount = Math.Min(_pageCount, MaxVisiblePages);
            int itemsWidth = itemCount * itemPitch;
            // Centre of the first dot, chosen so the strip is centred: width 800 with 7 dots at
            // pitch 50 gives a strip of 350 from 225 to 575 and a first centre at 250.
            int firstItemX = (Size.Width - itemsWidth + itemPitch) / 2;
            int firstItemY = Size.Height / 2;  // align to the mid position
            // The arrow areas fill the space between the outer margins and the strip on each side,
            // 5 to 220 and 580 to 795 in that example, with the inner height.
            _previousPageRectangle = new Microsoft.Xna.Framework.Rectangle((int)margin.Left, (int)margin.Top,
                (Size.Width - itemsWidth) / 2 - (int)margin.Horizontal, itemY);
            _nextPageRectangle = new Microsoft.Xna.Framework.Rectangle((Size.Width + itemsWidth) / 2 + (int)margin.Left, (int)margin.Top,
                Size.Width - ((Size.Width + itemsWidth) / 2 + (int)margin.Left) - (int)margin.Right, itemY);
            _visibleItemCount = itemCount;
            _firstItemPosition = new Microsoft.Xna.Framework.Vector2(firstItemX, firstItemY);
            _itemSize = new Microsoft.Xna.Framework.Vector2(itemHeight, itemOffset);

            _itemSpacing = itemPitch;
            if (_pageTexture != null)
                _itemScale = new Microsoft.Xna.Framework.Vector2(Math.Min(_itemSize.X / _pageTexture.Width, _itemSize.Y / _pageTexture.Height));
            else
                _itemScale = Microsoft.Xna.Framework.Vector2.One;
        }
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Update(gameTime);

            // Animation
            if (_previousPageAnimation.IsRunning)
            {
                this._previousPageAnimation.Update(gameTime);
                this._previousPageOpacity = this._previousPageAnimation.Value;

            }
            if (_nextPageAnimation.IsRunning)
            {
                this._nextPageAnimation.Update(gameTime);
                this._nextPageOpacity = this._nextPageAnimation.Value;

            }
            // Scale animations are only advanced here; Draw reads their values directly.
            foreach (var animation in _itemScaleAnimations)
            {
                if (animation.IsRunning)
                {
                    animation.Update(gameTime);
                }
            }
        }
        public override void Draw(DrawContext context, Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Draw(context, gameTime);
            int visibleItemCount = this._visibleItemCount;
            if (visibleItemCount > 1)
            {   // If the flip view has only 1 item, the indicator doesn't need to be shown.
                var pageTexture = this._pageTexture;
                var unselectedPageTexture = this._unselectedPageTexture;
                for (int i = 0; i < visibleItemCount; i++)
                {
                    int pageIndex = i + this._firstPageIndex;
                    // Each slot draws page _firstPageIndex + i, sized by the fitted scale times
                    // that slot's edge animation.
                    Microsoft.Xna.Framework.Vector2 itemScale = this._itemScale * this._itemScaleAnimations[i].Value;
                    if (pageTexture != null)
                    {
                        Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2(_firstItemPosition.X + i * _itemSpacing, _firstItemPosition.Y);
                        // Unselected pages use UnselectedPageTexture when it is set and otherwise
                        // the page texture at DisabledOpacity; the selected page gets full
                        // ForegroundColor.
                        if (unselectedPageTexture != null && pageIndex != this.SelectedPageIndex)
                        {
                            context.DrawTexture(unselectedPageTexture, position, ForegroundColor,
                                Angle.Zero, NorreTo.Game.Origin.Center, itemScale);
                        }
                        else
                        {
                            context.DrawTexture(pageTexture, position,
                                pageIndex == this.SelectedPageIndex ? ForegroundColor : ForegroundColor * DisabledOpacity,
                                Angle.Zero, NorreTo.Game.Origin.Center, itemScale);
                        }

                    }
                    else
                    {
                        // Without a texture each page is a rectangle centred on its slot; only its
                        // height follows the scale.
                        Microsoft.Xna.Framework.Rectangle frame = new Microsoft.Xna.Framework.Rectangle(
                            (int)(_firstItemPosition.X + i * this._itemSpacing - this._itemSize.X / 2),
                            (int)(_firstItemPosition.Y - _itemSize.Y * itemScale.Y / 2),
                            (int)this._itemSize.X, (int)(_itemSize.Y * itemScale.Y));
                        context.DrawRectangle(frame, pageIndex == this.SelectedPageIndex ?
                            ForegroundColor : ForegroundColor * DisabledOpacity);
                    }
                }
            }

            // The arrows are drawn even when the dots are hidden, faded by their animated opacity.
            var nextPageButton = this._nextPageTexture;
            if (nextPageButton != null)
            {
                context.DrawTexture(nextPageButton, this._nextPageRectangle, ForegroundColor * this._nextPageOpacity, NorreTo.Game.Origin.MiddleLeft);
            }
            var previousPageButton = this._previousPageTexture;
            if (previousPageButton != null)
            {
                context.DrawTexture(previousPageButton, this._previousPageRectangle, ForegroundColor * this._previousPageOpacity, NorreTo.Game.Origin.MiddleRight);
            }
        }
        public override bool HandlePointerPressed(PointerEventArgs e)
        {
            if (!Enabled)
            {
                return false;
            }

            // Capturing makes the release come back here even if the pointer moved off, so press
            // and release pair up.
            CapturePointer(e.PointerId);
            return true;
        }
        public override bool HandlePointerReleased(PointerEventArgs e)
        {
            ReleasePointer(e.PointerId);
            if (!Enabled)
            {
                return false;
            }

            // Only a release still over the indicator counts as a tap; capture has already been
            // released either way.
            if (HitTest(e))
            {
                OnTapped(e);
            }
            return true;
        }
        void OnTapped(PointerEventArgs e)
        {
            int itemCount = _visibleItemCount;
            if (itemCount == 0) return;
            // The strip runs from half a pitch left of the first centre for count pitches;
            // example: 225 to 575 with first centre 250 and pitch 50.
            float startX = _firstItemPosition.X - _itemSpacing / 2;
            float endX = (startX + _visibleItemCount * _itemSpacing);
            var hitPosition = e.GetPosition(this);
            // Taps left of the strip act as the previous arrow and taps right of it as the next
            // arrow, each only if such a page exists.
            if (hitPosition.X <= startX)
            {
                // previous button
                if (SelectedPageIndex > 0)
                {
                    PageSelected?.Invoke(this, SelectedPageIndex - 1);
                }
            }
            else if (hitPosition.X >= endX)
            {
                // next button
                if (SelectedPageIndex < PageCount - 1)
                {
                    PageSelected?.Invoke(this, SelectedPageIndex + 1);
                }
            }
            else
            {
                // Inside the strip the slot is the distance over the pitch, clamped to the slots
                // in use; example: a tap at 330 is 105 past 225, slot 2, so page _firstPageIndex +
                // 2.
                float indicatorWidth = (endX - startX) / itemCount;
                int itemIndex = Microsoft.Xna.Framework.MathHelper.Clamp((int)((hitPosition.X - startX) / indicatorWidth), 0, itemCount - 1);
                PageSelected?.Invoke(this, itemIndex + _firstPageIndex);
            }
        }

    }
}
