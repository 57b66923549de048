/*
 * Kinds of card stack on the table, and the kinds of move that change a game.
 */
namespace MatchSolitaire.Model
{
    public enum CardStackType
    {
        Completed,
        Playing,
        Freecell,
        Stock,
    }

    public enum CardMoveType
    {
        Move,
        Match,
        Deal,
        CollectCards,
        MakeWild,
        ReorderStack,
    }
}
