/*
 * Builds and tracks a weekly challenge: a list of 30 levels generated from the stored period,
 * running through eight buckets of game parameters from small decks up to full-deck match-four
 * games. The period is kept in Settings and set to the current one on Reset or on the first level
 * generation. IsCurrent compares it with the current period, and progress counts only while the
 * two match. Finishing a level records the percent complete in linear statistics, from which
 * rating, streak and completed counts are read.
 */
namespace MatchSolitaire.ViewModel
{
    using NorreTo.PlatformServices;
    using Microsoft.Xna.Framework;
    using MatchSolitaire.Model;
    using System;
    using System.Collections.Generic;

    public sealed partial class WeeklyChallenge : GameSeries
    {
        /// <summary>
        /// The only instance, because the constructor is private.
        /// </summary>
        public static readonly WeeklyChallenge Instance = new WeeklyChallenge();

        private static readonly DateTime BaseDateTime = new DateTime(1970, 1, 5, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Shared by ChooseGameParameters and the seed draws; created in CreateLevelInfos, which
        /// must run before either of them.
        /// </summary>
        private RandomSequenceGenerator _random;

        /// <summary>
        /// Score added per period; a streak of 5 reaches the full streak rating of 1.
        /// </summary>
        private const float RatingScorePerPeriod = 0.2f;

        /// <summary>
        /// Last chosen parameters and how many times in a row they came up. They are kept across
        /// bucket calls, so two neighbouring levels never share parameters, even where one bucket
        /// ends and the next begins.
        /// </summary>
        private CardGameParameters _sequenceParameters;
        private int _sequenceLength;
        /// <summary>
        /// Maps a bucket index to a weighted list; built on first use by GetGameParametersBuckets.
        /// </summary>
        private Dictionary<int, List<CardGameParameters>> _gameParametersBuckets;

        private WeeklyChallenge()
        {
            AllowCustomDeckTheme = true;
        }

        public override string SaveName
        {
            get
            {
                return "weekly";
            }
        }

        private int PeriodSetting
        {
            get
            {
                return Settings.Instance.WeeklyPeriod;
            }
            set
            {
                Settings.Instance.WeeklyPeriod = value;
            }
        }

        protected override int LevelSetting
        {
            get
            {
                return Settings.Instance.WeeklyLevel;
            }
            set
            {
                Settings.Instance.WeeklyLevel = value;
            }
        }

        private GameSeriesStatistics StatisticsSetting
        {
            get
            {
                return Settings.Instance.WeeklyStatistics;
            }
            set
            {
                Settings.Instance.WeeklyStatistics = value;
            }
        }

        /// <summary>
        /// Progress counts only for the current period; a stored older week reads as 0.
        /// </summary>
        public override float GetPercentComplete()
        {
            if (IsCurrent)
            {
                return base.GetPercentComplete();
            }
            return 0;
        }

        /// <summary>
        /// Streak times 0.2, clamped to 0..1: a streak of 3 gives 0.6, and 7 gives 1.4, which is
        /// clamped to 1.
        /// </summary>
        public override float GetStreakRating()
        {
            var streak = GetStatistics().Streak;
            return MathHelper.Clamp(streak * RatingScorePerPeriod, 0, 1);
        }

        public override int GetStreakCount()
        {
            var streak = GetStatistics().Streak;
            return streak;
        }

        public override int GetCompletedCount()
        {
            var completedCount = GetStatistics().CompletedCount;
            return completedCount;
        }

        /// <summary>
        /// Worked out fresh on each call from the stored statistics, the current period and the
        /// IsComplete flag, instead of being read as stored.
        /// </summary>
        public GameSeriesStatistics GetStatistics()
        {
            int currentPeriod = GetCurrentPeriod();
            var statistics = GameSeriesStatistics.CalculateLinearStatisticsForCurrentPeriod(StatisticsSetting, RatingScorePerPeriod, currentPeriod, IsComplete);
            return statistics;
        }

        /// <summary>
        /// Recomputes the statistics with nextScore as the score for updatePeriod, adds one to
        /// CompletedCount when the series is complete, and saves the result.
        /// </summary>
        private void UpdateStatistics(int updatePeriod, float nextScore)
        {
            var statistics = GameSeriesStatistics.CalculateLinearStatisticsForPeriod(StatisticsSetting, RatingScorePerPeriod, updatePeriod, nextScore);
            if (IsComplete)
            {
                statistics.CompletedCount++;
            }
            StatisticsSetting = statistics;
        }

        public override float GetRating()
        {
            var statistics = GetStatistics();
            return statistics.Rating;
        }

        /// <summary>
        /// Rating as of the previous period with a score of 0, plus this week's share of levels
        /// times 0.2. Example: level 6 of 30 gives 0.2 × 0.2 = 0.04 extra. A level of 0 counts as
        /// 1, so some credit is always added.
        /// </summary>
        public override float GetPredictedWinRating()
        {
            var levelInfos = GetLevelInfos();
            var complete = LevelSetting;
            if (complete < 1)
            {
                complete = 1;
            }
            var percentComplete = (float)complete / levelInfos.Count;
            var statistics = GameSeriesStatistics.CalculateLinearStatisticsForPeriod(StatisticsSetting, RatingScorePerPeriod, GetCurrentPeriod() - 1, 0);
            return statistics.Rating + percentComplete * RatingScorePerPeriod;
        }

        /// <summary>
        /// Determines whether the current game series is the current weekly series.
        /// </summary>
        public bool IsCurrent
        {
            get
            {
                var currentPeriod = GetCurrentPeriod();
                return PeriodSetting == currentPeriod;
            }
        }

        public override bool CanStartNewGame
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// The base reset runs first, then the current period is stored, so IsCurrent is true
        /// afterwards.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            PeriodSetting = GetCurrentPeriod();
        }

