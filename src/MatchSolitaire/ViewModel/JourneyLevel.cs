/*
 * Describes one journey level: its index, seed, game parameters and encoded solution, taken from
 * the level info at construction. It builds the playable CardGame from fixed tutorial deals for
 * levels 1 to 3 and from the seed otherwise, choosing collectibles by whether the level counts as
 * a first play. Completion and the furthest-level check both go through Journey.Main.
 */
using MatchSolitaire.Model;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MatchSolitaire.ViewModel
{
    public sealed class JourneyLevel
    {
        private JourneyLevelInfo _levelInfo;

        /// <summary>
        /// Dealt into the game when a level past the tutorials is replayed rather than played for
        /// the first time.
        /// </summary>
        internal CollectibleId CharacterCollectibleId;

        internal JourneyLevel(int levelIndex, JourneyLevelInfo levelInfo)
        {
            this.LevelIndex = levelIndex;
            _levelInfo = levelInfo;

            this.Seed = levelInfo.Seed;
            this.GameParameters = CardGameParameters.Create(
                levelInfo.MatchSize, levelInfo.SuitCount, levelInfo.DeckCount, levelInfo.GameType);
        }

        public int LevelIndex { get; }

        public int Seed { get; }

        /// <summary>
        /// True only on a first play of levels 50, 100, 150 and so on; level 100 replayed below the
        /// furthest level reached is not a jackpot.
        /// </summary>
        public bool IsJackpot { get { return (this.LevelIndex >= 50 && (this.LevelIndex % 50) == 0 && this.IsFirstPlay); } }

        /// <summary>
        /// Levels 1 to 10 always count as first plays; later levels count only while they are the
        /// furthest level reached.
        /// </summary>
        private bool IsFirstPlay { get { return this.LevelIndex == Journey.Main.FurthestLevelIndex || this.LevelIndex <= 10; } }

        public CardGameParameters GameParameters { get; }

        /// <summary>
        /// Gets or sets the nominated collectibles for this level.
        /// </summary>
        private CollectibleId[] CollectibleIds { get; set; }

        public string Description { get { return LocalizableString.Formattable($"LEVEL {this.LevelIndex}"); } }

        internal byte[] SolutionBytes { get { return _levelInfo.Solution; } }

        public void AddCollectible(CollectibleId collectibleId)
        {
            this.AddCollectibles(collectibleId, 1);
        }

        /// <summary>
        /// Appends count copies by copying into a new, longer array: existing [A] plus (B, 2) gives
        /// [A, B, B].
        /// </summary>
        public void AddCollectibles(CollectibleId collectibleId, int count)
        {
            if (count < 0) // If Key is incorrect, count could be -1.
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            else if (count == 0) // expected for the final section in the journey.
            {
                return;
            }

            int newLength;
            int insertIndex;
            if (this.CollectibleIds == null)
            {
                newLength = count;
                insertIndex = 0;
            }
            else
            {
                newLength = this.CollectibleIds.Length + count;
                insertIndex = this.CollectibleIds.Length;
            }
            var destination = new CollectibleId[newLength];
            if (this.CollectibleIds != null)
            {
                this.CollectibleIds.CopyTo(destination, 0);
            }

            for (int i = 0; i < count; i++)
            {
                destination[insertIndex + i] = collectibleId;
            }

            this.CollectibleIds = destination;
        }

        public CardGame GenerateGame()
        {
            CardGame game;
            if (this.LevelIndex == 1)
            {
                game = TutorialGame.CreateGameLevel1();
            }
            else if (this.LevelIndex == 2)
            {
                game = TutorialGame.CreateGameLevel2();
            }
            else if (this.LevelIndex == 3)
            {
                game = TutorialGame.CreateGameLevel3();
            }
            else
            {
                game = CardGame.Create(this.GameParameters);

                // A first play deals the nominated collectibles, which stay null if none were
                // added; a replay deals only the character collectible.
                if (IsFirstPlay)
                {
                    game.Generate(this.Seed, this.CollectibleIds);
                }
                else
                {
                    game.Generate(this.Seed, new CollectibleId[] { this.CharacterCollectibleId });
                }
            }

            return game;
        }

        public void Complete(CardGame game = null)
        {
            Journey.Main.CompleteLevel(this, game);
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"Level {this.LevelIndex}: {this.GameParameters}#{this.Seed}");
        }
    }
}
