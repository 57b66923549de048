using System;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// A quick xorshift generator for visual effects.
    /// </summary>
    public sealed class FastRandom
    {
        private uint _state;

        public FastRandom()
            : this(Environment.TickCount)
        {
        }

        public FastRandom(int seed)
        {
            _state = seed != 0 ? (uint)seed : 2463534242;
        }

        public uint Next()
        {
            uint x = _state;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            _state = x;
            return x;
        }

        /// <summary>
        /// Returns a number from <paramref name="minValue"/> up to, not including, <paramref name="maxValue"/>.
        /// </summary>
        public int Next(int minValue, int maxValue)
        {
            return minValue + (int)(((ulong)Next() * (uint)(maxValue - minValue)) >> 32);
        }

        public float NextSingle()
        {
            return (Next() >> 8) * (1.0f / 16777216);
        }

        public float NextSingle(float minValue, float maxValue)
        {
            return minValue + NextSingle() * (maxValue - minValue);
        }
    }
}
