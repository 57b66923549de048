using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.Particles
{
    /// <summary>
    /// Moves and draws the particles of one kind of emitter.
    /// </summary>
    public abstract class ParticleBehavior<T> where T : class
    {
        /// <summary>
        /// Updates the particle; returns false once it is dead.
        /// </summary>
        public abstract bool Update(T particle);

        public abstract void Draw(T particle, DrawContext context);
    }

    /// <summary>
    /// A control that holds up to a fixed number of live particles and runs them through a behavior every frame.
    /// </summary>
    public class ParticleEmitterControl<T> : Control where T : class, new()
    {
        private readonly T[] _particles;
        private readonly ParticleBehavior<T> _behavior;
        private int _count;

        public ParticleEmitterControl(int capacity, ParticleBehavior<T> behavior)
        {
            _particles = new T[capacity];
            _behavior = behavior ?? throw new ArgumentNullException(nameof(behavior));
        }

        /// <summary>
        /// Gets a particle to set up; when all are alive, the oldest one is reused.
        /// </summary>
        protected T CreateParticle()
        {
            if (_count == _particles.Length)
            {
                return _particles[0];
            }

            var particle = _particles[_count] ?? (_particles[_count] = new T());
            _count++;
            return particle;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            for (int i = 0; i < _count; i++)
            {
                var particle = _particles[i];
                if (!_behavior.Update(particle))
                {
                    // Swap the dead particle with the last live one
                    _count--;
                    _particles[i] = _particles[_count];
                    _particles[_count] = particle;
                    i--;
                }
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            for (int i = 0; i < _count; i++)
            {
                _behavior.Draw(_particles[i], context);
            }
        }
    }

    /// <summary>
    /// Random values for particle effects.
    /// </summary>
    public sealed class ParticleRandom
    {
        private readonly Random _random = new Random();

        public float NextSingle(float min, float max)
        {
            return min + (float)_random.NextDouble() * (max - min);
        }

        public Vector2 NextUnitVector()
        {
            var angle = NextSingle(0, MathHelper.TwoPi);
            return new Vector2(MathF.Cos(angle), MathF.Sin(angle));
        }
    }
}
