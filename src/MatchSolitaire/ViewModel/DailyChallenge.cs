using System;
using System.Linq;
using NorreTo.Diagnostics;
using NorreTo.PlatformServices;
using MatchSolitaire.Model;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Maintains the state of all daily challenge games.
    /// </summary>
    public sealed class DailyChallenge : GameSeries
    {
        /// <summary>
        /// Gets the one-and-only instance of this type.
        /// </summary>
        /// <value>The <see cref="DailyChallenge"/> instance.</value>
        public static readonly DailyChallenge Instance = new DailyChallenge();
        private static readonly DateTime BaseDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private RandomSequenceGenerator _random;
        /// <summary>
        /// Weight of the newest score in the smoothed rating. Each older score keeps 0.84 of its
        /// weight per step.
        /// </summary>
        private const float RatingAlpha = 0.16f;

        private DailyChallenge()
        {
            AllowCustomDeckTheme = true;
        }

        /// <summary>Gets the save name.</summary>
        /// <value>The save name.</value>
        public override string SaveName => "daily";

        #region Settings

        private int PeriodSetting
        {
            get => Settings.Instance.DailyPeriod;
            set => Settings.Instance.DailyPeriod = value;
        }

        /// <summary>
        /// Gets the current level.
        /// </summary>
        /// <value>The level.</value>
        protected override int LevelSetting
        {
            get => Settings.Instance.DailyLevel;
            set => Settings.Instance.DailyLevel = value;
        }

        /// <summary>
        /// Gets the game series statistics.
        /// </summary>
        private GameSeriesStatistics StatisticsSetting
        {
            get => Settings.Instance.DailyStatistics;
            set => Settings.Instance.DailyStatistics = value;
        }

        #endregion

        /// <summary>
        /// Gets the percentage complete.
        /// </summary>
        /// <returns>System.Single.</returns>
        public override float GetPercentComplete()
        {
            // Progress stored under an earlier day's period reports as zero rather than carrying
            // over.
            if (IsCurrent)
                return base.GetPercentComplete();
            return 0;
        }

        /// <summary>
        /// Gets the streak rating.
        /// </summary>
        /// <returns>Single.</returns>
        public override float GetStreakRating()
        {
            // The rating is full at a streak of seven or more days, and a 3-day streak gives about
            // 0.43.
            return MathHelper.Clamp(GetStatistics().Streak / 7f, 0, 1);
        }

        /// <summary>
        /// Gets the current daily challenge streak.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public override int GetStreakCount()
        {
            return GetStatistics().Streak;
        }

        public override int GetCompletedCount()
        {
            return GetStatistics().CompletedCount;
        }

        /// <summary>
        /// Gets the statistics.
        /// </summary>
        /// <returns>GameSeriesStatistics.</returns>
        public GameSeriesStatistics GetStatistics()
        {
            var currentPeriod = GetCurrentPeriod();

            return GameSeriesStatistics.CalculateSmoothedStatisticsForCurrentPeriod(StatisticsSetting, RatingAlpha, currentPeriod, IsComplete);
        }

        /// <summary>
        /// Updates the statistics.
        /// </summary>
        /// <param name="updatePeriod">The update period.</param>
        /// <param name="nextScore">The next score.</param>
        private void UpdateStatistics(int updatePeriod, float nextScore)
        {
            var statistics = GameSeriesStatistics.CalculateSmoothedStatisticsForPeriod(StatisticsSetting, RatingAlpha, updatePeriod, nextScore);
            // The tolerance lets a float progress value just under 1 still count as a completed
            // day. Partial days add to the rating but not to the count.
            if (nextScore >= 0.999f)
                statistics.CompletedCount++;
            StatisticsSetting = statistics;
        }

        /// <summary>
        /// Gets the values used for synchronizing the statistics.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <param name="level">The level.</param>
        /// <param name="statistics">The statistics.</param>
        public void GetSyncStatistics(out int period, out int level, out GameSeriesStatistics statistics)
        {
            period = PeriodSetting;
            level = LevelSetting;
            statistics = StatisticsSetting;
        }

        /// <summary>
        /// Merges the specified synchronized values into the local statistics.
        /// </summary>
        public void SyncStatistics(int dailyPeriod, int dailyLevel, int dailyCount, int streakPeriod, int streakCount, float streakScore, float streakRating)
        {
            // A later remote period wins outright. Within the same period the higher level wins,
            // so progress only moves forward.
            if (dailyPeriod > PeriodSetting || dailyPeriod == PeriodSetting && dailyLevel > LevelSetting)
            {
                Trace.Write(TraceFilter.Instance.GetFilterId("Synch"), FormattableString.Invariant($"Syncing daily level (Period: {PeriodSetting}->{dailyPeriod} Level: {LevelSetting}->{dailyLevel}"));
                PeriodSetting = dailyPeriod;
                LevelSetting = dailyLevel;
            }

            var statistics = StatisticsSetting;
            // A newer remote streak replaces the local record entirely, except that the completed
            // count keeps the larger of both sides.
            if (streakPeriod > statistics.Period)
            {
                Trace.Write(TraceFilter.Instance.GetFilterId("Synch"), FormattableString.Invariant($"Syncing new daily streak (Period: {statistics.Period}->{streakPeriod} Streak: {statistics.Streak}->{streakCount} Score: {statistics.NextPeriodScore}->{streakScore})"));
                var syncStatistics = new GameSeriesStatistics(streakPeriod, streakRating, streakCount, streakScore, Math.Max(statistics.CompletedCount, dailyCount));
                StatisticsSetting = syncStatistics;
            }
            else if (streakPeriod == statistics.Period)
            {
                // In the same period each field takes the maximum, so merging the same values
                // twice changes nothing.
                var updatedStatistics = new GameSeriesStatistics(statistics.Period, Math.Max(statistics.Rating, streakRating), Math.Max(statistics.Streak, streakCount), Math.Max(statistics.NextPeriodScore, streakScore), Math.Max(statistics.CompletedCount, dailyCount));
                if (updatedStatistics != statistics)
                {
                    Trace.Write(TraceFilter.Instance.GetFilterId("Synch"), FormattableString.Invariant($"Syncing updated daily streak (Period: {statistics.Period}->{updatedStatistics.Period} Streak: {statistics.Streak}->{updatedStatistics.Streak} Score: {statistics.NextPeriodScore}->{updatedStatistics.NextPeriodScore})"));
                    StatisticsSetting = updatedStatistics;
                }
            }
            else if (dailyCount > statistics.CompletedCount)
            {
                // An older remote streak is ignored, and only a larger completed count is taken
                // from it.
                Trace.Write(TraceFilter.Instance.GetFilterId("Synch"), FormattableString.Invariant($"Syncing daily count (Count: {statistics.CompletedCount}->{dailyCount})"));
                var syncStatistics = new GameSeriesStatistics(statistics.Period, statistics.Rating, statistics.Streak, statistics.NextPeriodScore, dailyCount);
                StatisticsSetting = syncStatistics;
            }
        }

        /// <summary>
        /// Gets the rating.
        /// </summary>
        /// <returns>System.Single.</returns>
        public override float GetRating()
        {
            return GetStatistics().Rating;
        }

        /// <summary>
        /// Gets the predicted rating if the current daily challenge is won.
        /// </summary>
        /// <returns>System.Single.</returns>
        public override float GetPredictedWinRating()
        {
            // Treat rating as last day daily + potential remaining score 

            var currentPeriod = GetCurrentPeriod();
            // Smooths the stored record forward to the day before today with a score of zero, then
            // blends in today's level as if it were won.
            var statistics = GameSeriesStatistics.CalculateSmoothedStatisticsForPeriod(StatisticsSetting, RatingAlpha, currentPeriod - 1, 0);
            var lastPeriodRating = statistics.Rating;

            var levelInfos = GetLevelInfos();
            var level = LevelSetting;
            // A fresh day with no level reached yet still predicts credit for one level.
            if (level < 1)
                level = 1;

            // For example, level 2 of 3 after a prior rating of 0.5 gives 0.16 × 0.667 + 0.84 ×
            // 0.5 ≈ 0.527.
            var levelRating = (float)level / levelInfos.Count;
            lastPeriodRating = RatingAlpha * levelRating + (1 - RatingAlpha) * lastPeriodRating;

            return lastPeriodRating;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is the current daily challenge.
        /// </summary>
        /// <value><c>true</c> if this instance is current; otherwise, <c>false</c>.</value>
        public bool IsCurrent
        {
            get
            {
                var currentPeriod = GetCurrentPeriod();
                return PeriodSetting == currentPeriod;
            }
        }

        /// <summary>Gets a value indicating whether this instance can start a new game.</summary>
        /// <value>
        /// <c>true</c> if this instance can start new game; otherwise, <c>false</c>.
        /// </value>
        public override bool CanStartNewGame => false;

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public override void Reset()
        {
            // Advance period setting
            base.Reset();
            // Moves the stored period to today after the base reset, so IsCurrent becomes true.
            PeriodSetting = GetCurrentPeriod();
        }

        /// <summary>Gets the cut scene information.</summary>
        /// <value>The cut scene information.</value>
        public override CutSceneInfo CutSceneInfo => new CutSceneInfo
        {
            HeaderText = LocalizableString.Localize("DAILY CHALLENGE COMPLETE!"),
            MainText = GetPeriodDateString(PeriodSetting),
            ButtonText = LocalizableString.Localize("THAT'S RIGHT")
        };

        internal int GetCurrentPeriod()
        {
            var date = DateTime.Now - TimeSpan.FromHours(3); // local offset for daily time
            // Periods are whole days counted from BaseDateTime. The local calendar date is rebuilt
            // as UTC, so subtracting the UTC base gives an exact day count. Because of the 3-hour
            // shift, the period advances at 03:00 local time, so at 02:30 it still has the
            // previous day's value.
            return (int)(new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Utc) - BaseDateTime).TotalDays;
        }

        public TimeSpan GetTimeRemaining()
        {
            var date = DateTime.Now - TimeSpan.FromHours(3); // Local offset for daily time
            // date.Date is the start of the current period moved back 3 hours, so adding 27 hours
            // lands on the next 03:00 boundary. At 10:00 this gives 17 hours, and at 01:00 it
            // gives 2 hours.
            return date.Date.AddHours(24+3) - DateTime.Now;
        }

        public DayOfWeek GetCurrentDayOfWeek()
        {
            return (DateTime.Now - TimeSpan.FromHours(3)).DayOfWeek; // local offset for daily time
        }

        private string GetPeriodDateString(int period)
        {
            return DailyChallengeBase.GetFormattedDate(BaseDateTime.AddDays(period));
        }

        /// <summary>
        /// Gets the reward for completing the daily challenge.
        /// </summary>
        /// <returns>RewardInfo.</returns>
        public override RewardInfo GetRewardInfo()
        {
            var reward = Reward.CreateCoinReward(20);
            return new RewardInfo(LocalizableString.Localize("Daily Challenge Complete!"), GetPeriodDateString(PeriodSetting), reward);
        }

        /// <summary>
        /// Creates the levels of the current period, from easy to hard, each with a chance of a power-up.
        /// </summary>
        protected override void CreateLevelInfos()
        {
            var period = PeriodSetting;
            // Zero means no period has been stored yet. It is replaced with today and persisted
            // before the levels are built.
            if (period == 0)
            {
                period = GetCurrentPeriod();
                PeriodSetting = period;
            }

            // The seed depends only on the period, so every player gets the same levels on the
            // same day. AddLevelInfo also consumes _random, so adding, removing or reordering
            // these calls changes every day's deals and power-ups.
            _random = new RandomSequenceGenerator(period * 7919, false);
            // Weights are none, sink, wild, collect and hint. The chance of no power-up falls from
            // 3 in 7 to 1 in 5 as levels get harder.
            AddLevelInfo(MatchType.Match3, DeckType.MiniDeck, SuitType.OneSuit, GameType.Open, ChoosePowerUp(_random, 3, 1, 1, 1, 1));
            AddLevelInfo(MatchType.Match3, DeckType.HalfDeck, SuitType.TwoSuits, GameType.Open, ChoosePowerUp(_random, 2, 1, 1, 1, 1));
            AddLevelInfo(MatchType.Match3, DeckType.FullDeck, SuitType.TwoSuits, GameType.Open, ChoosePowerUp(_random, 1, 1, 1, 1, 1));
        }

        private CollectibleId ChoosePowerUp(RandomSequenceGenerator random, int noneWeight, int sinkWeight, int wildWeight, int collectWeight, int hintWeight)
        {
            return Journey.ChoosePowerUp(random, noneWeight, sinkWeight, wildWeight, collectWeight, hintWeight);
        }
        
        private void AddLevelInfo(MatchType matchType, DeckType deckType, SuitType suitType, GameType gameType = GameType.Open, CollectibleId collectibleId = CollectibleId.None)
        {
            var parameters = CardGameParameters.Create(matchType, suitType, deckType, gameType);
            var levelInfo = new GameSeriesLevelInfo(SeedGenerator.Instance.NextSeed(_random, parameters), parameters);
            if (collectibleId != CollectibleId.None)
                levelInfo.AddCollectible(collectibleId);
            var coinCount = Journey.GetCoinCountForGameParameters(parameters);
            levelInfo.AddCollectibles(CollectibleId.Coin, coinCount);
            AddLevelInfo(levelInfo);
        }

        /// <summary>
        /// Gets the level description.
        /// </summary>
        /// <param name="levelInfo">The level information.</param>
        /// <returns>String.</returns>
        public override string GetLevelDescription(GameSeriesLevelInfo levelInfo)
        {
            return GetLevelDescription(LocalizableString.Formattable($"DAILY {levelInfo.Level} OF {GetLevelInfos().Count}"), levelInfo);
        }

        /// <summary>
        /// Creates the game.
        /// </summary>
        /// <param name="levelInfo">The level information.</param>
        /// <returns>CardGame.</returns>
        protected override CardGame CreateGame(GameSeriesLevelInfo levelInfo)
        {
            return GenerateGame(levelInfo);
        }

        /// <summary>
        /// Marks the level completed.
        /// </summary>
        public override void CompleteLevel()
        {
            base.CompleteLevel();

            var percentComplete = GetPercentComplete();
            // Statistics are recorded against the period before PeriodSetting, the same offset
            // GetPredictedWinRating uses.
            var updatePeriod = PeriodSetting - 1;
            UpdateStatistics(updatePeriod, percentComplete);

            if (IsComplete)
            {
                // The reminder names a streak one longer than GetStreakCount returns.
                var streak = GetStreakCount() + 1;
                // Scheduled for 19:00 local time on the next calendar day.
                var time = DateTime.Today.AddDays(1).AddHours(19);
                NotificationService.Instance.TryScheduleLocalNotification("com.draritia.matchsolitaire.dailychallenge", time,
                    LocalizableString.Localize("Daily Challenge Time!"), LocalizableString.Formattable($"Play the Daily Challenge soon to save your {streak}-day streak!"));
            }
        }
    }
}
