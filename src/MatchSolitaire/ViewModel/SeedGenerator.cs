/*
 * Produces game seeds that are nonzero and not known to be unsolvable for given card game
 * parameters, through one shared instance. Initialize loads a SeedValidator from a content file
 * once. Both NextSeed overloads call it first, then mask candidates with the validator's seed mask
 * and reject 0 and any seed whose status is KnownUnsolvable. GetSeedStatus does not initialize, so
 * it needs an earlier Initialize or NextSeed call.
 */
using System.IO;
using Microsoft.Xna.Framework;
using NorreTo.Serialization.PortableBinary;
using NorreTo.PlatformServices;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    public sealed class SeedGenerator
    {
        public static readonly SeedGenerator Instance = new SeedGenerator();

        private SeedValidator _seedValidator;

        private SeedGenerator()
        {
        }

        public void Initialize()
        {
            // The null check means the file is read only until a validator has been loaded; later
            // calls return at once.
            if (_seedValidator == null)
            {
                using (Stream stream = TitleContainer.OpenStream("Content/Data/unsolvable.pbon"))
                {
                    PortableBinaryObjectReader reader = new PortableBinaryObjectReader(stream);
                    _seedValidator = SeedValidator.ReadFrom(reader);
                }
            }
        }

        /// <summary>
        /// Draws fresh random values until one passes. The loop ends only when such a value appears
        /// within the mask, and each retry consumes another value from random.
        /// </summary>
        public int NextSeed(
            RandomSequenceGenerator random,
            CardGameParameters cardGameParameters,
            int salt = 1)
        {
            Initialize();

            int seedMask = _seedValidator.GetSeedMask(cardGameParameters);
            int seed;
            do
            {
                seed = random.Next() & seedMask;
            }
            // Cannot be 0 and must not produce an unsolvable seed for the given card game parameters.
            while ((seed == 0) || IsInvalid(cardGameParameters, seed));

            return seed;
        }

        /// <summary>
        /// Searches upward from currentSeed for the nearest acceptable seed, wrapping through the
        /// mask. If the mask were 255, a candidate of 255 would step to 256 &amp; 255 = 0, which is
        /// rejected, and then to 1.
        /// </summary>
        public int NextSeed(
            int currentSeed,
            CardGameParameters cardGameParameters)
        {
            Initialize();

            int seedMask = _seedValidator.GetSeedMask(cardGameParameters);
            int seed = currentSeed & seedMask;

            // Cannot be 0 and must not produce an unsolvable seed for the given card game parameters.
            while ((seed == 0) || IsInvalid(cardGameParameters, seed))
            {
                seed = (seed + 1) & seedMask;
            }

            return seed;
        }

        /// <summary>
        /// Reads _seedValidator directly, so calling this before Initialize throws a
        /// NullReferenceException.
        /// </summary>
        public SeedStatus GetSeedStatus(CardGameParameters cardGameParameters, int seed)
        {
            return _seedValidator.GetSeedStatus(cardGameParameters, seed);
        }

        /// <summary>
        /// Only KnownUnsolvable counts as invalid; every other status is accepted.
        /// </summary>
        private bool IsInvalid(CardGameParameters cardGameParameters, int seed)
        {
            return _seedValidator.GetSeedStatus(cardGameParameters, seed) == SeedStatus.KnownUnsolvable;
        }
    }
}
