using System;

namespace MatchSolitaire.ViewModel
{
    public sealed partial class WeeklyChallenge
    {
        /// <summary>
        /// Gets the index of the current week; weeks start on Monday.
        /// </summary>
        internal int GetCurrentPeriod()
        {
            var now = DateTime.Now - TimeSpan.FromHours(3); // local offset for daily time
            // Whole days since BaseDateTime, integer-divided by 7: day 15 gives week 2.
            return (int)(new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc) - BaseDateTime).TotalDays / 7;
        }

        private string GetPeriodDateString(int period)
        {
            return DailyChallengeBase.GetFormattedDate(BaseDateTime.AddDays(7 * period));
        }
    }
}
