/*
 * Describes a run of levels inside a section with its own collectible; the JourneySection
 * Subsections setter fills in its journey and start level, and until then it reports itself
 * locked.
 */
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    public sealed class JourneySubsection
    {
        public readonly int LevelCount;
        public readonly Collectible Collectible;

        internal Journey Journey;
        internal int StartLevelIndex;

        public JourneySubsection(int levelCount, Collectible collectible)
        {
            this.LevelCount = levelCount;
            this.Collectible = collectible;
        }

        /// <summary>
        /// Inclusive: start 26 with 5 levels ends at 30.
        /// </summary>
        internal int EndLevelIndex { get { return this.StartLevelIndex + this.LevelCount - 1; } }

        public bool IsUnlocked
        {
            get
            {
                if (this.Journey == null)
                {
                    return false;
                }
                return (this.Journey.FurthestLevelIndex >= this.StartLevelIndex);
            }
        }

        /// <summary>
        /// True when the furthest level reached falls within this subsection's range.
        /// </summary>
        public bool IsFurthestSubsection
        {
            get
            {
                if (this.Journey == null)
                {
                    return false;
                }
                var currentLevelIndex = this.Journey.FurthestLevelIndex;
                return (currentLevelIndex >= this.StartLevelIndex
                    && currentLevelIndex <= this.EndLevelIndex);
            }
        }
    }
}
