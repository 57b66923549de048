/*
 * Tracks a player's standing over numbered periods and stores it as keyed bytes. Rating is updated
 * once per period, either by exponential smoothing or by a fixed step clamped to 0..1, and Streak
 * counts consecutive periods with a full score. The score of the period after Period waits in
 * NextPeriodScore. ForPeriod folds that score and any missed periods into Rating and Streak, and
 * ForCurrentPeriod decides how far to fold for the present period. Each calculation works on a
 * copy of the struct and returns it, leaving the caller's value unchanged.
 */
using System;
using System.IO;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// The statistics of a periodic game series: <see cref="Period"/> is the last period folded into
    /// <see cref="Rating"/> and <see cref="Streak"/>, <see cref="NextPeriodScore"/> the score of the period after it.
    /// </summary>
    public struct GameSeriesStatistics : IEquatable<GameSeriesStatistics>
    {
        public int Period;
        public float Rating;
        public int Streak;
        public float NextPeriodScore;
        public int CompletedCount;

        public GameSeriesStatistics(int period, float rating, int streak, float nextPeriodScore, int completedCount)
        {
            this.Period = period;
            this.Rating = rating;
            this.Streak = streak;
            this.NextPeriodScore = nextPeriodScore;
            this.CompletedCount = completedCount;
        }

        private static class MemberKeys
        {
            public const int Period = 1;
            public const int Rating = 2;
            public const int Streak = 3;
            public const int NextPeriodScore = 4;
            public const int CompletedCount = 5;
        }

        #region Calculations

        public static GameSeriesStatistics CalculateSmoothedStatisticsForCurrentPeriod(GameSeriesStatistics statistics, float alpha, int currentPeriod, bool isComplete)
        {
            // With alpha 0.25, rating 0.8 and score 1 give 0.25 + 0.6 = 0.85; a missed period
            // gives 0.6.
            return ForCurrentPeriod(statistics, currentPeriod, isComplete, (rating, score) => alpha * score + (1 - alpha) * rating);
        }

        public static GameSeriesStatistics CalculateSmoothedStatisticsForPeriod(GameSeriesStatistics statistics, float alpha, int period, float nextScore)
        {
            return ForPeriod(statistics, period, nextScore, (rating, score) => alpha * score + (1 - alpha) * rating);
        }

        public static GameSeriesStatistics CalculateLinearStatisticsForCurrentPeriod(GameSeriesStatistics statistics, float ratingPerPeriod, int currentPeriod, bool isComplete)
        {
            return ForCurrentPeriod(statistics, currentPeriod, isComplete, (rating, score) => Linear(rating, score, ratingPerPeriod));
        }

        public static GameSeriesStatistics CalculateLinearStatisticsForPeriod(GameSeriesStatistics statistics, float ratingPerPeriod, int period, float nextScore)
        {
            return ForPeriod(statistics, period, nextScore, (rating, score) => Linear(rating, score, ratingPerPeriod));
        }

        private static float Linear(float rating, float score, float ratingPerPeriod)
        {
            // A played period adds its share, a missed period takes one off.
            var change = score > 0 ? score * ratingPerPeriod : -ratingPerPeriod;
            // With 0.1 per period, rating 0.5 and score 0.5 give 0.55, and a missed period gives
            // 0.4; the result never leaves 0..1.
            return Math.Max(0, Math.Min(1, rating + change));
        }

        /// <summary>
        /// The statistics as they stand now: folded up to the previous period, and the current one too when it is complete.
        /// </summary>
        private static GameSeriesStatistics ForCurrentPeriod(GameSeriesStatistics statistics, int currentPeriod, bool isComplete, Func<float, float, float> rate)
        {
            // More than one period behind: fold through the previous period, the first with the
            // stored score and the rest as missed, leaving the current period's score at 0. For
            // example, Period 3 and current 6 fold period 4 with the stored score and period 5 as
            // missed, ending at Period 5.
            if (statistics.Period < currentPeriod - 1)
            {
                return ForPeriod(statistics, currentPeriod - 1, 0, rate);
            }

            // The score of the current period is held in NextPeriodScore.
            if (isComplete && statistics.Period == currentPeriod - 1)
            {
                // Exactly one period behind and the current one finished: fold it in with its
                // stored score, so Period becomes current and the next score starts at 0. In every
                // other case the statistics come back unchanged.
                return ForPeriod(statistics, currentPeriod, 0, rate);
            }

            return statistics;
        }

        /// <summary>
        /// Folds the periods after <see cref="Period"/> up to <paramref name="period"/> (the first with the score
        /// <see cref="NextPeriodScore"/>, any later one as missed) and sets the score of the period after it.
        /// </summary>
        private static GameSeriesStatistics ForPeriod(GameSeriesStatistics statistics, int period, float nextScore, Func<float, float, float> rate)
        {
            var result = statistics;
            // Period 0 has never been folded: the loop below then runs no times, and the call only
            // records the period and the next score.
            if (result.Period == 0)
            {
                // Never played: start at the given period.
                result.Period = period;
            }
            else if (period < result.Period)
            {
                // A target before Period leaves everything unchanged, including NextPeriodScore.
                return result;
            }

            var score = result.NextPeriodScore;
            for (int p = result.Period + 1; p <= period; p++)
            {
                result.Rating = rate(result.Rating, score);
                // A score of at least 0.999 counts as full; anything less resets the streak.
                result.Streak = score >= 0.999f ? result.Streak + 1 : 0;
                // Once a missed period has brought Rating to 0, further missed periods leave
                // Rating at 0 and Streak at 0 under both rules. The loop stops there, so a long
                // gap costs no more iterations.
                if (score <= 0 && result.Rating <= 0)
                {
                    // Nothing left to lose by further missed periods.
                    break;
                }

                // Only the first folded period has a known score; every later one counts as
                // missed.
                score = 0;
            }

            // Period jumps to the target even when the loop stopped early.
            result.Period = period;
            result.NextPeriodScore = nextScore;
            return result;
        }

        #endregion

        #region Equality

        public bool Equals(GameSeriesStatistics other)
        {
            // Floats are compared with exact equality, so ratings that differ only by rounding are
            // unequal.
            return Period == other.Period && Rating == other.Rating && Streak == other.Streak
                && NextPeriodScore == other.NextPeriodScore && CompletedCount == other.CompletedCount;
        }

        public override bool Equals(object obj)
        {
            return obj is GameSeriesStatistics other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Period, Rating, Streak, NextPeriodScore, CompletedCount);
        }

        public static bool operator ==(GameSeriesStatistics left, GameSeriesStatistics right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(GameSeriesStatistics left, GameSeriesStatistics right)
        {
            return !left.Equals(right);
        }

        #endregion

        #region Serialization

        public static GameSeriesStatistics FromBytes(byte[] bytes)
        {
            var result = default(GameSeriesStatistics);
            // Null or empty bytes give the default, with Period 0, which the calculations treat as
            // never folded.
            if ((bytes == null) || (bytes.Length == 0))
            {
                return result;
            }

            using (MemoryStream stream = new MemoryStream(bytes))
            {
                PortableBinaryObjectReader reader = new PortableBinaryObjectReader(stream);
                // Members missing from the bytes stay at their defaults.
                if (reader.ReadStartObject())
                {
                    while (reader.ReadNextMemberKey())
                    {
                        switch (reader.MemberKey)
                        {
                            case MemberKeys.Period: result.Period = reader.ReadValueAsInt32(); break;
                            case MemberKeys.Rating: result.Rating = reader.ReadValueAsSingle(); break;
                            case MemberKeys.Streak: result.Streak = reader.ReadValueAsInt32(); break;
                            case MemberKeys.NextPeriodScore: result.NextPeriodScore = reader.ReadValueAsSingle(); break;
                            case MemberKeys.CompletedCount: result.CompletedCount = reader.ReadValueAsInt32(); break;
                        }
                    }
                    reader.ReadEndObject();
                }
            }
            return result;
        }

        public byte[] ToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                PortableBinaryObjectWriter writer = new PortableBinaryObjectWriter(stream);
                writer.WriteStartObject();
                writer.WriteMember(MemberKeys.Period, Period);
                writer.WriteMember(MemberKeys.Rating, Rating);
                writer.WriteMember(MemberKeys.Streak, Streak);
                writer.WriteMember(MemberKeys.NextPeriodScore, NextPeriodScore);
                writer.WriteMember(MemberKeys.CompletedCount, CompletedCount);
                writer.WriteEndObject();
                writer.Flush();
                return stream.ToArray();
            }
        }

        #endregion
    }
}
