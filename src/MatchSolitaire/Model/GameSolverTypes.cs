/*
 * Outcome codes a game solver reports, with None at 0 as the default, and the search strategies it
 * can use.
 */
using System.Threading;

namespace MatchSolitaire.Model
{
    public enum GameSolverResultCode
    {
        None,
        Success,
        Unsolvable,
        Timeout,
        OutOfMoves,
        ExceededResourceLimit
    }

    public enum GameSolverAlgorithm
    {
        Default,
        BreadthFirst,
        MatchFirst,
    }
}
