/*
 * Seeded randomness: Create builds a sequence from a seed, and the sequence gives numbers and
 * shuffles lists or arrays.
 */
using System.Collections.Generic;

namespace NorreTo.PlatformServices
{
    public interface IRandomSequence
    {
        int Next();

        int Next(int minValue, int maxValue);

        void Shuffle<TItem>(List<TItem> items);

        void Shuffle<TItem>(TItem[] items);
    }

    public interface IRandomSequenceService
    {
        IRandomSequence Create(int seed);
    }
}
