using System;
using MatchSolitaire.View;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using Xunit;

namespace MatchSolitaire.Tests
{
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
            Assert.NotNull(theme.BackButtonTexture.Texture2D);
            Assert.NotNull(theme.CollectibleThemes[Model.CollectibleId.Crane].PrimaryTexture.Texture2D);
            Assert.NotNull(theme.MsdfEffect.InternalEffect);
        }

        [Fact]
        public void TextMeasuredWithBaseFontGrowsWithLengthAndDraws()
        {
            _fixture.Invoke(() =>
            {
                var font = ThemeManager.Instance.NormalFont;
                var shorter = font.MeasureString("AB");
                var longer = font.MeasureString("ABCD");
                Assert.True(shorter.X > 0 && longer.X > shorter.X);
                Assert.True(shorter.Y > 0);

                var context = new DrawContext(_fixture.Game.GraphicsDevice);
                context.LoadContent();
                context.BeginDraw(Matrix.Identity, 1);
                context.DrawText(font, "ABCD", Vector2.Zero, Vector2.Zero, Color.White);
                context.DrawText(new TextDrawInfo(font) { Text = "AB" }, new Rectangle(0, 0, 100, 40), Color.White, Origin.Center);
                context.EndDraw();
                context.UnloadContent();
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SoundPlaysOnlyWhenEnabled(bool looped)
        {
            _fixture.Invoke(() =>
            {
                var theme = ThemeManager.Instance;
                var sound = looped ? theme.CollectibleThemes[Model.CollectibleId.Crane].LoopSound : theme.MatchSound;
                var service = SoundService.Instance;
                var enabled = service.Enabled;
                try
                {
                    service.Enabled = false;
                    service.Play(sound);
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
