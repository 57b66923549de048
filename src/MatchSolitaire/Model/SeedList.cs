/*
 * Holds a seed range size and the seeds in that range known to be unsolved; Count must be a power
 * of two so Count - 1 works as a bit mask.
 */
using System;
using NorreTo.Serialization;
using static System.Diagnostics.Contracts.Contract;

namespace MatchSolitaire.Model
{
	public sealed class SeedList
	{
		public readonly int Count;
		public readonly ByteArrayList UnsolvedSeeds;

		public SeedList(int count, ByteArrayList unsolvedSeeds)
		{
			if (!IsPowerOfTwo(count))
				throw new ArgumentOutOfRangeException(nameof(count));

			if (unsolvedSeeds == null)
				throw new ArgumentNullException(nameof(unsolvedSeeds));

			Count = count;
			UnsolvedSeeds = unsolvedSeeds;
		}

		static bool IsPowerOfTwo(int x)
		{
			// x & (x - 1) clears the lowest set bit, so it is zero only when a single bit is set:
			// 8 & 7 = 0, 12 & 11 = 8.
			return (x != 0) && ((x & (x - 1)) == 0);
		}
	}
}
