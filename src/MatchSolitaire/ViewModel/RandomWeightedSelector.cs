/*
 * Picks a value at random with odds set by its weight, by storing each value once per unit of
 * weight and drawing one stored entry by index.
 */
using NorreTo.PlatformServices;
using System;
using System.Collections.Generic;

namespace MatchSolitaire.ViewModel
{
    public sealed class RandomWeightedSelector<TValue>
    {
        private List<TValue> _values;

        public RandomWeightedSelector()
        {
            _values = new List<TValue>();
        }

        /// <summary>
        /// A weight of 0 or less adds nothing; weights 3 for A and 1 for B give [A, A, A, B].
        /// </summary>
        public void AddSelection(int weight, TValue value)
        {
            for (int i = 0; i < weight; i++)
            {
                _values.Add(value);
            }
        }

        public bool TrySelect(int seed, out TValue selection)
        {
            if (_values == null
                || _values.Count == 0)
            {
                selection = default(TValue);
                return false;
            }

            // A fresh generator is built from the seed on every call.
            var random = new RandomSequenceGenerator(seed);
            return this.TrySelect(random, out selection);
        }

        public bool TrySelect(RandomSequenceGenerator random, out TValue selection)
        {
            if (_values == null
                || _values.Count == 0)
            {
                selection = default(TValue);
                return false;
            }

            int index = random.Next(0, _values.Count);
            selection = _values[index];
            return true;
        }
    }
}
