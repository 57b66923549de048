/*
 * Defines a daily challenge made of a single level, chosen each period from three weighted
 * open-game parameter sets and seeded from a random sequence derived from the period. The period,
 * level progress and statistics are stored in the DailyTwos entries of Settings, and the base
 * class reaches them through the overridden properties. Completing the challenge pays a fixed coin
 * reward.
 */
namespace MatchSolitaire.ViewModel
{
    using NorreTo.PlatformServices;
    using Microsoft.Xna.Framework;
    using MatchSolitaire.Model;
    using System;
    using System.Collections.Generic;

    public sealed class DailyTwos : DailyChallengeBase
    {
        /// <summary>
        /// The only instance, because the constructor is private.
        /// </summary>
        public static readonly DailyTwos Instance = new DailyTwos();

        private DailyTwos()
        {
        }

        /// <summary>
        /// Name under which this series is saved.
        /// </summary>
        public override string SaveName
        {
            get
            {
                return "sloth";
            }
        }

        protected override int PeriodSetting
        {
            get
            {
                return Settings.Instance.DailyTwosPeriod;
            }
            set
            {
                Settings.Instance.DailyTwosPeriod = value;
            }
        }

        protected override int LevelSetting
        {
            get
            {
                return Settings.Instance.DailyTwosLevel;
            }
            set
            {
                Settings.Instance.DailyTwosLevel = value;
            }
        }

        protected override GameSeriesStatistics StatisticsSetting
        {
            get
            {
                return Settings.Instance.DailyTwosStatistics;
            }
            set
            {
                Settings.Instance.DailyTwosStatistics = value;
            }
        }

        public override string GetLevelDescription(GameSeriesLevelInfo levelInfo)
        {
            return GetLevelDescription("DAILY SLOTH", levelInfo);
        }

        public override CutSceneInfo CutSceneInfo
        {
            get
            {
                // MainText falls back to an empty string when no date string is available for the
                // stored period.
                return new CutSceneInfo()
                {
                    HeaderText = "DAILY SLOTH",
                    MainText = GetPeriodDateString(PeriodSetting) ?? "",
                    ButtonText = "That's right"
                };
            }
        }

        public override RewardInfo GetRewardInfo()
        {
            // Fixed reward of 5 coins, the same in every period.
            var reward = Reward.CreateCoinReward(5);
            return new RewardInfo("Daily Sloth Complete!", GetPeriodDateString(PeriodSetting), reward);
        }

        /// <summary>
        /// The list holds four entries with weights 1, 2 and 1, so when each index is equally
        /// likely the middle (6) variant comes up twice as often as 5 or 7. The same sequence then
        /// supplies the seed, so both the choice and the seed come from one sequence tied to the
        /// period.
        /// </summary>
        protected override void CreateLevelInfos()
        {
            var random = GetPeriodRandom(789017);
            var possibleGames = new List<CardGameParameters>();
            AddGameSelection(possibleGames, 1, CardGameParameters.Create(3, 1, 5, MatchSolitaire.Model.GameType.Open));
            AddGameSelection(possibleGames, 2, CardGameParameters.Create(3, 1, 6, MatchSolitaire.Model.GameType.Open));
            AddGameSelection(possibleGames, 1, CardGameParameters.Create(3, 1, 7, MatchSolitaire.Model.GameType.Open));
            var gameParameters = possibleGames[random.Next(0, possibleGames.Count)];
            AddLevelInfo(random, gameParameters);
        }

        /// <summary>
        /// Adds the same parameter object weight times; a weight of 0 or less adds nothing.
        /// </summary>
        private void AddGameSelection(List<CardGameParameters> list, int weight, CardGameParameters cardGameParameters)
        {
            for (int i = 0; i < weight; i++)
            {
                list.Add(cardGameParameters);
            }
        }

        /// <summary>
        /// Draws the seed from the given sequence, passing 1 as the last argument, and wraps it
        /// with the parameters as a level.
        /// </summary>
        private void AddLevelInfo(RandomSequenceGenerator random, CardGameParameters cardGameParameters)
        {
            var seed = SeedGenerator.Instance.NextSeed(random, cardGameParameters, 1);
            var levelInfo = new GameSeriesLevelInfo(seed, cardGameParameters);
            AddLevelInfo(levelInfo);
        }
    }
}
