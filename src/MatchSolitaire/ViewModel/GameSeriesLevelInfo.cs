/*
 * Describes one level of a series: either a description-only level or a seed with game parameters,
 * plus a growing array of collectible ids. GameSeries.AddLevelInfo assigns Level as the level's
 * 1-based position, and GameSeries.GenerateGame reads Seed, GameParameters and CollectibleIds to
 * build the game.
 */
using System;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    public sealed class GameSeriesLevelInfo
    {
        public readonly string Description;
        public readonly int Seed;

        private CardGameParameters _gameParameters;

        /// <summary>
        /// Leaves Seed at 0 and GameParameters null; this form suits series whose CreateGame does
        /// not generate from these values, such as TutorialSeries.
        /// </summary>
        public GameSeriesLevelInfo(string description)
        {
            Description = description;
        }

        public GameSeriesLevelInfo(int seed, CardGameParameters cardGameParameters)
        {
            Seed = seed;
            GameParameters = cardGameParameters;
        }

        /// <summary>
        /// Puzzle level, starts at 1.
        /// </summary>
        public int Level { get; internal set; }

        public CardGameParameters GameParameters
        {
            get { return _gameParameters; }

            private set
            {
                _gameParameters = value;
            }
        }

        public CollectibleId[] CollectibleIds { get; private set; }

        public void AddCollectible(CollectibleId collectibleId)
        {
            AddCollectibles(collectibleId, 1);
        }

        /// <summary>
        /// Builds a new, larger array on every call instead of changing the old one: with [A],
        /// adding B with count 2 gives [A, B, B]. A count of 0 changes nothing, so CollectibleIds
        /// stays null if nothing was ever added.
        /// </summary>
        public void AddCollectibles(CollectibleId collectibleId, int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");

            if (count == 0)
                return;

            var originalCollectibles = CollectibleIds;

            CollectibleId[] newCollectibles;
            int index;
            if (originalCollectibles == null)
            {
                newCollectibles = new CollectibleId[count];
                index = 0;
            }
            else
            {
                newCollectibles = new CollectibleId[originalCollectibles.Length + count];
                originalCollectibles.CopyTo(newCollectibles, 0);
                index = originalCollectibles.Length;
            }

            for (var i = 0; i < count; ++i)
                newCollectibles[index + i] = collectibleId;

            CollectibleIds = newCollectibles;
        }

    }
}
