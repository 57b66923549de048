/*
 * Defines a single shared series of three fixed tutorial levels. Its progress is read and written
 * through LevelSetting, which is backed by Settings.Instance.TutorialLevel. The GameSeries base
 * uses that value to choose the current level info. CreateGame maps the level number to prebuilt
 * TutorialGame layouts instead of generating from a seed. Ratings come only from completion: there
 * are no streaks, and CanStartNewGame is false.
 */
using MatchSolitaire.Model;
using NorreTo.Game;
using MatchSolitaire.View;
using MatchSolitaire.Localization;

namespace MatchSolitaire.ViewModel
{
    public sealed class TutorialSeries : GameSeries
    {
        public static readonly TutorialSeries Instance = new TutorialSeries();

        public int ActiveLevel;
        public int ActiveStep;

        private TutorialSeries()
        {

        }

        public override string SaveName => "tutorial";

        /// <summary>
        /// The base treats values below 1 as level 1 and values above 3 as complete; Reset writes
        /// 0.
        /// </summary>
        protected override int LevelSetting
        {
            get => Settings.Instance.TutorialLevel;
            set => Settings.Instance.TutorialLevel = value;
        }

        public override bool CanStartNewGame => false;

        public override CutSceneInfo CutSceneInfo => new CutSceneInfo
        {
            HeaderText = LocalizableString.Localize("TUTORIAL COMPLETE!"),
            ButtonText = LocalizableString.Localize("CONTINUE")
        };

        public override RewardInfo GetRewardInfo()
        {
            return new RewardInfo(LocalizableString.Localize("Tutorial Complete!"), null, Reward.None);
        }

        protected override void CreateLevelInfos()
        {
            for (int level = 1; level <= 3; level++)
            {
                // Each description is translated once, when the list is built, so it keeps the
                // language in use at that time until GetNewGame or Reset clears the cached list.
                AddLevelInfo(new GameSeriesLevelInfo(LocalizableString.Formattable($"TUTORIAL {level} OF 3")));
            }
        }

        protected override CardGame CreateGame(GameSeriesLevelInfo levelInfo)
        {
            // Level is 1 to 3, as assigned by AddLevelInfo; the default case handles level 3.
            switch (levelInfo.Level)
            {
                case 1:
                    return TutorialGame.CreateGameLevel1();
                case 2:
                    return TutorialGame.CreateGameLevel2();
                default:
                    return TutorialGame.CreateGameLevel3();
            }
        }

        public override string GetLevelDescription(GameSeriesLevelInfo levelInfo)
        {
            return GetLevelDescription(levelInfo.Description, levelInfo);
        }

        public override float GetRating()
        {
            // With TutorialLevel 2 this gives (2 − 1) / 3 ≈ 0.33, and with 4 or more it gives 1.
            return GetPercentComplete();
        }

        public override float GetPredictedWinRating()
        {
            return GetRating();
        }

        public override float GetStreakRating()
        {
            return 0;
        }

        public override int GetStreakCount()
        {
            return 0;
        }

        public override int GetCompletedCount()
        {
            // Returns 1 once TutorialLevel exceeds 3, the number of tutorial levels.
            return IsComplete ? 1 : 0;
        }
    }
}