        public override CutSceneInfo CutSceneInfo
        {
            get
            {
                return new CutSceneInfo()
                {
                    HeaderText = "WEEKLY CHALLENGE",
                    MainText = GetPeriodDateString(PeriodSetting) ?? "",
                    ButtonText = "That's right"
                };
            }
        }

        public override RewardInfo GetRewardInfo()
        {
            // The coin amount depends only on the current period: one draw from a generator seeded
            // with period × 917, multiplied by 50.
            var random = new RandomSequenceGenerator(GetCurrentPeriod() * 917, false);
            var reward = Reward.CreateCoinReward(random.Next(4, 13) * 50);
            return new RewardInfo("Daily Tiger Complete!", GetPeriodDateString(PeriodSetting), reward);
        }

        /// <summary>
        /// A stored period of 0 means none was stored, so the current period is adopted and saved.
        /// The seed is derived from the period alone.
        /// </summary>
        protected override void CreateLevelInfos()
        {
            var period = PeriodSetting;
            if (period == 0)
            {
                period = GetCurrentPeriod();
                PeriodSetting = period;
            }
            var seed = period * 7757;
            _random = new RandomSequenceGenerator(seed, false);
            // 2+2+3+3+5+7+5+3 = 30 levels, starting with the smallest-deck buckets.
            AddLevelInfos(0, 2);
            AddLevelInfos(1, 2);
            AddLevelInfos(2, 3);
            AddLevelInfos(3, 3);
            AddLevelInfos(4, 5);
            AddLevelInfos(5, 7);
            AddLevelInfos(6, 5);
            AddLevelInfos(7, 3);
            var count = 0;
            foreach (var info in GetLevelInfos())
            {
                count++;
            }
        }

        /// <summary>
        /// Draws again until the pick differs from the previous one. With A before, drawing A makes
        /// the run length 2, so it loops; drawing B resets the length to 1 and is accepted. On the
        /// very first draw the previous pick is null, so it is set, the length goes from 0 to 1,
        /// and the pick is accepted. A bucket must offer something unequal to the previous pick, or
        /// this loop never ends.
        /// </summary>
        private void AddLevelInfos(int bucketIndex, int count)
        {
            var length = 0;
            while (length < count)
            {
                CardGameParameters gameParameters;
                do
                {
                    gameParameters = ChooseGameParameters(bucketIndex);
                    if (null == _sequenceParameters)
                    {
                        _sequenceParameters = gameParameters;
                    }
                    if (gameParameters == _sequenceParameters)
                    {
                        _sequenceLength++;
                    }
                    else
                    {
                        _sequenceLength = 1;
                        _sequenceParameters = gameParameters;
                    }
                }
                while (_sequenceLength > 1);

                // The seed comes from the same shared sequence as the parameter draws, with
                // 12582917 passed as the last argument.
                var seed = SeedGenerator.Instance.NextSeed(_random, gameParameters, 12582917);
                var levelInfo = new GameSeriesLevelInfo(seed, gameParameters);
                AddLevelInfo(levelInfo);
                length++;
            }
        }

        public override string GetLevelDescription(GameSeriesLevelInfo levelInfo)
        {
            // For example "WEEKLY 4 OF 30" for the fourth of 30 levels.
            return GetLevelDescription(string.Format("WEEKLY {0} OF {1}", levelInfo.Level, GetLevelInfos().Count), levelInfo);
        }

        protected override MatchSolitaire.Model.CardGame CreateGame(GameSeriesLevelInfo levelInfo)
        {
            return GenerateGame(levelInfo);
        }

