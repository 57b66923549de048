/*
 * Draws a bar chart from an integer series, scaled so the tallest bar fills the control's height,
 * with a baseline and a pointer marking a highlight value along the horizontal axis. SetSeries
 * stores the series and its maximum, and SetHighlightValue stores the value; both invalidate the
 * layout so that Measure recomputes the bar rectangles and the pointer position, which Draw then
 * renders. Clear resets all state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Localization;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class HistogramView : Control
    {
        private int[] _seriesValues;
        /// <summary>
        /// Stays 0 when the series is null or empty or has no positive value; in that case Measure
        /// builds no bars.
        /// </summary>
        private int _maxSeriesValue;
        private Rectangle[] _bars;
        private Rectangle _background;
        private int _barsLeft;
        private int _barsRight;
        private int _highlightValue;
        private Vector2 _highlightPosition;

        public HistogramView()
        {
        }

        public void Clear()
        {
            _seriesValues = null;
            _maxSeriesValue = 0;
            _bars = null;
            _barsLeft = 0;
            _barsRight = Size.Width;
            _highlightValue = 0;
            _highlightPosition = Vector2.Zero;
        }

        public void SetSeries(int[] series)
        {
            if (series == null)
            {
                _seriesValues = null;
                _maxSeriesValue = 0;
            }
            else
            {
                // The maximum starts at 0, so negative values can never become the maximum.
                int max = 0;
                for (int i = 0; i < series.Length; i++)
                {
                    if (series[i] > max) { max = series[i]; }
                }
                // The caller's array is kept as given, and Measure reads it again on every layout
                // pass.
                _seriesValues = series;
                _maxSeriesValue = max;
            }
            InvalidateLayout();
        }

        public void SetHighlightValue(int value)
        {
            _highlightValue = value;
            InvalidateLayout();
        }

        public override void Measure()
        {
            base.Measure();
            int[] seriesValues = _seriesValues;
            int maxSeriesValue = _maxSeriesValue;
            if (seriesValues != null && seriesValues.Length > 0 && maxSeriesValue > 0)
            {
                Rectangle[] bars = new Rectangle[seriesValues.Length];
                // Pixels per unit of value; for example, a height of 100 with a maximum of 50
                // gives 2 pixels per unit.
                float barPixelsPerUnit = (float)Size.Height / maxSeriesValue;
                // Bars share an integer width, and the leftover pixels are split on both sides; a
                // width of 305 with 10 values gives bars 30 wide, a total of 300, a left edge of 2
                // and a right edge of 302.
                int barWidth = Size.Width / seriesValues.Length;
                int barsTotalWidth = barWidth * seriesValues.Length;
                _barsLeft = (Size.Width - barsTotalWidth) / 2;
                _barsRight = _barsLeft + barsTotalWidth;
                float x = _barsLeft;
                for (int i = 0; i < seriesValues.Length; i++)
                {
                    // The height is truncated toward zero, and each bar grows upward from the
                    // bottom edge.
                    int barHeight = (int)(seriesValues[i] * barPixelsPerUnit);
                    bars[i] = new Rectangle((int)x, Size.Height - barHeight, barWidth, barHeight);
                    x += barWidth;
                }
                _bars = bars;
                _background = new Rectangle(_barsLeft, 0, barsTotalWidth, Size.Height);
                // Each bar is treated as spanning 500 coins, so the pointer's X maps the highlight
                // value proportionally; with 10 bars over 300 pixels, a value of 1250 lands at 2 +
                // 300 * 1250 / 5000 = 77, 2 pixels below the baseline.
                int totalCoins = seriesValues.Length * 500;
                _highlightPosition = new Vector2(_barsLeft + (float)(barsTotalWidth * _highlightValue) / totalCoins, Size.Height + 2);
            }
            else
            {
                // Without bars, Draw skips the pointer, and the baseline spans the full width.
                _bars = null;
                _highlightPosition = Vector2.Zero;
                _barsLeft = 0;
                _barsRight = Size.Width;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            Color foregroundColor = ForegroundColor;
            // The baseline is drawn even when there are no bars.
            context.DrawLine(new Vector2(_barsLeft, Size.Height), new Vector2(_barsRight, Size.Height), foregroundColor, 1);
            var bars = _bars;
            if (bars != null)
            {
                foreach (var bar in bars)
                {
                    context.DrawRectangle(bar, foregroundColor);
                }
                // The pointer is drawn at half scale and hangs below the baseline from its
                // top-center point.
                context.DrawTexture(ThemeManager.Instance.HistogramPointerTexture, _highlightPosition, foregroundColor, Angle.Zero, Origin.TopCenter, new Vector2(0.5f));
            }
        }
    }
}
