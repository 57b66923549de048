/*
 * Shows a total star count as one star-and-number header whose colour is split between silver and
 * gold by the share of gold stars. A tap toggles a smaller breakdown of the silver and gold counts
 * below it. Two full-size count views with the same total sit on top of each other: the gold one
 * behind at full height, and the silver one in front, clipped to a height that shrinks as the gold
 * share grows. UpdateStarCounts stores the counts and the silver share and resizes the clipped
 * view at once. The count views are created in Load, so UpdateStarCounts must run after Load.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using IO = System.IO;
using Microsoft.Xna.Framework;
using ViewModel = MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
	public sealed class StarsHeaderView : Control, ITapGestureDelegate
    {
        /// <summary>
        /// Breakdown views are shown at half size. They are hidden by flattening the height to zero
        /// while keeping half the width.
        /// </summary>
        private static readonly Vector2 DetailViewVisibleScale = new Vector2(0.5f);
        private static readonly Vector2 DetailViewHiddenScale = new Vector2(0.5f, 0);

        private StarCountView _totalSilverView;
        private StarCountView _totalGoldView;
        private StarCountView _silverView;
        private StarCountView _goldView;

        /// <summary>
        /// Silver share of the total, from 0 to 1. It drives the height of the clipped silver view
        /// in MeasureStarViews.
        /// </summary>
        private float _silverPercentage;

        private TapGestureRecognizer _tapRecognizer;
        /// <summary>
        /// Toggled on every tap. Both breakdown views follow it together.
        /// </summary>
        private bool _isDetailViewVisible;

        public StarsHeaderView()
        {
            HitTestVisible = true;
            _tapRecognizer = new TapGestureRecognizer(this, false);
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public void UpdateStarCounts(int totalStarCount, int goldStarCount)
        {
            // Silver stars are the total minus gold and appear only in the breakdown. Both
            // full-size views show the total.
            int silverStarCount = totalStarCount - goldStarCount;
            _totalSilverView.StarCount = totalStarCount;
            _totalGoldView.StarCount = totalStarCount;

            // A zero gold count gives full silver without dividing, which also covers a total of
            // zero. Example: a total of 10 with 4 gold gives a silver share of 0.6.
            if (goldStarCount == 0)
            {
                _silverPercentage = 1;
            }
            else
            {
                _silverPercentage = 1 - ((float)goldStarCount / (float)totalStarCount);
            }

            _silverView.StarCount = silverStarCount;
            _goldView.StarCount = goldStarCount;

            // Resizing here lets the split update without waiting for a new measure pass.
            MeasureStarViews();
        }

        public override void Load()
        {
            base.Load();

            _totalGoldView = new StarCountView()
            {
                IsFullSize = true,
                IsGold = true,
            };
            AddChild(_totalGoldView);

            _totalSilverView = new StarCountView()
            {
                IsFullSize = true,
                Clip = true,
            };
            // Added after the gold view so it draws over it. Clip limits its drawing to its own
            // reduced height, letting the gold view show below it.
            AddChild(_totalSilverView);

            // Breakdown views start collapsed and invisible until the first tap.
            _silverView = new StarCountView()
            {
                Scale = DetailViewHiddenScale,
                Visible = false,
            };
            AddChild(_silverView);

            _goldView = new StarCountView()
            {
                IsGold = true,
                Scale = DetailViewHiddenScale,
                Visible = false,
            };
            AddChild(_goldView);
        }

        public override void Measure()
        {
            base.Measure();
            MeasureStarViews();
            _silverView.Size = new Size(Size.Width, 40);
            _goldView.Size = new Size(Size.Width, 40);
        }

        public override void Arrange()
        {
            base.Arrange();

            _totalSilverView.Position = new Vector2(0, 0);
            _totalGoldView.Position = _totalSilverView.Position;
            _goldView.Position = new Vector2(0, 32);
            // The breakdown sits 32 below the top, just under the header's 32-high row, with gold
            // on the left half and silver on the right.
            _silverView.Position = new Vector2(Size.Width / 2, 32);
        }

        private void MeasureStarViews()
        {
            // The height runs from 3 at a zero silver share to 32 at full silver. With a share of
            // 0.6, 29 times 0.6 truncates to 17, giving 20.
            _totalSilverView.Size = new Size(Size.Width, 3 + (int)(29 * _silverPercentage));
            _totalGoldView.Size = new Size(Size.Width, 32);
        }

        #region Input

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
            ScaleTo(new Vector2(0.9f), System.TimeSpan.Zero, System.TimeSpan.FromMilliseconds(100), null, null, new CubicEase(EasingMode.EaseOut));
        }

        void ITapGestureDelegate.OnEndGesture()
        {
            ScaleTo(Vector2.One, System.TimeSpan.Zero, System.TimeSpan.FromMilliseconds(50), null, null, null);
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            // Both breakdown views receive the same toggled state and animate together.
            _isDetailViewVisible = !_isDetailViewVisible;
            ShowDetailView(_silverView, _isDetailViewVisible);
            ShowDetailView(_goldView, _isDetailViewVisible);
        }

        private void ShowDetailView(StarCountView control, bool show)
        {
            // Both directions animate for 250 ms with the same ease. The callbacks passed to
            // ScaleTo set Visible to true when showing and to false when hiding.
            if (show)
            {
                control.ScaleTo(
                    DetailViewVisibleScale,
                    System.TimeSpan.Zero,
                    System.TimeSpan.FromMilliseconds(250),
                    () => { control.Visible = true; },
                    null,
                    new CubicEase(EasingMode.EaseOut));
            }
            else
            {
                control.ScaleTo(
                    DetailViewHiddenScale,
                    System.TimeSpan.Zero,
                    System.TimeSpan.FromMilliseconds(250),
                    null,
                    () => { control.Visible = false; },
                    new CubicEase(EasingMode.EaseOut));
            }
        }

        #endregion

        #region Subviews

        /// <summary>
        /// Draws a star icon tinted gold or silver, followed by its count. IsFullSize picks the
        /// header icon size and offset.
        /// </summary>
        private sealed class StarCountView : Control
        {
            private TextDrawInfo _countTextDrawInfo;
            private int _starCount;
            public bool IsGold;
            public bool IsFullSize;

            public StarCountView()
            {
            }

            private ThemeManager Theme
            {
                get { return ThemeManager.Instance; }
            }

            public int StarCount
            {
                get { return _starCount; }

                // The count may be set before Load. It is kept in _starCount and applied when Load
                // creates the draw info.
                set
                {
                    _starCount = value;
                    UpdateDrawInfo();
                }
            }

            public override void Load()
            {
                base.Load();

                _countTextDrawInfo = new TextDrawInfo(Theme.LargeFont);
                UpdateDrawInfo();
            }

            private void UpdateDrawInfo()
            {
                if (_countTextDrawInfo != null)
                {
                    // The n0 format adds the culture's digit grouping and no decimals, so 12345
                    // shows as 12,345 under a comma-grouping culture.
                    _countTextDrawInfo.Text = string.Format("{0:n0}", _starCount);
                }
            }

            public override void Draw(DrawContext context, GameTime gameTime)
            {
                base.Draw(context, gameTime);

                Color tintColor = IsGold ? Theme.GoldStarColor : Theme.SilverStarColor;

                // Full-size icons draw at 0.3 scale, 2 pixels lower, and breakdown icons at 0.33
                // from the top-left. In both cases the count text starts 32 pixels to the right.
                if (IsFullSize)
                {
                    context.DrawTexture(
                        Theme.StarCompleteTexture,
                        new Vector2(0, 2),
                        tintColor,
                        Angle.Zero,
                        Origin.TopLeft,
                        new Vector2(0.3f),
                        FlipOptions.None);
                }
                else
                {
                    context.DrawTexture(
                        Theme.StarCompleteTexture,
                        Vector2.Zero,
                        tintColor,
                        Angle.Zero,
                        Origin.TopLeft,
                        new Vector2(0.33f),
                        FlipOptions.None);
                }

                context.DrawText(
                    _countTextDrawInfo,
                    new Vector2(32, -1),
                    tintColor,
                    Origin.TopLeft,
                    Vector2.One);
            }
        }

        #endregion
    }
}
