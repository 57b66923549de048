/*
 * Unit-tests model logic without driving the game: daily-challenge streaks across days, a level
 * tier's seed after a win, and translation fallback.
 */
using MatchSolitaire.Localization;
using MatchSolitaire.ViewModel;
using NorreTo.PlatformServices;
using Xunit;

namespace MatchSolitaire.Tests
{
    public class LogicTests
    {
        public LogicTests()
        {
            // xUnit builds a new instance for each test, and ??= registers a local settings
            // service only when none is set yet, so the first one is kept.
            ServiceRegistry.Default.LocalSettings ??= new LocalSettingsService();
        }

        [Fact]
        public void DailyChallengeOnConsecutiveDaysBuildsAStreak()
        {
            var settings = Settings.Instance;
            var daily = DailyChallenge.Instance;
            // Clears the daily statistics and resets the challenge, so the streak starts from
            // nothing.
            settings.DailyStatistics = default;
            daily.Reset();
            // Finishing every level of the day gives a streak of 1 and a multiplier of 1.
            while (!daily.IsComplete)
                daily.CompleteLevel();
            Assert.Equal(1, daily.GetStreakCount());
            Assert.Equal(1, daily.GetStreakMultiplier());

            // Move the day just played back to yesterday, then play today's.
            var statistics = settings.DailyStatistics;
            // Both the saved statistics period and the settings period move back by one, so the
            // finished day counts as yesterday and the challenge is no longer current.
            statistics.Period--;
            settings.DailyStatistics = statistics;
            settings.DailyPeriod--;
            Assert.False(daily.IsCurrent);
            daily.Reset();
            daily.CompleteLevel();
            // A single level of the new day leaves the streak at 1: only a completed day adds to
            // it.
            Assert.Equal(1, daily.GetStreakCount());
            while (!daily.IsComplete)
                daily.CompleteLevel();

            // Two completed days in a row give a streak of 2 and a multiplier of 2, with 3 as the
            // next multiplier.
            Assert.Equal(2, daily.GetStreakCount());
            Assert.Equal(2, daily.GetStreakMultiplier());
            Assert.Equal(3, daily.GetNextStreakMultiplier());
            Assert.Equal(2, daily.GetCompletedCount());
        }

        [Fact]
        public void LevelsTierAdvancesToItsNextSeedAfterAWin()
        {
            var level = LevelGenerator.Level2;
            // Resets the tier's saved statistics so the first generated seed is the default one.
            Settings.Instance.SetLevelStatistics(level.SaveName, LevelStatistics.Default);
            var seed = level.GenerateGame().Seed;
            Assert.Equal(seed, level.GetStatistics().CurrentSeed);

            level.CompleteGame();

            var statistics = level.GetStatistics();
            // After a win, the current seed moves forward, and the next generated game uses that
            // new seed.
            Assert.True(statistics.CurrentSeed > seed);
            Assert.Equal(1, statistics.CompletedCount);
            Assert.Equal(1, statistics.StreakCount);
            Assert.Equal(statistics.CurrentSeed, level.GenerateGame().Seed);
        }

        [Fact]
        public void TranslationFallsBackToTheDefaultText()
        {
            // The culture name "de-AT" resolves to the neutral "de" translation.
            var german = TranslationInfo.FromCultureName("de-AT").CreateTranslation();
            Assert.Equal("de", german.CultureInfo.Name);
            Assert.Equal("WEITER", german.GetTranslationOrDefault("CONTINUE"));
            // A key without a translation comes back unchanged, as "NICE!" does here in German and
            // "GOT IT" does in Russian.
            Assert.Equal("NICE!", german.GetTranslationOrDefault("NICE!"));

            var russian = TranslationInfo.FromCultureName("ru").CreateTranslation();
            Assert.Equal("GOT IT", russian.GetTranslationOrDefault("GOT IT"));
            Assert.False(TranslationInfo.FromCultureName("ja").SupportsAutoSelection);
        }
    }
}
