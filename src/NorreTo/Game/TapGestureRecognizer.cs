using System;
using MatchSolitaire.View;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Recognizes a tap (press and release inside the control) and a long press, and reports them to its delegate.
    /// </summary>
    public sealed class TapGestureRecognizer
    {
        private const float PressJitter = 20f;
        private static readonly TimeSpan LongPressTime = TimeSpan.FromMilliseconds(500);

        private readonly ITapGestureDelegate _delegate;
        private readonly bool _capturePointer;
        private bool _isPressed;
        private int _pointerId;
        private Vector2 _pressPosition;
        private TimeSpan _pressDuration;
        private bool _isLongPressed;
        private DateTime _lastTapTime = DateTime.MinValue;

        /// <summary>
        /// Initializes the recognizer. With capturePointer false, the pointer is left to the parents (e.g. a scrolling region).
        /// </summary>
        public TapGestureRecognizer(ITapGestureDelegate gestureDelegate, bool capturePointer = true)
        {
            _delegate = gestureDelegate ?? throw new ArgumentNullException(nameof(gestureDelegate));
            _capturePointer = capturePointer;
        }

        /// <summary>
        /// Gets or sets the minimum time between two taps; a tap sooner after the last one is ignored.
        /// </summary>
        public TimeSpan MinimumTapTime { get; set; }

        public event EventHandler LongPressed;

        public bool HandlePointerEvent(PointerEventArgs e)
        {
            switch (e.State)
            {
                case PointerEventState.Began:
                    if (_isPressed || !_delegate.HitTest(e))
                        return false;
                    _isPressed = true;
                    _pointerId = e.PointerId;
                    _pressPosition = e.ScreenPosition;
                    _pressDuration = TimeSpan.Zero;
                    _isLongPressed = false;
                    if (_capturePointer)
                        _delegate.CapturePointer(e.PointerId);
                    _delegate.OnBeginGesture();
                    return true;

                case PointerEventState.Moved:
                    if (!_isPressed || e.PointerId != _pointerId || e.IsHovering)
                        return false;
                    if (!IsInside(e))
                    {
                        Cancel();
                        return false;
                    }
                    return true;

                case PointerEventState.Ended:
                    if (!_isPressed || e.PointerId != _pointerId)
                        return false;
                    var isTap = IsInside(e) && !_isLongPressed;
                    Cancel();
                    var now = DateTime.UtcNow;
                    if (isTap && now - _lastTapTime >= MinimumTapTime)
                    {
                        _lastTapTime = now;
                        _delegate.OnTapped(new TappedEventArgs());
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Raises LongPressed once the pointer has been held long enough.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (_isPressed && !_isLongPressed)
            {
                _pressDuration += gameTime.ElapsedGameTime;
                if (_pressDuration >= LongPressTime && LongPressed != null)
                {
                    _isLongPressed = true;
                    LongPressed(this, EventArgs.Empty);
                }
            }
        }

        private bool IsInside(PointerEventArgs e)
        {
            // Another control (e.g. a scrolling parent) has taken the pointer, or the pointer has moved away.
            return !(e.IsPointerCaptured && !_capturePointer)
                && _delegate.HitTest(e)
                && Vector2.Distance(e.ScreenPosition, _pressPosition) <= PressJitter;
        }

        private void Cancel()
        {
            _isPressed = false;
            if (_capturePointer)
                _delegate.ReleasePointer(_pointerId);
            _delegate.OnEndGesture();
        }
    }
}
