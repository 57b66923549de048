using Microsoft.Xna.Framework;
using MatchSolitaire.Particles;

namespace MatchSolitaire.View
{
    /// <summary>
    ///  Two-dimensional particle system implementation for rendering card particles (shards that are dropped as cards are
    ///  dropped into a card stack).
    /// </summary>
    public sealed class CardParticleEmitter : ParticleEmitterControl<CardParticle>
    {
        private ParticleRandom _random;

        /// <summary>
        ///  Constructor that assigns a fixed capacity and randomly-generated min/max velocity and acceleration values.
        /// </summary>
        /// <param name="capacity"></param>
        public CardParticleEmitter(int capacity) : base(capacity, new CardParticleBehavior())
        {
            // Initialize the random number generator that will assign random velocity and acceleration to particles.
            _random = new ParticleRandom();
        }

        /// <summary>
        ///  Triggers a shatter effect within the given bounds by emitting a spray of shard particles.
        /// </summary>
        /// <param name="bounds">Area within which to emit a spray of shard particles.</param>
        /// <param name="color">Base color of shard particles.</param>
        public void TriggerShatterEffect(Rectangle bounds, Color color)
        {
            // Integer division splits the bounds into five steps; with an inclusive loop a 100x100
            // area gives six rows and six columns, so 36 shards.
            float xStep = bounds.Width / 5;
            float yStep = bounds.Height / 5;

            for (float x = bounds.Left; x <= bounds.Right; x += xStep)
                for (float y = bounds.Top; y <= bounds.Bottom; y += yStep)
                {
                    // Taking 1 minus the reciprocal favours fast shards: a draw of 2 gives speed
                    // 5, a draw of 5 gives 8, and a draw near 1 gives almost nothing.
                    float speed = 10.0f * (1.0f - 1.0f / _random.NextSingle(1f, 10f));
                    // Blends at most halfway toward white, so shards stay tinted with the base
                    // color.
                    Color particleColor = Color.Lerp(color, Color.White, _random.NextSingle(0f, 0.5f));
                    Vector2 velocity = _random.NextUnitVector() * speed;
                    // X and Y scale are drawn separately, so each shard is stretched unevenly.
                    Vector2 scale = new Vector2(_random.NextSingle(0.5f, 4f), _random.NextSingle(0.5f, 4.0f));

                    Emit(CardParticleType.Shard, new Vector2(x, y), velocity, particleColor,
                        NorreTo.Game.Angle.Zero, scale, 30f, 0.96f);
                }
        }

        /// <summary>
        ///  Triggers a sparkle effect within the given bounds by emitting sparkle particles.
        /// </summary>
        /// <param name="bounds">Area within which to emit sparkle particles.</param>
        /// <param name="color">Color of sparkle particles to emit.</param>
        public void TriggerSparkleEffect(Rectangle bounds, Color color)
        {
            // Quarter steps with inclusive bounds give a 5x5 grid, 25 sparkles for a 100x100 area.
            float xStep = bounds.Width / 4;
            float yStep = bounds.Height / 4;

            for (float x = bounds.Left; x <= bounds.Right; x += xStep)
                for (float y = bounds.Top; y <= bounds.Bottom; y += yStep)
                {
                    // Same curve as the shards but scaled to 2, so sparkles drift slowly.
                    float speed = 2.0f * (1.0f - 1.0f / _random.NextSingle(1f, 10f));
                    // Unlike shards, the blend can reach full white.
                    Color particleColor = Color.Lerp(color, Color.White, _random.NextSingle(0.0f, 1.0f));
                    Vector2 velocity = _random.NextUnitVector() * speed;
                    Vector2 scale = new Vector2(_random.NextSingle(0.5f, 4f), _random.NextSingle(0.5f, 4.0f));

                    Emit(CardParticleType.Sparkle, new Vector2(x, y), velocity, particleColor,
                        NorreTo.Game.Angle.Zero, scale, 30f, 0.96f);
                }
        }

