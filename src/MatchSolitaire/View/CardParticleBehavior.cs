using System;
using NorreTo.Game;
using MatchSolitaire.Particles;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Holds information about a card particle.
    /// </summary>
    public sealed class CardParticle
    {
        /// <summary>
        /// The type of the particle.
        /// </summary>
        public CardParticleType ParticleType;

        /// <summary>
        /// The position of the particle.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// The velocity of the particle.
        /// </summary>
        public Vector2 Velocity;

        /// <summary>
        /// The rate at which the particle will decelerate over time.
        /// </summary>
        public float Deceleration;

        /// <summary>
        /// The color of the particle.
        /// </summary>
        public Color Color;

        /// <summary>
        /// The alpha of the particle.
        /// </summary>
        public float Alpha;

        /// <summary>
        /// The angle/rotation of the particle.
        /// </summary>
        public Angle Rotation;

        /// <summary>
        /// The scale of the particle.
        /// </summary>
        public Vector2 Scale;

        /// <summary>
        /// The lifetime of the particle, each frame the particle is updated the percent life is decreased 
        /// the by 1/lifetime. Once the percent is at or below 0, the particle is removed from the system.
        /// </summary>
        public float Lifetime;

        /// <summary>
        /// Drops by 1/Lifetime on each update, so a Lifetime of 60 lasts about 60 updates starting
        /// from 1. A Lifetime of 0 gives an infinite step and the particle dies on its first
        /// update.
        /// </summary>
        internal float PercentLife;
    }

    /// <summary>
    /// Controls the behavior of card particles in a particle effect.
    /// </summary>
    public sealed class CardParticleBehavior : ParticleBehavior<CardParticle>
    {
        public override bool Update(CardParticle particle)
        {
            // Velocity is captured before deceleration, so both the move and the rotation use this
            // frame's speed.
            var velocity = particle.Velocity;
            // Move
            Vector2.Add(ref particle.Position, ref velocity, out particle.Position);
            if (particle.ParticleType != CardParticleType.Sparkle)
            {
                // Fade out over the last half of the particle's life.
                var renderAlpha = Math.Min(1f, particle.PercentLife * 2f);
                particle.Alpha = renderAlpha * renderAlpha;
                particle.Color.A = (byte)(renderAlpha * 255);
            }
            // Rotation
            particle.Rotation = velocity.ToAngle();
            // Slow Down
            var position = particle.Position;
            // Simple Motion
            if (Math.Abs(velocity.X) + Math.Abs(velocity.Y) < 0.00000000001f)
            {
                // rough math to make velocity hit 0 rather then an infinitely small float
                velocity = Vector2.Zero;
            }
            else
            {
                // Decelerate
                velocity *= (particle.Deceleration + (Math.Abs(position.X) % 0.04f));
            }

            particle.Velocity = velocity;

            // Drain life
            particle.PercentLife -= 1f / particle.Lifetime;
            // Returning false removes the particle from the system.
            return particle.PercentLife > 0;
        }

        /// <summary>
        /// Draws the Card Particle.
        /// This function is implicitly executed inside of a spriteBatch.Begin/.End scope.
        /// </summary>
        /// <param name="particle">The particle effect to draw.</param>
        /// <param name="context">The draw context to use for drawing.</param>
        public override void Draw(CardParticle particle, DrawContext context)
        {
            TextureAsset texture;
            // Texture

            if (particle.ParticleType == CardParticleType.Shard)
            {
                texture = ThemeManager.Instance.ShardParticleTexture;
            }
            else if (particle.ParticleType == CardParticleType.Sparkle)
            {
                texture = ThemeManager.Instance.SparkleParticleTexture;
            }
            else
            {
                texture = ThemeManager.Instance.StarParticleTexture;
            }

            // Stars keep their full scale; shards and sparkles shrink with the life they have
            // left, to half size at PercentLife 0.5.
            var scale = particle.ParticleType == CardParticleType.Star
                            ? particle.Scale
                            : particle.Scale * particle.PercentLife;

            // Render
            context.DrawTexture(texture, particle.Position, particle.Color * particle.Alpha, particle.Rotation, Origin.Center, scale, FlipOptions.None);
        }
    }
}
