using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// A small star: sparkles in place, or hangs from a string and swings (the stars of the home background).
    /// </summary>
    public sealed class GleamSprite : Sprite
    {
        private static readonly Random Random = new Random();

        public GleamSprite()
        {
            Opacity = 0;
        }

        public bool IsGold { get; set; }

        /// <summary>
        /// Gets whether the initializer has placed the star since it was last reset.
        /// </summary>
        public bool IsInitalized { get; private set; }

        public Vector2 StringTop { get; set; }

        public Angle StringAngle
        {
            get { return (Position - StringTop).ToAngle(); }
        }

        public float StringLength
        {
            get { return Vector2.Distance(StringTop, Position); }
        }

        /// <summary>
        /// Moves the star from one point to another, with the easing and the action to run when it arrives.
        /// </summary>
        public void TranslateFrom(Vector2 translateFrom, Vector2 translateTo, TimeSpan delay, TimeSpan duration, IEasingFunction easing, Action action = null)
        {
            base.TranslateFrom(translateFrom, translateTo, delay, duration, null, action, easing);
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        /// <summary>
        /// Places the star with the initializer and lets it twinkle.
        /// </summary>
        public void StartAnimation(Action<GleamSprite> initialize)
        {
            initialize?.Invoke(this);
            IsInitalized = true;
            IsVisible = true;
            Twinkle();
        }

        public void StartSparkle(Action<GleamSprite> initialize)
        {
            Sparkle(initialize, 1);
        }

        public void StartSlowSparkle(Action<GleamSprite> initialize)
        {
            Sparkle(initialize, 3);
        }

        /// <summary>
        /// Swings the star back and forth by the given angle, starting after the delay.
        /// </summary>
        public void Swing(Angle angle, TimeSpan delay)
        {
            RotateFrom(Rotation - angle, Rotation + angle, delay, TimeSpan.FromMilliseconds(Random.Next(1500, 2500)), null, null, new CubicEase(EasingMode.EaseInOut), true);
        }

        public void Boost()
        {
            ScaleFrom(Scale * 2, Scale, TimeSpan.Zero, TimeSpan.FromMilliseconds(500), null, null, new BackEase(EasingMode.EaseOut));
        }

        public void Reset()
        {
            IsInitalized = false;
            Opacity = 0;
            Scale = Vector2.One;
            Rotation = Angle.Zero;
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            var color = IsGold ? Theme.GoldStarColor : Theme.SilverStarColor;
            context.DrawTexture(Theme.StarParticleTexture, Position + Translation, color * Opacity, Rotation, Origin.Center, Scale * 0.5f);
        }

        private void Twinkle()
        {
            FadeTo(1, TimeSpan.Zero, TimeSpan.FromMilliseconds(Random.Next(500, 1500)), null, () =>
            {
                FadeTo(0.6f, TimeSpan.Zero, TimeSpan.FromMilliseconds(Random.Next(500, 1500)), null, Twinkle);
            });
        }

        private void Sparkle(Action<GleamSprite> initialize, double slowness)
        {
            initialize?.Invoke(this);
            IsVisible = true;

            var duration = TimeSpan.FromMilliseconds(Random.Next(200, 500) * slowness);
            FadeFrom(0, 1, TimeSpan.FromMilliseconds(Random.Next(0, 300) * slowness), duration, null, () =>
            {
                FadeTo(0, TimeSpan.Zero, duration, null, () => Sparkle(initialize, slowness));
            });
        }
    }
}
