/*
 * Totals the player's stars and gold across the active mode and seven level generators. When
 * Journey.IsActive, the journey's star count, plus one point for each seed milestone passed in
 * each generator, counts as both stars and gold. Otherwise stars come from each rating times five,
 * rounded down, and gold is 5 for any rating of 1 or more. Gold is then capped at the star total.
 */
using System;

namespace MatchSolitaire.ViewModel 
{
    public sealed class PlayerStatistics
    {
        public readonly int StarCount;
        public readonly int GoldCount;

        private PlayerStatistics(int starCount, int goldCount)
        {
            this.StarCount = starCount;
            this.GoldCount = goldCount;
        }

        public static PlayerStatistics GetCurrent()
        {
            int totalStarCount = 0;
            int totalGoldCount = 0;

            if (Journey.IsActive)
            {
                // In journey mode each journey star also counts as one gold.
                int starCount = Journey.Main.GetStarCount();
                totalStarCount += starCount;
                totalGoldCount += starCount;
            }
            else
            {
                // Outside journey mode, the daily challenge's rating and streak rating are scored
                // the same way as a level's.
                AddRating(
                    DailyChallenge.Instance.GetStatistics().Rating,
                    DailyChallenge.Instance.GetStreakRating(),
                    ref totalStarCount,
                    ref totalGoldCount);
            }

            AddRating(LevelGenerator.Level1, ref totalStarCount, ref totalGoldCount);
            AddRating(LevelGenerator.Level2, ref totalStarCount, ref totalGoldCount);
            AddRating(LevelGenerator.Level3, ref totalStarCount, ref totalGoldCount);
            AddRating(LevelGenerator.Level4, ref totalStarCount, ref totalGoldCount);
            AddRating(LevelGenerator.Level5, ref totalStarCount, ref totalGoldCount);
            AddRating(LevelGenerator.Level6, ref totalStarCount, ref totalGoldCount);
            AddRating(LevelGenerator.Level7, ref totalStarCount, ref totalGoldCount);

            // Caps gold at the star total, so the returned GoldCount never exceeds StarCount.
            if (totalGoldCount > totalStarCount)
            {
                totalGoldCount = totalStarCount;
            }

            return new PlayerStatistics(totalStarCount, totalGoldCount);
        }

        /// <summary>
        /// In journey mode, scores one star and one gold for each milestone that CurrentSeed has
        /// passed, with milestones at 10, 25, 50, 100, 250, 500 and then every further 500. Seed 60
        /// passes 10, 25 and 50 for 3 points, and seed 1 scores none. Otherwise the level's rating
        /// and streak are scored by the float overload.
        /// </summary>
        private static void AddRating(
            LevelGenerator levelGenerator,
            ref int totalStarCount,
            ref int totalGoldCount)
        {
            LevelStatistics levelStatistics = levelGenerator.GetStatistics();

            if (Journey.IsActive)
            {
                int currentSeed = levelStatistics.CurrentSeed;
                int counter = 10;
                while (currentSeed > counter)
                {
                    totalGoldCount++;
                    totalStarCount++;

                    // Once the counter reaches 500, the final else adds 500 on each round, giving
                    // milestones of 1000, 1500 and so on.
                    if (counter <= 10)
                    {
                        counter = 25;
                    }
                    else if (counter <= 25)
                    {
                        counter = 50;
                    }
                    else if (counter <= 50)
                    {
                        counter = 100;
                    }
                    else if (counter <= 100)
                    {
                        counter = 250;
                    }
                    else if (counter <= 250)
                    {
                        counter = 500;
                    }
                    else
                    {
                        counter += 500;
                    }
                }
            }
            else
            {
                float starRating = levelStatistics.Rating;
                float streakRating = levelGenerator.CalculateStreakRating(levelStatistics.StreakCount);

                AddRating(
                    starRating,
                    streakRating,
                    ref totalStarCount,
                    ref totalGoldCount);
            }
        }

        private static void AddRating(
            float starRating,
            float streakRating,
            ref int totalStarCount,
            ref int totalGoldCount)
        {
            totalStarCount += RatingToStarCount(starRating);
            totalGoldCount += RatingToGoldCount(starRating, streakRating);
        }

        /// <summary>
        /// Example: a rating of 0.7 gives 3.5, floored to 3 stars.
        /// </summary>
        public static int RatingToStarCount(float rating)
        {
            return (int)Math.Floor(RatingToStarRating(rating));
        }

        public static int RatingToGoldCount(float starRating, float streakRating)
        {
            return (int)Math.Floor(RatingToGoldRating(starRating, streakRating));
        }

        public static float RatingToStarRating(float rating)
        {
            return rating * 5f;
        }

        /// <summary>
        /// Depends on starRating alone: 1.0 or more gives 5 gold, and anything below gives 0.
        /// Callers pass the raw rating, not the value times five.
        /// </summary>
        public static float RatingToGoldRating(float starRating, float streakRating)
        {
            if (starRating >= 1f)
            {
                return 5f;
            }
            return 0f;
        }
    }
}
