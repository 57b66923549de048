/*
 * Base for a game series with one challenge per day. Days are counted as whole days since the Unix
 * epoch from the local clock shifted back three hours, so each new day starts at 3 AM local time.
 * The stored period marks which day the current progress belongs to. Statistics are smoothed
 * exponentially with weight 0.16: they are updated when a level completes and recomputed for the
 * current day when read. The period also seeds a per-day random generator, so a given day and salt
 * always yield the same sequence.
 */
using System;
using Microsoft.Xna.Framework;
using NorreTo.PlatformServices;
using System.Collections.Generic;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    public abstract class DailyChallengeBase: GameSeries
    {
        private static readonly DateTime BaseDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Weight of the newest period's score in the exponential smoothing of the rating.
        /// </summary>
        private const float RatingAlpha = 0.16f;

        protected abstract int PeriodSetting { get; set; }
        protected abstract GameSeriesStatistics StatisticsSetting { get; set; }

        protected DailyChallengeBase()
        {
            this.AllowCustomDeckTheme = true;
        }

        /// <summary>
        /// Progress that belongs to an earlier day reads as 0 percent.
        /// </summary>
        public override float GetPercentComplete()
        {
            if (this.IsCurrent)
                return base.GetPercentComplete();
            return 0;
        }

        public override float GetStreakRating()
        {
            // A streak of 7 or more days gives the full rating; for example, 3 days gives about
            // 0.43.
            return MathHelper.Clamp(GetStatistics().Streak / 7.0f, 0, 1);
        }

        public override int GetStreakCount()
        {
            return GetStatistics().Streak;
        }

        public override int GetCompletedCount()
        {
            return GetStatistics().CompletedCount;
        }

        public GameSeriesStatistics GetStatistics()
        {
            int currentPeriod = GetCurrentPeriod();
            GameSeriesStatistics statistics = GameSeriesStatistics.CalculateSmoothedStatisticsForCurrentPeriod(
                this.StatisticsSetting, RatingAlpha, currentPeriod, this.IsComplete);
            return statistics;
        }

        /// <summary>
        /// Folds the score into the stored statistics for the given period, counts a completion
        /// when the series is complete, and writes the result back.
        /// </summary>
        void UpdateStatistics(int updatePeriod, float nextScore)
        {
            GameSeriesStatistics statistics = GameSeriesStatistics.CalculateSmoothedStatisticsForPeriod(
                this.StatisticsSetting, RatingAlpha, updatePeriod, nextScore);
            if (this.IsComplete)
                statistics.CompletedCount++;
            this.StatisticsSetting = statistics;
        }

        public override float GetRating()
        {
            return GetStatistics().Rating;
        }

        /// <summary>
        /// Takes the smoothed rating for the previous period, computed with a score of 0, then
        /// blends in the fraction of levels reached, counting a level below 1 as 1. Example: rating
        /// 0.5 and level 3 of 10 give 0.16 × 0.3 + 0.84 × 0.5 = 0.468.
        /// </summary>
        public override float GetPredictedWinRating()
        {
            int currentPeriod = GetCurrentPeriod();
            float currentRating = GameSeriesStatistics.CalculateSmoothedStatisticsForPeriod(
                this.StatisticsSetting, RatingAlpha, currentPeriod - 1, 0).Rating;
            
            List<GameSeriesLevelInfo> levelInfos = this.GetLevelInfos();
            int levelSetting = this.LevelSetting;
            if (levelSetting < 1)
                levelSetting = 1;
            float potentialRating = (float) levelSetting / levelInfos.Count;
            currentRating = RatingAlpha * potentialRating + (1 - RatingAlpha) * currentRating;
            return currentRating;
        }

        public bool IsCurrent
        {
            get
            {
                int period = GetCurrentPeriod();
                return PeriodSetting == period;
            }
        }


        public override bool CanStartNewGame => false;

        /// <summary>
        /// Starting over ties the progress to today's period.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.PeriodSetting = GetCurrentPeriod();
        }

        internal int GetCurrentPeriod()
        {
            // Subtracting three hours makes times before 3 AM count as the previous day; the date
            // is then labelled UTC so subtracting the epoch gives a whole day count.
            DateTime now = DateTime.Now - TimeSpan.FromHours(3);
            DateTime date = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc);
            return (int)(date - BaseDateTime).TotalDays;
        }

        public static string GetFormattedDate(DateTime date)
        {
#pragma warning disable 652
            return LocalizableString.ToUpper(String.Format(LocalizableString.CurrentCulture,
                                                           LocalizableString.Localize("{0:dddd\nMMMM d, yyyy}"),
                                                           date));
#pragma warning restore 652
        }

        protected string GetPeriodDateString(int period)
        {
            return GetFormattedDate(BaseDateTime.AddDays(period));
        }

        /// <summary>
        /// Time until the next 3 AM local boundary: midnight of the shifted date plus 27 hours,
        /// minus the current time.
        /// </summary>
        public TimeSpan GetTimeRemaining()
        {
            DateTime now = DateTime.Now - TimeSpan.FromHours(3);
            DateTime tomorrow = now.Date.AddHours(27);
            return tomorrow - DateTime.Now;
        }

        /// <summary>
        /// A zero period is replaced by today's period and stored. The seed is the absolute value
        /// of period × salt, falling back to the salt when that product is 0.
        /// </summary>
        protected RandomSequenceGenerator GetPeriodRandom(int salt)
        {
            int periodSetting = this.PeriodSetting;
            if (periodSetting == 0)
            {
                periodSetting = GetCurrentPeriod();
                this.PeriodSetting = periodSetting;
            }

            int seed = Math.Abs(periodSetting * salt);
            if (seed == 0)
                seed = salt;
            return new RandomSequenceGenerator(seed, false);
        }

        protected override CardGame CreateGame(GameSeriesLevelInfo levelInfo)
        {
            return this.GenerateGame(levelInfo);
        }

        /// <summary>
        /// The score comes from GetPercentComplete, which is 0 when the stored period is not today,
        /// and is recorded against the period before the stored one.
        /// </summary>
        public override void CompleteLevel()
        {
            base.CompleteLevel();

            float score = this.GetPercentComplete();
            int updatePeriod = PeriodSetting - 1;
            UpdateStatistics(updatePeriod, score);
        }
    }
}
