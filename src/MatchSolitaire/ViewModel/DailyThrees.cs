/*
 * Defines a daily challenge variant with one Match3 level per period: three suits, a full deck and
 * the open game type. Its period, level and statistics live in their own Settings fields. The
 * level seed comes from the period generator that GetPeriodRandom returns for the fixed key given
 * here, and completion rewards 10 coins.
 */
using NorreTo.Game;
using NorreTo.PlatformServices;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    public sealed class DailyThrees : DailyChallengeBase
    {
        public static readonly DailyThrees Instance = new DailyThrees();

        private DailyThrees() { }

        public override string SaveName
        {
            get { return "tiger"; }
        }

        /// <summary>
        /// These three properties redirect the base challenge's stored state to this challenge's
        /// own Settings fields, so it doesn't share progress with other daily challenges.
        /// </summary>
        protected override int PeriodSetting
        {
            get { return Settings.Instance.DailyThreesPeriod; }
            set { Settings.Instance.DailyThreesPeriod = value; }
        }

        protected override int LevelSetting
        {
            get { return Settings.Instance.DailyThreesLevel; }
            set { Settings.Instance.DailyThreesLevel = value; }
        }

        protected override GameSeriesStatistics StatisticsSetting
        {
            get { return Settings.Instance.DailyThreesStatistics; }
            set { Settings.Instance.DailyThreesStatistics = value; }
        }

        #region IGameLevelInfoProvider

        public override string GetLevelDescription(GameSeriesLevelInfo levelInfo)
        {
            return GetLevelDescription("DAILY TIGER", levelInfo);
        }

        #endregion

        public override CutSceneInfo CutSceneInfo
        {
            get
            {
                CutSceneInfo result = new CutSceneInfo()
                {
                    HeaderText = "DAILY TIGER",
                    MainText = GetPeriodDateString(PeriodSetting) ?? "",
                    ButtonText = "That's right",
                };

                return result;
            }
        }

        public override RewardInfo GetRewardInfo()
        {
            var random = GetPeriodRandom(917);
            var reward = Reward.CreateCoinReward(10);

            var result = new RewardInfo("Daily Tiger Complete!", GetPeriodDateString(PeriodSetting), reward);

            return result;
        }

        protected override void CreateLevelInfos()
        {
            // Period generator for this fixed key supplies the seed for the day's single level.
            var bonusRandom = GetPeriodRandom(888917);
            var parameters = CardGameParameters.Create(MatchType.Match3, SuitType.ThreeSuits, DeckType.FullDeck, GameType.Open);
            AddLevelInfo(bonusRandom, parameters);
        }

        private void AddLevelInfo(RandomSequenceGenerator random, CardGameParameters cardGameParameters)
        {
            GameSeriesLevelInfo levelInfo = new GameSeriesLevelInfo(SeedGenerator.Instance.NextSeed(random, cardGameParameters, 1), cardGameParameters);
            AddLevelInfo(levelInfo);
        }
    }
}
