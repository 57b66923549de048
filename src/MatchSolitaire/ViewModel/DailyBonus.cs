/*
 * Runs a one-level daily series: a Match3 level with a half deck and two suits, whose seed comes
 * from a generator seeded with the day's period number. The period, level and statistics are all
 * stored in Settings. A period is the number of days since the Unix epoch, counted on local time
 * shifted back 3 hours. IsCurrent compares the stored period to today's, and Reset stamps today's
 * period. Ratings are exponentially smoothed with a weight of 0.16 for each new score.
 */
using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.PlatformServices;
using NorreTo.Serialization.PortableBinary;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    public sealed class DailyBonus : GameSeries
    {
        private DailyBonus()
        {
            AllowCustomDeckTheme = true;
        }

        public override string SaveName
        {
            get { return "bonus"; }
        }

        public override float GetPercentComplete()
        {
            // Progress from an earlier day shows as 0 rather than the stored level's progress.
            if (IsCurrent)
                return base.GetPercentComplete();

            return 0;
        }

        private int PeriodSetting
        {
            get { return Settings.Instance.DailyBonusPeriod; }
            set { Settings.Instance.DailyBonusPeriod = value; }
        }

        protected override int LevelSetting
        {
            get { return Settings.Instance.DailyBonusLevel; }
            set { Settings.Instance.DailyBonusLevel = value; }
        }

        private GameSeriesStatistics StatisticsSetting
        {
            get { return Settings.Instance.DailyBonusStatistics; }
            set { Settings.Instance.DailyBonusStatistics = value; }
        }

        /// <summary>
        /// Weight given to the newest score when smoothing the rating. The rest, 0.84, stays with
        /// the previous rating.
        /// </summary>
        const float RatingAlpha = 0.16f;

        public override float GetStreakRating()
        {
            // Seven streak days count as full. A streak of 3 gives about 0.43, and 7 or more gives
            // 1.
            return MathHelper.Clamp(GetStatistics().Streak / 7f, 0, 1);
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
            var currentPeriod = GetCurrentPeriod(); 
            return GameSeriesStatistics.CalculateSmoothedStatisticsForCurrentPeriod(StatisticsSetting, RatingAlpha, currentPeriod, IsComplete);
        }

        private void UpdateStatistics(int updatePeriod, float nextScore)
        {
            // Smooths the stored statistics into the given period with this score, then counts a
            // completion if the series is finished, and saves the result back to Settings.
            var nextStats = GameSeriesStatistics.CalculateSmoothedStatisticsForPeriod(StatisticsSetting, RatingAlpha, updatePeriod, nextScore);

            if (IsComplete)
                nextStats.CompletedCount++;

            StatisticsSetting = nextStats;
        }

        public override float GetRating()
        {
            var statisics = GetStatistics();
            return statisics.Rating;
        }

        public override float GetPredictedWinRating()
        {
            int currentPeriod = GetCurrentPeriod();
            // Smooths through the day before with a score of 0, then blends in the score the
            // current level would give. A rating of 0.5 at level 1 of 1 gives 0.16 × 1 + 0.84 ×
            // 0.5 = 0.58.
            var statistics = GameSeriesStatistics.CalculateSmoothedStatisticsForPeriod(StatisticsSetting, RatingAlpha, currentPeriod - 1, 0);
            var rating = statistics.Rating;

            int numberOfLevels = GetLevelInfos().Count;
            int level = LevelSetting;
            // Level is treated as at least 1, so an unstarted series still predicts the first
            // level's score.
            if (level < 1)
                level = 1;
            float nextScore = (float)level / (float)numberOfLevels;
            rating = RatingAlpha * nextScore + (1 - RatingAlpha) * rating;

            return rating;
        }

        public bool IsCurrent
        {
            get
            {
                int currentPeriod = GetCurrentPeriod();
                return PeriodSetting == currentPeriod;
            }
        }

        public override bool CanStartNewGame
        {
            // Always false: the daily level is fixed, so no new game can be started.
            get { return false; }
        }

        public override void Reset()
        {
            base.Reset();

            var periodIndex = GetCurrentPeriod();
            PeriodSetting = periodIndex;
        }

        public override CutSceneInfo CutSceneInfo
        {
            get
            {
                CutSceneInfo result = new CutSceneInfo()
                {
                    HeaderText = "DAILY BONUS",
                    MainText = GetPeriodDateString(PeriodSetting) ?? "",
                    ButtonText = "That's right",
                };

                return result;
            }
        }

        internal int GetCurrentPeriod()
        {
            // Shifting back 3 hours makes the period change at 03:00 local time. At 02:30 local
            // the period is still one lower than after 03:00.
            var now = DateTime.Now - TimeSpan.FromHours(3); // HACK: use a different time zone
            // Builds a UTC midnight from the shifted local date so subtracting the epoch gives a
            // whole number of days.
            int period = (int)(new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc) - BaseDateTime).TotalDays;
            return period;
        }

        static readonly DateTime BaseDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        RandomSequenceGenerator _random;

        private string GetPeriodDateString(int period)
        {
            return DailyChallengeBase.GetFormattedDate(BaseDateTime.AddDays(period));
        }

        public override RewardInfo GetRewardInfo()
        {
            var reward = Reward.CreateCoinReward(10);
            return new RewardInfo("Daily Bonus Complete!", GetPeriodDateString(PeriodSetting), reward);
        }

        #region IGameLevelInfoProvider

        protected override void CreateLevelInfos()
        {
            var period = PeriodSetting;
            // A stored period of 0 is treated as unset and replaced with today's period before
            // seeding.
            if (period == 0)
            {
                period = GetCurrentPeriod();
                PeriodSetting = period;
            }

            _random = new RandomSequenceGenerator(period, false);
            AddLevelInfo(MatchType.Match3, DeckType.HalfDeck, SuitType.TwoSuits);
        }

        private void AddLevelInfo(MatchType matchType, DeckType deckType, SuitType suitType, GameType gameType = GameType.Open)
        {
            var cardGameParamters = CardGameParameters.Create(matchType, suitType, deckType, gameType);
            // Seed is drawn from the period-seeded generator together with the game parameters.
            var levelInfo = new GameSeriesLevelInfo(SeedGenerator.Instance.NextSeed(_random, cardGameParamters, 16777619), cardGameParamters);
            AddLevelInfo(levelInfo);
        }

        public override string GetLevelDescription(GameSeriesLevelInfo levelInfo)
        {
            return GetLevelDescription("DAILY BONUS", levelInfo);
        }

        protected override CardGame CreateGame(GameSeriesLevelInfo levelInfo)
        {
            return GenerateGame(levelInfo);
        }

        #endregion

        public override void CompleteLevel()
        {
            base.CompleteLevel();

            float percentComplete = GetPercentComplete();
            // Statistics are updated for the period one below the stored one, with the series'
            // percent complete as the score.
            int period = PeriodSetting - 1;
            UpdateStatistics(period, percentComplete);
        }
        /// <summary>
        /// Single shared instance. The constructor is private, so there is no other way to get one.
        /// </summary>
        public static readonly DailyBonus Instance = new DailyBonus();
    }
}
