/*
 * Runs an endless track of levels of one difficulty. Each generator picks its game parameters from
 * how many games have been completed, deals a game from the stored seed, and after a win or a skip
 * updates the counts, streak and rating and moves the seed on. All progress is a LevelStatistics
 * kept by Settings under SaveName. It is read fresh on each call and written back after every
 * change.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// An endless track of levels of one difficulty; the level number is the seed of its deal.
    /// </summary>
    public sealed class LevelGenerator
    {
        public static readonly LevelGenerator Level1 = new LevelGenerator("level1", "RELAX", CardGameParameters.Create(MatchType.Match3, SuitType.OneSuit, DeckType.MicroDeck));
        public static readonly LevelGenerator Level2 = new LevelGenerator("level2", "STRETCH", CardGameParameters.Create(MatchType.Match3, SuitType.TwoSuits, DeckType.MiniDeck));
        public static readonly LevelGenerator Level3 = new LevelGenerator("level3", "WARM-UP", CardGameParameters.Create(MatchType.Match3, SuitType.TwoSuits, DeckType.HalfDeck));
        public static readonly LevelGenerator Level4 = new LevelGenerator("level4", "WORKOUT", CardGameParameters.Create(MatchType.Match3, SuitType.ThreeSuits, DeckType.HalfDeck));
        public static readonly LevelGenerator Level5 = new LevelGenerator("level5", "ENDURANCE", CardGameParameters.Create(MatchType.Match3, SuitType.TwoSuits, DeckType.FullDeck));
        public static readonly LevelGenerator Level6 = new LevelGenerator("level6", "INTENSE", CardGameParameters.Create(MatchType.Match3, SuitType.ThreeSuits, DeckType.FullDeck));
        /// <summary>
        /// Static initializers run in textual order, and Ramp1 reads _parameters of Level1 to
        /// Level7, so these must stay declared above it. Each fixed level passes one parameter set,
        /// so GetGameParameters always picks index 0 for it.
        /// </summary>
        public static readonly LevelGenerator Level7 = new LevelGenerator("level7", "OVERLOAD", CardGameParameters.Create(MatchType.Match4, SuitType.FourSuits, DeckType.FullDeck));

        /// <summary>
        /// Experimental: the difficulty rises every ten games won.
        /// </summary>
        public static readonly LevelGenerator Ramp1 = new LevelGenerator("ramp1", "RAMP",
            Level1._parameters[0], Level2._parameters[0], Level3._parameters[0], Level4._parameters[0],
            Level5._parameters[0], Level6._parameters[0], Level7._parameters[0]);

        /// <summary>
        /// This is the weight of the latest outcome in the rating's moving average. A win moves the
        /// rating 16% of the way toward 1 and a skip 16% toward 0, so a rating that starts in [0,
        /// 1] stays there.
        /// </summary>
        private const float RatingAlpha = 0.16f;

        private readonly string _levelName;
        private readonly CardGameParameters[] _parameters;

        /// <summary>
        /// The sets are ordered by difficulty and must hold at least one entry, since
        /// GetGameParameters indexes them by completed count.
        /// </summary>
        private LevelGenerator(string saveName, string levelName, params CardGameParameters[] parameters)
        {
            SaveName = saveName;
            _levelName = levelName;
            _parameters = parameters;
        }

        public string SaveName { get; }

        public string LevelName => LocalizableString.Localize(_levelName);

        public IEnumerable<PowerUp> PowerUps => PowerUpCollection.All;

        public bool CanSkipGame => true;

        public LevelStatistics GetStatistics()
        {
            return Settings.Instance.GetLevelStatistics(SaveName);
        }

        public float GetRating()
        {
            return GetStatistics().Rating;
        }

        public int GetStreakCount()
        {
            return GetStatistics().StreakCount;
        }

        /// <summary>
        /// The value is linear in the streak and clamped: a streak of 5 gives 0.5, 10 or more gives
        /// 1, and a negative count gives 0.
        /// </summary>
        public float CalculateStreakRating(int streakCount)
        {
            return MathHelper.Clamp(streakCount / 10f, 0, 1);
        }

        public string GetLevelDescription(string seedText)
        {
            return LocalizableString.Formattable($"{LevelName} LEVEL {seedText}");
        }

        /// <summary>
        /// SeedGenerator picks the seed to deal for the current parameters, and it is saved only
        /// when it differs from the stored one, so an unchanged level costs no write.
        /// </summary>
        public CardGame GenerateGame()
        {
            var statistics = GetStatistics();
            var parameters = GetGameParameters(statistics);
            var seed = SeedGenerator.Instance.NextSeed(statistics.CurrentSeed, parameters);
            if (seed != statistics.CurrentSeed)
            {
                statistics.CurrentSeed = seed;
                Settings.Instance.SetLevelStatistics(SaveName, statistics);
            }

            var game = CardGame.Create(parameters);
            game.Generate(seed, null);
            return game;
        }

        public void CompleteGame()
        {
            var statistics = GetStatistics();
            // CompletedCount rises before Advance so the next seed is chosen with the parameters
            // for the new count; on Ramp1 the tenth win already deals from the next set.
            statistics.CompletedCount++;
            statistics.StreakCount++;
            // Worked example: from a rating of 0, one win gives 0.16 and a second gives 0.16 +
            // 0.84 * 0.16 = 0.2944.
            statistics.Rating = RatingAlpha + (1 - RatingAlpha) * statistics.Rating;
            Advance(statistics);
        }

        public void SkipGame()
        {
            var statistics = GetStatistics();
            statistics.SkippedCount++;
            statistics.StreakCount = 0;
            // A rating of 0.5 becomes 0.42. Resetting the streak drops CalculateStreakRating to 0.
            statistics.Rating = (1 - RatingAlpha) * statistics.Rating;
            Advance(statistics);
        }

        /// <summary>
        /// Takes on the level the server knows, when it is further on.
        /// </summary>
        public void SyncStatistics()
        {
            var statistics = GetStatistics();
            // Only a server seed strictly ahead is taken, so syncing never moves the player back.
            if (statistics.SyncedSeed > statistics.CurrentSeed)
            {
                statistics.CurrentSeed = statistics.SyncedSeed;
                Settings.Instance.SetLevelStatistics(SaveName, statistics);
            }
        }

        /// <summary>
        /// This stores the server's seed without touching CurrentSeed; it takes effect only once
        /// SyncStatistics runs.
        /// </summary>
        public void SetSyncedStatistics(int syncedSeed)
        {
            var statistics = GetStatistics();
            statistics.SyncedSeed = syncedSeed;
            Settings.Instance.SetLevelStatistics(SaveName, statistics);
        }

        private void Advance(LevelStatistics statistics)
        {
            // The seed steps past the one just played before SeedGenerator is asked. The caller's
            // changed statistics are then saved in one write.
            statistics.CurrentSeed = SeedGenerator.Instance.NextSeed(statistics.CurrentSeed + 1, GetGameParameters(statistics));
            Settings.Instance.SetLevelStatistics(SaveName, statistics);
        }

        private CardGameParameters GetGameParameters(LevelStatistics statistics)
        {
            // Integer division steps the set every ten completions, and Math.Min holds it at the
            // last. On Ramp1, 25 completions gives index 2 (Level3's set), and 75 gives min(7, 6)
            // = 6.
            return _parameters[Math.Min(statistics.CompletedCount / 10, _parameters.Length - 1)];
        }
    }
}
