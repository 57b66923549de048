/*
 * A round button for the daily challenge series, fed by DailyChallenge.Instance. UpdateState
 * chooses the textures, the progress and the streak multiplier badge text. Update rewrites the
 * countdown caption only once game time passes the next synchronized tick. Draw places the
 * multiplier badge in the top-right corner. UpdateState sets _nextCountdownUpdate to MinValue so
 * the next Update refreshes the caption at once, or to MaxValue to stop refreshing once the series
 * is complete.
 */
using System;
using NorreTo.Game;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class ChallengeButton : RoundLabelButton
    {
        /// <summary>
        /// Holds the "X{n}" badge text. It stays null until Load, so UpdateState sets no badge
        /// before then; a null Text means no badge is drawn.
        /// </summary>
        private TextDrawInfo _multiplierDrawInfo;
        /// <summary>
        /// Game time after which Update rewrites the caption. MinValue forces a refresh on the next
        /// Update, and MaxValue stops refreshing.
        /// </summary>
        private TimeSpan _nextCountdownUpdate = TimeSpan.MinValue;

        public ChallengeButton()
        {
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public DailyChallenge Series => DailyChallenge.Instance;

        public override void Load()
        {
            base.Load();

            _multiplierDrawInfo = new TextDrawInfo(Theme.NormalFont);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Optimization: Only call Caption on full-second boundaries.
            if (gameTime.TotalGameTime > _nextCountdownUpdate)
            {
                if (!Series.IsComplete)
                {
                    var remainingTime = Series.GetTimeRemaining();
                    Caption = LocalizableString.FormatTimeRemaining(remainingTime);
                }
                // The next tick comes from the shared CountdownSynchronizer.Default rather than
                // from this control's own timing.
                _nextCountdownUpdate = CountdownSynchronizer.Default.NextUpdateGameTime;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            if (_multiplierDrawInfo.Text != null)
            {
                var bounds = RenderBounds;
                // The badge is centred 12 px left of the right edge and 15 px below the top of the
                // render bounds.
                var position = new Vector2(bounds.Right - 12, bounds.Top + 15);
                context.DrawTexture(Theme.CounterBackgroundTexture, position, Theme.CounterBackgroundColor * Opacity, Angle.Zero, origin: Origin.Center, scale: new Vector2(0.75f));
                context.DrawText(_multiplierDrawInfo, new Vector2(position.X, position.Y), Theme.CounterForegroundColor * Opacity, Origin.Center, Vector2.One);
            }
        }

        public void UpdateState()
        {
            var series = Series;
            // A series that is no longer current is reset before its day, completion and progress
            // are read below.
            if (!series.IsCurrent)
            {
                series.Reset();
            }

            var dayOfWeek = series.GetCurrentDayOfWeek();

            // Set button background texture.
            if (series.IsComplete)
            {
                OverlayImage = Theme.TrophyTexture;
                Image = Theme.RoundButtonTexture;
            }
            else
            {
                OverlayImage = null;
                // There is one daily texture per day, indexed by the integer value of the current
                // day.
                Image = Theme.DailyButtonTextures[(int)dayOfWeek];
            }

            // Update completion state.
            if (series.IsComplete)
            {
                Caption = null;
                PercentComplete = 0;
                // With MaxValue, Update never reaches the caption code again, so the cleared
                // caption stays empty until UpdateState runs with an incomplete series.
                _nextCountdownUpdate = TimeSpan.MaxValue;
            }
            else
            {
                PercentComplete = series.GetPercentComplete();
                _nextCountdownUpdate = TimeSpan.MinValue;
            }

            // Update multiplier text.
            if (_multiplierDrawInfo != null)
            {
                var multiplier = series.GetNextStreakMultiplier();
                // A multiplier of 3 gives "X3", while 1 or less shows no badge. Invariant culture
                // keeps the text the same in every locale.
                if (series.IsComplete || multiplier <= 1)
                {
                    _multiplierDrawInfo.Text = null;
                }
                else
                {
                    _multiplierDrawInfo.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "X{0}", multiplier);
                }
            }
        }
    }
}
