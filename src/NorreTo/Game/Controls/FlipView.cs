/*
 * Swipeable horizontal pager: pages sit side by side on an inner panel, and a pixel scroll offset
 * decides which part of that panel is visible, while a FlipViewIndicator along the bottom shows
 * the current page and lets the user pick one. Load must run before pages are added, because it
 * creates the panel and indicator that AddChild, Measure and the page properties use. Drags,
 * horizontal scroll-wheel gestures, indicator taps and ScrollToPage each request an eased
 * animation toward a page's snap point and then call OnNavigatedToPage, which moves the indicator
 * selection and notifies the pages and listeners. Update advances that animation, clamps the
 * offset to the bounce range and moves the panel.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    public sealed class FlipView : Control
    {
        /// <summary>
        /// How far, in pixels, the scroll offset may go past either end; Measure turns it into the
        /// bounce limits that Update clamps to.
        /// </summary>
        const float bounceheight = 200;
        //-------------------------------------------------------
        private bool _isFirstNavigation;
        //-------------------------------------------------------
        private FlipViewPanel _panel;
        private FlipViewIndicator _indicator;
        private TextureAsset _indicatorTexture;
        private TextureAsset _previousPageTexture;
        private TextureAsset _nextPageTexture;
        private TextureAsset _unselectedIndicatorTexture;
        /// <summary>
        /// Height in pixels of the indicator strip, which sits at the bottom and is subtracted from
        /// each page's height by the panel's Measure.
        /// </summary>
        private int _indicatorHeight = 60;
        /// <summary>
        /// Pixels the finger must move past the last fence point before a drag starts or its flip
        /// direction changes.
        /// </summary>
        private float _touchSlop = 30;
        private bool _showIndicator = true;

        /// <summary>
        /// Horizontal offset in pixels into the panel; 0 shows the first page, and Update places
        /// the panel at -_scrollPosition.
        /// </summary>
        private float _scrollPosition;
        /// <summary>
        /// Normal scroll range set by Measure; the maximum equals the last page's snap point, the
        /// panel width minus the view width.
        /// </summary>
        private float _scrollMinValue;
        private float _scrollMaxValue;
        /// <summary>
        /// Outer limits, bounceheight beyond the normal range, that Update clamps the offset to
        /// while it rubber-bands or animates past an end.
        /// </summary>
        private float _bounceMinValue;
        private float _bounceMaxValue;
        /// <summary>
        /// Pointer position and scroll offset when the gesture began; a drag sets the offset
        /// relative to these.
        /// </summary>
        private Vector2 _dragTouchOrigin;
        private float _dragScrollOrigin;
        private bool _isDragging;
        /// <summary>
        /// Direction of the last fenced finger move: 1 for rightward (toward earlier pages), -1 for
        /// leftward (toward later pages), 0 while undecided; it decides which snap point a release
        /// or wheel gesture picks.
        /// </summary>
        private int _flipDirection;
        /// <summary>
        /// Finger offset at which _flipDirection was last set, so each further move of more than
        /// _touchSlop either way can reverse it.
        /// </summary>
        private float _fencePosition;
        private FloatAnimation _scrollAnimation;

        /// <summary>
        /// Gap in pixels between neighbouring pages, counted in the panel width and in the
        /// snap-point spacing.
        /// </summary>
        public int ItemGutter;

        /// <summary>
        /// Raised after each page change, with the same args object passed to the page's
        /// OnNavigatedTo.
        /// </summary>
        public event EventHandler<FlipViewNavigationEventArgs> NavigatedToPage;
        //-------------------------------------------------------
        public FlipView()
        {
            HitTestVisible = true;
            Clip = true;
            _isFirstNavigation = true;
            _scrollAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        }
        public override void Load()
        {
            base.Load();
            _panel = new FlipViewPanel();
            // The panel and indicator go through base.AddChild because this class's AddChild
            // override accepts only FlipViewItem.
            base.AddChild(_panel);
            // The indicator picks up whatever textures, colour and visibility were set before
            // Load; the property setters forward later changes.
            _indicator = new FlipViewIndicator
            {
                PageTexture = this._indicatorTexture,
                UnselectedPageTexture = this._unselectedIndicatorTexture,
                NextPageTexture = this._nextPageTexture,
                PreviousPageTexture = this._previousPageTexture,
                ForegroundColor = this.ForegroundColor,
                Visible = this._showIndicator,
            };
            base.AddChild(_indicator);
            // Taps on the indicator dots or arrows come back here to move the pager.
            _indicator.PageSelected += Indicator_PageSelected;
        }
        //-------------------------------------------------------
        public bool ShowIndicator
        {
            get { return this._showIndicator; }
            set
            {
                // Before Load there is no indicator, so the value is only stored and applied when
                // Load creates it.
                if (_indicator != null)
                {
                    _indicator.Visible = value;
                }
                this._showIndicator = value;
            }

        }
        /// <summary>
        /// Position is normalized from 0.0f to 1.0f.
        /// It's calculated by (minPosition + currentPosition) / totalScrollRange.
        /// </summary>
        public float ScrollPosition
        {
            get
            {
                float scrollRange = _scrollMaxValue - _scrollMinValue;
                // With one page or none the range is zero or negative, so 0 is returned instead of
                // dividing by it.
                if (scrollRange <= 0) return 0;
                // Example: with snap points 0, 820 and 1640 the range is 1640, so an offset of 820
                // gives 0.5; while bounced past an end the result falls a little outside 0 to 1.
                return (_scrollMinValue + _scrollPosition) / scrollRange;
            }
        }
        public int SelectedPageIndex
        {
            // Reads through to the indicator, which is the single store of the current page index.
            get { return _indicator.SelectedPageIndex; }
        }
        public int PageCount
        {
            // Counts pages added through AddChild, since each one increments it.
            get { return _indicator.PageCount; }
        }
        public SoundEffectAsset PageSelectedSound
        {
            get;
            set;
        }
        public TextureAsset IndicatorTexture
        {
            get { return _indicatorTexture; }
            set
            {
                _indicatorTexture = value;
                if (_indicator != null)
                {
                    _indicator.PageTexture = value;
                }
            }
        }
        public TextureAsset UnselectedIndicatorTexture
        {
            get { return _unselectedIndicatorTexture; }
            set
            {
                _unselectedIndicatorTexture = value;
                if (_indicator != null)
                {
                    _indicator.UnselectedPageTexture = value;
                }
            }
        }
        public int IndicatorHeight
        {
            get { return _indicatorHeight; }
            set
            {
                _indicatorHeight = value;
                // A new strip height changes page heights and the indicator's position, so layout
                // is redone.
                InvalidateLayout();
            }
        }
        public TextureAsset PreviousPageTexture
        {
            get { return _previousPageTexture; }
            set
            {
                _previousPageTexture = value;
                if (_indicator != null)
                {
                    _indicator.PreviousPageTexture = value;
                }
            }
        }

        public TextureAsset NextPageTexture
        {
            get { return _nextPageTexture; }
            set
            {
                _nextPageTexture = value;
                if (_indicator != null)
                {
                    _indicator.NextPageTexture = value;
                }
            }
        }
        public override Color ForegroundColor
        {
            get { return base.ForegroundColor; }
            set
            {
                base.ForegroundColor = value;
                if (_indicator != null)
                {
                    _indicator.ForegroundColor = value;
                }
            }
        }
        public override void AddChild(Control control)
        {
            FlipViewItem item = control as FlipViewItem;
            if (item == null)
                throw new NotSupportedException("FlipView child type must be FlipViewItem.");
            // Calls the FlipViewItem overload, which puts the page on the inner panel rather than
            // on this control.
            AddChild(item);
        }
        public void AddChild(FlipViewItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // _panel only exists after Load, so pages can be added only once Load has run.
            _panel.AddChild(item);

            // The indicator's page count is kept in step with the panel's children here; no other
            // code shown changes it.
            _indicator.PageCount++;
            InvalidateLayout();
        }
        void Indicator_PageSelected(object sender, int pageIndex)
        {
            if (this.PageSelectedSound != null)
            {
                this.Scene.Sound.Play(this.PageSelectedSound);
            }
            // Indicator tap path: snap point for the chosen page, a 250 ms animation, then
            // navigation marked as user-initiated.
            float position = _panel.GetSnapPointForPage(pageIndex);
            AnimateToPosition(position, TimeSpan.FromMilliseconds(250));
            this.OnNavigatedToPage(pageIndex, true);
        }
        void OnNavigatedToPage(int pageIndex, bool isUserNavigation = false)
        {
            FlipViewItem navigatedFrom = null;
            // The first call has no page to leave and runs even when the index already matches, so
            // page 0 receives OnNavigatedTo on the first navigation; later calls with the current
            // index do nothing.
            if (!this._isFirstNavigation)
            {
                if (this._indicator.SelectedPageIndex == pageIndex)
                    return;
                navigatedFrom = this._panel[this._indicator.SelectedPageIndex];
            }
            this._isFirstNavigation = false;

            // The selection changes before the callbacks run, so pages and listeners already see
            // the new SelectedPageIndex.
            this._indicator.SelectedPageIndex = pageIndex;
            FlipViewItem navigatedTo = this._panel[pageIndex];
            if (navigatedFrom != null)
            {
                navigatedFrom.OnNavigatedFrom();
            }
            // One args object goes to both the page and the NavigatedToPage listeners.
            var args = new FlipViewNavigationEventArgs { IsUserNavigation = isUserNavigation, };
            if (navigatedTo != null)
            {
                navigatedTo.OnNavigatedTo(args);
            }
            this.NavigatedToPage?.Invoke(this, args);
        }
        public void ScrollToPage(int pageIndex, TimeSpan duration)
        {
            // Programmatic navigation: the same steps as an indicator tap, but with the caller's
            // duration and IsUserNavigation false; an index past the last snap point maps to
            // position 0.
            float position = _panel.GetSnapPointForPage(pageIndex);
            AnimateToPosition(position, duration);
            this.OnNavigatedToPage(pageIndex, false);
        }
        public void Attract()
        {
            // With direction 0 the search returns the first snap point at or past the offset, so
            // equality means the view is resting exactly on a page; between pages nothing happens.
            if (_panel.TryFindNearestSnapPoint(_scrollPosition, 0, out float snapPosition, out int pageIndex))
            {
                if (_scrollPosition == snapPosition)
                {
                    // A hint animation: slide forward by half the view width over 500 ms, then the
                    // callback animates back to the same snap point. Example: width 800 on snap
                    // point 820 goes to 1220 and returns to 820; on the last page Update clamps
                    // the outward leg at bounceheight past the end. It drives _scrollAnimation
                    // directly, so neither the page selection nor AnimateToPosition's target
                    // changes.
                    float newPosition = _scrollPosition + (int)(Size.Width * 0.5);
                    _scrollAnimation.Start(_scrollPosition, newPosition, TimeSpan.Zero, TimeSpan.FromMilliseconds(500), () =>
                    {
                        // The lambda reads _scrollPosition when the first leg completes, so the
                        // return leg starts from wherever the offset actually ended.
                        _scrollAnimation.Start(_scrollPosition, snapPosition, TimeSpan.FromMilliseconds(250), TimeSpan.FromMilliseconds(500));
                    });
                }

            }
        }
        public void Reset()
        {
            // Returns to the first page at once, without animation and without OnNavigatedFrom or
            // OnNavigatedTo calls; the panel moves on the next Update, and _isFirstNavigation
            // keeps its value.
            StopAnimationInternal();
            _scrollPosition = 0;
            _isDragging = false;
            _indicator.SelectedPageIndex = 0;
        }
        public void NotifyNavigatedTo()
        {
            // For when the whole pager is shown or hidden: the current page gets the hook with
            // default args, so IsUserNavigation is false; with no pages nothing is called.
            if (_panel.ItemCount == 0)
            {
                return;
            }
            FlipViewItem currentPage = _panel[SelectedPageIndex];
            if (currentPage != null)
            {
                currentPage.OnNavigatedTo(new FlipViewNavigationEventArgs());
            }
        }
        public void NotifyNavigatedFrom()
        {
            if (_panel.ItemCount == 0)
            {
                return;
            }
            FlipViewItem currentPage = _panel[SelectedPageIndex];
            if (currentPage != null)
            {
                currentPage.OnNavigatedFrom();
            }
        }
        //-------------------------------------------------------
        public override void Measure()
        {
            base.Measure();

            int width = this.Size.Width;
            // Pages are the view's width with ItemGutter between them; example: width 800, gutter
            // 20 and 3 pages give a 2440-pixel panel, a scroll range of 0 to 1640 and bounce
            // limits of -200 and 1840.
            _panel.Size = new Size((width + ItemGutter) * _panel.ItemCount - ItemGutter, this.Size.Height);
            _indicator.Size = new Size(this.Size.Width, _indicatorHeight);

            _scrollMinValue = 0;
            _scrollMaxValue = _panel.Size.Width - this.Size.Width;

            _bounceMinValue = _scrollMinValue - bounceheight;
            _bounceMaxValue = _scrollMaxValue + bounceheight;
        }
        public override void Arrange()
        {
            base.Arrange();
            _panel.Position = Vector2.Zero;
            _indicator.Position = new Vector2(0, this.Size.Height - _indicatorHeight);

            // Layout puts the offset straight onto the selected page's snap point, without
            // animation, so a resize keeps the current page in view.
            float snapPosition = _panel.GetSnapPointForPage(SelectedPageIndex);
            _scrollPosition = snapPosition;
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // A running animation owns the offset; the drag path stops it before writing the
            // offset itself.
            if (_scrollAnimation.IsRunning)
            {
                _scrollAnimation.Update(gameTime);
                _scrollPosition = _scrollAnimation.Value;
            }

            // The clamp runs every frame whatever set the offset, so at the end of Update the
            // panel is never more than bounceheight past an end.
            if (_scrollPosition < _bounceMinValue)
            {
                this._scrollPosition = _bounceMinValue;
            }
            else if (_scrollPosition > _bounceMaxValue)
            {
                this._scrollPosition = this._bounceMaxValue;
            }

            if (_panel != null)
            {
                // Moving the panel left by the offset brings the page at that snap point under the
                // view.
                _panel.Position = new Vector2(-_scrollPosition, _panel.Position.Y);
            }
        }
        //-------------------------------------------------------
        bool _isGesturePossible;
        bool _isHorizontalScrollWheelGestureInProgress;
        int _pointerId;
        /// <summary>
        /// Hysteresis for wheel gestures: a gesture starts when one event's delta reaches 90 in
        /// magnitude and ends only once a later delta drops to 60 or less, so one trackpad swipe
        /// with a run of large deltas flips just one page.
        /// </summary>
        private const float HorizontalScrollWheelStartGestureThreshold = 90f;
        private const float HorizontalScrollWheelEndGestureThreshold = 60f;
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            switch (e.State)
            {
                case PointerEventState.Began:
                    {
                        {
                            // Only the first touch starts a gesture; its pointer id is remembered
                            // so Moved events from other pointers are ignored.
                            if (e.TouchIndex == 0)
                            {
                                _isGesturePossible = true;
                                _pointerId = e.PointerId;
                                _isDragging = false;
                                _dragTouchOrigin = e.GetPosition(this);
                                _dragScrollOrigin = _scrollPosition;
                                _flipDirection = 0;
                                _fencePosition = 0;
                            }
                        }
                        break;
                    }
                case PointerEventState.Moved:
                    {

                        // mouse/trackpad
                        if (e.HorizontalScrollWheelDelta < 0f)
                        {
                            // Negative deltas set direction -1, which TryFindNearestSnapPoint
                            // resolves to the next later page; positive deltas below do the
                            // reverse. Example: deltas -95, -80 and -50 start one gesture, do
                            // nothing, then end it.
                            if (e.HorizontalScrollWheelDelta <= -HorizontalScrollWheelStartGestureThreshold)
                            {
                                if (!_isHorizontalScrollWheelGestureInProgress)
                                {
                                    _isHorizontalScrollWheelGestureInProgress = true;
                                    this._flipDirection = -1;
                                    AnimateToNearestSnapPoint();
                                    // break leaves the switch, so the event still goes on to
                                    // base.HandlePointerEvent.
                                    break;
                                }
                            }
                            else if (_isHorizontalScrollWheelGestureInProgress)
                            {
                                if (e.HorizontalScrollWheelDelta >= -HorizontalScrollWheelEndGestureThreshold)
                                {
                                    _isHorizontalScrollWheelGestureInProgress = false;
                                    break;
                                }
                            }
                        }
                        else if (e.HorizontalScrollWheelDelta > 0f)
                        {
                            if (e.HorizontalScrollWheelDelta >= HorizontalScrollWheelStartGestureThreshold)
                            {
                                if (!_isHorizontalScrollWheelGestureInProgress)
                                {
                                    _isHorizontalScrollWheelGestureInProgress = true;
                                    this._flipDirection = 1;
                                    AnimateToNearestSnapPoint();
                                    break;
                                }
                            }
                            else if (_isHorizontalScrollWheelGestureInProgress)
                            {
                                if (e.HorizontalScrollWheelDelta <= HorizontalScrollWheelEndGestureThreshold)
                                {
                                    _isHorizontalScrollWheelGestureInProgress = false;
                                    break;
                                }
                            }
                        }
                        else if (_isGesturePossible && !e.IsHovering && e.PointerId == _pointerId)
                        {
                            // touch
                            float offset = e.GetPosition(this).X - _dragTouchOrigin.X;
                            // The touch branch runs only when the event has no horizontal wheel
                            // delta. A move of more than _touchSlop past the fence sets the
                            // direction and moves the fence; example: +35 sets 1 with fence 35,
                            // then coming back to 0 (below 35 - 30) sets -1 with fence 0, so the
                            // release snaps the other way.
                            if (offset > _fencePosition + _touchSlop)
                            {
                                _flipDirection = 1;
                                _fencePosition = offset;
                            }
                            else if (offset < _fencePosition - _touchSlop)
                            {
                                _flipDirection = -1;
                                _fencePosition = offset;
                            }

                            // No scrolling happens until the first slop is crossed, so small
                            // jitters during a tap do not move the pages.
                            if (_flipDirection != 0)
                            {
                                if (!_isDragging)
                                {
                                    // Capturing keeps Moved and Ended events coming when the
                                    // finger leaves the control; any running animation stops so it
                                    // cannot overwrite the dragged offset.
                                    CapturePointer(e.PointerId);
                                    _isDragging = true;
                                    _scrollAnimation.Stop();
                                }
                                // Moving the finger right gives a positive offset, which lowers
                                // the scroll offset toward earlier pages.
                                _scrollPosition = _dragScrollOrigin - offset;
                                if (_scrollPosition > _scrollMaxValue)
                                {
                                    // Past an end only a quarter of the excess is applied, a
                                    // rubber-band effect; example: maximum 1640 and a raw value of
                                    // 1740 give 1665.
                                    _scrollPosition = _scrollMaxValue + (_scrollPosition - _scrollMaxValue) / 4;
                                }
                                else if (_scrollPosition < _scrollMinValue)
                                {
                                    _scrollPosition = _scrollMinValue + (_scrollPosition - _scrollMinValue) / 4;
                                }
                            }
                        }
                    }
                    break;
                case PointerEventState.Ended:
                    {
                        // Ended is handled for any pointer id; only a real drag snaps, so a tap
                        // leaves the position alone.
                        ReleasePointer(e.PointerId);
                        if (_isDragging)
                        {
                            if (_panel != null)
                            {
                                if (this.PageSelectedSound != null)
                                {
                                    this.Scene.Sound.Play(this.PageSelectedSound);
                                }
                                // Snaps using the last flip direction, which is cleared just
                                // below, so this has to run first.
                                AnimateToNearestSnapPoint();
                            }
                        }
                        _isDragging = false;
                        _flipDirection = 0;
                        _isGesturePossible = false;
                        break;
                    }
            }
            return base.HandlePointerEvent(e);
        }

        public override void HandlePointerCaptureLost(int pointerId)
        {
            // Losing capture stops Moved events from steering the drag until a new Began.
            this._isGesturePossible = false;
            base.HandlePointerCaptureLost(pointerId);
        }

        void AnimateToNearestSnapPoint()
        {
            float newPosition;
            int pageIndex;
            // The return value is ignored because the search returns true in every case; with no
            // snap points it yields position 0 and page 0.
            _panel.TryFindNearestSnapPoint(_scrollPosition, _flipDirection, out newPosition, out pageIndex);
            AnimateToPosition(newPosition, TimeSpan.FromMilliseconds(250));
            // Navigation is reported as user-initiated, as both callers are gestures.
            this.OnNavigatedToPage(pageIndex, true);
        }
        void AnimateToPosition(float newPosition, TimeSpan duration)
        {
            // Skips a restart when already at the target or already animating toward it, so
            // repeated requests such as successive wheel events do not start the animation over.
            if (newPosition == _scrollPosition || (_scrollAnimation.IsRunning && newPosition == _animationPosition))
            {
                return;// We are already animating.
            }
            _animationPosition = newPosition;
            _scrollAnimation.Start(_scrollPosition, newPosition, TimeSpan.Zero, duration);
        }

        /// <summary>
        /// Target of the last animation started by AnimateToPosition; Attract's animations do not
        /// update it.
        /// </summary>
        private float _animationPosition;

        void StopAnimationInternal()
        {
            _scrollAnimation.Stop();
        }
        //-------------------------------------------------------
        #region "Inner type FlipViewPanel"
        private sealed class FlipViewPanel : Control
        {
            /// <summary>
            /// Left edge, in panel coordinates, of each page in child order; rebuilt by Measure and
            /// used both for child positions and as scroll targets.
            /// </summary>
            private List<float> _snapPoints;

            internal FlipViewPanel()
            {
                HitTestVisible = true;
                _snapPoints = new List<float>();
            }

            internal int ItemCount { get { return Children.Count; } }
            //-------------------------------------------------------
            public FlipViewItem this[int index]
            {
                get
                {
                    // as yields null for a child that is not a FlipViewItem; FlipView adds only
                    // FlipViewItem instances here.
                    return Children[index] as FlipViewItem;
                }
            }
            public override void Measure()
            {
                base.Measure();
                // Sizes come from the parent FlipView; outside a FlipView the children are neither
                // sized nor given snap points.
                FlipView flipView = Parent as FlipView;
                if (flipView != null)
                {
                    int width = flipView.Size.Width;

                    _snapPoints.Clear();
                    float snapPoint = 0;
                    foreach (Control child in Children)
                    {
                        // Each page is as wide as the view and as tall as the panel minus the
                        // indicator strip.
                        child.Size = new Size(width, Size.Height - flipView.IndicatorHeight);
                        _snapPoints.Add(snapPoint);
                        // Snap points step by page width plus gutter: 0, 820, 1640 for width 800
                        // and gutter 20.
                        snapPoint += child.Size.Width + flipView.ItemGutter;
                    }
                }
            }
            public override void Arrange()
            {
                base.Arrange();
                FlipView flipView = Parent as FlipView;
                if (flipView != null)
                {
                    int index = 0;
                    foreach (Control child in Children)
                    {
                        // Arrange relies on Measure having filled _snapPoints for every child
                        // first.
                        child.Position = new Vector2(_snapPoints[index], 0);
                        index++;
                    }
                }
            }
            //-------------------------------------------------------
            internal bool TryFindNearestSnapPoint(float position, int dx, out float snapPosition, out int pageIndex)
            {
                // Direction 0 picks the first snap point at or after position, -1 the first
                // strictly after it, and 1 the last strictly before it; if none qualifies, 0 and
                // -1 end on the last point while 1 stays at position 0, page 0. Example with
                // points 0, 820, 1640: at 900, directions 0 and -1 give 1640 and 1 gives 820; at
                // exactly 820, 0 gives 820, -1 gives 1640 and 1 gives 0.
                snapPosition = 0;
                pageIndex = 0;

                for (int index = 0; index < _snapPoints.Count; index++)
                {
                    float point = _snapPoints[index];
                    if (dx == 0)
                    {
                        pageIndex = index;
                        snapPosition = point;
                        if (point >= position)
                            break;
                    }
                    else if (dx < 0)
                    {
                        pageIndex = index;
                        snapPosition = point;
                        if (point > position)
                            break;
                    }
                    else
                    {
                        if (point >= position) break;
                        pageIndex = index;
                        snapPosition = point;
                    }
                }
                return true;
            }
            internal float GetSnapPointForPage(int pageIndex)
            {
                // An index past the end maps to offset 0, the first page.
                if (pageIndex >= _snapPoints.Count)
                {
                    return 0;
                }

                return _snapPoints[pageIndex];
            }
        }
        #endregion
    }
}
