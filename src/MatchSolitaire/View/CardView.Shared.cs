using NorreTo.Game;
using Microsoft.Xna.Framework;
using MatchSolitaire.Model;

namespace MatchSolitaire.View
{
    /// <summary>
    /// This is a value type, so setting a field on a copy leaves the original unchanged. Every flag
    /// starts false.
    /// </summary>
    public struct CardViewState
    {
        /// <summary>
        /// Gets or sets the card suit color.
        /// </summary>
        public SuitColor SuitColor;

        /// <summary>
        /// Gets or sets whether this card is selected.
        /// </summary>
        public bool IsSelected;

        /// <summary>
        /// Gets or sets whether this card must be highlighted (recently changed).
        /// </summary>
        public bool IsHighlighted;

        /// <summary>
        /// Gets or sets whether the card is enabled.
        /// </summary>
        public bool IsEnabled;

        /// <summary>
        /// Gets or sets whether this card is a drop target.
        /// </summary>
        public bool IsDropTarget;

        /// <summary>
        /// Gets or sets whether this card is a dark mode.
        /// </summary>
        public bool IsDarkMode;

        /// <summary>
        /// Gets or sets whether this card is wild.
        /// </summary>
        public bool IsWild;

        /// <summary>
        /// Gets or sets whether this card is hint.
        /// </summary>
        public bool IsHint;
    }

    public enum CardParticleType
    {
        Shard,

        Sparkle,

        Star
    }
}
