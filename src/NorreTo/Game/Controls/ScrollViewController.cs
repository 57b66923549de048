/*
 * Turns pointer input into a vertical scroll offset that it reads and writes through the region's
 * Position and clamps against MaxOffset, which comes from the region's virtual height and the
 * controller's own size. A press starts a possible gesture. Movement beyond TouchSlop turns it
 * into a drag that captures the pointer and rubber-bands past the ends. Release ends the drag
 * through Settle, which animates to a snap point or to an inertia target. Wheel notches and
 * ScrollTo use the same eased FloatAnimation, which Update advances each frame, while _snapIndex
 * carries the target snap index from ScrollTo to OnScrolled.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Handles the vertical scrolling gestures of a scrolling region: drag, inertia, bounce, mouse wheel and snap points.
    /// </summary>
    public sealed class ScrollViewController : Control
    {
        /// <summary>
        /// Vertical pointer travel, in GetPosition units, that a press must exceed before it
        /// becomes a drag.
        /// </summary>
        private const float TouchSlop = 20;
        private const int ScrollBarWidth = 6;
        private static readonly TimeSpan SettleDuration = TimeSpan.FromMilliseconds(400);

        private readonly IScrollingRegion _region;
        private readonly FloatAnimation _scrollAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        private bool _isGesturePossible;
        private bool _isDragging;
        private int _pointerId;
        private float _dragTouchOrigin;
        private float _dragScrollOrigin;
        /// <summary>
        /// Offset change of the last drag move; Settle extrapolates it and passes its sign to the
        /// snap search.
        /// </summary>
        private float _velocity;
        /// <summary>
        /// Snap index to report when the current scroll ends, or -1 when the scroll is not to a
        /// snap point.
        /// </summary>
        private int _snapIndex = -1;

        public ScrollViewController(IScrollingRegion region)
        {
            _region = region;
            HitTestVisible = true;
            ShowTouchScrollbars = true;
        }

        public event EventHandler<PointerEventArgs> Pressed;

        public event EventHandler Released;

        public event EventHandler<PointerEventArgs> Tapped;

        public bool ShowTouchScrollbars { get; set; }

        internal bool ShowScrollbars { get; set; }

        /// <summary>
        /// Gets or sets the distance scrolled by one mouse wheel notch.
        /// </summary>
        public Vector2 SmallIncrement { get; set; }

        public Rectangle VerticalScrollBarBounds
        {
            get { return new Rectangle(Size.Width - ScrollBarWidth, 0, ScrollBarWidth, Size.Height); }
        }

        internal bool IsScrolling
        {
            // ScrollView checks this to hold off snap jumps while input or an animation is moving
            // the content.
            get { return _isDragging || _scrollAnimation.IsRunning; }
        }

        private float Offset
        {
            get { return _region.Position.Y; }
            set { _region.Position = new Vector2(_region.Position.X, value); }
        }

        private float MaxOffset
        {
            // Zero when the content fits inside the controller, which also keeps Draw from showing
            // the scrollbar.
            get { return Math.Max(0, _region.VirtualBounds.Height - Size.Height); }
        }

        public void Reset()
        {
            _scrollAnimation.Stop();
            _isGesturePossible = false;
            _isDragging = false;
            _snapIndex = -1;
            Offset = 0;
        }

        /// <summary>
        /// Scrolls to the specified offset and reports the snap point index when arrived, if it is one.
        /// </summary>
        internal void ScrollTo(float offset, TimeSpan duration, int snapIndex = -1)
        {
            _snapIndex = snapIndex;
            // A zero or negative duration jumps at once and reports immediately; any running
            // animation is stopped first, so Update does not overwrite the new offset.
            if (duration <= TimeSpan.Zero)
            {
                _scrollAnimation.Stop();
                Offset = offset;
                OnScrolled();
                return;
            }
            _scrollAnimation.Start(Offset, offset, TimeSpan.Zero, duration, OnScrolled);
        }

        private void OnScrolled()
        {
            // Only scrolls to a snap point notify the region, and only when the region implements
            // IScrollingEvents.
            if (_snapIndex >= 0)
                (_region as IScrollingEvents)?.OnScrolledToSnapPoint(new ScrolledToSnapPointEventArgs(_snapIndex));
        }

        private void Settle()
        {
            // The inertia target extrapolates the last per-move velocity tenfold: offset 50 with
            // velocity 8 gives 130, clamped to 0..MaxOffset. The clamp also pulls an overscrolled
            // offset back into range.
            var target = MathHelper.Clamp(Offset + _velocity * 10, 0, MaxOffset);
            Vector2 snapPosition;
            int snapIndex;
            // With snapping on, the nearest snap point takes the place of the inertia target.
            if (_region.IsSnapEnabled && _region.TryFindNearestSnapPoint(new Vector2(0, Offset), new Vector2(0, _velocity), out snapPosition, out snapIndex))
                ScrollTo(snapPosition.Y, SettleDuration, snapIndex);
            else
                ScrollTo(target, SettleDuration);
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Pointer capture goes to the region when it is a control, otherwise to the controller
            // itself.
            var region = _region as Control ?? this;
            switch (e.State)
            {
                case PointerEventState.Began:
                    // Only the first touch starts a gesture; the controller refuses any further
                    // fingers.
                    if (e.TouchIndex != 0)
                        return false;
                    _isGesturePossible = true;
                    _isDragging = false;
                    _pointerId = e.PointerId;
                    _dragTouchOrigin = e.GetPosition(this).Y;
                    _dragScrollOrigin = Offset;
                    _velocity = 0;
                    // A new press stops inertia or a wheel scroll, so the drag starts from where
                    // the content is now.
                    _scrollAnimation.Stop();
                    Pressed?.Invoke(this, e);
                    return true;

                case PointerEventState.Moved:
                    if (e.ScrollWheelDelta != 0)
                    {
                        // The wheel is handled before the gesture checks, so it works while the
                        // pointer only hovers. While an animation runs, a notch builds on the
                        // animation's value, so quick notches add up: SmallIncrement.Y 40 and
                        // delta 2 from 100 give 180.
                        var target = MathHelper.Clamp((_scrollAnimation.IsRunning ? _scrollAnimation.Value : Offset) + e.ScrollWheelDelta * SmallIncrement.Y, 0, MaxOffset);
                        ScrollTo(target, TimeSpan.FromMilliseconds(150));
                        return true;
                    }
                    // Hover moves, other pointers and moves with no press before them are left to
                    // other handlers.
                    if (!_isGesturePossible || e.IsHovering || e.PointerId != _pointerId)
                        return false;
                    var delta = e.GetPosition(this).Y - _dragTouchOrigin;
                    if (!_isDragging && Math.Abs(delta) > TouchSlop)
                    {
                        _isDragging = true;
                        // Shifting the origin by the slop makes the drag start at zero: a delta of
                        // 25 becomes 5 and the origin moves by 20, so the content does not jump.
                        _dragTouchOrigin += Math.Sign(delta) * TouchSlop;
                        delta -= Math.Sign(delta) * TouchSlop;
                        region.CapturePointer(e.PointerId);
                        // Released tells listeners that the press is over, because a drag can no
                        // longer become a tap.
                        Released?.Invoke(this, EventArgs.Empty);
                    }
                    if (_isDragging)
                    {
                        var offset = _dragScrollOrigin - delta;
                        // Past either end the overshoot moves at quarter speed: -40 becomes -10,
                        // and with MaxOffset 500 an offset of 540 becomes 510. Settle later clamps
                        // it back into range.
                        if (offset < 0)
                            offset /= 4;
                        else if (offset > MaxOffset)
                            offset = MaxOffset + (offset - MaxOffset) / 4;
                        // Velocity is measured against the offset before it is updated.
                        _velocity = offset - Offset;
                        Offset = offset;
                    }
                    return true;

                case PointerEventState.Ended:
                    if (!_isGesturePossible || e.PointerId != _pointerId)
                        return false;
                    _isGesturePossible = false;
                    // A press released before passing the slop counts as a tap: Released and then
                    // Tapped fire, and nothing scrolls.
                    if (_isDragging)
                    {
                        _isDragging = false;
                        region.ReleasePointer(e.PointerId);
                        Settle();
                    }
                    else
                    {
                        Released?.Invoke(this, EventArgs.Empty);
                        Tapped?.Invoke(this, e);
                    }
                    return true;
            }
            return false;
        }

        public override void HandlePointerCaptureLost(int pointerId)
        {
            // Later Moved and Ended events of this gesture are ignored.
            _isGesturePossible = false;
            base.HandlePointerCaptureLost(pointerId);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (_scrollAnimation.IsRunning)
            {
                _scrollAnimation.Update(gameTime);
                // The region's position follows the animation each frame while the animation runs.
                Offset = _scrollAnimation.Value;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            var maxOffset = MaxOffset;
            // The scrollbar appears only when the content overflows: at all times with
            // ShowScrollbars, otherwise only while touch scrolling is in progress.
            if (maxOffset > 0 && (ShowScrollbars || (ShowTouchScrollbars && IsScrolling)))
            {
                var bounds = VerticalScrollBarBounds;
                // Thumb height is the visible fraction of the track, at least twice the bar width:
                // view 400 and content 1600 give 100. Its y is the scrolled fraction of the free
                // track: offset 600 of 1200 gives 150.
                var height = Math.Max(ScrollBarWidth * 2, bounds.Height * bounds.Height / _region.VirtualBounds.Height);
                var y = MathHelper.Clamp(Offset / maxOffset, 0, 1) * (bounds.Height - height);
                context.DrawRectangle(new Rectangle(bounds.X, (int)y, bounds.Width, height), Color.Gray * 0.5f);
            }
        }
    }
}
