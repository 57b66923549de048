/*
 * Opens a fixed URL when the control is tapped. A press captures the pointer and records where it
 * started. A move of more than PressJitter on either axis cancels the press and releases the
 * capture. A release while the pointer is still captured and pressed opens the URL through
 * UriNavigator. Every event is then passed on to the base handler.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public class HyperlinkControl : Control
    {
        private string _url;

        private const int PressJitter = 5;

        private Vector2 _touchOrigin;

        private bool _isPointerDown;
        
        public HyperlinkControl(string url)
        {
            if (null == url)
                throw new ArgumentNullException(nameof(url));

            _url = url;
            HitTestVisible = true;
        }

        private void OnTapped()
        {
            UriNavigator.NavigateToUrl(_url);
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            if (e.State == PointerEventState.Began)
            {
                // A second touch that begins while one is already down is ignored, so only the
                // first pointer can tap.
                if (!e.IsMultitouch || !_isPointerDown)
                {
                    _touchOrigin = e.GetPosition(this);
                    _isPointerDown = true;
                    CapturePointer(e.PointerId);
                }
            }
            else if (e.State == PointerEventState.Moved && !e.IsHovering)
            {
                if (e.IsPointerCaptured && _isPointerDown)
                {
                    var touchPosition = e.GetPosition(this);
                    // For example, a press at (10,10) moved to (16,12) shifts X by 6, which is
                    // more than 5, so the tap is cancelled.
                    if (Math.Abs(touchPosition.X - _touchOrigin.X) > PressJitter || Math.Abs(touchPosition.Y - _touchOrigin.Y) > PressJitter)
                    {
                        _isPointerDown = false;
                        ReleasePointer(e.PointerId);
                    }
                }
            }
            else if (e.State == PointerEventState.Ended)
            {
                if (e.IsPointerCaptured)
                {
                    ReleasePointer(e.PointerId);
                    if (_isPointerDown)
                    {
                        OnTapped();
                        _isPointerDown = false;
                    }
                }
            }

            return base.HandlePointerEvent(e);
        }
    }
}