        /// <summary>
        /// Builds the buckets on first use and rejects any index outside 0..count-1, which is 0 to
        /// 7 for the buckets defined below.
        /// </summary>
        private CardGameParameters ChooseGameParameters(int bucketIndex)
        {
            var buckets = GetGameParametersBuckets();
            if (bucketIndex < 0 || bucketIndex >= _gameParametersBuckets.Count)
            {
                throw new ArgumentOutOfRangeException("bucketIndex");
            }
            var bucket = buckets[bucketIndex];
            var index = _random.Next(0, bucket.Count);
            return bucket[index];
        }

        /// <summary>
        /// Makes one parameter object and adds it weight times, creating the bucket list the first
        /// time that index is used.
        /// </summary>
        private void AddGameParametersBucket(int bucketIndex, int weight, MatchType matchType, DeckType deckType, SuitType suitType, MatchSolitaire.Model.GameType gameType = MatchSolitaire.Model.GameType.Open)
        {
            var gameParameters =CardGameParameters.Create(matchType, suitType, deckType, gameType);
            if (!_gameParametersBuckets.ContainsKey(bucketIndex))
            {
                _gameParametersBuckets.Add(bucketIndex, new List<CardGameParameters>());
            }
            var bucket = _gameParametersBuckets[bucketIndex];
            for (int i = 0; i < weight; i++)
            {
                bucket.Add(gameParameters);
            }
        }

        /// <summary>
        /// Weight sets the chance within a bucket. For example, bucket 3 has five entries: one
        /// closed three-suit, one one-suit, one two-suit and two open three-suit, so open
        /// three-suit comes up 2 times in 5.
        /// </summary>
        private Dictionary<int, List<CardGameParameters>> GetGameParametersBuckets()
        {
            if (null == _gameParametersBuckets)
            {
                _gameParametersBuckets = new Dictionary<int, List<CardGameParameters>>();
                AddGameParametersBucket(0, 1, MatchType.Match3, DeckType.MicroDeck, SuitType.OneSuit, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(0, 1, MatchType.Match3, DeckType.MicroDeck, SuitType.TwoSuits, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(1, 1, MatchType.Match3, DeckType.MiniDeck, SuitType.OneSuit, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(1, 1, MatchType.Match3, DeckType.MiniDeck, SuitType.TwoSuits, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(2, 2, MatchType.Match3, DeckType.HalfDeck, SuitType.OneSuit, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(2, 2, MatchType.Match3, DeckType.HalfDeck, SuitType.TwoSuits, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(2, 1, MatchType.Match3, DeckType.MiniDeck, SuitType.ThreeSuits, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(3, 1, MatchType.Match3, DeckType.HalfDeck, SuitType.ThreeSuits, MatchSolitaire.Model.GameType.Closed);
                AddGameParametersBucket(3, 1, MatchType.Match3, DeckType.HalfDeck, SuitType.OneSuit, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(3, 1, MatchType.Match3, DeckType.HalfDeck, SuitType.TwoSuits, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(3, 2, MatchType.Match3, DeckType.HalfDeck, SuitType.ThreeSuits, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(4, 1, MatchType.Match3, DeckType.FullDeck, SuitType.OneSuit, MatchSolitaire.Model.GameType.Closed);
                AddGameParametersBucket(4, 2, MatchType.Match3, DeckType.HalfDeck, SuitType.OneSuit, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(4, 2, MatchType.Match3, DeckType.FullDeck, SuitType.OneSuit, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(5, 2, MatchType.Match3, DeckType.FullDeck, SuitType.OneSuit, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(5, 2, MatchType.Match3, DeckType.FullDeck, SuitType.TwoSuits, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(6, 1, MatchType.Match3, DeckType.FullDeck, SuitType.TwoSuits, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(6, 2, MatchType.Match3, DeckType.FullDeck, SuitType.ThreeSuits, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(7, 1, MatchType.Match4, DeckType.FullDeck, SuitType.OneSuit, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(7, 1, MatchType.Match4, DeckType.FullDeck, SuitType.TwoSuits, MatchSolitaire.Model.GameType.Open);
                AddGameParametersBucket(7, 2, MatchType.Match4, DeckType.FullDeck, SuitType.FourSuits, MatchSolitaire.Model.GameType.Open);
            }
            return _gameParametersBuckets;
        }

        /// <summary>
        /// The base class completes the level first, so the percent complete already includes it;
        /// that value is then saved as the score for PeriodSetting - 1.
        /// </summary>
        public override void CompleteLevel()
        {
            base.CompleteLevel();
            var percentComplete = GetPercentComplete();
            var period = PeriodSetting - 1;
            UpdateStatistics(period, percentComplete);
        }
    }
}
