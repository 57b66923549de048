/*
 * Runs on the shared game fixture to check three things: theme assets load from content, the base
 * font measures longer text as wider, and the sound service plays a sound only while enabled. Each
 * step that touches game objects is wrapped in _fixture.Invoke. The sound test puts back the
 * service state it changes, because other tests share the fixture.
 */
using System;
using System.Linq;
using MatchSolitaire.View;
using NorreTo.Game;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// As part of the "Game" collection, these tests share one GameFixture instance with other
    /// classes in that collection, and xUnit runs them one at a time.
    /// </summary>
    [Collection("Game")]
    public class AssetsTests
    {
        private readonly GameFixture _fixture;

        public AssetsTests(GameFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void EveryThemeAssetLoadsFromContent()
        {
            // Loading again retries whatever did not load; a missing file throws.
            _fixture.Invoke(() => _fixture.Game.Assets.LoadContent());
            var theme = ThemeManager.Instance;
            // A non-null inner object shows that LoadContent filled in that asset.
            Assert.NotNull(theme.BackButtonTexture.Texture2D);
            Assert.NotNull(theme.CollectibleThemes[Model.CollectibleId.Crane].PrimaryTexture.Texture2D);
            Assert.NotNull(theme.MsdfEffect.InternalEffect);

            // A looped sound's markers fall inside its data: each character's loop plays from its start into its loop.
            _fixture.Invoke(() =>
            {
                // Characters without a loop sound are skipped by the Where filter.
                foreach (var sound in theme.CollectibleThemes.Values.Select(collectible => collectible.LoopSound).Where(sound => sound != null))
                {
                    sound.Play(0, true);
                    // Stopping at once keeps a looping sound from running on into later tests.
                    sound.Stop(TimeSpan.Zero);
                }
            });
        }

        [Fact]
        public void TextMeasuredWithBaseFontGrowsWithLength()
        {
            _fixture.Invoke(() =>
            {
                var font = ThemeManager.Instance.NormalFont;
                var shorter = font.MeasureString("AB");
                var longer = font.MeasureString("ABCD");
                // Going from "AB" to "ABCD" must widen the measured text, and even the short
                // string must have some height.
                Assert.True(shorter.X > 0 && longer.X > shorter.X);
                Assert.True(shorter.Y > 0);
            });
        }

        [Fact]
        public void SoundPlaysOnlyWhenEnabled()
        {
            _fixture.Invoke(() =>
            {
                var theme = ThemeManager.Instance;
                var sound = theme.MatchSound;
                var service = SoundService.Instance;
                // This flag is saved so the finally block can restore it.
                var enabled = service.Enabled;
                try
                {
                    service.Enabled = false;
                    service.Play(sound);
                    // Playing while disabled must not start the sound.
                    Assert.False(sound.IsPlaying);

                    service.Enabled = true;
                    service.Play(sound);
                    Assert.True(sound.IsPlaying);
                }
                finally
                {
                    sound.Stop(TimeSpan.Zero);
                    service.Enabled = enabled;
                }
            });
        }
    }
}
