/*
 * Clips a content control and scrolls it vertically by setting its position to the negated scroll
 * offset, while a ScrollViewController child handles gestures, inertia and the scrollbar. The view
 * serves as the controller's IScrollingRegion, giving it the offset, the content size and the
 * snap-point search, and as its IScrollingEvents sink, which records the settled snap index and
 * raises ScrolledToSnapPoint. Pointer events go to the controller first and then to the children.
 * Changing the snap index, the snap list or the layout jumps to the indexed snap point, but only
 * while no drag or animation is running.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Represents a clipped region that scrolls its content vertically, optionally settling on snap points.
    /// </summary>
    public class ScrollView : Control, IScrollingRegion, IScrollingEvents
    {
        /// <summary>
        /// Created in the constructor, added as a child in Load and sized to the view in Arrange.
        /// </summary>
        private readonly ScrollViewController _controller;
        private List<SnapPoint> _snapPoints = new List<SnapPoint>();
        /// <summary>
        /// Index of the last settled snap point; an out-of-range value is kept, and
        /// ApplySnapPointIndex then leaves the content where it is.
        /// </summary>
        private int _snapPointIndex;

        public ScrollView()
        {
            HitTestVisible = true;
            Clip = true;
            Content = new ScrollViewContent();
            _controller = new ScrollViewController(this) { HitTestVisible = false };
        }

        /// <summary>
        /// Gets the control that holds the scrolled content; its position is the negated scroll offset.
        /// </summary>
        public Control Content { get; }

        public Vector2 SmallIncrement
        {
            get { return _controller.SmallIncrement; }
            set { _controller.SmallIncrement = value; }
        }

        public bool ShowScrollbars
        {
            get { return _controller.ShowScrollbars; }
            set { _controller.ShowScrollbars = value; }
        }

        public bool ShowTouchScrollbars
        {
            get { return _controller.ShowTouchScrollbars; }
            set { _controller.ShowTouchScrollbars = value; }
        }

        public List<SnapPoint> SnapPoints
        {
            set
            {
                // A null list is stored as an empty one, which turns snapping off because
                // IsSnapEnabled only checks the count.
                _snapPoints = value ?? new List<SnapPoint>();
                ApplySnapPointIndex();
            }
        }

        /// <summary>
        /// Gets or sets the index of the snap point scrolled to last; setting it scrolls there at once.
        /// </summary>
        public int SnapPointIndex
        {
            get { return _snapPointIndex; }
            set
            {
                _snapPointIndex = value;
                ApplySnapPointIndex();
            }
        }

        private void ApplySnapPointIndex()
        {
            // The jump is skipped while the controller drags or animates, so it does not fight the
            // gesture; only Y follows the snap point and X is kept.
            if (_snapPointIndex >= 0 && _snapPointIndex < _snapPoints.Count && !_controller.IsScrolling)
                Content.Position = new Vector2(Content.Position.X, -_snapPoints[_snapPointIndex].Y);
        }

        public event EventHandler<ScrolledToSnapPointEventArgs> ScrolledToSnapPoint;

        public void Reset()
        {
            _controller.Reset();
        }

        /// <summary>
        /// Out-of-range indexes are ignored; the index goes to the controller, which hands it back
        /// through OnScrolledToSnapPoint.
        /// </summary>
        public void ScrollToSnapPoint(int index, TimeSpan duration)
        {
            if (index >= 0 && index < _snapPoints.Count)
                _controller.ScrollTo(_snapPoints[index].Y, duration, index);
        }

        Vector2 IScrollingRegion.Position
        {
            // Scroll offset and content position are negations of each other: an offset of (0,
            // 120) puts the content at (0, -120).
            get { return -Content.Position; }
            set { Content.Position = -value; }
        }

        Rectangle IScrollingRegion.VirtualBounds
        {
            get { return new Rectangle(0, 0, Content.Size.Width, Content.Size.Height); }
        }

        bool IScrollingRegion.IsSnapEnabled
        {
            get { return _snapPoints.Count > 0; }
        }

        bool IScrollingRegion.TryFindNearestSnapPoint(Vector2 position, Vector2 velocity, out Vector2 snapPosition, out int snapIndex)
        {
            snapPosition = Vector2.Zero;
            snapIndex = -1;
            // The search aims a quarter of the view height ahead in the direction of motion, so a
            // flick favours the next point. Example: offset 100, downward velocity and height 400
            // give a target of 200; of points at 0 and 300 (distances 200 and 100) index 1 wins.
            // On a tie the earlier point stays, because the comparison is strict.
            var target = position.Y + Math.Sign(velocity.Y) * Size.Height / 4f;
            for (int i = 0; i < _snapPoints.Count; ++i)
            {
                if (snapIndex < 0 || Math.Abs(_snapPoints[i].Y - target) < Math.Abs(snapPosition.Y - target))
                {
                    snapPosition = new Vector2(_snapPoints[i].X, _snapPoints[i].Y);
                    snapIndex = i;
                }
            }
            return snapIndex >= 0;
        }

        void IScrollingEvents.OnScrolledToSnapPoint(ScrolledToSnapPointEventArgs snapPointEventArgs)
        {
            // Setting the property also reapplies the position, which does nothing while the
            // controller still reports that it is scrolling.
            SnapPointIndex = snapPointEventArgs.SnapIndex;
            ScrolledToSnapPoint?.Invoke(this, snapPointEventArgs);
        }

        public override void Load()
        {
            base.Load();
            // Content is added before the controller, so the controller comes after it in child
            // order.
            AddChild(Content);
            AddChild(_controller);
        }

        public override void Arrange()
        {
            base.Arrange();
            // MaxOffset and the scrollbar bounds are computed from the controller's size, so it
            // takes the view's size; then the snap position is reapplied for the new layout.
            _controller.Size = Size;
            ApplySnapPointIndex();
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // The controller sees every event first, and the children still get it afterwards; the
            // event counts as handled if either one handles it.
            var handled = _controller.HandlePointerEvent(e);
            return base.HandlePointerEvent(e) || handled;
        }

        private sealed class ScrollViewContent : Control
        {
            internal ScrollViewContent()
            {
                HitTestVisible = true;
            }
        }
    }
}
