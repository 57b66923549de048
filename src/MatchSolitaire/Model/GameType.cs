/*
 * Flag set of game rule variants: Open is 0, meaning no bits, and Closed | Blockers is 5.
 */
using System;

namespace MatchSolitaire.Model
{
    [Flags]
    public enum GameType
    {
        Open = 0,

        Closed = (1 << 0),

        HalfDeal = (1 << 1),

        Blockers = (1 << 2),

        ItemCollect = (1 << 3),

        Planters = (1 << 4)
    }
}
