/*
 * Shows a coin balance with a coin icon, a number and an optional store icon, and animates the
 * shown number toward the real balance. _coinCount is the true balance and _displayCount is what
 * is drawn. Callers store the balance with SetCount and then do one of three things: snap the
 * display with SyncDisplayQueue, queue delayed steps with EnqueueDisplayIncrement, or bracket an
 * outside animation with BeginAnimatedCount and EndAnimatedCount. Each applied step plays a
 * vertical squash of the coin and number. Once no bracket is open and no step is queued, the shown
 * number snaps to _coinCount. Update must run each frame to drive the timer and the squash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NorreTo.Game;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MatchSolitaire.View
{
    public sealed class CoinView : Control, ITapGestureDelegate
    {
        private ThemeManager Theme => ThemeManager.Instance;
        private GameTimer _gameTimer;
        /// <summary>
        /// Increments waiting to be shown. Each timer callback takes the front value, so values
        /// apply in the order they were queued, whichever delay fires first.
        /// </summary>
        private Queue<int> _displayQueue;
        private TextDrawInfo _countDrawInfo;
        private int _coinCount;
        private int _displayCount;
        /// <summary>
        /// How many BeginAnimatedCount calls are still open. While it is above zero, the shown
        /// number is never snapped to _coinCount.
        /// </summary>
        private int _beginAnimationCount;
        private Vector2 _countScale = Vector2.One;
        /// <summary>
        /// Drives the vertical scale of the coin, number and store icon. Update copies its value
        /// into _countScale.Y.
        /// </summary>
        private FloatAnimation _countScaleAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        private bool _showStoreButton;
        private TapGestureRecognizer _tapRecognizer;

        /// <summary>
        /// Invoked on every tap, after the shown number has been snapped when nothing is pending.
        /// </summary>
        public Action TappedAction;

        public CoinView(bool showStoreButton = true)
        {
            _gameTimer = new GameTimer();
            _displayQueue = new Queue<int>();
            HitTestVisible = true;
            _tapRecognizer = new TapGestureRecognizer(this);

            _showStoreButton = showStoreButton;
        }

        public override void Load()
        {
            base.Load();

            _countDrawInfo = new TextDrawInfo(Theme.LargeFont)
            {
                Text = "0",
            };
        }

        public void ResetCount(int value)
        {
            // The balance is stored first, then pending timers, queued steps and the squash are
            // dropped, so the final sync can snap. It does not snap if a BeginAnimatedCount is
            // still open, because _beginAnimationCount is not cleared here.
            SetCount(value);
            _gameTimer.Clear();
            _displayQueue.Clear();
            _countScaleAnimation.Stop();
            _countScale = Vector2.One;
            SyncDisplayQueue();
        }

        public void SetCount(int value)
        {
            // Only the stored balance changes here; the shown number waits for a sync, a dequeue
            // or EndAnimatedCount.
            if (_coinCount == value)
            {
                return;
            }
            _coinCount = value;
        }

        public void SyncDisplayQueue()
        {
            if (_beginAnimationCount == 0 && _displayQueue.Count == 0)
            {
                _displayCount = _coinCount;
                UpdateDisplayCount();
            }
        }

        public void EnqueueDisplayIncrement(int value, TimeSpan delay)
        {
            _displayQueue.Enqueue(value);
            // Each step schedules its own callback, so three queued steps lead to three calls of
            // DequeueDisplayIncrement.
            _gameTimer.Delay(delay, DequeueDisplayIncrement);
        }

        private void DequeueDisplayIncrement()
        {
            if (_displayQueue.Count > 0)
            {
                int value = _displayQueue.Dequeue();
                _displayCount += value;
                // The last queued step corrects any drift. With _coinCount 120, a shown 100 and a
                // single queued +10, the shown number becomes 110 and then jumps to 120.
                if (_beginAnimationCount == 0 && _displayQueue.Count == 0 && _displayCount != _coinCount)
                {
                    _displayCount = _coinCount;
                }
                // The height squashes from 1 to 0.1 over 150 ms, springs back to 1 over 50 ms, and
                // is then reset exactly to one.
                _countScaleAnimation.Start(1f, 0.1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(150), () =>
                {
                    _countScaleAnimation.Start(0.1f, 1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(50), () =>
                    {
                        _countScale = Vector2.One;
                    });
                });
            }
            else if (_beginAnimationCount == 0)
            {
                // A callback that finds the queue empty, with no bracket open, just snaps to the
                // balance.
                _displayCount = _coinCount;
            }

            UpdateDisplayCount();
        }

        public void BeginAnimatedCount(int willCount)
        {
            _beginAnimationCount++;
            // The new balance must already be stored with SetCount. With _coinCount 500 and
            // willCount 50 the control shows 450, and the later steps count up to 500.
            _displayCount = _coinCount - willCount;
            UpdateDisplayCount();
        }

        public void EndAnimatedCount()
        {
            _beginAnimationCount--;
            // Extra EndAnimatedCount calls are clamped at zero, so they cannot block later
            // snapping.
            if (_beginAnimationCount < 0)
            {
                _beginAnimationCount = 0;
            }
            // If steps are still queued, the last dequeue does the snap instead.
            if (_displayQueue.Count == 0)
            {
                _displayCount = _coinCount;
                UpdateDisplayCount();
            }
        }

        private void UpdateDisplayCount()
        {
            if (_countDrawInfo != null)
            {
                _countDrawInfo.Text = _displayCount.ToString("0", _CountFormatInfo);
            }
            // Layout is invalidated so Measure resizes the control to the new text width.
            InvalidateLayout();
        }

        /// <summary>
        /// Formatting used for the displayed count.
        /// </summary>
        private static readonly NumberFormatInfo _CountFormatInfo = new NumberFormatInfo
        {
            NumberGroupSeparator = " ",
        };

        public override void Measure()
        {
            base.Measure();

            if (_countDrawInfo != null)
            {
                if (_showStoreButton)
                {
                    // The width is the text width plus 78 px with the store icon or 58 px without;
                    // a 42 px number gives 120 or 100. Before Load there is no text, so the width
                    // is 80.
                    Size = new Size((int)_countDrawInfo.Measure.X + 78, Size.Height);
                }
                else
                {
                    Size = new Size((int)_countDrawInfo.Measure.X + 58, Size.Height);
                }
            }
            else
            {
                Size = new Size(80, Size.Height);
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _gameTimer.Update(gameTime);
            if (_countScaleAnimation.IsRunning)
            {
                _countScaleAnimation.Update(gameTime);
                _countScale = new Vector2(1f, _countScaleAnimation.Value);
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }

            var bounds = RenderBounds;
            // The background extends 14 px past each side and 12 px past the top and bottom. It is
            // drawn before base.Draw, so it sits beneath.
            bounds.Inflate(14, 12);
            context.DrawTexture(Theme.ButtonBackgroundTexture, bounds, Color.White);

            base.Draw(context, gameTime);
            var center = RenderBounds.Center.ToVector2();
            // The coin and the number share _countScale, so they squash together; the number
            // starts 40 px in from the coin's left edge.
            context.DrawTexture(Theme.CoinTexture, new Vector2(0, center.Y), Color.White, Angle.Zero, origin: Origin.MiddleLeft, scale: new Vector2(0.4f) * _countScale);
            context.DrawText(_countDrawInfo, new Vector2(40, center.Y), Theme.NormalTextColor, Origin.MiddleLeft, _countScale);
            if (_showStoreButton)
            {
                // The store icon is centred 18 px in from the control's right edge and tinted with
                // the accent colour.
                context.DrawTexture(Theme.StoreButtonTexture, new Vector2(Size.Width - 18, center.Y), Theme.AccentColor2, Angle.Zero, origin: Origin.Center, scale: new Vector2(0.4f) * _countScale);
            }
        }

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

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            // A tap with nothing pending snaps the shown number to the balance before TappedAction
            // runs.
            if (_beginAnimationCount == 0 && _displayQueue.Count == 0)
            {
                _displayCount = _coinCount;
                UpdateDisplayCount();
            }

            TappedAction?.Invoke();
        }
    }
}
