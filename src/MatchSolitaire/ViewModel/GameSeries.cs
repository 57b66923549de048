using System;
using System.Collections.Generic;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.ViewModel
{
    public sealed class CutSceneInfo
    {
        public string HeaderText;
        public string MainText;
        public string ButtonText;
        public VoiceOverKey VoiceOverKey;
    }

    /// <summary>
    /// LevelSetting is the 1-based level being played, and any value past the level count means the
    /// series is complete. Level infos are built lazily and cached until GetNewGame or Reset drops
    /// them.
    /// </summary>
    public abstract class GameSeries
    {
        private List<GameSeriesLevelInfo> _levelInfos;

        public SoundEffectAsset IntroSound { get; protected set; }

        /// <summary>
        /// True if the player is allowed to change the deck theme for this series.
        /// </summary>
        public bool AllowCustomDeckTheme { get; protected set; }

        /// <summary>
        /// The deck theme unlocking progress requirement.
        /// </summary>
        public virtual int UnlockDeckThemeId
        {
            get { return 0; }
        }

        /// <summary>
        /// True if the puzzle series is complete.
        /// </summary>
        public virtual bool IsComplete
        {
            get
            {
                var levelInfos = GetLevelInfos();
                // With 3 levels, the series is complete once LevelSetting reaches 4.
                return LevelSetting > levelInfos.Count;
            }
        }

        /// <summary>
        /// Determines how much of the series was completed in the range [0,1].
        /// </summary>
        public virtual float GetPercentComplete()
        {
            var levelInfos = GetLevelInfos();
            var level = LevelSetting;
            // With 3 levels: a setting of 0 or 1 gives 0, 2 gives 1/3, 3 gives 2/3, and 4 or more
            // gives 1.
            if (level <= 1 || levelInfos.Count <= 0)
                return 0;
            if (level - 1 >= levelInfos.Count)
                return 1;

            return MathHelper.Clamp(((float)(level - 1)) / levelInfos.Count, 0.0f, 1.0f);
        }

        /// <summary>
        /// A streak multiplier adjusts the score earned when winning during a winning streak.
        /// 1 = standard bonus (multiply by 1), this is the minimum bonus after the first win
        /// 2 = better (multiply by 2)
        /// 3 = superb (multiply by 3), stop multiplying after reaching this level
        /// </summary>
        public virtual int GetStreakMultiplier()
        {
            return GetStreakMultiplier(GetStreakCount());
        }

        /// <summary>
        /// Gets the multiplier we will have on our next win, if the player wins in a row
        /// </summary>
        public virtual int GetNextStreakMultiplier()
        {
            return GetStreakMultiplier(GetStreakCount() + 1);
        }

        private int GetStreakMultiplier(int streakCount)
        {
            // Streak counts of 0 or 1 give 1, 2 gives 2, and 3 or more give 3.
            var multiplier = Math.Min(3, streakCount);
            if (multiplier < 1)
                multiplier = 1;
            return multiplier;
        }

        public GameSeriesLevelInfo GetLevelInfo()
        {
            var levelInfos = GetLevelInfos();
            var level = LevelSetting;
            // Null once every level is done. A setting of 0, as after Reset, is played as level 1.
            if (level > levelInfos.Count)
                return null;
            if (level < 1)
                level = 1;
            return levelInfos[level - 1];
        }

        public CardGame GetGame()
        {
            var levelInfo = GetLevelInfo();
            return CreateGame(levelInfo);
        }

        public virtual CardGame GetNewGame()
        {
            // Dropping the cache makes CreateLevelInfos run again before the game is built.
            _levelInfos = null;
            return GetGame();
        }

        /// <summary>
        /// Only valid inside CreateLevelInfos, where the list exists. Level becomes the 1-based
        /// position in the list.
        /// </summary>
        protected void AddLevelInfo(GameSeriesLevelInfo levelInfo)
        {
            _levelInfos.Add(levelInfo);
            levelInfo.Level = _levelInfos.Count;
        }

        protected abstract void CreateLevelInfos();
        protected abstract CardGame CreateGame(GameSeriesLevelInfo levelInfo);
        public abstract CutSceneInfo CutSceneInfo { get; }
        public abstract RewardInfo GetRewardInfo();
        public abstract bool CanStartNewGame { get; }
        protected abstract int LevelSetting { get; set; }
        public virtual void CompleteLevel()
        {
            var levelInfo = GetLevelInfo();
            if (levelInfo == null)
                return;
            // Advances from the level actually played; after Reset (0), that is level 1, so the
            // setting becomes 2. Does nothing once the series is complete.
            LevelSetting = levelInfo.Level + 1;
        }
        public abstract float GetRating();
        public abstract float GetPredictedWinRating();
        public abstract float GetStreakRating();
        public virtual PowerUp[] PowerUps { get { return PowerUpCollection.UndoOnly; } }
        public abstract int GetStreakCount();
        public abstract int GetCompletedCount();
        public abstract string GetLevelDescription(GameSeriesLevelInfo levelInfo);

        protected List<GameSeriesLevelInfo> GetLevelInfos()
        {
            if (_levelInfos == null)
            {
                // The empty list must be assigned before CreateLevelInfos runs, because
                // AddLevelInfo appends to it.
                _levelInfos = new List<GameSeriesLevelInfo>();
                CreateLevelInfos();
            }
            return _levelInfos;
        }

        public abstract string SaveName { get; }

        public virtual void Reset()
        {
            LevelSetting = 0;
            _levelInfos = null;
        }

        protected string GetLevelDescription(string levelName, GameSeriesLevelInfo levelInfo)
        {
            return levelName;
        }

        protected CardGame GenerateGame(GameSeriesLevelInfo levelInfo)
        {
            // The game depends only on the parameters, seed and collectibles, so the same level
            // info generates the same deal.
            var seed = levelInfo.Seed;
            CardGame game = CardGame.Create(levelInfo.GameParameters);
            game.Generate(seed, levelInfo.CollectibleIds);
            return game;
        }
    }
}
