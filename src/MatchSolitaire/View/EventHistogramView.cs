/*
 * A horizontal bar chart of four team scores. SetSeries stores the score array and its maximum and
 * invalidates layout. Measure fills one HistogramBarInfo per team, sorts them by descending score
 * and lays out a HistogramBarControl per row. Each row has a width proportional to its score, a
 * team suit icon and a number. A tap of at least 250 ms toggles the numbers between absolute
 * scores and differences from the leader. Load must run before Measure, since it creates the bar
 * infos and controls.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using System;

namespace MatchSolitaire.View
{
    public sealed class EventHistogramView : Control, ITapGestureDelegate
    {
        private const int TeamCount = 4;

        /// <summary>
        /// The array is stored as passed; its maximum is computed once, in SetSeries.
        /// </summary>
        private int[] _seriesValues;
        private int _maxSeriesValue;
        private HistogramBarInfo[] _barInfos;
        private HistogramBarControl[] _barControls;
        private bool _showRelativeScores;
        private TapGestureRecognizer _tapRecognizer;

        public EventHistogramView()
        {
            _tapRecognizer = new TapGestureRecognizer(this)
            {
                MinimumTapTime = TimeSpan.FromMilliseconds(250),
            };
            HitTestVisible = true;
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public void SetSeries(int[] series)
        {
            if (series == null)
            {
                _seriesValues = null;
                _maxSeriesValue = 0;
            }
            else
            {
                // The maximum starts at 0, so an empty or all-negative series gives 0, and every
                // bar is then 1 px wide.
                var maxValue = 0;
                for (int i = 0; i < series.Length; ++i)
                {
                    if (series[i] > maxValue)
                    {
                        maxValue = series[i];
                    }
                }
                _seriesValues = series;
                _maxSeriesValue = maxValue;
            }
            InvalidateLayout();
        }

        public override void Load()
        {
            base.Load();

            _barInfos = new HistogramBarInfo[TeamCount];
            _barControls = new HistogramBarControl[TeamCount];
            _barControls[0] = new HistogramBarControl();
            AddChild(_barControls[0]);
            _barControls[1] = new HistogramBarControl();
            AddChild(_barControls[1]);
            _barControls[2] = new HistogramBarControl();
            AddChild(_barControls[2]);
            _barControls[3] = new HistogramBarControl();
            AddChild(_barControls[3]);
        }

        public override void Measure()
        {
            base.Measure();

            var series = _seriesValues;
            var maxValue = _maxSeriesValue;

            // Only a series of exactly four scores is drawn; anything else hides all four bars.
            if (series != null && series.Length == TeamCount)
            {
                // The row height is truncated; a height of 130 gives 32 px rows, a 128 px chart
                // and a 1 px top offset from centring.
                var barHeight = Size.Height / TeamCount;
                var barsSize = new Size(Size.Width, barHeight * TeamCount);
                var barLocation = new Point(Size.Width / 2, Size.Height / 2);
                var barsBounds = new Rectangle(
                    barLocation.X - barsSize.Width / 2,
                    barLocation.Y - barsSize.Height / 2,
                    barsSize.Width,
                    barsSize.Height);

                // Series index i belongs to team i + 1. The infos are filled in the order 4, 2, 3,
                // 1 and then sorted by score.
                _barInfos[0].TeamId = 4;
                _barInfos[0].Color = Theme.TeamColors[3];
                _barInfos[0].Score = series[3];

                _barInfos[1].TeamId = 2;
                _barInfos[1].Color = Theme.TeamColors[1];
                _barInfos[1].Score = series[1];

                _barInfos[2].TeamId = 3;
                _barInfos[2].Color = Theme.TeamColors[2];
                _barInfos[2].Score = series[2];

                _barInfos[3].TeamId = 1;
                _barInfos[3].Color = Theme.TeamColors[0];
                _barInfos[3].Score = series[0];

                // Sorts by descending score, so the leader is the top row. Array.Sort is not
                // stable, so tied teams may appear in any order.
                Array.Sort(_barInfos, delegate (HistogramBarInfo a, HistogramBarInfo b)
                {
                    var scoreCompare = b.Score.CompareTo(a.Score);
                    return scoreCompare;
                });

                var width = GetBarWidth(barsBounds.Width, _barInfos[0].Score, maxValue);
                // Each row is inset 2 px at the top and bottom, so a bar is 4 px shorter than its
                // row.
                _barInfos[0].Bounds = new Rectangle(barsBounds.Left, barsBounds.Top + 2, width, barHeight - 4);

                width = GetBarWidth(barsBounds.Width, _barInfos[1].Score, maxValue);
                _barInfos[1].Bounds = new Rectangle(barsBounds.Left, barsBounds.Top + barHeight + 2, width, barHeight - 4);

                width = GetBarWidth(barsBounds.Width, _barInfos[2].Score, maxValue);
                _barInfos[2].Bounds = new Rectangle(barsBounds.Left, barsBounds.Top + 2 * barHeight + 2, width, barHeight - 4);

                width = GetBarWidth(barsBounds.Width, _barInfos[3].Score, maxValue);
                _barInfos[3].Bounds = new Rectangle(barsBounds.Left, barsBounds.Top + 3 * barHeight + 2, width, barHeight - 4);

                for (int i = 0; i < TeamCount; ++i)
                {
                    _barControls[i].Size = new Size(_barInfos[i].Bounds.Width, _barInfos[i].Bounds.Height);
                    _barControls[i].Position = new Vector2(_barInfos[i].Bounds.Left, _barInfos[i].Bounds.Top);
                    _barControls[i].BackgroundColor = _barInfos[i].Color;
                    _barControls[i].Icon = Theme.TeamSuitTextures[_barInfos[i].TeamId - 1];
                    int value;
                    // In relative mode the leader, and any team tied with it, shows its score,
                    // while the others show a negative gap. With a maximum of 120, a score of 90
                    // shows -30.
                    if (!_showRelativeScores || _barInfos[i].Score == maxValue)
                    {
                        value = _barInfos[i].Score;
                    }
                    else
                    {
                        value = _barInfos[i].Score - maxValue;
                    }
                    _barControls[i].Label = string.Format(LocalizableString.CurrentCulture, "{0}", value);
                    _barControls[i].Visible = true;
                }
            }
            else
            {
                for (int i = 0; i < TeamCount; ++i)
                {
                    _barControls[i].Visible = false;
                }
            }
        }

        /// <summary>
        /// Toggles between absolute and relative numbers; invalidating layout makes Measure rewrite
        /// the labels.
        /// </summary>
        private void ToggleView()
        {
            _showRelativeScores = !_showRelativeScores;
            InvalidateLayout();
        }

        /// <summary>
        /// Same scaling as the event button's bar height: the width is truncated and clamped to
        /// 1..maxWidth. A maximum of 0 or less makes every bar 1 px.
        /// </summary>
        private int GetBarWidth(int maxWidth, double score, double highScore)
        {
            if (highScore <= 0) // avoid divide by zero
            {
                return 1;
            }

            return MathHelper.Clamp((int)(maxWidth * (score / highScore)), 1, maxWidth);
        }

        public void ApplyTheme()
        {
            for (int i = 0; i < TeamCount; ++i)
            {
                _barControls[i].ApplyTheme();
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
            ToggleView();
        }

        /// <summary>
        /// One chart row. It draws its background bar texture tinted with the team colour, and
        /// holds a suit icon on the left and a right-aligned number.
        /// </summary>
        private sealed class HistogramBarControl : Control
        {
            private NorreTo.Game.Controls.Image _icon;
            private Label _label;
            private string _labelText;

            private ThemeManager Theme => ThemeManager.Instance;

            public override void Load()
            {
                base.Load();

                _icon = new NorreTo.Game.Controls.Image
                {
                    Origin = Origin.MiddleLeft,
                    ImageOrigin = Origin.Center,
                };
                AddChild(_icon);

                _label = new Label
                {
                    Font = Theme.NormalFont,
                    Origin = Origin.MiddleLeft,
                    TextOrigin = Origin.MiddleRight,
                    Text = _labelText,
                };
                AddChild(_label);
            }

            public TextureAsset Icon
            {
                // The getter copes with a call before Load; the setter needs _icon, so it requires
                // Load.
                get { return _icon?.Source; }
                set { _icon.Source = value; }
            }

            public string Label
            {
                get { return _labelText; }
                set
                {
                    // The text is cached, so a label set before Load is applied when the Label
                    // control is created.
                    _labelText = value;
                    if (_label != null)
                    {
                        _label.Text = value;
                    }
                }
            }

            public override void Measure()
            {
                base.Measure();
                _icon.Size = new Size(Size.Height);
                // The icon is a square of the row height. The label is Width - 25 - Height wide
                // but at least 35, so a 200 x 28 row gives a 147 px label.
                _label.Size = new Size(Math.Max(Size.Width - 5 - 20 - Size.Height, 35), Size.Height);
            }

            public override void Arrange()
            {
                base.Arrange();
                _icon.Position = new Vector2(5, Size.Height / 2);
                // The label starts 10 px after the icon, which sits 5 px in. With the width from
                // Measure, it ends 10 px before the row's right edge unless the 35 px minimum
                // applies.
                _label.Position = new Vector2(5 + _icon.Size.Width + 10, Size.Height / 2);
            }

            public void ApplyTheme()
            {
                _label.ForegroundColor = Theme.NormalTextColor;
                _icon.ForegroundColor = Theme.ImageTintColor;
            }

            public override void Draw(DrawContext context, GameTime gameTime)
            {
                context.DrawTexture(Theme.HorizontalBarTexture, RenderBounds, BackgroundColor);
            }
        }

        /// <summary>
        /// Team, score, rectangle and colour of one row, filled and sorted in Measure.
        /// </summary>
        private struct HistogramBarInfo
        {
            internal int TeamId;
            internal int Score;
            internal Rectangle Bounds;
            internal Color Color;
        }
    }
}