        /// <summary>
        ///  Triggers a star burst effect by emitting star particles that explode in all directions.
        /// </summary>
        /// <param name="center">Center of the star burst.</param>
        /// <param name="color">Color of star particles.</param>
        public void TriggerStarEffect(Vector2 center, Color color)
        {
            Vector3 hsv = HsvColorConverter.ColorToHsv(color);
            // Same hue and saturation as the input, with the third component forced to 1.0, giving
            // a fully bright version of the color.
            Color complementaryColor = HsvColorConverter.HsvToColor(hsv.X, hsv.Y, 1.0f);

            // All twelve stars start at the center; only direction and speed spread them out.
            for (int i = 0; i < 12; i++)
            {
                // A draw of 5 gives speed 4; a draw of 15 would give about 4.67.
                float speed = 5.0f * (1.0f - 1.0f / _random.NextSingle(1, 15));
                Vector2 velocity = _random.NextUnitVector() * speed;
                // A single value gives both axes the same scale, so stars keep their shape.
                Vector2 scale = new Vector2(_random.NextSingle(0.25f, 0.5f));
                Color particleColor = Color.Lerp(color, complementaryColor, _random.NextSingle(0f, 1.0f));

                // Longer lifetime but stronger slowdown than shards and sparkles.
                Emit(CardParticleType.Star, center, velocity, particleColor, NorreTo.Game.Angle.Zero, scale, 40f, 0.92f);
            }
        }

        /// <summary>
        ///  Emits a sparkle particle at the given position that should live for a portion of a second.
        /// </summary>
        /// <param name="position">Initial position of the sparkle.</param>
        /// <param name="color">Color of the sparkle.</param>
        public void EmitSparkle(Vector2 position, Color color)
        {
            // Same parameters as one particle of TriggerSparkleEffect.
            float speed = 2.0f * (1.0f - 1.0f / _random.NextSingle(1f, 10f));
            Color particleColor = Color.Lerp(color, Color.White, _random.NextSingle(0.0f, 1.0f));
            Vector2 velocity = _random.NextUnitVector() * speed;
            Vector2 scale = new Vector2(_random.NextSingle(0.5f, 4f), _random.NextSingle(0.5f, 4.0f));

            Emit(CardParticleType.Sparkle, position, velocity, particleColor, NorreTo.Game.Angle.Zero,
                scale, 30f, 0.96f);
        }

        /// <summary>
        ///  Emits a star particle at the given position that should live for a portion of a second.
        /// </summary>
        /// <param name="center">Initial position of the star.</param>
        /// <param name="color">Color of the star.</param>
        public void EmitStar(Vector2 center, Color color)
        {
            // A draw of 4 gives speed 3; a draw of 8 would give 3.5.
            float speed = 4.0f * (1.0f - 1.0f / _random.NextSingle(1f, 8f));
            Vector2 velocity = _random.NextUnitVector() * speed;
            Vector2 scale = new Vector2(_random.NextSingle(0.25f, 0.5f));

            // The color is used unchanged, with no blend toward white.
            Emit(CardParticleType.Star, center, velocity, color, NorreTo.Game.Angle.Zero, scale, 35f, 0.92f);
        }

        /// <summary>
        ///  Adds a specific kind of card particle (shard, sparkle, or star) to the particle emitter and sets the particle
        ///  properties so that the drawing code will render it properly.
        /// </summary>
        /// <param name="particleType">Shard, spark, or star.</param>
        /// <param name="position">Initial position of particle.</param>
        /// <param name="velocity">Initial velocity of particle.</param>
        /// <param name="color">Color of particle.</param>
        /// <param name="rotation">Initial rotation of particle.</param>
        /// <param name="scale">Scale (or non-uniform scale) of particle.</param>
        /// <param name="lifetime">Time that particle should live before disappearing.</param>
        /// <param name="deceleration">Deceleration that should be applied to slow down the particle over time.</param>
        void Emit(CardParticleType particleType, Vector2 position, Vector2 velocity, Color color,
            NorreTo.Game.Angle rotation, Vector2 scale, float lifetime, float deceleration = 0.96f)
        {
            CardParticle particle = CreateParticle();
            particle.ParticleType = particleType;
            particle.Position = position;
            particle.Velocity = velocity;
            particle.Deceleration = deceleration;
            particle.Color = color;
            // Each particle starts fully opaque and at full remaining life.
            particle.Alpha = 1.0f;
            particle.Rotation = rotation;
            particle.Scale = scale;

            particle.Lifetime = lifetime;
            particle.PercentLife = 1f;
        }
    }
}
